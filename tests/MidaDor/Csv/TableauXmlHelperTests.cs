/*
 * Tests TableauXMLHelper's edits of a workbook XML file copied from test data.
 * UpdateTableauParameter follows a slash path with attribute predicates from the root element,
 * sets one attribute and saves the file. A path that matches nothing leaves the file unchanged.
 * createMissingNode returns the element at a path and adds any missing steps under the first
 * match.
 */
using System.Linq;
using System.Xml.Linq;
using MidaDor;
using Xunit;

namespace MidaDorTests.Csv
{
    public class TableauXmlHelperTests : CsvTempFolder
    {
        /// <summary>
        /// The path is relative to the root element and picks the parameter column by its caption.
        /// </summary>
        private const string AsOf = "datasources/datasource[@name='Parameters']/column[@caption='As Of Date']";

        private static XElement Column(string twb, string caption)
        {
            return XDocument.Load(twb).Descendants("column").Single(c => (string)c.Attribute("caption") == caption);
        }

        [Fact]
        public void UpdateTableauParameter_SetsTheAttributeAtThePath()
        {
            var twb = CopyData("params.twb");
            var helper = new TableauXMLHelper();

            helper.UpdateTableauParameter(twb, AsOf, "value", "#2024-06-28#");
            // Extending the same path reaches the child calculation element.
            helper.UpdateTableauParameter(twb, AsOf + "/calculation", "formula", "#2024-06-28#");

            var asOf = Column(twb, "As Of Date");
            Assert.Equal("#2024-06-28#", (string)asOf.Attribute("value"));
            Assert.Equal("#2024-06-28#", (string)asOf.Element("calculation").Attribute("formula"));
            // The column's other attributes and the other parameter columns stay as they were.
            Assert.Equal("[Parameter 1]", (string)asOf.Attribute("name"));
            Assert.Equal("\"Fund A\"", (string)Column(twb, "Portfolio").Attribute("value"));
        }

        [Fact]
        public void UpdateTableauParameter_PathNotFound_WorkbookKeptUnchanged()
        {
            var twb = CopyData("params.twb");
            var before = XDocument.Load(twb).ToString();

            new TableauXMLHelper().UpdateTableauParameter(twb, "datasources/datasource/column[@caption='Missing']", "value", "x");

            Assert.Equal(before, XDocument.Load(twb).ToString());
        }

        [Fact]
        public void CreateMissingNode_ReturnsTheFoundOrAddedNodeOfTheDocument()
        {
            var root = XDocument.Load(Data("params.twb")).Root;
            var helper = new TableauXMLHelper();

            // An existing path returns that very node, hence Assert.Same. A missing last step is
            // added under the first column.
            Assert.Same(root.Element("datasources").Element("datasource"), helper.createMissingNode(root, "datasources/datasource"));
            var added = helper.createMissingNode(root, "datasources/datasource/column/note");
            Assert.Same(root.Descendants("column").First().Element("note"), added);
        }
    }
}
