/*
 * Handles context-menu edits and drag-and-drop edits of tasks in the chart area, and keeps the
 * schedule consistent around those edits. It validates dependencies, pushes dependent tasks later,
 * shifts stored predecessor indexes and snaps dates and work to the active update scale. Each
 * DragOver event auto-scrolls near the edges and hit-tests the pointer. It then undoes any
 * tentative predecessor link and restores the saved starts in startLastPredecessorSets, and
 * applies the edit for the current dragType. The handlers share drag state in fields (dragType,
 * dragTaskIndex, dragStart, dragX, dragLastPX/PY, dragLastPredecessorSet, lastDragOverTime). The
 * dependency helpers walk the tree grid's parent and child indexes and recurse through each task's
 * Predecessors.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing.Printing;
using DalvoZa.Licensing;

namespace DalvoZa.ProjectDataControlLibrary
{
	[DefaultProperty("DataSource"), DefaultEvent("DataBindingComplete")]
	[ComplexBindingProperties("DataSource", "DataMember")]
	[LicenseProvider(typeof(KeyLicFileLicenseProvider)), Version(2)]
	[Designer("System.Windows.Forms.Design.ParentControlDesigner, System.Design", typeof(System.ComponentModel.Design.IDesigner))]
	public partial class GanttChartView : System.Windows.Forms.UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Sets a marker on the last right-clicked task, at the saved right-click position, using
		/// the int stored in the clicked button's Tag. It relies on lastRightClickTaskIndex and
		/// lastRightClickDesiredPosition being set before the menu item is clicked, and rebinds
		/// that row so the change is drawn.
		/// </summary>
		private void markerImage_Click(object sender, EventArgs e)
		{
			var toolStripButton = sender as ToolStripButton;
			var task = GetTask(lastRightClickTaskIndex);
			task.SetMarker(lastRightClickDesiredPosition, (int)toolStripButton.Tag);
			Rebind(lastRightClickTaskIndex, 0);
		}

		/// <summary>
		/// Same flow as the marker handler, but the button's Tag holds a double that is passed as
		/// the interruption value at the saved position.
		/// </summary>
		private void interruption_Click(object sender, EventArgs e)
		{
			var toolStripButton = sender as ToolStripButton;
			var task = GetTask(lastRightClickTaskIndex);
			task.SetInterruption(lastRightClickDesiredPosition, (double)toolStripButton.Tag);
			Rebind(lastRightClickTaskIndex, 0);
		}

		/// <summary>
		/// Passes double.NaN in place of an interruption value at the saved position, then rebinds
		/// the row.
		/// </summary>
		private void interruptionRemove_Click(object sender, EventArgs e)
		{
			var task = GetTask(lastRightClickTaskIndex);
			task.SetInterruption(lastRightClickDesiredPosition, double.NaN);
			Rebind(lastRightClickTaskIndex, 0);
		}

		/// <summary>
		/// Toggles the resource named by the button's Tag: it is removed if already assigned and
		/// added otherwise, so a second click undoes the first.
		/// </summary>
		private void resource_Click(object sender, EventArgs e)
		{
			var toolStripButton = sender as ToolStripButton;
			var task = GetTask(lastRightClickTaskIndex);
			var resource = (string)toolStripButton.Tag;
			if (task.Resources.Contains(resource))
				task.RemoveResource(resource);
			else
				task.AddResource(resource);
			Rebind(lastRightClickTaskIndex, 0);
		}

		/// <summary>
		/// While a chart drag is active, default cursors are turned off so the Cursor.Current
		/// values chosen in DragOver stay visible; other drags keep the system cursors.
		/// </summary>
		private void GanttChartArea_GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			if (dragType == DragType.None)
				return;
			e.UseDefaultCursors = false;
		}

		private void GanttChartArea_DragOver(object sender, DragEventArgs e)
		{
			// Starting from None means every early return below rejects the drop, unless a branch
			// explicitly sets Move or Scroll.
			e.Effect = DragDropEffects.None;
			if (GanttChartArea == null)
			{
				Cursor.Current = Cursors.No;
				return;
			}
			if (dragType == DragType.None)
			{
				Cursor.Current = Cursors.No;
				return;
			}

			var pt = new Point(e.X, e.Y);
			pt = GanttChartArea.PointToClient(pt);
			var dateTimeNow = DateTime.Now;
			// Throttle interval for horizontal auto-scroll: HourScale (floored at 1 for the first
			// factor) times HourScale, rounded. For example, HourScale 3 gives 9 ms, and HourScale
			// 0.5 gives Math.Round(0.5) = 0, which the next line raises to 1 ms.
			var horizontalScrollMilliseconds = (int)Math.Round(Math.Max(1f, HourScale) * HourScale);
			if (dateTimeNow > lastDragOverTime.AddMilliseconds(Math.Max(1, horizontalScrollMilliseconds)))
			{
				// The left edge band is dragDropScrollDistancePercent of the area width; with 0.1
				// on a 500 px area, the first 50 px trigger a backward scroll.
				if (pt.X < GanttChartArea.Width * dragDropScrollDistancePercent)
				{
					// Scroll backward.
					lastDragOverTime = dateTimeNow;
					// CurrentDate is captured before the scroll so dragStart can be shifted by the
					// same span the view moved. This keeps a dragged bar at the same offset from
					// the pointer. dragX greater than int.MinValue marks a drag that has an x
					// anchor.
					var dateBeforeScroll = CurrentDate;
					GanttChartCurrentDateScrollBar_Scroll(this, new ScrollEventArgs(ScrollEventType.SmallDecrement,
						(GanttChartCurrentDateScrollBar.Value > GanttChartCurrentDateScrollBar.Minimum) ? GanttChartCurrentDateScrollBar.Value - 1 : GanttChartCurrentDateScrollBar.Value));
					e.Effect = DragDropEffects.Scroll;
					RebuildSynchronously();
					if (dragX > int.MinValue)
						dragStart = dragStart.Add(CurrentDate - dateBeforeScroll);
					Refresh();
					return;
				}
				// Mirror of the backward case: the right band starts at (1 - percent) of the
				// width, and the scroll bar value is only raised while it is below Maximum.
				if (pt.X > GanttChartArea.Width * (1F - dragDropScrollDistancePercent))
				{
					// Scroll forward.
					lastDragOverTime = dateTimeNow;
					var dateBeforeScroll = CurrentDate;
					GanttChartCurrentDateScrollBar_Scroll(this, new ScrollEventArgs(ScrollEventType.SmallIncrement,
						(GanttChartCurrentDateScrollBar.Value < GanttChartCurrentDateScrollBar.Maximum) ? GanttChartCurrentDateScrollBar.Value + 1 : GanttChartCurrentDateScrollBar.Value));
					e.Effect = DragDropEffects.Scroll;
					RebuildSynchronously();
					if (dragX > int.MinValue)
						dragStart = dragStart.Add(CurrentDate - dateBeforeScroll);
					Refresh();
					return;
				}
			}
			// Vertical auto-scroll has its own interval but shares lastDragOverTime, so a
			// horizontal scroll also delays the next vertical one.
			if (dateTimeNow > lastDragOverTime.AddMilliseconds(dragDropVerticalScrollMilliseconds))
			{
				// Scrolls up only while Value - SmallChange stays at or above Minimum, so the
				// assignment never goes out of range.
				if (pt.Y < GanttChartArea.Height * dragDropScrollDistancePercent && GanttChartVerticalScrollBar.Value >= GanttChartVerticalScrollBar.Minimum + GanttChartVerticalScrollBar.SmallChange)
				{
					lastDragOverTime = dateTimeNow;
					GanttChartVerticalScrollBar.Value -= GanttChartVerticalScrollBar.SmallChange;
					e.Effect = DragDropEffects.Scroll;
					return;
				}
				// Maximum - LargeChange + 1 is the highest value a scroll bar reaches through user
				// interaction, so this guard keeps Value + SmallChange within that limit.
				if (pt.Y > GanttChartArea.Height * (1F - dragDropScrollDistancePercent) && GanttChartVerticalScrollBar.Value <= GanttChartVerticalScrollBar.Maximum - GanttChartVerticalScrollBar.LargeChange + 1 - GanttChartVerticalScrollBar.SmallChange)
				{
					lastDragOverTime = dateTimeNow;
					GanttChartVerticalScrollBar.Value += GanttChartVerticalScrollBar.SmallChange;
					e.Effect = DragDropEffects.Scroll;
					return;
				}
			}

			// DragOver keeps firing while the pointer is still; an unchanged point keeps the Move
			// effect and skips the hit test and re-applying the edit.
			if (pt.X == dragLastPX && pt.Y == dragLastPY)
			{
				e.Effect = DragDropEffects.Move;
				return;
			}

			dragLastPX = pt.X;
			dragLastPY = pt.Y;

			// Hit test.
			var hitTestInfo = GanttChartAreaHitTest(pt.X, pt.Y);

			// Undoes the tentative finish-start link added by the previous event. It removes the
			// dragged task from the target's predecessors, restores the target's start and the
			// saved starts of its children and dependents, then resets the -1 sentinel and the
			// dictionary.
			if (dragLastPredecessorSet >= 0)
			{
				// Clear change.
				var task = GetDependencyTask(dragLastPredecessorSet);
				task.RemovePredecessor(dragTaskIndex);

				task.Start = startLastPredecessorSet;
				foreach (var i in startLastPredecessorSets.Keys)
				{
					var t = GetDependencyTask(i);
					t.Start = startLastPredecessorSets[i];
				}

				RebindSynchronously(dragLastPredecessorSet, 0);
				if (TasksTreeGrid != null)
					TasksTreeGrid.InvalidateRow(dragLastPredecessorSet);

				dragLastPredecessorSet = -1;
				startLastPredecessorSet = DateTime.MinValue;
				startLastPredecessorSets.Clear();
			}
			// Restores any starts snapshotted for a move or resize, so each event applies its
			// change from the original schedule instead of adding to the last event's shifts.
			if (startLastPredecessorSets.Count > 0)
			{
				foreach (var i in startLastPredecessorSets.Keys)
				{
					var t = GetDependencyTask(i);
					t.Start = startLastPredecessorSets[i];
				}
			}

			switch (hitTestInfo.Type)
			{
				case GanttChartHitTestType.TaskArea:
					var task = GetTask(hitTestInfo.RowIndex);
					switch (dragType)
					{
						case DragType.Task:
							// Pointer still in the dragged task's own row: the task is moved in
							// time.
							if (hitTestInfo.RowIndex == dragTaskIndex)
							{
								if (AllowGanttUpdateStart && !string.IsNullOrEmpty(StartMember))
								{
									// A parent task can only be moved when parent updates are
									// allowed and parents are not auto-managed.
									if (!task.IsParent || AllowUpdateParentTasks && !AutoManageParentTasks)
									{
										if (!hitTestInfo.DateHour.HasValue)
										{
											Cursor.Current = Cursors.No;
											break;
										}
										// Takes the snapshot once per drag (while the dictionary
										// is empty). It records the task, every descendant row and
										// every row that depends on it, which is what the restore
										// above puts back on later events.
										if (AutoManageDependentTasks && AllowGanttUpdateDependencies && !string.IsNullOrEmpty(PredecessorsMember) && startLastPredecessorSets.Count == 0)
										{
											startLastPredecessorSets.Add(hitTestInfo.RowIndex, task.Start);
											foreach (var childIndex in TasksTreeGrid.GetAllLevelsChildRowsIndexes(hitTestInfo.RowIndex))
											{
												var childTask = GetDependencyTask(childIndex);
												startLastPredecessorSets.Add(childIndex, childTask.Start);
											}
											for (var taskIndex = 0; taskIndex < RowCount; taskIndex++)
											{
												if (startLastPredecessorSets.ContainsKey(taskIndex))
													continue;
												if (IsDependent(taskIndex, hitTestInfo.RowIndex))
												{
													var dependentTask = GetDependencyTask(taskIndex);
													startLastPredecessorSets.Add(taskIndex, dependentTask.Start);
												}
											}
										}
										// The new start is dragStart advanced by the schedule
										// difference between the dates under the drag origin
										// (dragX) and the current pointer. It is passed through
										// Schedule.GetStart and snapped by GetScaledDateTime.
										task.Start = GetScaledDateTime(Schedule.GetStart(Schedule.GetFinish(dragStart, Schedule.GetDifference(GetShowingDateTime(dragX), GetShowingDateTime(pt.X)))));
										e.Effect = DragDropEffects.Move;
										Cursor.Current = Cursors.SizeAll;
									}
									else
										Cursor.Current = Cursors.No;
								}
								else
									Cursor.Current = Cursors.No;
							}
							else if (AllowGanttUpdateDependencies && !string.IsNullOrEmpty(PredecessorsMember) && ExistsWorkRectangle(null, pt.X, pt.Y))
							{
								// Pointer over another task's work rectangle: this proposes a
								// finish-start link from the dragged task. The dragged task first
								// goes back to initialDragStart, undoing any move made while the
								// pointer was in its own row.
								var draggedTask = GetWorkTask(dragTaskIndex);
								draggedTask.Start = initialDragStart;
								// With auto-managed dependencies, AllowDependency rejects links
								// that would join rows of the same branch or close a cycle.
								if (!AutoManageDependentTasks || AllowDependency(hitTestInfo.RowIndex, dragTaskIndex))
								{
									// The target's own start is kept in startLastPredecessorSet,
									// separate from the dictionary, for the undo at the top of the
									// next event.
									startLastPredecessorSet = task.Start;
									if (AutoManageDependentTasks)
									{
										foreach (var childIndex in TasksTreeGrid.GetAllLevelsChildRowsIndexes(hitTestInfo.RowIndex))
										{
											var childTask = GetDependencyTask(childIndex);
											startLastPredecessorSets[childIndex] = childTask.Start;
										}
										for (var taskIndex = 0; taskIndex < RowCount; taskIndex++)
										{
											if (startLastPredecessorSets.ContainsKey(taskIndex))
												continue;
											if (IsDependent(taskIndex, hitTestInfo.RowIndex))
											{
												var dependentTask = GetDependencyTask(taskIndex);
												startLastPredecessorSets.Add(taskIndex, dependentTask.Start);
											}
										}
									}
									// Only the row index is remembered. The link stays if no later
									// event runs; a moved pointer removes it and re-adds it only
									// if the pointer is still over a valid target.
									task.AddPredecessor(dragTaskIndex, DependencyType.FinishStart);
									dragLastPredecessorSet = hitTestInfo.RowIndex;
									e.Effect = DragDropEffects.Move;
									Cursor.Current = Cursors.SizeNS;
									RebindSynchronously(dragTaskIndex, 0);
									if (TasksTreeGrid != null)
										TasksTreeGrid.InvalidateRow(dragTaskIndex);
								}
								else
									Cursor.Current = Cursors.No;
							}
							else
								Cursor.Current = Cursors.No;
							break;
						case DragType.Work:
							// Work is resized only inside the dragged row and at a non-negative
							// position along the bar.
							if (hitTestInfo.RowIndex != dragTaskIndex || hitTestInfo.WorkPosition < 0)
								Cursor.Current = Cursors.No;
							else
							{
								if (AutoManageDependentTasks && AllowGanttUpdateDependencies && !string.IsNullOrEmpty(PredecessorsMember) && startLastPredecessorSets.Count == 0)
								{
									startLastPredecessorSets.Add(hitTestInfo.RowIndex, task.Start);
									foreach (var childIndex in TasksTreeGrid.GetAllLevelsChildRowsIndexes(hitTestInfo.RowIndex))
									{
										var childTask = GetDependencyTask(childIndex);
										startLastPredecessorSets.Add(childIndex, childTask.Start);
									}
									for (var taskIndex = 0; taskIndex < RowCount; taskIndex++)
									{
										if (startLastPredecessorSets.ContainsKey(taskIndex))
											continue;
										if (IsDependent(taskIndex, hitTestInfo.RowIndex))
										{
											var dependentTask = GetDependencyTask(taskIndex);
											startLastPredecessorSets.Add(taskIndex, dependentTask.Start);
										}
									}
								}
								// CompletedWork is clamped before Work is lowered, so
								// CompletedWork never exceeds Work even briefly.
								var newWork = GetScaledWork(hitTestInfo.WorkPosition);
								if (task.CompletedWork > newWork)
									task.CompletedWork = newWork;
								task.Work = newWork;
								e.Effect = DragDropEffects.Move;
								Cursor.Current = Cursors.SizeWE;
							}
							break;
						case DragType.CompletedWork:
							// Completed work may only be set between 0 and the task's Work;
							// Math.Min below keeps the snapped value within Work.
							if (hitTestInfo.RowIndex != dragTaskIndex || hitTestInfo.WorkPosition < 0 || hitTestInfo.WorkPosition > task.Work)
								Cursor.Current = Cursors.No;
							else
							{
								task.CompletedWork = Math.Min(task.Work, GetScaledCompletedWork(hitTestInfo.WorkPosition, task.Work));
								e.Effect = DragDropEffects.Move;
								Cursor.Current = Cursors.SizeWE;
							}
							break;
						case DragType.Marker:
							// Positions before the bar start or past its Work are accepted only
							// when the matching AllowGanttUpdateMarkerPosition flag is set.
							if (hitTestInfo.RowIndex != dragTaskIndex || (!AllowGanttUpdateMarkerPositionBefore && hitTestInfo.WorkPosition < 0) || (!AllowGanttUpdateMarkerPositionAfter && hitTestInfo.WorkPosition > task.Work))
								Cursor.Current = Cursors.No;
							else
							{
								var markerWork = GetScaledWork(hitTestInfo.WorkPosition);
								// Skips positions that already hold a marker. Otherwise it sets
								// index -1 at the old dragPosition, records the new position and
								// sets dragMarkerIndex there.
								if (!task.Markers.Contains(markerWork))
								{
									task.SetMarker(dragPosition, -1);
									dragPosition = markerWork;
									task.SetMarker(dragPosition, dragMarkerIndex);
									e.Effect = DragDropEffects.Move;
									Cursor.Current = Cursors.SizeWE;
								}
							}
							break;
					}
					// Rebinds the row under the pointer after any drag type; hit types other than
					// TaskArea only get the restores above.
					Rebind(hitTestInfo.RowIndex, 0);
					if (TasksTreeGrid != null)
						TasksTreeGrid.InvalidateRow(hitTestInfo.RowIndex);
					break;
			}
		}

		/// <summary>
		/// Runs the per-row dependency check on every row, but only when dependencies are
		/// auto-managed and a tree grid exists.
		/// </summary>
		private void CheckDependencies()
		{
			if (!(AutoManageDependentTasks && TasksTreeGrid != null))
				return;
			for (var rowIndex = 0; rowIndex < RowCount; rowIndex++)
				CheckDependencies(rowIndex);
		}

		/// <summary>
		/// Removes links AllowDependency rejects, both this row's own predecessors and other rows'
		/// links naming this row. The loops iterate over copies because RemovePredecessor changes
		/// the collections.
		/// </summary>
		private void CheckDependencies(int rowIndex)
		{
			if (!(AutoManageDependentTasks && TasksTreeGrid != null))
				return;
			var task = GetDependencyTask(rowIndex);
			foreach (var predecessor in new List<Predecessor>(task.Predecessors))
			{
				var dependencyIndex = predecessor.Index;
				if (!AllowDependency(rowIndex, dependencyIndex))
				{
					task.RemovePredecessor(dependencyIndex);
					TasksTreeGrid.InvalidateRow(rowIndex);
					GanttChartArea.Invalidate();
				}
			}
			// Check predecessor dependencies as well.
			for (var i = 0; i < RowCount; i++)
			{
				var task2 = GetDependencyTask(i);
				foreach (var predecessor in new List<Predecessor>(task2.Predecessors))
				{
					var predecessorIndex = predecessor.Index;
					if (predecessorIndex != rowIndex)
						continue;
					if (!AllowDependency(i, rowIndex))
					{
						task2.RemovePredecessor(predecessorIndex);
						TasksTreeGrid.InvalidateRow(i);
						GanttChartArea.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// childRowIndex is the row that would gain parentRowIndex as a predecessor. Self links and
		/// links between a row and its own ancestors are refused. Each side is then widened to the
		/// row plus its ancestors and descendants, and the link is refused if any parent-side row
		/// already depends on any child-side row. For example, if B already has A as predecessor,
		/// AllowDependency(A, B) finds IsDependent(B, A) and returns false.
		/// </summary>
		private bool AllowDependency(int childRowIndex, int parentRowIndex)
		{
			if (childRowIndex == parentRowIndex)
				return false;

			var childSideIndexes = new List<int>(TasksTreeGrid.GetAllLevelsParentRowsIndexes(childRowIndex));
			if (childSideIndexes.Contains(parentRowIndex))
				return false;

			var parentSideIndexes = new List<int>(TasksTreeGrid.GetAllLevelsParentRowsIndexes(parentRowIndex));
			if (parentSideIndexes.Contains(childRowIndex))
				return false;

			childSideIndexes.Add(childRowIndex);
			parentSideIndexes.Add(parentRowIndex);
			childSideIndexes.AddRange(TasksTreeGrid.GetAllLevelsChildRowsIndexes(childRowIndex));
			parentSideIndexes.AddRange(tasksTreeGrid.GetAllLevelsChildRowsIndexes(parentRowIndex));

			foreach (var childSideIndex in childSideIndexes)
				foreach (var parentSideIndex in parentSideIndexes)
					if (IsDependent(parentSideIndex, childSideIndex))
						return false;

			return true;
		}

		/// <summary>
		/// True when childRowIndex reaches parentRowIndex through a chain of predecessor links.
		/// </summary>
		private bool IsDependent(int childRowIndex, int parentRowIndex)
		{
			return IsDependent(childRowIndex, parentRowIndex, childRowIndex);
		}

		/// <summary>
		/// Depth-first walk over predecessor indexes. It also returns true when a chain leads back
		/// to the row where the walk began.
		/// </summary>
		private bool IsDependent(int childRowIndex, int parentRowIndex, int originalChildRowIndex)
		{
			var task = GetDependencyTask(childRowIndex);
			foreach (var predecessor in task.Predecessors)
			{
				var dependencyIndex = predecessor.Index;
				if (dependencyIndex == parentRowIndex)
					return true;
				if (dependencyIndex == originalChildRowIndex)
					return true;
				if (IsDependent(dependencyIndex, parentRowIndex, originalChildRowIndex))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Normalizes every row; requires auto-managed tasks and a tree grid, though CheckTask
		/// alone checks only the flag.
		/// </summary>
		private void CheckTasks()
		{
			if (!(AutoManageTasks && TasksTreeGrid != null))
				return;
			for (var rowIndex = 0; rowIndex < RowCount; rowIndex++)
				CheckTask(rowIndex);
		}

		/// <summary>
		/// An unset start (DateTime.MinValue) becomes today, and negative Work or CompletedWork
		/// becomes 0. CompletedWork is capped at Work, so Work 10 with CompletedWork 12 becomes 10.
		/// </summary>
		private void CheckTask(int rowIndex)
		{
			if (!AutoManageTasks)
				return;
			var task = GetTask(rowIndex);
			if (task.Start == DateTime.MinValue)
				task.Start = DateTime.Today;
			if (task.Work < 0)
				task.Work = 0;
			if (task.CompletedWork < 0)
				task.CompletedWork = 0;
			if (task.CompletedWork > task.Work)
				task.CompletedWork = task.Work;
		}

		/// <summary>
		/// Runs CheckDependentTask once per row in index order.
		/// </summary>
		private void CheckDependentTasks()
		{
			if (!(AutoManageDependentTasks && TasksTreeGrid != null))
				return;
			for (var rowIndex = 0; rowIndex < RowCount; rowIndex++)
				CheckDependentTask(rowIndex);
		}
		
		/// <summary>
		/// Pushes the successors of rowIndex later, then repeats for each ancestor until
		/// GetParentRowIndex returns a negative index. The finish is computed once per row and
		/// shared by all successors. For an auto-managed parent it is the latest finish among its
		/// leaf descendants; otherwise it is the task's own finish. Only FinishStart links are
		/// considered.
		/// </summary>
		private void CheckDependentTasks(int rowIndex)
		{
			if (!(AutoManageDependentTasks && TasksTreeGrid != null && Schedule != null))
				return;

			while (rowIndex >= 0)
			{
				var task = GetDependencyTask(rowIndex);
				DateTime? lastFinish = null;
				for (var currentRowIndex = 0; currentRowIndex < RowCount; currentRowIndex++)
				{
					var currentTask = GetDependencyTask(currentRowIndex);
					foreach (var predecessor in new List<Predecessor>(currentTask.Predecessors))
					{
						var dependencyIndex = predecessor.Index;
						if (dependencyIndex != rowIndex)
							continue;
						var dependencyType = predecessor.DependencyType;
						if (dependencyType == DependencyType.FinishStart)
						{
							if (lastFinish == null)
							{
								if (!task.IsParent || AllowUpdateParentTasks && !AutoManageParentTasks)
									lastFinish = Schedule.GetFinish(task.Start, task.Work, task.Interruptions.ToDictionary());
								else
									foreach (var parentChildRowIndex in TasksTreeGrid.GetAllLevelsChildRowsIndexes(rowIndex))
									{
										var taskChild = GetDependencyTask(parentChildRowIndex);
										if (taskChild.IsParent)
											continue;
										var finish = Schedule.GetFinish(taskChild.Start, taskChild.Work, taskChild.Interruptions.ToDictionary());
										if (lastFinish == null || finish > lastFinish.Value)
											lastFinish = finish;
									}
							}
							// Each successor waits for its own lag alone, so the shared finish stays as it is.
							var laggedFinish = Schedule.GetFinish(lastFinish.Value, predecessor.Lag);
							// A successor starting before the lagged finish is moved to it. The
							// change cascades recursively to that successor's own successors and,
							// with auto-managed parents, to its descendants.
							if (laggedFinish > currentTask.Start)
							{
								currentTask.Start = Schedule.GetStart(laggedFinish);
								CheckDependentTasks(currentRowIndex);
								if (AutoManageParentTasks)
									// If the current task is a child task, we need to perform start offsets on any child tasks as well.
									foreach (var parentChildRowIndex in TasksTreeGrid.GetAllLevelsChildRowsIndexes(currentRowIndex))
									{
										var taskChild = GetDependencyTask(parentChildRowIndex);
										if (laggedFinish > taskChild.Start)
										{
											taskChild.Start = Schedule.GetStart(laggedFinish);
											CheckDependentTasks(parentChildRowIndex);
										}
									}
							}
						}
					}
				}
				rowIndex = TasksTreeGrid.GetParentRowIndex(rowIndex);
			}
		}

		/// <summary>
		/// Pull direction: moves this row's start past the lagged finish of each FinishStart
		/// predecessor. The finish is the latest leaf finish for an auto-managed parent
		/// predecessor. It then repeats for the parent row, and does not recurse into successors.
		/// </summary>
		private void CheckDependentTask(int rowIndex)
		{
			if (!(AutoManageDependentTasks && TasksTreeGrid != null && Schedule != null))
				return;
			var task = GetDependencyTask(rowIndex);
			foreach (var predecessor in new List<Predecessor>(task.Predecessors))
			{
				var predecessorIndex = predecessor.Index;
				var dependencyType = predecessor.DependencyType;
				if (dependencyType == DependencyType.FinishStart)
				{
					var predecessorTask = GetDependencyTask(predecessorIndex);
					var lastFinish = DateTime.MinValue;
					if (!predecessorTask.IsParent || AllowUpdateParentTasks && !AutoManageParentTasks)
						lastFinish = Schedule.GetFinish(predecessorTask.Start, predecessorTask.Work, predecessorTask.Interruptions.ToDictionary());
					else
						foreach (var parentChildRowIndex in TasksTreeGrid.GetAllLevelsChildRowsIndexes(predecessorIndex))
						{
							var taskChild = GetDependencyTask(parentChildRowIndex);
							if (taskChild.IsParent)
								continue;
							var finish = Schedule.GetFinish(taskChild.Start, taskChild.Work, taskChild.Interruptions.ToDictionary());
							if (finish > lastFinish)
								lastFinish = finish;
						}
					lastFinish = Schedule.GetFinish(lastFinish, predecessor.Lag);
					if (lastFinish > task.Start)
					{
						// Descendants are moved to the same start when parents are auto-managed
						// and they start earlier.
						task.Start = Schedule.GetStart(lastFinish);
						// If the current task is a child task, we need to perform start offsets on any child tasks as well.
						if (AutoManageParentTasks)
							foreach (var parentChildRowIndex in TasksTreeGrid.GetAllLevelsChildRowsIndexes(rowIndex))
							{
								var taskChild = GetDependencyTask(parentChildRowIndex);
								if (lastFinish > taskChild.Start)
									taskChild.Start = Schedule.GetStart(lastFinish);
							}
					}
				}
			}
			if (AutoManageParentTasks)
			{
				var parentRowIndex = TasksTreeGrid.GetParentRowIndex(rowIndex);
				if (parentRowIndex >= 0)
					CheckDependentTask(parentRowIndex);
			}
		}

		/// <summary>
		/// Shifts stored predecessor indexes after rows are inserted (positive difference) or
		/// removed (negative) at startRowIndex. Links at or after startRowIndex are removed, then
		/// re-added with the shifted index; lower indexes are untouched. For example, removing 2
		/// rows at 5 drops links to 5 or 6 and turns 9 into 7, and inserting 3 at 4 turns 4 into 7.
		/// Indexes outside 0..RowCount-1 are dropped.
		/// </summary>
		private void UpdatePredecessors(int startRowIndex, int updateDifference)
		{
			if (!(AutoManagePredecessors && TasksTreeGrid != null))
				return;

			for (var rowIndex = 0; rowIndex < RowCount; rowIndex++)
			{
				var task = GetDependencyTask(rowIndex);
				var predecessors = new List<Predecessor>(task.Predecessors);
				foreach (var predecessor in predecessors)
				{
					var predecessorIndex = predecessor.Index;
					if (predecessorIndex >= startRowIndex)
						task.RemovePredecessor(predecessorIndex);
				}
				foreach (var predecessor in predecessors)
				{
					var predecessorIndex = predecessor.Index;
					if (predecessorIndex >= startRowIndex)
					{
						var dependencyType = predecessor.DependencyType;
						var newPredecessorIndex = updateDifference < 0 && predecessorIndex >= startRowIndex && predecessorIndex < startRowIndex - updateDifference ? -1 : predecessorIndex + updateDifference;
						if (newPredecessorIndex >= 0 && newPredecessorIndex < RowCount)
							task.AddPredecessor(newPredecessorIndex, dependencyType);
					}
				}
			}
		}

		/// <summary>
		/// With VisibleScale, the date is snapped by the helper one step finer than the visible
		/// scale (Days uses GetDateHour, Weeks uses GetDay, and so on); Hour and Day use fixed
		/// helpers. The final line always drops seconds and milliseconds.
		/// </summary>
		private DateTime GetScaledDateTime(DateTime dateTime)
		{
			if (UpdateScaleType == UpdateScaleType.VisibleScale)
				switch (ScaleType)
				{
					case ScaleType.Days: dateTime = GetDateHour(dateTime); break;
					case ScaleType.Weeks: dateTime = this.GetDay(dateTime); break;
					case ScaleType.Months: dateTime = GetWeek(dateTime); break;
					case ScaleType.Quarters: dateTime = GetMonth(dateTime); break;
					case ScaleType.Years: dateTime = GetQuarter(dateTime); break;
				}
			else if (UpdateScaleType == UpdateScaleType.Hour)
				dateTime = GetDateHour(dateTime);
			else if (UpdateScaleType == UpdateScaleType.Day)
				dateTime = GetDay(dateTime);

			return dateTime.Date.AddHours(dateTime.Hour).AddMinutes(dateTime.Minute);
		}

		/// <summary>
		/// Rounds work to the nearest multiple of a step, using the schedule's daily duration with
		/// 8 as the fallback when it is not positive. The steps are 1 for Days, a day for Weeks, 5
		/// days for Months, 20 for Quarters and 60 for Years. With 8 per day on Weeks, 13 rounds to
		/// 16.
		/// </summary>
		private double GetScaledWork(double work)
		{
			var hoursPerDay = Schedule.GetScheduleIntervals().GetDuration();
			if (hoursPerDay <= 0)
				hoursPerDay = 8;
			if (UpdateScaleType == UpdateScaleType.VisibleScale)
				switch (ScaleType)
				{
					case ScaleType.Days: work = Round(work, 1); break;
					case ScaleType.Weeks: work = Round(work, hoursPerDay); break;
					case ScaleType.Months: work = Round(work, hoursPerDay * 5); break;
					case ScaleType.Quarters: work = Round(work, hoursPerDay * 20); break;
					case ScaleType.Years: work = Round(work, hoursPerDay * 60); break;
				}
			else if (UpdateScaleType == UpdateScaleType.Hour)
				work = Math.Round(work);
			else if (UpdateScaleType == UpdateScaleType.Day)
				work = Round(work, hoursPerDay);
			return Math.Round(work, 2);
		}

		/// <summary>
		/// Divides work into the visible scale's unit (Days leaves it unchanged), so 40 on Months
		/// with 8 per day gives 1. The daily duration is truncated to int here, unlike the other
		/// helpers.
		/// </summary>
		private double GetTransformedWork(double work)
		{
			var hoursPerDay = (int)Schedule.GetScheduleIntervals().GetDuration();
			if (hoursPerDay <= 0)
				hoursPerDay = 8;
			switch (ScaleType)
			{
				case ScaleType.Weeks: work /= hoursPerDay; break;
				case ScaleType.Months: work /= hoursPerDay * 5; break;
				case ScaleType.Quarters: work /= hoursPerDay * 20; break;
				case ScaleType.Years: work /= hoursPerDay * 60; break;
			}
			return Math.Round(work, 2);
		}

		/// <summary>
		/// Same steps as GetScaledWork, but a value within one step of maxWork snaps up to maxWork
		/// so completion can reach the full amount. For example, Weeks with 8 per day, maxWork 30
		/// and position 25 rounds to 24, which is over 22, so the result is 30.
		/// </summary>
		private double GetScaledCompletedWork(double work, double maxWork)
		{
			var hoursPerDay = Schedule.GetScheduleIntervals().GetDuration();
			if (hoursPerDay <= 0)
				hoursPerDay = 8;
			if (UpdateScaleType == UpdateScaleType.VisibleScale)
				switch (ScaleType)
				{
					case ScaleType.Days:
						work = Round(work, 1);
						if (work > maxWork - 1)
							work = maxWork;
						break;
					case ScaleType.Weeks:
						work = Round(work, hoursPerDay);
						if (work > maxWork - hoursPerDay)
							work = maxWork;
						break;
					case ScaleType.Months:
						var hoursPerWeek = hoursPerDay * 5;
						work = Round(work, hoursPerWeek);
						if (work > maxWork - hoursPerWeek)
							work = maxWork;
						break;
					case ScaleType.Quarters:
						var hoursPerMonth = hoursPerDay * 20;
						work = Round(work, hoursPerMonth);
						if (work > maxWork - hoursPerMonth)
							work = maxWork;
						break;
					case ScaleType.Years:
						var hoursPerQuarter = hoursPerDay * 60;
						work = Round(work, hoursPerQuarter);
						if (work > maxWork - hoursPerQuarter)
							work = maxWork;
						break;
				}
			else if (UpdateScaleType == UpdateScaleType.Hour)
			{
				work = Math.Round(work);
				if (work > maxWork - 1)
					work = maxWork;
			}
			else if (UpdateScaleType == UpdateScaleType.Day)
			{
				work = Round(work, hoursPerDay);
				if (work > maxWork - hoursPerDay)
					work = maxWork;
			}
			// Any value not below maxWork, including NaN, returns maxWork.
			if (!(work < maxWork))
				return maxWork;
			return Math.Round(work, 2);
		}

		/// <summary>
		/// Finds the nearest multiple of roundDuration by stepping from zero toward work; on a tie
		/// the multiple nearer zero wins. With step 8, 13 gives 16 and 12 gives 8, and negative
		/// values step downward the same way. The loop count grows with work / roundDuration.
		/// </summary>
		private static double Round(double work, double roundDuration)
		{
			double result, nextResult;
			if (work >= 0)
			{
				result = 0;
				while ((nextResult = result + roundDuration) < work)
					result += roundDuration;
			}
			else
			{
				result = 0;
				while ((nextResult = result - roundDuration) > work)
					result -= roundDuration;
			}
			if (Math.Abs(work - result) <= Math.Abs(work - nextResult))
				return result;
			return nextResult;
		}

		private DateTime GetShowingDateHour(float x)
		{
			return GetDateHour(GetShowingDateTime(x));
		}
		
		/// <summary>
		/// Renders the first page of the tree grid's print layout into any Graphics at the given
		/// size, with the origin at the top left.
		/// </summary>
		public void DrawTasksTreeGrid(Graphics graphics, Size size)
		{
			PrintTasksTreeGridPage(0, graphics, new Rectangle(Point.Empty, size));
		}

		/// <summary>
		/// Same as DrawTasksTreeGrid, for the chart's first print page.
		/// </summary>
		public void DrawGanttChart(Graphics graphics, Size size)
		{
			PrintGanttChartPage(0, graphics, new Rectangle(Point.Empty, size));
		}

		private void printDocument_BeginPrint(object sender, PrintEventArgs e)
		{
			// Resets the page counter so each print job starts again at page 0.
			currentPrintingPage = 0;
		}
	}
}
