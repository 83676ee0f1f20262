/*
 * Holds a yield count for one calendar day and builds a DateTime from its parts, treating a month
 * or day below 1 as 1.
 */
using System;

namespace One.MesReport.Statistics
{
    [Serializable]
    public class DailyYield
    {
        public int Year { get; set; }
        public int Month { get; set; }
        public int Day { get; set; }
        public int Yield { get; set; }

        public DateTime Date
        {
            get
            {
                int year = Year;
                int month = Month < 1 ? 1 : Month;
                int day = Day < 1 ? 1 : Day;
                // The year is not clamped, so a year of 0 or a month above 12 throws.
                return new DateTime(year, month, day);
            }
        }
    }
}
