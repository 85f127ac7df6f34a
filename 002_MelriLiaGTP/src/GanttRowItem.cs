/*
 * A list item that hosts one entry's TimeItem inside a Gantt row and ties WPF layout passes to
 * position and link updates. Init sets the owning row and the data item. SetTimeItem stores the
 * time item and also assigns it to the entry of the row's InternalIndexOfContent found at this
 * item's index. While the row is not moving or resizing, each measure pass makes the time item
 * recompute its position and marks links as stale. The next arrange pass tells the links once and
 * clears that mark. CleanForFree releases the time item and drops both references.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media.Effects;
using System.Windows.Ink;
using System.Windows.Resources;
using System.Windows.Media.Animation;

namespace MelriLia.GTP
{
  public class GanttRowItem : System.Windows.Controls.ListBoxItem , System.ComponentModel.INotifyPropertyChanged
  {
    GanttRow _owner;
    object _item;
    internal GanttRowItem()
    {
    }
    /// <summary>
    /// Releases the time item before dropping the row and data references.
    /// </summary>
    public virtual void CleanForFree()
    {
 
      if (_timeItem != null)
      {
        _timeItem.CleanForFree();
        _timeItem = null;
      }
      _owner = null;
      _item = null;
    }
    public virtual void Init(GanttRow owner, object item)
    {
      _owner = owner;
      _item = item;
    }
    public GanttRow GanttRow
    {
      get
      {
        return _owner;
      }
    }
    /// <summary>
    /// Set by a measure pass that moved the time item and cleared by the arrange pass that notified
    /// its links, so links are refreshed at most once per measure and arrange cycle.
    /// </summary>
    bool _linksoutofdate = false;
    TimeItem _timeItem;
    /// <summary>
    /// Only this setter raises PropertyChanged; SetTimeItem writes the field directly.
    /// </summary>
    public TimeItem TimeItem { get { return _timeItem; } set { _timeItem = value; if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("TimeItem")); } }
    public object Item
    {
      get { return _item; }
    }
    protected override Size ArrangeOverride(Size finalSize)
    {
      // Links are notified only when the row is idle, so they are not redrawn during a drag.
      if (_linksoutofdate == true && this.GanttRow != null && this.GanttRow.MoveState == MoveState.none && _timeItem != null)
      {
        _timeItem.NotifyLinks();
        _linksoutofdate = false;
      }
      return base.ArrangeOverride(finalSize);
    }
    protected override Size MeasureOverride(Size availableSize)
    {
      if (_timeItem != null && this.GanttRow.MoveState == MoveState.none)
      {
        _timeItem.UpdatePosition();
        _linksoutofdate = true;
      }
      return base.MeasureOverride(availableSize);
    }
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
    }
    public virtual void SetTimeItem(TimeItem timeItem)
    {
      _timeItem = timeItem;
      // IndexOf returns -1 when this item is not in the list, and the indexer then throws.
      this.GanttRow.InternalIndexOfContent[this.GanttRow.InternalIndexOfContent.IndexOf(this)].TimeItem=timeItem;
    }

    public virtual void MoveToMoveCanvas()
    {
      this.GanttRow.MoveToMoveCanvas(this);
    }
    public virtual void MoveBackToNormalParent()
    {
      this.GanttRow.MoveBackToNormalParent(this);
    }
    public event PropertyChangedEventHandler PropertyChanged;

  }
}
