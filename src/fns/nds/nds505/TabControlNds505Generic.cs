/*
 * Manages a tab section whose pages are written to a separate XML file, or replaced by an external
 * file the user picks, and referenced from the main file by file name. afterTabsLoad adds the
 * toolbar buttons and the import-path row; a non-blank import path marks every page excluded and
 * disables the editing controls. writeAsFile either copies the external file into the target
 * folder or writes a Файл/Документ tree from the included pages, and writeTagToMainFile records
 * the matching file name. Both use idFile, which stays "1" until createIdFile runs. resetPages
 * re-applies the first-page and last-page field rules after every add, copy, delete, exclude, load
 * and sort.
 */
using System.Windows.Controls;
using WpfFormsLib;
using WpfFormsLib.forms;
using WpfFormsLib.classes.nabivalka;
using System.Xml;
using System.Linq;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using CommonWpfLib.forms;
using CommonLib.forms;
using RennefenLib.GUI;
using System.Text;
using System.IO;
using System;
using CommonWpfLib.utils;

namespace WpfFormsRes.forms.fns.nds.nds505 {
    public abstract class TabControlNds505Generic : TabControl1 { 
		/// <summary>
		/// Prefix of the section's sign field. Ids starting with it are skipped by
		/// writeUnionAtribs1 and get special handling in setAC.
		/// </summary>
		private const string PRIZN_SVED = "ПризнСвед";
		protected abstract string getPrefix();
		protected abstract string getIndex();
		protected abstract string getAtribName();
		/// <summary>
		/// Null until afterTabsLoad creates it, so every member that reads its Text must run after
		/// afterTabsLoad.
		/// </summary>
		TextBox tbFilenameImport;
		/// <summary>
		/// True when the section is excluded or an import path is set, because an imported file
		/// replaces all page data.
		/// </summary>
		public bool ExcludedExt {
			get {
				return Excluded || !string.IsNullOrWhiteSpace(tbFilenameImport.Text);
			}
		}
		/// <summary>
		/// During database save or load it takes PanelFirst and PanelLast regardless of exclusion;
		/// otherwise it takes the first and last included pages.
		/// </summary>
		public void writeUnionAtribs(XmlTextWriter w, FormProcGeneric proc) {
			PanelMul pm1 = proc.IsDatabaseSaveLoad ? PanelFirst : PanelFirstIncluded;
			PanelMul pm2 = proc.IsDatabaseSaveLoad ? PanelLast : PanelLastIncluded;
			writeUnionAtribs1(pm1, IdsFirst, w);
			writeUnionAtribs1(pm2, IdsLast, w);
		}
		void writeUnionAtribs1(PanelMul pm1, string[] sarr1, XmlTextWriter w) {
			// A null id array writes nothing, and sign-field ids never reach the union element.
			if (sarr1 != null) foreach (string id1 in sarr1) {
				if (id1.StartsWith(PRIZN_SVED)) continue;
				IEditableAtrib ea = pm1.findAtribByTagName(id1);
				proc.writeTagableAttrib(w, ea as ITagableAttrib);
			}
		}
		/// <summary>
		/// Base name, without ".xml", of the section file that writeAsFile writes and
		/// writeTagToMainFile references.
		/// </summary>
		string idFile = "1";
        /// <summary>
        /// Strips the leading "NO_NDS." (seven characters); for example "NO_NDS.10" becomes "10".
        /// </summary>
        public string getNumberFromPrefix() {
            string s = getPrefix();
            return s.Remove(0, "NO_NDS.".Length);
        }
        public string getFilenameImport() {
            return tbFilenameImport.Text;
        }
		public string IdFile { get { return idFile; } }
		/// <summary>
		/// Example: idBase "A_B_C_D_E_F" splits into six parts. RemoveRange drops A and B, and
		/// Remove drops F, leaving "_C_D_E_". idFile becomes prefix + "_C_D_E_" + guid, such as
		/// "NO_NDS.10_C_D_E_&lt;guid&gt;". idBase needs at least three segments, otherwise
		/// RemoveRange or Last throws.
		/// </summary>
		public void createIdFile(string idBase) {
			var sp1 = new List<string>(idBase.Split('_'));
			sp1.RemoveRange(0, 2);
			sp1.Remove(sp1.Last());
			var s1 = "_" + string.Join("_", sp1) + "_";
			// Dev mode uses the fixed suffix "100", so the file name is the same on every run.
			var guid1 = engineLib.IsDevMode ? "100" : guid;
			idFile = getPrefix() + s1 + guid1;
		}
		public string ResXml {
			get;
			set;
		}
		/// <summary>
		/// Field initializers run before this body, so the "GUID" placeholder is always replaced by
		/// a fresh GUID for each instance.
		/// </summary>
		public TabControlNds505Generic() {
			guid = System.Guid.NewGuid().ToString();
		}
		string guid = "GUID";
		/// <summary>
		/// Example: "NO_NDS.10_*.xml". The dialogs below use it as both the filter description and
		/// the pattern.
		/// </summary>
		string getFilter() {
			return getPrefix() + "_*.xml";
		}
		/// <summary>
		/// Example: index "0000100" gives "1151001-0000100_5.05.xsl.saxon". That name ends in
		/// ".saxon", not ".xsl", so it is looked up in the "xml" folder under the application base
		/// directory.
		/// </summary>
		string getXslNameAny() {
			var index1 = getIndex();
			string xsl1 = string.Format("1151001-{0}_5.05.xsl.saxon", index1);
			xsl1 = xsl1.ToLower();
			string dirRes = "xml";
			if (xsl1.EndsWith(".xsl")) dirRes = "forms";
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dirRes, xsl1);
		}
		/// <summary>
		/// Prints only this section. It builds idFile from the form's id, recalculates, writes the
		/// section file to the temp folder, renders it with the XSL template, adds barcodes, fills
		/// the INN and KPP placeholders and shows the resulting HTML. The cast requires proc to be
		/// a NoNds505.
		/// </summary>
		void print_Click(object sender, RoutedEventArgs e) {
			NoNds505 ndsForm = proc as NoNds505;
			string innNds1 = ndsForm.getInn(), kppNds1 = ndsForm.getKpp();
			var idFile1 = ndsForm.getIdFile1();
			createIdFile(idFile1);
			string dir = engineLib.getTmpDir();
			proc.calc(false);
			// write reads IsPrint for each page; the finally block clears it even when writeAsFile
			// throws.
			proc.IsPrint = true;
			string filename;
			try {
				filename = writeAsFile(dir, proc);
			} finally {
				proc.IsPrint = false;
			}
			// Null here means only that the import path points to a missing file.
			if (filename == null) {
				engineLib.tell("Файл не найден");
				return;
			}
			string fullXsl = getXslNameAny();
			if (!File.Exists(fullXsl)) {
				engineLib.tell("Не найден шаблон " + fullXsl);
				return;
			}
			string htmlFile = PanelNabivalka.Visualize(filename, fullXsl);
			if (string.IsNullOrWhiteSpace(htmlFile)) {
				engineLib.tell("Визуализированный файл не найден: " + htmlFile);
				return;
			}
			BarcodeCreator bc1 = new BarcodeCreator(htmlFile);
			var s = bc1.generate();
			replaceInnKppInHtml(htmlFile, innNds1, kppNds1);
			if (string.IsNullOrWhiteSpace(htmlFile)) {
				engineLib.tell("Не удалось сформировать документ для визуализации!");
				return;
			}
			FormShowHtml.showHtml(htmlFile, Path.GetFileName(filename));
		}
		/// <summary>
		/// Replaces every occurrence of both placeholders, reading and rewriting the file in code
		/// page 1251.
		/// </summary>
		void replaceInnKppInHtml(string htmlFile, string inn, string kpp) {
			var s = File.ReadAllText(htmlFile, Encoding.GetEncoding(1251));
			StringBuilder b1 = new StringBuilder(s);
			b1.Replace("INN_STUB", inn);
			b1.Replace("KPP_STUB", kpp);
			File.WriteAllText(htmlFile, b1.ToString(), Encoding.GetEncoding(1251));
		}
        /// <summary>
        /// A subclass returning null hides the sort button, and sortByNumber_Click then refuses to
        /// sort.
        /// </summary>
        protected virtual string getXPathForSort() {
            return "@НомерПор";
        }
		/// <summary>
		/// Reorders page contents rather than tabs. Every page is first serialized to XML with its
		/// order number and exclusion flag, and only then are the panels rebuilt, so no page is
		/// read after it has been overwritten.
		/// </summary>
		void sortByNumber_Click(object sender, RoutedEventArgs e) {
            WinProgr1 form1 = null;
            try {
                var xpath1 = getXPathForSort();
                if (xpath1 == null) {
                    engineLib.tell("Для этого раздела не предусмотрена сортировка");
                    return;
                }
                if (!engineLib.ask("Выполнить сортировку (может занять некоторое время)?")) return;
                form1 = new WinProgr1("Идет сортировка...");
                CommonHelper.setOwnerWin(form1, this);
                form1.Show();
                List<PageHolder> holders1 = new List<PageHolder>();
                // A missing attribute or an unparsable value gives the number 0, so such pages
                // sort before pages with positive numbers.
                foreach (TabItem tab1 in Items) {
                    var pm1 = proc.getMainElementOfTabItemAsPanel(tab1);
                    string s = pm1.serializeToXmlFull(proc);
                    XmlDocument doc1 = new XmlDocument();
                    doc1.LoadXml(s);
                    XmlNode n1 = doc1.DocumentElement.SelectSingleNode(xpath1);
                    int num1 = 0;
                    if (n1 != null) {
                        int.TryParse((n1 as XmlAttribute).Value, out num1);
                    }
                    holders1.Add(new PageHolder { Num = num1, doc1 = doc1, Exclu = pm1.Excluded });
                }
                // List.Sort is not stable, so pages with equal numbers may change their relative
                // order.
                holders1.Sort((p1, p2) => p1.Num.CompareTo(p2.Num));
                // Tab i receives the i-th smallest snapshot. Example: pages numbered 3, 1, 2 end
                // up holding the data of pages 1, 2, 3. A fresh initial panel takes the old
                // panel's grid cell before its values are loaded.
                for (int i = 0; i < holders1.Count; i++) {
                    var tab1 = Items[i] as TabItem;
                    var panel1 = proc.getMainElementOfTabItemAsPanel(tab1);
                    var pm = panel1.getInitialPanel(proc);
                    int col1 = Grid.GetColumn(panel1), row1 = Grid.GetRow(panel1);
                    Grid.SetRow(pm, row1);
                    Grid.SetColumn(pm, col1);
                    Grid g1 = panel1.Parent as Grid;
                    g1.Children.Remove(panel1);
                    g1.Children.Add(pm);
                    proc.createBarcodes(tab1);
                    var xmlDocElement = holders1[i].doc1.DocumentElement;
                    pm.Excluded = holders1[i].Exclu;
                    proc.setValuesToPanelWithStatesFull(pm, xmlDocElement);
                    // Waits until the dispatcher has handled pending higher-priority work, so the
                    // progress window can repaint during the loop.
                    Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => { }));
                    form1.setProgr((double)i / (double)holders1.Count);
                }
                // Another page may now be first or last, so the page rules are applied again.
                resetPages();
                proc.Nabivalka.setMody(true);
            } catch (Exception ex1) {
                engineLib.runEx(ex1);
            } finally {
                if (form1 != null) form1.Close();
            }
		}
		/// <summary>
		/// Only records the path; the file itself is not read until writing or printing.
		/// </summary>
		void btnLoadFilename_Click(object sender, RoutedEventArgs e) {
			OpenFileDialog dlg = new OpenFileDialog();
			string filter1 =  getFilter();
			dlg.Filter = filter1 + "|" + filter1;
			var res1 = dlg.ShowDialog();
			if (res1 == true) {
				tbFilenameImport.Text = dlg.FileName; 
				setSelectedFileInfo(true);
			}
		}
		void btnClearFilename_Click(object sender, RoutedEventArgs e) {
			if (engineLib.ask("Очистить?")) {
				tbFilenameImport.Text = "";
				setSelectedFileInfo(false);
			}
		}
		void setPropsToButton(Button b) {
			b.Width = 73;
			b.Margin = new System.Windows.Thickness(0, 2, 2, 2);
		}
		/// <summary>
		/// The sort button is added only when getXPathForSort is not null. The bottom grid holds
		/// the hint in row 0 and the path row in row 1.
		/// </summary>
		public override void afterTabsLoad(FormProcGeneric proc) {
			base.afterTabsLoad(proc);
			var btnZagru = new Button {Content = "Загрузить...", ToolTip = "Загрузить в приложение данные из внешнего файла"};
			btnZagru.Click += загрузитьПриложение_Click;
			toolBar1.Items.Add(btnZagru);
			var btnPrint1 = new Button { Content = "Печать...", ToolTip = "Печать только текущего приложения" };
			btnPrint1.Click += print_Click;
			toolBar1.Items.Add(btnPrint1);
			var xpath1 = getXPathForSort();
			if (xpath1 != null) {
				var btnSortPages1 = new Button { Content = "Сортировка...", ToolTip = "Сортировка вкладок по значению поля 'Порядковый номер'" };
				btnSortPages1.Click += sortByNumber_Click;
				toolBar1.Items.Add(btnSortPages1);
			}
			var g1 = new Grid();
			var row1 = new RowDefinition();
			g1.RowDefinitions.Add(row1);
			g1.RowDefinitions.Add(new RowDefinition());
			var tbHint1 = new TextBlock { Text = "Если Вы предварительно подготовили файл приложения в другой программе и проверка или изменение его данных не требуется, просто укажите путь к нему через кнопку 'Выбрать'" };
			tbHint1.TextWrapping = TextWrapping.Wrap;
			tbHint1.Margin = new System.Windows.Thickness(0, 2, 2, 2);
			tbHint1.Foreground = Brushes.Maroon;
			tbHint1.FontSize = 12;
			tbHint1.FontWeight = FontWeights.Bold;
			tbHint1.VerticalAlignment = VerticalAlignment.Center;
			var hintImage1 = PanelNabivalka.getImagePng("documentinfo");
			hintImage1.Width = 32; hintImage1.Height = 32;
			hintImage1.Margin = new Thickness(3);
			var dpHint1 = new DockPanel();
			dpHint1.Children.Add(hintImage1);
			dpHint1.Children.Add(tbHint1);
			g1.Children.Add(dpHint1);
			var dp2 = new DockPanel();
			Grid.SetRow(dp2, 1);
			var btnLoadFilename = new Button { Content = "Выбрать..." };
			setPropsToButton(btnLoadFilename);
			btnLoadFilename.Click += btnLoadFilename_Click;
			var btnClearFilename = new Button { Content = "Очистить" };
			setPropsToButton(btnClearFilename);
			btnClearFilename.Click += btnClearFilename_Click;
			// Created here, after the buttons, so it is added last to the DockPanel and fills the
			// remaining width.
			tbFilenameImport = new TextBox();
			tbFilenameImport.VerticalAlignment = VerticalAlignment.Center;
			tbFilenameImport.TextChanged += tbFilenameImport_TextChanged;
			dp2.Children.Add(btnLoadFilename);
			dp2.Children.Add(btnClearFilename);
			dp2.Children.Add(tbFilenameImport);
			g1.Children.Add(dp2);
			gridBottom.Children.Add(g1);
			resetPages();
		}
		/// <summary>
		/// Snapshot of one page taken during sorting: its order number, serialized content and
		/// exclusion flag.
		/// </summary>
		class PageHolder {
			public int Num { get; set; }
			public XmlDocument doc1 { get; set; }
			public bool Exclu { get; set; }
			public override string ToString() {
				return Num.ToString();
			}
		}
		void tbFilenameImport_TextChanged(object sender, TextChangedEventArgs e) {
			setSelectedFileInfo(tbFilenameImport.Text.Trim() != "");
		}
		/// <summary>
		/// An outer file excludes every page and disables the exclusion checkbox, the right stack
		/// and the toolbar; clearing the path re-includes every page.
		/// </summary>
		void setSelectedFileInfo(bool isOuterFile) {
			processPanels((p, i) => {
				p.Excluded = isOuterFile;
			});
			cbExclude.IsEnabled = !isOuterFile;
			stackRight.IsEnabled = !isOuterFile;
			toolBar1.IsEnabled = !isOuterFile;
		}
		/// <summary>
		/// The explicit call also covers the case where the text is unchanged and TextChanged does
		/// not fire.
		/// </summary>
		public void setFilenameImport(string p) {
			tbFilenameImport.Text = p;
			setSelectedFileInfo(!string.IsNullOrWhiteSpace(p));
		}
		/// <summary>
		/// Returns null when the name is acceptable, otherwise a message. The name needs ".xml",
		/// exactly seven underscore-separated segments, the section prefix in segments 0–1, and
		/// segments 2–4 equal to those of idFile. Example: with idFile
		/// "NO_NDS.10_C_D_E_&lt;guid&gt;", the name "NO_NDS.10_C_D_E_x_y.xml" passes.
		/// </summary>
		string isGoodImportFileName(string s, string idFile) {
			var name1 = Path.GetFileName(s);
			if (!name1.ToLower().EndsWith(".xml")) return "Имя файла должно заканчиваться на '.xml'";
			var segs1 = name1.Split('_');
			if (segs1.Length != 7) return string.Format("Имя файла должно состоять из 7 сегментов, разделенных символом подчеркивания (в выбранном файле {0} сегментов)", segs1.Length);
			string prefixRequired1 = getPrefix();
			var prefix1 = segs1[0] + "_" + segs1[1];
            if (prefix1 != prefixRequired1) return string.Format("Неправильный префикс имени файла ({0}). Должен быть: ({1})", prefix1, prefixRequired1);
			var sPure1 = idFile.Split('_');
			if (segs1[2] != sPure1[2]) return string.Format("Не совпадает первый код НО в имени файла ({0}). Должен быть: ({1})", segs1[2], sPure1[2]);
			if (segs1[3] != sPure1[3]) return string.Format("Не совпадает второй код НО в имени файла ({0}). Должен быть: ({1})", segs1[3], sPure1[3]);
			if (segs1[4] != sPure1[4]) return string.Format("Не совпадает пара ИНН+(КПП) в имени файла ({0}). Должен быть: ({1})", segs1[4], sPure1[4]);
			return null;
		}
		/// <summary>
		/// A blank path adds no error; a missing file adds one error and skips the name check.
		/// </summary>
		public void checkImportFilename(List<ErrorItem> a, string idFile) {
			if (string.IsNullOrWhiteSpace(tbFilenameImport.Text)) return;
			var pathFile1 = tbFilenameImport.Text.Trim();
			if (!File.Exists(pathFile1)) {
				ErrorItem.addError(a, this, "Не найден файл внешнего приложения: " + pathFile1);
				return;
			}
			var s = isGoodImportFileName(tbFilenameImport.Text, idFile);
			if (s != null) ErrorItem.addError(a, this, string.Format("Неправильное имя файла внешнего приложения: {0}. Примечание: изменить имя файла в текстовом поле приложения или в файловой системе недостаточно. В его внутренней XML-структуре необходимо будет также изменить соответствующие данные", s));
		}
		bool isHasImportingFile {
			get {
				return !string.IsNullOrWhiteSpace(tbFilenameImport.Text);
			}
		}
		/// <summary>
		/// While an import path is set, child panels keep whatever Excluded value they have and are
		/// not re-included.
		/// </summary>
		protected override void setExcludeToChildPanel(PanelMul p) {
			if (!isHasImportingFile) p.Excluded = false;
		}
		/// <summary>
		/// With an import path, the file is copied into dir under its own name, overwriting any
		/// existing copy. The copy is skipped when both paths match, compared case-insensitively.
		/// Otherwise a new idFile.xml is written from the pages.
		/// </summary>
		public string writeAsFile(string dir, FormProcGeneric proc) {
			if (!string.IsNullOrWhiteSpace(tbFilenameImport.Text)) {
                var pathText1 = tbFilenameImport.Text;
				var file1 = Path.GetFileName(pathText1);
                var pathTarget1 = Path.Combine(dir, file1);
				if (!File.Exists(pathText1)) {
					return null;
				}
				engineLib.log("копируем файл приложения НДС...");
                engineLib.log("из: " + pathText1);
                engineLib.log("в : " + pathTarget1);
                var identical1 = tbFilenameImport.Text.Trim().ToLower() == pathTarget1.Trim().ToLower();
                if (!identical1) {
                    engineLib.log("разные файлы");
                    File.Copy(tbFilenameImport.Text, pathTarget1, true);
                } else engineLib.log("одинаковые файлы");
				return pathTarget1;
			}
			var full_ = Path.Combine(dir, idFile + ".xml");
			// Always overwrites any file of the same name. The stream is closed even when writing
			// fails.
			using var targetStream1 = new FileStream(full_, FileMode.Create);
			using var w = new XmlTextWriter(targetStream1, proc.getEncoding());
			w.Formatting = Formatting.Indented;
			w.Indentation = 5;
			w.IndentChar = ' ';
			w.WriteStartDocument();
			w.WriteStartElement("Файл");
			w.WriteAttributeString("ИдФайл", idFile);
			// proc must be a generic_nbo, because both version attributes come from it.
			w.WriteAttributeString("ВерсФорм", (proc as generic_nbo).getVersForm1());
			w.WriteAttributeString("ВерсПрог", (proc as generic_nbo).getVersProg());
			w.WriteStartElement("Документ");
			w.WriteAttributeString("НомКорр", proc.FormInfo.Corr.ToString());
			w.WriteAttributeString("Индекс", getIndex());
			string onlyIfCorr1 = getPrizSvedAtribName();
			var onlyIfCorrValue1 = PanelFirstIncluded.findTextBoxValueTrimmed(onlyIfCorr1);
			// The sign attribute is written only for a correction (Corr > 0) and only when the
			// first included page has a non-blank value.
			if (!string.IsNullOrWhiteSpace(onlyIfCorrValue1) && proc.FormInfo.Corr > 0) w.WriteAttributeString(onlyIfCorr1, onlyIfCorrValue1);
			// For a correction with sign "1", Документ keeps only its attributes and no page data
			// is written.
			if (proc.FormInfo.Corr > 0 && onlyIfCorrValue1 == "1") {
				//используем сведения из предыдущего файла с тем же ИНН/КПП/отчетам и периодом
			} else {
				// When the section has a union tag, every page is written inside that element, and
				// its first-page and last-page attributes are written on it.
				if (IsHasUnion) {
					w.WriteStartElement(Union);
					writeUnionAtribs(w, proc);
				}
				write(w, proc, proc.getStringBuilder());
				if (IsHasUnion) w.WriteEndElement();
			}
			w.WriteEndElement();
			w.WriteEndElement();
			w.WriteEndDocument();
			w.Flush(); w.Close();
			return full_;
		}
		/// <summary>
		/// Skips excluded pages, unless this is a database save, and skips pages whose Ref is
		/// non-blank.
		/// </summary>
		public override void write(XmlTextWriter w, FormProcGeneric proc, StringBuilder sb) {
			foreach (TabItem tab in Items) {
				var p1 = getPanelFromTab(tab);
				if (p1.Excluded && !proc.IsDatabaseSaveLoad) continue;
				if (!string.IsNullOrWhiteSpace(p1.Ref)) continue;
				if (!proc.IsDatabaseSaveLoad) {
					p1.clearExtraAtribs();
					// The IdsFirst and IdsLast fields are passed to setAtribsToPass;
					// writeUnionAtribs writes them on the union element.
					if (IdsFirst != null) p1.setAtribsToPass(IdsFirst);
					if (IdsLast != null) p1.setAtribsToPass(IdsLast);
				}
				var wasDatabaseSaveLoad = proc.IsDatabaseSaveLoad;
				// Printing writes each page with IsDatabaseSaveLoad on; the finally block restores
				// the previous value even when procTags throws.
				if (proc.IsPrint) proc.IsDatabaseSaveLoad = true;
				try {
					p1.procTags(w, proc, sb, "");
				} finally {
					proc.IsDatabaseSaveLoad = wasDatabaseSaveLoad;
				}
			}
		}
		public string TagnameInMainFile {
			get {
				return IsHasUnion ? Union : PanelFirst.TagName;
			}
		}
		/// <summary>
		/// Uses the same file name that writeAsFile produces: idFile + ".xml", or the name of the
		/// imported file. Example: the path "C:\a\NO_NDS.10_x.xml" gives "NO_NDS.10_x.xml".
		/// </summary>
		public void writeTagToMainFile(XmlTextWriter w) {
            string fullTag1 = TagnameInMainFile;
			w.WriteStartElement(fullTag1);
			string file1;
            if (string.IsNullOrWhiteSpace(tbFilenameImport.Text))
                file1 = idFile + ".xml";
            else file1 = Path.GetFileName(tbFilenameImport.Text.Trim());
            w.WriteAttributeString(getAtribName(), file1);
			w.WriteEndElement();
		}
		/// <summary>
		/// Adding or copying a page changes which page is first or last, so the field rules are
		/// reapplied.
		/// </summary>
		protected override TabItem addOrCopyPage(bool isCopy) {
			var newTab = base.addOrCopyPage(isCopy);
			resetPages();
			return newTab;
		}
        protected override bool delete() {
			var c = base.delete();
			resetPages();
			return c;
		}
		protected override void exclude1() {
			base.exclude1();
			resetPages();
		}
		/// <summary>
		/// Null means no first-page or last-page rule.
		/// </summary>
		protected virtual string[] IdsFirst {  get { return null; } }
		protected virtual string[] IdsLast {  get { return null; } }
		/// <summary>
		/// Example with three included pages: IdsFirst fields become hard on pages 1 and 2, and
		/// IdsLast fields become hard on pages 0 and 1.
		/// </summary>
		public void resetPages() {
			applyPageRule(IdsFirst, (i, c) => i != 0);
			applyPageRule(IdsLast, (i, c) => i != c - 1);
			
		}
		void applyPageRule(string[] ids, Func<int, int, bool> isHard) {
			if (ids != null) foreach (var id1 in ids) {
					var pages1 = getPanels();
					// Positions count only included pages, and excluded pages are left untouched.
					var vps1 = pages1.Where(p => !p.Excluded).ToList();
					for (int i = 0; i < vps1.Count; i++) {
						bool hard = isHard(i, vps1.Count);
						setAC(vps1[i], hard, id1);
					}
				}
		}
        /// <summary>
        /// Throws when a page lacks the field. In the soft branch, a field that is currently AC
        /// must be a TextBox1.
        /// </summary>
        void setAC(PanelMul p, bool hard, string id) {
			var a1 = p.findAtribByTagName(id);
			if (a1 == null) {
				throw new Exception("Не найдено поле по тагнейму " + id);
			}
			a1.Pass = false;
			var panelNbo1 = PanelNabivalka.getPanelAsParent(p);
			// Sign fields are treated as hard on every page when the form is not a correction
			// (Corr == 0).
			if (hard || (a1.TagName != null && a1.TagName.StartsWith(PRIZN_SVED) && proc.FormInfo.Corr == 0)) {
				a1.CanAC = false; a1.AC = true;
				a1.setText("");
				a1.Pass = true;
				// Hard fields are cleared, locked to AC and given the false condition "1>1",
				// whereas soft fields get "1==1".
				a1.CondiReq = "1>1";
			} else {
				// A field that is already AC may be switched off again by the user, through a
				// context menu.
				if (a1.AC) {
					a1.CanAC = true;
					(a1 as TextBox1).createContextMenu();
				}
				// Sign fields are never AC, and they get the "1==1" condition only for a
				// correction.
				if (a1.TagName != null && a1.TagName.StartsWith(PRIZN_SVED)) {
					a1.CanAC = false; a1.AC = false;
					if (proc.FormInfo.Corr > 0) (a1 as ICheckAttrib).CondiReq = "1==1";
				} else (a1 as ICheckAttrib).CondiReq = "1==1";
			}
		}
		/// <summary>
		/// Reads the attributes of the main-file element named by TagnameInMainFile back into the
		/// first and last pages, then reapplies the page rules.
		/// </summary>
		public override void afterXmlLoad(XmlNode nMain, FormProcGeneric proc) {
			base.afterXmlLoad(nMain, proc);
			string xpathIn1 = TagnameInMainFile;
			XmlNode nIn1 = nMain.SelectSingleNode(xpathIn1);
            if (nIn1 != null) {
				loadSpecialAtribs(IdsFirst, PanelFirst, nIn1);
                loadSpecialAtribs(IdsLast, PanelLast, nIn1);
            }
			resetPages();
		}
		void loadSpecialAtribs(string[] sarr1, PanelMul panelMul1, XmlNode n) {
			if (sarr1 != null) foreach (string id1 in sarr1) {
					var xa = n.Attributes[id1];
					if (xa != null) {
						// Each listed field must be a TextBox1; AC fields keep their computed
						// value instead of the stored one.
						var tb = (TextBox1)panelMul1.findAtribByTagName(id1);
                        proc.setAcIfNeeded(tb, n);
						if (!tb.AC) tb.setText(xa.Value);
					}
				}
		}
		/// <summary>
		/// The file is loaded only after confirmation. All tabs but the first are removed, and the
		/// first tab's panel, assumed to be the second child of its grid, is replaced by a fresh
		/// initial panel.
		/// </summary>
		void загрузитьПриложение_Click(object sender, RoutedEventArgs e) {
			OpenFileDialog dlg = new OpenFileDialog();
			string filter1 =  getFilter();
			dlg.Filter = filter1 + "|" + filter1;
			var res1 = dlg.ShowDialog();
			if (res1 == true) {
				if (!engineLib.ask("Хотите заменить все вкладки раздела данными из внешнего файла?")) return;
				// The file is parsed before the tabs are cleared, so a file that cannot be read
				// leaves the pages as they were.
				try { new XmlDocument().Load(dlg.FileName); } catch (Exception ex1) { engineLib.runEx(ex1); return; }
				// Tab 0 stays so that its grid can take the fresh panel.
				while (Items.Count > 1) {
					Items.RemoveAt(Items.Count - 1);
				}
				var panel_initial = PanelFirst.getInitialPanel(proc);
				var grid1 = (((Items[0] as TabItem).Content as ScrollViewer).Content as Grid);
				grid1.Children.RemoveAt(1);
				Grid.SetRow(panel_initial , 1);
				grid1.Children.Add(panel_initial);
				proc.setHandlers(panel_initial);
				proc.createBarcodes (panel_initial);
				loadOuterDoc(dlg.FileName);
			}
		}
		/// <summary>
		/// Virtual, so a subclass can read the document from a different node.
		/// </summary>
		protected virtual void loadOuterDocPure(XmlDocument doc1) {
			var n2 = doc1.SelectSingleNode("Файл/Документ");
			proc.xmlLoadInnerTab(this, n2);
		}
		/// <summary>
		/// Fills the pages, reapplies the rules and finally re-includes the section. Throws when
		/// the file cannot be loaded.
		/// </summary>
		public void loadOuterDoc(string full) {
			XmlDocument doc1 = new XmlDocument();
			doc1.Load(full);
			loadOuterDocPure(doc1);
			resetPages();
			// The sign attribute is copied into the first included page only for a correction.
			if (proc.FormInfo.Corr > 0) {
				var n1 = doc1.SelectSingleNode("Файл/Документ");
				string onlyIfCorr1 = getPrizSvedAtribName();
				var xa1 = n1.Attributes[onlyIfCorr1];
				if (xa1 != null) {
					PanelFirstIncluded.setValueToTextBoxByTagName(onlyIfCorr1, xa1.Value);
				}
			}
			Excluded = false;
		}
		/// <summary>
		/// Makes the sign field not required on every included page.
		/// </summary>
		public void turnOffLine001() {
			processPanels((p, i) => {
				if (!p.Excluded) {
					var a2 = getPrizSvedAtribName();
					var tbPrizn1 = p.findTextBoxById(a2);
					tbPrizn1.Required = false;
				}
			});
		}
		/// <summary>
		/// Example: "NO_NDS.11" gives "ПризнСвед11", which matches the IdsFirst value of the
		/// subclasses.
		/// </summary>
		public string getPrizSvedAtribName() {
			string s = getPrefix();
			s = PRIZN_SVED + s.Remove(0, "NO_NDS.".Length);
			return s;
		}
    }
}
