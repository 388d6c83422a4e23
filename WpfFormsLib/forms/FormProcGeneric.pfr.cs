using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.dirs;
using WpfFormsLib.classes.refplugins;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// What the pension fund forms add to every form: documents whose fields are elements
    /// (layout form fields="elements"), loaded with namespaces (PanelMul.loadPfr); sub-forms opened
    /// from a panel of the form (PanelMulSzvBase), with their hand-over, checks and numbering;
    /// standard reference lists through a plugin; and the hooks these forms override.
    /// </summary>
    public abstract partial class FormProcGeneric
    {
        /// <summary>A field of this TagName is the text of its panel's element, as TAG_TEXT.</summary>
        public const string TAG_TEXT_PFR = "attr1";

        /// <summary>
        /// The layout's root says fields="elements": each field is written as a child element of its
        /// panel's element (a text field as the element's text), in layout order, and loaded so.
        /// </summary>
        public bool IsFieldsElements
        {
            get { return doc1 != null && doc1.DocumentElement.GetAttribute("fields") == "elements"; }
        }

        static bool isTextTag(string tag)
        {
            return tag == TAG_TEXT || tag == TAG_TEXT_PFR;
        }

        #region hooks

        /// <summary>The width of a page made from the layout node (pWidth: the node's width attribute, NaN without one).</summary>
        public virtual double getPageWidthFromTab(XmlNode nGrid, double pWidth)
        {
            return pWidth;
        }

        /// <summary>What the user is told when the field's reference list is empty or missing.</summary>
        public virtual string getStringNeZadanSpravochnik(TextBox1 tb)
        {
            return "Справочник \"" + tb.RefText + "\" пуст или не найден";
        }

        /// <summary>The check leaves the field out; its Pass by default.</summary>
        protected virtual bool getIsPassAtrib(IEditableAtrib atrEdit)
        {
            return atrEdit.Pass;
        }

        /// <summary>The plugin that shows a reference list's lines for the field.</summary>
        public virtual RefPluginStandard getStandardPlugin(string[] lines, TextBox1 tbTarget)
        {
            return new RefPluginStandard(lines, tbTarget);
        }

        /// <summary>Runs after a panel has been loaded from its element (PanelMul.loadPfr).</summary>
        public virtual void afterLoadPfrNode(PanelMul p)
        {
        }

        /// <summary>Typing into a calculated field makes it the user's (AC off); so by default.</summary>
        protected internal virtual bool isUsualAcBehavior(TextBox1 t)
        {
            return true;
        }

        /// <summary>A file leaves the panel out (it holds nothing that the format wants written); none by default.</summary>
        public virtual bool isPassEmptyPanel(PanelMul p)
        {
            return false;
        }

        /// <summary>
        /// What a sub-form opened from the element is handed (setDataForChildWindow): the reference
        /// lists of this form, the ones its code made too.
        /// </summary>
        public virtual Dictionary<string, object> getDataForChildWindow(FrameworkElement e)
        {
            return mapRefsLocal.ToDictionary(x => x.Key, x => (object)x.Value);
        }

        /// <summary>Takes what the parent form hands over (getDataForChildWindow): the lists this form lacks.</summary>
        public virtual void setDataForChildWindow(Dictionary<string, object> values)
        {
            foreach (KeyValuePair<string, object> v in values)
                if (!mapRefsLocal.ContainsKey(v.Key) && v.Value is string s) mapRefsLocal[v.Key] = s;
        }

        #endregion

        #region find and set

        public PanelMul[] findPanelMulByTagname1(TabItem ti, string tag)
        {
            return findPanelMulByTagname(ti, tag);
        }

        public List<T> findElementsById<T>(UIElement root, string id)
        {
            return findElementsById<T>((FrameworkElement)root, id);
        }

        /// <summary>The fields under root with one of the Ids.</summary>
        public ITagableAttrib[] findAtribsById(UIElement root, string[] ids)
        {
            return getAtribsUnder((FrameworkElement)root).Where(a => ids.Contains(a.Id)).Cast<ITagableAttrib>().ToArray();
        }

        /// <summary>The label with the Id under root; null when there is none.</summary>
        public TextBlock1 findTextBlockByIdFree(FrameworkElement root, string id)
        {
            TextBlock1 res = null;
            processElements(root, ui => { if (res == null && ui is TextBlock1 t && t.Id == id) res = t; });
            return res;
        }

        public void processAll<T>(FrameworkElement root, Action<T> act)
        {
            foreach (IEditableAtrib a in getAtribsUnder(root))
                if (a is T t) act(t);
        }

        /// <summary>
        /// Puts the value into the form's fields with the Id: anyWay into every one, else only into
        /// those still calculated.
        /// </summary>
        public void setCustomValuesToForm(string id, string val, bool anyWay)
        {
            foreach (IEditableAtrib a in getAtribsUnder(tab1))
                if (a.Id == id && (anyWay || a.AC)) a.setText(val);
        }

        /// <summary>The line's code and text (a dash in the code written "#MINUS#").</summary>
        public void getValuesFromReference(string line, out string val, out string desc)
        {
            uc.PanelReference.getValuesOfOneRefString(line, out val, out desc);
        }

        /// <summary>Keeps the content as the form's reference list of the name.</summary>
        public void addRefToMapOrUpdate(string name, string content)
        {
            mapRefsLocal[name] = content;
        }

        /// <summary>
        /// The field's named restriction ("#name": the layout's list of that name holds the packed
        /// restriction) made its restriction; returns the restriction.
        /// </summary>
        public string restrDecoded(IEditableAtrib a)
        {
            if (a == null || string.IsNullOrEmpty(a.restr) || !a.restr.StartsWith("#")) return a == null ? null : a.restr;
            string content;
            if (!mapRefsLocal.TryGetValue(a.restr.Substring(1), out content))
                throw new InvalidOperationException("В макете формы нет ограничения " + a.restr);
            a.restr = content.Trim();
            return a.restr;
        }

        /// <summary>
        /// Reads the reference lists again (loadReferencesPure; the lists the form's code made since
        /// stay) and decodes the named restrictions of the fields of p, of the whole form without p.
        /// </summary>
        public void reloadRefsOfPanels(PanelMul p = null)
        {
            Dictionary<string, string> made = mapRefsLocal;
            loadReferencesPure();
            foreach (KeyValuePair<string, string> r in made)
                if (!mapRefsLocal.ContainsKey(r.Key)) mapRefsLocal[r.Key] = r.Value;
            foreach (IEditableAtrib a in p == null ? getAtribsUnder(tab1) : p.getAllAtribs1()) restrDecoded(a);
        }

        /// <summary>
        /// Shows the form's number fields anew: the number of each panel in par (a panel's grid) among
        /// the panels of its Id (PanelMul.updateNumber).
        /// </summary>
        public void redrawNumbers(Panel par)
        {
            if (par == null) return;
            foreach (PanelMul p in par.Children.OfType<PanelMul>()) p.updateNumber();
        }

        /// <summary>The date fields with the Id under root are written in the format.</summary>
        public void setDatePickerFormatById(FrameworkElement root, string id, string format)
        {
            foreach (DatePicker1 dp in findElementsById<DatePicker1>(root, id)) dp.WriteFormat = format;
        }

        /// <summary>
        /// A clear button in a new last column of the cell's grid g, shown for a plugin's field:
        /// it hands the plugin's button b and the field tb (null beside a RefButton) to clearMultyFields.
        /// </summary>
        Button addClearButton(Grid g, Button b, TextBox1 tb)
        {
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Button clear = new Button { Content = "×", Width = 20, ToolTip = "Очистить" };
            clear.Click += (s, ev) =>
            {
                try
                {
                    clearMultyFields(b, nabi, tb);
                }
                catch (Exception ex)
                {
                    engineLib.runEx(ex);
                }
            };
            Grid.SetColumn(clear, g.ColumnDefinitions.Count - 1);
            g.Children.Add(clear);
            return clear;
        }

        #endregion

        #region calc and check of a sub-form

        /// <summary>
        /// Goes through the panels once they have been filled: the form sets what its values make
        /// required (afterThruPanels); returns the errors of the fields (checkOnlyForCalc).
        /// </summary>
        public virtual List<ErrorItem> runThruPanels()
        {
            runThruPanelsLocal(tab1);
            afterThruPanels();
            return checkOnlyForCalc();
        }

        /// <summary>The errors of the fields alone (required, restriction, dates), without the form's own checks.</summary>
        public List<ErrorItem> checkOnlyForCalc()
        {
            return getRazdelsAll(tab1).SelectMany(checkOnlyForCalc).ToList();
        }

        /// <summary>The errors of the fields alone under root (a page, a set or a panel).</summary>
        public List<ErrorItem> checkOnlyForCalc(FrameworkElement root)
        {
            List<ErrorItem> res = new List<ErrorItem>();
            foreach (PanelMul page in getPanelsUnder(root))
                if (!isOff(page))
                    foreach (IEditableAtrib a in page.getOwnAtribs())
                        if (!getIsPassAtrib(a)) checkOneElem((UIElement)a, res, page);
            return res;
        }

        static bool isOff(PanelMul p)
        {
            for (; p != null; p = PanelMul.getFirstParentPanelMul(p))
                if (p.Pass || p.Excluded) return true;
            return false;
        }

        /// <summary>Empties the calculated fields that a layout formula fills (refreshCustomMacros fills them again).</summary>
        public void clearCalcedFields()
        {
            foreach (TextBox1 tb in getAtribsUnder(tab1).OfType<TextBox1>())
                if (tb.AC && tb.IsHasFormula) tb.setText("");
        }

        /// <summary>Fills the calculated fields from the layout's formulas.</summary>
        public void refreshCustomMacros()
        {
            calcAuto();
        }

        #endregion

        #region ЭДПФР documents

        /// <summary>The text a field is written with: a date in its format (getDateFormat), a text field through processAtrValue.</summary>
        string getTextToWrite(ITagableAttrib a)
        {
            if (a is TextBox1 tb) return processAtrValue(tb);
            if (a is DatePicker1 dp && dp.SelectedDate != null)
                return dp.SelectedDate.Value.ToString(dp.WriteFormat ?? getDateFormat(), CultureInfo.InvariantCulture);
            return a.getText().Trim();
        }

        /// <summary>A field as the child element of its name, when it holds a value or has to keep its calculated state.</summary>
        void writeFieldElement(XmlTextWriter w, ITagableAttrib a, string text, bool ac)
        {
            if (text.Length == 0 && a.getText().Trim().Length == 0 && !ac) return;
            start(w, processTagName(a));
            if (ac) attr(w, TAG_AC, ((TextBox1)a).AC ? "1" : "0");
            w.WriteString(text);
            end(w);
        }

        /// <summary>The child elements of n that are the tag (its prefix through nsm, none: "a", the document's own namespace).</summary>
        internal static List<XmlNode> getChildElements(XmlNode n, string tag, XmlNamespaceManager nsm)
        {
            int pos = tag.IndexOf(':');
            string prefix = pos < 0 ? "" : tag.Substring(0, pos);
            string local = tag.Substring(pos + 1);
            string ns = nsm == null ? null : nsm.LookupNamespace(prefix.Length == 0 ? "a" : prefix);
            return n.ChildNodes.Cast<XmlNode>().Where(c => c.NodeType == XmlNodeType.Element && c.LocalName == local
                && (ns == null ? c.Prefix == prefix : c.NamespaceURI == ns)).ToList();
        }

        /// <summary>
        /// A field of a panel from the panel's element n: a text field from n's text, another from
        /// the child element of its TagName (or, when fields are attributes, n's attribute), through
        /// processAtrValueBeforeSet; emptied when n has none. A database save gives the calculated
        /// state (_AC_), a file's value is the user's.
        /// </summary>
        internal void loadPfrField(IEditableAtrib a, XmlNode n, XmlNamespaceManager nsm)
        {
            XmlNode from = n;
            string s;
            if (isTextTag(a.TagName))
                s = string.Concat(n.ChildNodes.Cast<XmlNode>().Where(c => c.NodeType == XmlNodeType.Text || c.NodeType == XmlNodeType.CDATA).Select(c => c.Value));
            else if (IsFieldsElements)
            {
                from = getChildElements(n, a.TagName, nsm).FirstOrDefault();
                s = from == null ? null : from.InnerText;
            }
            else
            {
                XmlAttribute at = n.Attributes[a.TagName];
                s = at == null ? null : at.Value;
            }
            a.setText(s == null ? "" : processAtrValueBeforeSet(a, s, from));
            if (!(a is TextBox1 tb) || s == null) return;
            string ac = CommonLib.XmlUtils.ReadAttr(from, from == n && !isTextTag(a.TagName) ? a.TagName + TAG_AC : TAG_AC);
            if (ac != null) tb.AC = ac == "1";
            else if (!IsDatabaseSaveLoad) tb.AC = false;
        }

        /// <summary>The prefixes the document's root declares, its own namespace as "a".</summary>
        public static XmlNamespaceManager getNamespaceManager(XmlDocument doc)
        {
            XmlNamespaceManager nsm = new XmlNamespaceManager(doc.NameTable);
            foreach (XmlAttribute at in doc.DocumentElement.Attributes)
            {
                if (at.Name == "xmlns") nsm.AddNamespace("a", at.Value);
                else if (at.Prefix == "xmlns") nsm.AddNamespace(at.LocalName, at.Value);
            }
            return nsm;
        }

        /// <summary>
        /// Loads an ЭДПФР document: each page from the next element of its tag in the root
        /// (PanelMul.loadPfr), a page without one emptied; then every panel shows what it holds.
        /// </summary>
        void loadPfrPages(XmlDocument doc)
        {
            XmlNamespaceManager nsm = getNamespaceManager(doc);
            Dictionary<string, int> used = new Dictionary<string, int>();
            foreach (PanelMul p in getPages())
            {
                if (!isLoadPage(p)) continue;
                int i;
                used.TryGetValue(p.TagName ?? "", out i);
                used[p.TagName ?? ""] = i + 1;
                List<XmlNode> nodes = string.IsNullOrEmpty(p.TagName) ? new List<XmlNode>() : getChildElements(doc.DocumentElement, p.TagName, nsm);
                if (i < nodes.Count) p.loadPfr(nodes[i], this, nsm, clonePanelPure);
                else p.clearTextBoxes();
            }
            foreach (PanelMul p in getPanelsUnder(tab1)) p.verboseIfNeeded();
        }

        /// <summary>
        /// Makes as many panels with the Id as node has elements at xpath (nsm), without values, and
        /// returns those elements; full: in each panel also the repeatable nested panels, as many as
        /// its element has of their tags.
        /// </summary>
        public XmlNodeList xmlCreateMultyOnlyCopy(XmlNode node, string xpath, string id, bool full, XmlNamespaceManager nsm)
        {
            XmlNodeList nodes = node.SelectNodes(xpath, nsm);
            List<PanelMul> panels = xmlClonePanelsFromNodesList(findFirstPanelMulById(id), nodes);
            if (full)
                for (int i = 0; i < nodes.Count; i++) makeNestedCopies(panels[i], nodes[i], nsm);
            return nodes;
        }

        /// <summary>The repeatable panels nested in p, as many of each tag as its element n has.</summary>
        void makeNestedCopies(PanelMul p, XmlNode n, XmlNamespaceManager nsm)
        {
            foreach (string tag in p.getPanels().Where(x => x.IsClonable).Select(x => x.TagName).Distinct().ToList())
            {
                List<XmlNode> elems = getChildElements(n, tag, nsm);
                List<PanelMul> made = PanelMul.fitToCount(p.getPanels().Where(x => x.TagName == tag).ToList(), elems.Count, clonePanelPure);
                for (int i = 0; i < elems.Count; i++) makeNestedCopies(made[i], elems[i], nsm);
            }
        }

        /// <summary>The field's calculated state from the node's attribute suffix in a database save; a file's value is the user's.</summary>
        public void setACattrPure(FrameworkElement t, XmlNode node, string suffix)
        {
            if (!(t is TextBox1 tb)) return;
            XmlAttribute ac = node.Attributes[suffix];
            if (IsDatabaseSaveLoad && ac != null) tb.AC = ac.Value == "1";
            else if (!IsDatabaseSaveLoad) tb.AC = false;
        }

        #endregion
    }
}
