/*
 * Tests the RML4 translation-log export to CSV, which joins each holding to the summary of its
 * priced security and splits custom buckets into columns. Given an issue map, it also adds the
 * SOLRETOR issue columns. The plain and namespaced log layouts have their own entry points. The
 * stream overload picks the layout from the content and returns the CSV text, and the WS variant
 * appends rows to an existing file. The last two tests cover the anonymous-object CopyToDataTable
 * helper and issue-map parsing in RMMonitor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using MidaDor;
using Xunit;

namespace MidaDorTests.Logs
{
    public class Rml4TranslationLogTests : LogsTestBase
    {
        [Fact]
        public void ProcessPositionLog_JoinsHoldingsToSecuritiesAndMapsTheFirstMatchingIssue()
        {
            string csv = Temp("log.csv");
            using (Stream issueMap = File.OpenRead(Data("issuemap.csv")))
            {
                new Rml4Helper().ProcessPositionLog(Data("rml4log_plain.xml"), csv, issueMap);
            }

            string header = File.ReadAllLines(csv)[0];
            // For both holdings (Desk) and securities (Rating), the bucket list column is followed
            // by one column per bucket name, then a second bucket column.
            Assert.Contains(",HldCstmBckLst,Desk,HldCstmBck2,", header);
            Assert.Contains(",SecurityCustBucketList,Rating,SecCstmBck2,", header);
            List<Dictionary<string, string>> rows = ParseCsv(File.ReadAllText(csv));
            Assert.Equal(2, rows.Count);

            Dictionary<string, string> h1 = rows[0];
            Assert.Equal("2020-01-31", h1["DateKey"]);
            Assert.Equal("PF1", h1["HoldingGroupName"]);
            Assert.Equal("H1", h1["HoldingName"]);
            Assert.Equal("SEC1:2020-01-31", h1["SecurityName"]);
            Assert.Equal("WARNING", h1["Status1"]);
            // Security messages come first, then ~~, then the holding's reason code and message
            // joined by a dash. H2 has no holding message, so its value ends with ~~.
            Assert.Equal("Stale price~~R1-Price missing", h1["ErrorWarning"]);
            Assert.Equal("1000", h1["ClientMarketValue"]);
            Assert.Equal("USD", h1["ClientMarketValueCCY"]);
            Assert.Equal("100", h1["Quantity"]);
            Assert.Equal("shares", h1["QuantityType"]);
            Assert.Equal("Desk~Rates", h1["HldCstmBckLst"]);
            Assert.Equal("Rates", h1["Desk"]);
            // The whole list is kept as name~value alongside the per-name column.
            Assert.Equal("Rating~AA", h1["SecurityCustBucketList"]);
            Assert.Equal("AA", h1["Rating"]);
            Assert.Equal("Stale price", h1["WarningMessage"]);
            Assert.Equal("equityModel", h1["InputModel"]);
            Assert.Equal("equityModel", h1["OutputModel"]);
            Assert.Equal("USD", h1["Currency"]);
            Assert.Equal("10.5", h1["InputPrice"]);
            // both "Price missing" and "Stale price" occur: the first row of the issue map wins
            Assert.Equal("WARNING", h1["SOLRETOR_Status"]);
            Assert.Equal("ISS01", h1["SOLRETOR_IssueID"]);
            Assert.Equal("Missing price", h1["SOLRETOR_Issue"]);
            Assert.Equal("High", h1["SOLRETOR_ConfLevel_RMTranslate"]);
            Assert.Equal("Stale price~~R1-Price missing", h1["SOLRETOR_IssueDetail1"]);

            Dictionary<string, string> h2 = rows[1];
            Assert.Equal("H2", h2["HoldingName"]);
            Assert.Equal("ERROR", h2["Status1"]);
            Assert.Equal("No curve~~", h2["ErrorWarning"]);
            Assert.Equal("Credit", h2["Desk"]);
            // H2's security gives nothing for Rating, so the per-name column is empty rather than
            // missing.
            Assert.Equal("", h2["Rating"]);
            Assert.Equal("bondModel", h2["InputModel"]);
            Assert.Equal("ISS03", h2["SOLRETOR_IssueID"]);
            Assert.Equal("Medium", h2["SOLRETOR_ConfLevel_RMTranslate"]);
        }

        [Fact]
        public void ProcessPositionLogMS_ReadsTheNamespacedLog()
        {
            string csv = Temp("ms.csv");
            Rml4Helper helper = new Rml4Helper();
            using (Stream issueMap = File.OpenRead(Data("issuemap.csv")))
            {
                // The namespaced log adds Book, Sector and the present value columns, and here its
                // input and output models differ.
                helper.ProcessPositionLogMS(Data("rml4log_ms.xml"), csv, issueMap);
            }

            List<Dictionary<string, string>> rows = ParseCsv(File.ReadAllText(csv));
            Assert.Single(rows);
            Dictionary<string, string> h3 = rows[0];
            Assert.Equal("2020-02-28", h3["DateKey"]);
            Assert.Equal("PF2", h3["HoldingGroupName"]);
            Assert.Equal("H3", h3["HoldingName"]);
            Assert.Equal("OK", h3["Status1"]);
            Assert.Equal("R9-No curve", h3["ErrorWarning"]);
            Assert.Equal("500", h3["ClientMarketValue"]);
            Assert.Equal("5", h3["Quantity"]);
            Assert.Equal("contracts", h3["QuantityType"]);
            Assert.Equal("B7", h3["Book"]);
            Assert.Equal("Gov", h3["Sector"]);
            Assert.Equal("bondModel", h3["InputModel"]);
            Assert.Equal("cashModel", h3["OutputModel"]);
            Assert.Equal("EUR", h3["Currency"]);
            Assert.Equal("480", h3["PresentValue"]);
            Assert.Equal("520", h3["PresentValueLocal"]);
            Assert.Equal("ISS03", h3["SOLRETOR_IssueID"]);
            Assert.Equal("Missing curve", h3["SOLRETOR_Issue"]);
        }

        [Fact]
        public void ProcessPositionLogWS_AppendsRowsWithoutTheHeaderAndWithoutIssueMap()
        {
            string csv = Temp("ws.csv");
            Rml4Helper helper = new Rml4Helper();
            using (Stream issueMap = File.OpenRead(Data("issuemap.csv")))
            {
                helper.ProcessPositionLogMS(Data("rml4log_ms.xml"), csv, issueMap);
            }
            // Called on the file the MS export just wrote. With true, its row goes after the
            // existing one without a second header and with empty issue columns, giving three
            // lines in all.
            helper.ProcessPositionLogWS(Data("rml4log_ms.xml"), csv, true);

            Assert.Equal(3, File.ReadAllLines(csv).Length);
            List<Dictionary<string, string>> rows = ParseCsv(File.ReadAllText(csv));
            Assert.Equal(new[] { "H3", "H3" }, rows.Select(r => r["HoldingName"]));
            // The appended row was produced without an issue map, so its issue id is empty while
            // the first row keeps ISS03.
            Assert.Equal(new[] { "ISS03", "" }, rows.Select(r => r["SOLRETOR_IssueID"]));
        }

        [Fact]
        public void ProcessPositionLogStream_ChoosesTheFormatAndKeepsHoldingsWithoutSecurities()
        {
            Rml4Helper helper = new Rml4Helper();
            string ms;
            using (Stream log = File.OpenRead(Data("rml4log_ms.xml")))
            {
                // With a null issue map the issue columns stay empty; the CSV comes back as a
                // string instead of a file.
                ms = helper.ProcessPositionLog(log, null);
            }
            Dictionary<string, string> h3 = Assert.Single(ParseCsv(ms));
            Assert.Equal("H3", h3["HoldingName"]);
            Assert.Equal("480", h3["PresentValue"]);
            Assert.Equal("", h3["SOLRETOR_IssueID"]);

            // A holding of CASH with no security summary at all, whose status is a proxy notice.
            string plain = "<translationLogs><summaryInfo><processDate>2020-03-31</processDate></summaryInfo>"
                + "<holdingGroup name=\"PF3\"><holdingSummary><holdingName>H4</holdingName>"
                + "<pricedSecurityName>CASH</pricedSecurityName><status>Proxy to cash</status>"
                + "<customBucketList><customBucket name=\"Desk\">FX</customBucket></customBucketList>"
                + "</holdingSummary></holdingGroup></translationLogs>";
            string text;
            using (Stream log = new MemoryStream(Encoding.UTF8.GetBytes(plain)))
            {
                text = helper.ProcessPositionLog(log, null);
            }
            // The holding still gets a row. The proxy status becomes WARN in both status columns,
            // and its text goes to ProxyMessage.
            Dictionary<string, string> h4 = Assert.Single(ParseCsv(text));
            Assert.Equal("H4", h4["HoldingName"]);
            Assert.Equal("WARN", h4["Status1"]);
            Assert.Equal("WARN", h4["SOLRETOR_Status"]);
            Assert.Equal("Proxy to cash", h4["ProxyMessage"]);
            Assert.Equal("FX", h4["Desk"]);
            // Security columns fall back to defaults when there is no security: 0 for the present
            // value and NA for the yield curve family.
            Assert.Equal("0", h4["PresentValue"]);
            Assert.Equal("NA", h4["YieldCurveFamily"]);
            // With no security summaries in the log, the security bucket list column is not
            // written at all.
            Assert.False(h4.ContainsKey("SecurityCustBucketList"));
        }

        [Fact]
        public void CopyToDataTable_NullableProperty_GivesAColumnOfItsValueType()
        {
            // A Nullable<int> property with one null value and one set value.
            DataTable table = new[] { new { Holding = "H1", Quantity = (int?)null }, new { Holding = "H2", Quantity = (int?)5 } }.CopyToDataTable();

            // The column takes the underlying int type, since a DataColumn cannot be typed as
            // Nullable<T>, and the null becomes DBNull.Value.
            Assert.Equal(typeof(int), table.Columns["Quantity"].DataType);
            Assert.Equal(new object[] { DBNull.Value, 5 }, table.AsEnumerable().Select(r => r["Quantity"]));
        }

        [Fact]
        public void EnrichPositionLogDataTable_QuotedDescriptionWithAComma_KeepsItsFields()
        {
            DataTable log = new DataTable();
            log.Columns.Add("Status1");
            log.Columns.Add("ErrorWarning");
            log.Rows.Add("Warning", "R1-Price missing");
            // The Description field is quoted and contains a comma. It must stay one field so that
            // ConfLevel is still read from the fourth column.
            using (Stream issueMap = new MemoryStream(Encoding.UTF8.GetBytes("IssueMap,Issue,Description,ConfLevel\nPrice missing,ISS01,\"Missing price, no quote\",High\n")))
            {
                // The row's message matches the map's Price missing entry, which supplies the
                // issue text and confidence level.
                new RMMonitor().enrichPositionLogDataTable(log, "RML4", issueMap);
            }

            Assert.Equal("Missing price, no quote", log.Rows[0]["SOLRETOR_Issue"]);
            Assert.Equal("High", log.Rows[0]["SOLRETOR_ConfLevel_RMTranslate"]);
        }
    }
}
