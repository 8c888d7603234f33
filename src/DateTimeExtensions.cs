/*
 * Extension helpers for epoch seconds and day ids. DateTime subtraction compares ticks without
 * converting Kind, so ToUtcEpoch expects a UTC value, as DailyLoginManager passes after
 * ToUniversalTime.
 */
using System;

public static class DateTimeExtensions
{
    private static DateTime utcReferenceTime = new DateTime(2014, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    private static DateTime localReferenceTime = new DateTime(2014, 1, 1, 0, 0, 0, DateTimeKind.Local);
    public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static double ToUtcEpoch(this DateTime value)
    {
        return (value - Epoch).TotalSeconds;
    }

    public static int GetUtcDayId(this DateTime value)
    {
        return (value - utcReferenceTime).Days;
    }

    public static int GetLocalDayId(this DateTime value)
    {
        return (value - localReferenceTime).Days;
    }
}
