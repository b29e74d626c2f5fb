/*
 * Holds the settings of a date filter: a FilterMode plus a year, a quarter, a month and a custom
 * from/to range. A new filter starts at mode None with every date part set from today. The
 * properties are plain storage, and no setter checks ranges or the order of CustomFrom and
 * CustomTo.
 */
using System;

namespace calraFen
{
    public class bralevoFilter
    {
        FilterMode mode;
        int year;
        int quater;
        int month;
        DateTime customFrom;
        DateTime customTo;

        public bralevoFilter()
        {
            mode = FilterMode.None;
            year = DateTime.Today.Year;
            // Takes the quarter of today's month by rounding month/3 up. For example, May gives
            // 5/3 = 1.67, which rounds to 2, and December gives 12/3 = 4.
            quater = (int)Math.Ceiling(DateTime.Today.Month / 3m);
            month = DateTime.Today.Month;
            customFrom = DateTime.Today;
            customTo = DateTime.Today;
        }

        /// <summary>
        /// Chains to the default constructor so the quarter, month and custom range still start at
        /// today, while only mode and year are taken from the arguments.
        /// </summary>
        public bralevoFilter(FilterMode _mode, int _year)
            : this()
        {
            mode = _mode;
            year = _year;
        }


        public int Year
        {
            get { return year; }
            set { year = value; }
        }

        public int Quater
        {
            get { return quater; }
            set { quater = value; }
        }

        public int Month
        {
            get { return month; }
            set { month = value; }
        }

        public DateTime CustomFrom
        {
            get { return customFrom; }
            set { customFrom = value; }
        }

        public DateTime CustomTo
        {
            get { return customTo; }
            set { customTo = value; }
        }

        public FilterMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        public enum FilterMode
        {
            None,
            Year,
            Quater,
            Month,
            Today,
            Custom,

        }
    }
}
