/*
 * Registers an always-available report template run through Standard, and computes reporting date
 * windows. CalcWeek(startMonth, endMonth, ref a) fills the parallel start and end lists of a
 * WeekRanges value in order: whole months, then four Sunday-based weeks for the chosen month, then
 * the last seven days from the parameterless overload. Entries at the same index in start and end
 * form one window. The caller must create both lists before the call, because the struct only
 * holds references to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Report.MES
{
    [TemplateAttribute("A级良率报表", "/report/mes/AlevelGoodRate")]
    public partial class A级良率报表 : TemplateBase
    {
        public override bool Available()
        {
            return true;
        }

        public override string Execute()
        {
            return Standard();
        }

        /// <summary>
        /// 计算月份周次
        /// </summary>
        private static void CalcWeek(int startMonth, int endMonth, ref WeekRanges a)
        {
            if (a.month >= startMonth)
            {
                for (int i = startMonth; i <= endMonth; i++)
                {
                    a.start.Add(new DateTime(a.year, i, 1));  //二十四点
                    a.end.Add(new DateTime(a.year, i, DateTime.DaysInMonth(a.year, i)).AddDays(1).AddMilliseconds(-1));
                    // Weeks are added for a.month, or for endMonth when a.month is past the range.
                    // The week windows go right after that month's own window.
                    if (a.month == i || (i == endMonth && a.month > endMonth))//计算周次
                    {
                        DateTime last = a.start.Last();
                        int week = (int)last.DayOfWeek;

                        for (int j = 0; j < 4; j++)
                        {
                            // Weeks start on the first Sunday after the 1st. If the 1st is a
                            // Wednesday (week 3), then for j=0 days = 7-3 = 4, so the first week
                            // runs from Sunday the 5th through Saturday the 11th at 23:59:59.999.
                            // A month starting on Sunday gets its first week on the 8th.
                            int days = week == 0 ? 7 * (j + 1) : 7 * (j + 1) - week;
                            a.start.Add(last.AddDays(days));
                            a.end.Add(last.AddDays(days + 7).AddMilliseconds(-1));//七天周次
                        }
                    }
                }
                // 最近七天
                CalcWeek(ref a);
            }
        }

        private static void CalcWeek(ref WeekRanges a)
        {
            // Counting i down from 6 to 0 adds the oldest day first. Each day runs from 08:00 to
            // 07:59:59.999 the next morning, based on local DateTime.Now.
            for (int i = 6; 0 <= i; i--)
            {
                a.start.Add(DateTime.Now.AddDays(-i).Date.AddHours(8));
                a.end.Add(DateTime.Now.AddDays(-i).Date.AddDays(1).AddHours(8).AddMilliseconds(-1));
            }
        }

        private class Condition
        {
            public string Profile { get; set; }

            public string season { get; set; }

            public string AreaCode { get; set; }
        }

        private struct WeekRanges
        {
            public int month;
            public List<DateTime> start;
            public int year;
            public List<DateTime> end;
        }
    }
}
