/*
 * Adds two checks on work-period blocks to the standard manual control of a hierarchical form. In
 * every "ЗЛ" section, the "СтажевыйПериод" blocks are compared in panel order: each block's start
 * must come after the previous block's end, and the summed length of the blocks must fit inside
 * the calendar span they cover. A block whose "ДопСведенияИС" codes include any value in warns is
 * exempt from both checks. The element-name prefix comes from IS4, so SzvStazh2020 can run the
 * same checks with "ИС5".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.pfr.szv {
    /// <summary>
    /// Inherits all behaviour from SzvKorr2019 unchanged.
    /// </summary>
    public class SzvKorr2020 : WpfFormsRes.forms.pfr.szv.korr2019.SzvKorr2019 {

    }

    public class SzvStazh2019 : WpfFormsLib.forms.proc2018_hierar {
        /// <summary>
        /// These codes in "ДопСведенияИС" exempt a period from the overlap and total-length checks.
        /// </summary>
        private List<string> warns = new List<string>() { "ДОГОВОР", "НЕОПЛДОГ", "НЕОПЛАВТ", "ЗГДС", "ЗГД", "ЗГГС", "ЗМС", "ЗМД" };

        /// <summary>
        /// This prefix is used in every element path built by getDops and getDate.
        /// </summary>
        protected virtual string IS4 {
            get {
                return "ИС4";
            }
        }

        /// <summary>
        /// The base controls run first, and both checks then add their errors to the same list.
        /// </summary>
        protected override void controlManual(List<PanelError> res) {
            base.controlManual(res);

            checkStazh(res);
            checkSumPeriod(res);
        }

        /// <summary>
        /// For example, the periods 01.01–31.01 (30 days) and 15.01–28.02 (44 days) sum to 74 days,
        /// while 01.01 to 28.02 spans 58 days, so an error is reported.
        /// </summary>
        private void checkSumPeriod(List<PanelError> res) {
            List<PanelLight> rzls = getRazdelsByAbsoluteTag("ЗЛ");
            foreach (PanelLight rzl in rzls) {
                List<PanelLight> stazhs = rzl.getPanelsOwnByTagName("СтажевыйПериод");
                if (stazhs.Count == 0 || stazhs.Count == 1) continue;
                List<StazhKeeper> keeprs = new List<StazhKeeper>();
                TimeSpan ts = TimeSpan.Zero;
                for (int i = 0; i < stazhs.Count; i++) {
                    PanelLight stazh = stazhs[i];
                    StazhKeeper keepr = getKeeper(stazh);
                    // isWithoutDop is set only when both dates are present, so a block with a
                    // missing date is left out of the sum and the span.
                    if (keepr.isWithoutDop) {
                        keeprs.Add(keepr);
                        ts += keepr.span;
                    }
                }
                if (keeprs.Count > 1) {
                    // The span is taken from panel order, from the first kept block's start to the
                    // last kept block's end, not from the earliest and latest dates.
                    TimeSpan mustBt = keeprs.Last().d2 - keeprs.First().d1;
                    if (ts > mustBt) {
                        string mess = "Суммарное фактически отработанное время, равное сумме периодов из блоков \'СтажевыйПериод\', без значений " +
                            "\'ДОГОВОР\', \'НЕОПЛДОГ\', \'НЕОПЛАВТ\', \'ЗГДС\', \'ЗГД\', \'ЗГГС\', \'ЗМС\', \'ЗМД\' элемента " +
                            "\'СтажевыйПериод. ЛьготныйСтаж. ДопСведенияИС\', не должно превышать календарный период, определяемый элементами " +
                            "\'Период. С\' из первого блока \'СтажевыйПериод\' без значений \'ДОГОВОР\', \'НЕОПЛДОГ\', \'НЕОПЛАВТ\', \'ЗГДС\', \'ЗГД\', " +
                            "\'ЗГГС\', \'ЗМС\', \'ЗМД\' и \'Период. По\'" +
                            " из последнего блока \'СтажевыйПериод\' без значений \'ДОГОВОР\', \'НЕОПЛДОГ\', \'НЕОПЛАВТ\', \'ЗГДС\', \'ЗГД\', \'ЗГГС\', " +
                            "\'ЗМС\', \'ЗМД\' элемента \'СтажевыйПериод. ЛьготныйСтаж. ДопСведенияИС\'";
                        if (WpfFormsLib.engineLib.IsDevMode) {
                            mess += " (суммарное время: " + ts.ToString() + ", период: " + mustBt.ToString() + ")";
                        }
                        // The error is attached to the first kept block of the section.
                        addErrorHierarObjects(res, rzl, keeprs.First().panelStazh, mess);
                    }
                }
            }
        }

        /// <summary>
        /// A block without both dates gets a keeper with default values and isWithoutDop false.
        /// </summary>
        private StazhKeeper getKeeper(PanelLight pStazhPer) {
            StazhKeeper st = new StazhKeeper();
            st.panelStazh = pStazhPer;
            var d1 = getDate(pStazhPer, "@УТ2:С");
            var d2 = getDate(pStazhPer, "@УТ2:По");
            if (d1 != null && d2 != null) {
                var dops = getDops(pStazhPer);
                st.isWithoutDop = !isWarnsContainsValue(dops);
                st.d1 = d1.Value;
                st.d2 = d2.Value;
                st.span = st.d2 - st.d1;
            }
            return st;
        }

        /// <summary>
        /// Adjacent blocks are compared pairwise, and an equal date counts as an overlap: for
        /// example, a previous end of 31.03 and a next start of 31.03 is an error, reported on the
        /// later block.
        /// </summary>
        private void checkStazh(List<PanelError> res) {
            List<PanelLight> rzls = getRazdelsByAbsoluteTag("ЗЛ");
            foreach (PanelLight rzl in rzls) {
                List<PanelLight> stazhs = rzl.getPanelsOwnByTagName("СтажевыйПериод");
                if (stazhs.Count == 0 || stazhs.Count == 1) continue;
                for (int i = 1; i < stazhs.Count; i++) {
                    PanelLight stazh1 = stazhs[i - 1];
                    PanelLight stazh2 = stazhs[i];
                    var d1 = getDate(stazh2, "@УТ2:С");
                    var d2 = getDate(stazh1, "@УТ2:По");
                    if (d1 != null && d2 != null) {
                        if (d1.Value <= d2.Value) {
                            var dops2 = getDops(stazh2);
                            var dops1 = getDops(stazh1);
                            // The codes of both blocks are merged, so a code in either block
                            // exempts the pair.
                            dops2.AddRange(dops1);
                            bool must = true;
                            must = !isWarnsContainsValue(dops2);
                            if (must) {
                                addErrorHierarObjects(res, rzl, stazh2, "Дата начала периода должна быть больше даты окончания периода из предыдущего блока " +
                                    "если ни в предыдущем, ни в последующем блоках в элементе " +
                                    "\'СтажевыйПериод. ЛьготныйСтаж. ДопСведенияИС\' не указано ни одно из значений \'ДОГОВОР\', \'НЕОПЛДОГ\', \'НЕОПЛАВТ\', " +
                                    "\'ЗГДС\', \'ЗГД\', \'ЗГГС\', \'ЗМС\' или \'ЗМД\'");
                            }
                        }
                    }
                }
            }
        }

        private bool isWarnsContainsValue(List<string> list1) {
            foreach (string s in list1) {
                if (warns.Contains(s)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Collects the attr1 value of "ДопСведенияИС" from each "ЛьготныйСтаж" sub-panel of the
        /// block, skipping empty attributes.
        /// </summary>
        private List<string> getDops(PanelLight sta) {
            string xpath = IS4 + ":ДопСведенияИС";
            List<PanelLight> lgots = sta.getPanelsOwnByTagName(IS4 + ":ЛьготныйСтаж");
            List<string> list = new List<string>();
            foreach (PanelLight lgot in lgots) {
                PanelAtrib atr = lgot.findAtribByXpath(xpath + "\\@attr1");
                if (!atr.IsEmpty) {
                    list.Add(atr.Value);
                }
            }
            return list;
        }

        /// <summary>
        /// A blank date gives null, which makes both checks skip the block. Otherwise the text is
        /// parsed with DateTime.Parse using the current culture.
        /// </summary>
        private DateTime? getDate(PanelLight sta, string s) {
            string xpath = IS4 + ":Период/" + s;
            PanelAtrib atr = sta.findAtribByXpath(xpath);
            PanelAtribDate atr2 = atr as PanelAtribDate;
            if (string.IsNullOrWhiteSpace(atr2.Value)) return null;
            return DateTime.Parse(atr2.Value);
        }
        /// <summary>
        /// Holds one period's panel, its dates, their difference and whether it counts toward the
        /// summed check.
        /// </summary>
        private class StazhKeeper {
            public PanelLight panelStazh;
            public bool isWithoutDop {
                get;
                set;
            }
            public System.TimeSpan span;
            public DateTime d1;
            public DateTime d2;
        }
    }

    /// <summary>
    /// Runs the same checks as SzvStazh2019, but looks up elements under the "ИС5" prefix.
    /// </summary>
    public class SzvStazh2020 : SzvStazh2019 {

        protected override string IS4 {
            get {
                return "ИС5";
            }
        }
    }
}
