/*
 * Demo window that binds the full sample data to a tree view and to the Gantt control's links, and
 * customizes drawing in its event handlers. Time items tagged "TheSpan" become a bracket polygon,
 * and each link gets three text labels. Two buttons tint panels by visual-tree depth and force a
 * layout pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using MelriLia.GTP;

namespace WPFDev1
{
    public partial class Sample2
    {
        #region Construction/destruction

        public Sample2()
        {
            // Must run first so the named controls exist before they are assigned.
            InitializeComponent();

            _demoDataHandler = new DemoDataHandler(false);
            
            treeview1.ItemsSource = _demoDataHandler.Rows;
            gantt10.TimeItemLinksItemsSource = _demoDataHandler.Relations;

            datescaler1.StopTime = datescaler1.StartTime.AddDays(10);
        }

        #endregion //Construction/destruction

        #region Eventhandler 

        /// <summary>
        /// Items whose Tag isn't the string "TheSpan" keep their default look. A tagged item is
        /// redrawn as a bar from y 2 to 12 with tips reaching y 22 at x 10 and Width−10; for Width
        /// 100 the tips sit at 10 and 90. Height 22 matches the lowest point.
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



        private void button1_Click(object sender, RoutedEventArgs e)
        {
            var cr = Color.FromArgb(0,10,10,10);
            foreach (UIElement rowcanvas in gantt10.Children)
            {
                MarkUIElement(rowcanvas as UIElement,cr);
            }
        }
        /// <summary>
        /// Color is a struct, so c2 is a copy: siblings share a shade, and each level down adds 20
        /// to alpha, blue and green, while red stays put. In unchecked byte addition alpha wraps at
        /// depth 13, going from 260 to 4.
        /// </summary>
        private void MarkUIElement(UIElement uie, Color c)
        {            
            if (uie is Panel)
            {
                (uie as Panel).Background = new SolidColorBrush(c);
            }

            var c2 = c;
            c2.A += 20;
            c2.B += 20;
            c2.G += 20;

            int count = VisualTreeHelper.GetChildrenCount(uie);
            for (int i = 0; i < count; i++)
            {
                var tchild = VisualTreeHelper.GetChild(uie, i);
                if (tchild is UIElement)
                    MarkUIElement(tchild as UIElement,c2);
            }

        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            gantt10.UpdateLayout();
        }
        #endregion //Eventhandler

        private void GanttRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Places labels 20 units above points 0, 5 and 3, so the path needs at least six points.
        /// </summary>
        private void TimeItemLink_OnUserDraw(object sender, LinkUserDrawEventArgs e)
        {
            var tb1 = new TextBlock();
            tb1.Text = "First End";
            var tb2 = new TextBlock();
            tb2.Text = "Last End";
            var tb3 = new TextBlock();
            tb3.Text = "Middle";

            e.TimeItemLink.DrawCanvas.Children.Add(tb1);
            e.TimeItemLink.DrawCanvas.Children.Add(tb2);
            e.TimeItemLink.DrawCanvas.Children.Add(tb3);

            Canvas.SetTop(tb1, e.Points[0].Y-20);
            Canvas.SetLeft(tb1, e.Points[0].X );

            Canvas.SetTop(tb2, e.Points[5].Y - 20);
            Canvas.SetLeft(tb2, e.Points[5].X);

            Canvas.SetTop(tb3, e.Points[3].Y - 20);
            Canvas.SetLeft(tb3, e.Points[3].X);
        }

        #region Datamembers

        private DemoDataHandler _demoDataHandler;

        #endregion //Datamembers
    }
}
