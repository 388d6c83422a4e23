/*
 * Implements a tax report form and a variant of it that adds a reorganization block. calc1 sets
 * the withheld-tax total from the unblocked per-row amounts plus the total stored in the nearest
 * earlier saved form of the same year. xmlLoadFromDoc puts XML values back into fields and
 * repeatable panels, and it excludes the razdel2 panel when the document has no СумДата nodes.
 * check adds date-consistency errors to the base list. ndfl_6_502 caches its reorganization
 * controls in loadReferences, so loadReferences must run before that class writes, loads or checks
 * the reorganization block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib;
using System.Xml;
using System.IO;
using CommonLib;
using CommonWpfLib.utils;
using WpfFormsLib.classes;
using WpfFormsLib.forms;
using WpfFormsLib.classes.nabivalka;
using System.Xml.Schema;

namespace WpfFormsRes.forms.fns.ndfl
{
    public class ndfl_6 : generic_nbo
    {

        /// <summary>
        /// Id of the panel whose Excluded flag is set by xmlLoadFromDoc and read by both date
        /// checks; when it is excluded, no date rule runs.
        /// </summary>
        protected const string RAZDEL_2 = "razdel2";

        #region Calculations
        /// <summary>
        /// Only when the УдержНалИт box on the second tab is auto-calculated: it sums the unblocked
        /// УдержНал boxes and adds getPrevious070. For example, rows 100 and 250 plus a prior total
        /// of 400 give 750. base.calc1 runs whether or not AC is set.
        /// </summary>
        protected override void calc1() {
            TextBox1 valuetb = findTextBoxById(tab1.Items[1] as TabItem, "УдержНалИт");
            if (valuetb.AC)
            {
                IElement[] uc_nalog = findElementsById("УдержНал");
                // Blocked boxes are left out of the total.
                IElement[] src_uc_nalog = uc_nalog.Where(a => !((TextBox1)a).Blocked).ToArray();

                double sum = 0;
                // sumElemsInArray is skipped for an empty selection, so the sum stays 0.
                if (src_uc_nalog.Length != 0) sum = sumElemsInArray(src_uc_nalog);

                long prev70 = getPrevious070();
                sum += prev70;

                string sumstr = getStringFromDouble(sum);
                valuetb.setTextIfAC(sumstr);
            }

            base.calc1();
        }

        /// <summary>
        /// Returns УдержНалИт from the saved form with the highest period number below the current
        /// one in the same year. It returns 0 when there is no history, no earlier period, no such
        /// attribute, or a value that is not a whole number. For example, with current period 3 and
        /// saved periods 1 and 2, it reads period 2.
        /// </summary>
        private long getPrevious070() {
            List<FormHistoryInfo> hlist = FormInfo.getListHistory();
            if (hlist.Count == 0) return 0;

            int year = FormInfo.PeriodOnForm.Year;
            int periodNum = FormInfo.PeriodOnForm.Period.Num; // 1...4

            // Descending order puts the closest earlier period at index 0. Forms from other years
            // never match.
            List<FormHistoryInfo> lfil = hlist.Where(a => (a.PeriodYear == year && a.PeriodNum < periodNum)).OrderByDescending(a => a.PeriodNum).ToList();
            if (lfil.Count == 0) return 0;

            long res = 0;

            FormHistoryInfo h = lfil[0];
            Stream st = FormInfo.readFormByFilestoreCode(h.FormCode);
            XmlDocument doc = new XmlDocument();
            // With no resolver, external references in the stored XML are not fetched while
            // loading.
            doc.XmlResolver = null;
            // The stream is disposed once loading finishes.
            using (st) doc.Load(st);

            XmlNode n1_node = doc.DocumentElement.SelectSingleNode("Документ/НДФЛ6/ОбобщПоказ/@УдержНалИт");

            if (n1_node != null) {
                string val1 = n1_node.Value;
                long val1_2;
                // long.TryParse rejects fractional text such as "12.50", and that value then adds
                // nothing.
                if (long.TryParse(val1, out val1_2)) {
                    res += val1_2;
                }
            }

            return res; 
        }
        #endregion


        #region union methods
        /// <summary>
        /// After the base fills the subscriber data, НаимОрг gets the short organization name, or
        /// the full name when the short one is blank.
        /// </summary>
        protected override void setAbonentInfo()
        {
            base.setAbonentInfo();

            string naimorg;
            if (string.IsNullOrWhiteSpace(abn.NaimOrgShort))
            {
                naimorg = abn.NaimOrg;
            }
            else
            {
                naimorg = abn.NaimOrgShort;
            }

            setCustomValuesToForm("НаимОрг", naimorg);

            // The shared layout's СвРеоргЮЛ is written by ndfl_6_502 only (5.01 has none): here
            // it is neither shown nor checked.
            if (!(this is ndfl_6_502))
            {
                PanelMul reorg = findFirstPanelMulById(pageFirst, "СвРеоргЮЛ");
                reorg.Pass = true;
                reorg.Visibility = Visibility.Collapsed;
            }
        }
        #endregion


        /// <summary>
        /// В "Свед. о доходах" и "Суммы исч-ого и уд-ого НДФЛ" поля с месяцами действительны только 
        /// если есть поле СумСтавка. Поэтому можно удалить только одно поле из пары, не задев второе... в смысле
        /// исключить из пары нельзя.
        /// </summary>
        /// <param name="pm"></param>
        /// <returns></returns>
        public override string isPanelCanBeDeleted(PanelMul pm)
        {
            // cantDeleteSinglePanel returns a refusal message or null. The first non-null message
            // wins, and the base rule is consulted only when both pair checks pass.
            string id1 = "СумСтавка";
            string id2 = "СумДата";

            string res = cantDeleteSinglePanel(id1, pm);
            if (res != null) return res;

            res = cantDeleteSinglePanel(id2, pm);
            if (res != null) return res;


            return base.isPanelCanBeDeleted(pm);
        }
        public override string getFormFilename()
        {
            return "ndfl_6";
        }

        /// <summary>
        /// After the base load, it reads ОКТМО and Тлф from СвНП, rebuilds the repeatable СумСтавка
        /// and СумДата panels from their nodes, and then reads the summary totals.
        /// </summary>
        public override void xmlLoadFromDoc(XmlDocument s)
        {
            base.xmlLoadFromDoc(s);
            XmlNode sv_np = s.DocumentElement.SelectSingleNode("Документ/СвНП");

            xmlSetVal(sv_np, "ОКТМО", true);
            xmlSetVal(sv_np, "Тлф", false);

            // Суммы исч-ого и уд-ого НДФЛ
            xmlCreateMulty(s, "Файл/Документ/НДФЛ6/ОбобщПоказ/СумСтавка", "СумСтавка");
            // Сведения о доходах
            string xpath = "Файл/Документ/НДФЛ6/ДохНал/СумДата";
            xmlCreateMulty(s, xpath, "СумДата", false);

            // суммы 
            XmlNode n1 = s.DocumentElement.SelectSingleNode("Документ/НДФЛ6/ОбобщПоказ");

            xmlSetVal(n1, "КолФЛДоход");
            xmlSetVal(n1, "НеУдержНалИт");
            xmlSetVal(n1, "ВозврНалИт");
            xmlSetVal(n1, "УдержНалИт");


            PanelMul razdel2 = findFirstPanelMulById(RAZDEL_2);
            // This path starts at "Файл" and is evaluated from the document node, while the other
            // paths start from the root element. Both point at the same nodes only when the root
            // element is Файл.
            XmlNodeList l = s.SelectNodes(xpath);
            // A file with no СумДата nodes marks razdel2 as excluded, so check_100_110_120 and the
            // subclass check skip it.
            razdel2.Excluded = (l.Count == 0);
        }

        protected override void afterOpenTagWriting(XmlTextWriter w, UIElement ui, string tag)
        {
            base.afterOpenTagWriting(w, ui, tag);
        }

        protected override string getVersForm()
        {
            return "5.01";
        }

        protected override string getMainNodeName()
        {
            return "НДФЛ6";
        }

        public override UIElement getElementToAsk()
        {
            return null;
        }

        /// <summary>
        /// After the base loads references, the ОКТМО box is told to use its first reference value.
        /// </summary>
        protected override void loadReferences()
        {
            base.loadReferences(); 

            TextBox1 octmo = findTextBoxById(pageFirst, "ОКТМО");
            octmo.setFirstRefValue(true);
        }

        /// <summary>
        /// Date pickers whose Id is in dateList get "00.00.0000" as ValueInsteadEmpty. dateList is
        /// a field initializer, so it is already filled when this runs.
        /// </summary>
        public override void setHandlers(UIElement uiTarget)
        {
            base.setHandlers(uiTarget);
            processElements(uiTarget, u =>
            {
                if (u is DatePicker1)
                {
                    DatePicker1 dp = u as DatePicker1;
                    if (dateList.Contains(dp.Id))
                    {
                        dp.ValueInsteadEmpty = "00.00.0000";
                    }
                }
            });
        }

        protected override string getFilePrefix()
        {
            return "NO_NDFL6";
        }

        /// <summary>
        /// ОКТМО is written after the base СвНП attributes.
        /// </summary>
        protected override void writeExtraAtribsForSvNp(XmlTextWriter w)
        {
            base.writeExtraAtribsForSvNp(w);
            writeTagableAttribById("ОКТМО", w);
        }


        #region check
        /// <summary>
        /// These are the date Ids that setHandlers gives the "00.00.0000" empty value.
        /// </summary>
        List<string> dateList = new List<string>() { "d100", "d110", "d120"};
        /// <summary>
        /// For each СумДата panel in a non-excluded razdel2, it adds one error when d100 and d110
        /// are both set but d120 is not. Virtual, so a subclass can replace this rule.
        /// </summary>
        protected virtual void check_100_110_120(List<ErrorItem> list)
        {
            PanelMul razdel2 = findFirstPanelMulById(RAZDEL_2);
            if (!razdel2.Excluded)
            {
                PanelMul[] sumDataPanels = findPanelMulById(razdel2, "СумДата"); 
                foreach (PanelMul p in sumDataPanels)
                {
                    var d100 = findDatePickerById(p, "d100");
                    var d110 = findDatePickerById(p, "d110");
                    var d120 = findDatePickerById(p, "d120");

                    if (!d120.SelectedDate.HasValue && d100.SelectedDate.HasValue && d110.SelectedDate.HasValue)
                    {// должен содержать значение, если есть значение в (100) и (110)
                        var itm = ErrorItem.create(d120, "должен содержать значение, если есть значение в", d100, "и", d110);
                        list.Add(itm);
                    }
                }
            }
        }

        /// <summary>
        /// The date rule appends its errors to the list that base.check returns.
        /// </summary>
        public override List<ErrorItem> check()
        {
            List<ErrorItem> list = base.check();
            check_100_110_120(list);
            return list;
        }
        #endregion

        /// <summary>
        /// A local "po_mestu" entry takes precedence over the base reference content.
        /// </summary>
        protected override string getRefContentPoMestu()
        {
            if (mapRefsLocal.ContainsKey("po_mestu"))
            {
                return mapRefsLocal["po_mestu"]; 
            }
            else return base.getRefContentPoMestu();
        }

        /// <summary>
        /// Each line is a code, a hyphen and a caption. getRefStringFromFreeStrings turns these
        /// lines into the reference content for reorganization periods.
        /// </summary>
        protected override string getRefContentPeriodsReorg()
        {
            string res =
@"51-1 квартал при реорганизации (ликвидации) организации
52-полугодие при реорганизации (ликвидации) организации
53-9 месяцев при реорганизации (ликвидации) организации
90-год при реорганизации (ликвидации) организации";

            return getRefStringFromFreeStrings(res);
        }

        /// <summary>
        /// These are the quarterly period codes in the same code-hyphen-caption format as the
        /// reorganization list.
        /// </summary>
        protected override string getPerContKvart()
        {
            string res =
@"21-1 квартал
31-полугодие
33-девять месяцев
34-год";

            return getRefStringFromFreeStrings(res);
        }

    }

    /// <summary>
    /// Adds the reorganization block. It is written inside НПЮЛ, loaded from СвНП/НПЮЛ/СвРеоргЮЛ,
    /// and checked against the INN and KPP boxes. Its own d110/d120 rule replaces the parent's
    /// three-date rule.
    /// </summary>
    public class ndfl_6_502 : ndfl_6
    {
        /// <summary>
        /// These fields are assigned in loadReferences and stay null until it runs.
        /// </summary>
        protected PanelMul panSvReorg;
        protected TextBox1 tbFormReorg;
        private TextBox1 tbKppReorg;
        private TextBox1 tbInnReorg;
        protected const string ID_PANEL_SV_REORG = "СвРеоргЮЛ";
        protected const string ID_FORM_REORG = "формРеоргИд";

        /// <summary>
        /// Writing the block just before НПЮЛ closes nests СвРеоргЮЛ inside НПЮЛ, which is the path
        /// xmlLoadFromDoc reads back.
        /// </summary>
        protected override void beforeElementEnding(XmlTextWriter w, ITagablePanel pm)
        {
            base.beforeElementEnding(w, pm);
            if (pm.Id == "НПЮЛ")
            {
                writeFormReorg(w);
            }
        }

        /// <summary>
        /// After the base load, it fills panSvReorg from СвНП/НПЮЛ/СвРеоргЮЛ when that node exists.
        /// Otherwise the panel keeps its current values.
        /// </summary>
        public override void xmlLoadFromDoc(XmlDocument doc)
        {
            base.xmlLoadFromDoc(doc);

            XmlNode svnp = doc.DocumentElement.SelectSingleNode("Документ/СвНП");

            if (svnp != null)
            {
                XmlNode refrg = svnp.SelectSingleNode("НПЮЛ/СвРеоргЮЛ");

                if (refrg != null)
                {
                    setValuesToPanelWithStatesFull(panSvReorg, refrg);
                }
            }
        }

        #region writings
        /// <summary>
        /// A blank reorganization code leaves СвРеоргЮЛ out of the output, except during a database
        /// save or load, when the panel is always written.
        /// </summary>
        protected void writeFormReorg(XmlTextWriter w)
        {
            string val = tbFormReorg.getText();
            if (!string.IsNullOrWhiteSpace(val) || IsDatabaseSaveLoad)
            {
                processTags(w, panSvReorg); 
            }
        }
        #endregion

        #region load references

        /// <summary>
        /// Caches the reorganization panel and its INN, KPP and code boxes, and makes the code box
        /// auto-calculated and optional. For a subscriber that is not a legal entity, it clears the
        /// restrictions on all three boxes. It then sets the error captions and rebuilds
        /// reorgDigits.
        /// </summary>
        protected override void loadReferences()
        {
            base.loadReferences();

            panSvReorg = findFirstPanelMulById(pageFirst, ID_PANEL_SV_REORG);
            tbFormReorg = panSvReorg.findTextBoxById(ID_FORM_REORG);
            tbFormReorg.CanAC = true;
            tbFormReorg.AC = true;
            tbFormReorg.Required = false;

            tbInnReorg = findTextBoxById(pageFirst, "инн_реорг");
            tbKppReorg = findTextBoxById(pageFirst, "кпп_реорг");

            if (!abn.isUl())
            {
                tbInnReorg.clearRestrictions();
                tbKppReorg.clearRestrictions();
                tbFormReorg.clearRestrictions();
            }

            setRefErrDescr(tab1, "инн_реорг", "ИНН реорганизованной организации");
            setRefErrDescr(tab1, "кпп_реорг", "КПП реорганизованной организации");
            setRefErrDescr(tab1, ID_FORM_REORG, "Код формы реорганизации (ликвидации)");

            getReorgDigitsFromFacet();
        }

        /// <summary>
        /// Joins every enumeration facet value except "0" with " | ". For example, facets 0, 1 and
        /// 2 give "1 | 2", and no facets give an empty string.
        /// </summary>
        private void getReorgDigitsFromFacet()
        {
            List<XmlSchemaFacet> listf = tbFormReorg.getListFacets();

            string[] selected =
                listf.Where(a => (a is XmlSchemaEnumerationFacet) && a.Value != "0")
                    .Select(a => a.Value).ToArray();

            reorgDigits = string.Join(" | ", selected);
        }

        /// <summary>
        /// This initial value holds only until getReorgDigitsFromFacet replaces it in
        /// loadReferences.
        /// </summary>
        string reorgDigits = "1 | 2 | 3 | 5 | 6";
        #endregion


        #region check
        /// <summary>
        /// base.check calls this virtual method, so this empty override stops the parent's
        /// d100/d110/d120 rule for this form.
        /// </summary>
        protected override void check_100_110_120(List<ErrorItem> list)
        {
            // т. е. для этой формы обязательность по 100, 110 и 120 работает независимо.
        }
        /// <summary>
        /// Adds the reorganization errors, then requires d120 exactly when d110 is set in each
        /// СумДата panel. For example, d110 set with d120 empty gives one error, and d110 empty
        /// with d120 set gives the other error.
        /// </summary>
        public override List<ErrorItem> check()
        {
            List<ErrorItem> list = base.check();
            checkFormReorg(list);
            
            // проверки для раздела "сведения о доходах"
            PanelMul razdel2 = findFirstPanelMulById(RAZDEL_2);
            if (!razdel2.Excluded)
            {
                PanelMul[] sumDataPanels = findPanelMulById(razdel2, "СумДата");
                foreach (PanelMul p in sumDataPanels)
                {
                    var d110 = findDatePickerById(p, "d110");
                    var d120 = findDatePickerById(p, "d120");

                    if (d110.SelectedDate.HasValue && !d120.SelectedDate.HasValue)
                    {// должен содержать значение, если есть значение в (110)
                        var itm = ErrorItem.create(d120, "должен содержать значение, если есть значение в", d110);
                        list.Add(itm);
                    }
                    if (!d110.SelectedDate.HasValue && d120.SelectedDate.HasValue)
                    {// не должен содержать значение, если нет значения в (110)
                        var itm = ErrorItem.create(d120, "не должен содержать значение, если нет значения в", d110);
                        list.Add(itm);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Runs only for legal entities. An empty code with INN or KPP filled is an error. A code
        /// of "0" flags each filled INN or KPP. Any other non-blank code flags each empty one, so
        /// code "1" with INN filled and KPP empty yields one error, on KPP.
        /// </summary>
        private void checkFormReorg(List<ErrorItem> list)
        {
            if (!abn.isUl()) return;
            string val = tbFormReorg.getText();
            if (tbFormReorg.IsEmpty)
            {
                if (!tbInnReorg.IsEmpty || !tbKppReorg.IsEmpty)
                {
                    addError(list, tbFormReorg, "Не выбрано значение, хотя заполнены ИНН или КПП");
                }
            }
            if (val == "0")
            {
                if (!tbInnReorg.IsEmpty)
                    addError(list, tbInnReorg, "должен отсутствовать если", tbFormReorg, "равен 0");
                if (!tbKppReorg.IsEmpty)
                    addError(list, tbKppReorg, "должен отсутствовать если", tbFormReorg, "равен 0");
            }
            // не пустой и не ноль
            if (!string.IsNullOrWhiteSpace(val) && val != "0")
            {
                // The same message parts are shared by the INN and KPP errors.
                object[] obm2 = new object[] {"обязателен при", tbFormReorg, "не равном 0"};

                if (tbInnReorg.IsEmpty)
                {
                    ErrorItem e = ErrorItem.create(tbInnReorg, obm2);
                    list.Add(e);
                }

                if (tbKppReorg.IsEmpty)
                {
                    ErrorItem e = ErrorItem.create(tbKppReorg, obm2);
                    list.Add(e);
                }
            }
        }
        #endregion
    }

   

    
}
