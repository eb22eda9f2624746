using System;
using System.IO;

namespace MidaDorTests
{
    /// <summary>
    /// The data files of a test folder, and a temp folder for the outputs, removed afterwards
    /// </summary>
    public abstract class TempFolderTest : IDisposable
    {
        /// <summary>
        /// A GUID folder per instance keeps tests that run in parallel from sharing output files.
        /// </summary>
        protected readonly string TempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string dataFolder;

        protected TempFolderTest(string dataFolder)
        {
            this.dataFolder = dataFolder;
            Directory.CreateDirectory(TempDir);
        }

        protected string Data(string name)
        {
            // Data resolves against the assembly's base folder, not the current directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", dataFolder, name);
        }

        protected string Temp(string name)
        {
            return Path.Combine(TempDir, name);
        }

        public void Dispose()
        {
            // The delete is recursive. xUnit disposes the instance after each test, so outputs
            // never outlive it.
            Directory.Delete(TempDir, true);
        }
    }
}
