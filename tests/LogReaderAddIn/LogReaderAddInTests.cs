/*
 * Checks the add-in's jobs in two ways. Some tests make a new workbook active through
 * ExcelTestHost, press ribbon buttons and read the resulting sheets by header text; others drive
 * LogReaderController on a configuration built in code. Log files come from Data/LogReaderAddIn
 * beside the test binaries, and a file a test renames or edits is copied first. The IssuesMap
 * setting is process-wide and persisted, so a test that changes it keeps the old value and puts it
 * back in finally, saving it again where a press may have saved it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using LogReaderAddIn;
using Microsoft.Office.Interop.Excel;
using Xunit;
using static SmallParsingPluginsSuite.Tests.LogReaderAddIn.ExcelTestHost;

namespace SmallParsingPluginsSuite.Tests.LogReaderAddIn
{
    /// <summary>
    /// Jobs A1-A4 of the Excel add-in, through its ribbon on the Excel stand-in, and the rules they rest on
    /// </summary>
    public class LogReaderAddInTests
    {
        /// <summary>
        /// One IssuesMap setting in CSV form: this header, and a row whose four fields line up with
        /// its four columns.
        /// </summary>
        private const string ISSUES_MAP_HEADER = "IssueMap,Issue,Description,ConfLevel";
        private const string PROXY_ISSUE = "Proxy to cash,ISS01,Priced by proxy,Medium";

        /// <summary>
        /// Settings for the RM3 sample log; a test that needs another path changes the returned
        /// object, which is new on each call.
        /// </summary>
        private static LogReaderConfiguration Rm3Configuration()
        {
            LogReaderConfiguration configuration = new LogReaderConfiguration();
            configuration.RawLogFilePath = DataFile("rm3_process_log.csv");
            configuration.DrillDown1 = "clientPortfolioID";
            configuration.DrillDown2 = "Fund";
            configuration.InstrumentTypeFieldName = "Security Type";
            configuration.PositionNameFieldName = "Position Name";
            configuration.UserFields.Add("Fund");
            return configuration;
        }

        /// <summary>
        /// A copy of the RM3 process log under another name, in a new temp folder
        /// </summary>
        private static string CopyOfRm3Log(string name)
        {
            // A fresh Guid folder keeps the chosen file name free, since File.Copy without
            // overwrite throws when the target exists.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(DataFile("rm3_process_log.csv"), path);
            return path;
        }

        [Fact]
        public void ImportLogFile_FillsANewSheetWithTheMainTableOfTheRm3ProcessLog()
        {
            // The add-in works on the active workbook, which is the one added last, so the
            // configuration is saved into this new workbook before the press.
            NewWorkbook();
            DataProcessingHelper.SaveConfigurationToWorkBook(Rm3Configuration());

            Press("Import Log File");

            Worksheet sheet = DataProcessingHelper.GetWorksheetByName("rm3_process_log.csv");
            // Four used rows are the header and three log rows, so row 3 in these checks is the
            // second data row.
            Assert.Equal(4, sheet.UsedRange.Rows.Count);
            Assert.Equal("P2", Cell(sheet, 3, "Position ID"));
            Assert.Equal("Income", Cell(sheet, 3, "Drilldown2"));
            Assert.Equal("Warn", Cell(sheet, 3, "SOLRETOR_Status"));
            Assert.Equal("Short", Cell(sheet, 3, "LongShort"));
            Assert.Equal("500", Cell(sheet, 3, "Abs MV Diff Local"));
            Assert.Contains("Security Type", DataProcessingHelper.ReadConfigurationFromWorkbook().EnrichedLogColumnNames);
        }

        [Fact]
        public void ImportLogFile_TwiceOfALongName_GivesTwoSheetsOfFreeNamesCutTo31Characters()
        {
            LogReaderConfiguration configuration = Rm3Configuration();
            configuration.RawLogFilePath = CopyOfRm3Log("rm3_process_log_of_the_whole_month.csv");
            Workbook workbook = NewWorkbook();
            DataProcessingHelper.SaveConfigurationToWorkBook(configuration);

            // The file name has 38 characters. The first sheet takes the first 31,
            // rm3_process_log_of_the_whole_mo; the second needs the suffix " (2)", so the name is
            // cut to 27 characters before it and the whole stays at 31. Sheet1, made with the
            // workbook, stays first.
            Press("Import Log File");
            Press("Import Log File");

            Assert.Equal(new[] { "Sheet1", "rm3_process_log_of_the_whole_mo", "rm3_process_log_of_the_whol (2)" }, workbook.Worksheets.Select(s => s.Name));
        }

        [Fact]
        public void ImportRawLog_TakesTheExtensionInAnyCaseAndRefusesAnyOther()
        {
            LogReaderConfiguration configuration = Rm3Configuration();
            configuration.RawLogFilePath = CopyOfRm3Log("RM3.CSV");
            LogReaderController controller = new LogReaderController(configuration);

            // An upper-case .CSV extension is accepted and the three log rows are read.
            controller.ImportRawLog();

            Assert.Equal(3, controller.EnrichedLogTable.Rows.Count);
            configuration.RawLogFilePath = CopyOfRm3Log("rm3.txt");
            // Assert.Throws wants exactly ArgumentException, not a derived type.
            Assert.Throws<ArgumentException>(() => controller.ImportRawLog());
        }

        [Fact]
        public void BuildLogDataMainTable_ReadsDotDecimalsUnderACommaCulture()
        {
            LogReaderConfiguration configuration = Rm3Configuration();
            configuration.RawLogFilePath = CopyOfRm3Log("rm3.csv");
            File.WriteAllText(configuration.RawLogFilePath, File.ReadAllText(configuration.RawLogFilePath).Replace(",500,", ",500.5,"));
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // Under de-DE the dot is the group separator, so a culture-dependent parse would
                // read 500.5 as 5005; the test requires the dot to be read as a decimal point
                // whatever the current culture.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                LogReaderController controller = new LogReaderController(configuration);
                controller.ImportRawLog();

                Assert.Equal(500.5, controller.BuildLogDataMainTable().Rows[1]["Client Market Value"]);
            }
            finally
            {
                // CurrentCulture belongs to the thread, which the runner may reuse for other
                // tests, so it is put back even when the assertion fails.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ConfigurationForm_GivesBackTheConfigurationItIsFilledFrom()
        {
            LogReaderConfiguration configuration = Rm3Configuration();
            configuration.EnrichedLogFilePath = "enriched.csv";
            configuration.EnrichedLogColumnNames = new List<string> { "clientPortfolioID", "Fund", "Security Type", "Position Name" };

            LogReaderConfiguration edited;
            // The form is built but never shown, so no dialog waits for input.
            using (ConfigurationForm form = new ConfigurationForm(configuration))
            {
                edited = form.Configuration;
            }

            // Comparing serialized strings checks every serialized field at once, without relying
            // on equality of the configuration type.
            Assert.Equal(LogReaderConfiguration.SerializeToString(configuration), LogReaderConfiguration.SerializeToString(edited));
        }

        [Fact]
        public void OpenIssuesMap_ShowsTheSettingInAnIssuesMapSheetOnce()
        {
            string saved = global::LogReaderAddIn.Properties.Settings.Default.IssuesMap;
            try
            {
                NewWorkbook();
                global::LogReaderAddIn.Properties.Settings.Default.IssuesMap = ISSUES_MAP_HEADER + "\n" + PROXY_ISSUE + "\n";

                // Two used rows after the second press mean it did not append the map a second
                // time.
                Press("Open IssuesMap");
                Press("Open IssuesMap");

                Worksheet sheet = DataProcessingHelper.GetWorksheetByName("IssuesMap");
                Assert.Equal(2, sheet.UsedRange.Rows.Count);
                Assert.Equal("ISS01", Cell(sheet, 2, "Issue"));
                Assert.Equal("Medium", Cell(sheet, 2, "ConfLevel"));
            }
            finally
            {
                global::LogReaderAddIn.Properties.Settings.Default.IssuesMap = saved;
            }
        }

        [Fact]
        public void SaveIssuesMap_StoresTheEditedSheetAsTheSettingThatTheNextImportUses()
        {
            global::LogReaderAddIn.Properties.Settings settings = global::LogReaderAddIn.Properties.Settings.Default;
            string saved = settings.IssuesMap;
            try
            {
                NewWorkbook();
                // Only the header is stored, so the opened sheet holds one row and the issue is
                // typed into row 2, columns A to D.
                settings.IssuesMap = ISSUES_MAP_HEADER;
                Press("Open IssuesMap");
                Worksheet sheet = DataProcessingHelper.GetWorksheetByName("IssuesMap");
                string[] issue = PROXY_ISSUE.Split(',');
                for (int column = 1; column <= issue.Length; column++)
                    sheet.Cells[2, column].Value = issue[column - 1];

                Press("Save IssuesMap");
                // Reload drops the in-memory value and reads the stored one, so the check proves
                // the press saved the setting, not only changed it.
                settings.Reload();

                // Splitting on both line-end characters and dropping empties lets the check hold
                // for CRLF or LF and for a trailing line end.
                Assert.Equal(new[] { ISSUES_MAP_HEADER, PROXY_ISSUE }, settings.IssuesMap.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                LogReaderController controller = new LogReaderController(Rm3Configuration());
                controller.ImportRawLog();
                // A new import uses the saved map: the second log row gets issue ISS01.
                Assert.Equal("ISS01", controller.EnrichedLogTable.Rows[1]["SOLRETOR_IssueID"]);
            }
            finally
            {
                settings.IssuesMap = saved;
                settings.Save();
            }
        }

        [Fact]
        public void SaveIssuesMap_ReadsTheSheetFromItsUsedRangeAndQuotesAValueWithAComma()
        {
            global::LogReaderAddIn.Properties.Settings settings = global::LogReaderAddIn.Properties.Settings.Default;
            string saved = settings.IssuesMap;
            try
            {
                // A sheet named IssuesMap made by hand and filled from B2, so the press has to
                // find the table through the used range rather than from A1.
                Worksheet sheet = NewWorkbook().Worksheets.Add();
                sheet.Name = "IssuesMap";
                string[][] rows = { ISSUES_MAP_HEADER.Split(','), new[] { "Proxy to cash", "ISS01", "Priced by proxy, stale", "Medium" } };
                for (int row = 0; row < rows.Length; row++)
                    for (int column = 0; column < rows[row].Length; column++)
                        sheet.Cells[row + 2, column + 2].Value = rows[row][column];

                Press("Save IssuesMap");

                // The description holds a comma, so it is written as a quoted CSV field and stays
                // one field of four.
                Assert.Equal(new[] { ISSUES_MAP_HEADER, "Proxy to cash,ISS01,\"Priced by proxy, stale\",Medium" },
                    settings.IssuesMap.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
            finally
            {
                settings.IssuesMap = saved;
                settings.Save();
            }
        }

        [Fact]
        public void BuildLogDataMainTable_OfAnRml4TranslationLog_HasOneRowPerHolding()
        {
            LogReaderConfiguration configuration = new LogReaderConfiguration();
            configuration.RawLogFilePath = DataFile("rml4_translation_log.xml");
            configuration.DrillDown1 = "HoldingGroupName";
            configuration.DrillDown2 = "Fund";
            configuration.InstrumentTypeFieldName = "SecurityType";
            configuration.PositionNameFieldName = "HoldingName";
            LogReaderController controller = new LogReaderController(configuration);

            controller.ImportRawLog();
            DataTable table = controller.BuildLogDataMainTable();

            // One row per holding, H1 then H2, so row 1 is H2, the bond.
            Assert.Equal(new[] { "H1", "H2" }, table.Rows.Cast<DataRow>().Select(r => r["Position ID"].ToString()));
            DataRow bond = table.Rows[1];
            Assert.Equal("Bond", bond["SOLRETOR_MappingRule"]);
            // Assert.Equal on boxed values also compares their types, so these lines fix the
            // column types: a double for the base market value and a float for the local MV
            // difference.
            Assert.Equal(480.0, bond["RiskServer Market Value Base"]);
            Assert.Equal(-60f, bond["MV Diff Local"]);
            Assert.Equal("Short", bond["LongShort"]);
        }

        [Fact]
        public void BuildLogDataMainTable_WithoutAnInputModelColumn_Throws()
        {
            LogReaderConfiguration configuration = new LogReaderConfiguration();
            configuration.EnrichedLogFilePath = DataFile("enriched_log_without_input_model.csv");
            configuration.DrillDown1 = configuration.DrillDown2 = "clientPortfolioID";
            configuration.InstrumentTypeFieldName = "Security Type";
            configuration.PositionNameFieldName = "Position Name";
            LogReaderController controller = new LogReaderController(configuration);
            // The enriched CSV is read without error; only building the main table needs the Input
            // Model column.
            controller.ImportEnrichedLog();

            // Assert.Throws wants the exact type, so a plain Exception, not a subclass, has to be
            // thrown.
            Exception ex = Assert.Throws<Exception>(() => controller.BuildLogDataMainTable());

            Assert.Equal("Input Model column is absent!", ex.Message);
        }

        [Fact]
        public void ImportEnrichedLog_RefusesAFileThatIsNotCsv()
        {
            LogReaderConfiguration configuration = new LogReaderConfiguration();
            configuration.EnrichedLogFilePath = DataFile("rml4_translation_log.xml");

            // The RML4 XML sample is refused as an enriched log with exactly ArgumentException.
            Assert.Throws<ArgumentException>(() => new LogReaderController(configuration).ImportEnrichedLog());
        }
    }
}
