using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DalvoZa.Licensing;

namespace DalvoZa.ProjectDataControlLibrary
{
	/// <summary>
	/// Represents the user interface that hosts a scrollable grid of tasks with adjacent Gantt chart showing a desired scale.
	/// </summary>
	public partial class GanttChartView : UserControl
	{
		#region API

		/// <summary>
		/// Prints the two-dimensional-indexed tasks tree grid page to the provided graphics within the specified printing bounds.
		/// </summary>
		/// <param name="horizontalPageIndex">The horizontal index of the printed page.</param>
		/// <param name="verticalPageIndex">The vertical index of the printed page.</param>
		/// <param name="graphics">The graphics device where the page will be printed.</param>
		/// <param name="printBounds">The actual printing page bounds.</param>
		/// <remarks>For indexing, starting coordinates of (0;0) should be used for the first page of the tasks grid and the last page may vary, depending on the actual count of rows and depending on the number of rows which could be printed to the provided printing bounds.</remarks>
		public virtual void PrintTasksTreeGridPage(int horizontalPageIndex, int verticalPageIndex, Graphics graphics, Rectangle printBounds)
		{
			if (TasksTreeGrid == null)
				return;

			if (!ShowTasksTreeGrid)
				return;

			// Page counters below start at 1, so the zero-based indexes are shifted to match them.
			horizontalPageIndex++;
			verticalPageIndex++;

			graphics.TranslateTransform(printBounds.X, printBounds.Y);
			// The clip is one unit larger on each side so cell borders drawn on the page edges are
			// kept.
			graphics.SetClip(new Rectangle(-1, -1, printBounds.Width + 1 + 1, printBounds.Height + 1 + 1));
			try
			{
				// Row headers are printed only when visible and showing indexes; otherwise they
				// take no width.
				var rowHeadersWidth = TasksTreeGrid.RowHeadersVisible && TasksTreeGrid.ShowRowIndexes ? TasksTreeGrid.RowHeadersWidth : 0;
				var columnHeadersHeight = TasksTreeGrid.ColumnHeadersVisible ? TasksTreeGrid.ColumnHeadersHeight : 0;

				DrawCell(graphics, string.Empty, 0, 0, rowHeadersWidth, columnHeadersHeight, StringAlignment.Center, true, 0);

				var y = columnHeadersHeight;
				var verticalPageNumber = 1;
				foreach (DataGridViewRow row in TasksTreeGrid.Rows)
				{
					if (!row.Visible)
						continue;
					if (row.IsNewRow)
						continue;
					// A row that does not fit below y starts a new page, and y restarts under the
					// column headers, which repeat on every page. Rows after the requested page
					// are not visited.
					if (y + row.Height > printBounds.Height)
					{
						verticalPageNumber++;

						if (verticalPageNumber > verticalPageIndex)
							break;

						y = columnHeadersHeight;
					}
					if (verticalPageNumber == verticalPageIndex)
						DrawCell(graphics, TasksTreeGrid.ShowRowIndexes ? (row.Index + 1).ToString() : string.Empty, 0, y, rowHeadersWidth, row.Height, StringAlignment.Far, true, 0);
					y += row.Height;
				}

				var x = rowHeadersWidth;
				var horizontalPageNumber = 1;
				foreach (DataGridViewColumn column in DisplayedColumns(TasksTreeGrid.Columns))
				{
					// Same paging for columns; x restarts after the row headers, which appear on
					// every horizontal page.
					if (x + column.Width > printBounds.Width)
					{
						horizontalPageNumber++;

						if (horizontalPageNumber > horizontalPageIndex)
							break;

						x = rowHeadersWidth;
					}
					if (horizontalPageNumber == horizontalPageIndex)
					{
						DrawCell(graphics, column.HeaderText, x, 0, column.Width, columnHeadersHeight, StringAlignment.Near, true, 0);

						// Vertical paging is recomputed for each column so its cells land on the
						// same rows as the row headers drawn above.
						y = columnHeadersHeight;
						verticalPageNumber = 1;
						foreach (DataGridViewRow row in TasksTreeGrid.Rows)
						{
							if (!row.Visible)
								continue;
							if (row.IsNewRow)
								continue;
							if (y + row.Height > printBounds.Height)
							{
								verticalPageNumber++;

								if (verticalPageNumber > verticalPageIndex)
									break;

								y = columnHeadersHeight;
							}
							// Parent rows print bold; indentation applies only in the tree column.
							if (verticalPageNumber == verticalPageIndex)
								DrawCell(graphics, (row.Cells[column.Index].FormattedValue ?? string.Empty).ToString(), x, y, column.Width, row.Height, StringAlignment.Near, TasksTreeGrid.HasChildRows(row.Index), column.Index == TreeColumnIndex ? TasksTreeGrid.GetIndentLevel(row.Index) : 0);
							y += row.Height;
						}
					}
					x += column.Width;
				}
			}
			finally
			{
				graphics.ResetClip();
				graphics.ResetTransform();
			}
		}

		private IEnumerable<DataGridViewColumn> DisplayedColumns(DataGridViewColumnCollection dataGridViewColumnCollection)
		{
			// Orders columns by DisplayIndex so printing follows the on-screen order. Add throws
			// on a repeated DisplayIndex, so indexes must be distinct.
			var columns = new SortedDictionary<int, DataGridViewColumn>();
			foreach (DataGridViewColumn column in dataGridViewColumnCollection)
				if (column.Visible && column.DisplayIndex >= 0)
					columns.Add(column.DisplayIndex, column);
			return columns.Values;
		}

		/// <summary>
		/// Prints the page identified by the provided index to the provided graphics within the specified printing bounds.
		/// </summary>
		/// <param name="pageIndex">The index of the page.</param>
		/// <param name="graphics">The graphics device where the page will be printed.</param>
		/// <param name="printBounds">The actual printing page bounds.</param>
		/// <remarks>For indexing, starting coordinates of (0;0) should be used for the first page of the Gantt chart and the last page may vary, depending on the actual count of rows and depending on the number of rows which could all be printed to the provided printing bounds.
		/// In top-down order, the last horizontal (dates) page of the Gantt chart should contain the rows at the tasks grid which are not printed at the last tasks grid page (if any).</remarks>
		public virtual void PrintGanttChartPage(int pageIndex, Graphics graphics, Rectangle printBounds)
		{
			var verticalPagesCount = GetPrintablePagesVerticalCount(printBounds.Height);
			// Splits a flat page number column-major, so vertical pages vary fastest. With 3
			// vertical pages, pageIndex 4 gives horizontal 1, vertical 1. A vertical count of zero
			// would throw DivideByZeroException.
			PrintGanttChartPage(pageIndex / verticalPagesCount, pageIndex % verticalPagesCount, graphics, printBounds);
		}

		/// <summary>
		/// Prints the two-dimensional-indexed page to the provided graphics within the specified printing bounds.
		/// </summary>
		/// <param name="horizontalPageIndex">The horizontal index of the printed page.</param>
		/// <param name="verticalPageIndex">The vertical index of the printed page.</param>
		/// <param name="graphics">The graphics device where the page will be printed.</param>
		/// <param name="printBounds">The actual printing page bounds.</param>
		/// <remarks>For indexing, starting coordinates of (0;0) should be used for the first page of the Gantt chart and the last page may vary, depending on the actual count of rows and depending on the number of rows which could be printed to the provided printing bounds.
		/// In top-down order, the last horizontal (dates) page of the Gantt chart should contain the rows at the tasks grid which are not printed at the last tasks grid page (if any).</remarks>
		public virtual void PrintGanttChartPage(int horizontalPageIndex, int verticalPageIndex, Graphics graphics, Rectangle printBounds)
		{
			if (TasksTreeGrid == null)
				return;

			if (Schedule == null)
				return;

			if (!ShowGanttChart)
				return;

			horizontalPageIndex++;
			verticalPageIndex++;
			
			graphics.TranslateTransform(printBounds.X, printBounds.Y);
			graphics.SetClip(new Rectangle(-1, -1, printBounds.Width + 1 + 1, printBounds.Height + 1 + 1));
			try
			{
				var rowHeadersWidth = TasksTreeGrid.RowHeadersVisible && TasksTreeGrid.ShowRowIndexes ? TasksTreeGrid.RowHeadersWidth : 0;
				var columnHeadersHeight = TasksTreeGrid.ColumnHeadersVisible ? TasksTreeGrid.ColumnHeadersHeight : 0;

				DrawCell(graphics, string.Empty, 0, 0, rowHeadersWidth, columnHeadersHeight, StringAlignment.Center, true, 0);

				var y = columnHeadersHeight;
				var verticalPageNumber = 1;
				// Stays -1 when the requested vertical page lies beyond the last row.
				var pageTopRowIndex = -1;
				foreach (DataGridViewRow row in TasksTreeGrid.Rows)
				{
					if (!row.Visible)
						continue;
					if (row.IsNewRow)
						continue;
					if (y + row.Height > printBounds.Height)
					{
						verticalPageNumber++;

						if (verticalPageNumber > verticalPageIndex)
							break;

						y = columnHeadersHeight;
					}
					if (verticalPageNumber == verticalPageIndex)
					{
						// Remembers the first row of the requested page; it becomes the top row
						// passed to RebuildCore.
						if (pageTopRowIndex < 0)
							pageTopRowIndex = row.Index;
						DrawCell(graphics, TasksTreeGrid.ShowRowIndexes ? (row.Index + 1).ToString() : string.Empty, 0, y, rowHeadersWidth, row.Height, StringAlignment.Far, true, 0);
					}
					y += row.Height;
				}

				var projectFinish = GetProjectFinish();
				var x = (float)rowHeadersWidth;
				var horizontalPageNumber = 1;
				for (var dateTime = CurrentDate.Date; dateTime <= projectFinish; dateTime = dateTime.AddDays(1))
				{
					Schedule.GetScheduleIntervals(dateTime);
					for (var hour = 0; hour < 24; hour++)
					{
						var shouldShow = false;
						var hasWorkingTimeFromSpecificDay = Schedule.HasWorkingDaytime(dateTime, hour, hour + 1);
						var isWorkingDay = Schedule.IsWorkingDay(dateTime);
						// With nonworking days shown, an hour appears if it is working on that
						// date, if nonworking daytime is shown, or if it is a working hour in the
						// general schedule. Otherwise it appears only if it is working on that
						// date, or falls on a working day while nonworking daytime is shown.
						if (ShowNonworkingDays)
						{
							if (hasWorkingTimeFromSpecificDay || (ShowNonworkingDaytime || Schedule.HasWorkingDaytime(hour, hour + 1)))
								shouldShow = true;
						}
						else
						{
							if (hasWorkingTimeFromSpecificDay || (ShowNonworkingDaytime && isWorkingDay))
								shouldShow = true;
						}

						var hourAndDateTime = dateTime.AddHours(hour);
						if (shouldShow)
						{
							// Each shown hour takes HourScale units; an hour that overflows the
							// width opens the next horizontal page.
							if (x + HourScale > printBounds.Width)
							{
								horizontalPageNumber++;

								if (horizontalPageNumber > horizontalPageIndex)
									break;

								x = rowHeadersWidth;
							}
							if (horizontalPageNumber == horizontalPageIndex)
							{
								// Only the first shown hour of the requested horizontal page is
								// located here. The layout is rebuilt from that hour and sized to
								// the page, so the header and body below are drawn from the
								// rebuilt positions, not from this loop.
								RebuildCore(pageTopRowIndex, RowCount, hourAndDateTime, printBounds.Width - rowHeadersWidth, printBounds.Height);

								var clip = graphics.Clip;
								var headerRectangleF = new RectangleF(rowHeadersWidth, 0, printBounds.Width - rowHeadersWidth, columnHeadersHeight);
								graphics.SetClip(headerRectangleF);
								var matrix = graphics.Transform;
								// Shifts the header drawing to the page start; transform and clip
								// are saved and restored around it.
								graphics.TranslateTransform(x, 0);
								var inflatedHeaderRectangleF = headerRectangleF;
								// Inflate(0, 1) adds two units of height, and DrawGanttHeader
								// sizes its bands from that height.
								inflatedHeaderRectangleF.Inflate(0, 1);
								DrawGanttHeader(graphics, inflatedHeaderRectangleF, Pens.Transparent, Pens.Gray);
								graphics.Transform = matrix;
								graphics.Clip = clip;
								graphics.DrawRectangle(Pens.Gray, headerRectangleF.X, headerRectangleF.Y, headerRectangleF.Width, headerRectangleF.Height);

								y = columnHeadersHeight;
								verticalPageNumber = 1;
								foreach (DataGridViewRow row in TasksTreeGrid.Rows)
								{
									if (!row.Visible)
										continue;
									if (row.IsNewRow)
										continue;
									if (y + row.Height > printBounds.Height)
									{
										verticalPageNumber++;

										if (verticalPageNumber > verticalPageIndex)
											break;

										y = columnHeadersHeight;
									}
									if (verticalPageNumber == verticalPageIndex)
									{
										var bottomRowIndex = row.Index;
										// Walks forward from the page's first row to see how far
										// the page fills. bottomRowIndex is the last index
										// examined, including a row that stopped the walk because
										// it did not fit.
										for (var rowIndex = row.Index; rowIndex < RowCount; rowIndex++)
										{
											bottomRowIndex = rowIndex;
											var ganttChartRow = TasksTreeGrid.Rows[rowIndex];
											if (!ganttChartRow.Visible)
												continue;
											if (ganttChartRow.IsNewRow)
												continue;
											if (y + ganttChartRow.Height > printBounds.Height)
												break;
											y += ganttChartRow.Height;
										}

										clip = graphics.Clip;
										var bodyRectangleF = new RectangleF(rowHeadersWidth, columnHeadersHeight, printBounds.Width - rowHeadersWidth, y - columnHeadersHeight);
										graphics.SetClip(bodyRectangleF);
										matrix = graphics.Transform;
										graphics.TranslateTransform(rowHeadersWidth, columnHeadersHeight);
										DrawGantt(graphics, bodyRectangleF, row.Index, bottomRowIndex);

										y = 0;
										for (var rowIndex = row.Index; rowIndex < RowCount; rowIndex++)
										{
											var ganttChartRow = TasksTreeGrid.Rows[rowIndex];
											if (!ganttChartRow.Visible)
												continue;
											if (ganttChartRow.IsNewRow)
												continue;
											if (y + ganttChartRow.Height > printBounds.Height - columnHeadersHeight)
												break;
											y += ganttChartRow.Height;
										}

										graphics.Transform = matrix;
										graphics.Clip = clip;
										graphics.DrawRectangle(Pens.Gray, bodyRectangleF.X, bodyRectangleF.Y, bodyRectangleF.Width, bodyRectangleF.Height);
										// Only one page of rows is drawn, starting at the page's
										// first row.
										break;
									}
									y += row.Height;
								}

								// Rebuilds with default arguments, putting the layout back for
								// on-screen drawing after the page-specific rebuild above.
								RebuildCore();

								// One page is printed per call; the finally block still resets
								// clip and transform after this return.
								return;
							}
							x += HourScale;
						}
					}
				}
			}
			finally
			{
				graphics.ResetClip();
				graphics.ResetTransform();
			}
		}

		/// <summary>
		/// Prints the Gantt chart to a PrintDocument object using a PrintDialog.
		/// </summary>
		public virtual void Print()
		{
			Print(true);
		}

		/// <summary>
		/// Prints the Gantt chart to a PrintDocument object.
		/// </summary>
		/// <param name="showDialog">Value indicating whether a printing dialog should be used or not.</param>
		public virtual void Print(bool showDialog)
		{
			var printingAllowed = true;
			if (showDialog)
			{
				Form parent = null;
				try
				{
					// ParentForm can throw SecurityException under restricted permissions; the
					// dialog then opens without an owner.
					parent = ParentForm;
				}
				catch (System.Security.SecurityException) { }
				// The document prints only when the dialog returns OK; with showDialog false it
				// prints directly.
				printingAllowed = PrintDialog.ShowDialog(parent) == DialogResult.OK;
			}
			if (printingAllowed)
				PrintDocument.Print();
		}

		/// <summary>
		/// Shows the PrintPreviewDialog using current object's PrintDocument.
		/// </summary>
		public virtual void PrintPreview()
		{
			Form parent = null;
			try
			{
				parent = ParentForm;
			}
			catch (System.Security.SecurityException) { }
			PrintPreviewDialog.ShowDialog(parent);
		}

		/// <summary>
		/// Shows the object's PageSetupDialog using current object's PageSettings.
		/// </summary>
		public virtual void PageSetup()
		{
			Form parent = null;
			try
			{
				parent = ParentForm;
			}
			catch (System.Security.SecurityException) { }
			PageSetupDialog.ShowDialog(parent);
		}

		/// <summary>
		/// Gets the horizontal coordinate of the provided date and time in screen coordinates. Returns a nonzero value only if dateTime is in the computed bounds, regardless of whether it is shown or not (if ShowNonworkingDaytime or ShowNonworkingDays is false and dateTime doesn't belong to a work interval). Pay attention when using the returned value for drawing over the Gantt chart (or scrolling).
		/// </summary>
		/// <param name="dateTime">The date and time to compute the horizontal coordinate for.</param>
		/// <returns>The horizontal coordinate in screen coordinates.</returns>
		public virtual float GetXCoordinate(DateTime dateTime)
		{
			return GetShowingDateHourPosition(dateTime);
		}

		/// <summary>
		/// Gets the vertical coordinate of the provided row index in screen coordinates.
		/// </summary>
		/// <param name="rowIndex">The row index to compute the vertical coordinate for.</param>
		/// <returns>The vertical coordinate in screen coordinates.</returns>
		public virtual int GetYCoordinate(int rowIndex)
		{
			// Heights are counted from CurrentScrollingRowIndex, so the result follows the current
			// scroll.
			return GetPreviousDisplayedRowsHeight(rowIndex, CurrentScrollingRowIndex);
		}

		/// <summary>
		/// Gets an enumeration of rectangles representing the bounds of each visible task in current work region within the specified row index.
		/// </summary>
		/// <param name="rowIndex">The row index from which to obtain the task rectangles.</param>
		/// <returns>An enumeration of rectangles - if parameter rowIndex represents a visible task in work region in the Gantt chart area.</returns>
		public virtual IEnumerable<Rectangle> GetVisibleTaskRectangles(int rowIndex)
		{
			// Part -2 is yielded first and part -1 is always skipped. Parts 0, 1, … follow until
			// the first zero-width bounds, so a zero-width part -2 yields nothing. The sequence is
			// lazy and bounds are read during enumeration.
			for (int partIndex = -2; ; partIndex++)
			{
				var bounds = GetTaskBounds(rowIndex, partIndex);

				if (partIndex == -1)
					continue;

				if (bounds.Width == 0)
					break;

				yield return bounds;
			}
		}

		/// <summary>
		/// Maps a y offset, measured from the top of the first displayed row, to a row index;
		/// hidden rows add no height. With heights 20 and 20, y = 25 gives the second row, and a y
		/// past the last displayed row gives -1.
		/// </summary>
		private int GetRowIndex(int y)
		{
			var firstRowIndex = CurrentScrollingRowIndex;
			var lastRowIndex = LastDisplayedRowIndex;

			var height = 0;
			for (var rowIndex = firstRowIndex; rowIndex <= lastRowIndex; rowIndex++)
			{
				if (!IsRowVisible(rowIndex))
					continue;
				height += GetRowHeight(rowIndex);
				if (y < height)
					return rowIndex;
			}
			return -1;
		}

		/// <summary>
		/// Inverse of the stored hour positions. It relies on dateHourPositions enumerating keys
		/// with increasing positions and interpolates at HourScale units per hour. With 09:00 at
		/// 100 and HourScale 20, x = 130 gives 10:30. With no stored position at or before x, the
		/// result is counted from DateTime.MinValue.
		/// </summary>
		private DateTime GetShowingDateTime(float x)
		{
			float previousPosition = 0;
			DateTime previousDateTime = DateTime.MinValue;
			// Enumerated under syncRoot, the same lock DrawGanttHeader takes while walking
			// dateHourPositions.
			lock (syncRoot)
			{
				foreach (var dateTime in dateHourPositions.Keys)
				{
					var position = dateHourPositions[dateTime];
					if (position == x)
						return dateTime;
					if (position > x)
						return previousDateTime.AddHours((x - previousPosition) / HourScale);

					previousPosition = position;
					previousDateTime = dateTime;
				}

				return previousDateTime.AddHours((x - previousPosition) / HourScale);
			}
		}

		private double GetWorkPosition(int rowIndex, DateTime dateTime)
		{
			var task = GetWorkTask(rowIndex);
			// Interruption durations extend the span, so the work position covers task.Work plus
			// all interruptions.
			var taskInterruptionsDurationSum = 0d;
			foreach (var interruption in task.Interruptions)
				taskInterruptionsDurationSum += interruption.Duration;
			return Schedule.GetWorkPosition(task.Start, task.Work + taskInterruptionsDurationSum, task.Interruptions.ToDictionary(), dateTime);
		}

		private void DrawCell(Graphics graphics, string text, float x, float y, float w, float h, StringAlignment stringAlignment, bool bold, int indentLevel)
		{
			if (TasksTreeGrid == null)
				return;

			// The border covers the full cell, before indentation is applied.
			graphics.DrawRectangle(Pens.Gray, x, y, w, h);

			var format = new StringFormat();
			format.Alignment = stringAlignment;
			format.LineAlignment = StringAlignment.Center;
			format.FormatFlags = StringFormatFlags.NoWrap;
			format.Trimming = StringTrimming.EllipsisCharacter;
			// Indentation shrinks the text area. w is clamped at 0, and x moves right by at most
			// the remaining width. With w = 100 and an indent of 32, text starts 32 in and is 68
			// wide.
			var indentWidth = indentLevel * TasksTreeGrid.IndentationWidth;
			w = Math.Max(0, w - indentWidth);
			x = Math.Min(x + w, x + indentWidth);
			// Padding of 2 on each side, cut down for cells smaller than 4 so the text rectangle
			// never goes negative.
			var offset = Math.Min(4, Math.Min(w, h));
			var rectangle = new RectangleF(x + offset / 2, y + offset / 2, w - offset, h - offset);
			Brush brush = new SolidBrush(TasksTreeGrid.ForeColor);
			Font font = new Font(TasksTreeGrid.Font, bold ? FontStyle.Bold : FontStyle.Regular);
			graphics.DrawString(text, font, brush, rectangle, format);
			font.Dispose();
			brush.Dispose();
			format.Dispose();
		}

		private void DrawGanttHeader(Graphics graphics, RectangleF clipRectangle, Pen lightPen, Pen darkPen)
		{
			// Week handling follows the current thread culture, so Sunday-first and Monday-first
			// cultures label weeks differently.
			var firstDayOfWeek = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
			Brush brushForeColor = new SolidBrush(GanttChartHeader.ForeColor);

			lock (syncRoot)
			{
				DateTime lastDay = DateTime.MinValue;
				DateTime lastWeek = DateTime.MinValue;
				DateTime lastMonth = DateTime.MinValue;
				DateTime lastQuarter = DateTime.MinValue;
				DateTime lastYear = DateTime.MinValue;
				DateTime lastDayTime = DateTime.MinValue;
				DateTime lastWeekTime = DateTime.MinValue;
				DateTime lastMonthTime = DateTime.MinValue;
				DateTime lastQuarterTime = DateTime.MinValue;
				DateTime lastYearTime = DateTime.MinValue;

				// A band is drawn when a period changes and spans from the position of the
				// period's first stored time to the current key's position. Row 0 is the major
				// scale and row 1 the minor one. DateTime.MinValue marks "no period yet", so the
				// first change draws nothing.
				foreach (DateTime dateTime in dateHourPositions.Keys)
				{
					switch (ScaleType)
					{
						case ScaleType.Days:
							var hourX = dateHourPositions[dateTime];
							if (GetDay(dateTime) != lastDay)
							{
								if (lastDay > DateTime.MinValue)
								{
									var lastDayX = GetShowingDateHourPosition(lastDayTime);

									DrawScaleRectangle(graphics, lastDayX, hourX, 0,
										(MajorScaleDateFormatDelegate != null)
											? MajorScaleDateFormatDelegate(lastDay)
											: lastDay.ToLongDateString(),
										brushForeColor, clipRectangle.Height, lightPen, darkPen);
								}
								lastDay = GetDay(dateTime);
								lastDayTime = dateTime;
							}
							// In the Days scale lastWeekTime holds the previous key, so every
							// stored hour gets its own minor band labelled with its hour.
							if (dateTime != lastWeekTime)
							{
								if (lastWeekTime > DateTime.MinValue)
								{
									var lastWeekX = GetShowingDateHourPosition(lastWeekTime);
									DrawScaleRectangle(graphics, lastWeekX, hourX, 1,
										(MinorScaleDateFormatDelegate != null)
											? MinorScaleDateFormatDelegate(lastWeekTime)
											: lastWeekTime.ToString("HH"), brushForeColor,
										clipRectangle.Height, lightPen, darkPen);
								}
								lastWeekTime = dateTime;
							}
							break;
						case ScaleType.Weeks:
							var dayX = dateHourPositions[dateTime];
							if (GetWeek(dateTime) != lastWeek)
							{
								if (lastWeek > DateTime.MinValue)
								{
									var lastWeekX = GetShowingDateHourPosition(lastWeekTime);

									var lastWeekDateTime = lastWeekTime.Date;
									// When the culture's week starts on Sunday and the band starts
									// on a Sunday, the label date and weekX move to the following
									// Monday.
									if (firstDayOfWeek == DayOfWeek.Sunday && lastWeekDateTime.DayOfWeek == DayOfWeek.Sunday)
										lastWeekDateTime = lastWeekDateTime.AddDays(1);
									var weekX = GetShowingDateHourPosition(lastWeekDateTime);

									DrawScaleRectangle(graphics, lastWeekX, weekX, dayX, 0,
										(MajorScaleDateFormatDelegate != null)
											? MajorScaleDateFormatDelegate(lastWeekDateTime)
											: lastWeekDateTime.ToShortDateString(),
										brushForeColor, clipRectangle.Height, lightPen, darkPen);
								}
								lastWeek = GetWeek(dateTime);
								lastWeekTime = dateTime;
							}
							if (GetDay(dateTime) != lastDay)
							{
								if (lastDay > DateTime.MinValue)
								{
									var lastDayX = GetShowingDateHourPosition(lastDayTime);

									DrawScaleRectangle(graphics, lastDayX, dayX, 1,
										(MinorScaleDateFormatDelegate != null)
											? MinorScaleDateFormatDelegate(lastDay)
											: (lastDay.ToString("dddd").Length > 0
												  ? lastDay.ToString("dddd").Substring(0, 1).ToUpper()
												  : string.Empty),
										brushForeColor, clipRectangle.Height, lightPen, darkPen);
								}
								lastDay = GetDay(dateTime);
								lastDayTime = dateTime;
							}
							break;
						case ScaleType.Months:
							var weekMonthsScaleDayX = dateHourPositions[dateTime];
							if (GetMonth(dateTime) != lastMonth)
							{
								if (lastMonth > DateTime.MinValue)
								{
									var lastMonthX = GetShowingDateHourPosition(lastMonthTime);

									// Month name with its first letter capitalized; January also
									// carries the year.
									DrawScaleRectangle(graphics, lastMonthX, weekMonthsScaleDayX, 0,
										(MajorScaleDateFormatDelegate != null)
											? MajorScaleDateFormatDelegate(lastMonth)
											: string.Format("{0}{1}",
															(lastMonth.ToString("MMMM").Length > 0
																? lastMonth.ToString("MMMM").Substring(0, 1).ToUpper() +
																  lastMonth.ToString("MMMM").Substring(1)
																: string.Empty),
															(lastMonth.Month == 1
																? string.Format(" {0}", lastMonth.ToString("yyyy"))
																: string.Empty)), brushForeColor, clipRectangle.Height,
										lightPen, darkPen);
								}
								lastMonth = GetMonth(dateTime);
								lastMonthTime = dateTime;
							}
							if (GetWeek(dateTime) != lastWeek)
							{
								if (lastWeek > DateTime.MinValue)
								{
									var lastWeekX = GetShowingDateHourPosition(lastWeekTime);

									DrawScaleRectangle(graphics, lastWeekX, weekMonthsScaleDayX, 1,
										(MinorScaleDateFormatDelegate != null)
											? MinorScaleDateFormatDelegate(lastWeek)
											: lastWeek.Day.ToString(), brushForeColor, clipRectangle.Height,
										lightPen, darkPen);
								}
								lastWeek = GetWeek(dateTime);
								lastWeekTime = dateTime;
							}
							break;
						case ScaleType.Quarters:
							var quarterMonthsScaleDayX = dateHourPositions[dateTime];
							if (GetQuarter(dateTime) != lastQuarter)
							{
								if (lastQuarter > DateTime.MinValue)
								{
									var lastQuarterX = GetShowingDateHourPosition(lastQuarterTime);

									DrawScaleRectangle(graphics, lastQuarterX, quarterMonthsScaleDayX, 0,
										(MajorScaleDateFormatDelegate != null)
											? MajorScaleDateFormatDelegate(lastQuarter)
											: string.Format("{0}{1}", GetQuarterName(lastQuarter),
															(lastQuarter.Month == 1
																? string.Format(" {0}", lastQuarter.ToString("yyyy"))
																: string.Empty)), brushForeColor, clipRectangle.Height,
										lightPen, darkPen);
								}
								lastQuarter = GetQuarter(dateTime);
								lastQuarterTime = dateTime;
							}
							if (GetMonth(dateTime) != lastMonth)
							{
								if (lastMonth > DateTime.MinValue)
								{
									var lastMonthX = GetShowingDateHourPosition(lastMonthTime);

									DrawScaleRectangle(graphics, lastMonthX, quarterMonthsScaleDayX, 1,
										(MinorScaleDateFormatDelegate != null)
											? MinorScaleDateFormatDelegate(lastMonth)
											: (lastMonth.ToString("MMMM").Length > 0
												  ? lastMonth.ToString("MMMM").Substring(0, 1).ToUpper() +
													lastMonth.ToString("MMMM").Substring(1)
												  : string.Empty), brushForeColor, clipRectangle.Height,
										lightPen, darkPen);
								}
								lastMonth = GetMonth(dateTime);
								lastMonthTime = dateTime;
							}
							break;
						case ScaleType.Years:
							var yearQuartersScaleDayX = dateHourPositions[dateTime];
							if (GetYear(dateTime) != lastYear)
							{
								if (lastYear > DateTime.MinValue)
								{
									var lastYearX = GetShowingDateHourPosition(lastYearTime);

									DrawScaleRectangle(graphics, lastYearX, yearQuartersScaleDayX, 0,
										(MajorScaleDateFormatDelegate != null)
											? MajorScaleDateFormatDelegate(lastYear)
											: lastYear.ToString("yyyy"), brushForeColor, clipRectangle.Height,
										lightPen, darkPen);
								}
								lastYear = GetYear(dateTime);
								lastYearTime = dateTime;
							}
							if (GetQuarter(dateTime) != lastQuarter)
							{
								if (lastQuarter > DateTime.MinValue)
								{
									var lastQuarterX = GetShowingDateHourPosition(lastQuarterTime);

									DrawScaleRectangle(graphics, lastQuarterX, yearQuartersScaleDayX, 1,
										(MinorScaleDateFormatDelegate != null)
											? MinorScaleDateFormatDelegate(lastQuarter)
											: GetQuarterName(lastQuarter), brushForeColor, clipRectangle.Height,
										lightPen, darkPen);
								}
								lastQuarter = GetQuarter(dateTime);
								lastQuarterTime = dateTime;
							}
							break;
					}
				}
			}
			brushForeColor.Dispose();
		}
		#endregion
	}
}
