using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// Page sets that are sections of the form (a form's tab holding a TabControlFake): found,
    /// repeated as a whole, loaded; and the date fields that may not be earlier than another.
    /// </summary>
    public abstract partial class FormProcGeneric
    {
        /// <summary>The panel whose element a rule (shematron.Tester) is tested on, while its page is written.</summary>
        internal PanelMul MarkedPanel { get; set; }

        /// <summary>What each tab of tc shows: a page, or a page set that is a section.</summary>
        public List<FrameworkElement> getRazdelsAll(TabControl tc)
        {
            return tc.Items.Cast<TabItem>().Select(getMainElementOfTabItem).ToList();
        }

        /// <summary>The field with the Id under root; null when there is none.</summary>
        public ITagableAttrib findAtribByIdFree(FrameworkElement root, string id)
        {
            return findAtribById(root, id);
        }

        /// <summary>The sections that are page sets whose first page has the TagName, in form order.</summary>
        List<TabControl1> getRazdelSets(string tag)
        {
            return getRazdelsAll(tab1).OfType<TabControl1>().Where(t => t.PanelFirst != null && t.PanelFirst.TagName == tag).ToList();
        }

        /// <summary>
        /// The sections for the nodes (elements of one name, the first page's TagName of a page
        /// set): as many as the nodes (one stays), the i-th for the i-th node.
        /// </summary>
        public List<TabControl1> getClonedTabControls(XmlNodeList nodes)
        {
            List<TabControl1> res = nodes.Count == 0 ? new List<TabControl1>() : getRazdelSets(nodes[0].Name);
            if (res.Count == 0) throw new InvalidOperationException("В макете формы нет раздела " + nodes[0].Name);
            while (res.Count < nodes.Count) res.Add(cloneRazdel(res[res.Count - 1], false));
            while (res.Count > Math.Max(nodes.Count, 1))
            {
                deleteTabByElement(res[res.Count - 1]);
                res.RemoveAt(res.Count - 1);
            }
            return res;
        }

        /// <summary>
        /// A new section like t after the last of its kind, empty or (isCopy) with t's pages and
        /// values; its page set.
        /// </summary>
        public TabControl1 cloneRazdel(TabControl1 t, bool isCopy)
        {
            TabControl1 tc = (TabControl1)createElement(t.Fake);
            TabItem after = getTabItemByElement(getRazdelSets(t.PanelFirst.TagName).Last());
            TabItem ti = addTabPure((string)after.Header, tc);
            tab1.Items.Insert(tab1.Items.IndexOf(after) + 1, ti);
            tc.setRazdel();
            tc.getPanels().ForEach(createBarcodes);
            setHandlers(tc);
            if (isCopy)
            {
                List<PanelMul> from = t.getPanels();
                foreach (PanelMul p in from)
                {
                    List<PanelMul> to = tc.getPanels().Where(x => x.Id == p.Id).ToList();
                    if (to.Count < from.Count(x => x.Id == p.Id)) clonePanelPure(to.Last());
                }
                List<PanelMul> pages = tc.getPanels();
                for (int i = 0; i < from.Count; i++)
                {
                    copyPanelValues(from[i], pages[i]);
                    pages[i].Excluded = from[i].Excluded;
                }
            }
            tab1.SelectedItem = ti;
            return tc;
        }

        /// <summary>Deletes a section the user picked when it is not the only one of its kind and the user agrees.</summary>
        internal void deleteRazdelByUser(TabControl1 t)
        {
            PanelMul first = t.PanelFirst;
            if (getRazdelSets(first.TagName).Count < 2)
            {
                engineLib.tell("Нельзя удалить единственный раздел \"" + (first.Descr ?? first.TagName) + "\"");
                return;
            }
            if (!engineLib.ask("Удалить раздел \"" + (first.Descr ?? first.TagName) + "\" со всеми его листами?")) return;
            TabItem ti = getTabItemByElement(t);
            deleteTabByElement(t);
            afterDeleteTab(ti);
        }

        /// <summary>The pages with the TagName of the set, as many as parent has elements of it, each from its element; their tabs.</summary>
        public List<TabItem> xmlLoadRazdel(TabControl1 tc, XmlNode parent, string tag)
        {
            return xmlLoadRazdel(tc, parent.SelectNodes(tag), tag).Select(p => getTabItemByElement(p)).ToList();
        }

        /// <summary>The date field that dp may not be earlier than (DatePicker1.RestrictorMin); null when it has none.</summary>
        DatePicker1 getRestrictorMin(DatePicker1 dp)
        {
            if (string.IsNullOrEmpty(dp.RestrictorMin)) return null;
            string[] segs = dp.RestrictorMin.Trim('[', ']').Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            PanelMul p = PanelMul.getFirstParentPanelMul(dp);
            for (int i = 1; i < segs.Length - 1 && p != null; i++)
                p = segs[i] == ".." ? p.ParentPanel : p.findPanelByTagName(segs[i]) ?? p.findPanelById(segs[i]);
            string last = segs[segs.Length - 1];
            return p == null ? null : p.getAllAtribs1().OfType<DatePicker1>().FirstOrDefault(d => d.Id == last || d.TagName == last);
        }
    }
}
