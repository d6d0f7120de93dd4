using System.Windows.Forms;

namespace DalvoZa.ProjectDataControlLibrary.ResourceLoad
{
	/// <summary>
	/// The load area of a <see cref="ResourceLoadChartView"/>, painted by the view.
	/// </summary>
	public class ResourceLoadChartArea : Control
	{
		/// <summary>
		/// Initializes a new chart area.
		/// </summary>
		public ResourceLoadChartArea()
		{
			DoubleBuffered = true;
			ResizeRedraw = true;
		}

		/// <summary>
		/// Gets or sets the view that owns this control.
		/// </summary>
		internal ResourceLoadChartView InternalResourceLoadChartView { get; set; }
	}
}
