/*
 * Runs a Windows Forms window that shows one task table in two linked views: a Gantt chart filling
 * the window and, beneath it, the load chart of one resource. CreateForm builds the DataTable,
 * points both controls at its columns by name, binds both to it and returns the form that Main
 * runs.
 */
using System;
using System.Data;
using System.Windows.Forms;
using DalvoZa.ProjectDataControlLibrary;
using DalvoZa.ProjectDataControlLibrary.ResourceLoad;

namespace GanttChartExample
{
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
			// Moves forward to the next Monday, today included: on a Monday the loop does not run,
			// and on a Tuesday it adds six days.
			DateTime monday = DateTime.Today;
			while (monday.DayOfWeek != DayOfWeek.Monday)
				monday = monday.AddDays(1);
			// Every dated row starts at 8:00 on that Monday.
			monday = monday.AddHours(8);

			// A table reports every edit of its rows, so edits in either control reschedule the tasks.
			var tasks = new DataTable();
			tasks.Columns.Add("Name");
			tasks.Columns.Add("IndentLevel", typeof(int));
			tasks.Columns.Add("Start", typeof(DateTime));
			tasks.Columns.Add("Work", typeof(double));
			tasks.Columns.Add("CompletedWork", typeof(double));
			tasks.Columns.Add("Predecessors");
			tasks.Columns.Add("Resources");
			// Summary rows give only a name and an indent level, so their other columns stay
			// DBNull.
			tasks.Rows.Add("Website", 0);
			tasks.Rows.Add("Design", 1);
			tasks.Rows.Add("Sketches", 2, monday, 12, 12, null, "Anna");
			tasks.Rows.Add("Review", 2, monday, 4, 2, "3", "Anna, Ben");
			tasks.Rows.Add("Build", 1);
			tasks.Rows.Add("Pages", 2, monday, 24, 6, "4", "Ben");
			// SS is the short form of StartStart from DependencyType; Launch's "6, 7" lists two
			// predecessors.
			tasks.Rows.Add("Tests", 2, monday, 8, 0, "6SS+4", "Carl");
			tasks.Rows.Add("Launch", 1, monday, 0, 0, "6, 7");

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
			// The Fill control is added first because docking works from the back of the z-order:
			// the load chart takes its 200 pixels at the bottom, and the Gantt chart fills the
			// rest.
			form.Controls.Add(ganttChartView);
			form.Controls.Add(resourceLoadChartView);
			return form;
		}
	}
}
