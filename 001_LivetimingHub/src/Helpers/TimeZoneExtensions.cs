using System;

namespace LivetimingHub.Helpers
{
    public static class TimeZoneExtensions
    {
        static readonly TimeZoneInfo Cet = TimeZoneInfo.FindSystemTimeZoneById("CET");

        /// <summary>
        /// The time in Central European Time (summer time included) for a UTC time; live start times are
        /// milliseconds since midnight in this zone.
        /// </summary>
        public static DateTime CetNow(DateTime utc) => TimeZoneInfo.ConvertTimeFromUtc(utc, Cet);
    }
}
