using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// The form's panels as the forms work with them: finding fields and panels, setting and
    /// summing values, repeatable panels (added, copied, deleted, filled from a file) and panels
    /// that the user switches off.
    /// </summary>
    public abstract partial class FormProcGeneric
    {
        #region find

        public FrameworkElement getMainElementOfTabItemByIndex(int i)
        {
            return getMainElementOfTabItem((TabItem)tab1.Items[i]);
        }

        public PanelMul getMainElementOfTabItemByIndexAsPanelMul(int i)
        {
            return getMainElementOfTabItemByIndex(i) as PanelMul;
        }

        /// <summary>The fields under root, in page and panel order.</summary>
        List<IEditableAtrib> getAtribsUnder(FrameworkElement root)
        {
            List<IEditableAtrib> res = new List<IEditableAtrib>();
            foreach (PanelMul p in getPanelsUnder(root)) res.AddRange(p.getOwnAtribs());
            return res;
        }

        /// <summary>The text field with the Id under root; the layout must have it.</summary>
        public TextBox1 findTextBoxById(FrameworkElement root, string id)
        {
            TextBox1 tb = findTextBoxByIdFree(root, id);
            if (tb == null) throw new InvalidOperationException("В макете формы нет поля " + id);
            return tb;
        }

        public DatePicker1 findDatePickerById(FrameworkElement root, string id)
        {
            DatePicker1 dp = findAtribById(root, id) as DatePicker1;
            if (dp == null) throw new InvalidOperationException("В макете формы нет поля даты " + id);
            return dp;
        }

        /// <summary>Every field of the form with one of the Ids.</summary>
        public IElement[] findElementsById(params string[] ids)
        {
            return getAtribsUnder(tab1).Where(a => ids.Contains(a.Id)).Cast<IElement>().ToArray();
        }

        public List<T> findElementsById<T>(FrameworkElement root, string id)
        {
            return getAtribsUnder(root).Where(a => a.Id == id).OfType<T>().ToList();
        }

        public PanelMul[] findPanelMulById(FrameworkElement root, string id)
        {
            return getPanelsUnder(root).Where(p => p.Id == id).ToArray();
        }

        public PanelMul[] findPanelMulByTagname(FrameworkElement root, string tag)
        {
            return getPanelsUnder(root).Where(p => p.TagName == tag).ToArray();
        }

        /// <summary>Runs the action on root and every element of the form under it.</summary>
        public void processElements(DependencyObject root, Action<UIElement> act)
        {
            if (root is UIElement ui) act(ui);
            foreach (object child in LogicalTreeHelper.GetChildren(root))
                if (child is DependencyObject d) processElements(d, act);
        }

        #endregion

        #region set and sum

        /// <summary>Puts the value into every field with the Id under root.</summary>
        public void setCustomValuesToForm(FrameworkElement root, string id, string val)
        {
            foreach (IEditableAtrib a in getAtribsUnder(root))
                if (a.Id == id) a.setText(val);
        }

        public void setCustomValuesToForm(string id, string val)
        {
            setCustomValuesToForm(tab1, id, val);
        }

        /// <summary>The name the fields with the Id have in error messages.</summary>
        public void setRefErrDescr(FrameworkElement root, string id, string text)
        {
            foreach (IEditableAtrib a in getAtribsUnder(root))
                if (a.Id == id && a is TextBox1 tb) tb.RefErrDescr = text;
        }

        /// <summary>The sum of the numbers in the fields; an empty or non-number field counts as 0.</summary>
        public double sumElemsInArray(IElement[] elems)
        {
            double sum = 0;
            foreach (IElement e in elems)
                if (e is TextBox1 tb && tb.IsDouble) sum += tb.getDouble();
            return sum;
        }

        /// <summary>A number as a field's text: with a point, without a trailing ".0"; ifNaN for no number.</summary>
        public static string getStringFromDouble(double d, string ifNaN = "")
        {
            if (double.IsNaN(d)) return ifNaN;
            return Math.Round(d, 2).ToString("0.##", CultureInfo.InvariantCulture);
        }

        public static string getStringFromDoubleIfNotZero(double d)
        {
            return d == 0 ? "" : getStringFromDouble(d);
        }

        #endregion

        #region repeatable and switched off panels

        /// <summary>Why the panel may not be deleted (the last one of its Id may not); null when it may.</summary>
        public virtual string isPanelCanBeDeleted(PanelMul pm)
        {
            return cantDeleteSinglePanel(pm.Id, pm);
        }

        /// <summary>A refusal when pm has the Id and no sibling of its kind (Id and TagName) with it.</summary>
        public string cantDeleteSinglePanel(string id, PanelMul pm)
        {
            if (pm.Id != id) return null;
            if (pm.getSiblings().Count(p => p.Id == id && p.TagName == pm.TagName) <= 1)
                return "Нельзя удалить единственный блок \"" + (pm.Descr ?? id) + "\"";
            return null;
        }

        /// <summary>Runs after the user has switched a panel off or on (its Excluded is already set).</summary>
        public virtual void OnPanelExcluding(PanelMul p)
        {
        }

        /// <summary>Runs after the user has picked a panel; the form may pick others with it.</summary>
        public virtual void panelClick(PanelMul pan, PanelNabivalka nabi)
        {
        }

        /// <summary>An empty copy of the panel, made from its layout, put after the last panel of its Id and TagName.</summary>
        public PanelMul clonePanelPure(PanelMul p)
        {
            PanelMul clone = (PanelMul)getElementFromIFake(p.Fake);
            PanelMul last = p.getSiblings().Last(x => x.Id == p.Id && x.TagName == p.TagName);
            if (p.OwnerTabs != null) p.OwnerTabs.insertPageAfter(last, clone);
            else if (p.IsPage)
            {
                TabItem after = getTabItemByElement(last);
                tab1.Items.Insert(tab1.Items.IndexOf(after) + 1, addTabPure((string)after.Header, clone));
            }
            else p.ParentPanel.insertPanelAfter(last, clone);
            createBarcodes(clone);
            setHandlers(clone);
            return clone;
        }

        /// <summary>
        /// The template and the panels of its Id and TagName after it, made as many as the nodes (at
        /// least one stays): the i-th panel is for the i-th node.
        /// </summary>
        public List<PanelMul> xmlClonePanelsFromNodesList(PanelMul template, XmlNodeList nodes)
        {
            List<PanelMul> res = template.getSiblings().Where(p => p.Id == template.Id && p.TagName == template.TagName).ToList();
            res = res.Skip(res.IndexOf(template)).ToList();
            while (res.Count < nodes.Count) res.Add(clonePanelPure(res[res.Count - 1]));
            while (res.Count > Math.Max(nodes.Count, 1))
            {
                PanelMul last = res[res.Count - 1];
                last.removeFromOwner();
                res.Remove(last);
            }
            return res;
        }

        /// <summary>
        /// Makes as many panels with the Id as the document has nodes at xpath and fills each from
        /// its node, with its nested panels when full.
        /// </summary>
        public void xmlCreateMulty(XmlDocument doc, string xpath, string id, bool full = true)
        {
            xmlCreateMulty(doc.SelectNodes(xpath), id, full);
        }

        /// <summary>As many panels with the Id as the nodes, each filled from its node (see the other overload).</summary>
        public void xmlCreateMulty(XmlNodeList nodes, string id, bool full)
        {
            PanelMul template = findFirstPanelMulById(id);
            if (template == null) throw new InvalidOperationException("В макете формы нет панели " + id);
            List<PanelMul> panels = xmlClonePanelsFromNodesList(template, nodes);
            for (int i = 0; i < nodes.Count; i++)
            {
                if (full) setValuesToPanelWithStatesFull(panels[i], nodes[i]);
                else setValuesToPanelWithStates(panels[i], nodes[i]);
            }
        }

        /// <summary>The field whose Id is the attribute's name, from the node; see the other overload.</summary>
        public void xmlSetVal(XmlNode node, string attrName, bool userValue = false)
        {
            xmlSetVal(tab1, node, attrName, attrName, userValue);
        }

        #endregion
    }
}
