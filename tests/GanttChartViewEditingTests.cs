using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static DalvoZa.ProjectDataControlLibrary.Tests.GanttChartHost;

namespace DalvoZa.ProjectDataControlLibrary.Tests
{
	/// <summary>
	/// Drives the chart as a user does, with pointer and keyboard input that xdotool synthesizes on
	/// the test's X display while the message loop runs.
	/// </summary>
	public class GanttChartViewEditingTests
	{
		/// <summary>
		/// Runs xdotool with the commands while the message loop runs, and gives its output.
		/// </summary>
		internal static string Xdo(string commands)
		{
			using (var process = Process.Start(new ProcessStartInfo("xdotool", commands) { UseShellExecute = false, RedirectStandardOutput = true }))
			{
				var output = process.StandardOutput.ReadToEndAsync();
				Pump(() => process.HasExited);
				Settle();
				return output.Result;
			}
		}

		internal static Point Middle(Rectangle r)
		{
			return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
		}

		/// <summary>
		/// Presses the left button at the path's first point (area coordinates), moves along the
		/// path in steps and releases at its last point.
		/// </summary>
		static void Drag(GanttChartArea area, params Point[] path)
		{
			var points = path.Select(area.PointToScreen).ToList();
			var moves = string.Concat(points.Zip(points.Skip(1), (a, b) => string.Concat(Enumerable.Range(1, 6).Select(i =>
				string.Format(" mousemove {0} {1} sleep 0.05", a.X + (b.X - a.X) * i / 6, a.Y + (b.Y - a.Y) * i / 6)))));
			Xdo(string.Format("mousemove {0} {1} sleep 0.1 mousedown 1 sleep 0.1{2} mouseup 1", points[0].X, points[0].Y, moves));
		}

		/// <summary>
		/// Notes the visible drop-down that the message loop dispatches to: the menu on screen.
		/// </summary>
		sealed class MenuWatch : IMessageFilter
		{
			public ToolStripDropDown Menu;

			public bool PreFilterMessage(ref Message m)
			{
				var menu = Control.FromHandle(m.HWnd) as ToolStripDropDown;
				if (menu != null && menu.Visible)
					Menu = menu;
				return false;
			}
		}

		/// <summary>
		/// Right-clicks the area at the point and returns the menu that opened, or null.
		/// </summary>
		static ToolStripDropDown RightClick(GanttChartArea area, Point at)
		{
			var watch = new MenuWatch();
			Application.AddMessageFilter(watch);
			var p = area.PointToScreen(at);
			Xdo(string.Format("mousemove {0} {1} click 3", p.X, p.Y));
			Application.RemoveMessageFilter(watch);
			return watch.Menu;
		}

		/// <summary>
		/// Right-clicks the area at the point and clicks the item of the menu at the index.
		/// </summary>
		static void Choose(GanttChartArea area, Point at, int index)
		{
			var menu = RightClick(area, at);
			var p = menu.PointToScreen(Middle(menu.Items[index].Bounds));
			Xdo(string.Format("mousemove {0} {1} click 1", p.X, p.Y));
		}

		static readonly DateTime Wednesday = Monday(48 + 8);

		[Fact]
		public void DraggingABarMovesItsStart()
		{
			using (var host = new GanttChartHost(v => v.AllowGanttUpdateStart = false, new TestTask { Name = "A", Start = Wednesday, Work = 8 }))
			{
				var middle = Middle(Bar(host.View, 0));
				Drag(host.View.GanttChartArea, middle, middle + new Size(48, 0));
				Assert.Equal(Wednesday, host.Tasks[0].Start);

				// Two working days later, snapped to the day on the Weeks scale.
				host.View.AllowGanttUpdateStart = true;
				Drag(host.View.GanttChartArea, middle, middle + new Size(48, 0));
				Assert.Equal(Monday(96), host.Tasks[0].Start);
			}
		}

		[Fact]
		public void DraggingTheBarEndChangesWork()
		{
			using (var host = new GanttChartHost(v => v.AllowGanttUpdateWork = false, new TestTask { Name = "A", Start = Wednesday, Work = 8 }))
			{
				Func<Point> end = () => new Point(Bar(host.View, 0).Right - 1, Middle(Bar(host.View, 0)).Y);
				Drag(host.View.GanttChartArea, end(), end() + new Size(24, 0));
				Assert.Equal(8, host.Tasks[0].Work);

				host.View.AllowGanttUpdateWork = true;
				Drag(host.View.GanttChartArea, end(), end() + new Size(24, 0));
				Assert.Equal(16, host.Tasks[0].Work);
			}
		}

		[Fact]
		public void DraggingTheCompletedEdgeChangesCompletedWork()
		{
			using (var host = new GanttChartHost(v => { v.AllowGanttUpdateCompletedWork = false; v.UpdateScaleType = UpdateScaleType.Hour; }, new TestTask { Name = "A", Start = Wednesday, Work = 8, CompletedWork = 4 }))
			{
				Func<Point> edge = () => new Point(Bar(host.View, 0).X + 12, Middle(Bar(host.View, 0)).Y);
				Drag(host.View.GanttChartArea, edge(), edge() + new Size(6, 0));
				Assert.Equal(4, host.Tasks[0].CompletedWork);

				host.View.AllowGanttUpdateCompletedWork = true;
				Drag(host.View.GanttChartArea, edge(), edge() + new Size(6, 0));
				Assert.Equal(6, host.Tasks[0].CompletedWork);
			}
		}

		[Fact]
		public void DraggingAMarkerMovesIt()
		{
			using (var images = new ImageList())
			{
				images.Images.Add(new Bitmap(8, 8));
				var task = new TestTask { Name = "A", Start = Wednesday, Work = 8 };
				task.Markers.Add(2, 0);
				using (var host = new GanttChartHost(v => { v.MarkersMember = "Markers"; v.MarkersImageList = images; v.UpdateScaleType = UpdateScaleType.Hour; v.AllowGanttUpdateMarkerPositions = false; }, task))
				{
					Func<Point> marker = () => new Point(Bar(host.View, 0).X + 6, Middle(Bar(host.View, 0)).Y);
					Drag(host.View.GanttChartArea, marker(), marker() + new Size(9, 0));
					Assert.Equal(new[] { 2.0 }, task.Markers.Keys);

					host.View.AllowGanttUpdateMarkerPositions = true;
					Drag(host.View.GanttChartArea, marker(), marker() + new Size(9, 0));
					Assert.Equal(new[] { 5.0 }, task.Markers.Keys);
					Assert.Equal(0, task.Markers[5]);
				}
			}
		}

		[Fact]
		public void DroppingABarOnAnotherAddsAPredecessorWhereAllowed()
		{
			using (var host = new GanttChartHost(v => v.AllowGanttUpdateDependencies = false,
				new TestTask { Name = "A", IndentLevel = 0, Start = Wednesday, Work = 8 },
				new TestTask { Name = "P", IndentLevel = 0 },
				new TestTask { Name = "B", IndentLevel = 1, Start = Wednesday, Work = 8 },
				new TestTask { Name = "C", IndentLevel = 1, Start = Wednesday, Work = 8 }))
			{
				Action<int, int> drop = (from, to) => Drag(host.View.GanttChartArea, Middle(Bar(host.View, from)), Middle(Bar(host.View, to)));
				drop(0, 2);
				Assert.Null(host.Tasks[2].Predecessors);

				host.View.AllowGanttUpdateDependencies = true;
				drop(0, 2);
				Assert.Equal("1", host.Tasks[2].Predecessors);
				Assert.Equal(Wednesday, host.Tasks[0].Start);
				// B on A would close a cycle, and a parent cannot link to its own child.
				drop(2, 0);
				Assert.Null(host.Tasks[0].Predecessors);
				drop(1, 2);
				Assert.Equal("1", host.Tasks[2].Predecessors);
				// A, moved along its row first, on the parent of B, which waits for A already.
				var a = Middle(Bar(host.View, 0));
				Drag(host.View.GanttChartArea, a, a + new Size(6, 0), Middle(Bar(host.View, 1)));
				Assert.Equal("1", host.Tasks[1].Predecessors);
			}
		}

		[Fact]
		public void DraggingToTheBottomEdgeScrollsOnlyWhatDoesNotFit()
		{
			using (var host = new GanttChartHost(Enumerable.Range(1, 7).Select(i => new TestTask { Name = "T" + i, Start = Wednesday, Work = 8 }).ToArray()))
			{
				var view = host.View;
				var area = view.GanttChartArea;
				// A bar held for a while at the bottom edge, then dropped there.
				Action<int> dragDown = rowIndex =>
				{
					var bar = Middle(Bar(view, rowIndex));
					var edge = new Point(bar.X, area.Height - 5);
					Drag(area, bar, edge, edge + new Size(0, 1), edge, edge + new Size(0, 1), edge);
				};
				dragDown(4);
				Assert.Equal(0, view.GanttChartVerticalScrollBar.Value);
				var docs = Middle(Bar(view, 4));
				Assert.Equal(4, view.GanttChartAreaHitTest(docs.X, docs.Y).RowIndex);

				// Rows past the view's end are scrolled into it.
				foreach (var i in Enumerable.Range(8, 30))
					host.Tasks.Add(new TestTask { Name = "T" + i, Start = Wednesday, Work = 8 });
				Settle();
				dragDown(0);
				Assert.True(view.GanttChartVerticalScrollBar.Value > 0);
			}
		}

		[Fact]
		public void RightClickingADependencyLineDeletesIt()
		{
			using (var host = new GanttChartHost(
				new TestTask { Name = "A", Start = Wednesday, Work = 8 },
				new TestTask { Name = "B", Start = Wednesday, Work = 8, Predecessors = "1" }))
			{
				var view = host.View;
				var line = (from x in Enumerable.Range(Bar(view, 0).Right, 30)
							from y in Enumerable.Range(Bar(view, 0).Y, 30)
							where view.GanttChartAreaDependencyHitTest(x, y).Type == GanttChartDependencyHitTestType.DependencyLine
							select new Point(x, y)).First();
				Choose(view.GanttChartArea, line, 0);
				Assert.Equal("", host.Tasks[1].Predecessors);
			}
		}

		[Fact]
		public void RightClickingABarEditsMarkersInterruptionsAndAssignments()
		{
			using (var images = new ImageList())
			{
				images.Images.Add(new Bitmap(8, 8));
				images.Images.Add(new Bitmap(8, 8));
				var task = new TestTask { Name = "A", Start = Wednesday, Work = 8, Resources = "Anna" };
				using (var host = new GanttChartHost(v =>
				{
					v.MarkersMember = "Markers";
					v.MarkersImageList = images;
					v.InterruptionsMember = "Interruptions";
					v.AvailableInterruptionTypes.AddRange(new[] { 2.0, 4.0 });
					v.AvailableResources.AddRange(new[] { "Anna", "Ben" });
					v.UpdateScaleType = UpdateScaleType.Hour;
				}, task))
				{
					var area = host.View.GanttChartArea;
					var bar = Bar(host.View, 0);
					Func<double, Point> at = work => new Point(bar.X + (int)(work * 3), Middle(bar).Y);
					// Marker images, then a separator and the interruption types; the image in use
					// is checked and removes the marker.
					Choose(area, at(2), 1);
					Assert.Equal(1, task.Markers[2]);
					Choose(area, at(2), 1);
					Assert.Empty(task.Markers);

					Choose(area, at(4), 3);
					Assert.Equal(2, task.Interruptions[4]);
					// Within the pause the work position is that of the interruption, whose type
					// is checked: no marker images then.
					Choose(area, at(5), 1);
					Assert.Equal(4, task.Interruptions[4]);
					Choose(area, at(5), 1);
					Assert.Empty(task.Interruptions);

					// After the bar's end, the resources toggle the assignments.
					Choose(area, new Point(bar.Right + 20, Middle(bar).Y), 1);
					Assert.Equal("Anna, Ben", task.Resources);
					Choose(area, new Point(bar.Right + 20, Middle(bar).Y), 0);
					Assert.Equal("Ben", task.Resources);

					host.View.GanttContextMenuOpening += (sender, e) => e.Cancel = true;
					Assert.Null(RightClick(area, at(2)));
				}
			}
		}

		[Fact]
		public void HoveringABarShowsItsToolTip()
		{
			using (var host = new GanttChartHost(v => v.ToolTipMember = "ToolTip", new TestTask { Name = "A", Start = Wednesday, Work = 8, ToolTip = "Design notes" }))
			{
				var area = host.View.GanttChartArea;
				// The tip is a window of its own, titled with its text.
				Func<Point, bool> shownAfterMovingTo = at =>
				{
					var p = area.PointToScreen(at);
					Xdo(string.Format("mousemove {0} {1}", p.X, p.Y));
					return Xdo("search --onlyvisible --name \"^Design notes$\"").Trim() != "";
				};
				Assert.True(shownAfterMovingTo(Middle(Bar(host.View, 0))));
				Assert.False(shownAfterMovingTo(new Point(Middle(Bar(host.View, 0)).X, area.Height - 10)));
			}
		}

		/// <summary>
		/// Clicks the cell of the row in the column bound to the member, types the text and commits it
		/// by clicking into another row.
		/// </summary>
		static void TypeIntoCell(GanttChartHost host, int rowIndex, string member, string text)
		{
			var column = host.Grid.Columns.Cast<DataGridViewColumn>().First(c => c.DataPropertyName == member);
			Point cell = host.Grid.PointToScreen(Middle(host.Grid.GetCellDisplayRectangle(column.Index, rowIndex, false))),
				other = host.Grid.PointToScreen(Middle(host.Grid.GetCellDisplayRectangle(0, rowIndex == 0 ? 1 : 0, false)));
			Xdo(string.Format("windowfocus {0} mousemove {1} {2} click 1", host.Form.Handle, cell.X, cell.Y));
			Xdo(string.Format("type {0}", text));
			Xdo(string.Format("mousemove {0} {1} click 1", other.X, other.Y));
		}

		[Fact]
		public void EditingTheGridRollsUpAndReschedules()
		{
			// A table raises the list change that an edit ends with, as a list of plain objects
			// does not.
			var table = new System.Data.DataTable();
			table.Columns.Add("Name");
			table.Columns.Add("IndentLevel", typeof(int));
			table.Columns.Add("Start", typeof(DateTime));
			table.Columns.Add("Work", typeof(double));
			table.Columns.Add("Predecessors");
			table.Rows.Add("P", 0);
			table.Rows.Add("A", 1, Wednesday, 8.0);
			table.Rows.Add("B", 1, Wednesday, 8.0, "2");
			using (var host = new GanttChartHost())
			{
				host.View.DataSource = table;
				TypeIntoCell(host, 0, "Work", "40");
				Assert.Equal(16.0, table.Rows[0]["Work"]);

				// The parent sums its leaves, and B starts after A's new finish.
				TypeIntoCell(host, 1, "Work", "16");
				Assert.Equal(new object[] { 24.0, 16.0 }, new[] { table.Rows[0]["Work"], table.Rows[1]["Work"] });
				Assert.Equal(Monday(104), table.Rows[2]["Start"]);

				host.View.AllowUpdateParentTasks = true;
				TypeIntoCell(host, 0, "Work", "40");
				Assert.Equal(40.0, table.Rows[0]["Work"]);

				host.View.AllowTreeUpdate = false;
				TypeIntoCell(host, 1, "Work", "8");
				Assert.Equal(16.0, table.Rows[1]["Work"]);
			}
		}
	}
}
