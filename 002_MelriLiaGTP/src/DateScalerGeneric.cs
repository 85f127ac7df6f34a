/*
 * Maps a visible time window onto pixel positions along one axis (horizontal, or vertical when
 * FlipView is set) and builds the ruler for drawing it: high and low scale markers, ruler lines
 * and deferred text labels. All time arithmetic goes through NonLinearTime, which converts between
 * real DateTime values and "visible ticks", so hours and days it hides take no pixels. Setters
 * call Invalidate, which only marks cached values stale and raises OnInvalidate; the next
 * TimeToPixel, or a direct InitValuesForDraw, recomputes scale and resolution and refills the
 * output lists through CollectScaleMarkers. An optional fish-eye band between fishEyeLo and
 * fishEyeHigh is drawn at a magnified scale, which splits the axis into three areas that are
 * collected separately. Zoom, Pan, TimeSpanSet and the StartTime/StopTime setters all pass through
 * TimeSpanSet_internal, which clamps the window to the bounds and lets OnBeforeScaleOrSpanChange
 * rewrite it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace MelriLia.GTP
{
	internal class DateScalerGeneric : INonLinearTime
	{
		/// <summary>
		/// DateTime ticks are 100 ns, so one second is ten million ticks.
		/// </summary>
		private const long TicksInASecond = 10000000L;
		/// <summary>
		/// Base of the exponential zoom in Zoom: a level of 10 gives 1.011^10 ≈ 1.116, which widens
		/// the window by about 11.6%.
		/// </summary>
		private const double zoomStepPerPixel = 1.011;

		/// <summary>
		/// Markers for the upper row; InitValuesForDraw replaces this list with a new one and it
		/// stays null until the first rebuild.
		/// </summary>
		private List<DateScaleMark> scaleMarkersHigh;
		/// <summary>
		/// Markers for the lower row; OutputUpper also adds an empty lower marker at most upper
		/// positions, so both rows get a divider there.
		/// </summary>
		private List<DateScaleMark> scaleMarkersLow;
		/// <summary>
		/// Labels queued by MarkerText during a rebuild; the drawing side reads them through
		/// DeferedTextOuts.
		/// </summary>
		private List<DeferedTextOut> _deferedTextOuts;
		/// <summary>
		/// Tick and ruler line segments queued by WrapDrawLine during a rebuild.
		/// </summary>
		private List<ScaleLine> _allRulerLines;
		private DateTime _startTime;
		private DateTime _stopTime;
		/// <summary>
		/// Widest window Zoom may produce. CalculationAreaUpdate recomputes it from the scale
		/// length; while it is zero every zoom step is refused.
		/// </summary>
		private TimeSpan maxSpan;
		private TimeResolution backgroundResolution;
		private TimeResolution fishEyeResolution;
		/// <summary>
		/// Pixels per visible tick outside the fish-eye, or across the whole scale when the
		/// fish-eye is off.
		/// </summary>
		private double backgroundScaleFactor;
		/// <summary>
		/// Pixels per visible tick inside the fish-eye; always fishEyeMagFactor times
		/// backgroundScaleFactor.
		/// </summary>
		private double fishEyeScaleFactor;
		/// <summary>
		/// Position across the scale of the upper text row; when FlipView is set it is an x
		/// coordinate.
		/// </summary>
		private double upperMarkerY;
		private double lowerMarkerY;
		/// <summary>
		/// Lens edges as offsets from the start of the scale, without CalcLeft or CalcTop added.
		/// </summary>
		private double fishEyeLo;
		private double fishEyeHigh;
		/// <summary>
		/// Visible ticks from StartTime up to each lens edge; PixelToTime and TimeToPixel use them
		/// to choose a segment.
		/// </summary>
		private long fishEyeLoVisibleTicks;
		private long fishEyeHighVisibleTicks;
		private DateTime fishEyeLowTime;
		private DateTime fishEyeHighTime;
		/// <summary>
		/// Counts upper-row texts written during one LessThanDayLoop; zero there makes the loop add
		/// a single time-range label instead.
		/// </summary>
		private int fLongIntervallTexts;
		/// <summary>
		/// The temp fields hold per-area state that CollectScaleMarkers sets and the Output helpers
		/// read; they are only meaningful during one CollectScaleMarkers call.
		/// </summary>
		private double tempstartPixel;
		private double tempstopPixel;
		private double lowerEndMarker;
		private double upperEndShortMarker;
		private double upperEndLongMarker;
		private double tempUseScale;
		private TimeResolution tempUseResolution;
		/// <summary>
		/// Midpoints between the current marker and the next expected low or high marker, stored
		/// into each new DateScaleMark.
		/// </summary>
		private double tempFarBoxLowPix;
		private double tempFarBoxHighPix;
		private DateTime tempStartTime;
		private AreaEnum tempArea;
		private double _calcLeft;
		private double _calcTop;
		private double _calcHeight;
		private double _calcWidth;

		private bool showWeekNumbers = true;
		private ResizingType resizeType = ResizingType.StartAndStopLocked;
		private bool textCentredInIntervallLessThanDay = false;
		private System.Globalization.DateTimeFormatInfo cultureInfoDateTimeFormat = System.Globalization.DateTimeFormatInfo.InvariantInfo;
		/// <summary>
		/// True means the cached scale values and lists are stale; it starts true so the first
		/// TimeToPixel builds them.
		/// </summary>
		private bool _valuesOfOfDate = true;
		/// <summary>
		/// Narrowest window Zoom and Pan allow; the default is one millisecond.
		/// </summary>
		private TimeSpan minSpan = new TimeSpan(0, 0, 0, 0, 1);
		/// <summary>
		/// Scale length at the previous CalculationAreaUpdate, used to work out how many pixels a
		/// resize added or removed.
		/// </summary>
		private double priorWidth = 0d;
		private NonLinearTime timeLine = new NonLinearTime();
		private double pixelsFromLineAboveToScalerText = 0d;
		/// <summary>
		/// Distances from the bottom edge of the scale up to the upper and lower text rows.
		/// </summary>
		private double pixelsFromBottomUpperLine = 28d;
		private double pixelsFromBottomLowerLine = 14d;
		/// <summary>
		/// Minimum pixel spacing between markers that timeLine.CalculateResolution works with when
		/// it picks a resolution.
		/// </summary>
		private double pixelsForModeSwitch = 30d;
		/// <summary>
		/// Smaller spacing tried when a resolution came out as weeks, to see whether single days
		/// still fit.
		/// </summary>
		private double pixelsForModeSwitch_NarrowDays = 10d;
		private bool fishEyeEnabled = false;
		/// <summary>
		/// Lens edges as fractions of the scale length; CalculationAreaUpdate uses them to rebuild
		/// fishEyeLo and fishEyeHigh after a resize.
		/// </summary>
		private double fishEyeLoRatio = 0.4;
		private double fishEyeHighRatio = 0.6;
		private double fishEyeMagFactor = 6d;
		private FishEyeMagnification fishEyeMagnification = MelriLia.GTP.FishEyeMagnification.M6;
		private bool refreshMode = false;
		private bool reScaleWithControl = false;
		private bool _useScheduleTimeLayoutForSmallIntervals = true;
		private bool _useScheduleTimeLayoutForSmallIntervals24HourNotAmPm = true;
		private bool _flipView = false;
		/// <summary>
		/// Resolution the background is never drawn at; CalculateScaleAndResolution moves one enum
		/// step past it.
		/// </summary>
		private TimeResolution zoomIntoResolution = TimeResolution.secondsBy10000;
		private bool useDayNumbersNotWeeks = true;
		private bool drawBoxDivider = true;
		private bool boxes = true;
		private bool boxesOnDaysRulerOnTime = true;
		/// <summary>
		/// True only while Zoom runs TimeSpanSet_internal, so OnBeforeScaleOrSpanChange handlers
		/// can see that the change is a zoom.
		/// </summary>
		private bool _currentlyZooming = false;
		private string prefixWeek = "W";
		private string prefixQuarter = "Q";

		public event EventHandler OnInvalidate;

		public bool TextCentredInIntervallLessThanDay
		{
			get
			{
				return textCentredInIntervallLessThanDay;
			}
			set
			{
				textCentredInIntervallLessThanDay = value;
			}
		}

		/// <summary>
		/// Format provider for every date and number string the labels use.
		/// </summary>
		public System.Globalization.DateTimeFormatInfo CultureInfoDateTimeFormat
		{
			get
			{
				return cultureInfoDateTimeFormat;
			}
			set
			{
				cultureInfoDateTimeFormat = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Does not recompute anything; the rebuild happens the next time TimeToPixel runs or
		/// InitValuesForDraw is called.
		/// </summary>
		public void Invalidate()
		{
			_valuesOfOfDate = true;

			if (OnInvalidate != null)
			{
				OnInvalidate(this, EventArgs.Empty);
			}
		}

		public TimeSpan MinSpan
		{
			get
			{
				return minSpan;
			}
			set
			{
				minSpan = value;
			}
		}

		public TimeResolution BackgroundResolution
		{
			get
			{
				return backgroundResolution;
			}
		}

		public TimeResolution FishEyeResolution
		{
			get
			{
				return fishEyeResolution;
			}
		}

		public double UpperMarkerY
		{
			get
			{
				return upperMarkerY;
			}
			set
			{
				upperMarkerY = value;
			}
		}
		public double LowerMarkerY
		{
			get
			{
				return lowerMarkerY;
			}
			set
			{
				lowerMarkerY = value;
			}
		}

		/// <summary>
		/// Changing a row distance moves the text rows at once through CalculationAreaUpdate and
		/// then marks the cached markers stale.
		/// </summary>
		public double PixelsFromLineAboveToScalerText
		{
			get
			{
				return pixelsFromLineAboveToScalerText;
			}
			set
			{
				pixelsFromLineAboveToScalerText = value;
				CalculationAreaUpdate();
				Invalidate();
			}
		}

		public double PixelsFromBottomUpperLine
		{
			get
			{
				return pixelsFromBottomUpperLine;
			}
			set
			{
				pixelsFromBottomUpperLine = value;
				CalculationAreaUpdate();
				Invalidate();
			}
		}

		public double PixelsFromBottomLowerLine
		{
			get
			{
				return pixelsFromBottomLowerLine;
			}
			set
			{
				pixelsFromBottomLowerLine = value;
				CalculationAreaUpdate();
				Invalidate();
			}
		}

		public double PixelsForModeSwitch
		{
			get
			{
				return pixelsForModeSwitch;
			}
			set
			{
				pixelsForModeSwitch = value;
				Invalidate();
			}
		}

		public double PixelsForModeSwitch_NarrowDays
		{
			get
			{
				return pixelsForModeSwitch_NarrowDays;
			}
			set
			{
				pixelsForModeSwitch_NarrowDays = value;
				Invalidate();
			}
		}

		/// <summary>
		/// This setter does not mark cached values stale, unlike FishEyeenabled below, so the
		/// stored scale stays in use until something else calls Invalidate.
		/// </summary>
		public bool FishEyeEnabled
		{
			get
			{
				return fishEyeEnabled;
			}
			set
			{
				fishEyeEnabled = value;
			}
		}

		public event EventHandler OnScaleChangeEvent;

		internal bool RefreshMode
		{
			get
			{
				return refreshMode;
			}
		}
		public bool ReScaleWithControl
		{
			get
			{
				return reScaleWithControl;
			}
			set
			{
				reScaleWithControl = value;
			}
		}

		public DateScalerGeneric()
		{
			SetUp();
		}

		/// <summary>
		/// Starts with a three-week window from the current UTC time and then shrinks it around its
		/// centre if it is wider than maxSpan.
		/// </summary>
		protected void SetUp()
		{
			// Each end passes through timeLine.TrueTime with a zero offset before use, so the
			// window is expressed the way the time line reports it.
			_startTime = new DateTime(DateTime.UtcNow.Ticks);

			_startTime = timeLine.TrueTime(_startTime, 0);

			_stopTime = new DateTime(_startTime.Ticks);
			//Som standard lite av den förstoppade kalendervyn det första man ser.
			_stopTime = _stopTime.AddDays(21d);


			_stopTime = timeLine.TrueTime(_stopTime, 0);

			// The widest allowed span is the time that fits when every pixelsForModeSwitch pixels
			// hold one 100-year marker. CalcWidth is still zero when the constructor runs, so
			// maxSpan starts at zero until CalculationAreaUpdate recomputes it with the real
			// length; a zero maxSpan limits nothing.
			maxSpan = new TimeSpan((long)((double)CalcWidth / pixelsForModeSwitch * timeLine.TicksPerScaleMarker(TimeResolution.years100)));

			// Half the visible span is compared with half of maxSpan so that each end can be moved
			// by the same amount.
			long lTimeVisible_ticks = timeLine.VisibleTime(_startTime, _stopTime) / 2;
			long lDiffToMax = 0;
			// Example: maxSpan 100 s and a visible span of 120 s give 60 > 50, so lDiffToMax = 50
			// - 60 - 1 = -11 s. Stop moves 11 s earlier and start 11 s later, leaving 98 s, one
			// second inside each limit.
			if (maxSpan.Ticks > 0 && lTimeVisible_ticks > maxSpan.Ticks / 2)
				lDiffToMax = maxSpan.Ticks / 2 - lTimeVisible_ticks - TicksInASecond;
			// Move start and stop with half the difference between span and maxSpan:
			_stopTime = timeLine.TrueTime(_stopTime, lDiffToMax);
			_startTime = timeLine.TrueTime(_startTime, -lDiffToMax);
		}

		/// <summary>
		/// Changes which hours the time line treats as visible and marks the scale stale; pixel
		/// positions for existing times shift on the next rebuild.
		/// </summary>
		public void HideHours(int[] hoursToHide)
		{
			timeLine.HideHours(hoursToHide);
			Invalidate();
		}
		public void ShowHours(int[] hoursToShow)
		{
			timeLine.ShowHours(hoursToShow);
			Invalidate();
		}
		public int[] VisibleHours
		{
			get
			{
				return timeLine.VisibleHours;
			}
		}

		/// <summary>
		/// Same as HideHours, but for whole weekdays.
		/// </summary>
		public void HideDays(DayOfWeek[] daysToHide)
		{
			timeLine.HideDays(daysToHide);
			Invalidate();
		}
		public void ShowDays(DayOfWeek[] daysToShow)
		{
			timeLine.ShowDays(daysToShow);
			Invalidate();
		}
		public DayOfWeek[] VisibleDays
		{
			get
			{
				return timeLine.VisibleDays;
			}
		}
		/// <summary>
		/// The bounds are stored in the time line and do not move the current window; they take
		/// effect at the next TimeSpanSet_internal.
		/// </summary>
		public DateTime LowerBound
		{
			get
			{
				return timeLine.LowerBound;
			}
			set
			{
				timeLine.LowerBound = value;
			}
		}
		public DateTime UpperBound
		{
			get
			{
				return timeLine.UpperBound;
			}
			set
			{
				timeLine.UpperBound = value;
			}
		}
		public bool Exists(DateTime time)
		{
			return timeLine.Exists(time);
		}

		public DayOfWeek StartOfWeek
		{
			get
			{
				return timeLine.StartOfWeek;
			}
			set
			{
				timeLine.StartOfWeek = value;
				Invalidate();
			}
		}

		public ResizingType ResizeType
		{
			get
			{
				return resizeType;
			}
			set
			{
				resizeType = value;
			}
		}
		/// <summary>
		/// Before the first rebuild a new empty list is returned each time, so anything added to it
		/// is not kept.
		/// </summary>
		public List<DeferedTextOut> DeferedTextOuts
		{
			get
			{
				if (_deferedTextOuts!=null)
					return _deferedTextOuts;
				else
					return new List<DeferedTextOut>();
			}
		}

		public List<ScaleLine> AllRulerLines
		{
			get
			{
				if (_allRulerLines!=null)
					return _allRulerLines;
				else
					return new List<ScaleLine>();
			}
		}

		public List<DateScaleMark> ScaleMarkersHigh
		{
			get
			{
				if (scaleMarkersHigh != null)
					return scaleMarkersHigh;
				else
					return new List<DateScaleMark>();
			}
		}
		public List<DateScaleMark> ScaleMarkersLow
		{
			get
			{
				if (scaleMarkersLow != null)
					return scaleMarkersLow;
				else
					return new List<DateScaleMark>();
			}
		}
		public bool ShowWeekNumbers
		{
			get
			{
				return showWeekNumbers;
			}
			set
			{
				showWeekNumbers = value;
			}
		}
		/// <summary>
		/// Setting StartTime goes through TimeSpanSet with the current stop time, so bound clamping
		/// and change events apply just as for a full window change.
		/// </summary>
		public DateTime StartTime
		{
			get
			{
				return _startTime;
			}
			set
			{
				TimeSpanSet(value, StopTime);
			}
		}

		public DateTime StopTime
		{
			get
			{
				return _stopTime;
			}
			set
			{
				TimeSpanSet(StartTime, value);
			}
		}

		/// <summary>
		/// Sets the lens edge in pixels without updating fishEyeLoRatio, so a later
		/// CalculationAreaUpdate rebuilds the edge from the old ratio.
		/// </summary>
		public double FishEyeLow
		{
			get
			{
				return fishEyeLo;
			}
			set
			{
				fishEyeLo = value;
				Invalidate();
			}
		}
		public double FishEyeHigh
		{
			get
			{
				return fishEyeHigh;
			}
			set
			{
				fishEyeHigh = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Sets start and stop dates for the scale.  The method tries to set precisely the given stoptime but the start date might be strecthed at the ends of the number areas.
		/// </summary>
		/// <param name="startTime">
		/// </param>
		/// <param name="stopTime">
		/// </param>
		public void TimeSpanSet(DateTime startTime, DateTime stopTime)
		{
			// Changes made from code are tagged DateScalerChangeKind.code for
			// OnBeforeScaleOrSpanChange handlers.
			TimeSpanSet_internal( startTime,  stopTime, DateScalerChangeKind.code);

		}
		/// <summary>
		/// Order of steps: stop before start collapses to a zero span; a stop past UpperBound
		/// shifts the whole window back with its duration kept; then a start before LowerBound
		/// shifts it forward. The lower check runs last, so a window longer than the bound range
		/// ends up with start on LowerBound and stop past UpperBound.
		/// </summary>
		internal void TimeSpanSet_internal(DateTime startTime, DateTime stopTime,DateScalerChangeKind dateScalerChangeKind)
		{

			// The test uses the requested values before clamping, so a request equal to the
			// current window does nothing: no event and no Invalidate.
			if (StopTime != stopTime || StartTime != startTime)
			{
				if (stopTime < startTime)
					stopTime = startTime;

				TimeSpan diffTime = stopTime.Subtract(startTime);

				if (UpperBound < stopTime)
				{
					stopTime = UpperBound;
					startTime = stopTime.Subtract(diffTime);
				}
				if (LowerBound > startTime)
				{
					startTime = LowerBound;
					stopTime = startTime.Add(diffTime);
				}
				// A handler may rewrite NewStartTime and NewStopTime; whatever it leaves there is
				// stored without another bound check.
				if (OnBeforeScaleOrSpanChange != null)
				{
					BeforeScaleOrSpanChangeArgs beforeScaleOrSpanChangeArgs = new BeforeScaleOrSpanChangeArgs();
					beforeScaleOrSpanChangeArgs.DateScalerChangeKind = dateScalerChangeKind;
					beforeScaleOrSpanChangeArgs.IsZoom = _currentlyZooming;
					beforeScaleOrSpanChangeArgs.NewStartTime = startTime;
					beforeScaleOrSpanChangeArgs.NewStopTime = stopTime;
					OnBeforeScaleOrSpanChange(this, beforeScaleOrSpanChangeArgs);
					startTime = beforeScaleOrSpanChangeArgs.NewStartTime;
					stopTime = beforeScaleOrSpanChangeArgs.NewStopTime;
				}


				// The internal notification fires only when the final times really differ, but
				// Invalidate below runs whenever the request differed.
				if (_stopTime != stopTime || _startTime != startTime)
				{
					_stopTime = stopTime;
					_startTime = startTime;
					if (OnInternalStartStopChangedNotify!=null)
					{
						OnInternalStartStopChangedNotify(this, EventArgs.Empty);
					}

				}
				Invalidate();
			}

		}
		internal event EventHandler<EventArgs> OnInternalStartStopChangedNotify;
	
		public bool FishEyeenabled
		{
			get
			{
				return fishEyeEnabled;
			}
			set
			{
				fishEyeEnabled = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Adjusts time to the closest rounded value using the given time span
		/// </summary>
		/// <param name="time">
		/// The time to round.</param>
		/// <param name="precision">
		/// The TimeSpan to use, i.e. TimeSpan.FromHours(1) gives the closest hour.</param>
		/// <returns>
		/// The time rounded to closest equal division of precision</returns>
		public DateTime SnapTime(DateTime time, TimeSpan precision)
		{
			// Adds half the precision and divides with truncation, so halfway values round up.
			// With a one-hour precision 10:29 becomes 10:00 and 10:30 becomes 11:00; a zero
			// precision throws DivideByZeroException.
			long n = (precision.Ticks / 2 + time.Ticks) / precision.Ticks;
			long remainder = n * precision.Ticks;
			DateTime result = new DateTime(remainder);

			return result;
		}

		/// <summary>
		/// The pixel is an offset from the start of the scale (CalcLeft or CalcTop is not
		/// subtracted). This does not refresh stale values, so it uses the factors from the last
		/// rebuild. Example: with the lens at 400..600, pixel 500 maps to fishEyeLoVisibleTicks
		/// plus 100 pixels divided by the lens scale.
		/// </summary>
		public DateTime PixelToTime(double pixel)
		{
			DateTime result;
			long lTicksInVisibleTime;
			if (fishEyeEnabled)
			{
				if (pixel > fishEyeHigh)
					lTicksInVisibleTime = fishEyeHighVisibleTicks + (long)((pixel - fishEyeHigh) / backgroundScaleFactor); 
				else
				{
					if (pixel > fishEyeLo)
						lTicksInVisibleTime = fishEyeLoVisibleTicks + (long)((pixel - fishEyeLo) / fishEyeScaleFactor);
					else
						lTicksInVisibleTime = (long)(pixel / backgroundScaleFactor);
				}

			}
			else
				lTicksInVisibleTime = (long)(pixel / backgroundScaleFactor);

			result = timeLine.TrueTime(StartTime, lTicksInVisibleTime);

			return result;
		}

		/// <summary>
		/// Calls EnsureValuesUpToDate first, so the first call after a change rebuilds every marker
		/// list. The result includes CalcLeft or CalcTop, and times before StartTime always use the
		/// background scale.
		/// </summary>
		public double TimeToPixel(DateTime time)
		{
			EnsureValuesUpToDate();

			long lVisibleTime = timeLine.VisibleTime(StartTime, time);
			double result;
			if (fishEyeEnabled & lVisibleTime >= 0)
			{
				if (lVisibleTime > fishEyeHighVisibleTicks)
				{
					// Past the lens: the ticks beyond its high edge are scaled by the background
					// factor and added to the lens high edge.
					result = (lVisibleTime - fishEyeHighVisibleTicks) * backgroundScaleFactor + fishEyeHigh;
				}
				else
				{
					if (lVisibleTime > fishEyeLoVisibleTicks)
					{
						result = (lVisibleTime - fishEyeLoVisibleTicks) * fishEyeScaleFactor + fishEyeLo;
					}
					else
					{
						result = (lVisibleTime) * backgroundScaleFactor;
					}
				}
			}
			else
				result = (lVisibleTime) * backgroundScaleFactor;

			if (FlipView)
				return result + CalcTop;
			else
				return result + CalcLeft;
		}

		private void EnsureValuesUpToDate()
		{

			if (_valuesOfOfDate)
				InitValuesForDraw();

		}
		/// <summary>
		/// Queues a label for the drawing side; the label takes its area from tempArea, so it must
		/// be called inside CollectScaleMarkers.
		/// </summary>
		private void MarkerText(TimeStrEnum format, double center, double y, double startPixel, double stopPixel,
			string text, bool aLongIntervall, DateTime drawMarker
			,TimeResolution aResolution)
		{
			//Writes a number text (or longer) where the measure marker is.
			DeferedTextOut aMarker = new DeferedTextOut();
			_deferedTextOuts.Add(aMarker);
			if (aLongIntervall)
				fLongIntervallTexts++;

			aMarker.format = format;
			aMarker.center = center;
			aMarker.y = y;
			aMarker.text = text;
			aMarker.longIntervall = aLongIntervall;
			aMarker.drawMarker = drawMarker;
			aMarker.area = tempArea;
			aMarker.resolution = aResolution;
		}
		/// <summary>
		/// Queues one line segment; coordinates are already absolute and in flipped order when
		/// FlipView is set.
		/// </summary>
		private void WrapDrawLine(double x1, double y1, double x2, double y2, AreaEnum area)
		{
			ScaleLine scaleLine = new ScaleLine();
			scaleLine.y1 = y1;
			scaleLine.x1 = x1;
			scaleLine.y2 = y2;
			scaleLine.x2 = x2;
			scaleLine.area = area;
			_allRulerLines.Add(scaleLine);
		}
		public bool UseScheduleTimeLayoutForSmallIntervals
		{
			get
			{
				return _useScheduleTimeLayoutForSmallIntervals;
			}
			set
			{
				_useScheduleTimeLayoutForSmallIntervals = value;
			}
		}
		public bool UseScheduleTimeLayoutForSmallIntervals24HourNotAmPm
		{
			get
			{
				return _useScheduleTimeLayoutForSmallIntervals24HourNotAmPm;
			}
			set
			{
				_useScheduleTimeLayoutForSmallIntervals24HourNotAmPm = value;
			}
		}

		
		/// <summary>
		/// Picks a minute/second format just fine enough for the resolution, e.g. secondsBy100
		/// gives "mm:ss.fff". Any other resolution returns the enum name.
		/// </summary>
		public string GetMinutesAndSeconds(TimeResolution resolution, DateTime x)
		{
			switch (resolution)
			{
				case TimeResolution.minutes:
				case TimeResolution.minutes10:
				case TimeResolution.hours:
					return x.ToString("mm");
				case TimeResolution.seconds:
				case TimeResolution.seconds10:
					return x.ToString("mm:ss");
				case TimeResolution.secondsBy10:
					return x.ToString("mm:ss.ff");
				case TimeResolution.secondsBy100:
					return x.ToString("mm:ss.fff");
				case TimeResolution.secondsBy1000:
					return x.ToString("mm:ss.ffff");
				case TimeResolution.secondsBy10000:
					return x.ToString("mm:ss.fffff");
			}

			return resolution.ToString();
		}
		/// <summary>
		/// Run after the size changes: the CalcWidth/CalcHeight setters only invalidate, so
		/// maxSpan, the lens edges and the text rows follow the new size only when this runs. It
		/// returns at once while the length is zero.
		/// </summary>
		internal void CalculationAreaUpdate()
		{
			if (LengthOfScale == 0)
				return;

			fishEyeLo = fishEyeLoRatio * LengthOfScale;
			fishEyeHigh = fishEyeHighRatio * LengthOfScale;

			// maxSpan is the time that fits when every pixelsForModeSwitch pixels hold one
			// 100-year marker.
			maxSpan = new TimeSpan((long)((double)LengthOfScale / pixelsForModeSwitch * timeLine.TicksPerScaleMarker(TimeResolution.years100)));

			long lTimeVisible_ticks = timeLine.VisibleTime(StartTime, StopTime) / 2;
			long lDiffToMax = 0;
			if (lTimeVisible_ticks > maxSpan.Ticks / 2)
				lDiffToMax = maxSpan.Ticks / 2 - lTimeVisible_ticks - TicksInASecond;

			// Resize modes only apply once a scale factor exists from an earlier rebuild; they
			// keep the old pixels-per-tick and move the unlocked end, and in that branch the
			// maxSpan adjustment is not applied.
			if (backgroundScaleFactor != 0 && resizeType != ResizingType.StartAndStopLocked)
			{
				double lDiffWidth = LengthOfScale - priorWidth;
				switch (resizeType)
				{
					case ResizingType.StartLocked:
						// Example: growing from 500 to 600 px with StartLocked sets stop to the
						// time at pixel 600 under the old scale, adding 100 px worth of time.
						StopTime = PixelToTime(LengthOfScale);
						break;
					case ResizingType.StopLocked:
						StartTime = PixelToTime(-lDiffWidth);
						break;
					case ResizingType.CenterLocked:
						// Stop is set before start on purpose: PixelToTime measures from the
						// current StartTime, and changing start first would shift the origin for
						// the second lookup.
						double lHalf = lDiffWidth / 2;
						StopTime = PixelToTime(priorWidth + lHalf);
						StartTime = PixelToTime(-lHalf);
						break;
				}
			}
			else
			{
				//just adjust the time if a resize of the scale has occured:
				//the maxSpan might have changed during scale adjustment.
				StopTime = timeLine.TrueTime(StopTime, lDiffToMax);
				StartTime = timeLine.TrueTime(StartTime, -lDiffToMax);
			}

			priorWidth = LengthOfScale;

			if (FlipView)
			{
				// The text rows are measured up from the far edge across the scale; with CalcTop
				// 0, height 50 and the default distances, the upper row is at 22 and the lower row
				// at 36.
				upperMarkerY = CalcLeft + HeightOfScale - pixelsFromBottomUpperLine;
				lowerMarkerY = CalcLeft + HeightOfScale - pixelsFromBottomLowerLine;
			}
			else
			{
				upperMarkerY = CalcTop + HeightOfScale - pixelsFromBottomUpperLine;
				lowerMarkerY = CalcTop + HeightOfScale - pixelsFromBottomLowerLine;
			}
		}

		/// <summary>
		/// Swaps the roles of width and height and of left and top in every pixel calculation.
		/// </summary>
		public bool FlipView
		{
			get
			{
				return _flipView;
			}
			set
			{
				_flipView = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Rebuilds everything from scratch: four new lists, then scale and resolution, then one
		/// CollectScaleMarkers pass per area.
		/// </summary>
		public void InitValuesForDraw()
		{
			//Collect all scale markers in the scaleMarkers collection.
			_valuesOfOfDate = false;

			scaleMarkersLow = new List<DateScaleMark>();
			scaleMarkersHigh = new List<DateScaleMark>();
			_deferedTextOuts = new List<DeferedTextOut>();
			_allRulerLines = new List<ScaleLine>();
			

			CalculateScaleAndResolution();

			// With the fish-eye on, the axis is collected as three consecutive areas, each with
			// its own time range, pixel range, resolution and scale; tempArea tags every marker,
			// line and label with its area.
			if (fishEyeEnabled)
			{
				double lLowerBoundStart;
				double lLowerBoundStop;
				double lFishEyeStart;
				double lFishEyeStop;
				double lHigherBoundStart;
				double lHigherBoundStop;
				if (FlipView)
				{
					lLowerBoundStart = CalcTop;
					lLowerBoundStop = CalcTop + fishEyeLo;
					lFishEyeStart = CalcTop + fishEyeLo;
					lFishEyeStop = CalcTop + fishEyeHigh;
					lHigherBoundStart = CalcTop + fishEyeHigh;
					lHigherBoundStop = CalcTop + CalcHeight;
				}
				else
				{


					lLowerBoundStart = CalcLeft;
					lLowerBoundStop = CalcLeft + fishEyeLo;
					lFishEyeStart = CalcLeft + fishEyeLo;
					lFishEyeStop = CalcLeft + fishEyeHigh;
					lHigherBoundStart = CalcLeft + fishEyeHigh;
					lHigherBoundStop = CalcLeft + CalcWidth;
				}
				// Normal time before fisheye.
				tempArea = AreaEnum.NormalFirst;
				CollectScaleMarkers(StartTime, fishEyeLowTime, backgroundResolution, lLowerBoundStart, lLowerBoundStop, backgroundScaleFactor);

				// Fish eye time.
				tempArea = AreaEnum.FishEye;
				CollectScaleMarkers(fishEyeLowTime, fishEyeHighTime, fishEyeResolution, lFishEyeStart, lFishEyeStop, fishEyeScaleFactor);

				// Normal time after fisheye.
				tempArea = AreaEnum.NormalSecond;
				CollectScaleMarkers(fishEyeHighTime, StopTime, backgroundResolution, lHigherBoundStart, lHigherBoundStop, backgroundScaleFactor);
			}
			else
			{
				tempArea = AreaEnum.NormalFirst;
				double lStart;
				double lStop;
				if (FlipView)
				{
					lStart = CalcTop;
					lStop = CalcTop + CalcHeight;
				}
				else
				{
					lStart = CalcLeft;
					lStop = CalcLeft + CalcWidth;
				}
				CollectScaleMarkers(StartTime, StopTime, backgroundResolution, lStart, lStop, backgroundScaleFactor);
			}

			// Listeners are told only after all lists are complete, so they can read them at once.
			if (OnScaleChangeEvent != null)
			{
				OnScaleChangeEvent(this, new EventArgs());
			}
		}

		public double BackgroundScaleFactor
		{
			get
			{
				return backgroundScaleFactor;
			}
		}

		public double FishEyeScaleFactor
		{
			get
			{
				return fishEyeScaleFactor;
			}
		}
		/// <summary>
		/// With the fish-eye on, the background factor is chosen so that the full visible span
		/// fills the scale: outside pixels at scale b plus lens pixels at scale m*b. Example:
		/// length 1000, lens 400..600, m = 6 and 1,000,000 visible ticks give b = (6*800 +
		/// 200)/(6*1,000,000) ≈ 0.000833, so 960,000 ticks lie outside and 40,000 inside the lens.
		/// </summary>
		private void CalculateScaleAndResolution()
		{
			if (fishEyeEnabled)
			{
				backgroundScaleFactor = Convert.ToDouble(fishEyeMagFactor * (LengthOfScale - (fishEyeHigh - fishEyeLo)) + (fishEyeHigh - fishEyeLo)) / (timeLine.VisibleTime(StartTime, StopTime) * fishEyeMagFactor);
				fishEyeScaleFactor = fishEyeMagFactor * backgroundScaleFactor;
				fishEyeLoVisibleTicks = (long)(fishEyeLo / backgroundScaleFactor);
				fishEyeHighVisibleTicks = (long)((fishEyeHigh - fishEyeLo) / fishEyeScaleFactor + fishEyeLoVisibleTicks);
				fishEyeLowTime = timeLine.TrueTime(StartTime, fishEyeLoVisibleTicks);
				fishEyeHighTime = timeLine.TrueTime(StartTime, fishEyeHighVisibleTicks);
				fishEyeResolution = timeLine.CalculateResolution(fishEyeScaleFactor, PixelsForModeSwitch);

				// When the lens would show weeks, narrower day spacing is tried; with
				// UseDayNumbersNotWeeks weeks are never kept and become days or months.
				if (fishEyeResolution == TimeResolution.weeks)
				{
					TimeResolution days = timeLine.CalculateResolution(fishEyeScaleFactor, PixelsForModeSwitch_NarrowDays);
					if (days == TimeResolution.days)
						fishEyeResolution = days;

					if (UseDayNumbersNotWeeks)
					{
						if (days == TimeResolution.days)
							fishEyeResolution = TimeResolution.days;
						else
							fishEyeResolution = TimeResolution.months;
					}
				}
			}
			else
				backgroundScaleFactor = LengthOfScale / timeLine.VisibleTime(StartTime, StopTime);

			// The background resolution goes through the same weeks-to-days-or-months rule as the
			// lens.
			backgroundResolution = timeLine.CalculateResolution(backgroundScaleFactor, pixelsForModeSwitch);
			if (backgroundResolution == TimeResolution.weeks)
			{
				TimeResolution days = timeLine.CalculateResolution(backgroundScaleFactor, PixelsForModeSwitch_NarrowDays);
				if (days == TimeResolution.days)
					backgroundResolution = days;

				if (UseDayNumbersNotWeeks)
				{
					if (days == TimeResolution.days)
						backgroundResolution = TimeResolution.days;
					else
						backgroundResolution = TimeResolution.months;
				}
			}

			

			// Moves one enum member past ZoomIntoResolution, so the background never uses that
			// resolution.
			if (backgroundResolution == ZoomIntoResolution)
				backgroundResolution = (TimeResolution)((int)ZoomIntoResolution + 1);

		}

		public TimeResolution ZoomIntoResolution
		{
			get
			{
				return zoomIntoResolution;
			}
			set
			{
				zoomIntoResolution = value;
			}
		}
		public bool UseDayNumbersNotWeeks
		{
			get
			{
				return useDayNumbersNotWeeks;
			}
			set
			{
				useDayNumbersNotWeeks = value;
				Invalidate();
			}
		}
		/// <summary>
		/// Replaces each element except the last with the midpoint to its successor; the last is
		/// copied unchanged. Example: [0, 10, 30] becomes [5, 20, 30].
		/// </summary>
		private double[] TranslateToBetweenPoints(double[] x)
		{
			double[] result = new double[x.Length];
			x.CopyTo(result, 0);
			for (int index = 1; index < x.Length; index++)
			{
				result[index - 1] = x[index - 1] + (x[index] - x[index - 1]) / 2;
			}
			return result;
		}

		public bool DrawBoxDivider
		{
			get
			{
				return drawBoxDivider;
			}
			set
			{
				drawBoxDivider = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Schedule layout applies only in the flipped view and for resolutions ordered before
		/// hours3 in the enum.
		/// </summary>
		public bool GetUseScheduleTimeLayout(TimeResolution resolution)
		{
			return (UseScheduleTimeLayoutForSmallIntervals && FlipView && (int)resolution < (int)TimeResolution.hours3);
		}


		/// <summary>
		/// Ruler lines are used for markers whose resolution is ordered at or before hours6, and
		/// only when BoxesOnDaysRulerOnTime is set.
		/// </summary>
		public bool RulerIsApplicable(DateScaleMark dateScaleMark)
		{
			return BoxesOnDaysRulerOnTime && (dateScaleMark.Resolution <= TimeResolution.hours6); 
		}

		/// <summary>
		/// Each size or offset setter only invalidates; see CalculationAreaUpdate for what has to
		/// follow a resize.
		/// </summary>
		internal double CalcLeft
		{
			get
			{
				return _calcLeft;
			}
			set
			{
				_calcLeft = value;
				Invalidate();
			}
		}
		internal double CalcTop
		{
			get
			{
				return _calcTop;
			}
			set
			{
				_calcTop = value;
				Invalidate();
			}
		}
		internal double CalcHeight
		{
			get
			{
				return _calcHeight;
			}
			set
			{
				_calcHeight = value;
				Invalidate();
			}
		}
		internal double CalcWidth
		{
			get
			{
				return _calcWidth;
			}
			set
			{
				_calcWidth = value;
				Invalidate();
			}
		}
		/// <summary>
		/// Length along the time axis, which is the height when the view is flipped.
		/// </summary>
		public double LengthOfScale
		{
			get
			{
				if (FlipView)
					return CalcHeight;
				else
					return CalcWidth;
			}
		}
		/// <summary>
		/// Extent across the time axis, which the marker rows and tick ends are measured within.
		/// </summary>
		public double HeightOfScale
		{
			get
			{
				if (FlipView)
					return CalcWidth;
				else
					return CalcHeight;
			}
		}

		/// <summary>
		/// Adds an upper label without a marker or line.
		/// </summary>
		private void OutputUpperTextOnly(TimeStrEnum format, double pixelpos, string text, DateTime drawMarker)
		{
			MarkerText(format, pixelpos, upperMarkerY, tempstartPixel, tempstopPixel, text, true, drawMarker, tempUseResolution);
		}

		/// <summary>
		/// Adds a boundary to the upper row and, except for weeks and for days shown as day
		/// numbers, an empty boundary in the lower row at the same spot. Positions at or past the
		/// area's stop pixel are left out of the marker lists.
		/// </summary>
		private void OutputUpper(TimeStrEnum format, double pixelpos, string text, bool outputtext, DateTime drawMarker)
		{
			if (tempstopPixel > pixelpos)
				scaleMarkersHigh.Add(new DateScaleMark(format, text, pixelpos, tempFarBoxHighPix,PixelToTime(pixelpos) , tempUseResolution, tempArea, true));

			if (tempUseResolution != TimeResolution.weeks && !(( tempUseResolution == TimeResolution.days) && UseDayNumbersNotWeeks))
			{
				if (tempstopPixel >pixelpos)
					scaleMarkersLow.Add(new DateScaleMark(TimeStrEnum.Empty, "", pixelpos, tempFarBoxLowPix, PixelToTime(pixelpos), tempUseResolution, tempArea, false));
			}

			if (outputtext)
				MarkerText(format, pixelpos, upperMarkerY, tempstartPixel, tempstopPixel, text, true, drawMarker, tempUseResolution);
		}

		public bool Boxes
		{
			get
			{
				return boxes;
			}
			set
			{
				boxes = value;
				Invalidate();
			}
		}

		public bool BoxesOnDaysRulerOnTime
		{
			get
			{
				return boxesOnDaysRulerOnTime;
			}
			set
			{
				boxesOnDaysRulerOnTime = value;
				Invalidate();
			}
		}
		/// <summary>
		/// Lower boundary whose date is drawMarker itself. A vertical line from just above the
		/// short tick down to the bottom edge is added when boxes are off or the ruler applies to
		/// this resolution.
		/// </summary>
		private void OutputLower(TimeStrEnum format, double pixelpos, string text, bool outputtext, DateTime drawMarker)
		{
			DateScaleMark aNew = new DateScaleMark(format, text, pixelpos, tempFarBoxLowPix, drawMarker, tempUseResolution, tempArea, false);

			if (tempstopPixel > pixelpos)
				scaleMarkersLow.Add(aNew);

			if ((!boxes || RulerIsApplicable(aNew)))
				WrapDrawLine(pixelpos, upperEndShortMarker - 1, pixelpos, lowerEndMarker, tempArea);

			if (outputtext)
				MarkerText(format, pixelpos, lowerMarkerY, tempstartPixel, tempstopPixel, text, false, drawMarker, tempUseResolution);
		}

		private void OutputLowerTextOnly(TimeStrEnum format, double pixelpos, string text, DateTime drawMarker)
		{
			MarkerText(format, pixelpos, lowerMarkerY, tempstartPixel, tempstopPixel, text, false, drawMarker, tempUseResolution);
		}
		/// <summary>
		/// By default the label is the month and day of the visible week start, a dash and the day
		/// of its end; with showWeekNumbers it is replaced entirely by PrefixWeek and the week
		/// number, e.g. "W12".
		/// </summary>
		private string GetWeekLabel(DateTime drawMarker)
		{
			DateTime lWeekStart = timeLine.VisibleWeekStart(drawMarker);
			DateTime lWeekEnd = lWeekStart.AddDays(timeLine.WeekSpan);
			string result = lWeekStart.ToString("MMdd-",CultureInfoDateTimeFormat);
			result += lWeekEnd.ToString("dd", CultureInfoDateTimeFormat);
			if (showWeekNumbers)
			{
				result = PrefixWeek;
				result += timeLine.WeekNumber(drawMarker).ToString( CultureInfoDateTimeFormat); 
			}
			return result;
		}

		private string GetQuarterLabel(DateTime drawMarker,bool addYear)
		{
			// Integer division maps months 1-3 to 1, 4-6 to 2 and so on; month 8 gives (7 / 3) + 1
			// = 3, so the label is "Q3", preceded by the four-digit year and a space when addYear
			// is set.
			int quarter = (drawMarker.Month - 1) / 3 + 1;
			string result="";
			if (addYear)
				result = TimeStrFromEnum(drawMarker, TimeStrEnum.Year4) + " ";
			result += PrefixQuarter;
			result += quarter.ToString(CultureInfoDateTimeFormat);
			return result;
		}

		/// <summary>
		/// Every marker gets a fine label in the lower row; only coarser points get a time-of-day
		/// label in the upper row. With textCentredInIntervallLessThanDay the upper label is placed
		/// mid-interval but shows the interval start, e.g. for seconds a marker at :15 passes (15 -
		/// 5) % 10 == 0 and shows the time of :10.
		/// </summary>
		private void OutputLessThanDay(TimeResolution useResolution, DateTime drawMarker, double markPix)
		{
			switch (useResolution)
			{
				case TimeResolution.secondsBy10000:
					if (textCentredInIntervallLessThanDay)
					{
					}
					else
					{
						if (drawMarker.Millisecond == 0)
							OutputUpper(TimeStrEnum.TimeOfDay, markPix,
								TimeStrFromEnum(drawMarker, TimeStrEnum.TimeOfDay), true, drawMarker);
					}
					OutputLower(TimeStrEnum.MilliSec, markPix, TimeStrFromEnum(drawMarker, TimeStrEnum.MilliSec), true, drawMarker);
					break;
				case TimeResolution.secondsBy1000:
					if (textCentredInIntervallLessThanDay)
					{
						if ((drawMarker.Millisecond - 5) % 10 == 0)
							OutputUpper(TimeStrEnum.TimeOfDay, markPix,
								TimeStrFromEnum(drawMarker.AddMilliseconds(-5), TimeStrEnum.TimeOfDay), true, drawMarker);
					}
					else
					{
						if (drawMarker.Millisecond % 10 == 0)
							OutputUpper(TimeStrEnum.TimeOfDay, markPix,
								TimeStrFromEnum(drawMarker, TimeStrEnum.TimeOfDay), true, drawMarker);
					}
					OutputLower(TimeStrEnum.MilliSec, markPix, TimeStrFromEnum(drawMarker, TimeStrEnum.MilliSec), true, drawMarker);
					break;
				case TimeResolution.secondsBy100:
					if (textCentredInIntervallLessThanDay)
					{
						if ((drawMarker.Millisecond - 50) % 100 == 0)
							OutputUpper(TimeStrEnum.TimeOfDay, markPix,
								TimeStrFromEnum(drawMarker.AddMilliseconds(-50), TimeStrEnum.TimeOfDay), true, drawMarker);
					}
					else
					{
						if (drawMarker.Millisecond % 100 == 0)
							OutputUpper(TimeStrEnum.TimeOfDay, markPix,
								TimeStrFromEnum(drawMarker, TimeStrEnum.TimeOfDay), true, drawMarker);
					}
					OutputLower(TimeStrEnum.MilliSec, markPix, TimeStrFromEnum(drawMarker, TimeStrEnum.MilliSec), true, drawMarker);

					break;
				case TimeResolution.secondsBy10:
					if (textCentredInIntervallLessThanDay)
					{
						if (drawMarker.Millisecond == 500)
							OutputUpper(TimeStrEnum.TimeOfDay, markPix,
								TimeStrFromEnum(drawMarker.AddMilliseconds(-500), TimeStrEnum.TimeOfDay), true, drawMarker);
					}
					else
					{
						if (drawMarker.Millisecond == 0)
							OutputUpper(TimeStrEnum.TimeOfDay, markPix,
								TimeStrFromEnum(drawMarker, TimeStrEnum.TimeOfDay), true, drawMarker);
					}
					OutputLower(TimeStrEnum.SecBy10, markPix, TimeStrFromEnum(drawMarker, TimeStrEnum.SecBy10), true, drawMarker);
					break;
				case TimeResolution.seconds:
					if (textCentredInIntervallLessThanDay)
					{
						if ((drawMarker.Second - 5) % 10 == 0)
							OutputUpper(TimeStrEnum.TimeOfDay, markPix,
								TimeStrFromEnum(drawMarker.AddSeconds(-5), TimeStrEnum.TimeOfDay), true, drawMarker);
					}
					else
					{
						if (drawMarker.Second % 10 == 0)
							OutputUpper(TimeStrEnum.TimeOfDay, markPix,
								TimeStrFromEnum(drawMarker, TimeStrEnum.TimeOfDay), true, drawMarker);
					}
					OutputLower(TimeStrEnum.Sec, markPix, TimeStrFromEnum(drawMarker, TimeStrEnum.Sec), true, drawMarker);

					break;
				case TimeResolution.seconds10:
					if (textCentredInIntervallLessThanDay)
					{
						if (drawMarker.Second == 30)
							OutputUpper(TimeStrEnum.TimeOfDay, markPix,
								TimeStrFromEnum(drawMarker.AddSeconds(-30), TimeStrEnum.TimeOfDay), true, drawMarker);
					}
					else
					{
						if (drawMarker.Second == 0)
							OutputUpper(TimeStrEnum.TimeOfDay, markPix,
								TimeStrFromEnum(drawMarker, TimeStrEnum.TimeOfDay), true, drawMarker);
					}
					OutputLower(TimeStrEnum.Sec, markPix, TimeStrFromEnum(drawMarker, TimeStrEnum.Sec), true, drawMarker);
					break;
				case TimeResolution.minutes:
					if (textCentredInIntervallLessThanDay)
					{
						if ((drawMarker.Minute - 5) % 10 == 0)
							OutputUpper(TimeStrEnum.TimeOfDay, markPix,
								TimeStrFromEnum(drawMarker.AddMinutes(-5), TimeStrEnum.TimeOfDay), true, drawMarker);
					}
					else
					{
						if (drawMarker.Minute % 10 == 0)
							OutputUpper(TimeStrEnum.TimeOfDay, markPix,
								TimeStrFromEnum(drawMarker, TimeStrEnum.TimeOfDay), true, drawMarker);
					}
					OutputLower(TimeStrEnum.Min, markPix, TimeStrFromEnum(drawMarker, TimeStrEnum.Min), true, drawMarker);

					break;
				case TimeResolution.minutes10:
					if (textCentredInIntervallLessThanDay)
					{
						if (drawMarker.Minute == 30)
							OutputUpper(TimeStrEnum.TimeOfDay, markPix,
								TimeStrFromEnum(drawMarker.AddMinutes(-30), TimeStrEnum.TimeOfDay), true, drawMarker);
					}
					else
					{
						if (drawMarker.Minute == 0)
							OutputUpper(TimeStrEnum.TimeOfDay, markPix,
								TimeStrFromEnum(drawMarker, TimeStrEnum.TimeOfDay), true, drawMarker);
					}
					OutputLower(TimeStrEnum.Min, markPix, TimeStrFromEnum(drawMarker, TimeStrEnum.Min), true, drawMarker);

					break;
				case TimeResolution.hours:
					// Hour resolutions mark day boundaries at DayStart in the upper row without
					// text and put the weekday name at Noon.
					if (drawMarker.Hour == timeLine.DayStart)
						OutputUpper(TimeStrEnum.Empty, markPix, "", false, drawMarker);
					OutputLower(TimeStrEnum.Hour, markPix, TimeStrFromEnum(drawMarker, TimeStrEnum.Hour), true, drawMarker);
					if (drawMarker.Hour == timeLine.Noon)
						OutputUpperTextOnly(TimeStrEnum.DayName, markPix,
							TimeStrFromEnum(drawMarker, TimeStrEnum.DayName), drawMarker);
					break;
				case TimeResolution.hours3:
					if (drawMarker.Hour == timeLine.DayStart)
						OutputUpper(TimeStrEnum.Empty, markPix, TimeStrFromEnum(drawMarker, TimeStrEnum.Empty), false, drawMarker);
					// The loop steps one hour at a time for hours3 and hours6, so this filter
					// keeps every third or sixth hour as a labelled lower marker.
					if (drawMarker.Hour % 3 == 0)
						OutputLower(TimeStrEnum.Hour, markPix, TimeStrFromEnum(drawMarker, TimeStrEnum.Hour), true, drawMarker);
					if (drawMarker.Hour == timeLine.Noon)
						OutputUpperTextOnly(TimeStrEnum.DayName, markPix,
							TimeStrFromEnum(drawMarker, TimeStrEnum.DayName), drawMarker);
					break;
				case TimeResolution.hours6:
					if (drawMarker.Hour == timeLine.DayStart)
						OutputUpper(TimeStrEnum.Empty, markPix, TimeStrFromEnum(drawMarker, TimeStrEnum.Empty), false, drawMarker);
					if (drawMarker.Hour % 6 == 0)
						OutputLower(TimeStrEnum.Hour, markPix, TimeStrFromEnum(drawMarker, TimeStrEnum.Hour), true, drawMarker);
					if (drawMarker.Hour == timeLine.Noon)
						OutputUpperTextOnly(TimeStrEnum.DayName, markPix,
							TimeStrFromEnum(drawMarker, TimeStrEnum.DayName), drawMarker);
					break;
			}
		}
		/// <summary>
		/// Turns a marker time into the text for one label kind. The span kinds cover the interval
		/// around the marker: YearSpan10 for year Y gives Y-5 to Y+4, YearSpan20 gives Y-10 to Y+9
		/// and YearSpan100 gives Y-40 to Y+59. An unknown kind throws.
		/// </summary>
		private string TimeStrFromEnum(DateTime drawMarker, TimeStrEnum enu)
		{
			switch (enu)
			{
				case TimeStrEnum.Empty:
					return "";
				case TimeStrEnum.Hour:
					return drawMarker.Hour.ToString().PadLeft(2, '0');
				case TimeStrEnum.DayName:
					return drawMarker.ToString("dddd",CultureInfoDateTimeFormat);
				case TimeStrEnum.Min:
					return drawMarker.Minute.ToString().PadLeft(2, '0');
				case TimeStrEnum.Sec:
					return drawMarker.Second.ToString(CultureInfoDateTimeFormat).PadLeft(2, '0');
				case TimeStrEnum.TimeOfDay:
					// TimeSpan.ToString gives hh:mm:ss and adds a seven-digit fraction only when
					// there are sub-second ticks.
					return drawMarker.TimeOfDay.ToString();
				case TimeStrEnum.MilliSec:
					return drawMarker.Millisecond.ToString(CultureInfoDateTimeFormat).PadLeft(3, '0');
				case TimeStrEnum.SecBy10:
					// One digit of tenths, padded to two characters, e.g. 700 ms gives "07".
					return ((drawMarker.Millisecond / 100)).ToString(CultureInfoDateTimeFormat).PadLeft(2, '0');
				case TimeStrEnum.Month:
					return drawMarker.ToString("MMMM",CultureInfoDateTimeFormat);
				case TimeStrEnum.Day:
					return drawMarker.Day.ToString();
				case TimeStrEnum.DayOneLetter:
					return drawMarker.ToString("ddd",CultureInfoDateTimeFormat).Substring(0, 1);
				case TimeStrEnum.DayName3:
					return drawMarker.ToString("ddd",CultureInfoDateTimeFormat);
				case TimeStrEnum.Week:
					return GetWeekLabel(drawMarker);
				case TimeStrEnum.QuarterWithYear:
					return GetQuarterLabel(drawMarker, true);
				case TimeStrEnum.QuarterWithoutYear:
					return GetQuarterLabel(drawMarker, false);
				case TimeStrEnum.Year4:
					return drawMarker.ToString(("yyyy"),this.CultureInfoDateTimeFormat);
				case TimeStrEnum.Month3:
					return drawMarker.ToString("MMM",CultureInfoDateTimeFormat);
				case TimeStrEnum.Year2:
					return drawMarker.ToString(("yy"),this.CultureInfoDateTimeFormat);
				case TimeStrEnum.YearSpan10:
					return drawMarker.AddYears(-5).ToString("yyyy-", CultureInfoDateTimeFormat) + drawMarker.AddYears(4).ToString(("yyyy"), CultureInfoDateTimeFormat);
				case TimeStrEnum.YearSpan20:
					return drawMarker.AddYears(-10).ToString("yyyy-", CultureInfoDateTimeFormat) + drawMarker.AddYears(9).ToString(("yyyy"), CultureInfoDateTimeFormat);
				case TimeStrEnum.YearSpan100:
					return drawMarker.AddYears(-40).ToString("yyyy-",CultureInfoDateTimeFormat) + drawMarker.AddYears(59).ToString(("yyyy"),CultureInfoDateTimeFormat);
				default:
					throw new Exception("?");
			}
		}

		/// <summary>
		/// Without explicit distances, the next low and high marks are taken to be one step away.
		/// </summary>
		private void LessThanDayLoop(long stepTicks, DateTime drawMarker, int subticks)
		{
			LessThanDayLoop(stepTicks, drawMarker, subticks, stepTicks);
		}
		private void LessThanDayLoop(long stepTicks, DateTime drawMarker, int subticks, long ticksToNextExpectedMark)
		{
			LessThanDayLoop(stepTicks, drawMarker, subticks,ticksToNextExpectedMark,ticksToNextExpectedMark);
		}
		
		/// <summary>
		/// Walks from the rounded-down start in steps of stepTicks until the scaler's StopTime,
		/// adding sub-ticks, a marker and labels for each step. ticksToNextExpectedLowMark/HighMark
		/// give the distance to the next boundary in each row, used for box midpoints and sub-tick
		/// spacing.
		/// </summary>
		private void LessThanDayLoop(long stepTicks, DateTime drawMarker, int subticks, long ticksToNextExpectedLowMark, long ticksToNextExpectedHighMark)
		{
			double lastUsed=0;
			fLongIntervallTexts = 0;
			// The rounded start can fall before this area's start time; unless the area starts at
			// pixel 0, it is moved one step on so the first marker lies inside the area.
			if (!(drawMarker >= tempStartTime || tempstartPixel == 0))
				drawMarker = timeLine.TrueTime(drawMarker, stepTicks);

			DateTime prevMarker = DateTime.MinValue;
			while (drawMarker < StopTime)
			{
				lastUsed = timeLine.VisibleTime(tempStartTime, drawMarker) * tempUseScale;
				// Midpoint between this marker and the next expected mark; e.g. a marker at pixel
				// 100 with the next low mark at 140 gives 120.
				tempFarBoxLowPix = tempstartPixel + lastUsed + (TimeToPixel(drawMarker.AddTicks(ticksToNextExpectedLowMark)) - (tempstartPixel + lastUsed)) / 2d;
				tempFarBoxHighPix = tempstartPixel + lastUsed + (TimeToPixel(drawMarker.AddTicks(ticksToNextExpectedHighMark)) - (tempstartPixel + lastUsed)) / 2d;
				
				if (BoxesOnDaysRulerOnTime || !Boxes)
				{
					// The low interval is split into subticks equal parts, with a short line at
					// each part after the first offset; the prevMarker check skips sub-ticks that
					// an earlier step has already passed.
					DateTime sub = timeLine.TrueTime(drawMarker, ticksToNextExpectedLowMark / subticks);
					//Draw a line from each separator to the lower end for the resolution
					if (sub >= prevMarker)
					{
						for (int i1 = 0; i1 < subticks; i1++)
						{
							double thisOne = timeLine.VisibleTime(drawMarker, sub) * tempUseScale;
							if (thisOne > 0)
							{
								double pixel = tempstartPixel + lastUsed + thisOne;
								WrapDrawLine(pixel, upperEndShortMarker + 1, pixel, lowerEndMarker, tempArea);
							}
							sub = timeLine.TrueTime(sub, ticksToNextExpectedLowMark / subticks);
						}
						prevMarker = sub;
					}

				}

				OutputLessThanDay(tempUseResolution, drawMarker, tempstartPixel + lastUsed);

				// If TrueTime cannot move the marker forward, it jumps to StopTime so the loop
				// ends instead of repeating the same time.
				HigherOrStopTime(ref drawMarker, timeLine.TrueTime(drawMarker, stepTicks));
			}


			// When no upper text was written, one centred upper label shows the time of day of the
			// first and last low markers. The low list is shared by all areas of one rebuild, so
			// its first entry can come from an earlier area.
			if (fLongIntervallTexts == 0)
			{
				//Time of day indications.
				if (scaleMarkersLow.Count > 0)
				{
					DateTime date1 = scaleMarkersLow[0].Date;
					DateTime date2 = scaleMarkersLow[scaleMarkersLow.Count - 1].Date;
					// The label's time is the midpoint in real ticks, while its pixel position is
					// the centre of the area in pixels.
					DateTime middle = new DateTime(tempStartTime.Ticks + StopTime.Subtract(tempStartTime).Ticks / 2);

					lastUsed = timeLine.VisibleTime(tempStartTime, middle) * tempUseScale;

					// When the two times differ at second precision, sub-second parts are dropped
					// so the range shows whole seconds only.
					if (!(date1.TimeOfDay.Hours == date2.TimeOfDay.Hours && date1.TimeOfDay.Minutes == date2.TimeOfDay.Minutes
						&& date1.TimeOfDay.Seconds == date2.TimeOfDay.Seconds))
					{
						date1 = new DateTime(date1.Year,date1.Month,date1.Day,date1.Hour,date1.Minute,date1.Second);
						date2 = new DateTime(date2.Year, date2.Month, date2.Day, date2.Hour, date2.Minute, date2.Second);
					}

					string label = TimeStrFromEnum(date1, TimeStrEnum.TimeOfDay) + " - " + TimeStrFromEnum(date2, TimeStrEnum.TimeOfDay);
					MarkerText(TimeStrEnum.Empty, (tempstartPixel + (tempstopPixel - tempstartPixel) / 2d), upperMarkerY,
						tempstartPixel, tempstopPixel, label, true, middle, tempUseResolution);
				}

			}
			

		}
		/// <summary>
		/// Stops a loop whose step made no progress by jumping to StopTime.
		/// </summary>
		private void HigherOrStopTime(ref DateTime drawMarker, DateTime newValue)
		{
			if (drawMarker == newValue)
				drawMarker = StopTime;
			else
				drawMarker = newValue;
		}
		/// <summary>
		/// The drawMarker argument is overwritten right away. Each month gets an upper boundary and
		/// a name centred between its start and the next month's start; a partial first month is
		/// only labelled when the area starts at pixel 0 or the lens and background resolutions
		/// differ.
		/// </summary>
		private void DoTopLevelMonths(DateTime drawMarker, DateTime startTime, DateTime stopTime, double startPixel, double stopPixel, double useScale)
		{
			drawMarker = new DateTime(startTime.Year, startTime.Month, 1, 0, 0, 0);
			if (drawMarker < startTime)
			{
				if (startPixel == 0 || fishEyeResolution != backgroundResolution)
				{
					double lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
					double calcLabelCenter = (TimeToPixel(drawMarker.AddMonths(1)) - (startPixel + lastUsed)) / 2;
					OutputUpperTextOnly(TimeStrEnum.Month, startPixel + lastUsed + calcLabelCenter, TimeStrFromEnum(drawMarker, TimeStrEnum.Month), drawMarker);
				}
				drawMarker = drawMarker.AddMonths(1);
			}
			for (; drawMarker < stopTime; drawMarker = drawMarker.AddMonths(1))
			{
				double lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
				double calcLabelCenter = (TimeToPixel(drawMarker.AddMonths(1)) - (startPixel + lastUsed)) / 2;
				OutputUpperTextOnly(TimeStrEnum.Month, startPixel + lastUsed + calcLabelCenter, TimeStrFromEnum(drawMarker, TimeStrEnum.Month), drawMarker);
				OutputUpper(TimeStrEnum.Empty, startPixel + lastUsed, "", false, drawMarker);
			}
		}
		/// <summary>
		/// Sets the tick extents (bottom edge, 3 px and 8 px above it) and the per-area temp state,
		/// then aligns the first marker to the resolution's period. Sub-day resolutions go to
		/// LessThanDayLoop; day and coarser ones label a partial first period if allowed, then add
		/// a boundary and a centred label for each period before stopTime.
		/// </summary>
		private void CollectScaleMarkers(DateTime startTime, DateTime stopTime, TimeResolution useResolution, double startPixel, double stopPixel, double useScale)
		{
			if (FlipView)
			{
				lowerEndMarker = CalcLeft + HeightOfScale;
				upperEndShortMarker = CalcLeft + HeightOfScale - 3;
				upperEndLongMarker = CalcLeft + HeightOfScale - 8;
			}
			else
			{
				lowerEndMarker = CalcTop + HeightOfScale;
				upperEndShortMarker = CalcTop + HeightOfScale - 3;
				upperEndLongMarker = CalcTop + HeightOfScale - 8;
			}
			tempstartPixel = startPixel;
			tempstopPixel = stopPixel;
			tempUseResolution = useResolution;
			tempUseScale = useScale;
			tempFarBoxHighPix = 0;
			tempFarBoxLowPix = 0;

			tempStartTime = startTime;
			DateTime drawMarker;
			double lastUsed;//in pixels

			long stepTicks;
			switch (useResolution)
			{
				case TimeResolution.secondsBy10000:
					// 1000 ticks is 0.1 ms per step, split into 10 sub-ticks.
					stepTicks = 10000 / 10;
					drawMarker = new DateTime(startTime.Year, startTime.Month, startTime.Day, startTime.Hour, startTime.Minute, startTime.Second, startTime.Millisecond / 10000 * 10000);
					LessThanDayLoop(stepTicks, drawMarker, 10);
					break;
				case TimeResolution.secondsBy1000:
					// One millisecond per step; the upper-row boundary is expected every 10 steps.
					stepTicks = 10000;
					drawMarker = new DateTime(startTime.Year, startTime.Month, startTime.Day, startTime.Hour, startTime.Minute, startTime.Second, startTime.Millisecond / 1000 * 1000);
					LessThanDayLoop(stepTicks, drawMarker, 10, stepTicks,stepTicks * 10);
					break;

				case TimeResolution.secondsBy100:
					stepTicks = 10000 * 10;
					drawMarker = new DateTime(startTime.Year, startTime.Month, startTime.Day, startTime.Hour, startTime.Minute, startTime.Second, startTime.Millisecond / 100 * 100);
					LessThanDayLoop(stepTicks, drawMarker, 10, stepTicks, stepTicks * 10);
					break;
				case TimeResolution.secondsBy10:
					stepTicks = 10000 * 100;
					drawMarker = new DateTime(startTime.Year, startTime.Month, startTime.Day, startTime.Hour, startTime.Minute, startTime.Second, startTime.Millisecond / 100 * 100);
					LessThanDayLoop(stepTicks, drawMarker, 10, stepTicks, stepTicks * 10);
					break;
				case TimeResolution.seconds:
					stepTicks = TicksInASecond;
					drawMarker = new DateTime(startTime.Year, startTime.Month, startTime.Day, startTime.Hour, startTime.Minute, startTime.Second);
					LessThanDayLoop(stepTicks, drawMarker, 10, stepTicks, stepTicks * 10);
					break;
				case TimeResolution.seconds10:
					stepTicks = 10 * TicksInASecond;
					drawMarker = new DateTime(startTime.Year, startTime.Month, startTime.Day, startTime.Hour, startTime.Minute, startTime.Second / 10 * 10);
					// Ten-second steps with the next upper-row boundary a minute away (6 steps).
					LessThanDayLoop(stepTicks, drawMarker, 10, stepTicks, stepTicks * 6);
					break;
				case TimeResolution.minutes:
					stepTicks = 60 * TicksInASecond;
					drawMarker = new DateTime(startTime.Year, startTime.Month, startTime.Day, startTime.Hour, startTime.Minute, 0);
					LessThanDayLoop(stepTicks, drawMarker, 6, stepTicks, stepTicks * 10);
					break;
				case TimeResolution.minutes10:
					stepTicks = 600 * TicksInASecond;
					drawMarker = new DateTime(startTime.Year, startTime.Month, startTime.Day, startTime.Hour, startTime.Minute / 10 * 10, 0);
					LessThanDayLoop(stepTicks, drawMarker, 10, stepTicks, stepTicks * 6);
					break;
				case TimeResolution.hours:
					stepTicks = 3600 * TicksInASecond;
					drawMarker = new DateTime(startTime.Year, startTime.Month, startTime.Day, startTime.Hour, 0, 0);
					LessThanDayLoop(stepTicks, drawMarker, 6);
					break;
				case TimeResolution.hours3:
					stepTicks = 3600L * TicksInASecond;
					drawMarker = new DateTime(startTime.Year, startTime.Month, startTime.Day, startTime.Hour, 0, 0);
					// Steps stay one hour long with 3 sub-ticks, and the low mark is expected 3
					// hours away; OutputLessThanDay keeps only hours divisible by 3.
					LessThanDayLoop(stepTicks, drawMarker, 3, stepTicks * 3);
					break;
				case TimeResolution.hours6:
					stepTicks = 3600L * TicksInASecond;
					drawMarker = new DateTime(startTime.Year, startTime.Month, startTime.Day, startTime.Hour, 0, 0);
					LessThanDayLoop(stepTicks, drawMarker, 6, stepTicks * 6);
					break;
				case TimeResolution.days:
					drawMarker = new DateTime(startTime.Year, startTime.Month, startTime.Day, 0, 0, 0);
					if (drawMarker < startTime)
					{
						if (startPixel == 0 || fishEyeResolution != backgroundResolution)
						{
							lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
							double calcLabelWidth = TimeToPixel(drawMarker.AddDays(1)) - (startPixel + lastUsed);
							double calcWidthCenter = calcLabelWidth / 2;

							if (UseDayNumbersNotWeeks)
							{
								OutputLowerTextOnly(TimeStrEnum.Day, startPixel + lastUsed + calcWidthCenter, TimeStrFromEnum(drawMarker, TimeStrEnum.Day), drawMarker);
							}
							else
							{
								// Narrow days get a one-letter weekday, wider ones a three-letter
								// name.
								if (calcLabelWidth < PixelsForModeSwitch)
									OutputLowerTextOnly(TimeStrEnum.DayOneLetter, startPixel + lastUsed + calcWidthCenter, TimeStrFromEnum(drawMarker, TimeStrEnum.DayOneLetter), drawMarker);
								else
									OutputLowerTextOnly(TimeStrEnum.DayName3, startPixel + lastUsed + calcWidthCenter, TimeStrFromEnum(drawMarker, TimeStrEnum.DayName3), drawMarker);
							}
						}
						drawMarker = timeLine.TrueTime(drawMarker, timeLine.TicksPerScaleMarker(TimeResolution.days));
					}
					while (drawMarker < stopTime)
					{
						lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
						double calcLabelWidth = TimeToPixel(drawMarker.AddDays(1)) - (startPixel + lastUsed);
						double calcWidthCenter = calcLabelWidth / 2;

						if (!UseDayNumbersNotWeeks)
						{
							// The week label goes on MidWeek: at its start when the number of
							// visible days is even, which is the middle of the week, or at the
							// centre of that day when it is odd.
							if (drawMarker.DayOfWeek == timeLine.MidWeek)
							{
								if (timeLine.NoOfVisibleDaysInWeek % 2 == 0)
									OutputUpperTextOnly(TimeStrEnum.Week, startPixel + lastUsed, TimeStrFromEnum(drawMarker, TimeStrEnum.Week), drawMarker);
								else
									OutputUpperTextOnly(TimeStrEnum.Week, startPixel + lastUsed + calcWidthCenter, TimeStrFromEnum(drawMarker, TimeStrEnum.Week), drawMarker);
							}
						}

						if (drawMarker.DayOfWeek == timeLine.VisibleWeekStartDay&&! UseDayNumbersNotWeeks)
							OutputUpper(TimeStrEnum.Empty, startPixel + lastUsed, "", false, drawMarker);
						else
							OutputLower(TimeStrEnum.Empty, startPixel + lastUsed, "", false, drawMarker);

						if (UseDayNumbersNotWeeks)
						{
							OutputLowerTextOnly(TimeStrEnum.Day, startPixel + lastUsed + calcWidthCenter, TimeStrFromEnum(drawMarker, TimeStrEnum.Day), drawMarker);
						}
						else
						{
							if (calcLabelWidth < PixelsForModeSwitch)
								OutputLowerTextOnly(TimeStrEnum.DayOneLetter, startPixel + lastUsed + calcWidthCenter, TimeStrFromEnum(drawMarker, TimeStrEnum.DayOneLetter), drawMarker);
							else
								OutputLowerTextOnly(TimeStrEnum.DayName3, startPixel + lastUsed + calcWidthCenter, TimeStrFromEnum(drawMarker, TimeStrEnum.DayName3), drawMarker);
						}

						HigherOrStopTime(ref drawMarker, timeLine.TrueTime(drawMarker, timeLine.TicksPerScaleMarker(TimeResolution.days)));
					}
					if (UseDayNumbersNotWeeks)
						DoTopLevelMonths(drawMarker, startTime, stopTime,startPixel,stopPixel,useScale);
					break;
				case TimeResolution.weeks:
					drawMarker = new DateTime(startTime.Year, startTime.Month, startTime.Day, 0, 0, 0);
					// Moves back or forward to the visible week start day. Example: from a
					// Wednesday with a Monday start, 1 - 3 = -2 days gives the Monday before; from
					// a Sunday, 1 - 0 = +1 gives the next Monday, which is after the start, so no
					// partial week is labelled.
					drawMarker = drawMarker.AddDays((int)timeLine.VisibleWeekStartDay - (int)drawMarker.DayOfWeek);
					if (drawMarker < startTime)
					{
						if (startPixel == 0 || fishEyeResolution != backgroundResolution)
						{
							lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
							double calcLabelWidth = TimeToPixel(drawMarker.AddDays(7)) - (startPixel + lastUsed);
							double calcDrawX = calcLabelWidth / 2;
							OutputLowerTextOnly(TimeStrEnum.Week, startPixel + lastUsed + calcDrawX, TimeStrFromEnum(drawMarker, TimeStrEnum.Week), drawMarker);
						}
						drawMarker = drawMarker.AddDays(7);
					}
					for (; drawMarker < stopTime; drawMarker = drawMarker.AddDays(7))
					{
						lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
						double calcLabelWidth = TimeToPixel(drawMarker.AddDays(7)) - (startPixel + lastUsed);
						double calcDrawX = calcLabelWidth / 2;
						OutputLower(TimeStrEnum.Empty, startPixel + lastUsed, "", false, drawMarker);
						OutputLowerTextOnly(TimeStrEnum.Week, startPixel + lastUsed + calcDrawX, TimeStrFromEnum(drawMarker, TimeStrEnum.Week), drawMarker);
					}
					DoTopLevelMonths(drawMarker, startTime, stopTime, startPixel, stopPixel, useScale);
					break;
				case TimeResolution.months:
					drawMarker = new DateTime(startTime.Year, startTime.Month, 1, 0, 0, 0);
					if (drawMarker < startTime)
					{
						//out of range before the fish eye
						if (startPixel == 0 || fishEyeResolution != backgroundResolution)
						{
							lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
							double calcLabelWidth = TimeToPixel(drawMarker.AddMonths(1)) - (startPixel + lastUsed);
							double calcCenter = calcLabelWidth / 2;
							OutputLowerTextOnly(TimeStrEnum.Month3, startPixel + lastUsed + calcCenter,
								TimeStrFromEnum(drawMarker, TimeStrEnum.Month3), drawMarker);
						}
						// (Month - 1) % 3 == 1 picks the middle month of a quarter (Feb, May, Aug,
						// Nov), so the quarter label is centred in that month, near the middle of
						// the quarter.
						if ((drawMarker.Month - 1) % 3 == 1 &&
							(startPixel == 0 || fishEyeResolution != backgroundResolution))
						{
							lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
							double calcLabelWidth = TimeToPixel(drawMarker.AddMonths(1)) - (startPixel + lastUsed);
							double calcCenter = calcLabelWidth / 2;
							OutputUpperTextOnly(TimeStrEnum.QuarterWithYear, startPixel + lastUsed + calcCenter,
								TimeStrFromEnum(drawMarker, TimeStrEnum.QuarterWithYear), drawMarker);
						}

						drawMarker = drawMarker.AddMonths(1);
					}
					for (; drawMarker < stopTime; drawMarker = drawMarker.AddMonths(1))
					{
						lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
						double calcLabelWidth = TimeToPixel(drawMarker.AddMonths(1)) - (startPixel + lastUsed);
						double calcCenter = calcLabelWidth / 2;
						// Quarter starts (Jan, Apr, Jul, Oct) get upper boundaries; other months
						// get lower ones.
						if ((drawMarker.Month - 1) % 3 == 0)
						{
							OutputUpper(TimeStrEnum.Empty, startPixel + lastUsed, "", false, drawMarker);
						}
						else
						{
							OutputLower(TimeStrEnum.Empty, startPixel + lastUsed, "", false, drawMarker);
						}

						if ((drawMarker.Month - 1) % 3 == 1)
						{
							calcCenter = (TimeToPixel(drawMarker.AddMonths(1)) - (startPixel + lastUsed)) / 2;
							OutputUpperTextOnly(TimeStrEnum.QuarterWithYear, startPixel + lastUsed + calcCenter,
							   TimeStrFromEnum(drawMarker, TimeStrEnum.QuarterWithYear), drawMarker);
						}
						OutputLowerTextOnly(TimeStrEnum.Month3, startPixel + lastUsed + calcCenter,
							TimeStrFromEnum(drawMarker, TimeStrEnum.Month3), drawMarker);
					}
					break;
				case TimeResolution.quarters:
					// Rounds down to the first month of the quarter; month 8 gives (7 / 3) * 3 + 1
					// = 7.
					drawMarker = new DateTime(startTime.Year, ((startTime.Month - 1) / 3) * 3 + 1, 1, 0, 0, 0);
					if (drawMarker < startTime)
					{
						if (startPixel == 0 || fishEyeResolution != backgroundResolution)
						{
							lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
							double calcLabelWidth = TimeToPixel(drawMarker.AddMonths(3)) - (startPixel + lastUsed);
							double calcCenter = calcLabelWidth / 2;
							OutputLowerTextOnly(TimeStrEnum.QuarterWithoutYear, startPixel + lastUsed + calcCenter,
								TimeStrFromEnum(drawMarker, TimeStrEnum.QuarterWithoutYear), drawMarker);
						}
						drawMarker = drawMarker.AddMonths(3);
					}
					for (; drawMarker < stopTime; drawMarker = drawMarker.AddMonths(3))
					{
						lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
						double calcLabelWidth = TimeToPixel(drawMarker.AddMonths(3)) - (startPixel + lastUsed);
						double calcCenter = calcLabelWidth / 2;

						// January marks the year boundary in the upper row; July carries the year
						// label at its start, the middle of the year.
						if (drawMarker.Month == 1)
							OutputUpper(TimeStrEnum.Empty, startPixel + lastUsed, "", false, drawMarker);
						else
							OutputLower(TimeStrEnum.Empty, startPixel + lastUsed, "", false, drawMarker);
						if (drawMarker.Month == 7)
							OutputUpperTextOnly(TimeStrEnum.Year4, startPixel + lastUsed,
								TimeStrFromEnum(drawMarker, TimeStrEnum.Year4), drawMarker);
						OutputLowerTextOnly(TimeStrEnum.QuarterWithoutYear, startPixel + lastUsed + calcCenter,
							TimeStrFromEnum(drawMarker, TimeStrEnum.QuarterWithoutYear), drawMarker);
					}
					break;
				case TimeResolution.years:
					drawMarker = new DateTime(startTime.Year, 1, 1, 0, 0, 0);
					if (drawMarker < startTime)
					{
						//out of range before the fish eye
						if (startPixel == 0 || fishEyeResolution != backgroundResolution)
						{
							lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
							double calcLabelWidth = TimeToPixel(drawMarker.AddYears(1)) - (startPixel + lastUsed);
							double calcCenter = calcLabelWidth / 2;
							OutputLowerTextOnly(TimeStrEnum.Year2, startPixel + lastUsed + calcCenter,
								TimeStrFromEnum(drawMarker, TimeStrEnum.Year2), drawMarker);
						}
						drawMarker = drawMarker.AddYears(1);
					}
					for (; drawMarker < stopTime; drawMarker = drawMarker.AddYears(1))
					{
						lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
						double calcLabelWidth = TimeToPixel(drawMarker.AddYears(1)) - (startPixel + lastUsed);
						double calcCenter = calcLabelWidth / 2;
						// Decade boundaries go to the upper row and the decade range label sits at
						// year 5 of each decade.
						if (drawMarker.Year % 10 == 0)
							OutputUpper(TimeStrEnum.Empty, startPixel + lastUsed, "", false, drawMarker);
						else
							OutputLower(TimeStrEnum.Empty, startPixel + lastUsed, "", false, drawMarker);
						if (drawMarker.Year % 10 == 5)
						{
							OutputUpperTextOnly(TimeStrEnum.YearSpan10, startPixel + lastUsed, TimeStrFromEnum(drawMarker, TimeStrEnum.YearSpan10), drawMarker);
						}
						OutputLowerTextOnly(TimeStrEnum.Year2, startPixel + lastUsed + calcCenter,
							TimeStrFromEnum(drawMarker, TimeStrEnum.Year2), drawMarker);
					}
					break;
				case TimeResolution.years10:
					drawMarker = new DateTime((startTime.Year / 10) * 10, 1, 1, 0, 0, 0);
					if (drawMarker < startTime)
					{
						//out of range before the fish eye
						if (startPixel == 0 || fishEyeResolution != backgroundResolution)
						{
							lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
							double calcLabelWidth = TimeToPixel(drawMarker.AddYears(10)) - (startPixel + lastUsed);
							double calcCenter = calcLabelWidth / 2;
							OutputLowerTextOnly(TimeStrEnum.Year2, startPixel + lastUsed + calcCenter,
								TimeStrFromEnum(drawMarker, TimeStrEnum.Year2), drawMarker);
						}
						drawMarker = drawMarker.AddYears(10);
					}
					for (; drawMarker < stopTime; drawMarker = drawMarker.AddYears(10))
					{
						lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
						double calcLabelWidth = TimeToPixel(drawMarker.AddYears(10)) - (startPixel + lastUsed);
						double calcCenter = calcLabelWidth / 2;
						// Twenty-year boundaries go to the upper row; the range label sits on
						// years ending in 10 within each 20-year block.
						if (drawMarker.Year % 20 == 0)
							OutputUpper(TimeStrEnum.Empty, startPixel + lastUsed, "", false, drawMarker);
						else
							OutputLower(TimeStrEnum.Empty, startPixel + lastUsed, "", false, drawMarker);
						if (drawMarker.Year % 20 == 10)
						{
							OutputUpperTextOnly(TimeStrEnum.YearSpan20, startPixel + lastUsed, TimeStrFromEnum(drawMarker, TimeStrEnum.YearSpan20), drawMarker);
						}
						OutputLowerTextOnly(TimeStrEnum.Year2, startPixel + lastUsed + calcCenter,
							TimeStrFromEnum(drawMarker, TimeStrEnum.Year2), drawMarker);
					}
					break;
				case TimeResolution.years20:
					drawMarker = new DateTime((startTime.Year / 20) * 20, 1, 1, 0, 0, 0);
					if (drawMarker < startTime)
					{
						//out of range before the fish eye
						if (startPixel == 0 || fishEyeResolution != backgroundResolution)
						{
							lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
							double calcLabelWidth = TimeToPixel(drawMarker.AddYears(20)) - (startPixel + lastUsed);
							double calcCenter = calcLabelWidth / 2;
							OutputLowerTextOnly(TimeStrEnum.Year2, startPixel + lastUsed + calcCenter,
								TimeStrFromEnum(drawMarker, TimeStrEnum.Year2), drawMarker);
						}
						drawMarker = drawMarker.AddYears(20);
					}
					for (; drawMarker < stopTime; drawMarker = drawMarker.AddYears(20))
					{
						lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
						double calcLabelWidth = TimeToPixel(drawMarker.AddYears(20)) - (startPixel + lastUsed);
						double calcCenter = calcLabelWidth / 2;
						if (drawMarker.Year % 100 == 0)
							OutputUpper(TimeStrEnum.Empty, startPixel + lastUsed, "", false, drawMarker);
						else
							OutputLower(TimeStrEnum.Empty, startPixel + lastUsed, "", false, drawMarker);
						// Years ending in 40 start the interval that covers the middle of a
						// century, so the century label is centred inside it.
						if (drawMarker.Year % 100 == 40)
						{
							double calcWidthCenter = (TimeToPixel(drawMarker.AddYears(20)) - (startPixel + lastUsed)) / 2;
							OutputUpperTextOnly(TimeStrEnum.YearSpan100, startPixel + lastUsed + calcWidthCenter, TimeStrFromEnum(drawMarker, TimeStrEnum.YearSpan100), drawMarker);
						}
						OutputLowerTextOnly(TimeStrEnum.Year2, startPixel + lastUsed + calcCenter,
							TimeStrFromEnum(drawMarker, TimeStrEnum.Year2), drawMarker);
					}
					break;
				case TimeResolution.years100:
					drawMarker = new DateTime((startTime.Year / 100) * 100, 1, 1, 0, 0, 0);
					if (drawMarker < startTime)
					{
						//out of range before the fish eye
						if (startPixel == 0 || fishEyeResolution != backgroundResolution)
						{
							lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
							double calcLabelWidth = TimeToPixel(drawMarker.AddYears(100)) - (startPixel + lastUsed);
							double calcCenter = calcLabelWidth / 2;
							OutputLowerTextOnly(TimeStrEnum.Year4, startPixel + lastUsed + calcCenter,
								TimeStrFromEnum(drawMarker, TimeStrEnum.Year4), drawMarker);
						}
						drawMarker = drawMarker.AddYears(100);
					}
					for (; drawMarker < stopTime; drawMarker = drawMarker.AddYears(100))
					{
						lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
						double calcLabelWidth = TimeToPixel(drawMarker.AddYears(100)) - (startPixel + lastUsed);
						double calcCenter = calcLabelWidth / 2;
						// At 100-year resolution every boundary goes to the lower row.
						OutputLower(TimeStrEnum.Empty, startPixel + lastUsed, "", false, drawMarker);
						OutputLowerTextOnly(TimeStrEnum.Year4, startPixel + lastUsed + calcCenter,
							TimeStrFromEnum(drawMarker, TimeStrEnum.Year4), drawMarker);
					}
					break;
				case TimeResolution.years1000:
					drawMarker = new DateTime((startTime.Year / 1000) * 1000, 1, 1, 0, 0, 0);
					if (drawMarker < startTime)
					{
						//out of range before the fish eye
						if (startPixel == 0 || fishEyeResolution != backgroundResolution)
						{
							lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
							double calcLabelWidth = TimeToPixel(drawMarker.AddYears(1000)) - (startPixel + lastUsed);
							double calcCenter = calcLabelWidth / 2;
							OutputLowerTextOnly(TimeStrEnum.Year4, startPixel + lastUsed + calcCenter,
								TimeStrFromEnum(drawMarker, TimeStrEnum.Year4), drawMarker);
						}

						drawMarker = drawMarker.AddYears(1000);
					}
					for (; drawMarker < stopTime; drawMarker = drawMarker.AddYears(1000))
					{
						lastUsed = timeLine.VisibleTime(startTime, drawMarker) * useScale;
						double calcLabelWidth = TimeToPixel(drawMarker.AddYears(1000)) - (startPixel + lastUsed);
						double calcCenter = calcLabelWidth / 2;
						OutputLower(TimeStrEnum.Empty, startPixel + lastUsed, "", false, drawMarker);
						OutputLowerTextOnly(TimeStrEnum.Year4, startPixel + lastUsed + calcCenter,
							TimeStrFromEnum(drawMarker, TimeStrEnum.Year4), drawMarker);
					}
					break;

			}
		}

		/// <summary>
		/// Positive levels widen the window and negative levels narrow it. Both sides of the time
		/// under downPoint grow by the same fraction, so that time stays at the same pixel.
		/// Example: level 10 (fraction ≈ 0.1156) with 40 min on the left and 60 min on the right
		/// adds about 4.6 and 6.9 min, for ≈ 111.6 min in total.
		/// </summary>
		public void Zoom(double level, double downPoint)
		{
			double fraction = Math.Pow(zoomStepPerPixel, level) - 1;
			// downPoint is an offset from the start of the scale, like every PixelToTime argument.
			DateTime AVGdowntime = PixelToTime(downPoint);
			long leftTime_ticks = timeLine.VisibleTime(StartTime, AVGdowntime);
			long rightTime_ticks = timeLine.VisibleTime(AVGdowntime, StopTime);
			//number of ticks as part of the total time:
			long leftTimeDiff_ticks = (long)(leftTime_ticks * fraction);
			long rightTimeDiff_ticks = (long)(rightTime_ticks * fraction);
			//number of ticks as part of the total time:
			long span = leftTime_ticks + rightTime_ticks + leftTimeDiff_ticks + rightTimeDiff_ticks;

			// Past either limit both offsets become zero, so neither end moves by a zoom amount;
			// while maxSpan is still zero every positive span counts as too wide.
			if (span < minSpan.Ticks || span > maxSpan.Ticks)
			{
				//If a limit has been reached: no change in the scaling should occur, the scale should pan only:
				leftTimeDiff_ticks = 0;
				rightTimeDiff_ticks = 0;
			}

			DateTime newStop = timeLine.TrueTime(StopTime, rightTimeDiff_ticks);
			DateTime newStart = timeLine.TrueTime(StartTime, -leftTimeDiff_ticks);

			// The flag is set only around this call, so OnBeforeScaleOrSpanChange reports IsZoom
			// as true for zoom steps alone.
			_currentlyZooming = true;
			TimeSpanSet_internal(newStart, newStop, DateScalerChangeKind.userzoom);
			_currentlyZooming = false;
			Invalidate();
		}

		public event BeforeScaleOrSpanChangeEventHandler OnBeforeScaleOrSpanChange;

		/// <summary>
		/// Positive distances move the window later. The shift is converted with the background
		/// scale even when the fish-eye is on. If clamping or hidden time leaves less than minSpan
		/// visible, the end opposite to the pan direction is pulled out to restore minSpan.
		/// </summary>
		public void Pan(double distance)
		{
			long ticks = (long)(distance / backgroundScaleFactor);
			DateTime NewStopTime = timeLine.TrueTime(StopTime, ticks);
			DateTime NewStartTime = timeLine.TrueTime(StartTime, ticks);
			TimeSpanSet_internal(NewStartTime, NewStopTime, DateScalerChangeKind.userpan);
			if (ticks >= 0)
			{
				if (timeLine.VisibleTime(StartTime, StopTime) < minSpan.Ticks)
					StartTime = timeLine.TrueTime(StopTime, -minSpan.Ticks);
			}
			else
			{
				if (timeLine.VisibleTime(StartTime, StopTime) < minSpan.Ticks)
					StopTime = timeLine.TrueTime(StartTime, minSpan.Ticks);
			}
			Invalidate();
		}

		//
		// Fish eye methods
		//

		/// <summary>
		/// Moves the fish eye lenz.  Negative value moves leftwards or upwards depending on flip status.
		/// </summary>
		/// <param name="fishEyeDistance"></param>
		public void FishEyeMove(double fishEyeDistance)
		{
			// The lens width is kept; when an edge hits the end of the scale, the other edge is
			// set from the kept width. Example: length 1000, lens 400..600, move +500: high clamps
			// to 1000 and low becomes 1000 - 200 = 800.
			double lFishEyeShowDistance = fishEyeHigh - fishEyeLo;

			fishEyeLo = Math.Max(fishEyeLo + fishEyeDistance, 0);
			fishEyeHigh = Math.Min(fishEyeHigh + fishEyeDistance, LengthOfScale);

			if (fishEyeHigh == LengthOfScale)
				fishEyeLo = fishEyeHigh - lFishEyeShowDistance;
			if (fishEyeLo == 0)
				fishEyeHigh = lFishEyeShowDistance;

			// The ratios are stored so that CalculationAreaUpdate keeps the lens in the same
			// relative place after a resize.
			fishEyeLoRatio = (double)fishEyeLo / LengthOfScale;
			fishEyeHighRatio = (double)fishEyeHigh / LengthOfScale;
			Invalidate();
		}

		/// <summary>
		/// Resizes the fish ey lenz
		/// </summary>
		/// <param name="fishEyeChange">A positive value expands the visible area.  Beware: a negative number makes it smaller.</param>
		public void FishEyeResize(double fishEyeChange)
		{
			// The lens is never narrower than a tenth of the scale; below that it is reset to
			// exactly that width around its current centre. Example: length 1000, lens 400..600
			// and change -60 give 2*(-60) + 200 = 80 < 100, so the lens becomes 450..550.
			if (2 * fishEyeChange + fishEyeHigh - fishEyeLo < LengthOfScale / 10)
			{
				double lCenter = (fishEyeHigh - fishEyeLo) / 2 + fishEyeLo;
				fishEyeLo = lCenter - LengthOfScale / 20;
				fishEyeHigh = lCenter + LengthOfScale / 20;
			}
			else
			{
				// Otherwise each edge moves out by the change and is clamped to the scale.
				fishEyeLo -= fishEyeChange;
				fishEyeHigh += fishEyeChange;
				fishEyeLo = Math.Max(fishEyeLo, 0);
				fishEyeHigh = Math.Min(fishEyeHigh, LengthOfScale);
			}

			fishEyeLoRatio = (double)fishEyeLo / LengthOfScale;
			fishEyeHighRatio = (double)fishEyeHigh / LengthOfScale;
			Invalidate();
		}
		/// <summary>
		/// Maps the enum to a numeric factor; a value outside M1..M10 leaves the previous factor in
		/// place.
		/// </summary>
		public FishEyeMagnification FishEyeMagnification
		{
			get
			{
				return fishEyeMagnification;
			}
			set
			{
				fishEyeMagnification = value;
				switch (fishEyeMagnification)
				{
					case FishEyeMagnification.M1:
						fishEyeMagFactor = 1;
						break;
					case FishEyeMagnification.M2:
						fishEyeMagFactor = 2;
						break;
					case FishEyeMagnification.M3:
						fishEyeMagFactor = 3;
						break;
					case FishEyeMagnification.M4:
						fishEyeMagFactor = 4;
						break;
					case FishEyeMagnification.M5:
						fishEyeMagFactor = 5;
						break;
					case FishEyeMagnification.M6:
						fishEyeMagFactor = 6;
						break;
					case FishEyeMagnification.M7:
						fishEyeMagFactor = 7;
						break;
					case FishEyeMagnification.M8:
						fishEyeMagFactor = 8;
						break;
					case FishEyeMagnification.M9:
						fishEyeMagFactor = 9;
						break;
					case FishEyeMagnification.M10:
						fishEyeMagFactor = 10;
						break;
				}
				Invalidate();
			}
		}

		private void InitializeComponent()
		{
		}

		/// <summary>
		/// The prefixes are read when labels are built, and these setters do not invalidate, so a
		/// new prefix shows after the next rebuild.
		/// </summary>
		public string PrefixWeek
		{
			get
			{
				return prefixWeek;
			}
			set
			{
				prefixWeek = value;
			}
		}

		public string PrefixQuarter
		{
			get
			{
				return prefixQuarter;
			}
			set
			{
				prefixQuarter = value;
			}
		}
	}
}
