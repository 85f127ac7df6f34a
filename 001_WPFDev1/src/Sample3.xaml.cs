/*
 * Second demo window with the same setup as Sample2: full sample data bound to a tree view and to
 * the Gantt control's links, and a ten-day date scale. It uses the same bracket drawing for time
 * items tagged "TheSpan". It has no button or link-label handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using MelriLia.GTP;

namespace WPFDev1
{
    public partial class Sample3
    {
        #region Construction/destruction

        public Sample3()
        {
            // Has to precede the assignments that use the named controls.
            InitializeComponent();

            _demoDataHandler = new DemoDataHandler(false);

            treeview1.ItemsSource = _demoDataHandler.Rows;
            gantt10.TimeItemLinksItemsSource = _demoDataHandler.Relations;

            datescaler1.StopTime = datescaler1.StartTime.AddDays(10);
        }

        #endregion //Construction/destruction

        #region Eventhandler 

        /// <summary>
        /// Draws a bar from y 2 to 12 across Width, with tips down to y 22 at x 10 and Width−10.
        /// Other tags keep the default drawing.
        /// </summary>
        private void GanttRow_OnUserDrawTimeItem(object sender, NotifyTimeItem e)
        {
            if (e.TimeItem.Tag == null) return;
            if (!(e.TimeItem.Tag is string)) return;
            if (((string)e.TimeItem.Tag).CompareTo("TheSpan") != 0) return;

            e.TimeItem.Children.Clear();
            
            var polygon = new Polygon();
            polygon.Points.Add(new Point(0, 2));
            polygon.Points.Add(new Point(e.TimeItem.Width, 2));
            polygon.Points.Add(new Point(e.TimeItem.Width, 12));
            polygon.Points.Add(new Point(e.TimeItem.Width - 10, 22));
            polygon.Points.Add(new Point(e.TimeItem.Width - 20, 12));
            polygon.Points.Add(new Point(20, 12));
            polygon.Points.Add(new Point(10, 22));
            polygon.Points.Add(new Point(0, 12));
            polygon.Stroke = new SolidColorBrush(Colors.Red);
            polygon.StrokeThickness = 1;
            polygon.Fill = new SolidColorBrush(Colors.Black);

            e.TimeItem.Children.Add(polygon);
            e.TimeItem.Height = 22;
        }



       

        #endregion //Eventhandler

        #region Datamembers

        private DemoDataHandler _demoDataHandler;

        #endregion //Datamembers
    }
}
