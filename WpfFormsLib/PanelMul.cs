using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;

namespace WpfFormsLib
{
    /// <summary>
    /// A panel of a form, made from a GridSplittered2 of the layout: a bordered grid whose rows hold
    /// cells (labels and fields), nested panels and page sets. Written as the element TagName.
    /// </summary>
    public partial class PanelMul : Border, ITagablePanel
    {
        public string Id { get; set; }
        public string TagName { get; set; }
        public string Descr { get; set; }
        /// <summary>Fixed attributes of the panel's element, from the layout.</summary>
        public Dictionary<string, string> Atribs { get; private set; }
        /// <summary>The panel and all inside it are not written or checked.</summary>
        public bool Pass { get; set; }
        bool excluded;

        /// <summary>
        /// The panel is switched off: not checked, written only for the database, its fields
        /// disabled.
        /// </summary>
        public bool Excluded
        {
            get { return excluded; }
            set
            {
                excluded = value;
                child.IsEnabled = !value;
                if (value)
                    foreach (PanelMul u in getUnionPages()) u.Excluded = true;
            }
        }

        /// <summary>The user may add, copy and delete panels like this one.</summary>
        public bool IsClonable { get; set; }
        /// <summary>The user may switch the panel off and on.</summary>
        public bool IsExcludable { get; set; }
        /// <summary>The layout part the panel was made from; copies are made from it.</summary>
        public GridSplittered2 Fake { get; private set; }
        /// <summary>The panel this one is nested in; null for a page or a page of a page set.</summary>
        public PanelMul ParentPanel { get; private set; }
        /// <summary>At least one field of the panel must be filled.</summary>
        public bool Required { get; set; }
        public FormProcGeneric proc;
        /// <summary>The inner grid: one row for each layout row.</summary>
        public Grid child;
        /// <summary>Fields, nested panels and page sets in layout order.</summary>
        readonly List<FrameworkElement> items = new List<FrameworkElement>();

        public PanelMul()
        {
            Atribs = new Dictionary<string, string>();
            child = new Grid();
            Child = child;
            BorderThickness = new Thickness(1);
            BorderBrush = System.Windows.Media.Brushes.LightGray;
            Margin = new Thickness(2);
            Padding = new Thickness(2);
        }

        /// <summary>
        /// Fills the panel from its layout: the grid gets a row for each layout row and a column
        /// for each cell, a nested panel or page set spanning the row; the row's first label names
        /// its fields in error messages.
        /// </summary>
        public void initFromFake(GridSplittered2 g, FormProcGeneric proc)
        {
            this.proc = proc;
            Id = g.Id;
            TagName = g.TagName;
            Descr = g.Descr;
            Atribs = g.Atribs;
            Required = g.Required;
            Fake = g;
            IsClonable = g.IsClonable;
            IsExcludable = g.IsExcludable;
            Excluded = g.Excluded;
            NameRef = g.NameRef;
            Ref = g.Ref;
            PassHalf = g.PassHalf;
            Pass = g.Pass;
            int cols = 1;
            foreach (List<IFake> row in g.Rows) cols = Math.Max(cols, row.Count);
            for (int c = 0; c < cols; c++)
                child.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            foreach (List<IFake> row in g.Rows)
            {
                int r = child.RowDefinitions.Count;
                child.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                string label = null;
                for (int c = 0; c < row.Count; c++)
                {
                    IFake f = row[c];
                    FrameworkElement e = proc.createElement(f);
                    AttribFakeGeneric a = f as AttribFakeGeneric;
                    if (a != null && a.Kind == AttribFakeGeneric.KIND_LABEL)
                    {
                        if (label == null) label = a.Text;
                    }
                    else
                    {
                        if (e is TextBox1 tb)
                        {
                            tb.RefErrDescr = label;
                            tb.proc = proc;
                        }
                        else if (e is DatePicker1 dp) dp.RefErrDescr = label;
                        else if (e is PanelMul inner) inner.ParentPanel = this;
                        items.Add(e);
                    }
                    FrameworkElement cell = proc.wrapCell(e, f);
                    Grid.SetRow(cell, r);
                    Grid.SetColumn(cell, c);
                    if (a == null) Grid.SetColumnSpan(cell, cols);
                    child.Children.Add(cell);
                }
            }
            afterSetChild();
        }

        /// <summary>The nested panels and the pages of the page sets; a panel the form's code has taken out of the grid is none.</summary>
        public List<PanelMul> getPanels()
        {
            List<PanelMul> res = new List<PanelMul>();
            foreach (FrameworkElement e in items)
            {
                if (e is PanelMul p)
                {
                    if (p.Parent == child) res.Add(p);
                }
                else if (e is TabControl1 t) res.AddRange(t.getPanels());
            }
            return res;
        }

        /// <summary>All nested panels, depth first.</summary>
        public List<PanelMul> getAllPanels()
        {
            List<PanelMul> res = new List<PanelMul>();
            foreach (PanelMul p in getPanels())
            {
                res.Add(p);
                res.AddRange(p.getAllPanels());
            }
            return res;
        }

        /// <summary>Puts the panel on a row of its own right after p, one of this panel's own.</summary>
        public void insertPanelAfter(PanelMul p, PanelMul added)
        {
            int row = Grid.GetRow(p);
            foreach (UIElement c in child.Children)
                if (Grid.GetRow(c) > row) Grid.SetRow(c, Grid.GetRow(c) + 1);
            child.RowDefinitions.Insert(row + 1, new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(added, row + 1);
            Grid.SetColumnSpan(added, child.ColumnDefinitions.Count);
            child.Children.Add(added);
            items.Insert(items.IndexOf(p) + 1, added);
            added.ParentPanel = this;
        }

        /// <summary>Takes one of this panel's own panels away, with its row.</summary>
        public void removePanel(PanelMul p)
        {
            int row = Grid.GetRow(p);
            child.Children.Remove(p);
            child.RowDefinitions.RemoveAt(row);
            foreach (UIElement c in child.Children)
                if (Grid.GetRow(c) > row) Grid.SetRow(c, Grid.GetRow(c) - 1);
            items.Remove(p);
        }

        public TextBox1 findTextBoxById(string id)
        {
            foreach (IEditableAtrib a in getAllAtribs1())
                if (a is TextBox1 && a.Id == id) return (TextBox1)a;
            return null;
        }

        public PanelMul findPanelById(string id)
        {
            return getAllPanels().Find(p => p.Id == id);
        }

        public PanelMul findPanelByTagName(string tag)
        {
            return getAllPanels().Find(p => p.TagName == tag);
        }

        /// <summary>Fields of this panel only, not of the nested ones.</summary>
        public List<IEditableAtrib> getOwnAtribs()
        {
            List<IEditableAtrib> res = new List<IEditableAtrib>();
            foreach (FrameworkElement e in items)
                if (e is IEditableAtrib a) res.Add(a);
            return res;
        }

        /// <summary>Fields of this panel and of all nested panels.</summary>
        public List<IEditableAtrib> getAllAtribs1()
        {
            List<IEditableAtrib> res = getOwnAtribs();
            foreach (PanelMul p in getPanels()) res.AddRange(p.getAllAtribs1());
            return res;
        }

        public TextBox1 findTextBoxByTagName(string tag)
        {
            foreach (IEditableAtrib a in getAllAtribs1())
                if (a is TextBox1 && a.TagName == tag) return (TextBox1)a;
            return null;
        }

        public void setValueToTextBoxByTagName(string tag, string val)
        {
            TextBox1 tb = findTextBoxByTagName(tag);
            if (tb != null) tb.setText(val);
        }

        public void setValueToTextBoxById(string id, string val)
        {
            foreach (IEditableAtrib a in getAllAtribs1())
                if (a is TextBox1 && a.Id == id) a.setText(val);
        }

        /// <summary>
        /// Writes the panel as the element proc.processTagNameOfNode gives: the fields through
        /// proc.writeTagableAttrib (the form decides attribute or element), then the nested panels
        /// and page sets. An inline panel (PassHalf or without a TagName) writes its content into
        /// the enclosing element.
        /// </summary>
        public virtual void procTags(XmlTextWriter w, FormProcGeneric proc, StringBuilder sb, string ofs = "")
        {
            if (!isWritten(proc)) return;
            if (IsInline)
                procContent(w, proc, sb, ofs);
            else
            {
                proc.beforeOpenTagWriting(w, this);
                string tag = proc.processTagNameOfNode(this);
                proc.start(w, tag);
                proc.afterOpenTagWriting(w, this, tag);
                if (Excluded) proc.attr(w, ATTR_EXCL, "1");
                procContent(w, proc, sb, ofs);
                proc.beforeElementEnding(w, this);
                proc.end(w);
                proc.afterElementEnding(w, this);
            }
            proc.afterPanelWriting(w, this);
        }

        /// <summary>
        /// Writes the panel's content into the current element: all the attributes first (its
        /// inline panels' too), then the elements.
        /// </summary>
        public void procContent(XmlTextWriter w, FormProcGeneric proc, StringBuilder sb, string ofs)
        {
            if (proc.MarkedPanel == this) proc.attr(w, classes.nabivalka.shematron.Tester.ATTR_CONTEXT, "1");
            if (proc.IsFieldsElements)
            {
                procInOrder(w, proc, sb, ofs);
                return;
            }
            procAttribs(w, proc);
            procElements(w, proc, sb, ofs);
        }

        /// <summary>The panel's own checks beyond those of its fields.</summary>
        public virtual void check(List<ErrorItem> res, FormProcGeneric proc)
        {
        }
    }
}
