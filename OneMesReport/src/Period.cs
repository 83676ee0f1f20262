/*
 * Models half-open time spans and derives the production calendar from a moment: the 08:00
 * production day, its two 12-hour shifts, whole hours and this week's Monday. Shift builds on
 * Workday, OtherShift and the hourly TimeSection build on Shift, and only Shift sets shiftName.
 */
using Apewer;
using System;
using System.Collections.Generic;

namespace One.MesReport
{
    /// <summary>
    /// 时间段：开始时间（含）至结束时间（不含）。
    /// <para>班次：白班 08:00 ~ 20:00，夜班 20:00 ~ 次日 08:00；生产日从 08:00 开始。</para>
    /// </summary>
    public class Period
    {
        /// <summary>生产日、白班的开始小时。</summary>
        const int DayBeginHour = 8;

        /// <summary>每个班次的小时数。</summary>
        const int ShiftHours = 12;

        public const string DayShift = "白班";

        public const string NightShift = "夜班";

        /// <summary>
        /// Stores the bounds as given; shiftName stays null unless Shift sets it.
        /// </summary>
        public Period(DateTime begin, DateTime end)
        {
            BeginDateTime = begin;
            EndDateTime = end;
        }

        public DateTime BeginDateTime { get; private set; }

        public DateTime EndDateTime { get; private set; }

        public string BeginLucid => BeginDateTime.Lucid();

        public string EndLucid => EndDateTime.Lucid();

        /// <summary>
        /// These stamps are what OeeShift stores as Begin and End.
        /// </summary>
        public long BeginStamp => BeginDateTime.Stamp();

        public long EndStamp => EndDateTime.Stamp();

        /// <summary>班次名称（白班、夜班），非班次的时间段为 null。</summary>
        public string shiftName { get; private set; }

        /// <summary>紧接在此时间段之后、长度相同的时间段。</summary>
        public Period Next() => new Period(EndDateTime, EndDateTime + (EndDateTime - BeginDateTime));

        /// <summary>紧接在此时间段之前、长度相同的时间段。</summary>
        public Period Previous() => new Period(BeginDateTime - (EndDateTime - BeginDateTime), BeginDateTime);

        /// <summary>按指定秒数切分，最后一段不超过结束时间。</summary>
        public Period[] Split(int seconds)
        {
            // A step under one second would never move begin forward.
            if (seconds < 1) throw new ArgumentOutOfRangeException(nameof(seconds));
            var list = new List<Period>();
            // An empty or reversed span yields an empty array; 90 minutes split by 3600 gives one
            // hour and a final 30-minute piece.
            for (var begin = BeginDateTime; begin < EndDateTime; begin = begin.AddSeconds(seconds))
            {
                var end = begin.AddSeconds(seconds);
                list.Add(new Period(begin, end < EndDateTime ? end : EndDateTime));
            }
            return list.ToArray();
        }

        /// <summary>当前时间所在的班次。</summary>
        public static Period Shift() => Shift(DateTime.Now);

        /// <summary>指定时间所在的班次。</summary>
        public static Period Shift(DateTime moment)
        {
            // At 03:00 the production day began at 08:00 the day before, so the night shift starts
            // at 20:00 that day and 03:00 falls inside it.
            var workday = Workday(moment).BeginDateTime;
            var night = workday.AddHours(ShiftHours);
            if (moment < night) return new Period(workday, night) { shiftName = DayShift };
            return new Period(night, night.AddHours(ShiftHours)) { shiftName = NightShift };
        }

        /// <summary>与指定时间同一生产日的另一个班次：白班时为之后的夜班，夜班时为之前的白班。</summary>
        public static Period OtherShift(DateTime moment)
        {
            var shift = Shift(moment);
            // A day shift's end, 20:00, lies in the next night; a night shift's start minus 12
            // hours is 08:00, which is that day's day shift.
            if (shift.shiftName == DayShift) return Shift(shift.EndDateTime);
            return Shift(shift.BeginDateTime.AddHours(-ShiftHours));
        }

        /// <summary>指定时间所在的生产日（08:00 至次日 08:00）。</summary>
        public static Period Workday(DateTime moment)
        {
            var begin = moment.Date.AddHours(DayBeginHour);
            // 07:30 is before 08:00, so it belongs to the production day that began at 08:00 the
            // day before.
            if (moment < begin) begin = begin.AddDays(-1);
            return new Period(begin, begin.AddDays(1));
        }

        /// <summary>指定时间所在的整点小时。</summary>
        public static Period Hour(DateTime moment)
        {
            // Minutes and seconds are dropped, so 10:45 gives 10:00 to 11:00.
            var begin = new DateTime(moment.Year, moment.Month, moment.Day, moment.Hour, 0, 0);
            return new Period(begin, begin.AddHours(1));
        }

        /// <summary>本周一的日期（00:00）。</summary>
        public static DateTime GetMondayDate()
        {
            var today = DateTime.Today;
            // DayOfWeek counts Sunday as 0, so adding 6 modulo 7 makes Monday 0 days back and
            // Sunday 6 days back.
            return today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
        }

        /// <summary>当前班次的每小时时间段。</summary>
        public static List<string> TimeSection()
        {
            var shift = Shift(DateTime.Now);
            return TimeSection(shift.BeginDateTime, shift.EndDateTime, 1);
        }

        /// <summary>
        /// 每小时开始一个时间段，每段长 hours 小时（2 时相邻两段重叠一小时），不超出结束时间。
        /// <para>每项为 "开始;结束;标题"，例如 "2024-01-01 08:00:00;2024-01-01 09:00:00;08:00-09:00"。</para>
        /// </summary>
        public static List<string> TimeSection(DateTime begin, DateTime end, int hours)
        {
            // Hours under 1 would give sections of zero or negative length.
            if (hours < 1) throw new ArgumentOutOfRangeException(nameof(hours));
            var list = new List<string>();
            // Start steps one hour whatever hours is: 08:00 to 20:00 with hours 2 gives 08–10
            // through 18–20, eleven sections in all.
            for (var start = begin; start.AddHours(hours) <= end; start = start.AddHours(1))
            {
                var stop = start.AddHours(hours);
                list.Add(start.Lucid() + ";" + stop.Lucid() + ";" + start.ToString("HH:mm") + "-" + stop.ToString("HH:mm"));
            }
            return list;
        }
    }
}
