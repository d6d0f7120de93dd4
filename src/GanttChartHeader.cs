using System.Windows.Forms;

namespace DalvoZa.ProjectDataControlLibrary
{
	/// <summary>
	/// The time scale header of a <see cref="GanttChartView"/>, painted by the view.
	/// </summary>
	public class GanttChartHeader : Control
	{
		public GanttChartHeader()
		{
			DoubleBuffered = true;
			ResizeRedraw = true;
		}

		/// <summary>
		/// Gets or sets the view that owns this control.
		/// </summary>
		internal GanttChartView InternalGanttChartView { get; set; }
	}
}
