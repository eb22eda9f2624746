/*
 * Reads override CSVs of several file types into RMLOverride records and applies them to copies of
 * the RML4 and RML3 position fixtures. It then checks where each override lands in the XML. Every
 * apply call in a test rewrites the same copied file, so later calls build on the changes of
 * earlier ones. For RML4 the mode string picks security or holding level.
 */
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using MidaDor;
using Xunit;

namespace MidaDorTests.Logs
{
    public class RmlOverrideTests : LogsTestBase
    {
        private readonly RmlOverrideHelper overrides = new RmlOverrideHelper();

        /// <summary>
        /// Reads a fixture from the data folder with the parser for the given file type.
        /// </summary>
        private RMLOverride[] Read(overrideFileType type, string file)
        {
            return overrides.getRMLOverridesFromCSV(type, Data(file));
        }

        private static string Value(XElement node, string path)
        {
            // XPathSelectElement returns null when nothing matches, so a missing node fails the
            // test with an exception instead of comparing a value.
            return node.XPathSelectElement(path).Value;
        }

        [Fact]
        public void Rml4SecOverrides_FromEachFileTypeLandUnderTheSecurityModel()
        {
            string rml = CopyData("rml4_positions.xml", "pos.xml");
            Rml4Helper helper = new Rml4Helper();
            // All six calls rewrite pos.xml in turn, each adding to what the earlier calls wrote.
            helper.applyRMLOverrides("RML4Sec", rml, "custom.SecurityId", Read(overrideFileType.Default, "ov_default.csv"));
            helper.applyRMLOverrides("RML4Sec", rml, "custom.SecurityId", Read(overrideFileType.SinkSchedule, "ov_sink.csv"));
            helper.applyRMLOverrides("RML4Sec", rml, "custom.SecurityId", Read(overrideFileType.PutCallSchedule, "ov_putcall.csv"));
            helper.applyRMLOverrides("RML4Sec", rml, "custom.SecurityId", Read(overrideFileType.CashFlow, "ov_cashflow.csv"));
            helper.applyRMLOverrides("RML4Sec", rml, "custom.SecurityId", Read(overrideFileType.SyntheticCDO, "ov_cdo.csv"));
            // The same CDO file is read a second time as the issuer type, which fills the issuer
            // list under the expected-tranche-loss mapping method.
            helper.applyRMLOverrides("RML4Sec", rml, "custom.SecurityId", Read(overrideFileType.SyntheticCDOIssuer, "ov_cdo.csv"));

            XElement[] securities = XDocument.Load(rml).Root.Element("securityList").Elements().ToArray();
            XElement bond = securities[0];
            XElement model = bond.XPathSelectElement("calibratedModel/genericBondModel");
            XElement[] fields = model.Element("rmlFieldList").Elements("rmlField").ToArray();
            // The added spread field follows the coupon field the fixture already had, and carries
            // op add.
            Assert.Equal(new[] { "coupon", "spread" }, fields.Select(f => f.Element("rmlFieldName").Value));
            Assert.Equal("add", fields[1].Attribute("op").Value);
            Assert.Equal("25", fields[1].Element("rmlFieldValue").Value);
            Assert.Equal("2030-06-30", model.Element("maturityDate").Value);
            XElement coupon = Assert.Single(model.XPathSelectElements("cpnSchedule/coupon"));
            Assert.Equal("2021-01-01", coupon.Element("date").Value);
            Assert.Equal("6", coupon.Element("rate").Value);

            // Sink and strike dates sit under an explicitDate child, and the two sinks keep their
            // file order.
            XElement[] sinks = model.XPathSelectElements("sinkingFundProvisions/sinkSchedule/sink").ToArray();
            Assert.Equal(new[] { "2025-01-01", "2027-01-01" }, sinks.Select(s => Value(s, "sinkDate/explicitDate")));
            Assert.Equal(new[] { "50", "40" }, sinks.Select(s => s.Element("sinkAmount").Value));
            XElement call = Assert.Single(model.XPathSelectElements("callProvisions/optionSchedule/strike"));
            Assert.Equal("2024-01-01", Value(call, "strikeDate/explicitDate"));
            Assert.Equal("101", call.Element("strikePrice").Value);
            XElement put = Assert.Single(model.XPathSelectElements("putProvisions/optionSchedule/strike"));
            Assert.Equal("2023-01-01", Value(put, "strikeDate/explicitDate"));
            Assert.Equal("99", put.Element("strikePrice").Value);

            // Cash flows go under a separate cashFlowModel beside genericBondModel. Their children
            // come in the order maturityDate, currency, notional, discountCurve.
            XElement flow = Assert.Single(bond.XPathSelectElements("calibratedModel/cashFlowModel/cashFlows/flow"));
            Assert.Equal(new[] { "2022-12-31", "USD", "2", "USD.GOVT" }, flow.Elements().Select(e => e.Value));
            Assert.Equal(new[] { "maturityDate", "currency", "notional", "discountCurve" }, flow.Elements().Select(e => e.Name.LocalName));

            XElement cdo = bond.XPathSelectElement("calibratedModel/syntheticCDOModel");
            XElement[] cds = cdo.XPathSelectElements("cdsInfoList/cdsInfo").ToArray();
            Assert.Equal(2, cds.Length);
            Assert.Equal("CDX.S1", Value(cds[0], "obligorDefaultModel/cdsSpreadCurveModel/spreadCurve"));
            Assert.Equal("0.4", Value(cds[0], "obligorDefaultModel/cdsSpreadCurveModel/recoveryRate"));
            Assert.Equal("USD", Value(cds[0], "obligorDefaultModel/cdsSpreadCurveModel/currency"));
            Assert.Equal("2027-06-20", Value(cds[0], "maturity/explicitDate"));
            Assert.Equal("10", cds[0].Element("notional").Value);
            XElement issuer = Assert.Single(cdo.XPathSelectElements("mappingMethod/expectedTrancheLoss/issuerList/issuer"));
            Assert.Equal("ACME", issuer.Element("issuerName").Value);
            Assert.Equal("CDX.S1", Value(issuer, "cdsSpreadCurveModel/spreadCurve"));

            // The equity security is left untouched by all six calls.
            Assert.Empty(securities[1].XPathSelectElement("calibratedModel/equityModel").Elements());
        }

        [Fact]
        public void Rml4HldOverrides_UseTheTagPathUnderTheHolding()
        {
            string rml = CopyData("rml4_positions.xml", "pos.xml");
            // Holding mode with the default file changes the holding's amount and adds a field
            // under it.
            new Rml4Helper().applyRMLOverrides("RML4Hld", rml, "custom.Fund", Read(overrideFileType.Default, "ov_default.csv"));

            XElement root = XDocument.Load(rml).Root;
            XElement holding = root.XPathSelectElement("holdingGroupList/holdingGroup/holdingList/holding");
            Assert.Equal("250", holding.Element("amount").Value);
            XElement field = Assert.Single(holding.XPathSelectElements("rmlFieldList/rmlField"));
            // A set field written with its name only, without a value element.
            Assert.Equal("set", field.Attribute("op").Value);
            Assert.Equal(new[] { "rmlFieldName" }, field.Elements().Select(e => e.Name.LocalName));
            Assert.Equal("fxRate", field.Element("rmlFieldName").Value);
            // The maturity date that the same default file put on the bond in security mode is
            // absent here, so holding mode leaves the security alone.
            Assert.Null(root.XPathSelectElement("securityList/security/calibratedModel/genericBondModel/maturityDate"));
        }

        [Fact]
        public void Rml3Overrides_ScaleNotionalCashFlowsAndAddCollateralForecasts()
        {
            string rml = CopyData("rml3_positions.xml", "pos.xml");
            Rml3Helper helper = new Rml3Helper(CSVProcessingType.ExternalLibraryProcessing);
            // The same cash-flow file is read as CashFlowNotional here, and in the RML3 layout the
            // flow sits directly under the position.
            helper.applyRMLOverrides(rml, "InstrumentKey", Read(overrideFileType.Default, "ov_default.csv"));
            helper.applyRMLOverrides(rml, "InstrumentKey", Read(overrideFileType.CashFlowNotional, "ov_cashflow.csv"));
            helper.applyRMLOverrides(rml, "InstrumentKey", Read(overrideFileType.SecTrancheCollat, "ov_collat.csv"));

            XElement[] positions = XDocument.Load(rml).Root.Elements().ToArray();
            XElement bond = positions[0];
            Assert.Equal("2030-06-30", bond.Element("maturityDate").Value);
            Assert.Equal("6", Value(bond, "cpnSchedule/coupon/rate"));
            XElement flow = Assert.Single(bond.XPathSelectElements("cashFlows/flow"));
            Assert.Equal("2000", flow.Element("notional").Value);
            Assert.Equal("2022-12-31", flow.Element("maturityDate").Value);

            XElement[] fields = bond.XPathSelectElements("rmlFieldList/rmlField").ToArray();
            // The first field has op add. The second has op xml; its name is the target path and
            // its value holds the collateral forecast elements.
            Assert.Equal(new[] { "add", "xml" }, fields.Select(f => f.Attribute("op").Value));
            Assert.Equal("securitizedTrancheDetails/collateralRepaymentForecastOverrideList", fields[1].Element("rmlFieldName").Value);
            XElement forecast = Assert.Single(fields[1].XPathSelectElements("rmlFieldValue/collateralRepaymentForecastOverride"));
            Assert.Equal("2022-01-01", forecast.Element("date").Value);
            // The rate unit is given by the name of the single child element, not by text.
            Assert.Equal("percent", forecast.Element("prepayRateUnits").Elements().Single().Name.LocalName);
            Assert.Equal("5", forecast.Element("rate").Value);

            // The second position keeps only its original children.
            Assert.Equal(new[] { "positionId", "customBucketList" }, positions[1].Elements().Select(e => e.Name.LocalName));
        }

        [Fact]
        public void OverrideRecordsWithTheWrongNumberOfFieldsAreSkipped()
        {
            // Each count is the number of records the parser kept from its fixture for that file
            // type.
            Assert.Equal(6, Read(overrideFileType.Default, "ov_default.csv").Length);
            Assert.Equal(2, Read(overrideFileType.SinkSchedule, "ov_sink.csv").Length);
            Assert.Equal(2, Read(overrideFileType.PutCallSchedule, "ov_putcall.csv").Length);
            // The same cash-flow file yields one record under CashFlowNotional and one under
            // CashFlow; the notional type tags its record cashFlowsNotional.
            Assert.Equal("cashFlowsNotional", Assert.Single(Read(overrideFileType.CashFlowNotional, "ov_cashflow.csv")).TagGroup);
            Assert.Single(Read(overrideFileType.CashFlow, "ov_cashflow.csv"));
            RMLOverride collat = Assert.Single(Read(overrideFileType.SecTrancheCollat, "ov_collat.csv"));
            // The single collateral record carries five field-value pairs, and the single CDO
            // record carries seven.
            Assert.Equal(5, collat.overridePairs.Length);
            RMLOverride cdo = Assert.Single(Read(overrideFileType.SyntheticCDO, "ov_cdo.csv"));
            Assert.Equal(7, cdo.overridePairs.Length);
        }
    }
}
