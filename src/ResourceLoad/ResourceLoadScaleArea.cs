using System.Drawing;
using System.Windows.Forms;

namespace DalvoZa.ProjectDataControlLibrary.ResourceLoad
{
	/// <summary>
	/// The percent scale of a <see cref="ResourceLoadChartView"/>, painted by the view.
	/// </summary>
	public class ResourceLoadScaleArea : Control
	{
		/// <summary>
		/// Initializes a new scale area.
		/// </summary>
		public ResourceLoadScaleArea()
		{
			DoubleBuffered = true;
			ResizeRedraw = true;
		}

		/// <summary>
		/// The default scale width, as the scale header's.
		/// </summary>
		protected override Size DefaultSize
		{
			get { return new Size(100, 100); }
		}

		/// <summary>
		/// Gets or sets the view that owns this control.
		/// </summary>
		internal ResourceLoadChartView InternalResourceLoadChartView { get; set; }
	}
}
