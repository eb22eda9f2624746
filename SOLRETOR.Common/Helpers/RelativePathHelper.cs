/*
 * Converts between bare file names and paths that include a directory, and trims a directory
 * prefix from XSLT paths. A path counts as relative here only when it has no directory part at
 * all. RelativeToAbsolute and AbsoluteToRelative both use that test, and AbsoluteToRelative also
 * compares a file's directory with a given directory.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;

namespace SOLRETOR.Common.Helpers
{
    public class RelativePathHelper
    {
        /// <summary>
        /// Determines whether the path is relative.
        /// </summary>
        public static bool IsPathRelative(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                return false;
            }
            // "a.xslt" has no directory part and so is relative, while "sub/a.xslt" is not, even
            // though it is not rooted.
            var dirString = Path.GetDirectoryName(fullPath);
            return string.IsNullOrEmpty(dirString);
        }

        public static string RelativeToAbsolute(string relativePath, string absoluteDirectory)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                return relativePath;
            }

            if (IsPathRelative(relativePath))
            {
                return Path.Combine(absoluteDirectory, relativePath);
            }

            return relativePath;
        }

        public static string AbsoluteToRelative(string pathToFile, string pathToDirectory)
        {
            // The file's directory must equal the given directory as an exact string for the bare
            // file name to be returned.
            if (IsPathesToFilesAreEqual(pathToFile, pathToDirectory))
            {
                return Path.GetFileName(pathToFile);
            }

            if (IsPathRelative(pathToFile))
            {
                return Path.GetFileName(pathToFile);
            }

            return pathToFile;
        }

        public static string CutWasteXSLTPathPrefix(string fullPath, string pathToCut)
        {
            var dirs = pathToCut.Split('/').ToList();
            // This drops the last segment, treated as a file name. For example,
            // "xsl/common/main.xslt" becomes the prefix "xsl/common", which turns
            // "xsl/common/sub/a.xslt" into "sub/a.xslt".
            dirs.RemoveAt(dirs.Count - 1);
            if (dirs.Count == 0)
            {
                return fullPath;
            }

            string clearPath = dirs.Aggregate((a, b) => a + "/" + b);
            // Replace removes every occurrence of the prefix, not only a leading one.
            var result = fullPath.Replace(clearPath, string.Empty);
            if (result.StartsWith("/"))
            {
                result = result.Remove(0, 1);
            }
            return result;
        }

        private static bool IsPathesToFilesAreEqual(string pathToFile, string pathToDirectory)
        {
            if (Path.GetDirectoryName(pathToFile) == pathToDirectory)
            {
                return true;
            }
            return false;
        }
    }
}
