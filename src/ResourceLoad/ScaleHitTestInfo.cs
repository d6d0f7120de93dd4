namespace DalvoZa.ProjectDataControlLibrary.ResourceLoad
{
	/// <summary>
	/// What lies at a point of the scale of a <see cref="ResourceLoadChartView"/>.
	/// </summary>
	public class ScaleHitTestInfo
	{
		internal decimal percentValue;
		internal ScaleHitTestInfo() { }

		/// <summary>
		/// Gets the load percent at the height of the point, or -1 in the scale header.
		/// </summary>
		public decimal PercentValue { get { return percentValue; } }
	}
}
