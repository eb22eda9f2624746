using System;
using System.IO;

namespace MidaDorTests.Rml3
{
    public abstract class Rml3TestBase : IDisposable
    {
        protected readonly string TempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        protected Rml3TestBase()
        {
            Directory.CreateDirectory(TempDir);
        }

        protected static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Rml3", name);
        }

        protected string Temp(string name)
        {
            return Path.Combine(TempDir, name);
        }

        public void Dispose()
        {
            Directory.Delete(TempDir, true);
        }
    }
}
