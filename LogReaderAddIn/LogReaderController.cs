/*
 * Loads a position log from disk into a DataTable and reshapes it into the main table for the
 * add-in. ImportRawLog (CSV or XML) or ImportEnrichedLog (CSV) must run first: each stores the
 * parsed table in EnrichedLogTable, records the path in LoadedLogFilePath and copies the column
 * names into Configuration. BuildLogDataMainTable then works on a copy of that table. It
 * duplicates configured columns under fixed names, applies the RML4 or RML3 layout, drops every
 * column not on its list, numbers the rows and appends derived status, market-value, exposure and
 * long/short columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Globalization;
using System.Diagnostics;

namespace LogReaderAddIn
{
    public class LogReaderController
    {
        /// <summary>
        /// Holds the table parsed by the last successful import; BuildLogDataMainTable reads a
        /// copy, so this table stays unchanged and can be rebuilt any number of times.
        /// </summary>
        public DataTable EnrichedLogTable { get; set; }

        public LogReaderConfiguration Configuration { get; set; }

        /// <summary>
        /// Assigned only after parsing returns, so it keeps the previous path if an import throws.
        /// </summary>
        public string LoadedLogFilePath { get; private set; }

        public LogReaderController(LogReaderConfiguration configuration)
        {
            Configuration = configuration;
        }

        public LogReaderController()
        {
            Configuration = new LogReaderConfiguration();
        }

        /// <summary>
        /// Imports log file from filesystem, builds raw datatable
        /// </summary>
        internal string ImportRawLog()
        {
            // Stays null unless the parsing helper reports a problem through its out parameter.
            string errorMessage = null;
            // The IssuesMap setting is turned into a UTF-8 stream and handed to both parsers; the
            // using block keeps it open for the whole switch.
            using (MemoryStream issueStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Properties.Settings.Default["IssuesMap"].ToString())))
            {
                string ext = System.IO.Path.GetExtension(Configuration.RawLogFilePath);
                // The extension is compared in lower case, so ".CSV" and ".Xml" are accepted too.
                switch (ext.ToLowerInvariant())
                {
                    case ".csv":
                        MidaDor.Rml3Helper rml3Helper = new MidaDor.Rml3Helper(MidaDor.CSVProcessingType.ExternalLibraryProcessing);
                        EnrichedLogTable = rml3Helper.processPositionLogToDataTable(Configuration.RawLogFilePath, out errorMessage, issueStream);
                        break;
                    case ".xml":
                        MidaDor.Rml4Helper rml4Helper = new MidaDor.Rml4Helper();
                        using (Stream fileStream = new FileStream(Configuration.RawLogFilePath, FileMode.Open, FileAccess.Read))
                        {
                            // The XML path is two-stage: the helper first produces CSV text, which
                            // is re-encoded as UTF-8 and parsed by the same CSV reader that
                            // ImportEnrichedLog uses.
                            string csvString = rml4Helper.ProcessPositionLog(fileStream, issueStream);
                            using (MemoryStream csvStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(csvString)))
                            {
                                EnrichedLogTable = DataProcessingHelper.ConvertCSVStreamToDataTable(csvStream, System.IO.Path.GetFileName(Configuration.RawLogFilePath), out errorMessage);
                            }
                        }
                        break;
                    default:
                        throw new ArgumentException("The raw log must be a .csv or an .xml file: " + Configuration.RawLogFilePath);
                }
            }


            LoadedLogFilePath = Configuration.RawLogFilePath;
            // Later configuration steps read these names, so they are refreshed on every import.
            Configuration.EnrichedLogColumnNames = EnrichedLogTable.Columns.Cast<DataColumn>().Select(o => o.ColumnName).ToList();
            return errorMessage;
        }

        internal DataTable BuildLogDataMainTable()
        {
            //Initial checks
            if (!CheckInitialParams())
                return null;

            if (EnrichedLogTable == null)
                return null;

            // Copy keeps EnrichedLogTable intact, because the steps below add, rename and remove
            // columns.
            DataTable resultTable = EnrichedLogTable.Copy();

            //Добавление дополнительных колонок
            List<string> initialColumnList = new List<string>()
            {
                "Process Date",
                "Status Level",
                "Issue Message",
                "Position ID",
                "Position Name",
                "Client Market Value",
                "Client Market Value Currency",
                "RiskServer Market Value Local",
                "RiskServer Market Value Base",
                "Input Price",
                "Input Model",
                "Output Model",
                "Quantity",
                "Proxy Message",
                "RMG_SecurityDescription",
                "clientPortfolioID",
                "SOLRETOR_Exposure",
                "SOLRETOR_MappingRule",
                "SOLRETOR_Status",
                "SOLRETOR_IssueID",
                "SOLRETOR_Issue",
                "SOLRETOR_ConfLevel_RMTranslate",
                "SOLRETOR_IssueDetail1"
            };

            List<string> demandedColumns = new List<string>()
            {
                "Drilldown1",
                "Drilldown2",
                "InstType",
                "PositionName"
            };
            // Union of the fixed columns, the columns created just below and the user-configured
            // fields; GetRML3LogData and GetRML4LogData remove every column whose name is not in
            // this list.
            List<string> requiredColumnList = new List<string>();

            requiredColumnList.AddRange(initialColumnList);
            requiredColumnList.AddRange(demandedColumns);
            requiredColumnList.AddRange(Configuration.UserFields);

            //Ensure all necessary columns present
            CopyColumns(resultTable, resultTable.Columns[Configuration.DrillDown1], "Drilldown1");
            // Each configured field name must name an existing column, otherwise Columns[...]
            // yields null and CopyColumns fails; copying under a fixed name keeps the data even
            // when the source column is later dropped.
            CopyColumns(resultTable, resultTable.Columns[Configuration.DrillDown2], "Drilldown2");
            CopyColumns(resultTable, resultTable.Columns[Configuration.InstrumentTypeFieldName], "InstType");
            CopyColumns(resultTable, resultTable.Columns[Configuration.PositionNameFieldName], "PositionName");

            // A HoldingName column selects the layout that renames source columns; without it the
            // columns are assumed to carry the final names already.
            if (resultTable.Columns.Contains("HoldingName"))
                GetRML4LogData(resultTable, requiredColumnList);
            else
                GetRML3LogData(resultTable, requiredColumnList);


            //Requirement from UX-1218, step 2
            resultTable.Columns.Add(new DataColumn("Count", typeof(int)));
            // Every row gets the constant 1.
            foreach (DataRow row in resultTable.Rows)
                row["Count"] = 1;

            //Требование из UX-1112 
            resultTable.Columns.Add(new DataColumn("Test Result Value", typeof(int)));
            // The comparison is exact and case-sensitive, so it must run before SOLRETOR_Status is
            // title-cased below, which would turn "SUCCESS" into "Success" and give 0 for every
            // row.
            foreach (DataRow row in resultTable.Rows)
                row["Test Result Value"] = row["SOLRETOR_Status"].ToString() == "SUCCESS" ? 1 : 0;


            //Требования из UX-1238
            ReplaceNullValues(resultTable, 0, "Client Market Value");
            // Empty cells become 0 first, because AddDiffColumnValues casts each cell to double
            // and a null cell would fail that cast.
            ReplaceNullValues(resultTable, 0, "RiskServer Market Value Local");
            ReplaceNullValues(resultTable, 0, "RiskServer Market Value Base");

            // "n/a" in any case, with or without surrounding quotes, also becomes 0, since the
            // converter below cannot parse it.
            ReplaceNAValues(resultTable, 0, "Client Market Value");
            ReplaceNAValues(resultTable, 0, "RiskServer Market Value Local");
            ReplaceNAValues(resultTable, 0, "RiskServer Market Value Base");

            ChangeColumnDataTypeToDouble(resultTable, "Client Market Value");
            ChangeColumnDataTypeToDouble(resultTable, "RiskServer Market Value Local");
            ChangeColumnDataTypeToDouble(resultTable, "RiskServer Market Value Base");

            // Example: local 90 and client 100 give MV Diff Local -10 and Abs MV Diff Local 10.
            AddDiffColumnValues(resultTable, "MV Diff Local", "RiskServer Market Value Local", "Client Market Value", false);
            AddDiffColumnValues(resultTable, "Abs MV Diff Local", "RiskServer Market Value Local", "Client Market Value", true);

            //Изменения в UX-1528
            //Привести значение SOLRETOR_Exposure к числу, добавить колонку Abs SOLRETOR_Exposure
            ChangeColumnDataTypeToDouble(resultTable, "SOLRETOR_Exposure");
            resultTable.Columns.Add(new DataColumn("Abs SOLRETOR_Exposure", typeof(double)));
            foreach (DataRow row in resultTable.Rows)
            {
                double value;
                // Empty cells are left null by the conversion above, so TryParse fails and the
                // absolute value stays null for those rows.
                if (double.TryParse(row["SOLRETOR_Exposure"].ToString(), out value))
                    row["Abs SOLRETOR_Exposure"] = Math.Abs(value);
            }

            //Провести верстку столбца SOLRETOR_Status
            foreach (DataRow row in resultTable.Rows)
                row["SOLRETOR_Status"] = ToTitleCase(row["SOLRETOR_Status"].ToString());


            ChangeColumnDataTypeToDouble(resultTable, "Quantity");
            resultTable.Columns.Add(new DataColumn("LongShort", typeof(string)));
            foreach (DataRow row in resultTable.Rows)
            {
                double value;
                // A quantity of 0 counts as Short; rows whose quantity is empty get no LongShort
                // value.
                if (double.TryParse(row["Quantity"].ToString(), out value))
                    row["LongShort"] = value > 0 ? "Long" : "Short";
            }
            

            return resultTable;
        }

        public string ToTitleCase(string str)
        {
            // Uses the current culture's casing rules.
            TextInfo textInfo = CultureInfo.CurrentCulture.TextInfo;
            // Lowercasing first matters because TextInfo.ToTitleCase leaves all-uppercase words as
            // they are; "SUCCESS" becomes "Success".
            return textInfo.ToTitleCase(str.ToLower());
        }



        /// <summary>
        /// A column's DataType cannot be changed once it holds data, so the values are converted
        /// into a new double column that then takes over the old column's position and name.
        /// </summary>
        private void ChangeColumnDataTypeToDouble(DataTable resultTable, string columnName)
        {
            int currentOrdinal = resultTable.Columns[columnName].Ordinal;
            // Only needs to differ from every existing column name while both columns exist.
            string tempName = columnName + DateTime.Now.ToShortDateString();
            DataColumn tempColumn = resultTable.Columns.Add(tempName, typeof(double));

            foreach (DataRow row in resultTable.Rows)
            {
                var cellValue = row[columnName];
                // Cells already holding a double are copied as is; empty text and DBNull leave the
                // new cell null, and any other text must parse or the conversion throws.
                if (!(cellValue is double))
                {
                    string cellText = cellValue.ToString();
                    if (!string.IsNullOrEmpty(cellText))
                    {
                        double value = Convert<double>(cellText);
                        row[tempName] = value;
                    }
                }
                else
                    row[tempName] = cellValue;
            }

            resultTable.Columns.Remove(columnName);
            // After the original is removed, its old ordinal is free again, so the column order
            // seen by the user is preserved.
            tempColumn.SetOrdinal(currentOrdinal);
            tempColumn.ColumnName = columnName;
        }
        

        /// <summary>
        /// Parses with the invariant culture after removing every double quote, so "\"1234.5\""
        /// yields 1234.5 whatever the user's locale.
        /// </summary>
        public static T Convert<T>(string input)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter != null)
            {
                //Cast ConvertFromInvariantString(string text) : object to (T)
                return (T)converter.ConvertFromInvariantString(input.Replace("\"", ""));
            }
            return default(T);
        }

        private void AddDiffColumnValues(DataTable resultTable, string columnNameToAdd, string columnNameFirst, string columnNameSecond, bool useAbs)
        {
            // The difference is first - second, computed in double; both source columns must
            // already hold doubles in every row.
            resultTable.Columns.Add(columnNameToAdd, typeof(float));
            foreach (DataRow row in resultTable.Rows)
            {
                double difference = (double)row[columnNameFirst] - (double)row[columnNameSecond];
                
                if (useAbs)
                    difference = Math.Abs(difference);

                row[columnNameToAdd] = difference;
            }
        }

        private void ReplaceNullValues(DataTable resultTable, int newValue, string columnName)
        {
            foreach (DataRow row in resultTable.Rows)
            {
                // DBNull.ToString() returns an empty string, so this matches both null cells and
                // empty text.
                if (string.IsNullOrEmpty(row[columnName].ToString()))
                    row[columnName] = newValue;
            }
        }

        private void ReplaceNAValues(DataTable resultTable, int newValue, string columnName)
        {
            foreach (DataRow row in resultTable.Rows)
            {
                // The text is lowercased, so "N/A" and "\"N/A\"" match too.
                var value = row[columnName].ToString().ToLower();
                if (value == "\"n/a\"" || value == "n/a")
                    row[columnName] = newValue;
            }
        }

        /// <summary>
        /// For a table already using the final column names, SOLRETOR_MappingRule and
        /// SOLRETOR_Exposure are filled from the input-model and quantity columns when absent, and
        /// a missing source column throws.
        /// </summary>
        private void GetRML3LogData(DataTable sourceTable, List<string> columnList)
        {
            if (!sourceTable.Columns.Contains("SOLRETOR_MappingRule"))
            {
                var inputModelColumn = ColumnNameInconsistencyHelper.GetColumnFromTable(sourceTable, ColumnNameInconsistencyHelper.ColumnNamesIdentifiers.InputModel);
                if (inputModelColumn == null)
                    throw new Exception("Input Model column is absent!");

                CopyColumns(sourceTable, inputModelColumn, "SOLRETOR_MappingRule");
            }

            if (!sourceTable.Columns.Contains("SOLRETOR_Exposure"))
            {
                var quantityColumn = ColumnNameInconsistencyHelper.GetColumnFromTable(sourceTable, ColumnNameInconsistencyHelper.ColumnNamesIdentifiers.Quantity);
                if (quantityColumn == null)
                    throw new Exception("Quantity column is absent!");

                CopyColumns(sourceTable, quantityColumn, "SOLRETOR_Exposure");
            }
                

            // The names are copied into a list before any removal, since the column collection
            // cannot change while it is being enumerated.
            sourceTable.Columns.Cast<DataColumn>().Select(o => o.ColumnName).ToList().Except(columnList).ToList().ForEach(o =>
            {
                sourceTable.Columns.Remove(o);
            });

            //Добавляем колонку ключей строк для связи с основной таблицей
            sourceTable.Columns.Add(new DataColumn(@"PositionKey"));
            int rowCounter = 1;
            foreach (DataRow row in sourceTable.Rows)
            {
                row["PositionKey"] = rowCounter;
                rowCounter++;
            }
        }

        /// <summary>
        /// Same as GetRML3LogData, but first renames the source columns to the names in the
        /// required list, so they survive the drop step.
        /// </summary>
        private void GetRML4LogData(DataTable sourceTable, List<string> columnList)
        {
            if (!sourceTable.Columns.Contains("SOLRETOR_MappingRule"))
            {
                var inputModelColumn = ColumnNameInconsistencyHelper.GetColumnFromTable(sourceTable, ColumnNameInconsistencyHelper.ColumnNamesIdentifiers.InputModel);
                if (inputModelColumn == null)
                    throw new Exception("Input Model column is absent!");

                CopyColumns(sourceTable, inputModelColumn, "SOLRETOR_MappingRule");
            }

            if (!sourceTable.Columns.Contains("SOLRETOR_Exposure"))
            {
                var quantityColumn = ColumnNameInconsistencyHelper.GetColumnFromTable(sourceTable, ColumnNameInconsistencyHelper.ColumnNamesIdentifiers.Quantity);
                if (quantityColumn == null)
                    throw new Exception("Quantity column is absent!");

                CopyColumns(sourceTable, quantityColumn, "SOLRETOR_Exposure");
            }


            //Rename columns
            sourceTable.Columns["DateKey"].ColumnName = "Process Date";
            sourceTable.Columns["HoldingGroupName"].ColumnName = "clientPortfolioID";
            sourceTable.Columns["PresentValue"].ColumnName = "RiskServer Market Value Base";
            sourceTable.Columns["PresentValueLocal"].ColumnName = "RiskServer Market Value Local";
            sourceTable.Columns["clientMarketValue"].ColumnName = "Client Market Value";
            sourceTable.Columns["clientMarketValueCCY"].ColumnName = "Client Market Value Currency";
            sourceTable.Columns["InputPrice"].ColumnName = "Input Price";
            sourceTable.Columns["InputModel"].ColumnName = "Input Model";
            sourceTable.Columns["OutputModel"].ColumnName = "Output Model";
            // HoldingName feeds both Position ID and Position Name; it is then dropped itself
            // because it is not in the required list.
            CopyColumns(sourceTable, sourceTable.Columns["HoldingName"], "Position ID");
            CopyColumns(sourceTable, sourceTable.Columns["HoldingName"], "Position Name");


            //Drop unnecessary columns
            sourceTable.Columns.Cast<DataColumn>().Select(o => o.ColumnName).ToList().Except(columnList).ToList().ForEach(o =>
            {
                sourceTable.Columns.Remove(o);
            });

            //Добавляем колонку ключей строк для связи с основной таблицей
            sourceTable.Columns.Add(new DataColumn(@"PositionKey"));
            int rowCounter = 1;
            foreach (DataRow row in sourceTable.Rows)
            {
                row["PositionKey"] = rowCounter;
                rowCounter++;
            }
        }

        /// <summary>
        /// Adds a new column which is data copy of originalColumn, then fills the added column with data
        /// Adds to dt an existing column copy
        /// </summary>
        private void CopyColumns(DataTable dt, DataColumn originalColumn, string nameOfNewColumn)
        {
            // Adding a name that already exists in the table throws, so each target name may be
            // created only once per table.
            dt.Columns.Add(nameOfNewColumn, originalColumn.DataType);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                dt.Rows[i][nameOfNewColumn] = dt.Rows[i][originalColumn.ColumnName];
            }
        }

        /// <summary>
        /// Various addin launch params check
        /// </summary>
        private bool CheckInitialParams()
        {
            return true;
        }

        internal string ImportEnrichedLog()
        {
            // Only .csv is accepted, compared case-insensitively; anything else throws before the
            // file is opened.
            if (!string.Equals(System.IO.Path.GetExtension(Configuration.EnrichedLogFilePath), ".csv", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException();

            string errorMessage = null;
            using (Stream csvStream = new FileStream(Configuration.EnrichedLogFilePath, FileMode.Open, FileAccess.Read))
            {
                // The file name is passed to the parser alongside the stream.
                EnrichedLogTable = DataProcessingHelper.ConvertCSVStreamToDataTable(csvStream, System.IO.Path.GetFileName(Configuration.EnrichedLogFilePath), out errorMessage);
                
                LoadedLogFilePath = Configuration.EnrichedLogFilePath;
                Configuration.EnrichedLogColumnNames = EnrichedLogTable.Columns.Cast<DataColumn>().Select(o => o.ColumnName).ToList();
            }
            return errorMessage;
        }
    }
}
