/*
 * Report template, always available, whose Execute defers to the inherited Standard routine. Its
 * helpers fill parallel start and end lists carried in a ref tuple, growing in lockstep so index i
 * of each forms one range: whole months from startMonth to endMonth, four weekly ranges under the
 * current month, then seven recent days running 8:00 to 8:00, oldest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Report.MES
{
    [Template("SA级良率报表", "/report/mes/SAlevelGoodRate")]
    public partial class SA级良率报表 : TemplateBase
    {

        public override bool Available()
        {
            return true;
        }
        public override string Execute()
        {
            return Standard();
        }


        class Condition
        {
            public string Profile { get; set; }
            public string season { get; set; }
            public string AreaCode { get; set; }
        }
        static void AddMonthRanges(int startMonth, int endMonth, ref (int year, int month, List<DateTime> start, List<DateTime> end) a)
        {
            // A current month before startMonth adds nothing at all, not even the recent-day
            // ranges.
            if (a.month < startMonth) { return; }
            for (int i = startMonth; i <= endMonth; i++)
            {
                //季度开始时间
                a.start.Add(new DateTime(a.year, i, 1));
                //季度结束时间
                a.end.Add(new DateTime(a.year, i, DateTime.DaysInMonth(a.year, i)).AddDays(1).AddMilliseconds(-1));

                // Weeks go under the current month, or under endMonth once the current month has
                // passed the span.
                if (a.month == i || (i == endMonth && a.month > endMonth))
                {
                    /*第一个月，从开始时间到月结束天数不足7-8天的，属于上一周                    选取查询的第一个时间节点，也就是开始时间,判断当前开始时间是否从周一开始                    以天推算周数中的第一个时间节点            */
                    var first_day = a.start.Last();
                    //获取开始时间的周值,Sunday 为0，Monday为1，Saturday为6
                    int week_start = (int)first_day.DayOfWeek;
                    //开始添加时间参数，加4周，每周七天，查询前30天数据。
                    for (int r = 0; r < 4; r++)
                    {
                        //每周7天，从开始的天数计算每周开始时间,所以要7*(r+1)计算开始时间。
                        //如果周日，当前周开始于当月第二周，则从上周日开始算起。
                        int remainder = week_start == 0 ? 7 * (r + 1) : 7 * (r + 1) - week_start;
                        a.start.Add(first_day.AddDays(remainder));
                        //每周7天的最后一天，当前周开始时间+6天，计算结束时间。
                        a.end.Add(first_day.AddDays(remainder + 7).AddMilliseconds(-1));
                    }
                }
            }
            AddRecentDayRanges(ref a);
        }

        /// <summary>
        ///统计近7天良率报表时间设置。
        /// </summary>
        /// <param name="a"></param>
        static void AddRecentDayRanges(ref (int year, int month, List<DateTime> start, List<DateTime> end) a)
        {
            //第一天减去6天开始，往后推7天
            for (int r = 6; r >= 0; r--)
            {
                a.start.Add(DateTime.Now.AddDays(-r).Date.AddHours(8));
                a.end.Add(DateTime.Now.AddDays(-r).Date.AddDays(1).AddHours(8).AddMilliseconds(-1));
            }
        }
    }
}
