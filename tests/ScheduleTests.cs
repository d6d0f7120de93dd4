using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DalvoZa.ProjectDataControlLibrary;
using Xunit;

namespace DalvoZa.ProjectDataControlLibrary.Tests
{
	public class ScheduleTests
	{
		// DaytimeInterval.DefaultHolidays is empty, so the holiday cases use a schedule built like
		// Schedule.Default plus one holiday: Thursday 25 Dec 2025.
		static readonly DateTime Holiday = new DateTime(2025, 12, 25);

		static Schedule WithHoliday()
		{
			var holidays = new Dictionary<DateTime, DaytimeInterval[]> { { Holiday, DaytimeInterval.NonWorkingDay } };
			return new Schedule(DaytimeInterval.DefaultWorkingDay, DaytimeInterval.DefaultWeekends, holidays);
		}

		// Monday 14 Dec 2026 at the given hour and minute.
		static DateTime Mon(int hour, int minute = 0)
		{
			return new DateTime(2026, 12, 14, hour, minute, 0);
		}

		static DateTime At(string text)
		{
			return DateTime.Parse(text, CultureInfo.InvariantCulture);
		}

		static InterruptionCollection Pauses(params double[] positionDurationPairs)
		{
			var interruptions = new InterruptionCollection();
			for (int i = 0; i < positionDurationPairs.Length; i += 2)
				interruptions.Add(positionDurationPairs[i], positionDurationPairs[i + 1]);
			return interruptions;
		}

		[Fact]
		public void FinishSkipsLunchBreak()
		{
			var finish = Schedule.Default.GetFinish(new DateTime(2026, 12, 14, 10, 0, 0), 4);
			Assert.Equal(new DateTime(2026, 12, 14, 15, 0, 0), finish);
		}

		[Fact]
		public void FinishSkipsWeekend()
		{
			// Friday 15:00-17:00, then Monday 08:00-10:00.
			var finish = Schedule.Default.GetFinish(At("2026-12-18 15:00"), 4);
			Assert.Equal(At("2026-12-21 10:00"), finish);
		}

		[Fact]
		public void FinishSkipsHoliday()
		{
			// Wednesday 15:00-17:00, Thursday is the holiday, then Friday 08:00-10:00.
			var finish = WithHoliday().GetFinish(At("2025-12-24 15:00"), 4);
			Assert.Equal(At("2025-12-26 10:00"), finish);
		}

		[Fact]
		public void NegativeDurationCountsBackwards()
		{
			// Monday 10:00 back to 08:00 (2), Friday 17:00 back to 13:00 (4) and 12:00 to 11:00 (1).
			var finish = Schedule.Default.GetFinish(At("2026-12-21 10:00"), -7);
			Assert.Equal(At("2026-12-18 11:00"), finish);
		}

		[Fact]
		public void InterruptionsSplitWorkIntoSegments()
		{
			// Added out of order: the collection hands them over sorted. 8 hours from Monday 08:00
			// with a 2-hour pause after 3 hours (11:00-12:00 and 13:00-14:00) and a 1-hour pause
			// after 6 hours (Tuesday 08:00-09:00).
			var segments = Schedule.Default.GetStartFinishes(Mon(8), 8, Pauses(6, 1, 3, 2)).ToList();
			Assert.Equal(new[]
			{
				new KeyValuePair<DateTime, DateTime>(Mon(8), Mon(11)),
				new KeyValuePair<DateTime, DateTime>(Mon(14), Mon(17)),
				new KeyValuePair<DateTime, DateTime>(At("2026-12-15 09:00"), At("2026-12-15 11:00")),
			}, segments);
		}

		[Fact]
		public void InterruptionAtEndOfWorkDoesNotSplit()
		{
			var segments = Schedule.Default.GetStartFinishes(Mon(8), 2, Pauses(2, 1)).ToList();
			Assert.Equal(new[] { new KeyValuePair<DateTime, DateTime>(Mon(8), Mon(10)) }, segments);
		}

		[Fact]
		public void SegmentAfterPauseEndingAtIntervalEndStartsAtNextInterval()
		{
			// The pause takes 10:00-12:00; per the comment at Schedule.cs:383-385 the next
			// segment snaps to the 13:00 interval.
			var segments = Schedule.Default.GetStartFinishes(Mon(8), 4, Pauses(2, 2)).ToList();
			Assert.Equal(new KeyValuePair<DateTime, DateTime>(Mon(13), Mon(15)), segments[1]);
		}

		[Fact]
		public void WorkCountsOnlyWorkingHours()
		{
			// Monday 10:00-12:00 and 13:00-17:00, Tuesday 08:00-10:00.
			Assert.Equal(8, Schedule.Default.GetWork(Mon(10), At("2026-12-15 10:00")));
		}

		[Theory]
		// After the pause, inside the span: 08:00-11:00 and 14:00-15:00.
		[InlineData("2026-12-14 15:00", 4)]
		// Inside the pause: only the work done before it.
		[InlineData("2026-12-14 11:30", 3)]
		// Past the end of the span (Tuesday 10:00): the extra working hour still counts.
		[InlineData("2026-12-15 11:00", 9)]
		// Before the start: Friday 16:00-17:00 counted negative.
		[InlineData("2026-12-11 16:00", -1)]
		public void WorkPositionExcludesPauses(string moment, double expected)
		{
			Assert.Equal(expected, Schedule.Default.GetWorkPosition(Mon(8), 8, Pauses(3, 2), At(moment)));
		}

		[Fact]
		public void DifferenceCountsWorkingHoursWithSign()
		{
			// Friday 16:00-17:00 and Monday 08:00-10:30.
			Assert.Equal(3.5, Schedule.Default.GetDifference(At("2026-12-18 16:00"), At("2026-12-21 10:30")));
			Assert.Equal(-3.5, Schedule.Default.GetDifference(At("2026-12-21 10:30"), At("2026-12-18 16:00")));
		}

		[Fact]
		public void DifferenceToLunchBreakCountsMorningOnly()
		{
			Assert.Equal(2, Schedule.Default.GetDifference(Mon(10), Mon(12, 30)));
			// Both ends inside the break: no working time lies between them.
			Assert.Equal(0, Schedule.Default.GetDifference(Mon(12, 15), Mon(12, 45)));
		}

		[Theory]
		[InlineData("2025-12-25 10:00", false)]
		[InlineData("2025-12-24 00:00", true)]
		[InlineData("2025-12-27 00:00", false)]
		public void IsWorkingDayHonoursHolidaysThenWeekdays(string date, bool expected)
		{
			Assert.Equal(expected, WithHoliday().IsWorkingDay(At(date)));
		}

		[Theory]
		[InlineData(0, 1, 5, 1, "InterruptionStart")]
		[InlineData(5, 1, 2, 1, "InterruptionStart")]
		[InlineData(2, 0, 5, 1, "InterruptionDuration")]
		public void CheckInterruptionsRejectsBadInput(double key1, double duration1, double key2, double duration2, string paramName)
		{
			// A plain Dictionary keeps insertion order, so the keys reach the check unsorted.
			var interruptions = new Dictionary<double, double> { { key1, duration1 }, { key2, duration2 } };
			var error = Assert.Throws<ArgumentOutOfRangeException>(() => Schedule.CheckInterruptions(interruptions));
			Assert.Equal(paramName, error.ParamName);
		}

		[Theory]
		[InlineData(11, 4, "Start")]
		[InlineData(24, 1, "Start")]
		[InlineData(20, 5, "Duration")]
		[InlineData(13, 0, "Duration")]
		public void CheckRejectsOverlappingOrOutOfDayIntervals(double start, double duration, string paramName)
		{
			var intervals = new[] { new DaytimeInterval(8, 4), new DaytimeInterval(start, duration) };
			var error = Assert.Throws<ArgumentOutOfRangeException>(() => DaytimeInterval.Check(intervals));
			Assert.Equal(paramName, error.ParamName);
		}

		[Fact]
		public void WorkingDaytimeFoundWhenRangeCoversAnIntervalEnd()
		{
			Assert.True(Schedule.Default.HasWorkingDaytime(7, 12));
			Assert.False(Schedule.Default.HasWorkingDaytime(12, 13));
		}

		[Fact]
		public void CheckAcceptsTouchingIntervals()
		{
			DaytimeInterval.Check(new[] { new DaytimeInterval(8, 4), new DaytimeInterval(12, 4) });
		}
	}
}
