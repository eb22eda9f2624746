using System;
using System.Collections.Generic;
using System.IO;
using MidaDor.Configuration;
using Xunit;

namespace SmallParsingPluginsSuite.Tests.Configuration
{
    // GDFConfiguration reads "Configuration\GDF.Config.xml" under the common application data
    // folder, else from the current folder: on Linux that is a file name with a backslash in it.
    // These tests write it in the current folder and remove it afterwards.
    public class GDFConfigurationTests : IDisposable
    {
        private const string ConfigFile = @"Configuration\GDF.Config.xml";

        [Fact]
        public void ReadsSeriesTypesWithTheirMetaAndObsAttributes()
        {
            File.WriteAllText(ConfigFile, "<GDF>"
                + "<SeriesType><SeriesTypeName>Futures</SeriesTypeName><SeriesFileName>futures.csv</SeriesFileName>"
                + "<Meta><Attribute>Exchange</Attribute><Attribute>Currency</Attribute></Meta>"
                + "<Obs><Attribute>Open</Attribute><Attribute>Settle</Attribute></Obs></SeriesType>"
                + "<SeriesType><SeriesTypeName>Options</SeriesTypeName><SeriesFileName>options.csv</SeriesFileName>"
                + "<Meta><Attribute>Strike</Attribute></Meta><Obs><Attribute>Premium</Attribute></Obs></SeriesType>"
                + "</GDF>");

            var configuration = new GDFConfiguration();

            // Meta keeps every attribute in file order, as a List<string>.
            Assert.Equal(new[] { "Exchange", "Currency" }, (List<string>)configuration.MetaAttributeTypes["Futures"]);
            Assert.Equal(new[] { "Strike" }, (List<string>)configuration.MetaAttributeTypes["Options"]);
            // Obs keeps a single attribute per series type, here the last one listed: Settle
            // replaces Open.
            Assert.Equal("Settle", configuration.ObsAttributeTypes["Futures"]);
            Assert.Equal("Premium", configuration.ObsAttributeTypes["Options"]);
            Assert.Equal("futures.csv", configuration.SourceTypes["Futures"]);
            Assert.Equal("options.csv", configuration.SourceTypes["Options"]);
        }

        [Fact]
        public void WithoutConfigFileThereAreNoSeriesTypes()
        {
            // No file is written here; Dispose after each earlier test has removed any that was.
            var configuration = new GDFConfiguration();

            Assert.Empty(configuration.MetaAttributeTypes);
            Assert.Empty(configuration.ObsAttributeTypes);
            Assert.Empty(configuration.SourceTypes);
        }

        [Fact]
        public void BrokenConfigFileIsReported()
        {
            // Unclosed elements make the XML unreadable.
            File.WriteAllText(ConfigFile, "<GDF><SeriesType>");

            // Needs exactly System.Exception, not a subclass.
            var error = Assert.Throws<Exception>(() => new GDFConfiguration());

            Assert.StartsWith("Error loading GDF Configuration: ", error.Message);
        }

        public void Dispose()
        {
            // File.Delete doesn't throw when the file is missing, so this also runs after the test
            // that writes none.
            File.Delete(ConfigFile);
        }
    }
}
