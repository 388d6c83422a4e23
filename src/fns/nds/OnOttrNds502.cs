/*
 * Overrides writeOneLight so that during database save or load the base behaviour runs. Otherwise
 * it writes a fixed XML document to the stream: a single root element holding fixed text, indented
 * by five spaces, in the form's encoding.
 */
using System.IO;
using System.Xml;
using System.Windows;
using WpfFormsLib;
using WpfFormsLib.classes.nabivalka.panelext;
using CommonWpfLib.utils;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fns.nds {
    public class OnOttrNds502 : proc2018_hierar {
		protected override void writeOneLight(PanelLight light1, Stream targetStream) {
			if (IsDatabaseSaveLoad) {
				base.writeOneLight(light1, targetStream);
				return;
			}
			using (var w = new XmlTextWriter(targetStream, getEncoding())) {
				w.Formatting = Formatting.Indented;
				w.Indentation = 5;
				w.IndentChar = ' ';
				w.WriteStartDocument();
				w.WriteStartElement("root");
				w.WriteString("opis content");
				w.WriteEndElement();
                w.WriteEndDocument();
                w.Flush();
                w.Close();
			}
		}
    }
}
