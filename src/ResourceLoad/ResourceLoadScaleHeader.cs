using System.Drawing;
using System.Windows.Forms;

namespace DalvoZa.ProjectDataControlLibrary.ResourceLoad
{
	/// <summary>
	/// The top left corner of a <see cref="ResourceLoadChartView"/>: it holds the resource label and combo box,
	/// and its size gives the width of the scale and the height of the chart header.
	/// </summary>
	public class ResourceLoadScaleHeader : Control
	{
		/// <summary>
		/// Initializes a new scale header.
		/// </summary>
		public ResourceLoadScaleHeader()
		{
			DoubleBuffered = true;
			ResizeRedraw = true;
		}

		/// <summary>
		/// The default scale width and chart header height of the view.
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
