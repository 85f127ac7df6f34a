/*
 * A list item for one grid cell; GridCells binds its width and left offset to the chart column
 * named by ColumnName.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace MelriLia.GTP
{
  public class GridCell : System.Windows.Controls.ListBoxItem
  {

    public GridCell()
      : base()
    {


    }
       internal void  CleanForFree()
    {

    }
       string _columnName;
       public string ColumnName { get { return _columnName; } set { _columnName = value; } }
  }


}
