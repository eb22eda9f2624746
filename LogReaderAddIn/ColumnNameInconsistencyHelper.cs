/*
 * Resolves a logical column, named by an enum value, to whichever of its known header spellings a
 * DataTable actually contains, so callers can work with tables whose headers are spelled
 * differently.
 */
using System.Data;
using System.Collections.Generic;
using System.Linq;

namespace LogReaderAddIn
{
    public class ColumnNameInconsistencyHelper
    {
        public enum ColumnNamesIdentifiers
        {
            InputModel,
            Quantity
        }

        /// <summary>
        /// Alternative header spellings for each identifier, tried in list order; both enum members
        /// have an entry.
        /// </summary>
        private static Dictionary<ColumnNamesIdentifiers, List<string>> columnNamesMap = new Dictionary<ColumnNamesIdentifiers, List<string>>
            {
                   {ColumnNamesIdentifiers.InputModel, new List<string>(new string[] {"Input Model", "InputModel"}) },
                   {ColumnNamesIdentifiers.Quantity, new List<string>(new string[] {"Quantity"}) }
              };

        public static DataColumn GetColumnFromTable(DataTable sourceTable, ColumnNamesIdentifiers columnName)
        {
            // The first spelling present wins, and if none is present the method returns null.
            foreach (string name in columnNamesMap[columnName])
            {
                if (sourceTable.Columns.Contains(name))
                {
                    return sourceTable.Columns[name];
                }
            }

            return null;
        }
    }
}
