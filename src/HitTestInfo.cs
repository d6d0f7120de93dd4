/*
 * Holds the result of a Gantt chart hit test as read-only properties, filled in by code in this
 * assembly.
 */
using System;

namespace DalvoZa.ProjectDataControlLibrary
{
	public class HitTestInfo
	{
		/// <summary>
		/// Starts at -1 and NaN below until a hit test assigns them.
		/// </summary>
		internal int rowIndex = -1;
		internal double workPosition = Double.NaN;
		internal int? workHourPosition;
		internal DateTime dateTime;
		internal DateTime? dateHour;

		internal GanttChartHitTestType type;
		/// <summary>
		/// Internal, so only this assembly can create one.
		/// </summary>
		internal HitTestInfo() { }

		public int RowIndex { get { return rowIndex; } }
		public double WorkPosition { get { return workPosition; } }
		public int? WorkHourPosition { get { return workHourPosition; } }
		public DateTime DateTime { get { return dateTime; } }
		public DateTime? DateHour { get { return dateHour; } }
		public GanttChartHitTestType Type { get { return type; } }
	}
}
