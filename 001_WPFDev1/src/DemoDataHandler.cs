/*
 * Builds in-memory time-span sample data: a flat list of two items, a two-level tree of rows that
 * hold items, and links between items keyed by their Guid. The constructor's flag chooses between
 * a minimal set and a full set. The minimal set has one item per populated row and no links. Rows,
 * items and links sit in observable collections, and the item types raise PropertyChanged, so
 * bound views follow later edits.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace WPFDev1
{
  public class DemoDataHandler
  {
    #region Construction/destruction

    /// <summary>
    /// With minimal true, only the first row at each level holds one item and no relations are
    /// made. With false, rows 0, 1, 2, 3 and 5 at both levels get five items each, and four
    /// relations are added.
    /// </summary>
    public DemoDataHandler(bool minimal)
    {
      InitDemoData(minimal);      
    }

    #endregion //Construction/destruction

    #region Properties

    public ObservableCollection<DemoData> SingleItems
    {
      get { return _list; }
    }

    public ObservableCollection<DemoDataRow> Rows
    {
      get { return _rowlist; }
    }

    public ObservableCollection<DemoDataRelation> Relations
    {
      get { return _listOfLinks; }
    }
    
    #endregion //Properties

    #region Implementation

    /// <summary>
    /// _minimal must be stored before InitializeRowList runs, because the population steps read it.
    /// Top rows are made first, then each top row gets its own six sub-rows. Sub-rows get no
    /// SubNodes, so the tree is two levels deep.
    /// </summary>
    private void InitDemoData(bool minimal)
    {
      _minimal = minimal;
      _list.Add(new DemoData() { Start = DateTime.Now.AddDays(1), Stop = DateTime.Now.AddDays(2), Text = "Hello1" });
      _list.Add(new DemoData() { Start = DateTime.Now.AddDays(4), Stop = DateTime.Now.AddDays(6), Text = "Hello2" });

      InitializeRowList(_rowlist);            
      
      foreach (var demoDataRow in _rowlist)
      {
        InitializeRowList(demoDataRow.SubNodes);
      }

      // The relations index Items[3] and Items[4], which exist only when rows carry all five
      // items, so in minimal mode they would be out of range.
      if (!_minimal)
      {
        _listOfLinks.Add(new DemoDataRelation { Start = _rowlist[0].Items[1].Id, Stop = _rowlist[1].Items[3].Id });
        _listOfLinks.Add(new DemoDataRelation { Start = _rowlist[1].Items[1].Id, Stop = _rowlist[2].Items[3].Id });
        _listOfLinks.Add(new DemoDataRelation { Start = _rowlist[2].SubNodes[2].Items[3].Id, Stop = _rowlist[3].SubNodes[1].Items[4].Id });
        _listOfLinks.Add(new DemoDataRelation { Start = _rowlist[1].SubNodes[2].Items[3].Id, Stop = _rowlist[2].SubNodes[1].Items[4].Id });
      }
    }

    /// <summary>
    /// Owner is the collection itself, which lets Index report a row's position. The last two rows
    /// share the text "row5" but are distinct objects. Row 4 is never populated and stays empty.
    /// </summary>
    private void InitializeRowList(ObservableCollection<DemoDataRow> rowlist)
    {
      rowlist.Add(new DemoDataRow() { Text = "row1", Owner=rowlist});
      rowlist.Add(new DemoDataRow() { Text = "row2", Owner = rowlist });
      rowlist.Add(new DemoDataRow() { Text = "row3", Owner = rowlist });
      rowlist.Add(new DemoDataRow() { Text = "row4", Owner = rowlist });
      rowlist.Add(new DemoDataRow() { Text = "row5", Owner = rowlist });
      rowlist.Add(new DemoDataRow() { Text = "row5", Owner = rowlist });

      PopulateWithDemoData(rowlist[0]);
      if (!_minimal)
      {
        PopulateWithDemoData(rowlist[1]);
        PopulateWithDemoData(rowlist[2]);
        PopulateWithDemoData(rowlist[3]);
        PopulateWithDemoData(rowlist[5]);
      }
    }

    /// <summary>
    /// Item i spans days 1+2i to 2+2i from now and gets SubColumn i*5; for example i = 2 gives days
    /// 5 to 6 and SubColumn 10. In minimal mode the loop breaks after i = 0. Items[i] matches the
    /// new item because each row is populated only once, starting empty.
    /// </summary>
    private void PopulateWithDemoData(DemoDataRow demoDataRow)
    {
      for (int i = 0; i < 5; i++)
      {
        demoDataRow.Items.Add(new DemoData()
                                {
                                  Start = DateTime.Now.AddDays(1 + i*2), Stop = DateTime.Now.AddDays(2 + i*2), Text = "Hello" + i
                                });
        demoDataRow.Items[i].SubColumn = i*5;
        if (_minimal) break;
      }
    }

    #endregion //Implementation

    #region Datamembers

    private bool _minimal;
    private ObservableCollection<DemoData> _list = new ObservableCollection<DemoData>();
    private ObservableCollection<DemoDataRow> _rowlist = new ObservableCollection<DemoDataRow>();
    private ObservableCollection<DemoDataRelation> _listOfLinks = new ObservableCollection<DemoDataRelation>();

    #endregion //Datamembers
  }

  public class DemoDataRow : INotifyPropertyChanged
  {
    #region Construction/destruction

    public DemoDataRow()
    {
      _items = new ObservableCollection<DemoData>();
    }

    #endregion //Construction/destruction

    #region Properties

    public ObservableCollection<DemoData> Items
    {
      get { return _items; }
    }

    public ObservableCollection<DemoDataRow> Owner { get; set; }

    public string Text
    {
      get { return _text; }
      set
      {
        if (_text != value)
        {
          _text = value;
          if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs("Text"));
        }
      }
    }

    /// <summary>
    /// Computed on each read through IndexOf, which compares by reference since Equals isn't
    /// overridden, so the two "row5" rows report 4 and 5. Returns 0 without an Owner, and raises no
    /// PropertyChanged when rows move.
    /// </summary>
    public int Index
    {
      get
      {
        if (Owner != null)
          return Owner.IndexOf(this);
        else
          return 0;
      }
    }

    public ObservableCollection<DemoDataRow> SubNodes
    {
      get { return _subNodes; }
    }

    #endregion //Properties

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion //Events

    #region Datamembers

    private ObservableCollection<DemoData> _items;
    private ObservableCollection<DemoDataRow> _subNodes = new ObservableCollection<DemoDataRow>();
    private string _text;

    #endregion //Datamembers
  }

  /// <summary>
  /// Links two time items by the Id values of its start and stop DemoData, not by object
  /// references.
  /// </summary>
  public class DemoDataRelation : INotifyPropertyChanged
  {
    #region Properties

    public Guid Start
    {
      get { return _start; }
      set
      {
        if (_start != value)
        {
          _start = value;
          if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs("Start"));
        }
      }
    }

    public Guid Stop
    {
      get { return _stop; }
      set
      {
        if (_stop != value)
        {
          _stop = value;
          if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs("Stop"));
        }
      }
    }

    #endregion //Properties

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion //Events

    #region Datamembers

    private Guid _start;
    private Guid _stop;

    #endregion //Datamembers

  }

  public class DemoData : INotifyPropertyChanged
  {
    #region Properties

    public DateTime Start
    {
      get { return _start; }
      set
      {
        if (_start != value)
        {
          _start = value;
          if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs("Start"));
        }
      }
    }

    public DateTime Stop
    {
      get { return _stop; }
      set
      {
        if (_stop != value)
        {
          _stop = value;
          if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs("Stop"));
        }
      }
    }

    /// <summary>
    /// A new Guid is set at creation and there is no setter, so this is the stable key relations
    /// point to.
    /// </summary>
    public Guid Id
    {
      get { return _id; }
    }

    /// <summary>
    /// Has no change notification, so bound views won't see later edits.
    /// </summary>
    public double SubColumn { get; set; }

    public string Text
    {
      get { return _text; }
      set
      {
        if (_text != value)
        {
          _text = value;
          if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs("Text"));
        }
      }
    }

    #endregion //Properties

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion //Events

    #region Datamembers

    private Guid _id = Guid.NewGuid();
    private DateTime _start;
    private DateTime _stop;
    private string _text;

    #endregion //Datamembers
  }
}
