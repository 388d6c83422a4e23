using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.refplugins;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// What the tax forms of generic_nbo_reorg add to every form: writing hooks (what a form
    /// settles before it is written, elements around a panel's, the names and values of its
    /// fields), the layout's formulas, reference plugins, and the pages the user adds and deletes.
    /// </summary>
    public abstract partial class FormProcGeneric
    {
        /// <summary>Runs before the form is written (a file, the database, print): the form settles what is written.</summary>
        protected virtual void beforeUploadActions()
        {
        }

        /// <summary>Runs before a panel's element is opened: the form may write elements before it.</summary>
        protected internal virtual void beforeOpenTagWriting(XmlTextWriter w, ITagablePanel pan)
        {
        }

        /// <summary>Runs after a panel's element has been closed: the form may write elements after it.</summary>
        protected internal virtual void afterElementEnding(XmlTextWriter w, ITagablePanel pan)
        {
        }

        /// <summary>The name a field is written under; its TagName by default.</summary>
        protected internal virtual string processTagName(ITagableAttrib a)
        {
            return a.TagName;
        }

        /// <summary>The value a text field is written with; its trimmed text by default.</summary>
        protected internal virtual string processAtrValue(TextBox1 tb)
        {
            return tb.getText().Trim();
        }

        /// <summary>The number in the text; 0 (with zeroIfNot) or NaN when it is none.</summary>
        public static double getDouble(string s, bool zeroIfNot)
        {
            return CommonLib.util.CommonUtils.getDouble(s, zeroIfNot);
        }

        /// <summary>Runs the action on every field of the form that is a T.</summary>
        public void processAll<T>(Action<T> act)
        {
            foreach (IEditableAtrib a in getAtribsUnder(tab1))
                if (a is T t) act(t);
        }

        /// <summary>
        /// Puts the text into the field; from a database save, the calculated state from the
        /// node's attribute named suffix (written by writeTagableAttrib for an element's text).
        /// </summary>
        public void setACattrPureWithText(TextBox1 tb, XmlNode node, string suffix, string text)
        {
            tb.setText(text);
            XmlAttribute ac = node.Attributes[suffix];
            if (IsDatabaseSaveLoad && ac != null) tb.AC = ac.Value == "1";
        }

        /// <summary>The calculation of a field's layout formula; root is the field's page.</summary>
        protected virtual CalcedItemGeneric getCalcItem(IEditableAtrib t, FrameworkElement root, FormProcGeneric proc)
        {
            return new CalcedItemGeneric(t, root, proc);
        }

        /// <summary>Each calculated field with a formula, in page order, gets the formula's value.</summary>
        protected void calcAuto()
        {
            List<CalcedItemGeneric> items = new List<CalcedItemGeneric>();
            foreach (IEditableAtrib a in getAtribsUnder(tab1))
                if (a is TextBox1 tb && tb.IsHasFormula)
                    items.Add(getCalcItem(tb, getMainElementOfTabItemFromElement(tb), this));
            getCalcResult(items, CalcType.Value);
        }

        /// <summary>The page (the main element of the nearest page around it) that holds the element.</summary>
        public FrameworkElement getMainElementOfTabItemFromElement(FrameworkElement e)
        {
            TabItem ti = CommonWpfLib.utils.CommonHelper.getFirstParentByType(e, typeof(TabItem)) as TabItem;
            return ti == null ? null : getMainElementOfTabItem(ti);
        }

        /// <summary>
        /// Shows the plugin's rows; the chosen row's first column goes into the field, the rest to
        /// the plugin's afterAll; the form's afterRefPressed, and for a custom plugin afterRefSelected, follow.
        /// </summary>
        void selectFromPlugin(TextBox1 tb, Button b, RefPluginGeneric plugin, bool custom)
        {
            WinRefSelectExt win = new WinRefSelectExt(plugin, this) { Owner = Window.GetWindow(tb) };
            string[] row = win.ShowDialog() == true ? win.getCurRow() : null;
            if (win.Cleared)
            {
                tb.setText("");
                afterClearRef(tb, b);
                return;
            }
            if (row == null)
            {
                afterRefCancel(tb);
                return;
            }
            string old = tb.getText();
            tb.setText(processValueAfterRef(tb, row[0]));
            plugin.sarrProcessed = row.Skip(1).ToArray();
            plugin.afterAll(tb);
            afterRefPressed(tb, b, row[0], old, row);
            if (custom) afterRefSelected(row, b);
        }

        /// <summary>
        /// A RefButton: the plugin its RefText names shows its rows; the chosen row goes to the
        /// plugin's afterAllExt, its object (getListExt) to afterAllExt2, then to the form's
        /// afterRefSelected; or the address (REF_ADDRESS), or the form's method (REF_METHOD).
        /// </summary>
        void selectFromPlugin(classes.fake.boxes.RefButton b)
        {
            try
            {
                if (callButtonMethod(b, false)) return;
                if (b.RefText == REF_ADDRESS)
                {
                    selectAddress(b);
                    return;
                }
                RefPluginGeneric plugin = RefPluginGeneric.create(b.RefText, this);
                if (plugin == null) throw new InvalidOperationException("Не задан справочник кнопки " + b.Id);
                WinRefSelectExt win = new WinRefSelectExt(plugin, this) { Owner = Window.GetWindow(b) };
                string[] row = win.ShowDialog() == true ? win.getCurRow() : null;
                if (row == null) return;
                plugin.afterAllExt(b, this, row);
                object o = win.getCurObject();
                if (o != null) plugin.afterAllExt2(b, this, o);
                afterRefSelected(row, b);
            }
            catch (Exception ex)
            {
                engineLib.runEx(ex);
            }
        }

        /// <summary>Runs after the user has chosen a row of a RefButton's plugin.</summary>
        public virtual void afterRefSelected(string[] sarr, Button btn)
        {
        }

        /// <summary>Runs after the user has chosen a value of the field's reference list (the row: code, text).</summary>
        protected virtual void afterRefPressed(TextBox1 tb, Button btn, string valNew, string valOld, string[] sarr)
        {
        }

        #region pages the user adds and deletes

        /// <summary>The form's page tabs, in order.</summary>
        protected virtual List<TabItem> getTabItems()
        {
            return tab1.Items.Cast<TabItem>().ToList();
        }

        /// <summary>Whether the loader fills the i-th page (the layout's Id and TagName of it) from a file; all by default.</summary>
        protected virtual bool isLoadPage(int i, XmlAttribute aId, XmlAttribute aTag)
        {
            return true;
        }

        bool isLoadPage(PanelMul page)
        {
            XmlNode n = page.getGridNode();
            return isLoadPage(getPages().IndexOf(page), n.Attributes["Id"], n.Attributes["TagName"]);
        }

        /// <summary>Why the user may not add a panel like p; null when it may.</summary>
        protected internal virtual string isPanelCanBeCloned(PanelMul p)
        {
            return null;
        }

        /// <summary>Runs after the user has added panelNew after panelOld.</summary>
        protected internal virtual void afterPanelClone(PanelMul panelOld, PanelMul panelNew)
        {
        }

        /// <summary>Whether Копировать gives the new panel the values of p; else it starts empty.</summary>
        public virtual bool isRazdelCanBeCopyWhileAdded(PanelMul p)
        {
            return true;
        }

        /// <summary>What the user is told, and asked to agree to, before p is deleted; null to delete without asking.</summary>
        protected internal virtual string getExtraStringToAskDeleteRazdel(PanelMul p)
        {
            return null;
        }

        /// <summary>Why the page pm may not be deleted (razdels: the pages of its Id); null when it may.</summary>
        protected internal virtual string isRazdelCanBeDeleted(PanelMul pm, PanelMul[] razdels)
        {
            return razdels.Length > 1 ? null : "Нельзя удалить единственный раздел \"" + (pm.Descr ?? pm.TagName) + "\"";
        }

        /// <summary>Runs after a page has been deleted; ti is its former tab.</summary>
        protected internal virtual void afterDeleteTab(TabItem ti)
        {
        }

        /// <summary>
        /// Deletes the panel or page the user picked when the form lets it go (an empty reason: the
        /// form has dealt with it) and the user agrees; a page through deleteRazdel. True when deleted.
        /// </summary>
        internal bool deletePanelByUser(PanelMul p)
        {
            string why = p.IsPage ? isRazdelCanBeDeleted(p, getPages().Where(x => x.Id == p.Id).ToArray()) : isPanelCanBeDeleted(p);
            if (why != null)
            {
                if (why.Length > 0) engineLib.tell(why);
                return false;
            }
            string extra = getExtraStringToAskDeleteRazdel(p);
            if (extra != null && !engineLib.ask("Удалить \"" + (p.Descr ?? p.TagName) + "\"? " + extra)) return false;
            if (p.IsPage) return deleteRazdel(p, getTabItemByElement(p));
            Panel par = p.Parent as Panel;
            p.removeFromOwner();
            afterDeletePanel(par, p);
            redrawNumbers(par);
            return true;
        }

        /// <summary>An empty copy of the page, put after the last page of its Id, as the user adds one (afterPanelClone); its tab.</summary>
        public TabItem clonePageByElement(PanelMul p)
        {
            PanelMul clone = clonePanelPure(p);
            afterPanelClone(p, clone);
            return getTabItemByElement(clone);
        }

        /// <summary>A tab (not yet among the form's) with a page made from a layout GridSplittered2 node of a tab.</summary>
        public TabItem getTabItemFromRootNode(XmlNode node)
        {
            GridSplittered2 g = new GridSplittered2();
            g.initFromXml(node);
            return addTabPure(AttribFakeGeneric.readAttr(node.ParentNode, "text"), getElementFromIFake(g));
        }

        public static TabItem getTabItemByElement(FrameworkElement e)
        {
            return CommonWpfLib.utils.CommonHelper.getFirstParentByType(e, typeof(TabItem)) as TabItem;
        }

        public PanelMul getMainElementOfTabItemAsPanel(TabItem ti)
        {
            return getMainElementOfTabItem(ti) as PanelMul;
        }

        /// <summary>Takes away the tab that holds the element.</summary>
        public void deleteTabByElement(FrameworkElement e)
        {
            TabItem ti = getTabItemByElement(e);
            ((ItemsControl)ti.Parent).Items.Remove(ti);
        }

        /// <summary>The page's barcode (layout Barcode of it or of its panels) at the top of each such panel that shows none yet.</summary>
        public void createBarcodes(PanelMul p)
        {
            foreach (PanelMul x in new[] { p }.Concat(p.getAllPanels()))
                if (x.Fake != null && !string.IsNullOrEmpty(x.Fake.Barcode) && !x.getOwnTagables().OfType<Barcode1>().Any())
                    x.addBarcode(x.Fake.Barcode);
        }

        /// <summary>Of the panels tagged t1 and t2 in the nearest panel tagged parentTag around p, the other one is off when p is on, and on when p is off.</summary>
        public void excludeAnotherAtSameParent(PanelMul p, string t1, string t2, string parentTag)
        {
            PanelMul parent = p.ParentPanel;
            while (parent != null && parent.TagName != parentTag) parent = parent.ParentPanel;
            PanelMul other = parent == null ? null : parent.findPanelByTagName(p.TagName == t1 ? t2 : t1);
            if (other != null) other.Excluded = !p.Excluded;
        }

        #endregion
    }
}
