/*
 * Checks the smaller Rml3Helper tools: gathering stress test names from a folder of XML files into
 * a text file, reading portfolio info from two CSV layouts, and setting the analysis date in a
 * folder's risk settings files. Each CSV reader accepts only rows with its own field count, so
 * each data file is refused by the other reader. The risk settings folder is a private field that
 * one test redirects by reflection, so renaming that field breaks the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using MidaDor;
using Xunit;

namespace MidaDorTests.Rml3
{
    public class Rml3ToolsTests : Rml3TestBase
    {
        private readonly Rml3Helper helper = new Rml3Helper(CSVProcessingType.ExternalLibraryProcessing);

        [Fact]
        public void GetStressTestNamesDir_AppendsTestsAndTheirStressesFromEachXmlFile()
        {
            string dir = Data("Stress");
            // The file starts with a line of its own, which shows that the method appends instead
            // of overwriting.
            File.WriteAllText(Temp("names.txt"), "kept" + Environment.NewLine);

            helper.GetStressTestNamesDir(dir, Temp("names.txt"));

            string hist = Path.Combine(dir, "Hist.XML");
            string other = Path.Combine(dir, "Other.XML");
            string[] lines = File.ReadAllLines(Temp("names.txt"));
            Assert.Equal("kept", lines[0]);
            // Each line is the file path, the test type and the test name; a user-defined test
            // adds one more line per stress, giving the stress type and its factor. Folder order
            // is not fixed, so the lines are sorted ordinally first.
            Assert.Equal(new[]
            {
                hist + "|historicalStressTest|Crash 1987",
                hist + "|userDefinedStressTest|Rates up",
                hist + "|userDefinedStressTest|Rates up|priceStress|USD.IR.10Y",
                hist + "|userDefinedStressTest|Rates up|volatilityStress|SPX.VOL",
                other + "|historicalStressTest|Lehman 2008"
            }, lines.Skip(1).OrderBy(l => l, StringComparer.Ordinal));
        }

        [Fact]
        public void GetPortfolioInfoFromCsv_ReadsSixFieldRowsAfterTheHeader()
        {
            PortfolioInfo[] infos = helper.getPortfolioInfoFromCSV(Data("portfolios.csv"));

            // The header row is skipped, leaving two portfolios in file order.
            Assert.Equal(2, infos.Length);
            PortfolioInfo b = infos[1];
            Assert.Equal(new[] { "Fund B", "Blend 2", "EUR", "Euro Stoxx", "SX5E", "250000.5" },
                new[] { b.portfolioName, b.blendName, b.currency, b.benchmarkName, b.benchmarkID, b.NAV });
            Assert.Equal("Fund A", infos[0].portfolioName);
        }

        [Fact]
        public void GetPortfolioInfoMelrevanFromCsv_ReadsDatePortfolioCurrencyAndNav()
        {
            PortfolioInfo[] infos = helper.getPortfolioInfoMELREVANFromCSV(Data("portfolios_melrevan.csv"));

            Assert.Equal(2, infos.Length);
            PortfolioInfo a = infos[0];
            // The date loses its hyphens, so 2020-03-31 becomes 20200331; this layout has no blend
            // column, so blendName stays null.
            Assert.Equal(new[] { "20200331", "Fund A", "USD", "1000000", null },
                new[] { a.AsOfDate, a.portfolioName, a.currency, a.NAV, a.blendName });
            Assert.Equal("20200401", infos[1].AsOfDate);
        }

        [Fact]
        public void GetPortfolioInfo_RefusesRowsWithAnotherFieldCount()
        {
            Exception ex = Assert.Throws<Exception>(() => helper.getPortfolioInfoFromCSV(Data("portfolios_melrevan.csv")));
            // The message ends with the refused row, a five-field row that fails the six-field
            // reader.
            Assert.EndsWith(": 2020-03-31,X1,Fund A,USD,1000000", ex.Message);

            ex = Assert.Throws<Exception>(() => helper.getPortfolioInfoMELREVANFromCSV(Data("portfolios.csv")));
            // Likewise, a six-field row fails the five-field reader.
            Assert.EndsWith(": Fund A,Blend 1,USD,S&P 500,SPX,1000000", ex.Message);
        }

        [Fact]
        public void UpdateRiskSettings_SetsTheAnalysisDateOfEachRmlInTheExplicitDateFolder()
        {
            // The folder is a fixed share that cannot be reached here: the test points the helper's field at a temp folder.
            typeof(Rml3Helper).GetField("pathRiskSettingsExplicitDate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(helper, TempDir);
            string settings = "<valuationSpecList><valuationSpec><analysisDateType><analysisDate>2019-12-31</analysisDate>"
                + "</analysisDateType></valuationSpec></valuationSpecList>";
            File.WriteAllText(Temp("a.rml"), settings);
            File.WriteAllText(Temp("b.rml"), settings);
            // Same content but not an .rml file, which shows that only .rml files are updated.
            File.WriteAllText(Temp("c.txt"), settings);

            helper.UpdateRiskSettings("2020-03-31");

            // The .txt file keeps its old date.
            Assert.Equal(new[] { "2020-03-31", "2020-03-31", "2019-12-31" },
                new[] { "a.rml", "b.rml", "c.txt" }.Select(f => XDocument.Load(Temp(f)).Descendants("analysisDate").Single().Value));
        }

        [Fact]
        public void UpdateRiskSettings_LooksInTheExplicitDateFolderWhicheverConstructorMadeTheHelper()
        {
            // The share cannot be reached here: each helper is to fail alike on its ExplicitDate folder.
            Rml3Helper[] helpers = { helper, new Rml3Helper(CSVProcessingType.ExternalLibraryProcessing, "in.rml", "out.rml"),
                new Rml3Helper(CSVProcessingType.ExternalLibraryProcessing, "in.rml", "out.rml", "csv") };
            // Each helper throws a DirectoryNotFoundException naming the ExplicitDate folder, so
            // all three constructors set the same folder.
            foreach (Rml3Helper h in helpers)
                Assert.Contains("ExplicitDate", Assert.Throws<DirectoryNotFoundException>(() => h.UpdateRiskSettings("2020-03-31")).Message);
        }
    }
}
