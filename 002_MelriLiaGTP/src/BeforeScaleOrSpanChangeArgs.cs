using System;

namespace MelriLia.GTP
{
	/// <summary>
	/// Raised before the scale takes a new span; a handler may overwrite NewStartTime and
	/// NewStopTime, and the scale takes them as they are.
	/// </summary>
	public class BeforeScaleOrSpanChangeArgs : EventArgs
	{
		public DateScalerChangeKind DateScalerChangeKind;
		public bool IsZoom;
		public DateTime NewStartTime;
		public DateTime NewStopTime;
	}
}
