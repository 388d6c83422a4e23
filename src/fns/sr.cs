/*
 * Describes an XML form with KND 1110018, version 4.01 and file prefix NO_SRCHIS. beginInfo writes
 * an empty ИдОтпр element and opens Документ with its date, attributes and taxpayer data. It then
 * adds empty ОписПерСвед and СодПерСвед elements, and endInfo closes Документ.
 */
using WpfFormsLib.forms;
using System.Xml;

namespace WpfFormsRes.forms.fns
{
	public class sr : generic_nbo {
		public override string Knd {
			get { return "1110018"; }
		}

		protected override string getVersForm() {
			return "4.01";
		}

		protected override string getFilePrefix() {
			return "NO_SRCHIS";
		}

		public override void beginInfo(XmlTextWriter w) {
			start(w, "ИдОтпр");
			end(w);

			start(w, "Документ");
			writeAttrFoundedById(w, "ДатаДок1");
			processAtribsOnlyFirstPanelById("атрибы дока", w);
			writeExtraDocAtribs(w);

			writeSvNp(w);

			//custom 
			start(w, "ОписПерСвед");
			end(w);
			start(w, "СодПерСвед");
			end(w);
		}

		/// <summary>
		/// Closes the Документ element opened in beginInfo; the two must stay paired.
		/// </summary>
		public override void endInfo(XmlTextWriter w) {
			end(w);
		}
	}
}
