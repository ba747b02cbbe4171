/*
 * ABList extends List<T> with a way to turn the list into a DataTable. Value types and strings go
 * into a single "Value" column. Any other type gets one column per public property, and each item
 * fills one row.
 */
using System;
using System.Collections.Generic;

namespace peldaBex
{
    // a very basic derived List<T> class with extra functionality
    public class ABList<T> : List<T>
    {

        public System.Data.DataTable GetDataTable()
        {
            System.Data.DataTable dataTable = new System.Data.DataTable();

            // Value types such as int or DateTime, and strings, have no properties worth spreading
            // into columns, so each item is stored whole.
            if (typeof(T).IsValueType || typeof(T).Equals(typeof(string)))
            {
                System.Data.DataColumn dataColumn = new System.Data.DataColumn("Value");
                dataTable.Columns.Add(dataColumn);

                foreach (T item in this)
                {
                    var row = dataTable.NewRow();
                    row[0] = item;
                    dataTable.Rows.Add(row);
                }
            }
            else
            {
                System.Reflection.PropertyInfo[] properties = typeof(T).GetProperties();
                foreach (System.Reflection.PropertyInfo info in properties)
                {
                    // DataColumn rejects Nullable<T> types, so an int? property becomes an Int32
                    // column that holds DBNull for a missing value.
                    System.Data.DataColumn dataColumn = new System.Data.DataColumn(info.Name, Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType);
                    dataTable.Columns.Add(dataColumn);
                }

                for (int i = 0; i < Count; i++)
                {
                    var row = dataTable.NewRow();
                    // Column j was created from properties[j] in the same order, so the two
                    // indexes line up.
                    for (int j = 0; j < dataTable.Columns.Count; j++)
                    {
                        if (properties[j].GetValue(this[i], null) == null)
                        {
                            row[j] = DBNull.Value;
                        }
                        else
                        {
                            row[j] = properties[j].GetValue(this[i], null);
                        }

                    }
                    dataTable.Rows.Add(row);
                }
            }
            return dataTable;
        }

        public ABList() { }
    }

}
