/*
 * Extends a hierarchical form whose ROW sections each describe one person. It adds a legend above
 * the editor, a toolbar button that imports one ROW from an XML response file, colour hints for
 * the fields a chosen DOC_TYPE needs, surname-and-initials tree labels, address filling from an
 * online lookup and a passport number check. The "import" reference lines feed both the highlight
 * link and the importer; the "doc_type" plus code lines feed paint_fields. The legend and import
 * button are built once, then shown or enabled only while a ROW is current, and tree labels are
 * rebuilt after each add, copy, load, calculation and visualisation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;
using WpfFormsLib;
using WpfFormsLib.forms;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.classes.fake.boxes;
using System.Windows.Media;
using Microsoft.Win32;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.classes.nabivalka.abn;
using System.Windows.Documents;
using System.Windows.Shapes;

namespace WpfFormsRes.forms.fss
{
    public class fss_reestr_ln_2020 : proc2018_hierar
    {
        /// <summary>
        /// Border colours: red marks a field as required for the current DOC_TYPE, orange as
        /// possibly required; the legend swatches reuse the same brushes so they match.
        /// </summary>
        Brush brRed = Brushes.Red;
        Brush brOrange = Brushes.Orange;
        /// <summary>
        /// Built in addToCenterDock; afterVisualize shows it only while a ROW section is current,
        /// and Hidden rather than Collapsed keeps its space in the dock.
        /// </summary>
        StackPanel stackUpInfo;

        /// <summary>
        /// Shown by import_ln when any step throws, while the full exception text goes to the log.
        /// </summary>
        private const string ERR_DATA = "Ошибка загрузки данных";

        /// <summary>
        /// Builds the legend: a link that runs hl_Click, then a red and an orange swatch line, all
        /// docked at the top of the centre area and hidden until a ROW is shown.
        /// </summary>
        protected override void addToCenterDock(DockPanel docCenter)
        {
            base.addToCenterDock(docCenter);
            TextBlock tbHighlight = new TextBlock() { Margin=new Thickness(3) };
            Hyperlink hLink = new Hyperlink(new Run("Подсветить поля, которые можно импортировать из ЭЛН"));
            hLink.Click += hl_Click;
            tbHighlight.Inlines.Add(hLink);
            stackUpInfo = new StackPanel();
            stackUpInfo.Children.Add(tbHighlight);
            FrameworkElement sRed = getTextWithColor(brRed, "Красными рамками подсвечены поля, обязательные для текущего значения вида пособия");
            FrameworkElement sOrange = getTextWithColor(brOrange, "Оранжевыми рамками подсвечены поля, которые могут быть обязательными в зависимости от других полей");
            stackUpInfo.Children.Add(sRed);
            stackUpInfo.Children.Add(sOrange);
            stackUpInfo.Visibility = Visibility.Hidden;
            DockPanel.SetDock(stackUpInfo, Dock.Top);
            docCenter.Children.Add(stackUpInfo);
        }
        /// <summary>
        /// Makes one legend line: a 10 by 10 swatch filled with the brush and outlined in gray,
        /// docked left, with the text taking the rest of the row.
        /// </summary>
        FrameworkElement getTextWithColor(Brush br, string s)
        {
            DockPanel d = new DockPanel();
            Rectangle r = new Rectangle();
            r.Stroke = Brushes.Gray;
            r.Fill = br;
            r.Width = 10;
            r.Height = 10;
            DockPanel.SetDock(r, Dock.Left);

            TextBlock t = new TextBlock() { Text = s, Margin = new Thickness(3,0,0,0) };
            d.Children.Add(r);
            d.Children.Add(t);
            d.Margin = new Thickness(3);
            return d;
        }
        /// <summary>
        /// Gives a light blue background to every control whose tag the import can fill, so the
        /// user sees what import_ln would overwrite.
        /// </summary>
        void hl_Click(object sender, RoutedEventArgs e)
        {
            string[] arr = getRefLines("import");
            PanelMul pm;
            
            // Everything from the first ';' on is dropped, since that suffix carries an option for
            // import_ln and is not part of the tag name.
            for (int i=0; i<arr.Length; i++)
            {
                if(arr[i].Contains(";"))
                {
                    int i_ = arr[i].IndexOf(";");
                    arr[i] = arr[i].Substring(0,i_);
                }
            }
            // The tag is the text after the last '-': a line "a:x - FIELD;b" becomes "a:x - FIELD"
            // above and "FIELD" here.
            var lst = arr.Select(a => a.Split(new char[] { '-' }).Last().Trim()).ToList();
            // The two server name fields are filled by writeFio rather than through the import
            // lines, so they are added by hand.
            lst.Add("SERV1_FIO");
            lst.Add("SERV2_FIO");


            pm = getCurrentPanelMul();
            
            // Attributes that are not a Control are skipped, as only a Control has a Background to
            // paint.
            pm.processAllAtribs((ea) =>
            {
                if (ea is Control && lst.Contains(ea.TagName))
                {
                    (ea as Control).Background = Brushes.LightBlue;
                }
            });

                    
        }

        protected override void afterRefPressed(TextBox1 t, Button btn, string valNew, string valOld, string[] sarr)
        {
            // Picking a non-blank DOC_TYPE repaints the borders for that type and skips the base
            // handling; any other reference, or a blank type, goes to the base class.
            if (t.RefText == "DOC_TYPE" && !String.IsNullOrWhiteSpace(valNew))
            {
                paint_fields(valNew);

            }
            else
                base.afterRefPressed(t, btn, valNew, valOld, sarr);
        }
        /// <summary>
        /// Resets every control border to 1 pixel black, then reads the "doc_type" plus code lines
        /// and colours each still-empty field that is required or listed: red when required or
        /// listed plainly, orange when listed with the "|u" suffix.
        /// </summary>
        void paint_fields(string s)
        {
            // For code "1" this reads the "doc_type1" lines; a null result means there is no list,
            // so only the black reset below is applied.
            string[] ss = getRefLines("doc_type" + s);

            PanelMul pm = getCurrentPanelMul();
            pm.processAllAtribs((ea) =>
            {
                if (ea is Control)
                {
                    (ea as Control).BorderThickness = new Thickness(1);
                    (ea as Control).BorderBrush = Brushes.Black;
                }
            });

            if (ss != null)
            {
                // Lines that start with // after trimming are comments in the list and are dropped
                // before parsing.
                var CheckedFields = ss
                    .Where(x => !x.Trim().StartsWith("//"))
                    .Select(x => x.Trim())
                    .ToList();

                Dictionary<string, bool> map = new Dictionary<string, bool>();
                foreach (string ck in CheckedFields)
                {
                    // A "|u" suffix marks a field as only conditionally required: "X|u" is stored
                    // as key "X" with false. Add throws on a repeated name, so each field may
                    // appear once.
                    if (ck.EndsWith("|u"))
                    {
                        map.Add(ck.Substring(0, ck.Length - 2), false);
                    }
                    else
                        map.Add(ck, true);
                }


                pm.processAllAtribs((ea) =>
                {
                    // Filled fields keep the black border from the reset, so only empty ones get a
                    // colour.
                    if (ea is Control && ea.IsEmpty)
                    {
                        if (ea.Required || map.ContainsKey(ea.TagName))
                        {
                            Brush br = brOrange;
                            // The field's own Required flag wins over the list, so a required
                            // field is red even when the list marks it with "|u".
                            if (ea.Required)
                                br = brRed;
                            else
                            {
                                br = map[ea.TagName] ? brRed : brOrange;
                            }
                            (ea as Control).BorderThickness = new Thickness(1);
                            (ea as Control).BorderBrush = br;
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Imports one ROW from an XML response file after the user confirms, mapping XPath
        /// expressions from the "import" reference lines onto form fields, then writes the two
        /// server names. Any exception, including a malformed file or reference line, is logged and
        /// reported with ERR_DATA instead of propagating.
        /// </summary>
        void import_ln()
        {
            try
            {
                if (!engineLib.ask("Импорт данных из файла ЭЛН может заменить данные в некоторых уже заполненных полях. Продолжить?"))
                {
                    return;
                }
                // Each line reads "xpath - FIELD" with an optional ';' suffix on the field; the
                // first line for a given xpath wins, and a line with no '-' throws and lands in
                // the catch.
                string[] arr = getRefLines("import");
                Dictionary<string, string> dic = new Dictionary<string, string>();
                foreach (string s in arr)
                {
                    string[] sa = s.Split(new char[] { '-' });
                    string s1 = sa[0].Trim();
                    if (!dic.ContainsKey(s1))
                        dic.Add(s1, sa[1].Trim());
                }
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = "GETLNINS_*.xml|GETLNINS_*.xml";
                ofd.Filter = "*.xml|*.xml";

                if (ofd.ShowDialog() == true)
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver the document loads without fetching external DTDs or
                    // entities.
                    doc.XmlResolver = null;
                    doc.Load(ofd.FileName);
                    
                    // Prefixes the import XPaths may use; SOAP-ENV and soap are bound to the same
                    // envelope namespace, so either spelling matches.
                    XmlNamespaceManager nsm = new XmlNamespaceManager(doc.NameTable);
                    nsm.AddNamespace("SOAP-ENV", "http://schemas.xmlsoap.org/soap/envelope/");
                    nsm.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
                    nsm.AddNamespace("a", "http://www.fss.ru/integration/types/eln/ins/v01");
                    nsm.AddNamespace("ns2", "http://www.fss.ru/integration/types/eln/v01");
                    
                    PanelMul pm = getCurrentPanelMul();
                    // Only the first responseRow in the file is imported, and every XPath below is
                    // evaluated relative to it.
                    XmlNodeList list = doc.GetElementsByTagName("responseRow");
                    if (list.Count == 0)
                    {
                        engineLib.tell("Ошибка загрузки данных: не найден узел responseRow");
                        return;
                    }

                    XmlNode root = list[0];
                    
                    foreach (var kv in dic)
                    {
                        XmlNode n2 = root.SelectSingleNode(kv.Key, nsm);
                        if (n2 != null)
                        {
                            string field = kv.Value;
                            string fval = n2.InnerText;
                            // A ';' suffix marks a flag field: the part before it is the tag name,
                            // and text "true" or "false" becomes "1" or "0", while other text
                            // passes unchanged. Without the suffix "true" is written as it stands.
                            if (field.Contains(";"))
                            {
                                string[] sarr = field.Split(new char[] { ';' });
                                field = sarr[0];
                                if (n2.InnerText == "true" || n2.InnerText=="false")
                                {
                                    fval = fval == "true" ? "1" : "0";
                                }
                            }
                            // XPaths that match nothing are skipped, so those fields keep their
                            // current values.
                            pm.setValueToAnyAtribByTagName(field, fval);
                        }
                    }
                    // servFullData[1] and [2] are the first and second server entries; a missing
                    // entry leaves its name field untouched.
                    XmlNode n21 = root.SelectSingleNode("a:servData/a:servFullData[1]", nsm);
                    if (n21 != null)
                    {
                        writeFio(n21, "SERV1_FIO", pm, nsm);
                    }
                    XmlNode n22 = root.SelectSingleNode("a:servData/a:servFullData[2]", nsm);
                    if (n22 != null)
                    {
                        writeFio(n22, "SERV2_FIO", pm, nsm);
                    }

                }
            }
            catch (Exception ex)
            {
                engineLib.log(ex.ToString());
                engineLib.tell(ERR_DATA);
            }
        }
        /// <summary>
        /// Joins surname, name and patronymic with single spaces, skipping missing nodes, and
        /// writes the trimmed result: surname "X" and name "Y" with no patronymic give "X Y". With
        /// all three missing an empty string is written.
        /// </summary>
        void writeFio(XmlNode srv, string field, PanelMul pm, XmlNamespaceManager nsm)
        {
            XmlNode nSurname = srv.SelectSingleNode("ns2:surname", nsm);
            XmlNode nName = srv.SelectSingleNode("ns2:name", nsm);
            XmlNode nPatronymic = srv.SelectSingleNode("ns2:patronymic", nsm);
            string fio = "";
            if (nSurname != null) fio += nSurname.InnerText.Trim() + " ";
            if (nName != null) fio += nName.InnerText.Trim() + " ";
            if (nPatronymic != null) fio += nPatronymic.InnerText.Trim();
            pm.setValueToAnyAtribByTagName(field, fio.Trim());
        }
        /// <summary>
        /// The import button exists only after setNabivalka, hence the null check; it is enabled
        /// just for ROW sections, since one import fills one ROW.
        /// </summary>
        protected override PanelMul visualize1(PanelLight current)
        {
            PanelMul pm = base.visualize1(current);
            if (btn_import_ln != null)
            {
                btn_import_ln.IsEnabled = current.TagName == "ROW";
            }
            return pm;
        }
        /// <summary>
        /// When a ROW is shown, its stored DOC_TYPE repaints the borders just as picking it from
        /// the reference does, and the legend becomes visible; any other section hides the legend.
        /// </summary>
        protected override void afterVisualize(PanelLight current)
        {
            base.afterVisualize(current);

            if (current.TagName == "ROW")
            {
                string dt = current.getAtribValueByTagname("DOC_TYPE");
                if (!string.IsNullOrWhiteSpace(dt))
                {
                    paint_fields(dt);
                }
            }

            if (current.TagName == "ROW")
            {
                stackUpInfo.Visibility = Visibility.Visible;
            }
            else
            {
                stackUpInfo.Visibility = Visibility.Hidden;
            }

            // Labels are rebuilt on every visualisation so they follow edits to the name fields.
            refreshNamesOnVkladkas();
        }
        /// <summary>
        /// Created in setNabivalka and null before that, which visualize1 guards against.
        /// </summary>
        Button btn_import_ln = null;
        /// <summary>
        /// Adds the import button to the left toolbar at index 8, which needs at least eight items
        /// already there. It starts disabled until visualize1 shows a ROW, and is kept out of the
        /// tab order.
        /// </summary>
        public override void setNabivalka(PanelNabivalka n)
        {
            base.setNabivalka(n);
            ToolBar tbar = nabi.getToolbarLeft();
            btn_import_ln = getButtonForNabivalka("edit_add.png", "импорт\r\nиз файла\r\nс ЭЛН...");
            btn_import_ln.IsEnabled = false;
            btn_import_ln.Click += (se,eve) => { import_ln(); } ;
            btn_import_ln.IsTabStop = false;
            tbar.Items.Insert(8, btn_import_ln);
        }
        /// <summary>
        /// Adding or copying a section changes the tree, so labels are rebuilt after the base call.
        /// </summary>
        public override void razdelAdd()
        {
            base.razdelAdd();
            refreshNamesOnVkladkas();
        }
        public override void razdelCopy()
        {
            base.razdelCopy();
            refreshNamesOnVkladkas();
        }

        /// <summary>
        /// Sets each tree item's label from index 1 on to the surname and initials of its section,
        /// or "[неизвестный]" when no part of the name is filled. Each item must be a TreeViewItem
        /// whose Header is a PanelTreeViewItem.
        /// </summary>
        void refreshNamesOnVkladkas()
        {
            for (int i = 1; i < tree1.Items.Count; i++)//внутри корня
            {
                TreeViewItem tvi = tree1.Items[i] as TreeViewItem;
                PanelTreeViewItem ptvi = tvi.Header as PanelTreeViewItem;
                PanelLight light = ptvi.Hierar.Light;
                SpravkaInfo spi = getSpravkaInfo(light);
                bool has;
                string fio = getFioForTitul(spi.Fam, spi.Ima, spi.Otch, out has);
                if (!has)
                {
                    fio = "[неизвестный]";
                }
                ptvi.setDisplay(fio); 
            }
        }
        class AdrInfo
        {
            public string kodReg_a1;
            public string rajon_a2;
            public string gorod_a3;
        }
        /// <summary>
        /// Name parts read from the SURNAME, NAME and PATRONIMIC attributes of one section.
        /// </summary>
        struct SpravkaInfo
        {
            public string Fam;
            public string Ima;
            public string Otch;
        }
        SpravkaInfo getSpravkaInfo(PanelLight light)
        {
            return new SpravkaInfo() {
                Fam=light.getAtribValueByTagname("SURNAME"),
                Ima=light.getAtribValueByTagname("NAME"),
                Otch=light.getAtribValueByTagname("PATRONIMIC")
            };
        }
        /// <summary>
        /// Builds surname plus initials: "X", "Yan", "Zed" give "X Y. Z.". A blank surname with a
        /// name still gives "Y." after the trim; only when all three are blank is has set false and
        /// "[]" returned.
        /// </summary>
        string getFioForTitul(string Fam, string Ima, string Otch, out bool has)
        {
            has = true;
            string fio = Fam;
            if (!String.IsNullOrWhiteSpace(Ima))
            {
                fio += " " + Ima.Substring(0, 1) + ".";
            }
            if (!String.IsNullOrWhiteSpace(Otch))
            {
                fio += " " + Otch.Substring(0, 1) + ".";
            }
            if (String.IsNullOrWhiteSpace(fio))
            {
                fio = "[]";
                Fam = fio;
                has = false;
            }
            return fio.Trim();
        }

        /// <summary>
        /// Labels are rebuilt after calculation and after loading, as both can change the name
        /// fields.
        /// </summary>
        public override List<PanelError> calc()
        {
            var list = base.calc();
            refreshNamesOnVkladkas();
            return list;
        }

        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            base.xmlLoadFromDoc(doc);
            refreshNamesOnVkladkas();
        }


        /// <summary>
        /// Clears the first address block: every field fias1 writes, including ADDR_GUID.
        /// </summary>
        public void fias1clear()
        {
            PanelMul pm = getCurrentPanelMul();
            pm.setValueToTextBoxByTagName("ADDR_A1", "");
            pm.setValueToTextBoxByTagName("ADDR_A3", "");
            pm.setValueToTextBoxByTagName("POST_INDEX", "");
            pm.setValueToTextBoxByTagName("ADDR_HOUSE", "");
            pm.setValueToTextBoxByTagName("ADDR_A5", "");
            pm.setValueToTextBoxByTagName("ADDR_BUILDING", "");
            pm.setValueToTextBoxByTagName("ADDR_FLAT", "");
            pm.setValueToTextBoxByTagName("ADDR_GUID", "");

            List<string> list = "ADDR_A2,ADDR_A4,ADDR_PLAN".Split(',').ToList();
            list.ForEach(s =>
            {
                pm.setValueToTextBoxByTagName(s, "");
            });
        }
        /// <summary>
        /// Same as fias1clear for the second address block, whose tags use the ADDR2_ prefix and
        /// POST_INDEX2.
        /// </summary>
        public void fias2clear()
        {
            PanelMul pm = getCurrentPanelMul();
            pm.setValueToTextBoxByTagName("ADDR2_A1", "");
            pm.setValueToTextBoxByTagName("ADDR2_A3", "");
            pm.setValueToTextBoxByTagName("POST_INDEX2", "");
            pm.setValueToTextBoxByTagName("ADDR2_HOUSE", "");
            pm.setValueToTextBoxByTagName("ADDR2_A5", "");
            pm.setValueToTextBoxByTagName("ADDR2_BUILDING", "");
            pm.setValueToTextBoxByTagName("ADDR2_FLAT", "");
            pm.setValueToTextBoxByTagName("ADDR2_GUID", "");
            List<string> list = "ADDR2_A2,ADDR2_A4,ADDR2_PLAN".Split(',').ToList();
            list.ForEach(s =>
            {
                pm.setValueToTextBoxByTagName(s, "");
            });
        }
        /// <summary>
        /// Opens the address lookup with an empty AddrItem and copies the chosen address into the
        /// first block; a null result leaves the form as it was.
        /// </summary>
        public void fias1()
        {
            AddrItem ai = new AddrItem();
            AddrItem ai2 = WinFiasOnline.getAdrViaFias(null, ai);
            if (ai2 == null)
                return;
            PanelMul pm = getCurrentPanelMul();
            pm.setValueToTextBoxByTagName("ADDR_A1", ai2.KodReg);
            pm.setValueToTextBoxByTagName("ADDR_A3", ai2.City);
            pm.setValueToTextBoxByTagName("POST_INDEX", ai2.Index);
            pm.setValueToTextBoxByTagName("ADDR_HOUSE", ai2.Home);
            pm.setValueToTextBoxByTagName("ADDR_A5", ai2.Street);
            pm.setValueToTextBoxByTagName("ADDR_BUILDING", ai2.Korpus);
            pm.setValueToTextBoxByTagName("ADDR_FLAT", ai2.Flat);

            pm.setValueToTextBoxByTagName("ADDR_A2", ai2.District);
            pm.setValueToTextBoxByTagName("ADDR_A4", ai2.NaselPunkt);
            pm.setValueToTextBoxByTagName("ADDR_PLAN", ai2.PlaniStru);
            // When the lookup returns a blank GUID, ADDR_GUID keeps its current value.
            string guid = ai2.getGuid();
            if (!String.IsNullOrWhiteSpace(guid))
            {
                pm.setValueToTextBoxByTagName("ADDR_GUID", guid);
            }
        }
        /// <summary>
        /// Mirror of fias1 for the second address block, writing the ADDR2_ tags and POST_INDEX2.
        /// </summary>
        public void fias2()
        {
            AddrItem ai = new AddrItem();
            AddrItem ai2 = WinFiasOnline.getAdrViaFias(null, ai);
            if (ai2 == null)
                return;
            PanelMul pm = getCurrentPanelMul();
            pm.setValueToTextBoxByTagName("ADDR2_A1", ai2.KodReg);
            pm.setValueToTextBoxByTagName("ADDR2_A3", ai2.City);
            pm.setValueToTextBoxByTagName("POST_INDEX2", ai2.Index);
            pm.setValueToTextBoxByTagName("ADDR2_HOUSE", ai2.Home);
            pm.setValueToTextBoxByTagName("ADDR2_A5", ai2.Street);
            pm.setValueToTextBoxByTagName("ADDR2_BUILDING", ai2.Korpus);
            pm.setValueToTextBoxByTagName("ADDR2_FLAT", ai2.Flat);

            pm.setValueToTextBoxByTagName("ADDR2_A2", ai2.District);
            pm.setValueToTextBoxByTagName("ADDR2_A4", ai2.NaselPunkt);
            pm.setValueToTextBoxByTagName("ADDR2_PLAN", ai2.PlaniStru);
            string guid = ai2.getGuid();
            if (!String.IsNullOrWhiteSpace(guid))
            {
                pm.setValueToTextBoxByTagName("ADDR2_GUID", guid);
            }
        }
        /// <summary>
        /// Runs the base checks, then the passport number format check on every ROW section.
        /// </summary>
        protected override void controlManual(List<PanelError> res)
        {
            base.controlManual(res);
            List<PanelLight> lights_row = getRazdelsByAbsoluteTag("ROW");
            foreach (PanelLight row in lights_row)
            {
                check_ser_nom(row, res);
            }
            
            PanelLight rowset=getRazdelByAbsoluteTag("ROWSET");

        }
        /// <summary>
        /// Applies only when ID_TYPE is "21" and ID_NO is filled; an empty ID_NO is not reported
        /// here, and each row gets the error at most once.
        /// </summary>
        void check_ser_nom(PanelLight row, List<PanelError> res)
        {
            //Если [Вид удостоверения личности]=21, то для поля [Серия и номер документа] обязательна маска ввода: «SS SS NNNNNN».
            //Где: «SS SS» – серия, «NNNNNN» – номер Паспорта Гражданина РФ; «S» и «N» - цифровые символы ([0-9]);	пробел между 2-ми и 3-м цифровыми символами и пробел между 4-м и 5-м цифровыми символами – обязателен;	пробелы в других позициях не допустимы.//;
            PanelAtrib aIdType = row.getAtribByTagname("ID_TYPE");
            if (aIdType.IsEmpty || aIdType.Value != "21")
                return;
            PanelAtrib aIdNo = row.getAtribByTagname("ID_NO");
            
            if (aIdNo.IsNotEmpty)
            {
                string err="Если [Вид удостоверения личности]=21, то для поля [Серия и номер документа] обязательна маска ввода:«SS SS NNNNNN».Где:«SS SS» –серия, «NNNNNN» –номер Паспорта Гражданина РФ;«S» и «N» -цифровые символы([0-9]); пробел между 2-ми 3-м, а также между 4-м и 5-мцифровыми символами–обязателен;пробелы в других позициях не допустимы.";
                string s=aIdNo.Value;
                // Twelve characters are ten digits plus the two mandatory spaces, so any other
                // length fails at once; "45 01 123456" passes every test below.
                bool b1=s.Length==12;
                if (!b1)
                {
                    addErrorHierarObjects(res, row, aIdNo, err);
                    return;
                }
                // Spaces must sit at positions 2 and 5; after removing all spaces, exactly 10
                // characters must remain and all be digits, so a space anywhere else fails.
                bool b2= s.Substring(2, 1) == " " && s.Substring(5, 1) == " ";
                string ss=s.Replace(" ", "");
                bool b3 = ss.Length == 10;
                foreach (var c in ss)
                {
                    if (!Char.IsDigit(c))
                    {
                        b3 = false;
                    }
                }
                // Both parts must hold: "45 01 12345a" has its spaces in place but fails the digit
                // test.
                bool b4 = b2 && b3;
                if(!b4){
                    addErrorHierarObjects(res, row, aIdNo, err);
                }
            }

        }
    }
}
