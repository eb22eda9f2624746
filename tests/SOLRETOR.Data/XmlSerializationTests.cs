/*
 * Checks the XML form of the data types through XmlSerializer. PositionType reads and writes its
 * fields as attributes of a PositionType element, and a list of them reads back in order. Lookup
 * rule groups and the schema configuration must survive a read, a write and a second read. The
 * configuration XML uses attribute names of its own, which map onto the mapping item's properties.
 * Write and Read are the shared helpers, and each builds a fresh serializer for its type argument.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using SOLRETOR.Data;
using Xunit;

namespace SmallParsingPluginsSuite.Tests.SOLRETORData
{
    public class XmlSerializationTests
    {
        [Fact]
        public void PositionTypeIsWrittenAsAttributesAndReadBack()
        {
            // The third constructor argument sets TechnicalNotesLink, which the assertions below
            // read back.
            var xml = Write(new PositionType("Bond", 7, "notes/bond"));
            var read = Read<PositionType>(xml);

            var element = XElement.Parse(xml);
            Assert.Equal("PositionType", element.Name.LocalName);
            Assert.Equal("Bond", (string)element.Attribute("TypeName"));
            // TypeID is written as its decimal text, so 7 becomes the attribute value "7".
            Assert.Equal("7", (string)element.Attribute("TypeID"));
            Assert.Equal("notes/bond", (string)element.Attribute("TechnicalNotesLink"));
            Assert.Equal("Bond", read.TypeName);
            Assert.Equal(7, read.TypeID);
            Assert.Equal("notes/bond", read.TechnicalNotesLink);
        }

        [Fact]
        public void PositionTypesInAListAreReadOneAfterTheOther()
        {
            var list = new List<PositionType> { new PositionType("Bond", 1), new PositionType("Equity", 2) };

            // The second item is read right after the first, so reading one PositionType must move
            // the reader past its own element.
            var read = Read<List<PositionType>>(Write(list));

            Assert.Equal(new[] { "Bond:1", "Equity:2" }, read.Select(p => p.TypeName + ":" + p.TypeID));
        }

        [Fact]
        public void OtherElementLeavesPositionTypeUnknown()
        {
            var type = new PositionType();
            using (var reader = XmlReader.Create(new StringReader("<Other TypeName=\"Bond\" TypeID=\"7\" />")))
            {
                type.ReadXml(reader);
            }

            // The element is not named PositionType, so its TypeName and TypeID attributes are not
            // taken. The type ends with an empty name and the id -1, despite the Bond and 7 in the
            // XML.
            Assert.Equal(string.Empty, type.TypeName);
            Assert.Equal(-1, type.TypeID);
        }

        [Fact]
        public void LookUpRulesAreReadFromTheirXmlAndWrittenBack()
        {
            // The second rule sets only two of the six attributes, and the others stay unset
            // through the round trip.
            const string xml = "<lookUpRules>"
                + "<lookUpRule columnNameToAdd=\"Rating\" dataSourceBindingColumnName=\"ISIN\" lookUpKey=\"Code\" lookUpValue=\"Grade\" lookUpSource=\"ratings.csv\" sourceType=\"CSV\" />"
                + "<lookUpRule columnNameToAdd=\"Sector\" dataSourceBindingColumnName=\"Issuer\" />"
                + "</lookUpRules>";

            var group = Read<LookUpRulesGroup>(xml);
            // The group read from the literal XML is written out and read again, so every
            // attribute must survive writing.
            var again = Read<LookUpRulesGroup>(Write(group));

            Assert.Equal(2, again.LookUpRules.Count);
            var rule = again.LookUpRules[0];
            Assert.Equal("Rating|ISIN|Code|Grade|ratings.csv|CSV",
                         string.Join("|", rule.ColumnNameToAdd, rule.DataSourceBindingColumnName, rule.LookUpKey, rule.LookUpValue, rule.LookUpSource, rule.SourceType));
            Assert.Equal("Issuer", again.LookUpRules[1].DataSourceBindingColumnName);
        }

        [Fact]
        public void SchemaConfigurationIsReadFromItsXmlAndWrittenBack()
        {
            // The attribute names differ from the property names: PositionNameFromRMLSchema fills
            // the schema item name, while InternalPositionType and InternalPositionID fill the
            // type name and id that a PositionType is matched against.
            const string xml = "<RMLSchemaConfiguration><RMLPositionsMapping>"
                + "<RMLPositionNameMappingItem PositionNameFromRMLSchema=\"BondPosition\" InternalPositionType=\"Bond\" InternalPositionID=\"1\""
                + " DisplayedPositionName=\"Bond position\" OutputPositionName=\"RMLBond\" Enabled=\"true\" TechnicalNotesLink=\"notes/bond\" />"
                + "<RMLPositionNameMappingItem PositionNameFromRMLSchema=\"CashPosition\" InternalPositionType=\"Cash\" InternalPositionID=\"2\" Enabled=\"false\" />"
                + "</RMLPositionsMapping></RMLSchemaConfiguration>";

            // The assertions check the result of the second read, so the written form must carry
            // every attribute the first read took in.
            var configuration = Read<RMLSchemaConfiguration>(Write(Read<RMLSchemaConfiguration>(xml)));

            Assert.Equal(2, configuration.NameMappingItemList.Count);
            var bond = new PositionType("Bond", 1);
            Assert.Equal("BondPosition", configuration.GetPositionName(bond));
            Assert.Equal("Bond position", configuration.GetPositionDisplayName(bond));
            Assert.Equal("RMLBond", configuration.GetOutputPositionName(bond));
            Assert.Equal("notes/bond", configuration.GetTechnicalNotesLink(bond));
            // Cash has Enabled set to false, so only Bond is available.
            Assert.Equal(new[] { "Bond" }, configuration.GetAvailablePositions().Select(p => p.PositionTypeName));
        }

        /// <summary>
        /// Builds the serializer for the declared type T rather than the value's runtime type.
        /// </summary>
        private static string Write<T>(T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Deserializes into the type named by T and casts the result back to T.
        /// </summary>
        private static T Read<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
