using System.Collections.Generic;

namespace WpfFormsLib.classes
{
    /// <summary>
    /// A saved filing: a row of the table history (FH_FORM_CODE, FH_CORR, FH_PERIOD).
    /// </summary>
    public class FormHistoryInfo
    {
        /// <summary>The saved file's code in the file store.</summary>
        public int FormCode { get; set; }
        public int Corr { get; set; }
        /// <summary>The period key, as PeriodInfo.getFull() gives it: "kvartal_1-2022".</summary>
        public string Period { get; set; }
        public int PeriodYear { get; set; }
        public int PeriodNum { get; set; }

        public static List<FormHistoryInfo> getList(List<Dictionary<string, object>> rows)
        {
            List<FormHistoryInfo> res = new List<FormHistoryInfo>();
            foreach (Dictionary<string, object> row in rows)
            {
                FormHistoryInfo h = new FormHistoryInfo
                {
                    FormCode = (int)row["FH_FORM_CODE"],
                    Corr = (int)row["FH_CORR"],
                    Period = (string)row["FH_PERIOD"]
                };
                PeriodInfo p = PeriodInfo.parse(h.Period);
                if (p != null)
                {
                    h.PeriodYear = p.Year;
                    h.PeriodNum = p.Period.Num;
                }
                res.Add(h);
            }
            return res;
        }
    }
}
