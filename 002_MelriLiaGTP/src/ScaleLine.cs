namespace MelriLia.GTP
{
	/// <summary>
	/// A tick line collected by DateScalerGeneric for one area of the scale.
	/// </summary>
	internal class ScaleLine
	{
		public double x1;
		public double y1;
		public double x2;
		public double y2;
		public AreaEnum area;
	}
}
