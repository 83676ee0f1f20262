/*
 * Checks Period's time arithmetic. A workday runs from 08:00 to 08:00 the next day and is split
 * into a day shift ending at 20:00 and a night shift after it. Hourly sections and splits of a
 * period never run past its end.
 */
using One.MesReport;
using System;
using Xunit;

namespace Tests
{
    public class PeriodTests
    {
        /// <summary>
        /// A fixed month lets the day and hour alone name each moment in the tests.
        /// </summary>
        static DateTime At(int day, int hour, int minute = 0) => new DateTime(2024, 3, day, hour, minute, 0);

        [Fact]
        public void ShiftsSplitTheWorkdayAtEightAndTwenty()
        {
            var day = Period.Shift(At(5, 8));
            Assert.Equal((At(5, 8), At(5, 20), "白班"), (day.BeginDateTime, day.EndDateTime, day.shiftName));

            var night = Period.Shift(At(5, 20));
            Assert.Equal((At(5, 20), At(6, 8), "夜班"), (night.BeginDateTime, night.EndDateTime, night.shiftName));

            // Before 08:00 the moment belongs to the night shift of the previous workday.
            var early = Period.Shift(At(6, 7, 59));
            Assert.Equal((At(5, 20), At(6, 8), "夜班"), (early.BeginDateTime, early.EndDateTime, early.shiftName));

            // The other shift is the rest of the same workday.
            Assert.Equal(At(5, 20), Period.OtherShift(At(5, 10)).BeginDateTime);
            Assert.Equal(At(5, 8), Period.OtherShift(At(6, 3)).BeginDateTime);

            var workday = Period.Workday(At(6, 3));
            Assert.Equal((At(5, 8), At(6, 8)), (workday.BeginDateTime, workday.EndDateTime));
            // 08:00 itself already begins the next workday.
            Assert.Equal(At(6, 8), Period.Workday(At(6, 8)).BeginDateTime);
            // Hour truncates to the whole hour, so 03:45 gives 03:00.
            Assert.Equal(At(6, 3), Period.Hour(At(6, 3, 45)).BeginDateTime);
        }

        [Fact]
        public void SectionsAndSplitsStayInsideThePeriod()
        {
            var hourly = Period.TimeSection(At(5, 8), At(5, 20), 1);
            Assert.Equal(12, hourly.Count);
            // Each section is one string holding begin, end and a label, joined by semicolons.
            Assert.Equal("2024-03-05 08:00:00;2024-03-05 09:00:00;08:00-09:00", hourly[0]);
            Assert.Equal("19:00-20:00", hourly[11].Split(';')[2]);

            // Two-hour sections start every hour, so neighbours overlap by one hour.
            var overlapping = Period.TimeSection(At(5, 8), At(5, 20), 2);
            // Over 12 hours with width 2, starts run from 08:00 to 18:00, so there are eleven
            // sections and the last one ends at 20:00.
            Assert.Equal(11, overlapping.Count);
            Assert.Equal("09:00-11:00", overlapping[1].Split(';')[2]);

            // Splitting 08:00 to 10:30 into 3600-second pieces gives two full hours and a
            // half-hour piece cut at the period's end.
            var parts = new Period(At(5, 8), At(5, 10, 30)).Split(3600);
            Assert.Equal(3, parts.Length);
            Assert.Equal(At(5, 10, 30), parts[2].EndDateTime);

            var previous = new Period(At(5, 8), At(5, 20)).Previous();
            // Previous steps back by the period's own twelve-hour length, and Next steps forward
            // by one hour in the same way.
            Assert.Equal((At(4, 20), At(5, 8)), (previous.BeginDateTime, previous.EndDateTime));
            Assert.Equal(At(5, 9), new Period(At(5, 8), At(5, 9)).Next().BeginDateTime);
        }
    }
}
