/*
 * Drives a hierarchical tax-return form whose appendix sections Файл8 to Файл12 can either be
 * filled in the tree or replaced by an XML file attached from disk. Attached paths live in
 * mapOuters, keyed by appendix tag: selectOuterPril_Click and the clear button edit it,
 * isNeedPassRazdel skips those sections' own data, createRes1 writes the attached file name into
 * the matching НДС attribute, and writeRazdelOtherWay copies the file beside the output while
 * badOuters collects missing ones for afterUpload. xmlLoadFromDoc merges referenced appendix files
 * into the document before the base load, and in database mode mapOuters round-trips through the
 * prils element written by writeOuterPrils. calc sets the title flags from which appendix sections
 * are included, and controlManual adds period, ПоМесту/КПП and section-presence checks. A load
 * button fills one appendix section from an external file, and afterVisualize shows it and the
 * attachment bar only on appendix sections.
 */
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows.Controls;
using WpfFormsLib;
using System.Windows;

namespace WpfFormsRes.forms.fns.nds
{
    public class NoNds506:proc2018_hierar
    {
        /// <summary>
        /// Maps an appendix tag (the first ancestor with a non-blank ExtraPrefix, e.g. Файл9) to
        /// the full path of the attached file. Keys must be among the mapOutTags keys, because
        /// createRes1 indexes mapOutTags with each key and would throw KeyNotFoundException
        /// otherwise.
        /// </summary>
        Dictionary<string, string> mapOuters = new Dictionary<string, string>();
        /// <summary>
        /// Maps an appendix tag to the section tag nested under Документ/НДС. createRes1 uses it to
        /// find the attribute that receives the attached file name, and appendPriznak uses it to
        /// create a missing section element.
        /// </summary>
        Dictionary<string, string> mapOutTags = new Dictionary<string, string>() 
        { { "Файл8", "КнигаПокуп" }, { "Файл81", "КнигаПокупДЛ" }, {"Файл9", "КнигаПрод"}, 
            { "Файл91", "КнигаПродДЛ"}, {"Файл10", "ЖУчВыстСчФ"}, {"Файл11", "ЖУчПолучСчФ"}, {"Файл12", "ВыстСчФ_173.5"} };
        /// <summary>
        /// Source paths of attached files not found during the current upload. beforeUpload clears
        /// it, writeRazdelOtherWay fills it and afterUpload reports it.
        /// </summary>
        List<string> badOuters = new List<string>();

        /// <summary>
        /// Period codes 01 to 12. checkPoMestuAndKpp requires ПоМесту 250 when Период is one of
        /// them.
        /// </summary>
        List<string> months = new List<string>("01,02,03,04,05,06,07,08,09,10,11,12".Split(','));

        /// <summary>
        /// Sections that get the sort button, the load button and the attachment bar. ВыстСчФ_173.5
        /// is absent; the Файл12 section is recognised instead by its parent tag being Файл12.
        /// </summary>
        List<string> enableTags = new List<string>() { 
            "КнигаПокуп", "КнигаПокупДЛ", "КнигаПрод", "КнигаПродДЛ", "ЖУчВыстСчФ","ЖУчПолучСчФ"};

        /// <summary>
        /// Maps a section tag to its row tag. btnLoad_Click builds the path Документ/section/row
        /// from it, e.g. КнигаПрод gives Документ/КнигаПрод/КнПродСтр.
        /// </summary>
        Dictionary<string, string> mapRowTags = new Dictionary<string, string>()
        { { "КнигаПокуп", "КнПокСтр" }, { "КнигаПокупДЛ", "КнПокДЛСтр" }, { "КнигаПрод", "КнПродСтр" },
            { "КнигаПродДЛ", "КнПродДЛСтр" }, { "ЖУчВыстСчФ", "ЖУчВыстСчФСтр" }, { "ЖУчПолучСчФ", "ЖУчПолучСчФСтр" } };

        /// <summary>
        /// Attachment bar built in addToCenterDock. It starts hidden, and afterVisualize shows it
        /// only on appendix sections, with tbSelect holding the attached path.
        /// </summary>
        DockPanel dockSelect;
        TextBox tbSelect;

        /// <summary>
        /// Shows the sort button only on the six sections listed in enableTags.
        /// </summary>
        protected override bool isSortButtVisible(PanelLight lt)
        {
            return enableTags.Contains(lt.TagName);
        }

        /// <summary>
        /// Adds the attachment bar after the base content. The warning docks to the top and the two
        /// buttons to the left. tbSelect is added last, so it fills the remaining space, because
        /// DockPanel stretches its last child by default.
        /// </summary>
        protected override void addToCenterDock(DockPanel docCenter)
        {
            base.addToCenterDock(docCenter);

            dockSelect = new DockPanel();

            Button btn = new Button() { Content = "Выбрать..." };
            btn.Click += selectOuterPril_Click;

            tbSelect = new TextBox();
            tbSelect.IsReadOnly = true;

            Button btnClear = new Button() { Content = "Очистить" };
            // Clear removes the attachment for the appendix above the current tree item, so
            // isNeedPassRazdel and createRes1 treat that appendix as filled in the tree again.
            // Removing a key that is not there does nothing.
            btnClear.Click += (se, ev) =>
            {
                tbSelect.Text = "";
                PanelHierar hh = getHierar812();
                mapOuters.Remove(hh.Light.TagName);
                nabi.setMody(true);
            };

            var docWarn = getWarnBlock();
            DockPanel.SetDock(docWarn, Dock.Top);
            dockSelect.Children.Add(docWarn);
            WrapPanel wp = new WrapPanel();
            DockPanel.SetDock(wp, Dock.Left);
            wp.Children.Add(btn);
            wp.Children.Add(btnClear);
            dockSelect.Children.Add(wp);

            dockSelect.Children.Add(tbSelect);
            DockPanel.SetDock(dockSelect, Dock.Top);

            // Hidden, not Collapsed, so the bar keeps its layout space until afterVisualize makes
            // it visible.
            dockSelect.Visibility = Visibility.Hidden;
            docCenter.Children.Add(dockSelect);
        }

        /// <summary>
        /// Builds the warning row from an info icon, which docks left by default, and a wrapped
        /// bold maroon text filling the rest. The text tells the user that choosing a file stops
        /// the section's own data from being exported.
        /// </summary>
        private DockPanel getWarnBlock()
        {
            TextBlock txt = new TextBlock();
            txt.Text = "Если Вы предварительно подготовили файл приложения в другой программе и проверка или изменение его данных не требуется, просто укажите путь к нему через кнопку 'Выбрать'. Если путь выбран, то заполненные данные из раздела выгружаться не будут.";
            txt.TextWrapping = TextWrapping.Wrap;
            txt.Margin = new Thickness(0, 2, 2, 2);
            txt.Foreground = System.Windows.Media.Brushes.Maroon;
            txt.FontSize = 12.0;
            txt.FontWeight = FontWeights.Bold;
            txt.VerticalAlignment = VerticalAlignment.Center;

            var imgCircle = PanelNabivalka.getImagePng("documentinfo");
            imgCircle.Width = 32; imgCircle.Height = 32; imgCircle.Margin = new Thickness(3);

            DockPanel dp = new DockPanel();
            dp.Children.Add(imgCircle);
            dp.Children.Add(txt);

            return dp;
        }

        /// <summary>
        /// Resolves the appendix that owns the selected tree item. curTreeViewItem must be set and
        /// its Header must be a PanelTreeViewItem.
        /// </summary>
        PanelHierar getHierar812()
        {
            PanelTreeViewItem pp = curTreeViewItem.Header as PanelTreeViewItem;
            return getHierar812(pp.Hierar);
        }

        /// <summary>
        /// Walks up from hh.Parent to the first ancestor with a non-blank ExtraPrefix and returns
        /// it, or null when the root is passed. Because the walk starts at the parent, hh itself is
        /// never returned. Example: in a chain A, B, C where only A has a prefix, getHierar812(C)
        /// checks B, then A, and returns A.
        /// </summary>
        PanelHierar getHierar812(PanelHierar hh)
        {
            PanelHierar h = hh.Parent;
            for (; h!=null && string.IsNullOrWhiteSpace(h.ExtraPrefix); h = h.Parent) { }
            return h;
        }

        /// <summary>
        /// Lets the user pick an XML file whose name starts with the appendix ExtraPrefix. On
        /// confirm, the full path is stored under the appendix tag, replacing any earlier choice;
        /// cancelling changes nothing.
        /// </summary>
        private void selectOuterPril_Click(object sender, RoutedEventArgs e)
        {
            PanelHierar hh = getHierar812();

            Microsoft.Win32.OpenFileDialog op = new Microsoft.Win32.OpenFileDialog();

            string f = hh.ExtraPrefix + "*.xml";
            // OpenFileDialog expects description|pattern, so the pattern is used for both parts,
            // e.g. prefix P gives P*.xml|P*.xml.
            op.Filter = f + "|" + f;
            bool? b = op.ShowDialog();

            if (b == true)
            {
                tbSelect.Text = op.FileName;
                tbSelect.ToolTip = op.FileName;
                string id = hh.Light.TagName;
                if (mapOuters.ContainsKey(id)) mapOuters[id] = op.FileName;
                else mapOuters.Add(id, op.FileName);
                nabi.setMody(true);
            }
        }

        /// <summary>
        /// Before the base export, each attached appendix writes its bare file name into the first
        /// attribute of its НДС section. Example: key Файл9 with path dir\book.xml sets the first
        /// attribute of Документ/НДС/КнигаПрод to book.xml. The base export then runs with those
        /// values.
        /// </summary>
        public override void createRes1(Stream targetStream, bool isPreview)
        {
            // заменить атрибут 'имя файла' в секции НДС на прикрепленные в отверстии
            foreach (var s in mapOuters)
            {
                string rs = mapOutTags[s.Key];
                PanelHierar hNds = hierarMain.getChildRazdelByXpath("Документ/НДС/" + rs);
                // Index 0 is taken as the file-name attribute, so the section must have at least
                // one attribute.
                PanelAtrib atrRsName = hNds.Light.listAtribs[0];
                atrRsName.Value = Path.GetFileName(s.Value);
            }

            base.createRes1(targetStream, isPreview);
        }

        /// <summary>
        /// A section is skipped when its appendix ancestor has an attached file, so data typed into
        /// the tree is not exported in place of the file. Sections without such an ancestor, or
        /// with a null ancestor, fall back to the base rule.
        /// </summary>
        protected override bool isNeedPassRazdel(PanelLight panelLight)
        {
            PanelHierar hierar = getHierar812(panelLight.ParentHierar);
            if (hierar!=null && mapOuters.ContainsKey(hierar.Light.TagName))
            {
                return true;
            }
            
            return base.isNeedPassRazdel(panelLight);
        }

        /// <summary>
        /// Resets the missing-file list after the base preparation, so each upload reports only its
        /// own misses.
        /// </summary>
        public override void beforeUpload()
        {
            base.beforeUpload();
            badOuters.Clear();
        }

        /// <summary>
        /// Reports missing attached files once the base upload is done. One path gets a singular
        /// message; two or more are joined with CRLF into one message; an empty list reports
        /// nothing.
        /// </summary>
        public override void afterUpload(string full)
        {
            base.afterUpload(full);

            if (badOuters.Count > 0)
            {
                if (badOuters.Count == 1)
                {
                    string s = "Прикрепленный файл приложения не был выгружен (не найден на диске):\r\n" + 
                        badOuters[0];
                    engineLib.tell(s);
                }
                else
                {
                    string s = "Следующие прикрепленные файлы приложения не были выгружены (не найдены на диске):\r\n" +
                        string.Join("\r\n", badOuters);
                    engineLib.tell(s);
                }
                
            
            }
        }


        /// <summary>
        /// Exports an attached appendix by copying its file into the output directory under the
        /// same file name. If the source already is that target, compared case-insensitively (e.g.
        /// dir\A.xml against DIR\a.xml), no copy is made. A missing source is recorded in
        /// badOuters. Attached sections always return true, so the base writer is bypassed for
        /// them; other sections go to the base.
        /// </summary>
        protected override bool writeRazdelOtherWay(PanelLight lt, string dir)
        {
            if (mapOuters.ContainsKey(lt.TagName))
            {
                string src = mapOuters[lt.TagName];
                string fn = Path.GetFileName(src);
                string fnw = Path.Combine(dir, fn);
                if (src.ToLower() == fnw.ToLower())
                {
                    if (!File.Exists(src))
                    {
                        badOuters.Add(src);
                    }
                    return true;
                }
                else
                {
                    if (File.Exists(src))
                    {
                        // The third argument true lets File.Copy overwrite an existing file of the
                        // same name in the output directory.
                        File.Copy(src, fnw, true);
                    }
                    else
                    {
                        badOuters.Add(src);
                    }
                    return true;
                }
            }

            return base.writeRazdelOtherWay(lt, dir);
        }

        /// <summary>
        /// Sets the title flags before the base calculation. cou counts included appendix sections,
        /// from 0 to 7. Example: with only Файл9 included, cou is 1, so ПризнНал8-12 and ПризнНал9
        /// become 1 and the other six flags become 0. With none included, ПризнНал8-12 is 0 and
        /// every flag is an empty string.
        /// </summary>
        public override List<PanelError> calc()
        {
            PanelLight tit = hierarMain.Light;
            // если любой раздел приложения заполнен, то поставить в титуле 1, иначе 0
            int cou = 0;
            cou += getIncludeCount("ПризнНал8", "Файл8");
            cou += getIncludeCount("ПризнНал81", "Файл81");
            cou += getIncludeCount("ПризнНал9", "Файл9");
            cou += getIncludeCount("ПризнНал91", "Файл91");
            cou += getIncludeCount("ПризнНал10", "Файл10");
            cou += getIncludeCount("ПризнНал11", "Файл11");
            cou += getIncludeCount("ПризнНал12", "Файл12");

            var atrMain = hierarMain.Light.getAtribByTagname("ПризнНал8-12");
            if (cou > 0) atrMain.Value = "1";
            else atrMain.Value = "0";

            bool create = cou > 0;

            setPrizn(tit, "ПризнНал8", "Файл8", create);
            setPrizn(tit, "ПризнНал81", "Файл81", create);
            setPrizn(tit, "ПризнНал9", "Файл9", create);
            setPrizn(tit, "ПризнНал91", "Файл91", create);
            setPrizn(tit, "ПризнНал10", "Файл10", create);
            setPrizn(tit, "ПризнНал11", "Файл11", create);
            setPrizn(tit, "ПризнНал12", "Файл12", create);

            return base.calc();
        }

        /// <summary>
        /// Returns 1 when the appendix section is included and 0 when it is excluded. The section
        /// sits at child index 0 one level below Файл12, and two levels below every other appendix.
        /// </summary>
        private int getIncludeCount(string name, string razd)
        {
            var h = hierarMain.getChildRazdelByXpath("Документ\\НДС\\"+razd);
            PanelHierar h1;
            if (razd=="Файл12") h1 = h.listChildHierarhs[0];
            else h1 = h.listChildHierarhs[0].listChildHierarhs[0];
            return h1.Light.Excluded ? 0 : 1;
        }

        /// <summary>
        /// Sets one title flag. An included section gets 1. An excluded one gets 0 when some other
        /// section is included (create is true), or an empty string when none is.
        /// </summary>
        private void setPrizn(PanelLight tit, string name, string razd, bool create)
        {
            var atr = tit.getAtribByTagname(name);
            var h = hierarMain.getChildRazdelByXpath("Документ\\НДС\\" + razd);
            PanelHierar h1;
            if (razd=="Файл12") h1 = h.listChildHierarhs[0];
            else h1 = h.listChildHierarhs[0].listChildHierarhs[0];
            string v0 = create ? "0" : "";
            if (h1.Light.Excluded) atr.Value = v0;
            else atr.Value = "1";
        }

        /// <summary>
        /// Runs the base checks first, then appends the form-specific checks to the same list in
        /// this order.
        /// </summary>
        protected override void controlManual(List<PanelError> res)
        {
            base.controlManual(res);

            checkPoMestuAndKpp(res);
            
            checkRazd3Pril1(res);
            checkReq8(res);

            checkInnUlRazdel2(res);
        }

        /// <summary>
        /// For each СумУплНА block, reports an error when КодОпер is exactly 1011703 and СведПродЮЛ
        /// is excluded. Any other code, or an included СведПродЮЛ, gives no error.
        /// </summary>
        protected virtual void checkInnUlRazdel2(List<PanelError> res)
        {
            var list = hierarMain.getChildRazdelsByXpath("Документ/НДС/СумУплНА");
            for (int i = 0; i < list.Count; i++)
            {
                var rsUl = list[i].Light.getPanelOwnByTagName("СведПродЮЛ");
                string s1 = list[i].Light.getAtribValueByTagname("КодОпер");
                if (rsUl.Excluded && s1 == "1011703")
                {
                    addErr(res, "обязателен к заполнению, если строка 070 = 1011703", list[i], rsUl);
                }
            }
        }

        /// <summary>
        /// Runs two independent checks on the title. First, a non-empty ПоМесту must be 250 when
        /// Период is 01 to 12. Second, for a nine-character КПП with a non-empty ПоМесту,
        /// characters 5 and 6 of the КПП together with ПоМесту must satisfy at least one of the
        /// four pairing rules below; any other КПП length skips the second check.
        /// </summary>
        private void checkPoMestuAndKpp(List<PanelError> res)
        {
            var hdoc = hierarMain.getChildRazdelByXpath("Документ");
            var tbPoMestu = hdoc.Light.getAtribByTagname("ПоМесту");
            var kpp = hdoc.Light.getAtribByTagname("КПП");
            var period = hdoc.Light.getAtribByTagname("Период");

            if (tbPoMestu.IsNotEmpty)
            {
                if (tbPoMestu.Value != "250" && months.Contains(period.Value))
                {
                    addErr(res, "При значении периода 01-12 значение ПоМесту может быть только 250", hdoc, tbPoMestu);
                }
            }

            if (kpp!=null)
            {
                if (kpp.IsNotEmpty && kpp.Value.Length==9 && tbPoMestu.IsNotEmpty)
                {
                    // Substring(4, 2) takes the 5th and 6th characters. Example: a КПП whose 5th
                    // and 6th characters are 50 gives s56 = 50, which passes with ПоМесту 213
                    // through check50_213.
                    var s56 = kpp.Value.Substring(4, 2);
                    bool c1 =check50_213(s56,tbPoMestu.Value);
                    bool c2 = check36_250(s56, tbPoMestu.Value);
                    bool c3 = check4T_227(s56, tbPoMestu.Value);
                    bool c4 = checkBig(s56, tbPoMestu.Value);
                    bool b = c1 || c2 || c3 || c4;
                    if (!b)
                    {
                        addErr(res, "Значение не соответствует условию для значений 5 и 6 знака КПП",
                            hdoc, tbPoMestu);
                    }
                }
            }
        }

        private bool check50_213(string s56, string po)
        {
            return s56 == "50" && po == "213";
        }

        private bool check36_250(string s56, string po)
        {
            return (s56 == "36" || s56 == "76" || s56=="51") && po == "250";
        }

        private bool check4T_227(string s56, string po)
        {
            return (s56 == "4T" || s56 == "5G") && po == "227";
        }

        /// <summary>
        /// Passes when ПоМесту is 214, 215, 216, 231 or 331 and s56 is none of 76, 36, 4T or 5G.
        /// Example: s56 = 12 with 214 passes. s56 = 36 with 214 fails here, and also in
        /// check36_250, which needs 250.
        /// </summary>
        private bool checkBig(string s56, string po)
        {
            return (s56 != "76" && s56 != "36" && s56 != "4T" && s56 != "5G" &&
                (po == "214" || po == "215" || po == "216" || po == "231" || po == "331"));
        }

        /// <summary>
        /// Applies the checkBig rule on its own and adds its error when the rule fails for a
        /// nine-character КПП with a non-empty ПоМесту.
        /// </summary>
        private void checkPoMestuKpp56_big(List<PanelError> res, PanelAtrib tbPoMestu, PanelAtrib kpp, PanelHierar hDocument)
        {
            if (kpp.Value.Length==9 && tbPoMestu.IsNotEmpty)
            {
                var s56 = kpp.Value.Substring(4, 2);
                bool b = (s56 != "76" && s56 != "36" && s56 != "4T" && s56 != "5G" &&
                    (tbPoMestu.Value == "214" || tbPoMestu.Value == "215" || 
                    tbPoMestu.Value == "216" || tbPoMestu.Value == "231" || tbPoMestu.Value == "331"));
                if (!b)
                {
                    string s1 = "Если ПоМесту принимает одно из значения [214, 215, 216, 231, 331], то 5 и 6 символы в КПП должня быть не равны [76, 36, 4T, 5G]";
                    addErr(res, s1, hDocument, tbPoMestu);
                }
            }
        }

        /// <summary>
        /// Presence rules for appendices 8, 8.1, 9, 9.1 and 12, using the sections resolved by
        /// getHierarByPril. For a primary document (Corr 0), 8.1 and 9.1 must be excluded. An
        /// included 8.1 requires 8, and an included 9.1 requires 9.
        /// </summary>
        private void checkReq8(List<PanelError> res)
        {
            var hPril8 = getHierarByPril("Файл8");
            var hPril81 = getHierarByPril("Файл81");
            var hPril9 = getHierarByPril("Файл9");
            var hPril91 = getHierarByPril("Файл91");
            var hPril12 = getHierarByPril("Файл12");

            if (FormInfo.Corr == 0)
            {
                if (!hPril81.Light.Excluded) addErrOfRazdel(res, hPril81, "Раздел должен быть отключен для первичного документа");
                if (!hPril91.Light.Excluded) addErrOfRazdel(res, hPril91, "Раздел должен быть отключен для первичного документа");
            }

            if (!hPril81.Light.Excluded && hPril8.Light.Excluded)
            {
                addErrOfRazdel(res, hPril8, "Раздел должен быть включен, если включен раздел 8.1");
            }

            if (!hPril91.Light.Excluded && hPril9.Light.Excluded)
            {
                addErrOfRazdel(res, hPril9, "Раздел должен быть включен, если включен раздел 9.1");
            }

            // Scans every included tab. Any attribute with Id need8 or need9 holding a number
            // above zero makes appendix 8 or 9 required. val_1_30 keeps the value of the last
            // attribute with Id id_1_30 that the scan meets.
            bool found8 = false, found9 = false; string val_1_30 = null;
            procVkladkas(p =>
            {
                if (p.Excluded) return;
                var lstAll = p.getAllAtribsDeep();
                foreach(var v in lstAll)
                {
                    if (v.Id != null)
                    {
                        if (v.Id=="need8" && v.IsNotEmpty && v.IsDouble && v.getDouble()>0) found8 = true;
                        if (v.Id=="need9" && v.IsNotEmpty && v.IsDouble && v.getDouble()>0) found9 = true;
                        if (v.Id == "id_1_30")
                        {
                            val_1_30 = v.Value;
                        }
                    }
                    
                }
            });

            if (!hPril12.Light.Excluded)
            {
                long smod;
                if (string.IsNullOrWhiteSpace(val_1_30) || (long.TryParse(val_1_30,out smod) && smod<=0))
                {
                    addErrOfRazdel(res, hPril12, "Если строка 030 раздела 1 не заполнена,или значение <= 0, то раздел 12 должен отсутствовать");
                }
            }


            // Appendix 8 or 9 must be included when the tab scan found a positive need8 or need9
            // value.
            string txt = "Раздел обязателен к заполнению (одно или несколько полей, определенных форматом, в разделах 3-6, имеют значение больше нуля)";
            if (found8 && hPril8.Light.Excluded) addErrOfRazdel(res, hPril8, txt);
            if (found9 && hPril9.Light.Excluded) addErrOfRazdel(res, hPril9, txt);
        }

        /// <summary>
        /// Builds a section-level error that names the section and its tree item without pointing
        /// at a field, unlike addErr.
        /// </summary>
        private void addErrOfRazdel(List<PanelError> res, PanelHierar h, string txt)
        {
            PanelError err = new PanelError();
            err.Text = txt;
            err.RazdelName = h.DisplayName;
            err.TreeViewItem = h.ParentTreeViewItem;
            res.Add(err);
        }

        /// <summary>
        /// Returns the section under an appendix: child 0 of Файл12, or child 0 of child 0 for the
        /// others. It throws when those children are missing.
        /// </summary>
        private PanelHierar getHierarByPril(string s)
        {
            var hPril = hierarMain.getChildRazdelByXpath("Документ\\НДС\\"+s);

            PanelHierar hRazdel;
            if (s=="Файл12")
            {
                hRazdel = hPril.listChildHierarhs[0];
            }
            else hRazdel = hPril.listChildHierarhs[0].listChildHierarhs[0];

            return hRazdel;
        }

        /// <summary>
        /// Unless Период is 24 or 56, every СумВосУпл block under СумУпл164 must be excluded. Each
        /// included block adds its own error.
        /// </summary>
        private void checkRazd3Pril1(List<PanelError> res)
        {
            string strPeriod = getPeriod();
            if (strPeriod != "24" && strPeriod != "56")
            {
                // удостовериться, что все приложения 1 отключены
                List<PanelHierar> lstPril1 = hierarMain.getChildRazdelsByXpath("Документ/НДС/СумУпл164/СумВосУпл");
                foreach (PanelHierar h in lstPril1)
                {
                    if (!h.Light.Excluded)
                    {
                        PanelError err = new PanelError();
                        err.Text = "Приложение 1 должно быть отключено, если Период не равен 24 или 56";
                        err.RazdelName = h.DisplayName;
                        err.TreeViewItem = h.ParentTreeViewItem;
                        res.Add(err);
                    }
                }
            }
        }

        /// <summary>
        /// Checks one ПоМесту value against the allowed 5th and 6th characters of the КПП. It
        /// returns true and adds nothing when the КПП is empty or not nine characters after
        /// trimming, when ПоМесту is empty, or when ПоМесту differs from sPomestu. Otherwise the
        /// joined pair is compared. Example: sPomestu 213 with sarr {50} allows only 21350, so s56
        /// = 51 gives 21351, adds an error listing 50 and returns false.
        /// </summary>
        private bool checkPoMestuKpp56_1( List<PanelError> a, string sPomestu, PanelAtrib tbPoMestu, PanelAtrib tbKpp, 
            PanelHierar hh, params string[] sarr)
        {
            if (tbKpp.IsEmpty || !(tbKpp.Value.Trim().Length == 9)) return true;
            string s56 = tbKpp.Value.Substring(4, 2);

            if (s56 == null) return true;
            if (tbPoMestu.IsEmpty) return true;
            if (tbPoMestu.Value != sPomestu) return true; // мы будем обрабатывать только указанное значение
            
            List<string> l = new List<string>();
            foreach(string s in sarr)
            {
                l.Add(sPomestu + s);
            }

            string ss = tbPoMestu.Value + s56;
            if (!l.Contains(ss))
            {
                addErr(a, string.Format("значение {0} может быть выбрано только при следующих значениях 5 и 6 знака в КПП: {1}",
                    tbPoMestu.Value, string.Join("|", sarr)), hh, tbPoMestu);
                return false;
            }
            else return true;
        }


        

        /// <summary>
        /// Builds a field-level error: addObjects links the message to the object pa, so the error
        /// points at that field inside section h.
        /// </summary>
        private void addErr(List<PanelError> res, string txt, PanelHierar h, object pa)
        {
            PanelError pe = new PanelError();
            pe.RazdelName = h.DisplayName;
            pe.TreeViewItem = h.ParentTreeViewItem;
            pe.addObjects(pa, txt);
            res.Add(pe);
        }

        protected override string getTooltipForSortButton()
        {
            return "Сортирует дочерние разделы по порядковому номеру";
        }

        /// <summary>
        /// After the base sort, reorders the current item's children by НомерПор as a number;
        /// values that fail to parse count as 0. Example: 3, empty, 1 sorts to empty, 1, 3.
        /// List.Sort is not stable, so children with equal numbers may swap. The tree items are
        /// then rebuilt from the sorted list, so the display order matches it.
        /// </summary>
        public override void sortSubRazdels()
        {
            base.sortSubRazdels();

            if (curTreeViewItem != null)
            {
                var p = curTreeViewItem.Header as PanelTreeViewItem;
                p.Hierar.listChildHierarhs.Sort((h1, h2) =>
                {
                    string v1 = h1.Light.getAtribValueByTagname("НомерПор");
                    string v2 = h2.Light.getAtribValueByTagname("НомерПор");
                    long n1;long.TryParse(v1, out n1);
                    long n2;long.TryParse(v2, out n2);
                    return n1.CompareTo(n2);
                });

                curTreeViewItem.Items.Clear();
                foreach(var h in p.Hierar.listChildHierarhs)
                {
                    var ti = h.ParentTreeViewItem;
                    curTreeViewItem.Items.Add(ti);
                }

                nabi.setMody(true);
                engineLib.tell("Завершена сортировка дочерних разделов по порядковому номеру");
            }
        }

        /// <summary>
        /// Outside database mode, first merges attached appendix files into doc so the base load
        /// reads them as tree data. Each entry pairs a section tag with its appendix number.
        /// Example: КнигаПрод|9 looks for Документ/НДС/КнигаПрод and, if a file is referenced,
        /// builds a Файл9 element.
        /// </summary>
        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            if (!IsDatabaseSaveLoad) // если не сеялка и не мастер, то грузим как обычно
            {
                string[] pars = "КнигаПокуп|8,КнигаПокупДЛ|81,КнигаПрод|9,КнигаПродДЛ|91,ЖУчВыстСчФ|10,ЖУчПолучСчФ|11,ВыстСчФ_173.5|12".Split(',');
                List<string> rsFiles = new List<string>(pars);
                foreach (string s in rsFiles)
                {
                    string[] sr = s.Split('|');
                    string rsName = sr[0];
                    string numPril = sr[1];

                    // если есть внутри файл 10, 11, 12 или иной, то загрузить
                    var nodePril = doc.DocumentElement.SelectSingleNode("Документ/НДС/" + rsName);
                    // Attribute 0 is read as the file name. A section element with no attributes
                    // is ignored, and a file missing from the folder of importedFromWay is skipped
                    // without a message.
                    if (nodePril!=null && nodePril.Attributes.Count>0)
                    {
                        var attr = nodePril.Attributes[0];
                        // значит есть файл для импорта
                        string dir = Path.GetDirectoryName(importedFromWay);
                        // предполагается, что загружаемый файл лежит там же, что и этот
                        string fnPril = Path.Combine(dir, attr.Value);
                        if (File.Exists(fnPril))
                        {
                            XmlDocument docPril = new XmlDocument();
                            // Setting XmlResolver to null stops the load from resolving external
                            // entities or DTDs.
                            docPril.XmlResolver = null;
                            docPril.Load(fnPril);
                            var nodePrilDoc = docPril.DocumentElement.SelectSingleNode("Документ");
                            // ImportNode with deep set to true copies the appendix Документ
                            // subtree into doc. The copy is needed before it can be appended to a
                            // node that doc owns.
                            XmlNode nodePrilDocClone = doc.ImportNode(nodePrilDoc, true);
                            var nodeNdsR = doc.DocumentElement.SelectSingleNode("Документ/НДС");
                            string name = "Файл" + numPril;
                            var nodeFile = doc.CreateElement(name);
                            nodeFile.AppendChild(nodePrilDocClone);

                            // из атрибутов файла импорта взять и положить один признак
                            this.appendPriznak(nodePrilDocClone, name);

                            nodeNdsR.AppendChild(nodeFile);
                        }
                    }
                }
            }
            

            // Runs after the merge, so the appended Файл elements are loaded together with the
            // rest.
            base.xmlLoadFromDoc(doc);

            // In database mode, the attachment map is rebuilt from the prils/pril elements written
            // by writeOuterPrils. Entries whose file no longer exists are dropped, and a repeated
            // name makes Dictionary.Add throw ArgumentException.
            if (IsDatabaseSaveLoad)
            {
                mapOuters.Clear();
                var nodesPrils = doc.DocumentElement.SelectNodes("prils/pril");
                foreach(XmlNode n in nodesPrils)
                {
                    XmlAttribute a1 = n.Attributes["name"];
                    XmlAttribute a2 = n.Attributes["value"];
                    if (File.Exists(a2.Value)) mapOuters.Add(a1.Value, a2.Value);
                }
            }
        }

        /// <summary>
        /// Copies the first attribute whose name starts with При from the imported Документ element
        /// onto its first child node. When Документ has no children, the section element is created
        /// first from mapOutTags, e.g. Файл9 gives КнигаПрод. Nothing happens when no such
        /// attribute exists.
        /// </summary>
        private void appendPriznak(XmlNode nDocument1, string fileTag)
        {
            XmlAttribute attr1 = null;
            foreach (XmlAttribute xa in nDocument1.Attributes)
                if (xa.Name.StartsWith("При"))
                {
                    attr1 = xa;
                    break;
                }

            if (attr1 != null)
            {
                // проверить, есть ли нода внутри раздела НДС
                if (nDocument1.ChildNodes.Count==0)
                {
                    string rsNode = mapOutTags[fileTag];
                    var ndsUr = nDocument1.OwnerDocument.CreateElement(rsNode);
                    nDocument1.AppendChild(ndsUr);
                }

                var attr2 = nDocument1.OwnerDocument.CreateAttribute(attr1.Name);
                attr2.Value = attr1.Value;
                nDocument1.ChildNodes[0].Attributes.Append(attr2);
            }
        }

        /// <summary>
        /// The extra-data writer is supplied only in database mode, so attached paths are saved
        /// there and not in the exported file.
        /// </summary>
        protected override Action<XmlTextWriter> getWriteExtraDataMethod()
        {
            if (IsDatabaseSaveLoad) return writeOuterPrils;
            else return null;
        }

        /// <summary>
        /// Writes a prils element holding one pril element per attachment, with name set to the
        /// appendix tag and value to the full path. An empty map writes an empty prils element.
        /// </summary>
        void writeOuterPrils(XmlTextWriter w)
        {
            w.WriteStartElement("prils");
            foreach (var s in mapOuters)
            {
                w.WriteStartElement("pril");
                w.WriteAttributeString("name", s.Key);
                w.WriteAttributeString("value", s.Value);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        /// <summary>
        /// Created in setNabivalka and null until then. afterVisualize shows it only on appendix
        /// sections.
        /// </summary>
        Button btnLoad = null; // кнопка загрузки разделов из файла

        /// <summary>
        /// Adds the hidden load button to the left toolbar, after the base call, because nabi is
        /// used right after it.
        /// </summary>
        public override void setNabivalka(PanelNabivalka n)
        {
            base.setNabivalka(n);

            ToolBar tb = nabi.getToolbarLeft();
            btnLoad = new Button() { Content = "Загрузить" };
            btnLoad.Visibility = Visibility.Hidden;
            btnLoad.IsTabStop = false;
            tb.Items.Add(btnLoad);
            btnLoad.Click += btnLoad_Click;
            btnLoad.ToolTip = "Загружает в приложение данные из внешнего файла";
            PanelNabivalka.setPic2(btnLoad, "fileimport.png", typeof(WpfFormsLib.forms.FormProcGeneric));

        }

        /// <summary>
        /// Replaces the rows of the current appendix section with rows from an external XML file.
        /// After the user confirms, every child row is removed from the tree and from the hierarchy
        /// before the file dialog opens, so cancelling or a failed load leaves the section empty.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool b = engineLib.ask("Загрузка из внешнего файла приложения удалит все приложения в текущем разделе. Хотите продолжить?");
                if (!b) return;

                PanelTreeViewItem p = curTreeViewItem.Header as PanelTreeViewItem;
                PanelHierar h = p.Hierar.Parent;
                // Finds the appendix ancestor that supplies the file filter. An ancestor with a
                // non-blank ExtraPrefix must exist above the selected item.
                for (; string.IsNullOrWhiteSpace(h.ExtraPrefix); h = h.Parent) { }

                if (curTreeViewItem.Items.Count > 0)
                {
                    while (curTreeViewItem.Items.Count > 0)
                    {
                        var c1 = curTreeViewItem.Items[0] as TreeViewItem;
                        var p1 = c1.Header as PanelTreeViewItem;
                        p1.Hierar.Parent.listChildHierarhs.Remove(p1.Hierar);
                        curTreeViewItem.Items.Remove(c1);
                    }
                }

                var form = this.FormInfo;
                Microsoft.Win32.OpenFileDialog op = new Microsoft.Win32.OpenFileDialog();
                op.Filter = h.ExtraPrefix + "*.xml|" + h.ExtraPrefix + "*.xml";
                // Picks the initial folder: the load folder, else the save folder. A load folder
                // that no longer exists is also replaced by the save folder.
                string dir = form.Proc.Dir.getInitialDirToLoad();
                if (string.IsNullOrWhiteSpace(dir)) dir = form.Proc.Dir.getPathToSave();
                if (!string.IsNullOrWhiteSpace(dir))
                {
                    if (!Directory.Exists(dir)) dir = form.Proc.Dir.getPathToSave();
                    op.InitialDirectory = dir;
                }

                String fn;
                bool? b1 = op.ShowDialog();
                if (b1 == true)
                {
                    fn = op.FileName;
                    // importedFromWay becomes the chosen file, and its folder is stored and saved
                    // as the import path for the next dialog.
                    importedFromWay = fn;
                    form.Proc.Dir.setPathForImport(Path.GetDirectoryName(op.FileName));
                    engineLib.settHelper.save();
                }
                else return;

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                try
                {
                    using (var stream = engineLib.getStreamFromFile(fn))
                    { // xml-файл нужно закрыть до окончания чтения
                        doc.Load(stream);
                        stream.Close();
                    }
                }
                catch (Exception ex)
                {
                    engineLib.runEx(ex); return;
                }

                string node;
                // Файл12 rows sit directly under Документ; other appendices use the section tag
                // and its row tag from mapRowTags.
                if (p.Hierar.Parent.Light.TagName == "Файл12")
                {
                    node = "Документ/ВыстСчФ_173.5";
                }
                else
                {
                    // Only tags listed in mapRowTags can reach here; any other tag throws
                    // KeyNotFoundException.
                    string rowTag = mapRowTags[p.Hierar.Light.TagName];
                    node = "Документ/" + p.Hierar.Light.TagName + "/" + rowTag;
                }
                // Each matched row becomes a new hierarchy built from the section's elem template,
                // filled from the row node and marked included. It is then added to both the tree
                // and the section's child list.
                var mm = doc.DocumentElement.SelectNodes(node);
                foreach (XmlNode n in mm)
                {
                    PanelLight ll = new PanelLight(this);
                    var nDefault = p.Hierar.getNodeElem();
                    XmlNode nElem = nDefault.SelectSingleNode("elem");
                    var h1 = createHierarhFromElemNode(nElem, null, null);
                    h1.Light.loadFromNode(n);
                    h1.Light.Excluded = false;

                    var ti1 = getTreeViewItemFromHierar(h1);
                    curTreeViewItem.Items.Add(ti1);
                    p.Hierar.addChildHier(h1);
                }

                // установить признак всех показателей текущего раздела
                var n1 = doc.DocumentElement.SelectSingleNode("Документ");
                string priznak = "";
                // Takes the first Документ attribute whose name starts with ПризнСвед. If there is
                // none, the section's ПризнСвед attribute is set to an empty string.
                foreach (XmlAttribute xa in n1.Attributes)
                {
                    if (xa.Name.StartsWith("ПризнСвед"))
                    {
                        priznak = xa.Value;
                        break;
                    }
                }

                // Turns the section and its panel on and expands the item before the redraw.
                p.turn(true);
                getCurrentPanelMul().Excluded = false;
                curTreeViewItem.IsExpanded = true;

                var la1 = p.Hierar.Light.getAtribByTagnameStart("ПризнСвед");
                if (la1 != null) la1.Value = priznak;

                visualizeViaTree();

                nabi.setMody(true);
            }
            catch (Exception ex)
            {
                engineLib.runEx(ex);
            }
        }

        /// <summary>
        /// Variant of the load that keeps the last child item, since removal stops at one. It feeds
        /// the whole file to base.xmlLoadFromDoc, turns on every child of the section's tree item,
        /// redraws and reselects that item.
        /// </summary>
        private void btnLoad_Click1(object sender, RoutedEventArgs e)
        {
            PanelTreeViewItem p = curTreeViewItem.Header as PanelTreeViewItem;
            PanelHierar h = p.Hierar.Parent;
            for (; string.IsNullOrWhiteSpace(h.ExtraPrefix); h = h.Parent) { }

            if (curTreeViewItem.Items.Count > 1)
            {
                while (curTreeViewItem.Items.Count > 1)
                {
                    var c = curTreeViewItem.Items[0] as TreeViewItem;
                    var p1 = c.Header as PanelTreeViewItem;
                    p1.Hierar.Parent.listChildHierarhs.Remove(p1.Hierar);
                    curTreeViewItem.Items.Remove(c);
                }
            }

            var form = this.FormInfo;
            Microsoft.Win32.OpenFileDialog op = new Microsoft.Win32.OpenFileDialog();
            op.Filter = h.ExtraPrefix + "*.xml|" + h.ExtraPrefix + "*.xml";
            string dir = form.Proc.Dir.getInitialDirToLoad();
            if (string.IsNullOrWhiteSpace(dir)) dir = form.Proc.Dir.getPathToSave();
            if (!string.IsNullOrWhiteSpace(dir))
            {
                if (!Directory.Exists(dir)) dir = form.Proc.Dir.getPathToSave();
                op.InitialDirectory = dir;
            }

            String fn;
            bool? b1 = op.ShowDialog();
            if (b1 == true)
            {
                fn = op.FileName;
                importedFromWay = fn;
                form.Proc.Dir.setPathForImport(Path.GetDirectoryName(op.FileName));
                engineLib.settHelper.save();
            }
            else return;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                using (var stream = engineLib.getStreamFromFile(fn))
                { // xml-файл нужно закрыть до окончания чтения
                    doc.Load(stream);
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                engineLib.runEx(ex); return;
            }

            
            base.xmlLoadFromDoc(doc);

            curTreeViewItem = p.Hierar.ParentTreeViewItem;
            p.Hierar.Light.Excluded = false;

            getCurrentPanelMul().Excluded = false;
            curTreeViewItem.IsExpanded = true;

            foreach(TreeViewItem c1 in curTreeViewItem.Items)
            {
                var p1 = c1.Header as PanelTreeViewItem;
                p1.turn(true);
            }

            visualizeViaTree();

            curTreeViewItem.IsSelected = true;

            nabi.setMody(true);
        }

        /// <summary>
        /// Sets per-panel visibility: the load button and the attachment bar appear on enableTags
        /// sections and on the section directly under Файл12. When the bar is shown, tbSelect gets
        /// the appendix's attached path or is cleared, and the bar is disabled while the section is
        /// excluded.
        /// </summary>
        protected override void afterVisualize(PanelLight current)
        {
            base.afterVisualize(current);

            if (btnLoad!=null)
            {
                if (enableTags.Contains(current.TagName) || current.ParentHierar.Parent.Light.TagName=="Файл12")
                    btnLoad.Visibility = Visibility.Visible; else btnLoad.Visibility = Visibility.Hidden;
            }

            if (dockSelect != null)
            {
                if (enableTags.Contains(current.TagName) || current.ParentHierar.Parent.Light.TagName == "Файл12")
                {
                    dockSelect.Visibility = Visibility.Visible;
                    // если у разделов заполнен Атрибут_имя_файла, то указать его в Select
                    PanelHierar h = getHierar812();

                    if (mapOuters.ContainsKey(h.Light.TagName))
                    {
                        tbSelect.Text = mapOuters[h.Light.TagName];
                    }
                    else
                    {
                        tbSelect.Text = "";
                    }

                    dockSelect.IsEnabled = !current.Excluded;
                }
                else dockSelect.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// When writing НДС for export (not to the database) with ПоМесту 231, an empty СумУплНП
        /// element is written in this hook if that block is excluded or has no text. The element is
        /// therefore present even without data.
        /// </summary>
        public override void beforeLightSubPanelsWrite(PanelLight panelLight, XmlTextWriter w, bool isdb)
        {
            base.beforeLightSubPanelsWrite(panelLight, w, isdb);

            if (panelLight.TagName=="НДС" && !isdb)
            {
                PanelHierar hDoc = hierarMain.getChildRazdelByXpath("Документ");
                string poMestu = hDoc.Light.getAtribValueByTagname("ПоМесту");
                if (poMestu=="231")
                {
                    PanelLight ut = panelLight.getPanelOwnByTagName("СумУплНП");
                    if (ut.Excluded || string.IsNullOrEmpty(ut.getFullText()))
                    {
                        w.WriteStartElement("СумУплНП");
                        w.WriteEndElement();
                    }
                    
                }
            }
        }

        /// <summary>
        /// Keeps the attachment bar enabled only while the appendix section is included, using the
        /// same section test as afterVisualize.
        /// </summary>
        protected override void razdelExcludeChange(PanelLight current, PanelMul p)
        {
            base.razdelExcludeChange(current, p);
            if (enableTags.Contains(current.TagName) || current.ParentHierar.Parent.Light.TagName == "Файл12")
            {
                dockSelect.IsEnabled = !current.Excluded;
            }
        }

        /// <summary>
        /// Returns Период from the title; checkRazd3Pril1 compares it with 24 and 56.
        /// </summary>
        private string getPeriod()
        {
            PanelHierar hDocument = hierarMain.getChildRazdelByXpath("Документ");
            PanelAtrib tbPeriod = hDocument.Light.getAtribByTagname("Период");
            return tbPeriod.Value;
        }

        /// <summary>
        /// After the file is written, replaces every INN_STUB and KPP_STUB occurrence in it. When
        /// abn.isUl() is true they become ИННЮЛ and КПП; otherwise ИННФЛ and an empty string, which
        /// removes KPP_STUB. The file is read and written with code page 1251, so untouched text
        /// keeps its bytes.
        /// </summary>
        public override void afterVisualize(string fn)
        {
            base.afterVisualize(fn);

            PanelHierar hTitul = hierarMain.getChildRazdelByXpath("Документ");
            PanelAtrib pKpp = hTitul.Light.getAtribByTagname("КПП");
            string inn = "1";
            string kpp = "";
            if (abn.isUl())
            {
                inn = hTitul.Light.getAtribByTagname("ИННЮЛ").Value;
                kpp = pKpp.Value;
            }
            else
            {
                inn = hTitul.Light.getAtribByTagname("ИННФЛ").Value;
            }

            // надо поправить в файле 
            string s = File.ReadAllText(fn, Encoding.GetEncoding(1251));
            StringBuilder sb = new StringBuilder(s);
            sb.Replace("INN_STUB", inn);
            sb.Replace("KPP_STUB", kpp);
            File.WriteAllText(fn, sb.ToString(), Encoding.GetEncoding(1251));

        }

        /// <summary>
        /// For a primary document (Corr 0), the empty-section check is skipped for the section
        /// under Файл12 and for panels whose hierarchy is ЖУчВыстСчФ or ЖУчПолучСчФ. Everything
        /// else goes to the base rule.
        /// </summary>
        protected override bool isPassRazdelCheckOfEmpty(PanelLight panelLight)
        {

            // файлы 10, 11 пропускать для первички
            if (panelLight.ParentHierar!=null && panelLight.ParentHierar.Parent!=null && 
                panelLight.ParentHierar.Parent.Light.TagName == "Файл12" && FormInfo.Corr == 0)
            {
                return true;
            }
            else
            if (panelLight.ParentHierar!=null &&
                (panelLight.ParentHierar.Light.TagName=="ЖУчВыстСчФ" || panelLight.ParentHierar.Light.TagName == "ЖУчПолучСчФ")
                && FormInfo.Corr == 0)
            {
                return true;
            }

            
            return base.isPassRazdelCheckOfEmpty(panelLight);
        }
    }
}
