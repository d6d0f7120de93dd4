using System;
using DalvoZa.ProjectDataControlLibrary;
using Xunit;

namespace DalvoZa.ProjectDataControlLibrary.Tests
{
	public class ScheduleTests
	{
		[Fact]
		public void FinishSkipsLunchBreak()
		{
			var finish = Schedule.Default.GetFinish(new DateTime(2026, 12, 14, 10, 0, 0), 4);
			Assert.Equal(new DateTime(2026, 12, 14, 15, 0, 0), finish);
		}
	}
}
