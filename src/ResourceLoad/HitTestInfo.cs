using System;

namespace DalvoZa.ProjectDataControlLibrary.ResourceLoad
{
	/// <summary>
	/// What lies at a point of the chart header or the chart area of a <see cref="ResourceLoadChartView"/>.
	/// </summary>
	public class HitTestInfo
	{
		internal DateTime dateTime;
		internal DateTime? dateHour;
		internal ResourceLoadChartHitTestType type;
		internal decimal percentValue;
		internal HitTestInfo() { }

		/// <summary>
		/// Gets the time at the point.
		/// </summary>
		public DateTime DateTime { get { return dateTime; } }
		/// <summary>
		/// Gets the first shown hour at or after that time, or null past every shown hour.
		/// </summary>
		public DateTime? DateHour { get { return dateHour; } }
		/// <summary>
		/// Gets the part of the control at the point.
		/// </summary>
		public ResourceLoadChartHitTestType Type { get { return type; } }
		/// <summary>
		/// Gets the load percent at the height of the point (chart area only).
		/// </summary>
		public decimal PercentValue { get { return percentValue; } }
	}
}
