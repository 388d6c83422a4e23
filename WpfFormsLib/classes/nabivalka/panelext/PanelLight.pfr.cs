using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using WpfFormsLib.classes.fake;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.nabivalka.panelext
{
    /// <summary>
    /// What the pension fund's 2018 forms add to an element: its check method, lookups their check
    /// methods use, and values written as child elements (template form/@elements="1").
    /// </summary>
    public partial class PanelLight
    {
        /// <summary>The element's check (template check= on its GridSplittered2): the name or [CodeInner] code of the form's check method, run with the element.</summary>
        public string Check
        {
            get { return Fake == null ? null : AttribFakeGeneric.readAttr(Fake.Node, "check"); }
        }

        /// <summary>The value ("…/@name") or element a path leads to; null when there is none.</summary>
        public object findObjectByXpathDeep(string path)
        {
            return path.Contains("@") ? (object)findAtribByXpath(path) : getPanelByXpath(path);
        }

        /// <summary>The nested element of the tag is on and holds a value the user gave.</summary>
        public bool isChildIncludeAndFilled(string tag)
        {
            PanelLight p = getPanelOwnByTagName(tag);
            return p != null && !p.Excluded && !p.IsEmptyText;
        }

        /// <summary>
        /// The values one after another, trimmed: skipExcluded leaves out nested elements that are
        /// off, withCalced takes the values the program fills too, deep those of nested elements.
        /// </summary>
        public string getFullText(bool skipExcluded, bool withCalced, bool deep)
        {
            StringBuilder sb = new StringBuilder();
            foreach (PanelAtrib a in listAtribs)
                if (withCalced || !a.AC) sb.Append(a.Value.Trim());
            if (deep)
                foreach (PanelLight p in listPanels)
                    if (!skipExcluded || !p.Excluded) sb.Append(p.getFullText(skipExcluded, withCalced, deep));
            return sb.ToString();
        }

        #region values as elements

        bool IsValuesAsElements
        {
            get
            {
                proc2018_generic p = proc as proc2018_generic;
                return p != null && p.IsValuesAsElements;
            }
        }

        string getWrittenName(string tag)
        {
            proc2018_generic p = proc as proc2018_generic;
            return p == null ? tag : p.getWrittenName(tag);
        }

        string getWrittenPrefix(string prefix)
        {
            proc2018_generic p = proc as proc2018_generic;
            return p == null ? prefix : p.getWrittenPrefix(prefix);
        }

        /// <summary>
        /// The value that is the element's text: attr1, or, where values are elements, the
        /// element's only content (a single value, no nested elements, no razdels below).
        /// </summary>
        PanelAtrib getTextAtrib()
        {
            PanelAtrib t = listAtribs.Find(a => a.TagName == ATTR_TEXT);
            if (t == null && listAtribs.Count == 1 && listPanels.Count == 0 && getChildRazdelLights().Count == 0) t = listAtribs[0];
            return t;
        }

        /// <summary>Each value from its child element (the text value from the node's text); in a database save its calculated state from the element's _AC_.</summary>
        void loadValuesFromElements(XmlNode node, bool db)
        {
            PanelAtrib text = getTextAtrib();
            foreach (PanelAtrib a in listAtribs)
            {
                XmlElement e = node == null ? null
                    : a == text ? node as XmlElement : childElements(node, getWrittenName(a.TagName)).FirstOrDefault() as XmlElement;
                a.Value = e == null ? "" : a == text ? string.Concat(e.ChildNodes.OfType<XmlText>().Select(t => t.Value)) : e.InnerText;
                if (db && e != null && e.HasAttribute(TAG_AC)) a.AC = isAcOn(e.GetAttribute(TAG_AC));
            }
        }

        /// <summary>
        /// Writes the content where values are elements: the text value as the element's text, then
        /// the values (a database save writes each, with _AC_), the nested elements and the razdels
        /// below in the layout's order; a razdel whose elem has WriteBefore goes before the layout's
        /// cell of that tag, the others after what extra writes.
        /// </summary>
        void writeContentAsElements(XmlTextWriter w, Action<XmlTextWriter> extra, bool db)
        {
            proc2018_generic p2018 = (proc2018_generic)proc;
            PanelAtrib text = getTextAtrib();
            if (text != null)
            {
                if (db && text.CanAC) w.WriteAttributeString(TAG_AC, text.AC ? "1" : "0");
                if (db || !text.Pass) w.WriteString(text.Value.Trim());
            }
            List<IFake> cells = getCells(Fake);
            List<KeyValuePair<double, Action>> items = new List<KeyValuePair<double, Action>>();
            foreach (PanelAtrib a in listAtribs)
                if (a != text && !string.IsNullOrEmpty(a.TagName) && (db || !a.Pass && a.IsNotEmpty))
                    items.Add(new KeyValuePair<double, Action>(getPos(cells, c => c == a.Fake), () => writeValueElement(w, a, db)));
            foreach (PanelLight p in listPanels)
                if (p.isWritten(db))
                    items.Add(new KeyValuePair<double, Action>(getPos(cells, c => c == p.Fake), () => p.writeToStream(w, db)));
            items.Add(new KeyValuePair<double, Action>(1e9, () => { if (extra != null) extra(w); }));
            foreach (PanelLight r in getChildRazdelLights())
                if (r.isWritten(db) && !p2018.isNeedPassRazdel(r))
                {
                    string before = r.ParentHierar.WriteBefore;
                    double key = before == null ? 2e9 : getPos(cells, c => getCellTag(c) == before) - 0.5;
                    items.Add(new KeyValuePair<double, Action>(key, () => r.writeToStream(w, db)));
                }
            p2018.beforeLightSubPanelsWrite(this, w, db);
            foreach (KeyValuePair<double, Action> it in items.OrderBy(x => x.Key)) it.Value();
        }

        void writeValueElement(XmlTextWriter w, PanelAtrib a, bool db)
        {
            proc2018_generic p = (proc2018_generic)proc;
            int c = a.TagName.IndexOf(':');
            if (c > 0) w.WriteStartElement(p.getWrittenPrefix(a.TagName.Substring(0, c)), a.TagName.Substring(c + 1), p.getNsUri(a.TagName.Substring(0, c)));
            else w.WriteStartElement(a.TagName);
            if (db && a.CanAC) w.WriteAttributeString(TAG_AC, a.AC ? "1" : "0");
            w.WriteString(a.Value.Trim());
            w.WriteEndElement();
        }

        /// <summary>The layout's cells in document order, those of inline panels in their place.</summary>
        static List<IFake> getCells(GridSplittered2 g)
        {
            List<IFake> res = new List<IFake>();
            if (g == null) return res;
            foreach (IFake c in g.Rows.SelectMany(r => r))
            {
                res.Add(c);
                GridSplittered2 sub = c as GridSplittered2;
                if (sub != null && isInline(sub)) res.AddRange(getCells(sub));
            }
            return res;
        }

        static string getCellTag(IFake c)
        {
            AttribFakeGeneric a = c as AttribFakeGeneric;
            GridSplittered2 g = c as GridSplittered2;
            return a != null ? a.TagName : g != null ? g.TagName : null;
        }

        /// <summary>The place of the first cell that fits; after all cells when none does.</summary>
        static double getPos(List<IFake> cells, Predicate<IFake> fits)
        {
            int i = cells.FindIndex(fits);
            return i < 0 ? 1e9 - 1 : i;
        }

        #endregion
    }
}
