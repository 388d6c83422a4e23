using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using CommonLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;

namespace WpfFormsLib
{
    /// <summary>
    /// Panels without an element of their own (PassHalf), panels written inside another one
    /// (Ref, NameRef), the text of a panel as a whole and loading it from a node's attributes.
    /// </summary>
    public partial class PanelMul
    {
        /// <summary>Marks, in a database save, a panel that is switched off.</summary>
        public const string ATTR_EXCL = "X_EXCL_";

        /// <summary>The panels whose Ref is this name are written at the end of this panel's content.</summary>
        public string NameRef { get; set; }
        /// <summary>
        /// The panel is written not where it sits but inside the panel whose NameRef is this name,
        /// or where the form's code writes it.
        /// </summary>
        public string Ref { get; set; }
        /// <summary>The panel has no element of its own: its content goes into the enclosing element.</summary>
        public bool PassHalf { get; set; }

        /// <summary>The panel writes its content into the enclosing element: PassHalf, or without a TagName.</summary>
        public bool IsInline
        {
            get { return PassHalf || string.IsNullOrEmpty(TagName); }
        }

        bool isWritten(FormProcGeneric proc)
        {
            return (!Pass || IsWrittenByForm && proc.IsDatabaseSaveLoad) && (!Excluded || proc.IsDatabaseSaveLoad)
                && (proc.IsDatabaseSaveLoad || !proc.isPassEmptyPanel(this));
        }

        /// <summary>
        /// The fields of the panel's element, its own and those of its inline panels and of the inline
        /// panels NameRef brings in, as attributes.
        /// </summary>
        void procAttribs(XmlTextWriter w, FormProcGeneric proc)
        {
            foreach (IEditableAtrib a in getOwnAtribs())
                if (!a.Pass && !string.IsNullOrEmpty(a.TagName) && (proc.IsDatabaseSaveLoad || !passedTags.Contains(a.TagName)))
                    proc.writeTagableAttrib(w, a);
            foreach (PanelMul p in getPanels())
                if (p.IsInline && string.IsNullOrEmpty(p.Ref) && p.isWritten(proc))
                    p.procAttribs(w, proc);
            foreach (PanelMul r in getRefPanels(proc))
                if (r.IsInline) r.procAttribs(w, proc);
        }

        /// <summary>
        /// The panels NameRef brings in: those with the Ref that are written and hold a value the user
        /// gave; an inline one, part of this panel's element, any value (a calculated one too).
        /// </summary>
        List<PanelMul> getRefPanels(FormProcGeneric proc)
        {
            if (string.IsNullOrEmpty(NameRef)) return new List<PanelMul>();
            return proc.getPanelsUnder(proc.tab1).Where(r => r.Ref == NameRef && r.isWritten(proc)
                && (r.IsInline ? r.getAllAtribs1().Any(a => !string.IsNullOrWhiteSpace(a.getText())) : !r.IsEmptyText)).ToList();
        }

        /// <summary>
        /// The nested panels' elements (those of an inline panel in its place), then those of the
        /// panels that NameRef brings in.
        /// </summary>
        void procElements(XmlTextWriter w, FormProcGeneric proc, StringBuilder sb, string ofs)
        {
            foreach (PanelMul p in getPanelsOfElement())
            {
                if (!string.IsNullOrEmpty(p.Ref) || !p.isWritten(proc)) continue;
                if (!p.IsInline)
                    p.procTags(w, proc, sb, ofs + "  ");
                else
                {
                    p.procElements(w, proc, sb, ofs);
                    proc.afterPanelWriting(w, p);
                }
            }
            foreach (classes.fake.TabControl1 t in items.OfType<classes.fake.TabControl1>())
                if (t.IsSeparate) proc.writeInnerTab(t, w, sb);
            foreach (PanelMul r in getRefPanels(proc))
            {
                if (!r.IsInline)
                    r.procTags(w, proc, sb, ofs + "  ");
                else
                {
                    r.procElements(w, proc, sb, ofs);
                    proc.afterPanelWriting(w, r);
                }
            }
        }

        /// <summary>Fields, barcodes included, of this panel only.</summary>
        public List<ITagableAttrib> getOwnTagables()
        {
            return items.OfType<ITagableAttrib>().ToList();
        }

        /// <summary>
        /// The fields that are attributes of the panel's element: its own and those of its inline
        /// panels, a Ref'd one too (the form may load it from the element it is written into).
        /// </summary>
        public List<IEditableAtrib> getElementAtribs()
        {
            List<IEditableAtrib> res = getOwnAtribs();
            foreach (PanelMul p in getPanels())
                if (p.IsInline) res.AddRange(p.getElementAtribs());
            return res;
        }

        /// <summary>The first nested panel with the Ref; null when there is none.</summary>
        public PanelMul findPanelsByRef(string name)
        {
            return getAllPanels().Find(p => p.Ref == name);
        }

        public List<PanelMul> findSomePanels(Func<PanelMul, bool> cond)
        {
            return getAllPanels().Where(cond).ToList();
        }

        public Barcode1 findBarcode()
        {
            Barcode1 b = items.OfType<Barcode1>().FirstOrDefault();
            foreach (PanelMul p in getPanels())
                if (b == null) b = p.findBarcode();
            return b;
        }

        /// <summary>The text the user gave in the panel and the nested ones; calculated fields are left out.</summary>
        public virtual string getAllText()
        {
            StringBuilder s = new StringBuilder();
            foreach (IEditableAtrib a in getAllAtribs1())
                if (!(a is TextBox1 tb && tb.AC)) s.Append(a.getText().Trim());
            return s.ToString();
        }

        public bool IsEmptyText
        {
            get { return string.IsNullOrWhiteSpace(getAllText()); }
        }

        public void processAllAtribs(Action<IEditableAtrib> act)
        {
            getAllAtribs1().ForEach(act);
        }

        public List<ITagableAttrib> getAtribsById(string id)
        {
            return getAllAtribs1().Where(a => a.Id == id).Cast<ITagableAttrib>().ToList();
        }

        /// <summary>The trimmed text of the text field with the Id; null when there is none.</summary>
        public string findTextBoxValueTrimmed(string id)
        {
            TextBox1 tb = findTextBoxById(id);
            return tb == null ? null : tb.Text.Trim();
        }

        public void setValueToTextBoxByIdIfAC(string id, string val)
        {
            foreach (TextBox1 tb in getAllAtribs1().OfType<TextBox1>())
                if (tb.Id == id) tb.setTextIfAC(val);
        }

        /// <summary>The fields of the panel's element from the node's attributes (FormProcGeneric.setValuesToPanelWithStates).</summary>
        public void setValuesFromAtribsTopLevel(XmlNode node)
        {
            proc.setValuesToPanelWithStates(this, node);
        }

        /// <summary>The fields of the panel's element from the node's attributes, the nested panels from its child elements.</summary>
        public void setValuesFromAtribs(XmlNode node)
        {
            proc.setValuesToPanelWithStatesFull(this, node);
        }

        /// <summary>
        /// A panel the user may switch off is on when the file has its node, unless a database save
        /// marked it off.
        /// </summary>
        public void restoreExcl(XmlNode node)
        {
            if (IsExcludable && AutoActive) Excluded = node == null || XmlUtils.ReadAttr(node, ATTR_EXCL) == "1";
        }
    }
}
