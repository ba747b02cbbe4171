using System;
using System.Globalization;

namespace xEngine.Framework
{
    public static class WireDateTimeExtensions
    {
        /// <summary>
        /// The time as text in the given format, culture-independent.
        /// </summary>
        public static string Serialize(this DateTime dt_, string format_)
        {
            return dt_.ToString(format_, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The time with the local offset (UTC offset zero for a UTC time).
        /// </summary>
        public static DateTimeOffset ToDateTimeOffset(this DateTime dt_)
        {
            if (dt_ == DateTime.MinValue)
                return DateTimeOffset.MinValue;
            return new DateTimeOffset(dt_);
        }
    }
}
