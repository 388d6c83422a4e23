using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// A 2018 form on pages ("vkladkas") instead of a tree: the razdels below the main razdel (the
    /// first below the root, Документ), and the main razdel itself first when isNeedMainTag, each
    /// shown as a page made from its element's layout. A page razdel without a TagName is the
    /// main element's own content. Pages repeat and switch off through the host's Добавить,
    /// Копировать, Удалить and Вкл/Откл; leaving a command writes the pages back into the razdels.
    /// </summary>
    public abstract partial class proc2018_generic
    {
        /// <summary>The field that shows each value of the shown razdels.</summary>
        protected readonly Dictionary<PanelAtrib, IEditableAtrib> shownFields = new Dictionary<PanelAtrib, IEditableAtrib>();
        /// <summary>The razdel of each page panel (PanelMul) of the screen with pages.</summary>
        readonly Dictionary<object, PanelHierar> pageRazdels = new Dictionary<object, PanelHierar>();

        /// <summary>Builds the razdels, the references and the abonent's values; the pages are made when the host takes them.</summary>
        public override void init(XmlDocument doc)
        {
            initModel(doc);
            tab1 = new TabControl();
        }

        /// <summary>The pages, made from the razdels as the form's init has left them.</summary>
        public override FrameworkElement getElementToPutInNabivalka()
        {
            showPages();
            return tab1;
        }

        /// <summary>Whether the main razdel (Документ) is itself the first page; false: its content is a page without a TagName.</summary>
        protected virtual bool isNeedMainTag()
        {
            return true;
        }

        /// <summary>The main razdel: the first below the root (the root when it has none).</summary>
        PanelHierar getMainRazdel()
        {
            return hierarMain.listChildHierarhs.Count > 0 ? hierarMain.listChildHierarhs[0] : hierarMain;
        }

        /// <summary>The razdels that are pages: the main razdel when isNeedMainTag (or when nothing is below it), then those below it.</summary>
        public List<PanelHierar> getVkladkas()
        {
            PanelHierar main = getMainRazdel();
            List<PanelHierar> res = new List<PanelHierar>();
            if (isNeedMainTag() || main.listChildHierarhs.Count == 0) res.Add(main);
            res.AddRange(main.listChildHierarhs);
            return res;
        }

        /// <summary>The element of the i-th page; null when there is none.</summary>
        public PanelLight getPanelLightByIndex(int i)
        {
            List<PanelHierar> pages = getVkladkas();
            return i >= 0 && i < pages.Count ? pages[i].Light : null;
        }

        /// <summary>The element of the first page (for a tree form, of the razdel below the root: the title razdel, usually Документ).</summary>
        public virtual PanelLight getFirstPanel()
        {
            return getPanelLightByIndex(0);
        }

        /// <summary>Runs the action on each page's element with its razdel and its index.</summary>
        public void procVkladkas(Action<PanelLight, PanelHierar, int> act)
        {
            List<PanelHierar> pages = getVkladkas();
            for (int i = 0; i < pages.Count; i++) act(pages[i].Light, pages[i], i);
        }

        #region screen

        /// <summary>A page for each razdel of getVkladkas (with a layout), filled from its element.</summary>
        void showPages()
        {
            tab1.Items.Clear();
            pageRazdels.Clear();
            shownFields.Clear();
            foreach (PanelHierar h in getVkladkas())
            {
                if (h.Light.Fake == null) continue;
                PanelMul pm = (PanelMul)createElement(h.Light.Fake);
                pm.IsClonable = h.IsClonable;
                pm.IsExcludable = h.Light.IsExcludable;
                fillPanelMul(this, pm, h.Light, shownFields);
                pageRazdels[pm] = h;
                tab1.Items.Add(addTabPure(h.DisplayName, pm));
            }
            setHandlers(tab1);
        }

        /// <summary>
        /// Writes the pages back into their razdels: the values, and the razdels of pages the user
        /// has deleted go; marks the form changed when something did.
        /// </summary>
        public virtual void saveCurrentPage1()
        {
            if (tab1 == null || pageRazdels.Count == 0) return;
            List<PanelMul> pages = getPages();
            bool changed = false;
            foreach (KeyValuePair<object, PanelHierar> kv in pageRazdels.ToList())
            {
                PanelHierar h = kv.Value;
                if (!pages.Contains(kv.Key))
                {
                    if (h.Parent != null) h.Parent.listChildHierarhs.Remove(h);
                    pageRazdels.Remove(kv.Key);
                    changed = true;
                    continue;
                }
                string before = h.Light.getFullText() + h.Light.Excluded;
                readPanelMul((PanelMul)kv.Key, h.Light);
                changed |= before != h.Light.getFullText() + h.Light.Excluded;
            }
            if (changed && nabi != null) nabi.setMody(true);
        }

        /// <summary>A page the user has added or copied gets a razdel like its original's (with the copy's values), then razdelAddAfter.</summary>
        protected internal override void afterPanelClone(PanelMul panelOld, PanelMul panelNew)
        {
            base.afterPanelClone(panelOld, panelNew);
            PanelHierar h;
            if (!pageRazdels.TryGetValue(panelOld, out h) || h.Parent == null) return;
            PanelHierar n = createHierarhFromElemNode(h.getNodeElem(), h.Parent, null);
            pageRazdels[panelNew] = n;
            panelNew.IsClonable = n.IsClonable;
            panelNew.IsExcludable = n.Light.IsExcludable;
            readPanelMul(panelNew, n.Light);
            razdelAddAfter(n.Light);
            fillPanelMul(this, panelNew, n.Light, shownFields);
        }

        /// <summary>Runs after a razdel has been added or copied.</summary>
        protected virtual void razdelAddAfter(PanelLight light)
        {
        }

        /// <summary>The pages again from the loaded razdels.</summary>
        protected virtual void afterLoad2018()
        {
            if (tab1 != null) showPages();
        }

        /// <summary>The pages show the calculated values.</summary>
        protected virtual void afterCalc2018()
        {
            foreach (KeyValuePair<object, PanelHierar> kv in pageRazdels) fillPanelMul(this, (PanelMul)kv.Key, kv.Value.Light, shownFields);
        }

        /// <summary>What a finding leads to in the host: the field of its value, else the page of its razdel, else the finding.</summary>
        protected virtual object getErrorTarget(PanelError e)
        {
            IEditableAtrib f;
            if (e.Atrib != null && shownFields.TryGetValue(e.Atrib, out f) && f is FrameworkElement) return f;
            PanelHierar h = e.Light == null ? null : e.Light.ParentHierar;
            object page = pageRazdels.Where(kv => kv.Value == h).Select(kv => kv.Key).FirstOrDefault();
            return page ?? e;
        }

        /// <summary>The fields of the panel in the order of its element's values, and its panels with a TagName in the order of the nested elements.</summary>
        static void walk(PanelMul pm, List<IEditableAtrib> fields, List<PanelMul> panels)
        {
            fields.AddRange(pm.getOwnAtribs());
            panels.AddRange(pm.getPanels().Where(p => !p.IsInline));
            foreach (PanelMul p in pm.getPanels().Where(p => p.IsInline)) walk(p, fields, panels);
        }

        /// <summary>The panel shows the element: its values, the copies of its repeated nested elements, the switches; fieldMap (when given) takes the field of each value.</summary>
        internal static void fillPanelMul(FormProcGeneric proc, PanelMul pm, PanelLight light, Dictionary<PanelAtrib, IEditableAtrib> fieldMap)
        {
            List<IEditableAtrib> fields = new List<IEditableAtrib>();
            List<PanelMul> panels = new List<PanelMul>();
            walk(pm, fields, panels);
            for (int i = 0; i < fields.Count && i < light.listAtribs.Count; i++)
            {
                PanelAtrib a = light.listAtribs[i];
                if (fieldMap != null) fieldMap[a] = fields[i];
                if (fields[i] is DatePicker1 dp)
                {
                    DateTime? d = a is PanelAtribDate ad ? ad.getDateTime() : null;
                    dp.SelectedDate = d;
                }
                else fields[i].setText(a.Value);
                if (fields[i] is TextBox1 tb) tb.AC = a.AC;
            }
            pm.Excluded = light.Excluded;
            pm.Visibility = light.Visible ? Visibility.Visible : Visibility.Collapsed;
            foreach (string tag in light.listPanels.Select(p => p.TagName).Distinct())
            {
                List<PanelLight> subs = light.getPanelsOwnByTagName(tag);
                List<PanelMul> shown = panels.Where(p => p.TagName == tag).ToList();
                while (shown.Count < subs.Count)
                {
                    PanelMul last = shown[shown.Count - 1];
                    PanelMul c = (PanelMul)proc.createElement(last.Fake);
                    last.ParentPanel.insertPanelAfter(last, c);
                    shown.Add(c);
                }
                for (int i = 0; i < shown.Count; i++)
                {
                    if (i < subs.Count) fillPanelMul(proc, shown[i], subs[i], fieldMap);
                    else shown[i].ParentPanel.removePanel(shown[i]);
                }
            }
        }

        /// <summary>The element takes what the panel shows: values, calculated states, switches and the copies of nested elements.</summary>
        internal static void readPanelMul(PanelMul pm, PanelLight light)
        {
            List<IEditableAtrib> fields = new List<IEditableAtrib>();
            List<PanelMul> panels = new List<PanelMul>();
            walk(pm, fields, panels);
            for (int i = 0; i < fields.Count && i < light.listAtribs.Count; i++)
            {
                PanelAtrib a = light.listAtribs[i];
                if (fields[i] is DatePicker1 dp)
                    a.Value = dp.SelectedDate.HasValue && a is PanelAtribDate ad ? dp.SelectedDate.Value.ToString(ad.DateFormat, System.Globalization.CultureInfo.InvariantCulture) : "";
                else a.Value = fields[i].getText();
                if (fields[i] is TextBox1 tb) a.AC = tb.AC;
            }
            light.Excluded = pm.Excluded;
            light.Visible = pm.Visibility != Visibility.Collapsed;
            foreach (string tag in light.listPanels.Select(p => p.TagName).Distinct().ToList())
            {
                List<PanelLight> subs = light.getPanelsOwnByTagName(tag);
                List<PanelMul> shown = panels.Where(p => p.TagName == tag).ToList();
                while (subs.Count < shown.Count) subs.Add(light.addPanelLike(subs[subs.Count - 1]));
                while (subs.Count > shown.Count && subs.Count > 1)
                {
                    light.removePanel(subs[subs.Count - 1]);
                    subs.RemoveAt(subs.Count - 1);
                }
                for (int i = 0; i < shown.Count; i++) readPanelMul(shown[i], subs[i]);
            }
        }

        #endregion

        #region pages' rules

        /// <summary>
        /// Runs before the check and the writing: each page's setDependParentManual, then the
        /// elements' DependParent: one with a DependParent is active (its required values and
        /// itself required) always when it is not empty, else only while it holds a value.
        /// </summary>
        public override List<ErrorItem> runThruPanels()
        {
            procVkladkas((p, h, i) =>
            {
                setDependParentManual(p, i);
                applyDependParent(p);
            });
            return new List<ErrorItem>();
        }

        static void applyDependParent(PanelLight p)
        {
            if (p.DependParent != null) p.AutoActive = p.DependParent.Length > 0 || p.hasContent();
            foreach (PanelLight s in p.listPanels) applyDependParent(s);
        }

        /// <summary>Sets the DependParent of the page's elements (index: the page's place).</summary>
        protected virtual void setDependParentManual(PanelLight pl, int i)
        {
        }

        /// <summary>Makes the value atr required when the value depAtr of the element equals val (inv: differs from it).</summary>
        protected void setReqToAtribManual(PanelLight pl, string atr, string depAtr, string val, bool inv = false)
        {
            PanelAtrib a = pl.getAtribByTagname(atr);
            if (a == null) return;
            a.Required = (pl.getAtribValueByTagname(depAtr) == val) != inv;
            a.RequireReason = depAtr + (inv ? " не равно " : " = ") + val;
        }

        /// <summary>A finding of the page tabIndex: of the texts, values and elements of parts (leading to the first value), or the text when there are none.</summary>
        public void addError2018(List<PanelError> res, int tabIndex, string text, params object[] parts)
        {
            PanelLight light = getPanelLightByIndex(tabIndex);
            res.Add(parts == null || parts.Length == 0 ? new PanelError(text, light) : PanelError.createForTreeView(light, parts));
        }

        /// <summary>The saved filing of this period with the correction number; null when there is none.</summary>
        public FormHistoryInfo getCorrByNumber(int corr)
        {
            string period = FormInfo.PeriodOnForm.getFull();
            return FormInfo.getListHistory().Where(h => h.Period == period && h.Corr == corr)
                .OrderByDescending(h => h.FormCode).FirstOrDefault();
        }

        #endregion

        #region write

        /// <summary>Runs when the form is written: the pages' rules (runThruPanels), then processVkladkaBeforeWrite of each page that is on.</summary>
        protected virtual void createResBefore()
        {
            runThruPanels();
            foreach (PanelHierar h in getVkladkas())
                if (isIncluded(h)) processVkladkaBeforeWrite(h.Light);
        }

        /// <summary>Runs on each page's element that is on before the form is written.</summary>
        protected virtual void processVkladkaBeforeWrite(PanelLight p)
        {
        }

        /// <summary>The main element's written attributes get writeDocAtribs2018 after them.</summary>
        public virtual void beforeLightSubPanelsWrite(PanelLight light, XmlTextWriter w, bool isdb)
        {
            if (light == getMainRazdel().Light) writeDocAtribs2018(w);
        }

        /// <summary>Writes attributes of the main element (Документ) that the form works out.</summary>
        protected virtual void writeDocAtribs2018(XmlTextWriter w)
        {
        }

        #endregion
    }
}
