/*
 * Recomputes, under one lock, all the geometry the Gantt chart paints, from the given first
 * visible date and row range. It first maps every hour from the start date onward to an x
 * position, collapsing hidden hours to zero width, and keeps going until the map covers the
 * requested width plus a margin. Then, for each visible row, it builds the bar rectangles (actual,
 * planned, interrupted, completed and critical remaining) and the anchor points for images,
 * markers and texts. Last, it walks all rows to build dependency lines, giving rows outside the
 * view made-up coordinates so their links still cross it. Every result goes into shared
 * dictionaries keyed by rectangle or point, where the first entry for a key wins.
 */
namespace DalvoZa.ProjectDataControlLibrary
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing;
    using System.Linq.Expressions;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using DalvoZa.Licensing;

    public partial class GanttChartView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Rebuilds every cached drawing collection for rows firstRowIndex through lastRowIndex,
        /// both inclusive, with currentDate as the left edge of the time axis. The width and height
        /// arguments are in pixels. The hour map is filled before any bar is placed, and every
        /// position afterwards is taken through GetShowingPosition with the widened width. Height
        /// is used only to place rows below the view for dependency lines. When GanttChartArea or
        /// Schedule is null, only the clearing runs. When TasksTreeGrid is null, only the hour map
        /// is built.
        /// </summary>
        protected virtual void RebuildCore(int firstRowIndex, int lastRowIndex, DateTime currentDate, int width, int height)
        {
            // Clearing and refilling all collections happens inside this lock, so code that takes
            // the same lock never sees a half-built set.
            lock (syncRoot)
            {
                // Everything is cleared before the null checks, so an early return leaves the
                // chart with nothing to draw rather than stale shapes from the previous layout.
                dateHourPositions.Clear(); showingHours.Clear(); nonworkingHours.Clear();
                workRectangles.Clear(); plannedWorkRectangles.Clear();
                interruptionRectangles.Clear(); plannedInterruptionRectangles.Clear();
                completedWorkRectangles.Clear(); plannedCompletedWorkRectangles.Clear(); criticalRemainingRectangles.Clear();
                dependencyLines.Clear();
                ganttImages.Clear(); markerImages.Clear(); criticalRemainingStrings.Clear(); resourcesStrings.Clear(); barTextStrings.Clear(); leftTextStrings.Clear(); topTextStrings.Clear(); bottomTextStrings.Clear();
                // int.MinValue is a coordinate no real pointer position takes, so the stored last
                // tooltip position matches nothing after the rebuild.
                lastToolTipX = int.MinValue; lastToolTipY = int.MinValue;
                if (GanttChartArea == null || Schedule == null) return;
                // This margin is 80 times the number of hours shown per day: 24 when nonworking
                // daytime is shown, otherwise the duration of the schedule's daytime interval.
                // With an interval duration of 8 it adds 640 pixels, so items just past the right
                // edge still get positions.
                int additionalWidth = (int)Math.Ceiling(80d * (ShowNonworkingDaytime ? 24 : DaytimeInterval.GetDuration(Schedule.GetScheduleIntervals())));
                width += additionalWidth;
                float hourPosition = 0;
                DateTime date = currentDate.Date; // Adjust the input current date to date
                // Days are processed whole, all 24 hours each, even when the width is reached
                // partway through a day, so the map always ends on a day boundary.
                while (hourPosition < width)
                {
                    Schedule.GetScheduleIntervals(date);
                    for (int i = 0; i < 24; i++)
                    {
                        bool show = false;
                        bool hasWorkingDaytime = Schedule.HasWorkingDaytime(date, i, i + 1);
                        bool isWorkingDay = Schedule.IsWorkingDay(date);
                        bool showNonworkingDaytime = false;
                        // With nonworking days shown, an hour with working time is always shown.
                        // An hour without working time is shown when ShowNonworkingDaytime is set,
                        // or when that hour of the day has working time in the schedule in
                        // general, such as 10 to 11 on a day off. Such hours are flagged to be
                        // drawn as nonworking.
                        if (ShowNonworkingDays)
                        {
                            if (!hasWorkingDaytime)
                            {
                                show = ShowNonworkingDaytime || Schedule.HasWorkingDaytime(i, i + 1);
                                showNonworkingDaytime = show;
                            }
                            else
                                show = true;
                        }
                        else if (hasWorkingDaytime || (ShowNonworkingDaytime && isWorkingDay))
                            show = true;
                        DateTime hourDateTime = date.AddHours(i);
                        // Hours before the given time, as before a printed strip's first hour, are not shown.
                        if (hourDateTime < currentDate) show = false;
                        // Every hour gets an entry, shown or not, but the position advances only
                        // for shown hours. A hidden hour therefore shares the position of the next
                        // shown hour. With HourScale 10, hours 0 to 7 hidden and 8 shown, hours 0
                        // through 8 all map to 0 and hour 9 maps to 10.
                        dateHourPositions.Add(hourDateTime, hourPosition);
                        if (show)
                        {
                            showingHours.Add(hourDateTime);
                            // Hours shown only because of the nonworking settings are listed
                            // separately, so they can be painted differently from working hours.
                            if (!hasWorkingDaytime || showNonworkingDaytime) nonworkingHours.Add(hourDateTime);
                            hourPosition += HourScale;
                        }
                    }
                    date = date.AddDays(1);
                }
                if (TasksTreeGrid == null) return;
                // When the grid reports a new-row index, counting stops there, so that placeholder
                // row and anything after it get no bars or links.
                int rowCount = this.TasksTreeGrid.NewRowIndex >= 0 ? this.TasksTreeGrid.NewRowIndex : TasksTreeGrid.RowCount;
                int firstVisibleRowIndex = firstRowIndex;
                // lastRowIndex is inclusive, so one is added to turn it into an exclusive bound,
                // which is then clamped. With rows 10 to 25 requested and 20 rows, the loop runs
                // over 10 to 19.
                int lastVisibleRowIndex = Math.Min(lastRowIndex + 1, rowCount);
                // Determine the critical remaining width, if needed and possible
                DateTime projectFinish = DateTime.MinValue;
                // NaN marks that no project finish position was computed. It is only read inside
                // branches that also require ShowCriticalRemainings.
                double criticalRemainingWidth = double.NaN;
                if (ShowCriticalRemainings)
                {
                    projectFinish = GetProjectFinish();
                    // The x position of the project finish is where every critical remaining bar
                    // ends and where each row's critical remaining text is anchored.
                    criticalRemainingWidth = GetShowingPosition(projectFinish, width);
                }
                for (int i = firstVisibleRowIndex; i < lastVisibleRowIndex; i++)
                {
                    if (IsRowVisible(i))
                    {
                        Task task = GetTask(i);
                        if (task.IsVisible)
                        {
                            // The row's top offset is measured from firstVisibleRowIndex, so the
                            // first visible row starts at the top of the chart area.
                            var previousHeight = GetPreviousDisplayedRowsHeight(i, firstVisibleRowIndex);
                            // With a fixed rectangle height, the bar uses the template row height
                            // unless the row is shorter. With a template of 22, a 40-pixel row
                            // gets 22 and an 18-pixel row gets 18. Otherwise, the full row height
                            // is used.
                            float barHeight = Math.Min(RectangleFixedHeight ? TasksTreeGrid.RowTemplate.Height : GetRowHeight(i), GetRowHeight(i));
                            // The bar keeps RectangleHeightPercent of that height and is centred
                            // in it. With a height of 20 at 0.6, the space is 8, the bar is 12,
                            // and its top is the row's offset plus 4.
                            float spaceAroundBar = barHeight * (1 - RectangleHeightPercent);
                            barHeight -= spaceAroundBar;
                            float top = previousHeight + spaceAroundBar / 2;
                            // This stays empty when the row gets no bar, for example a leaf with
                            // zero work, and the top and bottom texts are skipped then. All bar
                            // and planned rectangles of a row share top and barHeight, so whichever
                            // was assigned last gives the same Y.
                            Rectangle workRectangle = Rectangle.Empty;
                            if (!task.IsMilestone)
                            {
                                // Leaves, and parents that are editable and not auto-managed, are
                                // drawn from their own work and interruptions. All other parents
                                // take the else branch below.
                                if (!task.IsParent || (AllowUpdateParentTasks && !AutoManageParentTasks))
                                {
                                    // With zero or negative work, no bar, completed or critical
                                    // remaining shapes are made for this row.
                                    if (task.Work > 0d)
                                    {
                                        // The schedule splits the task's work into working
                                        // segments around its interruptions. Each segment becomes
                                        // a work rectangle, and each gap between two consecutive
                                        // segments becomes an interruption rectangle.
                                        var startFinishes = new List<KeyValuePair<DateTime, DateTime>>(Schedule.GetStartFinishes(task.Start, task.Work, task.Interruptions.ToDictionary()));
                                        for (int j = 0; j < startFinishes.Count; j++)
                                        {
                                            var startFinish = startFinishes[j];
                                            float left = GetShowingPosition(startFinish.Key, width);
                                            float right = GetShowingPosition(startFinish.Value, width);
                                            // Each coordinate is rounded on its own, and the width
                                            // comes from the unrounded difference, so adjacent
                                            // segments can be off by a pixel from each other.
                                            workRectangle = new Rectangle((int)Math.Round(left), (int)Math.Round(top), (int)Math.Round(right - left), (int)Math.Round(barHeight));
                                            // A rectangle that is already present keeps its first
                                            // task. A duplicate is skipped instead of making Add
                                            // throw.
                                            if (!workRectangles.ContainsKey(workRectangle)) workRectangles.Add(workRectangle, task);
                                            if (j + 1 < startFinishes.Count)
                                            {
                                                // Add interruption rect
                                                var nextStartFinish = startFinishes[j + 1];
                                                left = GetShowingPosition(startFinish.Value, width);
                                                right = GetShowingPosition(nextStartFinish.Key, width);
                                                var interruptionRectangle = new Rectangle((int)Math.Round(left), (int)Math.Round(top), (int)Math.Round(right - left), (int)Math.Round(barHeight));
                                                // A gap whose rectangle equals a work rectangle
                                                // already added is not stored a second time as an
                                                // interruption.
                                                if (!interruptionRectangles.ContainsKey(interruptionRectangle) && !workRectangles.ContainsKey(interruptionRectangle))
                                                    interruptionRectangles.Add(interruptionRectangle, task);
                                            }
                                        }
                                        if (ShowCriticalRemainings)
                                        {
                                            // Add the critical remaining rect
                                            DateTime criticalRemainingFinish = Schedule.GetFinish(task.Start, task.Work, task.Interruptions.ToDictionary());
                                            // The critical remaining bar runs from the task's
                                            // finish to the project finish. It is made only when
                                            // the task ends earlier and its finish lies left of
                                            // the project finish position once mapped to x.
                                            if (criticalRemainingFinish < projectFinish) // Show Critical Remaining rect as long as its finish is before project finish
                                            {
                                                float left = GetShowingPosition(criticalRemainingFinish, width);
                                                if (left < criticalRemainingWidth)
                                                {
                                                    // Width is the project finish x minus the task
                                                    // finish x. With a finish at 300 and a project
                                                    // finish at 420, the bar is 120 wide starting at
                                                    // 300.
                                                    var criticalRemainingRectangle = new Rectangle((int)Math.Round(left), (int)Math.Round(top), (int)Math.Round(criticalRemainingWidth - left), (int)Math.Round(barHeight));
                                                    criticalRemainingRectangles.Add(criticalRemainingRectangle, task);
                                                }
                                            }
                                            // Add critical remaining string
                                            var position = new Point((int)Math.Round(criticalRemainingWidth), (int)Math.Round(top + barHeight / 2));
                                            // The default text shows the converted difference with
                                            // two decimals, so 3.5 becomes "3.50h".
                                            // CriticalRemainingsFormatDelegate, when set, replaces
                                            // this formatting.
                                            var timeSpanCriticalRemainings = GetTransformedWork(Schedule.GetDifference(criticalRemainingFinish, projectFinish));
                                            if (!criticalRemainingStrings.ContainsKey(position))
                                                criticalRemainingStrings.Add(position, new KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>(
                                                    new KeyValuePair<Font, Brush>(task.CriticalRemainingsTextFont, task.CriticalRemainingsTextBrush),
                                                    new KeyValuePair<StringFormat, string>(null, CriticalRemainingsFormatDelegate != null ? CriticalRemainingsFormatDelegate(timeSpanCriticalRemainings) : timeSpanCriticalRemainings.ToString("0.00h"))));
                                        }
                                        // Draw also planned rects
                                        if (ShowPlannedValues)
                                        {
                                            // Planned segments use the same top and height as the
                                            // actual bar, so both sets of rectangles lie in the
                                            // same band of the row.
                                            startFinishes = new List<KeyValuePair<DateTime, DateTime>>(Schedule.GetStartFinishes(task.PlannedStart, task.PlannedWork, task.PlannedInterruptions.ToDictionary()));
                                            for (int j = 0; j < startFinishes.Count; j++)
                                            {
                                                var startFinish = startFinishes[j];
                                                float left = GetShowingPosition(startFinish.Key, width);
                                                float right = GetShowingPosition(startFinish.Value, width);
                                                workRectangle = new Rectangle((int)Math.Round(left), (int)Math.Round(top), (int)Math.Round(right - left), (int)Math.Round(barHeight));
                                                if (!plannedWorkRectangles.ContainsKey(workRectangle)) plannedWorkRectangles.Add(workRectangle, task);
                                                if (j + 1 < startFinishes.Count)
                                                {
                                                    // Add interruption rect
                                                    var nextStartFinish = startFinishes[j + 1];
                                                    left = GetShowingPosition(startFinish.Value, width);
                                                    right = GetShowingPosition(nextStartFinish.Key, width);
                                                    var interruptionRectangle = new Rectangle((int)Math.Round(left), (int)Math.Round(top), (int)Math.Round(right - left), (int)Math.Round(barHeight));
                                                    if (!plannedInterruptionRectangles.ContainsKey(interruptionRectangle) && !plannedWorkRectangles.ContainsKey(interruptionRectangle))
                                                        plannedInterruptionRectangles.Add(interruptionRectangle, task);
                                                }
                                            }
                                        }
                                        // Completed work needs both the display flag and a bound
                                        // CompletedWorkMember. It is laid out from the actual
                                        // start and interruptions, with the completed amount used
                                        // as the work to place.
                                        if (ShowCompletedWork && !string.IsNullOrEmpty(CompletedWorkMember) && (!task.IsParent || (AllowUpdateParentTasks && !AutoManageParentTasks)) && task.CompletedWork >= 0d)
                                        {
                                            Rectangle completedWorkRectangle;
                                            startFinishes = new List<KeyValuePair<DateTime, DateTime>>(Schedule.GetStartFinishes(task.Start, task.CompletedWork, task.Interruptions.ToDictionary()));
                                            for (int j = 0; j < startFinishes.Count; j++)
                                            {
                                                var startFinish = startFinishes[j];
                                                float left = GetShowingPosition(startFinish.Key, width);
                                                float right = GetShowingPosition(startFinish.Value, width);
                                                // The completed bar is CompletedWorkHeightPercent of
                                                // the bar height, centred, then moved down 1 pixel.
                                                // With barHeight 12 at 0.5, it is 6 high at top + 4.
                                                completedWorkRectangle = new Rectangle((int)Math.Round(left), (int)Math.Round(top + 1 + (barHeight - barHeight * CompletedWorkHeightPercent) / 2), (int)Math.Round(right - left), (int)Math.Round(barHeight * CompletedWorkHeightPercent));
                                                if (!completedWorkRectangles.ContainsKey(completedWorkRectangle))
                                                    completedWorkRectangles.Add(completedWorkRectangle, task);
                                            }
                                            if (ShowPlannedValues)
                                            {
                                                // Planned completed work is laid out the same way,
                                                // from the planned start, planned completed amount
                                                // and planned interruptions.
                                                startFinishes = new List<KeyValuePair<DateTime, DateTime>>(Schedule.GetStartFinishes(task.PlannedStart, task.PlannedCompletedWork, task.PlannedInterruptions.ToDictionary()));
                                                for (int j = 0; j < startFinishes.Count; j++)
                                                {
                                                    var startFinish = startFinishes[j];
                                                    float left = GetShowingPosition(startFinish.Key, width);
                                                    float right = GetShowingPosition(startFinish.Value, width);
                                                    completedWorkRectangle = new Rectangle((int)Math.Round(left), (int)Math.Round(top + 1 + (barHeight - barHeight * CompletedWorkHeightPercent) / 2), (int)Math.Round(right - left), (int)Math.Round(barHeight * CompletedWorkHeightPercent));
                                                    if (!plannedCompletedWorkRectangles.ContainsKey(completedWorkRectangle))
                                                        plannedCompletedWorkRectangles.Add(completedWorkRectangle, task);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // An auto-managed parent spans from its scheduled start to the
                                    // latest finish of any leaf below it, widened by ExtraWidth on
                                    // each side. The finish starts at the parent's own start, so
                                    // with no later leaf finish the bar is just 2 × ExtraWidth
                                    // wide.
                                    if (AutoManageParentTasks)
                                    {
                                        var taskStart = Schedule.GetStart(task.Start);
                                        float left = GetShowingPosition(taskStart, width) - ExtraWidth;
                                        var taskFinish = task.Start;
                                        foreach (int childRowIndex in TasksTreeGrid.GetAllLevelsChildRowsIndexes(i))
                                        {
                                            // Rows that have children of their own are skipped,
                                            // because all their leaves are also in the all-levels
                                            // list and already cover them.
                                            if (TasksTreeGrid.HasChildRows(childRowIndex)) continue;
                                            var subtask = GetWorkTask(childRowIndex);
                                            var subtaskFinish = Schedule.GetFinish(subtask.Start, subtask.Work, subtask.Interruptions.ToDictionary());
                                            if (subtaskFinish > taskFinish) taskFinish = subtaskFinish;
                                        }
                                        float right = GetShowingPosition(taskFinish, width) + ExtraWidth;
                                        workRectangle = new Rectangle((int)Math.Round(left), (int)Math.Round(top), (int)Math.Round(right - left), (int)Math.Round(barHeight));
                                        if (!workRectangles.ContainsKey(workRectangle)) workRectangles.Add(workRectangle, task);
                                    }
                                    else
                                    {
                                        // A parent that is neither auto-managed nor editable is
                                        // drawn from its own work, also widened by ExtraWidth on
                                        // each side.
                                        var taskStart = Schedule.GetStart(task.Start);
                                        var taskFinish = Schedule.GetFinish(taskStart, task.Work, task.Interruptions.ToDictionary());
                                        float left = GetShowingPosition(taskStart, width) - ExtraWidth;
                                        float right = GetShowingPosition(taskFinish, width) + ExtraWidth;
                                        workRectangle = new Rectangle((int)Math.Round(left), (int)Math.Round(top), (int)Math.Round(right - left), (int)Math.Round(barHeight));
                                        if (!workRectangles.ContainsKey(workRectangle)) workRectangles.Add(workRectangle, task);
                                    }
                                    // Draw also planned rects
                                    if (ShowPlannedValues && ShowParentPlannedValues)
                                    {
                                        var startFinishes = new List<KeyValuePair<DateTime, DateTime>>(Schedule.GetStartFinishes(task.PlannedStart, task.PlannedWork, task.PlannedInterruptions.ToDictionary()));
                                        for (int j = 0; j < startFinishes.Count; j++)
                                        {
                                            var startFinish = startFinishes[j];
                                            float left = GetShowingPosition(startFinish.Key, width);
                                            float right = GetShowingPosition(startFinish.Value, width);
                                            workRectangle = new Rectangle((int)Math.Round(left), (int)Math.Round(top), (int)Math.Round(right - left), (int)Math.Round(barHeight));
                                            if (!plannedWorkRectangles.ContainsKey(workRectangle)) plannedWorkRectangles.Add(workRectangle, task);
                                            if (j + 1 < startFinishes.Count)
                                            {
                                                // Add interruption rect
                                                var nextStartFinish = startFinishes[j + 1];
                                                left = GetShowingPosition(startFinish.Value, width);
                                                right = GetShowingPosition(nextStartFinish.Key, width);
                                                var interruptionRectangle = new Rectangle((int)Math.Round(left), (int)Math.Round(top), (int)Math.Round(right - left), (int)Math.Round(barHeight));
                                                if (!plannedInterruptionRectangles.ContainsKey(interruptionRectangle) && !plannedWorkRectangles.ContainsKey(interruptionRectangle))
                                                    plannedInterruptionRectangles.Add(interruptionRectangle, task);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Add milestone rects
                                var taskStart = Schedule.GetStart(task.Start);
                                // A milestone has no length, so its rectangle is 2 × ExtraWidth
                                // wide, centred on the start.
                                var taskFinish = taskStart; // Milestone rect starts at task start and also ends there
                                float left = GetShowingPosition(taskStart, width) - ExtraWidth;
                                float right = GetShowingPosition(taskFinish, width) + ExtraWidth;
                                // The height is reduced to an even number, so a rounded height of
                                // 13 becomes 12, and half of it is a whole pixel.
                                workRectangle = new Rectangle((int)Math.Round(left), (int)Math.Round(top), (int)Math.Round(right - left), (int)Math.Round(barHeight) - (int)Math.Round(barHeight) % 2);
                                if (!workRectangles.ContainsKey(workRectangle)) workRectangles.Add(workRectangle, task);
                            }
                            // Add gantt images
                            if (ShowGanttIconImages && !string.IsNullOrEmpty(GanttImageIndexMember))
                            {
                                var taskStart = Schedule.GetStart(task.Start);
                                // The image is anchored just left of the bar's start, centred
                                // vertically on the bar. A negative GanttImageIndex adds no image.
                                float left = GetShowingPosition(taskStart, width) - ExtraWidth / 2 - 1;
                                var position = new Point((int)Math.Round(left), (int)Math.Round(top + barHeight / 2));
                                if (!ganttImages.ContainsKey(position) && task.GanttImageIndex >= 0) ganttImages.Add(position, task.GanttImageIndex);
                            }
                            // Add marker images
                            if (ShowMarkers && !string.IsNullOrEmpty(MarkersMember))
                            {
                                foreach (Marker marker in task.Markers)
                                {
                                    var taskStart = Schedule.GetStart(task.Start);
                                    // A marker's Position is used as an amount of work from the
                                    // task's start, with interruptions skipped. The marker sits
                                    // where that much work would be finished.
                                    var taskFinish = Schedule.GetFinish(taskStart, marker.Position, task.Interruptions.ToDictionary());
                                    float left = GetShowingPosition(taskFinish, width);
                                    var position = new Point((int)Math.Round(left), (int)Math.Round(top + barHeight / 2));
                                    // The marker stores its task together with its position and
                                    // image index, and the first marker at a given point wins.
                                    if (!markerImages.ContainsKey(position)) markerImages.Add(position, new KeyValuePair<Task, KeyValuePair<double, int>>(task, new KeyValuePair<double, int>(marker.Position, marker.ImageIndex)));
                                }
                            }
                            // Add assignment strings
                            if (ShowAssignments && !string.IsNullOrEmpty(ResourcesMember))
                                if (!task.IsParent || (AllowUpdateParentTasks && !AutoManageParentTasks))
                                {
                                    var taskStart = Schedule.GetStart(task.Start);
                                    var taskFinish = Schedule.GetFinish(taskStart, task.Work, task.Interruptions.ToDictionary());
                                    // The assignment text for leaves and editable parents starts
                                    // ExtraWidth / 2 + 1 pixels after the finish, with the
                                    // resources joined by Task.ListSeparator.
                                    float left = GetShowingPosition(taskFinish, width) + ExtraWidth / 2 + 1;
                                    var position = new Point((int)Math.Round(left), (int)Math.Round(top + barHeight / 2));
                                    var str = string.Join(Task.ListSeparator, task.Resources.ToList().ToArray());
                                    if (!resourcesStrings.ContainsKey(position))
                                        resourcesStrings.Add(position, new KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>(
                                            new KeyValuePair<Font, Brush>(task.AssignmentsFont, task.AssignmentsBrush),
                                            new KeyValuePair<StringFormat, string>(null, str)));
                                }
                                else if (ShowParentTaskAssignments) // Parent task assignments
                                {
                                    if (AutoManageParentTasks)
                                    {
                                        var taskStart = Schedule.GetStart(task.Start);
                                        // This finds the same latest leaf finish that is used for
                                        // the auto-managed parent bar, so the text follows the
                                        // bar's end.
                                        var taskFinish = task.Start;
                                        foreach (int childRowIndex in TasksTreeGrid.GetAllLevelsChildRowsIndexes(i))
                                        {
                                            if (TasksTreeGrid.HasChildRows(childRowIndex)) continue;
                                            var subtask = GetWorkTask(childRowIndex);
                                            var subtaskFinish = Schedule.GetFinish(subtask.Start, subtask.Work, subtask.Interruptions.ToDictionary());
                                            if (subtaskFinish > taskFinish) taskFinish = subtaskFinish;
                                        }
                                        float left = GetShowingPosition(taskFinish, width) + ExtraWidth + ExtraWidth / 2 + 1;
                                        var position = new Point((int)Math.Round(left), (int)Math.Round(top + barHeight / 2));
                                        var str = string.Join(Task.ListSeparator, task.Resources.ToList().ToArray());
                                        if (!resourcesStrings.ContainsKey(position))
                                            resourcesStrings.Add(position, new KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>(
                                                new KeyValuePair<Font, Brush>(task.AssignmentsFont, task.AssignmentsBrush),
                                                new KeyValuePair<StringFormat, string>(null, str)));
                                    }
                                    else
                                    {
                                        var taskStart = Schedule.GetStart(task.Start);
                                        var taskFinish = Schedule.GetFinish(taskStart, task.Work, task.Interruptions.ToDictionary());
                                        float left = GetShowingPosition(taskFinish, width) + ExtraWidth + ExtraWidth / 2 + 1;
                                        var position = new Point((int)Math.Round(left), (int)Math.Round(top + barHeight / 2));
                                        var str = string.Join(Task.ListSeparator, task.Resources.ToList().ToArray());
                                        if (!resourcesStrings.ContainsKey(position))
                                            resourcesStrings.Add(position, new KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>(
                                                new KeyValuePair<Font, Brush>(task.AssignmentsFont, task.AssignmentsBrush),
                                                new KeyValuePair<StringFormat, string>(null, str)));
                                    }
                                }
                            // Add bar text strings
                            if (ShowBarTexts && !string.IsNullOrEmpty(BarTextMember))
                            {
                                var taskStart = Schedule.GetStart(task.Start);
                                // The bar text starts one pixel inside the bar's left edge.
                                // Parents drawn with the widened bar are moved ExtraWidth further
                                // left to match. The test is the exact opposite of the parent
                                // condition used for bars.
                                float left = GetShowingPosition(taskStart, width) - (task.IsParent && (!AllowUpdateParentTasks || AutoManageParentTasks) ? ExtraWidth : 0) + 1;
                                var position = new Point((int)Math.Round(left), (int)Math.Round(top + barHeight / 2));
                                var str = task.BarText;
                                if (!barTextStrings.ContainsKey(position)) barTextStrings.Add(position, new KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>(new KeyValuePair<Font, Brush>(task.BarTextsFont, task.BarTextsBrush), new KeyValuePair<StringFormat, string>(null, str)));
                            }
                            // Add left text strings
                            if (ShowLeftTexts && !string.IsNullOrEmpty(LeftTextMember))
                            {
                                var taskStart = Schedule.GetStart(task.Start);
                                // The left text is right-aligned at this point, so it ends left of
                                // the bar and of the icon when icons are shown. For a leaf with
                                // ExtraWidth 10 and a 16-pixel icon, the point lies 6 + 26 = 32
                                // pixels before the start.
                                float left = GetShowingPosition(taskStart, width) - ((task.IsParent && (!AllowUpdateParentTasks || AutoManageParentTasks) ? ExtraWidth : 0) + ExtraWidth / 2 + 1)
                                    - (ShowGanttIconImages && GanttImageList != null ? GanttImageList.ImageSize.Width + ExtraWidth / 2 + ExtraWidth / 2 : 0);
                                var position = new Point((int)Math.Round(left), (int)Math.Round(top + barHeight / 2));
                                var str = task.LeftText;
                                // Each entry gets its own StringFormat object, which is stored
                                // with the text for drawing.
                                var stringFormat = new StringFormat();
                                stringFormat.Alignment = StringAlignment.Far;
                                stringFormat.LineAlignment = StringAlignment.Near;
                                if (!leftTextStrings.ContainsKey(position))
                                    leftTextStrings.Add(position, new KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>(
                                        new KeyValuePair<Font, Brush>(task.LeftTextsFont, task.LeftTextsBrush),
                                        new KeyValuePair<StringFormat, string>(stringFormat, str)));
                            }
                            // Add top text strings
                            if (ShowTopTexts && !string.IsNullOrEmpty(TopTextMember) && !workRectangle.IsEmpty)
                            {
                                var taskStart = Schedule.GetStart(task.Start);
                                float left = GetShowingPosition(taskStart, width) - (task.IsParent && (!AllowUpdateParentTasks || AutoManageParentTasks) ? ExtraWidth : 0) + 1;
                                // The text is anchored at the bar's top edge with far line
                                // alignment, so it is drawn ending just above the bar.
                                var position = new Point((int)Math.Round(left), workRectangle.Y);
                                var str = task.TopText;
                                var stringFormat = new StringFormat();
                                stringFormat.Alignment = StringAlignment.Near;
                                stringFormat.LineAlignment = StringAlignment.Far;
                                if (!topTextStrings.ContainsKey(position))
                                    topTextStrings.Add(position, new KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>(
                                        new KeyValuePair<Font, Brush>(task.TopTextsFont, task.TopTextsBrush),
                                        new KeyValuePair<StringFormat, string>(stringFormat, str)));
                            }
                            // Add bottom text strings
                            if (ShowBottomTexts && !string.IsNullOrEmpty(BottomTextMember) && !workRectangle.IsEmpty)
                            {
                                var taskStart = Schedule.GetStart(task.Start);
                                float left = GetShowingPosition(taskStart, width) - (task.IsParent && (!AllowUpdateParentTasks || AutoManageParentTasks) ? ExtraWidth : 0) + 1;
                                // The text is anchored at the bar's bottom edge with near line
                                // alignment, so it is drawn starting just below the bar.
                                var position = new Point((int)Math.Round(left), workRectangle.Y + workRectangle.Height);
                                var str = task.BottomText;
                                var stringFormat = new StringFormat();
                                stringFormat.Alignment = StringAlignment.Near;
                                stringFormat.LineAlignment = StringAlignment.Near;
                                if (!bottomTextStrings.ContainsKey(position))
                                    bottomTextStrings.Add(position, new KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>(
                                        new KeyValuePair<Font, Brush>(task.BottomTextsFont, task.BottomTextsBrush),
                                        new KeyValuePair<StringFormat, string>(stringFormat, str)));
                            }
                        }
                    }
                }
                // Add dependency strings
                if (ShowDependencies && !string.IsNullOrEmpty(PredecessorsMember))
                    for (int i = 0; i < rowCount; i++)
                    {
                        if (!IsRowVisible(i)) continue;
                        var task = GetDependencyTask(i);
                        if (task.IsVisible)
                        {
                            float barHeight = Math.Min(RectangleFixedHeight ? TasksTreeGrid.RowTemplate.Height : GetRowHeight(i), GetRowHeight(i));
                            // Rows outside the visible range get a made-up top so their links
                            // still run to the edge. A row above gets -(barHeight + ExtraWidth + 1),
                            // and a row below gets height + barHeight + ExtraWidth. With a row
                            // height of 20 and ExtraWidth 10, that is -31 above, or height + 30
                            // below.
                            var previousHeight = (i >= firstVisibleRowIndex && i < lastVisibleRowIndex) ? GetPreviousDisplayedRowsHeight(i, firstVisibleRowIndex) : i < firstVisibleRowIndex ? -(barHeight + ExtraWidth + 1) : height + (barHeight + ExtraWidth); // Is outside visible range -> fake coords
                            float spaceAroundBar = barHeight * (1 - RectangleHeightPercent);
                            barHeight -= spaceAroundBar;
                            float top = previousHeight + spaceAroundBar / 2;
                            foreach (Predecessor predecessor in task.Predecessors)
                            {
                                int predecessorIndex = predecessor.Index;
                                // No predecessor is used when its index is negative, the row
                                // itself, past rowCount, or on the same off-screen side as this
                                // row. In those cases the line cannot cross the view. With rows 10
                                // to 19 visible, a link from row 3 to row 5 is skipped, but one
                                // from row 3 to row 25 is kept.
                                var predecessorTask = predecessorIndex < 0 || predecessorIndex == i || predecessorIndex >= rowCount || (i < firstVisibleRowIndex && predecessorIndex < firstVisibleRowIndex) || (i >= lastVisibleRowIndex && predecessorIndex >= lastVisibleRowIndex) ? null : GetDependencyTask(predecessorIndex);
                                if (predecessorTask != null && predecessorTask.IsVisible && IsRowVisible(predecessorIndex))
                                {
                                    var dependencyType = predecessor.DependencyType;
                                    float predecessorBarHeight = Math.Min(RectangleFixedHeight ? TasksTreeGrid.RowTemplate.Height : GetRowHeight(predecessorIndex), GetRowHeight(predecessorIndex));
                                    // The predecessor row gets the same made-up offsets as in the
                                    // comment above when it lies outside the visible range.
                                    float predecessorPreviousHeight = (predecessorIndex >= firstVisibleRowIndex && predecessorIndex < lastVisibleRowIndex) ? GetPreviousDisplayedRowsHeight(predecessorIndex, firstVisibleRowIndex) : predecessorIndex < firstVisibleRowIndex ? -(predecessorBarHeight + ExtraWidth + 1) : height + (predecessorBarHeight + ExtraWidth); // Is outside visible range -> fake coords
                                    float predecessorSpaceAroundBar = predecessorBarHeight * (1 - RectangleHeightPercent);
                                    predecessorBarHeight -= predecessorSpaceAroundBar;
                                    // The line starts at the vertical middle of the predecessor's
                                    // bar.
                                    float middle = predecessorPreviousHeight + predecessorSpaceAroundBar / 2 + predecessorBarHeight / 2;
                                    float x1;
                                    // For start-based links, the line starts at the left edge of
                                    // the predecessor's rectangle taken with false. For
                                    // finish-based links, it starts at the right edge of its
                                    // rectangle taken with true.
                                    switch (dependencyType)
                                    {
                                        case DependencyType.StartStart:
                                        case DependencyType.StartFinish:
                                            RectangleF predecessorFirstRectangle = GetRectangle(predecessorTask, predecessorIndex, false, width);
                                            x1 = predecessorFirstRectangle.X;
                                            break;
                                        default:
                                            RectangleF predecessorLastRectangle = GetRectangle(predecessorTask, predecessorIndex, true, width);
                                            x1 = predecessorLastRectangle.X + predecessorLastRectangle.Width;
                                            break;
                                    }
                                    float x2;
                                    switch (dependencyType)
                                    {
                                        case DependencyType.FinishStart:
                                        default:
                                            RectangleF finishStartRectangle = GetRectangle(task, i, false, width);
                                            // For finish-to-start, the end goes ExtraWidth into
                                            // the successor bar, but no farther than its middle.
                                            // With X 100, width 8 and ExtraWidth 10, this gives
                                            // min(110, 104) = 104.
                                            x2 = Math.Min(finishStartRectangle.X + ExtraWidth, finishStartRectangle.X + finishStartRectangle.Width / 2);
                                            break;
                                        case DependencyType.StartStart:
                                            RectangleF startStartRectangle = GetRectangle(task, i, false, width);
                                            x2 = startStartRectangle.X;
                                            break;
                                        case DependencyType.FinishFinish:
                                            RectangleF finishFinishRectangle = GetRectangle(task, i, true, width);
                                            x2 = finishFinishRectangle.X + finishFinishRectangle.Width;
                                            break;
                                        case DependencyType.StartFinish:
                                            RectangleF startFinishRectangle = GetRectangle(task, i, true, width);
                                            // For start-to-finish, the end goes ExtraWidth back
                                            // from the successor's right edge, but not past its
                                            // middle. This mirrors the finish-to-start case.
                                            x2 = Math.Max(startFinishRectangle.X + startFinishRectangle.Width - ExtraWidth, startFinishRectangle.X + startFinishRectangle.Width / 2);
                                            break;
                                    }
                                    float y2;
                                    switch (dependencyType)
                                    {
                                        case DependencyType.FinishStart:
                                        case DependencyType.StartFinish:
                                        default:
                                            // When the predecessor is above this row, the line
                                            // ends on this bar's top edge. When it is below, the
                                            // line ends on the bottom edge. Start-to-start and
                                            // finish-to-finish links end at the bar's middle
                                            // instead.
                                            y2 = top + (predecessorIndex <= i ? 0 : barHeight);
                                            break;
                                        case DependencyType.FinishFinish:
                                        case DependencyType.StartStart:
                                            y2 = top + barHeight / 2;
                                            break;
                                    }
                                    // The line is stored as a rectangle whose X and Y are the
                                    // start point and whose Width and Height are signed offsets to
                                    // the end, so both can be negative. From (200, 30) to (104,
                                    // 44) this gives (200, 30, -96, 14).
                                    var dependencyLine = new Rectangle((int)Math.Round(x1), (int)Math.Round(middle), (int)Math.Round(x2 - x1), (int)Math.Round(y2 - middle));
                                    if (!dependencyLines.ContainsKey(dependencyLine))
                                    {
                                        // A line is highlighted only when both its tasks are
                                        // critical against the project finish.
                                        var highlight = HighlightCriticalTasks && IsCritical(i, GetProjectFinish(), null, 0d) && IsCritical(predecessorIndex, GetProjectFinish(), null, 0d);
                                        // The value holds the predecessor task, the highlight
                                        // flag, the successor and predecessor row indexes in that
                                        // order, the dependency type and the predecessor's pen.
                                        dependencyLines.Add(dependencyLine, new KeyValuePair<KeyValuePair<Task, KeyValuePair<bool, KeyValuePair<int, int>>>, KeyValuePair<DependencyType, Pen>>(new KeyValuePair<Task, KeyValuePair<bool, KeyValuePair<int, int>>>(predecessorTask, new KeyValuePair<bool, KeyValuePair<int, int>>(highlight, new KeyValuePair<int, int>(i, predecessorIndex))), new KeyValuePair<DependencyType, Pen>(dependencyType, predecessor.Pen)));
                                    }
                                }
                            }
                        }
                    }
            }
        }
    }
}
