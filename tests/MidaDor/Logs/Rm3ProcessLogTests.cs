/*
 * Runs the RM3 process-log handling three ways. The first writes an enriched CSV using an issue
 * map. The second reads a cleaned copy of the log into a DataTable. The third uses the
 * parameterless entry point, which reads an RML log at a fixed path and writes a pipe-separated
 * CSV beside it.
 */
using System.Data;
using System.IO;
using MidaDor;
using Xunit;

namespace MidaDorTests.Logs
{
    public class Rm3ProcessLogTests : LogsTestBase
    {
        [Fact]
        public void ProcessPositionLogCSV_DropsThePreambleAndMapsIssuesByMessage()
        {
            string log = CopyData("rm3_process.csv", "rm3.csv");
            string csv = Temp("rm3_enriched.csv");
            using (Stream issueMap = File.OpenRead(Data("issuemap.csv")))
            {
                new Rml3Helper(CSVProcessingType.ExternalLibraryProcessing).processPositionLogCSV(log, csv, issueMap);
            }

            // The preamble lines are gone and each status is upper-cased and matched to the issue
            // map by its message. A message containing a comma stays quoted, and a row with no
            // message gets empty issue fields.
            Assert.Equal(new[]
            {
                "Position Name,Status Level,Issue Message,Portfolio,SOLRETOR_Status,SOLRETOR_IssueID,SOLRETOR_Issue,SOLRETOR_ConfLevel_RMTranslate,SOLRETOR_IssueDetail1",
                "Bond A,Error,\"No curve for USD, EUR\",PF1,ERROR,ISS03,Missing curve,Medium,\"No curve for USD, EUR\"",
                "Swap B,warning,Price missing,PF1,WARNING,ISS01,Missing price,High,Price missing",
                "Equity C,Ok,,PF1,OK,,,,"
            }, File.ReadAllLines(csv));
        }

        [Fact]
        public void ProcessPositionLogToDataTable_ReadsTheCleanedCopyOfADottedLogName()
        {
            // The inner dot of this name becomes an underscore in the cleaned copy's name.
            string log = CopyData("rm3_process.csv", "ProcessLog.20200131.csv");
            string outputMsg;
            DataTable table = new Rml3Helper(CSVProcessingType.ExternalLibraryProcessing)
                .processPositionLogToDataTable(log, out outputMsg);

            Assert.Null(outputMsg);
            // The log itself is unchanged; the cleaning goes to the copy, which holds the header
            // and three data rows.
            Assert.Equal(File.ReadAllText(Data("rm3_process.csv")), File.ReadAllText(log));
            Assert.Equal(4, File.ReadAllLines(Temp("ProcessLog_20200131.csv")).Length);
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal("Bond A", table.Rows[0]["Position Name"]);
            Assert.Equal("ERROR", table.Rows[0]["SOLRETOR_Status"]);
            Assert.Equal("No curve for USD, EUR", table.Rows[0]["SOLRETOR_IssueDetail1"]);
            // No issue map is given on this path, so the issue id is empty; ToString also turns a
            // DBNull cell into "".
            Assert.Equal("", table.Rows[0]["SOLRETOR_IssueID"].ToString());
            Assert.Equal("WARNING", table.Rows[1]["SOLRETOR_Status"]);
        }

        [Fact]
        public void ProcessPositionLog_WritesARowPerModelOfEachSecurity()
        {
            // Its fixed Windows paths are file names in the current folder under Mono.
            string rml = Path.GetFullPath(@"C:\TalsaVel\ClientA\CDS\error logn Portfolio - YY - 80 CDS sprd.rml");
            string csv = Path.ChangeExtension(rml, "csv");
            File.WriteAllText(rml, "<log><securitySummary><security><status>OK</status><pricedSecurityName>S1</pricedSecurityName><securityModelInfo><input>"
                + "<modelList><equityModel><calibratedModel><Name>M1</Name></calibratedModel></equityModel></modelList></input></securityModelInfo></security></securitySummary></log>");
            try
            {
                // Reads the fixed path above and writes a file with the same name and a .csv
                // extension.
                new Rml3Helper(CSVProcessingType.ExternalLibraryProcessing).ProcessPositionLog();
                string[] lines = File.ReadAllLines(csv);
                // One header line plus one row for the security's single calibrated model, whose
                // name is the last pipe-separated field.
                Assert.Equal(2, lines.Length);
                Assert.EndsWith("|M1", lines[1]);
            }
            finally
            {
                File.Delete(rml);
                File.Delete(csv);
            }
        }
    }
}
