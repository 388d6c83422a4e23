/*
 * Defines the income tax declaration form, which writes an XML document whose main node is Прибыль
 * and whose file prefix is NO_PRIB. check() runs the base validation and then a fixed series of
 * private checks. They all append to one shared error list, and most of them branch on the text of
 * tbPoMestu and tbPeriod. The period reference lists are free text strings chosen by whether the
 * form's period category is quarterly or monthly. calc_02_100 derives field 100 of a sheet by
 * summing signed values from several sections. loadReferences turns off auto calculation of
 * НалБазаОрг after the base references load.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;

#endregion

namespace WpfFormsRes.forms.fns.prib {
    public class NoPrib507 : generic_nbo_reorg {
        /// <summary>
        /// check8_кодОснования treats a section as conflicting when any ОснСделКонтр value is in
        /// this list and another one is in list13.
        /// </summary>
        private List<string> list12 = new List<string> { "122", "123" };
        private List<string> list13 = "131,132,133,134,135".Split(',').ToList();
        /// <summary>
        /// Tag names of the panels that check3_6 warns about when they are excluded while tbPoMestu
        /// is 218.
        /// </summary>
        private List<string> list2_6 = new List<string> { "РасчНалГруп", "ДохРасхУчГрупНБ" };
        /// <summary>
        /// tbPoMestu values for which subsection 1.1 (НалПУАв) must be empty rather than filled.
        /// </summary>
        private List<string> poMestu1 = "231|229|235".Split('|').ToList();
        /// <summary>
        /// tbPeriod values that, like tbPoMestu 231, forbid filled subsection 1.2 (НалПУМес)
        /// panels.
        /// </summary>
        private List<string> periods1 = "34|46|50|68".Split('|').ToList();

        #region

        protected override string getVersForm() {
            return "5.07";
        }

        protected override string getFilePrefix() {
            return "NO_PRIB";
        }

        /// <summary>
        /// A PanelMul writes its own tags through procTags and passes along the shared result log;
        /// every other element falls back to the base writer.
        /// </summary>
        public override void processTags(XmlTextWriter w, UIElement ui) {
            var p1 = ui as PanelMul;
            if (p1 is null)
                base.processTags(w, ui);
            else
                p1.procTags(w, this, sbResLog, "");
        }

        #endregion

        protected override bool IsFormHasAlterNalPuAtribs() {
            return true;
        }

        #region check

        /// <summary>
        /// The order here sets the order of errors in the returned list, because every helper
        /// appends to res.
        /// </summary>
        public override List<ErrorItem> check() {
            var res = base.check();
            checkNalPu(res);

            List<string> exnaps = null;
            // When tbPoMestu is a valid 229 and tbPeriod is a valid 34, НалПУ is handed to
            // checkEmptyRazdels as an exception; in every other case null is passed.
            if (tbPoMestu.IsNonEmpty && tbPoMestu.check() is null && tbPoMestu.Text.Equals("229")
                && tbPeriod.IsNonEmpty && tbPeriod.check() is null
                && tbPeriod.Text == "34") {
                exnaps = new List<string> { "НалПУ" };
            }

            checkEmptyRazdels(res, exnaps);
            checkLastPage(res);
            checkList2OrPril5(res);
            check_приложение4кЛисту02(res);
            check3_6(res);
            check8_кодОснования(res);
            return res;
        }


        /// <summary>
        /// Each ДохРасхКор section is judged on its own. For example, codes 122 and 131 in the same
        /// section give an error, while 122 and 123 do not, and blank values are ignored.
        /// </summary>
        private void check8_кодОснования(List<ErrorItem> res) {
            var rs1 = getRazdelsByTagName(tab1, "ДохРасхКор");
            foreach (var p1 in rs1) {
                var list = p1.getAllAtribsByTagName("ОснСделКонтр");
                var has1 = false;
                var has2 = false;
                foreach (var a in list) {
                    var s1 = a.getText();
                    if (string.IsNullOrWhiteSpace(s1)) continue;
                    if (list12.Contains(s1)) has1 = true;
                    if (list13.Contains(s1)) has2 = true;
                }

                if (has2 && has1) {
                    addError(res, p1, "Код основания отнесения сделки к контролируемой: не допускается одновременное указание кодов 122-123 и 131-135");
                }
            }
        }

        /// <summary>
        /// This check only warns, and it runs only when tbPoMestu passes its own check and equals
        /// 218.
        /// </summary>
        private void check3_6(List<ErrorItem> res) {
            if (tbPoMestu.IsNonEmpty) {
                var s = tbPoMestu.check();
                if (s is not null) return;
                if (tbPoMestu.Text != "218") return;
                var ls = getInnerTabControls("РасчНал");
                foreach (var t1 in ls) {
                    var ps = t1.getPanels();
                    foreach (var p1 in ps) {
                        if (list2_6.Contains(p1.TagName) && p1.Excluded) {
                            addErrorWarn(res, p1, "Приложение включается в декларацию, если код по месту нахождения = 218");
                        }
                    }
                }
            }
        }

        private List<TabControl1> getTabControlsList2() {
            return getInnerTabControls("РасчНал");
        }

        private void check_приложение4кЛисту02(List<ErrorItem> res1) {
            // For any tbPeriod outside this list, for example 21, every included УбытУменНБ panel
            // under the РасчНал tabs gets a warning.
            var ss = "13,21,16,34,46,68,50,37,59".Split(',').ToList();
            var b = ss.Contains(tbPeriod.Text);
            if (!b) {
                var ls = getTabControlsList2();
                foreach (var t1 in ls) {
                    var ps = getRazdelsByTagName(t1, "УбытУменНБ");
                    foreach (var p1 in ps) {
                        if (!p1.Excluded) addErrorWarn(res1, p1, "включается в состав Декларации только за I квартал и налоговый период");
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for tbPoMestu 235, 238 or 231. In those cases neither list 2 nor
        /// appendix 5 has to be included.
        /// </summary>
        private bool getMinimum() {
            if (tbPoMestu.IsEmpty) return false;
            var s1 = tbPoMestu.getText();
            return s1 == "235" || s1 == "238" || s1 == "231";
        }

        /// <summary>
        /// Counts the included РасчНал tab controls and the included РаспрНалСубРФ sections. The
        /// errors are attached to the first РасчНал tab control.
        /// </summary>
        private void checkList2OrPril5(List<ErrorItem> res1) {
            var ls2 = getInnerTabControls("РасчНал");
            var lss1 = ls2.Where(a => !a.Excluded).ToList();
            var rs3 = getRazdelsByTagName(tab1, "РаспрНалСубРФ");
            var lrs1 = rs3.Where(a => !a.Excluded).ToList();
            var b1 = getMinimum();
            // Having neither is an error only when getMinimum is false. Having both is an error
            // whatever tbPoMestu holds.
            if (!b1 && lss1.Count == 0 && lrs1.Count == 0) {
                addError(res1, ls2[0], "Должен быть включен или лист 2 или приложение 5 к листу 2");
            }
            else if (lss1.Count > 0 && lrs1.Count > 0) {
                addError(res1, ls2[0], "Не могут быть одновременно включены лист 2 и приложение 5 к листу 2");
            }
        }

        /// <summary>
        /// Skips excluded or empty СведДохФЛ sections. The three address and income blocks are then
        /// required according to the Гражд, СтатусНП and Тип attributes.
        /// </summary>
        private void checkLastPage(List<ErrorItem> res) {
            var ss = getRazdelsByTagName(tab1, "СведДохФЛ");
            foreach (var f in ss) {
                if (f.Excluded || f.IsEmptyText) continue;
                var p31 = f.findPanelByTagName("АдрМЖИно");
                var p32 = f.findPanelByTagName("АдрМЖРФ");
                var p33 = f.findPanelByTagName("ДохНалПер");
                var i1 = f.findAtribById("Гражд");
                var i2 = f.findAtribById("СтатусНП");
                var i3 = f.findAtribById("Тип");
                // With a citizenship other than 643, at least one of the two address blocks must
                // be filled. If neither is, the error is attached to the foreign address panel.
                if (i1.getText() != "643" && p32.IsEmptyText && p31.IsEmptyText)
                    addError(res, p31,
                        "Блок [Адрес места жительства за пределами Российской Федерации] обязателен к заполнению, если значение элемента Гражданство не равно 643 и при этом не заполнен блок [Адрес места жительства (места пребывания) налогоплательщика в Российской Федерации]");
                // Either citizenship 643 or status 1 makes the Russian address block mandatory on
                // its own.
                if ((i1.getText() == "643" || i2.getText() == "1") && p32.IsEmptyText)
                    addError(res, p32,
                        "Блок [Адрес места жительства (места пребывания) налогоплательщика в Российской Федерации] обязателен, если Статус=1 или Гражданство=643");
                if (i3.getText() != "99" && p33.IsEmptyText)
                    addError(res, p33,
                        "Блок [Общие суммы дохода и налога по итогам налогового периода] обязателен, если Тип не равен 99");
            }
        }

        /// <summary>
        /// These rules run only when tbPoMestu holds a value that passes its own check. The KPP
        /// based rules are skipped when getKpp56 returns null.
        /// </summary>
        protected override void checkPoMestu(List<ErrorItem> res) {
            if (tbPoMestu.IsNonEmpty && tbPoMestu.check() is null) {
                var kpp1 = getKpp56();
                if (kpp1 is not null) {
                    if (tbPoMestu.Text == "213" && kpp1 != "50")
                        addError(res, tbPoMestu, "может принимать значение 213 только если 5 и 6 знак в КПП равны 50");
                    // According to the error text, 218 is accepted only when characters 5 and 6 of
                    // the KPP are 01, 50 or 4U.
                    var b2 = kpp1 == "4U" || kpp1 == "50" || kpp1 == "01";
                    if (tbPoMestu.Text == "218" && !b2)
                        addError(res, tbPoMestu, "может принимать значение 218 только если 5 и 6 знак в КПП равны 01, 50 или 4U");
                }

                // 229 and 234 are accepted only with tbPeriod 34 or 50, and this rule applies
                // whatever the KPP is.
                if (tbPoMestu.Text == "229" || tbPoMestu.Text == "234") {
                    var b1 = tbPeriod.Text == "34" || tbPeriod.Text == "50";
                    if (!b1)
                        addError(res, tbPoMestu, "может принимать значение 229 или 234 только если", tbPeriod,
                            "равен 34 или 50");
                }
            }
        }

        /// <summary>
        /// Validates the НалПУ section and its three subsections against tbPoMestu and tbPeriod. It
        /// does nothing when tbPoMestu is empty or fails its own check.
        /// </summary>
        private void checkNalPu(List<ErrorItem> res) {
            if (tbPoMestu.IsNonEmpty) {
                var s = tbPoMestu.check();
                if (s is not null) return;
                var ppu = findRazdelByTagNameStart("НалПУ");
                // An excluded НалПУ is reported unless tbPoMestu is 229. Either way, an excluded
                // section then skips every subsection rule below.
                if (ppu.Excluded && !tbPoMestu.Text.Equals("229")) {
                    addError(res, ppu, "может быть отключен, только если значение поля", tbPoMestu, "равно 229");
                }

                if (ppu.Excluded) return;

                var h1 = new PanelsHolder(ppu, "НалПУАв");
                // For 231, 229 or 235, every filled НалПУАв panel is an error. For any other
                // value, every empty one is an error.
                if (poMestu1.Contains(tbPoMestu.Text)) {
                    if (h1.CountFull > 0) {
                        addErrors(res, h1.ListFull,
                            "подраздел 1.1 должен отсутствовать если значение поля", tbPoMestu, "содержит одно из значений: " + string.Join(" | ", poMestu1));
                    }
                }
                else {
                    if (h1.CountEmpty > 0) {
                        addErrors(res, h1.ListEmpty,
                            "подраздел 1.1 обязателен к заполнению при текущем значении поля", tbPoMestu);
                    }
                }

                var h2 = new PanelsHolder(ppu, "НалПУМес");
                // Only filled НалПУМес panels are reported, and no rule here requires them to be
                // filled. For example, tbPeriod 46 with any tbPoMestu rejects them.
                if (tbPoMestu.Text == "231" || periods1.Contains(tbPeriod.Text)) {
                    if (h2.CountFull > 0) {
                        addErrors(res, h2.ListFull,
                            "подраздел 1.2 должен отсутствовать, если значение поля", tbPoMestu, "равно 231 или значение поля", tbPeriod, "содержит одно из значений: " + string.Join(" | ", periods1));
                    }
                }

                var h3 = new PanelsHolder(ppu, "НалПУПроц");
                // Subsection 1.3 is mandatory only for tbPoMestu 231, and nothing here forbids it
                // for other values.
                if (tbPoMestu.Text == "231") {
                    if (h3.CountEmpty > 0) {
                        addErrors(res, h3.ListEmpty,
                            "подраздел 1.3 обязателен к заполнению, если значение поля", tbPoMestu, "равно 231");
                    }
                }
            }
        }

        /// <summary>
        /// Splits the panels with one tag name into empty and filled lists once, at construction.
        /// Later edits to the panels do not change the counts.
        /// </summary>
        private class PanelsHolder {
            private List<PanelMul> empty;
            private List<PanelMul> full;

            public int CountEmpty => empty.Count;
            public int CountFull => full.Count;

            public PanelsHolder(PanelMul p2, string s) {
                var ps = p2.findPanelsByTagName(s);
                empty = ps.Where(p => p.IsEmptyText).ToList();
                full = ps.Where(p => !p.IsEmptyText).ToList();
            }

            /// <summary>
            /// Each access builds a new list upcast to UIElement, so that it can be passed to
            /// addErrors.
            /// </summary>
            public List<UIElement> ListFull => full.Select(a => (UIElement)a).ToList();

            public List<UIElement> ListEmpty => empty.Select(a => (UIElement)a).ToList();
        }

        #endregion

        protected override string getMainNodeName() {
            return "Прибыль";
        }

        #region init, load

        public override void init(XmlDocument doc) {
            base.init(doc);
        }

        public override void xmlLoadFromDoc(XmlDocument doc) {
            base.xmlLoadFromDoc(doc);
            xmlLoadAuto(doc);
        }

        #endregion

        #region periods

        /// <summary>
        /// Monthly consolidated group codes 57 to 68, used when the form's period category is not
        /// quarterly.
        /// </summary>
        private string getRefContentReorgMonth() {
            var ss = "57–один месяц по консолидированной группе налогоплательщиков\r\n58–два месяца по консолидированной группе налогоплательщиков\r\n59–три месяца по консолидированной группе налогоплательщиков\r\n60–четыре месяца по консолидированной группе налогоплательщиков\r\n61–пять месяцев по консолидированной группе налогоплательщиков\r\n62–шесть месяцев по консолидированной группе налогоплательщиков\r\n63–семь месяцев по консолидированной группе налогоплательщиков\r\n64–восемь месяцев по консолидированной группе налогоплательщиков\r\n65–девять месяцев по консолидированной группе налогоплательщиков\r\n66–десять месяцев по консолидированной группе налогоплательщиков\r\n67–одиннадцать месяцев по консолидированной группе налогоплательщиков\r\n68–год по консолидированной группе налогоплательщиков";
            return getRefStringFromFreeStrings(ss);
        }

        protected override string getRefContentReorgDefaultKvartal() {
            var ss = "13–первый квартал по консолидированной группе налогоплательщиков\r\n14–полугодие по консолидированной группе налогоплательщиков\r\n15–девять месяцев по консолидированной группе налогоплательщиков\r\n16–год по консолидированной группе налогоплательщиков";
            return getRefStringFromFreeStrings(ss);
        }

        /// <summary>
        /// Picks the quarterly consolidated list (13 to 16) when the period category is Kvart, and
        /// the monthly one otherwise.
        /// </summary>
        protected override string getRefContentPeriodsReorg() {
            if (FormInfo.PeriodOnForm.Period.Cat == PerCat.Kvart)
                return getRefContentReorgDefaultKvartal();
            return getRefContentReorgMonth();
        }

        protected override string getPerContKvart() {
            var s = "21–первый квартал\r\n31–полугодие\r\n33–девять месяцев\r\n34–год";
            return getRefStringFromFreeStrings(s);
        }

        protected override string getPerContMonth() {
            var s = "35–один месяц\r\n36–два месяца\r\n37–три месяца\r\n38–четыре месяца\r\n39–пять месяцев\r\n40–шесть месяцев\r\n41–семь месяцев\r\n42–восемь месяцев\r\n43–девять месяцев\r\n44–десять месяцев\r\n45–одиннадцать месяцев\r\n46–год";
            return getRefStringFromFreeStrings(s);
        }

        // данные части списка периодов
        protected override string getRefContentPeriods() {
            if (FormInfo.PeriodOnForm.Period.Cat == PerCat.Kvart) {
                return getPerContKvart();
            }

            return getPerContMonth();
        }

        /// <summary>
        /// Code 50 is appended after the base filtering, so it is always offered whatever the base
        /// kept.
        /// </summary>
        protected override string[] filterRefPeriod(string[] sarr1, string[] sa, string[] arr2) {
            var ss1 = base.filterRefPeriod(sarr1, sa, arr2);
            var list = new List<string>(ss1);
            list.Add("50–последний налоговый период при реорганизации (ликвидации) организации");
            return list.ToArray();
        }

        #endregion

        #region calc

        protected override void calc1() {
            base.calc1();
        }

        /// <summary>
        /// Forces a leading minus on non-blank text. For example, " 500 " becomes "-500", "-3"
        /// stays "-3", and blank input comes back unchanged.
        /// </summary>
        private string minusIfNotEmpty(string s) {
            if (string.IsNullOrWhiteSpace(s)) return s;
            s = s.Trim();
            if (!s.StartsWith("-"))
                s = "-" + s;
            return s;
        }

        /// <summary>
        /// Sums signed values into field 100 of the sheet's first panel. Nothing is done when the
        /// tab control or that panel is excluded.
        /// </summary>
        private void calc_02_100(TabControl1 t) {
            if (t.Excluded) return;
            var ss = t.PanelFirst.findTextBoxValueByTagNameTrimmed("ТипНП");
            if (!t.PanelFirst.Excluded) {
                var s400 = "0";
                var s060 = t.PanelFirst.findTextBoxValueTrimmed("060");
                var s070 = t.PanelFirst.findTextBoxValueTrimmed("070");
                var s080 = t.PanelFirst.findTextBoxValueTrimmed("080");

                var ls = new List<string>();

                // РасхРеалВнеРеал
                if (!string.IsNullOrWhiteSpace(ss)) {
                    var ps = getRazdelsByTagNameFilteredId(t, "РасхРеалВнеРеал", "ТипНП", ss);
                    if (ps is not null && ps.Length > 0) {
                        s400 = ps[0].findTextBoxValueTrimmed("400");
                    }
                }

                // 060 is added as is, while 070, 080 and 400 are subtracted, unless a value
                // already starts with a minus, in which case it is kept as is.
                ls.Add(s060);
                ls.Add(minusIfNotEmpty(s070));
                ls.Add(minusIfNotEmpty(s080));
                ls.Add(minusIfNotEmpty(s400));

                var ps1 = getRazdelsByTagName(tab1, "НалБазОпОсобН");
                foreach (var p in ps1) {
                    if (p.Excluded) {
                        continue;
                    }

                    var s = p.findTextBoxValueTrimmed("100");
                    if (!string.IsNullOrWhiteSpace(s) && !s.StartsWith("-")) ls.Add(s);
                }

                var ps3 = getRazdelsByTagName(tab1, "ДохРасНалБазаНПФ");
                foreach (var p in ps3) {
                    if (p.Excluded) {
                        continue;
                    }

                    var s = p.findTextBoxValueTrimmed("530");
                    if (!string.IsNullOrWhiteSpace(s)) ls.Add(s);
                }

                long a = 0;
                for (var i = 0; i < ls.Count; i++) {
                    if (string.IsNullOrWhiteSpace(ls[i])) ls[i] = "0";
                    // Blank entries count as zero. long.Parse throws FormatException on any text
                    // that is not an integer.
                    var n = long.Parse(ls[i]);
                    a += n;
                }

                // Example: 060=1000, 070=300, 080=200, 400=100 gives 400, which is written. A sum
                // of zero or less writes an empty string instead.
                var ss1 = "";
                if (a > 0) ss1 = a.ToString();
                t.PanelFirst.setValueToTextBoxByIdIfAC("100", ss1);
            }
        }

        /// <summary>
        /// Sets КолПрил of each included РасчНалГруп to the number of its РасчНалУчГруп panels. For
        /// example, three such panels give "3".
        /// </summary>
        private void calc_02_6a(TabControl1 t) {
            var ps = getRazdelsByTagName(t, "РасчНалГруп");
            foreach (var p in ps) {
                if (p.Excluded == false) {
                    var ps1 = p.findPanelsByTagName("РасчНалУчГруп");
                    p.setValueToTextBoxByIdIfAC("КолПрил", ps1.Count + "");
                }
            }
        }

        /// <summary>
        /// Every calculated item is built as a CalcedItem3 that also receives tab1.
        /// </summary>
        protected override CalcedItemGeneric getCalcItem(IEditableAtrib t1, FrameworkElement feRoot1, FormProcGeneric proc1) {
            return new CalcedItem3(t1, feRoot1, proc1, tab1);
        }

        #endregion

        public override void OnPanelExcluding(PanelMul p) {
            base.OnPanelExcluding(p);
        }

        /// <summary>
        /// Must run after base.loadReferences. It indexes ls[0], so it expects at least one СведКИК
        /// tab control.
        /// </summary>
        protected override void loadReferences() {
            base.loadReferences();

            // делаем поле НалБазаОрг некорректируемым
            var ls = getInnerTabControls("СведКИК");
            var p = getRazdelByTagName(ls[0], "РасчУбытУмНБ");
            var p1 = p.findPanelByTagName("ОстУбытНачПерГод");

            var p2 = getRazdelByTagName(tab1, "РаспрНалСубРФ");
            var t1 = p2.findTextBoxById("НалБазаОрг");
            // Clearing both CanAC and AC switches off the current auto calculation and stops the
            // user from turning it back on.
            t1.CanAC = false;
            t1.AC = false;
        }

        protected override string getHashtagForKbk() {
            return "prib";
        }


        /// <summary>
        /// Rejects every abonent that is not a legal entity before any base rule is applied.
        /// </summary>
        public override bool IsGoodAbonentType(Abonent a) {
            if (!a.isUl()) return false;
            return base.IsGoodAbonentType(a);
        }
    }
}
