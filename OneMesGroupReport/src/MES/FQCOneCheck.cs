/*
 * Builds paired date-range lists for the report. CalcWeek appends each month of a span, then four
 * Sunday-based weeks of one month, then the last seven days with 08:00 cut-offs, all into the
 * start and end lists of an S value. Execute returns the base Standard result. Both lists must
 * exist before the call, and ranges are added in pairs so start[i] matches end[i].
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Report.MES
{
    [TemplateAttribute("FQC一次检", "/report/mes/FQCOneCheck")]
    public partial class FQC一次检 : TemplateBase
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
        private static void CalcWeek(int startMonth, int endMonth, ref S a)
        {
            if (a.month >= startMonth)
            {
                for (int i = startMonth; i <= endMonth; i++)
                {
                    a.start.Add(new DateTime(a.year, i, 1));  //二十四点
                    a.end.Add(new DateTime(a.year, i, DateTime.DaysInMonth(a.year, i)).AddDays(1).AddMilliseconds(-1));
                    // For months 1 to 3 with a.month 5, all three month ranges are added and the
                    // weeks are taken from March.
                    if (a.month == i || (i == endMonth && a.month > endMonth))//计算周次
                    {
                        DateTime last = a.start.Last();
                        int week = (int)last.DayOfWeek;

                        for (int j = 0; j < 4; j++)
                        {
                            // With a first on Saturday (6) the offsets are 1, 8, 15 and 22, and
                            // each range ends Saturday 23:59:59.999, so the fourth week can run
                            // into the next month.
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

        private static void CalcWeek(ref S a)
        {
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

        private struct S
        {
            public int month;
            public List<DateTime> start;
            public int year;
            public List<DateTime> end;
        }
    }
}
