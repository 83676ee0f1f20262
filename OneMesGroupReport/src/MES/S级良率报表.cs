/*
 * Builds paired lists of reporting periods in a TimeRange: whole months of one year, four
 * Sunday-aligned weeks after the selected month, then the seven most recent days counted from
 * 08:00. AddMonthRanges appends to both lists in step and ends by calling AddRecentDays, so entry
 * i of start pairs with entry i of end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using Column = Apewer.Excel.Column;
using Cell = Apewer.Excel.Cell;

namespace One.MesGroup.Report.MES
{
    [Template("S级良率报表", "/report/mes/SlevelGoodRate")]
    public partial class S级良率报表 : TemplateBase
    {
        public override bool Available()
        {
            return true;
        }
        public override string Execute()
        {
            return Standard();
        }

        public S级良率报表()
        { 

        }

        /// <summary>
        /// Adds one whole-month range per month from startMonth to endMonth, then the last seven
        /// days. When range.month is before startMonth, nothing at all is added. After the range
        /// for range.month, or for endMonth when range.month is past it, four week ranges follow.
        /// </summary>
        private static void AddMonthRanges(int startMonth, int endMonth, ref TimeRange range)
        {
            if (range.month < startMonth)
            {
                return;
            }
            // startMonth through endMonth must lie in 1 to 12, or the DateTime constructor throws.
            for (int month = startMonth; month <= endMonth; month++)
            {
                range.start.Add(new DateTime(range.year, month, 1));
                // The period ends one millisecond before the next month begins; for February of a
                // leap year that is the 29th at 23:59:59.999.
                range.end.Add(new DateTime(range.year, month, DateTime.DaysInMonth(range.year, month)).AddDays(1).AddMilliseconds(-1));
                if (range.month == month || (month == endMonth && range.month > endMonth))
                {
                    var last = range.start.Last(default(DateTime));
                    var dayOfWeek = (int)last.DayOfWeek;
                    for (int week = 0; week < 4; week++)
                    {
                        // Offsets land on the Sundays after the 1st. A Wednesday 1st (3) gives 4,
                        // 11, 18 and 25, so the weeks start on the 5th, 12th, 19th and 26th. A
                        // Sunday 1st gives 7 to 28, which skips the 1st itself. The last week can
                        // run into the next month.
                        var offset = dayOfWeek == 0 ? 7 * (week + 1) : 7 * (week + 1) - dayOfWeek;
                        range.start.Add(last.AddDays(offset));
                        range.end.Add(last.AddDays(offset + 7).AddMilliseconds(-1));
                    }
                }
            }
            AddRecentDays(ref range);
        }

        private static void AddRecentDays(ref TimeRange range)
        {
            for (int days = 6; days >= 0; days--)
            {
                // Seven one-day periods run from six days ago through today, each from 08:00 to
                // 07:59:59.999 the next morning, read from the local clock at call time.
                range.start.Add(DateTime.Now.AddDays(-days).Date.AddHours(8));
                range.end.Add(DateTime.Now.AddDays(-days).Date.AddDays(1).AddHours(8).AddMilliseconds(-1));
            }
        }

        private class Condition
        {
            public string Profile { get; set; }
            public string season { get; set; }
            public string AreaCode { get; set; }
        }

        /// <summary>
        /// The lists are references, so copies of this struct still append to the same lists; start
        /// and end must be created before these methods run.
        /// </summary>
        private struct TimeRange
        {
            public int month;
            public List<DateTime> start;
            public int year;
            public List<DateTime> end;
        }
    }
}
