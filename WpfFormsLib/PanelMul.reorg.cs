using System;
using System.Collections.Generic;
using System.Linq;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;

namespace WpfFormsLib
{
    /// <summary>
    /// Panels the form's code writes itself, pages of a page set (repeated, or the content of its
    /// first page), finding panels and fields.
    /// </summary>
    public partial class PanelMul
    {
        /// <summary>The page set the panel is a page of; null for another panel.</summary>
        public TabControl1 OwnerTabs { get; internal set; }

        /// <summary>A page after the first of a page set with Union: it is the first page's content.</summary>
        public bool IsUnionMember
        {
            get { return OwnerTabs != null && OwnerTabs.IsUnionInFirst && OwnerTabs.PanelFirst != this; }
        }

        /// <summary>The pages after this one when it is the first page of a page set with Union.</summary>
        public List<PanelMul> getUnionPages()
        {
            if (OwnerTabs == null || !OwnerTabs.IsUnionInFirst || OwnerTabs.PanelFirst != this) return new List<PanelMul>();
            return OwnerTabs.getPanels().Skip(1).ToList();
        }

        /// <summary>The panels whose elements are inside this panel's element, in order.</summary>
        public List<PanelMul> getPanelsOfElement()
        {
            return getPanels().Where(p => !p.IsUnionMember && (p.OwnerTabs == null || !p.OwnerTabs.IsSeparate))
                .Concat(getUnionPages()).ToList();
        }

        /// <summary>A page of the form (not of a page set).</summary>
        public bool IsPage
        {
            get { return ParentPanel == null && OwnerTabs == null; }
        }

        /// <summary>The layout node of the panel.</summary>
        public System.Xml.XmlNode getGridNode()
        {
            return Fake.Node;
        }

        /// <summary>Puts a barcode with the code on a row of its own at the panel's top.</summary>
        internal void addBarcode(string code)
        {
            foreach (System.Windows.UIElement c in child.Children)
                System.Windows.Controls.Grid.SetRow(c, System.Windows.Controls.Grid.GetRow(c) + 1);
            child.RowDefinitions.Insert(0, new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });
            Barcode1 b = new Barcode1 { TagName = code };
            System.Windows.Controls.Grid.SetColumnSpan(b, Math.Max(1, child.ColumnDefinitions.Count));
            child.Children.Add(b);
            items.Insert(0, b);
        }

        /// <summary>The pages of its page set or of the form, or the panels of its parent panel.</summary>
        public List<PanelMul> getSiblings()
        {
            if (OwnerTabs != null) return OwnerTabs.getPanels();
            if (IsPage) return proc.getPages();
            return ParentPanel == null ? new List<PanelMul>() : ParentPanel.getPanels().Where(p => p.ParentPanel == ParentPanel).ToList();
        }

        /// <summary>Takes the panel away from its parent panel, or the page from its page set.</summary>
        public void removeFromOwner()
        {
            if (OwnerTabs != null) OwnerTabs.removePage(this);
            else if (IsPage) proc.tab1.Items.Remove(FormProcGeneric.getTabItemByElement(this));
            else ParentPanel.removePanel(this);
        }

        /// <summary>The panel that holds the element; null when there is none.</summary>
        public static PanelMul getFirstParentPanelMul(System.Windows.FrameworkElement e)
        {
            return CommonWpfLib.utils.CommonHelper.getFirstParentByType(e, typeof(PanelMul)) as PanelMul;
        }

        /// <summary>Puts the value into the text field with the TagName while it is calculated (TextBox1.setTextIfAC).</summary>
        public void setValueToTextBoxByTagNameIfAC(string tag, string val)
        {
            TextBox1 tb = findTextBoxByTagName(tag);
            if (tb != null) tb.setTextIfAC(val);
        }

        /// <summary>Puts the value into the field of any kind with the TagName.</summary>
        public void setValueToAnyAtribByTagName(string tag, string val)
        {
            IEditableAtrib a = getAllAtribs1().Find(x => x.TagName == tag);
            if (a != null) a.setText(val);
        }

        /// <summary>The field with the TagName in the panel, or in the panels written inside it (NameRef); null when there is none.</summary>
        public IEditableAtrib findAtribByTagNameWithRefs(string tag)
        {
            IEditableAtrib a = findAtribByTagName(tag);
            if (a != null || string.IsNullOrEmpty(NameRef)) return a;
            return proc.getPanelsUnder(proc.tab1).Where(p => p.Ref == NameRef)
                .Select(p => p.findAtribByTagName(tag)).FirstOrDefault(x => x != null);
        }

        public List<PanelMul> findPanelsByTagName(string tag)
        {
            return getAllPanels().Where(p => p.TagName == tag).ToList();
        }

        public IEditableAtrib findAtribById(string id)
        {
            return getAllAtribs1().Find(a => a.Id == id);
        }

        public List<IEditableAtrib> getAllAtribsByTagName(string tag)
        {
            return getAllAtribs1().Where(a => a.TagName == tag).ToList();
        }

        /// <summary>The trimmed text of the text field with the TagName; null when there is none.</summary>
        public string findTextBoxValueByTagNameTrimmed(string tag)
        {
            TextBox1 tb = findTextBoxByTagName(tag);
            return tb == null ? null : tb.Text.Trim();
        }

        /// <summary>
        /// Layout Pass="1": in a file the form's code writes the panel (it is Pass); a database save
        /// writes it in its place.
        /// </summary>
        public bool IsWrittenByForm
        {
            get { return Fake != null && Fake.Pass; }
        }

        public List<ITagableAttrib> getAtribsByCondi(Func<ITagableAttrib, bool> cond)
        {
            return getAllAtribs1().Cast<ITagableAttrib>().Where(cond).ToList();
        }

        /// <summary>The trimmed text of the text field with the Id; "0" when it is empty or missing.</summary>
        public string findTextBoxValueByIdTrimmedOrZero(string id)
        {
            string s = findTextBoxValueTrimmed(id);
            return string.IsNullOrEmpty(s) ? "0" : s;
        }
    }
}
