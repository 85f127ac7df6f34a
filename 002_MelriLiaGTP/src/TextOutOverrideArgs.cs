using System;
using System.Windows.Controls;

namespace MelriLia.GTP
{
    /// <summary>
    /// Lets a handler restyle or move a scale label before it is shown.
    /// </summary>
    public class TextOutOverrideArgs : EventArgs
    {
        public TextBlock TextBlock;
        public bool IsLargeSchemaText;
        public bool IsUpperBand;
        public DateTime Time;
        public AreaEnum Area;
        public TimeResolution Resolution;
        /// <summary>
        /// If you just want to weite into another canvas...
        /// </summary>
        public Canvas ReturnCanvasToUseInstead;
    }
}
