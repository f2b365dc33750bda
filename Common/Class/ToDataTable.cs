/*
 * Flattens a sequence into a DataTable by reflection, one column per readable non-indexer property
 * of T and one row per item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Common.Class
{
    public static class ToDataTable
    {
        /// <summary>One column per public property of T (named like it, Nullable unwrapped), one row per item.</summary>
        public static DataTable LINQToDataTable1<T>(IEnumerable<T> list)
        {
            var table = new DataTable(typeof(T).Name);
            var props = typeof(T).GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToArray();
            foreach (var p in props)
                table.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
            if (list != null)
                foreach (var item in list)
                    table.Rows.Add(props.Select(p => p.GetValue(item) ?? DBNull.Value).ToArray());
            return table;
        }
    }
}
