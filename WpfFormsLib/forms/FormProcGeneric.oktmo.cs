using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// What the forms with pages per OKTMO add to every form: the hooks around a reference's
    /// choice, a value loaded from a file, the calculation and the pages and panels the user
    /// deletes, a page's help; finding fields and pages by Id, pages made for a file's nodes.
    /// </summary>
    public abstract partial class FormProcGeneric
    {
        #region hooks

        /// <summary>The help the host shows above the i-th page ti while it is open (text or an element); none by default.</summary>
        public virtual object getHelpForTab(int i, TabItem ti)
        {
            return null;
        }

        /// <summary>The form's checks before it is calculated: an error here stops the calculation.</summary>
        protected virtual void checkCustomForCalc(List<ErrorItem> res)
        {
        }

        /// <summary>Runs checkCustomForCalc; its errors are told (when the user calculates) and stop the calculation.</summary>
        bool isGoodForCalc(bool isManual)
        {
            List<ErrorItem> res = new List<ErrorItem>();
            checkCustomForCalc(res);
            if (res.Count > 0 && isManual) engineLib.tell("Расчет не выполнен:\n" + string.Join("\n", res));
            return res.Count == 0;
        }

        /// <summary>The value loaded into a field from a file (s; o the node it comes from); s by default.</summary>
        protected internal virtual string processAtrValueBeforeSet(ITagableAttrib a, string s, object o)
        {
            return s;
        }

        /// <summary>
        /// Runs before the field's reference list is shown: a text stops it and is told to the user;
        /// the form may give the field another list (RefText) here. Null by default.
        /// </summary>
        public virtual string beforeRefPressed(TextBox1 tb)
        {
            return null;
        }

        /// <summary>The value put into the field for the code chosen from its reference list; the code by default.</summary>
        public virtual string processValueAfterRef(TextBox1 tb, string fin)
        {
            return fin;
        }

        /// <summary>Deletes the page pm (its tab ti) the user has deleted; true when done. By default takes the page away.</summary>
        protected virtual bool deleteRazdel(PanelMul pm, TabItem ti)
        {
            pm.removeFromOwner();
            afterDeleteTab(ti);
            return true;
        }

        /// <summary>Runs after the user has deleted the panel pm from the grid par.</summary>
        protected virtual void afterDeletePanel(Panel par, PanelMul pm)
        {
        }

        /// <summary>Удалить takes the page p, not repeatable, because the form deletes it itself (deleteRazdel); not by default.</summary>
        protected internal virtual bool isPageDeletable(PanelMul p)
        {
            return false;
        }

        /// <summary>Runs before the only panel of its Id is cleared in place of being deleted.</summary>
        protected virtual void beforeClearPanelSingle(PanelMul p)
        {
        }

        /// <summary>Clears the only panel of its Id (beforeClearPanelSingle, then its fields).</summary>
        public void clearPanelSingle(PanelMul p)
        {
            beforeClearPanelSingle(p);
            p.clearTextBoxes();
        }

        #endregion

        #region find

        /// <summary>The page's panel, for calls on the form (this.getMainElementOfTabItem); see the static one.</summary>
        public FrameworkElement getMainElementOfTabItem(HeaderedContentControl ti)
        {
            return getMainElementOfTabItem((TabItem)ti);
        }

        /// <summary>The trimmed text of the first field with the Id under root; null when there is none.</summary>
        public string findAtribValueById(FrameworkElement root, string id)
        {
            ITagableAttrib a = findAtribById(root, id);
            return a == null ? null : a.getText().Trim();
        }

        /// <summary>The first field or panel of the form with the Id that is a T; null when there is none.</summary>
        public T findFirstElementById<T>(string id) where T : class
        {
            foreach (PanelMul p in getPanelsUnder(tab1))
            {
                if (p.Id == id && p is T tp) return tp;
                foreach (ITagableAttrib a in p.getOwnTagables())
                    if (a.Id == id && a is T ta) return ta;
            }
            return null;
        }

        public TextBox1 findTextBoxById(UIElement root, string id)
        {
            return findTextBoxById((FrameworkElement)root, id);
        }

        /// <summary>The sum of the numbers in the fields with the Ids under p; NaN when none holds a number (sumElemsInArrayFree).</summary>
        public double sumElemsInArray(PanelMul p, string[] ids)
        {
            return sumElemsInArrayFree(p, ids);
        }

        /// <summary>The number in the text; 0 when it is none.</summary>
        public static double getDoubleOrZero(string s)
        {
            return getDouble(s, true);
        }

        #endregion

        #region pages and values from a file

        /// <summary>
        /// The page of the tab and the pages of its Id after it, made as many as the nodes (at least
        /// one stays): the i-th tab is for the i-th node.
        /// </summary>
        public List<TabItem> getClonedTabs(TabItem ti, XmlNodeList nodes)
        {
            return xmlClonePanelsFromNodesList(getMainElementOfTabItemAsPanel(ti), nodes).Select(p => getTabItemByElement(p)).ToList();
        }

        /// <summary>
        /// An empty copy of the tab's page after the last page of its Id, with its values when
        /// isCopy; a page made for a parent block (isChild) goes through afterChildClone, another
        /// through afterPanelClone. Its tab.
        /// </summary>
        public TabItem clonePageByTabItem(TabItem ti, bool isCopy, bool isChild)
        {
            PanelMul p = getMainElementOfTabItemAsPanel(ti);
            PanelMul clone = clonePanelPure(p);
            if (isCopy) copyPanelValues(p, clone);
            if (isChild) afterChildClone(clone);
            else afterPanelClone(p, clone);
            return getTabItemByElement(clone);
        }

        /// <summary>Runs after a page has been made for a parent block.</summary>
        protected virtual void afterChildClone(PanelMul p)
        {
        }

        #endregion

        /// <summary>The field is the text of its panel's element: tagged #text (TAG_TEXT) or with its panel's TagName.</summary>
        static bool isElementText(ITagableAttrib a)
        {
            if (isTextTag(a.TagName)) return true;
            PanelMul p = a is DependencyObject d ? CommonWpfLib.utils.CommonHelper.getFirstParentByType(d, typeof(PanelMul)) as PanelMul : null;
            return p != null && p.TagName == a.TagName;
        }

        /// <summary>The two fields are both filled or both empty.</summary>
        public void addErrorBothMustBe(List<ErrorItem> res, TextBox1 t1, TextBox1 t2)
        {
            if (t1.IsEmpty != t2.IsEmpty)
                addError(res, t1.IsEmpty ? t1 : t2, "и", t1.IsEmpty ? t2 : t1, "заполняются только вместе");
        }
    }
}
