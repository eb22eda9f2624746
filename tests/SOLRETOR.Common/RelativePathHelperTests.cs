/*
 * Checks RelativePathHelper's path conversions against a folder under the temp path, which is
 * never created because only strings are compared. A bare file name counts as relative and is
 * joined to the folder. A path inside the folder shortens to its file name, and other paths are
 * kept as they are. CutWasteXSLTPathPrefix removes the parents of the cut path from the start of a
 * path.
 */
using System.IO;
using SOLRETOR.Common.Helpers;
using Xunit;

namespace SmallParsingPluginsSuite.Tests.SOLRETORCommon
{
    public class RelativePathHelperTests
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "xslt");

        [Fact]
        public void ConvertsFileNameToPathInDirectoryAndBack()
        {
            var full = Path.Combine(dir, "map.xsl");

            Assert.True(RelativePathHelper.IsPathRelative("map.xsl"));
            Assert.False(RelativePathHelper.IsPathRelative(full));
            Assert.Equal(full, RelativePathHelper.RelativeToAbsolute("map.xsl", dir));
            Assert.Equal("map.xsl", RelativePathHelper.AbsoluteToRelative(full, dir));
        }

        [Fact]
        public void PathOutsideTheDirectoryIsKept()
        {
            var other = Path.Combine(Path.GetTempPath(), "other", "map.xsl");

            Assert.Equal(other, RelativePathHelper.RelativeToAbsolute(other, dir));
            Assert.Equal(other, RelativePathHelper.AbsoluteToRelative(other, dir));
        }

        [Fact]
        public void EmptyPathIsNotRelativeAndStaysEmpty()
        {
            Assert.False(RelativePathHelper.IsPathRelative(string.Empty));
            Assert.Equal(string.Empty, RelativePathHelper.RelativeToAbsolute(string.Empty, dir));
        }

        [Fact]
        public void CutsTheParentsOfTheCutPath()
        {
            var result = RelativePathHelper.CutWasteXSLTPathPrefix("Position/Instrument/Name", "Position/Instrument");

            // The cut path's parent, Position, is removed, leaving Instrument/Name.
            Assert.Equal("Instrument/Name", result);
        }

        [Fact]
        public void CutPathWithoutParentsCutsNothing()
        {
            var result = RelativePathHelper.CutWasteXSLTPathPrefix("Position/Instrument/Name", "Position");

            // A single-segment cut path has no parents to remove.
            Assert.Equal("Position/Instrument/Name", result);
        }
    }
}
