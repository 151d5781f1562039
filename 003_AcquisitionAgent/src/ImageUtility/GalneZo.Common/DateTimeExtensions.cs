using System;

namespace GalneZo.Common
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Milliseconds since 1970-01-01 UTC, as browsers send dates, to a UTC DateTime. A date of
        /// birth sent as midnight UTC keeps its day.
        /// </summary>
        public static DateTime ToDateTimeFromEpochMilliseconds(this long milliseconds) =>
            DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).UtcDateTime;
    }
}
