using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;

namespace xEngine.Framework
{
    /// <summary>
    /// Conversions of dates, numbers and boxed values used when building SQL text and displays.
    /// </summary>
    public static class ValueExtensions
    {
        /// <summary>
        /// The date as MySQL DATETIME text (yyyy-MM-dd HH:mm:ss), to be put between quotes in SQL.
        /// </summary>
        public static string ToMySqlDateTimeString(this DateTime dt_)
        {
            return dt_.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Whole hours from this date to the later one.
        /// </summary>
        public static int DiffInHours(this DateTime from_, DateTime to_)
        {
            return (int)(to_ - from_).TotalHours;
        }

        /// <summary>
        /// The value with the given number of decimal places, or an empty text for null.
        /// </summary>
        public static string FromDecimal(this decimal? value_, int decimals_)
        {
            if (!value_.HasValue)
                return string.Empty;
            return Math.Round(value_.Value, decimals_ < 0 ? 0 : decimals_).ToString("F" + (decimals_ < 0 ? 0 : decimals_), CultureInfo.InvariantCulture);
        }

        private static readonly Dictionary<string, decimal> s_lengthInCm = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase)
        {
            { "cm", 1m }, { "m", 100m }, { "mm", 0.1m }, { "in", 2.54m }, { "inch", 2.54m }, { "inches", 2.54m }, { "ft", 30.48m }, { "feet", 30.48m }
        };

        private static readonly Dictionary<string, decimal> s_weightInKg = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase)
        {
            { "kg", 1m }, { "g", 0.001m }, { "lb", 0.45359237m }, { "lbs", 0.45359237m }, { "oz", 0.028349523125m }
        };

        /// <summary>
        /// A height in fromUnits_ converted to toUnits_ (cm, m, mm, in, ft), with two decimals; empty
        /// for no value or an unknown unit.
        /// </summary>
        public static string ConvertHeight(this decimal? value_, string fromUnits_, string toUnits_)
        {
            return Convert(value_, fromUnits_, toUnits_, s_lengthInCm);
        }

        /// <summary>
        /// A weight in fromUnits_ converted to toUnits_ (kg, g, lb, lbs, oz), with two decimals; empty
        /// for no value or an unknown unit.
        /// </summary>
        public static string ConvertWeight(this decimal? value_, string fromUnits_, string toUnits_)
        {
            return Convert(value_, fromUnits_, toUnits_, s_weightInKg);
        }

        private static string Convert(decimal? value_, string from_, string to_, Dictionary<string, decimal> factors_)
        {
            decimal f, t;
            if (!value_.HasValue || from_ == null || to_ == null
                || !factors_.TryGetValue(from_.Trim(), out f) || !factors_.TryGetValue(to_.Trim(), out t))
                return string.Empty;
            return Math.Round(value_.Value * f / t, 2).ToString("0.##", CultureInfo.InvariantCulture);
        }

        public static string OtoString(this object value_)
        {
            if (value_ == null || value_ == DBNull.Value)
                return string.Empty;
            return System.Convert.ToString(value_, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A boxed number, enum, nullable or numeric text as an int; anything else gives 0.
        /// </summary>
        public static int OtoInt(this object value_)
        {
            if (value_ == null || value_ == DBNull.Value)
                return 0;
            if (value_ is Enum)
                return System.Convert.ToInt32(value_, CultureInfo.InvariantCulture);
            int parsed;
            if (value_ is string)
                return int.TryParse((string)value_, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) ? parsed : 0;
            return System.Convert.ToInt32(value_, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Lists of records as DataTables: one column per public property (nullable types by their
    /// underlying type), one row per item.
    /// </summary>
    public static class ListExtensions
    {
        public static DataTable ToDataTable<T>(this List<T> list_, string tableName_ = "")
        {
            var dt = new DataTable(tableName_ ?? string.Empty);
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(T));
            foreach (PropertyDescriptor p in props)
                dt.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
            if (list_ == null)
                return dt;
            foreach (T item in list_)
            {
                DataRow row = dt.NewRow();
                foreach (PropertyDescriptor p in props)
                    row[p.Name] = p.GetValue(item) ?? DBNull.Value;
                dt.Rows.Add(row);
            }
            return dt;
        }
    }

    public static class DataTableExtensions
    {
        public static bool HasRows(this DataTable dt_)
        {
            return dt_ != null && dt_.Rows.Count > 0;
        }

        /// <summary>
        /// The distinct rows over columns_, each renamed to names_[i], followed by empty columns
        /// newcols_[i] of the .NET type named by types_[i] (e.g. "System.Boolean").
        /// </summary>
        public static DataTable SelectedColumns(this DataTable dt_, string[] columns_, string[] names_, string[] newcols_, string[] types_)
        {
            DataTable dt = new DataView(dt_).ToTable(true, columns_);
            for (int i = 0; i < columns_.Length; i++)
                dt.Columns[columns_[i]].ColumnName = names_[i];
            for (int i = 0; newcols_ != null && i < newcols_.Length; i++)
            {
                Type type = (types_ != null && i < types_.Length) ? Type.GetType(types_[i]) : null;
                dt.Columns.Add(newcols_[i], type ?? typeof(string));
            }
            return dt;
        }
    }
}
