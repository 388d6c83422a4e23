/*
 * Extends the NoRaschsv502 form by turning off some inherited checks and loading a previous-period
 * document from history for period 4 of 2020. It also exempts some sections from the base
 * emptiness decision depending on the year, and checks when СрЧисл must or must not be filled.
 * Empty overrides stop the section 1 or 2 check and both zero-check hooks, although
 * checkRazdel1_zero still reads ТипПлат before calling them. controlManual runs the inherited
 * chain first, then check_srednespis.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fns.rsv {
    public class NoRaschsv503 : NoRaschsv502 {
        private const string TAG_51= "ПравТариф3_18.1.427";
        private const string TAG_5 = "ПравТариф3.1.427";
        private const string PRIL_3 = "РасхОССЗак";
        private const string PRIL_4 = "ВыплФинФБ";

        protected override void panel_zero_only_first120(PanelLight block110_120, string tagBlock120
            , List<PanelError> res, PanelLight razd) {
            //отключена логика для 18.1.434 c 27.10.2020
        }

        protected override void checkBlocks_70_90(PanelLight r1, List<PanelError> res) {
            //отключена проверка для 18.1.434 c 09.11.2020
        }

        /// <summary>
        /// Records that the history query found no rows, so later calls on this instance return
        /// null without querying again; nothing here resets it.
        /// </summary>
        private bool emptyPrev = false;

        public override XmlDocument DocPrevLoad() {
            int year = FormInfo.PeriodOnForm.Year;
            int per = FormInfo.PeriodOnForm.Period.Num;
            // Only year 2020 with period number 4 uses the history lookup; every other period goes
            // to the base class.
            if ((year == 2020) && (per == 4)) {
                if (emptyPrev) {
                    return null;
                }
                string sql = string.Format("select * from history where fh_abn_id={0}" +
                    " and fh_form_id in( select top (1) form_id from form where form_name='{1}')" +
                    " and fh_period ='kvartal_3-2020' and fh_date_delete is null"
                    , abn.Id, "NoRaschsv502");
                // The query selects history rows of this abn for the NoRaschsv502 form in
                // 'kvartal_3-2020' whose delete date is null.
                List<Dictionary<string, dynamic>> dics = FormInfo.Sql.ExecuteQuery(sql);
                if (dics.Count == 0) {
                    emptyPrev = true;
                    return null;
                }
                List<FormHistoryInfo> list = FormHistoryInfo.getList(dics);
                // Sorting by Corr descending puts the highest correction first, e.g. Corr 0, 2, 1
                // becomes 2, 1, 0, and the stored form of that first row is loaded.
                list.Sort((h1, h2) => { return h2.Corr.CompareTo(h1.Corr); });

                Stream s = FormInfo.readFormByFilestoreCode(list[0].FormCode);
                XmlDocument d = new XmlDocument();
                using (s) d.Load(s);
                return d;
            }
            return base.DocPrevLoad();
        }

        protected override bool isPassRazdelCheckOfEmpty(PanelLight p) {
            int year = FormInfo.PeriodOnForm.Year;
            // TAG_51 answers true only before 2021, and TAG_5, PRIL_3 and PRIL_4 only from 2021;
            // all other sections and years get the base class answer.
            if (p.TagName == TAG_51 && year < 2021) {
                return true;
            }
            else if ((p.TagName == TAG_5 || p.TagName == PRIL_3 || p.TagName == PRIL_4) && year >=2021) {
                return true;
            }
            return base.isPassRazdelCheckOfEmpty(p);
        }

        protected override void checkRazdel1OrRazdel2(List<PanelError> res) {
        }

        protected override void controlManual(List<PanelError> res) {
            base.controlManual(res);
            check_srednespis(res);
        }

        protected virtual void check_srednespis(List<PanelError> res) {
            PanelLight r1 = getRazdelByAbsoluteTag("Документ");
            PanelAtrib aMesto = r1.getAtribByTagname("ПоМесту");
            int year = FormInfo.PeriodOnForm.Year;

            PanelAtrib aSrChisl = r1.findAtribByXpath(@"СвНП\@СрЧисл");
            string reorg = "";
            if (abn.isUl()) {
                PanelAtrib формРеорг = r1.findAtribByXpath(@"СвНП\НПЮЛ\СвРеоргЮЛ\@ФормРеорг");
                reorg = формРеорг.IsEmpty ? "" : формРеорг.Value;//реорганизация в ЮЛ
            }

            // An empty СрЧисл is an error for any year before 2021, and from 2021 unless ПоМесту
            // is "335" or "222" or the reorganisation form is "9"; e.g. year 2021, ПоМесту "214"
            // and no reorganisation gives an error.
            if (aSrChisl.IsEmpty) {
                bool toErr = (year < 2021) || (
                    (aMesto.Value != "335") && (aMesto.Value != "222") && (reorg == "" || reorg != "9"));
                if (toErr) {
                    string s = "обязательно к заполнению" +
                        " а) Если Отчетный год < 2021" +
                        " б) Если Отчетный год >=2021 и По месту не равно 335,222";
                    string s2 = "";
                    if (abn.isUl()) s2 = " и Форма реорганизации не заполнена или не равна 9";
                    addErrorHierarObjects(res, r1, aSrChisl, s+s2);
                }
            }
            else {
                // A filled СрЧисл is an error only from 2021 when ПоМесту is "335" or "222" or the
                // reorganisation form is "9"; reorg stays empty unless abn.isUl() is true.
                bool toErr = (year >= 2021) && ( (aMesto.Value == "335") || (aMesto.Value == "222")
                    || (reorg =="9")); ;
                if (toErr) {
                    string s = "не заполняется, если Отчетный год>=2021 и По месту=335,222";
                    string s2 = "";
                    if (abn.isUl()) s2 = " или Форма реорганизации=9";
                    addErrorHierarObjects(res, r1, aSrChisl, s + s2);
                }
            }
        }
    }
}
