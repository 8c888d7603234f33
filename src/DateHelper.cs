/*
 * Counts whole days or hours since a fixed local reference moment; TimeSpan.Days truncates, so 36
 * hours after it gives day 1 and hour 36.
 */
using System;

public static class DateHelper
{
    private static DateTime referenceTime = new DateTime(2014, 1, 1, 0, 0, 0, DateTimeKind.Local);

    public static int GetDayID()
    {
        return (DateTime.Now - referenceTime).Days;
    }

    public static DateTime GetLocalTimeFromDayID(int dayID)
    {
        return referenceTime.AddDays(dayID);
    }

    public static int GetDayIDFromDate(DateTime date)
    {
        return (date - referenceTime).Days;
    }

    public static int GetHourID()
    {
        return (int)(DateTime.Now - referenceTime).TotalHours;
    }
}
