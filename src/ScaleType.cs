using System;

namespace DalvoZa.ProjectDataControlLibrary
{
	/// <summary>
	/// Specifies the period that the major time scale of a chart shows in each band.
	/// </summary>
	public enum ScaleType
	{
		Days,
		Weeks,
		Months,
		Quarters,
		Years
	}

	/// <summary>
	/// Specifies the unit to which dragged dates and work are rounded.
	/// </summary>
	public enum UpdateScaleType
	{
		/// <summary>The unit that the visible time scale shows.</summary>
		VisibleScale,
		Hour,
		Day
	}

	/// <summary>
	/// Converts a date to the text shown on a time scale.
	/// </summary>
	public delegate string DateTimeFormatDelegate(DateTime dateTime);

	/// <summary>
	/// Converts a number to the text shown on a chart.
	/// </summary>
	public delegate string DoubleFormatDelegate(double value);
}
