/*
 * Tests XsdHelper, which reads override rows from a CSV into XsdOverride records and applies them
 * to a schema file, writing the result to a new path. Each record names a parent type, a target,
 * an optional attribute, an operation and a new value. Apply parses every record, applies only a
 * slice of them, and returns the output root, so each test checks one group of operations.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MidaDor;
using Xunit;

namespace MidaDorTests.Csv
{
    public class XsdHelperTests : CsvTempFolder
    {
        private static readonly XNamespace Xs = "http://www.w3.org/2001/XMLSchema";

        /// <summary>
        /// Kept after Apply so that a test can inspect the parsed records as well as the output.
        /// </summary>
        private XsdOverride[] overrides;

        // Reads every override from the CSV, applies the chosen ones to schema.xsd, returns the output root.
        private XElement Apply(int skip, int take)
        {
            var helper = new XsdHelper();
            overrides = helper.getXsdOverridesFromCSV_Default(CopyData("xsd_overrides.csv"));
            var output = Path.Combine(TempDir, "out.xsd");
            helper.applyXsdOverrides(CopyData("schema.xsd"), output, overrides.Skip(skip).Take(take).ToArray());
            return XDocument.Load(output).Root;
        }

        private static XElement Named(XElement root, string kind, string name)
        {
            return root.Elements(Xs + kind).Single(e => (string)e.Attribute("name") == name);
        }

        [Fact]
        public void GetXsdOverridesFromCSV_SkipsShortRecord_UpdateAttrAndAddElement()
        {
            // The first three records give qty a minOccurs of 0 and append a new price xs:element
            // after it.
            var root = Apply(0, 3);

            Assert.Equal(9, overrides.Length);
            Assert.Equal(new[] { "Pos", "qty", "minOccurs", "updateAttr", "0" },
                new[] { overrides[0].ParentElement, overrides[0].TargetElement, overrides[0].ElementAttr, overrides[0].Operation, overrides[0].NewValue });
            Assert.Equal("Agg", overrides[3].TargetElement);
            var seq = Named(root, "complexType", "Pos").Element(Xs + "sequence").Elements().ToList();
            Assert.Equal(new[] { "qty", "price" }, seq.Select(e => (string)e.Attribute("name")));
            Assert.Equal("0", (string)seq[0].Attribute("minOccurs"));
            Assert.Equal(Xs + "element", seq[1].Name);
        }

        [Fact]
        public void ApplyXsdOverrides_EnumsRestrictionsAndTypes_AddToExistingOrCreate()
        {
            // The next six records start with the Agg record at index 3. They add to existing
            // types or create new ones.
            var root = Apply(3, 6);

            var agg = Named(root, "complexType", "Agg").Element(Xs + "choice").Elements().Last();
            // The element added to Agg's choice goes last, with name, type and minOccurs set.
            Assert.Equal(new[] { "b", "unary", "0" }, new[] { "name", "type", "minOccurs" }.Select(a => (string)agg.Attribute(a)));
            var newAgg = Named(root, "complexType", "NewAgg").Element(Xs + "choice").Elements().Single();
            // NewAgg did not exist, so a complexType with a choice is created around the element,
            // and its type keeps the cdml4 prefix as given.
            Assert.Equal(new[] { "c", "cdml4:unary" }, new[] { "name", "type" }.Select(a => (string)newAgg.Attribute(a)));
            Assert.Equal(new[] { "A", "B" }, Named(root, "simpleType", "Cls").Descendants(Xs + "enumeration").Select(e => (string)e.Attribute("value")));
            var newCls = Named(root, "simpleType", "NewCls").Element(Xs + "restriction");
            // A new simpleType gets an xsd:string restriction that holds the given enumeration
            // value.
            Assert.Equal("xsd:string", (string)newCls.Attribute("base"));
            Assert.Equal("X", (string)newCls.Element(Xs + "enumeration").Attribute("value"));
            Assert.NotNull(Named(root, "complexType", "Leg").Element(Xs + "sequence"));
            // Pos still appears once, which shows that updating an existing type does not add a
            // copy.
            Assert.Single(root.Elements(Xs + "complexType").Where(e => (string)e.Attribute("name") == "Pos"));
        }

        [Fact]
        public void ApplyXsdOverrides_SkipsElementsAndTypesWithoutName()
        {
            // Pos's sequence starts with a ref element and an xs:any, and neither has a name
            // attribute. The top-level element also wraps an unnamed complexType.
            var xsd = Write("ref.xsd", "<xsd:schema xmlns:xsd='http://www.w3.org/2001/XMLSchema'><xsd:element name='e'><xsd:complexType mixed='true' /></xsd:element>"
                + "<xsd:complexType name='Pos'><xsd:sequence><xsd:element ref='e' /><xsd:any /><xsd:element name='qty' /></xsd:sequence></xsd:complexType></xsd:schema>");
            var output = Temp("out.xsd");
            new XsdHelper().applyXsdOverrides(xsd, output, new[]
            {
                new XsdOverride { ParentElement = "Pos", TargetElement = "qty", ElementAttr = "minOccurs", Operation = "updateAttr", NewValue = "0" },
                new XsdOverride { ParentElement = "Pos", TargetElement = "price", Operation = "addElement", NewValue = "element" }
            });

            var seq = Named(XDocument.Load(output).Root, "complexType", "Pos").Element(Xs + "sequence").Elements().ToList();
            // The unnamed children are passed over, so qty still receives its update and price is
            // appended after it.
            Assert.Equal(new[] { null, null, "qty", "price" }, seq.Select(e => (string)e.Attribute("name")));
            Assert.Equal("0", (string)seq[2].Attribute("minOccurs"));
        }
    }
}
