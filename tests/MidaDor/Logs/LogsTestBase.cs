using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MidaDorTests.Logs
{
    /// <summary>
    /// Data files of these tests and a temp folder for their outputs, removed afterwards
    /// </summary>
    public abstract class LogsTestBase : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        protected LogsTestBase()
        {
            Directory.CreateDirectory(dir);
        }

        protected static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Logs", name);
        }

        protected string Out(string name)
        {
            return Path.Combine(dir, name);
        }

        protected string CopyData(string name, string copyName)
        {
            File.Copy(Data(name), Out(copyName));
            return Out(copyName);
        }

        /// <summary>
        /// Rows of a CSV whose values hold no commas, by column name, the qualifiers taken off
        /// </summary>
        protected static List<Dictionary<string, string>> ParseCsv(string text)
        {
            string[] lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] header = lines[0].Split(',');
            return lines.Skip(1)
                .Select(line => line.Split(','))
                .Select(values => header.Select((name, i) => new { name, value = values[i].Trim('"') })
                    .Where(c => c.name.Length > 0)
                    .ToDictionary(c => c.name, c => c.value))
                .ToList();
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }
    }
}
