using System;
using System.ComponentModel;
using System.Windows.Forms;
using DalvoZa.ProjectDataControlLibrary;
using DalvoZa.ProjectDataControlLibrary.ResourceLoad;

namespace GanttChartExample
{
	/// <summary>
	/// A task as the example binds it: every member is a plain property.
	/// </summary>
	public class SampleTask
	{
		public string Name { get; set; }
		public int IndentLevel { get; set; }
		public DateTime Start { get; set; }
		public double Work { get; set; }
		public double CompletedWork { get; set; }
		public string Predecessors { get; set; }
		public string Resources { get; set; }
	}

	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(CreateForm());
		}

		static Form CreateForm()
		{
			DateTime monday = DateTime.Today;
			while (monday.DayOfWeek != DayOfWeek.Monday)
				monday = monday.AddDays(1);
			monday = monday.AddHours(8);

			var tasks = new BindingList<SampleTask>
			{
				new SampleTask { Name = "Website", IndentLevel = 0 },
				new SampleTask { Name = "Design", IndentLevel = 1 },
				new SampleTask { Name = "Sketches", IndentLevel = 2, Start = monday, Work = 12, CompletedWork = 12, Resources = "Anna" },
				new SampleTask { Name = "Review", IndentLevel = 2, Start = monday, Work = 4, CompletedWork = 2, Predecessors = "3", Resources = "Anna, Ben" },
				new SampleTask { Name = "Build", IndentLevel = 1 },
				new SampleTask { Name = "Pages", IndentLevel = 2, Start = monday, Work = 24, CompletedWork = 6, Predecessors = "4", Resources = "Ben" },
				new SampleTask { Name = "Tests", IndentLevel = 2, Start = monday, Work = 8, Predecessors = "6SS+4", Resources = "Carl" },
				new SampleTask { Name = "Launch", IndentLevel = 1, Start = monday, Work = 0, Predecessors = "6, 7" },
			};

			var ganttChartView = new GanttChartView();
			ganttChartView.Dock = DockStyle.Fill;
			ganttChartView.IndentLevelMember = "IndentLevel";
			ganttChartView.StartMember = "Start";
			ganttChartView.WorkMember = "Work";
			ganttChartView.CompletedWorkMember = "CompletedWork";
			ganttChartView.PredecessorsMember = "Predecessors";
			ganttChartView.ResourcesMember = "Resources";
			ganttChartView.AvailableResources.AddRange(new[] { "Anna", "Ben", "Carl" });
			ganttChartView.AvailableInterruptionTypes.AddRange(new[] { 4d, 8d });
			ganttChartView.DataSource = tasks;

			// Under the Gantt chart, the hourly load of one resource from the same tasks. Created from this
			// assembly, it shows the licensing stand-in's "not licensed" notice first: answer OK.
			var resourceLoadChartView = new ResourceLoadChartView();
			resourceLoadChartView.Dock = DockStyle.Bottom;
			resourceLoadChartView.Height = 200;
			resourceLoadChartView.IndentLevelMember = "IndentLevel";
			resourceLoadChartView.StartMember = "Start";
			resourceLoadChartView.WorkMember = "Work";
			resourceLoadChartView.CompletedWorkMember = "CompletedWork";
			resourceLoadChartView.ResourcesMember = "Resources";
			resourceLoadChartView.ResourceName = "Anna";
			resourceLoadChartView.DataSource = tasks;

			var form = new Form();
			form.Text = "Gantt chart example";
			form.Width = 1000;
			form.Height = 700;
			form.Controls.Add(ganttChartView);
			form.Controls.Add(resourceLoadChartView);
			return form;
		}
	}
}
