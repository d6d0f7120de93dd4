using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static DalvoZa.ProjectDataControlLibrary.Tests.GanttChartHost;

namespace DalvoZa.ProjectDataControlLibrary.Tests
{
	public class GanttChartViewTests
	{
		// A parent with two leaves, the second after the first, and a milestone after both.
		static TestTask[] Project()
		{
			return new[]
			{
				new TestTask { Name = "Project", IndentLevel = 0 },
				new TestTask { Name = "Design", IndentLevel = 1, Start = Monday(8), Work = 8, CompletedWork = 4, Resources = "Anna" },
				new TestTask { Name = "Build", IndentLevel = 1, Start = Monday(8), Work = 4, Predecessors = "2", Resources = "Ben" },
				new TestTask { Name = "Done", IndentLevel = 1, Start = Monday(8), Work = 0, Predecessors = "3" },
			};
		}

		static Rectangle Bar(GanttChartView view, int rowIndex)
		{
			return view.GetVisibleTaskRectangles(rowIndex).First();
		}

		static Bitmap DrawArea(GanttChartView view)
		{
			var bitmap = new Bitmap(view.GanttChartArea.Width, view.GanttChartArea.Height);
			view.GanttChartArea.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
			return bitmap;
		}

		[Fact]
		public void BoundTasksAreShownAsTreeAndBars()
		{
			using (var host = new GanttChartHost(Project()))
			{
				var view = host.View;
				Assert.True(host.Grid.HasChildRows(0));
				Assert.Equal(0, host.Grid.GetParentRowIndex(3));
				Assert.Equal(new[] { 1, 2, 3 }, host.Grid.GetChildRowsIndexes(0));

				// A leaf bar runs from its start for its work at HourScale pixels an hour.
				var design = Bar(view, 1);
				Assert.Equal((int)view.GetXCoordinate(Monday(8)), design.X);
				Assert.Equal(8 * 3, design.Width);
				// The summary bar reaches ExtraWidth past its leaves; the milestone is a diamond
				// around its start.
				var build = Bar(view, 2);
				Assert.Equal(design.X - 5, Bar(view, 0).X);
				Assert.Equal(build.Right + 5, Bar(view, 0).Right);
				var done = Bar(view, 3);
				Assert.Equal(10, done.Width);
				Assert.Equal((int)view.GetXCoordinate(view.GetStart(3)), done.X + 5);

				Assert.Equal(Schedule.Default.GetFinish(Monday(8), 8), view.GetFinish(1));
				Assert.Equal(Monday(8), view.GetProjectStart());
				Assert.Equal(view.GetFinish(3), view.GetProjectFinish());

				using (var bitmap = DrawArea(view))
				{
					int middle = design.Y + design.Height / 2;
					// The completed half of the first bar is drawn darker than the rest.
					Assert.True(bitmap.GetPixel(design.X + 6, middle).GetBrightness() < bitmap.GetPixel(design.Right - 4, middle).GetBrightness());
					// The assignment label is written after the bar's end.
					Assert.Contains(Enumerable.Range(design.Right + 4, 20), x => bitmap.GetPixel(x, middle).GetBrightness() < 0.5f);
				}
			}
		}
	}
}
