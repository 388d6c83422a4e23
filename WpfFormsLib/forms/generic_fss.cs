using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// A social insurance (FSS) form: the file F4REPORT in the namespace the form writes, its
    /// elements read back by the form through the prefix "a:" (getSpaced1); the signer's sign
    /// (1 the insurer, 2 its representative); the layout's formulas before the form's own sums; and
    /// the sums, numbers and panels by Id the form's code works with.
    /// </summary>
    public abstract class generic_fss : FormProcGeneric
    {
        /// <summary>The prefix of the form's namespace in the xpaths of getSpaced1.</summary>
        const string PREFIX = "a:";

        public override string getRootTagName()
        {
            return "F4REPORT";
        }

        /// <summary>The Id of the field of the representative's document of authority.</summary>
        protected virtual string ID_NAIM_DOC
        {
            get { return "UPOLN_DOC"; }
        }

        /// <summary>The Id of the field of the signer's sign: 1 the insurer, 2 its representative.</summary>
        protected virtual string ID_PR_PODP
        {
            get { return "UPOLN"; }
        }

        protected override void setAbonentInfo()
        {
            base.setAbonentInfo();
            setPriznPodpAuto();
        }

        /// <summary>The signer's sign from the abonent: 2 when it signs through a representative, else 1.</summary>
        protected virtual void setPriznPodpAuto()
        {
            setCustomValuesToForm(ID_PR_PODP, abn.isUP ? "2" : "1");
        }

        /// <summary>The layout's formulas (the values the form's sums use, earlier filings' among them).</summary>
        protected override void calc1()
        {
            calcAuto();
        }

        /// <summary>The checks of the format's specification, beyond the form's own; none by default.</summary>
        protected virtual void checkSpecControls(List<ErrorItem> a)
        {
        }

        #region write

        /// <summary>Writes each of the panels (writeOnePassedPanel).</summary>
        public void writeEachPassedPanel(PanelMul[] l, XmlTextWriter w)
        {
            foreach (PanelMul p in l) writeOnePassedPanel(p, w);
        }

        /// <summary>Writes each panel of the form with the Id (writeOnePassedPanel).</summary>
        public void writeEachPassedPanelById(string id, XmlTextWriter w)
        {
            writeEachPassedPanel(findPanelMulById(id), w);
        }

        /// <summary>Writes a panel the form's code writes itself (layout Pass="1") as if it were not passed.</summary>
        protected virtual void writeOnePassedPanel(PanelMul pm1, XmlTextWriter w)
        {
            bool pass = pm1.Pass;
            pm1.Pass = false;
            try
            {
                pm1.procTags(w, this, sbResLog);
            }
            finally
            {
                pm1.Pass = pass;
            }
        }

        #endregion

        #region read

        /// <summary>The xpath with each step of an element given the form's namespace prefix: "F4REPORT/TITLE" gives "a:F4REPORT/a:TITLE".</summary>
        public string getSpaced1(string xpath)
        {
            return string.Join("/", xpath.Split('/').Select(s => s.Length > 0 && char.IsLetter(s[0]) && !s.Contains(":") ? PREFIX + s : s));
        }

        /// <summary>
        /// Makes as many panels with the Id as the document has nodes at xpath (getSpaced1, read
        /// through nsm) and fills each from its node; nothing when the layout has no such panel and
        /// the document no such node.
        /// </summary>
        public void xmlCreateMulty(XmlDocument doc, string xpath, string id, bool full, XmlNamespaceManager nsm)
        {
            XmlNodeList nodes = doc.SelectNodes(getSpaced1(xpath), nsm);
            if (nodes.Count == 0 && findFirstPanelMulById(id) == null) return;
            xmlCreateMulty(nodes, id, full);
        }

        #endregion

        #region fields by Id

        /// <summary>The trimmed text of the field with the Id in the panel; "" when there is none.</summary>
        public string findValueById(PanelMul p, string id)
        {
            IEditableAtrib a = p.findAtribById(id);
            return a == null ? "" : a.getText().Trim();
        }

        /// <summary>The panels with the Id on the form's pages, the pages among them.</summary>
        public PanelMul[] findPanelMulFromRazdels(string id)
        {
            return findPanelMulById(id);
        }

        /// <summary>Puts the value (getValToSetCustom) into the field.</summary>
        public void setCustomToConcrete(FrameworkElement t, object val)
        {
            IEditableAtrib a = t as IEditableAtrib;
            if (a != null) a.setText(getValToSetCustom(val));
        }

        /// <summary>The sum of the numbers in the fields with the Ids; 0 when none holds one.</summary>
        public double sumElemsWithId(params string[] ids)
        {
            return sumElemsInArray(findElementsById(ids));
        }

        /// <summary>Puts the sum of the fields with the Ids into the calculated fields with the target Id (sumElemsAndAddToIdOneString).</summary>
        public void sumElemsAndAddToId(string target, params string[] ids)
        {
            sumElemsAndAddToIdOneString(target, string.Join(" ", ids));
        }

        /// <summary>The same under the panel p; nothing when there is no panel.</summary>
        public void sumElemsAndAddToId(PanelMul p, string target, params string[] ids)
        {
            sumElemsAndAddToIdOneString(p, target, string.Join(" ", ids));
        }

        public double getDoubleById(string id, bool zeroIfNot)
        {
            return getDoubleById(id, tab1, zeroIfNot);
        }

        /// <summary>The number in the text field with the Id under root; 0 (with zeroIfNot) or NaN when it holds none or is missing.</summary>
        public double getDoubleById(string id, UIElement root, bool zeroIfNot)
        {
            TextBox1 tb = findTextBoxByIdFree(root as FrameworkElement, id);
            return getDouble(tb == null ? null : tb.Text, zeroIfNot);
        }

        /// <summary>The number in the text field with the Id under root; null when it holds none or is missing.</summary>
        public double? getDoubleOrNullById(UIElement root, string id)
        {
            double d = getDoubleById(id, root, false);
            return double.IsNaN(d) ? (double?)null : d;
        }

        /// <summary>The numbers the text fields among the elements hold, in order; fields without one are left out.</summary>
        public double[] getArrDouble(IElement[] els)
        {
            return els.OfType<TextBox1>().Where(t => t.IsDouble).Select(t => t.getDouble()).ToArray();
        }

        /// <summary>Puts the value into the field of the map with the Id, when there is one.</summary>
        public void setIfExist(Dictionary<string, IEditableAtrib> map, string id, string val)
        {
            IEditableAtrib a;
            if (map.TryGetValue(id, out a)) a.setText(val);
        }

        #endregion
    }
}
