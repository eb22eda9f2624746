/*
 * Checks the CSV exports of risk results from results.rml, and how they fail or stay silent when
 * parts of that file are removed. Statistics rows carry spec, pair, statistic, drilldown, position
 * name, id and value. PnL rows carry spec, position id and one scenario name and value each. Names
 * holding a comma, such as Acme, Inc, are quoted.
 */
using System;
using System.IO;
using System.Xml.Linq;
using MidaDor;
using Xunit;

namespace MidaDorTests.Rml3
{
    // results.rml: text and plain stat results on a position, on a custom bucket and on an empty cell;
    // simulated returns D1..D3 for position P1, for bucket F1 and an empty one for P9.
    public class RiskResultsTests : Rml3TestBase
    {
        private readonly Rml4Helper helper = new Rml4Helper();

        [Fact]
        public void ProcessRiskResultsStatistics_WritesTextThenPlainStatisticsWithFilledCells()
        {
            helper.ProcessRiskResultsStatistics(Data("results.rml"), Temp("stats.csv"), false);

            // Text statistics come before plain ones, and the empty cell yields no row, which
            // leaves four.
            Assert.Equal(new[]
            {
                "valuationSpecName,baseBenchmarkPairName,statisticName,drilldownName,positionName,positionId,resultValue",
                "Base,Fund,Rating:Moody,Position,\"Acme, Inc\",P1,AA",
                "Base,Fund,Rating,Fund,Fund,F1,A",
                "Base,Fund,VaR,Position,\"Acme, Inc\",P1,3.25",
                "Base,Fund,VaR,Fund,Fund,F1,12.5"
            }, File.ReadAllLines(Temp("stats.csv")));
        }

        [Fact]
        public void ProcessRiskResultsPnL_WritesOneRowPerScenarioNamedFromTheRun()
        {
            helper.ProcessRiskResultsPnL(Data("results.rml"), Temp("pnl.csv"), false);

            // The scenario names come from the run element, three per position; P9's empty returns
            // give no rows.
            Assert.Equal(new[]
            {
                "valuationSpecName,positionId,simulatedReturnsName,simulatedReturnsValue",
                "Base,P1,D1,1.5",
                "Base,P1,D2,-2",
                "Base,P1,D3,0.25",
                "Base,F1,D1,3",
                "Base,F1,D2,4",
                "Base,F1,D3,5"
            }, File.ReadAllLines(Temp("pnl.csv")));
        }

        [Fact]
        public void ProcessRiskResults_ErrorAndEmptyCases()
        {
            // Each step prunes the same loaded document further, so each saved copy also lacks
            // what the earlier copies lacked.
            XDocument doc = XDocument.Load(Data("results.rml"));
            doc.Root.Element("runAnalysis").Element("simulatedReturnsNamesForStatistics").Remove();
            doc.Save(Temp("nonames.rml"));
            Exception ex = Assert.Throws<Exception>(() => helper.ProcessRiskResultsPnL(Temp("nonames.rml"), Temp("pnl.csv"), false));
            Assert.Equal("Error reading statResults", ex.Message);

            doc.Root.Element("runAnalysis").Element("statResults").Elements("simulatedReturnsStatResult").Remove();
            doc.Save(Temp("noreturns.rml"));
            helper.ProcessRiskResultsPnL(Temp("noreturns.rml"), Temp("pnl2.csv"), false);
            // With scenario names present but no returns, the export throws nothing and creates no
            // file.
            Assert.False(File.Exists(Temp("pnl2.csv")));

            doc.Root.Element("runAnalysis").Element("statResults").Remove();
            doc.Save(Temp("nostats.rml"));
            ex = Assert.Throws<Exception>(() => helper.ProcessRiskResultsStatistics(Temp("nostats.rml"), Temp("stats.csv"), false));
            // Here the message carries detail after the fixed prefix, unlike the exact message
            // asserted for the PnL export.
            Assert.StartsWith("Error reading statResults: ", ex.Message);
        }
    }
}
