using System;

namespace WpfFormsLib.classes
{
    public partial class PeriodItem
    {
        /// <summary>The first month of the period in the year.</summary>
        int getFirstMonth()
        {
            return (Num - 1) * 12 / Cat.Count + 1;
        }

        /// <summary>The period's first day in the year.</summary>
        public DateTime getDateStart(int year)
        {
            return new DateTime(year, getFirstMonth(), 1);
        }

        /// <summary>The period's last day in the year.</summary>
        public DateTime getDateEnd(int year)
        {
            return getDateStart(year).AddMonths(12 / Cat.Count).AddDays(-1);
        }
    }
}
