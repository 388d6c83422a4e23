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
	public class TabControlNds505p9 : TabControlNds505Generic
	{
		protected override string getPrefix()
		{
			return "NO_NDS.9";
		}

		protected override string getIndex()
		{
			return "0000090";
		}

		protected override string getAtribName()
		{
			return "НаимКнПрод";
		}

		protected override string[] IdsFirst
		{
			get
			{
				return "ПризнСвед9".Split(',');
			}
		}

		protected override string[] IdsLast
		{
			get
			{
				// Splitting on commas yields six identifiers, kept in this order.
				return "СтПродБезНДС18,СтПродБезНДС10,СтПродБезНДС0,СумНДСВсКПр18,СумНДСВсКПр10,СтПродОсвВсКПр".Split(',');
			}
		}
	}
}
