/*
 * Turns a ListBox into one Gantt row: items are laid out on a GanttRowCanvas, and each
 * GanttRowItem container is recorded in InternalIndexOfContent while it is prepared and removed
 * when it is cleared. The row finds its nearest Gantt ancestor on Loaded and again whenever
 * OwningGanttRef is read after its visual parent has changed, registering or unregistering itself
 * with that Gantt, and it forwards selection changes to it. Time items call HandleMouseDown,
 * HandleMouseMove and HandleMouseUp in that order, which share a MoveState and a down point: down
 * chooses the state and captures, move previews offsets, and up applies them and resets. Date
 * scaler notifications set a flag, so the next measure pass invalidates every indexed item.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Specialized;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;


 
  
    
     namespace MelriLia.GTP
     { 
      
 public class GanttRow : ListBox
 {
  /// <summary>
  /// Starts true, so the first measure pass invalidates the items; InvalidateTimeItems and a
  /// visibility change seen in ArrangeOverride set it again.
  /// </summary>
  bool _invalidTimeItems = true;

  public GanttRow()
  {
   // Must exist before any container is prepared, because PrepareContainerForItemOverride adds to
   // it.
   _internalindexofcontent = new ObservableCollection<GanttRowItem>();

   this.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;

   // The handler at GanttRow_SL_SelectionChanged passes each selection change on to the owning
   // Gantt, if one was found.
   this.SelectionChanged += new SelectionChangedEventHandler(GanttRow_SL_SelectionChanged);
   
   // The l prefix names the MelriLia.GTP.WPF assembly, so the parse depends on that assembly name.
   // It runs once per row.
   System.Windows.Controls.ItemsPanelTemplate cc = System.Windows.Markup.XamlReader.Parse("<ItemsPanelTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:l='clr-namespace:MelriLia.GTP;assembly=MelriLia.GTP.WPF'><l:GanttRowCanvas /></ItemsPanelTemplate>") as System.Windows.Controls.ItemsPanelTemplate;

   // Each container is drawn as a transparent Grid around its content with a margin of 2 on every
   // side, and the IsSelected trigger swaps the Grid background for the given color; like the
   // panel template, the parse names the MelriLia.GTP.WPF assembly.
   this.ItemContainerStyle = System.Windows.Markup.XamlReader.Parse("<Style xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:l='clr-namespace:MelriLia.GTP;assembly=MelriLia.GTP.WPF' TargetType='l:GanttRowItem'><Setter Property='SnapsToDevicePixels' Value='true'/><Setter Property='OverridesDefaultStyle' Value='true'/><Setter Property='Template'><Setter.Value>     <ControlTemplate  TargetType='l:GanttRowItem'>       <Grid         Name='Border'         Background='Transparent'>         <ContentPresenter Margin='2,2,2,2'/>       </Grid>       <ControlTemplate.Triggers>         <Trigger Property='IsSelected' Value='true'>           <Setter TargetName='Border'                   Property='Background' Value='#CCCC'/>         </Trigger>       </ControlTemplate.Triggers>     </ControlTemplate>   </Setter.Value>  </Setter></Style>") as System.Windows.Style;

   // Canvases created from this template have no row reference until
   // IterateChildrenToFindGanttRowCanvas or PrepareContainerForItemOverride sets _ganttRow.
   this.ItemsPanel = cc;
   // Layer that a dragged item's content is moved into; MoveToMoveCanvas adds it to GetSuperParent
   // only on first use.
   _unclipedcanvasformove = new Canvas();
   
   this.Loaded += new RoutedEventHandler(GanttRow_Loaded);

  }

  /// <summary>
  /// Resolves the owning Gantt first, then links the panel canvas to this row so its mouse events
  /// reach the Channeled methods; if the template is not applied yet, the search finds no canvas
  /// and returns false.
  /// </summary>
  protected virtual void GanttRow_Loaded(object sender, RoutedEventArgs e)
  {
   CheckForOwningGanttRef();
   IterateChildrenToFindGanttRowCanvas(this);
     
  }


#region MouseEvent
  /// <summary>
  /// Raised through the Channeled methods below with the row as sender, for mouse input that
  /// reaches the row's GanttRowCanvas.
  /// </summary>
  public event MouseEventHandler MouseEnterGanttRowBackground;
  public event MouseEventHandler MouseLeaveGanttRowBackground;
  public event MouseButtonEventHandler MouseLeftButtonDownGanttRowBackground;
  public event MouseButtonEventHandler MouseLeftButtonUpGanttRowBackground;
  public event MouseEventHandler MouseMoveGanttRowBackground;
 
  internal void ChanneledMouseLeftButtonDown(MouseButtonEventArgs e)
  {
   if(MouseLeftButtonDownGanttRowBackground!=null)MouseLeftButtonDownGanttRowBackground(this, e);
  }

  internal void ChanneledMouseLeftButtonUp(MouseButtonEventArgs e)
  {
   if(MouseLeftButtonUpGanttRowBackground!=null)MouseLeftButtonUpGanttRowBackground(this, e);
  }

  internal void ChanneledMouseEnter(MouseEventArgs e)
  {
    if(MouseEnterGanttRowBackground!=null)MouseEnterGanttRowBackground(this, e);
  }
  internal void ChanneledMouseLeave(MouseEventArgs e)
  {
   if(MouseLeaveGanttRowBackground!=null)MouseLeaveGanttRowBackground(this, e);
  }
  internal void ChanneledMouseMove(MouseEventArgs e)
  {
   if(MouseMoveGanttRowBackground!=null)MouseMoveGanttRowBackground(this, e);
  }
 #endregion


  /// <summary>
  /// Depth-first search below dp that stops at the first GanttRowCanvas, sets its back reference
  /// and returns true, so each level of the recursion stops as well; it returns false when no
  /// canvas exists.
  /// </summary>
  private bool IterateChildrenToFindGanttRowCanvas(DependencyObject dp)
  {
   int childcount = VisualTreeHelper.GetChildrenCount(dp);
   for(int i = 0; i < childcount; i++)
   {
    DependencyObject child = VisualTreeHelper.GetChild(dp, i);
    if(child is GanttRowCanvas)
    {
     (child as GanttRowCanvas)._ganttRow = this;
     return true;
    }
    if(IterateChildrenToFindGanttRowCanvas(child))return true;
   }
   return false;
  }

  /// <summary>
  /// Passes the real event arguments on, whereas GanttRowCanvas calls the same Gantt method with
  /// null arguments.
  /// </summary>
  protected virtual void GanttRow_SL_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
  {

   if(OwningGanttRef!=null)OwningGanttRef.SelectionChanged(this, e);

  }
  

  /// <summary>
  /// Returns null when no Gantt ancestor is known; EffectiveDateScaler falls back to this value.
  /// </summary>
  public DateScaler GanttDateScaler
  {
   get 
   {
    Gantt gg = this.OwningGanttRef;
    if(gg!=null)return gg.DateScaler;
    
    return null;
   }
  }

  private Gantt _owningGanttRef;
  /// <summary>
  /// Every read re-checks the visual parent, so moving the row in the tree updates its Gantt
  /// registration lazily.
  /// </summary>
  public Gantt OwningGanttRef
  {
   get 
   {
    CheckForOwningGanttRef();
    return _owningGanttRef;
   }
   
  }


  private ContentControl _owningContentControl;
  public ContentControl OwningContentControl
  {
   get 
   {
    CheckForOwningGanttRef();
    return _owningContentControl;
   }

  }
  

  DependencyObject _lastseenparent = null;
  /// <summary>
  /// Walks the ancestors again only when the direct visual parent differs from the last one seen. A
  /// null parent is recorded but not walked, so a detached row keeps its old Gantt reference until
  /// it gets a non-null parent.
  /// </summary>
  private void CheckForOwningGanttRef()
  {
   DependencyObject currentparent = VisualTreeHelper.GetParent(this);
   if(currentparent!=_lastseenparent)
   {
    _lastseenparent=currentparent;
    if(_lastseenparent!=null)
    {
     InitAncestorGanttRef();
    }
   }
  }


  /// <summary>
  /// Walks up to the nearest Gantt and records the first ContentControl met on the way.
  /// Registration changes only when the Gantt differs: a row moved from Gantt A to Gantt B calls
  /// A.UnRegisterGanttRow, then B.RegisterGanttRow, while finding A again does nothing.
  /// </summary>
  internal void InitAncestorGanttRef()
  {
   // The previous owner is kept so a change can be detected and the old Gantt unregistered.
   Gantt savegg = _owningGanttRef;
   _owningGanttRef = null;
   _owningContentControl = null;
   for(DependencyObject visparent = VisualTreeHelper.GetParent(this); visparent!=null; visparent = VisualTreeHelper.GetParent(visparent))
   {
    if(visparent is Gantt)
    {
     _owningGanttRef = visparent as Gantt;
     if(_owningGanttRef!=savegg) 
     {
      if(savegg!=null)savegg.UnRegisterGanttRow(this);
      _owningGanttRef.RegisterGanttRow(this);
     }
     return;
    }
    if(visparent is ContentControl && _owningContentControl==null)_owningContentControl = visparent as ContentControl;
   }
   // No Gantt was found above the row. The old owner is restored first, so the selection change
   // and container clean-up raised by CleanForFree still reach it through OwningGanttRef; after
   // that the row unregisters and both references are cleared.
   if(savegg!=null)
   {
    _owningGanttRef = savegg;
    CleanForFree();
    savegg.UnRegisterGanttRow(this);
    _owningGanttRef=null;
    _owningContentControl=null;
   }
   
  }

  /// <summary>
  /// Clearing ItemsSource makes the ListBox drop its containers, so ClearContainerForItemOverride
  /// runs for each of them.
  /// </summary>
  private void CleanForFree()
  {
   this.SelectedItem = null;
   this.ItemsSource = null;
  }

  private DateScaler  _dateScalerDirectlyAssigned;
  /// <summary>
  /// The setter moves the OnTimeItemPositionsOutOfDate subscription from the old scaler to the new
  /// one; assigning null only unsubscribes.
  /// </summary>
  public DateScaler DateScaler
  {
   get{return _dateScalerDirectlyAssigned;}
   set
   {
    if(_dateScalerDirectlyAssigned!=null)_dateScalerDirectlyAssigned.OnTimeItemPositionsOutOfDate-= _dateScaler_OnTimeItemPositionsOutOfDate;
    _dateScalerDirectlyAssigned = value;
    if(_dateScalerDirectlyAssigned!=null)_dateScalerDirectlyAssigned.OnTimeItemPositionsOutOfDate+= _dateScaler_OnTimeItemPositionsOutOfDate;
   }
  }

  /// <summary>
  /// A directly assigned scaler wins; otherwise the owning Gantt's scaler is used, and the result
  /// is null when neither exists.
  /// </summary>
  public DateScaler EffectiveDateScaler
  {
   get
   {
    if(_dateScalerDirectlyAssigned==null)
    {
     return GanttDateScaler;
    } 

     return _dateScalerDirectlyAssigned;
    }
   
  }

  /// <summary>
  /// Defers the work to the next measure pass, so several calls before layout cost a single pass.
  /// </summary>
  internal void InvalidateTimeItems()
  {
   _invalidTimeItems = true;
   this.InvalidateMeasure();
  }
  
  
  /// <summary>
  /// The items are invalidated before the base measure, so that measure pass measures them again.
  /// </summary>
  protected override Size MeasureOverride(Size availableSize)
  {
   
   if(_invalidTimeItems)
   {
    InvalidateAllTI(this);
    _invalidTimeItems = false;
   }

   return base.MeasureOverride(availableSize);
   
  }

  /// <summary>
  /// On each arrange, visibility inside the owning Gantt is checked. A change in either direction
  /// only sets the flag, with no new measure requested, so it takes effect on the next measure
  /// pass; the row is then realigned to its scaler.
  /// </summary>
  protected override Size ArrangeOverride(Size finalSize)
  {
   if(OwningGanttRef!=null)
   {
    bool v = MyExtensions.IsVisible(this, OwningGanttRef);
 
    if(v!=_isvis)_invalidTimeItems = true; 
    _isvis = v;
    UpdatePosition();
   }
 
   return base.ArrangeOverride(finalSize);
  }
   

    protected virtual void _dateScaler_OnTimeItemPositionsOutOfDate(object sender, System.EventArgs e)
    {
     InvalidateTimeItems();    
    }

    /// <summary>
    /// When true, each arrange calls UpdatePosition to align the row with the effective date
    /// scaler; the backing field defaults to false.
    /// </summary>
    public bool FollowDateScalerPosition
    {
    	get { return _followdatescalerposition; }
    	set { _followdatescalerposition = value; }
    }



  bool _followdatescalerposition;

  bool _isvis;

  /// <summary>
  /// Offsets the row by the scaler's origin in the parent's coordinates, replacing RenderTransform
  /// each time. For example, with the scaler origin at (120, 40) relative to the parent, horizontal
  /// mode sets X = 120 and copies the scaler's width, while schedule mode sets Y = 40 and copies
  /// its height.
  /// </summary>
  protected virtual void UpdatePosition()
  {
   if(FollowDateScalerPosition && OwningGanttRef!=null && EffectiveDateScaler!=null)
   {
    DependencyObject visuparent = VisualTreeHelper.GetParent(this);
    
    if(visuparent is UIElement)
    {
      GeneralTransform trans = this.EffectiveDateScaler.TransformToVisual((UIElement)(visuparent as UIElement));
      Point p = trans.Transform(new Point(0,0));
    
      if(EffectiveDateScaler.ScheduleMode)
      {
       TranslateTransform t =new TranslateTransform();
       t.Y = p.Y;
       this.RenderTransform = t;
       this.Height = EffectiveDateScaler.ActualHeight;
      } else
      {
      TranslateTransform t =new TranslateTransform();
       t.X = p.X;
       this.RenderTransform = t;
       this.Width = EffectiveDateScaler.ActualWidth;
      }
     }
   }
  }

    void _lastpassParentsParent_LayoutUpdated(object sender, EventArgs e)
    {
     UpdatePosition();
    }

  

  /// <summary>
  /// Works on the containers held in InternalIndexOfContent rather than on the visual children.
  /// </summary>
  protected virtual void InvalidateAllTI(UIElement x)
  {
      foreach(GanttRowItem item in _internalindexofcontent)
      {
       item.InvalidateMeasure();
      }
  }

  ObservableCollection<GanttRowItem> _internalindexofcontent;
  /// <summary>
  /// The setter replaces the whole index; containers are then added to and removed from whichever
  /// collection is current.
  /// </summary>
  public ObservableCollection<GanttRowItem> InternalIndexOfContent
  {
   get{return _internalindexofcontent;}
   set{_internalindexofcontent=value;}
  }

  /// <summary>
  /// Panel that holds the containers, taken from the first prepared container; MoveToMoveCanvas
  /// uses it as the origin that the move canvas is aligned to.
  /// </summary>
  Panel _normalParent;
  /// <summary>
  /// Base preparation runs first, then the container is bound to this row and item and indexed. The
  /// first time through, the parent panel is cached and linked to this row, so a canvas created
  /// after Loaded still gets its back reference.
  /// </summary>
  protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
  {
   base.PrepareContainerForItemOverride (element, item);
   (element as GanttRowItem).Init(this, item);
   _internalindexofcontent.Add(element as GanttRowItem);
   if(_normalParent==null)
   {
    _normalParent = VisualTreeHelper.GetParent(element) as Panel;
    if(_normalParent is GanttRowCanvas)(_normalParent as GanttRowCanvas)._ganttRow = this;
   }

  }

    protected override DependencyObject GetContainerForItemOverride()
    {
        return new GanttRowItem();
    }

    /// <summary>
    /// The Gantt is told before the container cleans itself, while its TimeItem is still reachable;
    /// the container leaves the index only after the base clear.
    /// </summary>
    protected override void ClearContainerForItemOverride(DependencyObject element, object item)
    {
        if(OwningGanttRef!=null)OwningGanttRef.TimeItemAboutToBeCleanedForFree((element as GanttRowItem).TimeItem);
     (element as GanttRowItem).CleanForFree();
     base.ClearContainerForItemOverride(element, item);
     _internalindexofcontent.Remove(element as GanttRowItem);
    }

    /// <summary>
    /// Items that are already GanttRowItem serve as their own containers; any other item gets a new
    /// one from GetContainerForItemOverride.
    /// </summary>
    protected override bool IsItemItsOwnContainerOverride(object item)
    {
        return item is GanttRowItem;
    }

    protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
    {
        base.OnItemsChanged(e);
     }
   /// <summary>
   /// State of the current drag gesture, shared by the three mouse handlers; HandleMouseUp resets
   /// it to none.
   /// </summary>
   MoveState _movestate= MoveState.none;
   public MoveState MoveState
   {
    get{return _movestate;}
   }


 
 
   /// <summary>
   /// Pointer position in row coordinates at mouse down; later offsets are measured from it as
   /// totals, not step by step.
   /// </summary>
   Point _downpoint;

   /// <summary>
   /// Multi-select is updated only when no drag is active. Move is chosen when allowed, then a west
   /// or east resize area overrides it, west first. A resize is chosen even when AllowMove is
   /// false. The mouse is captured only when some state was set. The event is then handled, so the
   /// row's list box neither changes the selection nor takes the capture.
   /// </summary>
   public virtual void HandleMouseDown(TimeItem timeItem, MouseButtonEventArgs e)
   {
    if(_movestate == MoveState.none)
    {
     if(OwningGanttRef!=null)OwningGanttRef.UpdateMultiSelect(timeItem);
    }
    _downpoint = e.GetPosition(this);
   if(timeItem.AllowMove)_movestate = MoveState.move;
   // Resize areas are tested in the time item's own coordinates, while _downpoint is in row
   // coordinates.
   Point localpoint = e.GetPosition(timeItem);

   if(timeItem.PointInResizeWArea(localpoint)){_movestate = MoveState.resizew;}
   else if (timeItem.PointInResizeEArea(localpoint)){_movestate = MoveState.resizee;}
    if(_movestate!=MoveState.none) timeItem.CaptureMouse();
    e.Handled = true;
   }

   /// <summary>
   /// The offset is the total since mouse down: a press at x = 50 and moves to 70 and then 80 pass
   /// (20,0) and then (30,0). Move shifts both start and stop, an east resize shifts only stop and
   /// a west resize only start; a zero offset skips the update. The cursor is updated on every
   /// move, dragging or not.
   /// </summary>
   public virtual void HandleMouseMove(TimeItem timeItem, MouseEventArgs e)
   {
    if(_movestate != MoveState.none)

    {
   Point p = e.GetPosition(this);
   
    Point delta = new Point(p.X - _downpoint.X,   p.Y - _downpoint.Y);
   
   if(delta.X!=0||delta.Y!=0)
    {
     if(_movestate == MoveState.move) 
     { 
      // With an owning Gantt, the move also applies to the other selected items.
      if(OwningGanttRef!=null)  OwningGanttRef.UpdatePositionOnThisAndSelected(timeItem,delta, delta);
      else timeItem.UpdatePosition(delta, delta);
     }
     if(_movestate == MoveState.resizee)timeItem.UpdatePosition(new Point(0,0), delta);
     if(_movestate == MoveState.resizew)timeItem.UpdatePosition(delta, new Point(0,0));
     if(_movestate!=MoveState.none)timeItem.CaptureMouse();
     
    }

   } 
   HandleCursor(timeItem, e.GetPosition(timeItem));

   }

   /// <summary>
   /// Arrow outside the item's active area. Inside it, a resize cursor shows over a resize area
   /// unless FixedWidthUse is set, and Hand shows elsewhere; the cursor is set on the time item,
   /// not on the row.
   /// </summary>
   protected virtual void HandleCursor(TimeItem timeItem, Point p)
   {

    Cursor cursor = Cursors.Arrow;
     if(timeItem!=null)
     {
      if(timeItem.IsPointOverActiveArea(p))
      {
     
       if(!timeItem.FixedWidthUse && (timeItem.PointInResizeWArea(p)|| timeItem.PointInResizeEArea(p)))
       {
        cursor=Cursors.SizeWE;
        // In schedule mode the time axis is vertical, so resizing uses the north-south cursor.
        if(EffectiveDateScaler.ScheduleMode)cursor=Cursors.SizeNS;
       }else cursor = Cursors.Hand;
      }
      timeItem.Cursor = cursor;
     }

      
   }

   /// <summary>
   /// Applies the total offset from _downpoint once: a move goes through the Gantt, which covers
   /// the selection, or through the item alone; an east resize changes stop and a west resize
   /// changes start. The state is reset and capture released even when nothing moved.
   /// </summary>
   public virtual void HandleMouseUp(TimeItem timeItem, MouseButtonEventArgs e)
   {
    if(_movestate!=MoveState.none)
    {
   
   Point p = e.GetPosition(this);
    Point delta = new Point(p.X - _downpoint.X,   p.Y - _downpoint.Y);
     
   if(delta.X!=0||delta.Y!=0)
    {
     if(_movestate == MoveState.move) 
     { 
      if(OwningGanttRef!=null) OwningGanttRef.ApplyStartAndStopChange(delta);
      else timeItem.ApplyStartAndStopChange(this, delta);
     }
     else if(_movestate == MoveState.resizee)
     {
      timeItem.ApplyStopChange(delta);
      
     }
     else if(_movestate == MoveState.resizew)
     {
      timeItem.ApplyStartChange(delta);

     }
    }
   } 
    _movestate = MoveState.none;
    timeItem.ReleaseMouseCapture();
  }

    
   /// <summary>
   /// Linear search that compares each container's Item by reference; returns null when no
   /// container matches.
   /// </summary>
   public virtual GanttRowItem  GetGanttRowItemFromObject(object o)
   {
    foreach(GanttRowItem g in _internalindexofcontent)
    {
     if(g.Item==o)return g;
    }
    return null;
   }

   /// <summary>
   /// Returns the owning Gantt if there is one, else the nearest Grid ancestor, else null.
   /// </summary>
   protected Panel GetSuperParent()
   {
    if(OwningGanttRef!=null)
    {
     return OwningGanttRef;
    } else
    {
     for(DependencyObject visparent = VisualTreeHelper.GetParent(this); visparent!=null; visparent = VisualTreeHelper.GetParent(visparent))
     {
      if(visparent is Grid)return visparent as Panel;
     }
     return null;
   
    }
 
 }

   Canvas _unclipedcanvasformove;

   /// <summary>
   /// Does nothing if the content is already on the move canvas. Otherwise it attaches the canvas
   /// on first use with z-index 1000, offsets it by the normal parent's origin so the content keeps
   /// its on-screen position, and hands the content to it. This needs _normalParent, set once a
   /// container has been prepared.
   /// </summary>
   public virtual void MoveToMoveCanvas(GanttRowItem GanttRowItem)
   {
    
   ContentPresenter cp = GanttRowItem.TimeItem.ContentPresenter;
    Panel parentpanel = VisualTreeHelper.GetParent(cp) as Panel  ;

    if(parentpanel!=_unclipedcanvasformove)
    {
     if(VisualTreeHelper.GetParent(_unclipedcanvasformove)==null)GetSuperParent().Children.Add(_unclipedcanvasformove);
    Panel.SetZIndex(_unclipedcanvasformove, 1000);
   
    TranslateTransform tt = new TranslateTransform();

    // Cleared before measuring, because TransformToVisual into the canvas would otherwise include
    // the offset from the previous drag.
    _unclipedcanvasformove.RenderTransform=null;
    {
     GeneralTransform gtr = _normalParent.TransformToVisual(_unclipedcanvasformove);
    TranslateTransform gtr2 = new TranslateTransform();
    Point p = gtr.Transform(new Point(0,0));
    gtr2.X = p.X;
    gtr2.Y = p.Y;
    _unclipedcanvasformove.RenderTransform = gtr2;
    }

    

    GanttRowItem.TimeItem.SetToMoveCanvas(_unclipedcanvasformove); 
    }
   }
   
   /// <summary>
   /// Reverse of MoveToMoveCanvas, applied only while the content sits on the move canvas: the
   /// position is refreshed, the canvas offset cleared, then the content is handed back.
   /// </summary>
   public virtual void MoveBackToNormalParent(GanttRowItem GanttRowItem_SL)
   {
    ContentPresenter cp = GanttRowItem_SL.TimeItem.ContentPresenter;
    Panel parentpanel = VisualTreeHelper.GetParent(cp) as Panel  ;
    if(parentpanel==_unclipedcanvasformove)
    {
    GanttRowItem_SL.TimeItem.UpdatePosition();
    _unclipedcanvasformove.RenderTransform=null;
    GanttRowItem_SL.TimeItem.SetToNormalCanvas(_unclipedcanvasformove); 
    }
   }
 
   /// <summary>
   /// Bounds are inclusive, in the row's own coordinates: with a width of 200, x = 200 is inside
   /// and x = 200.5 is not.
   /// </summary>
   public virtual bool IsPointInside(Point p)
   {
    if(p.X>=0&&p.Y>=0&&p.X<=this.ActualWidth&&p.Y<=this.ActualHeight)return true;
    return false;
   }
   

        /// <summary>
        /// Raised by UserDrawTimeItem with the time item wrapped in NotifyTimeItem.
        /// </summary>
        public event EventHandler<NotifyTimeItem> OnUserDrawTimeItem;

        public virtual void UserDrawTimeItem(TimeItem timeItem)
        {
         if(OnUserDrawTimeItem!=null)OnUserDrawTimeItem(this, new NotifyTimeItem() { TimeItem = timeItem });
        }
   
 }

}
