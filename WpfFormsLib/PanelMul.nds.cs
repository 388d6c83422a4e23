using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;

namespace WpfFormsLib
{
    /// <summary>
    /// Panels made afresh from their layout and given another panel's content, panels written to
    /// text, fields left out of a file's element, and the hooks of panel classes a layout names.
    /// </summary>
    public partial class PanelMul
    {
        /// <summary>The panels made by getInitialPanel, by what they show (their inner grid, or what afterSetChild made of it), so that another panel can take it over.</summary>
        static readonly ConditionalWeakTable<UIElement, PanelMul> initialByGrid = new ConditionalWeakTable<UIElement, PanelMul>();
        /// <summary>The TagNames of the fields that a file leaves out of this panel's element (setAtribsToPass).</summary>
        readonly HashSet<string> passedTags = new HashSet<string>();

        /// <summary>Loading the panel's element sets whether it is switched off (restoreExcl, setValuesToPanelWithStates); off: the panel keeps its state.</summary>
        public virtual bool AutoActive { get; set; } = true;

        /// <summary>Runs once the panel's fields and nested panels are made, or taken over (takeChild).</summary>
        public virtual void afterSetChild()
        {
        }

        /// <summary>What the host tells of the picked panel.</summary>
        public virtual string getCustomInfo()
        {
            return Descr ?? TagName;
        }

        /// <summary>
        /// Loads the nested panels from the panel's element n, the repeatable ones first made
        /// (clonePanel, after the last) or taken away to as many as n has elements of their tag;
        /// setValuesAndStates1 sets a field from a node.
        /// </summary>
        public virtual void restoreInnerNodes(XmlNode n, Func<PanelMul, PanelMul> clonePanel, Action<ITagableAttrib, XmlNode> setValuesAndStates1, FormProcGeneric proc)
        {
            foreach (string tag in getPanelsOfElement().Where(p => p.IsClonable && !p.IsInline).Select(p => p.TagName).Distinct().ToList())
                fitToCount(getPanelsOfElement().Where(p => p.TagName == tag).ToList(), n.SelectNodes(tag).Count, clonePanel);
            proc.loadPanels(getPanelsOfElement(), n);
        }

        /// <summary>A new panel made from the layout of this one, in the same place of the model (not yet shown).</summary>
        public PanelMul getInitialPanel(FormProcGeneric proc)
        {
            PanelMul p = (PanelMul)proc.getElementFromIFake(Fake);
            p.OwnerTabs = OwnerTabs;
            p.ParentPanel = ParentPanel;
            initialByGrid.Add(p.Child, p);
            return p;
        }

        /// <summary>
        /// The panel shows what a panel made by getInitialPanel showed (its inner grid, with its
        /// fields and nested panels), instead of its own.
        /// </summary>
        public void takeChild(UIElement grid)
        {
            PanelMul from;
            if (grid == null || !initialByGrid.TryGetValue(grid, out from))
                throw new InvalidOperationException("Панель может взять только содержимое панели, созданной по макету");
            child = from.child;
            Child = grid;
            items.Clear();
            items.AddRange(from.items);
            foreach (PanelMul p in items.OfType<PanelMul>()) p.ParentPanel = this;
            child.IsEnabled = !Excluded;
            afterSetChild();
        }

        /// <summary>The page sets of this panel (not of nested panels).</summary>
        public List<TabControl1> getInnerTabs()
        {
            return items.OfType<TabControl1>().ToList();
        }

        /// <summary>
        /// The panel's element as text, written as proc is set to write, in the form's encoding (a
        /// UTF-8 form's text starts with the byte-order mark).
        /// </summary>
        public virtual string serializeToXml(FormProcGeneric proc)
        {
            MemoryStream ms = new MemoryStream();
            XmlTextWriter w = new XmlTextWriter(ms, proc.getEncoding());
            procTags(w, proc, new StringBuilder(), "");
            w.Flush();
            return proc.getEncoding().GetString(ms.ToArray());
        }

        /// <summary>The panel's element as text with all a database save keeps (switched-off parts, calculated states).</summary>
        public string serializeToXmlFull(FormProcGeneric proc)
        {
            string res = null;
            proc.runAsDatabase(() => res = serializeToXml(proc));
            return res;
        }

        /// <summary>A file writes the fields with these TagNames not in this panel's element (until clearExtraAtribs).</summary>
        public void setAtribsToPass(string[] tags)
        {
            passedTags.UnionWith(tags);
        }

        public void clearExtraAtribs()
        {
            passedTags.Clear();
        }

        /// <summary>The field with the TagName in the panel or the nested ones; null when there is none.</summary>
        public IEditableAtrib findAtribByTagName(string tag)
        {
            return getAllAtribs1().Find(a => a.TagName == tag);
        }

        /// <summary>The panel around p, or the panel holding p's page set; null for a page of the form.</summary>
        public static PanelMul getFirstParentPanelMul(PanelMul p)
        {
            if (p.ParentPanel != null) return p.ParentPanel;
            return p.OwnerTabs == null ? null : CommonWpfLib.utils.CommonHelper.getFirstParentByType(p.OwnerTabs, typeof(PanelMul)) as PanelMul;
        }
    }
}
