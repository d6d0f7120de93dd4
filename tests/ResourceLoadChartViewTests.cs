using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DalvoZa.ProjectDataControlLibrary.ResourceLoad;
using Xunit;
using static DalvoZa.ProjectDataControlLibrary.Tests.GanttChartHost;

namespace DalvoZa.ProjectDataControlLibrary.Tests
{
	using HitTestInfo = ResourceLoad.HitTestInfo;

	public class ResourceLoadChartViewTests
	{
		static TestTask Plan(string name, int level, DateTime start, double work, string resources, double completedWork = 0)
		{
			return new TestTask { Name = name, IndentLevel = level, Start = start, Work = work, CompletedWork = completedWork, Resources = resources };
		}

		/// <summary>
		/// A form holding a view bound to the tasks, created the way a user's program creates it: the
		/// licence notice that the constructor shows is answered with OK and its text kept.
		/// </summary>
		sealed class Harness : IDisposable
		{
			public readonly Form Form = new Form { Width = 900, Height = 320 };
			public readonly ResourceLoadChartView View;
			public readonly List<string> Notices = new List<string>();

			public Harness(BindingList<TestTask> tasks, string resourceName)
			{
				using (var answer = new Timer { Interval = 20 })
				{
					answer.Tick += (sender, e) => AnswerNotice();
					answer.Start();
					View = new ResourceLoadChartView();
					// The rebuild that the constructor started asynchronously ends first, so that
					// the synchronous rebuilds after loading are not dropped while it runs.
					Settle();
				}
				View.UseAsynchronousOperations = false;
				View.Dock = DockStyle.Fill;
				View.IndentLevelMember = "IndentLevel";
				View.StartMember = "Start";
				View.WorkMember = "Work";
				View.CompletedWorkMember = "CompletedWork";
				View.ResourcesMember = "Resources";
				View.CurrentDate = Monday(0);
				View.ResourceName = resourceName;
				View.DataSource = tasks;
				bool loaded = false;
				View.InnerControlsLoaded += (sender, e) => loaded = true;
				Form.Controls.Add(View);
				Form.Show();
				Pump(() => loaded);
				Settle();
			}

			// Closes the open message box as its OK button would, keeping the text it shows.
			void AnswerNotice()
			{
				foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
				{
					if (!open.GetType().Name.Contains("MessageBox"))
						continue;
					Notices.Add(String.Join(" ", open.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
						.Where(field => field.FieldType == typeof(string)).Select(field => field.GetValue(open))));
					var ok = open.Controls.OfType<Button>().FirstOrDefault(button => button.DialogResult == DialogResult.OK);
					if (ok != null)
						ok.PerformClick();
					else
						open.Close();
				}
			}

			public int Height { get { return View.ResourceLoadChartArea.Height; } }

			// What lies in the chart area at the given hour, y pixels from the top.
			public HitTestInfo At(DateTime hour, int y)
			{
				return View.ResourceLoadChartAreaHitTest((int)View.GetXCoordinate(hour) + 1, y);
			}

			// The bars at the top and at the bottom of the hour.
			public ResourceLoadChartHitTestType[] Bars(DateTime hour)
			{
				return new[] { At(hour, 1).Type, At(hour, Height - 2).Type };
			}

			public void Dispose()
			{
				Form.Dispose();
			}
		}

		const ResourceLoadChartHitTestType None = ResourceLoadChartHitTestType.None;
		const ResourceLoadChartHitTestType Load = ResourceLoadChartHitTestType.WorkLoadArea;
		const ResourceLoadChartHitTestType Overload = ResourceLoadChartHitTestType.WorkOverloadArea;
		const ResourceLoadChartHitTestType Completed = ResourceLoadChartHitTestType.CompletedWorkArea;

		static BindingList<TestTask> Project()
		{
			return new BindingList<TestTask>
			{
				Plan("Project", 0, Monday(8), 16, "Anna, Dora"),
				Plan("Plan", 1, Monday(8), 4, "Anna", 2),
				Plan("Draft", 1, Monday(8), 8, "Anna, Ben"),
			};
		}

		[Fact]
		public void ChosenResourceGetsLoadOverloadAndCompletedBars()
		{
			using (var harness = new Harness(Project(), "Anna"))
			{
				// 08-12: Plan and Draft overlap (200%, over the 150% top), Plan's first two hours done.
				foreach (int hour in new[] { 8, 9 })
					Assert.Equal(new[] { Overload, Completed }, harness.Bars(Monday(hour)));
				foreach (int hour in new[] { 10, 11 })
					Assert.Equal(new[] { Overload, Load }, harness.Bars(Monday(hour)));
				// 13-17: Draft alone, 100%; the parent counts only once ExcludeParentTasks is off.
				foreach (int hour in new[] { 13, 14, 15, 16 })
					Assert.Equal(new[] { None, Load }, harness.Bars(Monday(hour)));
				Assert.Equal(150m, harness.At(Monday(13), 0).PercentValue);
				harness.View.ExcludeParentTasks = false;
				Assert.Equal(new[] { Overload, Load }, harness.Bars(Monday(13)));
			}
		}

		[Fact]
		public void ComboBoxListsResourcesOfLeafTasksAndPicksOne()
		{
			using (var harness = new Harness(Project(), "Anna"))
			{
				var comboBox = harness.View.AvailableResourcesComboBox;
				Assert.Equal(new[] { "Anna", "Ben" }, comboBox.Items.Cast<string>());
				Assert.Equal("Anna", comboBox.SelectedItem);
				comboBox.SelectedItem = "Ben";
				Assert.Equal("Ben", harness.View.ResourceName);
				Assert.Equal(new[] { None, Load }, harness.Bars(Monday(8)));
				harness.View.ExcludeParentTasks = false;
				Assert.Equal(new[] { "Anna", "Ben", "Dora" }, comboBox.Items.Cast<string>());
			}
		}

		[Fact]
		public void PickedResourceStaysPickedWhenAnEarlierNameGoes()
		{
			var tasks = new BindingList<TestTask> { Plan("Draft", 0, Monday(8), 4, "Mia"), Plan("Review", 0, Monday(13), 4, "Tom"), Plan("Call", 0, Monday(8), 4, "Tom, Eve") };
			using (var harness = new Harness(tasks, "Mia"))
			{
				var comboBox = harness.View.AvailableResourcesComboBox;
				comboBox.SelectedItem = "Tom";
				tasks.RemoveAt(2);
				Assert.Equal(new[] { "Mia", "Tom" }, comboBox.Items.Cast<string>());
				Assert.Equal("Tom", comboBox.SelectedItem);
				Assert.Equal("Tom", harness.View.ResourceName);
				Assert.Equal(new[] { None, None }, harness.Bars(Monday(8)));
				Assert.Equal(new[] { None, Load }, harness.Bars(Monday(13)));
			}
		}

		[Fact]
		public void PercentBoundsRejectCrossingValues()
		{
			using (var harness = new Harness(Project(), "Anna"))
			{
				var view = harness.View;
				Assert.Equal("MinimumPercentValue", Assert.Throws<ArgumentOutOfRangeException>(() => view.MinimumPercentValue = 150).ParamName);
				Assert.Equal("MaximumPercentValue", Assert.Throws<ArgumentOutOfRangeException>(() => view.MaximumPercentValue = 0).ParamName);
				Assert.Equal(new[] { 0m, 150m }, new[] { view.MinimumPercentValue, view.MaximumPercentValue });
				// Moving the range up takes the maximum first.
				view.MaximumPercentValue = 300;
				view.MinimumPercentValue = 100;
				int height = view.ResourceLoadScaleArea.Height;
				Assert.Equal(300m, view.ResourceLoadScaleAreaHitTest(0, 0).PercentValue);
				Assert.Equal(100m, view.ResourceLoadScaleAreaHitTest(0, height).PercentValue);
				Assert.Equal(200m, Math.Round(view.ResourceLoadScaleAreaHitTest(0, height / 2).PercentValue));
				// 200% now lies half way up: the overload bar (200% over 100%) starts there.
				Assert.Equal(new[] { None, Overload }, new[] { harness.At(Monday(8), harness.Height / 2 - 2).Type, harness.At(Monday(8), harness.Height / 2 + 2).Type });
			}
		}

		[Fact]
		public void HeaderRowsAndScaleTypeAndCurrentDateMoveTheChart()
		{
			using (var harness = new Harness(Project(), "Anna"))
			{
				var view = harness.View;
				int x = (int)view.GetXCoordinate(Monday(13)) + 1;
				var primary = view.ResourceLoadChartHeaderHitTest(x, 1);
				var secondary = view.ResourceLoadChartHeaderHitTest(x, view.ResourceLoadChartHeader.Height - 2);
				Assert.Equal(ResourceLoadChartHitTestType.PrimaryTimeScaleArea, primary.Type);
				Assert.Equal(ResourceLoadChartHitTestType.SecondaryTimeScaleArea, secondary.Type);
				Assert.Equal(Monday(13), secondary.DateTime.Date.AddHours(secondary.DateTime.Hour));
				// Weeks: 3 pixels an hour, 8 shown hours a day; Days: 20 pixels an hour.
				Assert.Equal(new[] { 0f, 3f, 24f }, new[] { view.GetXCoordinate(Monday(8)), view.GetXCoordinate(Monday(9)), view.GetXCoordinate(Monday(24 + 8)) });
				view.ScaleType = ScaleType.Days;
				Assert.Equal(20f, view.GetXCoordinate(Monday(9)));
				Assert.Equal(new[] { Overload, Completed }, harness.Bars(Monday(9)));
				// Moving on a day moves Monday off the chart and Tuesday to its start.
				view.CurrentDate = Monday(24);
				Assert.Equal(0f, view.GetXCoordinate(Monday(24 + 8)));
			}
		}

		[Fact]
		public void NoticeShowsWhenCreatedFromAnotherAssembly()
		{
			using (var harness = new Harness(Project(), "Anna"))
			{
				var notice = Assert.Single(harness.Notices);
				Assert.Contains(typeof(ResourceLoadChartView).FullName + " control is not licensed", notice);
			}
		}

		[Fact]
		public void BoundListChangesUpdateLoads()
		{
			var tasks = new BindingList<TestTask> { Plan("Draft", 0, Monday(8), 8, "Anna"), Plan("Review", 0, Monday(8), 8, "Ben") };
			using (var harness = new Harness(tasks, "Anna"))
			{
				Assert.Equal(new[] { None, Load }, harness.Bars(Monday(8)));
				// Inserted before the others: the cached tasks move down with their items.
				tasks.Insert(0, Plan("Plan", 0, Monday(8), 4, "Anna"));
				Assert.Equal(new[] { Overload, Load }, harness.Bars(Monday(8)));
				Assert.Equal(new[] { None, Load }, harness.Bars(Monday(13)));
				tasks[0] = Plan("Plan", 0, Monday(13), 4, "Anna");
				Assert.Equal(new[] { None, Load }, harness.Bars(Monday(8)));
				Assert.Equal(new[] { Overload, Load }, harness.Bars(Monday(13)));
				tasks.RemoveAt(1);
				Assert.Equal(new[] { None, None }, harness.Bars(Monday(8)));
				Assert.Equal(new[] { None, Load }, harness.Bars(Monday(13)));
			}
		}
	}
}
