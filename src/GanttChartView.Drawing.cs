/*
 * Paints the Gantt chart area from geometry already stored in shared collections: hour positions,
 * work, interruption and completed rectangles, dependency line rectangles, image points and text
 * points. All of it is read inside a lock on syncRoot. DrawGantt draws in layers, and the layer
 * order is the stacking order. Hour shading, period lines and row lines come first, then planned
 * bars, actual interruption, critical, work and completed bars, then images, dependency arrows,
 * markers, the now line and finally texts. Each shape is drawn at the origin after
 * TranslateTransform moves there, and an equal negative translation restores the transform before
 * the next shape. Rounded shapes fall back to square corners when a path helper throws
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.Windows.Forms.Design;
using DalvoZa.Licensing;
using System.Data.Common;
using System.Drawing.Drawing2D;

namespace DalvoZa.ProjectDataControlLibrary
{
	public partial class GanttChartView : UserControl, INotifyPropertyChanged
	{
        #region Drawing

        /// <summary>
        /// Draws every layer for one paint pass. Only clipRectangle's Width and Height are read:
        /// they size the full-height lines and the full-width row lines. firstRowIndex and the
        /// inclusive lastRowIndex bound only the rows whose separator lines are drawn; every other
        /// layer draws all its stored entries without checking rows or the clip position.
        /// </summary>
        private void DrawGantt(Graphics graphics, RectangleF clipRectangle, int firstRowIndex, int lastRowIndex)
        {
            // Holding syncRoot for the whole pass means any other code that locks the same object
            // waits until every layer has been painted.
            lock (syncRoot)
            {
                // Nonworking regions as currently reported by all resources
                if (HourScale >= 0.25f)
                {
                    // HourScale is the width of one hour; when it is below 0.25, both shading
                    // passes are skipped entirely.
                    var nonworkingTimeBrush = NonworkingTimeBrush;
                    // Each nonworking hour is filled full height with whatever GetBrush returns
                    // when given the nonworking brush as its second argument.
                    foreach (var dateHour in nonworkingHours)
                    {
                        // Translating to the hour's x position lets the fill start at 0, and the
                        // matching negative translation puts the transform back for the next hour
                        // and for later layers.
                        graphics.TranslateTransform(dateHourPositions[dateHour], 0);
                        graphics.FillRectangle(GetBrush(dateHour, nonworkingTimeBrush), 0f, 0f, HourScale, clipRectangle.Height);
                        graphics.TranslateTransform(-dateHourPositions[dateHour], 0);
                    }
                    // The second pass covers displayed hours that are not nonworking. Here
                    // GetBrush gets null as its second argument, and a null result leaves the hour
                    // unshaded, so nonworking hours keep the fill from the first pass.
                    foreach (var dateHour in showingHours)
                    {
                        if (nonworkingHours.Contains(dateHour))
                            continue;
                        var brush = GetBrush(dateHour, null);
                        if (brush == null)
                            continue;
                        graphics.TranslateTransform(dateHourPositions[dateHour], 0);
                        graphics.FillRectangle(brush, 0f, 0f, HourScale, clipRectangle.Height);
                        graphics.TranslateTransform(-dateHourPositions[dateHour], 0);
                    }
                }

                // The period trackers start at DateTime.MinValue, so the first key draws a line
                // unless its period value equals MinValue. After that, a line is drawn only where
                // the value differs from the previous key's.
                var periodLine = PeriodLinePen;
                var periodDay = DateTime.MinValue;
                var periodWeek = DateTime.MinValue;
                var periodMonth = DateTime.MinValue;
                var periodQuarter = DateTime.MinValue;
                var periodYear = DateTime.MinValue;
                // Keys are walked in the order dateHourPositions enumerates them, and only the
                // tracker for the current ScaleType is used. Two consecutive keys with equal
                // GetMonth results draw nothing under Months, while the first key with a different
                // result draws a full-height line at its x. A ScaleType outside the five cases
                // draws no period lines.
                foreach (var dateHour in dateHourPositions.Keys)
                {
                    switch (ScaleType)
                    {
                        case ScaleType.Days:
                            // Days (and time scale < days)
                            if (GetDay(dateHour) != periodDay)
                            {
                                // The line runs from the top to clipRectangle.Height at the hour's
                                // x position, using the shared PeriodLinePen without changing it.
                                var lineOffset = dateHourPositions[dateHour];
                                graphics.DrawLine(periodLine, lineOffset, 0, lineOffset, clipRectangle.Height);
                                periodDay = GetDay(dateHour);
                            }
                            break;
                        case ScaleType.Weeks:
                            // Weeks
                            if (GetWeek(dateHour) != periodWeek)
                            {
                                var lineOffset = dateHourPositions[dateHour];
                                graphics.DrawLine(periodLine, lineOffset, 0, lineOffset, clipRectangle.Height);
                                periodWeek = GetWeek(dateHour);
                            }
                            break;
                        case ScaleType.Months:
                            // Months
                            if (GetMonth(dateHour) != periodMonth)
                            {
                                var lineOffset = dateHourPositions[dateHour];
                                graphics.DrawLine(periodLine, lineOffset, 0, lineOffset, clipRectangle.Height);
                                periodMonth = GetMonth(dateHour);
                            }
                            break;
                        case ScaleType.Quarters:
                            // Quarters
                            if (GetQuarter(dateHour) != periodQuarter)
                            {
                                var lineOffset = dateHourPositions[dateHour];
                                graphics.DrawLine(periodLine, lineOffset, 0, lineOffset, clipRectangle.Height);
                                periodQuarter = GetQuarter(dateHour);
                            }
                            break;
                        case ScaleType.Years:
                            // Years
                            if (GetYear(dateHour) != periodYear)
                            {
                                var lineOffset = dateHourPositions[dateHour];
                                graphics.DrawLine(periodLine, lineOffset, 0, lineOffset, clipRectangle.Height);
                                periodYear = GetYear(dateHour);
                            }
                            break;
                    }
                }

                // Rows
                // lastRowIndex is inclusive, so one is added to get the loop's exclusive bound,
                // and RowCount caps it. With lastRowIndex 19 and 15 rows, the loop stops after row
                // 14.
                int lastVisibleRowIndex = Math.Min(lastRowIndex + 1, RowCount);
                // The default parent pen is cloned so that setting DashStyle to Dot affects only
                // these row lines and not DefaultParentPen. The clone is disposed once the loop
                // ends.
                var parentLinePen = (Pen)DefaultParentPen.Clone();
                parentLinePen.DashStyle = DashStyle.Dot;
                // Hidden rows are skipped and get no line. Each visible row gets a horizontal
                // dotted line across the full clip width, at the y that
                // GetPreviousDisplayedRowsHeight returns relative to firstRowIndex. If
                // firstRowIndex is at or past the capped bound, no lines are drawn.
                for (int i = firstRowIndex; i < lastVisibleRowIndex; i++)
                {
                    if (!IsRowVisible(i))
                        continue;
                    var y = GetPreviousDisplayedRowsHeight(i, firstRowIndex);
                    graphics.DrawLine(parentLinePen, 0, y, clipRectangle.Width, y);
                }
                parentLinePen.Dispose();

                // Planned layers are drawn before the actual bars, so actual bars cover them
                // wherever the two overlap.
                if (ShowPlannedValues)
                {
                    if (plannedInterruptionRectangles.Count > 0)
                    {
                        foreach (var rectangle in plannedInterruptionRectangles.Keys)
                        {
                            var task = plannedInterruptionRectangles[rectangle];
                            // The key is copied into a RectangleF, so adding
                            // PlannedRectangleVerticalOffset changes only this local copy and the
                            // dictionary key stays as stored.
                            var rectangleF = (RectangleF)rectangle;
                            rectangleF.Y += PlannedRectangleVerticalOffset;
                            graphics.TranslateTransform(rectangleF.X, rectangleF.Y);
                            // A RectangleRadiusPercent of zero gives square corners; any other
                            // value goes through a rounded path helper.
                            if (RectangleRadiusPercent == 0)
                            {
                                graphics.FillRectangle(task.PlannedInterruptionBrush, 0, 0, rectangleF.Width, rectangleF.Height);
                                graphics.DrawRectangle(task.PlannedInterruptionPen, 0, 0, rectangleF.Width, rectangleF.Height);
                            }
                            else
                            {
                                // The radius is half the rectangle height scaled by
                                // RectangleRadiusPercent: a value of 1 with a height of 20 gives a
                                // radius of 10.
                                var radius = RectangleRadiusPercent * rectangleF.Height / 2;
                                GraphicsPath path = null;
                                try
                                {
                                    // Interruption shapes, planned and actual, use
                                    // GetExtraRoundedRectanglePath, while work, completed and
                                    // critical bars use GetRoundedRectanglePath.
                                    path = GetExtraRoundedRectanglePath(0, 0, rectangleF.Width, rectangleF.Height, radius);
                                }
                                catch (ArgumentException)
                                { } // For very small sizes, ignore rounded corners.
                                // A null path means the helper threw, so the shape is filled and
                                // outlined as a plain rectangle with the same brush and pen.
                                if (path != null)
                                {
                                    graphics.FillPath(task.PlannedInterruptionBrush, path);
                                    graphics.DrawPath(task.PlannedInterruptionPen, path);
                                }
                                else
                                {
                                    graphics.FillRectangle(task.PlannedInterruptionBrush, 0, 0, rectangleF.Width, rectangleF.Height);
                                    graphics.DrawRectangle(task.PlannedInterruptionPen, 0, 0, rectangleF.Width, rectangleF.Height);
                                }
                            }
                            graphics.TranslateTransform(-rectangleF.X, -rectangleF.Y);
                        }
                    }
                    foreach (var rectangle in plannedWorkRectangles.Keys) // Rectangle dictionary must be ordered by layout (left to right, top to bottom).
                    {
                        var task = plannedWorkRectangles[rectangle];
                        if (task.IsMilestone) // Ignore planned values for milestones.
                            continue;
                        // Milestones get no planned shape. Leaf tasks get a planned bar built like
                        // the actual work bar, as do all parents when AllowUpdateParentTasks is on
                        // and AutoManageParentTasks is off. Any other parent gets the summary
                        // shape, and only when ShowParentPlannedValues is set.
                        if (!task.IsParent || (AllowUpdateParentTasks && !AutoManageParentTasks))
                        {
                            var rectangleF = (RectangleF)rectangle;
                            rectangleF.Y += PlannedRectangleVerticalOffset;
                            graphics.TranslateTransform(rectangleF.X, rectangleF.Y);
                            if (RectangleRadiusPercent == 0)
                            {
                                graphics.FillRectangle(task.PlannedWorkBrush, 0, 0, rectangleF.Width, rectangleF.Height);
                                graphics.DrawRectangle(task.PlannedPen, 0, 0, rectangleF.Width, rectangleF.Height);
                            }
                            else
                            {
                                var radius = RectangleRadiusPercent * rectangleF.Height / 2;
                                GraphicsPath path = null;
                                try
                                {
                                    path = GetRoundedRectanglePath(0, 0, rectangleF.Width, rectangleF.Height, radius);
                                }
                                catch (ArgumentException)
                                { } // For very small sizes, ignore rounded corners.
                                if (path != null)
                                {
                                    graphics.FillPath(task.PlannedWorkBrush, path);
                                    graphics.DrawPath(task.PlannedPen, path);
                                }
                                else
                                {
                                    graphics.FillRectangle(task.PlannedWorkBrush, 0, 0, rectangleF.Width, rectangleF.Height);
                                    graphics.DrawRectangle(task.PlannedPen, 0, 0, rectangleF.Width, rectangleF.Height);
                                }
                            }
                            graphics.TranslateTransform(-rectangleF.X, -rectangleF.Y);
                        }
                        else if (ShowParentPlannedValues)
                        {
                            var rectangleF = (RectangleF)rectangle;
                            rectangleF.Y += PlannedRectangleVerticalOffset;
                            graphics.TranslateTransform(rectangleF.X, rectangleF.Y);
                            // The summary shape is a bar with a downward tab at each end. With
                            // width 100, height 10 and ExtraWidth 3, the points are (0,0),
                            // (100,0), (100,7), (97,10), (94,7), (6,7), (3,10), (0,7): a 7-high
                            // band with 6-wide tabs reaching the bottom edge.
                            var points = new PointF[] {
								new PointF(0, 0),
								new PointF(rectangleF.Width, 0), 
								new PointF(rectangleF.Width, rectangleF.Height - ExtraWidth), 
								new PointF(rectangleF.Width - ExtraWidth, rectangleF.Height), 
								new PointF(rectangleF.Width - ExtraWidth * 2, rectangleF.Height - ExtraWidth), 
								new PointF(ExtraWidth * 2, rectangleF.Height - ExtraWidth), 
								new PointF(ExtraWidth, rectangleF.Height), 
								new PointF(0, rectangleF.Height - ExtraWidth), 
							};
                            graphics.FillPolygon(task.PlannedWorkBrush, points);
                            graphics.DrawPolygon(task.PlannedPen, points);
                            graphics.TranslateTransform(-rectangleF.X, -rectangleF.Y);
                        }
                    }

                    // Planned completed work sits inside the ShowPlannedValues block, so it
                    // appears only when both flags are set. It is filled without an outline, on
                    // top of the planned work bar drawn just before.
                    if (ShowCompletedWork)
                    {
                        if (plannedCompletedWorkRectangles.Count > 0)
                        {
                            foreach (var rectangle in plannedCompletedWorkRectangles.Keys) // Rectangle dictionary must be ordered by layout (left to right, top to bottom).
                            {
                                var task = plannedCompletedWorkRectangles[rectangle];
                                if (task.IsMilestone) // Ignore planned values for milestones.
                                    continue;
                                // The same leaf and parent rule applies here, but there is no
                                // summary-shape branch, so other parents get no planned completed
                                // fill.
                                if (!task.IsParent || (AllowUpdateParentTasks && !AutoManageParentTasks))
                                {
                                    var rectangleF = (RectangleF)rectangle;
                                    rectangleF.Y += PlannedRectangleVerticalOffset;
                                    graphics.TranslateTransform(rectangleF.X, rectangleF.Y);
                                    if (RectangleRadiusPercent == 0)
                                    {
                                        graphics.FillRectangle(task.PlannedCompletedWorkBrush, 0, 0, rectangleF.Width, rectangleF.Height);
                                    }
                                    else
                                    {
                                        var radius = RectangleRadiusPercent * rectangle.Height / 2;
                                        GraphicsPath path = null;
                                        try
                                        {
                                            path = GetRoundedRectanglePath(0, 0, rectangleF.Width, rectangleF.Height, radius);
                                        }
                                        catch (ArgumentException)
                                        { } // For very small sizes, ignore rounded corners.
                                        if (path != null)
                                        {
                                            graphics.FillPath(task.PlannedCompletedWorkBrush, path);
                                        }
                                        else
                                        {
                                            graphics.FillRectangle(task.PlannedCompletedWorkBrush, 0, 0, rectangleF.Width, rectangleF.Height);
                                        }
                                    }
                                    graphics.TranslateTransform(-rectangleF.X, -rectangleF.Y);
                                }
                            }
                        }
                    }
                }

			    // Actual interruptions use their stored position with no vertical offset. They are
			    // drawn before critical and work bars, so those bars paint over any overlap.
			    if (interruptionRectangles.Count > 0)
			    {
                    foreach (var rectangle in interruptionRectangles.Keys)
                    {
                        var task = interruptionRectangles[rectangle];
                        graphics.TranslateTransform(rectangle.X, rectangle.Y);
                        if (RectangleRadiusPercent == 0)
                        {
                            graphics.FillRectangle(task.InterruptionBrush, 0, 0, rectangle.Width, rectangle.Height);
                            graphics.DrawRectangle(task.InterruptionPen, 0, 0, rectangle.Width, rectangle.Height);
                        }
                        else
                        {
                            var radius = RectangleRadiusPercent * rectangle.Height / 2;
                            GraphicsPath path = null;
                            try
                            {
                                path = GetExtraRoundedRectanglePath(0, 0, rectangle.Width, rectangle.Height, radius);
                            }
                            catch (ArgumentException)
                            { } // For very small sizes, ignore rounded corners.
                            if (path != null)
                            {
                                graphics.FillPath(task.InterruptionBrush, path);
                                graphics.DrawPath(task.InterruptionPen, path);
                            }
                            else
                            {
                                graphics.FillRectangle(task.InterruptionBrush, 0, 0, rectangle.Width, rectangle.Height);
                                graphics.DrawRectangle(task.InterruptionPen, 0, 0, rectangle.Width, rectangle.Height);
                            }
                        }
                        graphics.TranslateTransform(-rectangle.X, -rectangle.Y);
                    }
			    }

                // Critical remaining rectangles all use the single CriticalRemainingBrush, and
                // their dictionary values are never read. They are filled only, with no outline.
                if (ShowCriticalRemainings)
                {
                    foreach (var rectangle in criticalRemainingRectangles.Keys)
                    {
                        graphics.TranslateTransform(rectangle.X, rectangle.Y);
                        if (RectangleRadiusPercent == 0)
                        {
                            graphics.FillRectangle(CriticalRemainingBrush, 0, 0, rectangle.Width, rectangle.Height);
                        }
                        else
                        {
                            var radius = RectangleRadiusPercent * rectangle.Height / 2;
                            GraphicsPath path = null;
                            try
                            {
                                path = GetRoundedRectanglePath(0, 0, rectangle.Width, rectangle.Height, radius);
                            }
                            catch (ArgumentException)
                            { } // For very small sizes, ignore rounded corners.
                            if (path != null)
                            {
                                graphics.FillPath(CriticalRemainingBrush, path);
                            }
                            else
                            {
                                graphics.FillRectangle(CriticalRemainingBrush, 0, 0, rectangle.Width, rectangle.Height);
                            }
                        }
                        graphics.TranslateTransform(-rectangle.X, -rectangle.Y);
                    }
                }

                // Actual work bars follow the same leaf and parent rule as planned bars. Here,
                // though, other non-milestone parents always get the summary shape with no extra
                // flag, and milestones get a diamond.
                foreach (var rectangle in workRectangles.Keys)
                {
                    var task = workRectangles[rectangle];
                    if (!task.IsMilestone)
                    {
                        if (!task.IsParent || (AllowUpdateParentTasks && !AutoManageParentTasks))
                        {
                            graphics.TranslateTransform(rectangle.X, rectangle.Y);
                            if (RectangleRadiusPercent == 0)
                            {
                                graphics.FillRectangle(task.WorkBrush, 0, 0, rectangle.Width, rectangle.Height);
                                graphics.DrawRectangle(task.Pen, 0, 0, rectangle.Width, rectangle.Height);
                            }
                            else
                            {
                                var radius = RectangleRadiusPercent * rectangle.Height / 2;
                                GraphicsPath path = null;
                                try
                                {
                                    path = GetRoundedRectanglePath(0, 0, rectangle.Width, rectangle.Height, radius);
                                }
                                catch (ArgumentException)
                                { } // For very small sizes, ignore rounded corners.
                                if (path != null)
                                {
                                    graphics.FillPath(task.WorkBrush, path);
                                    graphics.DrawPath(task.Pen, path);
                                }
                                else
                                {
                                    graphics.FillRectangle(task.WorkBrush, 0, 0, rectangle.Width, rectangle.Height);
                                    graphics.DrawRectangle(task.Pen, 0, 0, rectangle.Width, rectangle.Height);
                                }
                            }
                            graphics.TranslateTransform(-rectangle.X, -rectangle.Y);
                        }
                        else
                        {
                            // This is the same eight-point summary shape as the planned parent
                            // bar, filled with ParentWorkBrush and outlined with ParentPen.
                            var points = new PointF[] {
							    new PointF(0, 0),
							    new PointF(rectangle.Width, 0), 
							    new PointF(rectangle.Width, rectangle.Height - ExtraWidth), 
							    new PointF(rectangle.Width - ExtraWidth, rectangle.Height), 
							    new PointF(rectangle.Width - ExtraWidth * 2, rectangle.Height - ExtraWidth), 
							    new PointF(ExtraWidth * 2, rectangle.Height - ExtraWidth), 
							    new PointF(ExtraWidth, rectangle.Height), 
							    new PointF(0, rectangle.Height - ExtraWidth), 
						    };
                            graphics.TranslateTransform(rectangle.X, rectangle.Y);
                            graphics.FillPolygon(task.ParentWorkBrush, points);
                            graphics.DrawPolygon(task.ParentPen, points);
                            graphics.TranslateTransform(-rectangle.X, -rectangle.Y);
                        }
                    }
                    else
                    {
                        // The milestone diamond joins the midpoints of the rectangle's four sides;
                        // a 12 by 12 rectangle gives (0,6), (6,0), (12,6), (6,12). It is drawn
                        // with the parent brush and pen.
                        var points = new PointF[] {
							new PointF(0, rectangle.Height / 2),
							new PointF(rectangle.Width / 2, 0), 
							new PointF(rectangle.Width, rectangle.Height / 2), 
							new PointF(rectangle.Width / 2, rectangle.Height), 
						};
                        graphics.TranslateTransform(rectangle.X, rectangle.Y);
                        graphics.FillPolygon(task.ParentWorkBrush, points);
                        graphics.DrawPolygon(task.ParentPen, points);
                        graphics.TranslateTransform(-rectangle.X, -rectangle.Y);
                    }
                }
                // Completed work is filled over the work bars just drawn, with no outline. Only
                // non-milestone tasks that pass the leaf and parent rule get it, so summary-shaped
                // parents get none.
                if (ShowCompletedWork)
                {
                    if (completedWorkRectangles.Count > 0)
                    {
                        foreach (var rectangle in completedWorkRectangles.Keys)
                        {
                            var task = completedWorkRectangles[rectangle];
                            if (!task.IsMilestone)
                            {
                                if (!task.IsParent || (AllowUpdateParentTasks && !AutoManageParentTasks))
                                {
                                    graphics.TranslateTransform(rectangle.X, rectangle.Y);
                                    if (RectangleRadiusPercent == 0)
                                    {
                                        graphics.FillRectangle(task.CompletedWorkBrush, 0, 0, rectangle.Width, rectangle.Height);
                                    }
                                    else
                                    {
                                        var radius = RectangleRadiusPercent * rectangle.Height / 2;
                                        GraphicsPath path = null;
                                        try
                                        {
                                            path = GetRoundedRectanglePath(0, 0, rectangle.Width, rectangle.Height, radius);
                                        }
                                        catch (ArgumentException)
                                        { } // For very small sizes, ignore rounded corners.
                                        if (path != null)
                                        {
                                            graphics.FillPath(task.CompletedWorkBrush, path);
                                        }
                                        else
                                        {
                                            graphics.FillRectangle(task.CompletedWorkBrush, 0, 0, rectangle.Width, rectangle.Height);
                                        }
                                    }
                                    graphics.TranslateTransform(-rectangle.X, -rectangle.Y);
                                }
                            }
                        }
                    }
                }

                // Task images need both an index member name and an image list. Each stored point
                // maps to an image index, and an index outside the list is skipped instead of
                // being used.
                if (!string.IsNullOrEmpty(GanttImageIndexMember) && GanttImageList != null)
                {
                    if (ganttImages.Count > 0)
                    {
                        foreach (var point in ganttImages.Keys)
                        {
                            var imageIndex = ganttImages[point];
                            if (imageIndex >= 0 && imageIndex < GanttImageList.Images.Count)
                            {
                                // The image sits left of the point, its right edge ExtraWidth / 2
                                // short of the point, and is vertically centred on it. A 16 by 16
                                // list with ExtraWidth 4 and a point at (200, 50) draws the image
                                // at (182, 42).
                                graphics.DrawImage(GanttImageList.Images[imageIndex], point.X - GanttImageList.ImageSize.Width - ExtraWidth / 2, point.Y - GanttImageList.ImageSize.Height / 2);
                            }
                        }
                    }
                }

                // Dependency arrows need ShowDependencies and a named predecessors member.
                if (ShowDependencies && !string.IsNullOrEmpty(PredecessorsMember))
			    {
                    if (dependencyLines.Count > 0)
                    {
                        foreach (var rectangle in dependencyLines.Keys)
                        {
                            var lineDetails = dependencyLines[rectangle];
                            // Each value packs the task, whether the line is critical, the
                            // dependency type and an optional pen of the line's own.
                            var task = lineDetails.Key.Key;
                            bool isCriticalLine = lineDetails.Key.Value.Key;
                            var dependencyType = lineDetails.Value.Key;
                            var dependencyPen = lineDetails.Value.Value;
                            // A critical line uses CriticalPen. Otherwise the line's own pen is
                            // used when it is not null. Failing that, ParentPen is used for parent
                            // tasks, and for every task when AllowUpdateParentTasks is on and
                            // AutoManageParentTasks is off; all remaining cases use the task's
                            // Pen. The chosen pen is cloned so that adding the arrow end cap
                            // leaves the shared pen unchanged.
                            var pen = (Pen)(isCriticalLine ? CriticalPen : dependencyPen ?? (task.IsParent || (AllowUpdateParentTasks && !AutoManageParentTasks) ? task.ParentPen : task.Pen)).Clone();
                            pen.EndCap = LineCap.ArrowAnchor;
                            // The rectangle's origin is where the line starts, and its corner
                            // (Width, Height) is where the arrowhead lands. A type matching none
                            // of the cases draws nothing, though the clone is still disposed.
                            switch (dependencyType)
                            {
                                case DependencyType.FinishStart:
                                case DependencyType.StartFinish:
                                    // Finish-start and start-finish lines run right along the top
                                    // to Width, then go straight to (Width, Height), so the
                                    // arrowhead arrives vertically.
                                    graphics.TranslateTransform(rectangle.X, rectangle.Y);
                                    if (RectangleRadiusPercent == 0)
                                    {
                                        graphics.DrawLines(pen, new Point[] {
										    new Point(0, 0),
										    new Point(rectangle.Width, 0), 
										    new Point(rectangle.Width, rectangle.Height), 
									    });
                                    }
                                    else
                                    {
                                        // Dependency lines take their radius from the row template
                                        // height rather than the rectangle height, so corner
                                        // rounding stays the same however far apart the two tasks
                                        // are vertically.
                                        var radius = RectangleRadiusPercent * TasksTreeGrid.RowTemplate.Height / 2;
                                        GraphicsPath path = null;
                                        try
                                        {
                                            path = GetRoundedPath(new Point[] {
										        new Point(0, 0),
										        new Point(rectangle.Width, 0), 
										        new Point(rectangle.Width, rectangle.Height), 
								            }, radius);
                                        }
                                        catch (ArgumentException)
                                        { } // For very small sizes, ignore rounded corners.
                                        if (path != null)
                                        {
                                            graphics.DrawPath(pen, path);
                                        }
                                        else
                                        {
                                            graphics.DrawLines(pen, new Point[] {
										        new Point(0, 0),
										        new Point(rectangle.Width, 0), 
										        new Point(rectangle.Width, rectangle.Height), 
									        });
                                        }
                                    }
                                    graphics.TranslateTransform(-rectangle.X, -rectangle.Y);
                                    break;
                                // Start-start lines turn down ExtraWidth before the target x, then
                                // run right to it, so the arrow enters from the left. Width 40,
                                // height 20 and ExtraWidth 5 give (0,0), (35,0), (35,20), (40,20).
                                case DependencyType.StartStart:
                                    graphics.TranslateTransform(rectangle.X, rectangle.Y);
                                    if (RectangleRadiusPercent == 0)
                                    {
                                        // Math.Round rounds halves to even, so a fractional
                                        // ExtraWidth giving 37.5 becomes 38 and one giving 36.5
                                        // becomes 36.
                                        graphics.DrawLines(pen, new Point[] {
										    new Point(0, 0),
										    new Point((int)Math.Round(rectangle.Width - ExtraWidth), 0), 
										    new Point((int)Math.Round(rectangle.Width - ExtraWidth), rectangle.Height), 
										    new Point(rectangle.Width, rectangle.Height)
									    });
                                    }
                                    else
                                    {
                                        var radius = RectangleRadiusPercent * TasksTreeGrid.RowTemplate.Height / 2;
                                        GraphicsPath path = null;
                                        try
                                        {
                                            path = GetRoundedPath(new Point[] {
										        new Point(0, 0),
										        new Point((int)Math.Round(rectangle.Width- ExtraWidth), 0), 
										        new Point((int)Math.Round(rectangle.Width - ExtraWidth), rectangle.Height), 
										        new Point(rectangle.Width, rectangle.Height)
								            }, radius);
                                        }
                                        catch (ArgumentException)
                                        { } // For very small sizes, ignore rounded corners.
                                        if (path != null)
                                        {
                                            graphics.DrawPath(pen, path);
                                        }
                                        else
                                        {
                                            graphics.DrawLines(pen, new Point[] {
										        new Point(0, 0),
										        new Point((int)Math.Round(rectangle.Width- ExtraWidth), 0), 
										        new Point((int)Math.Round(rectangle.Width - ExtraWidth), rectangle.Height), 
										        new Point(rectangle.Width, rectangle.Height)
									        });
                                        }
                                    }
                                    graphics.TranslateTransform(-rectangle.X, -rectangle.Y);
                                    break;
                                // Finish-finish lines overshoot the target by ExtraWidth, turn
                                // down, then run back left, so the arrow enters from the right.
                                // Width 40, height 20 and ExtraWidth 5 give (0,0), (45,0),
                                // (45,20), (40,20).
                                case DependencyType.FinishFinish:
                                    graphics.TranslateTransform(rectangle.X, rectangle.Y);
                                    if (RectangleRadiusPercent == 0)
                                    {
                                        graphics.DrawLines(pen, new Point[] {
										    new Point(0, 0),
										    new Point((int)Math.Round(rectangle.Width + ExtraWidth), 0), 
										    new Point((int)Math.Round(rectangle.Width + ExtraWidth), rectangle.Height), 
										    new Point(rectangle.Width, rectangle.Height)
									    });
                                    }
                                    else
                                    {
                                        var radius = RectangleRadiusPercent * TasksTreeGrid.RowTemplate.Height / 2;
                                        GraphicsPath path = null;
                                        try
                                        {
                                            path = GetRoundedPath(new Point[] {
										        new Point(0, 0),
										        new Point((int)Math.Round(rectangle.Width + ExtraWidth), 0), 
										        new Point((int)Math.Round(rectangle.Width + ExtraWidth), rectangle.Height), 
										        new Point(rectangle.Width, rectangle.Height)
								            }, radius);
                                        }
                                        catch (ArgumentException)
                                        { } // For very small sizes, ignore rounded corners.
                                        if (path != null)
                                        {
                                            graphics.DrawPath(pen, path);
                                        }
                                        else
                                        {
                                            graphics.DrawLines(pen, new Point[] {
										        new Point(0, 0),
										        new Point((int)Math.Round(rectangle.Width + ExtraWidth), 0), 
										        new Point((int)Math.Round(rectangle.Width + ExtraWidth), rectangle.Height), 
										        new Point(rectangle.Width, rectangle.Height)
									        });
                                        }
                                    }
                                    graphics.TranslateTransform(-rectangle.X, -rectangle.Y);
                                    break;
                            }
                            // Disposing inside the loop releases one cloned pen per line; the task
                            // pens and CriticalPen they were copied from are left undisposed.
                            pen.Dispose();
                        }
                    }
			    }

                // Markers need ShowMarkers, an image list and a markers member.
                if (ShowMarkers && MarkersImageList != null && !string.IsNullOrEmpty(MarkersMember))
                {
                    if (markerImages.Count > 0)
                    {
                        foreach (var point in markerImages.Keys)
                        {
                            // The image index is the innermost value of the stored entry. An index
                            // outside the list is skipped.
                            var imageIndex = markerImages[point].Value.Value;
                            if (imageIndex >= 0 && imageIndex < MarkersImageList.Images.Count)
                            {
                                // Markers are centred on their point: a 16 by 16 image at (100,
                                // 30) is drawn at (92, 22).
                                graphics.DrawImage(MarkersImageList.Images[imageIndex], point.X - MarkersImageList.ImageSize.Width / 2, point.Y - MarkersImageList.ImageSize.Height / 2);
                            }
                        }
                    }
                }

                // Now line
                var now = GetDateHour(DateTime.Now);
                // The now line appears only when the hour GetDateHour returns for the local
                // DateTime.Now is one of the positioned hours. When that hour is outside the
                // displayed range, nothing is drawn.
                if (dateHourPositions.ContainsKey(now))
                {
                    var pen = NowLinePen;
                    var nowX = dateHourPositions[now];
                    graphics.DrawLine(pen, nowX, 0, nowX, clipRectangle.Height);
                }

                // The text pass runs when at least one text kind is on with its member set, or
                // when critical remainings are shown. Once it runs, all six string sets are drawn,
                // and only entries with null or empty text are skipped.
                if (ShowAssignments && !string.IsNullOrEmpty(ResourcesMember) ||
                    ShowBarTexts && !string.IsNullOrEmpty(BarTextMember) ||
                    ShowLeftTexts && !string.IsNullOrEmpty(LeftTextMember) ||
                    ShowTopTexts && !string.IsNullOrEmpty(TopTextMember) ||
                    ShowBottomTexts && !string.IsNullOrEmpty(BottomTextMember) ||
                    ShowCriticalRemainings)
                {
                    // This brush is created from the chart area's fore colour for this pass and
                    // disposed at the end. The font is the area's own and is not disposed here.
                    var defaultStringBrush = new SolidBrush(GanttChartArea.ForeColor);
                    var defaultStringFont = GanttChartArea.Font;
                    // The sets are drawn in this order, so later sets paint over earlier ones
                    // where texts overlap. Each entry holds an optional font, brush and
                    // StringFormat plus the text, and a null font or brush falls back to the
                    // defaults above.
                    var stringSets = new Dictionary<Point, KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>>[] {
					    criticalRemainingStrings, resourcesStrings, barTextStrings, leftTextStrings, topTextStrings, bottomTextStrings, 
				    };
                    foreach (var stringsSet in stringSets)
                    {
                        foreach (var point in stringsSet.Keys)
                        {
                            var stringFont = stringsSet[point].Key.Key;
                            var stringBrush = stringsSet[point].Key.Value;
                            var stringFormat = stringsSet[point].Value.Key;
                            var text = stringsSet[point].Value.Value;
                            if (string.IsNullOrEmpty(text))
                                continue;
                            if (stringFormat == null)
                            {
                                // Without a format, the text's top-left corner is raised by half
                                // the default font height, using integer division: a Height of 15
                                // lifts it by 7. The default font's height is used even when the
                                // entry has its own font.
                                graphics.DrawString(text, stringFont ?? defaultStringFont, stringBrush ?? defaultStringBrush, point.X, point.Y - defaultStringFont.Height / 2);
                            }
                            else
                            {
                                // With a format, y is how far the draw point is raised. When
                                // Alignment is Far, y is always half the default font height.
                                // Otherwise LineAlignment decides: Near raises by 1, Center and
                                // any other value raise by half the height, and Far lowers by 3.
                                float y;
                                if (stringFormat.Alignment != StringAlignment.Far)
                                    switch (stringFormat.LineAlignment)
                                    {
                                        case StringAlignment.Near:
                                            y = 1;
                                            break;
                                        case StringAlignment.Center:
                                        default:
                                            y = defaultStringFont.Height / 2; // Non-improved, to be consistent with strings without string format defined.
                                            break;
                                        case StringAlignment.Far:
                                            y = -3; // Non-improved, to be consistent with strings without string format defined.
                                            break;
                                    }
                                else
                                    y = defaultStringFont.Height / 2;
                                // For a point at y 100, Near line alignment draws at 99 and Far
                                // draws at 103, with the StringFormat then aligning the text
                                // around that point.
                                graphics.DrawString(text, stringFont ?? defaultStringFont, stringBrush ?? defaultStringBrush, new PointF(point.X, point.Y - y), stringFormat);
                            }
                        }
                    }
                    // Only the brush created in this pass is disposed; the per-entry fonts and
                    // brushes are not disposed here.
                    defaultStringBrush.Dispose();
                }
            }
        }

        #endregion
    }
}
