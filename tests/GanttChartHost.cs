using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DalvoZa.ProjectDataControlLibrary.Tests
{
	/// <summary>
	/// A task as a user binds it: every member is a plain property.
	/// </summary>
	public class TestTask
	{
		public string Name { get; set; }
		public int IndentLevel { get; set; }
		public DateTime Start { get; set; }
		public double Work { get; set; }
		public double CompletedWork { get; set; }
		public string Predecessors { get; set; }
		public string Resources { get; set; }
		public string ToolTip { get; set; }
		public Dictionary<double, int> Markers { get; set; } = new Dictionary<double, int>();
		public Dictionary<double, double> Interruptions { get; set; } = new Dictionary<double, double>();
	}

	/// <summary>
	/// A form holding a GanttChartView bound to a list of test tasks, shown and loaded as a host
	/// program would do it.
	/// </summary>
	public sealed class GanttChartHost : IDisposable
	{
		/// <summary>Monday, 14 December 2026, at the given hour.</summary>
		public static DateTime Monday(double hour)
		{
			return new DateTime(2026, 12, 14).AddHours(hour);
		}

		public readonly Form Form = new Form { Width = 1000, Height = 500 };
		public readonly GanttChartView View = new GanttChartView { Dock = DockStyle.Fill, UseAsynchronousOperations = false };
		public readonly BindingList<TestTask> Tasks;

		public GanttChartHost(params TestTask[] tasks) : this(null, tasks)
		{
		}

		public GanttChartHost(Action<GanttChartView> setUp, params TestTask[] tasks)
		{
			// The rebuild that the constructor started asynchronously ends first, so that the
			// synchronous rebuilds after loading are not dropped while it runs.
			Settle();
			Tasks = new BindingList<TestTask>(new List<TestTask>(tasks));
			View.IndentLevelMember = "IndentLevel";
			View.StartMember = "Start";
			View.WorkMember = "Work";
			View.CompletedWorkMember = "CompletedWork";
			View.PredecessorsMember = "Predecessors";
			View.ResourcesMember = "Resources";
			View.CurrentDate = Monday(0);
			if (setUp != null)
				setUp(View);
			View.DataSource = Tasks;
			bool loaded = false;
			View.InnerControlsLoaded += delegate { loaded = true; };
			Form.Controls.Add(View);
			Form.Show();
			Pump(() => loaded);
			Settle();
		}

		public TasksTreeGrid Grid { get { return View.TasksTreeGrid; } }

		/// <summary>The first rectangle of a row's task bar in the chart area.</summary>
		public static Rectangle Bar(GanttChartView view, int rowIndex)
		{
			return view.GetVisibleTaskRectangles(rowIndex).First();
		}

		/// <summary>
		/// Runs the message loop until the condition holds, failing after ten seconds.
		/// </summary>
		public static void Pump(Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!condition() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
			Assert.True(condition());
		}

		/// <summary>
		/// Runs the message loop for a tenth of a second, so that timers of the control fire.
		/// </summary>
		public static void Settle()
		{
			DateTime end = DateTime.Now.AddMilliseconds(100);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		public void Dispose()
		{
			Form.Dispose();
		}
	}
}
