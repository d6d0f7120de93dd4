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
		// A parent with two leaves, the second after the first, and a milestone two working hours
		// after both.
		static TestTask[] Project()
		{
			return new[]
			{
				new TestTask { Name = "Project", IndentLevel = 0 },
				new TestTask { Name = "Design", IndentLevel = 1, Start = Monday(8), Work = 8, CompletedWork = 4, Resources = "Anna" },
				new TestTask { Name = "Build", IndentLevel = 1, Start = Monday(8), Work = 4, Predecessors = "2", Resources = "Ben" },
				new TestTask { Name = "Done", IndentLevel = 1, Start = Monday(8), Work = 0, Predecessors = "3+2" },
			};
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
				Assert.Equal(design.X - 5, Bar(view, 0).X);
				var done = Bar(view, 3);
				Assert.Equal(done.Right, Bar(view, 0).Right);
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
					// A dotted line separates each shown row from the one above it.
					int rowTop = view.GetYCoordinate(2);
					Assert.True(Enumerable.Range(bitmap.Width - 100, 90).Count(x => bitmap.GetPixel(x, rowTop).GetBrightness() < 0.3f) > 20);
				}
			}
		}

		[Fact]
		public void TimeScaleFollowsScaleTypeCurrentDateAndNonworkingDays()
		{
			using (var host = new GanttChartHost(Project()))
			{
				var view = host.View;
				view.ScaleType = ScaleType.Days;
				Assert.Equal(20f, view.HourScale);
				int x = (int)view.GetXCoordinate(Monday(32)) + 10;
				var date = view.GanttChartHeaderHitTest(x, 5);
				Assert.Equal(GanttChartHitTestType.HeaderDateArea, date.Type);
				Assert.Equal(Monday(32.5), date.DateTime);
				Assert.Equal(GanttChartHitTestType.HeaderDayTimeArea, view.GanttChartHeaderHitTest(x, view.GanttChartHeader.Height - 5).Type);

				// The chart starts at the current date.
				view.CurrentDate = Monday(24);
				Assert.Equal(0f, view.GetXCoordinate(Monday(32)));

				// Saturday and Sunday daytime hours are shown until nonworking days are hidden.
				view.ScaleType = ScaleType.Weeks;
				view.CurrentDate = Monday(0);
				Assert.Equal(8 * 3 * 3, view.GetXCoordinate(Monday(7 * 24 + 8)) - view.GetXCoordinate(Monday(4 * 24 + 8)));
				view.ShowNonworkingDays = false;
				Assert.Equal(8 * 3, view.GetXCoordinate(Monday(7 * 24 + 8)) - view.GetXCoordinate(Monday(4 * 24 + 8)));
			}
		}

		[Fact]
		public void CollapsingAndIndentingChangeTheTree()
		{
			using (var host = new GanttChartHost(Project()))
			{
				var view = host.View;
				host.Grid.SetIsExpanded(0, false);
				Settle();
				Assert.False(host.Grid.Rows[2].Visible);
				Assert.Empty(view.GetVisibleTaskRectangles(2));
				host.Grid.SetIsExpanded(0, true);
				Settle();
				Assert.True(host.Grid.Rows[2].Visible);
				Assert.NotEmpty(view.GetVisibleTaskRectangles(2));

				// Indenting Build under Design makes Design a parent that rolls Build up.
				host.Tasks[2].IndentLevel = 2;
				host.Tasks.ResetItem(2);
				Settle();
				Assert.True(host.Grid.HasChildRows(1));
				Assert.Equal(4d, host.Tasks[1].Work);
			}
		}

		[Fact]
		public void ParentRowsAreBoldWhileFontsAreManaged()
		{
			Func<GanttChartHost, bool[]> bold = host => new[] { 0, 1 }.Select(i => host.Grid.Rows[i].Cells[0].Style.Font != null && host.Grid.Rows[i].Cells[0].Style.Font.Bold).ToArray();
			using (var host = new GanttChartHost(Project()))
				Assert.Equal(new[] { true, false }, bold(host));
			using (var host = new GanttChartHost(v => v.AutoManageParentTaskFont = false, Project()))
				Assert.Equal(new[] { false, false }, bold(host));
		}

		[Fact]
		public void BindingAndListEditsKeepTasksScheduled()
		{
			var project = Project().ToList();
			project.Add(new TestTask { Name = "Docs", IndentLevel = 0, Start = Monday(8), Work = 4, Predecessors = "3+4" });
			using (var host = new GanttChartHost(project.ToArray()))
			{
				var tasks = host.Tasks;
				Assert.Equal(Monday(8), tasks[0].Start);
				Assert.Equal(12d, tasks[0].Work);
				Assert.Equal(4d, tasks[0].CompletedWork);
				Assert.Equal(Monday(24 + 8), tasks[2].Start);
				Assert.Equal(Monday(24 + 15), tasks[3].Start);

				tasks[1].Work = 16;
				tasks.ResetItem(1);
				Settle();
				Assert.Equal(Monday(48 + 8), tasks[2].Start);
				Assert.Equal(20d, tasks[0].Work);
				// Each successor of Build waits for its own lag alone: Docs four hours after
				// Build's finish, Wednesday 12:00, so on Thursday morning.
				Assert.Equal(Monday(72 + 8), tasks[4].Start);

				tasks.Insert(1, new TestTask { Name = "Plan", IndentLevel = 1, Start = Monday(8), Work = 2 });
				Settle();
				Assert.Equal("3", tasks[3].Predecessors);
				tasks.RemoveAt(1);
				Settle();
				Assert.Equal("2", tasks[2].Predecessors);

				// A link to the last row follows it when an earlier row goes, also when the grid has
				// no new-row line after it.
				host.Grid.AllowUserToAddRows = false;
				tasks[3].Predecessors = "3, 5";
				tasks.ResetItem(3);
				Settle();
				tasks.RemoveAt(1);
				Settle();
				Assert.Equal("2, 4", tasks[2].Predecessors);
			}
		}

		[Fact]
		public void InvalidLinksAndValuesAreCorrected()
		{
			var project = Project();
			project[1].Predecessors = "1, 3";
			project[1].Work = -4;
			project[2].CompletedWork = 10;
			using (var host = new GanttChartHost(project))
			{
				// The link to the parent and the one closing a cycle with Build are dropped.
				Assert.Equal(string.Empty, host.Tasks[1].Predecessors);
				Assert.Equal("2", host.Tasks[2].Predecessors);
				Assert.Equal(0d, host.Tasks[1].Work);
				Assert.Equal(4d, host.Tasks[2].CompletedWork);
			}
		}

		[Fact]
		public void CriticalTasksEndTheProject()
		{
			var project = Project().ToList();
			project[3].Predecessors = "3";
			project.Add(new TestTask { Name = "Docs", IndentLevel = 1, Start = Monday(8), Work = 4 });
			using (var host = new GanttChartHost(project.ToArray()))
			{
				var view = host.View;
				var finish = view.GetProjectFinish();
				Assert.All(new[] { 0, 1, 2, 3 }, i => Assert.True(view.IsCritical(i, finish, null, 0)));
				Assert.False(view.IsCritical(4, finish, null, 0));
				// A finish constraint or a tolerance makes a task with slack critical too.
				Assert.True(view.IsCritical(4, finish, new System.Collections.Generic.Dictionary<int, DateTime> { { 4, Monday(12) } }, 0));
				Assert.True(view.IsCritical(4, finish, null, 16));
			}
		}

		[Fact]
		public void HitTestsFindBarsAndDependencyLines()
		{
			var project = Project().ToList();
			project.Add(new TestTask { Name = "Docs", IndentLevel = 1, Start = Monday(9), Work = 4, Predecessors = "2SS, 3FF" });
			using (var host = new GanttChartHost(project.ToArray()))
			{
				var view = host.View;
				var design = Bar(view, 1);
				var hit = view.GanttChartAreaHitTest((int)view.GetXCoordinate(Monday(10)), design.Y + 2);
				Assert.Equal(GanttChartHitTestType.TaskArea, hit.Type);
				Assert.Equal(1, hit.RowIndex);
				Assert.Equal(2d, hit.WorkPosition, 3);
				Assert.Equal(GanttChartHitTestType.None, view.GanttChartAreaHitTest(10, view.GetYCoordinate(5) + 30).Type);

				// The link from Design's end drops into Build from above.
				var link = view.GanttChartAreaDependencyHitTest(Bar(view, 2).X + 5, view.GetYCoordinate(2));
				Assert.Equal(GanttChartDependencyHitTestType.DependencyLine, link.Type);
				Assert.Equal(2, link.RowIndex);
				Assert.Equal(1, link.PredecessorRowIndex);
				Assert.Equal(DependencyType.FinishStart, link.DependencyType);
				Assert.Equal(-1, view.GanttChartAreaDependencyHitTest(design.X + 2, design.Y + 2).RowIndex);

				// Start-start and finish-finish links end in a short run back into the bar's middle,
				// from before its start and after its finish.
				var docs = Bar(view, 4);
				int docsMiddle = docs.Y + docs.Height / 2;
				var startStart = view.GanttChartAreaDependencyHitTest(docs.X - 2, docsMiddle);
				Assert.Equal(new[] { 4, 1 }, new[] { startStart.RowIndex, startStart.PredecessorRowIndex });
				var finishFinish = view.GanttChartAreaDependencyHitTest(docs.Right + 2, docsMiddle);
				Assert.Equal(new[] { 4, 2 }, new[] { finishFinish.RowIndex, finishFinish.PredecessorRowIndex });
				Assert.Equal(DependencyType.FinishFinish, finishFinish.DependencyType);
			}
		}
	}
}
