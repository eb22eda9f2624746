using System;
using System.IO;

namespace MidaDorTests.Csv
{
    // A fresh temp folder per test; input files are written or copied into it, because many
    // of the methods under test rewrite their source file.
    public abstract class CsvTempFolder : IDisposable
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        protected CsvTempFolder()
        {
            Directory.CreateDirectory(Dir);
        }

        protected string Write(string name, string text)
        {
            var path = Path.Combine(Dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        protected string CopyData(string name)
        {
            var path = Path.Combine(Dir, name);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Csv", name), path);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}
