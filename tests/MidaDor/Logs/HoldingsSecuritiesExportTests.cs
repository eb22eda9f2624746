/*
 * Feeds a one-holding translation log to the holdings/securities export, then reads back the
 * securities CSV written beside the given output name. It checks how the security's custom buckets
 * and engine tags become columns.
 */
using System.Data;
using System.IO;
using MidaDor;
using Xunit;

namespace MidaDorTests.Logs
{
    public class HoldingsSecuritiesExportTests : LogsTestBase
    {
        /// <summary>
        /// One holding group with one holding of SEC1, plus one security summary. The summary's
        /// custom bucket list holds gicsSubIndustry and Rating, and its engine tag list holds
        /// longShort.
        /// </summary>
        private const string Log =
            "<translationLogs><summaryInfo><processDate>2026-12-01</processDate></summaryInfo>"
            + "<holdingGroup name=\"HG1\"><holdingSummary><holdingName>H1</holdingName><status>Success</status>"
            + "<pricedSecurityName>SEC1</pricedSecurityName><customBucketList /><clientMarketValue>100</clientMarketValue>"
            + "<amountInfo><amount>10</amount><amountType>Units</amountType></amountInfo></holdingSummary></holdingGroup>"
            + "<securitySummary><pricedSecurityName>SEC1</pricedSecurityName><status>Success</status><customBucketList>"
            + "<customBucket name=\"gicsSubIndustry\">Banks</customBucket><customBucket name=\"Rating\">AA</customBucket>"
            + "</customBucketList><engineTagList><customBucket name=\"longShort\">Long</customBucket></engineTagList>"
            + "</securitySummary></translationLogs>";

        [Fact]
        public void SecuritiesHeaderNamesGicsSubIndustryAndTheCustomBuckets_AndLongShortIsReadFromLongShort()
        {
            File.WriteAllText(Temp("log.xml"), Log);
            // The securities file is named after the output path with "Securities" inserted before
            // the extension, so out.csv gives outSecurities.csv.
            new Rml4Helper().ProcessPositionLogHldSec(Temp("log.xml"), Temp("out.csv"));

            string outputMsg;
            DataTable securities = new MidaDor.CsvHelper(CSVProcessingType.ExternalLibraryProcessing)
                .CSVtoDataTable(Temp("outSecurities.csv"), out outputMsg);
            Assert.Equal("Banks", securities.Rows[0]["gicsSubIndustry"]);
            // gicsSubIndustry already has its own column, so only the remaining bucket is left
            // here, written as name~value.
            Assert.Equal("Rating~AA", securities.Rows[0]["customBuckets"]);
            Assert.Equal("Long", securities.Rows[0]["LongShort"]);
        }
    }
}
