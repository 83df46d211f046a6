using System;

namespace Entities.Helper
{
    /// <summary>Human readable spans of time.</summary>
    public static class TimeHelper
    {
        /// <summary>How long ago a UTC time was, in its largest whole unit: "just now", "5 minutes ago", "1 day ago".</summary>
        public static string GetTimeAgo(DateTime time)
        {
            var ago = DateTime.UtcNow - time.ToUniversalTime();
            if (ago < TimeSpan.FromMinutes(1))
            {
                return "just now";
            }

            if (ago < TimeSpan.FromHours(1))
            {
                return Plural((int)ago.TotalMinutes, "minute");
            }

            if (ago < TimeSpan.FromDays(1))
            {
                return Plural((int)ago.TotalHours, "hour");
            }

            if (ago < TimeSpan.FromDays(30))
            {
                return Plural((int)ago.TotalDays, "day");
            }

            if (ago < TimeSpan.FromDays(365))
            {
                return Plural((int)(ago.TotalDays / 30), "month");
            }

            return Plural((int)(ago.TotalDays / 365), "year");
        }

        private static string Plural(int count, string unit) => count == 1 ? $"1 {unit} ago" : $"{count} {unit}s ago";
    }
}
