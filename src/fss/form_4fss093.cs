/*
 * Version 0.93 of the form, which changes two tab7 sums and how the previous period's report is
 * found. When the previous period is the second quarter of 2017 and a database is available, the
 * newest-correction form_4fss092 record for that period is loaded. All other cases fall back to
 * the inherited lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WpfFormsLib;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;
using CommonLib.util;
using System.Windows;

namespace WpfFormsRes.forms.fss {
    public class form_4fss093 : form_4fss092 {
        protected override string getVersion() {
            return "0.93";
        }

        /// <summary>
        /// a1018 is built from the five ids in the space-separated list, including the full 7_15
        /// and 7_16 fields.
        /// </summary>
        protected override void calcA_10_18(PanelMul tab7) {
            sumElemsAndAddToIdOneString(tab7, "a1018",
                "T7R42C1 T7R19C1 sum7_15_full sum7_16_full T7R38C1");
        }

        /// <summary>
        /// sum7_8 is built from the eight ids in the space-separated list, including sum7_2_full.
        /// </summary>
        protected override void calcSum7_8(PanelMul tab7) {
            sumElemsAndAddToIdOneString(tab7, "sum7_8",
                "T7R41C1 T7R1C1 sum7_2_full T7R9C1 T7R13C1 T7R11C1 T7R16C1 T7R17C61");

        }

        protected override void readNonFirstPrevPeriod(int numPer, out Stream stream1, out Stream streamCur) {
            stream1 = null;
            streamCur = null;
            // Builds the key as category_number-year. For example, numPer 3 in 2017 gives
            // "<Cat>_2-2017".
            var prevPeriod = FormInfo.PeriodOnForm.Period.Cat.ToString() + "_" + (numPer - 1).ToString() + "-" +
                     FormInfo.PeriodOnForm.Year.ToString();
            if (prevPeriod == "kvartal_2-2017" && FormInfo.Sql != null) {
                var lr = FormInfo.Sql.ExecuteQuery(
                    "select * from history left outer join form on fh_form_id=form_id where form_name='form_4fss092' and fh_date_delete is null and fh_period = 'kvartal_2-2017'");
                // With no matching history rows, both streams stay null and no earlier report is
                // loaded.
                if (lr == null || lr.Count==0)
                    return;
                var l1 = lr.Select(a => new HistItem(a)).ToList();
                // Sorts by corr in descending order, so l1[0] has the highest correction. Both
                // streams open that same stored form.
                l1.Sort((a2,a1)=>a1.corr.CompareTo(a2.corr));
                stream1 = FormInfo.readFormByFilestoreCode(l1[0].code);
                streamCur = FormInfo.readFormByFilestoreCode(l1[0].code);
            }
            else
                base.readNonFirstPrevPeriod(numPer, out stream1, out streamCur);
        }

        /// <summary>
        /// Wraps one history row. int.Parse throws if FH_FORM_CODE or FH_CORR is absent or not an
        /// integer.
        /// </summary>
        private class HistItem {
            public HistItem(Dictionary<string, object> map) {
                code=int.Parse(map["FH_FORM_CODE"].ToString());
                corr = int.Parse(map["FH_CORR"].ToString());
            }

            public int code;
            public int corr;

            public override string ToString() {
                return base.ToString() + string.Format("code:{0}, corr:{1}", code, corr);
            }
        }
    }
}
