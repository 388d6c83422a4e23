/*
 * Shows one repeating block of the form as a read-only summary grid with a ". . ." button, and
 * keeps the block's real content as a raw XML fragment in Tag2, reached through the xml property.
 * afterSetChild moves the designer grid under a new dock panel next to the button and builds
 * mapOrig, a map from cell Id to the TextBlock1 that shows a value. The button builds a separate
 * one-page processor from the parent form's definition, loads the fragment into it and shows it in
 * a modal window. On OK it serializes the edited page back into xml. verbose rebuilds a namespaced
 * document from the fragment, blanks the cells and lets subclasses fill them in verbose1, and
 * procTags and serializeToXml write the fragment back out.
 */
using CommonLib;
using CommonWpfLib.components;
using CommonWpfLib.utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Serialization;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;
using System.Windows.Media;
	
namespace WpfFormsRes.forms.pfr.szv
{
    /// <summary>
    /// Subclasses supply three things: the page type, which picks the namespace and the XPath
    /// manager; the block name, which is looked up in the form definition; and the root element
    /// name, which is used for an empty block and when namespaces are injected.
    /// </summary>
    public abstract class PanelMulSzvBase : PanelMul
    {
        Button butt;
        /// <summary>
        /// Summary cells keyed by TextBlock1 Id, where the first cell found wins for a duplicate
        /// Id. The map is filled in afterSetChild, so verbose and clearTextBoxes need that call to
        /// have run.
        /// </summary>
        protected Dictionary<string, TextBlock1> mapOrig;
        /// <summary>
        /// The designer grid, moved into the StackPanel beside the hidden number box.
        /// </summary>
        protected Grid gridOrig;

        protected abstract pfr_szv_stazh.SzvTypes getTypeOfPage();

        /// <summary>
        /// Value of the name attribute of the block element in the form definition. That block's
        /// GridSplittered2 becomes the dialog's single tab.
        /// </summary>
        protected abstract string getNameOfBlock();
        /// <summary>
        /// Used to wrap an empty block and to find the opening tag when namespaces are injected.
        /// </summary>
        protected abstract string getRootNodeName();

        /// <summary>
        /// Rebuilds the content. The button is docked right, and the remaining space is filled by a
        /// vertically centred StackPanel that holds a hidden TextBox1 with text "1" and then the
        /// original grid.
        /// </summary>
        public override void afterSetChild()
        {
            base.afterSetChild();

            DockPanel dockPanel = new DockPanel();

            butt = new Button();
            butt.Content = ". . .";
            butt.Click += b_Click;
            DockPanel.SetDock(butt, Dock.Right);
            dockPanel.Children.Add(butt);

            StackPanel sp = new StackPanel();
            TextBox1 txtNumber = new TextBox1();
            txtNumber.Text = "1";
            sp.Children.Add(txtNumber);
            txtNumber.Visibility = System.Windows.Visibility.Hidden;

            sp.VerticalAlignment = VerticalAlignment.Center;
            dockPanel.Children.Add(sp);
            // For a DockPanel child, the grid is taken as the second child of its second child and
            // detached from it, because a WPF element cannot have two parents.
            if (Child is DockPanel)
            {
                DockPanel dp = Child as DockPanel;
                Panel pan = dp.Children[1] as Panel;
                Grid g = pan.Children[1] as Grid;
                pan.Children.Remove(g);
                gridOrig = g;
            }
            else
                gridOrig = Child as Grid;
            // Each Border placed directly in the grid gets a black one-pixel outline.
            for (int i = 0; i < gridOrig.Children.Count; i++)
            {
                Border b = gridOrig.Children[i] as Border;
                if (b != null)
                {
                    b.BorderBrush = Brushes.Black;
                    b.BorderThickness = new Thickness(1, 1, 1, 1);
                }
            }
            // In the plain Grid case the grid is still this panel's Child, so Child is cleared
            // before the grid is added to the StackPanel.
            Child = null;
            sp.Children.Add(gridOrig);
            Child = dockPanel;
            // Built after the grid is in place; building it also blanks every mapped cell.
            mapOrig = getMapFromOrigTable();
        }
        public override void check(List<ErrorItem> res, FormProcGeneric proc)
        {
            base.check(res, proc);
            checkRequire(res, proc);
        }
        /// <summary>
        /// A blank fragment is reported as an error. PanelMul_Stazh_Korr overrides this method to
        /// accept an empty block.
        /// </summary>
        protected virtual void checkRequire(List<ErrorItem> res, FormProcGeneric proc)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                proc.addError(res, this, ErrorItem.LVL_ERROR,
                    "Блок обязателен к заполнению");
            }
        }

        /// <summary>
        /// Builds a standalone processor of the parent's own type. Its definition is a copy of the
        /// whole definition with tabs emptied, plus one tab that carries the block's text attribute
        /// and wraps this block's GridSplittered2. The new FormInfo copies the file path and SQL,
        /// with Corr set to -1.
        /// </summary>
        private PanelNabivalka getNabivalkaOnePage()
        {
            XmlDocument full = proc.getDoc();
            XmlNode blockNode = full.DocumentElement.SelectSingleNode(
                string.Format("blocks/block[@name='{0}']/GridSplittered2",
                    getNameOfBlock()));
            XmlDocument forNewProc = new XmlDocument();
            // The definition is copied by reparsing OuterXml, so emptying tabs leaves the parent
            // processor's document untouched.
            forNewProc.LoadXml(full.OuterXml);
            XmlNode tabs = forNewProc.DocumentElement.SelectSingleNode("tabs");
            tabs.RemoveAll();
            string extXml = "<tab text='" + blockNode.ParentNode.Attributes["text"].Value + "' >" +
                blockNode.OuterXml +
            "</tab>";
            XmlNode tab = CommonLib.XmlUtils.getNodeFromText(forNewProc, extXml);
            tabs.AppendChild(tab);
            FormProcGeneric proc1 = (FormProcGeneric)Activator.CreateInstance(proc.GetType());
            FormInfo inf = new FormInfo();
            inf.FilePath = proc.FormInfo.FilePath;
            inf.setSql(proc.FormInfo.Sql);
            inf.Corr = -1;
            // For the staff form the child gets a year and a label: the current reporting period
            // by default. When the process parameter is "korr", it gets the year from
            // getCorrectedYear for this panel instead.
            if (proc1 is pfr_szv_stazh)
            {
                int year = proc.FormInfo.PeriodOnForm.Year;
                string yearLabel = "текущему отчетному";
                if (proc.FormInfo.ProcInfo.Params != null
                    && proc.FormInfo.ProcInfo.Params.Equals("korr"))
                {
                    year = (proc as pfr_szv_stazh).getCorrectedYear(this);
                    yearLabel = "корректируемому";
                }
                (proc1 as pfr_szv_stazh).setPeriodOnForm(year, yearLabel);
                (proc1 as pfr_szv_stazh).setCaller(this);
            }
            proc1.setFormInfo(inf);
            proc1.setAbonent(proc.getAbn());
            proc1.init(forNewProc);
            PanelNabivalka nab = new PanelNabivalka( proc1 , proc1.getAbn() ); 
            // The hook gets the child's first page before any data is loaded into it.
            PanelMul panelFirst = proc1.PageFirst as PanelMul;
            if (panelFirst != null)
            {
                preprocessPageFirst(panelFirst);
            }
            return nab;
        }

        /// <summary>
        /// Runs the edit cycle: take the data the parent hands to child windows, build the one-page
        /// processor, load the stored fragment, show the modal window and store the result on OK.
        /// reloadAfterDialog runs after both OK and Cancel, but not when loading the fragment
        /// fails.
        /// </summary>
        void b_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                engineLib.log("нажали кнопку редактирования панели " + GetType().Name, false);
                // Получаем PanelNabivalka
                PanelNabivalka nab0 = PanelNabivalka.getPanelNabivalka(sender as Button);
                FormProcGeneric proc0 = nab0.getProc();
                Dictionary<string, Object> values = 
                    proc0.getDataForChildWindow(sender as Button);

                PanelNabivalka nab = getNabivalkaOnePage();
                FormProcGeneric proc1 = nab.getProc();
                if (values != null)
                {
                    proc1.setDataForChildWindow(values);
                }
                PanelMul panelFirst = proc1.PageFirst as PanelMul;
                // Outside developer mode the editor opens in simple mode and 970 wide. In
                // developer mode it is 1700 wide and OK skips validation.
                if (!engineLib.IsDevMode)
                    nab.setSimpleMode(true);

                Window win = new Window();
                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                if (engineLib.IsDevMode)
                {
                    win.Width = 1700;
                }
                else
                    win.Width = 970;


                CommonHelper.setOwnerWin(win, this);
                DockPanel dock = new DockPanel();
                PanelOkCancel okCancel = new PanelOkCancel();
                // OK refuses an empty first page. After nab.check, errors keep the window open,
                // while warnings alone need the user's confirmation before the window closes.
                okCancel.OnOkClick += (o) =>
                {
                    if (!engineLib.IsDevMode)
                    {
                        if (panelFirst.IsEmptyText)
                        {
                            engineLib.tell("Заполните поля или нажмите Отмена", win);
                            return;
                        }

                        nab.check();
                        if (nab.isErrorsVisible())
                        {
                            bool warnOnly = nab.isOnlyWarnings();
                            if (warnOnly)
                            {
                                if (!engineLib.ask("Обнаружены некритические ошибки заполнения. Действительно хотите сохранить эти данные?"))
                                {
                                    return;
                                }
                            }
                            else
                                return;
                        }
                    }
                    win.DialogResult = true;
                        
                };
                DockPanel.SetDock(okCancel, Dock.Bottom);
                dock.Children.Add(okCancel);
                dock.Children.Add(nab);

                win.Content = dock;

                // Data is loaded before ShowDialog under a progress window owned by the parent
                // window. finally closes the progress window in every case, and a load failure is
                // reported and ends the handler without showing the editor.
                if (!string.IsNullOrWhiteSpace(xml))
                {
                    WinProgress win0 = null;
                    try
                    {
                        win0 = new WinProgress("Идет загрузка данных");
                        Window wp = CommonHelper.getParentalWindow(this);
                        win0.Owner = wp;
                        win0.Show();
                        loadDataToDialog(proc1);
                    }
                    catch (Exception ex1)
                    {
                        engineLib.runEx(ex1);
                        return;
                    }
                    finally
                    {
                        if (win0 != null) { win0.Close(); win0 = null; }
                    }
                }
                // runThruPanels runs before serialization, and the first page's XML replaces the
                // stored fragment.
                if (win.ShowDialog() == true)
                {
                    // Сохраняем результат
                    PanelMul pm = proc1.PageFirst as PanelMul;
                    proc1.runThruPanels();
                    xml = pm.serializeToXml(proc1);
                    // Encoding has no == overload, so this compares the reference to
                    // Encoding.UTF8. Only for that instance is the leading character of the
                    // serialized text dropped.
                    if (proc1.getEncoding() == System.Text.Encoding.UTF8)
                        xml = xml.Substring(1);
                    // Redraws the summary cells from the new fragment.
                    verbose();
                }
                reloadAfterDialog();
            }
            catch (Exception ex)
            {
                engineLib.runEx(ex);
            }

        }


        /// <summary>
        /// Reloads the parent form's references. For the staff form it also reloads the correction
        /// periods by corrected years.
        /// </summary>
        private void reloadAfterDialog()
        {
            proc.loadReferencesPure();
            if (proc is pfr_szv_stazh)
            {
                (proc as pfr_szv_stazh).reloadKorrPeriodsByCorrYears();
            }

        }

        public override string getAllText()
        {
            return xml;
        }

        /// <summary>
        /// Before parsing, namespace declarations are added to the fragment's root tag. "&lt;Root
        /// &gt;" is first normalised to "&lt;Root&gt;", then replaced by an opening tag that
        /// declares the page type's default namespace and the prefixes УТ, АФ, АФ2, ВС, ИС and РВ.
        /// For example, "&lt;ЗЛ &gt;&lt;x/&gt;&lt;/ЗЛ&gt;" becomes "&lt;ЗЛ xmlns=... xmlns:УТ=...
        /// ...&gt;&lt;x/&gt;&lt;/ЗЛ&gt;".
        /// </summary>
        protected virtual void loadDataToDialog(FormProcGeneric proc1)
        {

            XmlDocument doc = new XmlDocument();
            string par = xml;

            string rootNodeName = getRootNodeName();
            string repStr1 = "<" + rootNodeName + ">";
            par = par.Replace("<" + rootNodeName + " >", repStr1);

            string nameSp = (proc1 as pfr_szv_stazh).getNameSpaceByType(getTypeOfPage());
            par = par.Replace(repStr1, 
                string.Format("<" + rootNodeName + " xmlns='{0}' ", nameSp) + 

                "xmlns:УТ='http://пф.рф/унифицированныеТипы/2014-01-01' " +
                "xmlns:АФ='http://пф.рф/АФ' " +
                "xmlns:АФ2='http://пф.рф/АФ/2016-06-21' " +
                "xmlns:ВС='http://пф.рф/ВС/типы/2014-01-01' " +
                "xmlns:ИС='http://пф.рф/ВС/типыИС/2017-01-01' " +
                "xmlns:РВ='http://пф.рф/ВС/типыРВ/2014-01-01' " +
                ">"
            );
            doc.LoadXml(par);
            XmlNamespaceManager nsmgr = (proc1 as pfr_szv_stazh).getManager( doc , getTypeOfPage()  ) ;
            (proc1.PageFirst as PanelMul).loadPfr(doc.DocumentElement, proc1, nsmgr, proc1.clonePanelPure);
        }

        /// <summary>
        /// Hook run on the child processor's first page right after it is built; empty here.
        /// </summary>
        protected virtual void preprocessPageFirst(PanelMul pan)
        {

        }

        /// <summary>
        /// Leaves the cells untouched when the fragment is blank or no processor is found.
        /// Otherwise it builds the full document first, then blanks every mapped cell, redraws the
        /// row number and hands over to verbose1.
        /// </summary>
        protected virtual void verbose()
        {
            if (string.IsNullOrWhiteSpace(xml))
                return;
            if (proc == null)
                return;

            XmlNamespaceManager nsm;
            XmlDocument doc = getFullDocument(out nsm);
            foreach (var cell in mapOrig)
            {
                writeValue(cell.Key, "");
            }
            updateNumber();

            verbose1(doc, nsm);

        }

        /// <summary>
        /// Wraps the fragment, unescaped through WriteRaw, in a "root" element. That element
        /// carries the page type's default namespace and the staff form's common root attributes.
        /// The whole is written to memory in the processor's encoding and parsed back, so XPath
        /// with the manager from getManager can reach the fragment.
        /// </summary>
        protected virtual XmlDocument getFullDocument(out XmlNamespaceManager nsm)
        {
            pfr_szv_stazh pp = proc as pfr_szv_stazh;

            MemoryStream ms = new MemoryStream();
            XmlTextWriter w = new XmlTextWriter(ms, proc.getEncoding());
            w.WriteStartDocument();

            w.WriteStartElement("root");

            string nspace = pp.getNameSpaceByType(getTypeOfPage());
            w.WriteAttributeString("xmlns", nspace);

            pp.writeRootAttribsCommonOnly(w);

            w.WriteRaw(xml);

            w.WriteEndElement();
            w.WriteEndDocument();
            w.Flush();
            w.Close();
            byte[] b = ms.ToArray();
            // Closing the writer also closes ms, so a new stream over the written bytes is used
            // for loading.
            ms = new MemoryStream(b);
            XmlDocument res = new XmlDocument();
            res.Load(ms);

            nsm = pp.getManager(res, getTypeOfPage());
            return res;
        }

        /// <summary>
        /// Hook that fills the cells. The document element is "root", so subclass XPaths start at
        /// the fragment's own root element.
        /// </summary>
        protected virtual void verbose1(XmlDocument doc, XmlNamespaceManager nsm)
        {

        }

        /// <summary>
        /// Resolved through PanelNabivalka.getPanelNabivalka on every access; null when no
        /// PanelNabivalka is found.
        /// </summary>
        protected FormProcGeneric proc
        {
            get
            {

                PanelNabivalka nn = PanelNabivalka.getPanelNabivalka(this);
                if (nn == null)
                    return null;
                return nn.getProc();
            }
        }
        /// <summary>
        /// Holds the raw XML fragment of the block; xml reads and writes it.
        /// </summary>
        public string Tag2 { get; set; }

        protected string xml
        {
            get
            {
                return Tag2;
            }
            set
            {
                Tag2 = value;
            }

        }

        /// <summary>
        /// Writes the stored fragment into the output verbatim. A blank fragment writes nothing.
        /// </summary>
        public override void procTags(XmlTextWriter w, FormProcGeneric proc, System.Text.StringBuilder sb, string ofs)
        {
            if (!string.IsNullOrWhiteSpace(xml))
            {
                w.WriteRaw(xml);
            }
        }



        /// <summary>
        /// The panel counts as active exactly when a fragment is stored. The setter passes the
        /// value to the base, but the getter ignores it.
        /// </summary>
        public override bool AutoActive { get => 
                !string.IsNullOrWhiteSpace(xml); 
            set => base.AutoActive = value; }

        /// <summary>
        /// Validates the fragment without showing a window. It builds the same one-page processor
        /// as the editor, loads the fragment, recalculates and checks it. If errors are found it
        /// adds one error for this panel that carries the count. A blank fragment is skipped.
        /// </summary>
        public void checkViaWindow(List<ErrorItem> lstErr, FormProcGeneric proc)
        {
            if (string.IsNullOrWhiteSpace(xml))
                return;

            XmlNamespaceManager nsm;
            XmlDocument res = getFullDocument(out nsm);
            XmlNode nd;
            // The wrapped document has "root" on top, so the fragment is its first child.
            if (res.DocumentElement.Name == "root")
                nd = res.DocumentElement.ChildNodes[0];
            else
                nd = res.DocumentElement;

            Dictionary<string, Object> values =
                proc.getDataForChildWindow(this);
            PanelNabivalka nab = getNabivalkaOnePage();
            FormProcGeneric proc1 = nab.getProc();
            if (values != null)
            {
                proc1.setDataForChildWindow(values);
            }

            PanelMul panelFirst = proc1.PageFirst as PanelMul;
            panelFirst.loadPfr(nd, proc1, nsm, proc1.clonePanelPure);
            proc1.runThruPanels();
            // Calculated fields are cleared after the pass through the panels and before
            // checkOnlyForCalc runs.
            proc1.clearCalcedFields();

            var errs = proc1.checkOnlyForCalc();

            string str = "Блок содержит ошибки ({0}). Откройте строку на редактирование и нажмите ОК";
            // The full check runs only when the calculation check finds nothing, and only after
            // custom macros are refreshed. The message reports the count from whichever check
            // failed, so 3 errors give "Блок содержит ошибки (3)...".
            if (errs.Count == 0)
            {
                proc1.refreshCustomMacros();

                errs = proc1.check();
                if (errs.Count > 0)
                {
                    proc.addError(lstErr, this, ErrorItem.LVL_ERROR,
                        string.Format(str, errs.Count));

                }
            }

            else
            {
                proc.addError(lstErr, this, ErrorItem.LVL_ERROR,
                    string.Format(str, errs.Count));
            }

            reloadAfterDialog();
        }

        /// <summary>
        /// Stores the node's outer XML as the fragment, after deleting each namespace string the
        /// staff form lists by plain text replacement. The cells are then redrawn.
        /// </summary>
        public override void loadPfr(XmlNode n, FormProcGeneric proc, XmlNamespaceManager nsm, Func<PanelMul, PanelMul> clonePanel)
        {
            pfr_szv_stazh pp = proc as pfr_szv_stazh;

            xml = n.OuterXml;
            List<string> allNamespaces = pp.getListWithAllNamespaces();
            foreach (string ns in allNamespaces)
                xml = xml.Replace(ns, "");
            verbose();
        }

        public string getXml()
        {
            return xml;
        }

        /// <summary>
        /// On a full clone the copy takes the source panel's fragment and redraws its cells when
        /// the fragment is not blank.
        /// </summary>
        public override void afterAddOrClone(PanelMul panOld, bool full)
        {
            base.afterAddOrClone(panOld, full);
            if (full)
            {
                xml = (panOld as PanelMulSzvBase).getXml();
                if (!string.IsNullOrWhiteSpace(xml))
                    verbose();
            }
        }
        /// <summary>
        /// Redraws after the base handling every time; verbose itself returns early on a blank
        /// fragment.
        /// </summary>
        public override void verboseIfNeeded()
        {
            base.verboseIfNeeded();
            verbose();
        }

        /// <summary>
        /// A missing node reads as an empty string, so its cell is left blank.
        /// </summary>
        protected string getStr(XmlNode n)
        {
            if (n == null)
                return "";
            return n.InnerText;
        }

        /// <summary>
        /// Collects every TextBlock1 under the grid that has a non-blank Id, keeps the first one
        /// for each Id and empties its text. Cells therefore stay blank until verbose fills them.
        /// </summary>
        private Dictionary<string, TextBlock1> getMapFromOrigTable()
        {
            Dictionary<string, TextBlock1> res = new Dictionary<string, TextBlock1>();
            var children = CommonWpfLib.utils.CommonHelper.getChildren3(gridOrig);
            foreach (var child in children)
            {
                if (child is TextBlock1)
                {
                    TextBlock1 tb = child as TextBlock1;
                    if (!string.IsNullOrWhiteSpace(tb.Id)
                        && !res.ContainsKey(tb.Id)
                        )
                    {
                        res.Add(tb.Id, tb);
                        tb.Text = "";
                    }
                }

            }
            return res;
        }
        protected void writeValue(string k, string v)
        {
            writeValue(mapOrig, k, v);
        }
        protected void writeValueFromInnerText(string k, XmlNode n)
        {
            if (n == null)
                return;
            writeValue(mapOrig, k, n.InnerText);
        }
        /// <summary>
        /// Keys not found in the map are ignored.
        /// </summary>
        protected void writeValue(Dictionary<string, TextBlock1> m, string k, string v)
        {
            if (m.ContainsKey(k))
                m[k].Text = v;
        }
        /// <summary>
        /// Drops the fragment and blanks every cell, then writes the row number again.
        /// </summary>
        public override void clearTextBoxes()
        {
            xml = null;
            foreach (var kvp in mapOrig)
            {
                kvp.Value.Text = "";
            }
            updateNumber();
        }

        /// <summary>
        /// A blank fragment serializes as an empty root element, for example "&lt;ЗЛ /&gt;" for
        /// PanelMul_ZL. Otherwise the stored fragment is returned unchanged.
        /// </summary>
        public override string serializeToXml(FormProcGeneric proc)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                string rootNodeName = getRootNodeName();
                return "<" + rootNodeName + " />";
            }
            else
                return xml;
        }
    }
}
