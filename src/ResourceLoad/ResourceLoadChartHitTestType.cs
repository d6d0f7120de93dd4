namespace DalvoZa.ProjectDataControlLibrary.ResourceLoad
{
	/// <summary>
	/// The parts of a <see cref="ResourceLoadChartView"/> that a hit test tells apart.
	/// </summary>
	public enum ResourceLoadChartHitTestType
	{
		None,
		PrimaryTimeScaleArea,
		SecondaryTimeScaleArea,
		WorkLoadArea,
		WorkOverloadArea,
		CompletedWorkArea
	}
}
