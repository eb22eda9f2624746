/*
 * Tests enrichDataTable, which appends eight derived columns to a table of investment codes using
 * a small series table. The Enrich helper builds both tables, runs the call, and returns only the
 * appended columns as strings, so each test compares plain arrays. The cases cover futures,
 * options on futures, equities, listed and OTC options, an unknown code, and a row that follows a
 * future.
 */
using System.Data;
using System.Linq;
using Xunit;
using CsvTool = MidaDor.CsvHelper;

namespace MidaDorTests.Csv
{
    public class EnrichDataTableTests
    {
        private readonly CsvTool helper = new CsvTool(MidaDor.CSVProcessingType.ExternalLibraryProcessing);

        // Enriches rows of (InvestmentCode, InvestmentClassCode, InvestmentTypeCode) against a small
        // series table and returns, per row, the eight columns it adds:
        // RM_NAME, EXCHANGETRADED, SECID, SECIDTYPE, EXCHANGECODE, OPTIONTYPE, STRIKEPRICE, SERIES.
        private string[][] Enrich(params string[] rows)
        {
            var d = new DataTable();
            d.Columns.Add("InvestmentCode");
            d.Columns.Add("InvestmentClassCode");
            d.Columns.Add("InvestmentTypeCode");
            foreach (var r in rows)
            {
                // Each row string splits on '|' into code, class code and type code.
                d.Rows.Add(r.Split('|'));
            }
            var ed = new DataTable();
            foreach (var c in new[] { "ComdtyCode", "ExchangeTraded", "ExchangeCode", "RMName", "ComdtyExchCode" })
            {
                ed.Columns.Add(c);
            }
            // The CL series maps to exchange code NYMCL, so CLZ4 becomes SECID NYMCLZ4, with the
            // series prefix replaced and the rest kept.
            ed.Rows.Add("CL", "Y", "NYMEX", "Crude Oil", "NYMCL");
            ed.Rows.Add("WHEAT", "N", "CBOT", "Wheat", "ZW");

            helper.enrichDataTable(d, ed);

            // Skip(3) drops the three input columns, because enrichDataTable appends its columns
            // after them.
            return d.Rows.Cast<DataRow>().Select(r => r.ItemArray.Skip(3).Select(o => o.ToString()).ToArray()).ToArray();
        }

        [Fact]
        public void EnrichDataTable_FuturesAndOptionsOnFutures_TakeTheirSeriesExchangeData()
        {
            // X matches no series, so every added field stays empty. WHEATMAR25 A keeps the text
            // after WHEAT up to the space, which gives ZWMAR25.
            var rows = Enrich("CLZ4|F|FUT", "CLZ4P 70.5|F|FUTOP", "X|F|FUT", "WHEATMAR25 A|F|FUT");

            Assert.Equal(new[] { "Crude Oil", "Y", "NYMCLZ4", "TICKER", "NYMEX", "", "", "CL" }, rows[0]);
            Assert.Equal(new[] { "Crude Oil", "Y", "NYMCLZ4", "TICKER", "NYMEX", "put", "70.5", "CL" }, rows[1]);
            Assert.Equal(new[] { "", "", "", "", "", "", "", "" }, rows[2]);
            Assert.Equal(new[] { "Wheat", "N", "ZWMAR25", "TICKER", "CBOT", "", "", "WHEAT" }, rows[3]);
        }

        [Fact]
        public void EnrichDataTable_EquitiesAndListedOptions_UnknownSeriesIsExchangeTraded()
        {
            // The equity takes its first word as SECID, and P150 in the option code gives put with
            // strike 150. EUR1250C matches no series but is still marked exchange-traded, with the
            // whole code as both SECID and SERIES.
            var rows = Enrich("IBM US|E|COM", "IBM US 12/20/24 P150|OP|EQTYOP", "CLZ4C 80|OC|OPFTC", "EUR1250C|OC|OTC");

            Assert.Equal(new[] { "", "Y", "IBM", "TICKER", "", "", "", "IBM" }, rows[0]);
            Assert.Equal(new[] { "", "Y", "IBM", "TICKER", "", "put", "150", "IBM" }, rows[1]);
            Assert.Equal(new[] { "Crude Oil", "Y", "NYMCLZ4", "TICKER", "NYMEX", "call", "80", "CL" }, rows[2]);
            Assert.Equal(new[] { "", "Y", "EUR1250C", "TICKER", "", "call", "1250", "EUR1250C" }, rows[3]);
        }

        [Fact]
        public void EnrichDataTable_OtherClassAfterAFuture_TakesNoSeries()
        {
            // The bond after a future gets an empty SERIES, so the previous row's series does not
            // carry over.
            Assert.Equal(new[] { "", "Y", "XS1", "TICKER", "", "", "", "" }, Enrich("CLZ4|F|FUT", "XS1 BOND|B|BOND")[1]);
        }
    }
}
