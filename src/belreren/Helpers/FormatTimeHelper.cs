using System;
using System.Globalization;

namespace belreren.Helpers
{
    /// <summary>
    /// Formats playback times for the position and duration labels.
    /// </summary>
    public static class FormatTimeHelper
    {
        /// <summary>
        /// Seconds as "m:ss", or "h:mm:ss" from one hour on; a negative or non-finite value as 0:00.
        /// </summary>
        public static string ConvertSecToTime(double seconds)
        {
            if (double.IsNaN(seconds) || double.IsInfinity(seconds) || seconds < 0)
                seconds = 0;
            TimeSpan time = TimeSpan.FromSeconds(Math.Floor(seconds));
            return time.TotalHours >= 1
                ? ((int)time.TotalHours).ToString(CultureInfo.InvariantCulture) + time.ToString(@"\:mm\:ss", CultureInfo.InvariantCulture)
                : time.Minutes.ToString(CultureInfo.InvariantCulture) + time.ToString(@"\:ss", CultureInfo.InvariantCulture);
        }
    }
}
