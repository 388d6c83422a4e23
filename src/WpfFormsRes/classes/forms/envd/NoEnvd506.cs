using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;
using WpfFormsLib.uc;

namespace WpfFormsRes.classes.forms.envd
{
    public class NoEnvd506 : generic_nbo_oktmo
    {
        /// <summary>
        /// Field ids shared across methods: the page total base (written in calcRazd2 and read back
        /// there), the computed sum, and the block id that both Razdel3 and writeSumNalPu506 look
        /// up.
        /// </summary>
        protected const string NAL_BAZA_VSEGO = "НалБаза_всего";
        protected const string SUMMA_ISCHISL = "сумма_исчисленного";
        protected const string ID_RAZDEL_3_BLOCK = "id_СумНалПУ";

        protected override string getMainNodeName()
        {
            return "ЕНВД";
        }

        public override bool IsActive()
        {
            return false;
        }

        protected override string getFilePrefix()
        {
            return "NO_ENVD";
        }

        protected override string getVersForm()
        {
            return "5.06";
        }

        public override UIElement getElementToAsk()
        {
            return null;
        }

        private Double getDoubleRound(double d)
        {
            return Math.Round(d, 0, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Walks the Section 2 pages (id oktmoChild) that are not excluded. For each it writes the
        /// monthly bases, the page total and, when the rate field t105 is filled, the computed sum.
        /// It returns those computed sums, rounded and added up per OKTMO read from lblOktmo. A
        /// page with no rate, an empty total or an empty OKTMO adds nothing, so an OKTMO can be
        /// missing from the map.
        /// </summary>
        protected virtual Dictionary<string, double> calcRazd2()
        {
            Dictionary<string, Double> mapOktmo = new Dictionary<string, Double>();
            processRazdels(delegate (PanelMul razdel2)
            {
                if (razdel2.Id != "oktmoChild") return;
                if (razdel2.Excluded) return;
                var bazDohod = findAtribValueById_dbl(razdel2, "БазДоход");
                var K1 = findAtribValueById_dbl(razdel2, "К1");
                var K2 = findAtribValueById_dbl(razdel2, "К2");
                // Monthly base per unit of the physical indicator; e.g. БазДоход 7500, К1 1.798
                // and К2 1 give 13485.
                var razm = bazDohod * K1 * K2;

                // Months 1 to 3 of the quarter, matching the Мес1..Мес3 field suffixes.
                for (var ii = 1; ii < 4; ii++)
                {
                    var kolFiz = findAtribValueById_dbl(razdel2, "ФизПокМес" + ii);
                    var kolDays = findAtribValueById_dbl(razdel2, "КолДнейМес" + ii);
                    var nalBazaStr = "";
                    var kolDaysRatio = 1d;
                    // A day count of zero or less means a whole month. Otherwise the base is cut
                    // pro rata: 15 days of a 30-day month give 0.5, so 13485 × 2 units × 0.5 =
                    // 13485.
                    if (kolDays > 0)
                    {
                        var daysInMonth = getDaysInMonth(ii);
                        kolDaysRatio = kolDays / daysInMonth;
                    }
                    var nalBaza = razm * kolFiz * kolDaysRatio;
                    nalBazaStr = getStringFromDouble(nalBaza);
                    var tbToSet = razdel2.findTextBoxById("НалБазаМес" + ii);
                    // The computed text, passed through getRestrictedValue, is written only when
                    // the field's AC flag is set. Otherwise the field keeps its current value, and
                    // that value still enters the sum below.
                    if (tbToSet.AC)
                    {
                        nalBazaStr = tbToSet.getRestrictedValue(nalBazaStr);
                        tbToSet.setTextIfAC(nalBazaStr);
                    }
                }

                // The total is read back from the three fields rather than from the computed
                // numbers, so hand-entered months count; a NaN sum leaves the total empty.
                var nalBazaSumma = sumElemsInArray(razdel2, new string[] { "НалБазаМес1", "НалБазаМес2", "НалБазаМес3" });
                var nalBazaTot = "";
                if (!Double.IsNaN(nalBazaSumma)) nalBazaTot = getIntegerStr(nalBazaSumma).ToString();
                setCustomValuesToForm(razdel2, NAL_BAZA_VSEGO, nalBazaTot);

                // вычислить % базового доходности
                var tb105 = razdel2.findTextBoxById("t105");
                var tb105Val = tb105.getText();
                // Computed sum = total × rate / 100, e.g. 80910 × 15 / 100 = 12136.5, shown as
                // 12137. An empty total ends the delegate for this page only, and nothing is added
                // to the map for it.
                if (!String.IsNullOrWhiteSpace(tb105Val))
                {
                    var cbrSumma = razdel2.findTextBoxById(NAL_BAZA_VSEGO);
                    if (cbrSumma.IsEmpty) return;
                    var sumVal = FormProcGeneric.getDouble(cbrSumma.getText(), false);
                    var p105val = FormProcGeneric.getDouble(tb105Val, false);
                    var doubleRes = sumVal * p105val / 100;
                    var resStr = this.getIntegerStr(doubleRes);
                    setCustomValuesToForm(razdel2, SUMMA_ISCHISL, resStr);

                    var oktmo = findAtribValueById(razdel2, "lblOktmo");
                    if (!String.IsNullOrWhiteSpace(oktmo))
                    {
                        // Several pages with the same OKTMO accumulate into one entry, each page's
                        // sum rounded before it is added.
                        if (mapOktmo.ContainsKey(oktmo)) mapOktmo[oktmo] += getDoubleRound(doubleRes);
                        else mapOktmo.Add(oktmo, getDoubleRound(doubleRes));
                    }
                }
            });
            return mapOktmo;
        }

        protected virtual void calcLines10_40()
        {
            var tag = findAtribValueById("ПризнакНП_r3");
            // поставить 0 по умолчанию
            var t040 = findFirstElementById<TextBox1>("НалПУРасч_3");
            t040.setTextIfAC("0");

            // взять сумму для 010
            var t010 = findTextBoxById(Razdel3, "СумНалИсчислОбщ");
            if (!t010.IsEmpty)
            {
                var v010 = FormProcGeneric.getDouble(t010.Text, false);
                if (tag == "1")
                {
                    // из 010 вычесть значение строки 020
                    var t020 = findTextBoxById(Razdel3, "summa_020");
                    var val020 = FormProcGeneric.getDouble(t020.Text, true);
                    var result040 = v010 - val020;
                    setValueToLine40(t040, v010, result040);
                }
                else if (tag == "2")
                {
                    // из 010 вычесть значение строки 030
                    var t030 = findTextBoxById(Razdel3, "summa_030");
                    var val030 = FormProcGeneric.getDouble(t030.Text, true);
                    var result030 = v010 - val030;
                    // E.g. 010 = 5000 and 030 = 6000 give -1000, so 040 becomes 0.
                    if (result030 < 0)
                    {
                        t040.setCustomValue("0");
                    }
                    else
                    {
                        t040.setCustomValue(getIntegerStr(result030));
                    }
                }
            }
        }

        /// <summary>
        /// Если в строку 040 разделла 3 значение меньше чем половина значения из 010 - поставить в 040 
        /// значение из 010 / 2
        /// </summary>
        /// <param name="t040"></param>
        /// <param name="d10"></param>
        /// <param name="val"></param>
        protected void setValueToLine40(TextBox1 t040, double d10, double val)
        {
            // E.g. 010 = 1000 and 010 − 020 = 300: 300 is below 500, so 040 gets 500, while a
            // result of 700 would stay 700.
            var halfVal = d10 / 2;
            if (val < halfVal)
            {
                val = halfVal;
            }
            t040.setCustomValue(getIntegerStr(val));
        }

        /// <summary>
        /// записать правильные значения сумм
        /// </summary>
        protected override void calc1()
        {
            // The base calculation runs first. The steps below depend on their order: Section 2
            // totals, then 010, then 040, then the split of 040.
            base.calc1();

            var tag = findAtribValueById(tab1, "Период");
            Dictionary<string, double> mapOktmo = calcRazd2();
            var panelSumPu = getRazdelByTagName(tab1, "СумНалПУ");
            var summaGlob = 0d;
            foreach (var oneItem in mapOktmo)
            {
                summaGlob += oneItem.Value;
            }
            setCustomIfAC(panelSumPu, "СумНалИсчислОбщ", getIntegerStr(summaGlob));
            calcLines10_40();
            var cbr010 = get010();
            var cbr040 = get040();
            // Every Section 1 panel with an OKTMO is first reset to 0 through setCustomIfAC. An
            // OKTMO absent from the map therefore stays at that 0 instead of an old share, as does
            // every panel when 010 or 040 is not an integer.
            processPanelsById(tab1, "parentOktmoMul", delegate (PanelMul p)
            {
                var val = findAtribValueById(p, "tbOktmo1");
                if (!string.IsNullOrWhiteSpace(val))
                {
                    setCustomIfAC(p, "НалПУ_id", "0");
                }
            });
            if (cbr010.IsInteger && cbr040.IsInteger)
            {
                var l010 = Int64.Parse(cbr010.getText());
                var l040 = Int64.Parse(cbr040.getText());
                // Each OKTMO's share is its sum / 010 × 040, e.g. 12137 / 20000 × 15000 = 9102.75,
                // written as 9103. A zero 010 gives 0 instead of a division. Each share is rounded
                // on its own, so the shares need not add up exactly to 040.
                processPanelsById(tab1, "parentOktmoMul", delegate (PanelMul p)
                {
                    var val = findAtribValueById(p, "tbOktmo1");
                    if (mapOktmo.ContainsKey(val))
                    {
                        double resDouble = mapOktmo[val];
                        if (l010 != 0)
                        {
                            resDouble /= l010;
                            resDouble *= l040;
                        }
                        else resDouble = 0;
                        var res = this.getIntegerStr(resDouble);
                        setCustomValuesToForm(p, "НалПУ_id", res);
                    }
                });
            }
        }

        /// <summary>
        /// если вхоодное значение больше 19 знаков - возвращаем функцией ToString
        /// </summary>
        /// <param name="dd"></param>
        /// <returns></returns>
        protected string getIntegerStr(double dd)
        {
            // Rounds half away from zero, so 9102.5 gives "9103". Inside the Int64 range the text
            // has no decimal part; outside it, the double's own formatting is returned.
            var resDouble = Math.Round(dd, 0, MidpointRounding.AwayFromZero);
            if (resDouble > Int64.MaxValue || resDouble < Int64.MinValue) return resDouble.ToString();
            else return ((Int64)resDouble).ToString();
        }

        /// <summary>
        /// Runs before the calculation: an 010 whose AC flag is off and whose text is exactly "0"
        /// is reported as an error.
        /// </summary>
        protected override void checkCustomForCalc(List<ErrorItem> res)
        {
            // проверки перед вычислениями
            base.checkCustomForCalc(res);
            var p010 = getPanelLast(); // последняя панель - там 010 и 040 строки
            var t010 = get010();
            if(!t010.AC&&t010.getText() == "0")
            {
                this.addError(res,t010,"Значение не может быть нулем");
            }
        }

        #region Доступ к полям

        /// <summary>
        /// Both properties search the form on every access; the element is not cached.
        /// </summary>
        protected System.Windows.UIElement Razdel3 { get { return findFirstElementById<System.Windows.UIElement>(ID_RAZDEL_3_BLOCK); } }
        protected System.Windows.UIElement Razdel1 { get { return findFirstElementById<System.Windows.UIElement>("СумНалПУВД"); } }

        /// <summary>
        /// обработка для обычной страницы - последняя с 3-м разделом
        /// для листа3 - эти атрибуты (и вообще) не используются
        /// </summary>
        /// <returns></returns>
        protected virtual PanelMul getPanelLast()
        {
            var lastTab = this.tab1.Items.Count - 1;
            return getMainElementOfTabItemByIndexAsPanelMul(lastTab);
        }

        private TextBox1 get010()
        {
            var p = getPanelLast();
            return p.findTextBoxById("СумНалИсчислОбщ");
        }

        private TextBox1 get040()
        {
            var p = getPanelLast();
            return p.findTextBoxById("НалПУРасч_3");
        }

        #endregion Доступ к полям

        private void checkKpp(List<ErrorItem> a)
        {
            // Обработка 5-6 символов КПП: должны быть 35 или 77
            var t = findTextBoxById(pageFirst, "кпп_id");
            // An empty КПП, or one that is not 9 characters long, is not checked here.
            // Substring(4, 2) is zero-based, so 123435001 yields 35 and passes.
            if (t.IsEmpty) return;
            if (t.getText().Length != 9) return;
            var kpp = t.getText();
            var kppPart = kpp.Substring(4, 2); // вроде бы правильно учитывает нулевую позицию
            if (kppPart != "35" && kppPart != "77") addError(a, t, "5 и 6 символ должны быть 35 или 77");
        }

        private void checkReqRazdel2(List<ErrorItem> list)
        {
            // проверить что есть хотя бы один блок 2 раздела
            int iCountRequirePanels = 0;
            // A page counts only if its id is oktmoChild and it is not excluded. With none, the
            // error is attached to the main element of tab index 2.
            processRazdels(delegate (PanelMul p)
            {
                if (p.Id == "oktmoChild" && !p.Excluded)
                {
                    iCountRequirePanels++;
                }
            });
            if (iCountRequirePanels == 0)
            {
                var fe =
                getMainElementOfTabItemByIndex(2);
                addError(list, fe, "Раздел 2 обязателен для заполнения");
            }
        }

        /// <summary>
        /// Runs after base.check. It requires a Section 2 page, checks the КПП and a non-negative
        /// 010, then compares 040 with 010 by the flag ПризнакНП_r3 read from the last panel. A
        /// non-integer 010 or 040 skips those comparisons.
        /// </summary>
        protected virtual void checkEnvd506(List<ErrorItem> list)
        {
            checkReqRazdel2(list);
            checkKpp(list);
            var p = getPanelLast();
            var t010 = get010();
            if (t010 != null)
            {
                if (t010.getText().StartsWith("-"))
                {
                    addError(list, t010, "Значение не может быть отрицательным");
                }
            }
            var tag = p.findTextBoxValueTrimmed("ПризнакНП_r3");
            var t040 = get040();
            if (tag == "1")
            {
                // 040 строка не меньше, чем 50% от 010
                if (t010.IsInteger && t040.IsInteger)
                {
                    Int64 v010 = Int64.Parse(t010.getText());
                    // Halving as decimal keeps the .5: with 010 = 1001 the floor is 500.5, so 040
                    // = 500 fails and 501 passes.
                    decimal half = (decimal)v010 / 2;
                    Int64 v040 = Int64.Parse(t040.getText());
                    if (v040 < half) addError(list, t040, "не должна быть меньше, чем 50% от", t010);
                }
            }
            if (tag == "2")
            {
                // 040 строка не отрицательная
                if (t040.IsInteger)
                {
                    Int64 v040 = Int64.Parse(t040.getText());
                    if (v040 < 0) addError(list, t040, "значение должно быть больше нуля");
                }
            }
        }

        public override List<ErrorItem> check()
        {
            List<ErrorItem> res = base.check();
            checkEnvd506(res);
            return res;
        }

        public override void endInfo(XmlTextWriter w)
        {
            // СумНалПУ is written before base.endInfo, so it comes ahead of anything base.endInfo
            // writes.
            writeSumNalPu506(w);
            base.endInfo(w);
        }

        protected virtual void writeSumNalPu506(XmlTextWriter w)
        {
            start(w, "СумНалПУ");
            // Only the attributes of the first panel with id id_СумНалПУ are exported inside the
            // element.
            processAtribsOnlyFirstPanelById(ID_RAZDEL_3_BLOCK, w);
            end(w);
        }

        public override object getHelpForTab(int i, TabItem ti)
        {
            // if Id = "oktmoChild" - сообщать, что стр. включается автоматически
            var pm = getMainElementOfTabItemAsPanel(ti);
            // Section 2 pages get the auto-inclusion note whatever their index; tab 1 gets the
            // OKTMO hint, and other tabs fall back to the base.
            if (pm != null)
                if (pm.Id == "oktmoChild") return "Страница включается автоматически. Выберите ОКТМО в разделе 1";
            if (i == 1) return "По строке 010 выберите ОКТМО из справочника. Если справочник пока пуст - заполните соответствующий раздел вкладки Классификаторы настроек организации";
            return base.getHelpForTab(i, ti);
        }

        protected override void loadReferences()
        {
            base.loadReferences();
            var tt = findTextBoxByIdFree(pageFirst, "ОКТМО");
            if (tt != null)
            {
                tt.setFirstRefValue(true);
            }
        }

        protected override string getOtchestvo()
        {
            return "* отчество при наличии";
        }

        public override void init(XmlDocument doc)
        {
            base.init(doc);
            if (engineLib.IsDevMode)
            {
            }
        }

        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            base.xmlLoadFromDoc(doc);
            xmlLoadFromDocEnvd506(doc);
        }

        protected virtual void xmlLoadFromDocEnvd506(XmlDocument doc)
        {
            // One Section 1 panel is cloned from parentOktmoMul per СумПУВД node. The loop then
            // pairs nodes and panels by position, so it needs one cloned panel per node.
            var nodes = doc.DocumentElement.SelectNodes("Документ/ЕНВД/СумНалПУВД/СумПУВД");
            var n_rnv = doc.DocumentElement.SelectNodes("Документ/ЕНВД/СумНалПУВД/СумПУВД/РасчНалВД");
            var pRazd1 = getMainElementOfTabItemByIndexAsPanelMul(1);
            var pRazd2 = getMainElementOfTabItemByIndexAsPanelMul(2);
            var pRazd3 = getMainElementOfTabItemByIndexAsPanelMul(3);
            var panelStart = pRazd1.findPanelById("parentOktmoMul");
            var panelsCloned = xmlClonePanelsFromNodesList(panelStart, nodes);
            for (int ind = 0; ind < nodes.Count; ind++)
            {
                var nd = nodes[ind];
                var panel = panelsCloned[ind];
                panel.setValsWithStates(nd, setValueAndStateToAtrib);
                var t = panel.findTextBoxByTagName("ОКТМО");
                // если есть несколько панелей - а тег ОКТМО во всех одинаковый - то все по одному и тоже значение получат
                var nodeOktmoFs = nd.Attributes["ОКТМО"];
                var nodeOktmoOlb = nd.Attributes["ОКАТО"];
                // A file that carries ОКАТО but no ОКТМО has the ОКАТО value parsed into the ОКТМО
                // field.
                if (nodeOktmoFs == null && nodeOktmoOlb != null)
                {
                    t.parseNode(nd, "ОКАТО");
                }
            }
            // razdel2 - заполняется не через неделимый загрузчик параметров, а через резервный многоэтапный костыль
            var tiRazdel2 = this.tab1.Items[2] as TabItem;
            // Section 2 is rebuilt only when РасчНалВД nodes exist: tab index 2 is cloned per
            // node, and all pages with the template's id are marked clonable. Pages are filled by
            // position only when the page and node counts match; otherwise they keep their cloned
            // contents.
            if (n_rnv.Count > 0)
            {
                // клонируем таб под страницы, заполняем страницы по-отдельности
                getClonedTabs(tiRazdel2, n_rnv);
                // ищем панели второго раздела:
                var panelsRazd2 = new List<PanelMul>();
                processRazdels(delegate (PanelMul p)
               {
                   if (p.Id != null && p.Id == pRazd2.Id)
                   {
                       p.IsClonable = true;
                       panelsRazd2.Add(p);
                   }
               });
                // сопоставить панели
                if (panelsRazd2.Count == n_rnv.Count)
                {
                    for (var iter = 0; iter < panelsRazd2.Count; iter++)
                    {
                        fillRazdel2(panelsRazd2[iter], n_rnv[iter]);
                    }
                }
                // Links each Section 1 panel that has an OKTMO to every Section 2 page with the
                // same lblOktmo, through a new Guid stored in NameRef and Ref. The header number
                // counts all Section 2 pages, matched or not, so the third page is numbered 3 even
                // when it is the first match.
                var panelsRazd1 = findPanelMulById(pRazd1, "parentOktmoMul");
                foreach (var panelRazd1 in panelsRazd1)
                {
                    var kod = Guid.NewGuid().ToString();
                    var tbVal = panelRazd1.findTextBoxValueTrimmed("tbOktmo1");
                    if (!string.IsNullOrWhiteSpace(tbVal))
                    {
                        panelRazd1.NameRef = kod;
                        var iter = 1;
                        foreach (var panelRazd2 in panelsRazd2)
                        {
                            var lblOktmoVal = panelRazd2.findTextBoxValueTrimmed("lblOktmo");
                            if (!string.IsNullOrWhiteSpace(lblOktmoVal) && lblOktmoVal == tbVal)
                            {
                                panelRazd2.Ref = kod;
                                var brackets = this.getCounteredInBrackets(iter);
                                updateHeaderWithOktmo(panelRazd2, lblOktmoVal, brackets);
                            }
                            iter++;
                        }
                    }
                }
            }
            // раздел 5
            var nn = doc.DocumentElement.SelectSingleNode("Документ/ЕНВД/СумНалПУ");
            // The СумНалПУ node, when present, fills the panel of tab index 3.
            if (nn != null)
            {
                pRazd3.setValsWithStates(nn, setValueAndStateToAtrib);
            }
        }

        /// <summary>
        /// заполнить панель второго раздела от узла - 
        /// сначала пропихиваются все атрибуты (ОКТМО или ОКАТО не попадет - в шаблоне этих тегов нет)
        /// потом доливаются атрибуты со вложенных узлов, 
        /// </summary>
        /// <param name="p"></param>
        /// <param name="n"></param>
        private void fillRazdel2(PanelMul p, XmlNode n)
        {
            // The OKTMO is read from the parent of the РасчНалВД node, with ОКАТО as the fallback
            // when ОКТМО is blank.
            var pn = n.ParentNode;
            var oktmo = CommonLib.XmlUtils.ReadAttr(pn, "ОКТМО");
            if (string.IsNullOrWhiteSpace(oktmo)) oktmo = CommonLib.XmlUtils.ReadAttr(pn, "ОКАТО");
            if (!string.IsNullOrWhiteSpace(oktmo)) p.setValueToTextBoxById("lblOktmo", oktmo);
            p.setValueToTextBoxByTagNameFromAtr("КодВД", n);

            // доливку нужно с панели, создавать панель заранее (даже если нет узла)
            // а если узла нет то и выход
            var nn2 = n.SelectSingleNode("АдрПредДеят");
            if (nn2 != null)
            {
                var pp2 = p.findPanelByTagName("АдрПредДеят");
                pp2.setValsWithStates(nn2, setValueAndStateToAtrib);
            }
            var nn3 = n.SelectSingleNode("РасчНалВДАдр");
            if (nn3 != null)
            {
                var pp2 = p.findPanelByTagName("РасчНалВДАдр");
                pp2.setValsWithStates(nn3, setValueAndStateToAtrib);
            }
            // Clearing Excluded makes the page count in calcRazd2 and checkReqRazdel2.
            p.Excluded = false;
        }

        protected override void afterRefPressed(TextBox1 cbr, Button btn, string val, string valOld, string[] sarr)
        {
            // текущий тег: cbr.Name
            base.afterRefPressed(cbr, btn, val, valOld, sarr);
        }

        protected override string getRefContentPeriodsReorg()
        {
            // Each line becomes one reference entry, code first, passed through
            // getRefStringFromFreeStrings.
            string content =
            "51-1 квартал при реорганизации (ликвидации) организации\r\n" +
            "54-2 квартал при реорганизации (ликвидации) организации\r\n" +
            "55-3 квартал при реорганизации (ликвидации) организации\r\n" +
            "56-4 квартал при реорганизации (ликвидации) организации";
            return getRefStringFromFreeStrings(content);
        }

        protected override string getPerContKvart()
        {
            return base.getPerContKvart();
        }

        protected override string getRefContentPoMestu()
        {
            string content =
            "120 – по месту жительства индивидуального предпринимателя\r\n" +
            "214 – по месту нахождения российской организации, не являющейся крупнейшим налогоплательщиком\r\n" +
            "215 – по месту нахождения правопреемника, не являющегося крупнейшим налогоплательщиком\r\n" +
            "245 – по месту осуществления деятельности иностранной организации  через постоянное представительство\r\n" +
            "310 – по месту осуществления деятельности  российской организации\r\n" +
            "320 – по месту осуществления деятельности индивидуального предпринимателя\r\n" +
            "331 – по месту осуществления деятельности  иностранной организации через";
            return getRefStringFromFreeStrings(content);
        }

        protected override void afterPanelClone(PanelMul panelOld, PanelMul panelNew)
        {
            base.afterPanelClone(panelOld, panelNew);
            // Only cloning a Section 2 page renumbers the headers; other clones leave them as they
            // are.
            if (panelNew.Id == "oktmoChild")
            {
                // значит клонировали второй раздел - обновить заголовки
                reloadHedersRazd2();
            }
        }

        protected override void afterDeleteTab(TabItem ti)
        {
            base.afterDeleteTab(ti);
            // Deleting any tab renumbers the Section 2 headers, so the numbering has no gaps.
            reloadHedersRazd2();
        }

        /// <summary>
        /// перезагрузить заголовки второго раздела с ОКТМО из 1-го раздела, нумерацию 
        /// </summary>
        private void reloadHedersRazd2()
        {
            // ищем все страницы второго раздела, обрабатываем номера страниц, плюс ОКТМО
            var ps = getRazdelsById("oktmoChild");
            // Pages are numbered 1, 2, 3… in the order getRazdelsById returns them, each header
            // showing the page's own lblOktmo.
            var iter = 1;
            foreach (var pp in ps)
            {
                var brackets = this.getCounteredInBrackets(iter);
                var tbOktmoFrom2 = pp.findTextBoxValueTrimmed("lblOktmo");
                updateHeaderWithOktmo(pp, tbOktmoFrom2, brackets);
                iter++;
            }
        }

        /// <summary>
        /// New pages get К1 1.798 and К2 1, which calcRazd2 multiplies into the base; the headers
        /// are then renumbered to include the page.
        /// </summary>
        protected override void setInitialExtra(PanelMul pm)
        {
            var ee = findTextBoxById(pm, "К1");
            ee.setText("1.798");
            ee = findTextBoxById(pm, "К2");
            ee.setText("1");
            reloadHedersRazd2();
        }

        protected override string isRazdelCanBeDeleted(PanelMul pm, PanelMul[] razdels)
        {
            // When the Section 2 page is the only one in razdels, null is returned without asking
            // the base; all other cases defer to it.
            if (pm.Id == "oktmoChild")
            {
                if (razdels.Length == 1)
                {
                    return null;
                }
                else return base.isRazdelCanBeDeleted(pm, razdels);
            }
            else return base.isRazdelCanBeDeleted(pm, razdels);
        }

        // автозаполненяющаяся форма, а абоненты - нет
        protected override void setAbonentInfo()
        {
            base.setAbonentInfo();
        }

        protected override bool isRequirePodpisantFio()
        {
            return false;
        }

        /// <summary>
        /// Получить количество дней в месяце квартала, принимая за основное значение ГГГГ
        /// отчетного периода отчета.
        /// </summary>
        /// <param name="numMonthInQuart">Номер в квартале</param>
        /// <returns></returns>
        private int getDaysInMonth(int numMonthInQuart)
        {
            // Month = (period number − 1) × 3 + position, so period 3, position 2 gives August
            // with 31 days. A month outside 1..12 makes DateTime.DaysInMonth throw
            // ArgumentOutOfRangeException.
            var num = FormInfo.PeriodOnForm.Period.Num;
            var mon = (num - 1) * 3 + numMonthInQuart;
            var daysInMonth = DateTime.DaysInMonth(FormInfo.PeriodOnForm.Year, mon);
            var firstDay = new DateTime(FormInfo.PeriodOnForm.Year, mon, 1);
            log(string.Format("получаем дней в {0},{1}: {2}", firstDay.ToString("MMMM"), firstDay.Year, daysInMonth));
            return daysInMonth;
        }
    }
}
