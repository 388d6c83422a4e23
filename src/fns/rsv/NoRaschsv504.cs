/*
 * Recomputes СумВсегоПер totals in section РасчСВ_ОСС.ВНМ before calculation and replaces the
 * average-headcount check with one that ignores the year. calcBefore runs the base step first,
 * then, for each tariff code row, adds the previous document's matching totals to the three
 * monthly sums. The previous document is loaded through DocPrevLoad only while DocPrev is null, so
 * the inherited history lookup applies.
 */
using System;
using System.Collections.Generic;
using CommonLib.util;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fns.rsv {
    public class NoRaschsv504 : NoRaschsv503 {

        protected override void check_srednespis(List<PanelError> res) {
            PanelLight r1 = getRazdelByAbsoluteTag("Документ");
            PanelAtrib aMesto = r1.getAtribByTagname("ПоМесту");
            PanelAtrib aSrChisl = r1.findAtribByXpath(@"СвНП\@СрЧисл");
            string reorg = "";
            if (abn.isUl()) {
                PanelAtrib формРеорг = r1.findAtribByXpath(@"СвНП\НПЮЛ\СвРеоргЮЛ\@ФормРеорг");
                reorg = формРеорг.IsEmpty ? "" : формРеорг.Value;//реорганизация в ЮЛ
            }


            // The rules match the inherited check with no year condition: an empty СрЧисл is an
            // error unless ПоМесту is "335" or "222" or the reorganisation form is "9", and a
            // filled one is an error in exactly those cases.
            if (aSrChisl.IsEmpty) {
                bool toErr =
                    (aMesto.Value != "335") && (aMesto.Value != "222") && (reorg == "" || reorg != "9");
                if (toErr) {
                    string s = "обязательно к заполнению, если 'По месту' не равно 335,222";
                    string s2 = "";
                    if (abn.isUl()) s2 = " и 'Форма реорганизации' не заполнена или не равна 9";
                    addErrorHierarObjects(res, r1, aSrChisl, s + s2);
                }
            }
            else {
                bool toErr = (aMesto.Value == "335") || (aMesto.Value == "222")
                    || (reorg == "9"); ;
                if (toErr) {
                    string s = "не заполняется, если 'По месту'=335,222";
                    string s2 = "";
                    if (abn.isUl()) s2 = " или 'Форма реорганизации'=9";
                    addErrorHierarObjects(res, r1, aSrChisl, s + s2);
                }
            }
        }

        protected override void calcBefore() {
            base.calcBefore();
            calcRazdel1Pril2_020_060_except_050();
        }


        private void calcRazdel1Pril2_020_060_except_050() {
            PanelLight r = getRazdelByAbsoluteTag("РасчСВ_ОСС.ВНМ");
            // An excluded section is left untouched, and no previous document is loaded for it.
            if (r.Excluded) return;
            if (DocPrev == null) {
                DocPrev = DocPrevLoad();
            }

            List<PanelLight> pk = r.getPanelsOwnByTagName("РасчСВ_ОСС.ВНМКод");
            string sk1 = "БазНачислСВ,";
            // Splitting gives six subpanel tags, БазНачислСВ included through sk1, and each goes
            // through runOnePanel.
            string s2 = "ВыплНачислФЛ,НеОбложенСВ,БазПревышСВ,"+ sk1 + "БазНачислСВИн,НачислСВ";
            string[] ar2 = s2.Split(',');

            foreach (PanelLight pkItem in pk) {
                string tarif = pkItem.getAtribValueByTagname("ТарифПлат");
                // Rows with a blank ТарифПлат are skipped, because the tariff is needed to find
                // the matching row in the previous document.
                if (String.IsNullOrWhiteSpace(tarif)) continue;
                foreach (string st in ar2) {
                    runOnePanel(pkItem,st,tarif);
                }

            }

        }

        private void runOnePanel(PanelLight kod,string tag,string tarif) {
            PanelLight p = kod.getPanelOwnByTagName(tag);
            PanelAtrib a = p.getAtribByTagname("СумВсегоПер");
            // СумВсегоПер is overwritten only when AC is set; otherwise the entered value stays.
            if (!a.AC) return;
            double sum = 0;
            if (DocPrev != null) {
                // The XPath picks the СумВсегоПер of the same tag under every previous-document
                // code row with the same ТарифПлат; all matches are added, and blank or unparsable
                // values are skipped.
                string s = @"Файл/Документ/РасчетСВ/ОбязПлатСВ/РасчСВ_ОСС.ВНМ/РасчСВ_ОСС.ВНМКод[@ТарифПлат='"+tarif+"']/"+tag+"/@СумВсегоПер";
                var list = DocPrev.SelectNodes(s);
                foreach (System.Xml.XmlAttribute x in list) {
                    if (!string.IsNullOrWhiteSpace(x.Value)) {
                        double? db = CommonUtils.getDoubleFromAnyCultureOrNull(x.Value);
                        if (db != null) {
                            sum += db.Value;
                        }
                    }
                }
            }

            double v1 = getValueFromMonth(p, "Сум1Посл3М");
            double v2 = getValueFromMonth(p, "Сум2Посл3М");
            double v3 = getValueFromMonth(p, "Сум3Посл3М");

            // Example: previous totals "100.5" and "20" with monthly sums 10, 20 and 30 give
            // 180.5, which is rounded to two places and written as "180.5" with any comma replaced
            // by a dot.
            sum = sum + v1 + v2 + v3;
            sum = Math.Round(sum, 2);
            a.Value = sum.ToString().Replace(",", ".");
        }

        private double getValueFromMonth(PanelLight pan,string n) {
            PanelAtrib a = pan.getAtribByTagname(n);
            // Empty or unparsable month values count as 0, so the total is still built from the
            // other values.
            if (a.IsEmpty) return 0;
            double? d = CommonUtils.getDoubleFromAnyCultureOrNull(a.Value);
            if (d != null) return d.Value;
            return 0;
        }

    }
}
