using System.Windows.Forms;

namespace DalvoZa.ProjectDataControlLibrary
{
	/// <summary>
	/// The vertical scroll bar of the chart of a <see cref="GanttChartView"/>.
	/// </summary>
	public class GanttChartVerticalScrollBar : VScrollBar
	{
		/// <summary>
		/// Gets or sets the view that owns this control.
		/// </summary>
		internal GanttChartView InternalGanttChartView { get; set; }
	}
}
