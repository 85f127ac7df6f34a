using System;

namespace MelriLia.GTP
{
	/// <summary>
	/// One marker line on the scale, collected by DateScalerGeneric for the upper or lower band.
	/// </summary>
	public class DateScaleMark
	{
		private double linePos;
		private DateTime date;
		private TimeResolution resolution;
		private AreaEnum area;
		private bool longIntervall;

		internal DateScaleMark(TimeStrEnum format, string text, double linePos, double farBoxPos, DateTime date,
			TimeResolution resolution, AreaEnum area, bool longIntervall)
		{
			this.linePos = linePos;
			this.date = date;
			this.resolution = resolution;
			this.area = area;
			this.longIntervall = longIntervall;
		}

		public double LinePos
		{
			get
			{
				return linePos;
			}
		}

		public DateTime Date
		{
			get
			{
				return date;
			}
		}

		public TimeResolution Resolution
		{
			get
			{
				return resolution;
			}
		}

		public AreaEnum Area
		{
			get
			{
				return area;
			}
		}

		/// <summary>
		/// True for a mark of the upper band.
		/// </summary>
		public bool LongIntervall
		{
			get
			{
				return longIntervall;
			}
		}
	}
}
