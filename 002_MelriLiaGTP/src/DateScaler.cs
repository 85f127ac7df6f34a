/*
 * Draws a two-band date ruler as a WPF panel, with the time range running left to right, or top to
 * bottom when the view is flipped. A DateScalerGeneric instance does the time-to-pixel math and
 * works out the ruler lines, texts and marks. This panel turns those results into Line and
 * TextBlock children on a clipped drawing canvas, and turns mouse drags and repeat-button clicks
 * into pan, zoom and fish-eye calls. StartTime and StopTime are dependency properties that are
 * copied both ways between the panel and the generic object. A redraw runs as Invalidate, then
 * MeasureOverride, which passes the size to the generic object, then ArrangeOverride, which
 * rebuilds the children only when a redraw is pending. When the fish eye is on, the ruler is drawn
 * into three clipped sub-canvases: the two outer ones at the background resolution and the middle
 * one at the fish-eye resolution.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using System.Globalization;


namespace MelriLia.GTP
{
    /// <summary>
    ///  Skapar en datumlinjal med dagar högst upp och veckor under (möjlighet till fler förekomsten i några variationer)
    /// </summary>
    public class DateScaler: Panel
    {
      /// <summary>
      /// Holds the time range, scale and marker state; most public properties below only forward to
      /// it, so this panel keeps just rendering and input state.
      /// </summary>
      private DateScalerGeneric _dateScalerGeneric = new DateScalerGeneric();

      /// <summary>
      /// Set by left button down and cleared on button up; MouseMove does nothing unless it is set.
      /// </summary>
      private bool _mbDown = false;
      /// <summary>
      /// Pending-redraw flag, set by Invalidate and by MeasureOverride when the size changes.
      /// RenderContent_Economic clears it, so an arrange pass with nothing changed keeps the
      /// existing children.
      /// </summary>
      private bool _contentIsInvalidated = false;
      /// <summary>
      /// True only while RenderContent runs, so Invalidate calls raised during drawing are dropped
      /// instead of queuing another layout pass.
      /// </summary>
      private bool _inRender = false; //Reentrancy check

      private string _Serial = "";
      private string _RTKey = "";


      /// <summary>
      /// The constructor reads this once to fill the minus repeat button.
      /// </summary>
      private UIElement _scrollButtonMinusContent = new TextBlock() {Text = "<<"};

      public UIElement ScrollButtonMinusContent
      {
        get { return _scrollButtonMinusContent; }
        set { _scrollButtonMinusContent = value; }
      }

      /// <summary>
      /// The constructor reads this once to fill the plus repeat button.
      /// </summary>
      private UIElement _scrollButtonPlusContent = new TextBlock() {Text = ">>"};

      public UIElement ScrollButtonPlusContent
      {
        get { return _scrollButtonPlusContent; }
        set { _scrollButtonPlusContent = value; }
      }

      /// <summary>
      /// Font size CreateTextBlock uses for ordinary ruler text and for the minute labels in the
      /// schedule layout.
      /// </summary>
      private double _fontSizeLowBand = 9.5;

      public double FontSizeLowBand
      {
        get 
        {
            return _fontSizeLowBand;
        }
        set
        {
            _fontSizeLowBand = value;
        }
      }

      /// <summary>
      /// Font size CreateTextBlock uses when asked for extra-large text, which here means the hour
      /// labels of the schedule layout.
      /// </summary>
      private double _fontSizeHighBand = 14.25;

      public double FontSizeHighBand
      {
        get 
        {
            return _fontSizeHighBand;
        }
        set 
        {
            _fontSizeHighBand = value;
        }
      }

      /// <summary>
      /// Färgen för fiskögat
      /// </summary>
      private Brush _fishEyeBrush = new SolidColorBrush(Color.FromArgb(20, 100, 100, 100));

      /// <summary>
      /// Fill and stroke of the shaded rectangle behind the fish-eye section; the setter asks for a
      /// redraw because the rectangle is rebuilt on every render.
      /// </summary>
      public Brush FishEyeBrush
      {
        get 
        {
            return _fishEyeBrush;
        }
        set 
        {
            _fishEyeBrush = value;
            Invalidate();
        }
      }

      /// <summary>
      /// Stopptiden
      /// </summary>
      public DateTime StopTime
      {
        // Backed by StopTimeProperty, whose change callback copies the new value into the generic
        // scaler.
        get { return (DateTime) GetValue(StopTimeProperty); }
        set { SetValue(StopTimeProperty, value); }
      }

      /// <summary>
      /// Starttiden
      /// </summary>
      public DateTime StartTime
      {
        // Backed by StartTimeProperty; a change is copied into the generic scaler and also raises
        // OnTimeItemPositionsOutOfDate.
        get { return (DateTime) GetValue(StartTimeProperty); }
        set { SetValue(StartTimeProperty, value); }
      }

      /// <summary>
      /// and how much above the green line below the red line that should come the text of the ruler
      /// </summary>
      public double PixelsFromLineAboveToScalerText
      {
        // DoAllDateScalerDrawing adds this offset to each text's cross-axis position dto.y.
        get { return _dateScalerGeneric.PixelsFromLineAboveToScalerText; }
        set { _dateScalerGeneric.PixelsFromLineAboveToScalerText = value; }
      }

      /// <summary>
      /// Som sagt: Hur mycket längre ned från botten den övre raden ska börja, alltså pixelrymden
      /// </summary>
      public double PixelsFromBottomUpperLine
      {
        get { return _dateScalerGeneric.PixelsFromBottomUpperLine; }
        set { _dateScalerGeneric.PixelsFromBottomUpperLine = value; }
      }

      /// <summary>
      /// Hur mycket längre ned från botten den nedre raden ska börja, alltså pixelrymden
      /// </summary>
      public double PixelsFromBottomLowerLine
      {
        get { return _dateScalerGeneric.PixelsFromBottomLowerLine; }
        set { _dateScalerGeneric.PixelsFromBottomLowerLine = value; }
      }

      /// <summary>
      /// pixelram för byte av skalan på dag eller vecka
      /// </summary>
      public double PixelsForModeSwitch
      {
        get { return _dateScalerGeneric.PixelsForModeSwitch; }
        set { _dateScalerGeneric.PixelsForModeSwitch = value; }
      }

      /// <summary>
      /// pixelram för byte av skalan på dag eller vecka
      /// </summary>
      public double PixelsForModeSwitch_NarrowDays
      {
        get { return _dateScalerGeneric.PixelsForModeSwitch_NarrowDays; }
        set { _dateScalerGeneric.PixelsForModeSwitch_NarrowDays = value; }
      }

      /// <summary>
      /// whether the date scaler should invert the view and render the intervall from top instead of from left
      /// </summary>
      public bool ScheduleMode
      {
        // Maps to FlipView. When true, drags read the Y coordinate, the plus button moves to the
        // bottom-left corner, DrawLine_FlipAware swaps the axes and ruler texts are rotated by -90
        // degrees.
        get { return _dateScalerGeneric.FlipView; }
        set { _dateScalerGeneric.FlipView = value; }
      }

      /// <summary>
      /// Shall the control control the rescaling or panning of the intervall
      /// </summary>
      public bool ReScaleWithControl
      {
        // In MouseMove, when true a Ctrl-drag zooms and a plain drag pans; when false a plain drag
        // zooms and a Ctrl-drag pans.
        get { return _dateScalerGeneric.ReScaleWithControl; }
        set { _dateScalerGeneric.ReScaleWithControl = value; }
      }


      /// <summary>
      /// Whether the fisheye is enabled or not
      /// </summary>
      public bool FishEyeEnabled
      {
        get { return _dateScalerGeneric.FishEyeenabled; }
        set { _dateScalerGeneric.FishEyeenabled = value; }
      }


      /// <summary>
      /// Fiskögats övre begränsning i pixlar
      /// </summary>
      public double FishEyeHigh
      {
        // Together with FishEyeLow this bounds the middle clipped canvas in RenderContent; Shift-
        // and Alt-drags only act while the pointer lies strictly between the two values.
        get { return _dateScalerGeneric.FishEyeHigh; }
        set { _dateScalerGeneric.FishEyeHigh = value; }
      }

      /// <summary>
      /// Fiskögats nedre begränsning i pixlar
      /// </summary>
      public double FishEyeLow
      {
        get { return _dateScalerGeneric.FishEyeLow; }
        set { _dateScalerGeneric.FishEyeLow = value; }
      }

      /// <summary>
      /// Whether to use a scheduletime layout when the intervall gets small enough (in time)
      /// until you show minute ruler lines with ordinary text for the hour in small text above
      /// and below the lines (and no text on the days like usually) for schedule view.
      /// In ordinary mode, the text is shown below the line instead.
      /// Set to false to use ordinary mode always/never use scheduletime layout.
      /// Default is true.
      /// </summary>
      public bool UseScheduleTimeLayoutForSmallIntervals
      {
        get { return _dateScalerGeneric.UseScheduleTimeLayoutForSmallIntervals; }
        set { _dateScalerGeneric.UseScheduleTimeLayoutForSmallIntervals = value; }
      }

      /// <summary>
      /// Do only use 24h and not AM/PM if using schedule time layout.
      /// Default is off. ("No")
      /// </summary>
      public bool UseScheduleTimeLayoutForSmallIntervals24HourNotAmPm
      {
        get { return _dateScalerGeneric.UseScheduleTimeLayoutForSmallIntervals24HourNotAmPm; }
        set { _dateScalerGeneric.UseScheduleTimeLayoutForSmallIntervals24HourNotAmPm = value; }
      }


      /// <summary>
      /// How small the range has to be in time to use 1 minuts ruler lines as bottom ruler
      /// </summary>
      public TimeResolution ZoomIntoResolution
      {
        get { return _dateScalerGeneric.ZoomIntoResolution; }
        set { _dateScalerGeneric.ZoomIntoResolution = value; }
      }

    /// <summary>
    /// Use 1,2,3 etc instead of week 1, week 2 etc
    /// </summary>
      public bool UseDayNumbersNotWeeks
    {
      get { return _dateScalerGeneric.UseDayNumbersNotWeeks; }
      set { _dateScalerGeneric.UseDayNumbersNotWeeks = value; }
    }



      public bool DrawBoxDivider
      {
          get { return _dateScalerGeneric.DrawBoxDivider; }
          set { _dateScalerGeneric.DrawBoxDivider = value; }
      }

      /// <summary>
      /// Whether the marker boxes are drawn; without them the ticks are drawn as ruler lines.
      /// </summary>
      public bool Boxes
    {
        get { return _dateScalerGeneric.Boxes; }
        set { _dateScalerGeneric.Boxes = value; }
    }

      public bool BoxesOnDaysRulerOnTime
      {
        get { return _dateScalerGeneric.BoxesOnDaysRulerOnTime; }
        set { _dateScalerGeneric.BoxesOnDaysRulerOnTime = value; }
      }

      /// <summary>
      /// Zoom with continous level (not just with changed Start,Stop Date!
      /// </summary>
      /// <param name="level"></param>
      /// <param name="downPoint"></param>
      public virtual void Zoom(double level, double downPoint)
      {
          // The drag handler passes the pointer movement since the last step as level and the
          // current pointer coordinate as downPoint.
          _dateScalerGeneric.Zoom(level, downPoint);
      }

      /// <summary>
      /// Move the intervall left or right upstream or downstream
      /// </summary>
      /// <param name="distance"></param>
      public virtual void Pan(Double distance)
      {
        // The repeat buttons call the generic Pan with +10 and -10 per click; the drag handler
        // passes the pointer movement with its sign reversed.
        _dateScalerGeneric.Pan(distance);
      }

      /// <summary>
      /// Move the center of the fish eye between high and low
      /// </summary>
      /// <param name="fishEyeDistance"></param>
      public virtual void FishEyeMove(Double fishEyeDistance)
      {
          // Called during Shift-drags with the pointer movement since the last step.
          _dateScalerGeneric.FishEyeMove(fishEyeDistance);
      }

      /// <summary>
      /// Make the fish eye larger or smaller
      /// </summary>
      /// <param name="fishEyeChange"></param>
      public virtual void FishEyeResize(Double fishEyeChange)
      {
          // Called during Alt-drags with the pointer movement since the last step.
          _dateScalerGeneric.FishEyeResize(fishEyeChange);
      }

      /// <summary>
      /// the fish eye magnification of the fishye part of the scaler
      /// </summary>
      public FishEyeMagnification FishEyeMagnification
      {
        get { return _dateScalerGeneric.FishEyeMagnification; }
        set
        {
          _dateScalerGeneric.FishEyeMagnification = value;
        }
      }


      /// <summary>
      /// Färgen för hur den lodräta "tics" markeringarna ska se ut
      /// </summary>
      private Brush _scaleMarkerBrush = new SolidColorBrush(Colors.DarkGray);

      public Brush ScaleMarkerBrush
      {
        get { return _scaleMarkerBrush; }
        set
        {
          _scaleMarkerBrush = value;
          // Lines are rebuilt on each render with this brush, so the setter asks for a redraw.
          Invalidate();
        }
      }


      /// <summary>
      /// Det som ska stå framfor veck-nr, som v eller vweek
      /// </summary>
      public string PrefixWeek
      {
        get { return _dateScalerGeneric.PrefixWeek; }
        set { _dateScalerGeneric.PrefixWeek = value; }
      }

      /// <summary>
      /// Det som ska stå framfor kvartal-nr, som Q1, Q2 Q3 och Q4
      /// </summary>
      public string PrefixQuarter
      {
        get { return _dateScalerGeneric.PrefixQuarter; }
        set { _dateScalerGeneric.PrefixQuarter = value; }
      }

      /// <summary>
      /// Textens färg
      /// </summary>
      private SolidColorBrush _dateScalerTextBrush = null;

      /// <summary>
      /// When this is null, the text blocks keep their default foreground. A new value is applied
      /// to text blocks made on the next render.
      /// </summary>
      public SolidColorBrush DateScalerTextBrush
      {
        get { return _dateScalerTextBrush; }
        set
        {
          _dateScalerTextBrush = value;
        }
      }

      public Style MinusbuttonStyle
      {
        // These four properties reach straight into the RepeatButtons created in the constructor.
        get { return _minusbutton.Style; }
        set { _minusbutton.Style = value; }
      }

      public Style PlusbuttonStyle
      {
        get { return _plusbutton.Style; }
        set { _plusbutton.Style = value; }
      }

      public Visibility MinusbuttonVisibility
      {
        get { return _minusbutton.Visibility; }
        set { _minusbutton.Visibility = value; }
      }

      public Visibility PlusbuttonVisibility
      {
        get { return _plusbutton.Visibility; }
        set { _plusbutton.Visibility = value; }
      }

      /// <summary>
      /// The callback is registered only for DateScaler, so d is always a DateScaler. Only a start
      /// change notifies the rows here; rows are also notified after every render.
      /// </summary>
      static void StartTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
          (d as DateScaler)._dateScalerGeneric.StartTime = (DateTime)e.NewValue;
        NotifyGanttRows(d);
      }
      /// <summary>
      /// Raises the internal event that tells dependent rows their time-based positions must be
      /// recomputed; it runs after StartTime changes and after each completed render.
      /// </summary>
      static void NotifyGanttRows(DependencyObject d)
      {
        if ((d as DateScaler).OnTimeItemPositionsOutOfDate != null)
          (d as DateScaler).OnTimeItemPositionsOutOfDate(d, EventArgs.Empty);
      }
      internal event EventHandler<EventArgs> OnTimeItemPositionsOutOfDate;

      static void StopTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
          (d as DateScaler)._dateScalerGeneric.StopTime = (DateTime)e.NewValue;
      }

      /// <summary>
      /// The generic scaler can change its own range, for example on pan or zoom; this copies it
      /// back into the dependency properties. The inequality checks matter because each property
      /// set runs a change callback that writes the value back into the generic object.
      /// </summary>
      protected virtual void _dateScalerGeneric_OnInternalStartStopChangedNotify(object sender, EventArgs e)
      {
          if (_dateScalerGeneric.StopTime != this.StopTime)
              this.StopTime = _dateScalerGeneric.StopTime;
          if (_dateScalerGeneric.StartTime != this.StartTime)
              this.StartTime = _dateScalerGeneric.StartTime;
      }

      /// <summary>
      /// No default value is given, so StartTime holds default(DateTime) until the constructor sets
      /// it to today.
      /// </summary>
      public static DependencyProperty StartTimeProperty = 
          DependencyProperty.Register("StartTime", typeof(DateTime), typeof(DateScaler), 
          new PropertyMetadata(StartTimeChanged));

      public static DependencyProperty StopTimeProperty =
          DependencyProperty.Register("StopTime", typeof(DateTime), typeof(DateScaler),
          new PropertyMetadata(StopTimeChanged));

      /// <summary>
      /// Skapa instansen
      /// </summary>
      public DateScaler()
      {
        //set my own defaults  
        _minusbutton = new RepeatButton();
        // Each button is 24 by 20 pixels. Held down, it fires after 300 ms and then every 50 ms,
        // and each click pans by 10.
        _plusbutton = new RepeatButton();

        _minusbutton.Content = ScrollButtonMinusContent;
        _minusbutton.Width = 24;
        _minusbutton.Height = 20;

        _plusbutton.Content = ScrollButtonPlusContent;
        _plusbutton.Width = 24;
        _plusbutton.Height = 20;
        _plusbutton.Background = new SolidColorBrush(Colors.Cyan);

        _minusbutton.Interval = 50;
        _minusbutton.Delay = 300;
        _minusbutton.Click += new RoutedEventHandler(_minusbutton_Click);


        _plusbutton.Interval = 50;
        _plusbutton.Delay = 300;
        _plusbutton.Click += new RoutedEventHandler(_plusbutton_Click);

        // Each button sits in its own canvas inside _buttonCanvas, so MeasureOverride can place it
        // with Canvas.SetTop and SetLeft. The drawing pad is added after the button canvas, so at
        // equal ZIndex it renders on top.
        _buttonCanvas = new Canvas();
        _plusbuttonCanvas = new Canvas();
        _minusbuttonCanvas = new Canvas();

        _plusbuttonCanvas.Children.Add(_plusbutton);
        _minusbuttonCanvas.Children.Add(_minusbutton);

        Children.Add(_buttonCanvas);
        _buttonCanvas.Children.Add(_plusbuttonCanvas);
        _buttonCanvas.Children.Add(_minusbuttonCanvas);


        _drawingpad = new Canvas();
        _drawingpad.IsHitTestVisible = true;

        Background = new SolidColorBrush(Colors.LightGray);

        Children.Add(_drawingpad);

        // Pan and zoom inside the generic scaler report range changes through this event, which
        // feeds the dependency properties.
        _dateScalerGeneric.OnInternalStartStopChangedNotify += new EventHandler<EventArgs>(_dateScalerGeneric_OnInternalStartStopChangedNotify);


        // The default range runs from today to 25 days later; each assignment goes through the
        // change callbacks into the generic scaler.
        this.StartTime = DateTime.Today;
        this.StopTime = DateTime.Today.AddDays(25);

        // Pixel layout defaults; every setter forwards to the generic scaler.
        PixelsFromLineAboveToScalerText = 0;
        PixelsFromBottomUpperLine = 28;
        PixelsFromBottomLowerLine = 14;
        PixelsForModeSwitch = 30;
        PixelsForModeSwitch_NarrowDays = 10;

        // OnInvalidate is subscribed only after the defaults above are set, so those setters do
        // not reach Invalidate through this handler. The Invalidate call at the end schedules the
        // first render.
        _dateScalerGeneric.OnInvalidate+= new EventHandler(_dateScalerGeneric_OnInvalidate);
        // A size change only invalidates measure; MeasureOverride then sees the new size and
        // updates the generic scaler.
        this.SizeChanged+=new SizeChangedEventHandler(DateScaler_SL_SizeChanged);
        this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(DateScaler_SL_MouseLeftButtonDown);
        this.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(DateScaler_SL_MouseLeftButtonUp);
        this.MouseMove += new System.Windows.Input.MouseEventHandler(DateScaler_SL_MouseMove);      

        // Relay handlers that re-raise these generic events with this panel as the sender.
        _dateScalerGeneric.OnBeforeScaleOrSpanChange += _dateScalerGeneric_OnBeforeScaleOrSpanChange;
        _dateScalerGeneric.OnScaleChangeEvent += _dateScalerGeneric_OnScaleChangeEvent;
        Invalidate();
      }

      protected virtual void _plusbutton_Click(object sender, RoutedEventArgs e)
      {
          // A fixed step of 10 per repeat; the sign sets the direction of the pan.
          _dateScalerGeneric.Pan(10);
      }
      protected virtual void _minusbutton_Click(object sender, RoutedEventArgs e)
      {
          _dateScalerGeneric.Pan(-10);
      }

      /// <summary>
      /// Visa timmarna på alla dagarna i arrayen
      /// Ange vilka
      /// null: inga timmar (vanligaste alternativet, standard - dvs inget, ej med sat)
      /// </summary>
      public int[] VisibleHours
      {
          // The setter calls ShowHours instead of assigning directly; per the summary, null means
          // no hours are shown.
          get { return _dateScalerGeneric.VisibleHours; }
          set { _dateScalerGeneric.ShowHours(value); }
      }

      /// <summary>
      /// The days of the week to show
      /// </summary>
      public DayOfWeek[] VisibleDays
      {
          get { return _dateScalerGeneric.VisibleDays; }
          // The setter goes through ShowDays on the generic scaler.
          set { _dateScalerGeneric.ShowDays(value); }
      }

      /// <summary>
      /// CultureInfo for lang where week starts on monday etc.
      /// </summary>
      public System.Globalization.DateTimeFormatInfo CultureInfoDateTimeFormat
    {
      get { return _dateScalerGeneric.CultureInfoDateTimeFormat; }
      set
      {
          _dateScalerGeneric.CultureInfoDateTimeFormat = value;
          // Day and week labels depend on the culture's formats, so a new format asks for a
          // redraw.
          Invalidate();
      }
    }

      public virtual double TimeToPixel(DateTime time)
    {
      // Maps a time to a position along the time axis using the generic scaler's current range and
      // size; PixelToTime does the reverse.
      return _dateScalerGeneric.TimeToPixel(time);
    }       
    
    public virtual DateTime PixelToTime(double pos)
    {
      return _dateScalerGeneric.PixelToTime(pos);
    }

    /// <summary>
    /// Chooses an action from the modifier keys and applies it to the movement since the last step.
    /// Zoom and pan are chosen by Ctrl together with ReScaleWithControl; Shift or Alt switches to
    /// fish-eye moving or resizing. The active coordinate is X, or Y in ScheduleMode.
    /// _previousMouseValue is updated after each step so every call gets only the new movement.
    /// </summary>
    protected virtual void DateScaler_SL_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
      {
          if (_mbDown)
          {
              Point p = e.GetPosition(this);
              double delta = p.X - _mouseDownPoint.X;
              double yy = p.X;
              if (ScheduleMode)
                  yy = p.Y;
              bool Press1 = false;
              bool Press2 = false;
              // Example with ReScaleWithControl true: a plain drag makes Press2 true and pans, and
              // a Ctrl-drag makes Press1 true and zooms. With it false the roles swap.
              if (ReScaleWithControl)
              {
                  Press1 = (Keyboard.Modifiers & ModifierKeys.Control) ==
                      ModifierKeys.Control;
                  Press2 = (Keyboard.Modifiers & ModifierKeys.Control) == 0;
              }
              else
              {
                  Press1 = (Keyboard.Modifiers & ModifierKeys.Control) == 0;
                  Press2 = (Keyboard.Modifiers & ModifierKeys.Control) ==
                      ModifierKeys.Control;
              }
              // The masked value is either 0 or the flag itself, so >= works as an equality test
              // here.
              bool Press3 = (Keyboard.Modifiers & ModifierKeys.Shift) >= ModifierKeys.Shift;
              bool Press4 = (Keyboard.Modifiers & ModifierKeys.Alt) >= ModifierKeys.Alt;
              if (!Press3 && !Press4)
              {
                  if (Press2)
                  {
                      // The pan delta has the opposite sign to the pointer movement. For example,
                      // moving from 100 to 90 gives delta 100 - 90 = 10 and Pan(10).
                      delta = _previousMouseValue - yy;
                                     
                      _dateScalerGeneric.Pan(delta);
                      _previousMouseValue = yy;
                  }
                  if (Press1)
                  {
                      // The zoom delta follows the pointer. For example, moving from 100 to 130
                      // gives Zoom(30, 130), with the current coordinate as the zoom anchor.
                      delta = yy - _previousMouseValue;
                      _dateScalerGeneric.Zoom(delta, yy);
                      _previousMouseValue = yy;
                  }
              }
              else
              {
                  if (Press3)
                  {
                      // Fish-eye edits apply only while the pointer is strictly inside the fish
                      // eye. Outside it, _previousMouseValue is not updated, so the first step
                      // back inside covers the whole distance since the last update.
                      if ((yy > _dateScalerGeneric.FishEyeLow) & (yy < _dateScalerGeneric.FishEyeHigh))
                      {
                          delta = yy - _previousMouseValue;
                          _dateScalerGeneric.FishEyeMove(delta);
                          _previousMouseValue = yy;
                      }
                  }
                  // With Shift and Alt both held, the move above has already set
                  // _previousMouseValue to yy, so this resize gets delta 0.
                  if (Press4)
                  {
                      if ((yy > _dateScalerGeneric.FishEyeLow) & (yy < _dateScalerGeneric.FishEyeHigh))
                      {
                          delta = yy - _previousMouseValue;
                          _dateScalerGeneric.FishEyeResize(delta);
                          _previousMouseValue = yy;
                      }
                  }
              }
          }
      }

      protected virtual void DateScaler_SL_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
          _mbDown = false;
          // Ends the capture taken on button down, so other elements get mouse input again.
          this.ReleaseMouseCapture();
      }

      protected virtual void DateScaler_SL_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
          // Capturing the mouse keeps MouseMove events coming while the drag leaves the panel. The
          // starting value is X, or Y in ScheduleMode, to match MouseMove.
          _mbDown = true;
          _mouseDownPoint = e.GetPosition(this);
          _previousMouseValue = _mouseDownPoint.X;
          if (ScheduleMode)
              _previousMouseValue = _mouseDownPoint.Y;
          this.CaptureMouse();
      }

      protected virtual void DateScaler_SL_SizeChanged(object sender, SizeChangedEventArgs e)
      {
          this.InvalidateMeasure();
      }

      protected virtual void _dateScalerGeneric_OnInvalidate(object sender, EventArgs e)
      {
          Invalidate();
      }

      /// <summary>
      /// Does nothing during a render and while a redraw is already pending; otherwise it marks
      /// content dirty and invalidates measure. That leads to ArrangeOverride, which does the
      /// actual redraw.
      /// </summary>
      public void Invalidate()
      {
          if (_inRender) return;
          if (_contentIsInvalidated) return;
          _contentIsInvalidated = true;
          this.InvalidateMeasure();
      }

      /// <summary>
      /// Infinite constraints, as in a ScrollViewer or StackPanel, are replaced by 50 pixels. The
      /// generic scaler is recalculated, and the drawing pad resized and clipped, only when the
      /// size differs from its last CalcWidth and CalcHeight, and such a change forces a redraw.
      /// The visual parent is checked first so a Gantt ancestor can register this scaler.
      /// </summary>
      protected override Size MeasureOverride(Size availableSize)
      {
          //dirty tricks...
          if (double.IsInfinity(availableSize.Height))
              availableSize.Height = 50;
          if (double.IsInfinity(availableSize.Width))
              availableSize.Width = 50;
          CheckForOwningGanttRef();
          if (_dateScalerGeneric.CalcWidth != availableSize.Width ||
              _dateScalerGeneric.CalcHeight != availableSize.Height)
          {
              _dateScalerGeneric.CalcWidth = availableSize.Width;
              _dateScalerGeneric.CalcHeight = availableSize.Height;
              _dateScalerGeneric.CalculationAreaUpdate();
              _drawingpad.Width = _dateScalerGeneric.CalcWidth;
              _drawingpad.Height = _dateScalerGeneric.CalcHeight;

              // The clip keeps lines and texts placed outside the computed area from drawing past
              // the panel's edges.
              RectangleGeometry rc = new RectangleGeometry();
              rc.Rect = new Rect(0, 0, _drawingpad.Width, _drawingpad.Height);
              _drawingpad.Clip = rc;

              _contentIsInvalidated = true;
          }
          // The minus button stays at the top-left. The plus button goes to the far end of the
          // time axis: for example, with width 600 and a button desired width of 24, its canvas is
          // placed at left 576.
          if (_minusbutton != null)
          {
              Canvas.SetTop(_minusbuttonCanvas, 0);
              Canvas.SetLeft(_minusbuttonCanvas, 0);
              if (ScheduleMode)
              {
                  Canvas.SetTop(_plusbuttonCanvas, availableSize.Height - _plusbutton.DesiredSize.Height);
                  Canvas.SetLeft(_plusbuttonCanvas, 0);
              }
              else
              {
                  Canvas.SetTop(_plusbuttonCanvas, 0);
                  Canvas.SetLeft(_plusbuttonCanvas, availableSize.Width - _plusbutton.DesiredSize.Width);
              }
          }

          // The scaler asks for the whole (substituted) size; the base panel would ask for none.
          base.MeasureOverride(availableSize);
          return availableSize;
      }

      /// <summary>
      /// Every child, including the drawing pad and the button canvas, is arranged over the full
      /// final rectangle at the origin. The content is then rebuilt only if a redraw is pending.
      /// </summary>
      protected override Size ArrangeOverride(Size finalSize)
      {
          foreach (UIElement c in this.Children)
          {
              c.Arrange(new Rect(new Point(0, 0), finalSize));
          }
          RenderContent_Economic(finalSize);
          return base.ArrangeOverride(finalSize);
      }

      /// <summary>
      /// Nearest Gantt ancestor in the visual tree, or null; found again whenever the visual parent
      /// changes.
      /// </summary>
      private Gantt _owningGanttRef;

    public Gantt OwningGanttRef
      {
      get
          {
              // The getter checks the parent first, so it reflects the current position in the
              // visual tree.
              CheckForOwningGanttRef();
              return _owningGanttRef;
          }
      }

      private DependencyObject _lastseenparent;

      /// <summary>
      /// Compares the current visual parent with the last one seen and searches the ancestors only
      /// on a change to a non-null parent. Calling it on every measure is therefore cheap.
      /// </summary>
      protected virtual void CheckForOwningGanttRef()
      {
        DependencyObject d = VisualTreeHelper.GetParent(this);
        if (d != _lastseenparent)
        {
          _lastseenparent = d;
          if (_lastseenparent != null)
          {
            InitAncestorGanttRef();
          }
        }
      }

      /// <summary>
      /// Walks up the visual tree and stops at the first Gantt. It unregisters this scaler from the
      /// previous Gantt, if any, and registers it with the new one, even when they are the same
      /// object.
      /// </summary>
      protected virtual void InitAncestorGanttRef()
    {
        Gantt oldref = _owningGanttRef;
      _owningGanttRef = null;
        for (DependencyObject parent = VisualTreeHelper.GetParent(this); parent != null; parent = VisualTreeHelper.GetParent(parent))
        {
            if (parent is Gantt)
            {
              _owningGanttRef = parent as Gantt;
                if (oldref != null)
                  oldref.UnRegisterDateScaler(this);
                _owningGanttRef.RegisterDateScaler(this);
                return;
            }
        }
    }

      /// <summary>
      /// The flag is cleared before drawing, and _inRender makes Invalidate calls during drawing
      /// return early. The finally block resets _inRender even if drawing throws, so later
      /// Invalidate calls still work.
      /// </summary>
      protected virtual void RenderContent_Economic(Size Size)
      {
      if (_contentIsInvalidated)
      {
          _contentIsInvalidated = false;
          try
          {
            _inRender = true;
            RenderContent(Size);
            NotifyGanttRows(this);
            LicenseCheck();
          }
          finally
          {
            _inRender = false;
          }
      }
      }

      public string Serial
      {
        get { return _Serial; }
        set { _Serial = value; }
      }
      public string RTKey
      {
        get { return _RTKey; }
        set { _RTKey = value; }
      }
      /// <summary>
      /// Returns the class name of the running Application object.
      /// </summary>
      public static string GetAppName()
      {
        return Application.Current.GetType().Name;
      }
      private void LicenseCheck()
      {
      }
      /// <summary>
      /// Clips a sub-canvas to the span x1 to x2 along the time axis and to the full cross-axis
      /// size. For example, not flipped, with size 600 by 40, x1 200 and x2 300, the clip is
      /// Rect(200, 0, 100, 40); flipped, it becomes Rect(0, 200, 600, 100).
      /// </summary>
      protected virtual void SetClip(Size Size, Canvas dp, double x1, double x2)
      {
        RectangleGeometry rc = new RectangleGeometry();
        if (_dateScalerGeneric.FlipView)
        {
          rc.Rect = new Rect(0, x1, Size.Width, x2 - x1);
        }
        else
        {
          rc.Rect = new Rect(x1, 0, x2 - x1, Size.Height);
        }  
        dp.Clip = rc;
      }

      /// <summary>
      /// Here you can access the collection of scale markers for the high ruler band
      /// </summary>
      public List<DateScaleMark> ScaleMarkersHigh
      {
          // Returns the generic scaler's own list, so DrawBoxes1 and callers see the same marks.
          get { return _dateScalerGeneric.ScaleMarkersHigh; }
      }
      
      /// <summary>
      /// Here you can access the collection of scale markers for the low ruler band
      /// </summary>
public List<DateScaleMark> ScaleMarkersLow
      {
          get { return _dateScalerGeneric.ScaleMarkersLow; }
      }

      /// <summary>
      /// Clears the drawing pad and asks the generic scaler to recompute lines, texts and marks. It
      /// then draws either the whole range into the pad or three clipped slices. The high band runs
      /// from UpperMarkerY to LowerMarkerY, and the low band from LowerMarkerY to the panel's
      /// cross-axis edge.
      /// </summary>
      protected virtual void RenderContent(Size Size)
      {
          _drawingpad.Children.Clear();  

          _dateScalerGeneric.InitValuesForDraw();
          
          double scaleMarkersHigh_boxyhigh = _dateScalerGeneric.UpperMarkerY;
          double scaleMarkersHigh_boxylow = _dateScalerGeneric.LowerMarkerY;
          double scaleMarkersLow_boxyhigh = scaleMarkersHigh_boxylow;
          double scaleMarkersLow_boxylow;
          double area1y1 = 0;
          double area1y2;
          double fy1 = _dateScalerGeneric.FishEyeLow;
          double fy2 = _dateScalerGeneric.FishEyeLow;
          double area2y1 = _dateScalerGeneric.FishEyeHigh;
          double area2y2 = _dateScalerGeneric.FishEyeHigh;

          // Flipped, time runs along the height, so the cross-axis size is the width. The low band
          // stops one pixel short of the edge so its bottom line stays inside the clip.
          if (_dateScalerGeneric.FlipView)
          {
              scaleMarkersLow_boxylow = Size.Width - 1;
              area1y2 = Size.Height;
          }
          else
          {
              scaleMarkersLow_boxylow = Size.Height - 1;
              area1y2 = Size.Width;
          }

          // For example, with width 600, FishEyeLow 200 and FishEyeHigh 300, the slices are
          // clipped to 0-200, 200-300 and 300-600. The middle one is drawn at FishEyeResolution
          // over a shaded 100-pixel rectangle placed at 200.
          if (_dateScalerGeneric.FishEyeEnabled)
          {
              Canvas dp1 = new Canvas();
              Canvas dp2 = new Canvas();
              Canvas dp3 = new Canvas();

              _drawingpad.Children.Add(dp1);
              _drawingpad.Children.Add(dp2);
              _drawingpad.Children.Add(dp3);

              SetClip(Size, dp1, area1y1, fy1);
              SetClip(Size, dp2, fy2, area2y1);
              SetClip(Size, dp3, area2y2, area1y2);

              DoAllDateScalerDrawing(dp1, _dateScalerGeneric.BackgroundResolution,
                     AreaEnum.NormalFirst, area1y1, fy1,
                     scaleMarkersHigh_boxyhigh, scaleMarkersHigh_boxylow,
                     scaleMarkersLow_boxyhigh, scaleMarkersLow_boxylow);

              // The rectangle is added to dp2 before the ruler, so it renders behind the fish-eye
              // lines and texts.
              Rectangle r = new Rectangle();
              dp2.Children.Add(r);

              if (_dateScalerGeneric.FlipView)
              {
                  r.Height = area2y2 - fy2;
                  r.Width = Size.Width;
                  r.RenderTransform = new TranslateTransform() { X = 0, Y = fy2 };
              }
              else
              {
                  r.Width = area2y2 - fy2;
                  r.Height = Size.Height;
                  r.RenderTransform = new TranslateTransform() { X = fy2, Y = 0 };
              }
              r.Fill = FishEyeBrush;
              r.Stroke = r.Fill;
                          
              DoAllDateScalerDrawing(dp2, _dateScalerGeneric.FishEyeResolution,
                  AreaEnum.FishEye, fy2, area2y1,
                  scaleMarkersHigh_boxyhigh, scaleMarkersHigh_boxylow,
                  scaleMarkersLow_boxyhigh, scaleMarkersLow_boxylow);

              SetClip(Size, dp3, area2y2, area1y2);
              DoAllDateScalerDrawing(dp3, _dateScalerGeneric.BackgroundResolution,
                        AreaEnum.NormalSecond, area2y2, area1y2,
                        scaleMarkersHigh_boxyhigh, scaleMarkersHigh_boxylow,
                        scaleMarkersLow_boxyhigh, scaleMarkersLow_boxylow);
          }
          else
          {
              // Without a fish eye, everything is drawn straight into the drawing pad, with area
              // NormalFirst spanning the whole time axis.
              DoAllDateScalerDrawing(_drawingpad, _dateScalerGeneric.BackgroundResolution,
                     AreaEnum.NormalFirst, 0, area1y2,
                     scaleMarkersHigh_boxyhigh, scaleMarkersHigh_boxylow,
                     scaleMarkersLow_boxyhigh, scaleMarkersLow_boxylow);
          }

      }

      /// <summary>
      /// Schedule layout for short ranges. It draws this area's ruler lines, then right-aligns
      /// minute labels five pixels inside xright and notes the first label of each new hour and the
      /// widest label (daymax). Large hour labels are then placed left of that minute column, and
      /// in 12-hour mode AM/PM is added under the first. Text is placed at render X from xright and
      /// Y from each label's center, without flip-aware swapping.
      /// </summary>
      protected virtual void DoScheduleTimeLayoutForSmallIntervals(Canvas dp, TimeResolution resolution, AreaEnum aArea, double ystart, double ystop,
                                                            double xleft, double xmiddle, double xright)
    {
      //We want to show the lines now... and directly after to define the ruler for the hours

      int i;
      for (i = 0; i < _dateScalerGeneric.AllRulerLines.Count; i++)
      {
        ScaleLine s = _dateScalerGeneric.AllRulerLines[i];
        if (s.area == aArea)
        {
          DrawLine_FlipAware(dp, ScaleMarkerBrush, s.x1, s.y1, s.x2, s.y2);
        }
      }

      List<DeferedTextOut> days = new List<DeferedTextOut>();
      // lh starts at -1, which no Hour value can equal, so the first label processed always begins
      // a new hour.
      int lh = -1;
      DeferedTextOut firstdto = null;
      DeferedTextOut firstdtoAfterSeen_YStart = null;
      double xright_minus5 = xright - 5;
      double fontleftoffset = 0;
      double daymax = 0;
      for (i = 0; i < _dateScalerGeneric.DeferedTextOuts.Count; i++)
      {
        DeferedTextOut h = _dateScalerGeneric.DeferedTextOuts[i];
        if (h.area == aArea && h.longIntervall == false)
        {
          bool allow = true;

          // The generic scaler's text is replaced with a minutes-and-seconds string for this
          // resolution before it is drawn.
          h.text = _dateScalerGeneric.GetMinutesAndSeconds(resolution, h.drawMarker);

          // Records the first label after the first one whose center lies past ystart; it is used
          // below when the only hour label has scrolled off the start.
          if (firstdtoAfterSeen_YStart == null && firstdto != null
              && h.center > ystart)
            firstdtoAfterSeen_YStart = h;

          if (firstdto == null)
            firstdto = h;

          if (allow)
          {
            if (lh != h.drawMarker.Hour)
            {
              days.Add(h);
            }
            lh = h.drawMarker.Hour;
            FrameworkElement fe = CreateTextBlock(dp, h.text, xright_minus5,
                                 h.center - fontleftoffset, false, h);
            (fe.RenderTransform as TranslateTransform).X -= fe.ActualWidth;
            if (fe.ActualWidth > daymax) daymax = fe.ActualWidth;
          }
        }
      }
      if ((days.Count == 0) && firstdto != null)
        days.Add(firstdto);

      // If only one hour label exists and its center lies before the area start, it is swapped for
      // the first label after ystart so the hour text stays visible.
      if ((days.Count == 1) && (firstdtoAfterSeen_YStart != null)
          && (days[0].center < ystart))
      {
        days.Clear();
        days.Add(firstdtoAfterSeen_YStart);
      }


      xright_minus5 = xright - 5;
      for (i = 0; i < days.Count; i++)
      {
        DeferedTextOut h = days[i];
        bool allow = true;

        // The "%h" custom format gives the 12-hour hour without padding, so 14:00 becomes "2", or
        // "14" in 24-hour mode.
        if (_dateScalerGeneric.UseScheduleTimeLayoutForSmallIntervals24HourNotAmPm)
          h.text = h.drawMarker.Hour.ToString();
        else
          h.text = h.drawMarker.ToString("%h");

        // Marking the shared item as long interval makes the override event report it as
        // upper-band text, and it leaves the first loop's filter from that point on.
        h.longIntervall = true;
        if (allow)
        {
          FrameworkElement fe = CreateTextBlock(dp, h.text, xright_minus5,
                               h.center - fontleftoffset, true, h);
          (fe.RenderTransform as TranslateTransform).X -= (fe.ActualWidth + daymax);

          //first one in schedule time layout gets the am or pm below:
          if (!_dateScalerGeneric.UseScheduleTimeLayoutForSmallIntervals24HourNotAmPm &&
              i == 0)
          {
            // "tt" is the culture's AM/PM designator, placed under the first hour label only.
            CreateTextBlock(dp, h.drawMarker.ToString("tt"), xright_minus5,
                                 h.center + fontleftoffset, false, h);
          }
        }
      }
    }


      ///<summary>
      /// Called when a text block is about to be output.<br></br>
      /// Kan användas till att själv anropa ToString på Time.ToString() och sätta text,<br></br>
      /// t ex h.drawMarker.ToString("MM") för att visa månad som tal istället för månadens namn osv.
      /// Så man kan själv styra textens utseende i alla detaljert.
      ///</summary>
      public event EventHandler<TextOutOverrideArgs> OnTextOutOverride;

      /// <summary>
      /// The text block is added to the canvas, measured and arranged before the caller reads ActualWidth.
      /// OnTextOutOverride may change the TextBlock or supply another element to use instead;
      /// either way it receives a fresh TranslateTransform to the given point, which callers then
      /// adjust.
      /// </summary>
      FrameworkElement CreateTextBlock(Canvas dp, string s, double x, double y, bool extralargetext, DeferedTextOut dto)
      {
        TextBlock tb = new TextBlock();
        // A null brush leaves the TextBlock's default foreground in place.
        if (_dateScalerTextBrush != null)
        {
          tb.Foreground = _dateScalerTextBrush;
        }
        if (extralargetext)
        {
          tb.FontSize = FontSizeHighBand;
        }
        else
        {
          tb.FontSize = FontSizeLowBand;
        }
        tb.Text = s;

        FrameworkElement fe = tb;


        // The event gets the TextBlock together with the time, band, area and resolution of the
        // text; a handler can restyle it or supply ReturnCanvasToUseInstead.
        if (OnTextOutOverride != null)
        {
          TextOutOverrideArgs e = new TextOutOverrideArgs();
          e.TextBlock = tb;
          e.IsLargeSchemaText = extralargetext;
          e.Time = dto.drawMarker;
          e.IsUpperBand = dto.longIntervall;
          e.ReturnCanvasToUseInstead = null;
          e.Area = dto.area;
          e.Resolution = dto.resolution;
          OnTextOutOverride(this, e);
          if (e.ReturnCanvasToUseInstead != null)
            fe = e.ReturnCanvasToUseInstead;
        }

        dp.Children.Add(fe);
        // Measuring with unlimited space and arranging at the desired size makes ActualWidth valid
        // at once, before the panel's own layout pass, which callers need for centering and
        // right-aligning.
        fe.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        fe.Arrange(new Rect(fe.DesiredSize));
        // Setting this after the override handler means callers can always cast RenderTransform to
        // TranslateTransform.
        fe.RenderTransform = new TranslateTransform() { X = x, Y = y };
        return fe;
      }
   
      /// <summary>
      /// Uses the schedule layout when the generic scaler chooses it for this resolution; otherwise
      /// it centers each of this area's texts on its marker, draws the area's ruler lines and then
      /// the tick boxes of both bands. Texts are added first, so lines and boxes render above them.
      /// </summary>
      protected virtual void DoAllDateScalerDrawing(Canvas dp, TimeResolution resolution, AreaEnum aArea,
          double areapixmin, double areapixmax, 
          double scaleMarkersHigh_boxyhigh, double scaleMarkersHigh_boxylow,
          double scaleMarkersLow_boxyhigh, double scaleMarkersLow_boxylow)
      {
          if (_dateScalerGeneric.GetUseScheduleTimeLayout(resolution))
      {
        // The three cross-axis bounds passed on are the high band top, the high/low boundary and
        // the low band bottom.
        DoScheduleTimeLayoutForSmallIntervals(dp, resolution, aArea, areapixmin,
            areapixmax, scaleMarkersHigh_boxyhigh, scaleMarkersHigh_boxylow, scaleMarkersLow_boxylow);
      }
      else
      {
        int i;
        for (i = 0; i < _dateScalerGeneric.DeferedTextOuts.Count; i++)
        {
          DeferedTextOut dto = _dateScalerGeneric.DeferedTextOuts[i];
          if (dto.area==aArea)
          {
            double myitemleft;
            double myitemright;
            bool allow = true;
            if (allow)
            {

              FrameworkElement tb = CreateTextBlock(dp, dto.text, 0, 0, false, dto);
              // Centers the text on its marker; for example, center 100 and width 40 give a span
              // from 80 to 120.
              myitemleft = dto.center-tb.ActualWidth/2;
              myitemright = dto.center+tb.ActualWidth/2;

              TranslateTransform trans = tb.RenderTransform as TranslateTransform;
              // Flipped, the text is rotated -90 degrees about its origin, so it runs upward, and
              // then moved to Y = center + width / 2. With center 100 and width 40, it spans Y 120
              // up to 80. The rotation has to come before the translation in the group.
              if (_dateScalerGeneric.FlipView)
              {
                trans.X = dto.y + _dateScalerGeneric.PixelsFromLineAboveToScalerText;
                trans.Y = myitemright;
                TransformGroup tg = new TransformGroup();
                tb.RenderTransform = tg;
                RotateTransform tr = new RotateTransform();
                tr.Angle = -90;
                tg.Children.Add(tr);
                tg.Children.Add(trans);
              }
              else
              {
                trans.X = myitemleft;
                trans.Y = dto.y + _dateScalerGeneric.PixelsFromLineAboveToScalerText;
              }
            }
          }
        }
        for (i = 0; i < _dateScalerGeneric.AllRulerLines.Count; i++)
        {
          ScaleLine s = _dateScalerGeneric.AllRulerLines[i];
          if (s.area == aArea)
          {
            DrawLine_FlipAware(dp, ScaleMarkerBrush, s.x1, s.y1, s.x2, s.y2);
          }
        }
        // Boxes draws ticks across both bands between the area bounds; each band uses its own
        // cross-axis limits.
        if (_dateScalerGeneric.Boxes)
        {
          //now write the lines (perpendicular boxes on the time = aka the high time scale)
          DrawBoxes1(dp, areapixmin, areapixmax, _dateScalerGeneric.ScaleMarkersHigh, 
              scaleMarkersHigh_boxyhigh, scaleMarkersHigh_boxylow,
              aArea);
          DrawBoxes1(dp, areapixmin, areapixmax, _dateScalerGeneric.ScaleMarkersLow, 
              scaleMarkersLow_boxyhigh, scaleMarkersLow_boxylow,
              aArea);
        }
      }
      }

      /// <summary>
      /// Draws a perpendicular tick from yhigh to ylow for each marker in this area that lies
      /// within pixmin to pixmax, skipping the short-interval markers for which RulerIsApplicable is
      /// true, then the box divider lines when DrawBoxDivider is set.
      /// </summary>
      protected virtual void DrawBoxes1(Canvas dp, double pixmin, double pixmax, List<DateScaleMark> positions, double yhigh, double ylow, AreaEnum aArea)
      {
          for (int i = 0; i < positions.Count; i++)
          {
              double pixpos;
              DateScaleMark cupos = positions[i];
              if (aArea == cupos.Area)
              {
                  // Long-interval marks are always drawn; short ones are skipped when the generic
                  // scaler says a ruler covers them.
                  if (!cupos.LongIntervall)
                      if (_dateScalerGeneric.RulerIsApplicable(cupos))
                          continue;
                  pixpos = cupos.LinePos;

                  // The area bounds are inclusive, so a mark exactly on a slice edge is drawn in
                  // both neighboring slices.
                  if (pixmax < pixpos) continue;
                  if (pixmin > pixpos) continue;

                  bool draw = true;
                  if (draw)
                  {
                      DrawLine_FlipAware(dp, ScaleMarkerBrush, pixpos, yhigh, pixpos, ylow);
                  }
              }
          }
          
          //draw the boxlines y1 and y2
          if (_dateScalerGeneric.DrawBoxDivider)
          {
              // Divider lines run along the band's top and bottom edges across the full slice.
              DrawLine_FlipAware(dp, ScaleMarkerBrush, pixmin, yhigh, pixmax, yhigh);
              DrawLine_FlipAware(dp, ScaleMarkerBrush, pixmin, ylow, pixmax, ylow);
          }
      }

      /// <summary>
      /// Callers pass time-axis coordinates as x and cross-axis coordinates as y; flipped, they are
      /// swapped. For example, (200, 14, 200, 28) gives a vertical line at x 200, or flipped a
      /// horizontal line at y 200 from x 14 to 28. The stroke is always 1 pixel.
      /// </summary>
      protected virtual void DrawLine_FlipAware(Canvas dp, Brush b, double x1, double y1, double x2, double y2)
      {
          Line l = new Line();
          dp.Children.Add(l);
          l.Stroke = b;
          l.StrokeThickness = 1;
          if (_dateScalerGeneric.FlipView)
          {
              l.X1 = y1;
              l.Y1 = x1;
              l.X2 = y2;
              l.Y2 = x2;
          }
          else
          {
              l.X1 = x1;
              l.Y1 = y1;
              l.X2 = x2;
              l.Y2 = y2;
          }
      }

      /// <summary>
      /// Re-raised from the generic scaler with this panel as the sender.
      /// </summary>
      public event BeforeScaleOrSpanChangeEventHandler OnBeforeScaleOrSpanChange;

      public event EventHandler OnScaleChangeEvent;

      protected virtual void _dateScalerGeneric_OnScaleChangeEvent(object sender, EventArgs e)
      {
          if (OnScaleChangeEvent != null)
              OnScaleChangeEvent(this, e);
      }

      protected virtual void _dateScalerGeneric_OnBeforeScaleOrSpanChange(object dateScaler, BeforeScaleOrSpanChangeArgs e)
      {
          if (OnBeforeScaleOrSpanChange != null)
              OnBeforeScaleOrSpanChange(this, e);
      }

      /// <summary>
      /// Holds everything RenderContent draws; it is cleared and rebuilt on each redraw.
      /// </summary>
      Canvas _drawingpad;

      Canvas _buttonCanvas;
      Canvas _plusbuttonCanvas;
      Canvas _minusbuttonCanvas;

      RepeatButton _minusbutton;
      RepeatButton _plusbutton;
      Point _mouseDownPoint;

      /// <summary>
      /// Last pointer coordinate along the active axis (X, or Y in ScheduleMode), used to compute
      /// each drag step's movement.
      /// </summary>
      private double _previousMouseValue;
    }
}
