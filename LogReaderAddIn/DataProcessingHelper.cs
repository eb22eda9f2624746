/*
 * Moves tabular data between Excel worksheets, DataTables and CSV text, and keeps the add-in's
 * configuration inside the active workbook. FillWorksheetWithData writes a DataTable as a named
 * Excel table, while FillDataTableWithData reads a sheet's used range back into an all-string
 * DataTable whose headers come from its first row. The configuration is serialized by
 * LogReaderConfiguration and stored as the text of a custom XML part. That part's namespace is
 * built from WORKBOOK_CONFIGURATION. SaveConfigurationToWorkBook writes it, and
 * ReadConfigurationFromWorkbook reads it back through ReadDocumentProperty.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using Office = Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using MidaDor;
using System.Xml.Linq;
using System.Text;


namespace LogReaderAddIn
{
    public class DataProcessingHelper
    {
        /// <summary>
        /// Appended to "urn:custom-storage:" to form the namespace that identifies the
        /// configuration part.
        /// </summary>
        public const string WORKBOOK_CONFIGURATION = "LogReaderAddinConfiguration";

        public static void FillWorksheetWithData(DataTable dt, Worksheet oSheet, string tableName)
        {
            int row = 1;
            // One extra row at index 0 holds the column headers, so data row i lands at index i +
            // 1.
            object[,] data = new object[dt.Rows.Count + 1, dt.Columns.Count];

            for (int i = 0; i < dt.Columns.Count; i++)
            {
                data[0, i] = dt.Columns[i].ColumnName;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow currentRow = dt.Rows[i];
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    data[i + 1, j] = currentRow[j];
                }
            }
            Range c1 = (Range)oSheet.Cells[row, 1];
            // The range starts at A1 and spans the header row plus every data row, so 3 rows by 2
            // columns give A1:B4.
            Range c2 = (Range)oSheet.Cells[row + dt.Rows.Count, dt.Columns.Count];
            Range range = oSheet.get_Range(c1, c2);
            // The whole array is written in one assignment rather than cell by cell.
            range.Value = data;
            // xlYes makes Excel treat the first row of the range as the table's headers.
            ListObject listObject = oSheet.ListObjects.Add(XlListObjectSourceType.xlSrcRange, range, Type.Missing, XlYesNoGuess.xlYes, Type.Missing);
            listObject.Name = tableName;
        }

        #region Table 2 DataTable
        public static DataTable FillDataTableWithData(Worksheet oSheet)
        {
            // Counts come from UsedRange, and the row and column indexes below are relative to it
            // rather than to cell A1.
            int nColumnCount = oSheet.UsedRange.Columns.Count;
            int nRowCount = oSheet.UsedRange.Rows.Count;

            DataTable dt = new DataTable(oSheet.Name);

            if (nColumnCount > 0)
            {
                var headerRow = (Range)oSheet.UsedRange.Rows[1, Type.Missing];
                // Sized one larger so it can be indexed 1-based like Excel columns. A slot stays
                // null when its header is blank, and that column is then skipped when rows are
                // read.
                string[] tableColumnNames = new string[nColumnCount + 1];

                // Create the DataTable headers
                for (int col = 1; col <= nColumnCount; col++)
                {
                    // Text is the cell's displayed text, so every value enters the DataTable as a
                    // formatted string.
                    string columnName = headerRow.Columns[col].Text.ToString();
                    
                    if ( !string.IsNullOrEmpty(columnName) )
                    {
                        if ( dt.Columns.Contains(columnName) )
                        {
                            // A repeated header gets the first free numeric suffix. Three "Price"
                            // headers become "Price", "Price1" and "Price2".
                            int i = 1;
                            string tempName;
                            do
                            {
                                tempName = columnName + i.ToString();
                                i++;
                            }
                            while ( dt.Columns.Contains(tempName) );

                            dt.Columns.Add(tempName, typeof(string));
                            tableColumnNames[col] = tempName;
                        }
                        else
                        {
                            dt.Columns.Add(columnName, typeof(string));
                            tableColumnNames[col] = columnName;
                        }
                    }
                }

                // Create Rows
                for (int row = 2; row <= nRowCount; row++)
                {
                    DataRow drow = dt.NewRow();

                    for (int col = 1; col <= nColumnCount; col++)
                    {
                        string columnName = tableColumnNames[col];
                        Range r = (Range)oSheet.UsedRange[row, col];
                        if ( !string.IsNullOrEmpty(columnName) )
                        {
                            drow[columnName] = r.Text.ToString();
                        }
                    }

                    // A row is added even when all its cells are blank.
                    dt.Rows.Add(drow);
                }
            }

            return dt;
        }

        #endregion

        public static DataTable ConvertCSVStreamToDataTable(Stream stream, string columnNameModificationPrefix, out string outputMsg)
        {
            // The stream is wrapped in a StreamReader and handed to CsvHelper; the prefix and the
            // output message pass straight through.
            return new MidaDor.CsvHelper(CSVProcessingType.ExternalLibraryProcessing).CSVtoDataTableWithCSVLib(new StreamReader(stream), columnNameModificationPrefix, out outputMsg);
        }

        /// <summary>
        /// Produces a header line of column names followed by one line per row, with every value
        /// passed through EscapeCSVValue.
        /// </summary>
        public static string ConvertDataTableToCSVString(DataTable dt)
        {
           var result = new StringBuilder();

            var columnNames = dt.Columns.Cast<DataColumn>().Select(column => EscapeCSVValue(column.ColumnName));
            result.AppendLine(string.Join(",", columnNames));

            foreach (DataRow row in dt.Rows)
            {
                // A value of He said "hi", ok is written as "He said ""hi"", ok".
                var instanceFields = row.ItemArray.Select(field => EscapeCSVValue(field.ToString()));
                result.AppendLine(string.Join(",", instanceFields));
            }

            return result.ToString();
        }

        // a value holding a comma, a quote or a line break goes in quotes, its quotes doubled
        private static string EscapeCSVValue(string value)
        {
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return value;

            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        public static Microsoft.Office.Interop.Excel.Worksheet GetWorksheetByName(string name)
        {
            // Names are compared with ==, so the match is exact and case-sensitive. The first
            // match is returned, or null if none matches.
            foreach (Microsoft.Office.Interop.Excel.Worksheet ws in Globals.ThisAddIn.Application.ActiveWorkbook.Worksheets)
            {
                if (ws.Name == name)
                {
                    return ws;
                }
            }

            return null;
        }

        // Configuration handling
        public static LogReaderConfiguration ReadConfigurationFromWorkbook()
        {
            string serialized = ReadDocumentProperty(Globals.ThisAddIn.Application.ActiveWorkbook, DataProcessingHelper.WORKBOOK_CONFIGURATION);

            // Both a missing part and an empty stored string give null rather than a default
            // configuration.
            if (string.IsNullOrEmpty(serialized))
            {
                return null;
            }

            return LogReaderConfiguration.DeserializeFromString(serialized);
        }

        /// <summary>
        /// Keeps at most one configuration part per workbook by deleting the existing one before
        /// adding the new one. Finding two or more throws before anything is changed.
        /// </summary>
        public static void SaveConfigurationToWorkBook(LogReaderConfiguration configuration)
        {
            // save the configuration to a custom document part
            Workbook doc = Globals.ThisAddIn.Application.ActiveWorkbook;

            string id = "urn:custom-storage:" + DataProcessingHelper.WORKBOOK_CONFIGURATION;
            Office.CustomXMLParts parts = doc.CustomXMLParts.SelectByNamespace(id);

            if (parts.Count != 0)
            {
                if (parts.Count == 1) // just one, get rid of it
                {
                    // Office collections are 1-based, so [1] is the only part.
                    parts[1].Delete();
                }
                else // more that one, something is wrong
                {
                    throw new ApplicationException("Duplicate part in workbook.");
                }
            }

            // store the new stuff
            string serializedConfiguration = LogReaderConfiguration.SerializeToString(configuration);            
            // The serialized XML is stored as escaped text content of a custom-storage root
            // element, which is why ReadDocumentProperty recovers it with element.Value.
            doc.CustomXMLParts.Add(new XDocument(new XElement(XName.Get("custom-storage", id), serializedConfiguration)).ToString());
        }

        // Custom XML parts (we're using them as configuration storage)
        private static string ReadDocumentProperty(Workbook workbook, string name)
        {
            // The part is always looked up in the application's active workbook.
            Workbook doc = Globals.ThisAddIn.Application.ActiveWorkbook;

            string id = "urn:custom-storage:" + name;
            Office.CustomXMLParts parts = doc.CustomXMLParts.SelectByNamespace(id);
            // No part gives null, exactly one gives its root element's text, and more than one
            // throws.
            switch (parts.Count)
            {
                case 0:
                    return null;

                case 1:
                    {
                        // return the stored info
                        var element = XDocument.Parse(parts[1].XML).Root;
                        return element.Value;
                    }
                default:
                    throw new ApplicationException("Duplicate part in workbook.");
            }


        }
    }
}
