using System;
using System.Collections.Generic;
using System.Globalization;

namespace MelriLia.GTP
{
	/// <summary>
	/// Time axis on which chosen hours of every day and chosen days of every week are hidden;
	/// hidden time takes no pixels. Visible time is counted in ticks from DateTime.MinValue, a
	/// Monday, so every conversion is a few additions however long the span is.
	/// </summary>
	internal class NonLinearTime : INonLinearTime
	{
		private const long TicksPerHour = TimeSpan.TicksPerHour;
		private const long TicksPerDay = TimeSpan.TicksPerDay;

		private bool[] hourVisible = new bool[24];
		// Indexed by DayOfWeek, 0 for Sunday.
		private bool[] dayVisible = new bool[7];
		private DateTime lowerBound = DateTime.MinValue;
		private DateTime upperBound = DateTime.MaxValue;
		private DayOfWeek startOfWeek = DayOfWeek.Monday;

		// Kept by Recalculate: the visible hours in order, the visible hours before each hour,
		// the visible days as offsets from Monday, the visible days before each such offset, and
		// the visible ticks of one visible day and of one week.
		private int[] visibleHours;
		private int[] visibleHoursBefore = new int[24];
		private int[] visibleDayOffsets;
		private int[] visibleDaysBefore = new int[7];
		private long dayTicks;
		private long weekTicks;

		public NonLinearTime()
		{
			ShowHours(null);
			ShowDays(null);
		}

		public void HideHours(int[] hoursToHide)
		{
			foreach (int hour in hoursToHide)
				hourVisible[hour] = false;
			Recalculate();
		}

		/// <summary>
		/// Shows just the given hours; null shows all.
		/// </summary>
		public void ShowHours(int[] hoursToShow)
		{
			for (int hour = 0; hour < 24; hour++)
				hourVisible[hour] = hoursToShow == null;
			if (hoursToShow != null)
				foreach (int hour in hoursToShow)
					hourVisible[hour] = true;
			Recalculate();
		}

		public int[] VisibleHours
		{
			get
			{
				return visibleHours;
			}
		}

		public void HideDays(DayOfWeek[] daysToHide)
		{
			foreach (DayOfWeek day in daysToHide)
				dayVisible[(int)day] = false;
			Recalculate();
		}

		/// <summary>
		/// Shows just the given days; null shows all.
		/// </summary>
		public void ShowDays(DayOfWeek[] daysToShow)
		{
			for (int day = 0; day < 7; day++)
				dayVisible[day] = daysToShow == null;
			if (daysToShow != null)
				foreach (DayOfWeek day in daysToShow)
					dayVisible[(int)day] = true;
			Recalculate();
		}

		public DayOfWeek[] VisibleDays
		{
			get
			{
				List<DayOfWeek> result = new List<DayOfWeek>();
				for (int day = 0; day < 7; day++)
					if (dayVisible[day])
						result.Add((DayOfWeek)day);
				return result.ToArray();
			}
		}

		public DateTime LowerBound
		{
			get
			{
				return lowerBound;
			}
			set
			{
				lowerBound = value;
			}
		}

		public DateTime UpperBound
		{
			get
			{
				return upperBound;
			}
			set
			{
				upperBound = value;
			}
		}

		public DayOfWeek StartOfWeek
		{
			get
			{
				return startOfWeek;
			}
			set
			{
				startOfWeek = value;
			}
		}

		public bool Exists(DateTime time)
		{
			return time >= lowerBound && time <= upperBound && dayVisible[(int)time.DayOfWeek] && hourVisible[time.Hour];
		}

		private void Recalculate()
		{
			List<int> hours = new List<int>();
			for (int hour = 0; hour < 24; hour++)
			{
				visibleHoursBefore[hour] = hours.Count;
				if (hourVisible[hour])
					hours.Add(hour);
			}
			visibleHours = hours.ToArray();

			List<int> days = new List<int>();
			for (int offset = 0; offset < 7; offset++)
			{
				visibleDaysBefore[offset] = days.Count;
				if (dayVisible[(offset + (int)DayOfWeek.Monday) % 7])
					days.Add(offset);
			}
			visibleDayOffsets = days.ToArray();

			dayTicks = visibleHours.Length * TicksPerHour;
			weekTicks = visibleDayOffsets.Length * dayTicks;
		}

		/// <summary>
		/// The visible ticks from DateTime.MinValue up to the given time.
		/// </summary>
		private long VisibleTicksFromMinValue(DateTime time)
		{
			long days = time.Ticks / TicksPerDay;
			long result = days / 7 * weekTicks + visibleDaysBefore[days % 7] * dayTicks;
			if (dayVisible[(int)time.DayOfWeek])
			{
				long ticksInDay = time.Ticks % TicksPerDay;
				int hour = (int)(ticksInDay / TicksPerHour);
				result += visibleHoursBefore[hour] * TicksPerHour;
				if (hourVisible[hour])
					result += ticksInDay % TicksPerHour;
			}
			return result;
		}

		/// <summary>
		/// The visible ticks between the two times; negative when to is before from.
		/// </summary>
		public long VisibleTime(DateTime from, DateTime to)
		{
			return VisibleTicksFromMinValue(to) - VisibleTicksFromMinValue(from);
		}

		/// <summary>
		/// The real time reached by moving visibleTicks of visible time from time, backwards when
		/// negative. The result is always a visible moment, so a move that ends where hidden time
		/// begins lands on the start of the next visible stretch. It stops at the bounds.
		/// </summary>
		public DateTime TrueTime(DateTime time, long visibleTicks)
		{
			long from = VisibleTicksFromMinValue(time);
			// Differences are compared, not sums, so that no move overflows.
			if (visibleTicks < VisibleTicksFromMinValue(lowerBound) - from)
				return lowerBound;
			if (visibleTicks > VisibleTicksFromMinValue(upperBound) - from)
				return upperBound;

			long visible = from + visibleTicks;
			long inWeek = visible % weekTicks;
			long inDay = inWeek % dayTicks;
			long ticks = (visible / weekTicks * 7 + visibleDayOffsets[inWeek / dayTicks]) * TicksPerDay
				+ visibleHours[inDay / TicksPerHour] * TicksPerHour + inDay % TicksPerHour;
			// A hidden upper bound is followed by a visible moment past it.
			if (ticks > upperBound.Ticks)
				return upperBound;
			return new DateTime(ticks, time.Kind);
		}

		/// <summary>
		/// The visible ticks in one marker step of the resolution. From days on the step is the
		/// visible share of the day, the week or a year of 365.25 days.
		/// </summary>
		public long TicksPerScaleMarker(TimeResolution resolution)
		{
			long yearTicks = weekTicks * 36525 / 700;
			switch (resolution)
			{
				case TimeResolution.secondsBy10000:
					return 1000L;
				case TimeResolution.secondsBy1000:
					return 10000L;
				case TimeResolution.secondsBy100:
					return 100000L;
				case TimeResolution.secondsBy10:
					return 1000000L;
				case TimeResolution.seconds:
					return TimeSpan.TicksPerSecond;
				case TimeResolution.seconds10:
					return 10 * TimeSpan.TicksPerSecond;
				case TimeResolution.minutes:
					return TimeSpan.TicksPerMinute;
				case TimeResolution.minutes10:
					return 10 * TimeSpan.TicksPerMinute;
				case TimeResolution.hours:
					return TicksPerHour;
				case TimeResolution.hours3:
					return 3 * TicksPerHour;
				case TimeResolution.hours6:
					return 6 * TicksPerHour;
				case TimeResolution.days:
					return dayTicks;
				case TimeResolution.weeks:
					return weekTicks;
				case TimeResolution.months:
					return yearTicks / 12;
				case TimeResolution.quarters:
					return yearTicks / 4;
				case TimeResolution.years:
					return yearTicks;
				case TimeResolution.years10:
					return 10 * yearTicks;
				case TimeResolution.years20:
					return 20 * yearTicks;
				case TimeResolution.years100:
					return 100 * yearTicks;
				default:
					return 1000 * yearTicks;
			}
		}

		/// <summary>
		/// The finest resolution whose marker step is at least pixelsForModeSwitch pixels wide at
		/// scaleFactor pixels per visible tick; years1000 where none is.
		/// </summary>
		public TimeResolution CalculateResolution(double scaleFactor, double pixelsForModeSwitch)
		{
			for (TimeResolution resolution = TimeResolution.secondsBy10000; resolution < TimeResolution.years1000; resolution++)
			{
				if (TicksPerScaleMarker(resolution) * scaleFactor >= pixelsForModeSwitch)
					return resolution;
			}
			return TimeResolution.years1000;
		}

		/// <summary>
		/// The first visible hour of the day.
		/// </summary>
		public int DayStart
		{
			get
			{
				return visibleHours[0];
			}
		}

		/// <summary>
		/// The middle visible hour of the day, 12 when all hours show.
		/// </summary>
		public int Noon
		{
			get
			{
				return visibleHours[visibleHours.Length / 2];
			}
		}

		/// <summary>
		/// The visible days in week order, from StartOfWeek on.
		/// </summary>
		private List<DayOfWeek> VisibleDaysOfWeek()
		{
			List<DayOfWeek> result = new List<DayOfWeek>();
			for (int i = 0; i < 7; i++)
			{
				DayOfWeek day = (DayOfWeek)(((int)startOfWeek + i) % 7);
				if (dayVisible[(int)day])
					result.Add(day);
			}
			return result;
		}

		public DayOfWeek VisibleWeekStartDay
		{
			get
			{
				return VisibleDaysOfWeek()[0];
			}
		}

		/// <summary>
		/// Midnight of the visible week start day on or before the date.
		/// </summary>
		public DateTime VisibleWeekStart(DateTime date)
		{
			return date.Date.AddDays(-(((int)date.DayOfWeek - (int)VisibleWeekStartDay + 7) % 7));
		}

		/// <summary>
		/// Days from the visible week start to the last visible day of the week; 6 with all days
		/// shown.
		/// </summary>
		public int WeekSpan
		{
			get
			{
				List<DayOfWeek> days = VisibleDaysOfWeek();
				return ((int)days[days.Count - 1] - (int)days[0] + 7) % 7;
			}
		}

		public DayOfWeek MidWeek
		{
			get
			{
				List<DayOfWeek> days = VisibleDaysOfWeek();
				return days[days.Count / 2];
			}
		}

		public int NoOfVisibleDaysInWeek
		{
			get
			{
				return visibleDayOffsets.Length;
			}
		}

		/// <summary>
		/// The week of the year, with weeks starting on StartOfWeek and the first week the first
		/// with four days in the year.
		/// </summary>
		public int WeekNumber(DateTime date)
		{
			return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstFourDayWeek, startOfWeek);
		}
	}
}
