using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake.boxes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.abn;
using WpfFormsLib.classes.nabivalka.dirs;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// What the social insurance forms use of every form: values of any kind set into fields,
    /// finding fields and panels, the hooks of the written file (its processing instruction, each
    /// attribute, the panels left out now), the look of pages and cells, the checks of the layout's
    /// formulas, the address typed part by part and the folder of the form's direction.
    /// </summary>
    public abstract partial class FormProcGeneric
    {
        /// <summary>The RefText of a RefButton that asks for an address (WinAddress, setAddressToFields).</summary>
        public const string REF_ADDRESS = "address";

        #region hooks

        /// <summary>The form's name for the user; the class name by default.</summary>
        public virtual string getAlias()
        {
            return GetType().Name;
        }

        /// <summary>The folder of the form's reporting direction (file dialogs start there); one for all the forms that name none.</summary>
        public virtual DirGeneric getDirection()
        {
            return new DirGeneric();
        }

        /// <summary>Writes a processing instruction before the root element; none by default.</summary>
        protected virtual void writeProcInstru(XmlTextWriter w)
        {
        }

        /// <summary>The width of the page of the layout's tab node; NaN (as wide as its content) by default.</summary>
        protected virtual double getPageWidth(XmlNode n)
        {
            return double.NaN;
        }

        /// <summary>Sets the look of a cell the layout tags (its Border attribute): a gray line, whose sides the form sets.</summary>
        protected virtual void setBorderSpecialProps(Border b, string tag)
        {
            b.BorderBrush = System.Windows.Media.Brushes.Gray;
        }

        /// <summary>The format of the dates the form puts into fields (getValToSetCustom).</summary>
        protected virtual string getDateFormat()
        {
            return DatePicker1.FORMAT;
        }

        /// <summary>A value as a field's text: a date in getDateFormat(), a number as getStringFromDouble, else its text.</summary>
        protected virtual string getValToSetCustom(object o)
        {
            if (o is DateTime d) return d.ToString(getDateFormat(), CultureInfo.InvariantCulture);
            if (o is double x) return getStringFromDouble(x);
            return o == null ? "" : o.ToString();
        }

        /// <summary>Writes a field that has a value as the attribute of the name.</summary>
        protected virtual void writeTagableAttribImmediate(XmlTextWriter w, string tagName, string txt)
        {
            attr(w, tagName, txt);
        }

        /// <summary>
        /// Whether the panel is left out of the file now (runThruPanels): by default its Pass as it is,
        /// but in a database save, which keeps every panel, only the layout's Pass="1".
        /// </summary>
        protected virtual bool isPassPanelByConditions(PanelMul p)
        {
            return p.IsWrittenByForm || p.Pass && !IsDatabaseSaveLoad;
        }

        /// <summary>Fills the signer's fields from getPodpisantData(); the kinds of forms know them.</summary>
        protected virtual void setFioPodpisanta()
        {
        }

        #endregion

        /// <summary>Writes the message to the program's log.</summary>
        public void log(string s)
        {
            engineLib.log(s);
        }

        #region set and find

        /// <summary>Puts the value (getValToSetCustom) into every field with the Id under root.</summary>
        public void setCustomValuesToForm(FrameworkElement root, string id, object val)
        {
            setCustomValuesToForm(root, id, getValToSetCustom(val));
        }

        public void setCustomValuesToForm(string id, object val)
        {
            setCustomValuesToForm(tab1, id, val);
        }

        /// <summary>Every field under root with one of the Ids.</summary>
        public IElement[] findElementsById(FrameworkElement root, params string[] ids)
        {
            return getAtribsUnder(root).Where(a => ids.Contains(a.Id)).Cast<IElement>().ToArray();
        }

        /// <summary>The first field of the form with the Id; null when there is none.</summary>
        public IElement findFirstElementById(string id)
        {
            return findAtribById(tab1, id);
        }

        /// <summary>The trimmed text of the first field of the form with the Id; "" when there is none.</summary>
        public string findAtribValueById(string id)
        {
            ITagableAttrib a = findAtribById(tab1, id);
            return a == null ? "" : a.getText().Trim();
        }

        public PanelMul[] findPanelMulByTagname(string tag)
        {
            return findPanelMulByTagname(tab1, tag);
        }

        public PanelMul[] findPanelMulById(string id)
        {
            return findPanelMulById(tab1, id);
        }

        /// <summary>The pages of the form with the Id.</summary>
        public PanelMul[] getRazdelsById(string id)
        {
            return getPages().Where(p => p.Id == id).ToArray();
        }

        /// <summary>
        /// The pages (of the form and of its page sets) with the TagName under tc; without such a page,
        /// the panels with it under the pages that have no element of their own (IsInline).
        /// </summary>
        public PanelMul[] getRazdelsByTagName(TabControl tc, string tag)
        {
            List<PanelMul> all = getRazdelsAll(tc).SelectMany(e => e is classes.fake.TabControl1 t ? t.getPanels() : new List<PanelMul> { e as PanelMul })
                .Where(p => p != null).ToList();
            PanelMul[] pages = all.Where(p => p.TagName == tag).ToArray();
            return pages.Length > 0 ? pages : all.Where(p => p.IsInline).SelectMany(getPanelsUnder).Where(p => p.TagName == tag).ToArray();
        }

        public PanelMul getRazdelByTagName(TabControl tc, string tag)
        {
            return getRazdelsByTagName(tc, tag).FirstOrDefault();
        }

        #endregion

        /// <summary>
        /// The items' results: the errors of their checks (CalcType.Formula), or their values put
        /// into their calculated fields (CalcType.Value; no errors).
        /// </summary>
        public List<ErrorItem> getCalcResult(List<CalcedItemGeneric> items, CalcType type)
        {
            List<ErrorItem> res = new List<ErrorItem>();
            foreach (CalcedItemGeneric c in items)
            {
                if (type == CalcType.Value)
                    c.putValue();
                else
                {
                    ErrorItem e = c.getCheckError();
                    if (e != null) res.Add(e);
                }
            }
            return res;
        }

        #region address

        /// <summary>Puts the address into the panel: into each field whose Id is the name of an AddrItem part.</summary>
        public virtual void setAddressToFields(AddrItem a, PanelMul panPar)
        {
            foreach (System.Reflection.PropertyInfo pi in typeof(AddrItem).GetProperties())
                setCustomValueFree(panPar, pi.Name, (string)pi.GetValue(a));
        }

        /// <summary>Clears what the reference of button b filled: the form's clear method of a method button (callButtonMethod), else the field t (when given).</summary>
        public virtual void clearMultyFields(Button b, PanelNabivalka nabi, TextBox1 t)
        {
            if (callButtonMethod(b, true)) return;
            if (t != null) t.setText("");
        }

        /// <summary>Asks for an address for the panel of button b (setAddressToFields) or to clear it (clearMultyFields).</summary>
        void selectAddress(RefButton b)
        {
            WinAddress win = new WinAddress { Owner = Window.GetWindow(b) };
            if (win.ShowDialog() != true) return;
            if (win.Cleared)
                clearMultyFields(b, nabi, null);
            else
                setAddressToFields(win.getAddr(), CommonWpfLib.utils.CommonHelper.getFirstParentByType(b, typeof(PanelMul)) as PanelMul);
        }

        #endregion
    }
}
