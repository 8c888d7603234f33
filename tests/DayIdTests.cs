/*
 * A late-evening local time counts as day 2 and converts back to the same calendar date.
 */
using System;
using Xunit;

public class DayIdTests
{
	[Fact]
	public void DayIdCountsWholeLocalDaysFromTheReference()
	{
		var day = DateHelper.GetDayIDFromDate(new DateTime(2014, 1, 3, 23, 0, 0, DateTimeKind.Local));
		Assert.Equal(2, day);
		Assert.Equal(new DateTime(2014, 1, 3), DateHelper.GetLocalTimeFromDayID(day).Date);
	}
}
