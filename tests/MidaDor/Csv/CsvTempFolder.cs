using System.IO;

namespace MidaDorTests.Csv
{
    // A fresh temp folder per test; input files are written or copied into it, because many
    // of the methods under test rewrite their source file.
    public abstract class CsvTempFolder : TempFolderTest
    {
        protected CsvTempFolder()
            : base("Csv")
        {
        }

        /// <summary>
        /// The name may include a subfolder, which must already exist.
        /// </summary>
        protected string Write(string name, string text)
        {
            var path = Temp(name);
            File.WriteAllText(path, text);
            return path;
        }

        protected string CopyData(string name)
        {
            var path = Temp(name);
            // Copied so that methods rewriting their source never touch the shared data file.
            File.Copy(Data(name), path);
            return path;
        }
    }
}
