using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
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
    /// The base of every form: reads the form's layout into pages of panels and fields, checks the
    /// fields, writes them to XML through the writing hooks and reads such a file back.
    /// The lifecycle: a parameterless constructor, setFormInfo, setAbonent, init(layout), then
    /// new PanelNabivalka(proc, abn), which calls setNabivalka and shows getElementToPutInNabivalka().
    /// The fields are kept in object fields; hooks whose signatures name WPF types need the WPF
    /// assemblies' metadata to load (the tests give Mono metadata-only copies, see .ci/run).
    /// </summary>
    public abstract partial class FormProcGeneric
    {
        // The controls are kept in object fields so that a form can be created and asked for its
        // names and rules where no WPF runtime is present.
        object tab1Obj;
        object pageFirstObj;
        object nabiObj;

        /// <summary>The form's pages.</summary>
        public TabControl tab1
        {
            get { return (TabControl)tab1Obj; }
            set { tab1Obj = value; }
        }

        /// <summary>The panel of the first page.</summary>
        protected FrameworkElement pageFirst
        {
            get { return (FrameworkElement)pageFirstObj; }
            set { pageFirstObj = value; }
        }

        public FrameworkElement PageFirst
        {
            get { return pageFirst; }
        }

        protected PanelNabivalka nabi
        {
            get { return (PanelNabivalka)nabiObj; }
            set { nabiObj = value; }
        }

        public PanelNabivalka Nabivalka
        {
            get { return nabi; }
        }

        protected Abonent abn;
        public FormInfo FormInfo { get; private set; }
        /// <summary>The path of the file the form was last imported from.</summary>
        protected internal string importedFromWay;
        /// <summary>The layout's reference lists by name, each "code-text" line by line.</summary>
        protected Dictionary<string, string> mapRefsLocal = new Dictionary<string, string>();
        protected XmlDocument doc1;
        protected StringBuilder sb = new StringBuilder();
        /// <summary>What the writer logs while writing the form.</summary>
        protected StringBuilder sbResLog = new StringBuilder();
        /// <summary>
        /// Writing or loading for the database: the writer keeps what a file leaves out (excluded
        /// pages, the extra node of writeExtraInfo).
        /// </summary>
        public bool IsDatabaseSaveLoad { get; set; }
        /// <summary>Writing for the print sheet.</summary>
        public bool IsPrint { get; set; }

        /// <summary>Who signs the form: name, position, document of authority and organisation.</summary>
        public struct PODPISANT
        {
            public string f, i, o, dolgnost, doc, org;
        }

        public Abonent getAbn()
        {
            return abn;
        }

        public void setAbonent(Abonent a)
        {
            abn = a;
        }

        public void setFormInfo(FormInfo info)
        {
            FormInfo = info;
            info.Proc = this;
        }

        public XmlDocument getDoc()
        {
            return doc1;
        }

        /// <summary>The name of the form's layout file, without ".xml".</summary>
        public virtual string getFormFilename()
        {
            return GetType().Name;
        }

        /// <summary>Whether the form is offered to the user at all.</summary>
        public virtual bool IsActive()
        {
            return true;
        }

        /// <summary>Whether the form is offered to this abonent.</summary>
        public virtual bool IsGoodAbonentType(Abonent a)
        {
            return true;
        }

        #region layout

        /// <summary>
        /// Builds the pages from the layout's tabs/tab/GridSplittered2 nodes, then loads the
        /// reference lists and fills in what the abonent gives.
        /// </summary>
        public virtual void init(XmlDocument doc)
        {
            doc1 = doc;
            XmlNode tabsNode = doc.DocumentElement.SelectSingleNode("tabs");
            if (tabsNode == null) throw new XmlException("В макете формы нет раздела tabs");
            TabControlFake tabs = new TabControlFake();
            tabs.initFromXml(tabsNode);
            tab1 = new TabControl();
            readStyles(doc);
            for (int i = 0; i < tabs.Pages.Count; i++)
            {
                FrameworkElement e = createElement(tabs.Pages[i]);
                if (e is TabControl1 set) set.setRazdel();
                if (tabs.Pages[i] is GridSplittered2 g)
                {
                    double w = getPageWidthFromTab(g.Node, g.Width);
                    if (double.IsNaN(w)) w = getPageWidth(g.Node.ParentNode);
                    if (!double.IsNaN(w)) e.Width = w;
                }
                tab1.Items.Add(addTabPure(tabs.Titles[i], e));
            }
            pageFirst = tab1.Items.Count > 0 ? getMainElementOfTabItem((TabItem)tab1.Items[0]) : null;
            getPages().ForEach(createBarcodes);
            setHandlers(tab1);
            loadReferencesPure();
            loadReferences();
            setAbonentInfo();
            afterThruPanels();
        }

        /// <summary>Sets up the controls under uiTarget: the form's pages, and each panel added later (each date field through setHandlerDatePicker).</summary>
        public virtual void setHandlers(UIElement uiTarget)
        {
            processElements(uiTarget, ui =>
            {
                if (ui is DatePicker1 dp) setHandlerDatePicker(dp);
                else if (ui is TextBox1 tb) setKbkEditing(tb);
            });
        }

        /// <summary>Sets up a date field of the form (DatePicker1.RestrictorMin and the like).</summary>
        protected virtual void setHandlerDatePicker(DatePicker1 dt)
        {
        }

        /// <summary>Makes the control for a layout element; a form's null means the engine's own (makeElement).</summary>
        public virtual FrameworkElement getElementFromIFake(IFake fake)
        {
            return makeElement(fake);
        }

        /// <summary>The control for a layout element: the form's (getElementFromIFake), else the engine's; a page set gets its pages.</summary>
        internal FrameworkElement createElement(IFake f)
        {
            FrameworkElement e = getElementFromIFake(f) ?? makeElement(f);
            if (e is TabControl1 tc && tc.proc == null) tc.initFromFake((TabControlFake)f, this);
            return e;
        }

        /// <summary>The engine's control for a layout element: a panel of the class the layout names, a page set or a field.</summary>
        internal FrameworkElement makeElement(IFake fake)
        {
            if (fake is GridSplittered2 g)
            {
                PanelMul p = createPanelMul(g.PanelClass);
                p.initFromFake(g, this);
                return p;
            }
            if (fake is TabControlFake t)
            {
                TabControl1 tc = new TabControl1();
                tc.initFromFake(t, this);
                return tc;
            }
            AttribFakeGeneric a = (AttribFakeGeneric)fake;
            switch (a.Kind)
            {
                case AttribFakeGeneric.KIND_LABEL:
                    return new TextBlock1 { Id = a.Id, Text = a.Text, TextWrapping = TextWrapping.Wrap };
                case AttribFakeGeneric.KIND_DATE:
                    return new DatePicker1 { Id = a.Id, TagName = a.TagName, Descr = a.Descr, Required = a.Required };
                case AttribFakeGeneric.KIND_BARCODE:
                    return new Barcode1 { Id = a.Id, TagName = a.TagName };
                case AttribFakeGeneric.KIND_BUTTON:
                    classes.fake.boxes.RefButton rb = new classes.fake.boxes.RefButton { Id = a.Id, RefText = a.RefText, Content = a.Text };
                    rb.Click += (s, ev) => selectFromPlugin(rb);
                    return rb;
            }
            FrameworkElement e = getTextBox(a);
            if (e is TextBox1 tb)
            {
                tb.Id = a.Id;
                tb.TagName = a.TagName;
                tb.Descr = a.Descr;
                tb.Required = a.Required;
                tb.RefText = a.RefText;
                tb.Pass = a.Pass;
                tb.restr = a.restr ?? tb.restr;
                tb.Formula = a.Formula;
                tb.CanAC = a.AC;
                tb.AC = a.AC;
                tb.Text = a.Text ?? "";
            }
            return e;
        }

        /// <summary>
        /// Makes a text field; the engine then gives it the layout cell's attributes (a restriction
        /// the field has stays when the cell gives none).
        /// </summary>
        public virtual FrameworkElement getTextBox(AttribFakeGeneric a)
        {
            return new TextBox1();
        }

        /// <summary>
        /// A cell of a panel's grid for a layout cell: a border of the layout's width around a
        /// grid whose first child is the control; a text field has beside it the button that opens
        /// its reference list, shown while the field has one, and for a plugin's list the button
        /// that clears what it filled (as a RefButton has where something clears it,
        /// isRefButtonClearable). A nested panel is its own cell.
        /// </summary>
        public FrameworkElement wrapCell(FrameworkElement e, IFake fake)
        {
            if (e is TabControl1 tc) return tc.Holder;
            AttribFakeGeneric a = fake as AttribFakeGeneric;
            if (a == null) return e;
            Grid holder = new Grid();
            holder.ColumnDefinitions.Add(new ColumnDefinition());
            holder.Children.Add(e);
            if (e is TextBox1 tb)
            {
                holder.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                Button b = new Button { Content = "...", Width = 24 };
                b.Click += (s, ev) => selectFromReference(tb, b);
                Grid.SetColumn(b, 1);
                holder.Children.Add(b);
                Button clear = addClearButton(holder, b, tb);
                tb.Loaded += (s, ev) =>
                {
                    setRefButtEnability(tb, b);
                    b.Visibility = string.IsNullOrEmpty(tb.RefText) ? Visibility.Collapsed : Visibility.Visible;
                    clear.Visibility = RefPluginGeneric.isPlugin(tb.RefText) ? Visibility.Visible : Visibility.Collapsed;
                };
                tb.RefButt = b;
            }
            else if (e is classes.fake.boxes.RefButton rb && isRefButtonClearable(rb.RefText))
                addClearButton(holder, rb, null);
            Border cell = new Border { Child = holder, Padding = new Thickness(2) };
            if (a.Width > 0) cell.Width = a.Width;
            if (a.Border != null) setBorderSpecialProps(cell, a.Border);
            return cell;
        }

        /// <summary>A page holding the element (a page set with its toolbar), scrolled.</summary>
        public TabItem addTabPure(string title, FrameworkElement e)
        {
            return new TabItem
            {
                Header = title,
                Content = new ScrollViewer { Content = e is TabControl1 tc ? tc.Holder : e, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto }
            };
        }

        /// <summary>The panel (or page set) shown by a page made with addTabPure.</summary>
        public static FrameworkElement getMainElementOfTabItem(TabItem ti)
        {
            ScrollViewer sv = ti.Content as ScrollViewer;
            object content = sv != null ? sv.Content : ti.Content;
            if (content is TabControl1.PageGrid g) return g.Page;
            if (content is TabControl1.HolderGrid h) return h.Tabs;
            return content as FrameworkElement;
        }

        /// <summary>The page panels of the form, in page order.</summary>
        public List<PanelMul> getPages()
        {
            List<PanelMul> res = new List<PanelMul>();
            foreach (TabItem ti in getTabItems())
            {
                PanelMul p = getMainElementOfTabItem(ti) as PanelMul;
                if (p != null) res.Add(p);
            }
            return res;
        }

        /// <summary>The panels under root: root itself when it is a panel, the pages of a page set, and all nested.</summary>
        public List<PanelMul> getPanelsUnder(FrameworkElement root)
        {
            List<PanelMul> res = new List<PanelMul>();
            if (root is TabItem ti) root = getMainElementOfTabItem(ti);
            if (root is PanelMul p)
            {
                res.Add(p);
                res.AddRange(p.getAllPanels());
            }
            else if (root is TabControl tc)
                foreach (TabItem item in tc.Items)
                    res.AddRange(getPanelsUnder(getMainElementOfTabItem(item)));
            return res;
        }

        public PanelMul findFirstPanelMulById(FrameworkElement root, string id)
        {
            return getPanelsUnder(root).Find(p => p.Id == id);
        }

        public PanelMul findFirstPanelMulById(string id)
        {
            return findFirstPanelMulById(tab1, id);
        }

        public PanelMul findFirstPanelMulByTagname(FrameworkElement root, string tag)
        {
            return getPanelsUnder(root).Find(p => p.TagName == tag);
        }

        /// <summary>The field with the Id under root; null when there is none.</summary>
        public ITagableAttrib findAtribById(FrameworkElement root, string id)
        {
            foreach (PanelMul p in getPanelsUnder(root))
                foreach (ITagableAttrib a in p.getOwnTagables())
                    if (a.Id == id) return a;
            return null;
        }

        public TextBox1 findTextBoxByIdFree(FrameworkElement root, string id)
        {
            return findAtribById(root, id) as TextBox1;
        }

        /// <summary>The text field with the Id; the layout must have it.</summary>
        public TextBox1 findTextBoxById(string id)
        {
            TextBox1 tb = findTextBoxByIdFree(tab1, id);
            if (tb == null) throw new InvalidOperationException("В макете формы нет поля " + id);
            return tb;
        }

        /// <summary>The date field with the Id; the layout must have it.</summary>
        public DatePicker1 findDatePickerById(string id)
        {
            DatePicker1 dp = findAtribById(tab1, id) as DatePicker1;
            if (dp == null) throw new InvalidOperationException("В макете формы нет поля даты " + id);
            return dp;
        }

        /// <summary>Puts the value into the field with the Id under root, when there is one.</summary>
        public void setCustomValueFree(FrameworkElement root, string id, string val)
        {
            IEditableAtrib a = findAtribById(root, id) as IEditableAtrib;
            if (a != null) a.setText(val);
        }

        #endregion

        #region references

        /// <summary>
        /// Rebuilds mapRefsLocal from the layout's lists/list[@name] nodes and the abonent's OKTMO
        /// codes ("ОКТМОabn").
        /// </summary>
        public virtual void loadReferencesPure()
        {
            mapRefsLocal = new Dictionary<string, string>();
            if (abn != null && !string.IsNullOrEmpty(abn.Oktmo))
                mapRefsLocal[uc.PanelReference.REF_OKTMO_ABN] = abn.Oktmo.Replace(";", "\r\n");
            loadListNameLocal();
        }

        /// <summary>The non-empty lines of a reference list, trimmed: the form's, the engine's, else the global one (PanelReference).</summary>
        public string[] getReferenceLines(string refName)
        {
            string content;
            if (refName == null) return new string[0];
            if (!mapRefsLocal.TryGetValue(refName, out content)
                && !engineLib.mapRefsLocal.TryGetValue(refName, out content)) return uc.PanelReference.getLinesByRefName(refName);
            return getRefStringFromFreeStrings(content).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>A "code-text" line as (code, text); the dash may also be "–".</summary>
        public static string[] splitReferenceLine(string s)
        {
            int pos = s.IndexOfAny(new[] { '-', '–' });
            return pos < 0 ? new[] { s, "" } : new[] { s.Substring(0, pos).Trim(), s.Substring(pos + 1).Trim() };
        }

        /// <summary>Free text as a reference list: the non-empty lines, trimmed, joined by CR LF.</summary>
        public static string getRefStringFromFreeStrings(string s)
        {
            List<string> res = new List<string>();
            foreach (string line in s.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                if (line.Trim().Length > 0) res.Add(line.Trim());
            return string.Join("\r\n", res);
        }

        /// <summary>The reference lines the field offers; all of them by default.</summary>
        public virtual string[] filterRef(string[] lines, TextBox1 tb)
        {
            return lines;
        }

        /// <summary>
        /// Shows the field's reference list (or plugin), unless beforeRefPressed stops it, and puts
        /// the chosen code (processValueAfterRef) into the field.
        /// </summary>
        void selectFromReference(TextBox1 tb, Button b)
        {
            if (tb.RefText == proc2018_generic.REF_FILE)
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                if (dlg.ShowDialog() == true) tb.setText(dlg.FileName);
                return;
            }
            string stop = beforeRefPressed(tb);
            if (stop != null)
            {
                engineLib.tell(stop);
                return;
            }
            RefPluginGeneric plugin = RefPluginGeneric.create(tb.RefText, this);
            if (plugin != null)
            {
                selectFromPlugin(tb, b, plugin, true);
                return;
            }
            string[] lines = filterRef(getReferenceLines(tb.RefText), tb);
            if (lines.Length == 0)
            {
                engineLib.tell(getStringNeZadanSpravochnik(tb));
                return;
            }
            selectFromPlugin(tb, b, getStandardPlugin(lines, tb), false);
        }

        /// <summary>Sets up the form's own fields and references once the pages are built.</summary>
        protected virtual void loadReferences()
        {
        }

        /// <summary>Fills the fields that the abonent's requisites give.</summary>
        protected virtual void setAbonentInfo()
        {
        }

        /// <summary>The signer: the abonent's representative when it signs through one, else the abonent (its head).</summary>
        public PODPISANT getPodpisantData()
        {
            return getPodpisantInfo(abn.isUP ? "2" : "1");
        }

        /// <summary>The signer of the sign ПрПодп: "2" the abonent's representative, else the abonent (its head).</summary>
        public PODPISANT getPodpisantInfo(string prPodp)
        {
            if (prPodp == "2")
                return new PODPISANT { f = abn.PredstFam, i = abn.PredstIma, o = abn.PredstOtch, doc = abn.PredstDoc, org = abn.PredstNaimOrg };
            return new PODPISANT { f = abn.Fam, i = abn.Ima, o = abn.Otch, dolgnost = abn.Dolgnost };
        }

        #endregion

        #region host

        /// <summary>What the host shows above the pages, to be settled first; nothing by default.</summary>
        public virtual UIElement getElementToAsk()
        {
            return null;
        }

        /// <summary>What the host panel shows.</summary>
        public virtual FrameworkElement getElementToPutInNabivalka()
        {
            return tab1;
        }

        public virtual void setNabivalka(PanelNabivalka nab)
        {
            nabi = nab;
        }

        #endregion

        #region calc and check

        /// <summary>
        /// Recalculates the calculated fields, when checkCustomForCalc finds nothing: calc1 (the
        /// form's own code), then the layout's formulas.
        /// </summary>
        public virtual void calc(bool isManual)
        {
            if (!isGoodForCalc(isManual)) return;
            calc1();
            calcAuto();
        }

        protected virtual void calc1()
        {
        }

        /// <summary>Checks every field and panel of every page that is not passed.</summary>
        public virtual List<ErrorItem> check()
        {
            manualCondiReq();
            List<ErrorItem> res = new List<ErrorItem>();
            foreach (PanelMul p in getPages()) checkPanel(p, res);
            foreach (TabControl1 t in getRazdelsAll(tab1).OfType<TabControl1>())
                foreach (PanelMul p in t.getPanels()) checkPanel(p, res);
            return res;
        }

        void checkPanel(PanelMul p, List<ErrorItem> res)
        {
            if (p.Pass || p.Excluded) return;
            if (p.Required && p.getAllAtribs1().TrueForAll(a => a.Pass || a.IsEmpty))
                addError(res, p, "Не заполнен обязательный блок", p.Descr ?? p.TagName);
            foreach (IEditableAtrib a in p.getOwnAtribs())
                if (!getIsPassAtrib(a)) checkOneElem((UIElement)a, res, p);
            p.check(res, this);
            foreach (PanelMul inner in p.getPanels()) checkPanel(inner, res);
        }

        /// <summary>Required and restriction of one field of the panel p.</summary>
        protected virtual void checkOneElem(UIElement ui, List<ErrorItem> res, PanelMul p)
        {
            string msg = null;
            string name = null;
            if (ui is TextBox1 tb)
            {
                msg = tb.check();
                name = tb.RefErrDescr;
            }
            else if (ui is DatePicker1 dp)
            {
                if (dp.Required && dp.IsEmpty) msg = "Не заполнено обязательное поле";
                name = dp.RefErrDescr;
                DatePicker1 min = getRestrictorMin(dp);
                if (msg == null && min != null && !dp.IsEmpty && !min.IsEmpty && dp.SelectedDate < min.SelectedDate)
                {
                    addError(res, ui, "Дата", dp, "не может быть раньше даты", min);
                    return;
                }
            }
            if (msg != null)
                addError(res, ui, string.IsNullOrEmpty(name) ? msg : msg + ": " + name);
        }

        /// <summary>Adds a warning leading to target.</summary>
        public void addErrorWarn(List<ErrorItem> res, UIElement target, params object[] parts)
        {
            object[] all = new object[parts.Length + 1];
            all[0] = ErrorItem.LVL_WARN;
            Array.Copy(parts, 0, all, 1, parts.Length);
            addError(res, target, all);
        }

        /// <summary>
        /// Adds an error leading to target; a first part ErrorItem.LVL_WARN or LVL_ERROR sets the level.
        /// </summary>
        public void addError(List<ErrorItem> res, UIElement target, params object[] parts)
        {
            int level = ErrorItem.LVL_ERROR;
            if (parts.Length > 0 && parts[0] is int)
            {
                level = (int)parts[0];
                object[] rest = new object[parts.Length - 1];
                Array.Copy(parts, 1, rest, 0, rest.Length);
                parts = rest;
            }
            ErrorItem e = ErrorItem.create(target, parts);
            e.Level = level;
            res.Add(e);
        }

        #endregion

        #region write

        /// <summary>The exported file's name.</summary>
        public virtual string getFilename()
        {
            return getFormFilename() + "_" + abn.Inn + "_" + FormInfo.PeriodOnForm.getFull() + ".xml";
        }

        public virtual Encoding getEncoding()
        {
            return Encoding.GetEncoding(1251);
        }

        public virtual string getRootTagName()
        {
            return "Файл";
        }

        public virtual void writeRootAttribs(XmlTextWriter w)
        {
        }

        /// <summary>
        /// Writes a panel; given a panel's inner grid, writes what the panel holds into the current
        /// element.
        /// </summary>
        public virtual void processTags(XmlTextWriter w, UIElement ui)
        {
            PanelMul p = ui as PanelMul;
            if (p != null) p.procTags(w, this, sb);
            else if (ui is Grid g && g.Parent is PanelMul owner && owner.child == g)
                owner.procContent(w, this, sb, "");
        }

        /// <summary>Writes the panel with the TagName under root.</summary>
        public void writePanelByTagName(FrameworkElement root, string tag, XmlTextWriter w)
        {
            PanelMul p = findFirstPanelMulByTagname(root, tag);
            if (p != null) p.procTags(w, this, sbResLog);
        }

        /// <summary>Writes the field with the Id as an attribute of the current element.</summary>
        public void writeAttrFoundedById(XmlTextWriter w, string id)
        {
            writeAttrFoundedById(tab1, w, id);
        }

        public void writeAttrFoundedById(FrameworkElement root, XmlTextWriter w, string id)
        {
            ITagableAttrib a = findAtribById(root, id);
            if (a != null && !a.Pass) writeTagableAttrib(w, a);
        }

        public void writeTagableAttribById(string id, XmlTextWriter w)
        {
            writeAttrFoundedById(w, id);
        }

        /// <summary>Writes the fields of the first panel with the Id, not of its nested ones, into the current element.</summary>
        public void processAtribsOnlyFirstPanelById(string id, XmlTextWriter w)
        {
            PanelMul p = findFirstPanelMulById(id);
            if (p == null) return;
            foreach (IEditableAtrib a in p.getOwnAtribs())
                if (!a.Pass && !string.IsNullOrEmpty(a.TagName)) writeTagableAttrib(w, a);
        }

        /// <summary>The first page is written by beginInfo, not by the page loop; not by default.</summary>
        protected virtual bool isPageFirstWrittenByInfo()
        {
            return false;
        }

        /// <summary>Writes what comes before the pages, inside the root.</summary>
        public virtual void beginInfo(XmlTextWriter w)
        {
        }

        /// <summary>Closes what beginInfo opened.</summary>
        public virtual void endInfo(XmlTextWriter w)
        {
        }

        /// <summary>Runs before a panel's element is closed.</summary>
        protected internal virtual void beforeElementEnding(XmlTextWriter w, ITagablePanel pm)
        {
        }

        /// <summary>
        /// Writes the form: the root element with its attributes, then every page; for the database
        /// also the element extra_node_rennefen_uchet with what writeExtraInfo writes.
        /// </summary>
        public virtual void createRes1(Stream targetStream, bool isPreview)
        {
            XmlTextWriter w = new XmlTextWriter(targetStream, getEncoding());
            w.Formatting = Formatting.Indented;
            beforeUploadActions();
            w.WriteStartDocument();
            writeProcInstru(w);
            start(w, getRootTagName());
            writeRootAttribs(w);
            beginInfo(w);
            foreach (PanelMul p in getPages())
                if ((p != pageFirst || !isPageFirstWrittenByInfo()) && string.IsNullOrEmpty(p.Ref)) processTags(w, p);
            endInfo(w);
            if (IsDatabaseSaveLoad)
            {
                start(w, TAG_EXTRA);
                writeExtraInfo(w);
                end(w);
            }
            w.WriteEndDocument();
            w.Flush();
        }

        const string TAG_EXTRA = "extra_node_rennefen_uchet";
        /// <summary>Ends the name of the attribute that keeps a text field's calculated state in a database save.</summary>
        const string TAG_AC = "_AC_";

        /// <summary>Writes excludedPages: the number of each excluded page, from 0, as a page element.</summary>
        protected virtual void writeExtraInfo(XmlTextWriter w)
        {
            start(w, "excludedPages");
            List<PanelMul> pages = getPages();
            for (int i = 0; i < pages.Count; i++)
                if (pages[i].Excluded) w.WriteElementString("page", i.ToString());
            end(w);
            writeExcludedSets(w);
        }

        /// <summary>
        /// The print sheet: a name ending in ".xsl" is in forms\ beside the program, the others in
        /// xml\; print.xsl lays out any form.
        /// </summary>
        public virtual string getSaxonFilename()
        {
            return "print.xsl";
        }

        /// <summary>Runs after the file has been written to the path.</summary>
        public virtual void afterUpload(string full)
        {
            engineLib.log("Выгружен файл " + full);
        }

        public void start(XmlTextWriter w, string tag)
        {
            w.WriteStartElement(tag);
        }

        public void start(XmlTextWriter w, string tag, string attrName, string val)
        {
            w.WriteStartElement(tag);
            attr(w, attrName, val);
        }

        public void end(XmlTextWriter w)
        {
            w.WriteEndElement();
        }

        public void attr(XmlTextWriter w, string name, string val)
        {
            w.WriteAttributeString(name, val);
        }

        /// <summary>
        /// Runs right after a panel's element has been opened: writes the panel's fixed attributes.
        /// </summary>
        protected internal virtual void afterOpenTagWriting(XmlTextWriter w, UIElement ui, string tag)
        {
            PanelMul p = ui as PanelMul;
            if (p != null)
                foreach (KeyValuePair<string, string> a in p.Atribs) attr(w, a.Key, a.Value);
        }

        /// <summary>A field of this TagName is the text of its panel's element (the panel's only field).</summary>
        public const string TAG_TEXT = "#text";

        /// <summary>
        /// Writes a field: as the attribute processTagName, when processAtrValue gives text, or as the
        /// element's text; for the database also the calculated state of a field that can be
        /// calculated (an element text's as the element's attribute _AC_).
        /// </summary>
        public virtual void writeTagableAttrib(XmlTextWriter w, ITagableAttrib a)
        {
            TextBox1 tb = a as TextBox1;
            string text = getTextToWrite(a);
            bool ac = IsDatabaseSaveLoad && tb != null && tb.CanAC;
            if (isElementText(a))
            {
                if (ac) attr(w, TAG_AC, tb.AC ? "1" : "0");
                w.WriteString(text);
                return;
            }
            if (IsFieldsElements)
            {
                writeFieldElement(w, a, text, ac);
                return;
            }
            string name = processTagName(a);
            if (text.Length > 0) writeTagableAttribImmediate(w, name, text);
            if (ac) attr(w, name + TAG_AC, tb.AC ? "1" : "0");
        }

        #endregion

        #region read

        public virtual string getFilterForImportFile(Abonent a)
        {
            return "Файлы XML|*.xml";
        }

        /// <summary>What in the file does not fit this form; empty when it may be loaded.</summary>
        public virtual List<ImportCheckItem> checkImportingFormat(XmlDocument doc)
        {
            List<ImportCheckItem> res = new List<ImportCheckItem>();
            if (doc.DocumentElement == null || doc.DocumentElement.Name != getRootTagName())
                res.Add(new ImportCheckItem("корневой элемент", getRootTagName()));
            return res;
        }

        /// <summary>The abonent the file was written for, as far as the file tells.</summary>
        public virtual Abonent readAbonentDataFromXml(XmlDocument doc)
        {
            Abonent a = new Abonent();
            foreach (XmlAttribute at in doc.DocumentElement.SelectNodes("//@ИННЮЛ | //@ИННФЛ"))
            {
                a.Inn = at.Value;
                break;
            }
            return a;
        }

        /// <summary>False when the file's abonent is another one; a file that names none fits.</summary>
        public virtual bool compareAbonents(Abonent fromFile, Abonent current)
        {
            if (fromFile == null || string.IsNullOrEmpty(fromFile.Inn)) return true;
            return fromFile.Inn == current.Inn;
        }

        /// <summary>
        /// Loads a file written by createRes1: a panel from the next child element of its tag
        /// (an untagged panel from the enclosing one), fields from attributes; what the file lacks
        /// is cleared.
        /// </summary>
        public virtual void xmlLoadFromDoc(XmlDocument doc)
        {
            if (IsFieldsElements)
            {
                loadPfrPages(doc);
                return;
            }
            loadPanels(getPages(), doc.DocumentElement);
        }

        /// <summary>The excludedPages element that writeExtraInfo wrote; null when the document has none.</summary>
        protected virtual XmlNode getNodeViaNsm(XmlDocument doc)
        {
            return doc.DocumentElement.SelectSingleNode(TAG_EXTRA + "/excludedPages");
        }

        /// <summary>Excludes the pages the saved document lists and includes the others.</summary>
        public virtual void loadExcludedPagesInfo(XmlDocument doc)
        {
            XmlNode node = getNodeViaNsm(doc);
            List<string> excluded = new List<string>();
            if (node != null)
                foreach (XmlNode n in node.ChildNodes) excluded.Add(n.InnerText.Trim());
            List<PanelMul> pages = getPages();
            for (int i = 0; i < pages.Count; i++)
                pages[i].Excluded = excluded.Contains(i.ToString());
            loadExcludedSets(doc);
        }

        /// <summary>Runs once the form is opened, after its last saved filing has been loaded back when there is one.</summary>
        public virtual void afterRestore()
        {
        }

        /// <summary>
        /// Sets the fields of the panel's element (PanelMul.getElementAtribs) from the node's
        /// attributes by TagName and, from a database save, the calculated state of each text field
        /// and whether the panel is switched off (from a file's own element it is on; not for a panel
        /// that is not AutoActive). A missing
        /// attribute clears the field when the node is the element the panel's fields are written
        /// into (PanelMul.ElementTagName; any node for an inline panel of none); a node of another
        /// name sets only what it has. The values pass processAtrValueBeforeSet. A missing node
        /// changes nothing.
        /// </summary>
        public void setValuesToPanelWithStates(PanelMul p, XmlNode node)
        {
            if (p == null || node == null) return;
            bool own = node.Name == p.ElementTagName || p.IsInline && p.ElementTagName == null;
            if (p.IsExcludable && !p.IsInline && own && p.AutoActive)
                p.Excluded = node.Attributes[PanelMul.ATTR_EXCL] != null;
            foreach (IEditableAtrib a in p.getElementAtribs())
            {
                if (string.IsNullOrEmpty(a.TagName)) continue;
                XmlAttribute at = node.Attributes[a.TagName];
                bool isText = isElementText(a);
                if (at == null && !own && !isText) continue;
                a.setText(processAtrValueBeforeSet(a, isText ? node.InnerText : at == null ? "" : at.Value, node));
                XmlAttribute ac = node.Attributes[a.TagName + TAG_AC];
                if (ac != null && a is TextBox1 tb) tb.AC = ac.Value == "1";
            }
        }

        /// <summary>The panel and all nested panels, each from the child element of its TagName.</summary>
        public void setValuesToPanelWithStatesFull(PanelMul p, XmlNode node)
        {
            if (p == null || node == null) return;
            setValuesToPanelWithStates(p, node);
            loadInner(p, node);
        }

        public void setValuesToPanelWithStatesByTag(FrameworkElement root, string tag, XmlNode node)
        {
            setValuesToPanelWithStates(findFirstPanelMulByTagname(root, tag), node);
        }

        /// <summary>
        /// Sets the field with the Id under root from the node's attribute; with userValue the
        /// loaded value is the user's own and is no longer calculated, but for a database save that
        /// keeps the field's calculated state (attribute name_AC_).
        /// </summary>
        public void xmlSetVal(FrameworkElement root, XmlNode node, string attrName, string id, bool userValue)
        {
            IEditableAtrib a = findAtribById(root, id) as IEditableAtrib;
            if (a == null || node == null) return;
            XmlAttribute at = node.Attributes[attrName];
            a.setText(at == null ? "" : at.Value);
            XmlAttribute ac = node.Attributes[attrName + TAG_AC];
            if (!(a is TextBox1 tb)) return;
            if (IsDatabaseSaveLoad && ac != null) tb.AC = ac.Value == "1";
            else if (userValue) tb.AC = false;
        }

        /// <summary>
        /// Loads each panel from the next child element of its tag (an inline panel from parent
        /// itself); a panel the file lacks is cleared.
        /// </summary>
        protected internal void loadPanels(List<PanelMul> panels, XmlNode parent)
        {
            Dictionary<string, int> used = new Dictionary<string, int>();
            foreach (PanelMul p in panels)
            {
                if (p.IsPage && !isLoadPage(p)) continue;
                XmlNode node = parent;
                if (parent != null && !p.IsInline)
                {
                    int i;
                    used.TryGetValue(p.TagName, out i);
                    used[p.TagName] = i + 1;
                    XmlNodeList nodes = parent.SelectNodes(p.TagName);
                    node = i < nodes.Count ? nodes[i] : null;
                }
                if (node == null)
                    foreach (IEditableAtrib a in p.getOwnAtribs()) a.setText("");
                else
                    setValuesToPanelWithStates(p, node);
                loadInner(p, node);
            }
        }

        #endregion
    }
}
