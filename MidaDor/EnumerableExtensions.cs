using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace MidaDor
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Copies a sequence of any type (e.g. the anonymous results of a join) into a DataTable:
        /// one column per public property of T, of its type (int for int?), and one row per item
        /// </summary>
        public static DataTable CopyToDataTable<T>(this IEnumerable<T> source)
        {
            // The one array orders both the columns and each row's values, so value i always lands
            // in column i.
            PropertyInfo[] properties = typeof(T).GetProperties();
            DataTable table = new DataTable();

            foreach (PropertyInfo property in properties)
                table.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);

            foreach (T item in source)
            {
                object[] values = new object[properties.Length];
                for (int i = 0; i < properties.Length; i++)
                    values[i] = properties[i].GetValue(item, null);
                table.Rows.Add(values);
            }
            return table;
        }
    }
}
