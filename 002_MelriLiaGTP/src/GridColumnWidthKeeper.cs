/*
 * Keeps a table of widths by column and nesting level, where each level of a column is narrower
 * than the level above it by LevelOffset. The keeper owns the columns, and each column owns one
 * level object for each level, numbered from 0. Setting a level's Width raises PropertyChanged and
 * then sets the next level to that width minus LevelOffset, which continues down to the last
 * level. Setting ColCount or LevelCount rebuilds every column, so all widths go back to their
 * default. Whichever of the two is set first, the columns end up with the current level count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;

namespace MelriLia.GTP
{
  public class GridColumnWidthKeeperColumnLevel : System.ComponentModel.INotifyPropertyChanged
    {



    GridColumnWidthKeeperColumn _owner;
    public GridColumnWidthKeeperColumnLevel(GridColumnWidthKeeperColumn owner, int level)
    {
      _owner = owner;
      _Level = level;
    }
    private int _Level = 0;
    public int Level
    {
      get
      {
        return _Level;
      }
    }
    /// <summary>
    /// Every level starts at 100; the offset is applied only when a width is set, so the lower
    /// levels of a fresh column also stay at 100 until the level above them is written.
    /// </summary>
    private double _Width = 100;
    public double Width
    {
      get
      {
        return _Width;
      }
      set
      {
        _Width = value;
        OnPropertyChanged("Width");

        // For example, with LevelOffset 10, setting level 0 to 200 sets level 1 to 190, and then
        // level 2 to 180.
        _owner.PropChangedOnNextLevel(_Level);

      }
    }
    /// <summary>
    /// Exposes the width as a GridLength; the setter takes only Value and ignores the unit type.
    /// </summary>
    public GridLength WidthForGrid
    {
      get
      {
        return new GridLength(this.Width);
      }
      set
      {
        this.Width = value.Value;
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }
  public class GridColumnWidthKeeperColumn
  {
    GridColumnWidthKeeper _owner;
    List<GridColumnWidthKeeperColumnLevel> _columnlevelList = new List<GridColumnWidthKeeperColumnLevel>();
    public GridColumnWidthKeeperColumn(GridColumnWidthKeeper owner)
    {
      _owner = owner;
      for (int i = 0; i < _owner._levelCount; i++)
        _columnlevelList.Add(new GridColumnWidthKeeperColumnLevel(this, i));
    }
    public List<GridColumnWidthKeeperColumnLevel> Lev
    {
      get
      {
        return _columnlevelList;
      }
    }
    /// <summary>
    /// The last level has no next level, which ends the cascade.
    /// </summary>
    internal void PropChangedOnNextLevel(int level)
    {
      if (level + 1 < _columnlevelList.Count)
      {
        _columnlevelList[level + 1].Width = _columnlevelList[level].Width - _owner.LevelOffset; ;
      }
    }
  }
    public class GridColumnWidthKeeper
    {
      private List<GridColumnWidthKeeperColumn> _columnList = new List<GridColumnWidthKeeperColumn>();
      internal int _levelCount;
      public GridColumnWidthKeeper()
      {

      }

      public List<GridColumnWidthKeeperColumn> Col
      {
        get
        {
          return _columnList;
        }
      }
      public int ColCount
      {
        get
        {
          return _columnList.Count;
        }
        set
        {
          _columnList.Clear();
          for (int i = 0; i < value; i++)
            _columnList.Add(new GridColumnWidthKeeperColumn(this));
        }
      }

      public int LevelCount
      {
        get
        {
          return _levelCount;
        }
        set
        {
          _levelCount = value;
          int columnCount = _columnList.Count;
          _columnList.Clear();
          for (int i = 0; i < columnCount; i++)
            _columnList.Add(new GridColumnWidthKeeperColumn(this));
        }
      }
    /// <summary>
    /// Read at each step of the cascade; changing it does not update widths that are already set.
    /// </summary>
    private double _LevelOffset = 0;
    public double LevelOffset
    {
      get { return _LevelOffset; }
      set { _LevelOffset = value; }
    }

  }
}
