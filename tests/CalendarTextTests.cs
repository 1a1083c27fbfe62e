using NUnit.Framework;
using Time = Utils.Time;

/// <summary>
/// The calendar text the game writes for a time of day: the time in words and the part of the day.
/// </summary>
public class CalendarTextTests
{
	[Test]
	public void TimeInWordsAndDepartureDescription()
	{
		Time time = Time.ForDays(3) + Time.ForHoursAndMinutes(14, 5);
		Assert.AreEqual("2:05 PM", TextGen.Calendar.TimeInWordsForTime(time));
		Assert.AreEqual("afternoon", TextGen.Calendar.DepartureTimeDescription(time));
	}
}
