/*
 * Builds, checks and loads a contribution calculation form whose XML root element is "РасчетСВ"
 * and whose format version is "5.01". calc1 first lets the base class calculate. It then runs
 * calcStar, which turns each period-total field into its value in the previous document plus the
 * last-three-months figure, and copies monthly sums into the obligation section. calcAuto runs
 * next, and calcStarLast finally copies the period totals. getPrevValue finds the previous value
 * through an XPath that getPath builds from the field's ancestor panels and tabs. loadReferences
 * caches fields 110–113 and 120–123, which check later reads. xmlLoadFromDoc loads each section
 * and creates one cloned tab control per "РасчСВ_ОПС_ОМС" node.
 */
using CommonLib.util;
using CommonWpfLib.utils;
using System;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Xml;
using System.Collections.Generic;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake.boxes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.shematron;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fns.rsv
{
    public class NoRaschsv501n : generic_nbo_reorg
    {
        /// <summary>
        /// Cached by loadReferences from the "ОбязПлатСВ" section. check reads them, so
        /// loadReferences must run before check.
        /// </summary>
        PanelMul panelУплПревОСС;
        /// <summary>
        /// Fields with ids 110–113. Each one pairs with the field ten higher (110 with 120, and so
        /// on), and check lets only one field of a pair be filled.
        /// </summary>
        TextBox1 tb110, tb111, tb112, tb113;
        TextBox1 tb120, tb121, tb122, tb123;

        /// <summary>
        /// Checks the reorganisation code against the INN and KPP fields. Code "0" forbids both.
        /// Any other non-blank code except "9" requires both. A blank code with INN or KPP filled
        /// is an error.
        /// </summary>
        protected override void checkFormReorg(List<ErrorItem> list)
        {
            // Returns with no errors unless abn.isUl() is true.
            if (!abn.isUl()) return;
            String kodReorg = tbFormReorg.getText();
            if (tbFormReorg.IsEmpty && (!tbInnReorg.IsEmpty || !tbKppReorg.IsEmpty))
            {
                addError(list, tbFormReorg, "Не выбрано значение, хотя заполнены ИНН или КПП");
            }
            if (kodReorg == "0" && !tbInnReorg.IsEmpty) addError(list, tbInnReorg, "должен отсутствовать если", tbFormReorg, "равен 0");
            if (kodReorg == "0" && !tbKppReorg.IsEmpty) addError(list, tbKppReorg, "должен отсутствовать если", tbFormReorg, "равен 0");
            // при 1,2,3 и т.д.
            if (!String.IsNullOrWhiteSpace(kodReorg) && kodReorg != "0" && kodReorg != "9")
            {
                // One message array serves both the INN error and the KPP error, so they read the
                // same.
                object[] arr = new object[] { "обязателен при", tbFormReorg, "не равном 0 или 9" };
                if (tbInnReorg.IsEmpty)
                {
                    ErrorItem error = ErrorItem.create(tbInnReorg, arr);
                    list.Add(error);
                }
                if (tbKppReorg.IsEmpty)
                {
                    ErrorItem error = ErrorItem.create(tbKppReorg, arr);
                    list.Add(error);
                }
            }
        }


        /// <summary>
        /// Calculation order matters. calcStar fills period totals and monthly paid sums before
        /// calcAuto runs. calcStarLast reads the totals after calcAuto, so anything calcAuto
        /// produced is included.
        /// </summary>
        protected override void calc1()
        {
            base.calc1();

            // This document may be null. getPrevValue then treats every previous value as 0.
            XmlDocument docPrev = FormInfo.getPreviosDocHard();

            calcStar(docPrev);
            calcAuto();

            calcStarLast();
        }

        /// <summary>
        /// Adds up "НачислСВ/СумВсегоПер" of the ОПС and ОМС parts across every "РасчСВ_ОПС_ОМС"
        /// tab. The sums go into the matching "СумСВУплПер" fields. It then sends the ОСС total for
        /// the whole period to one of two fields, according to its "Признак" flag.
        /// </summary>
        private void calcStarLast()
        {

            double s60_11 = 0;
            double s60_12 = 0;
            List<TabControl1> tabs1 = getInnerTabControls("РасчСВ_ОПС_ОМС");
            // Each tab adds its figures. With two tabs holding 100 and 250, s60_11 ends as 350.
            tabs1.ForEach(t =>
            {
                PanelMul raschSvOps = t.PanelFirst.findPanelByTagName("РасчСВ_ОПС");
                PanelMul temp = raschSvOps.findPanelByTagName("НачислСВ");
                string sum1 = temp.findTextBoxValueByTagNameTrimmed("СумВсегоПер");
                s60_11 += getD(sum1);
                PanelMul raschSvOms = t.getPanelByTagName("РасчСВ_ОМС");
                temp = raschSvOms.findPanelByTagName("НачислСВ");
                string sum2 = temp.findTextBoxValueByTagNameTrimmed("СумВсегоПер");
                s60_12 += getD(sum2);
            });
            // The ОСС period total and its flag come from the "УплВсегоПер" row, and the flag
            // decides below which output field gets the total.
            PanelMul razdelOss = getRazdelByTagName(tab1, "РасчСВ_ОСС.ВНМ");
            PanelMul uplSvPrev = razdelOss.findPanelByTagName("УплСВПрев");
            string sum3 = uplSvPrev.findPanelByTagName("УплВсегоПер").findTextBoxValueByTagNameTrimmed("Сумма");
            string priz1 = uplSvPrev.findPanelByTagName("УплВсегоПер").findTextBoxValueByTagNameTrimmed("Признак");
            double sum63 = getD(sum3);

            // обяз плат
            PanelMul razdelObyaz = findRazdelByTagNameStart("ОбязПлатСВ");
            PanelMul uplPerOps = razdelObyaz.findPanelByTagName("УплПерОПС");
            TextBox1 t110 = uplPerOps.findTextBoxByTagName("СумСВУплПер");
            // Fields are written only when AC is true on them. This check recurs on every write in
            // this file.
            if (t110.AC)
            {
                t110.Text = s60_11.ToString();
            }
            PanelMul uplPerOms = razdelObyaz.findPanelByTagName("УплПерОМС");
            TextBox1 t111 = uplPerOms.findTextBoxByTagName("СумСВУплПер");
            if (t111.AC)
            {
                t111.Text = s60_12.ToString();
            }
            PanelMul uplPerOss = razdelObyaz.findPanelByTagName("УплПревОСС").findPanelByTagName("УплПерОСС");
            TextBox1 s71 = uplPerOss.findTextBoxByTagName("СумСВУплПер");
            PanelMul prevRashOss = razdelObyaz.findPanelByTagName("УплПревОСС").findPanelByTagName("ПревРасхОСС");
            TextBox1 s73 = prevRashOss.findTextBoxByTagName("ПревРасхСВПер");
            // Both ОСС target fields are cleared first, so switching the flag between "1" and "2"
            // leaves no stale value in the other field. Any other flag leaves both empty.
            if (s71.AC)
                s71.Text = ""; if (s73.AC) s73.Text = "";
            // Flag "1" puts the total into the paid field s71. Flag "2" puts it into the
            // excess-expense field s73.
            if (priz1 == "1")
            {
                if (s71.AC)
                {
                    s71.Text = sum63.ToString();
                }
            }
            else if (priz1 == "2")
            {
                if (s73.AC)
                {
                    s73.Text = sum63.ToString();
                }
            }

        }

        /// <summary>
        /// For every row listed in panels11, panels12 and panels13 whose "СумВсегоПер" field is AC,
        /// sets that field to the previous document's value plus the row's "СумВсегоПосл3М". It
        /// also sums the three monthly amounts of the ОПС and ОМС "НачислСВ" panels across all
        /// tabs. Finally it routes each of the three ОСС monthly payments by its "Признак".
        /// </summary>
        private void calcStar(XmlDocument docPrev)
        {
            double s46_1Ab = 0;
            double s46_2Ab = 0;
            double s46_3Ab = 0;
            double s60_1Ab = 0;
            double s60_2Ab = 0;
            double s60_3Ab = 0;

            // The row panels in the ОПС, ОМС and ОСС parts whose period totals are carried
            // forward. The three lists differ, so a row that is absent from a list is left
            // untouched.
            List<String> panels11 = new List<string>() { "ВыплНачислФЛ", "НеОбложенСВ", "БазПревышОПС", "НачислСВНеПрев", "НачислСВПрев" };
            List<String> panels12 = new List<string>() { "ВыплНачислФЛ", "НеОбложенСВ", "НачислСВ" };
            List<String> panels13 = new List<string>("ВыплНачислФЛ,НеОбложенСВ,БазПревышСВ,НачислСВ,ПроизвРасхСО".Split(','));
            List<TabControl1> tabs1 = getInnerTabControls("РасчСВ_ОПС_ОМС");
            // The ОПС monthly amounts sum1..sum3 are read before the row loop and added to the s46
            // totals after it. The ОМС amounts feed the s60 totals.
            tabs1.ForEach(t =>
            {
                PanelMul raschSvOps = t.PanelFirst.findPanelByTagName("РасчСВ_ОПС");
                PanelMul temp = raschSvOps.findPanelByTagName("НачислСВ");
                string sum1 = temp.findTextBoxValueByTagNameTrimmed("Сум1Посл3М");
                string sum2 = temp.findTextBoxValueByTagNameTrimmed("Сум2Посл3М");
                string sum3 = temp.findTextBoxValueByTagNameTrimmed("Сум3Посл3М");
                string sum60 = temp.findTextBoxValueByTagNameTrimmed("СумВсегоПер");
                PanelMul strokaOps;
                foreach (string item in panels11)
                {
                    strokaOps = raschSvOps.findPanelByTagName(item);
                    TextBox1 sum1За3м = strokaOps.findTextBoxByTagName("СумВсегоПосл3М");
                    TextBox1 sumВсегоПер = strokaOps.findTextBoxByTagName("СумВсегоПер");
                    if (!sumВсегоПер.AC)
                    {
                        continue;
                    }
                    double val1 = getD(sum1За3м.Text);
                    // Returns 0 when there is no previous document or no matching attribute. The
                    // row then simply gets its last-three-months value.
                    double valPrev = getPrevValue(docPrev, sumВсегоПер);
                    valPrev += val1;
                    // For example, a previous value of 1000.5 and a three-month value of 200 give
                    // 1200.5. Any comma from the current culture becomes a dot, so the field holds
                    // "1200.5".
                    sumВсегоПер.Text = valPrev.ToString().Replace(",", ".");
                }
                s46_1Ab += getD(sum1);
                s46_2Ab += getD(sum2);
                s46_3Ab += getD(sum3);
                PanelMul raschSvOms = t.getPanelByTagName("РасчСВ_ОМС");
                temp = raschSvOms.findPanelByTagName("НачислСВ");
                sum1 = temp.findTextBoxValueByTagNameTrimmed("Сум1Посл3М");
                sum2 = temp.findTextBoxValueByTagNameTrimmed("Сум2Посл3М");
                sum3 = temp.findTextBoxValueByTagNameTrimmed("Сум3Посл3М");
                s60_1Ab += getD(sum1);
                s60_2Ab += getD(sum2);
                s60_3Ab += getD(sum3);
                PanelMul strokaOms;
                foreach (string item in panels12)
                {
                    strokaOms = raschSvOms.findPanelByTagName(item);
                    TextBox1 sum1За3м = strokaOms.findTextBoxByTagName("СумВсегоПосл3М");
                    TextBox1 sumВсегоПер = strokaOms.findTextBoxByTagName("СумВсегоПер");
                    if (!sumВсегоПер.AC)
                    {
                        continue;
                    }
                    double val1 = getD(sum1За3м.Text);
                    double valPrev = getPrevValue(docPrev, sumВсегоПер);
                    valPrev += val1;
                    sumВсегоПер.Text = valPrev.ToString().Replace(",", ".");
                }
            });

            // обяз плат
            PanelMul razdelObyaz = findRazdelByTagNameStart("ОбязПлатСВ");
            PanelMul uplPerOps = razdelObyaz.findPanelByTagName("УплПерОПС");
            // The per-month ОПС totals are written into the obligation section, but only to fields
            // that are AC.
            uplPerOps.setValueToTextBoxByTagNameIfAC("СумСВУпл1М", s46_1Ab.ToString());
            uplPerOps.setValueToTextBoxByTagNameIfAC("СумСВУпл2М", s46_2Ab.ToString());
            uplPerOps.setValueToTextBoxByTagNameIfAC("СумСВУпл3М", s46_3Ab.ToString());

            PanelMul uplPerOms = razdelObyaz.findPanelByTagName("УплПерОМС");
            uplPerOms.setValueToTextBoxByTagNameIfAC("СумСВУпл1М", s60_1Ab.ToString());
            uplPerOms.setValueToTextBoxByTagNameIfAC("СумСВУпл2М", s60_2Ab.ToString());
            uplPerOms.setValueToTextBoxByTagNameIfAC("СумСВУпл3М", s60_3Ab.ToString());

            PanelMul razdelOss = getRazdelByTagName(tab1, "РасчСВ_ОСС.ВНМ");
            PanelMul uplSvPrev = razdelOss.findPanelByTagName("УплСВПрев");
            // Each of the three monthly payment rows has an amount and a "Признак" flag. They are
            // read as trimmed text and later copied unchanged.
            string sum86 = uplSvPrev.findPanelByTagName("Упл1Посл3М").findTextBoxValueByTagNameTrimmed("Сумма");
            string sum87 = uplSvPrev.findPanelByTagName("Упл2Посл3М").findTextBoxValueByTagNameTrimmed("Сумма");
            string sum88 = uplSvPrev.findPanelByTagName("Упл3Посл3М").findTextBoxValueByTagNameTrimmed("Сумма");

            string priz1 = uplSvPrev.findPanelByTagName("Упл1Посл3М").findTextBoxValueByTagNameTrimmed("Признак");
            string priz2 = uplSvPrev.findPanelByTagName("Упл2Посл3М").findTextBoxValueByTagNameTrimmed("Признак");
            string priz3 = uplSvPrev.findPanelByTagName("Упл3Посл3М").findTextBoxValueByTagNameTrimmed("Признак");

            // выплата
            PanelMul strokaOss;
            // Carries the ОСС rows forward the same way as the ОПС and ОМС rows, using the single
            // ОСС section instead of the tabs.
            foreach (string item in panels13)
            {
                strokaOss = razdelOss.findPanelByTagName(item);
                TextBox1 sum1За3м = strokaOss.findTextBoxByTagName("СумВсегоПосл3М");
                TextBox1 sumВсегоПер = strokaOss.findTextBoxByTagName("СумВсегоПер");
                if (!sumВсегоПер.AC)
                {
                    continue;
                }
                double val1 = getD(sum1За3м.Text);
                double valPrev = getPrevValue(docPrev, sumВсегоПер);
                valPrev += val1;
                sumВсегоПер.Text = valPrev.ToString().Replace(",", ".");
            }
            // упл
            PanelMul uplPerOss = razdelObyaz.findPanelByTagName("УплПревОСС").findPanelByTagName("УплПерОСС");
            PanelMul prevRashOss = razdelObyaz.findPanelByTagName("УплПревОСС").findPanelByTagName("ПревРасхОСС");
            TextBox1 s36 = uplPerOss.findTextBoxByTagName("СумСВУпл1М");
            TextBox1 s37 = uplPerOss.findTextBoxByTagName("СумСВУпл2М");
            TextBox1 s38 = uplPerOss.findTextBoxByTagName("СумСВУпл3М");
            TextBox1 s41 = prevRashOss.findTextBoxByTagName("ПревРасхСВ1М");
            TextBox1 s42 = prevRashOss.findTextBoxByTagName("ПревРасхСВ2М");
            TextBox1 s43 = prevRashOss.findTextBoxByTagName("ПревРасхСВ3М");


            // All six monthly targets are cleared before routing. A month whose flag is neither
            // "1" nor "2" therefore ends with both its fields empty.
            s36.setTextIfAC(""); s37.setTextIfAC(""); s38.setTextIfAC("");
            s41.setTextIfAC(""); s42.setTextIfAC(""); s43.setTextIfAC("");

            // For each month, flag "1" fills the paid field (s36–s38) and flag "2" fills the
            // excess-expense field (s41–s43).
            if (priz1 == "1")
                s36.setTextIfAC(sum86);
            else
            if (priz1 == "2")
            s41.setTextIfAC(sum86);

            if (priz2 == "1")
            s37.setTextIfAC(sum87); 
            else
            if (priz2 == "2")
                s42.setTextIfAC(sum87);

            if (priz3 == "1")
            s38.setTextIfAC(sum88);
            else
            if (priz3 == "2")
            s43.setTextIfAC(sum88);
        }




        /// <summary>
        /// Short form that always looks the value up under "ОбязПлатСВ".
        /// </summary>
        private double getPrevValue(XmlDocument docPrev, TextBox1 tsum)
        {
            return getPrevValue(docPrev, tsum, false);
        }
        /// <summary>
        /// Prefixes the relative path from getPath with the document root. shortPath true stops at
        /// "РасчетСВ". Otherwise the path also passes through "ОбязПлатСВ".
        /// </summary>
        private double getPrevValue(XmlDocument docPrev, TextBox1 tsum, Boolean shortPath)
        {
            string path = getPath(tsum);
            string path0 = shortPath ? "Файл[1]/Документ[1]/РасчетСВ[1]/" : "Файл[1]/Документ[1]/РасчетСВ[1]/ОбязПлатСВ[1]/";
            path = path0 + path;
            double d = 0;
            if (docPrev != null)
            {
                // The selected node is cast to XmlAttribute because getPath always ends the path
                // with an "@" attribute step. A blank value parses to 0 through getD.
                XmlNode attr = docPrev.SelectSingleNode(path);
                if (attr != null)
                {
                    String sval = ((XmlAttribute)attr).Value;
                    d = getD(sval);
                }
            }
            return d;
        }
        String getPath(TextBox1 tsum)
        {
            List<string> list = new List<string>();
            List<DependencyObject> ls = CommonHelper.getAncestors(tsum);
            Boolean wasTab = false;
            foreach (DependencyObject d in ls)
            {
                if (d is PanelMul)
                {
                    list.Insert(0, ((PanelMul)d).TagName + "[1]");
                }
                // At a tab-control ancestor, the entry most recently put at the front is dropped
                // unless it is the "РасчСВ_ОМС" panel. The tab is then placed in the path with its
                // 1-based position among all sections of the same first-panel tag. The attribute
                // step is added at this point, and wasTab stops it being added a second time at
                // the end.
                if (d is WpfFormsLib.classes.fake.TabControl1)
                {
                    if (!list[0].StartsWith("РасчСВ_ОМС[")) list.RemoveAt(0); else { }
                    WpfFormsLib.classes.fake.TabControl1 tabCurr = d as WpfFormsLib.classes.fake.TabControl1;
                    string tagnameTab = tabCurr.PanelFirst.TagName;
                    Grid grid = tabCurr.Parent as Grid;
                    TabItem item = grid.Parent as TabItem;
                    List<FrameworkElement> ls2 = getRazdelsAll(tab1);
                    int k = 1;
                    // The count k starts at 1 and grows for every earlier tab with the same tag.
                    // When tabCurr is the third such tab, k reaches 3 and the step becomes
                    // "РасчСВ_ОПС_ОМС[3]" when that is its tag.
                    foreach (FrameworkElement ed in ls2)
                    {
                        if (ed is WpfFormsLib.classes.fake.TabControl1 && ((WpfFormsLib.classes.fake.TabControl1)ed).PanelFirst.TagName == tagnameTab)
                        {
                            if (ed == tabCurr)
                            {
                                break;
                            }
                            k++;
                        }
                    }
                    list.Insert(0, tagnameTab + "[" + k.ToString() + "]");
                    list.Add("@" + tsum.TagName);
                    wasTab = true;
                }
            }
            // Without any tab ancestor, the path is made only of "[1]" panel steps plus the
            // attribute.
            if (!wasTab)
            {
                list.Add("@" + tsum.TagName);
            }
            return String.Join("/", list);
        }

        /// <summary>
        /// Null, empty or whitespace text counts as 0. Any other text is parsed with
        /// CommonUtils.getDoubleFromAnyCulture, so "1.5" and "1,5" can both be read.
        /// </summary>
        private double getD(string s)
        {
            if (String.IsNullOrWhiteSpace(s)) return 0;
            return CommonUtils.getDoubleFromAnyCulture(s);
        }

        protected override string getFilePrefix()
        {
            return "NO_RASCHSV";
        }
        protected override string getFioTag()
        {
            return "ФИОИП";
        }

        protected override string getVersForm()
        {
            return "5.01";
        }

        protected override string getMainNodeName()
        {
            return "РасчетСВ";
        }

        /// <summary>
        /// Panels write their own XML tags through procTags and log into sbResLog. Every other
        /// element falls back to the base writer.
        /// </summary>
        public override void processTags(XmlTextWriter w, UIElement ui)
        {
            if (ui is PanelMul)
            {
                PanelMul pan = ui as PanelMul;
                pan.procTags(w, this, sbResLog, "");
            }
            else
            {
                base.processTags(w, ui);
            }
        }

        /// <summary>
        /// Adds this form's rules after the base checks. Fields 110–113 and 120–123 come from
        /// loadReferences, and their rules apply only while "ОбязПлатСВ" is not excluded.
        /// </summary>
        public override List<ErrorItem> check()
        {
            List<ErrorItem> list = base.check();

            checkEmptyRazdels(list, null);

            checkPomestu(list);

            PanelMul razdelObyaz = findRazdelByTagNameStart("ОбязПлатСВ");
            if (!razdelObyaz.Excluded)
            {
                // Filling both fields of a pair gives two errors, one on each field, so each field
                // shows why it is wrong.
                if (tb110.IsNonEmpty && tb120.IsNonEmpty) addError(list, tb110, "не должно заполняться при заполненной строке 120");
                if (tb111.IsNonEmpty && tb121.IsNonEmpty) addError(list, tb111, "не должно заполняться при заполненной строке 121");
                if (tb112.IsNonEmpty && tb122.IsNonEmpty) addError(list, tb112, "не должно заполняться при заполненной строке 122");
                if (tb113.IsNonEmpty && tb123.IsNonEmpty) addError(list, tb113, "не должно заполняться при заполненной строке 123");

                if (tb120.IsNonEmpty && tb110.IsNonEmpty) addError(list, tb120, "не должно заполняться при заполненной строке 110");
                if (tb121.IsNonEmpty && tb111.IsNonEmpty) addError(list, tb121, "не должно заполняться при заполненной строке 111");
                if (tb122.IsNonEmpty && tb112.IsNonEmpty) addError(list, tb122, "не должно заполняться при заполненной строке 112");
                if (tb123.IsNonEmpty && tb113.IsNonEmpty) addError(list, tb123, "не должно заполняться при заполненной строке 113");

                // Only while the "УплПревОСС" panel is auto-active, at least one field of each
                // pair is required. Both empty again gives one error per field.
                if (panelУплПревОСС.AutoActive)
                {
                    string temp1 = "обязательно к заполнению при незаполненной строке ";
                    if (tb110.IsEmpty && tb120.IsEmpty) addError(list, tb110, temp1 + "120");
                    if (tb111.IsEmpty && tb121.IsEmpty) addError(list, tb111, temp1 + "121");
                    if (tb112.IsEmpty && tb122.IsEmpty) addError(list, tb112, temp1 + "122");
                    if (tb113.IsEmpty && tb123.IsEmpty) addError(list, tb113, temp1 + "123");

                    if (tb120.IsEmpty && tb110.IsEmpty) addError(list, tb120, temp1 + "110");
                    if (tb121.IsEmpty && tb111.IsEmpty) addError(list, tb121, temp1 + "111");
                    if (tb122.IsEmpty && tb112.IsEmpty) addError(list, tb122, temp1 + "112");
                    if (tb123.IsEmpty && tb113.IsEmpty) addError(list, tb123, temp1 + "113");
                }
            }
            checkDataRozd(list);

            check_dataDoc_OtchetGod(list);

            check_razdel3_period_month(list);
            check_inn_titul(list);
            return list;
        }

        /// <summary>
        /// Runs only when the first panel tagged TAG_NPFL is visible. It applies a fixed Tester
        /// pattern to "ИННФЛ" on that panel. A failure gives an error whose first element is the
        /// INN box, and the entered value appears in the message.
        /// </summary>
        private void check_inn_titul(List<ErrorItem> a)
        {
            PanelMul[] pans = findPanelMulByTagname(pageFirst, TAG_NPFL);
            PanelMul pan = pans[0];
            if (pan.Visibility != Visibility.Visible) return;
            String pattern1 = "(substring([@ИННФЛ],3,10)!=1234567890) and (substring([@ИННФЛ],3,10)!=000000000000) and (substring([@ИННФЛ],1,2)!=90) and (substring([@ИННФЛ],1,2)!=93) and (substring([@ИННФЛ],1,2)!=94) and (substring([@ИННФЛ],1,2)!=95) and (substring([@ИННФЛ],1,2)!=96) and (substring([@ИННФЛ],1,2)!=98)";
            Tester te = new Tester();

            TextBox1 tb = pan.findAtribByTagNameWithRefs("ИННФЛ") as TextBox1;
            object[] arr = { "Не выполнено условие к значению элемента", tb, "при значении, равном", tb.Text };

            ErrorItem er = te.run(pattern1, arr, pans[0], this);
            if (er != null)
            {
                er.setFirstElement(tb);
                a.Add(er);
            }

        }


        public override void afterRefSelected(string[] sarr, Button btn)
        {
            base.afterRefSelected(sarr, btn);
        }
        protected override void afterRefPressed(TextBox1 textBox1, Button btn, string valNew, string valOld, string[] sarr)
        {
            base.afterRefPressed(textBox1, btn, valNew, valOld, sarr);
        }

        /// <summary>
        /// The reporting year must lie between 2017 and the year of "ДатаДок1", both included. With
        /// a document dated in 2021, the year 2022 fails and 2017 passes. No date, empty text or a
        /// non-integer year ends the check silently.
        /// </summary>
        private void check_dataDoc_OtchetGod(List<ErrorItem> a)
        {
            TextBox1 tb1 = findTextBoxByIdFree(pageFirst, "ОтчетГод");
            ITagableAttrib tnod = findAtribByIdFree(pageFirst, "ДатаДок1");
            DatePicker1 dtp1 = tnod as DatePicker1;
            if (!dtp1.SelectedDate.HasValue) return;
            if (tb1.IsEmpty) return;
            int i;
            if (!int.TryParse(tb1.Text, out i)) return;
            int year = dtp1.SelectedDate.Value.Year;
            Boolean valid = i >= 2017 && i <= year;
            if (!valid)
            {
                addError(a, tb1, "должен быть больше или равен 2017 и быть меньше или равен году в поле", dtp1);
            }
        }

        /// <summary>
        /// For every auto-active "СвВыплМК" panel inside each "ПерсСвСтрахЛиц" section, Tester
        /// checks "Месяц" against the "Период" three levels up. The pattern groups the months by
        /// quarter and gives each quarter three allowed period codes, as the message spells out.
        /// </summary>
        private void check_razdel3_period_month(List<ErrorItem> a)
        {

            PanelMul[] razdelsPers = getRazdelsByTagName(tab1, "ПерсСвСтрахЛиц");
            foreach (PanelMul panel1 in razdelsPers)
            {
                IEditableAtrib period_tag = panel1.findAtribByTagName("Период");
                List<PanelMul> pans = panel1.findPanelsByTagName("СвВыплМК");
                foreach (PanelMul panel2 in pans)
                {
                    if (!panel2.AutoActive) continue;
                    IEditableAtrib m_tag = panel2.findAtribByTagName("Месяц");
                    String pattern1 = "(([@Месяц]=01 or [@Месяц]=02 or [@Месяц]=03 ) and ( [../../../@Период]=21 or [../../../@Период]=51 or [../../../@Период]=83 ) ) or ( ( [@Месяц]=04 or [@Месяц]=05 or [@Месяц]=06 ) and ( [../../../@Период]=31 or [../../../@Период]=52 or [../../../@Период]=84 ) ) or ( ( [@Месяц]=07 or [@Месяц]=08 or [@Месяц]=09 ) and ( [../../../@Период]=33 or [../../../@Период]=53 or [../../../@Период]=85 ) ) or " +
                        "\t( ( [@Месяц]=10 or [@Месяц]=11 or [@Месяц]=12 ) and ( [../../../@Период]=34 or [../../../@Период]=90 or [../../../@Период]=86))";
                    Tester te = new Tester();
                    ErrorItem er = te.run(pattern1, new object[] { "Не выполнено условие к значению элемента ",
                        (m_tag as FrameworkElement), ", при значении элемента", (period_tag as FrameworkElement), "равном", period_tag.getText()
                        , "(Для периодов 21,51,83 допустимы месяцы 01,02,03; для периодов 31,52,84 допустимы месяцы 04,05,06; для периодов 33,53,85 допустимы месяцы 07,08,09; для периодов 34,90,86 допустимы месяцы 10,11,12)" }
                        , panel2, this);
                    if (er != null)
                    {
                        a.Add(er);
                    }
                }
            }

        }

        /// <summary>
        /// Caches fields 110–113 and 120–123 and the "УплПревОСС" panel by id after the base loads
        /// its references. check depends on this having run.
        /// </summary>
        protected override void loadReferences()
        {
            base.loadReferences();

            PanelMul razdelObyaz = getRazdelByTagName(tab1, "ОбязПлатСВ");
            tb110 = razdelObyaz.findTextBoxById("110");
            tb111 = razdelObyaz.findTextBoxById("111");
            tb112 = razdelObyaz.findTextBoxById("112");
            tb113 = razdelObyaz.findTextBoxById("113");

            tb120 = razdelObyaz.findTextBoxById("120");
            tb121 = razdelObyaz.findTextBoxById("121");
            tb122 = razdelObyaz.findTextBoxById("122");
            tb123 = razdelObyaz.findTextBoxById("123");
            panelУплПревОСС = razdelObyaz.findPanelByTagName("УплПревОСС");
        }

        /// <summary>
        /// Nothing is checked while "ПоМесту" is empty. Values "124" and "240" require the
        /// "ОбязПлатСВ_КФХ" section. Any other value requires "ОбязПлатСВ" and forbids exporting
        /// the КФХ section.
        /// </summary>
        private void checkPomestu(List<ErrorItem> a)
        {
            TextBox1 tb = findTextBoxById(pageFirst, "ПоМесту");
            if (tb.IsNonEmpty)
            {
                PanelMul razdelObyaz = findRazdelByTagNameStart("ОбязПлатСВ");
                PanelMul razdelKfh = findRazdelByTagNameStart("ОбязПлатСВ_КФХ");
                if (tb.Text == "124" || tb.Text == "240")
                {
                    if (razdelKfh.Excluded) addError(a, razdelKfh, "при значении поля", tb, "равном 124 или 240, раздел 2 обязателен");
                }
                else
                {
                    if (!razdelKfh.Excluded) addError(a, razdelKfh, "при значении поля", tb, "не равном 124 или 240, раздел 2 не может выгружаться");
                    if (razdelObyaz.Excluded) addError(a, razdelObyaz, "при значении поля", tb, "не равном 124 или 240, раздел 1 обязателен");
                }
            }
        }


        /// <summary>
        /// Only the page with index 1 is skipped during loading.
        /// </summary>
        protected override bool isLoadPage(int i, XmlAttribute aId, XmlAttribute aTag)
        {
            if (i == 1) return false;
            return true;
        }
        /// <summary>
        /// Fills the tab's first panel with its state from the XML node, then loads the ОМС, ОПС428
        /// and ДСО sub-sections under it. Every ДСО tab item that was created gets the fake
        /// tab-item template.
        /// </summary>
        private void loadPril1TabControl(TabControl1 tabCurr, XmlNode n)
        {
            setValuesToPanelWithStatesFull(tabCurr.PanelFirst, n);
            xmlLoadRazdel(tabCurr, n, "РасчСВ_ОМС");
            xmlLoadRazdel(tabCurr, n, "РасчСВ_ОПС428");
            List<TabItem> tabItems = xmlLoadRazdel(tabCurr, n, "РасчСВ_ДСО");
            if (tabItems != null)
            {
                for (int i = 0; i < tabItems.Count; i++)
                {
                    tabItems[i].Template = TabControlFake.getTemplateForTabItem();
                }
            }
        }

        /// <summary>
        /// Adds one extra period choice to the base list, picked by the index of the form's current
        /// period. Index 0 appends the "83" entry and index 3 appends the "86" entry.
        /// </summary>
        protected override string[] filterRefPeriod(string[] sarr1, string[] sa, string[] arr2)
        {
            string[] arr = base.filterRefPeriod(sarr1, sa, arr2);
            List<string> list = new List<string>(arr);
            int index = PeriodItem.getIndexOfPeriod(FormInfo.PeriodOnForm.Period);
            List<string> rat = new List<string>();
            rat.Add("83-1 квартал при снятии с учета, в качестве индивидуального предпринимателя (главы крестьянского (фермерского) хозяйства)");
            rat.Add("84-полугодие при снятии с учета, в качестве индивидуального предпринимателя (главы крестьянского (фермерского) хозяйства)");
            rat.Add("85-9 месяцев при снятии с учета, в качестве индивидуального предпринимателя (главы крестьянского (фермерского) хозяйства)");
            rat.Add("86-год при снятии с учета, в качестве индивидуального предпринимателя (главы крестьянского (фермерского) хозяйства)");
            list.Add(rat[index]);
            return list.ToArray();
        }

        protected override String getRefContentPeriodsReorg()
        {
            return base.getRefContentReorgDefaultKvartal();
        }
        protected override string getRefContentPeriods()
        {
            return base.getPerContKvartNarastItog();
        }

        protected override string getOtchestvo()
        {
            return "* наименование обособленного подразделения указывается при наличии\r\n** отчество указывается при наличии (относится ко всем листам документа)";
        }

        protected override string TAG_NPFL
        {
            get { return "НПИП"; }
        }

        protected override string getHashtagForKbk()
        {
            return "rsv";
        }

        /// <summary>
        /// Returns after the base load if "Документ/РасчетСВ" is missing. Otherwise the sections
        /// are loaded in a fixed order. Each "РасчСВ_ОПС_ОМС" node is paired by index with a cloned
        /// tab control, and a null clone is skipped.
        /// </summary>
        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            base.xmlLoadFromDoc(doc);

            XmlNode node = doc.DocumentElement.SelectSingleNode("Документ/РасчетСВ");
            if (node == null) return;

            xmlLoadRazdel(node, "ОбязПлатСВ");

            XmlNode obPlat = node.SelectSingleNode("ОбязПлатСВ");
            if (obPlat != null)
            {
                XmlNodeList prilsOpsOmsNodes = obPlat.SelectNodes("РасчСВ_ОПС_ОМС");

                if (prilsOpsOmsNodes.Count > 0)
                {
                    List<TabControl1> cloned = getClonedTabControls(prilsOpsOmsNodes);
                    for (int i = 0; i < cloned.Count; i++)
                    {
                        TabControl1 tabCurr = cloned[i];
                        if (tabCurr != null)
                        {
                            loadPril1TabControl(tabCurr, prilsOpsOmsNodes[i]);
                        }
                    }
                }

                xmlLoadRazdel(obPlat, "РасчСВ_ОСС.ВНМ");
                xmlLoadRazdel(obPlat, "РасхОССЗак");
                xmlLoadRazdel(obPlat, "ВыплФинФБ");

                xmlLoadRazdel(obPlat, "ПравТариф3.1.427");
                xmlLoadRazdel(obPlat, "ПравТариф5.1.427");
                xmlLoadRazdel(obPlat, "ПравТариф7.1.427");
                xmlLoadRazdel(obPlat, "СвПримТариф9.1.427");

                xmlLoadRazdel(obPlat, "СвПримТариф2.2.425");

                xmlLoadRazdel(obPlat, "СвПримТариф1.3.422");

                // When only "СправФормОбуч" has text, "СправСтудОтряд" is excluded, so just one of
                // the pair stays active.
                PanelMul svPrimTarif = findRazdelByTagNameStart("СвПримТариф1.3.422");
                PanelMul p1 = svPrimTarif.findPanelByTagName("СправСтудОтряд");
                PanelMul p2 = svPrimTarif.findPanelByTagName("СправФормОбуч");
                if (p1.IsEmptyText && !p2.IsEmptyText) p1.Excluded = true;
            }

            xmlLoadRazdel(node, "ОбязПлатСВ_КФХ");

            XmlNodeList pers = node.SelectNodes("ПерсСвСтрахЛиц");
            xmlLoadRazdel(tab1, pers, "ПерсСвСтрахЛиц");

            PanelMul razdelTarif = getRazdelByTagName(tab1, "СвПримТариф1.3.422");
            List<PanelMul> pansSprav = razdelTarif.findPanelsByTagName("СведОбуч");
            // Repeats the either/or rule for every "СведОбуч" panel. The filled panel stays and
            // the other is excluded. When both or neither have text, the panel keeps its state.
            foreach (PanelMul panel in pansSprav)
            {
                PanelMul re1 = panel.findPanelByTagName("СправСтудОтряд");
                PanelMul re2 = panel.findPanelByTagName("СправФормОбуч");
                if (!re1.IsEmptyText && !re2.IsEmptyText) continue;
                if (!re1.IsEmptyText)
                {
                    re1.Excluded = false;
                    re2.Excluded = true;
                }
                else if (!re2.IsEmptyText)
                {
                    re2.Excluded = false;
                    re1.Excluded = true;
                }
            }
        }

        /// <summary>
        /// Excluding or including one of the two reference panels goes through
        /// excludeAnotherAtSameParent under "СведОбуч". Toggling "ОбязПлатСВ" also changes the
        /// "razdel1" sections and the "РасчСВ_ОПС_ОМС" tabs.
        /// </summary>
        public override void OnPanelExcluding(PanelMul p)
        {
            base.OnPanelExcluding(p);
            if (p.TagName == "СправСтудОтряд" || p.TagName == "СправФормОбуч")
            {
                excludeAnotherAtSameParent(p, "СправСтудОтряд", "СправФормОбуч", "СведОбуч");
            }
            else if (p.TagName == "ОбязПлатСВ")
            {
                List<PanelMul> pans = getPrils();
                List<TabControl1> tabs = getInnerTabControls("РасчСВ_ОПС_ОМС");
                if (p.Excluded)
                {
                    pans.ForEach(p1 => { p1.Excluded = true; });
                    tabs.ForEach(p1 => { p1.Excluded = true; });
                }
                else
                {
                    // On inclusion, every "razdel1" section is excluded again except the first.
                    // All inner tabs become active again.
                    pans.ForEach(p1 => { p1.Excluded = true; });
                    pans[0].Excluded = false;
                    tabs.ForEach(p1 => { p1.Excluded = false; });
                }
            }
        }
        /// <summary>
        /// Gathers, in the order processRazdels visits them, every section whose Ref equals
        /// "razdel1".
        /// </summary>
        List<PanelMul> getPrils()
        {
            List<PanelMul> list = new List<PanelMul>();
            processRazdels(p => { if (p.Ref != null && p.Ref == "razdel1") { list.Add(p); } });
            return list;
        }


        /// <summary>
        /// Calculated items are created as CalcedItem3, which receives the form's tab1.
        /// </summary>
        protected override CalcedItemGeneric getCalcItem(IEditableAtrib t1, FrameworkElement feRoot1, FormProcGeneric proc1)
        {
            return new CalcedItem3(t1, feRoot1, proc1, tab1);
        }

        /// <summary>
        /// The birth date in each active "ПерсСвСтрахЛиц" section must come earlier in year and
        /// month than "ДатаДок1". With a document from May 2020, a birth in May 2020 fails, April
        /// 2020 passes and July 2019 passes. Nothing is checked while the document date is empty.
        /// </summary>
        private void checkDataRozd(List<ErrorItem> a)
        {
            DatePicker1 dataDoc = findDatePickerById(base.PageFirst, "ДатаДок1");
            if (!dataDoc.SelectedDate.HasValue) return;
            DateTime dt = dataDoc.SelectedDate.Value;
            PanelMul[] razdelsPers = getRazdelsByTagName(tab1, "ПерсСвСтрахЛиц");
            foreach (PanelMul d in razdelsPers)
            {
                if (d.Excluded)
                {
                    continue;
                }
                DatePicker1 dataRozd = findDatePickerById(d, "ДатаРождR3");
                if (dataRozd.SelectedDate.HasValue)
                {
                    Boolean valid = true;
                    DateTime dt2 = dataRozd.SelectedDate.Value;
                    if (dt2.Month >= dt.Month) valid = (dt2.Year < dt.Year);
                    else valid = (dt2.Year <= dt.Year);
                    if (!valid)
                    {
                        addError(a, dataRozd, "Год и месяц должны быть меньше чем год и месяц в", dataDoc);
                    }
                }

            }
        }

        /// <summary>
        /// End-date pickers get the sibling start date as their minimum, so an end date cannot be
        /// set before its start date.
        /// </summary>
        protected override void setHandlerDatePicker(DatePicker1 dt)
        {
            base.setHandlerDatePicker(dt);

            if (dt.TagName == "ДатаКонДейст")
            {
                dt.RestrictorMin = @"[..\ДатаНачДейст]";
            }
            if (dt.TagName == "ДатаКонЧлКФХ")
            {
                dt.RestrictorMin = @"[..\ДатаНачЧлКФХ]";
            }
        }

        /// <summary>
        /// Fills person fields from the chosen employee only for the id_emplo button. The birth
        /// year and date are cleared when no date is known. Any failure is shown as a message
        /// instead of being thrown.
        /// </summary>
        internal void setEmplo(RefButton b, WpfFormsLib.classes.nabivalka.abn.EmploItem e)
        {
            if (b.Id != null && b.Id.Equals("id_emplo"))
            {
                try
                {
                    // Person fields are looked up in the nearest parent PanelMul of the button.
                    // The name parts sit in its "ФИО" sub-panel.
                    PanelMul pf = PanelMul.getFirstParentPanelMul(b);
                    PanelMul p1 = pf.findPanelByTagName("ФИО");
                    p1.setValueToTextBoxByTagName("Фамилия", e.Fam);
                    p1.setValueToTextBoxByTagName("Имя", e.Ima);
                    p1.setValueToTextBoxByTagName("Отчество", e.Otch);
                    pf.setValueToTextBoxByTagName("ИННФЛ", e.Inn);
                    pf.setValueToTextBoxByTagName("СНИЛС", e.Snils);
                    pf.setValueToTextBoxByTagName("СерНомДок", e.SerNom);
                    pf.setValueToTextBoxByTagName("Гражд", e.Grazhd);
                    if (e.Date1.HasValue)
                    {
                        DateTime dt = e.Date1.Value;
                        string Год = dt.Year.ToString();
                        pf.setValueToTextBoxByTagName("ГодРожд", Год);
                        // The birth date is written in the current culture's short date format.
                        // The birth year goes into its own field.
                        pf.setValueToAnyAtribByTagName("ДатаРожд", dt.ToShortDateString());
                    }
                    else
                    {
                        pf.setValueToTextBoxByTagName("ГодРожд", "");
                        pf.setValueToAnyAtribByTagName("ДатаРожд", "");
                    }
                }
                catch (Exception ex)
                {
                    engineLib.tell(ex.Message);
                }

            }
        }

        /// <summary>
        /// Uses the same "ФИОИП" tag as getFioTag.
        /// </summary>
        protected override string getFioTagName_In_INNFL_TAG()
        {
            return "ФИОИП";
        }
    }
}
