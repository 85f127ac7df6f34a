/*
 * Serves as the items panel of a GanttRow and passes its mouse events to that row's Channeled
 * methods, which raise the row's background events. The transparent background makes empty areas
 * of the canvas hit-testable; until GanttRow sets _ganttRow, events are ignored. A left button
 * press first reports a selection change to the owning Gantt with null arguments.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;

 
  
    
     namespace MelriLia.GTP
     {  
 
 public class GanttRowCanvas : Canvas
 {

  /// <summary>
  /// Set by GanttRow while searching its visual tree or preparing containers; stays null before
  /// that.
  /// </summary>
  internal GanttRow _ganttRow;
  public GanttRowCanvas()
  {
   this.IsHitTestVisible = true;
   this.Background = new SolidColorBrush(Colors.Transparent);
   this.MouseLeftButtonDown += new MouseButtonEventHandler(GanttRowCanvas_MouseLeftButtonDown);
   this.MouseLeftButtonUp += new MouseButtonEventHandler(GanttRowCanvas_MouseLeftButtonUp);
   this.MouseEnter += new MouseEventHandler(GanttRowCanvas_MouseEnter);
   this.MouseLeave += new MouseEventHandler(GanttRowCanvas_MouseLeave);
   this.MouseMove+=new MouseEventHandler(GanttRowCanvas_MouseMove);
  }


  protected virtual void GanttRowCanvas_MouseMove(object sender, MouseEventArgs e)
  {
   if(_ganttRow!=null)_ganttRow.ChanneledMouseMove(e);
  }
  
  protected virtual void GanttRowCanvas_MouseLeave(object sender, MouseEventArgs e)
  {
   if(_ganttRow!=null)_ganttRow.ChanneledMouseLeave(e);
  }

  

  protected virtual void GanttRowCanvas_MouseEnter(object sender, MouseEventArgs e)
  {
   if(_ganttRow!=null)_ganttRow.ChanneledMouseEnter(e);
  }
  protected virtual void GanttRowCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
  {
   if(_ganttRow!=null)_ganttRow.ChanneledMouseLeftButtonUp(e);
  }

  protected virtual void GanttRowCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
  {
   // Resets Handled, so handlers above the canvas still receive the press even if an earlier
   // handler marked it.
   e.Handled = false;
   if(_ganttRow!=null && _ganttRow.OwningGanttRef!=null)
   {
    _ganttRow.OwningGanttRef.SelectionChanged(_ganttRow, null);   
   }
   if(_ganttRow!=null)_ganttRow.ChanneledMouseLeftButtonDown(e);
  }
 }

}
