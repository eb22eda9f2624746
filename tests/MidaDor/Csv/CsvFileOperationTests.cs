/*
 * Tests CsvHelper's file-level operations: timestamped backups, column and row edits, lookups
 * against a second file, report clean-up, and small readers that fill lists or hashtables. Many
 * operations rewrite their source file, so each test writes fresh input into the temp folder and
 * reads the result back line by line. Rewritten rows come back with every field quoted, while
 * addCol and selectCols keep plain fields. The console test sits in its own collection because it
 * swaps the process-wide Console.Out.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Xunit;
using CsvTool = MidaDor.CsvHelper;

namespace MidaDorTests.Csv
{
    public class CsvFileOperationTests : CsvTempFolder
    {
        /// <summary>
        /// The shared input holds three people in teams A, B and A, so a filter on A gives two rows
        /// and grouping by team counts 2 and 1.
        /// </summary>
        private const string People = "Id,First,Last,Team\n1,Ann,Lee,A\n2,Bob,Ray,B\n3,Cy,Fox,A\n";
        private const string Teams = "Team,Lead,Floor\nA,Zoe,3\n";
        private readonly CsvTool helper = new CsvTool(MidaDor.CSVProcessingType.ExternalLibraryProcessing);

        [Fact]
        public void CopyFile_AddsTimestampBesideTheSourceOrInTheGivenFolder()
        {
            var src = Write("people.csv", People);
            var other = Directory.CreateDirectory(Path.Combine(TempDir, "bak")).FullName;

            // Without a folder, the backup lands beside the source. Its name gets groups of eight,
            // six and three digits inserted before the extension.
            var beside = helper.copyFile(src);
            var inFolder = helper.copyFile(src, other);

            Assert.Equal(TempDir, Path.GetDirectoryName(beside));
            Assert.Equal(other, Path.GetDirectoryName(inFolder));
            Assert.Matches(@"^people_\d{8}_\d{6}_\d{3}\.csv$", Path.GetFileName(inFolder));
            Assert.Equal(People, File.ReadAllText(inFolder));
            // A source in a subfolder is backed up into that same subfolder, not into TempDir.
            Directory.CreateDirectory(Temp("people"));
            Assert.Equal(Temp("people"), Path.GetDirectoryName(helper.copyFile(Write(Path.Combine("people", "people.csv"), People))));
            // A missing source surfaces as a plain Exception whose message begins with the backup
            // error text.
            var ex = Assert.Throws<Exception>(() => helper.copyFile(Path.Combine(TempDir, "none.csv"), other));
            Assert.StartsWith("Error trying to back up file", ex.Message);
        }

        [Fact]
        public void ColumnOperations_ConcatenateAddAndSelect()
        {
            var concat = Write("concat.csv", People);
            var added = Write("added.csv", People);
            var selected = Path.Combine(TempDir, "selected.csv");

            helper.concatenateCols(concat, "First,Last", "Full", " ");
            helper.addCol(added, "Desk", "NY");
            // The output keeps the source column order, Id before Last, even though the list names
            // Last first.
            helper.selectCols(Write("people.csv", People), selected, "Last,Id");

            Assert.Equal(new[] { "Id,First,Last,Team,Full", "\"1\",\"Ann\",\"Lee\",\"A\",\"Ann Lee\"",
                "\"2\",\"Bob\",\"Ray\",\"B\",\"Bob Ray\"", "\"3\",\"Cy\",\"Fox\",\"A\",\"Cy Fox\"" }, File.ReadAllLines(concat));
            Assert.Equal(People, File.ReadAllText(Directory.GetFiles(TempDir, "concat_*.csv").Single()));
            Assert.Equal(new[] { "Id,First,Last,Team,Desk", "1,Ann,Lee,A,NY", "2,Bob,Ray,B,NY", "3,Cy,Fox,A,NY" }, File.ReadAllLines(added));
            Assert.Equal(new[] { "Id,Last", "1,Lee", "2,Ray", "3,Fox" }, File.ReadAllLines(selected));
        }

        [Fact]
        public void RowOperations_FilterGroupAndUnion()
        {
            var src = Write("people.csv", People);
            var filtered = Path.Combine(TempDir, "filtered.csv");
            var grouped = Path.Combine(TempDir, "grouped.csv");
            var union = Path.Combine(TempDir, "union.csv");

            // Given a destination, the filter leaves src untouched, so the group and union calls
            // still see all three people.
            helper.filterDataByCol(src, "Team", "A", filtered);
            helper.groupDataByCol(src, grouped, "Team");
            helper.unionFiles(src, Write("more.csv", "Id,First,Last,Team\n4,Di,Orr,C\n"), union);

            Assert.Equal(new[] { "Id,First,Last,Team", "\"1\",\"Ann\",\"Lee\",\"A\"", "\"3\",\"Cy\",\"Fox\",\"A\"" }, File.ReadAllLines(filtered));
            // Grouping writes one row per distinct Team value, with the key quoted and the count
            // bare.
            Assert.Equal(new[] { "Team,Count", "\"A\",2", "\"B\",1" }, File.ReadAllLines(grouped));
            Assert.Equal(new[] { "Id,First,Last,Team", "\"1\",\"Ann\",\"Lee\",\"A\"", "\"2\",\"Bob\",\"Ray\",\"B\"",
                "\"3\",\"Cy\",\"Fox\",\"A\"", "\"4\",\"Di\",\"Orr\",\"C\"" }, File.ReadAllLines(union));
            // Without a destination, both calls rewrite own. The filter leaves the A rows, and the
            // union then appends the data rows of filtered, so the header appears once.
            var own = Write("own.csv", People);
            helper.filterDataByCol(own, "Team", "A");
            helper.unionFiles(own, filtered);
            Assert.Equal(File.ReadAllLines(filtered).Concat(File.ReadAllLines(filtered).Skip(1)), File.ReadAllLines(own));
        }

        [Fact]
        public void LookupDataByCol_AllColumns_UnmatchedRowKeepsTheHeaderWidth()
        {
            var src = Write("people.csv", People);

            // An empty column name brings every non-key column of teams.csv, each prefixed t_.
            // Bob's team B has no match, so his row gets empty strings to keep the header width.
            helper.lookupDataByCol(src, Write("teams.csv", Teams), "Team", "", "t_");

            Assert.Equal(new[] { "Id,First,Last,Team,t_Lead,t_Floor", "\"1\",\"Ann\",\"Lee\",\"A\",\"Zoe\",\"3\"",
                "\"2\",\"Bob\",\"Ray\",\"B\",\"\",\"\"", "\"3\",\"Cy\",\"Fox\",\"A\",\"Zoe\",\"3\"" }, File.ReadAllLines(src));
        }

        [Fact]
        public void LookupDataByCol_OneColumn_LinkByFirstColumn_AndRestoreOnError()
        {
            var one = Write("one.csv", People);
            var first = Write("first.csv", People);
            var bad = Write("bad.csv", People);
            var teams = Write("teams.csv", Teams);

            // Naming Floor copies only that column, and it gets no prefix.
            helper.lookupDataByCol(one, teams, "Team", "Floor");
            // leads.csv has no Team column, so Team is matched against its first column, Code, and
            // Lead is added.
            helper.lookupDataByCol(first, Write("leads.csv", "Code,Lead\nA,Zoe\n"), "Team");
            var ex = Assert.Throws<Exception>(() => helper.lookupDataByCol(bad, teams, "Desk"));

            Assert.Equal(new[] { "Id,First,Last,Team,Floor", "\"1\",\"Ann\",\"Lee\",\"A\",\"3\"",
                "\"2\",\"Bob\",\"Ray\",\"B\",\"\"", "\"3\",\"Cy\",\"Fox\",\"A\",\"3\"" }, File.ReadAllLines(one));
            Assert.Equal(new[] { "Id,First,Last,Team,Lead", "\"1\",\"Ann\",\"Lee\",\"A\",\"Zoe\"",
                "\"2\",\"Bob\",\"Ray\",\"B\",\"\"", "\"3\",\"Cy\",\"Fox\",\"A\",\"Zoe\"" }, File.ReadAllLines(first));
            Assert.StartsWith("Error looking up fields in file " + teams, ex.Message);
            Assert.Equal(People, File.ReadAllText(bad));
        }

        [Fact]
        public void RiskManagerReports_RM3CleanedAndRM4Merged()
        {
            // The RM3 input is tab-separated. It has title lines, a header row, a Positions line,
            // blank lines and a trailing Risk Setting Info block.
            var rm3 = Write("report.xls", "RiskManager Report\nPortfolio: Demo\nDate: 2024-01-31\n\nCurrency: USD\n\n"
                + "Portfolio\\Total\tMarket Value\tVaR\nPositions\t\t\nFund A\t100\t5\n\nFund B\t200\t7\nRisk Setting Info\nConfidence\t95\n");
            var rm4a = Write("a.csv", "Level,Position [sampleuser@samplehost]\\Name,Security ID,Market Value [USD]\n"
                + "0,Bond A,S1,100\n1,Bond A lot,S1,50\n0,Stock B,S2,200\n");
            var rm4b = Write("b.csv", "Level,Name,Security ID,Price\n0,Bond A,S1,99.5\n");
            var merged = Path.Combine(TempDir, "merged.csv");

            // The call writes report.csv beside the source and returns the same rows as a table.
            // Only the header and fund rows are kept, Portfolio\Total is cut to Portfolio, and
            // reading stops at the settings block.
            var dt = helper.CSVtoDataTableRM3(rm3);
            // Before merging, each source header is rewritten: the bracketed prefix before \Name
            // is dropped, Security ID becomes SecurityID, and Market Value [USD] becomes USD. The
            // merged file holds a single row. The Level 1 lot line does not appear, nor does S2,
            // which has no match in b.csv.
            helper.mergeReportsRM4(rm4a, rm4b, merged, "SecurityID");

            Assert.Equal(new[] { "Portfolio,Market Value,VaR", "Fund A,100,5", "Fund B,200,7" }, File.ReadAllLines(Path.Combine(TempDir, "report.csv")));
            Assert.Equal(new object[] { "Fund B", "200", "7" }, dt.Rows[1].ItemArray);
            Assert.Equal("Level,Name,SecurityID,USD", File.ReadAllLines(rm4a)[0]);
            Assert.Equal(new[] { "source1.Level,source1.Name,source1.SecurityID,source1.USD,source2.Level,source2.Name,source2.SecurityID,source2.Price",
                "\"0\",\"Bond A\",\"S1\",\"100\",\"0\",\"Bond A\",\"S1\",\"99.5\"" }, File.ReadAllLines(merged));
        }

        [Fact]
        public void LineTools_CleanupProcessLog_ReplaceHeaders_CSVtoHashtable()
        {
            // The log name holds an extra dot, and its first two lines are not wanted in the
            // result.
            var log = Write("proc.log.csv", "Started\na,b\nx,y,z\n1,2,3,4\n");
            var headers = Write("headers.csv", "[p]A,[p]B,C\n1,2,3\n");
            var holidays = Write("holidays.csv", "Date,Name\n2024-12-25,Christmas\n2024-01-01,New Year\n2024-12-25,Dup\nbad\n");

            // The file is renamed to proc_log.csv, and the new path comes back through the ref
            // argument.
            helper.cleanupProcessLog(ref log);
            // The [p] prefix is stripped and A and B are mapped through the hashtable. C has no
            // prefix and stays, and the data line and the \n endings are left untouched.
            CsvTool.ReplaceHeaders(headers, "[p]", new Hashtable { { "A", "Alpha" }, { "B", "Beta" } }, ",");
            // Keys come from the first column. The header, the repeated key and the one-field line
            // add nothing, so two entries remain and the first value for a repeated key is kept.
            var ht = helper.CSVtoHashtable(holidays);
            var ex = Assert.Throws<Exception>(() => helper.CSVtoHashtable(Path.Combine(TempDir, "none.csv")));

            Assert.Equal(Path.Combine(TempDir, "proc_log.csv"), log);
            Assert.Equal(new[] { "x,y,z", "1,2,3,4" }, File.ReadAllLines(log));
            Assert.Equal("Alpha,Beta,C\n1,2,3\n", File.ReadAllText(headers));
            Assert.Equal(2, ht.Count);
            Assert.Equal("Christmas", ht["2024-12-25"]);
            Assert.Equal("New Year", ht["2024-01-01"]);
            Assert.Equal("Error adding holiday list: Incorrect or missing Holiday File. Check that Holiday configuration file exists.", ex.Message);
        }

        [Fact]
        public void IssueReaders_ReadSOLRETORIssues_CSVtoHT_IssueMap()
        {
            // The header and the two-field line add no entries. The first value wins for a
            // repeated key, so MAPX1 keeps ISSX1 and ISSX1 keeps First even though Third comes
            // later.
            var issues = Write("issues.csv", "IssueMap,Issue,Description\nMAPX1,ISSX1,First\nMAPX1,ISSX2,Second\nMAPX2,ISSX1,Third\nshort,line\n");

            // Every line becomes an anonymous object, the header included, as the ToString checks
            // show.
            var list = CsvTool.readSOLRETORIssues(Write("two.csv", "IssueMap,Issue,Description\nM1,I1,Missing price\n"));
            CsvTool.CSVtoHT_IssueMap(issues);

            Assert.Equal(new[] { "{ issueMap = IssueMap, issue = Issue, description = Description }",
                "{ issueMap = M1, issue = I1, description = Missing price }" }, list.Cast<object>().Select(o => o.ToString()));
            // CSVtoHT_IssueMap returns nothing and fills private static hashtables, so the test
            // reads them by reflection.
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            var map = (Hashtable)typeof(CsvTool).GetField("htIssueMap", flags).GetValue(null);
            var issue = (Hashtable)typeof(CsvTool).GetField("htIssue", flags).GetValue(null);
            Assert.Equal("ISSX1", map["MAPX1"]);
            Assert.Equal("ISSX1", map["MAPX2"]);
            Assert.Equal("First", issue["ISSX1"]);
            Assert.Equal("Second", issue["ISSX2"]);
            Assert.False(map.ContainsKey("IssueMap") || map.ContainsKey("short"));
        }
    }

    /// <summary>
    /// Tests in this collection never run in parallel with other collections, because readCSV
    /// writes to the shared Console.Out.
    /// </summary>
    [CollectionDefinition("CsvConsole", DisableParallelization = true)]
    public class CsvConsoleCollection
    {
    }

    [Collection("CsvConsole")]
    public class CsvReadCsvTests : CsvTempFolder
    {
        [Fact]
        public void ReadCSV_PrintsNameIdSecTypeAndPositionTypeOfEveryLine()
        {
            var src = Write("positions.csv", "Row,Name,PosId,SecType,PosType\n1,Bond A,P1,BOND,bond\n");
            var console = Console.Out;
            var output = new StringWriter();
            // Console.SetOut is process-wide, so the finally block restores the old writer even if
            // readCSV throws.
            Console.SetOut(output);
            try
            {
                CsvTool.readCSV(src);
            }
            finally
            {
                Console.SetOut(console);
            }

            // For every line, header included, readCSV prints Name, PosId, SecType and PosType
            // separated by spaces; the Row column is not printed.
            Assert.Equal(new[] { "Name PosId SecType PosType", "Bond A P1 BOND bond" },
                output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
