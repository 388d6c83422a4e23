using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib.forms;

namespace WpfFormsLib.classes.fake
{
    /// <summary>
    /// A page set with its own toolbar (pages added, copied, deleted), its switch and a free area
    /// below the pages; a set whose pages are written inside an element of its own (Union) or
    /// loaded by the form's code is written and loaded apart from its page's other panels.
    /// </summary>
    public partial class TabControl1
    {
        /// <summary>The toolbar above the pages.</summary>
        public ToolBar toolBar1;
        /// <summary>The area below the pages.</summary>
        public Grid gridBottom;
        /// <summary>The part of the top right that holds the switch.</summary>
        public StackPanel stackRight;
        /// <summary>Checked while the set is switched off.</summary>
        public CheckBox cbExclude;
        /// <summary>What the page holding the set shows: the toolbar, the pages and the area below.</summary>
        public HolderGrid Holder { get; private set; }
        /// <summary>Layout Union="tag": the element the pages are written in; null when there is none.</summary>
        public string Union { get; set; }

        /// <summary>The pages after the first are written inside the first page's element (layout Union="1").</summary>
        public bool IsUnionInFirst
        {
            get { return IsHasUnion && Union == null; }
        }

        /// <summary>Written (FormProcGeneric.writeInnerTab) and loaded (xmlLoadInnerTab) apart from the other panels of its page.</summary>
        public bool IsSeparate
        {
            get { return Union != null || IsPassAutoXmlLoad; }
        }

        /// <summary>The form's code loads the pages itself; the loader of the main document leaves them.</summary>
        public virtual bool IsPassAutoXmlLoad
        {
            get { return false; }
        }

        public TabControl1()
        {
            toolBar1 = new ToolBar();
            gridBottom = new Grid();
            stackRight = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            cbExclude = new CheckBox { Content = "Отключить", Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center };
            cbExclude.Click += (s, e) => exclude1();
            DockPanel top = new DockPanel();
            DockPanel.SetDock(stackRight, Dock.Right);
            top.Children.Add(stackRight);
            top.Children.Add(toolBar1);
            Holder = new HolderGrid();
            Holder.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Holder.RowDefinitions.Add(new RowDefinition());
            Holder.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(this, 1);
            Grid.SetRow(gridBottom, 2);
            Holder.Children.Add(top);
            Holder.Children.Add(this);
            Holder.Children.Add(gridBottom);
            Holder.Loaded += (s, e) => toolBar1.Visibility = toolBar1.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>What the page holding a set shows: the toolbar in the top row, the pages, the area below.</summary>
        public class HolderGrid : Grid
        {
            public TabControl1 Tabs
            {
                get { return Children.OfType<TabControl1>().FirstOrDefault(); }
            }
        }

        /// <summary>A page's grid: a heading row, then the page's panel.</summary>
        public class PageGrid : Grid
        {
            public PanelMul Page
            {
                get { return Children.OfType<PanelMul>().FirstOrDefault(); }
            }
        }

        /// <summary>A tab of the set: the page under a heading of the page's name, scrolled.</summary>
        public TabItem addPage(string title, FrameworkElement page)
        {
            PageGrid g = new PageGrid();
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            g.RowDefinitions.Add(new RowDefinition());
            TextBlock head = new TextBlock { Text = (page as PanelMul)?.Descr ?? title, FontWeight = FontWeights.Bold, Margin = new Thickness(2) };
            g.Children.Add(head);
            Grid.SetRow(page, 1);
            g.Children.Add(page);
            return new TabItem
            {
                Header = title,
                Template = TabControlFake.getTemplateForTabItem(),
                Content = new ScrollViewer { Content = g, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto }
            };
        }

        /// <summary>
        /// Runs once the pages are made: the page commands of a repeatable page and the switch of a
        /// page that may be switched off.
        /// </summary>
        public virtual void afterTabsLoad(FormProcGeneric proc)
        {
            PanelMul first = PanelFirst;
            if (first == null) return;
            if (first.IsClonable)
            {
                addToolButton("Добавить лист", () => addOrCopyPage(false));
                addToolButton("Копировать лист", () => addOrCopyPage(true));
                addToolButton("Удалить лист", () => delete());
            }
            if (first.IsExcludable)
            {
                stackRight.Children.Add(cbExclude);
                cbExclude.IsChecked = Excluded;
            }
        }

        void addToolButton(string text, Action act)
        {
            Button b = new Button { Content = text };
            b.Click += (s, e) =>
            {
                try
                {
                    act();
                }
                catch (Exception ex)
                {
                    engineLib.runEx(ex);
                }
            };
            toolBar1.Items.Add(b);
        }

        /// <summary>Runs after the pages have been loaded from the element of the document that holds the set.</summary>
        public virtual void afterXmlLoad(XmlNode nMain, FormProcGeneric proc)
        {
        }

        PanelMul SelectedPage
        {
            get { return SelectedItem is TabItem ti ? getPanelFromTab(ti) : PanelLast; }
        }

        /// <summary>A page after the last one like the shown page, empty or (isCopy) with its values; its tab, shown.</summary>
        protected virtual TabItem addOrCopyPage(bool isCopy)
        {
            PanelMul cur = SelectedPage;
            string why = proc.isPanelCanBeCloned(cur);
            if (why != null)
            {
                engineLib.tell(why);
                return null;
            }
            PanelMul clone = proc.clonePanelPure(cur);
            if (isCopy && proc.isRazdelCanBeCopyWhileAdded(cur)) proc.copyPanelValues(cur, clone);
            if (!Excluded) setExcludeToChildPanel(clone);
            proc.afterPanelClone(cur, clone);
            TabItem ti = FormProcGeneric.getTabItemByElement(clone);
            SelectedItem = ti;
            return ti;
        }

        /// <summary>Deletes the shown page when the form lets it go and the user agrees; true when deleted.</summary>
        protected virtual bool delete()
        {
            return proc.deletePanelByUser(SelectedPage);
        }

        /// <summary>The user's switch: the set goes off or on as cbExclude says.</summary>
        protected virtual void exclude1()
        {
            Excluded = cbExclude.IsChecked == true;
            proc.OnPanelExcluding(PanelFirst);
        }

        /// <summary>A page of the set being switched on; it goes on.</summary>
        protected virtual void setExcludeToChildPanel(PanelMul p)
        {
            p.Excluded = false;
        }

        bool excludedOwn;

        /// <summary>The set's own switch, its pages left as they are.</summary>
        internal void setOwnExcluded(bool value)
        {
            excludedOwn = value;
            cbExclude.IsChecked = value;
        }

        /// <summary>Off: every page off; on: each page as setExcludeToChildPanel says (with Union="1" the first page only).</summary>
        void setExcluded(bool value)
        {
            excludedOwn = value;
            foreach (PanelMul p in IsUnionInFirst ? getPanels().Take(1) : getPanels())
            {
                if (value) p.Excluded = true;
                else setExcludeToChildPanel(p);
            }
            cbExclude.IsChecked = value;
        }

        /// <summary>Writes the pages (Union's element is written around them by FormProcGeneric.writeInnerTab).</summary>
        public virtual void write(XmlTextWriter w, FormProcGeneric proc, StringBuilder sb)
        {
            foreach (PanelMul p in getPanels())
                if (!p.IsUnionMember && string.IsNullOrEmpty(p.Ref)) p.procTags(w, proc, sb, "");
        }

        public PanelMul getPanelFromTab(TabItem ti)
        {
            return FormProcGeneric.getMainElementOfTabItem(ti) as PanelMul;
        }

        public PanelMul PanelLast
        {
            get { return getPanels().LastOrDefault(); }
        }

        public PanelMul PanelFirstIncluded
        {
            get { return getPanels().FirstOrDefault(p => !p.Excluded); }
        }

        public PanelMul PanelLastIncluded
        {
            get { return getPanels().LastOrDefault(p => !p.Excluded); }
        }

        public List<PanelMul> getPanelsByTagName(string tag)
        {
            return getPanels().SelectMany(p => new[] { p }.Concat(p.getAllPanels())).Where(p => p.TagName == tag).ToList();
        }

        /// <summary>Runs the action on each page with its number from 0.</summary>
        public void processPanels(Action<PanelMul, int> act)
        {
            List<PanelMul> pages = getPanels();
            for (int i = 0; i < pages.Count; i++) act(pages[i], i);
        }
    }
}
