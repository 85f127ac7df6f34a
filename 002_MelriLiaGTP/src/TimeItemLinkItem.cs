/*
 * Acts as the container for one link in TimeItemLinks and does the routing and drawing for the
 * TimeItemLink inside it. Identity changes and moved time items only set an invalid flag and
 * request a new measure. The next arrange pass resolves both time items through the owning Gantt
 * and keeps each item's connect/unconnect registration in step with the cached ends. It then clips
 * the draw canvas and places anchor points by link style. A six-point orthogonal route is built,
 * optionally passed to user-draw handlers, and drawn as five Line segments plus an arrow, but only
 * when the anchors moved.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;

namespace MelriLia.GTP
{
  public class TimeItemLinkItem : ContentPresenter
  {
    object _link = null;
    TimeItemLinks _timeItemLinks = null;

    TimeItemLink _til = null;
    /// <summary>
    /// Starts true so the first arrange after the container is prepared routes the link.
    /// </summary>
    bool _isInvalid = true;

    /// <summary>
    /// These caches let TryToUpdate skip key lookups and detect when an end switches to another
    /// item, so the old item can be unconnected.
    /// </summary>
    TimeItem _lastKnownStartti = null;
    TimeItem _lastKnownStopti = null;

    /// <summary>
    /// These hold the anchors of the last drawing; identical anchors on a later pass skip the
    /// redraw.
    /// </summary>
    Point _prevp1 = new Point();
    Point _prevp2 = new Point();

    public TimeItemLinkItem()
    {
    }

    public object Link
    {
      get { return _link; }
    }

    /// <summary>
    /// Called by TimeItemLinks when it prepares this container for its link object.
    /// </summary>
    internal void Init(TimeItemLinks timeItemLinks, object link)
    {
      this._timeItemLinks = timeItemLinks;
      this._link = link;
    }

    public TimeItemLinks TimeItemLinks
    {
      get { return this._timeItemLinks; }
    }

    /// <summary>
    /// The link element is freed first, so its draw canvas leaves the visual tree before the
    /// references are dropped.
    /// </summary>
    internal void CleanForFree()
    {
      if (this._til != null) this._til.CleanForFree();
      this._link = null;
      this._timeItemLinks = null;
    }

    internal void SetTimeItemLink(TimeItemLink timeItemLink)
    {
      this._til = timeItemLink;
    }

    protected override Size MeasureOverride(Size availableSize)
    {
      return base.MeasureOverride(availableSize);
    }

    /// <summary>
    /// Routing runs here, on the current layout's element positions. Without an owning Gantt the
    /// flag stays set, and the work is retried on a later arrange.
    /// </summary>
    protected override Size ArrangeOverride(System.Windows.Size arrangeSize)
    {
      if (this._isInvalid)
      {
        if (this.TimeItemLinks != null && this.TimeItemLinks.OwningGanttRef != null)
        {
          TryToUpdate(this.TimeItemLinks.OwningGanttRef);
        }
      }
      return base.ArrangeOverride(arrangeSize);
    }

    /// <summary>
    /// Nothing is computed here; InvalidateMeasure leads to a new layout pass whose ArrangeOverride
    /// does the lookup and redraw.
    /// </summary>
    internal void Update(bool isstart, object p, object p_2)
    {
      this._isInvalid = true;
      this.InvalidateMeasure();
    }

    internal void TimeItemMoved_Invalidate()
    {
      this._isInvalid = true;
      this.InvalidateMeasure();
    }

    /// <summary>
    /// Nothing happens until a TimeItemLink has registered and both identities are non-null. Until
    /// then _isInvalid stays true.
    /// </summary>
    void TryToUpdate(Gantt gantt)
    {
      if (this._til != null)
      {
        if (this._til.StopIdentity != null && this._til.StartIdentity != null)
        {
          TimeItem startti = null;
          TimeItem stopti = gantt.FindTimeItemFromKey(this._til.StopIdentity);

          // A cached item is reused only when its Identity is the same reference as the link's
          // identity; otherwise the key is looked up again through the Gantt.
          if (this._lastKnownStartti != null && this._lastKnownStartti.Identity == this._til.StartIdentity) startti = this._lastKnownStartti; else startti = gantt.FindTimeItemFromKey(this._til.StartIdentity);
          if (this._lastKnownStopti != null && this._lastKnownStopti.Identity == this._til.StopIdentity) stopti = this._lastKnownStopti; else stopti = gantt.FindTimeItemFromKey(this._til.StopIdentity);


          // The start end registers with LinkConnect(false, …) and the stop end with
          // LinkConnect(true, …). An old item that was already freed is not unconnected.
          if (startti != this._lastKnownStartti)
          {
            if (this._lastKnownStartti != null && !this._lastKnownStartti._iscleanedforfree) this._lastKnownStartti.LinkUnConnect(false, this);
            this._lastKnownStartti = startti;
            if (this._lastKnownStartti != null)
            {
              this._lastKnownStartti.LinkConnect(false, this);
            }
          }

          if (stopti != this._lastKnownStopti)
          {
            if (this._lastKnownStopti != null && !this._lastKnownStopti._iscleanedforfree) this._lastKnownStopti.LinkUnConnect(true, this);
            this._lastKnownStopti = stopti;
            if (this._lastKnownStopti != null) this._lastKnownStopti.LinkConnect(true, this);
          }

          // Drawing needs both ends resolved, neither freed and both visible. Otherwise the canvas
          // is emptied and the anchors reset to (0,0), and _isInvalid is cleared either way.
          if (startti != null && stopti != null && (!startti._iscleanedforfree) && (!stopti._iscleanedforfree) && MyExtensions.IsVisible(startti, this.TimeItemLinks.OwningGanttRef) && MyExtensions.IsVisible(stopti, this.TimeItemLinks.OwningGanttRef))
          {

            // DrawCanvas is attached to the link lazily. The parent check prevents a second Add,
            // which WPF rejects for an element that already has a visual parent.
            if (this._til != System.Windows.Media.VisualTreeHelper.GetParent(this._til.DrawCanvas))
            {
              this._til.Children.Add(this._til.DrawCanvas);
            }


            // Each item's top-left corner is taken in DrawCanvas coordinates and paired with its
            // Width and Height. The middle points are only starting values that GetLinkP1AndP2
            // replaces for the four style cases it handles.
            Point p_s_Tl_ = startti.TransformToVisual(this._til.DrawCanvas).Transform(new Point(0, 0));
            Rect startrect = new Rect(p_s_Tl_.X, p_s_Tl_.Y, startti.Width, startti.Height);

            Point p_e_Tl_ = stopti.TransformToVisual(this._til.DrawCanvas).Transform(new Point(0, 0));
            Rect stoprect = new Rect(p_e_Tl_.X, p_e_Tl_.Y, stopti.Width, stopti.Height);

            Point p_s_br_p = startti.TransformToVisual(this._til.DrawCanvas).Transform(startti.GetMiddlePoint());
            Point p_e_br_p = stopti.TransformToVisual(this._til.DrawCanvas).Transform(stopti.GetMiddlePoint());

            // The clip band begins past the DateScaler's far edge and follows the start item's
            // row. In schedule mode it spans the row's height and the Gantt's width; otherwise it
            // spans the row's width and the Gantt's height.
            if (gantt.ScheduleMode)
            {
              Point p_s_r_Tl_ = startti.GanttRow.TransformToVisual(this._til.DrawCanvas).Transform(new Point(0, 0));
              RectangleGeometry rgs = new RectangleGeometry();
              Point p_s_grid_Tl_ = this.TimeItemLinks.OwningGanttRef.DateScaler.TransformToVisual(this._til.DrawCanvas).Transform(new Point(0, 0));
              rgs.Rect = new Rect(p_s_grid_Tl_.X + this.TimeItemLinks.OwningGanttRef.DateScaler.ActualWidth, p_s_r_Tl_.Y, gantt.ActualWidth, startti.GanttRow.ActualHeight);
              this._til.DrawCanvas.Clip = rgs;
            }
            else
            {
              Point p_s_r_Tl_ = startti.GanttRow.TransformToVisual(this._til.DrawCanvas).Transform(new Point(0, 0));
              RectangleGeometry rgs = new RectangleGeometry();
              Point p_s_grid_Tl_ = this.TimeItemLinks.OwningGanttRef.DateScaler.TransformToVisual(this._til.DrawCanvas).Transform(new Point(0, 0));
              rgs.Rect = new Rect(p_s_r_Tl_.X, p_s_grid_Tl_.Y + this.TimeItemLinks.OwningGanttRef.DateScaler.ActualHeight, startti.GanttRow.ActualWidth, gantt.ActualHeight);
              this._til.DrawCanvas.Clip = rgs;
            }


            GetLinkP1AndP2(gantt, ref p_s_Tl_, ref startrect, ref p_e_Tl_, ref stoprect, ref p_s_br_p, ref p_e_br_p);
            // Points are compared exactly, so any sub-pixel move of either anchor clears the
            // canvas and rebuilds every shape.
            if (p_s_br_p != this._prevp1 || p_e_br_p != this._prevp2)
            {

              if (this._til != null) this._til.DrawCanvas.Children.Clear();

              DrawLink(gantt, this._til.DrawCanvas, p_s_br_p, p_e_br_p, startrect);
              this._prevp1 = p_s_br_p;
              this._prevp2 = p_e_br_p;
            }
            this._isInvalid = false;
          }
          else
          {
            if (this._til != null) this._til.DrawCanvas.Children.Clear();
            this._prevp1 = new Point();
            this._prevp2 = new Point();
            this._isInvalid = false;
          }
        }
      }
    }

    /// <summary>
    /// Only the two anchor refs are changed. A Start end takes the item's leading edge and a Stop
    /// end its trailing edge, centred on the other axis. Example in normal mode with StopToStart: a
    /// start item at (100,20) sized 50x10 and a stop item at (200,40) of the same size give
    /// p1=(150,25) and p2=(200,45). Schedule mode applies the same rule along Y, centring on X.
    /// </summary>
    private void GetLinkP1AndP2(Gantt gantt, ref Point p_s_Tl_, ref Rect startrect, ref Point p_e_Tl_, ref Rect stoprect,
      ref Point p_p1_, ref Point p_p2_)
    {
      if (gantt.ScheduleMode) //Vertical (Swapped)
      {
        switch (this._til.TimeItemLinkStyle)
        {
          case TimeItemLinkStyle.StartToStart:
          case TimeItemLinkStyle.StartToStop:
            p_p1_.Y = p_s_Tl_.Y;
            p_p1_.X = p_s_Tl_.X + (startrect.Width / 2);
            break;
          case TimeItemLinkStyle.StopToStart:
          case TimeItemLinkStyle.StopToStop:
            p_p1_.Y = (p_s_Tl_.Y + startrect.Height);
            p_p1_.X = p_s_Tl_.X + (startrect.Width / 2);
            break;
        }

        switch (this._til.TimeItemLinkStyle)
        {
          case TimeItemLinkStyle.StartToStop:
          case TimeItemLinkStyle.StopToStop:
            p_p2_.Y = (p_e_Tl_.Y + stoprect.Height);
            p_p2_.X = p_e_Tl_.X + (stoprect.Width / 2);
            break;
          case TimeItemLinkStyle.StartToStart:
          case TimeItemLinkStyle.StopToStart:
            p_p2_.Y = (p_e_Tl_.Y);
            p_p2_.X = p_e_Tl_.X + (stoprect.Width / 2);
            break;

        }
      }
      else
      {
        switch (this._til.TimeItemLinkStyle)
        {
          case TimeItemLinkStyle.StartToStart:
          case TimeItemLinkStyle.StartToStop:
            p_p1_.X = p_s_Tl_.X;
            p_p1_.Y = (p_s_Tl_.Y + (startrect.Height / 2));
            break;
          case TimeItemLinkStyle.StopToStart:
          case TimeItemLinkStyle.StopToStop:
            p_p1_.X = (p_s_Tl_.X + startrect.Width);
            p_p1_.Y = p_s_Tl_.Y + (startrect.Height / 2);
            break;
        }

        switch (this._til.TimeItemLinkStyle)
        {
          case TimeItemLinkStyle.StartToStop:
          case TimeItemLinkStyle.StopToStop:
            p_p2_.X = (p_e_Tl_.X + stoprect.Width);
            p_p2_.Y = (p_e_Tl_.Y + (stoprect.Height / 2));
            break;
          case TimeItemLinkStyle.StartToStart:
          case TimeItemLinkStyle.StopToStart:
            p_p2_.X = (p_e_Tl_.X);
            p_p2_.Y = (p_e_Tl_.Y + (stoprect.Height / 2));
            break;
        }
      }
    }

    /// <summary>
    /// In schedule mode the points and start rect swap X and Y, so one horizontal routing algorithm
    /// serves both orientations; the swap is undone when the point array is built.
    /// </summary>
    void DrawLink(Gantt gantt, Canvas canvas, Point sp, Point tp, Rect startDrawRect)
    {
      if (gantt.ScheduleMode)
      {
        sp = new Point(sp.Y, sp.X);
        tp = new Point(tp.Y,tp.X);
        startDrawRect = new Rect(startDrawRect.Y, startDrawRect.X, startDrawRect.Height, startDrawRect.Width);
      }
      double midFromY;
      double midToY;

      double horizontalPointLeft;
      double horizontalPointRight;

      double sourceY = sp.Y;
      double targetY = tp.Y;

      double sourceX = sp.X;
      double targetX = tp.X;

      bool sourceHorizRight;
      bool targetHorizRight;

      bool isStraightLine = sourceY == targetY;

      // Each end gets a stub 15 px out from its anchor: a Start end to the left, a Stop end to the
      // right. The HorizRight flags record a stub that lies left of its anchor.
      if (this._til.TimeItemLinkStyle == TimeItemLinkStyle.StartToStart || this._til.TimeItemLinkStyle == TimeItemLinkStyle.StartToStop)
      {
        horizontalPointLeft = sourceX - 15;
        sourceHorizRight = true;
      }
      else
      {
        horizontalPointLeft = sourceX + 15;
        sourceHorizRight = false;
      }

      if (this._til.TimeItemLinkStyle == TimeItemLinkStyle.StartToStart || this._til.TimeItemLinkStyle == TimeItemLinkStyle.StopToStart)
      {
        horizontalPointRight = targetX - 15;
        targetHorizRight = true;
      }
      else
      {
        horizontalPointRight = targetX + 15;
        targetHorizRight = false;
      }

      // If the source stub already lies on the way to the target stub, the route needs only one
      // vertical jog, so the source stub moves to the target stub's X. Example with StopToStart,
      // sourceX=150 and targetX=200: left=165 and right=185; since 150<165<185, left becomes 185
      // unless both Y values are equal.
      bool continueToRightPoint = true;
      if ((sourceX < horizontalPointLeft) && (horizontalPointLeft < horizontalPointRight))
      {
        continueToRightPoint = false;
      }
      else if ((sourceX > horizontalPointLeft) && (horizontalPointLeft > horizontalPointRight))
      {
        continueToRightPoint = false;
      }

      if (!continueToRightPoint)
      {
        if (!isStraightLine)
          horizontalPointLeft = horizontalPointRight;
      }

      // Checked only when the first test failed: a target stub lying between the source stub and
      // the target is pulled back to the source stub's X.
      if (continueToRightPoint)
      {
        if ((horizontalPointLeft < horizontalPointRight) && (horizontalPointRight < targetX))
        {
          continueToRightPoint = false;
        }
        else if ((horizontalPointLeft > horizontalPointRight) && (horizontalPointRight > targetX))
        {
          continueToRightPoint = false;
        }

        if (!continueToRightPoint)
        {
          if (!isStraightLine)
            horizontalPointRight = horizontalPointLeft;
        }
      }

      // a straight line may cross over boxes unless its exit and entry face each other,
      // so in that case it is routed below the source box

      if (isStraightLine)
      {
        // Example: a Stop source at X=150 and a Start target at X=200 on the same Y stay on
        // sourceY; other combinations run 3 px below the start box.
        if ((sourceX < targetX) && !sourceHorizRight && targetHorizRight || (sourceX > targetX) && sourceHorizRight && !targetHorizRight) // exit and entry face each other on straight line
          midFromY = sourceY;
        else
          midFromY = startDrawRect.Bottom + 3;
      }
      else
      {
        // Example: sourceY=25, targetY=45 and a start box bottom of 30 give midFromY = min(45, 33)
        // = 33.
        if (sourceY > targetY) // make midDrawY 3 pixels below source or above target
          midFromY = Math.Max(targetY, startDrawRect.Top - 3);
        else
          midFromY = Math.Min(targetY, startDrawRect.Bottom + 3);
      }

      // Both middle Y values are equal, so the third segment is always parallel to the stubs.
      midToY = midFromY;

      double arrowDirection;
      Point[] points;
      // Swapping X and Y back here returns the route to DrawCanvas coordinates for schedule mode.
      if (gantt.ScheduleMode)
      {
        points = new Point[]{
                              new Point(sourceY, sourceX),
								              new Point(sourceY, horizontalPointLeft),
								              new Point(midFromY, horizontalPointLeft),
								              new Point(midToY, horizontalPointRight),
								              new Point(targetY, horizontalPointRight),
								              new Point(targetY, targetX),
							};

      }
      else
      {
        points = new Point[]{
                              new Point(sourceX, sourceY),
								              new Point(horizontalPointLeft, sourceY),
								              new Point(horizontalPointLeft, midFromY),
								              new Point(horizontalPointRight, midToY),
								              new Point(horizontalPointRight, targetY),
								              new Point(targetX, targetY),
							};
      }

      // The arrow points right (1) when the target stub lies left of its anchor, and left (-1)
      // otherwise.
      arrowDirection = 1; // right
			if (!targetHorizRight)
				arrowDirection = -1; // left

      bool standardDraw = true;

      if (this._til.UserDraw)
      {
        this._til.HandleUserDraw(ref points, ref standardDraw, (int)arrowDirection);
      }
      // The five segments join consecutive route points, and the arrow tip sits on the last point.
      if (standardDraw)
      {
        DrawLine(canvas, points[0], points[1]);
        DrawLine(canvas, points[1], points[2]);
        DrawLine(canvas, points[2], points[3]);
        DrawLine(canvas, points[3], points[4]);
        DrawLine(canvas, points[4], points[5]);

        // Schedule mode draws a vertical arrow, because its route was swapped back to vertical
        // coordinates.
        if (gantt.ScheduleMode)
        {
          DrawArrow(canvas, (int)arrowDirection, false, points[5]);
        }
        else
        {
          DrawArrow(canvas, (int)arrowDirection, true, points[5]);
        }
      }
    }

    /// <summary>
    /// Draws a triangle whose tip is tp and whose base lies 3 px back along the arrow direction.
    /// Example: horizontal, arrowDir 1 and tp (200,45) give corners (197,42) and (197,48).
    /// </summary>
    private void DrawArrow(Canvas canvas,int arrowDir, bool horizontal, Point tp)
		{
			Polygon arrowPoly = new Polygon();

			if (horizontal)
			{
				arrowPoly.Points.Add(tp);
				arrowPoly.Points.Add(new Point(tp.X - (3 * arrowDir), tp.Y - 3));
				arrowPoly.Points.Add(new Point(tp.X - (3 * arrowDir), tp.Y + 3));
			}
			else
			{
				arrowPoly.Points.Add(tp);
				arrowPoly.Points.Add(new Point(tp.X - 3, tp.Y - (3 * arrowDir)));
				arrowPoly.Points.Add(new Point(tp.X + 3, tp.Y - (3 * arrowDir)));
			}

			arrowPoly.Fill = this._til.LinkStroke;
			canvas.Children.Add(arrowPoly);
		}

    /// <summary>
    /// Each segment is a separate Line shape, so a redraw clears and re-adds every shape.
    /// </summary>
    private void DrawLine(Canvas canvas, Point p1, Point p2){

      Line linkLine = new Line();
			linkLine.X1 = p1.X;
			linkLine.Y1 = p1.Y;
			linkLine.X2 = p2.X;
			linkLine.Y2 = p2.Y;
			linkLine.Stroke = this._til.LinkStroke;
			linkLine.StrokeThickness = this._til.LinkStrokeThickness;
			canvas.Children.Add(linkLine);

    }
  }
}
