/*
 * Start window: each button opens a new, independent Sample2 or Sample3 window that builds its own
 * demo data, so repeated clicks give separate windows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace WPFDev1
{
    public partial class Window1
    {
        public Window1()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            var s2 = new Sample2();
            s2.Show();
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            var s3 = new Sample3();
            s3.Show();
        }

       
    }
}
