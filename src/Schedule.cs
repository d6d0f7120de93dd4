using System;
using System.Collections.Generic;

namespace DalvoZa.ProjectDataControlLibrary
{
    /// <summary>
    /// Defines the work week / daytime intervals in the working day (used also for exception/non-working days).
    /// </summary>
    public class Schedule
    {
        internal DaytimeInterval[] defaultScheduleIntervals;

        /// <summary>
        /// Gets a pre-built schedule object that uses  Monday - Friday, 08:00-12:00 &amp; 13:00-17:00 as work week intervals, Saturday and Sunday are non-working days, no holidays are defined.
        /// </summary>
        public static Schedule Default
        {
            get
            {
                // The schedule is rebuilt on every get, so callers never share dictionaries or
                // arrays.
                Dictionary<DayOfWeek, DaytimeInterval[]> weekends = new Dictionary<DayOfWeek, DaytimeInterval[]>();
                weekends.Add(DayOfWeek.Sunday, DaytimeInterval.NonWorkingDay);
                weekends.Add(DayOfWeek.Saturday, DaytimeInterval.NonWorkingDay);
                return new Schedule(new DaytimeInterval[] { new DaytimeInterval(8, 4), new DaytimeInterval(13, 4) }, weekends, DaytimeInterval.DefaultHolidays);
            }
        }

        /// <summary>
        /// Instantiates a new schedule object with the specified scheduled intervals that apply by default on any working day (e.g: Monday–Friday, 08:00–12:00 &amp; 13:00–17:00),
        /// with exceptions specified for non-working day intervals for weekends (e.g.: Saturday and Sunday) and for certain dates (e.g.: holidays).
        /// </summary>
        public Schedule(DaytimeInterval[] defaultScheduleIntervals, IDictionary<DayOfWeek, DaytimeInterval[]> specialDayOfWeekScheduleIntervals, IDictionary<DateTime, DaytimeInterval[]> specialDatesScheduleIntervals)
        {
            DaytimeInterval.Check(defaultScheduleIntervals);
            DaytimeInterval.CheckDayOfWeekIntervals(specialDayOfWeekScheduleIntervals);
            DaytimeInterval.CheckDateIntervals(specialDatesScheduleIntervals);

            this.defaultScheduleIntervals = defaultScheduleIntervals;
            this.specialDayOfWeekScheduleIntervals = specialDayOfWeekScheduleIntervals;
            this.specialDatesScheduleIntervals = specialDatesScheduleIntervals;
        }

        internal IDictionary<DayOfWeek, DaytimeInterval[]> specialDayOfWeekScheduleIntervals = new Dictionary<DayOfWeek, DaytimeInterval[]>();
        internal IDictionary<DateTime, DaytimeInterval[]> specialDatesScheduleIntervals = new Dictionary<DateTime, DaytimeInterval[]>();

        /// <summary>
        /// Gets the default schedule intervals for any working day, defining the working day start time and duration (e.g.: [8, 4], [13, 4] for a schedule that starts the working day at 08:00 and the lunch break at 12:00, for a total working duration of 8:00 every day).
        /// </summary>
        /// <returns>The default working day daytime interval provided at constructor</returns>
        public DaytimeInterval[] GetScheduleIntervals()
        {
            return defaultScheduleIntervals;
        }

        /// <summary>
        /// Gets the schedule intervals for a specified day of week.
        /// </summary>
        /// <param name="dayOfWeek">Day of week</param>
        /// <returns>The schedule intervals for the specified day of week</returns>
        public DaytimeInterval[] GetScheduleIntervals(DayOfWeek dayOfWeek)
        {
            if (specialDayOfWeekScheduleIntervals != null && specialDayOfWeekScheduleIntervals.ContainsKey(dayOfWeek))
                return specialDayOfWeekScheduleIntervals[dayOfWeek];
            return defaultScheduleIntervals;
        }

        /// <summary>
        /// Gets the schedule intervals for a specified date.
        /// </summary>
        /// <param name="date">Date</param>
        /// <returns>The schedule intervals for the specified date</returns>
        public DaytimeInterval[] GetScheduleIntervals(DateTime date)
        {
            // Lookup priority is the specific date first, then the day of week, then the default
            // intervals.
            if (specialDatesScheduleIntervals != null && specialDatesScheduleIntervals.ContainsKey(date.Date))
                return specialDatesScheduleIntervals[date.Date];
            if (specialDayOfWeekScheduleIntervals != null && specialDayOfWeekScheduleIntervals.ContainsKey(date.DayOfWeek))
                return specialDayOfWeekScheduleIntervals[date.DayOfWeek];
            return defaultScheduleIntervals;
        }

        /// <summary>
        /// Checks if the specified day of week is a working day or not.
        /// </summary>
        /// <param name="dayOfWeek">Day of week</param>
        /// <returns>True if the specified day of week is a working day, or false otherwise.</returns>
        public bool IsWorkingDay(DayOfWeek dayOfWeek)
        {
            // A day of week without an entry uses the default intervals and counts as working; an
            // entry that is empty or null marks a non-working day.
            return specialDayOfWeekScheduleIntervals == null || !specialDayOfWeekScheduleIntervals.ContainsKey(dayOfWeek) ? true : specialDayOfWeekScheduleIntervals[dayOfWeek] != null && specialDayOfWeekScheduleIntervals[dayOfWeek].Length > 0;
        }

        /// <summary>
        /// Checks if the specified date is a working day or not (e.g.: holiday).
        /// </summary>
        /// <param name="date">Date</param>
        /// <returns>True if the specified date is a working day, or false otherwise.</returns>
        public bool IsWorkingDay(DateTime date)
        {
            // A date entry takes priority over its day of week; a date without an entry falls back
            // to the day-of-week rule.
            return specialDatesScheduleIntervals == null || !specialDatesScheduleIntervals.ContainsKey(date.Date) ? IsWorkingDay(date.DayOfWeek) : specialDatesScheduleIntervals[date.Date] != null && specialDatesScheduleIntervals[date.Date].Length > 0;
        }

        /// <summary>
        /// Gets the value for the total working day duration.
        /// </summary>
        /// <param name="dayOfWeek">Day of week that applies</param>
        /// <returns>The total working duration for the specified day of week</returns>
        public double GetWorkingDayDuration(DayOfWeek dayOfWeek)
        {
            return specialDayOfWeekScheduleIntervals == null || !specialDayOfWeekScheduleIntervals.ContainsKey(dayOfWeek) ? DaytimeInterval.GetDuration(defaultScheduleIntervals) : DaytimeInterval.GetDuration(specialDayOfWeekScheduleIntervals[dayOfWeek]);
        }

        /// <summary>
        /// Gets the value for the total working day duration.
        /// </summary>
        /// <param name="date">Date that applies</param>
        /// <returns>The total working duration for the specified date</returns>
        public double GetWorkingDayDuration(DateTime date)
        {
            return specialDatesScheduleIntervals == null || !specialDatesScheduleIntervals.ContainsKey(date.Date) ? GetWorkingDayDuration(date.DayOfWeek) : DaytimeInterval.GetDuration(specialDatesScheduleIntervals[date.Date]);
        }

        /// <summary>
        /// Checks if there are work intervals between the specified start and finish working day hour.
        /// </summary>
        /// <param name="start">Start hour of day</param>
        /// <param name="finish">Finish hour of day</param>
        /// <returns>The availability of working day intervals within the specified limits</returns>
        public bool HasWorkingDaytime(double start, double finish)
        {
            DaytimeInterval[] scheduleIntervals = GetScheduleIntervals();
            return DaytimeInterval.HaveWorkingDaytime(scheduleIntervals, start, finish);
        }

        /// <summary>
        /// Checks if there are work intervals between the specified start and finish working day hour.
        /// </summary>
        /// <param name="dayOfWeek">Day of the week that applies</param>
        /// <param name="start">Start hour of day</param>
        /// <param name="finish">Finish hour of day</param>
        /// <returns>The availability of working day intervals within the specified limits</returns>
        public bool HasWorkingDaytime(DayOfWeek dayOfWeek, double start, double finish)
        {
            DaytimeInterval[] scheduleIntervals = GetScheduleIntervals(dayOfWeek);
            return DaytimeInterval.HaveWorkingDaytime(scheduleIntervals, start, finish);
        }

        /// <summary>
        /// Checks if there are work intervals between the specified start and finish working day hour.
        /// </summary>
        /// <param name="date">Date that applies</param>
        /// <param name="start">Start hour of day</param>
        /// <param name="finish">Finish hour of day</param>
        /// <returns>The availability of working day intervals within the specified limits</returns>
        public bool HasWorkingDaytime(DateTime date, double start, double finish)
        {
            DaytimeInterval[] scheduleIntervals = GetScheduleIntervals(date);
            return DaytimeInterval.HaveWorkingDaytime(scheduleIntervals, start, finish);
        }

        /// <summary>
        /// Gets a new start date value that corrects the specified date according to daytime working intervals.
        /// </summary>
        /// <param name="start">Initial date</param>
        /// <returns>The first working time moment on or after the specified date</returns>
        public DateTime GetStart(DateTime start)
        {
            // Scans forward day by day from start for the first working moment, giving up after
            // 100 years on a calendar with no working time.
            DateTime startDate = start;
            DateTime timeLimit = startDate.AddYears(100);
            while (startDate < timeLimit)
            {
                Queue<DaytimeInterval> queue = new Queue<DaytimeInterval>(GetScheduleIntervals(startDate));
                while (queue.Count > 0)
                {
                    DaytimeInterval item = queue.Dequeue();
                    // An interval starting at or after the time of day gives its start; one
                    // already running gives the time itself, so a moment inside working hours is
                    // returned unchanged.
                    if (item.Start >= startDate.TimeOfDay.TotalHours)
                        return startDate.Date.AddHours(item.Start);
                    else if (item.Start + item.Duration > startDate.TimeOfDay.TotalHours)
                        return startDate;
                }
                // Later days are scanned from midnight so their first interval is taken.
                startDate = startDate.Date.AddDays(1);
            }
            // If no working time is found within the limit, the input is returned unchanged.
            return start;
        }

        /// <summary>
        /// Gets a new finish date value that is calculated based on the availability of daytime working intervals.
        /// </summary>
        /// <param name="start">The reference value for the starting date</param>
        /// <param name="duration">The duration that needs to be added</param>
        /// <returns>The new finish date, after the specified start, that includes the time required by the given duration in its calculation</returns>
        public DateTime GetFinish(DateTime start, double duration)
        {
            return GetFinish(start, duration, DefaultInterruptions);
        }

        /// <summary>
        /// Gets a new finish date value that is calculated based on the availability of daytime working intervals.
        /// </summary>
        /// <param name="start">The reference value for the starting date</param>
        /// <param name="duration">The duration that needs to be added</param>
        /// <param name="interruptions">The information about scheduled resource work interruptions</param>
        /// <returns>The new finish date, after the specified start, that includes the time required by the given duration in its calculation</returns>
        public DateTime GetFinish(DateTime start, double duration, InterruptionCollection interruptions)
        {
            if (interruptions == null) throw new ArgumentNullException("Interruptions");
            return GetFinish(start, duration, interruptions.ToDictionary());
        }

        internal static IDictionary<double, double> DefaultInterruptions
        {
            get { return defaultInterruptions; }
        }

        static Dictionary<double, double> defaultInterruptions = new Dictionary<double, double>();

        /// <summary>
        /// Gets a new finish date value that is calculated based on the availability of daytime working intervals.
        /// </summary>
        /// <param name="start">The reference value for the starting date</param>
        /// <param name="duration">The duration that needs to be added</param>
        /// <param name="interruptions">The information about scheduled resource work interruptions (key: relative start time, value: duration)</param>
        /// <returns>The new finish date, after the specified start, that includes the time required by the given duration in its calculation</returns>
        public DateTime GetFinish(DateTime start, double duration, IDictionary<double, double> interruptions)
        {
            // A negative duration means counting working time backwards from start.
            if (duration < 0) return GetPastDate(start, -duration);
            // Only the finish of the last yielded segment matters; earlier segments end at
            // interruptions.
            DateTime finish = DateTime.MinValue;
            foreach (KeyValuePair<DateTime, DateTime> startFinish in GetStartFinishes(start, duration, interruptions))
                finish = startFinish.Value;
            return finish;
        }


        /// <summary>
        /// Gets a new finish date value (for each interruption period) that is calculated based on the availability of daytime working intervals.
        /// </summary>
        /// <param name="start">The reference value for the starting date</param>
        /// <param name="duration">The duration that needs to be added</param>
        /// <returns>The enumerable that contains the start/finish pair for each scheduled interruption period</returns>
        public IEnumerable<KeyValuePair<DateTime, DateTime>> GetStartFinishes(DateTime start, double duration)
        {
            return GetStartFinishes(start, duration, DefaultInterruptions);
        }

        /// <summary>
        /// Gets a new finish date value (for each interruption period) that is calculated based on the availability of daytime working intervals.
        /// </summary>
        /// <param name="start">The reference value for the starting date</param>
        /// <param name="duration">The duration that needs to be added</param>
        /// <param name="interruptions">The information about scheduled resource work interruptions</param>
        /// <returns>The enumerable that contains the start/finish pair for each scheduled interruption period</returns>
        public IEnumerable<KeyValuePair<DateTime, DateTime>> GetStartFinishes(DateTime start, double duration, InterruptionCollection interruptions)
        {
            if (interruptions == null) throw new ArgumentNullException("Interruptions");
            return GetStartFinishes(start, duration, interruptions.ToDictionary());
        }

        /// <summary>
        /// Gets a new finish date value (for each interruption period) that is calculated based on the availability of daytime working intervals.
        /// </summary>
        /// <param name="start">The reference value for the starting date</param>
        /// <param name="duration">The duration that needs to be added</param>
        /// <param name="interruptions">The information about scheduled resource work interruptions (key: relative start time, value: duration)</param>
        /// <returns>The enumerable that contains the start/finish pair for each scheduled interruption period</returns>
        public IEnumerable<KeyValuePair<DateTime, DateTime>> GetStartFinishes(DateTime start, double duration, IDictionary<double, double> interruptions)
        {
            CheckInterruptions(interruptions);
            DateTime realStart = GetStart(start);
            DateTime timeLimit = realStart.AddYears(100);
            DateTime lastStart = realStart;

            // Interruptions are consumed in key order, one per outer pass; CheckInterruptions has
            // already rejected unsorted, zero or negative keys and non-positive durations.
            Queue<KeyValuePair<double, double>> interruptionQueue = new Queue<KeyValuePair<double, double>>(interruptions);
            double parsedWorkingTime = 0;
            // The 100-year limit stops the loop on a calendar with no working time at all, where
            // the day cursor would otherwise advance forever.
            while (duration > 0 && realStart < timeLimit)
            {
                double availableDuration = duration;
                double interruptionDurationPart = 0;
                if (interruptionQueue.Count > 0)
                {
                    KeyValuePair<double, double> nextInterruption = interruptionQueue.Dequeue();
                    // An interruption takes effect only when its relative start falls before the
                    // end of the remaining work; for example with 10 hours left, none parsed and a
                    // key of 6, only 6 hours are worked before the pause.
                    if (availableDuration > nextInterruption.Key - parsedWorkingTime)
                    {
                        availableDuration = nextInterruption.Key - parsedWorkingTime;
                        interruptionDurationPart = nextInterruption.Value;
                    }
                }

                if (availableDuration > 0)
                {
                    while (availableDuration > 0 && realStart < timeLimit)
                    {
                        DateTime referenceDateTime = realStart;
                        Queue<DaytimeInterval> queue = new Queue<DaytimeInterval>(GetScheduleIntervals(realStart));
                        while (availableDuration > 0 && queue.Count > 0)
                        {
                            // Intervals are taken in start order (Check enforces it), so the first
                            // one not yet over decides where work resumes on this day.
                            DaytimeInterval item = queue.Dequeue();
                            double span = double.NegativeInfinity;
                            // An interval that starts at or after the cursor moves the cursor
                            // forward to its start; for example a cursor of 12:30 with [13, 4]
                            // becomes 13:00.
                            if (item.Start >= realStart.TimeOfDay.TotalHours)
                            {
                                realStart = realStart.Date.AddHours(item.Start);
                                span = 0;
                            }
                            else if (item.Start + item.Duration >= realStart.TimeOfDay.TotalHours)
                                span = realStart.TimeOfDay.TotalHours - item.Start;
                            if (span >= 0)
                            {
                                // Hours left in this interval after the cursor; for example a
                                // cursor of 14:30 in [13, 4] leaves 17 - 14.5 = 2.5 hours.
                                double currentItemDuration = item.Start + item.Duration - realStart.TimeOfDay.TotalHours;
                                if (currentItemDuration >= availableDuration)
                                {
                                    duration -= availableDuration;
                                    parsedWorkingTime += availableDuration;
                                    realStart = realStart.AddHours(availableDuration);
                                    availableDuration = 0;
                                }
                                else
                                {
                                    duration -= currentItemDuration;
                                    parsedWorkingTime += currentItemDuration;
                                    realStart = realStart.AddHours(currentItemDuration);
                                    availableDuration -= currentItemDuration;
                                }
                            }
                        }
                        // Today's intervals could not absorb the rest, so work continues at
                        // midnight of the next day; the next pass snaps to that day's first
                        // interval.
                        if (availableDuration > 0)
                            realStart = referenceDateTime.Date.AddDays(1);
                    }
                    // Reaching the limit leaves realStart at or past timeLimit, so this continue
                    // also ends the outer loop.
                    if (realStart >= timeLimit)
                        continue;
                }

                if (interruptionDurationPart > 0)
                {
                    // Each work segment that ends at an interruption is yielded as its own
                    // start/finish pair before the pause is skipped.
                    yield return new KeyValuePair<DateTime, DateTime>(lastStart, realStart);
                    // The interruption consumes working hours, not calendar hours, so it is walked
                    // through the schedule the same way as work but without reducing duration.
                    while (interruptionDurationPart > 0 && realStart < timeLimit)
                    {
                        DateTime dt = realStart;
                        Queue<DaytimeInterval> queue = new Queue<DaytimeInterval>(GetScheduleIntervals(realStart));
                        while (interruptionDurationPart > 0 && queue.Count > 0)
                        {
                            DaytimeInterval item = queue.Dequeue();
                            double span = double.NegativeInfinity;
                            if (item.Start >= realStart.TimeOfDay.TotalHours)
                            {
                                realStart = realStart.Date.AddHours(item.Start);
                                span = 0;
                            }
                            else if (item.Start + item.Duration >= realStart.TimeOfDay.TotalHours)
                                span = realStart.TimeOfDay.TotalHours - item.Start;
                            if (span >= 0)
                            {
                                double currentItemDuration = item.Start + item.Duration - realStart.TimeOfDay.TotalHours;
                                // Strictly greater here, so a pause that ends exactly at an
                                // interval end moves the cursor to that end and the next work
                                // segment then snaps to the following interval.
                                if (currentItemDuration > interruptionDurationPart)
                                {
                                    realStart = realStart.AddHours(interruptionDurationPart);
                                    interruptionDurationPart = 0;
                                }
                                else
                                {
                                    realStart = realStart.AddHours(currentItemDuration);
                                    interruptionDurationPart -= currentItemDuration;
                                }
                            }
                        }

                        if (interruptionDurationPart > 0)
                            realStart = dt.Date.AddDays(1);
                    }
                    // The next yielded segment starts where the interruption ended.
                    lastStart = GetStart(realStart);
                }
                else if (interruptionQueue.Count == 0)
                    break;
            }

            // The final segment is always yielded, even when duration is zero, so the sequence is
            // never empty and GetFinish always has a last value.
            yield return new KeyValuePair<DateTime, DateTime>(lastStart, realStart);
        }

        /// <summary>
        /// Walks backwards through working time: intervals of each day are popped last to first,
        /// and the cursor moves toward earlier days.
        /// </summary>
        DateTime GetPastDate(DateTime start, double duration)
        {
            DateTime startDate = GetStart(start);
            DateTime timeLimit = startDate.AddYears(-100);
            double remaining = duration;
            while (remaining > 0 && startDate > timeLimit)
            {
                // At exact midnight the working day being consumed is the previous date, so the
                // date is stepped back by one millisecond.
                DateTime workStartDate = GetPastDay(startDate);
                Stack<DaytimeInterval> stack = new Stack<DaytimeInterval>(GetScheduleIntervals(workStartDate));
                while (remaining > 0 && stack.Count > 0)
                {
                    DaytimeInterval item = stack.Pop();
                    double span = double.NegativeInfinity;
                    // An interval ending at or before the cursor snaps the cursor to that
                    // interval's end; for example 18:00 with [13, 4] becomes 17:00.
                    if (item.Start + item.Duration <= GetPastTimeOfDay(startDate))
                    {
                        startDate = workStartDate.Date.AddHours(item.Start + item.Duration);
                        span = 0;
                    }
                    else if (item.Start < GetPastTimeOfDay(startDate))
                        span = item.Start + item.Duration - GetPastTimeOfDay(startDate);
                    if (span >= 0)
                    {
                        // Hours between the interval start and the cursor, available to consume
                        // backwards.
                        double currentDuration = GetPastTimeOfDay(startDate) - item.Start;
                        if (currentDuration >= remaining)
                        {
                            duration -= remaining;
                            startDate = startDate.AddHours(-remaining);
                            remaining = 0;
                        }
                        else
                        {
                            duration -= currentDuration;
                            startDate = startDate.AddHours(-currentDuration);
                            remaining -= currentDuration;
                        }
                    }
                }
                if (remaining > 0)
                    startDate = workStartDate.Date;
            }
            return startDate;
        }

        DateTime GetPastDay(DateTime date)
        {
            // Midnight belongs to the end of the previous day for backward calculations.
            return date > date.Date ? date : date.AddMilliseconds(-1);
        }

        double GetPastTimeOfDay(DateTime date)
        {
            // Midnight counts as hour 24 of the previous day, so intervals ending at 24 are still
            // before it.
            return date > date.Date ? date.TimeOfDay.TotalHours : 24;
        }

        /// <summary>
        /// Calculates the work that is, based on scheduling rules, between the two given values (using work time not calendar time too).
        /// </summary>
        /// <param name="start">The start value for the time interval</param>
        /// <param name="finish">The finish value for the time interval</param>
        /// <returns>The work that is, based on scheduling rules, between the two given values (using work time not calendar time to evaluate)</returns>
        public double GetWork(DateTime start, DateTime finish)
        {
            return GetWork(start, finish, DefaultInterruptions);
        }

        /// <summary>
        /// Calculates the work that is, based on scheduling rules, between the two given values (using work time not calendar time too).
        /// </summary>
        /// <param name="start">The start value for the time interval</param>
        /// <param name="finish">The finish value for the time interval</param>
        /// <param name="interruptions">The information about scheduled resource work interruptions</param>
        /// <returns>The work that is, based on scheduling rules, between the two given values (using work time not calendar time to evaluate)</returns>
        public double GetWork(DateTime start, DateTime finish, InterruptionCollection interruptions)
        {
            if (interruptions == null) throw new ArgumentNullException("Interruptions");
            return GetWork(start, finish, interruptions.ToDictionary());
        }

        /// <summary>
        /// Calculates the work that is, based on scheduling rules, between the two given values (using work time not calendar time too).
        /// </summary>
        /// <param name="start">The start value for the time interval</param>
        /// <param name="finish">The finish value for the time interval</param>
        /// <param name="interruptions">The information about scheduled resource work interruptions (key: relative start time, value: duration)</param>
        /// <returns>The work that is, based on scheduling rules, between the two given values (using work time not calendar time to evaluate)</returns>
        public double GetWork(DateTime start, DateTime finish, IDictionary<double, double> interruptions)
        {
            // An infinite duration is never used up, so the position reached at finish is the
            // working time between the two moments.
            return GetWorkPosition(start, double.PositiveInfinity, interruptions, finish);
        }

        /// <summary>
        /// Calculates the work position within an established span of work time after a starting date, based on a rule to be calculated.
        /// </summary>
        /// <param name="start">The start date value for evaluating the time interval</param>
        /// <param name="duration">The duration of the time interval (possible special value for this parameter: double.PositiveInfinity)</param>
        /// <param name="interruptions">The information about scheduled resource work interruptions</param>
        /// <param name="workDateTime">The date/time value to be evaluated</param>
        /// <returns>The work position within the time interval of the specified duration (using work time not calendar time to evaluate)</returns>
        public double GetWorkPosition(DateTime start, double duration, InterruptionCollection interruptions, DateTime workDateTime)
        {
            if (interruptions == null) throw new ArgumentNullException("Interruptions");
            return GetWorkPosition(start, duration, interruptions.ToDictionary(), workDateTime);
        }

        /// <summary>
        /// Calculates the work position within an established span of work time after a starting date, based on a rule to be calculated.
        /// </summary>
        /// <param name="start">The start date value for evaluating the time interval</param>
        /// <param name="duration">The duration of the time interval (possible special value for this parameter: double.PositiveInfinity)</param>
        /// <param name="interruptions">The information about scheduled resource work interruptions (key: relative start time, value: duration)</param>
        /// <param name="workDateTime">The date/time value to be evaluated</param>
        /// <returns>The work position within the time interval of the specified duration (using work time not calendar time to evaluate)</returns>
        public double GetWorkPosition(DateTime start, double duration, IDictionary<double, double> interruptions, DateTime workDateTime)
        {
            CheckInterruptions(interruptions);

            DateTime realStart = GetStart(start);
            // A moment equal to the adjusted start sits at work position zero.
            if (workDateTime == realStart)
                return 0;
            else if (workDateTime > realStart)
            {
                DateTime timeLimit = realStart.AddYears(100);
                double parsedWorkingTime = 0;

                Queue<KeyValuePair<double, double>> interruptionQueue = new Queue<KeyValuePair<double, double>>(interruptions);
                // The Count >= 0 test is always true; the loop ends by duration, the time limit or
                // the break below.
                while (duration > 0 && interruptionQueue.Count >= 0 && realStart < timeLimit)
                {
                    double availableDuration = duration;
                    double interruptionDurationPart = 0;
                    if (interruptionQueue.Count > 0)
                    {
                        KeyValuePair<double, double> nextInterruption = interruptionQueue.Dequeue();
                        if (availableDuration > nextInterruption.Key - parsedWorkingTime)
                        {
                            availableDuration = nextInterruption.Key - parsedWorkingTime;
                            interruptionDurationPart = nextInterruption.Value;
                        }
                    }

                    if (availableDuration > 0)
                    {
                        while (availableDuration > 0 && realStart < timeLimit)
                        {
                            DateTime referenceDateTime = realStart;
                            Queue<DaytimeInterval> queue = new Queue<DaytimeInterval>(GetScheduleIntervals(realStart));
                            while (availableDuration > 0 && queue.Count > 0)
                            {
                                DaytimeInterval item = queue.Dequeue();
                                double span = double.NegativeInfinity;
                                if (item.Start >= realStart.TimeOfDay.TotalHours)
                                {
                                    realStart = realStart.Date.AddHours(item.Start);
                                    span = 0;
                                }
                                else if (item.Start + item.Duration >= realStart.TimeOfDay.TotalHours)
                                    span = realStart.TimeOfDay.TotalHours - item.Start;
                                if (span >= 0)
                                {
                                    double currentItemDuration = item.Start + item.Duration - realStart.TimeOfDay.TotalHours;
                                    if (currentItemDuration >= availableDuration)
                                    {
                                        duration -= availableDuration;
                                        parsedWorkingTime += availableDuration;
                                        realStart = realStart.AddHours(availableDuration);
                                        availableDuration = 0;
                                        // Once the cursor passes the evaluated moment, the working
                                        // hours overshot are subtracted; for example 8 parsed
                                        // hours ending at 17:00 with a moment of 15:00 gives 8 - 2
                                        // = 6.
                                        if (realStart >= workDateTime)
                                            return parsedWorkingTime - GetDifference(workDateTime, realStart);
                                    }
                                    else
                                    {
                                        duration -= currentItemDuration;
                                        parsedWorkingTime += currentItemDuration;
                                        realStart = realStart.AddHours(currentItemDuration);
                                        availableDuration -= currentItemDuration;
                                        if (realStart >= workDateTime)
                                            return parsedWorkingTime - GetDifference(workDateTime, realStart);
                                    }
                                }
                            }
                            if (availableDuration > 0)
                                realStart = referenceDateTime.Date.AddDays(1);
                        }
                        if (realStart >= timeLimit)
                            continue;
                    }

                    if (interruptionDurationPart > 0)
                    {
                        while (interruptionDurationPart > 0 && realStart < timeLimit)
                        {
                            DateTime referenceDateTime = realStart;
                            Queue<DaytimeInterval> queue = new Queue<DaytimeInterval>(GetScheduleIntervals(realStart));
                            while (interruptionDurationPart > 0 && queue.Count > 0)
                            {
                                DaytimeInterval item = queue.Dequeue();
                                double span = double.NegativeInfinity;
                                if (item.Start >= realStart.TimeOfDay.TotalHours)
                                {
                                    realStart = realStart.Date.AddHours(item.Start);
                                    span = 0;
                                }
                                else if (item.Start + item.Duration >= realStart.TimeOfDay.TotalHours)
                                    span = realStart.TimeOfDay.TotalHours - item.Start;
                                if (span >= 0)
                                {
                                    double currentItemDuration = item.Start + item.Duration - realStart.TimeOfDay.TotalHours;
                                    if (currentItemDuration > interruptionDurationPart)
                                    {
                                        realStart = realStart.AddHours(interruptionDurationPart);
                                        interruptionDurationPart = 0;
                                        // A moment inside an interruption is reported at the work
                                        // already done, because paused time adds no work.
                                        if (realStart >= workDateTime)
                                            return parsedWorkingTime;
                                    }
                                    else
                                    {
                                        realStart = realStart.AddHours(currentItemDuration);
                                        interruptionDurationPart -= currentItemDuration;
                                        if (realStart >= workDateTime)
                                            return parsedWorkingTime;
                                    }
                                }
                            }

                            if (interruptionDurationPart > 0)
                                realStart = referenceDateTime.Date.AddDays(1);
                        }
                    }
                    else if (interruptionQueue.Count == 0)
                        break;
                }

                // After all work and interruptions, working hours beyond the span up to the moment
                // are still added, which is what lets GetWork pass an infinite duration.
                return parsedWorkingTime + GetDifference(realStart, workDateTime);
            }
            else
                return -GetDifference(workDateTime, realStart);
        }

        /// <summary>
        /// Gets an estimation for the difference in hours between two given dates.
        /// </summary>
        /// <param name="start">Time interval start date/time value</param>
        /// <param name="finish">Time interval finish date/time value</param>
        /// <returns>The number of hours (it is not important what calendar time interval was between the two parameters, just the number of working hours within the interval)</returns>
        public double GetDifference(DateTime start, DateTime finish)
        {
            // Reversed arguments give the same magnitude with a negative sign.
            if (start > finish) return -GetDifference(finish, start);
            DateTime startDateTime = start;
            double difference = 0;
            while (startDateTime < finish)
            {
                DateTime dt = startDateTime;
                Queue<DaytimeInterval> queue = new Queue<DaytimeInterval>(GetScheduleIntervals(startDateTime));
                while (queue.Count > 0)
                {
                    DaytimeInterval item = queue.Dequeue();
                    double span = double.NegativeInfinity;
                    if (item.Start >= startDateTime.TimeOfDay.TotalHours)
                    {
                        startDateTime = startDateTime.Date.AddHours(item.Start);
                        span = 0;
                    }
                    else if (item.Start + item.Duration >= startDateTime.TimeOfDay.TotalHours)
                        span = startDateTime.TimeOfDay.TotalHours - item.Start;
                    if (startDateTime >= finish)
                        return difference;
                    if (span >= 0)
                    {
                        double currentItemDuration = item.Start + item.Duration - startDateTime.TimeOfDay.TotalHours;
                        // Once the interval reaches past finish, the count goes in whole-hour
                        // steps and the final step adds the fraction; for example 13:00 to 15:30
                        // gives 1 + 1 + 0.5.
                        if (startDateTime.AddHours(currentItemDuration) >= finish)
                        {
                            for (int i = 0; i < currentItemDuration; i++)
                                if (startDateTime.AddHours(1) >= finish)
                                {
                                    difference += (finish - startDateTime).TotalHours;
                                    return difference;
                                }
                                else
                                {
                                    startDateTime = startDateTime.AddHours(1);
                                    difference += 1;
                                }
                            return difference;
                        }
                        else
                        {
                            difference += currentItemDuration;
                            startDateTime = startDateTime.AddHours(currentItemDuration);
                        }
                    }
                }
                // The next day is scanned from midnight so its intervals are taken in order.
                startDateTime = dt.Date.AddDays(1);
            }
            return difference;
        }

        /// <summary>
        /// Checks that the specified interruptions information is valid (that it respects all of the constraints defined in the documentation).
        /// </summary>
        /// <param name="interruptions">The collection containing interruptions</param>
        public static void CheckInterruptions(InterruptionCollection interruptions)
        {
            if (interruptions == null) throw new ArgumentNullException("Interruptions");
            CheckInterruptions(interruptions.ToDictionary());
        }

        /// <summary>
        /// Checks that the specified interruptions information is valid (that it respects all of the constraints defined in the documentation).
        /// </summary>
        /// <param name="interruptions">The dictionary containing the reference start time relative to working day (key) and the duration (value) information</param>
        public static void CheckInterruptions(IDictionary<double, double> interruptions)
        {
            if (interruptions == null) throw new ArgumentNullException("Interruptions");
            double lastKey = 0;
            // Keys are checked in enumeration order, which must already be ascending; the
            // dictionary does not sort them.
            foreach (double key in interruptions.Keys)
            {
                if (key <= 0) throw new ArgumentOutOfRangeException("InterruptionStart", "Interruption start values must be greater than zero.");
                // Equal keys also fail, since lastKey starts at zero and each key must exceed the
                // previous one.
                if (key <= lastKey) throw new ArgumentOutOfRangeException("InterruptionStart", "Interruptions must be sorted based on their relative start times.");
                if (interruptions[key] <= 0) throw new ArgumentOutOfRangeException("InterruptionDuration", "Interruption duration values must be greater than zero.");
                lastKey = key;
            }
        }
    }

    /// <summary>
    /// Defines an interval of time during a day (e.g. 08:00 - 12:00).
    /// </summary>
    public struct DaytimeInterval
    {
        /// <summary>
        /// Instantiates a new daytime interval.
        /// </summary>
        /// <param name="start">Start hour for this interval, between 0 and 24</param>
        /// <param name="duration">The duration from the start hour, that should be between 0 or greater and less or equal to 24</param>
        public DaytimeInterval(double start, double duration)
        {
            this.start = start;
            this.duration = duration;
        }

        double start;
        double duration;

        /// <summary>
        /// Gets the start hour for this interval, between 0 and 24.
        /// </summary>
        public double Start { get { return start; } }

        /// <summary>
        /// Gets the duration of this interval, that should be between 0 or greater and less or equal to 24.
        /// </summary>
        public double Duration { get { return duration; } }

        /// <summary>
        /// Gets the total duration of this daytime interval collection.
        /// </summary>
        /// <param name="intervals">The time intervals collection</param>
        /// <returns>The total duration of all working intervals</returns>
        public static double GetDuration(DaytimeInterval[] intervals)
        {
            double result = 0;
            if (intervals != null)
                foreach (DaytimeInterval item in intervals)
                    result += item.Duration;
            return result;
        }

        /// <summary>
        /// Checks if there are time intervals in between the two specified working day hours.
        /// </summary>
        /// <param name="intervals">Time intervals collection</param>
        /// <param name="start">Start working day hour reference</param>
        /// <param name="finish">Finish working day hour reference</param>
        /// <returns>True if there are any valid working hours between the two specified, or false otherwise</returns>
        public static bool HaveWorkingDaytime(DaytimeInterval[] intervals, double start, double finish)
        {
            if (intervals == null) return false;
            foreach (DaytimeInterval item in intervals)
            {
                // End hour of the interval; the four tests accept any overlap between the interval
                // and the range start to finish.
                double intervalFinish = item.Start + item.Duration;
                if (item.Start <= start && intervalFinish > finish)
                    return true;
                if (start >= item.Start && start < intervalFinish)
                    return true;
                if (finish > item.Start && finish < intervalFinish)
                    return true;
                if (start <= item.Start && finish >= intervalFinish)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Gets an empty/non-working day intervals collection.
        /// </summary>
        public static DaytimeInterval[] NonWorkingDay
        {
            // A new empty array per call; an empty array marks a day with no working time.
            get { return new DaytimeInterval[0]; }
        }

        /// <summary>
        /// Gets a default intervals collection for a working day including [08:00 - 12:00] and [13:00 - 17:00] intervals.
        /// </summary>
        public static DaytimeInterval[] DefaultWorkingDay
        {
            get { return new DaytimeInterval[] { new DaytimeInterval(8, 4), new DaytimeInterval(13, 4) }; }
        }

        /// <summary>
        /// Gets a default intervals collection mapped to each weekend day, by default all are non working days.
        /// </summary>
        public static Dictionary<DayOfWeek, DaytimeInterval[]> DefaultWeekends
        {
            get
            {
                Dictionary<DayOfWeek, DaytimeInterval[]> dictionary = new Dictionary<DayOfWeek, DaytimeInterval[]>();
                dictionary[DayOfWeek.Saturday] = DaytimeInterval.NonWorkingDay;
                dictionary[DayOfWeek.Sunday] = DaytimeInterval.NonWorkingDay;
                return dictionary;
            }
        }

        /// <summary>
        /// Gets a default intervals collection mapped to each holiday date, by default no holidays are defined.
        /// </summary>
        public static Dictionary<DateTime, DaytimeInterval[]> DefaultHolidays
        {
            get { return new Dictionary<DateTime, DaytimeInterval[]>(); }
        }

        /// <summary>
        /// Checks that the specified daytime intervals collection is valid (contains intervals ordered by start time, with a valid day range).
        /// </summary>
        /// <param name="intervals">Intervals collection</param>
        public static void Check(DaytimeInterval[] intervals)
        {
            if (intervals == null) throw new ArgumentNullException("Intervals");
            double lastFinish = 0;
            foreach (DaytimeInterval item in intervals)
            {
                // lastFinish starts at zero, so a negative start is rejected, and each interval
                // must start no earlier than the previous one ends; touching intervals such as [8,
                // 4] then [12, 4] are allowed.
                if (item.Start < lastFinish || item.Start >= 24) throw new ArgumentOutOfRangeException("Start", "Interval start hour must be greater or equal to 0 and less than 24, and intervals must be provided ordered by their start hour.");
                if (item.Duration <= 0) throw new ArgumentOutOfRangeException("Duration", "Interval duration must be greater than 0.");
                // Intervals never cross midnight, so every interval ends by hour 24 of its own
                // day.
                if (item.Start + item.Duration > 24) throw new ArgumentOutOfRangeException("Duration", "Interval finish (start plus duration) must be less or equal to 24.");
                lastFinish = item.Start + item.Duration;
            }
        }

        /// <summary>
        /// Checks that the specified daytime intervals for week days collection is valid (contains valid day of week keys, and daytime valid intervals collection as a value).
        /// </summary>
        /// <param name="intervalsDictionary">Intervals dictionary for days of week</param>
        public static void CheckDayOfWeekIntervals(IDictionary<DayOfWeek, DaytimeInterval[]> intervalsDictionary)
        {
            if (intervalsDictionary == null) throw new ArgumentNullException("IntervalsDictionary");
            try
            {
                foreach (DayOfWeek dayOfWeek in intervalsDictionary.Keys)
                {
                    // DayOfWeek is an enum, so out-of-range integer casts can still arrive as
                    // keys.
                    if (dayOfWeek < DayOfWeek.Sunday || dayOfWeek > DayOfWeek.Saturday) throw new ArgumentOutOfRangeException("DayOfWeek", "Invalid day of week key.");
                    Check(intervalsDictionary[dayOfWeek]);
                }
            }
            catch (System.EntryPointNotFoundException)
            { }
        }

        /// <summary>
        /// Checks that the specified daytime intervals for dates collection is valid (contains valid date/time keys with day zero time values, and daytime valid intervals collection as a value).
        /// </summary>
        /// <param name="intervalsDictionary">Intervals dictionary for dates</param>
        public static void CheckDateIntervals(IDictionary<DateTime, DaytimeInterval[]> intervalsDictionary)
        {
            if (intervalsDictionary == null) throw new ArgumentNullException("IntervalsDictionary");
            try
            {
                foreach (DateTime date in intervalsDictionary.Keys)
                {
                    // Keys must be midnight values because lookups always use date.Date.
                    if (date != date.Date) throw new ArgumentOutOfRangeException("DateTime", "The date/time key must contain only date information.");
                    Check(intervalsDictionary[date]);
                }
            }
            catch (System.EntryPointNotFoundException)
            { }
        }
    }
}
