using System;

namespace MelriLia.GTP
{
	/// <summary>
	/// A scale label collected by DateScalerGeneric and drawn later by DateScaler, which may
	/// rewrite its text.
	/// </summary>
	internal class DeferedTextOut
	{
		public TimeStrEnum format;
		public double center;
		public double y;
		public string text;
		public bool longIntervall;
		public DateTime drawMarker;
		public AreaEnum area;
		public TimeResolution resolution;
	}
}
