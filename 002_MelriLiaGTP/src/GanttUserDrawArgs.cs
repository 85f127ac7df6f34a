/*
 * Event data carrying the canvas that user draw handlers draw into.
 */
using System;
using System.Windows.Controls;

namespace MelriLia.GTP
{
    public class GanttUserDrawArgs : EventArgs
    {
        public Canvas Canvas;
    }
}
