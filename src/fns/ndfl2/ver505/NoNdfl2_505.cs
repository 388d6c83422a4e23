/*
 * Drives an editor for a list of people, each holding one or more certificates (PanelLight trees
 * built from one template node), and writes them out as XML. People are radio tabs in stackPerson
 * whose Tag is the Person. The current person's certificates are radios in stackLeft whose Tag is
 * the certificate index. gridRight holds a single PanelMul that edits the certificate at
 * curSpravkaIndex. Every switch of person or certificate first calls saveCurrentSpravka to copy
 * the editor back into curPerson, then visualize rebuilds the editor from the stored PanelLight.
 * Export runs the checks in calc and control, groups certificates by their Признак/ОКТМО pair and
 * writes one file per pair through writeOneStream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows.Controls;

using WpfFormsLib.classes.nabivalka.panelext;
using System.IO;

using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.abn;
using WpfFormsLib.forms;
using WpfFormsLib;
using CommonWpfLib.components;
using System.Windows.Shapes;
using WpfFormsLib.classes.fake.boxes;
using


WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.refplugins;
using CommonWpfLib.utils;
using System.Windows;
using System.Windows.Media;
using WpfFormsLib.classes.fake;
namespace WpfFormsRes.forms.fns.ndfl2.ver505
{
    /// <summary>
    /// The fields below tie the three visible areas together and must stay in step: curPersonIndex
    /// is the position of the checked tab in stackPerson, curPerson is that tab's Tag, and
    /// curSpravkaIndex is both the checked radio in stackLeft and the certificate shown in
    /// gridRight.
    /// </summary>
    public class NoNdfl2_505:FormProcGeneric,IProc2018 {

        #region fields

        /// <summary>
        /// Root element handed to the host by getElementToPutInNabivalka. It holds the upper panel
        /// docked on top and the two-sided panel, and visualize passes it each new PanelMul.
        /// </summary>
        DockPanel2018 dock;
        StackPanel stackLeft;
        Grid gridRight;
        /// <summary>
        /// Maps a pair key from Person.getPairPriznakOktmo to an output file path. Entries are only
        /// added, so a pair keeps the same file name for the life of this form instance.
        /// </summary>
        Dictionary<string, string> mapFiles = new Dictionary<string, string>();

            /// <summary>
            /// Read once in initLegacy. Every certificate structure and every editor panel, new or
            /// loaded, is built from this node.
            /// </summary>
            XmlNode nodeCuTempl;
            ControlTemplate templItem;
        StackPanel stackPerson;
        /// <summary>
        /// -1 means no tab is selected; initNewDoc resets it to this value.
        /// </summary>
        int curPersonIndex = -1;
        /// <summary>
        /// -1 means no certificate is open, and saveCurrentSpravka then does nothing. Any other
        /// value requires gridRight.Children[0] to be the editor for that certificate.
        /// </summary>
        int curSpravkaIndex = -1;
        /// <summary>
        /// The person whose certificates are listed in stackLeft; saveCurrentSpravka writes into
        /// it.
        /// </summary>
        Person curPerson = null;
        bool clearing = false;

        #endregion

        #region not-util

        public NoNdfl2_505() : base() {
        }

        /// <summary>
        /// Returns a fixed file name tied to this form version.
        /// </summary>
        public override string getSaxonFilename()
        {
            return "1151078_5.05.xsl.saxon";
        }

        /// <summary>
        /// Reads the first certificate of the first tab, so callers need at least one person tab.
        /// </summary>
        public PanelLight getFirstPanel()
        {
            Person p = (stackPerson.Children[0] as RadioButton).Tag as Person;
            return p.getSpravkaByIndex(0);
        }

        #endregion

        #region initialization

        #region init

        /// <summary>
        /// initLegacy runs first because it sets doc1 and nodeCuTempl and builds the layout. List
        /// names and references are loaded afterwards through base-class helpers.
        /// </summary>
        public override void init(XmlDocument doc)
        {
            initLegacy(doc);
            loadListNameLocal();
            loadReferencesPure();

        }

        /// <summary>
        /// tab1 is created here only to carry resources: readStyles fills them from the document
        /// and resDic then points at tab1.Resources. IsDatabaseSaveLoad starts false, which selects
        /// the file branches in createRes1 and xmlLoadFromDoc.
        /// </summary>
        void initLegacy(XmlDocument doc)
        {
            tab1 = new TabControl();
            readStyles(doc);
            resDic = tab1.Resources;
            object templ = engineLib.getResource("tabControlNdfl2Template");
            doc1 = doc;
            IsDatabaseSaveLoad = false;
            // Path is relative to the root of the description document.
            nodeCuTempl = doc1.DocumentElement.SelectSingleNode("tabs/tab/GridSplittered2");
            dock = new DockPanel2018();

            // The upper panel (person tabs, navigation and certificate toolbar) is docked to the
            // top.
            FrameworkElement ele1 = getUpperContentPanel();  
           
            dock.Children.Add(ele1);
            DockPanel.SetDock(ele1, Dock.Top);
            // Added last with no Dock setting, below the upper panel.
            FrameworkElement ele2 = getTwoSidedPanel();
            dock.Children.Add(ele2);
            createMapWithTextBlockLabels();
        }
        #endregion

        public override FrameworkElement getElementToPutInNabivalka()
        {
            return dock;
        }
        /// <summary>
        /// Data counts as present as soon as any person tab exists, whatever the certificates
        /// contain.
        /// </summary>
        public override bool isHasDataToSave()
        {
            return stackPerson.Children.Count > 0;
        }
        string getTaxcodeFromTitul()
        {
            return abn.Taxcode2Anyway;
        }
        /// <summary>
        /// When abn.isUP is true, PredstKpp replaces the result of getKppIfUl. getFilename1 uses
        /// the result in file names.
        /// </summary>
        string getKpp()
        {
            string kpp = abn.getKppIfUl();
            if(abn.isUP) kpp = abn.PredstKpp;
            return kpp;
        }
        /// <summary>
        /// Same rule as getKpp: for isUP the PredstInn value is used instead of abn.Inn.
        /// </summary>
        string getInn()
        {
            if(abn.isUP)return abn.PredstInn;
            else return abn.Inn;
        }

        /// <summary>
        /// Joins getFullText of every certificate, one line each, in tab order and then certificate
        /// order within each person.
        /// </summary>
        public string getFullInfo()
        {
            StringBuilder sb = new StringBuilder();
            procPersons((person, pi, radio) =>
            {
                person.procSpravkas((spravka, si) =>
                {
                    string t = spravka.getFullText();
                    sb.AppendLine(t);

                });
            });
            return sb.ToString();
        }
        #region separateStructure

        /// <summary>
        /// The left column is fixed at 250 pixels for the certificate radios and the right column
        /// takes the rest. Each side scrolls on its own.
        /// </summary>
        FrameworkElement getTwoSidedPanel()
        {
            Grid grid = new Grid();

            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(250, GridUnitType.Pixel) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            stackLeft = new StackPanel();
            stackLeft.Background = Brushes.LightGray;
            gridRight = new Grid();
            // The editor width is fixed at 700, so horizontal scrolling on the right appears when
            // the window is narrower.
            gridRight.Width = 700;
            gridRight.Background = Brushes.White;

            ScrollViewer scrl = new ScrollViewer();
            scrl.Content = stackLeft;
            grid.Children.Add(scrl);

            ScrollViewer scrl1 = new ScrollViewer();
            scrl1.Content = gridRight;
            scrl1.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

            grid.Children.Add(scrl1);
            Grid.SetColumn(scrl1, 1);
            return grid;
        }

        /// <summary>
        /// Builds a fresh PanelMul from the template and makes it the only child of gridRight.
        /// saveCurrentSpravka depends on the editor being gridRight.Children[0].
        /// </summary>
        PanelMul addClearSpravka()
        {
            GridSplittered2 gsp = new GridSplittered2();
            
            gsp.initFromXml(nodeCuTempl);
            PanelMul pm = gsp.getElement(this) as PanelMul;
            gridRight.Children.Clear();
            gridRight.Children.Add(pm);
            return pm;
        }
        /// <summary>
        /// The grid has two rows and two columns. Row 0 holds the scrolling person tabs in column 0
        /// and the navigation buttons in the auto-width column 1. Row 1 holds the certificate
        /// toolbar across both columns.
        /// </summary>
        FrameworkElement getUpperContentPanel()
        {
            ScrollViewer scrl = new ScrollViewer();
            // Vertical scrolling is disabled so the tabs stay in one row. The horizontal bar is
            // hidden, so tabs come into view through BringIntoView from the navigation code.
            scrl.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrl.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            stackPerson = new StackPanel();
            stackPerson.Orientation = Orientation.Horizontal;
            scrl.Content = stackPerson;
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            ToolBar tb2 = getToolBarForSpravkas();
            Grid.SetRow(tb2, 1);
            Grid.SetColumnSpan(tb2, 2);
            grid.Children.Add(tb2);
            
            // Has no row or column set, so it sits in cell 0,0 behind the tabs and draws a
            // one-pixel line under them.
            Border bb = new Border();
            bb.BorderBrush = Brushes.Black;
            bb.BorderThickness = new Thickness(0, 0, 0, 1);
            grid.Children.Add(bb);

            grid.Children.Add(scrl);

            WrapPanel wp = new WrapPanel();
            Grid.SetColumn(wp, 1);
            addNavigationButtons(wp);           
            grid.Children.Add(wp);

            return grid;
        }

        System.Windows.Shapes.Path getPathForNavigateButton(string s)
        {
            return getPathForNavigateButton(s,false);
        }

        /// <summary>
        /// Looks up a Path resource by key and sizes it: wide icons are 15 pixels wide, the others
        /// 10, and all are 10 high.
        /// </summary>
        System.Windows.Shapes.Path getPathForNavigateButton(string s,bool wide)
        {
            System.Windows.Shapes.Path p = engineLib.getResource(s) as System.Windows.Shapes.Path;
            p.Width = wide ? 15 : 10;
            p.Height = 10;
            return p;
        }

        /// <summary>
        /// Each arrow handler unchecks the current tab, moves curPersonIndex, checks the new tab
        /// and calls person_Click. person_Click saves the open certificate and shows the first
        /// certificate of the new person. The first and last buttons jump to the ends, the back and
        /// forward buttons stop at them, and every handler returns at once when there are no tabs.
        /// </summary>
        void addNavigationButtons(Panel w)
        {
            Button btnToBegin = new Button() { Content = getPathForNavigateButton("ArrowHomePath",true),ToolTip="В начало" };
            btnToBegin.Click += (s, e) =>
            {
                if (stackPerson.Children.Count == 0) return;
                (stackPerson.Children[curPersonIndex] as RadioButton).IsChecked = false;
                curPersonIndex = 0;
                RadioButton rb = stackPerson.Children[curPersonIndex] as RadioButton;
                rb.IsChecked = true;
                person_Click(rb, null);
                rb.BringIntoView();
            };
            w.Children.Add(btnToBegin);


            Button btn1 = new Button() { Content = getPathForNavigateButton("ArrowLeftPath"),ToolTip="Назад" };
            btn1.Click += (s, e) =>
            {
                if (stackPerson.Children.Count == 0) return;
                if (curPersonIndex == 0) return;
                (stackPerson.Children[curPersonIndex] as RadioButton).IsChecked = false;
                curPersonIndex--;
                RadioButton rb = stackPerson.Children[curPersonIndex] as RadioButton;
                rb.IsChecked = true;
                person_Click(rb, null);
                rb.BringIntoView();
            };
            w.Children.Add(btn1);

            Button btn2 = new Button() { Content = getPathForNavigateButton("ArrowRightPath"),ToolTip="Вперед" };
            btn2.Click += (s, e) =>
            {
                if (stackPerson.Children.Count == 0) return ;
                if (curPersonIndex == stackPerson.Children.Count -1) return ;
                (stackPerson.Children[curPersonIndex] as RadioButton).IsChecked = false;
                curPersonIndex++;
                RadioButton rb = stackPerson.Children[curPersonIndex] as RadioButton;
                rb.IsChecked = true;
                person_Click(rb, null);
                rb.BringIntoView();
            };
            w.Children.Add(btn2);

            Button btnToEnd = new Button() { Content = getPathForNavigateButton("ArrowEndPath",true), ToolTip = "В конец" };
            btnToEnd.Click += (s, e) =>
            {
                if (stackPerson.Children.Count == 0) return ;
                (stackPerson.Children[curPersonIndex] as RadioButton).IsChecked = false;
                curPersonIndex = stackPerson.Children.Count-1;
                RadioButton rb = stackPerson.Children[curPersonIndex] as RadioButton;
                rb.IsChecked = true;
                person_Click(rb, null);
                rb.BringIntoView();
            };
            w.Children.Add(btnToEnd);

            Button navigateMenu = new Button() { Content = getPathForNavigateButton("menuLines") };
            navigateMenu.Click += navigateMenu_Click;
            w.Children.Add(navigateMenu);
            
            // Load test: appends 1000 people, each with one fresh certificate, then shows the
            // last. curPerson and the left radios are set here directly instead of through
            // person_Click.
            Button bAddAddSpravki = new Button() { Content="добавить 1000" };
            bAddAddSpravki.Click += (s, e) =>
            {
                // Must run before curPerson is replaced below. Otherwise the open editor's content
                // would be stored into the new person.
                saveCurrentSpravka();
                Person pp = null;
                for (int i = 0; i < 1000; i++)
                {
                    pp = new Person(nodeCuTempl,this);
                    pp.addSpravkaWithLoadingStructure(this);
                    addPersonVkladka(pp);
                }
                curPerson = pp;
                curSpravkaIndex = 0;
                stackLeft.Children.Clear();
                addSpravkaRadioWithClearCheck(0);
                visualize();
            };
            // Only developer mode shows the button. The handler is attached in every case.
            if (engineLib.IsDevMode)
            {
                w.Children.Add(bAddAddSpravki);
            }
        }

        /// <summary>
        /// Builds a 24x24 grayscale image from the img folder, next to a text label with a 10-pixel
        /// left gap.
        /// </summary>
        FrameworkElement getContentForButton(string s,string txt)
        {
            WrapPanel wp = new WrapPanel();
            TextBlock bl = new TextBlock() {Text=txt, VerticalAlignment = System.Windows.VerticalAlignment.Center, 
                Margin=new Thickness(10,0,0,0) };
            ImageGrayScale im = new ImageGrayScale();
            im.Width = 24;
            im.Height = 24;
            im.Source = CommonHelper.getBitmapImage(@"img\" + s, typeof(FormProcGeneric));
            wp.Children.Add(im);
            wp.Children.Add(bl);
            return wp;
        }

        /// <summary>
        /// These buttons start disabled. addPersonVkladka enables them, and razdelDelete disables
        /// them when the last tab goes.
        /// </summary>
        Button bSpravkaClone, bSpravkaCloneFull,bSpravkaDelete;
        ToolBar getToolBarForSpravkas()
        {
            ToolBar tb2 = new ToolBar();

            bSpravkaClone = new Button() { Content = getContentForButton("edit_add3.png", "добавить"), IsEnabled = false, 
                ToolTip = "Добавляет текущему физлицу справку с другим значением Признака или ОКТМО" };
           
            bSpravkaCloneFull = new Button() { Content = getContentForButton("edit_add4.png", "копировать"), IsEnabled = false,
                ToolTip = "Копирует справку текущего физлица для других значений Признака или ОКТМО" };
            bSpravkaDelete = new Button() { Content = getContentForButton("cancel1.png", "удалить"), IsEnabled = false,
                ToolTip = "Удаляет текущую справку" };
            
            bSpravkaClone.Click += spravka_add;
            bSpravkaCloneFull.Click += spravka_copy;
            bSpravkaDelete.Click += spravka_delete;

            tb2.Items.Add(bSpravkaClone);
            tb2.Items.Add(bSpravkaCloneFull);
            tb2.Items.Add(bSpravkaDelete);
            return tb2;
        }

        /// <summary>
        /// Removes the current certificate from curPerson and its radio from stackLeft, which must
        /// stay index-aligned. If the removed certificate was the last one, the selection moves
        /// back one; otherwise the next certificate slides into the same index. Example: with three
        /// certificates, deleting index 2 leaves a count of 2 and an index of 1. Deleting index 0
        /// keeps index 0, which now shows the former second certificate.
        /// </summary>
        void spravka_delete(object sender, RoutedEventArgs e)
        {
            // A person always keeps at least one certificate.
            if (curPerson.CountSpravka == 1)
            {
                engineLib.tell("Нельзя удалить единственную справку у физлица!");
                return;
            }
            if (!engineLib.ask("Удалить справку")) return;
            curPerson.deleteSpravkaByIndex(curSpravkaIndex);
            stackLeft.Children.RemoveAt(curSpravkaIndex);
            if (curSpravkaIndex == curPerson.CountSpravka) curSpravkaIndex = curPerson.CountSpravka - 1;
            RadioButton r = stackLeft.Children[curSpravkaIndex] as RadioButton;
            r.Tag = curSpravkaIndex;
            r.IsChecked = true;
            // Renumbers every radio so that each Tag again equals its position after the removal.
            for (int i = 0; i < stackLeft.Children.Count; i++)
            {
                RadioButton r2 = stackLeft.Children[i] as RadioButton;
                r2.Tag = i;
            }
            // Switches without saving, because the editor still holds the deleted certificate and
            // saving would overwrite the one now at that index.
            spravka_ClickWithoutSave(r);
            nabi.setMody();
        }
        /// <summary>
        /// Inserts a new certificate right after the current one and copies the current one into it
        /// through a windows-1251 XML round trip. addSpravkaWithoutVisualize saves the editor
        /// first, so unsaved edits are copied too. Example: at index 1, a certificate is inserted
        /// at 2, curSpravkaIndex becomes 2, and certificate 1 is serialized and loaded into
        /// certificate 2.
        /// </summary>
        void spravka_copy(object sender, RoutedEventArgs e)
        {
            // Keeps the source index, because the next call moves curSpravkaIndex to the new
            // certificate.
            int i = curSpravkaIndex;
            addSpravkaWithoutVisualize(curSpravkaIndex + 1);
            PanelLight spr = curPerson.getSpravkaByIndex(i);
            string ss = spr.serializeToString(Encoding.GetEncoding(1251),true);
            PanelLight spr1 = curPerson.getSpravkaByIndex(curSpravkaIndex);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ss);
            spr1.loadFromNode( doc.DocumentElement);
            visualize();
            // The radio title was built from the empty certificate when it was inserted, so it is
            // rebuilt from the copied values.
            refreshCurrentSpravkaTitle();
            nabi.setMody();
        }
        /// <summary>
        /// Inserts a certificate with the empty template structure right after the current one and
        /// shows it.
        /// </summary>
        void spravka_add(object sender, RoutedEventArgs e)
        {
            addSpravkaWithoutVisualize(curSpravkaIndex + 1);
            visualize();
            nabi.setMody();
        }

        
        void addSpravkaWithoutVisualize()
        {
            addSpravkaWithoutVisualize(-1);
        }
        /// <summary>
        /// insIndex -1 appends; any other value inserts at that position in both curPerson and
        /// stackLeft. The new certificate becomes current but is not shown, so callers call
        /// visualize themselves.
        /// </summary>
        void addSpravkaWithoutVisualize(int insIndex)
        {
            saveCurrentSpravka();
            curPerson.addSpravkaWithLoadingStructure(this,insIndex);
            // Example: with three certificates and insIndex -1, i1 is 2. With insIndex 1, i1 is 1.
            int i1 = insIndex == -1 ? curPerson.CountSpravka - 1 : insIndex;
            curSpravkaIndex = i1;
            addSpravkaRadioWithClearCheck(i1, insIndex);
            // An insertion shifts every later radio by one. Example: Tags 0,1,2 with an insert at
            // 1 give positions holding 0,new,1,2, which this loop renumbers to 0,1,2,3.
            for (int i = 0; i < stackLeft.Children.Count; i++)
            {
                RadioButton r2 = stackLeft.Children[i] as RadioButton;
                r2.Tag = i;
            }
        }
        #endregion
        #endregion util1

        #region global
        #region procPersons
        /// <summary>
        /// Walks the person tabs in display order, passing the Person, its zero-based position and
        /// the tab. The foreach casts every child to RadioButton, so stackPerson must hold only
        /// tabs.
        /// </summary>
        void procPersons(Action<Person,int,RadioButton> act)
        {
            int i = 0;
            foreach (RadioButton w in stackPerson.Children)
            {
                Person p = w.Tag as Person;
                act(p,i,w);
                i++;
            }
        }
        #endregion

        #region внутренняя подготовка файла к выгрузке на сервер
        /// <summary>
        /// Tells the host that uploadSeveralFiles is the export path for this form.
        /// </summary>
        public override bool isSeveralOutputFiles()
        {
            return true;
        }

        /// <summary>
        /// Builds one EmploItem per tab from the first certificate's recipient data. Tag points
        /// back to the Person, so the items chosen in the selection dialog lead straight to the
        /// people to write.
        /// </summary>
        List<EmploItem> getPersonsAsEmploees()
        {
            List<EmploItem> lei = new List<EmploItem>();
            procPersons((p, i, radio) =>
            {
                SpravkaInfo si = getSpravkaInfo(p.getSpravkaByIndex(0));
                EmploItem ei = new EmploItem();
                ei.Fam = si.Fam;
                ei.Ima = si.Ima;
                ei.Otch = si.Otch;
                ei.Status = si.Status;
                ei.Grazhd = si.Grazhd;
                ei.Inn = si.Inn;
                // A non-empty birth date is parsed with DateTime.Parse under the current culture.
                // An empty date leaves Date1 unset.
                if (!string.IsNullOrWhiteSpace(si.DataRozhd))
                    ei.Date1 = DateTime.Parse(si.DataRozhd);
                ei.Tag = p;
                ei.NotInNdfl = true;
                lei.Add(ei);
            });
            return lei;
        }

        /// <summary>
        /// With onlyGetNames true, returns the file paths for the current pairs without dialogs or
        /// writing. Otherwise it asks which employees to include and writes one XML file per
        /// distinct Признак/ОКТМО pair. Returns null when there are no tabs, when the dialog is
        /// cancelled, or when nothing is selected.
        /// </summary>
        public override List<string> uploadSeveralFiles(bool onlyGetNames)
        {
            List<string> resFile;
            if (getPersCount() == 0)
                resFile = null;
            else
            {
                // Tab titles are refreshed from the certificates before the employee list is built
                // from them.
                refreshNamesOnVkladkas();
                List<EmploItem> eisSelected = null;
                // eisSelected stays null when only names are needed. In writeOneStream a null list
                // means every person.
                if (!onlyGetNames)
                {
                    eisSelected = getPersonsAsEmploees();
                    WinSelectManyEmplo w = new WinSelectManyEmplo(eisSelected, true);
                    w.setDescrib("Выберите сотрудников, данные по которым будут выгружены в файл(ы)");
                    engineLib.setIconAndBackground(w);
                    w.Owner = CommonHelper.getParentalWindow(nabi);
                    if (w.ShowDialog() == true)
                    {
                        eisSelected = w.getSelected();
                        if(eisSelected.Count==0)
                        {
                            return null;
                        }
                    }
                    else {
                        return null;
                    }
                }
                // When Dir gives no save path, files go to result_xml under the path from
                // getFull_CU_pathOnly.
                string dir = Dir.getPathToSave();
                if (string.IsNullOrWhiteSpace(dir))
                {
                    string pp = engineLib.getFull_CU_pathOnly();
                    dir = System.IO.Path.Combine(pp, "result_xml");
                }
                // pairs holds only the pairs present now, in first-seen order. A pair seen in an
                // earlier call reuses the file name stored in mapFiles.
                List<string> pairs = new List<string>();
                procSpravkas((p) =>
                {
                    string pair = Person.getPairPriznakOktmo(p);
                    if (!pairs.Contains(pair)) pairs.Add(pair);
                    // A new pair gets a freshly generated name through getFilename1.
                    if (!mapFiles.ContainsKey(pair))
                    {
                        string file1 = getFilename1(dir);
                        mapFiles.Add(pair, file1);
                    }
                });

                if (onlyGetNames)
                {
                    List<string> ls = mapFiles.Select(a => a.Value).ToList();
                    resFile = ls;
                }
                else
                {
                    // Saves the editor and runs each certificate's panel pass before anything is
                    // written.
                    runThruPanels();
                    List<string> lsFile = new List<string>();    
                    foreach (string pair in pairs)
                    {
                        string fileName = mapFiles[pair];
                        // FileMode.Create replaces an existing file of the same name.
                        Stream target = new FileStream(fileName, FileMode.Create);
                        // The key is split on '_': pa[0] is passed as prizn and pa[1] as oktmo.
                        string[] pa = pair.Split('_');
                        // ИдФайл is the file name without its .xml extension.
                        string idFile = System.IO.Path.GetFileNameWithoutExtension(fileName);
                        // The filter passes only certificates whose pair equals this file's pair,
                        // so each certificate of a selected person lands in the file of its own
                        // pair.
                        writeOneStream(target, false, pa[0], pa[1], idFile,eisSelected,p =>
                        {
                            string pair1 = Person.getPairPriznakOktmo(p);
                            return pair.Equals(pair1);
                        });
                        lsFile.Add(fileName);
                    }
                    resFile = lsFile;
                }
            }
            return resFile;
        }
        /// <summary>
        /// Builds NO_NDFL2_{tax1}_{tax2}_{inn}{kpp}_{timestamp}_{guid}.xml inside dir. INN and KPP
        /// are joined without a separator. The 32-digit GUID in format N keeps names distinct even
        /// when several pairs are named at the same timestamp. The import filter NO_NDFL2*.xml
        /// matches these names.
        /// </summary>
        string getFilename1(string dir)
        {
            string inn = getInn();
            string kpp = getKpp();
            string tax1;
            string tax2 = getTaxcodeFromTitul();
            // tax1 equals tax2 when abn.IsSameTaxcode is set; otherwise tax1 is abn.Taxcode1.
            if (abn.IsSameTaxcode)
            {
                tax1 = tax2;
            }
            else tax1 = abn.Taxcode1;
            string name = string.Format("{0}_{1}_{2}_{3}{4}_{5}_{6}",
                "NO_NDFL2",
                tax1, tax2,
                inn, kpp,
                generic_nbo.getDateTimeSimple(),
                Guid.NewGuid().ToString("N"));
            name += ".xml";
            return System.IO.Path.Combine(dir, name);
        }


        /// <summary>
        /// Writes the Файл root with ВерсФорм, ВерсПрог and ИдФайл, then one СвРекв block, then the
        /// documents of every person (persons null) or of the listed persons in list order, each
        /// filtered through isGood. The СвРекв data comes only from the first tab's first
        /// certificate, so all documents in the file share it. At least one tab is needed. Closing
        /// the XmlTextWriter also closes targetStream.
        /// </summary>
        void writeOneStream(Stream targetStream, bool db, string prizn, string oktmo, string idFile,List<EmploItem> persons,Func<PanelLight, bool> isGood)
        {
            Console.WriteLine("writeOneStream");
            Console.WriteLine("IsDevMode:" + engineLib.IsDevMode.ToString());
            Console.WriteLine("db:" + db.ToString());
            using (XmlTextWriter w = new XmlTextWriter(targetStream, getEncoding()))
            {
                // Indents by five spaces per nesting level.
                w.Formatting = Formatting.Indented;
                w.Indentation = 5;
                w.IndentChar = ' ';
                w.WriteStartDocument();
                w.WriteStartElement("Файл");
                w.WriteAttributeString("ВерсФорм",FormInfo.ProcInfo.Version);
                w.WriteAttributeString("ВерсПрог", getVersProg());
                w.WriteAttributeString("ИдФайл", idFile);
                RadioButton rb = stackPerson.Children[0] as RadioButton;
                Person person = rb.Tag as Person;
                PanelLight spravka1 = person.getSpravkaByIndex(0);
                w.WriteStartElement("СвРекв");
                // The report year in the header comes from the first certificate only.
                string god = spravka1.getAtribValueByTagname("ОтчетГод");
                w.WriteAttributeString("ОтчетГод", god);
                w.WriteAttributeString("ПризнакФ", prizn);
                w.WriteAttributeString("ОКТМО", oktmo);
                writeAbonentInfo(spravka1, w, db);
                // The Подписант block is written only when db is false.
                if (stackPerson.Children.Count > 0&&!db)
                {
                    PanelLight pl = spravka1.getPanelOwnByTagName("Подписант");
                    // Pass is set false for this one write and then set to true.
                    pl.Pass = false;
                    pl.writeToStream(w, false);
                    pl.Pass = true;
                }
                w.WriteEndElement();
                // A null list writes every person in tab order. A list writes only those people,
                // through the Person held in each item's Tag.
                if(persons==null)
                {
                    procPersons((person1, i, radio) =>
                    {
                        person1.writeAllDocumentsAsRaw(w, db,isGood);
                    });
                }
                else
                {
                    for(int i = 0 ; i< persons.Count;i++)
                    {
                        (persons[i].Tag as Person).writeAllDocumentsAsRaw(w, db,isGood);
                    }
                }
                
                w.WriteEndElement();
                w.WriteEndDocument();
                w.Flush();
                w.Close();
            }
        }

        /// <summary>
        /// Writes СвЮЛ or СвФЛ depending on abn.isUl(). INN and KPP are copied from the
        /// certificate's СвНА subtree, not from abn; setAbonentInfo fills that subtree from abn.
        /// </summary>
        void writeAbonentInfo(PanelLight spravka1,XmlTextWriter w, bool db)
        {
            PanelLight pl =  spravka1.getPanelOwnByTagName("СвНА");
            if (abn.isUl())
            {
                PanelLight pl2 = pl.getPanelOwnByTagName("СвНАЮЛ");
                w.WriteStartElement("СвЮЛ");
                w.WriteAttributeString("ИННЮЛ", pl2.getAtribValueByTagname("ИННЮЛ"));
                w.WriteAttributeString("КПП", pl2.getAtribValueByTagname("КПП"));
                PanelLight pl3 = pl2.getPanelOwnByTagName("СвРеоргЮЛ");
                pl3.writeToStream(w, db);
                w.WriteEndElement();
            }
            else
            {
                PanelLight pl2 = pl.getPanelOwnByTagName("СвНАФЛ");
                PanelLight pl3 = pl2.getPanelOwnByTagName("ФИО");
                w.WriteStartElement("СвФЛ");
                w.WriteAttributeString("ИННФЛ", pl2.getAtribValueByTagname("ИННФЛ"));
                pl3.writeToStream(w, db);
                w.WriteEndElement();
            }
        }

        #endregion

        #region внутренняя подготовка файла к заполнению и проверки

        /// <summary>
        /// Writes a single stream with every certificate of every person, empty Признак and ОКТМО,
        /// and the fixed id id_temp. Does nothing when there are no tabs.
        /// </summary>
        public override void createRes1(Stream targetStream, bool isPreview)
        {
            if (stackPerson.Children.Count == 0) return;
            saveCurrentSpravka();
            runThruPanels();
            // The filter accepts every certificate, and IsDatabaseSaveLoad decides the db flag
            // passed down.
            writeOneStream(targetStream, IsDatabaseSaveLoad, "", "", "id_temp",null, p => { return true; });
            refreshNamesOnVkladkas();
            return;
        }
        #region names
        /// <summary>
        /// Copies Фамилия, Имя and Отчество from each person's first certificate onto the Person
        /// and re-titles its tab. Later certificates do not affect the title.
        /// </summary>
        void refreshNamesOnVkladkas()
        {
            procPersons((p, i, radio) =>
            {
                PanelLight spravka = p.getSpravkaByIndex(0);
                SpravkaInfo si = getSpravkaInfo(spravka);
                p.Fam = si.Fam;
                p.Ima = si.Ima;
                p.Otch = si.Otch;
                setPersonTitle(radio);
            });

        }
        #endregion
            #endregion
        #region проверка и пересчет
        /// <summary>
        /// Saves the editor, then runs runThruPanels on every stored certificate.
        /// </summary>
        public override List<ErrorItem> runThruPanels()
        {
            saveCurrentSpravka();
            procSpravkas((p) =>
            {
                p.runThruPanels();
            });
            // Always returns an empty list; errors come from calc and control instead.
            return new List<ErrorItem>();
        }


        #endregion

        #region util
        /// <summary>
        /// Flattens the people-and-certificates walk into one callback per certificate, in tab
        /// order.
        /// </summary>
        void procSpravkas(Action<PanelLight> act)
        {
            procPersons((person, pi, radio) =>
            {
                person.procSpravkas((spravka, si) =>
                {
                    act(spravka);
                });
            });
        }
        PanelMul getNewPanel()
        {
            GridSplittered2 gsp = new GridSplittered2();
            gsp.initFromXml(nodeCuTempl);
            return gsp.getElement(this) as PanelMul;
        }
        /// <summary>
        /// Adds a person with one fresh certificate and shows it. The save runs first, while
        /// curPerson is still the old person, so its edits are kept.
        /// </summary>
        void addPerson_Click()
        {
            saveCurrentSpravka();
           
            Person person = new Person(nodeCuTempl,this);
            person.addSpravkaWithLoadingStructure(this);
            addPersonVkladka(person);
            // Runs after the tab exists, because procSpravkas only reaches people that have tabs.
            // It refreshes abonent and signer fields in all certificates.
            setAbonentInfo();
            curPerson = person;
            curSpravkaIndex = 0;
            stackLeft.Children.Clear();
            addSpravkaRadioWithClearCheck(0);
            visualize();
            nabi.setMody();
        }

        void setPersonTitle(RadioButton rb)
        {
            Person per = rb.Tag as Person;
            string title = per.getFioForTitul();
            rb.Content = title;
        }
        /// <summary>
        /// Creates the tab for pers, appends it, makes it current and checked, and enables the
        /// certificate buttons. It does not change curPerson or stackLeft; callers set those.
        /// </summary>
        FrameworkElement addPersonVkladka(Person pers)
        {
            // The placeholder Fam is "сотрудник N", where N is the tab count after adding. With 3
            // tabs the new tab gets 4. It stays until refreshNamesOnVkladkas reads real names.
            int count1 = stackPerson.Children.Count;
            string title2 = "сотрудник " + (count1 + 1);

            pers.Fam = title2;
            RadioButton rb = new RadioButton();
            object oo = engineLib.getResource("radio_tab");

            rb.Template = oo as ControlTemplate;
            rb.Click += person_Click;
            rb.IsChecked = true;
            clearing = true;
            // Every existing tab is unchecked before the new, already checked tab is added.
            clearAllPersonRadio();
            clearing = false;

            stackPerson.Children.Add(rb);
            // The new tab is last, so its index is Count - 1.
            curPersonIndex = stackPerson.Children.Count - 1;
            rb.Tag = pers;
            setPersonTitle(rb);
            rb.BringIntoView();
            turnSpravkaButtons(true);
            return rb;
        }

        void clearCheckRadioSpravka()
        {
            for (int i = 0; i < stackLeft.Children.Count; i++)
            {
                (stackLeft.Children[i] as RadioButton).IsChecked = false;
            }
        }

        void addSpravkaRadioWithClearCheck(int i)
        {
             addSpravkaRadioWithClearCheck(i, -1);
        }

        /// <summary>
        /// Unchecks every certificate radio, then adds a checked one at position ins, or at the end
        /// when ins is -1.
        /// </summary>
        void addSpravkaRadioWithClearCheck(int i, int ins)
        {
            clearCheckRadioSpravka();
            addPriznakRadio(i, true,ins);
        }

        void addPriznakRadio(int i, bool che)
        {
            addPriznakRadio(i, che, -1);
        }

        /// <summary>
        /// Tag holds the certificate index i, which spravka_ClickWithoutSave reads back. The title
        /// comes from curPerson.getSpravkaTitle(i), so curPerson must already own the certificate.
        /// In the shown callers, i and ins are equal whenever ins is not -1.
        /// </summary>
        void addPriznakRadio(int i,bool che,int ins)
        {
            RadioButton rbs = new RadioButton();
            rbs.Template = engineLib.getResource("radio_tab_v") as ControlTemplate;
            rbs.Tag = i;
            rbs.Content = curPerson.getSpravkaTitle(i);
            if (ins == -1) stackLeft.Children.Add(rbs);
            else
            {
                stackLeft.Children.Insert(ins, rbs);
            }
            rbs.IsChecked = che;
            rbs.Click += spravka_Click;
        }

        /// <summary>
        /// Builds a new editor from the template, replaces the content of gridRight, and loads the
        /// current certificate into it. It then wires handlers, clears highlights, sets barcodes
        /// and tab order, and updates the host's block buttons. Any exception is shown to the user
        /// and null is returned.
        /// </summary>
        PanelMul visualize()
        {
            try
            {
                PanelLight spr = curPerson.getSpravkaByIndex(curSpravkaIndex);
                PanelMul pm = addClearSpravka();
                dock.setPanelMul(pm);
                setHandlers(pm);
                pm.initFromPanelLight(spr,this);
                // Visits every element of the new editor: text boxes get handlers and lose red
                // marking, nested PanelMul panels are unhighlighted and get click handlers.
                processElements(pm, (u) =>
                {
                    if (u is TextBox1)
                    {
                        setHandlersTextBox(u as TextBox1);
                        TextBox1 txt = u as TextBox1;
                        txt.clearRed();
                        // НомКорр is set up as a two-character up/down field padded with "0" and
                        // limited to 0 through 99.
                        if (txt.TagName == "НомКорр")
                        {
                            txt.UpDownPadTotal = 2;
                            txt.UpDownPadChar = "0";
                            txt.UpDownMin = 0;
                            txt.UpDownMax = 99;
                            txt.MaxLength = 2;
                        }
                    }
                    if (u is PanelMul)
                    {
                        (u as PanelMul).highlight(false);
                        nabi.setClickHandler(u as PanelMul);
                    }
                });
                // Barcodes, the click handler and tab indices are set after the per-element pass
                // over the loaded editor.
                createBarcodes(pm);
                nabi.setClickHandler(pm);
                setTabIndicesToGrid(pm.Child as Grid);
                nabi.disableBlockButtons();
                nabi.setEnableRazdelCopy(true);
                nabi.setEnableRazdelDelete();
                return pm;
            }
            catch (Exception e)
            {
                // The full exception text is shown to the user.
                engineLib.tell(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Reads the editor in gridRight back into a PanelLight and stores it in curPerson at
        /// curSpravkaIndex. Every handler that changes person or certificate calls this before
        /// changing curPerson or curSpravkaIndex, so edits reach the right place.
        /// </summary>
        void saveCurrentSpravka()
        {
            // In the empty state gridRight may hold the hint TextBlock, and this check keeps it
            // from being read as an editor.
            if (curSpravkaIndex == -1) return;
            PanelMul pm = gridRight.Children[0] as PanelMul;
            reloadRefsOfPanels(pm);
            PanelLight pl = pm.getPanelLight(this);
            curPerson.replace(curSpravkaIndex, pl);
        }

        void spravka_Click(object sender, RoutedEventArgs e)
        {
            saveCurrentSpravka();
            spravka_ClickWithoutSave(sender);
        }

        /// <summary>
        /// Switches by the radio's Tag without saving. The delete handler uses it because the
        /// editor content there belongs to a removed certificate.
        /// </summary>
        void spravka_ClickWithoutSave(object sender)
        {
            RadioButton rb = sender as RadioButton;
            curSpravkaIndex = (int)rb.Tag;
            visualize();
        }

        /// <summary>
        /// Saves, selects the clicked tab, rebuilds the certificate radios for that person, and
        /// shows certificate 0. Code calls it with e null as well.
        /// </summary>
        void person_Click(object sender, RoutedEventArgs e)
        {

            saveCurrentSpravka();
            RadioButton rb = sender as RadioButton;
            rb.IsChecked = true;
            // The index is taken from the tab's current position, so it stays right after other
            // tabs are removed.
            curPersonIndex = stackPerson.Children.IndexOf(rb);
            curPerson = rb.Tag as Person;
            resetPersonSpravkas();
            curSpravkaIndex = 0;
            visualize();
        }

        /// <summary>
        /// Rebuilds stackLeft for curPerson with one radio per certificate, and only the first
        /// checked.
        /// </summary>
        void resetPersonSpravkas()
        {
            stackLeft.Children.Clear();
            for (int i = 0; i < curPerson.CountSpravka; i++)
            {
                addPriznakRadio(i, i == 0);
            }
        }

        void saveRadio(RadioButton r)
        {
        }
        void clearAllPersonRadio()
        {
            foreach (RadioButton rb in stackPerson.Children) rb.IsChecked = false;
        }

        #endregion

        #region abonent
        int getPersCount()
        {
            return stackPerson.Children.Count;
        }
        /// <summary>
        /// Writes the report year, tax code, today's date, and the signer and abonent details into
        /// every stored certificate of every person. It works on the stored PanelLight objects, not
        /// on the open editor.
        /// </summary>
        protected override void setAbonentInfo()
        {
            // ПрПодп is 2 when abn.isUP is set and 1 otherwise. condiReqPodpisant reads the value
            // back.
            string prPodp = abn.isUP ? "2" : "1";
            PODPISANT podpisant = getPodpisantInfo(prPodp);
            procSpravkas((spravka) =>
            {
                // ОтчетГод, КодНО and ДатаДок are always overwritten. The fields below go through
                // setAtrValueByTagIfAC.
                spravka.setAtrValueByTag("ОтчетГод", FormInfo.PeriodOnForm.Year.ToString());
                spravka.setAtrValueByTag("КодНО", getTaxcodeFromTitul());
                spravka.setAtrValueByTag("ДатаДок", DateTime.Now.ToShortDateString());
                PanelLight pl = spravka.getPanelOwnByTagName("Подписант");
                // ДатаДок above uses ToShortDateString, which follows the current culture.
                pl.setAtrValueByTagIfAC("ПрПодп", prPodp);
                PanelLight pl2 = pl.getPanelOwnByTagName("ФИО");
                PanelLight pl3 = pl.getPanelOwnByTagName("СвПред");
                pl2.setAtrValueByTagIfAC("Фамилия", podpisant.f);
                pl2.setAtrValueByTagIfAC("Имя", podpisant.i);
                pl2.setAtrValueByTagIfAC("Отчество", podpisant.o);
                pl3.setAtrValueByTagIfAC("НаимДок", podpisant.doc);
                pl3.setAtrValueByTagIfAC("НаимОрг", podpisant.org);
                PanelLight plAbonentInfo = spravka.getPanelOwnByTagName("СвНА");
                plAbonentInfo.setAtrValueByTagIfAC("Тлф", abn.Phone);
                // The branch is chosen by abn.isUl(): the СвНАЮЛ block gets INN, KPP and the
                // organisation name, while the СвНАФЛ block gets INN and the ФИО fields.
                if (abn.isUl())
                {
                    PanelLight pl1 = plAbonentInfo.getPanelOwnByTagName("СвНАЮЛ");
                    pl1.setAtrValueByTagIfAC("ИННЮЛ", abn.Inn);
                    pl1.setAtrValueByTagIfAC("КПП", abn.Kpp);
                    pl1.setAtrValueByTagIfAC("НаимОрг", abn.NaimOrg);
                }
                else
                {
                    PanelLight pl1 = plAbonentInfo.getPanelOwnByTagName("СвНАФЛ");
                    pl1.setAtrValueByTagIfAC("ИННФЛ", abn.Inn);
                    PanelLight plFio = pl1.getPanelOwnByTagName("ФИО");
                    plFio.setAtrValueByTagIfAC("Фамилия", abn.Fam);
                    plFio.setAtrValueByTagIfAC("Имя", abn.Ima);
                    plFio.setAtrValueByTagIfAC("Отчество", abn.Otch);
                }
            });
        }
        #endregion

        #region control
        /// <summary>
        /// Saves, refreshes titles and runs the check in calculation mode. If that finds errors,
        /// they are returned without calculating. Otherwise it fills abonent data, runs calc on
        /// every certificate, collects the errors and redraws the current certificate.
        /// </summary>
        public List<PanelError> calc()
        {
            if (getPersCount() == 0) return null;
            saveCurrentSpravka();
            refreshNamesOnVkladkas();
            List<PanelError> lpe0 = control(true);
            // Stops at the first stage when it fails, so no certificate is calculated while errors
            // remain.
            if (lpe0 != null && lpe0.Count > 0) return lpe0;
            saveCurrentSpravka();
            setAbonentInfo();
            List<PanelError> res = new List<PanelError>();
            procPersons(
                           (person, pi, radio) =>
                           {
                               person.procSpravkas((spravka, si) =>
                               {
                                   List<PanelError> lpe = spravka.calc();
                                   if (lpe.Count > 0)
                                   {
                                       res.AddRange(lpe);
                                   }
                               });
                           });
            visualize();
            // No errors yields null rather than an empty list; control relies on this.
            if (res.Count == 0) return null;
            else return res;
        }
        /// <summary>
        /// Runs calc first and returns its errors if there are any. Then it runs the full check and
        /// the duplicate checks. Returns null with no tabs; otherwise returns a list, which can be
        /// empty.
        /// </summary>
        public List<PanelError> control()
        {
            if (getPersCount() == 0) return null;
            List<PanelError> calced = calc();
            // A non-null result from calc always holds at least one error.
            if (calced != null) return calced;
            bool ff = nabi.IsMody;
            List<PanelError> res = control(false);
            // Adds the person-level duplicate and consistency errors to the full check result.
            checkUniquePersons(res);
            return res;
        }

        void checkEqualSpravkas(List<PanelError> res)
        {
        }

        /// <summary>
        /// Two people count as duplicates when their first certificates give the same key from
        /// getHashOfSpravka. Example: Fam "ab", Ima "c" matches Fam "AB", Ima "C". The first person
        /// with a key is kept, and each later one is reported with its tab index.
        /// </summary>
        void checkUniquePersons(List<PanelError> res)
        {
            
            List<string> hashes = new List<string>();
            procPersons((per, i, radio) =>
            {
                PanelLight pl = per.getSpravkaByIndex(0);
                string fullHash = getHashOfSpravka(pl);
                if (hashes.Contains(fullHash))
                {
                    PanelError pe = new PanelError();
                    pe.Index = i;
                    pe.Text = string.Format("ФИО [{0}] встречается больше одного раза", per.getFioForTitul());
                    res.Add(pe);
                }
                else hashes.Add(fullHash);
                // Each person is also checked for identical recipient names across all of their
                // own certificates.
                if (!checkSpravkas(per))
                {
                    PanelError pe = new PanelError();
                    pe.Index = i;
                    pe.Text = string.Format("{0}: неодинаковые данные о получателе дохода на разных справках одного физлица", per.getFioForTitul());
                    res.Add(pe);
                }
            });
        }

        /// <summary>
        /// Compares the name key of every certificate with the first and returns false at the first
        /// mismatch. A single certificate passes at once.
        /// </summary>
        bool checkSpravkas(Person p)
        {
            if (p.CountSpravka == 1) return true;
            string firstHash = null;
            for (int i = 0; i < p.CountSpravka; i++)
            {
                PanelLight s = p.getSpravkaByIndex(i);
                string hash = getHashOfSpravka(s);
                if (i == 0) firstHash = hash;
                else if(!firstHash.Equals(hash))
                {
                    return false; 
                }
            }
            return true;
        }
        /// <summary>
        /// For each certificate it runs the generic panel pass, the manual conditional rules, the
        /// dependency activity and then check. Each error is tagged with the tab position in Index,
        /// the certificate index in Tag1 and the person title in RazdelName; navigateToError
        /// depends on Index and Tag1.
        /// </summary>
        List<PanelError> control(bool onlyCalc)
        {
            saveCurrentSpravka();
            List<PanelError> res = new List<PanelError>();
            procPersons((person, persIndex, radio) =>
            {
                person.procSpravkas((spravka, si) =>
                {
                    spravka.runThruPanels();
                    runThruPanelsManual(spravka,si);
                    spravka.setDependActivity(spravka);
                    if(onlyCalc)
                    {
                        // In calculation mode the calculated fields are cleared before checking.
                        spravka.clearCalcedFields();
                    }
                    List<PanelError> lpe = spravka.check(onlyCalc);
                    for (int i = 0; i < lpe.Count; i++)
                    {
                        lpe[i].Index = persIndex;
                        lpe[i].Tag1 = si;
                        lpe[i].RazdelName = person.getFioForTitul();
                    }
                    res.AddRange(lpe);
                    if (!onlyCalc)
                    {
                        // Only the full check flags a certificate whose text is blank.
                        string ss = spravka.getFullText();
                        if (string.IsNullOrWhiteSpace(ss))
                        {
                            res.Add(new PanelError() { Text = "пустая страница", Index = persIndex, Tag1 = si, RazdelName = person.getFioForTitul() });
                        }
                    }
                });
                // Errors from Person.check are added after all of that person's certificate
                // errors.
                List<PanelError> lpePerson = person.check(persIndex);
                if (lpePerson != null && lpePerson.Count > 0) res.AddRange(lpePerson);
            });
            return res;
        }

        void runThruPanelsManual(PanelLight spravka,int si)
        {
            condiReqSvReorg(spravka);
            condiReqPodpisant(spravka, si);
            condiReqSvedDoh(spravka, si);
        }

        /// <summary>
        /// When НомКорр is non-empty and not 99, every СведДох block and its ДохВыч and СумИтНалПер
        /// children are marked AutoActive. Example: "00" activates them; "" or "99" changes nothing
        /// here.
        /// </summary>
        void condiReqSvedDoh(PanelLight spravka,int si)
        {
            string str = spravka.getAtribValueByTagname("НомКорр");
            // A value other than empty or "99", such as "01", activates the blocks below.
            if(str!="" && str!="99")
            {
                List<PanelLight> svDohs = spravka.getPanelsOwnByTagName("СведДох");
                foreach(PanelLight svDoh in svDohs)
                {
                    svDoh.AutoActive = true;
                    PanelLight dohVych = svDoh.getPanelOwnByTagName("ДохВыч");
                    PanelLight sumItNal = svDoh.getPanelOwnByTagName("СумИтНалПер");
                    dohVych.AutoActive = sumItNal.AutoActive = true;
                }
            }
        }

        /// <summary>
        /// ФИО is activated when ПрПодп is 2, or when it is 1 and abn.isUl() is true; &amp;&amp;
        /// binds tighter than ||. СвПред is activated only for 2. Example: ПрПодп 1 with isUl()
        /// false activates neither.
        /// </summary>
        void condiReqPodpisant(PanelLight spravka,int si)
        {
            PanelLight podpisant = spravka.getPanelByXpath(spravka, "Подписант");
            string str = podpisant.getAtribValueByTagname("ПрПодп");
            PanelLight fio = podpisant.getPanelOwnByTagName("ФИО");
            // Reads as str=="2" || (str=="1" && abn.isUl()).
            if(str=="2" || str=="1" && abn.isUl())
            {
                fio.AutoActive = true;
            }
            if (str == "2")
            {
                PanelLight doc = podpisant.getPanelOwnByTagName("СвПред");
                doc.AutoActive = true;
            }
        }

        /// <summary>
        /// Applies only when the certificate has a СвРеоргЮЛ panel and the abonent isUl(). Признак
        /// 3 or 4 activates the block.
        /// </summary>
        void condiReqSvReorg(PanelLight spravka)
        {
            PanelLight svreorg = spravka.getPanelByXpath(spravka, "СвНА/СвНАЮЛ/СвРеоргЮЛ");
            if (svreorg != null)
            {
                // For other abonents the block is left exactly as it was.
                if (!abn.isUl()) return;
                string priznak = spravka.getAtribValueByTagname("Признак");
                if (priznak == "3" || priznak == "4")
                {
                    svreorg.AutoActive = true;
                }
                PanelAtrib inn = svreorg.getAtribByTagname("ИННЮЛ");
                PanelAtrib kpp = svreorg.getAtribByTagname("КПП");
                PanelAtrib form = svreorg.getAtribByTagname("ФормРеорг");
                // ИННЮЛ and КПП are reset to not required on every run and become required only
                // when ФормРеорг holds a value other than empty or "0". Each check therefore
                // recomputes them from the current value.
                inn.Required = kpp.Required = false;
                if (!string.IsNullOrWhiteSpace(form.Value)
                    && form.Value != "0")
                {
                    inn.Required = kpp.Required = true;
                }
            }
        }
        #endregion control

        #region navigate
        /// <summary>
        /// Moves to the person at pe.Index and the certificate at (int)pe.Tag1, so Tag1 must hold
        /// an int, as control sets it. It then clears red marking and, when pe.Path is set, finds
        /// the element by "[" + Path + "]", scrolls to it and paints an editable control pink.
        /// </summary>
        public void navigateToError(PanelError pe, string pathExt, int i)
        {
            bool needVisualisePerson = true, needVisualiseSpravka = true;
            // Edits made after the check are stored before another certificate is shown.
            if (curPersonIndex != pe.Index || curSpravkaIndex != (int)pe.Tag1) saveCurrentSpravka();
            // A person switch rebuilds the certificate radios through resetPersonSpravkas, which
            // checks certificate 0.
            if (curPersonIndex != pe.Index)
            {
                clearAllPersonRadio();
                FrameworkElement per = stackPerson.Children[pe.Index] as FrameworkElement;
                curPersonIndex = pe.Index;
                (per as RadioButton).IsChecked = true;
                per.BringIntoView();
                curPerson = (per as RadioButton).Tag as Person;
                resetPersonSpravkas();
                needVisualisePerson = false;
            }
            // The radio at the error's certificate index is checked to match the editor about to
            // be shown.
            if (curSpravkaIndex != (int)pe.Tag1)
            {
                curSpravkaIndex = (int)pe.Tag1;
                (stackLeft.Children[curSpravkaIndex] as RadioButton).IsChecked = true;
                needVisualiseSpravka = false;
            }
            PanelMul pm;
            // Each flag is still true when its part did not change. Both true means the editor on
            // screen already shows the target certificate and is reused; otherwise visualize
            // rebuilds it.
            if (needVisualiseSpravka && needVisualisePerson) pm = gridRight.Children[0] as PanelMul;
            else pm = visualize();
            clearRedTextBoxes(pm);
            if (!string.IsNullOrWhiteSpace(pe.Path))
            {
                // findElementByLink expects the path wrapped in square brackets.
                string pe1 = "[" + pe.Path + "]";
                object ele = pm.findElementByLink(pe1, this);
                if (ele is IEditableAtrib)
                {
                    (ele as FrameworkElement).BringIntoView();
                    if (ele is Control)
                    {
                        (ele as Control).Background = engineLib.brushPink;
                    }
                }
                
            }
        }

        #endregion

        #region import

        /// <summary>
        /// Matches the names produced by getFilename1.
        /// </summary>
        public override string getFilterForImportFile(Abonent abn1)
        {
            return "Файлы 2-НДФЛ|NO_NDFL2*.xml";
        }

        /// <summary>
        /// Removes error marking from text boxes and makes date pickers transparent in the given
        /// editor.
        /// </summary>
        void clearRedTextBoxes(PanelMul panelMul)
        {
            processElements(panelMul, u =>
            {
                if (u is TextBox1)
                {
                    (u as TextBox1).clearRedWithBackground();
                }
                if (u is DatePicker1)
                {
                    (u as DatePicker1).Background = Brushes.Transparent;
                }
            });
        }

        #region checkCustomForCalc
        protected override void checkCustomForCalc(List<ErrorItem> res)
        {
            base.checkCustomForCalc(res);
        }
        #endregion
        #endregion

        #region 2018
        public void loadExcludedPagesInfo2018(XmlDocument doc)
        {
            
        }
        public void setFirstTextBoxesRefs2018()
        {
        }
        #endregion
        #region nabi
        /// <summary>
        /// Empty state: clears both side panels, sets both indices to -1 so saveCurrentSpravka does
        /// nothing, and shows a hint in gridRight. stackPerson and curPerson are left as they are.
        /// </summary>
        void initNewDoc()
        {
            nabi.disableBlockButtons();
            gridRight.Children.Clear();
            stackLeft.Children.Clear();
            // With -1, the hint TextBlock placed in gridRight below is never read as an editor.
            curPersonIndex = -1;
            curSpravkaIndex = -1;
            gridRight.Children.Add(new TextBlock()
            {
                Text = "Нажмите слева в блоке Сотрудники кнопку Добавить или Добавить нескольких",
                HorizontalAlignment=System.Windows.HorizontalAlignment.Center,
                VerticalAlignment=System.Windows.VerticalAlignment.Center,
                TextWrapping=System.Windows.TextWrapping.Wrap,
                TextAlignment=System.Windows.TextAlignment.Center,
                FontSize=20,
                
            });
            
        }
        /// <summary>
        /// After the base setup it hides the exclude block, resets to the empty state, and selects
        /// the first tab if tabs already exist.
        /// </summary>
        public override void setNabivalka(PanelNabivalka n)
        {
            base.setNabivalka(n);
            nabi.setVisibilityBlockExclude(false);
            initNewDoc();
            // person_Click here finds curSpravkaIndex at -1 from initNewDoc, so its save is
            // skipped.
            if (stackPerson.Children.Count > 0)
            {
                RadioButton r1 = stackPerson.Children[0] as RadioButton;
                r1.IsChecked = true;
                person_Click(r1, null);
            }
            nabi.setBlockRazdelName("Сотрудники");
            ToolBar tb2 = nabi.getToolbarLeft();
            StackPanel sp = new StackPanel();
            ImageGrayScale im1 = new ImageGrayScale();
            im1.Width = im1.Height = 32;
            im1.Source = CommonWpfLib.utils.CommonHelper.getBitmapImage(@"img\edit_add_mul.png", typeof(FormProcGeneric));
            sp.Children.Add(im1);
            sp.Children.Add(new TextBlock() { Text = "добавить\r\nнескольких", TextWrapping=System.Windows.TextWrapping.Wrap, TextAlignment=System.Windows.TextAlignment.Center});
            Button btn = new Button() { Content = sp };
            btn.Click += addAllPersons_Click;
            btn.IsTabStop = false;
            // Inserts at position 8 of the host's left toolbar, so that toolbar needs at least
            // eight items.
            tb2.Items.Insert(8, btn);
            // The form is marked unmodified after setup.
            nabi.setMody(false);
        }

        #endregion

        #region xmlload
        /// <summary>
        /// In database mode, Документ nodes are grouped by their guid attribute: one person per
        /// distinct guid in first-seen order, holding all matching documents as its certificates.
        /// Otherwise each Документ becomes its own person. Titles are refreshed afterwards and the
        /// first tab is selected.
        /// </summary>
        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            base.xmlLoadFromDoc(doc);
            XmlNodeList xln = doc.DocumentElement.SelectNodes("Документ");
            // Each Документ node must carry a guid attribute in this branch.
            if (IsDatabaseSaveLoad)
            {
                List<string> payerGuids = new List<string>();
                foreach (XmlNode xn in xln)
                {
                    XmlAttribute xa = xn.Attributes["guid"];
                    if (!payerGuids.Contains(xa.Value))
                    {
                        payerGuids.Add(xa.Value);
                    }
                }
                foreach (string s in payerGuids)
                {
                    // The guid is placed inside single quotes in the XPath predicate.
                    XmlNodeList xlns = doc.DocumentElement.SelectNodes(string.Format("Документ[@guid='{0}']", s));
                    Person p = new Person(nodeCuTempl, this, s);
                    FrameworkElement ele1 = addPersonVkladka(p);
                    (ele1 as RadioButton).IsChecked = false;
                    foreach (XmlNode xn in xlns)
                    {
                        loadSpravkaAndAddToPerson(p, xn);
                    }
                }
            }
            else
            {
                // File branch: one person with one certificate per Документ node.
                XmlNodeList xln2 = doc.DocumentElement.SelectNodes("Документ");
                foreach (XmlNode xn in xln2)
                {
                    Person p = new Person(nodeCuTempl, this);
                    FrameworkElement ele1 = addPersonVkladka(p);
                    (ele1 as RadioButton).IsChecked = false;
                    loadSpravkaAndAddToPerson(p, xn);
                }
            }
            // Replaces the "сотрудник N" placeholders with names read from the loaded
            // certificates.
            refreshNamesOnVkladkas();
            if (stackPerson.Children.Count > 0) person_Click(stackPerson.Children[0], null);
        }
        /// <summary>
        /// Builds the empty structure from the template first, then loads the node's values into
        /// it, and appends the result to person.
        /// </summary>
        void loadSpravkaAndAddToPerson(Person person,XmlNode nDoc1)
        {
            PanelLight pl = new PanelLight(this);
            // The structure must exist before loadFromNode fills it.
            Person.loadStructureOfDocument(pl, nodeCuTempl,this);
            pl.loadFromNode(nDoc1);
            person.addSpravka(pl);
        }
        #endregion

        #region import

        public override Abonent readAbonentDataFromXml(XmlDocument doc)
        {
            Abonent abn = new Abonent();
            XmlNode xn = doc.DocumentElement.SelectSingleNode("СвРекв/СвФЛ/@ИННФЛ");
            XmlNode xn1 = doc.DocumentElement.SelectSingleNode("СвРекв/СвЮЛ/@ИННЮЛ");
            // Neither attribute present leaves Inn at its default.
            if (xn != null) abn.Inn = xn.Value;
            else if (xn1 != null) abn.Inn = xn1.Value;
            return abn;
        }

        public override List<ImportCheckItem> checkImportingFormat(XmlDocument doc)
        {
            return new List<ImportCheckItem>();
        }

        #endregion

        /// <summary>
        /// Fills every attribute of every stored certificate with a running number, prefixed by "a"
        /// when letters is true. The counter runs across all certificates: two certificates with
        /// three attributes each get 1..3 and 4..6, or a1..a6. It saves first and redraws
        /// afterwards.
        /// </summary>
        public void setDigits(bool letters)
        {
            saveCurrentSpravka();
            int i = 1;
            procSpravkas((p) =>
            {
                List<PanelAtrib> lpa = p.getAllAtribsDeep();
                for (int x = 0; x < lpa.Count; x++)
                {
                    // The prefix is empty unless letters is set.
                    string s = "";
                    if (letters) s = "a";
                    lpa[x].Value = s + i.ToString();
                    i++;
                }
            });
            visualize();
        }

        #region old_procElements
        public void procElementsAll(Action<PanelAtrib> act)
        {
        }
        #endregion


        /// <summary>
        /// Adds a person whose certificates are copies of the current person's, rebuilt as new
        /// PanelLight objects through getCopySpravkas. It needs at least one tab. Abonent data is
        /// refreshed for all people, and the new person's first certificate is shown.
        /// </summary>
        void addPersonClone_Click()
        {
            // Without tabs there is no curPerson to copy from.
            if (stackPerson.Children.Count == 0) return;
            saveCurrentSpravka();
            List<PanelLight> spravkas = getCopySpravkas();
            Person person = new Person(nodeCuTempl,this);
            foreach (PanelLight pl in spravkas) person.addSpravka(pl);
            addPersonVkladka(person);
            setAbonentInfo();
            curPerson = person;
            curSpravkaIndex = 0;
            // Rebuilds the left radios for the new curPerson.
            resetPersonSpravkas();
            visualize();
            nabi.setMody();
        }

        /// <summary>
        /// Enables or disables the three certificate toolbar buttons together.
        /// </summary>
        void turnSpravkaButtons(bool ena)
        {
            bSpravkaClone.IsEnabled = bSpravkaCloneFull.IsEnabled = bSpravkaDelete.IsEnabled = ena;
        }


        /// <summary>
        /// For each certificate of curPerson: serializes through serializeToNode1251, builds a new
        /// template-based PanelLight and loads the node into it. Order is preserved.
        /// </summary>
        List<PanelLight> getCopySpravkas()
        {
            List<PanelLight> lst = new List<PanelLight>();
            
            curPerson.procSpravkas((p, i) =>
            {
                // Serializing a PanelLight that is already stored means the open editor must be
                // saved before this call; addPersonClone_Click does that.
                XmlNode nn = p.serializeToNode1251(true);
                PanelLight res = new PanelLight(this);
                Person.loadStructureOfDocument(res, nodeCuTempl,this);
                res.loadFromNode(nn);
                lst.Add(res);
            });
            return lst;
        }



        public void razdelAdd()
        {
            addPerson_Click();
        }

        public void razdelCopy()
        {
            addPersonClone_Click();
        }

        /// <summary>
        /// Asks first, then removes the current tab. With no tabs left, it returns to the empty
        /// state and disables the certificate buttons. Otherwise it selects the tab now at the same
        /// index, or the previous tab when the last one was removed. Example: with four tabs,
        /// deleting index 3 selects 2, and deleting index 1 selects the former tab 2 at index 1.
        /// </summary>
        public void razdelDelete()
        {
            if (!engineLib.ask("Удалить вкладку?")) return;
            // -1 means no tab is selected, so there is nothing to remove.
            if (curPersonIndex < 0) return;
            RadioButton rb = stackPerson.Children[curPersonIndex] as RadioButton;
            rb.Tag = null;
            stackPerson.Children.Remove(rb);
            if (stackPerson.Children.Count == 0)
            {
                initNewDoc();
                turnSpravkaButtons(false);
                curPerson = null;
            }
            else
            {

                // After the last tab is removed, curPersonIndex equals the new count and is moved
                // back by one.
                if (curPersonIndex == stackPerson.Children.Count) curPersonIndex = stackPerson.Children.Count - 1;
                RadioButton rb1 = stackPerson.Children[curPersonIndex] as RadioButton;
                person_Click(rb1, null);
            }
            nabi.setMody();
        }




        #region emplo
        /// <summary>
        /// Finds the nearest PanelMul enclosing the reference button and fills it from the employee
        /// record.
        /// </summary>
        internal void setEmplo(RefButton refButton, EmploItem ei)
        {
            PanelMul pm1 = PanelMul.getFirstParentPanelMul(refButton);
            setEmplo(pm1, ei);
        }

        /// <summary>
        /// Writes into the open editor's controls, not into the stored certificate. The values
        /// reach the Person on the next saveCurrentSpravka. The panel needs ФИО and УдЛичнФЛ
        /// sub-panels.
        /// </summary>
        void setEmplo(PanelMul poluchDoh,EmploItem ei)
        {

            poluchDoh.setValueToTextBoxByTagName("Статус", ei.Status);
            poluchDoh.setValueToTextBoxByTagName("ИННИно", ei.InnInostr);
            poluchDoh.setValueToTextBoxByTagName("ИННФЛ", ei.Inn);
            poluchDoh.setValueToTextBoxByTagName("Гражд", ei.Grazhd);
            // The birth date is written only when the employee record has one.
            if (ei.Date1.HasValue) poluchDoh.setValueToAnyAtribByTagName("ДатаРожд", ei.Date1.Value.ToShortDateString());
            PanelMul fio = poluchDoh.findPanelByTagName("ФИО");
            PanelMul ids = poluchDoh.findPanelByTagName("УдЛичнФЛ");
            fio.setValueToTextBoxByTagName("Фамилия", ei.Fam);
            fio.setValueToTextBoxByTagName("Имя", ei.Ima);
            fio.setValueToTextBoxByTagName("Отчество", ei.Otch);
            ids.setValueToTextBoxByTagName("СерНомДок", ei.SerNom);
            ids.setValueToTextBoxByTagName("КодУдЛичн", ei.KodUdLich);
            nabi.setMody();
        }

        List<object> getEmploTest()
        {
            List<object> lo = new List<object>();
            for (int i = 0; i < 50; i++)
            {
                EmploItem ei = new EmploItem() { Fam = "Фамилиё " + i };
                lo.Add(ei);
            }
            return lo;
        }
        #endregion
            #region add clone all
        /// <summary>
        /// The key is the upper-cased concatenation of Фамилия, Имя and Отчество from the recipient
        /// block. Duplicate checks and addAllPersons_Click compare people by it.
        /// </summary>
        string getHashOfSpravka(PanelLight spr)
        {
            SpravkaInfo s = getSpravkaInfo(spr);
            string ss = s.Fam + s.Ima + s.Otch;
            return ss.ToUpper();
        }
        /// <summary>
        /// Builds the same key from an EmploItem, so an employee and a certificate match when their
        /// names are equal apart from letter case.
        /// </summary>
        string getHashOfEmplo(EmploItem s)
        {
            string ss = s.Fam + s.Ima + s.Otch;
            return ss.ToUpper();
        }

        /// <summary>
        /// Reads the recipient fields from the ПолучДох panel and its ФИО and УдЛичнФЛ sub-panels.
        /// All three panels must exist in the certificate.
        /// </summary>
        SpravkaInfo getSpravkaInfo(PanelLight spr)
        {
            PanelLight poluchDoh = spr.getPanelOwnByTagName("ПолучДох");
            PanelLight ids = poluchDoh.getPanelOwnByTagName("УдЛичнФЛ");
            PanelLight fio = poluchDoh.getPanelOwnByTagName("ФИО");
            return new SpravkaInfo()
            {
                Inn = poluchDoh.getAtribValueByTagname("ИННФЛ"),
                InnInostr = poluchDoh.getAtribValueByTagname("ИННИно"),
                DataRozhd = poluchDoh.getAtribValueByTagname("ДатаРожд"),
                Status = poluchDoh.getAtribValueByTagname("Статус"),
                Grazhd = poluchDoh.getAtribValueByTagname("Гражд"),
                Fam = fio.getAtribValueByTagname("Фамилия"),
                Ima = fio.getAtribValueByTagname("Имя"),
                Otch = fio.getAtribValueByTagname("Отчество"),
                KodUd = ids.getAtribValueByTagname("КодУдЛичн"),
                SerNom = ids.getAtribValueByTagname("СерНомДок")
            };
        }



        /// <summary>
        /// Value-type bundle of recipient fields, used for titles, name keys and employee lists.
        /// </summary>
        struct SpravkaInfo
        {
            public string Fam { get; set; }
            public string Ima { get; set; }
            public string Otch { get; set; }

            public string Inn { get; set; }
            public string InnInostr { get; set; }
            public string Status { get; set; }
            public string Grazhd { get; set; }
            public string DataRozhd { get; set; }
            public string SerNom { get; set; }
            public string KodUd { get; set; }
        }


        /// <summary>
        /// Collects distinct name keys across all certificates, not only the first certificate of
        /// each person.
        /// </summary>
        List<string> getAllPersonsHashes()
        {
            List<string> res = new List<string>();
            procSpravkas((p) =>
            {
                string s1 = getHashOfSpravka(p);
                if (!res.Contains(s1)) res.Add(s1);
            });
            return res;
        }

        /// <summary>
        /// Offers the abonent's full employee list and adds a person with one filled certificate
        /// for each selected employee. No duplicate test is made at this point; checkUniquePersons
        /// reports duplicates during control. Exceptions are shown as messages.
        /// </summary>
        void addAllPersons_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                saveCurrentSpravka();
                List<object> lo = abn.getEmploFullCollection();
                // Saved before the keys are collected, so the open editor's names are included.
                List<string> lsPerson = getAllPersonsHashes();
                List<EmploItem> ei1 = new List<EmploItem>();
                for (int j = 0; j < lo.Count; j++)
                {
                    EmploItem o = lo[j] as EmploItem;
                    ei1.Add(o);
                    o.NotInNdfl = true;
                    string pp = getHashOfEmplo(o);
                    // NotInNdfl is false only for employees whose name key already appears on some
                    // certificate.
                    if(lsPerson.Contains(pp))o.NotInNdfl = false;
                }
                WinSelectManyEmplo w = new WinSelectManyEmplo(ei1);
                engineLib.setIconAndBackground(w);
                w.Owner = CommonHelper.getParentalWindow(nabi);
                if (w.ShowDialog() == true)
                {
                    ei1 = w.getSelected();
                }
                else return;
                // Remembers the last tab added, so the view can switch to it once all are in.
                RadioButton lastAdded = null;
                foreach (EmploItem ei in ei1)
                {
                    Person p = new Person(nodeCuTempl,this);
                    p.addSpravkaWithLoadingStructure(this);
                    lastAdded = addPersonVkladka(p) as RadioButton;
                    PanelLight spr = p.getSpravkaByIndex(0);
                    PanelLight poluchDoh = spr.getPanelOwnByTagName("ПолучДох");
                    PanelLight ids = poluchDoh.getPanelOwnByTagName("УдЛичнФЛ");
                    PanelLight fio = poluchDoh.getPanelOwnByTagName("ФИО");
                    // These values go into the stored certificate directly, unlike setEmplo, which
                    // fills the open editor.
                    poluchDoh.setAtrValueByTag("ИННФЛ", ei.Inn);
                    poluchDoh.setAtrValueByTag("ИННИно", ei.InnInostr);
                    poluchDoh.setAtrValueByTag("Гражд", ei.Grazhd);
                    poluchDoh.setAtrValueByTag("Статус", ei.Status);
                    if (ei.Date1.HasValue)
                        poluchDoh.setAtrValueByTag("ДатаРожд", ei.Date1.Value.ToShortDateString());
                    ids.setAtrValueByTag("СерНомДок", ei.SerNom);
                    ids.setAtrValueByTag("КодУдЛичн", ei.KodUdLich);
                    fio.setAtrValueByTag("Фамилия", ei.Fam);
                    fio.setAtrValueByTag("Имя", ei.Ima);
                    fio.setAtrValueByTag("Отчество", ei.Otch);
                }

                // Runs after all tabs are added, so every new certificate gets abonent and signer
                // data.
                setAbonentInfo();
                if(lastAdded!=null)person_Click(lastAdded, null);
                refreshNamesOnVkladkas();
                nabi.setMody();
            }
            catch (Exception ex)
            {
                engineLib.tell(ex.Message);
            }
        }
        #endregion

        #region navigateMenu
        /// <summary>
        /// Lets the user pick a tab in a dialog built over stackPerson and switches to it through
        /// person_Click.
        /// </summary>
        void navigateMenu_Click(object sender,RoutedEventArgs e)
        {
            PluginTabNavigate plg = new PluginTabNavigate(stackPerson);
            WinRefSelectExt w = new WinRefSelectExt(plg, this);
            w.Title = "Навигация по вкладкам";
            w.hideButtonEditElement();
            w.Owner = Application.Current.MainWindow;
            if (w.ShowDialog() == true)
            {
                // The chosen object is the tab RadioButton itself.
                object o = w.getCurObject();
                RadioButton rb = o as RadioButton;
                person_Click(rb, null);
                rb.BringIntoView();
            }
        }
        #endregion
        /// <summary>
        /// Rebuilds the title of the current certificate's radio from curPerson.
        /// </summary>
        void refreshCurrentSpravkaTitle()
        {
            RadioButton r = stackLeft.Children[curSpravkaIndex] as RadioButton;
            r.Content = curPerson.getSpravkaTitle(curSpravkaIndex);
        }
        /// <summary>
        /// A new Признак or ОКТМО from a reference changes the certificate title. The editor is
        /// saved first so getSpravkaTitle reads the new value. Other fields go to the base
        /// handling.
        /// </summary>
        protected override void afterRefPressed(TextBox1 textBox1, Button btn, string valNew, string valOld, string[] sarr)
        {
            if (textBox1.TagName == "Признак" || textBox1.TagName == "ОКТМО")
            {
                saveCurrentSpravka();
                refreshCurrentSpravkaTitle();
            }
            else
                base.afterRefPressed(textBox1, btn, valNew, valOld, sarr);
        }

        #region razdelExclude
        public void razdelExclude(bool pressed)
        {
        }
        #endregion
        #endregion
    }
}
