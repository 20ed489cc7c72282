/*
 * Normalizes report time bounds to UTC: a start time is raised to at least 1997, and an end time
 * is derived from the range or falls back to now.
 */
using Telvonex.LoggerRegistryConfig;
using Genetec.Sdk.Queries;
using System;

namespace ForensicSearchServer.Reports
{
    public static class TimeRangeUtils
    {
        /// <summary>
        /// For example, a start in year 1 becomes the same month, day and time in 1997; later years
        /// are only converted to UTC.
        /// </summary>
        public static DateTime StartTime(DateTime dateTime)
        {
            var result = dateTime.ToUniversalTime();
            if (result.Year < 1997)
            {
                result = result.AddYears(1997 - result.Year);
            }
            return result;
        }

        /// <summary>
        /// Returns the current UTC time for a null range, a start at DateTime.MinValue, a start not
        /// before now, or a span of TimeSpan.MaxValue.
        /// </summary>
        public static DateTime EndTime(TimeRange range)
        {
            var result = DateTime.UtcNow;
            var currentTime = result;
            if (range == null || range.DateTime <= DateTime.MinValue || range.DateTime >= currentTime || range.TimeSpan >= TimeSpan.MaxValue)
            {
                return result;
            }

            try
            {
                // A sum past DateTime.MaxValue throws; the catch logs it and keeps the UtcNow
                // fallback.
                result = range.DateTime + range.TimeSpan;
            }
            catch (Exception)
            {
                Log.Debug("Received bad values for time filtering. StartTime: " +
                          $"{range.DateTime} TimeSpan: {range.TimeSpan}");
            }

            return result;
        }
    }
}
