/*
 * Configures one tab of the generic NDS 505 tab control with a fixed prefix, index and attribute
 * name, no sort path and automatic XML load set to pass. Loading an outer document hands its
 * Файл/Документ node to the processor's section loader.
 */
using System;
using System.Xml;
using System.Windows.Controls;

namespace WpfFormsRes.forms.fns.nds.nds505
{
	public class TabControlNds505p12 : TabControlNds505Generic
	{
		protected override string getPrefix()
		{
			return "NO_NDS.12";
		}

		protected override string getXPathForSort()
		{
			return null;
		}

		protected override string getIndex()
		{
			return "0000120";
		}
		
		protected override string getAtribName()
		{
			return "НаимВыстСчФ_173.5";
		}

		public override bool IsPassAutoXmlLoad
		{
			get
			{
				return true;
			}
		}
		
		protected override void loadOuterDocPure(XmlDocument doc1)
		{
			XmlNode root = doc1.SelectSingleNode("Файл/Документ");
			proc.xmlLoadRootRazdels(this, root);
		}
		
		protected override string[] IdsFirst
		{
			get
			{
				// A string with no comma splits into a one-element array.
				return "ПризнСвед12".Split(',');
			}
		}
	}
}
