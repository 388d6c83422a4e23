/*
 * Builds the reference lists and period dates for a form that corrects data for a past year. For
 * each year from 1996 through the current year, loadReferencesPure registers a list of
 * code-to-period lines, and it also registers the list of years. It then turns a fixed table of
 * period keys and codes into start and end dates, stored in mapDates1 and mapDates2 under
 * "code_year" keys. getExtraFunctionsForEvaluator2018 emits those dates as the source of two
 * evaluator functions, so it only sees dates once loadReferencesPure has run. The UI overrides
 * keep the code field's reference pointed at the list for the chosen year.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WpfFormsLib.forms;
using WpfFormsLib;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes;

namespace WpfFormsRes.forms.pfr.szv.korr2019
{
    public class SzvKorr2019 : proc2018_hierar
    {
        /// <summary>
        /// Set in loadReferencesPure and read by getPeriod and refreshDatesRange, which throw
        /// NullReferenceException on a null map if called before it.
        /// </summary>
        Dictionary<string, string> map;

        public override void loadReferencesPure()
        {
            base.loadReferencesPure();
            List<String> l = new List<string>();
            // The bound is DateTime.Now.Year + 1, so the current year is included; in 2025 the
            // loop covers 1996 to 2025.
            for (int year = 1996; year < (DateTime.Now.Year + 1); year++)
            {
                // Year lines use the same "code-text" shape as the period lines from
                // getPeriodsString, with nothing after the dash.
                l.Add(year + "-");

                string per;
                string yearCodes = getPeriodsString(year + "", out per);

                // The name "korr_per" + year is the one afterRefPressed and
                // refreshKorrReferenceByKorrYear assign as the code field's RefText.
                addRefToMapOrUpdate("korr_per" + year, yearCodes);
            }
            engineLib.mapRefsLocal.Add("korr", String.Join("\r\n", l));

            // map has to be assigned before refreshDatesRange, which iterates it.
            map = getKorrPeriods31();
            refreshDatesRange();
        }

        protected override bool isPassRazdelCheckOfEmpty(PanelLight p)
        {
            // A "СтажевыйПериод" section passes only when the panel reached through
            // ParentHierar.Parent has Тип/@attr1 equal to "1"; an empty attribute fails.
            if (p.TagName == "СтажевыйПериод")
            {
                PanelLight pl = p.ParentHierar.Parent.Light;
                PanelAtrib pa = pl.findAtribByXpath("Тип/@attr1");
                if (pa.IsEmpty)
                    return false;
                return pa.Value == "1";
            }
            return base.isPassRazdelCheckOfEmpty(p);
        }

        /// <summary>
        /// Keys are "&lt;period&gt;-&lt;year&gt;", where the period is either a token such as
        /// "year_1" or a literal "с dd.mm по dd.mm" range, and the value is the code. Within one
        /// year every code is distinct. Add throws on a duplicate key.
        /// </summary>
        Dictionary<string, string> getKorrPeriods31()
        {
            Dictionary<string, string> map = new Dictionary<string, string>();

            map.Add("с 01.01 по 30.09-1996", "3");
            map.Add("с 01.10 по 31.12-1996", "4");
            map.Add("с 01.01 по 31.12-1996", "0");
            map.Add("yearHalf_1-1997", "2");
            map.Add("yearHalf_2-1997", "4");
            map.Add("year_1-1997", "0");
            map.Add("yearHalf_1-1998", "2");
            map.Add("yearHalf_2-1998", "4");
            map.Add("year_1-1998", "0");
            map.Add("yearHalf_1-1999", "2");
            map.Add("yearHalf_2-1999", "4");
            map.Add("year_1-1999", "0");

            map.Add("yearHalf_1-2000", "2");
            map.Add("yearHalf_2-2000", "4");
            map.Add("year_1-2000", "0");
            map.Add("yearHalf_1-2001", "2");
            map.Add("yearHalf_2-2001", "4");
            map.Add("year_1-2001", "0");
            map.Add("kvartal_1-2001", "5");
            map.Add("kvartal_2-2001", "6");
            map.Add("kvartal_3-2001", "7");
            map.Add("kvartal_4-2001", "8");
            map.Add("с 01.01 по 30.09-2001", "1");
            map.Add("с 01.04 по 30.09-2001", "3");
            map.Add("с 01.04 по 31.12-2001", "9");

            map.Add("year_1-2002", "0");
            map.Add("year_1-2003", "0");
            map.Add("year_1-2004", "0");
            map.Add("year_1-2005", "0");
            map.Add("year_1-2006", "0");
            map.Add("year_1-2007", "0");
            map.Add("year_1-2008", "0");
            map.Add("year_1-2009", "0");

            map.Add("yearHalf_1-2010", "1");
            map.Add("yearHalf_2-2010", "2");
            map.Add("year_1-2010", "0");

            map.Add("kvartal_1-2011", "1");
            map.Add("kvartal_2-2011", "2");
            map.Add("kvartal_3-2011", "3");
            map.Add("kvartal_4-2011", "4");
            map.Add("year_1-2011", "0");
            map.Add("kvartal_1-2012", "1");
            map.Add("kvartal_2-2012", "2");
            map.Add("kvartal_3-2012", "3");
            map.Add("kvartal_4-2012", "4");
            map.Add("year_1-2012", "0");
            map.Add("kvartal_1-2013", "1");
            map.Add("kvartal_2-2013", "2");
            map.Add("kvartal_3-2013", "3");
            map.Add("kvartal_4-2013", "4");
            map.Add("year_1-2013", "0");

            map.Add("kvartal_1-2014", "3");
            map.Add("kvartal_2-2014", "6");
            map.Add("kvartal_3-2014", "9");
            map.Add("kvartal_4-2014", "0");
            map.Add("year_1-2014", "4");

            map.Add("kvartal_1-2015", "3");
            map.Add("kvartal_2-2015", "6");
            map.Add("kvartal_3-2015", "9");
            map.Add("kvartal_4-2015", "0");
            map.Add("year_1-2015", "4");

            map.Add("kvartal_1-2016", "3");
            map.Add("kvartal_2-2016", "6");
            map.Add("kvartal_3-2016", "9");
            map.Add("kvartal_4-2016", "0");
            map.Add("year_1-2016", "4");

            map.Add("year_1-2017", "0");
            map.Add("year_1-2018", "0");

            // Years 2019 to 2039 get only "year_1" with code "0"; years from 2040 on get no
            // entries, so their korr_per lists come out empty.
            for (int year = 2019; year < 2040; year++)
                map.Add("year_1-" + year, "0");


            return map;
        }

        /// <summary>
        /// For each table entry, stores start and end dates under "code_year"; for example "с 01.10
        /// по 31.12-1996" with code "4" gives key "4_1996".
        /// </summary>
        void refreshDatesRange()
        {
            foreach (var vv in map)
            {
                // The year is the text after the first '-', so a period part containing '-' would
                // shift it.
                string[] sarr = vv.Key.Split('-');
                string year = sarr[1];
                string val = vv.Value;
                string key = val + "_" + year;
                // The ContainsKey checks let this run more than once without Add throwing.
                if (!mapDates1.ContainsKey(key))
                {
                    DateTime d1 = getPeriod1(val, year);
                    mapDates1.Add(key, d1);
                }
                if (!mapDates2.ContainsKey(key))
                {
                    DateTime d2 = getPeriod2(val, year);
                    mapDates2.Add(key, d2);
                }
            }
        }

        /// <summary>
        /// Appends C# source for getPeriod1 and getPeriod2, each comparing s1 + "_" + s2 against
        /// every stored key. Start dates are returned at 00:00:00 with 2099-01-01 as the fallback;
        /// end dates are returned at 23:59:59 with 1900-01-01 as the fallback.
        /// </summary>
        public override string getExtraFunctionsForEvaluator2018()
        {
            string ss = base.getExtraFunctionsForEvaluator2018();

            // The doubled braces are String.Format escapes for literal braces; this call has no
            // placeholders.
            ss += String.Format("\r\n DateTime getPeriod1(string s1, string s2){{ \r\nstring k = s1 + \"_\" + s2;\r\n");
            foreach (var vv in mapDates1)
                ss += String.Format("if ( k == \"{0}\" ) {{ return new DateTime({1}, {2}, {3},0,0,0); }}\r\n",
                    vv.Key, vv.Value.Year, vv.Value.Month, vv.Value.Day);

            ss += "return new DateTime(2099,1,1); }\r\n\r\n ";


            ss += String.Format("\r\n DateTime getPeriod2(string s1, string s2){{ \r\nstring k = s1 + \"_\" + s2;\r\n");
            foreach (var vv in mapDates2)
                ss += String.Format("if ( k == \"{0}\" ) {{ return new DateTime({1}, {2}, {3}, 23, 59, 59); }}\r\n",
                    vv.Key, vv.Value.Year, vv.Value.Month, vv.Value.Day);

            ss += "return new DateTime(1900,1,1); }\r\n\r\n ";

            return ss;
        }

        DateTime getPeriod1(string num, string year)
        {
            return getPeriod(num, year, true);
        }

        DateTime getPeriod2(string num, string year)
        {
            return getPeriod(num, year, false);
        }

        /// <summary>
        /// Inverts this year's part of map into code to period text, keeping the first period seen
        /// for a code. An unknown code yields 2099-01-01 as a start or 1800-01-01 as an end, so
        /// start is later than end.
        /// </summary>
        DateTime getPeriod(string num, string year, bool start)
        {
            Dictionary<string, string> mapLocal = new Dictionary<string, string>();
            foreach (var vv in map)
            {
                string[] sarr = vv.Key.Split(new char[] { '-' });
                if ((sarr[1] == year) && (!mapLocal.ContainsKey(vv.Value)))
                    mapLocal.Add(vv.Value, sarr[0]);
            }

            if (!mapLocal.ContainsKey(num))
            {
                if (start)
                    return new DateTime(2099, 1, 1);
                else
                    return new DateTime(1800, 1, 1);
            }

            string v = mapLocal[num];

            // Tokens that PeriodItem.parse recognises take their dates from it; anything else
            // falls through to the literal range parsing below.
            PeriodItem per = PeriodItem.parse(v);
            if (per != null)
            {
                if (start)
                    return per.getDateStart(int.Parse(year));
                else
                    return per.getDateEnd(int.Parse(year));

            }


            // For "с 01.10 по 31.12", s1 becomes "01.10" after dropping the two leading characters
            // and s2 becomes "31.12". A start then gives 1996-10-01 and an end gives 1996-12-31 at
            // midnight.
            int ind1 = v.IndexOf("по");
            if (ind1 == -1)
            {
                if (start)
                    return new DateTime(2099, 1, 1);
                else
                    return new DateTime(1800, 1, 1);
            }
            else
            {
                try
                {
                    string s1 = v.Substring(0, ind1).Trim();// с 01.01
                    s1 = s1.Substring(2).Trim();

                    string s2 = v.Substring(ind1 + 2).Trim();

                    string[] sarr;
                    if (start)
                        sarr = s1.Split('.');
                    else
                        sarr = s2.Split('.');
                    // Parts are day then month, so sarr[1] is the month and sarr[0] is the day.
                    return new DateTime(int.Parse(year), int.Parse(sarr[1]), int.Parse(sarr[0]));

                }
                catch (Exception)
                {
                    // Any parsing or date-range failure gives the same fallbacks as an unknown
                    // code.
                    if (start)
                        return new DateTime(2099, 1, 1);
                    else
                        return new DateTime(1800, 1, 1);
                }
            }

        }

        public override void afterClearRef(TextBox1 t, Button b)
        {
            base.afterClearRef(t, b);

            // Clearing the year also clears the sibling @Код value and its reference name, so no
            // code stays tied to a removed year.
            if (t.Id == "ГодКорр")
            {
                IEditableAtrib a = PanelMul.getObjectViaPointsPathAsAtrib(t, @"..\@Код", this);
                a.setText("");
                a.RefText = "";
            }

        }

        protected override void afterRefPressed(TextBox1 t, Button btn, string valNew, string valOld, string[] sarr)
        {
            base.afterRefPressed(t, btn, valNew, valOld, sarr);

            if (t.TagName == "Год")
            {
                // Only a real change of year clears the code and switches its list; picking the
                // same year keeps the chosen code.
                if (valNew != valOld)
                {
                    object kod = PanelMul.getObjectViaPointsPath(t, @"..\@Код", this);
                    (kod as TextBox).Text = "";
                    (kod as TextBox1).RefText = "korr_per" + valNew;
                }
            }
        }


        public override string getStringNeZadanSpravochnik(TextBox1 tb)
        {
            // For period_code1 the message asks the user to choose the correction year first,
            // since its list depends on that year.
            if (tb.Id == "period_code1")
                return "Сначала надо выбрать год, за который корректируются данные";


            return base.getStringNeZadanSpravochnik(tb);
        }

        protected override void afterVisualize(PanelLight current)
        {
            base.afterVisualize(current);

            refreshKorrReferenceByKorrYear();
        }

        /// <summary>
        /// Runs after every visualize but acts only on the "СЗВ-КОРР" panel, and only when the year
        /// text has exactly four characters.
        /// </summary>
        void refreshKorrReferenceByKorrYear()
        {
            PanelMul pm = getCurrentPanelMul();

            if (pm.TagName != "СЗВ-КОРР")
                return;
            TextBox1 year = (TextBox1)pm.getElementByXpath(@"КорректируемыйПериод\ОтчетныйПериод\@Год", this);
            TextBox1 code = (TextBox1)pm.getElementByXpath(@"КорректируемыйПериод\ОтчетныйПериод\@Код", this);

            if (year.Text.Length == 4)
            {
                code.RefText = "korr_per" + year.Text;
            }
        }

        /// <summary>
        /// Returns lines of "code-text", where text is PeriodItem's ToString for recognised tokens
        /// and the raw period otherwise. The out value is the same codes, each prefixed by "5☻" and
        /// joined with "☺". The table is rebuilt on each call.
        /// </summary>
        string getPeriodsString(string year, out string periodsString)
        {
            Dictionary<string, string> map = getKorrPeriods31();
            List<String> l = new List<string>();

            List<string> l1 = new List<string>();
            foreach (var kv in map)
            {
                string[] kvarr = kv.Key.Split('-');
                if (kvarr[1] == year)
                {
                    PeriodItem pi = PeriodItem.parse(kvarr[0]);
                    string orig;
                    if (pi == null)
                    {
                        orig = kvarr[0];

                    }
                    else
                        orig = pi.ToString();

                    l.Add(kv.Value + "-" + orig);

                    l1.Add("5☻" + kv.Value);

                }
            }

            periodsString = String.Join("☺", l1);

            return String.Join("\r\n", l);
        }

        /// <summary>
        /// Keyed "code_year" and filled only by refreshDatesRange; mapDates1 holds start dates and
        /// mapDates2 holds end dates.
        /// </summary>
        Dictionary<string, DateTime> mapDates1 = new Dictionary<string, DateTime>();
        Dictionary<string, DateTime> mapDates2 = new Dictionary<string, DateTime>();
    }
}
