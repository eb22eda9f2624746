using System;
using System.IO;
using System.Linq;
using MidaDor;
using Xunit;

namespace MidaDorTests
{
    public class ComparePositionsTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ComparePositionsTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "1.xml"), Positions("SHARED", "ONLYIN1"));
            File.WriteAllText(Path.Combine(dir, "2.xml"), Positions("SHARED", "ONLYIN2"));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static string Positions(params string[] ids)
        {
            return "<positions>" + string.Concat(ids.Select(id => "<bond><positionId>" + id + "</positionId><positionName>" + id
                + " name</positionName><customBucketList /></bond>")) + "</positions>";
        }

        [Fact]
        public void EachFileOwnPositionGetsItsDiffRowAndTheSharedOneIsMatched()
        {
            string diff = Path.Combine(dir, "diff.csv");
            new Rml3Helper(CSVProcessingType.ExternalLibraryProcessing)
                .compareRMLPositions(Path.Combine(dir, "1.xml"), Path.Combine(dir, "2.xml"), diff, Path.Combine(dir, "excpt.csv"));

            string[] rows = File.ReadAllLines(diff).Skip(1).ToArray();
            Assert.Equal(3, rows.Length);
            Assert.Contains("diffin1,ONLYIN1,\"ONLYIN1 name\",bond,,", rows);
            Assert.Contains("diffin2,,,ONLYIN2,\"ONLYIN2 name\",bond", rows);
            Assert.StartsWith("MatchedPositions,SHARED,", rows.Single(r => r.StartsWith("MatchedPositions")));
        }

        [Fact]
        public void Take1ListsTheUnmatchedPositionsToo()
        {
            string diff = Path.Combine(dir, "diff.csv");
            new Rml3Helper(CSVProcessingType.ExternalLibraryProcessing)
                .compareRMLPositionsTake1(Path.Combine(dir, "1.xml"), Path.Combine(dir, "2.xml"), diff);
            // Take1 writes its exceptions to a fixed Windows path, a plain file name here
            File.Delete(@"D:\TalsaVel\Clients\ClientB\RSTranslator2.0\user.20130304.exception.csv");

            string[] rows = File.ReadAllLines(diff).Skip(1).ToArray();
            Assert.Contains("diffin1,ONLYIN1,\"ONLYIN1 name\",bond,,", rows);
            Assert.Contains("diffin2,,,ONLYIN2,\"ONLYIN2 name\",bond", rows);
            Assert.Single(rows, r => r.StartsWith("MatchedPositions,SHARED,"));
        }
    }
}
