/*
 * A canvas that draws one timed entry of a Gantt row and keeps its size and offset in step with
 * the row's date scaler. A change to Start, Stop, SubColumn or Identity first connects the item to
 * its GanttRowItem, found two visual levels above its presenter parent. Start and Stop then become
 * pixels, their difference becomes the width (the height in schedule mode), and a
 * TranslateTransform shared with the row item places it. Mouse input goes to the owning row, which
 * uses the edge tests here and the Apply methods to turn pixel drags back into times. During a
 * drag the presenter can move to an unclipped canvas and back, and attached links are told when
 * the item moves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Resources;
using System.Windows.Media.Animation;

namespace MelriLia.GTP
{
  public class TimeItem : Canvas
  {
    public static DependencyProperty StartProperty =
    DependencyProperty.Register("Start", typeof(DateTime), typeof(TimeItem), new PropertyMetadata(StartChanged));
    public static DependencyProperty StopProperty =
 DependencyProperty.Register("Stop", typeof(DateTime), typeof(TimeItem), new PropertyMetadata(StopChanged));
    public static DependencyProperty IdentityProperty =
   DependencyProperty.Register("Identity", typeof(object), typeof(TimeItem), new PropertyMetadata(IdentityChanged));
    public static DependencyProperty SubColumnProperty =
   DependencyProperty.Register("SubColumn", typeof(double), typeof(TimeItem), new PropertyMetadata(SubColumnChanged));
    public double SubColumn { get { return (double)GetValue(SubColumnProperty); } set { SetValue(SubColumnProperty, value); } }
    /// <summary>
    /// SubColumn is the offset across the time axis, so a change moves the item.
    /// </summary>
    private static void SubColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as TimeItem).EnsureGanttRowItemConnection();
      (d as TimeItem).UpdatePosition();

    }
    private static void StartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as TimeItem).EnsureGanttRowItemConnection();
      (d as TimeItem).UpdatePosition();
    }
    private static void StopChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as TimeItem).EnsureGanttRowItemConnection();
      (d as TimeItem).UpdatePosition();
    }
    /// <summary>
    /// The chart receives both the old and the new identity value.
    /// </summary>
    private static void IdentityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as TimeItem).EnsureGanttRowItemConnection();
      (d as TimeItem).UpdateIdentity(e.OldValue, e.NewValue);
    }
    protected virtual void UpdateIdentity(object oldValue, object newValue)
    {
      // Nothing is reported before the item is connected to a row that has a chart.
      if (_li != null && _li.GanttRow != null && _li.GanttRow.OwningGanttRef != null)
      {
        _li.GanttRow.OwningGanttRef.UpdateIdentityOfTimeItem(this, oldValue, newValue);
      }
    }
    /// <summary>
    /// The presenter parent whose margins are subtracted from the offset and added to the row
    /// item's size; this field and _li are set by EnsureGanttRowItemConnection.
    /// </summary>
    FrameworkElement _cp;
    GanttRowItem _li;
    /// <summary>
    /// Applied to the row item, and to the presenter during a drag, rather than to this canvas, so
    /// the offset moves the whole container.
    /// </summary>
    TranslateTransform _translateTransform;
    FrameworkElement _timeItemSizedFrameworkElement;
    string _timeItemSizedFrameworkElementName;
    /// <summary>
    /// Set by CleanForFree so that later property changes do not connect the item again.
    /// </summary>
    internal bool _iscleanedforfree;
    bool _FixedWidthUse = false;
    public bool FixedWidthUse
    {
      get
      {
        return _FixedWidthUse;
      }
      set
      {
        _FixedWidthUse = value;
      }
    }
    /// <summary>
    /// Takes effect only while FixedWidthUse is true and the value is above 0; the item then has
    /// this width and is centred on Start's pixel.
    /// </summary>
    double _FixedWidth = 0;
    public double FixedWidth
    {
      get
      {
        return _FixedWidth;
      }
      set
      {
        _FixedWidth = value;
      }
    }
    public virtual void UpdatePosition()
    {
      UpdatePosition(new Point(0, 0), new Point(0, 0));
    }
    /// <summary>
    /// Adds the drag offsets along the time axis (X normally, Y in schedule mode) to the pixel
    /// positions of Start and Stop. For example, with Start at 100 px, Stop at 160 px and a drag of
    /// 20 on both, the width is 60 and the offset is 120 minus the presenter's left margin. Does
    /// nothing until connected to a row that has a date scaler.
    /// </summary>
    public virtual void UpdatePosition(Point movediffstart, Point movediffstop)
    {
      if (_li != null && _li.GanttRow != null && _li.GanttRow.EffectiveDateScaler != null)
      {

        double tstart = _li.GanttRow.EffectiveDateScaler.TimeToPixel(this.Start);
        double tstop = _li.GanttRow.EffectiveDateScaler.TimeToPixel(this.Stop);

        if (_li.GanttRow.EffectiveDateScaler.ScheduleMode == false)
        {
          //NORMAL MODE
          tstop += movediffstop.X; //addieren
          tstart += movediffstart.X;
        }
        else
        {
          //Schedule MODE
          tstop += movediffstop.Y; //addieren
          tstart += movediffstart.Y;
        }

        //Breite berechnen
        double t = tstop - tstart;


        if (FixedWidthUse == true && FixedWidth > 0)
        {
          t = this.FixedWidth;
          tstart = tstart - this.FixedWidth / 2;
          tstop = tstart + this.FixedWidth;
        }

        // A negative span, such as a resize dragged past the other edge, leaves both size and
        // offset unchanged.
        if (t < 0)
          return;

        // The named sized element gets the span along the time axis and this canvas's current
        // extent across it, read by GetNonTimeStretch.
        if (this.EnsureTimeItemSizedFE() != null)
        {
          if (_li.GanttRow.EffectiveDateScaler.ScheduleMode == false)
          {
            /* NORMAL MODE  */
            EnsureTimeItemSizedFE().Width = t;
            EnsureTimeItemSizedFE().Height = GetNonTimeStretch();
          }
          else
          {
            /* SCHEDULE MODE  */
            EnsureTimeItemSizedFE().Height = t;
            EnsureTimeItemSizedFE().Width = GetNonTimeStretch();
          }
          if (_li.GanttRow.EffectiveDateScaler.ScheduleMode == false)
          {
            this.Width = t;
          }
          else
          {
            this.Height = t;
          }
        }
        else
        {
          if (_li.GanttRow.EffectiveDateScaler.ScheduleMode == false)
          {
            this.Width = t;
          }
          else
          {
            this.Height = t;
          }
          // When there is no sized element, the row redraws a user-drawn item after it is resized.
          if (UserDrawn == true)
          {
            if (this.GanttRow != null)
              this.GanttRow.UserDrawTimeItem(this);
          }
        }

        this.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));


        if (_li.GanttRow.EffectiveDateScaler.ScheduleMode == false)
        {
          _translateTransform.X = tstart - _cp.Margin.Left;
          // A nonzero cross-axis offset that is equal at both ends means the whole item is being
          // dragged, so the container goes to the move canvas and follows that offset; otherwise
          // it sits at SubColumn.
          if (movediffstop.Y != 0 && (movediffstop.Y == movediffstart.Y))
          {
            _li.MoveToMoveCanvas();
            _translateTransform.Y = movediffstart.Y + this.SubColumn;
          }
          else
            _translateTransform.Y = 0 + this.SubColumn;
        }
        else
        {
          _translateTransform.Y = tstart - _cp.Margin.Top;
          if (movediffstop.X != 0 && (movediffstop.X == movediffstart.X))
          {
            _li.MoveToMoveCanvas();
            _translateTransform.X = movediffstart.X + this.SubColumn;
          }
          else
            _translateTransform.X = 0 + this.SubColumn;
        }
        // The row item is sized to this item plus the presenter margins.
        _li.Width = this.Width + _cp.Margin.Left + _cp.Margin.Right;
        _li.Height = this.Height + _cp.Margin.Top + _cp.Margin.Bottom;

      }
    }

    private double GetNonTimeStretch()
    {
      if (_li.GanttRow.EffectiveDateScaler.ScheduleMode == false)
      {
        return this.Height;
      }
      else
      {
        return this.Width;

      }
    }

    /// <summary>
    /// Looks up the named element once and caches it; setting TimeItemSizedFrameworkElementName
    /// clears the cache. Returns null when there is no name.
    /// </summary>
    protected virtual FrameworkElement EnsureTimeItemSizedFE()
    {
      if (_timeItemSizedFrameworkElement == null && TimeItemSizedFrameworkElementName != null && TimeItemSizedFrameworkElementName != "")
      {
        _timeItemSizedFrameworkElement = FindNameThatWorks(TimeItemSizedFrameworkElementName);

      }
      return _timeItemSizedFrameworkElement;
    }
    protected virtual FrameworkElement FindNameThatWorks(string TimeItemSizedFrameworkElementName)
    {
      return FindNameThatWorksContext(this, TimeItemSizedFrameworkElementName);
    }
    /// <summary>
    /// Depth-first search of the visual tree; returns the first match in child order, or null.
    /// </summary>
    protected virtual FrameworkElement FindNameThatWorksContext(DependencyObject dp, string name)
    {
      int count = VisualTreeHelper.GetChildrenCount(dp);
      for (int i = 0; i < count; i++)
      {
        DependencyObject child = VisualTreeHelper.GetChild(dp, i);
        if (child is FrameworkElement && (child as FrameworkElement).Name == name)
          return child as FrameworkElement;

        FrameworkElement childx = FindNameThatWorksContext(child, name);
        if (childx != null)
          return childx;

      }
      return null;
    }
    bool _UserDrawn = false;
    public bool UserDrawn
    {
      get
      {
        return _UserDrawn;
      }
      set
      {
        _UserDrawn = value;
      }
    }
    public GanttRowItem GanttRowItem
    {
      get
      {
        return _li;
      }
    }
    public GanttRow GanttRow
    {
      get
      {
        if (_li == null)
          return null;
        else
          return _li.GanttRow;
      }
    }
    /// <summary>
    /// Runs only while unconnected and not cleaned. It takes the parent as the presenter and the
    /// element two levels above it as the row item, then moves the transform from this canvas to
    /// the row item.
    /// </summary>
    protected virtual void EnsureGanttRowItemConnection()
    {
      if (_li == null && _iscleanedforfree == false)
      {
        _cp = VisualTreeHelper.GetParent(this) as FrameworkElement;
        if (_cp != null)
        {
          _li = VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(_cp)) as GanttRowItem;
          _li.SetTimeItem(this);
          _li.RenderTransform = _translateTransform;
          this.RenderTransform = null;
        }
      }
    }

    /// <summary>
    /// The mouse handlers reach the row through _li, so they assume the item is connected.
    /// </summary>
    public TimeItem()
      : base()
    {
      _translateTransform = new TranslateTransform();
      this.MouseLeftButtonDown += new MouseButtonEventHandler(TimeItem_MouseLeftButtonDown);
      this.MouseLeftButtonUp += new MouseButtonEventHandler(TimeItem_MouseLeftButtonUp);
      this.MouseMove += new MouseEventHandler(TimeItem_MouseMove);
    }

    protected virtual void TimeItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      _li.GanttRow.HandleMouseDown(this, e);

    }

    protected virtual void TimeItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      _li.GanttRow.HandleMouseUp(this, e);

    }
    Panel _normalParent;
    public virtual Panel NormalParent { get { return _normalParent; } set { _normalParent = value; } }
    public virtual System.Windows.Controls.ContentPresenter ContentPresenter
    {
      get { return VisualTreeHelper.GetParent(this) as System.Windows.Controls.ContentPresenter; }
    }
    protected virtual void TimeItem_MouseMove(object sender, MouseEventArgs e)
    {
      
      _li.GanttRow.HandleMouseMove(this, e);
    }

    public DateTime Start
    {
      get
      {
        return (DateTime)GetValue(StartProperty);
      }
      set
      {
        SetValue(StartProperty, value);
      }
    }
    public DateTime Stop
    {
      get
      {
        return (DateTime)GetValue(StopProperty);
      }
      set
      {
        SetValue(StopProperty, value);
      }
    }
    public Object Identity
    {
      get
      {
        return GetValue(IdentityProperty);
      }
      set
      {
        SetValue(IdentityProperty, value);
      }
    }
    public FrameworkElement TimeItemSizedFrameworkElement
    {
      get
      {
        this.EnsureTimeItemSizedFE();
        return _timeItemSizedFrameworkElement;
      }
    }
    public string TimeItemSizedFrameworkElementName
    {
      get
      {
        return _timeItemSizedFrameworkElementName;
      }
      set
      {
        _timeItemSizedFrameworkElement = null;
        _timeItemSizedFrameworkElementName = value;
        this.UpdatePosition();
      }
    }
    /// <summary>
    /// Disconnects the item and removes its presenter from the panel; the flag stops later property
    /// changes from connecting it again.
    /// </summary>
    public virtual void CleanForFree()
    {
      _li = null;
      _iscleanedforfree = true;

      var p = this.ContentPresenter;
      var wanParent = VisualTreeHelper.GetParent(p) as Panel;
      wanParent.Children.Remove(p);
    }

    /// <summary>
    /// True within 5 pixels of the start edge along the time axis, and only if west resizing is
    /// allowed; for example, X 3 in normal mode returns true.
    /// </summary>
    public virtual bool PointInResizeWArea(Point posinTI)
    {
      if (AllowResizeWest == false)
        return false;
      if (_li.GanttRow.EffectiveDateScaler.ScheduleMode == false)
      {
        if (posinTI.X < 5)
          return true;
        else
          return false;

      }
      else
      {
        if (posinTI.Y < 5)
          return true;
        else
          return false;

      }

    }
    bool _allowMove = true;
    public bool AllowMove
    {
      get { return _allowMove; }
      set { _allowMove = value; }
    }
    bool _allowResizeEast = true;
    public bool AllowResizeEast
    {
      get { return _allowResizeEast; }
      set { _allowResizeEast = value; }
    }
    bool _allowResizeWest = true;
    public bool AllowResizeWest
    {
      get { return _allowResizeWest; }
      set { _allowResizeWest = value; }
    }
    /// <summary>
    /// True within 5 pixels of the end edge; with Width 80 in normal mode, any X above 75 counts.
    /// </summary>
    public virtual bool PointInResizeEArea(Point posinTI)
    {
      if (AllowResizeEast == false)
        return false;
      if (_li.GanttRow.EffectiveDateScaler.ScheduleMode == false)
      {
        if (posinTI.X > this.Width - 5)
          return true;
        else
          return false;
      }
      else
      {
        if (posinTI.Y > this.Height - 5)
          return true;
        else
          return false;

      }

    }
    /// <summary>
    /// Turns a pixel drag into a time shift measured at Start's pixel, using the given row's
    /// scaler, and moves Start and Stop by the same amount so the duration stays the same. For
    /// example, with Start at pixel 200 and a drag of 30, the shift is PixelToTime(230) minus
    /// Start. Afterwards the container goes back to its normal parent.
    /// </summary>
    public virtual void ApplyStartAndStopChange(GanttRow applyRowContext, Point diff)
    {
      TimeSpan tinc;

      if (applyRowContext.EffectiveDateScaler.ScheduleMode == false)
        tinc = applyRowContext.EffectiveDateScaler.PixelToTime(
               applyRowContext.EffectiveDateScaler.TimeToPixel(this.Start) + diff.X) - this.Start;
      else
        tinc = applyRowContext.EffectiveDateScaler.PixelToTime(
             applyRowContext.EffectiveDateScaler.TimeToPixel(this.Start) + diff.Y) - this.Start;

      // Each assignment recomputes the position through the property callbacks.
      this.Start += tinc;
      this.Stop += tinc;

      if (_li != null)
        _li.MoveBackToNormalParent();
    }

    /// <summary>
    /// Moves only Stop, by the time that matches the pixel offset measured from Stop's own pixel.
    /// </summary>
    public virtual void ApplyStopChange(Point diff)
    {
      TimeSpan tPoss;
      if (_li.GanttRow.EffectiveDateScaler.ScheduleMode == false)
        tPoss = _li.GanttRow.EffectiveDateScaler.PixelToTime(
               _li.GanttRow.EffectiveDateScaler.TimeToPixel(this.Stop) + diff.X) - this.Stop;
      else
        tPoss = _li.GanttRow.EffectiveDateScaler.PixelToTime(
             _li.GanttRow.EffectiveDateScaler.TimeToPixel(this.Stop) + diff.Y) - this.Stop;

      this.Stop += tPoss;
    }
    /// <summary>
    /// Moves only Start, by the time that matches the pixel offset measured from Start's own pixel.
    /// </summary>
    public virtual void ApplyStartChange(Point diff)
    {
      TimeSpan tPoss;
      if (_li.GanttRow.EffectiveDateScaler.ScheduleMode == false)
        tPoss = _li.GanttRow.EffectiveDateScaler.PixelToTime(
               _li.GanttRow.EffectiveDateScaler.TimeToPixel(this.Start) + diff.X) - this.Start;
      else
        tPoss = _li.GanttRow.EffectiveDateScaler.PixelToTime(
             _li.GanttRow.EffectiveDateScaler.TimeToPixel(this.Start) + diff.Y) - this.Start;
      this.Start += tPoss;


    }
    /// <summary>
    /// Detaches the presenter, stores its panel in NormalParent, and adds it to the unclipped
    /// canvas with the shared transform so it keeps its position.
    /// </summary>
    public virtual void SetToMoveCanvas(Canvas unclipedcanvasformove)
    {
      ContentPresenter p = this.ContentPresenter;
      var wanParent = VisualTreeHelper.GetParent(p) as Panel;
      wanParent.Children.Remove(p);
      NormalParent = wanParent;

      unclipedcanvasformove.Children.Add(p);
      p.RenderTransform = _translateTransform;
    }

    /// <summary>
    /// Reverses SetToMoveCanvas and needs the NormalParent stored there. DataContext is cleared
    /// while the presenter changes parent and is then restored through the row item's TimeItem.
    /// </summary>
    public virtual void SetToNormalCanvas(Canvas unclipedcanvasformove)
    {
      ContentPresenter p = this.ContentPresenter;
      object dc = this.DataContext;
      this.DataContext = null;
      

      unclipedcanvasformove.Children.Remove(p);

      NormalParent.Children.Add(p);
      p.RenderTransform = null;
      this.GanttRowItem.TimeItem.DataContext = dc;

    }

    /// <summary>
    /// The current offset, read from the shared transform.
    /// </summary>
    public Point Point
    {
      get
      {
        return new Point(_translateTransform.X, _translateTransform.Y);
      }
    }

    /// <summary>
    /// Centre relative to the item, taken from the cached sized element's actual size; (0,0) if
    /// that element was never looked up or not found.
    /// </summary>
    public virtual Point GetMiddlePoint()
    {
      Point p = new Point();
      if (_timeItemSizedFrameworkElement != null)
      {
        p.X += _timeItemSizedFrameworkElement.ActualWidth / 2;
        p.Y += _timeItemSizedFrameworkElement.ActualHeight / 2;
      }
      return p;
    }

    internal void LinkUnConnect(bool isto, TimeItemLinkItem til)
    {
      if (isto == true)
      {
        _linksTo.Remove(til);
      }
      else
      {
        _linksFrom.Remove(til);
      }
    }

    /// <summary>
    /// Links added with isto true go to _linksTo and the rest to _linksFrom; duplicates are kept,
    /// and LinkUnConnect removes one entry.
    /// </summary>
    List<TimeItemLinkItem> _linksTo = new List<TimeItemLinkItem>();
    List<TimeItemLinkItem> _linksFrom = new List<TimeItemLinkItem>();

    public virtual void LinkConnect(bool isto, TimeItemLinkItem til)
    {
      if (isto == true)
      {
        _linksTo.Add(til);
      }
      else
      {
        _linksFrom.Add(til);

      }
    }
    /// <summary>
    /// Called by GanttRowItem in the arrange pass that follows a position update; every link in
    /// both lists is invalidated.
    /// </summary>
    public virtual void NotifyLinks()
    {
      foreach (TimeItemLinkItem til in _linksTo)
      {
        var o = til;
        o.TimeItemMoved_Invalidate();
      }

      foreach (TimeItemLinkItem til in _linksFrom)
      {
        var o = til;
        o.TimeItemMoved_Invalidate();
      }
    }
    /// <summary>
    /// The point is in this item's coordinates and is tested against a rectangle from the origin to
    /// the sized element's Width and Height; returns false when there is no sized element.
    /// </summary>
    public bool IsPointOverActiveArea(Point p)
    {
      if (this.TimeItemSizedFrameworkElement == null)
        return false;

      Rect rpot = new Rect(new Point(0, 0), new Point(this.TimeItemSizedFrameworkElement.Width, this.TimeItemSizedFrameworkElement.Height));

      if (rpot.Contains(p) == true)
        return true;
      else
        return false;
    }
  }
}
