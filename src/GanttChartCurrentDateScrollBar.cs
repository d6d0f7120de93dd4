using System.Windows.Forms;

namespace DalvoZa.ProjectDataControlLibrary
{
	/// <summary>
	/// The scroll bar that moves the current date of a <see cref="GanttChartView"/>.
	/// </summary>
	public class GanttChartCurrentDateScrollBar : HScrollBar
	{
		/// <summary>
		/// Gets or sets the view that owns this control.
		/// </summary>
		internal GanttChartView InternalGanttChartView { get; set; }
	}
}
