using System.Collections.Generic;
using System.Linq;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// A statistics (Rosstat) form made wholly from its layout. It writes
    /// report[@code,@form,@period]/title/item[@name,@value] for the title requisites and
    /// sections/section[@code]/row[@code]/col[@code] for the tables: a panel's code is its fixed
    /// attribute from the layout, a table cell has the TagName "col" and its column code in Descr.
    /// </summary>
    public class generic_rosstat : FormProcGeneric
    {
        const string TAG_COL = "col";

        public override string getRootTagName()
        {
            return "report";
        }

        /// <summary>The form's OKUD code, from the layout's root.</summary>
        string getOkud()
        {
            return doc1.DocumentElement.GetAttribute("okud");
        }

        public override void writeRootAttribs(XmlTextWriter w)
        {
            attr(w, "code", getOkud());
            attr(w, "form", getFormFilename());
            attr(w, "period", FormInfo.PeriodOnForm.getFull());
        }

        /// <summary>A table cell as col[@code] with its value, any other field as item[@name,@value].</summary>
        public override void writeTagableAttrib(XmlTextWriter w, ITagableAttrib a)
        {
            string text = a.getText().Trim();
            if (text.Length == 0) return;
            if (a.TagName == TAG_COL)
            {
                start(w, TAG_COL);
                attr(w, "code", a.Descr);
                w.WriteString(text);
            }
            else
            {
                start(w, "item");
                attr(w, "name", a.TagName);
                attr(w, "value", text);
            }
            end(w);
        }

        public override string getFilename()
        {
            return getFormFilename() + "_" + abn.Okpo + "_" + FormInfo.PeriodOnForm.getFull() + ".xml";
        }

        protected override void setAbonentInfo()
        {
            PanelMul title = pageFirst as PanelMul;
            if (title == null) return;
            title.setValueToTextBoxByTagName("name", abn.NaimOrg);
            title.setValueToTextBoxByTagName("okpo", abn.Okpo);
            title.setValueToTextBoxByTagName("phone", abn.Phone);
        }

        public override List<ImportCheckItem> checkImportingFormat(XmlDocument doc)
        {
            List<ImportCheckItem> res = base.checkImportingFormat(doc);
            if (res.Count == 0 && doc.DocumentElement.GetAttribute("form") != getFormFilename())
                res.Add(new ImportCheckItem("форма", getFormFilename()));
            return res;
        }

        public override Abonent readAbonentDataFromXml(XmlDocument doc)
        {
            XmlNode title = doc.DocumentElement.SelectSingleNode("title");
            return new Abonent { Okpo = getItemValue(title, "okpo"), NaimOrg = getItemValue(title, "name") };
        }

        /// <summary>False when the file names another OKPO.</summary>
        public override bool compareAbonents(Abonent fromFile, Abonent current)
        {
            if (string.IsNullOrEmpty(fromFile.Okpo)) return true;
            return fromFile.Okpo == current.Okpo;
        }

        /// <summary>Loads a file written by this form; a field the file lacks is cleared.</summary>
        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            foreach (PanelMul p in getPages())
                loadPanel(p, doc.DocumentElement);
        }

        void loadPanel(PanelMul p, XmlNode parent)
        {
            XmlNode node = parent;
            if (!string.IsNullOrEmpty(p.TagName))
                node = parent == null ? null : findPanelNode(parent, p);
            foreach (IEditableAtrib a in p.getOwnAtribs())
            {
                string val;
                if (a.TagName == TAG_COL)
                {
                    XmlNode col = node == null ? null : findChild(node, TAG_COL, "code", a.Descr);
                    val = col == null ? "" : col.InnerText;
                }
                else
                    val = getItemValue(node, a.TagName);
                a.setText(val);
            }
            foreach (PanelMul inner in p.getPanels())
                loadPanel(inner, node);
        }

        static string getItemValue(XmlNode title, string name)
        {
            XmlElement item = title == null ? null : findChild(title, "item", "name", name) as XmlElement;
            return item == null ? "" : item.GetAttribute("value");
        }

        /// <summary>The first child element named tag whose attribute attrName is val.</summary>
        static XmlNode findChild(XmlNode parent, string tag, string attrName, string val)
        {
            foreach (XmlNode n in parent.ChildNodes)
                if (n is XmlElement e && e.Name == tag && e.GetAttribute(attrName) == val)
                    return n;
            return null;
        }

        /// <summary>The first child element of the panel's tag that has all the panel's fixed attributes.</summary>
        static XmlNode findPanelNode(XmlNode parent, PanelMul p)
        {
            foreach (XmlNode n in parent.ChildNodes)
                if (n is XmlElement e && e.Name == p.TagName && p.Atribs.All(a => e.GetAttribute(a.Key) == a.Value))
                    return n;
            return null;
        }
    }
}
