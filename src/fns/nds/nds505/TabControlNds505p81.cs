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
	public class TabControlNds505p81 : TabControlNds505Generic
	{
		protected override string getPrefix()
		{
			return "NO_NDS.81";
		}

		protected override string getIndex()
		{
			return "0000081";
		}

		protected override string getAtribName()
		{
			return "НаимКнПокДЛ";
		}

		protected override string[] IdsFirst
		{
			get
			{
				// Splitting on commas yields two identifiers, in this order.
				return "СумНДСИтКПк,ПризнСвед81".Split(',');
			}
		}

		protected override string[] IdsLast
		{
			get
			{
				return "СумНДСИтП1Р8".Split(',');
			}
		}
	}
}
