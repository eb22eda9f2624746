/*
 * Combines every position file in a folder that matches a search pattern into one output file and
 * checks the merged XML. It runs once for the RML4 layout and once for the RML3 layout. Each input
 * folder also holds a file whose extension does not match, so both tests exercise the pattern
 * filter. The RML4 case then deletes a holding group from the combined file in place.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MidaDor;
using Xunit;

namespace MidaDorTests.Logs
{
    public class CombineRmlTests : LogsTestBase
    {
        [Fact]
        public void Rml4Combine_MergesHoldingGroupsOfTheSameName_ThenDeleteHoldingGroupRemovesOne()
        {
            Directory.CreateDirectory(Temp("in"));
            CopyData("rml4_positions.xml", Path.Combine("in", "a.xml"));
            CopyData("rml4_positions2.xml", Path.Combine("in", "b.xml"));
            // The .bak extension does not match "*.xml", so this copy is left out of the combine
            // even though its content is the same as b.xml.
            CopyData("rml4_positions2.xml", Path.Combine("in", "c.bak"));
            string combined = Temp("combined.xml");
            Rml4Helper helper = new Rml4Helper();
            helper.combineRMLPositions(Temp("in"), "*.xml", combined);

            XElement root = XDocument.Load(combined).Root;
            Assert.Equal(new[] { "BOND1:2020-01-31", "CASH", "EQ1" },
                root.Descendants("pricedSecurityName").Where(n => n.Parent.Name == "pricingData").Select(n => n.Value).OrderBy(n => n));
            // Holding groups with the same name in different inputs end up as one group, so PF1
            // lists H1 and H9 together. Each group is keyed as its name, a colon and its sorted
            // holding names.
            Assert.Equal(new[] { "PF1:H1,H9", "PF2:H8" }, root.Element("holdingGroupList").Elements()
                .Select(g => g.Element("holdingGroupName").Value + ":"
                    + string.Join(",", g.Descendants("holdingName").Select(n => n.Value).OrderBy(n => n)))
                .OrderBy(g => g));

            // Rewrites the combined file in place; afterwards only the PF2 group is left.
            helper.deleteHoldingGroup(combined, "PF1");
            Assert.Equal(new[] { "PF2" },
                XDocument.Load(combined).Root.Element("holdingGroupList").Elements().Select(g => g.Element("holdingGroupName").Value));
        }

        [Fact]
        public void Rml3Combine_PutsThePositionsOfTheMatchingFilesInOneFile()
        {
            Directory.CreateDirectory(Temp("in"));
            CopyData("rml3_positions.xml", Path.Combine("in", "a.rml"));
            CopyData("rml3_positions.xml", Path.Combine("in", "b.rml"));
            CopyData("rml3_positions.xml", Path.Combine("in", "c.xml"));
            string combined = Temp("combined.rml");
            new Rml3Helper(CSVProcessingType.ExternalLibraryProcessing).combineRMLPositions(Temp("in"), "*.rml", combined);

            XElement root = XDocument.Load(combined).Root;
            Assert.Equal("positions", root.Name.LocalName);
            // Only a.rml and b.rml match "*.rml", and both are copies of the same fixture, so each
            // position id appears twice: P1, P1, P2, P2.
            Assert.Equal(new[] { "P1", "P1", "P2", "P2" }, root.Elements().Select(p => p.Element("positionId").Value).OrderBy(p => p));
        }
    }
}
