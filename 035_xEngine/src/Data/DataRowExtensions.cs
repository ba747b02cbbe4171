/*
 * Extension methods that read one DataRow column by name and convert it using the invariant
 * culture, so results do not depend on the machine's locale. Each method first maps DBNull or null
 * to a fixed fallback. A value already of the target type is returned as is, text is parsed, and
 * anything else goes to Convert. In ToInt, ToDecimal, toFloat and DbToDateTime, text that does not
 * parse gives the same fallback as DBNull, so callers cannot tell the two apart. A column name not
 * in the table throws from the DataRow indexer.
 */
using System;
using System.Data;
using System.Globalization;

namespace xEngine.Framework
{
    /// <summary>
    /// Reads a column of a DataRow as a .NET value; a DBNull column gives null (or the type's empty
    /// value where the result is not nullable).
    /// </summary>
    public static class DataRowExtensions
    {
        /// <summary>
        /// A DateTime gives the same 24-hour, second-precision text as ToMySqlDateTimeString; any
        /// other value uses Convert.ToString.
        /// </summary>
        public static string ToDbString(this DataRow dr_, string col_)
        {
            object value = dr_[col_];
            if (value == DBNull.Value || value == null)
                return string.Empty;
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The column as an int; DBNull gives null when nullable_ is true, else 0.
        /// </summary>
        public static int? ToInt(this DataRow dr_, string col_, bool nullable_ = true)
        {
            object value = dr_[col_];
            if (value == DBNull.Value || value == null)
                return nullable_ ? (int?)null : 0;
            if (value is string)
            {
                int parsed;
                // NumberStyles.Integer allows surrounding white space and a sign: " -12 " gives
                // -12, while "12.5" fails and falls to null or 0.
                if (int.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
                    return parsed;
                return nullable_ ? (int?)null : 0;
            }
            // A double is rounded to the nearest even whole number (2.5 gives 2); a value beyond
            // the int range throws OverflowException.
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The column as a DateTime; DBNull gives DateTime.MinValue.
        /// </summary>
        public static DateTime DbToDateTime(this DataRow dr_, string col_)
        {
            object value = dr_[col_];
            if (value == DBNull.Value || value == null)
                return DateTime.MinValue;
            if (value is DateTime)
                return (DateTime)value;
            DateTime parsed;
            // Non-DateTime values go through their invariant text, so a date stored as text is
            // accepted when it parses.
            if (DateTime.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
                return parsed;
            return DateTime.MinValue;
        }

        public static DateTime ToDbDateTime(this DataRow dr_, string col_)
        {
            // Gives the same result as DbToDateTime.
            return dr_.DbToDateTime(col_);
        }

        /// <summary>
        /// The column as a bool: a non-zero number, true, or the text "true"/"1"/"Y"; DBNull gives false.
        /// </summary>
        public static bool ToBool(this DataRow dr_, string col_)
        {
            object value = dr_[col_];
            if (value == DBNull.Value || value == null)
                return false;
            if (value is bool)
                return (bool)value;
            if (value is string)
            {
                string s = ((string)value).Trim();
                // Text is trimmed and compared without case: " y " and "TRUE" give true, while
                // "yes" or "0" give false.
                return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("Y", StringComparison.OrdinalIgnoreCase);
            }
            // Numbers are compared through decimal, so 0.5 gives true; a type Convert cannot
            // handle throws.
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture) != 0;
        }

        public static decimal? ToDecimal(this DataRow dr_, string col_)
        {
            object value = dr_[col_];
            if (value == DBNull.Value || value == null)
                return null;
            if (value is string)
            {
                decimal parsed;
                // NumberStyles.Number accepts thousands separators: "1,234.50" gives 1234.50.
                if (decimal.TryParse((string)value, NumberStyles.Number, CultureInfo.InvariantCulture, out parsed))
                    return parsed;
                return null;
            }
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }

        public static float? toFloat(this DataRow dr_, string col_)
        {
            object value = dr_[col_];
            if (value == DBNull.Value || value == null)
                return null;
            if (value is string)
            {
                float parsed;
                // NumberStyles.Float has no thousands separator, so "1,234" gives null while
                // "1.5e3" gives 1500.
                if (float.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                    return parsed;
                return null;
            }
            return Convert.ToSingle(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A blob column as bytes; DBNull gives null.
        /// </summary>
        public static byte[] ToByte(this DataRow dr_, string col_)
        {
            object value = dr_[col_];
            if (value == DBNull.Value || value == null)
                return null;
            // A text column becomes its UTF-8 bytes; any type other than text or byte[] throws
            // InvalidCastException at the cast.
            if (value is string)
                return System.Text.Encoding.UTF8.GetBytes((string)value);
            return (byte[])value;
        }
    }
}
