using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsLib.forms
{
    /// <summary>What the host asks of a 2018 form: calculate, check, go to a finding, and the razdel commands.</summary>
    public interface IProc2018
    {
        PanelLight getFirstPanel();
        List<PanelError> calc();
        List<PanelError> control();
        void navigateToError(PanelError e, string pathExt, int i);
        void razdelAdd();
        void razdelCopy();
        void razdelDelete();
        void razdelExclude(bool excluded);
    }

    /// <summary>
    /// A 2018 form on the screen: the tree of its razdels (tree1) on the left; choosing one shows
    /// its element as a PanelMul made from the element's layout (beforeVisualize, visualize1,
    /// afterVisualize), and leaving it writes the panel back into the element. The host's razdel
    /// commands add, copy, delete and switch off the chosen razdel.
    /// </summary>
    public partial class proc2018_hierar : proc2018_generic, IProc2018
    {
        object tree1Obj, curItemObj, centerObj, rootObj, curPanelObj;
        PanelLight curLight;

        public TreeView tree1
        {
            get { return (TreeView)tree1Obj; }
            set { tree1Obj = value; }
        }

        public TreeViewItem curTreeViewItem
        {
            get { return (TreeViewItem)curItemObj; }
            set { curItemObj = value; }
        }

        DockPanel2018 dockCenter
        {
            get { return (DockPanel2018)centerObj; }
        }

        /// <summary>Builds the razdels and the screen, then the references and the abonent's values; shows the first razdel.</summary>
        public override void init(XmlDocument doc)
        {
            initModel(doc);
            tab1 = new TabControl();
            tree1 = new TreeView { MinWidth = 220 };
            tree1.SelectedItemChanged += (s, e) =>
            {
                try
                {
                    saveCurrentPage1();
                    curTreeViewItem = tree1.SelectedItem as TreeViewItem;
                    visualizeViaTree();
                }
                catch (Exception ex)
                {
                    engineLib.runEx(ex);
                }
            };
            centerObj = new DockPanel2018();
            DockPanel root = new DockPanel();
            ScrollViewer left = new ScrollViewer { Content = tree1, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            DockPanel.SetDock(left, Dock.Left);
            root.Children.Add(left);
            addToCenterDock(dockCenter);
            dockCenter.putContentLast();
            root.Children.Add(dockCenter);
            rootObj = root;
            refreshTree(null);
        }

        /// <summary>Lets the form add its own parts to the area that shows the razdel.</summary>
        protected virtual void addToCenterDock(DockPanel docCenter)
        {
        }

        /// <summary>The screen, its shown razdel again from the data (with what the form's init set after the tree was made).</summary>
        public override FrameworkElement getElementToPutInNabivalka()
        {
            curLight = null;
            visualizeViaTree();
            return (FrameworkElement)rootObj;
        }

        #region tree

        /// <summary>
        /// The tree again, the razdel of select (else the first) chosen: at the top the root when it is
        /// shown (IsRootShown), else the razdels below it (the first is the title) and, after them, each repeatable razdel that is not
        /// inside another one or a file of its own (certificates, persons, rows), each with the
        /// razdels below it.
        /// </summary>
        void refreshTree(PanelHierar select)
        {
            curLight = null;
            if (tree1 == null) return;
            tree1.Items.Clear();
            if (IsRootShown) tree1.Items.Add(getTreeViewItemFromHierar(hierarMain));
            else foreach (PanelHierar h in hierarMain.listChildHierarhs.Where(x => !isTreeTop(x)))
                if (h.IsShownInTree) addTreeItems(tree1.Items, h);
            foreach (PanelHierar h in getAllHierars().Where(isTreeTop))
                if (h.IsShownInTree) addTreeItems(tree1.Items, h);
            PanelHierar h1 = select ?? (IsRootShown ? hierarMain : hierarMain.listChildHierarhs.Count > 0 ? hierarMain.listChildHierarhs[0] : null);
            if (h1 != null && h1.ParentTreeViewItem != null) h1.ParentTreeViewItem.IsSelected = true;
        }

        /// <summary>A repeatable razdel with no repeatable one above it, nor one written to a file of its own (ExtraPrefix): an item at the top of the tree.</summary>
        bool isTreeTop(PanelHierar h)
        {
            if (!h.IsClonable) return false;
            for (PanelHierar p = h.Parent; p != null; p = p.Parent)
                if (p.IsClonable || !string.IsNullOrEmpty(p.ExtraPrefix)) return false;
            return true;
        }

        /// <summary>The tree item of the razdel and of those below it that are shown (IsShownInTree), but those at the top of the tree.</summary>
        public TreeViewItem getTreeViewItemFromHierar(PanelHierar h)
        {
            TreeViewItem ti = new TreeViewItem { Header = new PanelTreeViewItem(h, this), IsExpanded = true, Tag = h };
            h.ParentTreeViewItem = ti;
            if (!h.IsFlat)
                foreach (PanelHierar c in h.listChildHierarhs)
                    if (c.IsShownInTree && !isTreeTop(c)) addTreeItems(ti.Items, c);
            return ti;
        }

        PanelHierar curHierar
        {
            get { return curTreeViewItem == null ? curHierarNoScreen : curTreeViewItem.Tag as PanelHierar; }
        }

        /// <summary>The element of the chosen razdel; null when none is chosen.</summary>
        public PanelLight getCurPanelLight()
        {
            return curHierar == null ? null : curHierar.Light;
        }

        /// <summary>The panel that shows the chosen razdel; null when there is none.</summary>
        public PanelMul getCurrentPanelMul()
        {
            return (PanelMul)curPanelObj;
        }

        /// <summary>
        /// Shows the chosen razdel (when the form has its screen): beforeVisualize, visualize1,
        /// afterVisualize; the sort button when the form sorts it. The switch of the panel shown
        /// till now stays with its element.
        /// </summary>
        public void visualizeViaTree()
        {
            if (curLight != null && getCurrentPanelMul() != null) curLight.Excluded = getCurrentPanelMul().Excluded;
            PanelLight light = getCurPanelLight();
            shownFields.Clear();
            curPanelObj = null;
            curLight = null;
            if (light == null || centerObj == null) return;
            beforeVisualize(light);
            PanelMul pm = visualize1(light);
            curPanelObj = pm;
            curLight = pm == null ? null : light;
            dockCenter.setPanelMul(pm, curHierar.DisplayName);
            afterVisualize(light);
            showSortButton(light);
        }

        protected virtual void beforeVisualize(PanelLight light)
        {
        }

        /// <summary>The panel made from the element's layout and filled from it; null for an element without a layout.</summary>
        protected virtual PanelMul visualize1(PanelLight light)
        {
            if (light.Fake == null) return null;
            PanelMul pm = (PanelMul)createElement(light.Fake);
            fillPanelMul(this, pm, light, shownFields);
            setHandlers(pm);
            return pm;
        }

        protected virtual void afterVisualize(PanelLight light)
        {
        }

        /// <summary>Writes what the shown panel holds back into its element; marks the form changed when something did.</summary>
        public override void saveCurrentPage1()
        {
            PanelMul pm = getCurrentPanelMul();
            if (pm == null || curLight == null) return;
            string before = curLight.getFullText();
            readPanelMul(pm, curLight);
            if (nabi != null && before != curLight.getFullText()) nabi.setMody(true);
        }

        public void saveCurrentSpravka()
        {
            saveCurrentPage1();
        }

        /// <summary>The shown razdel again, with the values calculated.</summary>
        protected override void afterCalc2018()
        {
            curLight = null;
            visualizeViaTree();
        }

        protected override void afterLoad2018()
        {
            refreshTree(null);
        }

        #endregion

        #region razdels

        /// <summary>Adds an empty razdel like the chosen one after the last of its kind.</summary>
        public virtual void razdelAdd()
        {
            PanelHierar h = getClonableCur();
            if (h == null) return;
            saveCurrentPage1();
            PanelHierar n = createHierarhFromElemNode(h.getNodeElem(), h.Parent, null);
            razdelAddAfter(n.Light);
            refreshTree(n);
        }

        /// <summary>Adds a razdel like the chosen one with its values (beforeLoadAtRazdelCoping may change them first).</summary>
        public virtual void razdelCopy()
        {
            PanelHierar h = getClonableCur();
            if (h == null) return;
            saveCurrentPage1();
            XmlDocument d = new XmlDocument();
            d.LoadXml(h.Light.serializeToString(new System.Text.UTF8Encoding(false), true));
            beforeLoadAtRazdelCoping(d.DocumentElement);
            PanelHierar n = createHierarhFromElemNode(h.getNodeElem(), h.Parent, null);
            runAsDatabase(() => loadHierar(n, d.DocumentElement));
            razdelAddAfter(n.Light);
            refreshTree(n);
        }

        PanelHierar getClonableCur()
        {
            PanelHierar h = curHierar;
            if (h != null && h.IsClonable && h.Parent != null) return h;
            engineLib.tell("Выбранный раздел не повторяется");
            return null;
        }

        /// <summary>Deletes the chosen razdel when it is not the only one of its kind and the user agrees.</summary>
        public virtual void razdelDelete()
        {
            PanelHierar h = curHierar;
            if (h == null || h.Parent == null) return;
            if (!h.IsClonable || h.Parent.getChildsByTagName(h.TagName).Count < 2)
            {
                engineLib.tell("Нельзя удалить единственный раздел \"" + h.DisplayName + "\"");
                return;
            }
            if (!engineLib.ask("Удалить раздел \"" + h.DisplayName + "\"?")) return;
            int i = h.Parent.listChildHierarhs.IndexOf(h);
            h.Parent.listChildHierarhs.Remove(h);
            curLight = null;
            refreshTree(h.Parent.listChildHierarhs.Count > 0 ? h.Parent.listChildHierarhs[Math.Max(0, i - 1)] : h.Parent);
        }

        /// <summary>Switches the chosen razdel off or on, when it may be.</summary>
        public virtual void razdelExclude(bool excluded)
        {
            PanelHierar h = curHierar;
            if (h == null) return;
            if (!h.Light.IsExcludable)
            {
                engineLib.tell("Раздел \"" + h.DisplayName + "\" нельзя отключить");
                return;
            }
            saveCurrentPage1();
            h.Light.Excluded = excluded;
            PanelMul pm = getCurrentPanelMul();
            if (pm != null) pm.Excluded = excluded;
            razdelExcludeChange(h.Light, pm);
            ((PanelTreeViewItem)h.ParentTreeViewItem.Header).setDisplay();
        }

        /// <summary>Runs on the copied razdel's saved element before the copy is loaded from it.</summary>
        protected virtual void beforeLoadAtRazdelCoping(XmlNode node)
        {
        }

        /// <summary>Runs after the razdel has been switched off or on.</summary>
        protected virtual void razdelExcludeChange(PanelLight light, PanelMul pm)
        {
        }

        #endregion

        /// <summary>Shows the finding's razdel and puts the cursor into its value's field.</summary>
        public virtual void navigateToError(PanelError e, string pathExt, int i)
        {
            PanelHierar h = e == null ? null : e.Light != null ? e.Light.ParentHierar : e.TreeViewItem == null ? null : e.TreeViewItem.Tag as PanelHierar;
            if (h == null || h.ParentTreeViewItem == null) return;
            h.ParentTreeViewItem.IsSelected = true;
            IEditableAtrib f;
            if (e.Atrib != null && shownFields.TryGetValue(e.Atrib, out f) && f is UIElement ui)
                ui.Dispatcher.BeginInvoke(new Action(() => ui.Focus()), System.Windows.Threading.DispatcherPriority.Loaded);
        }
    }
}
