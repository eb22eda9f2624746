/*
 * Tests CsvHelper's conversions between CSV and DataTable in both directions, and its conversion
 * of query results into CSV strings or files. Each test builds its input in the per-test temp
 * folder, makes one or two helper calls, and compares column names, row values or written lines
 * exactly. The reader tests also check the rename report that comes back through the out
 * parameter. The instance helper uses external-library processing, and static members are called
 * through the CsvTool alias.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;
using CsvTool = MidaDor.CsvHelper;

namespace MidaDorTests.Csv
{
    public class CsvDataTableTests : CsvTempFolder
    {
        private readonly CsvTool helper = new CsvTool(MidaDor.CSVProcessingType.ExternalLibraryProcessing);

        [Fact]
        public void CSVtoDataTable_RenamesEmptyAndDuplicateHeaders_KeepsEveryRow()
        {
            string msg;
            var dt = helper.CSVtoDataTable(CopyData("headers.csv"), out msg);

            // A repeated header, compared without regard to case, gets the file name as a prefix
            // with '.' turned into '#'. The second copy also gets a numeric suffix, so NAME
            // becomes headers#csv.NAME1. Empty headers become prefix#NoName, and from the second
            // one on they are numbered.
            Assert.Equal(new[] { "Id", "headers#csv.Name", "headers#csv#NoName", "headers#csv.NAME1", "headers#csv#NoName1" },
                dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(new object[] { "1", "Ann", "x", "A2", "y" }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { "2", "Bob", "", "B2", "z" }, dt.Rows[1].ItemArray);
            var nl = Environment.NewLine;
            // The report lists duplicate renames before empty-header renames, and each entry
            // carries its zero-based column index.
            Assert.Equal("Changed column names <old> @ column index # - <new>:" + nl
                + "Name @ column index 1 - headers#csv.Name" + nl
                + "NAME @ column index 3 - headers#csv.NAME1" + nl
                + "<Empty> @ column index 2 - headers#csv#NoName" + nl
                + "<Empty> @ column index 4 - headers#csv#NoName1", msg);
        }

        [Fact]
        public void CSVtoDataTableWithCSVLib_QuotedFieldsAndLoneEmptyHeader()
        {
            string msg;
            // The second argument is the prefix for a nameless column, as p#NoName shows. A single
            // empty header gets no number, and the quoted "x,y" stays one field.
            var dt = helper.CSVtoDataTableWithCSVLib(new StringReader("A,,B\n\"x,y\",,3\n"), "p", out msg);

            Assert.Equal(new[] { "A", "p#NoName", "B" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { "x,y", "", "3" }, dt.Rows.Cast<DataRow>().Single().ItemArray);
        }

        [Fact]
        public void DataTableToCSV_QuotesCommas_StaticFormDropsEmptyRows()
        {
            var dt = new DataTable();
            dt.Columns.Add("Name");
            dt.Columns.Add("Qty");
            dt.Rows.Add("Ann", "1");
            dt.Rows.Add("", "");
            dt.Rows.Add("Lee, Bob", "2");

            var kept = Path.Combine(TempDir, "kept.csv");
            var dropped = Path.Combine(TempDir, "dropped.csv");
            helper.DataTableToCSV(dt, kept);
            // The static overload's third argument drops rows whose fields are all empty. The
            // instance call keeps such rows and writes each one as a bare ",".
            CsvTool.DataTableToCSV(dt, dropped, true);

            Assert.Equal(new[] { "Name,Qty", "Ann,1", ",", "\"Lee, Bob\",2" }, File.ReadAllLines(kept));
            Assert.Equal(new[] { "Name,Qty", "Ann,1", "\"Lee, Bob\",2" }, File.ReadAllLines(dropped));

            string msg;
            // Reading the written file back checks that quoting round-trips. msg stays null
            // because no header needs renaming.
            var back = helper.CSVtoDataTable(dropped, out msg);
            Assert.Null(msg);
            Assert.Equal("Lee, Bob", back.Rows[1]["Name"]);
        }

        [Fact]
        public void LINQResultsToString_ObjectRows_HeaderFromProperties()
        {
            var query = new[] { new { Sec__Id = "S1", Desc = "a,b" }, new { Sec__Id = "S2", Desc = "c" } }.AsQueryable();
            string body = null;
            string header = null;

            // ";" replaces commas inside values, so a,b becomes a;b, and true asks for the header
            // string. A double underscore in a property name becomes a space, and every line ends
            // with a trailing comma and CRLF.
            CsvTool.LINQResultsToString(query, ref body, ref header, ";", true);

            Assert.Equal("Sec Id,Desc,\r\n", header);
            Assert.Equal("S1,a;b,\r\nS2,c,\r\n", body);
        }

        [Fact]
        public void LINQResultsToCSV_DataRows_AppendWritesHeaderOnce()
        {
            var dt = new DataTable();
            dt.Columns.Add("Sec__Id");
            dt.Columns.Add("Qty");
            dt.Rows.Add("S1", "1,5");
            var dest = Path.Combine(TempDir, "out.csv");

            // Both calls append to the same file, but the header is written only by the first. "."
            // replaces the comma in 1,5, and the DataRow column name keeps its double underscore.
            CsvTool.LINQResultsToCSV(dt.AsEnumerable().AsQueryable(), dest, ".", true);
            CsvTool.LINQResultsToCSV(dt.AsEnumerable().AsQueryable(), dest, ".", true);

            Assert.Equal(new[] { "Sec__Id,Qty,", "S1,1.5,", "S1,1.5," }, File.ReadAllLines(dest).Where(l => l.Length > 0));
        }
    }
}
