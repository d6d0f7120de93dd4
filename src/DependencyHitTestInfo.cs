/*
 * Describes what a hit test on the Gantt chart found: the region hit and, for dependency lines,
 * the task row, its predecessor's row, the dependency type and whether a line was hit. The fields
 * are set inside the library and read through the public getters.
 */
using System;

namespace DalvoZa.ProjectDataControlLibrary
{
	public enum GanttChartHitTestType
	{
		None,
		HeaderDateArea,
		HeaderDayTimeArea,
		TaskArea
	}

	public enum GanttChartDependencyHitTestType
	{
		None,
		DependencyLine
	}

	public class DependencyHitTestInfo
	{
		/// <summary>
		/// Both row indexes stay -1 unless a hit-test finds a dependency line.
		/// </summary>
		internal int rowIndex = -1;
		internal int predecessorRowIndex = -1;
		internal DependencyType dependencyType;
		internal GanttChartDependencyHitTestType type;
		internal DependencyHitTestInfo() { }

		public int RowIndex { get { return rowIndex; } }
		public int PredecessorRowIndex { get { return predecessorRowIndex; } }
		public DependencyType DependencyType { get { return dependencyType; } }
		public GanttChartDependencyHitTestType Type { get { return type; } }
	}
}
