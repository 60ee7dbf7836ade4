using Newtonsoft.Json;
using System;

namespace Domain.Core.ValidationSystem
{
    [CustomFunctionProvider(false)]
    public static class DateTimeCustomFunctions
    {
        /// <summary>
        /// Return today's DateTime in ISO 8601 format
        /// </summary>
        /// <remarks>Return type is an ISO/IEC 8601 round-trip DateTime string</remarks>
        [Function]
        public static object TodayString()
        {
            // Today is local midnight with Kind Local. The "O" format therefore includes the UTC
            // offset, for example "2024-03-05T00:00:00.0000000+01:00".
            return DateTime.Today.ToString("O", System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Return the Current Date Time in short format (YYYY-MM-DD HH:MM:SSZ)
        /// </summary>
        [Function]
        public static object NowShortString()
        {
            // The "u" format does not convert to UTC. The trailing Z is added whatever the Kind,
            // so the current time is taken in UTC.
            return DateTime.UtcNow.ToString("u", System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }
    }
}
