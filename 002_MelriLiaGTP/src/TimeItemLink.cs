/*
 * Defines a canvas element that names the start and stop time items of one link by identity and
 * holds its stroke, style and user-draw settings. It also owns a separate DrawCanvas that receives
 * the drawn segments. When either identity changes, the element finds its visual parent as a
 * TimeItemLinkItem, registers itself there and marks that item for recomputation, so routing and
 * drawing happen in the item's arrange pass rather than here. Subscribers to OnUserDraw may
 * replace the computed route points or suppress the standard drawing. CleanForFree detaches the
 * element and its draw canvas when the container is released.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Runtime.CompilerServices;

namespace MelriLia.GTP
{
  public class TimeItemLink : Canvas
  {
    /// <summary>
    /// Stroke defaults of 1.0 and black are read by TimeItemLinkItem each time it draws a segment
    /// or arrow, so a change shows only on the next redraw.
    /// </summary>
    double _linkStrokeThickness = 1.0;
    Brush _linkStroke = new SolidColorBrush(Colors.Black);
    TimeItemLinkItem _li = null;

    EventHandler<LinkUserDrawEventArgs> _onUserDraw;
    /// <summary>
    /// Set only by CleanForFree; once set, EnsureTimeItemLinkItemConnection stops looking up a
    /// parent, so a freed link never attaches to an item again.
    /// </summary>
    internal bool _iscleanedforfree = false;

    /// <summary>
    /// A null on either identity makes TimeItemLinkItem.TryToUpdate return without touching the
    /// current drawing.
    /// </summary>
    public static DependencyProperty StartIdentityProperty = DependencyProperty.Register("StartIdentity", typeof(object), typeof(TimeItemLink), new PropertyMetadata(new PropertyChangedCallback(StartIdentityChanged)));
    public static DependencyProperty StopIdentityProperty = DependencyProperty.Register("StopIdentity", typeof(object), typeof(TimeItemLink), new PropertyMetadata(new PropertyChangedCallback(StopIdentityChanged)));

    Canvas _drawCanvas = new Canvas();

    public TimeItemLink()
      : base()
    {

    }

    public object StartIdentity
    {
      get { return (object)GetValue(StartIdentityProperty); }
      set { SetValue(StartIdentityProperty, value); }
    }

    public object StopIdentity
    {
      get { return (object)GetValue(StopIdentityProperty); }
      set { SetValue(StopIdentityProperty, value); }
    }

    TimeItemLinkStyle _TimeItemLinkStyle;

    public TimeItemLinkStyle TimeItemLinkStyle
    {
      get { return _TimeItemLinkStyle; }
      set { _TimeItemLinkStyle = value; }
    }

    public double LinkStrokeThickness
    {
      get { return _linkStrokeThickness; }
      set { _linkStrokeThickness = value; }
    }

    public Brush LinkStroke
    {
      get { return _linkStroke; }
      set { _linkStroke = value; }
    }

    /// <summary>
    /// The connection is made before Update because Update forwards only when the parent item is
    /// known. If the identity is set before the element is a visual child of a TimeItemLinkItem,
    /// the parent lookup returns null and nothing is recomputed until a later change.
    /// </summary>
    private static void StartIdentityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as TimeItemLink).EnsureTimeItemLinkItemConnection();
      (d as TimeItemLink).Update(true, e.OldValue, e.NewValue);
    }

    private static void StopIdentityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as TimeItemLink).EnsureTimeItemLinkItemConnection();
      (d as TimeItemLink).Update(false, e.OldValue, e.NewValue);
    }

    private void Update(bool isstart, object oldval,object newval)
    {
      if (this.TimeItemLinkItem != null)
      {
        TimeItemLinkItem.Update(isstart, oldval,newval);
      }
    }

    public TimeItemLinkItem TimeItemLinkItem
    {
      get { return _li; }
    }

    /// <summary>
    /// The lookup runs lazily and only while no item is known and the link is not freed. A null
    /// parent leaves _li null, so the next identity change tries again.
    /// </summary>
    private void EnsureTimeItemLinkItemConnection()
    {
      if (this._li == null && !_iscleanedforfree)
      {
        _li = VisualTreeHelper.GetParent(this) as TimeItemLinkItem;
        if (_li != null) _li.SetTimeItemLink(this);
      }
    }

    public Canvas DrawCanvas
    {
      get { return _drawCanvas; }
    }

    private bool usredraw = false;

    public bool UserDraw
    {
      get { return this.usredraw; }
      set { this.usredraw = value; }
    }

    /// <summary>
    /// Removing DrawCanvas from its panel takes every drawn segment off screen together.
    /// </summary>
    internal void CleanForFree()
    {
      this._iscleanedforfree = true;
      this._li = null;
      if (this._drawCanvas.Parent is Panel) (this._drawCanvas.Parent as Panel).Children.Remove(this._drawCanvas);
    }

    /// <summary>
    /// Both accessors are synchronized on the instance, so concurrent subscribe and unsubscribe
    /// calls cannot lose a handler.
    /// </summary>
    public event EventHandler<LinkUserDrawEventArgs> OnUserDraw
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { this._onUserDraw = this._onUserDraw + value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { this._onUserDraw = this._onUserDraw - value; }
    }


    /// <summary>
    /// All handlers share one args object, so the values left after the last handler runs decide
    /// whether standard drawing continues and which points it uses. With no subscribers, both ref
    /// arguments come back unchanged and the standard six-point drawing proceeds.
    /// </summary>
    internal void HandleUserDraw(ref Point[] points, ref bool continueStandardDraw, int arrowDir)
    {
      if (this._onUserDraw != null)
      {
        LinkUserDrawEventArgs args = new LinkUserDrawEventArgs() { Points = points, ArrowDir = arrowDir }; ;
        args.TimeItemLink = this;
        this._onUserDraw(this, args);
        continueStandardDraw = args.ContinueStandardDraw;
        points = args.Points;
      }

    }
  }

  /// <summary>
  /// Points arrives as the six-point route from DrawLink, and ArrowDir is 1 or -1. If
  /// ContinueStandardDraw stays true, the standard drawing indexes points 0 to 5, so a replacement
  /// array then needs at least six entries.
  /// </summary>
  public class LinkUserDrawEventArgs : EventArgs
  {
    public TimeItemLink TimeItemLink;
    public Point[] Points;
    public int ArrowDir;
    public bool ContinueStandardDraw = true;
  }

  public class NotifyTimeItem : EventArgs
  {
    public TimeItem TimeItem;
  }

}
