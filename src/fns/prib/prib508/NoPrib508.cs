/*
 * Validates a form hierarchy and reports problems into a shared list of PanelError. The
 * constructor fills map1, which links macro names to handler methods. controlManual runs the base
 * checks first, then a fixed series of document-wide rules on ПоМесту, Период, КПП and which
 * sections are included or excluded. Last, it walks every tab's attributes and sends each
 * attribute whose Check text is wrapped in '#' to the matching map1 handler. Each of those
 * handlers adds an error only when the attribute it checks is filled. Other overrides change how
 * the НалПУ section is handled during empty checks and traversal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WpfFormsLib.forms;
using WpfFormsLib.classes.nabivalka.panelext;
using System.Windows;

namespace WpfFormsRes.forms.fns.prib.prib508
{
    public class NoPrib508 : proc2018_hierar
    {
        /// <summary>
        /// Keys are the macro names found between the '#' marks of an attribute's Check text. Each
        /// handler gets the result list, the attribute being checked and the panel that owns it.
        /// The constructor fills this dictionary with Add, which throws if a key is repeated.
        /// </summary>
        protected Dictionary<string, Action<List<PanelError>, PanelAtrib, PanelLight>> map1 = new Dictionary<string, Action<List<PanelError>, PanelAtrib, PanelLight>>();

        /// <summary>
        /// Период codes for which subsection 1.2 (НалПУМес) must be absent. checkNalPu_1_2 joins
        /// the same list into its error text, so the message always matches the codes tested.
        /// </summary>
        List<string> periods1 = new List<string>("34|46|50|68".Split('|'));
        /// <summary>
        /// ПоМесту codes for which subsection 1.1 (НалПУАв) must be absent. Each call builds a new
        /// list, and subclasses can override it.
        /// </summary>
        protected virtual List<string> getPoMestuFor1_1()
        { return new List<string>("231|229|235".Split('|')); }
        /// <summary>
        /// ПоМесту codes for which checkList2OrPril5 does not demand list 2 or appendix 5.
        /// </summary>
        List<string> listForlist2 = new List<string>() { "231", "235", "238", "218" };
        /// <summary>
        /// Two groups of ОснСделКонтр codes. check8_кодОснования rejects a ДохРасхКор section that
        /// uses codes from both groups.
        /// </summary>
        List<string> list12 = new List<string>() { "122", "123" };
        List<string> list13 = new List<string>("131,132,133,134,135".Split(','));

        /// <summary>
        /// Each handler is registered under the exact name used in the Check text, without the '#'
        /// marks. A name with no entry here is reported as an error by controlManual.
        /// </summary>
        public NoPrib508()
        {
            map1.Add("9_b1_110", f9_b1_110);
            map1.Add("list_02_290", f_list_02_290);
            map1.Add("2_320", f_2_320);
            map1.Add("2_4_160", f_2_4_160);
            map1.Add("chk_5_11", f_chk_5_11);
            map1.Add("chk_5_13", f_chk_5_13);
            map1.Add("checkb2", f_checkb2);
            map1.Add("checkb3", f_checkb3);
        }

        void f_chk_5_13(List<PanelError> res, PanelAtrib a, PanelLight p)
        {
            // The ВидОпер value is found through a path expression resolved from this attribute
            // and panel. A filled attribute is rejected only when that value is exactly "2".
            string s = getAtrValue("[@#ВидОпер]", a, p);
            if (s == "2")
                if (!a.IsEmpty)
                    addErrorHierarObjects(res, p, a, "при коде 2 по реквизиту ВидОперации не заполняется");
        }
        void f_chk_5_11(List<PanelError> res, PanelAtrib a, PanelLight p)
        {
            // Same rule as f_chk_5_13, but it fires when ВидОпер is "3".
            string s = getAtrValue("[@#ВидОпер]", a, p);
            if (s == "3")
                if (!a.IsEmpty)
                    addErrorHierarObjects(res, p, a, "при коде 3 по реквизиту ВидОперации не заполняется");
        }
        void f_2_4_160(List<PanelError> res, PanelAtrib a, PanelLight pp)
        {
            // Allows a filled value only when Период is one of 34, 16, 46, 68 or 50. For example,
            // Период "21" with a filled field gives an error. This is the reverse of
            // f_list_02_290, which forbids the same five codes.
            PanelLight doc = getRazdelByAbsoluteTag("Документ");
            string s = doc.getAtribValueByTagname("Период");
            bool bb = s == "34" || s == "16" || s == "46" || s == "68" || s == "50";
            if (!bb)
                if (!a.IsEmpty)
                    addErrorHierarObjects(res, pp, a, "Заполняется при составлении декларации за налоговый период");
        }
        void f_2_320(List<PanelError> res, PanelAtrib a, PanelLight pp)
        {
            // Allows a filled value only when Период is 43, 45, 65, 67, 33 or 15. Any other code,
            // including an empty Период, makes a filled field an error.
            PanelLight doc = getRazdelByAbsoluteTag("Документ");
            string s = doc.getAtribValueByTagname("Период");
            bool bb = s == "43" || s == "45" || s == "65" || s == "67" || s == "33" || s == "15";
            if (!bb)
                if (!a.IsEmpty)
                    addErrorHierarObjects(res, pp, a, "заполняется за 9 или 11 месяцев");
        }
        void f_list_02_290(List<PanelError> res, PanelAtrib a, PanelLight pp)
        {
            // Forbids a filled value exactly when Период is one of the five codes that f_2_4_160
            // requires.
            PanelLight doc = getRazdelByAbsoluteTag("Документ");
            string s = doc.getAtribValueByTagname("Период");
            bool bb = s == "34" || s == "16" || s == "46" || s == "68" || s == "50";
            if (bb)
                if (!a.IsEmpty)
                    addErrorHierarObjects(res, pp, a, "Строка не заполняется в декларации за налоговый период");
        }

        #region macros
        int getMax1()
        {
            // The threshold depends on the year parsed from YearFromTitle, and int.Parse throws if
            // that text is not a whole number. The three ranges cover every year, so the starting
            // value is always replaced: 2014 gives 50000000, 2016 gives 30000000 and 2020 gives
            // 10000000.
            int year = int.Parse(YearFromTitle);
            int mm = 101;
            if (year <= 2015)
                mm = 50000000;
            if (year == 2016)
                mm = 30000000;
            if (year >= 2017)
                mm = 10000000;
            return mm;
        }
        string get_descrB2()
        {
            // This message is shared by f_checkb2 and f_checkb3 and lists the same yearly
            // thresholds that getMax1 returns.
            return "не заполняются в случае, если сумма показателей строки 140 Раздела Б2 Листа 09 Декларации и строки 070 Раздела Б3 Листа 09 Декларации, заполненных в отношении данной контролируемой иностранной компании, не превышает:\r\n" +
                "            50 000 000,00 рублей – при расчете прибыли за 2015 год,\r\n" +
                "            30 000 000,00 рублей – при расчете прибыли за 2016 год,\r\n" +
                "            10 000 000,00 рублей – при расчете прибыли за 2017 и последующие годы.";
        }
        void f_checkb2(List<PanelError> res, PanelAtrib a, PanelLight p)
        {
            // Adds the attribute's own 140 value to the 070 attribute of the absolute section
            // РасчОперЦБ; an empty value counts as 0. The filled attribute is an error when the
            // sum does not exceed the year's threshold and both values are non-negative. For
            // example, for 2018 with 140 = 4000000 and 070 = 5000000, the sum 9000000 ≤ 10000000,
            // so a filled field is reported.
            int max1 = getMax1();
            int i140 = getAtrValueInt("[@#140]", a, p);
            PanelAtrib atrib070 = getAtribFromAbsoluteRazdelAndId("РасчОперЦБ", "070");
            int i070 = getAtrValueInt(atrib070);
            bool b1 = (i140 + i070 > max1);
            // A negative value on either side turns the rule off, so no error is added.
            bool b2 = (i140 >= 0 && i070 >= 0);
            if (!b1 && b2)
                if (!a.IsEmpty)
                    addErrorHierarObjects(res, p, a, get_descrB2());
        }
        void f_checkb3(List<PanelError> res, PanelAtrib a, PanelLight p)
        {
            int max1 = getMax1();
            PanelLight pr = getRazdelByAbsoluteTag("РасчНал2.1.309.1");
            PanelAtrib atr = pr.getAtribByIdFromDeep("140");
            int i140 = getAtrValueInt(atr);
            int i070 = getAtrValueInt("[@#070]", a, p);
            bool b1 = (i140 + i070 > max1);
            bool b2 = (i140 >= 0 && i070 >= 0);
            if (!b1 && b2)
                if (!a.IsEmpty)
                    addErrorHierarObjects(res, p, a, get_descrB2());
        }

        void f9_b1_110(List<PanelError> res, PanelAtrib a, PanelLight p)
        {
            // Works like f_checkb2, but it computes the threshold inline and compares only the
            // ПрибРуб value reached by the relative path. For example, for 2015 with ПрибРуб
            // 60000000, the value exceeds 50000000 and no error is added; with 40000000 a filled
            // field is reported.
            string descr = "не заполняются в случае, если значение показателя строки 100 не превышает:\r\n50 000 000,00 рублей – при расчете прибыли за 2015 год,\r\n30 000 000,00 рублей – при расчете прибыли за 2016 год,\r\n10 000 000,00 рублей – при расчете прибыли за 2017 и последующие годы";
            int year = int.Parse(YearFromTitle);
            int mm = 101;
            if (year <= 2015)
                mm = 50000000;
            if (year == 2016)
                mm = 30000000;
            if (year >= 2017)
                mm = 10000000;
            int i100 = getAtrValueInt("[..\\@ПрибРуб]", a, p);
            bool b1 = (i100 > mm);
            bool b2 = (i100 >= 0);
            if (!b1 && b2)
                if (!a.IsEmpty)
                    addErrorHierarObjects(res, p, a, descr);
        }
        #endregion
        

        #region base-temp
        int getAtrValueInt(PanelAtrib a)
        {
            // An empty attribute reads as 0. Any other text goes to int.Parse, which throws on
            // text that is not an integer or is too large for int.
            if (a.IsEmpty)
                return 0;
            else
                return int.Parse(a.Value);
        }
        int getAtrValueInt(string s, PanelAtrib a, PanelLight p)
        {
            // A null, empty or whitespace-only resolved value reads as 0. Anything else is parsed
            // and can throw in the same way.
            string s2 = getAtrValue(s, a, p);
            if (string.IsNullOrWhiteSpace(s2))
                return 0;
            else
                return int.Parse(s2);
        }
        string getAtrValue(string s, PanelAtrib a, PanelLight p)
        {
            // The error output of CalcedUni2.getAtrib is not used here. Only the Value of the
            // attribute it returns is passed on.
            PanelError err;
            PanelAtrib atr = CalcedUni2.getAtrib(s, a, this, p, out err);
            return atr.Value;
        }
        PanelAtrib getPeriod()
        {
            // Период and ПоМесту are read from the absolute section Документ, which the rules in
            // this class use as their document-wide settings.
            PanelLight pl = getRazdelByAbsoluteTag("Документ");
            return pl.getAtribByTagname("Период");
        }
        PanelAtrib getPoMestu()
        {
            PanelLight pl = getRazdelByAbsoluteTag("Документ");
            return pl.getAtribByTagname("ПоМесту");
        }
        protected string getKpp566()
        {
            // Returns the 5th and 6th characters of КПП (Substring(4, 2)) only when the value is
            // exactly 9 characters long; otherwise it returns null. For example, "12345AB89" gives
            // "5A".
            PanelLight pl = getRazdelByAbsoluteTag("Документ");
            PanelAtrib atrKpp = pl.getAtribByTagname("КПП");
            if (atrKpp.Value.Length != 9)
                return null;
            return atrKpp.Value.Substring(4, 2);
        }
        #endregion base-temp

        #region additional
        #region preCheck
        protected override bool isUploadEmptyAlways(PanelLight panelLight)
        {
            // НалПУ is never uploaded empty on this form. Every other panel follows the base
            // decision.
            if (panelLight.TagName == "НалПУ")
            {
                return false;
            }
            return base.isUploadEmptyAlways(panelLight);
        }
        protected override bool isPassRazdelCheckOfEmpty(PanelLight p)
        {
            // For НалПУ the result is true only when ПоМесту is filled, Период is "34" and ПоМесту
            // is "229" or "235". A blank ПоМесту or any other combination gives false.
            if (p.TagName == "НалПУ")
            {
                PanelLight pt = getRazdelByAbsoluteTag("Документ");
                PanelAtrib atrPoMestu = pt.getAtribByTagname("ПоМесту");
                string poMestu = atrPoMestu.Value;
                if (string.IsNullOrWhiteSpace(poMestu))
                    return false;
                PanelAtrib atrPeriod = pt.getAtribByTagname("Период");
                if (atrPeriod.Value == "34" && (poMestu == "229" || poMestu == "235"))
                    return true;
                return false;
            }
            return base.isPassRazdelCheckOfEmpty(p);
        }
        protected override void runThruPanelsManual(PanelLight spravka, int vkladkaIndex)
        {
            // After the base traversal of the root Файл panel, the first НалПУ panel found under
            // Документ/Прибыль is marked AutoActive. Indexing [0] requires that path to return at
            // least one panel.
            base.runThruPanelsManual(spravka, vkladkaIndex);
            if (spravka.TagName == "Файл")
            {
                List<PanelLight> pnls = spravka.getPanelsByXPathFull("Документ/Прибыль/НалПУ");
                pnls[0].AutoActive = true;
            }
        }
        #endregion preCheck
        #region showIfCheckError
        /// <summary>
        /// Splits the direct child panels that have a given tag into two groups: those whose full
        /// text is exactly "" and those with any text. Text made only of whitespace counts as full.
        /// </summary>
        protected class PanelsHolder
        {
            List<PanelLight> empty;
            List<PanelLight> full;
            public int CountEmpty
            { get { return empty.Count; } }
            public int CountFull
            { get { return full.Count; } }
            public PanelsHolder(PanelLight p2, string s)
            {
                List<WpfFormsLib.classes.nabivalka.panelext.PanelLight> t = p2.getPanelsOwnByTagName(s);
                empty = t.Where(p => p.getFullText() == "").ToList();
                full = t.Where(p => p.getFullText() != "").ToList();
            }
        }
        /// <summary>Подраздел 1.2 должен отсутствовать, если значение поля Код по месту нахождения учета Плательщика под кодом 231 или поле Период содержит одно из значений: 34,46,50,68</summary>
        private void checkNalPu(List<PanelError> res)
        {
            // Does nothing when ПоМесту is blank. Otherwise it checks subsection 1.1 (НалПУАв)
            // itself, then hands 1.2 (НалПУМес) and 1.3 (НалПУПроц) to virtual methods. Every
            // error from this method is attached to the НалПУ section.
            PanelLight pl = getRazdelByAbsoluteTag("Документ");
            PanelAtrib atrПоМесту = pl.getAtribByTagname("ПоМесту");
            string poMestu = atrПоМесту.Value;
            if (string.IsNullOrWhiteSpace(poMestu))
                return;
            PanelAtrib atrPeriod = pl.getAtribByTagname("Период");
            string period = atrPeriod.Value;
            PanelLight pr = getRazdelByAbsoluteTag("НалПУ");
            PanelsHolder holderPodrazd11 = new PanelsHolder(pr, "НалПУАв");
            List<string> podrazd11Codes = getPoMestuFor1_1();
            // When ПоМесту is in the list, any filled НалПУАв is an error. When it is not, any
            // empty НалПУАв is an error. For example, ПоМесту 213 with one empty НалПУАв panel is
            // reported as missing.
            if (podrazd11Codes.Contains(poMestu))
            {
                if (holderPodrazd11.CountFull > 0)
                    addErrorHierar(res, "подраздел 1.1 должен отсутствовать если значение поля По месту содержит одно из значений: " + string.Join(" | ", podrazd11Codes), pr);
            }
            else
            {
                if (holderPodrazd11.CountEmpty > 0)
                    addErrorHierar(res, "подраздел 1.1 обязателен к заполнению при текущем значении поля По месту", pr);
            }
            checkNalPu_1_2(res, poMestu, period, new PanelsHolder(pr, "НалПУМес"), pr);
            checkNalPu_1_3(res, poMestu, new PanelsHolder(pr, "НалПУПроц"), pr);
        }
        protected virtual void checkNalPu_1_2(List<PanelError> res, string pomestu, string period, PanelsHolder holderMes, PanelLight pNalPu)
        {
            // A filled НалПУМес is rejected when ПоМесту is 231 or Период is in periods1. No other
            // combination makes the subsection required.
            if (pomestu == "231" || periods1.Contains(period))
            {
                if (holderMes.CountFull > 0)
                    addErrorHierar(res, "подраздел 1.2 должен отсутствовать, если значение поля По месту равно 231 или значение поля Период содержит одно из значений: " + string.Join(" | ", periods1), pNalPu);
            }
        }
        protected virtual void checkNalPu_1_3(List<PanelError> res, string pomestu, PanelsHolder holderProc, PanelLight pNalPu)
        {
            // With ПоМесту 231, every НалПУПроц panel must have text, so a single empty one
            // produces the error.
            if (pomestu == "231")
            {
                if (holderProc.CountEmpty > 0)
                {
                    addErrorHierar(res, "подраздел 1.3 обязателен к заполнению, если значение поля По месту равно 231", pNalPu);
                }
            }
        }
        #endregion showIfCheckError
        #region newValidate
        private void checkLastPage(List<PanelError> a)
        {
            // Excluded СведДохФЛ sections and sections with no text are skipped. In each remaining
            // section, the ДохНалПер block must have text unless Тип is "99", and the error is
            // attached to that block.
            List<PanelLight> sv = getRazdelsByAbsoluteTag("СведДохФЛ");
            foreach (var ssv in sv)
            {
                if (ssv.Excluded || ssv.IsEmptyText)
                    continue;
                PanelLight sumHead = ssv.getPanelByXpath("ДохНалПер");
                PanelLight ФЛ = ssv.getPanelByXpath("ФЛПолучДох");
                string gr = ФЛ.getAtribValueByTagname("Гражд");
                string status = ФЛ.getAtribValueByTagname("СтатусНП");
                string type = ssv.getAtribValueByTagname("Тип");
                if (type != "99" && sumHead.IsEmptyText)
                    addErrorHierarObjects(a, ssv, sumHead, "Блок [Общие суммы дохода и налога по итогам налогового периода] обязателен, если Тип не равен 99");
            }
        }
        private void checkList2_if_218(List<PanelError> res)
        {
            // Fires only when every РасчНал section is excluded and ПоМесту is filled with 218.
            // The error is attached to the first РасчНал panel.
            List<PanelHierar> spravkaNal = hierarMain.getChildRazdelsByXpath("Документ\\Прибыль\\РасчНал");
            List<PanelHierar> allСправкасНал = spravkaNal.Where(a => a.Light.Excluded == false).ToList();
            if (allСправкасНал.Count == 0)
            {
                PanelAtrib atPoMesto = getPoMestu();
                if (atPoMesto.IsNotEmpty && atPoMesto.Value == "218")
                    addErrorHierar(res, "Должен быть включен лист 2 (если значение 'По месту нахождения' равно 218)", spravkaNal[0].Light);
            }
        }
        private void checkList2OrPril5(List<PanelError> res)
        {
            // Both list 2 (РасчНал) and appendix 5 (РаспрНалСубРФ) being included is always an
            // error. When neither is included, an error is added only if ПоМесту is filled and not
            // in listForlist2. When exactly one is included, nothing is reported.
            List<PanelHierar> spravkaNal = hierarMain.getChildRazdelsByXpath("Документ\\Прибыль\\РасчНал");
            List<PanelHierar> spravkaNsub = hierarMain.getChildRazdelsByXpath("Документ\\Прибыль\\РаспрНалСубРФ");
            List<PanelHierar> allСправкасНал = spravkaNal.Where(a => a.Light.Excluded == false).ToList();
            List<PanelHierar> allСправкасНsub = spravkaNsub.Where(a => a.Light.Excluded == false).ToList();
            if (allСправкасНsub.Count > 0 && allСправкасНал.Count > 0)
            {
                addErrorHierar(res, "Не могут быть одновременно включены лист 2 и приложение 5 к листу 2", spravkaNal[0].Light);
            }
            else if (allСправкасНsub.Count == 0 && allСправкасНал.Count == 0)
            {
                PanelAtrib atPoMestu = getPoMestu();
                if (atPoMestu.IsNotEmpty && !listForlist2.Contains(atPoMestu.Value))
                    addErrorHierar(res, "Должен быть включен или лист 2 или приложение 5 к листу 2 (если значение 'По месту нахождения' не равно " + codesForList2orPril5 + ")", spravkaNal[0].Light);
            }
        }
        /// <summary>
        /// This text appears only in the checkList2OrPril5 message. The codes actually accepted
        /// come from listForlist2.
        /// </summary>
        protected virtual string codesForList2orPril5
        {
            get
            {
                return "231, 235 или 238";
            }
        }
        private void check_приложение4кЛисту02(List<PanelError> res)
        {
            // If Период is not one of these codes (an empty Период included), every included
            // УбытУменНБ under every РасчНал gets a warning, not an error.
            List<string> codes = new List<string>("13,21,16,34,46,68,50,37,59".Split(','));
            PanelAtrib atr = getPeriod();
            bool codeIsCorrectFor = codes.Contains(atr.Value);
            if (!codeIsCorrectFor)
            {
                List<PanelHierar> raschNals = hierarMain.getChildRazdelsByXpath("Документ\\Прибыль\\РасчНал");
                foreach (PanelHierar raschNal in raschNals)
                {
                    List<PanelHierar> приложение4кЛисту02 = raschNal.getChildRazdelsByXpath("УбытУменНБ");
                    foreach (PanelHierar spr5 in приложение4кЛисту02)
                    {
                        if (!spr5.Light.Excluded)
                        {
                            addErrorHierar(res, "включается в состав Декларации только за I квартал и налоговый период", spr5.Light, WpfFormsLib.classes.nabivalka.panelext.ErrorType.WARNING);
                        }
                    }
                }
            }
        }
        protected virtual void check3_6(List<PanelError> res)
        {
            // Runs only when ПоМесту is filled with 218; it returns early for any other value and
            // does nothing when ПоМесту is empty. Only included РасчНал sections are examined.
            PanelAtrib atPoMestu = getPoMestu();
            if (!atPoMestu.IsEmpty)
            {
                if (atPoMestu.Value != "218")
                    return;
                List<PanelHierar> raschNals = hierarMain.getChildRazdelsByXpath("Документ\\Прибыль\\РасчНал");
                foreach (PanelHierar raschNal in raschNals)
                {
                    if (raschNal.Light.Excluded)
                        continue;
                    List<PanelHierar> all = raschNal.getChildRazdelsByXpath("РасчНалГруп");
                    bool haveIncludedSpravkaNal = false;
                    foreach (PanelHierar spr in all)
                    {
                        if (!spr.Light.Excluded)
                        {
                            haveIncludedSpravkaNal = true;
                            break;
                        }
                    }
                    // РасчНалГруп needs at least one included copy. If none is included, each
                    // excluded copy is reported, so an empty child list adds nothing.
                    if (!haveIncludedSpravkaNal)
                    {
                        foreach (PanelHierar spr in all)
                        {
                            if (spr.Light.Excluded)
                            {
                                addErrorHierar(res, "Приложение включается в декларацию, если код по месту нахождения = 218", spr.Light, WpfFormsLib.classes.nabivalka.panelext.ErrorType.ERROR);
                            }
                        }
                    }
                    // For СумНБУчастКГН the rule is stricter: every excluded copy is reported,
                    // even when other copies are included.
                    all = raschNal.getChildRazdelsByXpath("ДохРасхУчГрупНБ/СумНБУчастКГН");
                    foreach (PanelHierar spr in all)
                    {
                        if (spr.Light.Excluded)
                        {
                            addErrorHierar(res, "Приложение включается в декларацию, если код по месту нахождения = 218", spr.Light);
                        }
                    }
                    all = raschNal.getChildRazdelsByXpath("ДохРасхУчГрупНБ/ДохРасхУчастКГН");
                    bool haveIncldude = false;
                    foreach (PanelHierar spr in all)
                    {
                        if (!spr.Light.Excluded)
                        {
                            haveIncldude = true;
                            break;
                        }
                    }
                    // ДохРасхУчастКГН follows the same "at least one included" rule as
                    // РасчНалГруп.
                    if (!haveIncldude)
                    {
                        foreach (PanelHierar spr in all)
                        {
                            if (spr.Light.Excluded)
                            {
                                addErrorHierar(res, "Приложение включается в декларацию, если код по месту нахождения = 218", spr.Light);
                            }
                        }
                    }
                }
            }
        }
        private void check8_кодОснования(List<PanelError> res)
        {
            // Codes are compared after Trim, and blank ones are skipped. For example, "122" and
            // "133" in one section give an error, while "122" and "123" do not. Errors are counted
            // per section, not across the whole document.
            List<PanelLight> korSections = getRazdelsByAbsoluteTag("ДохРасхКор");
            foreach (var spr in korSections)
            {
                List<PanelLight> codes = spr.getPanelsOwnByTagName("ОснСделКонтр");
                bool oneCode = false;
                bool otherCode = false;
                foreach (PanelLight code in codes)
                {
                    string txt = code.getFullText().Trim();
                    if (string.IsNullOrWhiteSpace(txt))
                        continue;
                    if (list12.Contains(txt))
                        oneCode = true;
                    if (list13.Contains(txt))
                        otherCode = true;
                }
                if (otherCode & oneCode)
                {
                    addErrorHierar(res, "Код основания отнесения сделки к контролируемой: не допускается одновременное указание кодов 122-123 и 131-135", spr);
                }
            }

        }
        private void checkPoMestu1(List<PanelError> res)
        {
            // poMestu2 runs only when ПоМесту is filled, so it can assume a value is present.
            PanelAtrib atrПоМесту = getPoMestu();
            PanelAtrib atrPeriod = getPeriod();
            PanelLight plDoc = getRazdelByAbsoluteTag("Документ");
            if (!atrПоМесту.IsEmpty)
            {
                poMestu2(res, atrПоМесту, plDoc, atrPeriod);
            }
        }

        protected virtual void poMestu2(List<PanelError> res, PanelAtrib tbPoMestu, PanelLight doc, PanelAtrib tbPerr)
        {
            // The КПП rules apply only when abn.isUl() is true and КПП is 9 characters long.
            // ПоМесту 213 requires characters 5–6 to be "50", and 218 requires "4U", "50" or "01".
            // For example, "01" in those positions with ПоМесту 213 gives an error.
            if (abn.isUl())
            {
                string kpp566 = getKpp566();
                if (kpp566 != null)
                {
                    if (tbPoMestu.Value == "213" && kpp566 != "50")
                    {
                        addErrorHierarObjects(res, doc, tbPoMestu, "может принимать значение 213 только если 5 и 6 знак в КПП равны 50");
                    }
                    bool b1 = kpp566 == "4U" || kpp566 == "50" || kpp566 == "01";
                    if (tbPoMestu.Value == "218" && !b1)
                    {
                        addErrorHierarObjects(res, doc, tbPoMestu, "может принимать значение 218 только если 5 и 6 знак в КПП равны 01, 50 или 4U");
                    }
                }
            }
            // Checked for every document, whatever the branch above decided: ПоМесту 229 or 234 is
            // allowed only with Период 34 or 50.
            if (tbPoMestu.Value == "229" || tbPoMestu.Value == "234")
            {
                bool b1 = tbPerr.Value == "34" || tbPerr.Value == "50";
                if (!b1)
                {
                    addErrorHierarObjects(res, doc, tbPoMestu, "может принимать значение 229 или 234 только если", tbPerr, "равен 34 или 50");
                }
            }
        }
        #endregion newValidate
        protected override void controlManual(List<PanelError> res)
        {
            // The base checks run first, then the document-wide rules, then the macro dispatch,
            // all adding to the same res list.
            base.controlManual(res);
            checkPoMestu1(res);
            checkNalPu(res);
            checkLastPage(res);
            checkList2OrPril5(res);
            checkList2_if_218(res);
            check_приложение4кЛисту02(res);
            check3_6(res);
            check8_кодОснования(res);
            // Excluded tabs are skipped entirely. In the others, attributes are collected at any
            // depth, and those with a blank Check are ignored.
            procVkladkas(p =>
            {
                if (p.Excluded)
                    return;
                List<PanelAtrib> atrs = p.getAllAtribsDeep();
                foreach (PanelAtrib atr in atrs)
                {
                    if (string.IsNullOrWhiteSpace(atr.Check))
                        continue;
                    if (atr.Check.StartsWith("#") && atr.Check.EndsWith("#"))
                    {
                        // Removes the first and last character, so "#checkb2#" becomes the key
                        // "checkb2". A Check text without '#' at both ends is not dispatched.
                        string check1 = atr.Check.Substring(1, atr.Check.Length - 2);
                        if (map1.ContainsKey(check1))
                        {
                            map1[check1](res, atr, p);
                        }
                        else
                            addErrorHierar(res, "в коде не задана функция для макроса " + check1, p);
                    }
                }
            });
        }
        #endregion additional
        #region customMacros

        /// <summary>
        /// Both overridden flags return true for every document, whatever its content.
        /// </summary>
        public override bool IsCustomMacrosProcessing
        {
            get
            {
                return true;
            }
        }
        public override bool IsTotalEmptyMembers
        {
            get
            {
                return true;
            }
        }
        #endregion
    }
}
