using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Xml.Xsl;
using CommonLib.forms;
using CommonWpfLib.forms;
using Microsoft.Win32;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsLib.forms
{
    /// <summary>
    /// The host of a form: the form's pages with the commands calculate, check, save to the
    /// database, export to XML, import from XML and print; the commands on the picked panels (add, copy,
    /// delete, switch off and on); and the list of errors of the last check, each leading to its
    /// field.
    /// </summary>
    public partial class PanelNabivalka : DockPanel
    {
        readonly FormProcGeneric proc;
        readonly Abonent abn;
        readonly ListBox listErrors = new ListBox { MaxHeight = 160 };
        /// <summary>The panels the user has picked by a click (and those the form picks with them).</summary>
        readonly List<PanelMul> selected = new List<PanelMul>();

        public PanelNabivalka(FormProcGeneric proc, Abonent abn)
        {
            this.proc = proc;
            this.abn = abn;
            ToolBar bar = new ToolBar();
            addButton(bar, "Рассчитать", calcForm);
            addButton(bar, "Проверить", () => check());
            btnSave = addButton(bar, "Сохранить", save);
            fileButtons.Add(btnSave);
            fileButtons.Add(addButton(bar, "Выгрузить XML", upload));
            fileButtons.Add(addButton(bar, "Загрузить XML", import));
            fileButtons.Add(addButton(bar, "Печать", print));
            bar.Items.Add(new Separator());
            btnAdd = addButton(bar, "Добавить", () => addPanels(false));
            btnCopy = addButton(bar, "Копировать", () => addPanels(true));
            btnDelete = addButton(bar, "Удалить", deletePanels);
            btnExclude = addButton(bar, engineLib.getVklOtklButtonName(), excludePanels);
            SetDock(bar, Dock.Top);
            Children.Add(bar);
            UIElement ask = proc.getElementToAsk();
            if (ask != null)
            {
                SetDock(ask, Dock.Top);
                Children.Add(ask);
            }
            PreviewMouseLeftButtonDown += (s, e) => pickPanel(e.OriginalSource as DependencyObject);
            listErrors.Visibility = Visibility.Collapsed;
            listErrors.ItemContainerStyle = getErrorItemStyle();
            listErrors.MouseDoubleClick += (s, e) => navigateToError(listErrors.SelectedItem as ErrorItem);
            SetDock(listErrors, Dock.Bottom);
            Children.Add(listErrors);
            if (proc is IProc2018 p2018) addToolbarLeft(p2018);
            proc.setNabivalka(this);
            addHelp();
            Children.Add(proc.getElementToPutInNabivalka());
        }

        /// <summary>A command: the form's beforeAllInNabivalka, then the action.</summary>
        Button addButton(ToolBar bar, string text, Action action)
        {
            Button b = new Button { Content = text, Margin = new Thickness(2) };
            b.Click += (s, e) =>
            {
                try
                {
                    proc.beforeAllInNabivalka();
                    action();
                }
                catch (Exception ex)
                {
                    engineLib.runEx(ex);
                }
            };
            bar.Items.Add(b);
            return b;
        }

        Button btnSave;

        /// <summary>The form has changes not yet saved (Сохранить is shown bold).</summary>
        public void setMody(bool modified)
        {
            IsMody = modified;
            btnSave.FontWeight = modified ? FontWeights.Bold : FontWeights.Normal;
        }

        /// <summary>The host that shows the element; null when it is not in one.</summary>
        public static PanelNabivalka getPanelAsParent(DependencyObject d)
        {
            return CommonWpfLib.utils.CommonHelper.getFirstParentByType(d, typeof(PanelNabivalka)) as PanelNabivalka;
        }

        /// <summary>The picture img\&lt;name&gt;.png beside the program; without a picture when the file is missing.</summary>
        public static Image getImagePng(string name)
        {
            Image img = new Image();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "img", name + ".png");
            if (File.Exists(path)) img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(path));
            return img;
        }

        public FormProcGeneric getProc()
        {
            return proc;
        }

        #region picked panels

        /// <summary>Picks the nearest panel that can be copied or switched off, and lets the form add to the pick.</summary>
        void pickPanel(DependencyObject d)
        {
            while (d != null && !(d is PanelMul p && p.IsSelectable && (p.IsClonable || p.IsExcludable)))
                d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            if (d == null) return;
            clearPanelList();
            AddPanelMulToSelectedList((PanelMul)d);
            ((PanelMul)d).ToolTip = ((PanelMul)d).getCustomInfo();
            setEnabToButtonsByPageProps((PanelMul)d);
            proc.panelClick((PanelMul)d, this);
        }

        public void clearPanelList()
        {
            foreach (PanelMul p in selected) p.highlight(false);
            selected.Clear();
        }

        public void AddPanelMulToSelectedList(PanelMul p)
        {
            if (selected.Contains(p)) return;
            selected.Add(p);
            p.highlight(true);
        }

        /// <summary>For each picked panel, itself or the nearest panel around it that can do it.</summary>
        List<PanelMul> getTargets(Func<PanelMul, bool> can)
        {
            List<PanelMul> res = new List<PanelMul>();
            foreach (PanelMul picked in selected)
            {
                PanelMul p = picked;
                while (p != null && !can(p)) p = p.ParentPanel;
                if (p != null && !res.Contains(p)) res.Add(p);
            }
            return res;
        }

        /// <summary>An empty panel, or a copy with the values, after each picked repeatable panel.</summary>
        void addPanels(bool copy)
        {
            foreach (PanelMul p in getTargets(x => x.IsClonable))
            {
                string why = proc.isPanelCanBeCloned(p);
                if (why != null)
                {
                    engineLib.tell(why);
                    continue;
                }
                PanelMul clone = proc.clonePanelPure(p);
                bool full = copy && proc.isRazdelCanBeCopyWhileAdded(p);
                if (full) proc.copyPanelValues(p, clone);
                clone.afterAddOrClone(p, full);
                proc.afterPanelClone(p, clone);
            }
        }

        /// <summary>Deletes each picked repeatable panel (or page the form deletes itself) that the form lets go, after the form's question (askBeforeDelPanel).</summary>
        void deletePanels()
        {
            List<PanelMul> targets = getTargets(x => x.IsClonable || x.IsPage && proc.isPageDeletable(x));
            string ask = proc.askBeforeDelPanel(targets);
            if (ask != null && !engineLib.ask(ask)) return;
            foreach (PanelMul p in targets)
                if (proc.deletePanelByUser(p)) selected.Remove(p);
        }

        /// <summary>Switches each picked panel that may be switched off (or the one around it), off or on.</summary>
        void excludePanels()
        {
            foreach (PanelMul p in getTargets(x => x.IsExcludable))
            {
                p.Excluded = !p.Excluded;
                proc.OnPanelExcluding(p);
            }
        }

        #endregion

        /// <summary>Runs the form's check and shows its errors; an empty list is hidden.</summary>
        public List<ErrorItem> check()
        {
            List<ErrorItem> res = proc is IProc2018 p2018 ? classes.nabivalka.panelext.PanelError.toErrorItems(p2018.control()) : proc.check();
            showErrors(res);
            return res;
        }

        /// <summary>Opens the page that holds the error's field and puts the cursor into it.</summary>
        void navigateToError(ErrorItem e)
        {
            if (e != null && e.Target is classes.nabivalka.panelext.PanelError pe && proc is IProc2018 p2018)
            {
                p2018.navigateToError(pe, null, 0);
                return;
            }
            FrameworkElement target = e == null ? null : e.Target as FrameworkElement;
            if (target == null) return;
            foreach (TabItem ti in proc.tab1.Items)
            {
                FrameworkElement page = FormProcGeneric.getMainElementOfTabItem(ti);
                if (page != null && target.IsDescendantOf(page))
                {
                    ti.IsSelected = true;
                    break;
                }
            }
            target.Dispatcher.BeginInvoke(new Action(() => target.Focus()),
                System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>Writes the form for the database and saves it as a filing of its period and correction.</summary>
        void save()
        {
            if (proc.FormInfo.Sql == null)
            {
                engineLib.tell("В настройках не задана база данных (элемент db)");
                return;
            }
            if (!proc.isHasDataToSave())
            {
                engineLib.tell("В форме нечего сохранять");
                return;
            }
            MemoryStream ms = new MemoryStream();
            proc.IsDatabaseSaveLoad = true;
            try
            {
                proc.createRes1(ms, false);
            }
            finally
            {
                proc.IsDatabaseSaveLoad = false;
            }
            proc.FormInfo.save(ms.ToArray());
            setMody(false);
            engineLib.tell("Форма сохранена");
        }

        /// <summary>
        /// Loads the last saved filing of the form's period and correction back into the form;
        /// false when none is saved.
        /// </summary>
        public bool restore()
        {
            Stream st = proc.FormInfo.readLastSaved();
            if (st == null) return false;
            XmlDocument doc = new XmlDocument();
            using (st) doc.Load(st);
            proc.IsDatabaseSaveLoad = true;
            try
            {
                proc.xmlLoadFromDoc(doc);
                if (proc is proc2018_hierar h) h.showLoaded();
                proc.loadExcludedPagesInfo(doc);
                proc.afterThruPanels();
                proc.afterRestore();
            }
            finally
            {
                proc.IsDatabaseSaveLoad = false;
            }
            return true;
        }

        /// <summary>
        /// Checks the form, asks before writing one with errors, then writes the file under the
        /// form's name into the folder the user picks.
        /// </summary>
        void upload()
        {
            List<ErrorItem> errs = check();
            if (errs.Any(e => e.Level == ErrorItem.LVL_ERROR)
                && !engineLib.ask("Форма содержит ошибки. Все равно выгрузить файл?"))
                return;
            classes.nabivalka.dirs.DirGeneric dir = proc.getDirection();
            SaveFileDialog dlg = new SaveFileDialog { FileName = proc.getFilename(), Filter = "Файлы XML|*.xml", InitialDirectory = dir.getPathToSave() };
            if (proc.isSeveralOutputFiles()) dlg.Title = "Папка для файлов формы";
            if (dlg.ShowDialog() != true) return;
            dir.setPathToSave(dlg.FileName);
            proc.beforeUpload();
            if (proc.isSeveralOutputFiles())
            {
                uploadSeveral();
                return;
            }
            using (FileStream fs = File.Create(dlg.FileName))
                proc.createRes1(fs, false);
            proc.afterUpload(dlg.FileName);
            engineLib.tell("Файл выгружен: " + dlg.FileName);
        }

        /// <summary>
        /// Calculates the form, writes it for printing, lays it out through the form's print sheet
        /// (forms\ beside the program for a name ending in ".xsl", xml\ for the others) and shows
        /// the page with its barcodes.
        /// </summary>
        void print()
        {
            string sheet = proc.getSaxonFilename();
            string fullXsl = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sheet.EndsWith(".xsl") ? "forms" : "xml", sheet);
            if (!File.Exists(fullXsl))
            {
                engineLib.tell("Не найден шаблон " + fullXsl);
                return;
            }
            if (proc is IProc2018 p2018) p2018.calc();
            else proc.calc(false);
            string file = Path.Combine(engineLib.getTmpDir(), proc.getFilename());
            proc.IsPrint = true;
            try
            {
                using (FileStream fs = File.Create(file))
                    proc.createRes1(fs, true);
            }
            finally
            {
                proc.IsPrint = false;
            }
            string html = Visualize(file, fullXsl);
            proc.afterVisualize(html);
            new BarcodeCreator(html).generate();
            FormShowHtml.showHtml(html, Path.GetFileName(file));
        }

        /// <summary>Transforms the form's file through the sheet into a page beside it; returns the page's path.</summary>
        public static string Visualize(string xmlFile, string xsl)
        {
            XslCompiledTransform t = new XslCompiledTransform();
            t.Load(xsl, XsltSettings.Default, new XmlUrlResolver());
            string html = Path.ChangeExtension(xmlFile, ".html");
            using (XmlWriter w = XmlWriter.Create(html, t.OutputSettings))
                t.Transform(xmlFile, w);
            return html;
        }

        /// <summary>
        /// Reads a file, refuses one that does not fit the form or the abonent's type, asks before
        /// loading one of another abonent, then loads it.
        /// </summary>
        void import()
        {
            classes.nabivalka.dirs.DirGeneric dir = proc.getDirection();
            OpenFileDialog dlg = new OpenFileDialog { Filter = proc.getFilterForImportFile(abn), InitialDirectory = dir.getInitialDirToLoad() };
            if (dlg.ShowDialog() != true) return;
            dir.setPathForImport(dlg.FileName);
            XmlDocument doc = new XmlDocument();
            doc.Load(dlg.FileName);
            List<ImportCheckItem> bad = proc.checkImportingFormat(doc);
            if (bad.Count > 0)
            {
                engineLib.tell("Файл не подходит для этой формы:\n" + string.Join("\n", bad));
                return;
            }
            string vers = proc.checkImportingVersFormat(doc);
            if (vers != null && !engineLib.ask(vers)) return;
            Abonent fromFile = proc.readAbonentDataFromXml(doc);
            if (fromFile != null && !proc.IsGoodAbonentType(fromFile))
            {
                engineLib.tell("Файл составлен для абонента, которому эта форма не предназначена");
                return;
            }
            if (!proc.compareAbonents(fromFile, abn)
                && !engineLib.ask("Файл составлен для другой организации (" + fromFile.NaimOrg + "). Все равно загрузить?"))
                return;
            proc.importedFromWay = dlg.FileName;
            proc.xmlLoadFromDoc(doc);
            if (proc is proc2018_hierar h) h.showLoaded();
            proc.afterThruPanels();
            check();
        }
    }
}
