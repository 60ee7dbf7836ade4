/*
 * Supplies date limits and an end-of-day time. MinDate and MaxDate convert fixed UTC instants to
 * local time on every read, so the values they return follow the machine's time zone.
 */
using System;

namespace Domain.Core.ValidationSystem;

public static class DateTimeFunctions
{
    private static DateTime _minDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    private static DateTime _maxDate = new DateTime(2106, 2, 7, 6, 28, 15, DateTimeKind.Utc);

    public static readonly TimeSpan TimeOfDayMax = new TimeSpan(23, 59, 59);

    public static DateTime MinDate
    {
        get { return _minDate.ToLocalTime(); }
    }

    public static DateTime MaxDate
    {
        get { return _maxDate.ToLocalTime(); }
    }
}
