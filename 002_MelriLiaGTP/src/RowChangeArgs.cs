/*
 * Event data for a time item moving between rows; handlers may cancel its time shift.
 */
using System;
using System.Windows;

namespace MelriLia.GTP
{
    public class RowChangeArgs : EventArgs
    {
        public GanttRow OldRow;
        public GanttRow NewRow;
        public TimeItem TimeItem;
        public bool RevertMoveInTime = false;
    }
}
