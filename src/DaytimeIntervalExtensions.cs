namespace DalvoZa.ProjectDataControlLibrary
{
	/// <summary>
	/// Extension methods for daytime interval arrays.
	/// </summary>
	public static class DaytimeIntervalExtensions
	{
		/// <summary>
		/// Gets the total duration of the intervals, as <see cref="DaytimeInterval.GetDuration"/> does.
		/// </summary>
		public static double GetDuration(this DaytimeInterval[] intervals)
		{
			return DaytimeInterval.GetDuration(intervals);
		}
	}
}
