/*
 * Extension returning the element's WPF IsVisible value; inContext is ignored.
 */
using System.Windows;

namespace MelriLia.GTP
{
    public static class MyExtensions
    {
        public static bool IsVisible(this UIElement theOne, UIElement inContext)
        {
            return theOne.IsVisible;
        }
    }
}
