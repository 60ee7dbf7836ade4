using System;

namespace Bellero.Shared
{
    public static class UnixTime
    {
        /// <summary>
        /// Unix epoch time - January 1 1970, UTC
        /// </summary>
        public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds in one day: 24 * 60 * 60 = 86400.
        /// </summary>
        public static readonly uint TimeOfDayMax = 24 * 60 * 60;
        
        /// <summary>
        /// The result has DateTimeKind.Utc because UnixEpoch is built as UTC.
        /// </summary>
        public static DateTime FromUnixTime(uint unixTime) => UnixEpoch.AddSeconds(unixTime);
        
        /// <summary>
        /// Unlike FromUnixTime, this returns local time, so the same stamp gives a different clock
        /// reading on machines in other zones.
        /// </summary>
        public static DateTime FromUnixUtcTime(uint timeStamp) => UnixEpoch.ToUniversalTime().AddSeconds(timeStamp).ToLocalTime();

        /// <summary>
        /// Converts a DateTime to it's corresponding unix time. Unix time is seconds since 1/1/1970. 
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static uint ToUnixTime(this DateTime dateTime) => (uint)dateTime.Subtract(UnixEpoch).TotalSeconds;

        /// <summary>
        /// Converts a DateTime to it's corresponding UTC unix time. Unix time is seconds since 1/1/1970. 
        /// </summary>
        /// <param name="date">DateTime to convert to unix time</param>
        /// <returns>Unix time</returns>
        public static uint ToUtcUnixTime(this DateTime date)
        {
            // The long from ToUnixTimeSeconds is narrowed to uint, so only dates from 1970 up to
            // early 2106 fit.
            return (uint)new DateTimeOffset(date.ToUniversalTime()).ToUnixTimeSeconds();
        }
    }
}
