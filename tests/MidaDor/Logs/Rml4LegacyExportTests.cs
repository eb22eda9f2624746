/*
 * Checks the older RML4 exports. From a translation log it writes the holdings and securities CSVs
 * and the pipe-separated security detail and message files. From an RML4 positions file it writes
 * the security, holding and output-security CSVs. Each export that writes two files names them by
 * inserting a suffix before the extension of the given path, so log.csv gives logHoldings.csv and
 * logSecurities.csv.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MidaDor;
using Xunit;

namespace MidaDorTests.Logs
{
    public class Rml4LegacyExportTests : LogsTestBase
    {
        [Fact]
        public void LogExports_WriteHoldingsSecuritiesAndTheirMessages()
        {
            Rml4Helper helper = new Rml4Helper();
            helper.ProcessPositionLogHldSec(Data("rml4log_plain.xml"), Temp("log.csv"));
            helper.ProcessLogSecurityDetails(Data("rml4log_plain.xml"), Temp("det.csv"));

            string[] holdings = File.ReadAllLines(Temp("logHoldings.csv"));
            Assert.Equal(3, holdings.Length);
            Assert.StartsWith("DateKey,PricedSecurityName,StatusLevel,IssueMessage,HoldingName,HoldingGroupName,", holdings[0]);
            // A holding's reason code and message are joined with ~. Text fields such as the
            // message, the holding name and the custom bucket are quoted.
            Assert.Equal("2020-01-31,SEC1:2020-01-31,OK,\"R1~Price missing\",\"H1\",PF1,1000,USD,100,shares,\"\",,,\"Rates\"", holdings[1]);
            Assert.Equal("2020-01-31,SEC2:2020-01-31,OK,\"\",\"H2\",PF1,70,,7,nominal,\"\",,,\"Credit\"", holdings[2]);

            string[] securities = File.ReadAllLines(Temp("logSecurities.csv"));
            Assert.Equal(3, securities.Length);
            // Unlike the holdings rows, whose first field is the same for every holding, this
            // first field differs per security and is empty for SEC2. Ten empty fields come before
            // the quoted custom bucket list.
            Assert.Equal("2020-01-30,SEC1:2020-01-31,Warning,\"\",\"Stale price\",\"\",equityModel,equityModel,,,USD,10.5"
                + new string(',', 10) + "\"Rating~AA\",", securities[1]);
            Assert.Equal(",SEC2:2020-01-31,Error,\"\",\"\",\"\",bondModel,bondModel" + new string(',', 14) + "\"\",", securities[2]);

            // Details are pipe-separated, and every message in the Errors and Warnings columns is
            // followed by a colon. The message file holds one row per message together with its
            // type.
            Assert.Equal(new[]
            {
                "processDate|status|pricedSecurityName|inputModel|outputModel|Errors|Warnings",
                "2020-01-31|Warning|SEC1:2020-01-31|equityModel|equityModel||Stale price:",
                "2020-01-31|Error|SEC2:2020-01-31|bondModel|bondModel|Unmapped type:|"
            }, File.ReadAllLines(Temp("detSecurities.csv")));
            Assert.Equal(new[]
            {
                "processDate|pricedSecurityName|MessageType|Message",
                "2020-01-31|SEC1:2020-01-31|Warning|Stale price",
                "2020-01-31|SEC2:2020-01-31|Error|Unmapped type"
            }, File.ReadAllLines(Temp("detSecuritiesMessage.csv")));
        }

        [Fact]
        public void SecurityDetails_KeepRiskServerWarningsWithoutMappingNoticesAndBesideMappingErrors()
        {
            XDocument log = XDocument.Load(Data("rml4log_plain.xml"));
            XElement[] securities = log.Descendants("securitySummary").ToArray();
            // SEC1 loses its mapping notices and SEC2 gains a risk-server warning. SEC1 still
            // shows Stale price, so that warning does not come from the mapping notices. SEC2
            // lists Old curve beside its mapping error.
            securities[0].Element("mappingNotices").Remove();
            securities[1].Element("riskServerNotices").Add(new XElement("warningList", new XElement("warning", "Old curve")));
            log.Save(Temp("log.xml"));
            new Rml4Helper().ProcessLogSecurityDetails(Temp("log.xml"), Temp("det.csv"));

            Assert.Equal(new[]
            {
                "2020-01-31|Warning|SEC1:2020-01-31|equityModel|equityModel||Stale price:",
                "2020-01-31|Error|SEC2:2020-01-31|bondModel|bondModel|Unmapped type:|Old curve:"
            }, File.ReadAllLines(Temp("detSecurities.csv")).Skip(1));
            // Header plus three messages: the two from the fixture and the added Old curve.
            Assert.Equal(4, File.ReadAllLines(Temp("detSecuritiesMessage.csv")).Length);
        }

        [Fact]
        public void PositionExports_WriteSecuritiesAndHoldingsOfAnRml4File()
        {
            Rml4Helper helper = new Rml4Helper();
            string rml = Data("rml4_positions.xml");
            helper.ProcessOutputSecurityDetails(rml, Temp("out.csv"));
            helper.RML4toCSVSecurities(rml, Temp("sec.csv"));
            helper.RML4toCSVHoldings1(rml, Temp("hld1.csv"));
            helper.RML4toCSVHoldings(rml, Temp("hld.csv"));

            Assert.Equal(new[]
            {
                "processDate,pricedSecurityName,outputModel,custom.InvestmentType,custom.AssetType,custom.RMSecurityModel",
                "2020-01-31,BOND1:2020-01-31,genericBondModel,,Bond,",
                ",EQ1,equityModel,Stock,,"
            }, File.ReadAllLines(Temp("outSecurities.csv")));
            // Only the header line, since neither security in the positions file yields a message.
            Assert.Single(File.ReadAllLines(Temp("outSecuritiesMessage.csv")));
            // Each field name in rmlFieldList is prefixed with a pipe, and an empty description is
            // written as "".
            Assert.Equal(new[]
            {
                "pricedSecurityName,calibratedModel,price,currency,SecurityDesc,InvestmentType,AssetType,RMSecurityModel,rmlFieldList",
                "BOND1:2020-01-31,genericBondModel,99.5,USD,\"Gov bond\",,Bond,,|coupon",
                "EQ1,equityModel,,,\"\",Stock,,,"
            }, File.ReadAllLines(Temp("sec.csv")));
            Assert.Equal(new[]
            {
                "holdingId,holdingName,pricedSecurityName,amount,Fund,StrategyGroup,StrategyType,PositionStrategy,ReportingFundGroup,SecurityCode,SecurityId,clientMarketValue,clientMarketValueCCY",
                "1,H1,BOND1:2020-01-31,100,F1,,,,,,,995,"
            }, File.ReadAllLines(Temp("hld1.csv")));
            // Pipe-separated; the holding H1 is written with its group name, amount and security.
            Assert.Equal(new[]
            {
                "holdingGroupName|holdingName|amount|pricedSecurityName",
                "PF1|H1|100|BOND1:2020-01-31"
            }, File.ReadAllLines(Temp("hld.csv")));
        }
    }
}
