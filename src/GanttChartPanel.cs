using System.Windows.Forms;

namespace DalvoZa.ProjectDataControlLibrary
{
	/// <summary>
	/// The panel of a <see cref="GanttChartView"/> that holds the chart header, the chart area and the vertical scroll bar.
	/// </summary>
	public class GanttChartPanel : Panel
	{
		/// <summary>
		/// Gets or sets the view that owns this control.
		/// </summary>
		internal GanttChartView InternalGanttChartView { get; set; }
	}
}
