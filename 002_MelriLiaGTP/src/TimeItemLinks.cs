/*
 * Provides the ItemsControl that hosts a Gantt's links, wrapping each item in a TimeItemLinkItem
 * placed on a TimeItemLinkCanvas. Containers are initialised and added to an internal list when
 * prepared, and freed and removed when cleared. That list lets InvalidateLinks mark every link for
 * rerouting on the next measure pass, and lets a container be found from its link object.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MelriLia.GTP
{
  public class TimeItemLinks : ItemsControl
  {
    /// <summary>
    /// While this is null, TimeItemLinkItem.ArrangeOverride skips routing and its links stay
    /// invalid.
    /// </summary>
    internal Gantt _owningGanttRef = null;
    /// <summary>
    /// Holds the live containers in the order they were prepared.
    /// </summary>
    List<TimeItemLinkItem> _internalindexofcontent = null;

    /// <summary>
    /// Starts true so the first measure marks every prepared link.
    /// </summary>
    bool _invalidLinks = true;

    internal TimeItemLinks()
    {
      this._internalindexofcontent = new List<TimeItemLinkItem>();
      // The panel type is resolved from the assembly named in the XAML string, so construction
      // depends on that assembly name matching.
      ItemsPanelTemplate template = System.Windows.Markup.XamlReader.Parse(@"<ItemsPanelTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:l='clr-namespace:MelriLia.GTP;assembly=MelriLia.GTP.WPF'><l:TimeItemLinkCanvas /></ItemsPanelTemplate>") as ItemsPanelTemplate;
      // Set the ItemsPanelTemplate for the ItemsControl.
      ItemsPanel = template;
    }


    public Gantt OwningGanttRef
    {
      get{ return _owningGanttRef; }
    }

    /// <summary>
    /// Only flags the change; the work happens in the next MeasureOverride.
    /// </summary>
    internal void InvalidateLinks()
    {
      _invalidLinks = true;
      InvalidateMeasure();
    }

    /// <summary>
    /// Every link item is marked before the children are measured, so each one reroutes in its own
    /// arrange pass. The flag is then cleared so later measures skip this step.
    /// </summary>
    protected override Size MeasureOverride(Size finalSize)
    {
      if (_invalidLinks)
      {
        InvalidateAllLinks(this);
        _invalidLinks = false;
      }

      return base.MeasureOverride(finalSize);
    }

    void _dateScaler_OnTimeItemPositionsOutOfDate(object sender, EventArgs e)
    {
      InvalidateLinks();
    }

    void InvalidateAllLinks(UIElement x)
    {

      foreach (TimeItemLinkItem i in this._internalindexofcontent)
      {
        i.TimeItemMoved_Invalidate();
      }
    }

    // This override ensures that the appropriate DataContext is
    // established for each child container in the ItemsControl. 
    protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
    {
      // Always call the base method.
      base.PrepareContainerForItemOverride(element, item);

      (element as TimeItemLinkItem).Init(this, item);

      // Registration makes the container reachable for InvalidateAllLinks and
      // GetTimeItemLinkItemFromObject.
      this._internalindexofcontent.Add(element as TimeItemLinkItem);

    }

    protected override DependencyObject GetContainerForItemOverride()
    {
      return new TimeItemLinkItem();
    }

    /// <summary>
    /// The container is freed before the base clears it, and it is then dropped from the list so
    /// invalidation no longer reaches it.
    /// </summary>
    protected override void ClearContainerForItemOverride(System.Windows.DependencyObject element, object item)
    {
      (element as TimeItemLinkItem).CleanForFree();
      base.ClearContainerForItemOverride(element, item);
      this._internalindexofcontent.Remove(element as TimeItemLinkItem);
    }

    /// <summary>
    /// An item that is already a TimeItemLinkItem serves as its own container and is still passed
    /// to Init with itself as the link.
    /// </summary>
    protected override bool IsItemItsOwnContainerOverride(object item)
    {
      return item is TimeItemLinkItem;
    }

    protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      base.OnItemsChanged(e);
    }

    /// <summary>
    /// Linear search by reference equality over the prepared containers; returns null when no
    /// container holds that link object.
    /// </summary>
    internal TimeItemLinkItem GetTimeItemLinkItemFromObject(object o)
    {
      foreach (TimeItemLinkItem x in this._internalindexofcontent)
      {
        if (x.Link == o) return x;
      }
      return null;
    }


  }
}
