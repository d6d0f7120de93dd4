/*
 * Maps schedule dates to horizontal pixel positions on the Gantt chart, paints the header and
 * chart area, and turns mouse input into cursors, tooltips, drags and context menus. Positions
 * come from the showingHours list and the dateHourPositions map, and whole-hour positions are
 * interpolated for times in between. Three row-indexed caches (cache, workCache, dependencyCache)
 * hold Task objects under syncRoot, and an entry in cache takes precedence over the lighter
 * variants. Mouse move and mouse down run the same hit tests against workRectangles,
 * completedWorkRectangles and markerImages, so the cursor shown on hover matches the drag that a
 * press starts. Right-click menu handlers read state saved when the menu was built, update the
 * task, then call Rebind for its row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DalvoZa.Licensing;

namespace DalvoZa.ProjectDataControlLibrary
{
	/// <summary>
	/// Provides a control that is part of a project control and that allows viewing a Gantt chart for the linked tasks data.
	/// </summary>
	public partial class GanttChartView : UserControl, INotifyPropertyChanged
	{
		#region Layout

		/// <summary>
		/// Gives the task's horizontal span; only X and Width carry meaning, Y and Height are
		/// always 0. A rectangle already stored for the task in workRectangles is reused unless
		/// last is true. Milestones get a fixed span around their start, auto-managed parents span
		/// to their latest leaf finish, and other tasks span from scheduled start to scheduled
		/// finish.
		/// </summary>
		private Rectangle GetRectangle(Task task, int index, bool last, int width)
		{
			foreach (Rectangle key in workRectangles.Keys)
			{
				if (workRectangles[key] == task && !last)
				{
					return key;
				}
			}

			if (task.IsMilestone)
			{
				DateTime milestoneStart = Schedule.GetStart(task.Start);
				float milestoneLeft = GetShowingPosition(milestoneStart, width) - ExtraWidth;
				float milestoneRight = GetShowingPosition(milestoneStart, width) + ExtraWidth;
				// The span is 2 * ExtraWidth centred on the start; with ExtraWidth 4 and a start
				// at pixel 100 this gives X 96 and Width 8.
				return new Rectangle((int)Math.Round(milestoneLeft), 0, (int)Math.Round(milestoneRight - milestoneLeft), 0);
			}

			if (task.IsParent && AutoManageParentTasks)
			{
				DateTime parentStart = Schedule.GetStart(task.Start);
				// Seeded with task.Start rather than the scheduled start, so if no leaf child
				// finishes later, the bar ends at task.Start, padded by ExtraWidth.
				DateTime parentFinish = task.Start;
				foreach (int childIndex in TasksTreeGrid.GetAllLevelsChildRowsIndexes(index))
				{
					// Only leaf rows count; intermediate parents are skipped because their own
					// leaves are already in the all-levels list.
					if (!TasksTreeGrid.HasChildRows(childIndex))
					{
						Task child = GetWorkTask(childIndex);
						DateTime childFinish = Schedule.GetFinish(child.Start, child.Work, child.Interruptions.ToDictionary());
						if (childFinish > parentFinish)
						{
							parentFinish = childFinish;
						}
					}
				}
				float parentLeft = GetShowingPosition(parentStart, width) - ExtraWidth;
				float parentRight = GetShowingPosition(parentFinish, width) + ExtraWidth;
				return new Rectangle((int)Math.Round(parentLeft), 0, (int)Math.Round(parentRight - parentLeft), 0);
			}

			DateTime start = Schedule.GetStart(task.Start);
			DateTime finish = Schedule.GetFinish(start, task.Work, task.Interruptions.ToDictionary());
			float left = GetShowingPosition(start, width);
			float right = GetShowingPosition(finish, width);
			return new Rectangle((int)Math.Round(left), 0, (int)Math.Round(right - left), 0);
		}

		/// <summary>
		/// Lazily creates the full Task for a row and keeps it, so later calls for the same index
		/// return the same object.
		/// </summary>
		private Task GetTask(int index)
		{
			lock (syncRoot)
			{
				if (!cache.ContainsKey(index))
				{
					cache.Add(index, Task.Create(this, data, index));
				}
				return cache[index];
			}
		}

		/// <summary>
		/// After this call, the row has no workCache entry. If a full task exists, any
		/// dependency-only entry is dropped and the full task is returned. Otherwise a dependency
		/// task is created once and reused. Alternating with GetWorkTask on a row without a full
		/// task therefore rebuilds the lightweight object each time.
		/// </summary>
		private Task GetDependencyTask(int index)
		{
			lock (syncRoot)
			{
				if (workCache.ContainsKey(index))
				{
					workCache.Remove(index);
				}
				if (cache.ContainsKey(index))
				{
					if (dependencyCache.ContainsKey(index))
					{
						dependencyCache.Remove(index);
					}
					return cache[index];
				}
				if (!dependencyCache.ContainsKey(index))
				{
					dependencyCache.Add(index, Task.CreateDependency(this, data, index));
				}
				return dependencyCache[index];
			}
		}

		/// <summary>
		/// Mirror of GetDependencyTask: it drops the row's dependency entry and prefers the full
		/// task; otherwise it creates or reuses a work-only task.
		/// </summary>
		private Task GetWorkTask(int index)
		{
			lock (syncRoot)
			{
				if (dependencyCache.ContainsKey(index))
				{
					dependencyCache.Remove(index);
				}
				if (cache.ContainsKey(index))
				{
					if (workCache.ContainsKey(index))
					{
						workCache.Remove(index);
					}
					return cache[index];
				}
				if (!workCache.ContainsKey(index))
				{
					workCache.Add(index, Task.CreateWork(this, data, index));
				}
				return workCache[index];
			}
		}

		/// <summary>
		/// Sums the heights of visible rows from the first displayed row up to, but not including,
		/// rowIndex, which gives that row's top offset. For example, with rows 3 and 4 visible at
		/// 20 each, row 5 hidden, scrolling at 3 and rowIndex 6, the result is 40. It returns 0
		/// when rowIndex is not past the start.
		/// </summary>
		private int GetPreviousDisplayedRowsHeight(int rowIndex)
		{
			int height = 0;
			for (int i = CurrentScrollingRowIndex; i < rowIndex; i++)
			{
				if (IsRowVisible(i))
				{
					height += GetRowHeight(i);
				}
			}
			return height;
		}

		/// <summary>
		/// Same sum, but starting at an explicit row instead of the scrolled row.
		/// </summary>
		private int GetPreviousDisplayedRowsHeight(int rowIndex, int start)
		{
			int height = 0;
			for (int i = start; i < rowIndex; i++)
			{
				if (IsRowVisible(i))
				{
					height += GetRowHeight(i);
				}
			}
			return height;
		}

		/// <summary>
		/// Truncates to the whole hour, looks up that hour's position and the next hour's, and
		/// interpolates linearly. For example, 10:30 with hour 10 at 200 and hour 11 at 240 gives
		/// 220. When one of the hours falls outside the shown range, the off-screen sentinel
		/// positions take part in the interpolation.
		/// </summary>
		private float GetShowingPosition(DateTime dateTime, int width)
		{
			DateTime hour = dateTime.Date.AddHours(dateTime.Hour);
			float hourPosition = GetExtraShowingDateHourPosition(hour, width);
			float nextHourPosition = GetExtraShowingDateHourPosition(hour.AddHours(1), width);
			return hourPosition + (float)(dateTime - hour).TotalHours * (nextHourPosition - hourPosition);
		}

		/// <summary>
		/// Returns the first shown hour at or after dateTime, DateTime.MinValue when dateTime
		/// precedes the first entry, and DateTime.MaxValue when it follows the last entry or the
		/// list is empty. The bound checks treat the first and last entries as the extremes, so the
		/// list is expected to be ascending.
		/// </summary>
		private DateTime GetExtraShowingDateHour(DateTime dateTime)
		{
			lock (syncRoot)
			{
				int count = showingHours.Count;
				if (count > 0)
				{
					if (dateTime < showingHours[0])
					{
						return DateTime.MinValue;
					}
					if (dateTime > showingHours[count - 1])
					{
						return DateTime.MaxValue;
					}
				}
				foreach (DateTime hour in showingHours)
				{
					if (hour >= dateTime)
					{
						return hour;
					}
				}
				return DateTime.MaxValue;
			}
		}

		/// <summary>
		/// Converts the hour from GetExtraShowingDateHour into pixels. A real hour must be a key in
		/// dateHourPositions. Out-of-range dates get positions beyond the left or right edge,
		/// widened by ExtraWidth and both image widths so that bars and their images extend fully
		/// off-screen. For example, with width 500, ExtraWidth 4, 16-pixel Gantt images and no
		/// marker list, the results are -521 and 520. Nested locking on syncRoot is allowed because
		/// Monitor locks are re-entrant.
		/// </summary>
		private float GetExtraShowingDateHourPosition(DateTime dateTime, int width)
		{
			lock (syncRoot)
			{
				DateTime hour = GetExtraShowingDateHour(dateTime);
				if (hour < DateTime.MaxValue)
				{
					if (hour > DateTime.MinValue)
					{
						return dateHourPositions[hour];
					}
					return -(width + ExtraWidth + (GanttImageList != null ? GanttImageList.ImageSize.Width : 0) + (MarkersImageList != null ? MarkersImageList.ImageSize.Width : 0) + 1f);
				}
				return width + ExtraWidth + (GanttImageList != null ? GanttImageList.ImageSize.Width : 0) + (MarkersImageList != null ? MarkersImageList.ImageSize.Width : 0);
			}
		}

		private void GanttChartHeader_Paint(object sender, PaintEventArgs e)
		{
			if (GanttChartHeader == null)
			{
				return;
			}

			// Draws the header first, then raises the post-paint hook so custom drawing appears on
			// top of it.
			DrawGanttHeader(e.Graphics, GanttChartHeader.ClientRectangle, SystemPens.ControlLightLight, SystemPens.ControlDark);
			OnGanttChartHeaderPostPaint(e.Graphics, e.ClipRectangle);
		}

		private static string GetQuarterName(DateTime quarter)
		{
			// The quarter number is the month integer-divided by three, plus one, and is inserted
			// into the Quarter resource format.
			return string.Format(Properties.Resources.Quarter, 1 + quarter.Month / 3);
		}

		/// <summary>
		/// Unlike GetExtraShowingDateHour, dates before the first shown hour return that first
		/// hour, and null means the date is past every shown hour.
		/// </summary>
		private DateTime? GetShowingDateHour(DateTime dateTime)
		{
			lock (syncRoot)
			{
				foreach (DateTime hour in showingHours)
				{
					if (hour >= dateTime)
					{
						return hour;
					}
				}
				return null;
			}
		}

		private float GetShowingDateHourPosition(DateTime dateTime)
		{
			lock (syncRoot)
			{
				DateTime? showingDateHour = GetShowingDateHour(dateTime);
				if (showingDateHour.HasValue)
				{
					return dateHourPositions[showingDateHour.Value];
				}

				// Dates past the last shown hour are placed at the chart area's right edge, or at
				// 0 when the area is missing.
				return GanttChartArea != null ? GanttChartArea.Width : 0;
			}
		}

		/// <summary>
		/// Overload for cells whose text starts at the cell's left edge.
		/// </summary>
		private void DrawScaleRectangle(Graphics g, float left, float right, int verticalZone, string text, Brush brush, float height, Pen lightPen, Pen darkPen)
		{
			DrawScaleRectangle(g, left, left, right, verticalZone, text, brush, height, lightPen, darkPen);
		}

		/// <summary>
		/// The height passed in covers the whole header and is split into two bands; verticalZone
		/// selects the band (0 places the cell at the top, 1 shifts it down by one band height).
		/// For example, a height of 40 gives 20-pixel bands, and zone 1 is drawn starting at y =
		/// 20.
		/// </summary>
		private void DrawScaleRectangle(Graphics g, float leftRectangle, float leftText, float right, int verticalZone, string text, Brush brush, float height, Pen lightPen, Pen darkPen)
		{
			if (GanttChartHeader == null)
			{
				return;
			}

			height = height / 2;

			// Draws a light rectangle offset by one pixel under a dark one to give a raised edge,
			// then undoes the translation so later drawing uses the original origin.
			g.TranslateTransform(leftRectangle, height * verticalZone);
			g.DrawRectangle(lightPen, 1, 1, right - leftRectangle, height - verticalZone);
			g.DrawRectangle(darkPen, 0, 0, right - leftRectangle, height - verticalZone);
			g.TranslateTransform(-leftRectangle, -height * verticalZone);

			if (text != null)
			{
				Region oldClip = g.Clip;
				// The text is clipped to the cell inset by 2 pixels so it cannot spill into
				// neighbouring cells. leftText may differ from leftRectangle, and the clip still
				// uses the cell's bounds.
				g.SetClip(new RectangleF(leftRectangle + 2, height * verticalZone + 2, right - leftRectangle - 4, height - 4), CombineMode.Intersect);

				g.DrawString(text, GanttChartHeader.Font, brush, leftText + 2, height * verticalZone + height / 2 - GanttChartHeader.Font.Height / 2);
				// Restores the caller's clip so later header drawing is not limited to this cell.
				g.Clip = oldClip;
			}
		}

		private void GanttChartArea_Paint(object sender, PaintEventArgs e)
		{
			if (GanttChartArea == null)
			{
				return;
			}

			// Row backgrounds are painted before the bars so the bars draw over them.
			if (ShowRowStyleBackground)
			{
				DrawGanttRows(e.Graphics, GanttChartArea.ClientRectangle, CurrentScrollingRowIndex, LastDisplayedRowIndex);
			}

			DrawGantt(e.Graphics, GanttChartArea.ClientRectangle, CurrentScrollingRowIndex, LastDisplayedRowIndex);

			OnGanttChartAreaPostPaint(e.Graphics, e.ClipRectangle);
		}

		private void GanttChartArea_MouseLeave(object sender, EventArgs e)
		{
			// A leave event can arrive while the pointer is still within the area's bounds. In
			// that case the tooltip is hidden one second later by the timer rather than
			// immediately.
			Point p = GanttChartArea.PointToClient(MousePosition);
			if (p.X >= 0 && p.Y >= 0 && p.X < GanttChartArea.Width && p.Y < GanttChartArea.Height)
			{
				mouseLeaveTimer.Interval = 1000;
				// Removing the handler before adding it keeps a single Tick subscription across
				// repeated leave events.
				mouseLeaveTimer.Tick -= new EventHandler(mouseLeaveTimer_Tick);
				mouseLeaveTimer.Tick += new EventHandler(mouseLeaveTimer_Tick);
				mouseLeaveTimer.Start();
			}
			else
			{
				if (lastToolTip != null)
				{
					toolTip.Hide(GanttChartArea);
					lastToolTip = null;
					// Resetting the remembered text and coordinates lets the next hover show a
					// tooltip again, even if it has the same text.
					lastToolTipX = lastToolTipY = int.MinValue;
				}
			}
		}

		private void mouseLeaveTimer_Tick(object sender, EventArgs e)
		{
			// Stopping first makes the delayed hide fire only once.
			mouseLeaveTimer.Stop();
			toolTip.Hide(GanttChartArea);
			lastToolTip = null;
			lastToolTipX = lastToolTipY = int.MinValue;
		}

		/// <summary>
		/// Picks the cursor in precedence order: over a marker image, near the work end, near the
		/// completed-work end, then over the bar body. MouseDown uses the same rules, so the cursor
		/// predicts the drag. Here the task comes from GetWorkTask, whereas MouseDown uses GetTask.
		/// </summary>
		private void GanttChartArea_MouseMove(object sender, MouseEventArgs e)
		{
			if (GanttChartArea == null)
			{
				return;
			}

			Cursor cursor = Cursors.Default;
			string toolTipText = null;

			HitTestInfo hit = GanttChartAreaHitTest(e.X, e.Y);
			switch (hit.Type)
			{
				case GanttChartHitTestType.TaskArea:
					if (ShowMarkers && GanttChartArea.AllowDrop && AllowGanttUpdateMarkerPositions && MarkersImageList != null)
					{
						foreach (Point p in markerImages.Keys)
						{
							if (e.X >= p.X - MarkersImageList.ImageSize.Width / 2 && e.X <= p.X + MarkersImageList.ImageSize.Width / 2 &&
								e.Y >= p.Y - MarkersImageList.ImageSize.Height / 2 && e.Y <= p.Y + MarkersImageList.ImageSize.Height / 2)
							{
								cursor = Cursors.SizeAll;
								break;
							}
						}
					}
					Task task = GetWorkTask(hit.RowIndex);
					if (task.IsVisible && ExistsWorkRectangle(task, e.X, e.Y))
					{
						if (cursor == Cursors.Default && GanttChartArea.AllowDrop)
						{
							if (AllowGanttUpdateWork && !string.IsNullOrEmpty(WorkMember))
							{
								// Because && binds tighter than ||, a parent task qualifies only
								// when AllowUpdateParentTasks is set and AutoManageParentTasks is
								// off.
								if (!task.IsParent || AllowUpdateParentTasks && !AutoManageParentTasks)
								{
									// The distance to the work end, scaled by HourScale, must be
									// under 4. For example, with HourScale 10, Work 8 and a hit at
									// 7.7, the result is 0.3 * 10 = 3, so the resize cursor is
									// shown.
									if (Math.Abs(hit.WorkPosition - task.Work) * HourScale < 4)
									{
										cursor = Cursors.SizeWE;
									}
								}
							}

							if (cursor == Cursors.Default && ShowCompletedWork && AllowGanttUpdateCompletedWork && !string.IsNullOrEmpty(CompletedWorkMember))
							{
								if (!task.IsParent || AllowUpdateParentTasks && !AutoManageParentTasks)
								{
									if (ExistsCompletedWorkRectangle(task, e.X, e.Y) && Math.Abs(hit.WorkPosition - task.CompletedWork) * HourScale < 4)
									{
										cursor = Cursors.SizeWE;
									}
								}
							}

							if (cursor == Cursors.Default && (AllowGanttUpdateStart && !string.IsNullOrEmpty(StartMember) || ShowDependencies && AllowGanttUpdateDependencies && !string.IsNullOrEmpty(PredecessorsMember)))
							{
								// The body zone runs from 2 scaled units before the start to 2
								// after the work end.
								if (hit.WorkPosition * HourScale > -2 && hit.WorkPosition * HourScale < task.Work * HourScale + 2)
								{
									cursor = Cursors.SizeAll;
								}
							}
						}

						if (ShowToolTips && !string.IsNullOrEmpty(ToolTipMember))
						{
							toolTipText = task.ToolTip;
							if (string.IsNullOrEmpty(toolTipText))
							{
								toolTipText = null;
							}

							// The tooltip is shown again only when its text changes, 8 pixels
							// below the pointer, so moving within one bar does not re-show it on
							// every event.
							if (toolTipText != null && lastToolTip != toolTipText)
							{
								toolTip.Show(toolTipText, GanttChartArea, e.X, e.Y + 8);
								lastToolTip = toolTipText;
								lastToolTipX = e.X;
								lastToolTipY = e.Y;
							}
						}
					}
					break;
			}

			// Shortcut on simple tooltips removal.
			if (ShowToolTips && !string.IsNullOrEmpty(ToolTipMember) && string.IsNullOrEmpty(toolTipText))
			{
				toolTip.Hide(GanttChartArea);
				lastToolTip = null;
				lastToolTipX = lastToolTipY = int.MinValue;
			}

			// The cursor is assigned only on change, avoiding a property set on every mouse move.
			if (cursor != GanttChartArea.Cursor)
			{
				GanttChartArea.Cursor = cursor;
			}
		}

		/// <summary>
		/// Tests whether a 4-by-4 box centred on the point intersects any rectangle stored for the
		/// task. For example, x = 100 gives the range 98 to 102. A null task matches rectangles of
		/// every task.
		/// </summary>
		private bool ExistsWorkRectangle(Task task, int x, int y)
		{
			Rectangle rectangle = new Rectangle(x - 2, y - 2, 4, 4);
			foreach (Rectangle key in workRectangles.Keys)
			{
				if (task == null || workRectangles[key] == task)
				{
					if (key.IntersectsWith(rectangle))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Same box test against completed-work rectangles. There is no null wildcard here, so a
		/// null task only matches entries stored with a null value.
		/// </summary>
		private bool ExistsCompletedWorkRectangle(Task task, int x, int y)
		{
			Rectangle rectangle = new Rectangle(x - 2, y - 2, 4, 4);
			foreach (Rectangle key in completedWorkRectangles.Keys)
			{
				if (completedWorkRectangles[key] == task && key.IntersectsWith(rectangle))
				{
					return true;
				}
			}
			return false;
		}

		private void GanttChartArea_MouseDown(object sender, MouseEventArgs e)
		{
			if (GanttChartArea == null)
			{
				return;
			}

			// A left press on a drop-enabled area resolves a drag type with the same precedence as
			// MouseMove. If a type is found, it selects the row and runs a drag-and-drop
			// operation.
			if (e.Button == MouseButtons.Left && GanttChartArea.AllowDrop)
			{
				dragType = DragType.None;
				HitTestInfo hit = GanttChartAreaHitTest(e.X, e.Y);
				switch (hit.Type)
				{
					case GanttChartHitTestType.TaskArea:
						if (ShowMarkers && AllowGanttUpdateMarkerPositions && MarkersImageList != null)
						{
							foreach (Point p in markerImages.Keys)
							{
								if (e.X >= p.X - MarkersImageList.ImageSize.Width / 2 && e.X <= p.X + MarkersImageList.ImageSize.Width / 2 &&
									e.Y >= p.Y - MarkersImageList.ImageSize.Height / 2 && e.Y <= p.Y + MarkersImageList.ImageSize.Height / 2)
								{
									dragType = DragType.Marker;
									dragTaskIndex = hit.RowIndex;
									// Each markerImages value pairs the task with its marker's
									// position and marker index; both are kept for the drag.
									dragPosition = markerImages[p].Value.Key;
									dragMarkerIndex = markerImages[p].Value.Value;
									break;
								}
							}
						}
						if (dragType == DragType.None)
						{
							Task task = GetTask(hit.RowIndex);
							if (task.IsVisible && ExistsWorkRectangle(task, e.X, e.Y))
							{
								if (AllowGanttUpdateWork && !string.IsNullOrEmpty(WorkMember))
								{
									if (!task.IsParent || AllowUpdateParentTasks && !AutoManageParentTasks)
									{
										if (Math.Abs(hit.WorkPosition - task.Work) * HourScale < 4)
										{
											dragType = DragType.Work;
										}
									}
								}

								if (dragType == DragType.None && ShowCompletedWork && AllowGanttUpdateCompletedWork && !string.IsNullOrEmpty(CompletedWorkMember))
								{
									if (!task.IsParent || AllowUpdateParentTasks && !AutoManageParentTasks)
									{
										if (ExistsCompletedWorkRectangle(task, e.X, e.Y) && Math.Abs(hit.WorkPosition - task.CompletedWork) * HourScale < 4)
										{
											dragType = DragType.CompletedWork;
										}
									}
								}

								if (dragType == DragType.None && (AllowGanttUpdateStart && !string.IsNullOrEmpty(StartMember) || ShowDependencies && AllowGanttUpdateDependencies && !string.IsNullOrEmpty(PredecessorsMember)))
								{
									if (hit.WorkPosition * HourScale > -2 && hit.WorkPosition * HourScale < task.Work * HourScale + 2)
									{
										dragType = DragType.Task;
										// initialDragStart keeps the start from before the drag,
										// while dragStart can change during the drag.
										initialDragStart = dragStart = task.Start;
									}
								}
							}
						}
						if (dragType != DragType.None)
						{
							if (SelectTaskOnGanttChartClick && TasksTreeGrid != null && hit.RowIndex >= 0 && hit.RowIndex < TasksTreeGrid.Rows.Count)
							{
								if (TasksTreeGrid.CurrentRow == null || TasksTreeGrid.CurrentRow.Index != hit.RowIndex)
								{
									// Keeps the current column when moving to the pressed row,
									// falling back to TreeColumnIndex when no cell is current.
									TasksTreeGrid.CurrentCell = TasksTreeGrid.Rows[hit.RowIndex].Cells[TasksTreeGrid.CurrentCell != null ?
										TasksTreeGrid.CurrentCell.ColumnIndex : TreeColumnIndex];
								}
							}

							dragTaskIndex = hit.RowIndex;
							dragX = e.X;
							// DoDragDrop returns only when the drag ends, and it passes the
							// DragType as the drag data.
							DragDropEffects effects = GanttChartArea.DoDragDrop(dragType, DragDropEffects.Move | DragDropEffects.Scroll);
							if (effects == DragDropEffects.None)
							{
								// When nothing was dropped, the original press is forwarded as a
								// mouse-up.
								GanttChartArea.RaiseMouseUp(e);
							}

							// Every piece of drag state returns to its sentinel value so the next
							// press starts clean.
							dragType = DragType.None;
							dragTaskIndex = -1;
							dragX = int.MinValue;
							initialDragStart = dragStart = DateTime.MinValue;
							dragLastPredecessorSet = -1;
							startLastPredecessorSet = DateTime.MinValue;
							startLastPredecessorSets.Clear();
							dragLastPX = dragLastPY = -1;
							dragPosition = double.NaN;
							dragMarkerIndex = -1;
						}
						break;
				}
			}

			if (e.Button == MouseButtons.Right)
			{
				// Dependency lines are tested first. When their menu has items it is shown and the
				// task menu is skipped; otherwise the code falls through to the task hit test.
				DependencyHitTestInfo dependencyHit = GanttChartAreaDependencyHitTest(e.X, e.Y);
				switch (dependencyHit.Type)
				{
					case GanttChartDependencyHitTestType.DependencyLine:
						ContextMenuStrip dependencyContextMenu = new ContextMenuStrip();
						Task task = GetTask(dependencyHit.RowIndex);
						if (task.IsVisible)
						{
							if (AllowGanttUpdateDependencies)
							{
								ToolStripButton remove = new ToolStripButton(Properties.Resources.Delete);
								remove.Tag = new KeyValuePair<int, int>(dependencyHit.RowIndex, dependencyHit.PredecessorRowIndex);
								remove.Click += new EventHandler(dependencyRemove_Click);
								dependencyContextMenu.Items.Add(remove);
							}

							dependencyContextMenu.Opening += new CancelEventHandler(contextMenu_Opening);
							if (dependencyContextMenu.Items.Count > 0)
							{
								dependencyContextMenu.Show(GanttChartArea, e.X, e.Y);
								return;
							}
						}
						break;
				}
				HitTestInfo hit = GanttChartAreaHitTest(e.X, e.Y);
				switch (hit.Type)
				{
					case GanttChartHitTestType.TaskArea:
						ContextMenuStrip contextMenu = new ContextMenuStrip();
						Task task = GetTask(hit.RowIndex);
						if (!task.IsVisible)
						{
							break;
						}
						// The menu position defaults to the scaled click position. It is replaced
						// by a marker's exact position when the click lands on one of this task's
						// marker images, so replacing or removing targets that marker.
						double scaledPosition = GetScaledWork(hit.WorkPosition);
						if (AllowGanttManageMarkers && MarkersImageList != null)
						{
							foreach (Point p in markerImages.Keys)
							{
								KeyValuePair<Task, KeyValuePair<double, int>> markerImage = markerImages[p];
								if (markerImage.Key == task)
								{
									if (e.X >= p.X - MarkersImageList.ImageSize.Width / 2 && e.X <= p.X + MarkersImageList.ImageSize.Width / 2 &&
										e.Y >= p.Y - MarkersImageList.ImageSize.Height / 2 && e.Y <= p.Y + MarkersImageList.ImageSize.Height / 2)
									{
										scaledPosition = markerImages[p].Value.Key;
										break;
									}
								}
							}
						}
						if (AllowGanttManageMarkers && ShowMarkers)
						{
							// Positions before the start or past the work end offer markers only
							// when the matching flags allow it, and no markers are offered inside
							// an interruption.
							if (AllowGanttUpdateMarkerPositionBefore || hit.WorkPosition >= 0)
							{
								if (AllowGanttUpdateMarkerPositionAfter || hit.WorkPosition <= task.Work)
								{
									if (MarkersImageList != null && MarkersImageList.Images.Count > 0)
									{
										Interruption interruption = task.Interruptions.Find(hit.WorkPosition);
										if (interruption == null)
										{
											if (contextMenu.Items.Count > 0)
											{
												contextMenu.Items.Add(new ToolStripSeparator());
											}
											Marker desiredMarker = task.Markers.Find(scaledPosition);
											for (int i = 0; i < MarkersImageList.Images.Count; i++)
											{
												// The image of the existing marker becomes a checked
												// button tagged -1 that removes the marker; every
												// other image is tagged with its index.
												if (desiredMarker != null && desiredMarker.ImageIndex == i)
												{
													ToolStripButton markerImageButton = new ToolStripButton(MarkersImageList.Images[i]);
													markerImageButton.Checked = true;
													markerImageButton.Tag = -1;
													markerImageButton.Click += new EventHandler(markerImageRemove_Click);
													contextMenu.Items.Add(markerImageButton);
												}
												else
												{
													ToolStripButton markerImageButton = new ToolStripButton(MarkersImageList.Images[i]);
													markerImageButton.Tag = i;
													markerImageButton.Click += new EventHandler(markerImage_Click);
													contextMenu.Items.Add(markerImageButton);
												}
											}
										}
									}
								}
							}
						}
						if (AllowGanttManageInterruptions && AvailableInterruptionTypes.Count > 0)
						{
							// Interruptions are offered only strictly inside the work span.
							if (hit.WorkPosition > 0 && hit.WorkPosition < task.Work)
							{
								if (contextMenu.Items.Count > 0)
								{
									contextMenu.Items.Add(new ToolStripSeparator());
								}
								Interruption desiredInterruptionType = task.Interruptions.Find(hit.WorkPosition);
								foreach (double type in AvailableInterruptionTypes)
								{
									if (desiredInterruptionType != null && desiredInterruptionType.Duration == type)
									{
										ToolStripButton interruption = new ToolStripButton("» " + String.Format("{0}h", type));
										interruption.Checked = true;
										interruption.Tag = double.NaN;
										interruption.Click += new EventHandler(interruptionRemove_Click);
										contextMenu.Items.Add(interruption);
										// Clearing the found interruption marks it as already
										// listed, so the item after the loop is added only when
										// its duration is not among the available types.
										desiredInterruptionType = null;
									}
									else
									{
										ToolStripButton interruption = new ToolStripButton("» " + String.Format("{0}h", type));
										interruption.Tag = type;
										interruption.Click += new EventHandler(interruption_Click);
										contextMenu.Items.Add(interruption);
									}
								}
								if (desiredInterruptionType != null)
								{
									ToolStripButton interruption = new ToolStripButton("» " + String.Format("{0}h", desiredInterruptionType.Duration));
									interruption.Checked = true;
									interruption.Tag = double.NaN;
									interruption.Click += new EventHandler(interruptionRemove_Click);
									contextMenu.Items.Add(interruption);
								}
							}
						}
						if (AllowGanttManageAssignments && AvailableResources.Count > 0 && hit.WorkPosition >= task.Work)
						{
							// Starting below -resourcesSpace means that without a rectangle for
							// the task, the bound check fails for any x of 0 or more. Otherwise
							// the click must be within resourcesSpace pixels past the rightmost
							// edge, for example up to 350 for an edge at 300 with resourcesSpace
							// 50.
							int right = -resourcesSpace - 1;
							foreach (Rectangle key in workRectangles.Keys)
							{
								if (workRectangles[key] == task && key.X + key.Width > right)
								{
									right = key.X + key.Width;
								}
							}
							if (e.X <= right + resourcesSpace)
							{
								if (contextMenu.Items.Count > 0)
								{
									contextMenu.Items.Add(new ToolStripSeparator());
								}

								foreach (string availableResource in AvailableResources)
								{
									ToolStripButton resource = new ToolStripButton(availableResource);
									resource.Checked = task.Resources.Contains(availableResource);
									resource.Tag = availableResource;
									resource.Click += new EventHandler(resource_Click);
									contextMenu.Items.Add(resource);
								}
								// Assigned resources missing from AvailableResources are still
								// listed, checked, so they can be toggled off.
								foreach (Resource resource in task.Resources)
								{
									if (!AvailableResources.Contains(resource.Name))
									{
										ToolStripButton resourceButton = new ToolStripButton(resource.Name);
										resourceButton.Checked = true;
										resourceButton.Tag = resource.Name;
										resourceButton.Click += new EventHandler(resource_Click);
										contextMenu.Items.Add(resourceButton);
									}
								}
							}
						}

						// The marker and interruption button tags carry only an image index or a
						// duration, so their handlers read the row and position from these fields.
						lastRightClickTaskIndex = hit.RowIndex;
						lastRightClickDesiredPosition = scaledPosition;

						contextMenu.Opening += new CancelEventHandler(contextMenu_Opening);
						if (contextMenu.Items.Count > 0)
						{
							contextMenu.Show(GanttChartArea, e.X, e.Y);
						}
						break;
				}
			}
		}

		private void contextMenu_Opening(object sender, CancelEventArgs e)
		{
			// Forwards to the public hook, where a handler can cancel the menu through e.Cancel.
			OnGanttContextMenuOpening(e);
		}

		private void dependencyRemove_Click(object sender, EventArgs e)
		{
			ToolStripButton button = sender as ToolStripButton;
			// The tag pairs the dependent task's row with the predecessor's row.
			KeyValuePair<int, int> indices = (KeyValuePair<int, int>)button.Tag;

			Task task = GetTask(indices.Key);
			task.RemovePredecessor(indices.Value);

			Rebind(indices.Key, 0);
		}

		private void markerImageRemove_Click(object sender, EventArgs e)
		{
			// Relies on the row and position saved when the menu was built. Image index -1 is
			// passed to SetMarker for the marker at that position, and the row is then rebound.
			Task task = GetTask(lastRightClickTaskIndex);

			task.SetMarker(lastRightClickDesiredPosition, -1);

			Rebind(lastRightClickTaskIndex, 0);
		}

		#endregion
	}
}
