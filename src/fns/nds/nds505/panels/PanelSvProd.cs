/*
 * A repeatable panel block holding an INN and a KPP, which it writes, checks and restores. When
 * the INN read from the СведЮЛ sub-panel has 12 characters, only an СведИП element carrying ИННФЛ
 * is written, and restore reads that shape back into the INN box. afterSetChild caches the INN and
 * KPP boxes and must run before check or restore, which use them without null checks. Validation
 * ties the KPP to the INN length and, for the СвПрод tag in a purchase book row, requires the
 * block when certain operation codes appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using CommonLib;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;
using System.Xml.Serialization;

namespace WpfFormsRes.forms.fns.nds.nds505.panels
{
	public class PanelSvProd : PanelMul
	{
		/// <summary>
		/// Codes 01-02, 13, 15-18, 22, 24-28, 32, 34, 36 and 41-44, the same list quoted in the
		/// error text.
		/// </summary>
		private List<int> mandatoryOperCodes = new List<int> {
			1,
			2,
			13,
			15,
			16,
			17,
			18,
			22,
			24,
			25,
			26,
			27,
			28,
			32,
			34,
			36,
			41,
			42,
			43,
			44
		};
		private TextBox1 tbInn;
		private TextBox1 tbKpp;

		public override void procTags(XmlTextWriter w, FormProcGeneric proc, StringBuilder sb, string ofs)
		{
            // An empty block writes nothing unless the processor is saving to the database.
            if (IsEmptyText && !proc.IsDatabaseSaveLoad) return;
				PanelMul pm = findPanelByTagName("СведЮЛ");
				string inn = pm.findTextBoxValueByTagNameTrimmed("ИННЮЛ");
				// Example: a 12-character INN gives <Tag><СведИП ИННФЛ="..."/></Tag>; a
				// 10-character INN goes to the base writer instead.
				if (inn.Length == 12)
				{
					w.WriteStartElement(TagName);
					w.WriteStartElement("СведИП");
					w.WriteAttributeString("ИННФЛ", inn);
					w.WriteEndElement();
					w.WriteEndElement();
				}
				else
					base.procTags(w, proc, sb, ofs);
		}

		public override void afterSetChild()
		{
			base.afterSetChild();

			// These casts throw if the found attributes are not TextBox1.
			tbInn = (TextBox1)findAtribById("ИННЮЛ");
			tbKpp = (TextBox1)findAtribById("КПП");

			tbInn.TextChanged += new TextChangedEventHandler(tbInn_TextChanged);
			tbInn.RefErrDescr = "ИНН";
			tbKpp.RefErrDescr = "КПП";
		}

		void  tbInn_TextChanged(object sender, TextChangedEventArgs e)
		{
		}

		public override string getCustomInfo()
		{
			string res = "инн: ";
			string inn = "NULL";
			// Before afterSetChild the text reads "инн: NULL".
			if (tbInn != null) inn = tbInn.Text;
			res = res + inn;
			return res;
		}

		public override void check(List<ErrorItem> res, FormProcGeneric proc)
		{
			base.check(res, proc);
			// A 12-character INN forbids a KPP and a 10-character INN requires one; other lengths
			// add neither error.
			if (tbInn.getText().Length == 12 && tbKpp.getText().Length != 0)
			{
				ErrorItem.addError(res, tbKpp, "не должно заполняться, если", tbInn, "12 знаков");
            }

			if (tbInn.Text.Length == 10)
			{
				if (tbKpp.Text.Length == 0)
				{
					ErrorItem.addError(res, tbKpp, "обязателен к заполнению, если", tbInn, "10 знаков");
				}
			}

			if (TagName == "СвПрод") checkKodVidOper(res);
		}

		private void checkKodVidOper(List<ErrorItem> res)
		{
			// Only an empty block is checked, since a filled block already meets the requirement.
			if (!IsEmptyText) return;

			PanelMul pmParent = PanelMul.getFirstParentPanelMul(this);
			bool isPurchaseBookRow = pmParent.TagName == "КнПокСтр" || pmParent.TagName == "КнПокДЛСтр";
			if (!isPurchaseBookRow) return;

			List<IEditableAtrib> atribs = pmParent.getAllAtribsByTagName("КодВидОпер");
			foreach (IEditableAtrib atrib in atribs)
			{
				string text = ((ITagableAttrib)atrib).getText();
				// Blank and non-numeric codes are skipped; "01" parses to 1, which is in the list.
				if (string.IsNullOrWhiteSpace(text)) continue;
				int textValue;
				bool isParsed = int.TryParse(text, out textValue);
				if (isParsed)
				{
					if (this.mandatoryOperCodes.Contains(textValue))
					{
						ErrorItem.addError(res, this, "блок обязателен к заполнению при наличии элемента КодВидОпер со значением из перечня: 01-02, 13, 15-18, 22, 24-28, 32, 34, 36, 41-44");
						// Stopping here adds at most one error per block, even if several codes
						// match.
						break;
					}
				}
			}
		}
		
		public override void restoreInnerNodes(XmlNode n, Func<PanelMul, PanelMul> clonePanel, Action<ITagableAttrib, XmlNode> setValuesAndStates1, FormProcGeneric proc)
		{
				// With an СведИП child, only the INN is restored from ИННФЛ; otherwise the base
				// restore runs.
				XmlNode sved = n.SelectSingleNode("СведИП");
				if (sved != null)
				{
					XmlAttribute attr = sved.Attributes["ИННФЛ"];
					if (attr != null)
						tbInn.setText(attr.Value);
				}
				else
					base.restoreInnerNodes(n, clonePanel, setValuesAndStates1, proc);
		}
	}
}
