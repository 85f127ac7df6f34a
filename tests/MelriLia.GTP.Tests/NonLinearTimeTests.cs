/*
 * Checks NonLinearTime on a working week of hours 8 to 16, Monday to Friday. It covers visible
 * time between two moments, moves that skip hidden time or stop at the bounds, marker step sizes
 * and the choice of resolution, the visible week layout, and showing or hiding hours and days.
 * WorkingWeek returns a fresh instance for each test, so changes made in one test never reach
 * another.
 */
using System;
using System.Linq;
using Xunit;

namespace MelriLia.GTP.Tests
{
    public class NonLinearTimeTests
    {
        static NonLinearTime WorkingWeek()
        {
            var time = new NonLinearTime();
            time.ShowHours(Enumerable.Range(8, 9).ToArray());
            time.HideDays(new[] { DayOfWeek.Saturday, DayOfWeek.Sunday });
            return time;
        }

        [Fact]
        public void MovesSkipHiddenTimeAndLandOnTheNextVisibleMoment()
        {
            var time = WorkingWeek();
            var friday1630 = new DateTime(2024, 3, 8, 16, 30, 0);
            var monday0830 = new DateTime(2024, 3, 11, 8, 30, 0);

            // Half an hour on Friday up to 17:00 plus half an hour from Monday 08:00 make one
            // visible hour. The reverse order gives its negative.
            Assert.Equal(TimeSpan.FromHours(1).Ticks, time.VisibleTime(friday1630, monday0830));
            Assert.Equal(-TimeSpan.FromHours(1).Ticks, time.VisibleTime(monday0830, friday1630));
            Assert.Equal(monday0830, time.TrueTime(friday1630, TimeSpan.FromHours(1).Ticks));
            Assert.Equal(friday1630, time.TrueTime(monday0830, -TimeSpan.FromHours(1).Ticks));
            // Half an hour from 16:30 ends at 17:00, which is hidden, so the result is Monday
            // 08:00. A zero move from hidden Sunday lands there too.
            Assert.Equal(new DateTime(2024, 3, 11, 8, 0, 0), time.TrueTime(friday1630, TimeSpan.FromMinutes(30).Ticks));
            Assert.Equal(new DateTime(2024, 3, 11, 8, 0, 0), time.TrueTime(new DateTime(2024, 3, 10, 12, 0, 0), 0));
            Assert.False(time.Exists(new DateTime(2024, 3, 9, 12, 0, 0)));
            // 17:00 is hidden because the visible hours are 8 to 16, while 16:59 still falls in
            // hour 16.
            Assert.False(time.Exists(new DateTime(2024, 3, 8, 17, 0, 0)));
            Assert.True(time.Exists(new DateTime(2024, 3, 8, 16, 59, 0)));
        }

        [Fact]
        public void MovesStopAtTheBounds()
        {
            var time = WorkingWeek();
            // A hundred visible years is more visible time than lies before year 10 or after year
            // 9990, so both moves are clamped.
            long century = 100 * time.TicksPerScaleMarker(TimeResolution.years);

            Assert.Equal(DateTime.MinValue, time.TrueTime(new DateTime(10, 1, 1), -century));
            Assert.Equal(DateTime.MaxValue, time.TrueTime(new DateTime(9990, 1, 1), century));
            // The last visible hour ends before DateTime.MaxValue, which lies in hidden time.
            Assert.Equal(DateTime.MaxValue, time.TrueTime(new DateTime(9999, 12, 31, 16, 0, 0), TimeSpan.FromHours(1).Ticks));

            time.LowerBound = new DateTime(2024, 3, 1);
            // Three days of ticks is 72 visible hours, eight working days. Going back that far
            // from Mar 4 09:00 passes Mar 1, so the lower bound is returned.
            Assert.Equal(time.LowerBound, time.TrueTime(new DateTime(2024, 3, 4, 9, 0, 0), -TimeSpan.FromDays(3).Ticks));
        }

        [Fact]
        public void MarkerStepsCountVisibleTimeOnly()
        {
            var time = WorkingWeek();
            long hour = TimeSpan.TicksPerHour;

            Assert.Equal(9 * hour, time.TicksPerScaleMarker(TimeResolution.days));
            Assert.Equal(45 * hour, time.TicksPerScaleMarker(TimeResolution.weeks));
            Assert.Equal(45 * hour * 36525 / 700, time.TicksPerScaleMarker(TimeResolution.years));
            // A scale of 30 pixels per 9 visible hours makes a day step exactly 30 pixels, enough
            // for days. At 29 the day step falls short, and the 45-hour week is the first step
            // wide enough. A zero scale fits no step.
            Assert.Equal(TimeResolution.days, time.CalculateResolution(30d / (9 * hour), 30));
            Assert.Equal(TimeResolution.weeks, time.CalculateResolution(29d / (9 * hour), 30));
            Assert.Equal(TimeResolution.years1000, time.CalculateResolution(0, 30));
        }

        [Fact]
        public void TheVisibleWeekFollowsStartOfWeekAndTheShownDays()
        {
            var time = WorkingWeek();
            time.StartOfWeek = DayOfWeek.Sunday;
            // ShowDays replaces the weekdays with Monday, Wednesday and Friday and leaves hours 8
            // to 16. Counting from Sunday, the first visible day is Monday, Friday lies 4 days on,
            // and the middle of the three days is Wednesday.
            time.ShowDays(new[] { DayOfWeek.Monday, DayOfWeek.Wednesday, DayOfWeek.Friday });

            Assert.Equal(DayOfWeek.Monday, time.VisibleWeekStartDay);
            Assert.Equal(4, time.WeekSpan);
            Assert.Equal(DayOfWeek.Wednesday, time.MidWeek);
            Assert.Equal(3, time.NoOfVisibleDaysInWeek);
            // Sunday Mar 10 lies 6 days after Monday, the visible week start day, so the week
            // starts on Mar 4.
            Assert.Equal(new DateTime(2024, 3, 4), time.VisibleWeekStart(new DateTime(2024, 3, 10, 15, 0, 0)));
            Assert.Equal(8, time.DayStart);
            // Noon is visibleHours[4] of the nine hours 8 to 16.
            Assert.Equal(12, time.Noon);

            var saturday = new DateTime(2024, 3, 9);
            // When weeks start on Sunday, Sunday Mar 10 opens a new week. When they start on
            // Monday, it stays in week 10.
            Assert.Equal(time.WeekNumber(saturday) + 1, time.WeekNumber(saturday.AddDays(1)));
            time.StartOfWeek = DayOfWeek.Monday;
            Assert.Equal(10, time.WeekNumber(saturday));
            Assert.Equal(10, time.WeekNumber(saturday.AddDays(1)));
        }

        [Fact]
        public void ShowingNullShowsAllAndHidingRemovesJustThose()
        {
            var time = WorkingWeek();
            time.ShowHours(null);
            time.ShowDays(null);
            Assert.Equal(Enumerable.Range(0, 24), time.VisibleHours);
            Assert.Equal(7, time.VisibleDays.Length);
            Assert.Equal(6, time.WeekSpan);

            time.HideHours(new[] { 0, 23 });
            Assert.Equal(Enumerable.Range(1, 22), time.VisibleHours);
            // Hours 1 to 22 leave 22 visible hours in a full day.
            Assert.Equal(22 * TimeSpan.TicksPerHour, time.VisibleTime(new DateTime(2024, 3, 4), new DateTime(2024, 3, 5)));
        }
    }
}
