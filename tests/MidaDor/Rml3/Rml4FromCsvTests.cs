/*
 * Checks Rml4Helper's conversion of holdings.csv into an RML positionInformation file, and the
 * sample position file built from such an output. Securities are named by their identifier and
 * listed once each, and holdings are grouped by portfolio in CSV order. The private holding gets
 * neither a security nor a group. The second test marks one security as typed to show how the
 * sample file orders and merges everything.
 */
using System.Linq;
using System.Xml.Linq;
using MidaDor;
using Xunit;

namespace MidaDorTests.Rml3
{
    // holdings.csv: 30 columns, header then Acme/Beta in FundA, Gamma/Acme/Eps in FundB, Delta (Private) alone in FundC.
    public class Rml4FromCsvTests : Rml3TestBase
    {
        private readonly Rml4Helper helper = new Rml4Helper();

        [Fact]
        public void CsvToRml4_BuildsDistinctPublicSecuritiesAndOneHoldingGroupPerPortfolio()
        {
            helper.CSVtoRML4(Data("holdings.csv"), Temp("out.rml"));

            XElement root = XDocument.Load(Temp("out.rml")).Root;
            Assert.Equal("positionInformation", root.Name.LocalName);
            XElement[] securities = root.Element("securityList").Elements("security").ToArray();
            // There are five distinct names but only four securities: Acme, held in two funds,
            // gives one, and the private Delta gives none.
            Assert.Equal(new[] { "111111111", "222222222", "333333333", "555555555" },
                securities.Select(s => s.Element("pricingDataList").Element("pricingData").Element("pricedSecurityName").Value));
            // Index 2 is Gamma's security, identified by its CUSIP.
            XElement id = securities[2].Element("calibratedModel").Element("exchangeTradedModel").Element("id");
            Assert.Equal("CUSIP", id.Attribute("type").Value);
            Assert.Equal("333333333", id.Value);
            // Three buckets in this order, each a dimension name and its value.
            Assert.Equal(new[] { "MinorIssueType|Corporate", "PositionType|Long", "InvestmentCategory|Bond" },
                securities[2].Element("customBucketList").Elements().Select(b => b.Element("customDimensionName").Value + "|" + b.Element("customBucketValue").Value));

            XElement[] groups = root.Element("holdingGroupList").Elements("holdingGroup").ToArray();
            // FundC holds only the private Delta, so it gets no group.
            Assert.Equal(new[] { "FundA", "FundB" }, groups.Select(g => g.Element("holdingGroupName").Value));
            Assert.Equal("V1_0", groups[0].Element("customBucketList").Element("customBucket").Element("customBucketValue").Value);
            XElement[] fundB = groups[1].Element("holdingList").Elements("holding").ToArray();
            // Holdings keep their CSV order within the group and point at their security by the
            // same identifier.
            Assert.Equal(new[] { "Gamma", "Acme", "Eps" }, fundB.Select(h => h.Element("holdingName").Value));
            Assert.Equal(new[] { "333333333", "111111111", "555555555" }, fundB.Select(h => h.Element("pricedSecurityName").Value));
            Assert.Equal("1", fundB[1].Element("amount").Value);
            // Acme's holding in FundB carries its own two bucket values.
            Assert.Equal(new[] { "O4", "Tech" }, fundB[1].Element("customBucketList").Elements().Select(b => b.Element("customBucketValue").Value));
            Assert.Equal(new[] { "Acme", "Beta" }, groups[0].Element("holdingList").Elements("holding").Select(h => h.Element("holdingName").Value));
        }

        [Fact]
        public void CsvToRml4PositionFile_KeepsThreeTypedAndThreeExchangeTradedSecuritiesWithTheirHoldings()
        {
            helper.CSVtoRML4(Data("holdings.csv"), Temp("full.rml"));
            XDocument full = XDocument.Load(Temp("full.rml"));
            // Appending a securityType to the last security, Eps's, makes it the only typed
            // security in the file.
            full.Root.Element("securityList").Elements("security").Last().Add(new XElement("securityType", "Equity"));
            full.Save(Temp("full.rml"));

            helper.CSVtoRML4PositionFile(Temp("full.rml"), Temp("sample.rml"));

            XElement root = XDocument.Load(Temp("sample.rml")).Root;
            // The typed security is listed first, then the exchange-traded ones in their earlier
            // order.
            Assert.Equal(new[] { "555555555", "111111111", "222222222", "333333333" },
                root.Element("securityList").Elements("security").Select(s => s.Element("pricingDataList").Element("pricingData").Element("pricedSecurityName").Value));
            XElement group = root.Element("holdingGroupList").Element("holdingGroup");
            // All holdings are merged into one group.
            Assert.Equal("Example Fund", group.Element("holdingGroupName").Value);
            XElement[] holdings = group.Element("holdingList").Elements("holding").ToArray();
            // Holdings follow their securities' order, with Acme's two holdings in fund order.
            Assert.Equal(new[] { "Eps", "Acme", "Acme", "Beta", "Gamma" }, holdings.Select(h => h.Element("holdingName").Value));
            // The first bucket values tell the holdings apart: O1 is FundA's Acme and O4 is
            // FundB's.
            Assert.Equal(new[] { "O5", "O1", "O4", "O2", "O3" }, holdings.Select(h => h.Element("customBucketList").Element("customBucket").Element("customBucketValue").Value));
        }
    }
}
