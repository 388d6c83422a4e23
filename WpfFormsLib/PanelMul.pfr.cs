using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;

namespace WpfFormsLib
{
    /// <summary>
    /// What the pension fund forms use of a panel: loading it from its element of an ЭДПФР document
    /// (fields as child elements, a text field as the element's text), writing it in layout order,
    /// its number among the panels of its Id, the hooks of panel classes for copies and what they
    /// show, and finding panels by a path of tags.
    /// </summary>
    public partial class PanelMul
    {
        /// <summary>The panel may be picked in the host (for the toolbar's commands).</summary>
        public bool IsSelectable { get; set; } = true;

        /// <summary>The panel's place, from 0, among the panels of its Id beside it.</summary>
        public int Number
        {
            get { return getSiblings().Where(p => p.Id == Id).ToList().IndexOf(this); }
        }

        /// <summary>Shows the panel as picked or not.</summary>
        public void highlight(bool on)
        {
            BorderBrush = on ? Brushes.RoyalBlue : Brushes.LightGray;
        }

        /// <summary>Shows the panel's Number where the panel class shows it; nothing by default.</summary>
        public virtual void updateNumber()
        {
        }

        /// <summary>Runs after the panel has been added after panOld (full: as its copy): the numbers of the panels of its Id are shown anew.</summary>
        public virtual void afterAddOrClone(PanelMul panOld, bool full)
        {
            foreach (PanelMul p in getSiblings())
                if (p.Id == Id) p.updateNumber();
        }

        /// <summary>Runs once a loaded form has all its panels in place: a panel class shows what it holds anew.</summary>
        public virtual void verboseIfNeeded()
        {
        }

        /// <summary>Checks every text field of the panel and shows those breaking a rule pink.</summary>
        public void checkTextBoxes()
        {
            foreach (TextBox1 tb in getAllAtribs1().OfType<TextBox1>()) tb.checkAndRed();
        }

        /// <summary>The text field's trimmed text with the TagName; def when there is none.</summary>
        public string findTextBoxValueByTagNameTrimmed(string tag, string def)
        {
            return findTextBoxValueByTagNameTrimmed(tag) ?? def;
        }

        /// <summary>
        /// What a link "[tag/tag/…]" names under the panel: the panels of the last tag found
        /// through panels of the tags before it (at any depth), else the fields of that TagName in
        /// them; null when there is nothing. A link ending in "@name" names one field, of that
        /// TagName in the element of the first panel found (findFieldByLink).
        /// </summary>
        public object findElementByLink(string link, FormProcGeneric proc)
        {
            string[] segs = link.Trim('[', ']').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segs.Length > 0 && segs[segs.Length - 1].StartsWith("@")) return findFieldByLink(segs);
            List<PanelMul> panels = new List<PanelMul> { this };
            for (int i = 0; i < segs.Length - 1; i++)
                panels = panels.SelectMany(p => p.findPanelsByTagName(segs[i])).ToList();
            string last = segs[segs.Length - 1];
            List<PanelMul> found = panels.SelectMany(p => p.findPanelsByTagName(last)).Distinct().ToList();
            if (found.Count > 0) return found;
            List<IEditableAtrib> fields = panels.SelectMany(p => p.getAllAtribsByTagName(last)).Distinct().ToList();
            return fields.Count > 0 ? fields : null;
        }

        /// <summary>
        /// Writes the panel's content in layout order, each field as a child element (or the
        /// element's text), each nested panel as its element (FormProcGeneric.IsFieldsElements).
        /// </summary>
        void procInOrder(XmlTextWriter w, FormProcGeneric proc, StringBuilder sb, string ofs)
        {
            foreach (FrameworkElement e in items)
            {
                if (e is IEditableAtrib a)
                {
                    if (!a.Pass && !string.IsNullOrEmpty(a.TagName)) proc.writeTagableAttrib(w, a);
                    continue;
                }
                List<PanelMul> panels = e is PanelMul pm ? new List<PanelMul> { pm }
                    : e is TabControl1 t ? t.getPanels() : new List<PanelMul>();
                foreach (PanelMul p in panels)
                {
                    if (!string.IsNullOrEmpty(p.Ref) || !p.isWritten(proc)) continue;
                    if (!p.IsInline) p.procTags(w, proc, sb, ofs + "  ");
                    else
                    {
                        p.procInOrder(w, proc, sb, ofs);
                        proc.afterPanelWriting(w, p);
                    }
                }
            }
        }

        /// <summary>The panels of one kind made (clonePanel, after the last) or taken away to count (one stays).</summary>
        public static List<PanelMul> fitToCount(List<PanelMul> group, int count, Func<PanelMul, PanelMul> clonePanel)
        {
            List<PanelMul> res = new List<PanelMul>(group);
            while (res.Count < count) res.Add(clonePanel(res[res.Count - 1]));
            while (res.Count > Math.Max(count, 1))
            {
                res[res.Count - 1].removeFromOwner();
                res.RemoveAt(res.Count - 1);
            }
            return res;
        }

        /// <summary>
        /// Loads the panel from its element n of an ЭДПФР document (nsm: its prefixes, "a" the
        /// document's own namespace): a panel the user may switch off is on; each field from the
        /// child element of its TagName (a text field from the element's text), a missing one
        /// emptied; the nested panels each from the next child element of its tag, a repeatable one
        /// made (clonePanel) or taken away to as many as the elements; a panel without its element
        /// is emptied (so is the panel itself for no n). The form's afterLoadPfrNode runs last.
        /// </summary>
        public virtual void loadPfr(XmlNode n, FormProcGeneric proc, XmlNamespaceManager nsm, Func<PanelMul, PanelMul> clonePanel)
        {
            restoreExcl(n);
            if (n == null)
            {
                clearTextBoxes();
                return;
            }
            foreach (IEditableAtrib a in getOwnAtribs())
                if (!string.IsNullOrEmpty(a.TagName)) proc.loadPfrField(a, n, nsm);
            List<string> done = new List<string>();
            foreach (PanelMul p in getPanelsOfElement())
            {
                if (!string.IsNullOrEmpty(p.Ref)) continue;
                if (p.IsInline)
                {
                    p.loadPfr(n, proc, nsm, clonePanel);
                    continue;
                }
                if (done.Contains(p.TagName)) continue;
                done.Add(p.TagName);
                List<XmlNode> nodes = FormProcGeneric.getChildElements(n, p.TagName, nsm);
                List<PanelMul> group = getPanelsOfElement().Where(x => x.TagName == p.TagName && string.IsNullOrEmpty(x.Ref)).ToList();
                if (p.IsClonable) group = fitToCount(group, nodes.Count, clonePanel);
                for (int i = 0; i < group.Count; i++)
                {
                    if (i < nodes.Count) group[i].loadPfr(nodes[i], proc, nsm, clonePanel);
                    else
                    {
                        group[i].clearTextBoxes();
                        group[i].restoreExcl(null);
                    }
                }
            }
            proc.afterLoadPfrNode(this);
        }
    }
}
