using System.Windows.Forms;

namespace DalvoZa.ProjectDataControlLibrary.ResourceLoad
{
	/// <summary>
	/// The scroll bar that moves the current date of a <see cref="ResourceLoadChartView"/>.
	/// </summary>
	public class ResourceLoadChartCurrentDateScrollBar : HScrollBar
	{
		/// <summary>
		/// Gets or sets the view that owns this control.
		/// </summary>
		internal ResourceLoadChartView InternalResourceLoadChartView { get; set; }
	}
}
