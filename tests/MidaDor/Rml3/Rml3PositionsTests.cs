/*
 * Checks the Rml3Helper position tools on the two data files described below: the two CSV exports
 * of positions1.rml, the position count, and the two comparisons of the files. Every compare test
 * reruns the same comparison and looks at one part of its output. Matching pairs positions by id
 * and type, so P3, equity in one file and genericBond in the other, never gives a matched row.
 * compareRMLPositions writes a diff file and an exception file named by the caller, while
 * compareRMLPositionsTake1 writes its exceptions to a fixed path, which the last test resolves and
 * deletes.
 */
using System;
using System.IO;
using System.Linq;
using MidaDor;
using Xunit;

namespace MidaDorTests.Rml3
{
    // positions1.rml: equity P1 (all client buckets), genericBond P2 (an isin, Fund F2, Desk D2, currency type ISO), equity P3 (no buckets).
    // positions2.rml: P1 the same, P2 with quantity 20, Fund F9 and currency type ISO4217, P3 as a genericBond.
    [Collection("Take1ExceptionFile")]
    public class Rml3PositionsTests : Rml3TestBase
    {
        private readonly Rml3Helper helper = new Rml3Helper(CSVProcessingType.ExternalLibraryProcessing);

        [Fact]
        public void RmlToCsv_WritesOneQuotedRowPerPosition()
        {
            helper.RMLtoCSV(Data("positions1.rml"), Temp("out.csv"));
            helper.transformRMLtoCSVinput(Data("positions1.rml"), Temp("input.csv"));

            // All values are quoted and the header names are not; absent buckets give empty quoted
            // fields, and this export has no Fund column, so P2's Fund F2 does not show.
            Assert.Equal(new[]
            {
                "positionID,positionName,positionType,clientPositionID,clientPortfolioID,clientMarketValue,clientMarketValueCurrency,clientSecurityType,RSMappingRule",
                "\"P1\",\"Acme, Inc\",\"equity\",\"C1\",\"PF1\",\"1000\",\"USD\",\"Equity\",\"R1\"",
                "\"P2\",\"Bond 5%\",\"genericBond\",\"\",\"\",\"\",\"\",\"\",\"\"",
                "\"P3\",\"Gamma\",\"equity\",\"\",\"\",\"\",\"\",\"\",\"\""
            }, File.ReadAllLines(Temp("out.csv")));
            // The input export adds Fund and Strategy before RSMappingRule, and P2's F2 appears
            // there.
            Assert.Equal(new[]
            {
                "positionID,positionName,positionType,clientPositionID,clientPortfolioID,clientMarketValue,clientMarketValueCurrency,clientSecurityType,Fund,Strategy,RSMappingRule",
                "\"P1\",\"Acme, Inc\",\"equity\",\"C1\",\"PF1\",\"1000\",\"USD\",\"Equity\",\"F1\",\"S1\",\"R1\"",
                "\"P2\",\"Bond 5%\",\"genericBond\",\"\",\"\",\"\",\"\",\"\",\"F2\",\"\",\"\"",
                "\"P3\",\"Gamma\",\"equity\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\""
            }, File.ReadAllLines(Temp("input.csv")));
            Assert.Equal(3, helper.RML3PositionCount(Data("positions1.rml")));
        }

        [Fact]
        public void CompareRmlPositions_MatchesPositionsByIdAndTypeAndLogsDifferences()
        {
            helper.compareRMLPositions(Data("positions1.rml"), Data("positions2.rml"), Temp("diff.csv"), Temp("excpt.csv"));

            string[] diff = File.ReadAllLines(Temp("diff.csv"));
            // Only the two name columns are quoted in the header.
            Assert.Equal("DiffDescription,File1.PositionId,\"File1.PositionName\",File1.PositionType,File2.PositionId,\"File2.PositionName\",File2.PositionType,Comment", diff[0]);
            string[] matched = diff.Where(l => l.StartsWith("MatchedPositions,")).ToArray();
            Assert.Equal(2, matched.Length);
            // P1 is the same in both files, and each compared tag is noted with a colon after it.
            Assert.Equal("MatchedPositions,P1,\"Acme, Inc\",equity,P1,\"Acme, Inc\",equity,"
                + "positionId matched:positionName matched:quantity matched:customBucketList matched:", matched[0]);
            Assert.StartsWith("MatchedPositions,P2,\"Bond 5%\",genericBond,P2,\"Bond 5%\",genericBond,positionId matched:positionName matched:", matched[1]);
            // P2's quantity is 10 in positions1.rml and 20 in positions2.rml, so it is not noted
            // as matched.
            Assert.DoesNotContain("quantity matched", matched[1]);

            string[] excpt = File.ReadAllLines(Temp("excpt.csv"));
            Assert.Equal("File1.PositionId,\"File1.PositionName\",File1.PositionType,Tag,TagComment", excpt[0]);
            // The exception row holds the tag and its value from file 1.
            Assert.Contains("P2,\"Bond 5%\",genericBond,quantity,unmatchedValue|10", excpt);
            // The unmatched bucket is logged as file 1's dimension and value run together, Fund
            // and F2 giving FundF2.
            Assert.Contains("P2,\"Bond 5%\",genericBond,customBucketList,customBucket unmatched|FundF2", excpt);
            // An identical position logs no exceptions.
            Assert.DoesNotContain(excpt, l => l.StartsWith("P1,"));
        }

        [Fact]
        public void CompareRmlPositions_TagWithOneDifferingChildOrAttributeIsUnmatched()
        {
            // In P2 the first custom bucket and the first currency attribute differ, the last ones are the same.
            helper.compareRMLPositions(Data("positions1.rml"), Data("positions2.rml"), Temp("diff.csv"), Temp("excpt.csv"));

            string p2 = File.ReadAllLines(Temp("diff.csv")).Single(l => l.StartsWith("MatchedPositions,P2,"));
            // One differing bucket marks the whole list unmatched, even though its last bucket
            // matches.
            Assert.DoesNotContain("customBucketList matched", p2);
            Assert.EndsWith(":currency unmatched:", p2);
        }

        [Fact]
        public void CompareRmlPositions_NotesADifferingTagUnmatchedAndAnAbsentOneMissing()
        {
            // P2's quantity differs (and is not its last tag); its isin is only in positions1.rml.
            helper.compareRMLPositions(Data("positions1.rml"), Data("positions2.rml"), Temp("diff.csv"), Temp("excpt.csv"));

            string p2 = File.ReadAllLines(Temp("diff.csv")).Single(l => l.StartsWith("MatchedPositions,P2,"));
            // The isin, absent from positions2.rml, leaves an empty entry between couponRate and
            // customBucketList.
            Assert.EndsWith(",genericBond,positionId matched:positionName matched:quantity unmatched:couponRate matched::"
                + "customBucketList unmatched:currency unmatched:", p2);
            string[] excpt = File.ReadAllLines(Temp("excpt.csv"));
            Assert.Contains("P2,\"Bond 5%\",genericBond,isin,missing Tag", excpt);
            // A tag present in both files with another value counts as unmatched, never as
            // missing.
            Assert.DoesNotContain("P2,\"Bond 5%\",genericBond,quantity,missing Tag", excpt);
        }

        [Fact]
        public void CompareRmlPositions_LogsOnlyTheDifferingAttributesOfATag()
        {
            // P2's currency differs in its first attribute (type), its second one (source) is the same.
            helper.compareRMLPositions(Data("positions1.rml"), Data("positions2.rml"), Temp("diff.csv"), Temp("excpt.csv"));

            // Each differing attribute gets one row with its name and both values; the equal
            // second attribute logs nothing.
            Assert.Equal(new[] { "P2,\"Bond 5%\",genericBond,currency,type mismatched|ISO|ISO4217" },
                File.ReadAllLines(Temp("excpt.csv")).Where(l => l.Contains(",currency,")));
        }

        [Fact]
        public void CompareRmlPositionsTake1_NotesEachTagOutsideTheBucketLists()
        {
            // Take1 writes its exception file to a fixed Windows path, which Mono takes as a file name in the current folder.
            string excpt = Path.GetFullPath(@"D:\TalsaVel\Clients\ClientB\RSTranslator2.0\user.20130304.exception.csv");
            // The finally block deletes the file even when an assertion fails, so the next test of
            // the collection starts without it.
            try
            {
                helper.compareRMLPositionsTake1(Data("positions1.rml"), Data("positions2.rml"), Temp("diff.csv"));

                string[] matched = File.ReadAllLines(Temp("diff.csv")).Where(l => l.StartsWith("MatchedPositions,")).ToArray();
                Assert.Equal(2, matched.Length);
                Assert.Equal("MatchedPositions,P1,\"Acme, Inc\",equity,P1,\"Acme, Inc\",equity,"
                    + "positionId matched:positionName matched:quantity matched:customBucketList matched:", matched[0]);
                // Unlike compareRMLPositions, Take1 notes the absent isin as unmatched instead of
                // leaving an empty entry.
                Assert.StartsWith("MatchedPositions,P2,\"Bond 5%\",genericBond,P2,\"Bond 5%\",genericBond,"
                    + "positionId matched:positionName matched:quantity unmatched:couponRate matched:isin unmatched:currency unmatched:customBucketList ", matched[1]);
                string[] excptLines = File.ReadAllLines(excpt);
                // A header and three rows: P2's quantity, isin and currency.
                Assert.Equal(4, excptLines.Length);
                Assert.Equal("File1.PositionId,\"File1.PositionName\",File1.PositionType,Tag,TagValue1,TagValue2", excptLines[0]);
                // StartsWith leaves file 2's value unchecked.
                Assert.StartsWith("P2,\"Bond 5%\",genericBond,quantity,10,", excptLines[1]);
                // The isin has no value in file 2, so the last field is empty.
                Assert.Equal("P2,\"Bond 5%\",genericBond,isin,XS0000000001,", excptLines[2]);
                Assert.StartsWith("P2,\"Bond 5%\",genericBond,currency,USD,", excptLines[3]);
            }
            finally
            {
                File.Delete(excpt);
            }
        }
    }
}
