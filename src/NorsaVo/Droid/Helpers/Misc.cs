/*
 * Converts a DateTime to Unix epoch milliseconds.
 */
using Android.OS;

using System;

namespace NorsaVo.Droid.Helpers
{
	public class Misc
    {
        public static long TimeToUtcMillis(DateTime time)
        {
            DateTime utcTime = TimeZoneInfo.ConvertTimeToUtc(time);
            var epoch = new DateTime(1970, 1, 1);

            double epochSeconds = (epoch - DateTime.MinValue).TotalSeconds;

            // Subtracting the epoch's offset from year 1: 1970-01-01 00:00:01 UTC gives 1000.
            return utcTime.AddSeconds(-epochSeconds).Ticks / TimeSpan.TicksPerMillisecond;
        }
	}
}
