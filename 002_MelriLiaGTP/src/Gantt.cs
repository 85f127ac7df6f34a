/*
 * A WPF Grid that holds Gantt rows, one date scaler and a link layer, and keeps overlay layers,
 * selection and item identities in step with them. Rows and the scaler are added through the
 * Register methods. The scaler's out-of-date event invalidates the rows and remeasures the two
 * FrontAndBackCanvas layers, whose measure pass rebuilds the clip, day stripes, today line and
 * user drawing. After each layout pass, row and scaler positions are compared with the last
 * snapshot, and links are invalidated when anything moved. Selected time items are kept in a list
 * that is synced with row selection under a reentry flag; drag results go to every selected item
 * and raise row-change or external-drop events that can cancel the time shift.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Collections;
using System.Windows.Media.Effects;

namespace MelriLia.GTP
{
    /// <summary>
    /// Panel used for the background and foreground layers. Measuring it redraws the Gantt's
    /// overlays, and arranging it stretches every child over the whole panel.
    /// </summary>
    internal class FrontAndBackCanvas : Panel
    {
        Gantt _owningGantt;
        internal FrontAndBackCanvas(Gantt owningGantt)
        {
            _owningGantt = owningGantt;
        }
        /// <summary>
        /// Each measure pass first recomputes clip and shift, then redraws the overlays, so calling
        /// InvalidateMeasure on this panel is how the Gantt asks for a redraw. Both layers call the
        /// same two methods, so one measure of both layers draws the overlays twice.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            _owningGantt.UpdateBackAndForegroundClip();
            _owningGantt.UpdateBackAndForegroundContent();
            return base.MeasureOverride(availableSize);
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Every child gets the origin and the full final size, so the stacked canvases share
            // one coordinate space, the one that the Gantt's clip and translation act on.
            foreach (UIElement c in this.Children) c.Arrange(new Rect(new Point(0, 0), finalSize));
            return base.ArrangeOverride(finalSize);
        }

    }
    public class Gantt : Grid
    {
        #region Backgroundcanvas, Foregroundcanvas, Visiblestatus and Updates

        /// <summary>
        /// Layer below the row content (ZIndex -1). It holds the user background canvas and, when
        /// that is chosen, the day stripes.
        /// </summary>
        FrontAndBackCanvas _backgroundCanvas;
        /// <summary>
        /// Layer above the row content (ZIndex 1000). It holds the user foreground canvas, the
        /// today line and, by default, the day stripes.
        /// </summary>
        FrontAndBackCanvas _foregroundCanvas;
        Canvas _todayLineCanvas;
        Canvas _verticalDayStripesCanvas;
        Canvas _userBackgroundCanvas;
        Canvas _userForegroundCanvas;
        /// <summary>
        /// Last seen position of the DateScaler relative to this Gantt. A change means every link
        /// has to be redrawn.
        /// </summary>
        Point _datescalerPos = new Point();

        //rows visible status array
        Point[] _visiblestatus;

        public Gantt()
        {
            _ganttRows = new List<GanttRow>();
            _selectedTimeItems = new List<TimeItem>();

            _timeItemLinks = new TimeItemLinks();
            _timeItemLinks._owningGanttRef = this;
            Children.Add(_timeItemLinks);
            SetZIndex(_timeItemLinks, 1000);

            _backgroundCanvas = new FrontAndBackCanvas(this);
            Children.Add(_backgroundCanvas);
            SetZIndex(_backgroundCanvas, -1);

            _foregroundCanvas = new FrontAndBackCanvas(this);
            Children.Add(_foregroundCanvas);
            SetZIndex(_foregroundCanvas, 1000);

            _userBackgroundCanvas = new Canvas();
            _backgroundCanvas.Children.Add(_userBackgroundCanvas);

            _userForegroundCanvas = new Canvas();
            _todayLineCanvas = new Canvas();
            _verticalDayStripesCanvas = new Canvas();

            _foregroundCanvas.Children.Add(_userForegroundCanvas);
            _foregroundCanvas.Children.Add(_todayLineCanvas);
            // The stripes canvas starts in the foreground layer to match the default of the
            // VerticalDayStripesUse field. The setter relies on the canvas sitting in the layer
            // that matches the current value.
            _foregroundCanvas.Children.Add(_verticalDayStripesCanvas);

            LayoutUpdated += new EventHandler(Gantt_LayoutUpdated);
        }

        /// <summary>
        /// Runs after every layout pass and decides whether links must be redrawn. That happens
        /// when the scaler moved relative to the Gantt, or when any row moved or the number of rows
        /// changed since the last pass. Example: one row scrolls from Y 40 to Y 20 while the scaler
        /// stays put; the snapshots differ at that index, so InvalidateLinks is called once.
        /// </summary>
        protected virtual void Gantt_LayoutUpdated(object sender, EventArgs e)
        {
            try
            {
                // Nothing is checked until a scaler is registered and the Gantt is shown.
                if (DateScaler != null && MyExtensions.IsVisible(this, null))
                {
                    bool recalc = false;
                    for (int i = _ganttRows.Count - 1; i >= 0; --i)
                    {
                        GanttRow gr = _ganttRows[i];
                        gr.InitAncestorGanttRef();
                    }
                    Point[] visiblestatus = new Point[_ganttRows.Count];

                    int j = 0;
                    foreach (GanttRow gr in _ganttRows)
                    {
                        // Each entry is a row's top-left corner in Gantt coordinates, in
                        // _ganttRows order, so index k compares the same row across passes as long
                        // as the list is unchanged.
                        visiblestatus[j] = gr.TransformToVisual(this).Transform(new Point(0, 0));
                        j++;
                    }

                    Point p /*Position*/ = DateScaler.TransformToVisual(this).Transform(new Point(0, 0));
                    // A scaler move invalidates links at once and skips the row comparison. The
                    // row snapshot is still replaced below.
                    if (p.X != _datescalerPos.X || p.Y != _datescalerPos.Y)
                    {
                        TimeItemLinks.InvalidateLinks();
                        _datescalerPos.X = p.X;
                        _datescalerPos.Y = p.Y;
                    }
                    else
                    {
                        // A missing snapshot, or one of a different length because a row was added
                        // or removed, counts as changed.
                        if (_visiblestatus != null && _visiblestatus.Length == visiblestatus.Length)
                        {
                            int k = 0;
                            foreach (Point pp in _visiblestatus)
                                if (pp != visiblestatus[k++])
                                {
                                    recalc = true;
                                    break;
                                }
                        }
                        else
                        {
                            recalc = true; //first time...
                        }

                        if (recalc) TimeItemLinks.InvalidateLinks(); //force update
                    }
                    // Stored on every visible pass, so the next pass compares against this one.
                    _visiblestatus = visiblestatus;
                }
            }
            catch (Exception)
            {
                //no problem
            }
        }
        #endregion

        #region OnDrawBackground OnDrawForeground UpdateBackAndForegroundContent

        public event EventHandler<GanttUserDrawArgs> OnDrawBackground;
        public event EventHandler<GanttUserDrawArgs> OnDrawForeground;

        /// <summary>
        /// Drawing order is stripes, then today line, then user handlers. The Gantt clears the
        /// stripe and today-line canvases itself but never the user canvases. Content a handler
        /// adds stays there until that handler removes it.
        /// </summary>
        public virtual void UpdateBackAndForegroundContent()
        {
            if (VerticalDayStripesUse != VerticalDayStripesUse.none)
                DrawVerticalDayStripes();
            if (TodayLineUse)
                TodayLine();

            if (OnDrawBackground != null)
                OnDrawBackground(this, new GanttUserDrawArgs() { Canvas = _userBackgroundCanvas });

            if (OnDrawForeground != null)
                OnDrawForeground(this, new GanttUserDrawArgs() { Canvas = _userForegroundCanvas });
        }

        #endregion

        #region Vertical DayStripes

        Brush _verticalDayStripeBrush = new SolidColorBrush(Color.FromArgb(50, 200, 200, 200));

        public Brush VerticalDayStripeBrush
        {
            get { return _verticalDayStripeBrush; }
            set { _verticalDayStripeBrush = value; }
        }

        bool _todayLineUse = true;

        public bool TodayLineUse
        {
            get { return _todayLineUse; }
            set { _todayLineUse = value; }
        }


        Brush _todayLineStroke = new SolidColorBrush(Color.FromArgb(50, 255, 0, 0));
        public Brush TodayLineStroke
        {
            get { return _todayLineStroke; }
            set { _todayLineStroke = value; }
        }

        double _todayLineStrokeThickness = 1.0;
        public double TodayLineStrokeThickness
        {
            get { return _todayLineStrokeThickness; }
            set { _todayLineStrokeThickness = value; }
        }

        /// <summary>
        /// Replaces the previous line with one at DateTime.Now's pixel offset along the time axis.
        /// In schedule mode time runs down, so the line is horizontal across ActualWidth; otherwise
        /// it is vertical across ActualHeight. It is only redrawn on a measure pass, so it does not
        /// advance by itself.
        /// </summary>
        protected virtual void TodayLine()
        {
            if (DateScaler == null) return;

            Line l = new Line();
            _todayLineCanvas.Children.Clear();
            _todayLineCanvas.Children.Add(l);
            l.Fill = _todayLineStroke;
            l.Stroke = _todayLineStroke;
            l.StrokeThickness = TodayLineStrokeThickness;
            double p = DateScaler.TimeToPixel(DateTime.Now);
            if (ScheduleMode)
            {
                l.Y1 = p;
                l.Y2 = p;
                l.X1 = 0;
                l.X2 = ActualWidth;
            }
            else
            {
                l.X1 = p;
                l.X2 = p;
                l.Y1 = 0;
                l.Y2 = ActualHeight;
            }
        }

        /// <summary>
        /// Indexed by (int)DayOfWeek, where Sunday is 0 and Saturday is 6, so the default marks
        /// weekend days.
        /// </summary>
        bool[] verticalDayStripes_Days = new bool[] { true, false, false, false, false, false, true };

        public bool[] VerticalDayStripes_Days
        {
            get { return verticalDayStripes_Days; }
            set { verticalDayStripes_Days = value; }
        }

        /// <summary>
        /// Together with the lowest bound, this sets which scale resolutions get stripes:
        /// ScaleMarkersLow[0].Resolution must lie between the two. With both at days, stripes
        /// appear only at day resolution.
        /// </summary>
        TimeResolution _verticalDayStripesHighestResolution = TimeResolution.days;
        public TimeResolution VerticalDayStripesHighestResolution
        {
            get { return _verticalDayStripesHighestResolution; }
            set { _verticalDayStripesHighestResolution = value; }
        }

        TimeResolution _verticalDayStripesLowestResolution = TimeResolution.days;
        public TimeResolution VerticalDayStripesLowestResolution
        {
            get { return _verticalDayStripesLowestResolution; }
            set { _verticalDayStripesLowestResolution = value; }
        }

        VerticalDayStripesUse verticalDayStripes = VerticalDayStripesUse.foreground;

        public VerticalDayStripesUse VerticalDayStripesUse
        {
            get { return verticalDayStripes; }
            set
            {
                // Detaches the stripes canvas from whichever layer holds it and attaches it to the
                // chosen one. For none it stays detached, and drawing is skipped.
                if (verticalDayStripes != value)
                {
                    if (_verticalDayStripesCanvas.Parent is Panel) (_verticalDayStripesCanvas.Parent as Panel).Children.Remove(_verticalDayStripesCanvas);//remove from current parent

                    verticalDayStripes = value;
                    switch (verticalDayStripes)
                    {
                        case VerticalDayStripesUse.background: _backgroundCanvas.Children.Add(_verticalDayStripesCanvas); break;
                        case VerticalDayStripesUse.foreground: _foregroundCanvas.Children.Add(_verticalDayStripesCanvas); break;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds every stripe rectangle from scratch. Days are walked from midnight of the
        /// scaler's start date to one day past its stop time, so partly visible days at both ends
        /// are covered. Example: start Friday 10:00, stop Monday 08:00, default mask. Friday is
        /// skipped; Saturday and Sunday each get a rectangle from their midnight to the next;
        /// Monday and Tuesday are skipped, since Tuesday midnight is still before the Tuesday 08:00
        /// end.
        /// </summary>
        protected virtual void DrawVerticalDayStripes()
        {
            if (DateScaler == null) return;

            _verticalDayStripesCanvas.Children.Clear();
            // No stripes are drawn when the scaler has no low markers or their resolution is
            // outside the configured bounds.
            if (DateScaler.ScaleMarkersLow.Count > 0 && 
                DateScaler.ScaleMarkersLow[0].Resolution <= VerticalDayStripesHighestResolution &&
                DateScaler.ScaleMarkersLow[0].Resolution >= VerticalDayStripesLowestResolution)
            {
                DateTime date = new DateTime(DateScaler.StartTime.Year, DateScaler.StartTime.Month, DateScaler.StartTime.Day);
                DateTime endtime = DateScaler.StopTime.AddDays(1);
                while (date < endtime)
                {
                        //drawing routine

                    if (VerticalDayStripes_Days[(int)date.AddMilliseconds(1).DayOfWeek]) //dayofweek is a bit recalculated on the times 23:59... so hack
                    {

                        // Start and stop are the pixel positions of this midnight and the next.
                        // The date advances in both branches, so the loop ends.
                        double start = DateScaler.TimeToPixel(date);
                        date = date.AddDays(1);
                        double stop = DateScaler.TimeToPixel(date);

                        Rectangle r = new Rectangle();
                        // Keeps stripes on the foreground layer from taking mouse input meant for
                        // the items below.
                        r.IsHitTestVisible = false;
                        _verticalDayStripesCanvas.Children.Add(r);
                        r.Fill = VerticalDayStripeBrush;
                        // In schedule mode a stripe spans the full width and its height is the
                        // day's pixel length; otherwise it spans the full height and the day's
                        // length is its width.
                        if (ScheduleMode)
                        {
                            Canvas.SetLeft(r, 0); 
                            Canvas.SetTop(r, start);
                            r.Height = stop - start;
                            r.Width = ActualWidth;
                        }
                        else
                        {
                            Canvas.SetTop(r, 0);
                            Canvas.SetLeft(r, start);
                            r.Width = stop - start;
                            r.Height = ActualHeight;
                        }
                    }
                    else
                    {
                        date = date.AddDays(1);
                    }
                }
            }
        }
        #endregion

        #region Updates for LayoutPanel

        /// <summary>
        /// Shifts both layers by the scaler's offset from the Gantt along the time axis, so
        /// TimeToPixel values drawn from the canvas origin line up with the scaler. Both are
        /// clipped to the scaler's extent along that axis and the Gantt's extent across it.
        /// Example: the scaler starts 120 px right of the Gantt, not in schedule mode; X shift is
        /// 120, clip width is the scaler width, and clip height is the Gantt height. Both layers
        /// share one TranslateTransform.
        /// </summary>
        public virtual void UpdateBackAndForegroundClip()
        {
            if (DateScaler != null)
            {
                RectangleGeometry fg = new RectangleGeometry();
                RectangleGeometry bg = new RectangleGeometry();
                Point p = DateScaler.TransformToVisual(this).Transform(new Point(0, 0));
                TranslateTransform tt = new TranslateTransform();
                if (ScheduleMode)
                {
                    tt.Y = p.Y;
                    fg.Rect = new Rect(0, 0, this.ActualWidth, DateScaler.ActualHeight);
                    bg.Rect = new Rect(0, 0, this.ActualWidth, DateScaler.ActualHeight);
                }
                else
                {
                    tt.X = p.X;
                    fg.Rect = new Rect(0, 0, DateScaler.ActualWidth, this.ActualHeight);
                    bg.Rect = new Rect(0, 0, DateScaler.ActualWidth, this.ActualHeight);
                }
                _foregroundCanvas.Clip = fg;
                _foregroundCanvas.RenderTransform = tt;
                _backgroundCanvas.Clip = bg;
                _backgroundCanvas.RenderTransform = tt;
            }
        } 
        #endregion



        #region TimeItemLinks

        TimeItemLinks _timeItemLinks;

        public TimeItemLinks TimeItemLinks
        {
            get { return _timeItemLinks; }
        }

        public System.Collections.IEnumerable TimeItemLinksItemsSource
        {
            get { return TimeItemLinks.ItemsSource; }
            set { TimeItemLinks.ItemsSource = value; }
        }

        public DataTemplate TimeItemLinksTemplate
        {
            get { return TimeItemLinks.ItemTemplate; }
            set { TimeItemLinks.ItemTemplate = value; }
        }
        #endregion

        #region GanttRows

        List<GanttRow> _ganttRows;
        public List<GanttRow> GanttRows
        {
            get { return _ganttRows; }
        }

        public virtual void UnRegisterGanttRow(GanttRow ganttRow)
        {
            _ganttRows.Remove(ganttRow);
        }

        /// <summary>
        /// No duplicate check: a row registered twice appears twice and is snapshotted and
        /// invalidated twice.
        /// </summary>
        public virtual void RegisterGanttRow(GanttRow ganttRow)
        {
            _ganttRows.Add(ganttRow);
        } 
        #endregion

        #region DataScaler

        DateScaler _datescaler;

        public DateScaler DateScaler
        {
            get { return _datescaler; }
        }

        /// <summary>
        /// Clears only if the given scaler is the registered one, so a different scaler
        /// unregistering does not detach the current one.
        /// </summary>
        public virtual void UnRegisterDateScaler(DateScaler dateScaler)
        {
            if (_datescaler == dateScaler)
            {
                UnregisterDateScalerEvents();
                _datescaler = null;
            }
        }

        /// <summary>
        /// Unsubscribes from the previous scaler first, so at most one scaler drives updates.
        /// Registering null simply detaches.
        /// </summary>
        public virtual void RegisterDateScaler(DateScaler dateScaler)
        {
            UnregisterDateScalerEvents();
            _datescaler = dateScaler;
            RegisterDateScalerEvents();
        }

        protected virtual void RegisterDateScalerEvents()
        {
            if (_datescaler != null)
            {
                _datescaler.OnTimeItemPositionsOutOfDate += new EventHandler<EventArgs>(DateScaler_OnTimeItemPositionsOutOfDate);
                InvalidateTimeItems();
            }
        }

        protected virtual void UnregisterDateScalerEvents()
        {
            if (_datescaler != null)
                _datescaler.OnTimeItemPositionsOutOfDate -= new EventHandler<EventArgs>(DateScaler_OnTimeItemPositionsOutOfDate);
        }

        /// <summary>
        /// The remeasure runs MeasureOverride on both layers, which recomputes clip and shift and
        /// redraws stripes, today line and user content.
        /// </summary>
        protected virtual void DateScaler_OnTimeItemPositionsOutOfDate(object sender, EventArgs e)
        {
            InvalidateTimeItems();
            _foregroundCanvas.InvalidateMeasure();
            _backgroundCanvas.InvalidateMeasure();
        }

        #endregion

        #region InvalidateTimeItems

        protected virtual void InvalidateTimeItems()
        {
            foreach (GanttRow gr in GanttRows)
            {
                gr.InvalidateTimeItems();
            }
        } 
        #endregion




        #region Multiselect TimeItems

        /// <summary>
        /// While true, SelectionChanged returns at once, so changes this class makes to rows and
        /// row items are not taken as new selection.
        /// </summary>
        bool _inselchange = false;
        /// <summary>
        /// Items selected across all rows, without duplicates, in the order added.
        /// </summary>
        List<TimeItem> _selectedTimeItems;

        /// <summary>
        /// called by GanttRow us UpdateMultiSelect
        /// </summary>
        /// <param name="ganttRow"></param>
        /// <param name="e"></param>
        public virtual void SelectionChanged(GanttRow ganttRow, SelectionChangedEventArgs e)
        {
            if (_inselchange) return;
            try
            {
                _inselchange = true;
                // Goes through the single-argument UpdateMultiSelect, which reads the keyboard.
                // Without Ctrl it empties the selection in all rows first; with Ctrl it keeps it,
                // so the row's added items extend a multi-row selection.
                ClearTimeItemSelections();
                // Null event data ends here with nothing added; the finally still resets the
                // guard.
                if (e == null) return;
                foreach (object o in e.AddedItems)
                {
                    GanttRowItem gri = ganttRow.GetGanttRowItemFromObject(o);
                    AddToSelection(gri.TimeItem);
                }

                // Removed items are dropped only if they are still in the list.
                foreach (object o in e.RemovedItems)
                {
                    GanttRowItem gri = ganttRow.GetGanttRowItemFromObject(o);
                    if (gri != null)
                        if (_selectedTimeItems.IndexOf(gri.TimeItem) != -1)
                            _selectedTimeItems.Remove(gri.TimeItem);
                }
            }
            finally
            {
                _inselchange = false;
            }
        }

        /// <summary>
        /// Only for single selection.
        /// </summary>
        /// <param name="timeItem"></param>
        public virtual void UpdateMultiSelect(TimeItem timeItem)
        {
            // Adds to the selection only when Ctrl is the sole modifier held, so Ctrl+Shift
            // replaces the selection.
            UpdateMultiSelect(timeItem, Keyboard.Modifiers == ModifierKeys.Control);
        }

        public virtual void UpdateMultiSelect(TimeItem timeItem, bool addToSelection)
        {
            // Replacing: every other selected item is deselected in its row while the guard is
            // set, and the passed item keeps its IsSelected state. Example: with [A, B] selected,
            // B chosen without Ctrl deselects A, clears the list and adds B back, giving [B]. With
            // Ctrl, choosing C gives [A, B, C].
            if (!addToSelection)
            {
                foreach (TimeItem ti in _selectedTimeItems)
                {
                    if (ti != timeItem) //special case for single element selection, keep selected state
                    {
                        bool old = _inselchange;
                        try
                        {
                            _inselchange = true;
                            // Items without a row item are only dropped from the list.
                            if (ti.GanttRowItem != null)
                            {
                                ti.GanttRowItem.IsSelected = false;
                                ti.GanttRowItem.GanttRow.SelectedIndex = -1;
                                ti.GanttRowItem.GanttRow.SelectedItem = null;
                            }
                        }
                        finally
                        {
                            // Restores the previous value instead of false, so a call nested
                            // inside SelectionChanged keeps the guard on.
                            _inselchange = old;
                        }
                    }
                }
                _selectedTimeItems.Clear();
            }
            AddToSelection(timeItem);
        }

        protected virtual void RemoveFromSelection(TimeItem timeItem)
        {
            if (timeItem != null && _selectedTimeItems.IndexOf(timeItem) != -1)
                _selectedTimeItems.Remove(timeItem);
        }

        protected virtual void AddToSelection(TimeItem timeItem)
        {
            if (timeItem != null && _selectedTimeItems.IndexOf(timeItem) == -1)
            {
                _selectedTimeItems.Add(timeItem);
                bool old = _inselchange;
                try
                {
                    _inselchange = true;
                    timeItem.GanttRowItem.IsSelected = true;
                }
                finally
                {
                    _inselchange = old;
                }
            }
        }

        public virtual void ClearTimeItemSelections()
        {
            // Null deselects everything and adds nothing. With Ctrl held this is a no-op, because
            // the overload then adds instead of replacing.
            UpdateMultiSelect(null);
        }

        #endregion

        #region Move and resize known TimeItems for multiselect

        /// <summary>
        /// Moving it means adding it, this sucks, but is better then not moving at all .... 
        /// It is cleard when leaving moving or resizeing modus
        /// </summary>
        /// <param name="timeItem"></param>
        /// <param name="startdiff"></param>
        /// <param name="stopdiff"></param>
        public virtual void UpdatePositionOnThisAndSelected(TimeItem timeItem, Point startdiff, Point stopdiff)
        {
            // The dragged item joins the selection even if it was not selected, and every selected
            // item then gets the same start and stop offsets.
            AddToSelection(timeItem);
            foreach (TimeItem ti in _selectedTimeItems)
            {
                ti.UpdatePosition(startdiff, stopdiff);
            }
        }

        #endregion

        #region Apply Resize or Moving calc Rowchanges

        /// <summary>
        /// Start is the ref
        /// </summary>
        /// <param name="diff"></param>
        public virtual void ApplyStartAndStopChange(Point diff)
        {
            // Each selected item that is in a row is checked for having left it. If a row-change
            // or external-drop handler sets RevertMoveInTime, that item is applied with a zero
            // offset while the others still get diff.
            for (int i = _selectedTimeItems.Count - 1; i >= 0; --i)
            {
                TimeItem ti = _selectedTimeItems[i];
                Point change = new Point(diff.X, diff.Y);
                GanttRow g = ti.GanttRow;
                if (g != null)
                {
                    if (CheckNewRowPossiblyRevertTimeMove(ti))
                    {
                        change.X = 0;
                        change.Y = 0;
                    }
                    ti.ApplyStartAndStopChange(g, change);
                }
            }
        }

        public event EventHandler<RowChangeArgs> OnTimeItemRowChange;
        public event EventHandler<ExternalDropArgs> OnTimeItemExternalDrop;

        /// <summary>
        /// The item's middle point is converted into its row's coordinates. If it is still inside
        /// the row, the result is false and no event fires. Otherwise a row found under the point
        /// raises OnTimeItemRowChange, and no row raises OnTimeItemExternalDrop. Either way the
        /// handler's RevertMoveInTime is returned, which is false when nobody handles the event.
        /// </summary>
        protected virtual bool CheckNewRowPossiblyRevertTimeMove(TimeItem ti)
        {
            GanttRow g = ti.GanttRow;
            if (g != null)
            {
                Point refpoint = ti.GetMiddlePoint();
                if (!g.IsPointInside(ti.TransformToVisual(g).Transform(refpoint)))
                {
                    #region TimeItems out of Row
                    GanttRow target = FindRowForTimeItem(ti);
                    if (target != null)
                    {
                        RowChangeArgs rca = new RowChangeArgs() { OldRow = g, NewRow = target, TimeItem = ti };
                        if (OnTimeItemRowChange != null)
                        {
                            OnTimeItemRowChange(this, rca);
                        }
                        return rca.RevertMoveInTime;
                    }
                    else
                    {
                        ExternalDropArgs eda = new ExternalDropArgs() { OldRow = g, TimeItem = ti };
                        if (OnTimeItemExternalDrop != null)
                        {
                            OnTimeItemExternalDrop(this, eda);
                        }
                        return eda.RevertMoveInTime;
                    }
                    #endregion
                }
            }
            return false;
        }

        /// <summary>
        /// Find Row on Point, suppose, diff is giving the diff between start and ref, so reference has to be middle, and so on...
        /// </summary>
        /// <param name="ti"></param>
        /// <returns></returns>
        public virtual GanttRow FindRowForTimeItem(TimeItem ti)
        {
            Point refpoint = ti.TransformToVisual(this).Transform(ti.GetMiddlePoint());

            ti.IsHitTestVisible = false; //but as we dont have esential bugs this is possible...
            // The item is hidden from hit testing so the test finds what lies below it; the point
            // is taken in the Gantt's coordinates.
            HitTestResult htr = VisualTreeHelper.HitTest(this, refpoint);
            // Hit testing is set back to true whatever it was before the call.
            ti.IsHitTestVisible = true;

            // The hit lands on a visual inside a row's template, so the row is the first GanttRow
            // above it.
            for (DependencyObject d = htr != null ? htr.VisualHit : null; d != null; d = VisualTreeHelper.GetParent(d))
            {
                if (d is GanttRow)
                    return d as GanttRow;
            }
            // Null when nothing is hit or the hit lies in no GanttRow; the caller then treats the
            // move as an external drop.
            return null;
        }
        #endregion

        #region ScheduleMode

        /// <summary>
        /// Stored on the scaler: with no scaler it reads false and writes are lost. True means time
        /// runs vertically in the drawing here.
        /// </summary>
        public bool ScheduleMode {
            get { if (DateScaler != null) return DateScaler.ScheduleMode; else return false; }
            set { if (DateScaler != null) DateScaler.ScheduleMode = value; }
        }

        #endregion


        #region Identity handling of TimeItems

        /// <summary>
        /// Keeps _timeItemKeys, which maps identity values to items, in step when an item's
        /// identity changes. The old key is removed only if it still points to this item. A new key
        /// that is absent is added, and one already mapped to this item is kept. One held by
        /// another item is removed and not replaced, so lookup finds no item until a later call
        /// adds it. Example: A holds 5 and B changes to 5, so key 5 is removed and
        /// FindTimeItemFromKey(5) returns null. Links are invalidated in every case.
        /// </summary>
        public virtual void UpdateIdentityOfTimeItem(TimeItem timeItem, object oldValue, object newValue)
        {
            try
            {
                if (_timeItemKeys == null) _timeItemKeys = new Dictionary<object, TimeItem>();
                if (oldValue != null)
                {
                    if (_timeItemKeys.ContainsKey(oldValue))
                    {
                        if (_timeItemKeys[oldValue] == timeItem) _timeItemKeys.Remove(oldValue);
                    }
                }
                if (newValue != null)
                {
                    if (_timeItemKeys.ContainsKey(newValue))
                    {
                        if (_timeItemKeys[newValue] == timeItem) { }//ok, wie haben unser paar gefunden
                        else
                        {
                            _timeItemKeys.Remove(newValue);//temporaer falscher Schluessel, da der andere wieder ueberschrieben wird....
                        }
                    }
                    else _timeItemKeys.Add(newValue, timeItem);//no key like that here before...
                }
            }
            finally
            {
                _timeItemLinks.InvalidateLinks();
            }
        }

        /// <summary>
        /// Before an item is released, it leaves the selection and its identity key is removed, so
        /// neither keeps pointing at it.
        /// </summary>
        public virtual void TimeItemAboutToBeCleanedForFree(TimeItem ti)
        {
            if (ti != null)
            {
                RemoveFromSelection(ti);
                if (ti.Identity != null)
                    UpdateIdentityOfTimeItem(ti, ti.Identity, null);
            }
        }

        /// <summary>
        /// Returns null when no identity has been registered yet or the key is unknown.
        /// </summary>
        internal TimeItem FindTimeItemFromKey(object identity)
        {
            if (_timeItemKeys != null && _timeItemKeys.ContainsKey(identity))
                return _timeItemKeys[identity];
            else
            {
                return null;
            }
        }

        internal void CellSelectionChanged(GridCells gridCells, SelectionChangedEventArgs e)
        {
        }

        internal void UnRegisterGridCells(GridCells gridCells)
        {
        }

        internal void RegisterGridCells(GridCells gridCells)
        {
        }

        #endregion
        internal object GetColumnFromName(string p)
        {
            // Looks the name up in this Gantt's name scope. An empty name, or one that is not
            // found, falls back to the DateScaler, which may itself be null.
            object column = string.IsNullOrEmpty(p) ? null : FindName(p);
            return column ?? this.DateScaler;
        }

        /// <summary>
        /// Created on the first identity update and null until then, which FindTimeItemFromKey
        /// checks.
        /// </summary>
        internal System.Collections.Generic.Dictionary<object, TimeItem> _timeItemKeys;
    }
}
