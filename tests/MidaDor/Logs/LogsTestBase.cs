/*
 * Shared base for the log tests: it passes "Logs" to the temp-folder base, copies fixtures into
 * the temp folder and parses simple CSV text into rows keyed by header name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MidaDorTests.Logs
{
    public abstract class LogsTestBase : TempFolderTest
    {
        protected LogsTestBase()
            : base("Logs")
        {
        }

        protected string CopyData(string name, string copyName)
        {
            File.Copy(Data(name), Temp(copyName));
            return Temp(copyName);
        }

        /// <summary>
        /// Rows of a CSV whose values hold no commas, by column name, the qualifiers taken off
        /// </summary>
        protected static List<Dictionary<string, string>> ParseCsv(string text)
        {
            // Blank lines are dropped and the first line is the header. Columns with an empty
            // header name, as after a trailing comma, are skipped, and a row shorter than the
            // header throws. Header "A,B," with row "\"x\",y," gives {A: x, B: y}.
            string[] lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] header = lines[0].Split(',');
            return lines.Skip(1)
                .Select(line => line.Split(','))
                .Select(values => header.Select((name, i) => new { name, value = values[i].Trim('"') })
                    .Where(c => c.name.Length > 0)
                    .ToDictionary(c => c.name, c => c.value))
                .ToList();
        }
    }
}
