using System.Windows.Forms;

namespace DalvoZa.ProjectDataControlLibrary
{
	/// <summary>
	/// The task area of a <see cref="GanttChartView"/>, painted by the view.
	/// </summary>
	public class GanttChartArea : Control
	{
		public GanttChartArea()
		{
			DoubleBuffered = true;
			ResizeRedraw = true;
		}

		/// <summary>
		/// Raises the MouseUp event, for a drag that ended without a drop.
		/// </summary>
		internal void RaiseMouseUp(MouseEventArgs e)
		{
			OnMouseUp(e);
		}

		/// <summary>
		/// Gets or sets the view that owns this control.
		/// </summary>
		internal GanttChartView InternalGanttChartView { get; set; }
	}
}
