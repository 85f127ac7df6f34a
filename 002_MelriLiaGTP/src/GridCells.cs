/*
 * A list box that lays out one row's grid cells side by side and keeps them aligned with the
 * columns of the enclosing Gantt chart. The constructor parses a horizontal items panel and a cell
 * style from XAML strings. When the control is loaded, and whenever OwningGanttRef is read, it
 * compares its current visual parent with the last one seen. If the parent has changed, it walks
 * up the visual tree to the Gantt ancestor and moves its registration there. Each cell's Width and
 * Canvas.Left are bound to the column named by the cell's ColumnName, and selection changes are
 * passed to the owning chart.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Effects;
using System.Windows.Markup;
using System.Windows.Threading;

namespace MelriLia.GTP
{
  public class GridCells : System.Windows.Controls.ListBox
  {

    public GridCells()
      : base()
    {

      // Removes the list box border so it adds no thickness around the cells.
      BorderThickness = new Thickness() { Bottom = 0, Top = 0, Left = 0, Right = 0 };

      HorizontalContentAlignment = HorizontalAlignment.Left;
      this.SelectionChanged += new SelectionChangedEventHandler(GridCells_SelectionChanged);


      // The l prefix maps to this namespace in the MelriLia.GTP.WPF assembly, so GridCellsCanvas
      // has to be found there when the string is parsed.
      ItemsPanelTemplate it = System.Windows.Markup.XamlReader.Parse("<ItemsPanelTemplate " +
        "xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " +
        "xmlns:l='clr-namespace:MelriLia.GTP;assembly=MelriLia.GTP.WPF'>" +
        "<l:GridCellsCanvas/>" +
        "</ItemsPanelTemplate>") as ItemsPanelTemplate;

      // OverridesDefaultStyle drops the theme look; each cell is a transparent Grid named Border
      // whose background takes the trigger's colour while IsSelected is true.
      ItemContainerStyle = System.Windows.Markup.XamlReader.Parse("<Style " +
      "xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " +
      "xmlns:l='clr-namespace:MelriLia.GTP;assembly=MelriLia.GTP.WPF' " +
      "TargetType='l:GridCell'>" +
  "<Setter Property='SnapsToDevicePixels' Value='true'/>" +
  "    <Setter Property='OverridesDefaultStyle' Value='true'/>" +
  "              <Setter Property='Template'>" +
  "                <Setter.Value>" +
  "      <ControlTemplate  TargetType='l:GridCell'>" +
  "       <Grid " +
  "       Name='Border' " +
  "          Background='Transparent'> " +
  "            <ContentPresenter Margin='2,2,2,2'/>" +
  "           </Grid>" +
  "                  <ControlTemplate.Triggers>" +
  "                       <Trigger Property='IsSelected' Value='true'>" +
  "           <Setter TargetName='Border'" +
  "                           Property='Background' Value='#CCCC'/>" +
  "                      </Trigger>" +
  "                    </ControlTemplate.Triggers>" +
  "     </ControlTemplate>" +
  "    </Setter.Value>" +
  " </Setter></Style>") as Style;


      this.ItemsPanel = it;


      // The ancestor lookup runs once the control is loaded, when it has a visual parent.
      this.Loaded += new RoutedEventHandler(GridCells_Loaded);



    }

    void GridCells_Loaded(object sender, RoutedEventArgs e)
    {

      CheckForOwningGanttRef();
    }

    void GridCells_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Reading OwningGanttRef rechecks the parent first, so a move to another chart is picked up
      // before the event is forwarded.
      if (OwningGanttRef != null)
        OwningGanttRef.CellSelectionChanged(this, e);
    }
    Gantt _owningGanttRef;
    /// <summary>
    /// Reading this property can change the registration, because it reruns the parent check each
    /// time.
    /// </summary>
    public Gantt OwningGanttRef
    {
      get
      {
        CheckForOwningGanttRef();
        return _owningGanttRef;
        
      }
    }

    /// <summary>
    /// The ancestor walk runs only when the parent differs from this value; a null parent is stored
    /// but starts no walk, so detaching alone does not unregister.
    /// </summary>
    DependencyObject _lastseenparent;
    private void CheckForOwningGanttRef()
    {
      DependencyObject parent = VisualTreeHelper.GetParent(this);
      if (parent != _lastseenparent)
      {
        _lastseenparent = parent;
        if (_lastseenparent != null)
        {
          InitAncestorGanttRef();
        }
      }

    }
    /// <summary>
    /// Moves the registration to the nearest Gantt ancestor. With no such ancestor, the cells are
    /// emptied, unregistered from the old chart, and then the reference is dropped.
    /// </summary>
    internal void InitAncestorGanttRef()
    {
      // Keeps the previous chart so the registration moves only when a different ancestor is
      // found.
      Gantt oolow = _owningGanttRef;
      _owningGanttRef = null;
      for (DependencyObject d = VisualTreeHelper.GetParent(this); d != null; d = VisualTreeHelper.GetParent(d))
      {
        if (d is Gantt)
        {

          _owningGanttRef = d as Gantt;
          // Finding the same chart again leaves the registration as it is.
          if (_owningGanttRef != oolow)
          {
            if (oolow != null)
             oolow.UnRegisterGridCells(this);
            _owningGanttRef.RegisterGridCells(this);
          }
          return;
        }
      }
      if (oolow != null)
      {
        // Restored during cleanup so that the selection change raised by clearing SelectedItem
        // still reaches the old chart through OwningGanttRef.
        _owningGanttRef = oolow;
        CleanForFree();
        oolow.UnRegisterGridCells(this);
        _owningGanttRef = null;
      }
    }
    private void CleanForFree()
    {
      this.SelectedItem = null;
      this.ItemsSource = null;
    }
    protected override Size MeasureOverride(Size availableSize)
    {
      return base.MeasureOverride(availableSize);
    }
    protected override Size ArrangeOverride(Size finalSize)
    {
      if (this.OwningGanttRef != null)
      {

      }

      return base.ArrangeOverride(finalSize);
    }
    /// <summary>
    /// Binds the cell's Width and Canvas.Left to the column object returned for its ColumnName, so
    /// the cell follows that column. An owning chart must be found at this point. Items that are
    /// already GridCell objects are their own containers and keep the ColumnName the caller set; a
    /// cell from GetContainerForItemOverride starts with none.
    /// </summary>
    protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
    {
      base.PrepareContainerForItemOverride(element, item);
      Binding xbind = new Binding();
      xbind.Source = this.OwningGanttRef.GetColumnFromName((element as GridCell).ColumnName);
      xbind.Path = new PropertyPath("Width");
      (element as GridCell).SetBinding(WidthProperty, xbind);

      Binding xbind2 = new Binding();
      xbind2.Source = this.OwningGanttRef.GetColumnFromName((element as GridCell).ColumnName);
      xbind2.Path = new PropertyPath("(Canvas.Left)");
      (element as GridCell).SetBinding(Canvas.LeftProperty, xbind2);
    }
    protected override DependencyObject GetContainerForItemOverride()
    {
      return new GridCell(); ;
    }
    /// <summary>
    /// Lets the cell release its state before the base class clears the container.
    /// </summary>
    protected override void ClearContainerForItemOverride(DependencyObject element, object item)
    {
      (element as GridCell).CleanForFree();
      base.ClearContainerForItemOverride(element, item);
    }
    /// <summary>
    /// GridCell items are used directly as their own containers; any other item gets a new
    /// GridCell.
    /// </summary>
    protected override bool IsItemItsOwnContainerOverride(object item)
    {

      if (item is GridCell)
      {
        return true;
      }
      else
        return false;

    }


    private Panel GetSuperParent()
    {
      if (OwningGanttRef != null)
      {
        return OwningGanttRef;
      }
      return null;

    }
  }

  /// <summary>
  /// The horizontal panel that the parsed ItemsPanelTemplate creates; the transparent background
  /// makes gaps between cells respond to hit tests.
  /// </summary>
  public class GridCellsCanvas : StackPanel
  {
    public GridCellsCanvas()
      : base()
    {
      this.Orientation = System.Windows.Controls.Orientation.Horizontal;
      this.Background = new SolidColorBrush(Colors.Transparent);
    }
  }
}
