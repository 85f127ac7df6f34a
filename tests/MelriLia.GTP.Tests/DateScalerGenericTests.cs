/*
 * Builds scalers through one helper and checks what they report: resolutions, marker and label
 * positions, the mapping between pixels and time, and how zoom, pan, span setting, bounds, the
 * fish-eye lens, a flipped view and resizing change the start and stop times. Most cases use a
 * 10-day span on 700 pixels, which is 70 pixels a day, so the expected positions are multiples of
 * 70. Steps turns a run of positions into the gaps between neighbours, so one line can assert even
 * spacing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace MelriLia.GTP.Tests
{
    /// <summary>
    /// Drives DateScalerGeneric the way DateScaler does: a span, the control's size, the area
    /// update of a measure pass, then the marker collection of a render.
    /// </summary>
    public class DateScalerGenericTests
    {
        /// <summary>
        /// A Monday, so day and week markers in the cases below begin on a week boundary.
        /// </summary>
        static readonly DateTime Mar4 = new DateTime(2024, 3, 4);
        static readonly DayOfWeek[] Weekdays = { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday };
        /// <summary>
        /// Hours 8 through 16, nine hours, so a visible day ends at 17:00.
        /// </summary>
        static readonly int[] WorkingHours = Enumerable.Range(8, 9).ToArray();

        /// <summary>
        /// setUp runs before TimeSpanSet and the size, so hidden hours, hidden days and flags
        /// already apply when the span is laid out. Markers and labels are read only after
        /// InitValuesForDraw, which follows the area update as a render would.
        /// </summary>
        static DateScalerGeneric Scaler(DateTime start, DateTime stop, double width, Action<DateScalerGeneric> setUp = null)
        {
            var scaler = new DateScalerGeneric();
            if (setUp != null)
                setUp(scaler);
            scaler.TimeSpanSet(start, stop);
            scaler.CalcWidth = width;
            scaler.CalcHeight = 40;
            scaler.CalculationAreaUpdate();
            scaler.InitValuesForDraw();
            return scaler;
        }

        /// <summary>
        /// Rounding to 6 decimals keeps floating-point noise from breaking exact comparisons.
        /// list[i] is the element before p because Skip(1) shifts the index by one. Fewer than two
        /// positions give an empty list, and Assert.All then passes with nothing checked.
        /// </summary>
        static List<double> Steps(IEnumerable<double> positions)
        {
            var list = positions.ToList();
            return list.Skip(1).Select((p, i) => Math.Round(p - list[i], 6)).ToList();
        }

        [Fact]
        public void TenDaysOn700PixelsShowDayNumbersUnderTheMonthName()
        {
            // 10 days on 700 pixels is 70 pixels a day, so day labels and low markers step by 70
            // from 0.
            var scaler = Scaler(Mar4, Mar4.AddDays(10), 700);

            Assert.Equal(TimeResolution.days, scaler.BackgroundResolution);
            var days = scaler.DeferedTextOuts.Where(t => t.format == TimeStrEnum.Day).ToList();
            Assert.Equal(Enumerable.Range(4, 10).Select(d => d.ToString()), days.Select(t => t.text));
            Assert.All(Steps(days.Select(t => t.center)), step => Assert.Equal(70, step));
            Assert.Equal(Enumerable.Range(0, 10).Select(i => 70d * i), scaler.ScaleMarkersLow.Select(m => Math.Round(m.LinePos, 6)));
            var month = Assert.Single(scaler.DeferedTextOuts, t => t.format == TimeStrEnum.Month);
            Assert.Equal("March", month.text);
            // A smaller y lies higher, so the month name is drawn above the day numbers.
            Assert.True(month.y < days[0].y);

            // Before it has a size a new scaler shows the three weeks from now.
            var fresh = new DateScalerGeneric();
            // Read before any size or span is set.
            Assert.Equal(TimeSpan.FromDays(21), fresh.StopTime - fresh.StartTime);
        }

        [Fact]
        public void HiddenNightsAndWeekendsTakeNoPixels()
        {
            // Two weeks with weekends hidden leave 10 days of 9 visible hours.
            var scaler = Scaler(Mar4, Mar4.AddDays(14), 360, s => { s.ShowHours(WorkingHours); s.ShowDays(Weekdays); });

            // 10 days of 9 hours on 360 pixels: 36 pixels a day.
            Assert.Equal(TimeResolution.days, scaler.BackgroundResolution);
            // Friday 17:00 ends the fifth visible day, so it sits at 5 × 36 = 180.
            double friday17 = scaler.TimeToPixel(new DateTime(2024, 3, 8, 17, 0, 0));
            Assert.Equal(180, friday17, 6);
            // Saturday noon and Monday 08:00 share that pixel because hidden time adds no width.
            Assert.Equal(friday17, scaler.TimeToPixel(new DateTime(2024, 3, 9, 12, 0, 0)));
            Assert.Equal(friday17, scaler.TimeToPixel(new DateTime(2024, 3, 11, 8, 0, 0)));
            // Going back from pixel 180 gives the visible moment, Monday 08:00, not the hidden
            // Friday 17:00.
            Assert.Equal(new DateTime(2024, 3, 11, 8, 0, 0), scaler.PixelToTime(180));

            var marks = scaler.ScaleMarkersLow;
            // Day markers sit at the first visible hour, 08:00, and never on hidden days.
            Assert.All(marks, m => Assert.Equal(8, m.Date.Hour));
            Assert.DoesNotContain(marks, m => m.Date.DayOfWeek == DayOfWeek.Saturday || m.Date.DayOfWeek == DayOfWeek.Sunday);
            Assert.Contains(marks, m => m.Date == new DateTime(2024, 3, 11, 8, 0, 0));
            Assert.All(Steps(marks.Select(m => m.LinePos)), step => Assert.Equal(36, step));
        }

        [Fact]
        public void HourScaleMarksDaysAtTheFirstVisibleHourAndNamesThemAtNoon()
        {
            // 18 visible hours on 720 pixels is 40 pixels an hour, so Tuesday's upper marker comes
            // after Monday's 9 hours, at 360.
            var scaler = Scaler(new DateTime(2024, 3, 4, 8, 0, 0), new DateTime(2024, 3, 5, 17, 0, 0), 720, s => s.ShowHours(WorkingHours));

            Assert.Equal(TimeResolution.hours, scaler.BackgroundResolution);
            Assert.Equal(new[] { 0d, 360d }, scaler.ScaleMarkersHigh.Select(m => Math.Round(m.LinePos, 6)));
            var names = scaler.DeferedTextOuts.Where(t => t.format == TimeStrEnum.DayName).ToList();
            Assert.Equal(new[] { "Monday", "Tuesday" }, names.Select(t => t.text));
            // Noon is the middle of hours 8 to 16, index 4 of nine, which is 12.
            Assert.All(names, t => Assert.Equal(12, t.drawMarker.Hour));
        }

        [Fact]
        public void WeeksTooNarrowForDaysShowWeekNumbersOrMonths()
        {
            // 140 days is 20 weeks, 35 pixels each. With UseDayNumbersNotWeeks off, the lower
            // labels are week numbers, and Mar 4 falls in week 10.
            var weeks = Scaler(Mar4, Mar4.AddDays(140), 700, s => s.UseDayNumbersNotWeeks = false);
            Assert.Equal(TimeResolution.weeks, weeks.BackgroundResolution);
            Assert.Equal("W10", weeks.DeferedTextOuts.First(t => t.format == TimeStrEnum.Week).text);
            Assert.Equal(20, weeks.ScaleMarkersLow.Count);

            // With the default flag the same span gets month markers instead: five three-letter
            // names from March to July.
            var months = Scaler(Mar4, Mar4.AddDays(140), 700);
            Assert.Equal(TimeResolution.months, months.BackgroundResolution);
            Assert.Equal(new[] { "Mar", "Apr", "May", "Jun", "Jul" }, months.DeferedTextOuts.Where(t => t.format == TimeStrEnum.Month3).Select(t => t.text));
        }

        [Fact]
        public void MinutesWithoutAnUpperLabelGetTheirTimeRangeAbove()
        {
            // Five minutes on 700 pixels is 140 pixels a minute. The only label with longIntervall
            // set names the range 12:01 to 12:05 and is centred at 350, the middle of the width.
            var scaler = Scaler(new DateTime(2024, 3, 4, 12, 1, 0), new DateTime(2024, 3, 4, 12, 6, 0), 700);

            Assert.Equal(TimeResolution.minutes, scaler.BackgroundResolution);
            var label = Assert.Single(scaler.DeferedTextOuts, t => t.longIntervall);
            Assert.Equal("12:01:00 - 12:05:00", label.text);
            Assert.Equal(350, label.center);
        }

        [Fact]
        public void ZoomKeepsTheTimeUnderThePointer()
        {
            var scaler = Scaler(Mar4, Mar4.AddDays(10), 700);
            // The time at pixel 210 is read before the zoom, so the test can check that it still
            // lies at 210 once the span shrinks.
            DateTime underPointer = scaler.PixelToTime(210);

            scaler.Zoom(-10, 210);

            Assert.True(scaler.StopTime - scaler.StartTime < TimeSpan.FromDays(9));
            Assert.Equal(210, scaler.TimeToPixel(underPointer), 3);
        }

        [Fact]
        public void ZoomPastTheSpanLimitsLeavesTheSpan()
        {
            var scaler = Scaler(Mar4, Mar4.AddDays(10), 700);
            // A zoom-in that would take the span under MinSpan leaves start and stop unchanged
            // rather than stopping at 9.5 days.
            scaler.MinSpan = TimeSpan.FromDays(9.5);
            scaler.Zoom(-10, 350);
            Assert.Equal(Mar4, scaler.StartTime);
            Assert.Equal(Mar4.AddDays(10), scaler.StopTime);

            // 700 pixels hold at most 700 / 30 hundred-year markers, about 2333 years.
            var wide = Scaler(new DateTime(1000, 1, 1), new DateTime(3300, 1, 1), 700);
            // 2300 years already lies near that limit, so this zoom-out is refused and both ends
            // stay.
            wide.Zoom(10, 350);
            Assert.Equal(new DateTime(1000, 1, 1), wide.StartTime);
            Assert.Equal(new DateTime(3300, 1, 1), wide.StopTime);
        }

        [Fact]
        public void PanMovesBothEndsAndStopsAtTheLowerBound()
        {
            var scaler = Scaler(Mar4, Mar4.AddDays(10), 700);

            // 70 pixels is one day here, so both ends move a day later.
            scaler.Pan(70);
            Assert.Equal(Mar4.AddDays(1), scaler.StartTime);
            Assert.Equal(Mar4.AddDays(11), scaler.StopTime);

            scaler.LowerBound = new DateTime(2024, 3, 1);
            // Moving 5 days back from Mar 5 to Mar 15 would start on Feb 29. The start stops at
            // Mar 1 while the stop still moves the full 5 days to Mar 10, so the span shrinks to 9
            // days.
            scaler.Pan(-350);
            Assert.Equal(new DateTime(2024, 3, 1), scaler.StartTime);
            Assert.Equal(new DateTime(2024, 3, 10), scaler.StopTime);

            // Pushed wholly against the bound, the span is kept at MinSpan from the bound.
            scaler.Pan(-1000);
            Assert.Equal(new DateTime(2024, 3, 1), scaler.StartTime);
            Assert.Equal(scaler.MinSpan, scaler.StopTime - scaler.StartTime);
        }

        [Fact]
        public void TimeSpanSetCollapsesAReversedSpanAndShiftsItInsideTheBounds()
        {
            var scaler = Scaler(Mar4, Mar4.AddDays(10), 700);

            // A stop before the start collapses to a zero-length span at the start.
            scaler.TimeSpanSet(Mar4, Mar4.AddDays(-1));
            Assert.Equal(Mar4, scaler.StartTime);
            Assert.Equal(Mar4, scaler.StopTime);

            scaler.UpperBound = new DateTime(2024, 3, 20);
            // The 10-day request runs 5 days past the upper bound, so it is shifted back 5 days
            // with its length kept, not cut.
            scaler.TimeSpanSet(new DateTime(2024, 3, 15), new DateTime(2024, 3, 25));
            Assert.Equal(new DateTime(2024, 3, 10), scaler.StartTime);
            Assert.Equal(new DateTime(2024, 3, 20), scaler.StopTime);
        }

        [Fact]
        public void ABeforeChangeHandlerGetsTheKindAndItsTimesAreTaken()
        {
            var scaler = Scaler(Mar4, Mar4.AddDays(10), 700);
            var seen = new List<string>();
            // The handler forces a 2-day span from the proposed start, and the assertions show
            // that the scaler takes the edited times.
            scaler.OnBeforeScaleOrSpanChange += (sender, e) =>
            {
                seen.Add(e.DateScalerChangeKind + " " + e.IsZoom);
                e.NewStopTime = e.NewStartTime.AddDays(2);
            };

            scaler.Pan(70);
            Assert.Equal(Mar4.AddDays(1), scaler.StartTime);
            Assert.Equal(Mar4.AddDays(3), scaler.StopTime);

            // Setting StartTime from code also raises the event, with kind code, and the handler's
            // 2-day rule puts the stop at Mar 6.
            scaler.Zoom(-10, 0);
            scaler.StartTime = Mar4;
            Assert.Equal(new[] { "userpan False", "userzoom True", "code False" }, seen);
            Assert.Equal(Mar4.AddDays(2), scaler.StopTime);
        }

        [Fact]
        public void SwitchingTheFishEyeOnMagnifiesTheLensAndKeepsTheEnds()
        {
            var scaler = Scaler(Mar4, Mar4.AddDays(10), 700);

            scaler.FishEyeenabled = true;

            // The lens lies from 40 % to 60 % of the scale and shows 6 times as many pixels per
            // tick: 140 pixels for 9.6 hours, 560 pixels for the other 230.4 hours.
            Assert.Equal(0, scaler.TimeToPixel(scaler.StartTime), 6);
            Assert.Equal(700, scaler.TimeToPixel(scaler.StopTime), 6);
            // Solving 140 / (6t) = 560 / (240 − t) for the hours t inside the lens gives t = 9.6,
            // the gap between pixels 280 and 420.
            Assert.Equal(9.6, (scaler.PixelToTime(420) - scaler.PixelToTime(280)).TotalHours, 3);
            // Markers are collected again after the switch, so the lens and the area outside it
            // each get their own resolution: 3 hours inside, days outside.
            scaler.InitValuesForDraw();
            Assert.Equal(TimeResolution.hours3, scaler.FishEyeResolution);
            Assert.Contains(scaler.ScaleMarkersLow, m => m.Area == AreaEnum.FishEye && m.Resolution == TimeResolution.hours3);
            Assert.Contains(scaler.ScaleMarkersLow, m => m.Area == AreaEnum.NormalSecond && m.Resolution == TimeResolution.days);
        }

        [Fact]
        public void TheFishEyeLensStaysOnTheScaleWhenMovedOrShrunk()
        {
            var scaler = Scaler(Mar4, Mar4.AddDays(10), 700, s => s.FishEyeenabled = true);

            // A move far to the right pushes the 140-pixel lens against the end of the scale, from
            // 560 to 700.
            scaler.FishEyeMove(1000);
            Assert.Equal(560, scaler.FishEyeLow, 6);
            Assert.Equal(700, scaler.FishEyeHigh, 6);

            // Shrinking keeps the lens centre at 630 and halves its width to 70 pixels.
            scaler.FishEyeResize(-100);
            Assert.Equal(595, scaler.FishEyeLow, 6);
            Assert.Equal(665, scaler.FishEyeHigh, 6);
        }

        [Fact]
        public void AFlippedScaleRunsAlongItsHeight()
        {
            var scaler = new DateScalerGeneric();
            // FlipView is set before the span and size. The 700 pixels of height then take the
            // role of the width, so 5 days lies at 350.
            scaler.FlipView = true;
            scaler.TimeSpanSet(Mar4, Mar4.AddDays(10));
            scaler.CalcWidth = 40;
            scaler.CalcHeight = 700;
            scaler.CalculationAreaUpdate();
            scaler.InitValuesForDraw();

            Assert.Equal(TimeResolution.days, scaler.BackgroundResolution);
            Assert.Equal(350, scaler.TimeToPixel(Mar4.AddDays(5)), 6);
            Assert.Equal(12, scaler.UpperMarkerY);
        }

        [Fact]
        public void ResizingKeepsTheLockedEnd()
        {
            // StartLocked keeps the start and the 70 pixels a day, so doubling the width to 1400
            // doubles the span forward to 20 days. StopLocked extends it backwards instead.
            var startLocked = Scaler(Mar4, Mar4.AddDays(10), 700, s => s.ResizeType = ResizingType.StartLocked);
            startLocked.CalcWidth = 1400;
            startLocked.CalculationAreaUpdate();
            Assert.Equal(Mar4, startLocked.StartTime);
            Assert.Equal(Mar4.AddDays(20), startLocked.StopTime);

            var stopLocked = Scaler(Mar4, Mar4.AddDays(10), 700, s => s.ResizeType = ResizingType.StopLocked);
            stopLocked.CalcWidth = 1400;
            stopLocked.CalculationAreaUpdate();
            Assert.Equal(Mar4.AddDays(-10), stopLocked.StartTime);
            Assert.Equal(Mar4.AddDays(10), stopLocked.StopTime);
        }
    }
}
