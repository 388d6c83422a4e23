/*
 * Supplies the generic NDS 505 tab control with a fixed prefix, index and attribute name, plus the
 * one-element identifier arrays it reads as IdsFirst and IdsLast.
 */
using System;
using System.Windows.Controls;

namespace WpfFormsRes.forms.fns.nds.nds505
{
	public class TabControlNds505p8 : TabControlNds505Generic
	{
		protected override string[] IdsLast
		{
			get
			{
				return "СумНДСВсКПк".Split(',');
			}
		}

		protected override string[] IdsFirst
		{
			get
			{
				return "ПризнСвед8".Split(',');
			}
		}

		protected override string getAtribName()
		{
			return "НаимКнПок";
		}

		protected override string getPrefix()
		{
			return "NO_NDS.8";
		}

		protected override string getIndex()
		{
			return "0000080";
		}
	}
}
