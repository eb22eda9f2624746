/*
 * Checks the diff CSV that the position comparisons write for two generated files. The files share
 * one bond, and each also holds one bond of its own. The constructor writes both files before
 * every test, because xUnit builds a new instance per test; the third test then overwrites them
 * with its own pair. Each row after the header names its case first (diffin1, diffin2 or
 * MatchedPositions), then gives file 1's id, name and type, then file 2's. The collection
 * attribute keeps this class from running in parallel with the other classes that share Take1's
 * exception file.
 */
using System.IO;
using System.Linq;
using MidaDor;
using Xunit;

namespace MidaDorTests.Rml3
{
    [Collection("Take1ExceptionFile")]
    public class ComparePositionsTests : Rml3TestBase
    {
        public ComparePositionsTests()
        {
            File.WriteAllText(Temp("1.xml"), Positions("SHARED", "ONLYIN1"));
            File.WriteAllText(Temp("2.xml"), Positions("SHARED", "ONLYIN2"));
        }

        /// <summary>
        /// Wraps one bond per id in a positions root, each with its id, a name made of the id plus
        /// " name" and an empty bucket list; Positions("SHARED", "ONLYIN1") yields two bonds.
        /// </summary>
        private static string Positions(params string[] ids)
        {
            return "<positions>" + string.Concat(ids.Select(id => "<bond><positionId>" + id + "</positionId><positionName>" + id
                + " name</positionName><customBucketList /></bond>")) + "</positions>";
        }

        [Fact]
        public void EachFileOwnPositionGetsItsDiffRowAndTheSharedOneIsMatched()
        {
            string diff = Temp("diff.csv");
            new Rml3Helper(CSVProcessingType.ExternalLibraryProcessing)
                .compareRMLPositions(Temp("1.xml"), Temp("2.xml"), diff, Temp("excpt.csv"));

            // Skip(1) drops the header, leaving one row per own bond and one for the shared bond.
            string[] rows = File.ReadAllLines(diff).Skip(1).ToArray();
            Assert.Equal(3, rows.Length);
            // The name, which holds a space, comes quoted, and the two trailing empty fields are
            // file 2's name and type.
            Assert.Contains("diffin1,ONLYIN1,\"ONLYIN1 name\",bond,,", rows);
            Assert.Contains("diffin2,,,ONLYIN2,\"ONLYIN2 name\",bond", rows);
            Assert.StartsWith("MatchedPositions,SHARED,", rows.Single(r => r.StartsWith("MatchedPositions")));
        }

        [Fact]
        public void Take1ListsTheUnmatchedPositionsToo()
        {
            string diff = Temp("diff.csv");
            new Rml3Helper(CSVProcessingType.ExternalLibraryProcessing)
                .compareRMLPositionsTake1(Temp("1.xml"), Temp("2.xml"), diff);
            // Take1 writes its exceptions to a fixed Windows path, a plain file name here
            File.Delete(@"D:\TalsaVel\Clients\ClientB\RSTranslator2.0\user.20130304.exception.csv");

            string[] rows = File.ReadAllLines(diff).Skip(1).ToArray();
            Assert.Contains("diffin1,ONLYIN1,\"ONLYIN1 name\",bond,,", rows);
            Assert.Contains("diffin2,,,ONLYIN2,\"ONLYIN2 name\",bond", rows);
            Assert.Single(rows, r => r.StartsWith("MatchedPositions,SHARED,"));
        }

        [Fact]
        public void Take1NotesABucketOrFieldListUnmatchedThoughItsLastItemMatches()
        {
            // Only the first item of each list takes the file number, so the lists differ in their
            // first item and agree in their last.
            string position = "<positions><bond><positionId>B</positionId><positionName>B</positionName><customBucketList><customBucket>{0}</customBucket>"
                + "<customBucket>same</customBucket></customBucketList><rmlFieldList><rmlField>{0}</rmlField><rmlField>same</rmlField></rmlFieldList></bond></positions>";
            File.WriteAllText(Temp("1.xml"), string.Format(position, 1));
            File.WriteAllText(Temp("2.xml"), string.Format(position, 2));
            new Rml3Helper(CSVProcessingType.ExternalLibraryProcessing)
                .compareRMLPositionsTake1(Temp("1.xml"), Temp("2.xml"), Temp("diff.csv"));
            File.Delete(@"D:\TalsaVel\Clients\ClientB\RSTranslator2.0\user.20130304.exception.csv");

            // Row 1 is the single position B, whose comment ends with both lists noted unmatched.
            Assert.EndsWith(":customBucketList unmatched:rmlFieldList unmatched:", File.ReadAllLines(Temp("diff.csv"))[1]);
        }
    }
}
