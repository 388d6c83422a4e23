/*
 * Supplies the generic NDS 505 tab control with a fixed prefix, index and attribute name for this
 * tab, plus the identifier arrays it reads as IdsFirst and IdsLast.
 */
using System;
using System.Windows;
using CommonLib;
using WpfFormsLib;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fns.nds.nds505
{
	public class TabControlNds505p91 : TabControlNds505Generic
	{
		protected override string getPrefix()
		{
			return "NO_NDS.91";
		}

		protected override string getIndex()
		{
			return "0000091";
		}

		protected override string getAtribName()
		{
			return "НаимКнПродДЛ";
		}

		protected override string[] IdsLast
		{
			get
			{
				return "СтПродВсП1Р9_18,СтПродВсП1Р9_10,СтПродВсП1Р9_0,СумНДСВсП1Р9_18,СумНДСВсП1Р9_10,СтПродОсвП1Р9Вс".Split(',');
			}
		}
		protected override string[] IdsFirst
		{
			get
			{
                // Splitting on commas yields seven identifiers: the ПризнСвед91 flag followed by
                // six totals.
                return "ПризнСвед91,ИтСтПродКПр18,ИтСтПродКПр10,ИтСтПродКПр0,СумНДСИтКПр18,СумНДСИтКПр10,ИтСтПродОсвКПр".Split(',');
			}
		}
	}
}
