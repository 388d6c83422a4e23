using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// Page sets written and loaded apart from their page (a VAT book: its own element or file),
    /// panel classes that the layout names, copying a panel with its values, and the hooks a form
    /// adds to check and load.
    /// </summary>
    public abstract partial class FormProcGeneric
    {
        /// <summary>Runs the action as a database save or load does (IsDatabaseSaveLoad), then sets the mode back.</summary>
        internal void runAsDatabase(Action act)
        {
            bool db = IsDatabaseSaveLoad;
            IsDatabaseSaveLoad = true;
            try
            {
                act();
            }
            finally
            {
                IsDatabaseSaveLoad = db;
            }
        }

        /// <summary>The class of the short name in the engine's or the form's assembly that is a baseType; null when there is none.</summary>
        public Type findClass(string name, Type baseType)
        {
            return new[] { typeof(FormProcGeneric).Assembly, GetType().Assembly }.Distinct()
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(x => x.Name == name && baseType.IsAssignableFrom(x) && !x.IsAbstract);
        }

        /// <summary>A panel of the class the layout names (GridSplittered2.PanelClass); a PanelMul when it names none.</summary>
        PanelMul createPanelMul(string className)
        {
            if (string.IsNullOrEmpty(className)) return new PanelMul();
            Type t = findClass(className, typeof(PanelMul));
            if (t == null) throw new InvalidOperationException("Не найден класс панели " + className);
            return (PanelMul)Activator.CreateInstance(t);
        }

        public StringBuilder getStringBuilder()
        {
            return sb;
        }

        /// <summary>The barcodes of the page the tab shows.</summary>
        public void createBarcodes(TabItem ti)
        {
            PanelMul p = getMainElementOfTabItem(ti) as PanelMul;
            if (p != null) createBarcodes(p);
        }

        #region hooks

        /// <summary>Runs after the form has gone through its panels: made (init) or loaded from a file or the database.</summary>
        protected internal virtual void afterThruPanels()
        {
        }

        /// <summary>Runs before the check: the form sets which fields are required now.</summary>
        protected virtual void manualCondiReq()
        {
        }

        /// <summary>The page set is left out where its page is written and loaded (the form writes it elsewhere); not by default.</summary>
        protected internal virtual bool IsInnerTabMustBePassed(TabControl1 t1)
        {
            return false;
        }

        /// <summary>Writes the attributes of the page set's Union element; none by default.</summary>
        protected virtual void writeAtribsOfUnion(TabControl1 t1, XmlTextWriter w)
        {
        }

        /// <summary>Копировать gives the copy the source's content through getCloneOfElement; else field by field.</summary>
        public virtual bool isUseModernCloning()
        {
            return false;
        }

        /// <summary>
        /// The inner grid of a panel made from panSource's layout (PanelMul.getInitialPanel), with the
        /// values of barr1 (panSource's element as a database save writes it) when isFull.
        /// </summary>
        protected internal virtual UIElement getCloneOfElement(byte[] barr1, PanelMul panSource, bool isFull)
        {
            PanelMul pm1 = panSource.getInitialPanel(this);
            if (isFull)
            {
                XmlDocument doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(Encoding.UTF8.GetString(barr1));
                runAsDatabase(() => setValuesToPanelWithStatesFull(pm1, doc.DocumentElement));
            }
            UIElement res = pm1.Child;
            pm1.Child = null;
            return res;
        }

        #endregion

        /// <summary>
        /// The copy gets the source's values: its whole content (isUseModernCloning), else field by
        /// field once its repeatable panels are as many as the source's.
        /// </summary>
        public void copyPanelValues(PanelMul from, PanelMul to)
        {
            if (isUseModernCloning())
            {
                to.takeChild(getCloneOfElement(Encoding.UTF8.GetBytes(from.serializeToXmlFull(this)), from, true));
                return;
            }
            fitRepeated(from, to);
            List<IEditableAtrib> src = from.getAllAtribs1();
            List<IEditableAtrib> dst = to.getAllAtribs1();
            for (int i = 0; i < Math.Min(src.Count, dst.Count); i++) dst[i].setText(src[i].getText());
        }

        /// <summary>The repeatable panels in to made (clonePanelPure) or taken away to as many of each layout as in from, at every depth.</summary>
        void fitRepeated(PanelMul from, PanelMul to)
        {
            foreach (IGrouping<GridSplittered2, PanelMul> g in from.getPanels().Where(p => p.IsClonable).GroupBy(p => p.Fake))
                PanelMul.fitToCount(to.getPanels().Where(p => p.Fake == g.Key).ToList(), g.Count(), clonePanelPure);
            List<PanelMul> src = from.getPanels(), dst = to.getPanels();
            for (int i = 0; i < Math.Min(src.Count, dst.Count); i++) fitRepeated(src[i], dst[i]);
        }

        #region page sets written apart

        /// <summary>
        /// Writes a page set apart from its page's other panels: its pages, inside the Union element
        /// with writeAtribsOfUnion's attributes when it has one; nothing when IsInnerTabMustBePassed.
        /// </summary>
        internal void writeInnerTab(TabControl1 t, XmlTextWriter w, StringBuilder sb)
        {
            if (IsInnerTabMustBePassed(t)) return;
            if (t.Union == null)
            {
                t.write(w, this, sb);
                return;
            }
            if (t.Excluded && !IsDatabaseSaveLoad) return;
            start(w, t.Union);
            writeAtribsOfUnion(t, w);
            t.write(w, this, sb);
            end(w);
        }

        /// <summary>The nested panels from the panel's element, then the page sets it holds that are loaded apart.</summary>
        void loadInner(PanelMul p, XmlNode node)
        {
            if (node == null)
            {
                loadPanels(p.getPanelsOfElement(), null);
                return;
            }
            p.restoreInnerNodes(node, clonePanelPure, setValueAndStateToAtrib, this);
            foreach (TabControl1 t in p.getInnerTabs())
                if (t.IsSeparate && !t.IsPassAutoXmlLoad && !IsInnerTabMustBePassed(t)) xmlLoadInnerTab(t, node);
        }

        /// <summary>A field from the node's attribute of its TagName (with its calculated state).</summary>
        protected void setValueAndStateToAtrib(ITagableAttrib a, XmlNode node)
        {
            XmlAttribute at = node.Attributes[a.TagName];
            IEditableAtrib e = a as IEditableAtrib;
            if (e == null) return;
            e.setText(processAtrValueBeforeSet(a, at == null ? "" : at.Value, node));
            if (e is TextBox1 tb) setAcIfNeeded(tb, node);
        }

        /// <summary>
        /// The field's calculated state from the node: a database save's _AC_ attribute; a value a
        /// file gives is the user's.
        /// </summary>
        public void setAcIfNeeded(TextBox1 tb, XmlNode node)
        {
            XmlAttribute ac = node.Attributes[tb.TagName + TAG_AC];
            if (ac != null) tb.AC = ac.Value == "1";
            else if (!IsDatabaseSaveLoad && node.Attributes[tb.TagName] != null) tb.AC = false;
        }

        /// <summary>
        /// The page set from the element node that holds it: its pages from node's Union element
        /// (or node itself), then the set's afterXmlLoad.
        /// </summary>
        public void xmlLoadInnerTab(TabControl1 t, XmlNode node)
        {
            if (node == null) return;
            xmlLoadRootRazdels(t, t.Union == null ? node : node.SelectSingleNode(t.Union));
            t.setOwnExcluded(t.getPanels().All(p => p.Excluded));
            t.afterXmlLoad(node, this);
        }

        /// <summary>The pages of the set, as many as node has elements of the first page's tag, each from its element.</summary>
        public void xmlLoadRootRazdels(TabControl1 t, XmlNode node)
        {
            string tag = t.PanelFirst.TagName;
            xmlLoadRazdel(t, node == null ? new XmlDocument().ChildNodes : node.SelectNodes(tag), tag);
        }

        /// <summary>The pages with the TagName under tc, as many as the nodes (one stays, off when there are none), each from its node.</summary>
        public List<PanelMul> xmlLoadRazdel(TabControl tc, XmlNodeList nodes, string tag)
        {
            PanelMul template = getPanelsUnder(tc).Find(x => x.TagName == tag);
            if (template == null) throw new InvalidOperationException("В макете формы нет раздела " + tag);
            List<PanelMul> pages = xmlClonePanelsFromNodesList(template, nodes);
            for (int i = 0; i < pages.Count; i++)
            {
                XmlNode n = i < nodes.Count ? nodes[i] : null;
                pages[i].restoreExcl(n);
                setValuesToPanelWithStatesFull(pages[i], n);
            }
            return pages;
        }

        /// <summary>The page sets written apart, in form order.</summary>
        List<TabControl1> getSeparateTabs()
        {
            List<TabControl1> res = new List<TabControl1>();
            processElements(tab1, ui => { if (ui is TabControl1 t && t.IsSeparate) res.Add(t); });
            return res;
        }

        /// <summary>For the database: the number of each page set written apart that is switched off, as a set element.</summary>
        void writeExcludedSets(XmlTextWriter w)
        {
            start(w, "excludedSets");
            List<TabControl1> sets = getSeparateTabs();
            for (int i = 0; i < sets.Count; i++)
                if (sets[i].Excluded) w.WriteElementString("set", i.ToString());
            end(w);
        }

        /// <summary>
        /// The switches of the page sets written apart, from a database save that has them: a set
        /// off has all its pages off (whatever the form's loading has set), a set on keeps its pages.
        /// </summary>
        void loadExcludedSets(XmlDocument doc)
        {
            XmlNode node = doc.DocumentElement.SelectSingleNode(TAG_EXTRA + "/excludedSets");
            if (node == null) return;
            List<string> off = node.ChildNodes.Cast<XmlNode>().Select(n => n.InnerText.Trim()).ToList();
            List<TabControl1> sets = getSeparateTabs();
            for (int i = 0; i < sets.Count; i++)
            {
                if (off.Contains(i.ToString())) sets[i].Excluded = true;
                else sets[i].setOwnExcluded(false);
            }
        }
        #endregion
    }
}
