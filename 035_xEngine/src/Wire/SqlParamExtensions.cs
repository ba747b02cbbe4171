using System;
using System.Globalization;

namespace xEngine.Framework
{
    /// <summary>
    /// The text form of a query parameter value. The query server binds the text as the value of
    /// the parameter, so it is the plain invariant form of the value (no quotes, no escaping);
    /// null stays null.
    /// </summary>
    public static class SqlParamExtensions
    {
        public static string ToSqlParamString(this object value_, eStringAfiOptions opts_ = eStringAfiOptions.DelimitParams)
        {
            if (value_ == null || value_ is DBNull)
                return null;

            string text;
            if (value_ is bool)
                text = (bool)value_ ? "1" : "0";
            else if (value_ is Enum)
                text = Convert.ToString(Convert.ChangeType(value_, Enum.GetUnderlyingType(value_.GetType())), CultureInfo.InvariantCulture);
            else if (value_ is DateTime)
                text = ((DateTime)value_).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            else if (value_ is IFormattable)
                text = ((IFormattable)value_).ToString(null, CultureInfo.InvariantCulture);
            else
                text = value_.ToString();

            if (opts_ == eStringAfiOptions.ConvertEmptyAndTrim)
                text = text.Trim();
            return text;
        }
    }
}
