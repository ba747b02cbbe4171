/*
 * Treats two DataRows as equal when every named column holds equal values, so Distinct or a
 * HashSet can drop duplicate rows; the hash mixes the same columns so equal rows hash alike.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace peldaBex
{
    /// <summary>
    /// Compares DataRows by the values of the named columns (for Distinct over a query result).
    /// </summary>
    public class DataRowComparer : IEqualityComparer<DataRow>
    {
        private readonly string[] m_columns;

        public DataRowComparer(string column_)
        {
            m_columns = new[] { column_ };
        }

        public DataRowComparer(string[] columns_)
        {
            m_columns = columns_;
        }

        public bool Equals(DataRow x, DataRow y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            foreach (string col in m_columns)
            {
                // object.Equals compares boxed values by type as well, so an int 5 and a long 5
                // differ. Two DBNull.Value cells count as equal.
                if (!object.Equals(x[col], y[col]))
                    return false;
            }
            return true;
        }

        public int GetHashCode(DataRow row_)
        {
            int hash = 17;
            foreach (string col in m_columns)
            {
                object value = row_[col];
                // Example for columns holding ints 1 and 2: (17*31+1)*31+2 = 16370.
                hash = hash * 31 + (value == null ? 0 : value.GetHashCode());
            }
            return hash;
        }
    }
}
