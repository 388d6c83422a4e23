namespace WpfFormsLib.classes
{
    /// <summary>
    /// Period category. The same category answers to a Latin and a Russian name
    /// (PerCat.Kvart == PerCat.Квартальный); ToString() gives the key used in period strings.
    /// </summary>
    public class PerCat
    {
        public static readonly PerCat Month = new PerCat("month", 12);
        public static readonly PerCat Kvart = new PerCat("kvartal", 4);
        public static readonly PerCat Квартальный = Kvart;
        public static readonly PerCat YearHalf = new PerCat("yearHalf", 2);
        public static readonly PerCat Year = new PerCat("year", 1);

        static readonly PerCat[] all = { Month, Kvart, YearHalf, Year };

        readonly string key;

        /// <summary>How many periods of this category a year holds.</summary>
        public int Count { get; private set; }

        PerCat(string key, int count)
        {
            this.key = key;
            Count = count;
        }

        public static PerCat parse(string s)
        {
            foreach (PerCat c in all)
                if (c.key == s) return c;
            return null;
        }

        public override string ToString()
        {
            return key;
        }
    }

    /// <summary>
    /// A period inside a year: category and number, written "kvartal_2", "yearHalf_1", "year_1".
    /// </summary>
    public partial class PeriodItem
    {
        public PerCat Cat { get; set; }
        public int Num { get; set; }

        /// <summary>
        /// Null for anything that is not "category_number" with the number inside the category.
        /// </summary>
        public static PeriodItem parse(string s)
        {
            if (s == null) return null;
            int pos = s.LastIndexOf('_');
            if (pos < 0) return null;
            PerCat cat = PerCat.parse(s.Substring(0, pos));
            int num;
            if (cat == null || !int.TryParse(s.Substring(pos + 1), out num)) return null;
            if (num < 1 || num > cat.Count) return null;
            return new PeriodItem { Cat = cat, Num = num };
        }

        /// <summary>
        /// The place of the period among those from the year's start: first quarter 0, half year 1,
        /// nine months 2, year 3 (a month by its quarter).
        /// </summary>
        public static int getIndexOfPeriod(PeriodItem p)
        {
            if (p.Cat == PerCat.Month) return (p.Num - 1) / 3;
            if (p.Cat == PerCat.YearHalf) return p.Num * 2 - 1;
            if (p.Cat == PerCat.Kvart) return p.Num - 1;
            return 3;
        }

        public override string ToString()
        {
            if (Cat == PerCat.Month)
                return System.Globalization.CultureInfo.GetCultureInfo("ru-RU").DateTimeFormat.MonthNames[Num - 1];
            if (Cat == PerCat.Kvart) return Num + " квартал";
            if (Cat == PerCat.YearHalf) return Num + " полугодие";
            return "год";
        }
    }

    /// <summary>
    /// The reporting period: a period item and a year, with the key form "kvartal_3-2020".
    /// </summary>
    public partial class PeriodInfo
    {
        public int Year { get; set; }
        public PeriodItem Period { get; set; }

        /// <summary>
        /// Null when the string is not "category_number-year".
        /// </summary>
        public static PeriodInfo parse(string s)
        {
            if (s == null) return null;
            int pos = s.LastIndexOf('-');
            if (pos < 0) return null;
            PeriodItem item = PeriodItem.parse(s.Substring(0, pos));
            int year;
            if (item == null || !int.TryParse(s.Substring(pos + 1), out year)) return null;
            return new PeriodInfo { Period = item, Year = year };
        }

        public string getFull()
        {
            return Period.Cat + "_" + Period.Num + "-" + Year;
        }

        /// <summary>The period's number inside its category: the month of a monthly period, the quarter of a quarter.</summary>
        public string getSubPeriodNumber()
        {
            return Period.Num.ToString();
        }

        public override string ToString()
        {
            return Period + " " + Year + " г.";
        }
    }
}
