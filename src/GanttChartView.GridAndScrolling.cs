/*
 * Keeps the Gantt chart's date scroll bar and its row geometry in step with the task grid. The
 * date scroll position is counted in days from InitialDate, or in working days when
 * ShowNonworkingDays is off and a Schedule exists. Positions beyond the bar's range are tracked in
 * scrollPosInc and scrollPosDec. Row-geometry properties count and sum only rows whose Visible
 * flag is set, which is what the chart layout needs. Grid event handlers copy data source and tree
 * settings across, re-check tasks, parents, dependencies and fonts when rows change, then call
 * Rebind or Rebuild.
 */
namespace DalvoZa.ProjectDataControlLibrary
{
	using System;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using DalvoZa.Licensing;

	partial class GanttChartView
	{
		/// <summary>
		/// Derives the scroll position from CurrentDate. In working-day mode the forward loop
		/// counts working days from InitialDate up to but excluding CurrentDate; for example,
		/// Monday to the following Monday with weekends off gives 5. The backward loop counts from
		/// InitialDate down to, but excluding, CurrentDate.
		/// </summary>
		private void ResetCurrentDateScroll()
		{
			if (GanttChartCurrentDateScrollBar != null)
			{
				int newPos = 0;
				if (this.ShowNonworkingDays || Schedule == null)
					newPos = (int)CurrentDate.Subtract(this.InitialDate).TotalDays;
				else
				{
					if (CurrentDate > InitialDate)
					{
						for (DateTime date = InitialDate; date < CurrentDate; date = date.AddDays(1))
						{
							if (Schedule.IsWorkingDay(date))
								newPos++;
						}
					}
					else if (CurrentDate < InitialDate)
					{
						for (DateTime date = InitialDate; date > CurrentDate; date = date.AddDays(-1))
						{
							if (Schedule.IsWorkingDay(date))
								newPos--;
						}
					}
				}
				// The bar's value is clamped to its range, while scrollPos keeps the unclamped
				// position and the overshoot is split into scrollPosInc or scrollPosDec; for
				// example, Maximum 100 and newPos 130 give Value 100, scrollPosInc 30 and
				// scrollPosDec 0.
				GanttChartCurrentDateScrollBar.Value = newPos >= GanttChartCurrentDateScrollBar.Minimum && newPos <= GanttChartCurrentDateScrollBar.Maximum 
					? newPos : (newPos < GanttChartCurrentDateScrollBar.Minimum ? GanttChartCurrentDateScrollBar.Minimum : GanttChartCurrentDateScrollBar.Maximum);
				this.scrollPos = newPos;
				scrollPosInc = Math.Max(0, newPos - GanttChartCurrentDateScrollBar.Maximum);
				scrollPosDec = Math.Max(0, GanttChartCurrentDateScrollBar.Minimum - newPos);
			}
		}

		private int RowCount 
		{ 
			get
			{ 
				if (TasksTreeGrid == null)
					return 0;
				return TasksTreeGrid.Rows.Count;
			}
		}

		private int VisibleRowCount 
		{ 
			get
			{
				int count = 0;
				for (int i = 0; i < RowCount; i++)
					if (this.IsRowVisible(i))
						count++;
				return count;
			}
		} 

		private int DefaultRowHeight 
		{ 
			get
			{
				if (TasksTreeGrid == null)
					return 0;
				return TasksTreeGrid.RowTemplate.Height;
			}
		}

		/// <summary>
		/// Out-of-range indexes fall back to the row template height instead of throwing.
		/// </summary>
		private int GetRowHeight(int rowIndex)
		{
			if (TasksTreeGrid == null)
				return 0;
			if (rowIndex >= 0 && rowIndex < this.RowCount)
				return TasksTreeGrid.Rows[rowIndex].Height;
			return TasksTreeGrid.RowTemplate.Height;
		}

		private int HeaderHeight 
		{ 
			get
			{
				if (TasksTreeGrid == null)
					return 0;
				return TasksTreeGrid.ColumnHeadersHeight;
			}
		}

		private int TotalVisibleHeight
		{
			get
			{
				return this.HeaderHeight + this.TotalVisibleRowsHeight;
			}
		}

		private int TotalVisibleRowsHeight
		{
			get
			{
				int height = 0;
				for (int i = 0; i < RowCount; i++)
				{
					if (this.IsRowVisible(i))
						height += this.GetRowHeight(i);
				}
				return height;
			}
		}

		private int DisplayedRowCount 
		{ 
			get
			{
				if (TasksTreeGrid == null)
					return 0;
				return TasksTreeGrid.DisplayedRowCount(false);
			}
		}

		/// <summary>
		/// Starts at the first displayed row and walks forward, counting only visible rows until
		/// DisplayedRowCount are counted, so the result is one past the last counted row; for
		/// example, first row 2, count 3 and row 3 hidden count rows 2, 4 and 5 and return 6.
		/// </summary>
		private int LastDisplayedRowIndex
		{
			get
			{
				int firstIndex = Math.Max(0, this.CurrentScrollingRowIndex);
				int displayedRowCount = this.DisplayedRowCount;

				int j = firstIndex;
				for (int i = 0; i < displayedRowCount; j++)
				{
					if (this.IsRowVisible(j))
						i++;
				}
				return j;
			}
		}

		/// <summary>
		/// Sums the heights of the same visible rows that LastDisplayedRowIndex walks over.
		/// </summary>
		private int DisplayedVisibleRowsHeight
		{
			get
			{
				int height = 0;
				if (this.CurrentScrollingRowIndex >= 0)
				{
					int j = this.CurrentScrollingRowIndex;
					for (int i = 0; i < this.DisplayedRowCount; j++)
					{
						if (this.IsRowVisible(j))
						{
							height += this.GetRowHeight(j);
							i++;
						}
					}
				}
				return height;
			}
		}

		/// <summary>
		/// Returns 0 when the index reaches the new-row index, or the row count if there is no new
		/// row; otherwise it returns the height of the row's displayed part, which may be cut off.
		/// </summary>
		private int LastDisplayedRowHeight
		{
			get
			{
				if (TasksTreeGrid == null)
					return 0;
				int lastDisplayedVisibleRowIndex = this.LastDisplayedRowIndex;
				if (lastDisplayedVisibleRowIndex >= (TasksTreeGrid.NewRowIndex >= 0 ? TasksTreeGrid.NewRowIndex : TasksTreeGrid.RowCount))
					return 0;
				return TasksTreeGrid.GetRowDisplayRectangle(lastDisplayedVisibleRowIndex, true).Height;
			}
		}

		/// <summary>
		/// FirstDisplayedScrollingRowIndex is -1 when no row is displayed; it is clamped to 0 here.
		/// </summary>
		private int CurrentScrollingRowIndex 
		{ 
			get
			{
				if (TasksTreeGrid == null)
					return 0;
				return Math.Max(TasksTreeGrid.FirstDisplayedScrollingRowIndex, 0);
			}
		}

		private int CurrentScrollingRowHeight
		{
			get
			{
				return GetRowHeight(CurrentScrollingRowIndex);
			}
		}

		/// <summary>
		/// Pixel offset of rowIndex within the visible rows, so rows hidden above it add nothing.
		/// </summary>
		private int GetPreviousRowsHeight(int rowIndex)
		{
			int height = 0;
			for (int j = 0; j < rowIndex; j++)
			{
				if (this.IsRowVisible(j))
					height += GetRowHeight(j);
			}
			return height;
		}

		private int CurrentScrollPosition
		{
			get
			{
				if (this.CurrentScrollingRowIndex >= 0)
					return this.GetPreviousRowsHeight(this.CurrentScrollingRowIndex);
				return 0;
			}
		}

		/// <summary>
		/// Indexes at or beyond RowCount report false.
		/// </summary>
		private bool IsRowVisible(int rowIndex)
		{
			if (this.TasksTreeGrid == null || rowIndex >= this.RowCount)
				return false;
			return this.TasksTreeGrid.Rows[rowIndex].Visible;
		}

		/// <summary>
		/// The flag suppresses this handler while the scroll bar is being changed from inside the
		/// control.
		/// </summary>
		private void GanttChartVerticalScrollBar_ValueChanged(object sender, EventArgs e)
		{
			if (inProcessGanttChartVerticalScrollBar)
				return;

			ResetScroll();
		}

		/// <summary>
		/// At a limit the bar does not move, so OldValue equals NewValue and the extra step is
		/// stored as overshoot. A step back while overshoot remains uses the overshoot up first and
		/// pins NewValue to OldValue, so the thumb stays put. Other scroll types take the bar value
		/// and clear the overshoot; EndScroll leaves all state unchanged.
		/// </summary>
		private void GanttChartCurrentDateScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			if (e.Type == ScrollEventType.SmallIncrement)
			{
				scrollPos += this.GanttChartCurrentDateScrollBar.SmallChange;
				if (e.OldValue == e.NewValue)
					scrollPosInc += this.GanttChartCurrentDateScrollBar.SmallChange;
				else
				{
					if (scrollPosDec > 0)
					{
						scrollPosDec -= this.GanttChartCurrentDateScrollBar.SmallChange;
						e.NewValue = e.OldValue;
					}
				}
			}
			else if (e.Type == ScrollEventType.SmallDecrement)
			{
				scrollPos -= this.GanttChartCurrentDateScrollBar.SmallChange;
				if (e.OldValue == e.NewValue)
					scrollPosDec += this.GanttChartCurrentDateScrollBar.SmallChange;
				else
				{
					if (scrollPosInc > 0)
					{
						scrollPosInc -= this.GanttChartCurrentDateScrollBar.SmallChange;
						e.NewValue = e.OldValue;
					}
				}
			}
			else if (e.Type != ScrollEventType.EndScroll)
			{
				scrollPos = e.NewValue;
				scrollPosInc = 0;
				scrollPosDec = 0;
			}

			// Counting starts at the first working day on or after InitialDate and then steps over
			// scrollPos working days; for example, a Saturday InitialDate with weekends off and
			// scrollPos 2 gives Monday, then Tuesday, then Wednesday.
			if (this.ShowNonworkingDays || Schedule == null)
				CurrentDate = InitialDate.AddDays(scrollPos);
			else
			{
				DateTime date = this.InitialDate;
				while (!Schedule.IsWorkingDay(date))
					date = date.AddDays(1);

				if (scrollPos > 0)
				{
					for (int i = 0; i < scrollPos; i++)
					{
						date = date.AddDays(1);
						while (!Schedule.IsWorkingDay(date))
							date = date.AddDays(1);
					}
				}
				else
				{
					for (int i = 0; i > scrollPos; i--)
					{
						date = date.AddDays(-1);
						while (!Schedule.IsWorkingDay(date))
							date = date.AddDays(-1);
					}
				}
				CurrentDate = date;
			}
		}

		private void TasksTreeGrid_DataSourceChanged(object sender, EventArgs e)
		{
			this.DataSource = TasksTreeGrid.DataSource;
		}

		private void TasksTreeGrid_DataMemberChanged(object sender, EventArgs e)
		{
			this.DataMember = TasksTreeGrid.DataMember;
		}

		/// <summary>
		/// Mirrors four tree settings from the grid onto this view; other property names are
		/// ignored.
		/// </summary>
		private void TasksTreeGrid_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "IndentLevelMember":
					this.IndentLevelMember = TasksTreeGrid.IndentLevelMember;
					break;
				case "ImageIndexMember":
					this.TreeImageIndexMember = TasksTreeGrid.ImageIndexMember;
					break;
				case "IsExpandedMember":
					this.IsExpandedMember = TasksTreeGrid.IsExpandedMember;
					break;
				case "TreeColumnIndex":
					this.TreeColumnIndex = TasksTreeGrid.TreeColumnIndex;
					break;
			}
		}

		/// <summary>
		/// The per-row checks run only while data is null, and Rebind runs in every case.
		/// UpdatePredecessors gets the first index and the signed count, which is positive here and
		/// negative on removal.
		/// </summary>
		private void TasksTreeGrid_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
		{
			if (this.data == null)
			{
				ClearCache();
				int top = e.RowIndex;
				int bottom = e.RowIndex + e.RowCount;
				this.UpdatePredecessors(top, e.RowCount);
				for (int i = top; i < bottom; i++)
				{
					CheckTask(i);
					ResetParents(i);
					CheckDependencies(i);
					CheckDependentTask(i);
					CheckDependentTasks(i);
					ResetParents(i);
					ResetFonts(i);
				}
			}
			Rebind();
		}

		/// <summary>
		/// After removal, the indexes from RowIndex onward hold the rows that followed, so the
		/// range is clamped to the current RowCount. The row just above the gap is then re-checked
		/// as well.
		/// </summary>
		private void TasksTreeGrid_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
		{
			if (this.data == null)
			{
				ClearCache();
				int top = e.RowIndex;
				int bottom = Math.Min(e.RowIndex + e.RowCount, RowCount);
				
				this.UpdatePredecessors(top, -e.RowCount);

				for (int i = top; i < bottom; i++)
				{
					ResetParents(i);
					CheckDependencies(i);
					CheckDependentTasks(i);
					ResetParents(i);
					ResetFonts(i);
				}

				if (e.RowIndex > 0)
				{
					ResetParents(e.RowIndex - 1);
					CheckDependencies(e.RowIndex - 1);
					CheckDependentTasks(e.RowIndex - 1);
					ResetParents(e.RowIndex - 1);
					ResetFonts(e.RowIndex - 1);
				}
			}
			Rebind();
		}

		/// <summary>
		/// Skipped when data is an IBindingList. Highlighting critical tasks can affect any row, so
		/// the whole chart is rebound; otherwise only this row is.
		/// </summary>
		private void TasksTreeGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			if (this.data is IBindingList)
				return;

			ClearCache(e.RowIndex);
			CheckTask(e.RowIndex);
			ResetParents(e.RowIndex);
			CheckDependencies(e.RowIndex);
			CheckDependentTask(e.RowIndex);
			CheckDependentTasks(e.RowIndex);
			ResetParents(e.RowIndex);
			ResetFonts(e.RowIndex);

			if (this.HighlightCriticalTasks)
				Rebind();
			else
				Rebind(e.RowIndex, 0);
		}

		private void TasksTreeGrid_ColumnHeadersHeightChanged(object sender, EventArgs e)
		{
			Rebuild();
		}

		private void TasksTreeGrid_RowHeightChanged(object sender, DataGridViewRowEventArgs e)
		{
			Rebuild();
		}

		/// <summary>
		/// Only vertical scrolling changes which rows are drawn, so horizontal scrolling is
		/// ignored.
		/// </summary>
		private void TasksTreeGrid_Scroll(object sender, ScrollEventArgs e)
		{
			if (e.ScrollOrientation == ScrollOrientation.VerticalScroll)
				Rebuild();
		}

		private void TasksTreeGrid_RowIsExpandedChanged(object sender, DataGridViewRowEventArgs e)
		{
			Rebind();
		}

		/// <summary>
		/// Parents and fonts are reset both before and after the dependency checks, for this row
		/// and the row above it. The caches of all ancestor rows are cleared exactly once when
		/// either AutoManage flag is set.
		/// </summary>
		private void TasksTreeGrid_RowIndentLevelChanged(object sender, DataGridViewRowEventArgs e)
		{
			ResetParents(e.Row.Index);
			ResetParent(e.Row.Index);
			ResetFonts(e.Row.Index);
			if (e.Row.Index > 0)
			{
				ResetParents(e.Row.Index - 1);
				ResetFonts(e.Row.Index - 1);
			}

			ClearCache(e.Row.Index);
			if (AutoManageParentTasks)
			{
				foreach (int rowIndex in TasksTreeGrid.GetAllLevelsParentRowsIndexes(e.Row.Index))
					ClearCache(rowIndex);
			}

			if (AutoManageDependentTasks)
			{
				CheckDependencies(e.Row.Index);
				CheckDependentTasks(e.Row.Index);
				foreach (int rowIndex in TasksTreeGrid.GetAllLevelsParentRowsIndexes(e.Row.Index))
				{
					if (!AutoManageParentTasks)
						ClearCache(rowIndex);
					CheckDependencies(rowIndex);
					CheckDependentTasks(rowIndex);
				}
			}

			ResetParents(e.Row.Index);
			ResetParent(e.Row.Index);
			ResetFonts(e.Row.Index);
			if (e.Row.Index > 0)
			{
				ResetParents(e.Row.Index - 1);
				ResetFonts(e.Row.Index - 1);
			}

			Rebind();
		}

		private void GanttChartView_Resize(object sender, EventArgs e)
		{
			Rebind();
		}

		/// <summary>
		/// Passes the first displayed row and the index one past the last counted visible row to
		/// the drawing overload, and does nothing when there is no chart area.
		/// </summary>
		protected virtual void RebuildCore()
		{
			if (GanttChartArea == null)
				return;
			RebuildCore(this.CurrentScrollingRowIndex, this.LastDisplayedRowIndex, this.CurrentDate, GanttChartArea.Width, GanttChartArea.Height);
		}
	}
}
