/*
 * Adds version 0.92 behaviour to the inherited form: several base calculation and check steps are
 * switched off, and new checks, previous-report loading and extra-field saving are added.
 * getCalcItem finds earlier saved reports, either through readNonFirstPrevPeriod or, in the first
 * period of 2017, through the newest correction of the older form's fourth-quarter 2016 record. It
 * parses them into XML and passes them to CalcedItemFss92. loadReferences must run before check,
 * because it resolves the panels and registers the extra formulas that check evaluates.
 * writeExtraInfo and xmlLoadFromDoc save and restore a fixed set of field ids, writing and reading
 * back each field's text and AC flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;
using System.IO;
using CommonLib.util;

namespace WpfFormsRes.forms.fss {
    public class form_4fss092 : form_4fss09 {
        /// <summary>
        /// These panel and text box references are null until loadReferences resolves them; checks
        /// that use them must run after it.
        /// </summary>
        private TextBox1 tbOkved;
        private PanelMul pKSE;
        private PanelMul pTab1;
        private PanelMul pTab5;
        /// <summary>
        /// Holds the semicolon-separated ids of fields whose text and AC flag writeExtraInfo saves
        /// and xmlLoadFromDoc restores.
        /// </summary>
        private static string extraFieldIds = "sum6_10;sum7_2;sum7_2_full;sum7_8;sum7_13;sum7_15_full;sum7_16_full;a1018;sum7_15;sum7_16;sum8;sum9;sum6new;sum63;sum64;sum65;sum7_10";
        /// <summary>
        /// While this is true, writeRootAttribs writes no root attributes.
        /// </summary>
        private bool calcLocal = false;
        protected override string getVersion() {
            return "0.92";
        }


        /// <summary>
        /// These overrides have empty bodies, so the base steps with these names do nothing for
        /// this form.
        /// </summary>
        protected override void procRazdels1_7() { }
        protected override void calcTables3_5() { }
        protected override void diferTab1() { }
        protected override void calcTab5form08() { }

        /// <summary>
        /// Runs the common required-field check against the tabl7 section only.
        /// </summary>
        protected override void reqTableCommon1(List<ErrorItem> a) {
            reqTableCommon(a, "tabl7");
        }

        protected override void reqTable3(List<ErrorItem> a) {
        }

        public override void writeRootAttribs(XmlTextWriter w) {
            if (calcLocal)
                return;
            base.writeRootAttribs(w);
        }

        protected override void calc6small() {
        }
        protected override void calc7_10() {
        }

        protected override void calc1() {
            base.calc1();
        }

        private void calcF4Info(XmlNode nF4Info) {
        }

        private void calcExpr(XmlNode n, string exp, params string[] sarr) {
        }

        /// <summary>
        /// Copies the stream in 16 KB chunks until Read returns 0, so short reads are handled. For
        /// example, 40,000 bytes arrive as 16384, 16384 and 7232 bytes. The input stream is not
        /// closed here; the caller disposes it.
        /// </summary>
        public static byte[] ReadFully(Stream input) {
            byte[] buffer = new byte[16 * 1024];
            using(MemoryStream ms = new MemoryStream()) {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0) {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }


        /// <summary>
        /// Splitting gives 17 ids. The string has no trailing separator, so no empty id is
        /// produced.
        /// </summary>
        private List<string> extraFieldIdList = new List<string>(extraFieldIds.Split(';'));
        /// <summary>
        /// Picks which earlier reports to load from the period number on the form. Streams that are
        /// still null leave the matching document null.
        /// </summary>
        protected override CalcedItemGeneric getCalcItem(IEditableAtrib t1, FrameworkElement feRoot1, FormProcGeneric proc1) {
            var numPer = FormInfo.PeriodOnForm.Period.Num;
            XmlDocument doc1 = null, doc2 = null;
            Stream s1 = null, s2 = null;
            // In a later period of the year, readNonFirstPrevPeriod opens the streams. Otherwise,
            // only 2017 with a database connection tries the older form's fourth-quarter 2016
            // history.
            if (numPer > 1) {
                readNonFirstPrevPeriod(numPer, out s1, out s2);
            }
            else {
                if (FormInfo.PeriodOnForm.Year == 2017 && FormInfo.Sql != null) {
                    var li = FormInfo.Sql.ExecuteQuery("select form_id from form where form_name='form_4fss09'  ");
                    if (li.Count>0) {
                        // The query result keys the column in upper case, so "FORM_ID" is used for
                        // the lookup.
                        var fid = (int)li[0]["form_id".ToUpper()];
                        var lrec = FormInfo.Sql.ExecuteQuery(string.Format("select * from history where fh_form_id={0} and fh_period='kvartal_4-2016' and fh_date_delete is null", fid));
                        if (lrec.Count>0) {
                            var lf1 = FormHistoryInfo.getList(lrec);
                            // Sorts by Corr in descending order, so lf1[0] is the record with the
                            // highest correction number.
                            lf1.Sort((h1, h2)=>h2.Corr.CompareTo(h1.Corr));
                            s1 = FormInfo.readFormByFilestoreCode(lf1[0].FormCode);
                        }
                    }
                }
            }
            // A using statement accepts null, so a stream that was never opened is simply skipped.
            // Both streams are disposed once parsing ends.
            using (s1)
            using (s2) {
                if (s1 != null) {
                    var arr = ReadFully(s1);
                    var x1 = getEncoding().GetString(arr);
                    // The first tag found between "<F4REPORT" and ">" is replaced with a bare
                    // "<F4REPORT>" root before LoadXml.
                    var l1 = CommonUtils.getSpecialTags(ref x1, "<F4REPORT", ">");
                    x1 = x1.Replace(l1[0], "<F4REPORT>");
                    doc1 = new XmlDocument();
                    doc1.LoadXml(x1);
                }
                if (s2 != null) {
                    var arr = ReadFully(s2);
                    var x1 = getEncoding().GetString(arr);
                    var l1 = CommonUtils.getSpecialTags(ref x1, "<F4REPORT", ">");
                    x1 = x1.Replace(l1[0], "<F4REPORT>");
                    doc2 = new XmlDocument();
                    doc2.LoadXml(x1);
                }
            }

            // doc1 is the previous-period report and doc2 the previous report of the same year
            // (PREVCUR, none in the first quarter); either may be null.
            return new CalcedItemFss92(t1, feRoot1, proc1, tab1, doc1, doc2, nsm);
        }

        /// <summary>
        /// Opens both streams from period numPer - 1 of the same category and year. For example,
        /// numPer 3 reads period 2. form_4fss093 overrides this for one period.
        /// </summary>
        protected virtual void readNonFirstPrevPeriod(int numPer, out Stream stream1, out Stream streamCur) {
            stream1 = FormInfo.readByPeriod(FormInfo.PeriodOnForm.Period.Cat, numPer - 1, FormInfo.PeriodOnForm.Year);
            streamCur = FormInfo.readByPeriod(FormInfo.PeriodOnForm.Period.Cat, numPer - 1, FormInfo.PeriodOnForm.Year);
        }

        protected override void checkSpecControls(List<ErrorItem> a) {
        }

        /// <summary>
        /// Does nothing when the title OKVED is empty. If the tag_another section is blank but BUD
        /// is "1", it warns. If the section has text, it warns unless some OKVED element there
        /// equals the title OKVED after trimming.
        /// </summary>
        private void checkOkvedExistsOnLastPage(List<ErrorItem> a) {
            if (tbOkved.IsEmpty)
                return;
            bool lastFilled = isLastPageFilled();
            var strBud = pKSE.findTextBoxValueTrimmed(BUD);
            var err = "Показатель \"Код по ОКВЭД\"= Показатель \"ОКВЭД\" одного из элементов \"СКЕ\\ИФ\"";
            if (!lastFilled && strBud == "1")
                addErrorWarn(a, pKSE, err);
            if (lastFilled) {
                var okveds = pKSE.getAllAtribsByTagName("OKVED");
                var matched = okveds.Where(b => b.getText().Trim() == tbOkved.Text.Trim()).ToList();
                if (matched.Count == 0)
                    addErrorWarn(a, pKSE, err);
            }
        }

        /// <summary>
        /// The OKVED required flag is reset and then set from the section's content before
        /// base.check runs, so the base required checks see the current state.
        /// </summary>
        public override List<ErrorItem> check() {
            setOkvedReq(false);
            bool lastFilled = isLastPageFilled();
            if (lastFilled)
                setOkvedReq(true);
            
            var errors = base.check();
            checkTab1(errors);
            var lc1 = new List<CalcedItemGeneric>();
            // Creates one formula item for each entry in each text box's checkList. All of them
            // are evaluated together by getCalcResult.
            foreach (var tb1 in listCheckMore) {
                var tf1 = FormProcGeneric.getTabItemByElement(tb1);
                for (int i1 = 0; i1 < tb1.checkList.Count; i1++) {
                    CalcedItemGeneric ci1 = new CalcedItem2(tb1, tf1, this, tab1);
                    ci1.init(CalcType.Formula, i1);
                    lc1.Add(ci1);
                }
            }
            var errors2 = getCalcResult(lc1, CalcType.Formula);
            errors.AddRange(errors2);
            checkOkvedExistsOnLastPage(errors);
            checkMore(errors);
            return errors;
        }
        /// <summary>
        /// Runs only when the F4DECODE panels hold no text, tab61 is excluded and IS_INV is "0" or
        /// blank. It then compares the expected amount with sum7_2_full in tab2.
        /// </summary>
        private void checkMore(List<ErrorItem> a) {
            var arr=findPanelMulByTagname(tab1, "F4DECODE");
            var s1 = ""; //все строки в арр
            foreach (var p in arr) {
                s1 += p.getAllText();
            }
            var pTab61 = getRazdelByTagName(tab1, "tab61");
            var pTab6Excl = pTab61.Excluded;

            var pF4Info = getRazdelByTagName(tab1, "F4INFO");
            var isInv = pF4Info.findTextBoxValueByIdTrimmed("IS_INV");
            var condition = string.IsNullOrWhiteSpace(s1) && pTab6Excl && (isInv == "0" || string.IsNullOrWhiteSpace(isInv));
            if (!condition)
                Console.WriteLine("не соблюдено условие для проверки");
            else {
                var pTab2 = getRazdelByTagName(tab1, "tab2");
                var strR3C2 = pF4Info.findTextBoxValueByTagNameTrimmedOrZero("T1R3C2");
                var strR5C2 = pF4Info.findTextBoxValueByTagNameTrimmedOrZero("T1R5C2");
                var strSum6_10 = pF4Info.findTextBoxValueByIdTrimmedOrZero("sum6_10");
                var val1 = CommonUtils.getDouble(strR3C2, true);
                var val2 = CommonUtils.getDouble(strR5C2, true);
                var valSum6_10 = CommonUtils.getDouble(strSum6_10, true);

                // With T1R3C2 = 100000, T1R5C2 = 20000 and sum6_10 = 2, this gives (100000 - 20000
                // + 12000) * 2 / 100 = 1840. A difference above 1.0 adds a warning.
                var valResultCalc = (val1 - val2 + 0.6 * val2) * valSum6_10 / 100;
                var val2_Tab2 = CommonUtils.getDouble(pTab2.findTextBoxValueByIdTrimmed("sum7_2_full"), true);
                var diff = Math.Abs(valResultCalc - val2_Tab2);
                Console.WriteLine("разница: " + diff);
                if (diff > 1.0) {
                    addErrorWarn(a, pF4Info, "Если раздел «Самостоятельные классификационные единицы / источники финансирования» и Таблица 1.1 отсутствуют и признак «Льгота 60%» не установлен, то Таблица 2 строка 2 графа 3 = (Таблица 1 строка 3 графа 3 – Таблица 1 строка 4 графа 3 + 0.6 * Таблица 1 строка 4 графа 3)* Таблица 1 строка 9 / 100 плюс-минус 1 рубль.\r\nСейчас разница: "+diff);
                }
            }
        }

        /// <summary>
        /// Returns true when the joined text of all panels in the tag_another section has any
        /// non-whitespace character. check and checkTab1 call it to decide whether that section is
        /// present.
        /// </summary>
        private bool isLastPageFilled() {
            var list = pKSE.getAllPanels();
            var li2 = list.Select(a => a.getAllText()).ToList();
            var text1 = string.Join("", li2);
            return !string.IsNullOrWhiteSpace(text1);
        }

        /// <summary>
        /// Uses findTextBoxById on the first page, while loadReferences uses findTextBoxByIdFree
        /// for the same id.
        /// </summary>
        private void setOkvedReq(bool p) {
            var tb1 = findTextBoxById(pageFirst, "ОКВЭД");
            tb1.Required = p;
        }

        /// <summary>
        /// The panels must be resolved before setMoreCheckFormulas, which looks up text boxes
        /// inside pTab1 and pTab5.
        /// </summary>
        protected override void loadReferences() {
            base.loadReferences();
            pKSE = getRazdelByTagName(tab1, "tag_another");
            pTab1 = getRazdelByTagName(tab1, "F4INFO");
            pTab5 = getRazdelByTagName(tab1, "tab5");
            setMoreCheckFormulas();
            tbOkved = findTextBoxByIdFree(pageFirst, "ОКВЭД");

            // The value is "2" when abn.isUP is true and "1" otherwise.
            var prPodp = abn.isUP ? "2" : "1";
            //___найти контроль по id и установить значение
            setCustomValuesToForm(ID_PR_PODP, prPodp);
        }

        private void setMoreCheckFormulas() {
            var tbFotInv = pTab1.findTextBoxById("T1R5C2");
            tbFotInv.addCheck("VALUE<=[T1R3C2]" +
                             "/*==!WARN!стр.4, гр.3 ≤ таб.1, стр.3, гр.3==*/");
            tbFotInv.addCheck("([titul\\T1R4C2]==0 || [titul\\T1R4C2]=='')" +
                             "?(VALUE==0 || VALUE=='' )" +
                             ":true " +
                             "/*==!WARN!стр.4, гр.3 д.б.=0, если на титульном показатель «Численность: работающих инвалидов» =0==*/");

            // Only boxes added to listCheckMore have their checkList turned into formula items by
            // check.
            listCheckMore.Add(tbFotInv);

            var tbMedic_1_7 = pTab5.findTextBoxById("MED_C1");
            tbMedic_1_7.addCheck("([titul\\T1R6C2]==0 || [titul\\T1R6C2]=='')" +
                                  "?(VALUE==0 || VALUE=='' )" +
                                  ":true " +
                                  "/*==!WARN!Стр.2, гр.7=0, если на титульном показатель «Численность работников, занятых на работах с вредными и (или) опасными производственными факторами» =0==*/");

            tbMedic_1_7.addCheck(" [titul\\T1R6C2]>0 " +
                                 "? VALUE>0 " +
                                 ": true" +
                                 " /*==!WARN!Стр.2, гр.7>0, если на титульном показатель «Численность работников, занятых на работах с вредными и (или) опасными производственными факторами» >0==*/");


            listCheckMore.Add(tbMedic_1_7);
        }

        /// <summary>
        /// Filled by setMoreCheckFormulas during loadReferences and read by check.
        /// </summary>
        private List<TextBox1> listCheckMore = new List<TextBox1>();

        /// <summary>
        /// Runs only when the tag_another section has text or BUD is "1". Each call compares one
        /// F4INFO cell with the total of the matching tag across the section's elements.
        /// </summary>
        private void checkTab1(List<ErrorItem> a) {
            var strBud = pKSE.findTextBoxValueTrimmed(BUD);
            if (!isLastPageFilled() && strBud != "1")
                return;
            checkCellAndSum(a, "NC", pTab1, "NC", pKSE, "стр.2, гр.3=Сумма показателей «Выплаты в пользу работников, на которые не начисляются страховые взносы» по всем элементам «СКЕ/ИФ» (если раздел «Самостоятельные классификационные единицы / источники финансирования» присутствует)");

            checkCellAndSum(a, "T1R3C2", pTab1, "FOT", pKSE, "стр.3 гр.3= Сумма показателей «Выплаты в пользу работников, на которые начисляются страховые взносы, всего» по всем элементам «СКЕ/ИФ» (если раздел «Самостоятельные классификационные единицы / источники финансирования» присутствует)");
            checkCellAndSum(a, "C1", pTab1, "C1", pKSE, "стр.3, гр.4= Сумма показателей «Выплаты в пользу работников, на которые начисляются страховые взносы, «1-й месяц» по всем элементам «СКЕ/ИФ» (если раздел «СКЕ/ИФ» присутствует)");
            checkCellAndSum(a, "C2", pTab1, "C2", pKSE, "стр.3, гр.5= Сумма показателей «Выплаты в пользу работников, на которые начисляются страховые взносы, «2-й месяц» по всем элементам «СКЕ/ИФ» (если раздел «СКЕ/ИФ» присутствует)");
            checkCellAndSum(a, "C3", pTab1, "C3", pKSE, "стр.3, гр.6= Сумма показателей «Выплаты в пользу работников, на которые начисляются страховые взносы, «3-й месяц» по всем элементам «СКЕ/ИФ» (если раздел «СКЕ/ИФ» присутствует)");

            checkCellAndSum(a, "T1R5C2", pTab1, "FOTINV", pKSE, "стр.4, гр.3= Сумма показателей «Выплаты в пользу работников, на которые начисляются страховые взносы, в т.ч. выплаты в пользу работающих инвалидов, всего» по всем элементам «СКЕ/ИФ» (если раздел «СКЕ/ИФ» присутствует)");
            checkCellAndSum(a, "I1", pTab1, "I1", pKSE, "стр.4, гр.4= Сумма показателей «Выплаты в пользу работников, на которые начисляются страховые взносы, в т.ч. выплаты в пользу работающих инвалидов, «1-й месяц» по всем элементам «СКЕ/ИФ» (если раздел «СКЕ/ИФ» присутствует)");
            checkCellAndSum(a, "I2", pTab1, "I2", pKSE, "стр.4, гр.5= Сумма показателей «Выплаты в пользу работников, на которые начисляются страховые взносы, в т.ч. выплаты в пользу работающих инвалидов, «2-й месяц» по всем элементам «СКЕ/ИФ» (если раздел «СКЕ/ИФ» присутствует)");
            checkCellAndSum(a, "I3", pTab1, "I3", pKSE, "стр.4, гр.6= Сумма показателей «Выплаты в пользу работников, на которые начисляются страховые взносы, в т.ч. выплаты в пользу работающих инвалидов, «3-й месяц» по всем элементам «СКЕ/ИФ» (если раздел «СКЕ/ИФ» присутствует)");
        }

        /// <summary>
        /// Stops without a warning when the total is NaN or the cell's text does not parse. An
        /// empty cell counts as 0. The comparison is exact, so element values "100", "" and "50.5"
        /// require the cell to read 150.5.
        /// </summary>
        private void checkCellAndSum(List<ErrorItem> a, string id, PanelMul pSrc,
                                     string idSum, PanelMul pDst, string err) {
            var strInSrc = pSrc.findTextBoxValueTrimmed(id);
            var unitValues = pDst.findAtribValuesByTagName(idSum);
            var sumVals1 = getSum1(unitValues);
            if (double.IsNaN(sumVals1)) return;
            double cellValue;
            if (strInSrc == "")
                cellValue = 0;
            else {
                var tmpdb1 = CommonUtils.getDoubleOrNull(strInSrc);
                if (!tmpdb1.HasValue)
                    return;
                cellValue = (double)tmpdb1;
            }
            if (cellValue != sumVals1)
                addErrorWarn(a, pSrc, err);
        }

        /// <summary>
        /// Skips blank values. Any value that does not parse makes the whole sum NaN, which the
        /// caller treats as a reason to skip the check.
        /// </summary>
        private double getSum1(List<string> values) {
            var resval1 = 0.0;
            foreach (var v1 in values) {
                if (string.IsNullOrWhiteSpace(v1)) continue;
                var tmpdb1 = CommonUtils.getDoubleOrNull(v1);
                if (!tmpdb1.HasValue)
                    return double.NaN;
                resval1 += (double)tmpdb1;
            }
            return resval1;
        }


        protected override bool getCheckBudjet(string buVal) {
            return true;
        }
        /// <summary>
        /// An element counts as free only when its Descr is exactly "bud_".
        /// </summary>
        protected override bool isElemNeedFree(ITagableAttrib a) {
            return a.Descr != null && a.Descr == "bud_";
        }


        /// <summary>
        /// A NumCorr tag with text "0" is left out. Every other tag and value is written by the
        /// base method.
        /// </summary>
        protected override void writeTagableAttribImmediate(XmlTextWriter w, string tagName, string txt) {
            if (tagName != "NumCorr" || txt != "0")
                base.writeTagableAttribImmediate(w, tagName, txt);
        }


        /// <summary>
        /// After the base load, autocompletion is turned off for OKVED in each F4DECODE panel, the
        /// title node is parsed into the OKVED box, and the saved extra fields are restored.
        /// </summary>
        public override void xmlLoadFromDoc(XmlDocument doc) {
            base.xmlLoadFromDoc(doc);
            var arr = findPanelMulByTagname("F4DECODE");
            foreach (var p1 in arr) {
                var t1= p1.findTextBoxById("OKVED");
                t1.CanAC = false;
                t1.AC = false;
            }
            var titl = doc.DocumentElement.SelectSingleNode("a:TITLE", nsm);
            var tb1 = findTextBoxByIdFree(pageFirst, "ОКВЭД");
            tb1.parseNode(titl);
            //новые поля
            var l1 = doc.DocumentElement.SelectNodes("a:extra_node_rennefen_uchet/a:fields/a:field", nsm);
            foreach (XmlNode n1 in l1) {
                // A missing attribute or an "ac" value that bool.Parse rejects throws, and the
                // exception is swallowed. Text may already be set when only the AC flag fails.
                try {
                    var id1 = n1.Attributes["id"].Value;
                    TextBox1 tb = findTextBoxByIdFree(tab1, id1) ;
                    if (tb == null) {
                        continue;
                    }
                    tb.Text = n1.Attributes["value"].Value;
                    var ac1 = bool.Parse(n1.Attributes["ac"].Value);
                    tb.AC = ac1;
                }
                catch (Exception ) {
                }
            }
        }

        /// <summary>
        /// Writes a "fields" element after the base extra info. Ids with no matching text box are
        /// skipped. AC is written with bool.ToString, so bool.Parse in xmlLoadFromDoc reads it
        /// back.
        /// </summary>
        protected override void writeExtraInfo(XmlTextWriter w) {
            base.writeExtraInfo(w);

            // Distinct keeps a repeated id in extraFieldIds from being written twice.
            var li3 = extraFieldIdList.Select(a => a).Distinct().ToList();
            w.WriteStartElement("fields");
            foreach (var s1 in li3) {
                var tb1 = findTextBoxByIdFree(tab1, s1);
                if (tb1 == null)
                    continue;
                w.WriteStartElement("field");
                w.WriteAttributeString("id", tb1.Id);
                w.WriteAttributeString("ac", tb1.AC.ToString());
                w.WriteAttributeString("value", tb1.Text);
                w.WriteEndElement();
            }

            w.WriteEndElement();
        }

        protected override void setPassIfBudgetDisabled() {

        }

        protected override void setPriznPodpAuto() {
        }

    }
}
