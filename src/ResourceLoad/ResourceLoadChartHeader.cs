using System.Drawing;
using System.Windows.Forms;

namespace DalvoZa.ProjectDataControlLibrary.ResourceLoad
{
	/// <summary>
	/// The time scale header of a <see cref="ResourceLoadChartView"/>, painted by the view.
	/// </summary>
	public class ResourceLoadChartHeader : Control
	{
		/// <summary>
		/// Initializes a new chart header.
		/// </summary>
		public ResourceLoadChartHeader()
		{
			DoubleBuffered = true;
			ResizeRedraw = true;
		}

		/// <summary>
		/// The default chart header height, as the scale header's.
		/// </summary>
		protected override Size DefaultSize
		{
			get { return new Size(100, 40); }
		}

		/// <summary>
		/// Gets or sets the view that owns this control.
		/// </summary>
		internal ResourceLoadChartView InternalResourceLoadChartView { get; set; }
	}
}
