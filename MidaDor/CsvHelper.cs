/*
 * Reads, reshapes and rewrites comma-separated files, mostly by loading them into DataTables and
 * writing rows back out as text. Instance operations load through CSVtoDataTable, which uses
 * either the CsvHelper library reader or an OLE DB text driver, depending on the processing type
 * given to the constructor. Most operations that overwrite a source file first copy it to a
 * timestamped backup through copyFile, in the directory held by the static _backupDir. Static
 * helpers clean up particular report layouts in place, fill static issue hashtables, and turn LINQ
 * query results into CSV text. The static delim and qualifier fields control the DataTableToCSV
 * writers and the union writer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CSV = CsvHelper;


namespace MidaDor
{
    public class CsvHelper
    {
        /// <summary>
        /// Appended to the file-derived prefix to name blank header cells; ProcessSimilarElements
        /// looks for it to report such columns as "&lt;Empty&gt;".
        /// </summary>
        private const string EMPTY_COLUMN_NAME_SUFIX = "#NoName";
        /// <summary>
        /// Public and static, so changing it changes the separator for both DataTableToCSV
        /// overloads and for unionFiles in every instance; the other writers take their own delim
        /// parameter.
        /// </summary>
        public static string delim = ",";
        /// <summary>
        /// Wraps values that contain a comma in the DataTableToCSV writers; a qualifier inside such
        /// a value is doubled.
        /// </summary>
        public static string qualifier = "\"";

        /// <summary>
        /// Static, so a value set through BackupDir on one instance is seen by every instance; when
        /// empty or not an existing directory, copyFile puts the backup beside the source file.
        /// </summary>
        public static string _backupDir = string.Empty;

        public string BackupDir
        {
            get
            {
                return _backupDir;
            }
            set 
            { 
                _backupDir = value; 
            }
        }

        /// <summary>
        /// Chooses the loader in CSVtoDataTable; CSVtoDataTableWithCSVLib throws when this is
        /// OLEDBProcessing, so that path is reachable only from the library setting.
        /// </summary>
        private CSVProcessingType type;


        /// <summary>
        /// The type has no setter, so an instance keeps one loading strategy for its whole life.
        /// </summary>
        public CsvHelper(CSVProcessingType type)
        {
            this.type = type;    
        }

        /// <summary>
        /// Prints fields 1 to 4 of every line, including the header, after a plain comma split that
        /// ignores quotes. The query is lazy, so a line with fewer than five fields throws inside
        /// the foreach after earlier lines were already printed.
        /// </summary>
        public static void readCSV(string csvSource)
        {
            var data =
                from line in File.ReadAllLines(csvSource)
                let d = line.Split(',')
                select new { name = d[1],
                             clientPositionID = d[2],
                             clientSecType = d[3],
                             positionType = d[4]
                };
            foreach (var line in data)
            {
                Console.WriteLine("{0} {1} {2} {3}", line.name, line.clientPositionID, line.clientSecType, line.positionType);
            }
        }

        /// <summary>
        /// Returns an ArrayList of anonymous objects built from the first three comma-separated
        /// fields of each line; the header line is not skipped, and any line with fewer than three
        /// fields makes the call throw.
        /// </summary>
        public static System.Collections.ArrayList readSOLRETORIssues(string csvSource)
        {
            var retList = new System.Collections.ArrayList();

            var data =
                from line in File.ReadAllLines(csvSource)
                let d = line.Split(',')
                select new 
                {   
                    issueMap = d[0],
                    issue = d[1],
                    description = d[2],
                };


            // ToArray runs the deferred query, so the file read and any index error happen here
            // rather than when the caller uses the list.
            retList.AddRange(data.ToArray());
            

            return retList;
        }

        /// <summary>
        /// Rewrites only the header row of the file in place. Every line is read into memory first
        /// because the same path is then reopened with overwrite.
        /// </summary>
        public static void modifyFirstRow(string csv)
        {
            var dest = new System.Collections.ArrayList();
            var csvDest = String.Empty;
            using (var rdr = new StreamReader(csv))
            {
                string line = null;
                while ((line = rdr.ReadLine()) != null)
                {
                    dest.Add(line);
                }
            }
            if (dest.Count > 0)
            {
                var first = dest[0].ToString().Split(',');
                for (int x = 0; x < first.Length; x++)
                {
                    // The test is "> 0", so a bracket at position 0 does not cut anything;
                    // otherwise text before the last '[' is dropped. Example: "Price [Desk]"
                    // becomes "[Desk]", and the replacements below turn it into "Desk".
                    if (first[x].IndexOf("[") > 0)
                    {
                        first[x] = first[x].Substring(first[x].LastIndexOf("["));
                    }
                    // Removes one fixed bracketed account prefix, then every space, double quote
                    // and square bracket from the header cell.
                    first[x] = first[x].Replace("[sampleuser@samplehost]\\", "").Replace(" ", "").Replace("\"", "").Replace("[", "").Replace("]", "");
                }
                dest[0] = string.Join(",", first);
            }
            using (var sw = new StreamWriter(csv, false))
            {
                foreach (var l in dest)
                {
                    sw.WriteLine(l);
                }
            }
        }

        /// <summary>
        /// Turns a tab-separated report into comma-separated text. The first six physical lines,
        /// blank lines and lines containing "Positions" are dropped, and reading stops at a line
        /// exactly equal to "Risk Setting Info". The path is returned through ref with ".xls"
        /// changed to ".csv".
        /// </summary>
        public static void cleanupRM3Report(ref string csv)
        {
            var csvDest = new System.Collections.ArrayList();
            var l = String.Empty;
            var line = 0;
            using (var rdr = new StreamReader(csv))
            {
                string source = null;
                while ((source = rdr.ReadLine()) != null)
                {
                    if ((line > 5) && (source.Length > 0) && (!source.Contains("Positions")))
                    {
                        // Only the seventh physical line gets "\Total" removed; if that line is
                        // blank or mentions Positions, no line is changed this way.
                        if (line == 6)
                        {
                            source = source.Replace("\\Total", "");
                        }
                        // The stop check sits inside the filter, so a "Risk Setting Info" line
                        // among the first six lines does not end the read.
                        if (source.Equals("Risk Setting Info"))
                        {
                            break;
                        }
                        csvDest.Add(source.Replace("\t", ","));
                    }
                    line++;
                }
            }
            // The replacement applies to the whole path string. If the path contains no ".xls",
            // the output goes back over the input, which is possible because the reader's using
            // block has already closed it.
            csv = csv.Replace(".xls", ".csv");
            // When nothing was kept, no file is written, yet the caller still receives the renamed
            // path through ref.
            if (csvDest.Count > 0)
            {
                using (var wriFile = new StreamWriter(csv, false))
                {

                    foreach (var d in csvDest)
                    {
                        wriFile.WriteLine(d);

                    }
                    wriFile.Close();
                }
            }
        }

        /// <summary>
        /// Keeps only lines with at least three comma-separated fields and writes them back. If the
        /// file name without its extension contains a dot after its first character, dots become
        /// underscores, the output goes to that new name and the original file stays untouched.
        /// Example: "run.2.log" is written to "run_2.log".
        /// </summary>
        public void cleanupProcessLog(ref string csv)
        {
            var csvDest = new System.Collections.ArrayList();
            var l = String.Empty;
            var source = String.Empty;
            var Line = String.Empty;
            using (var rdr = new StreamReader(csv))
            {
                string line = null;
                while ((line = rdr.ReadLine()) != null)
                {
                    Line = line;
                    string[] Fields = Line.Split(',');
                    if (Fields.Length > 2)
                    {
                        csvDest.Add(line);
                    }
                }
            }

            if (csvDest.Count > 0)
            {
                // "> 0" leaves names that start with a dot, such as ".log", on the original path.
                if (Path.GetFileNameWithoutExtension(csv).IndexOf(".") > 0)
                {
                    csv = Path.Combine(Path.GetDirectoryName(csv),Path.GetFileNameWithoutExtension(csv).Replace(".","_") + Path.GetExtension(csv));
                }
                using (var wriFile = new StreamWriter(csv, false))
                {
                    foreach (var d in csvDest)
                    {
                        wriFile.WriteLine(d);

                    }
                    wriFile.Close();
                }
            }
        }

        /// <summary>
        /// htIssueMap maps field 0 to field 1, and htIssue (below) maps field 1 to field 2. Both
        /// are static and are only added to, so data from several files accumulates for the life of
        /// the process.
        /// </summary>
        private static System.Collections.Hashtable htIssueMap = new System.Collections.Hashtable();
        private static System.Collections.Hashtable htIssue = new System.Collections.Hashtable();
        /// <summary>
        /// Skips the header line and reads comma-split rows with three or more fields. When a key
        /// is already present, the earlier value is kept, so the first occurrence wins, including
        /// occurrences from earlier calls.
        /// </summary>
        public static void CSVtoHT_IssueMap(string csvSource)
        {
            var l = String.Empty;
            using (var rdr = new StreamReader(csvSource))
            {
                string line = null;
                // Discards the header line; on an empty file this returns null and the loop below
                // never runs.
                rdr.ReadLine();
                while ((line = rdr.ReadLine()) != null)
                {
                    string[] Fields = line.Split(',');
                    if (Fields.Length > 2)
                    {
                        if (!htIssue.ContainsKey(Fields[1]))
                        {
                            htIssue.Add(Fields[1], Fields[2]);
                        }
                        if (!htIssueMap.ContainsKey(Fields[0]))
                        {
                            htIssueMap.Add(Fields[0], Fields[1]);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Builds a key/value map from the first two comma-separated fields of each row after the
        /// header. Rows with one field are skipped, extra fields are ignored, and for duplicate
        /// keys the first row wins. Any failure, including a missing file, is rethrown as a plain
        /// Exception whose text starts with the holiday-list message.
        /// </summary>
        public System.Collections.Hashtable CSVtoHashtable(string csvSource)
        {
            System.Collections.Hashtable ht = null;
            var l = String.Empty;
            try
            {
                if (!File.Exists(csvSource))
                {
                    // If the given path does not exist, the same file name is tried in the current
                    // working directory; for example "C:\cfg\h.csv" falls back to "<cwd>\h.csv".
                    csvSource = Path.Combine(Environment.CurrentDirectory, Path.GetFileName(csvSource));
                }
                if (csvSource.Length == 0 || !File.Exists(csvSource))
                {
                    throw new Exception("Incorrect or missing Holiday File. " +
                        "Check that Holiday configuration file exists.");
                }

                using (var rdr = new StreamReader(csvSource))
                {
                    string line = null;
                    // skip the header
                    rdr.ReadLine();

                    ht = (new System.Collections.Hashtable());

                    while ((line = rdr.ReadLine()) != null)
                    {
                        string[] Fields = line.Split(',');
                        if (Fields.Length > 1 && !ht.ContainsKey(Fields[0]))
                        {
                            ht.Add(Fields[0], Fields[1]);
                        }
                    }
                }
                
            }
            catch (Exception e)
            {
                // Only the inner message is kept; the original exception is not attached as
                // InnerException.
                throw new Exception("Error adding holiday list: " + e.Message);
            }
            return ht;
        }        

        /// <summary>
        /// With the library loader, blank and duplicate headers are renamed using a prefix made
        /// from the file name with dots replaced by '#', so "trades.csv" gives "trades#csv". The
        /// rename message is discarded here.
        /// </summary>
        public System.Data.DataTable CSVtoDataTable(string csvSource)
        {
            switch(type)
            {
                case CSVProcessingType.ExternalLibraryProcessing:
                    string outputMsg;
                    string prefix = Path.GetFileName(csvSource).Replace('.', '#');
                    return CSVtoDataTableWithCSVLib(new StreamReader(csvSource), prefix, out outputMsg);
                case CSVProcessingType.OLEDBProcessing:
                    return CSVtoDataTableWithOLEDB(csvSource);
                default:
                    throw new NotImplementedException();                    
            }
        }

        /// <summary>
        /// Same dispatch as the overload above, but returns the header-rename message. The OLE DB
        /// branch does no renaming, so it reports null.
        /// </summary>
        public System.Data.DataTable CSVtoDataTable(string csvSource, out string outputMsg)
        {
            switch(type)
            {
                case CSVProcessingType.ExternalLibraryProcessing:
                    string prefix = Path.GetFileName(csvSource).Replace('.', '#');
                    return CSVtoDataTableWithCSVLib(new StreamReader(csvSource), prefix, out outputMsg);
                case CSVProcessingType.OLEDBProcessing:
                    outputMsg = null;
                    return CSVtoDataTableWithOLEDB(csvSource);
                default:
                    throw new NotImplementedException();                    
            }
        }
               
        /// <summary>
        /// The first record becomes the header and is fixed by PrepareColumnNames. One untyped
        /// column is created per header, and each later record fills one row by column position.
        /// </summary>
        public System.Data.DataTable CSVtoDataTableWithCSVLib(TextReader reader, string namePrefix, out string outputMsg)
        {
            if (type == CSVProcessingType.OLEDBProcessing)
            {            
                throw new NotImplementedException();            
            }

            var csvToDataTable = new System.Data.DataTable();
            outputMsg = null;

            using (var csv = new CSV.CsvReader(reader))
            {
                // CsvHelper needs Read to load the first record before ReadHeader can treat it as
                // the header row; reversing the two calls would fail.
                csv.Read();
                csv.ReadHeader();
                var fields = csv.Context.HeaderRecord.ToList();
                // Renaming has to happen before the columns are added, because a
                // DataColumnCollection rejects duplicate names, and by default it compares them
                // without regard to case, just as GetSimilarElements does.
                PrepareColumnNames(fields, namePrefix, out outputMsg);

                foreach(var field in fields)
                {
                    csvToDataTable.Columns.Add(field);
                }

                while (csv.Read())
                {
                    System.Data.DataRow row = csvToDataTable.NewRow();

                    foreach (System.Data.DataColumn col in csvToDataTable.Columns)
                    {
                        // Columns were added in header order, so this index equals the field
                        // position; values are read by position and are unaffected by any
                        // renaming.
                        var colId = csvToDataTable.Columns.IndexOf(col.ColumnName);
                        // Columns.Add(string) creates string columns, so each field is read as a
                        // string.
                        row[col.ColumnName] = csv.GetField(col.DataType, colId);
                    }

                    csvToDataTable.Rows.Add(row);
                }            
            }
            return csvToDataTable;
        }
        
        /// <summary>
        /// Fixing CVS header names:
        /// Removing empty header cells
        /// Fixing duplicate headers
        /// </summary>
        /// <param name="fieldHeaders"></param>
        /// <param name="outputMsg">Returns simple description, if there was changes in header names, like,
        /// "Changed column names <old> @ column index & - <new> </param>
        static void PrepareColumnNames(List<string> fieldHeaders, string prefix, out string outputMsg)
        {
            // Keyed by the new header name, with "old @ column index n" as the value; the message
            // below prints them as "old - new".
            var changedNames = new Dictionary<string, string>();

            for (int i = 0; i < fieldHeaders.Count; i++)
            {
                // Blank headers become prefix + "#NoName", such as "trades#csv#NoName". Several
                // blanks therefore become identical and are numbered by the duplicate pass that
                // follows.
                if( string.IsNullOrEmpty(fieldHeaders[i]) )
                {
                    fieldHeaders[i] = prefix + EMPTY_COLUMN_NAME_SUFIX;
                }
            }
            
            outputMsg = null;
            // Positions already renamed as part of a duplicate group are listed here so a later
            // pass does not treat them again.
            var skipIndexes = new List<int>();

            for (int i = 0; i < fieldHeaders.Count; i++)
            {
                if (skipIndexes.Contains(i))
                {
                    continue;
                }
                // Example with prefix "t#csv" and headers ["Id","ID",""]: the blank becomes
                // "t#csv#NoName". The group at 0 is {0:"Id",1:"ID"}, which becomes "t#csv.Id" and
                // "t#csv.ID1". Index 2 forms a group of one and stays as it is.
                var similarElements = GetSimilarElements(fieldHeaders, i);
                ProcessSimilarElements(fieldHeaders, similarElements, prefix, changedNames, ref skipIndexes);
            }

            if (changedNames.Count > 0)
            {
                outputMsg = "Changed column names <old> @ column index # - <new>:" + Environment.NewLine;
                outputMsg += string.Join(Environment.NewLine, changedNames.Select(x => x.Value + " - " + x.Key).ToArray());
            }
        }

        /// <summary>
        /// A group of one is left unchanged. Otherwise the first member keeps its name and the
        /// later members get the suffixes 1, 2, and so on. Names that do not already contain the
        /// prefix get "prefix." in front. Example: two blanks "p#NoName" become "p#NoName" and
        /// "p#NoName1" and are reported as "&lt;Empty&gt;".
        /// </summary>
        static void ProcessSimilarElements(List<string> fieldHeaders, Dictionary<int,string> similarElements, string prefix, Dictionary<string, string> changedNames, ref List<int> skipIndexes)
        {
            int count = similarElements.Count;
            if (count <= 1)
            {
                return;
            }

            var list = similarElements.ToList();
            var lastKVP = list.Last();
            var last = lastKVP.Value;

            for (int i = 0; i < count; i++)
            {
                // The suffix is the member's position in the group, not its column index;
                // duplicates at columns 2, 5 and 9 get "", "1" and "2".
                string postfix = i == 0 ? string.Empty : i.ToString();
                var toChange = list[i].Value;
                var temp = toChange;
                // This is a substring test, so a header that already contains the prefix text
                // anywhere is not prefixed again.
                if (!temp.Contains(prefix))
                {
                    temp = prefix + "." + temp;
                }
                fieldHeaders[list[i].Key] = temp + postfix;
                skipIndexes.Add(list[i].Key);
                toChange = toChange.Contains(EMPTY_COLUMN_NAME_SUFIX) ? "<Empty>" : toChange;
                var oldKey = string.Format("{0} @ column index {1}", toChange, list[i].Key);
                // Recorded under the final name, with the original text and column index, for the
                // summary message.
                changedNames[fieldHeaders[list[i].Key]] = oldKey;
            }
        }

        /// <summary>
        /// Returns the header at startIndex together with every later header equal to it, ignoring
        /// case, keyed by position. It looks only forward, because earlier matching positions were
        /// already renamed and skipped. A result of size 1 means the header is unique from here on.
        /// </summary>
        static Dictionary<int , string> GetSimilarElements(List<string> fieldHeaders, int startIndex)
        {
            var similarElements = new Dictionary<int, string>();

            similarElements[startIndex] = fieldHeaders[startIndex];

            for (int i = startIndex + 1; i < fieldHeaders.Count; i++)
            {
                if (string.Compare(fieldHeaders[startIndex], fieldHeaders[i], true) == 0)
                {
                    similarElements[i] = fieldHeaders[i];
                }
            }

            return similarElements;
        
        }


        /// <summary>
        /// Replaces text across the whole file, not just the first line: each occurrence of pattern
        /// + key + delimiter becomes value + delimiter. Example: with HeaderPattern "[", delimiter
        /// "," and the entry "Px" → "Price", "[Px," becomes "Price,".
        /// </summary>
        public static void ReplaceHeaders(string csv, string HeaderPattern, System.Collections.Hashtable ht, string delimeter)
        {
            var csvDest = File.ReadAllText(csv);
            ReplaceHeadersLine(ref csvDest, HeaderPattern, ht, delimeter);

            File.WriteAllText(csv, csvDest);

        }
        public static void ReplaceHeadersLine(ref string originalString, string HeaderPattern, System.Collections.Hashtable ht, string delimeter)
        {
            // Keys are applied in Hashtable enumeration order, which is not defined, so the result
            // can depend on that order when one replacement creates text that another key matches.
            foreach (var key in ht.Keys)
            {
                originalString = originalString.Replace(HeaderPattern + key.ToString() + delimeter, ht[key].ToString() + delimeter);
            }
        }

        /// <summary>
        /// Copies the file to name + "_yyyyMMdd_HHmmss_fff" + extension and returns the new path.
        /// File.Copy does not overwrite, so a second copy with the same timestamp throws. Errors
        /// come back wrapped with a backup message.
        /// </summary>
        public string copyFile(string csvSource, string copyDir = "")
        {
            var csvDest = string.Empty;
            var timeStamp = string.Empty;
            var fn = string.Empty;
            var ext = string.Empty;
            try
            {
                timeStamp = (DateTime.Now.ToString("_yyyyMMdd_HHmmss_fff"));
                fn = Path.GetFileNameWithoutExtension(csvSource);
                ext = Path.GetExtension(csvSource);
                if (copyDir.Length > 0 && Directory.Exists(copyDir))
                {
                    csvDest = Path.Combine(copyDir, fn + timeStamp + ext); 
                }
                else
                {
                    // For a bare file name, GetDirectoryName returns an empty string, so the copy
                    // lands in the current working directory.
                    csvDest = Path.Combine(Path.GetDirectoryName(csvSource), fn + timeStamp + ext);
                }
                File.Copy(csvSource, csvDest);
            }
            catch (Exception e)
            {
                throw new Exception("Error trying to back up file " + e.Message);
            }
            return csvDest;
        }

        /// <summary>
        /// Rewrites csvSource in place with every loaded column plus newColName, which holds the
        /// values of the columns listed in cols joined by colDelim. The header is unquoted and
        /// values are quoted. Example: cols "A,B", colDelim "-", A="x", B="y" gives "x-y".
        /// </summary>
        public void concatenateCols(string csvSource, string cols, string newColName, string colDelim, string delim = ",")
        {
            var dt = CSVtoDataTable(csvSource);
            var BackupFile = string.Empty;
            string[] concatCols = null;
            System.Text.StringBuilder concatValues = null;

            concatCols = cols.Split(',');
            // The table is already in memory, and the backup is taken before the StreamWriter
            // below truncates the source.
            BackupFile = copyFile(csvSource, BackupDir);

            String[] allCols = dt.Columns.Cast<System.Data.DataColumn>().Select(dc => dc.ColumnName).ToArray();

            // newColName is appended last, so the loop bound Length - 1 below covers only the
            // original columns.
            allCols = (new System.Collections.Generic.List <string> (allCols) {newColName}).ToArray();   


            IEnumerable<System.Data.DataRow> AllRows =
                from src in dt.AsEnumerable()
                select src;

            using (TextWriter txtWriter = new StreamWriter(csvSource))
            {
                var row = string.Join(delim, allCols);
                txtWriter.WriteLine(row);
                foreach (System.Data.DataRow src in AllRows)
                {
                    row = string.Empty;
                    concatValues = new System.Text.StringBuilder();
                    for (int i = 0; i < allCols.Length - 1; i++)
                    {
                        row = row + "\"" + src[i].ToString() + "\"" + delim;
                    }

                    foreach (string colName in concatCols)
                    {
                        // Field<string> throws if a listed column does not exist; a null value
                        // adds just the separator.
                        concatValues.Append(src.Field<string>(colName) + colDelim);
                    }
                    // Removes one character, which is the trailing separator when colDelim has
                    // length one.
                    concatValues = concatValues.Remove(concatValues.Length - 1, 1);
                    row = row + "\"" + concatValues.ToString() + "\"";
                    txtWriter.WriteLine(row);

                }
                txtWriter.Close();
            }     

        }


        /// <summary>
        /// Writes to csvDest only the columns whose exact, case-sensitive names appear in cols.
        /// Output keeps the source column order, not the order in cols, so "B,A" over A,B,C gives
        /// A,B. Convert.ToChar throws a FormatException unless delim is exactly one character.
        /// </summary>
        public void selectCols(string csvSource, string csvDest, string cols, string delim = ",")
        {
            var dtDest = CSVtoDataTable(csvSource);
            var dt = dtDest.Copy();
            string[] keepCols = null;
            
            keepCols = cols.Split(Convert.ToChar(delim));

            // Removal runs backwards so RemoveAt does not shift columns that have not been checked
            // yet.
            for (int i = dt.Columns.Count - 1; i >= 0; i--)
            {
                if (keepCols.Contains(dt.Columns[i].ColumnName) == false)
                    dt.Columns.RemoveAt(i);
            }
            this.DataTableToCSV(dt, csvDest);
        }



        /// <summary>
        /// Left outer join of file 1 rows to file 2 rows on linkBy, written back over csvSource1
        /// after a backup. If file 2 has no linkBy column, its first column is the key. An
        /// unmatched row gets empty cells, and several matches produce several output rows. Any
        /// error restores the backup and rethrows with file 2's name.
        /// </summary>
        public void lookupDataByCol(string csvSource1, string csvSource2, string linkBy, string lookupCols = "", string prefix = "", string delim = ",")
        {
            var dt1 = CSVtoDataTable(csvSource1);
            var dt2 = CSVtoDataTable(csvSource2);
            var BackupFile = string.Empty;

            var IndexCol = -1;
            var linkColExists = false;

            var lCols = string.Empty;
            var allCols1 = string.Empty;
            var lkpCol = string.Empty;

            BackupFile = copyFile(csvSource1, BackupDir);

            using (TextWriter txtWriter = new StreamWriter(csvSource1))
            {
                try
                {


                    String[] t1 = dt1.Columns.Cast<System.Data.DataColumn>().Select(dc => dc.ColumnName).ToArray();
                    String[] t2 = dt2.Columns.Cast<System.Data.DataColumn>().Select(dc => dc.ColumnName).ToArray();

                    String[] allCols2 = null;
                    String[] newCols = null;

                    // An exact, case-sensitive name match decides which join form is used below.
                    linkColExists = Array.Exists(t2, element => element.Equals(linkBy));

                    // This first query is replaced in both branches; it gives the var its
                    // anonymous element type so both assignments below can share the variable.
                    var RowLookupDatatable = (from src in dt1.AsEnumerable()
                                              join lkp in dt2.AsEnumerable()
                                                  on src.Field<string>(linkBy) equals lkp.Field<string>(linkBy) into dt
                                              from lkp in dt.DefaultIfEmpty()
                                              select new { src, lkp });


                    if (linkColExists)
                    {
                        IndexCol = Array.IndexOf(t2, linkBy);
                        RowLookupDatatable = (from src in dt1.AsEnumerable()
                                              join lkp in dt2.AsEnumerable()
                                                  on src.Field<string>(linkBy) equals lkp.Field<string>(linkBy) into dt
                                              from lkp in dt.DefaultIfEmpty()
                                              select new { src, lkp });

                    }
                    else
                    {
                        IndexCol = 0;
                        // The cast to object makes both key sides the same type for the join; the
                        // comparison then uses object.Equals, so matching strings compare by
                        // value.
                        RowLookupDatatable = (from src in dt1.AsEnumerable()
                                              join lkp in dt2.AsEnumerable()
                                                  on (object)src.Field<string>(linkBy) equals lkp[0] into dt
                                              from lkp in dt.DefaultIfEmpty()
                                              select new { src, lkp });

                    }
                    var lkpCols = new System.Collections.Generic.List<string>(t2);

                    if (lookupCols.Length == 0)
                    {
                        lkpCols = new System.Collections.Generic.List<string>(t2);
                        // Removes the key column, or the first column when linkBy was missing,
                        // from the file 2 columns that get appended.
                        if (IndexCol >= 0) { lkpCols.RemoveAt(IndexCol); }

                        t2 = lkpCols.ToArray();


                        allCols2 = new string[t2.Length];
                        t2.CopyTo(allCols2, 0);


                        if (prefix.Length > 0)
                        {
                            for (int i = 0; i < allCols2.Length; i++)
                            {
                                allCols2[i] = prefix + allCols2[i];
                            }
                        }

                        // The header is file 1's names followed by the remaining file 2 names,
                        // with the optional prefix applied to the file 2 part only.
                        newCols = new string[t1.Length + t2.Length];
                        t1.CopyTo(newCols, 0);
                        allCols2.CopyTo(newCols, t1.Length);
                    }
                    else
                    {
                        // With a named lookup column, exactly one column is appended, headed by
                        // the prefixed lookup name.
                        newCols = new string[t1.Length + 1];
                        if (prefix.Length > 0)
                        {
                            lkpCol = prefix + lookupCols;
                        }
                        else
                        {
                            lkpCol = lookupCols;
                        }
                        t1.CopyTo(newCols, 0);
                        newCols[newCols.Length - 1] = lkpCol;

                    }
                    // The header line is written unquoted; data cells below are quoted.
                    txtWriter.WriteLine(string.Join(delim, newCols));
                    foreach (var row in RowLookupDatatable)
                    {
                        allCols1 = string.Empty;
                        for (int i = 0; i < t1.Length; i++)
                        {
                            allCols1 = allCols1 + "\"" + NullToString(row.src[i]) + "\"" + delim;
                        }

                        if (lookupCols.Length == 0)
                        {
                            // t2 lost the key column, so the loop runs over file 2's original
                            // positions and skips IndexCol, which keeps i aligned with the
                            // positions in row.lkp.
                            for (int i = 0; i < t2.Length + 1; i++) // +1 here is to include linkBy column
                            {
                                if (row.lkp == null)
                                {
                                    // No match: one empty quoted cell per appended column keeps
                                    // the row as wide as the header.
                                    if (i != IndexCol) { allCols1 = allCols1 + "\"" + "\"" + delim; }
                                }
                                else
                                {
                                    if (i != IndexCol)
                                    {
                                        allCols1 = allCols1 + "\"" + NullToString(row.lkp[i]) + "\"" + delim;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (row.lkp == null)
                            {
                                allCols1 = allCols1 + "\"" + "\"" + delim;
                            }
                            else
                            {
                                // Field<string> throws if lookupCols is not a column of file 2;
                                // the catch below then restores the source file.
                                allCols1 = allCols1 + "\"" + NullToString(row.lkp.Field<string>(lookupCols)) + "\"" + delim;
                            }
                        }

                        // Drops the trailing delimiter, assuming delim is one character.
                        allCols1 = allCols1.Remove(allCols1.Length - 1);

                        txtWriter.WriteLine(allCols1);
                    }
                    txtWriter.Close();
                }
                catch (Exception ex)
                {
                    if (txtWriter != null)
                    {
                        // The writer is closed first to release the file, then the partial output
                        // is deleted and the backup copied back over csvSource1.
                        txtWriter.Close();
                        File.Delete(csvSource1);
                        File.Copy(BackupFile, csvSource1);
                    }
                    throw new Exception("Error looking up fields in file " + csvSource2 + ". " + ex.Message);
                }
            }

        }

        /// <summary>
        /// Keeps the rows whose filterCol value equals filterCriteria exactly, case-sensitive as a
        /// string. A row with a null value matches only a null criterion. With no csvDest, the
        /// source is overwritten with no backup. The header is unquoted and values are quoted.
        /// </summary>
        public void filterDataByCol(string csvSource, string filterCol, string filterCriteria, string csvDest = "", string delim = ",")
        {
            var dt1 = CSVtoDataTable(csvSource);
            String[] allCols = dt1.Columns.Cast<System.Data.DataColumn>().Select(dc => dc.ColumnName).ToArray();

            var RowDatatable =
                from src in dt1.AsEnumerable()
                where src.Field<string>(filterCol) == filterCriteria
                select src;

            if (csvDest.Length == 0)
            {
                csvDest = csvSource;
            }

            // The rows are already held in dt1 when this writer opens, so csvDest may be the same
            // path as csvSource.
            using (TextWriter txtWriter = new StreamWriter(csvDest))
            {
                txtWriter.WriteLine(string.Join(delim, allCols));
                foreach (var row in RowDatatable.AsEnumerable())
                {
                    var dataRow = string.Empty;
                    for (int i = 0; i < allCols.Length; i++)
                    {
                        dataRow = dataRow + "\"" + NullToString(row[i]) + "\"" + delim;
                    }
                    dataRow = dataRow.Remove(dataRow.Length - 1);

                    txtWriter.WriteLine(dataRow);
                }
                txtWriter.Close();
            }
        }


        /// <summary>
        /// Writes one line per distinct groupBy value with its row count. operation is only used as
        /// the second header name; a count is computed whatever it says. The source is backed up
        /// even though output goes to csvDest.
        /// </summary>
        public void groupDataByCol(string csvSource, string csvDest, string groupBy, string operation = "Count", string delim = ",")
        {

            var dt1 = CSVtoDataTable(csvSource);
            var newColumn = string.Empty;
            var BackupFile = string.Empty;

            BackupFile = copyFile(csvSource, BackupDir);


            String[] allCols = new String[2] { groupBy, operation };

            var RowDatatable =
                from src in dt1.AsEnumerable()
                group src by src.Field<string>(groupBy) into grps
                select new { Key = grps.Key, Count = grps.Count() };

            using (TextWriter txtWriter = new StreamWriter(csvDest))
            {
                txtWriter.WriteLine(string.Join(delim, allCols));
                foreach (var row in RowDatatable)
                {
                    var dataRow = "\"" + row.Key + "\"" + delim + row.Count;
                    txtWriter.WriteLine(dataRow);
                }
                txtWriter.Close();
            }
        }


        /// <summary>
        /// Backs up the source, then adds a column named colName holding ColValue in every row and
        /// rewrites the file. Columns.Add throws if a column with that name exists, compared
        /// without regard to case.
        /// </summary>
        public void addCol(string csvSource, string colName, string ColValue)
        {
            var BackupFile = string.Empty;

            BackupFile = copyFile(csvSource, BackupDir); 

            var dt1 = CSVtoDataTable(csvSource);
            System.Data.DataColumn newColumn = new System.Data.DataColumn(colName);

            dt1.Columns.Add(newColumn);
            foreach (System.Data.DataRow row in dt1.Rows)
            {
                row[colName] = ColValue;
            }

            // The two-argument call binds to the instance overload, which quotes only values that
            // contain a comma.
            this.DataTableToCSV(dt1, csvSource);

        }

        /// <summary>
        /// Writes file 1's header, then the rows of file 1 followed by the rows of file 2, matched
        /// by position, not by name. File 2 is read up to file 1's column count, so extra columns
        /// are dropped and a narrower file 2 throws on src[i]. csvSource1 is backed up even when
        /// csvDest is given.
        /// </summary>
        public void unionFiles(string csvSource1, string csvSource2, string csvDest = "")
        {
            var dt1 = CSVtoDataTable(csvSource1);
            var dt2 = CSVtoDataTable(csvSource2);
            var BackupFile = string.Empty;

            BackupFile = copyFile(csvSource1, BackupDir);

            String[] allCols = dt1.Columns.Cast<System.Data.DataColumn>().Select(dc => dc.ColumnName).ToArray();

            IEnumerable<System.Data.DataRow> AllRows1 =
                from src in dt1.AsEnumerable()
                select src;

            IEnumerable<System.Data.DataRow> AllRows2 =
                from src in dt2.AsEnumerable()
                select src;

            if (csvDest.Length == 0)
            {
                csvDest = csvSource1;
            }

            using (TextWriter txtWriter = new StreamWriter(csvDest))
            {
                txtWriter.WriteLine(string.Join(delim, allCols));
                var row = string.Empty;
                foreach (System.Data.DataRow src in AllRows1)
                {
                    row = string.Empty;
                    for (int i = 0; i < allCols.Length; i++)
                    {
                        row = row + "\"" + NullToString(src[i]) + "\"" + delim;
                    }
                    row = row.Remove(row.Length - 1);
                    txtWriter.WriteLine(row);
                }

                foreach (System.Data.DataRow src in AllRows2)
                {
                    row = string.Empty;
                    for (int i = 0; i < allCols.Length; i++)
                    {
                        row = row + "\"" + NullToString(src[i]) + "\"" + delim;
                    }

                    row = row.Remove(row.Length - 1);
                    txtWriter.WriteLine(row);
                }
                txtWriter.Close();
            }
        }


        /// <summary>
        /// Adds eight RSN_ columns to d, and Columns.Add throws if any already exists. For each row
        /// it derives a series code from InvestmentCode according to InvestmentClassCode, sets
        /// option type and strike where found, then looks the series up in ed by ComdtyCode. A
        /// failing row is logged and left partly filled, and the loop goes on.
        /// </summary>
        public void enrichDataTable(System.Data.DataTable d, System.Data.DataTable ed)
        {
            var series = String.Empty;
            var strikePrice = 0.0;

            System.Data.DataColumn[] cols = new System.Data.DataColumn[8]       
            {
                new System.Data.DataColumn("RSN_RM_NAME"),
                new System.Data.DataColumn("RSN_EXCHANGETRADED"), 
                new System.Data.DataColumn("RSN_SECID"),
                new System.Data.DataColumn("RSN_SECIDTYPE"), 
                new System.Data.DataColumn("RSN_EXCHANGECODE"), 
                new System.Data.DataColumn("RSN_OPTIONTYPE"),
                new System.Data.DataColumn("RSN_STRIKEPRICE"), 
                new System.Data.DataColumn("RSN_SERIES")
            };

            for (int i = 0; i < cols.Length; i++)
            {
                d.Columns.Add(cols[i]);
            }
            // Find below needs a primary key. Setting it throws if ComdtyCode has duplicate or
            // null values, and since this is outside the row try block, the whole method stops.
            ed.PrimaryKey = new System.Data.DataColumn[] { ed.Columns["ComdtyCode"] };
            
            foreach (System.Data.DataRow r in d.Rows)
            {
                try
                {
                    series = String.Empty;
                    // Some Investment codes have an extra space as the second char. Remove the only space
                    if (r["InvestmentCode"].ToString().Substring(1, 1).Equals(" "))
                    {
                        r["InvestmentCode"] = r["InvestmentCode"].ToString().Substring(0, 1) + r["InvestmentCode"].ToString().Substring(2);
                    }

                    // The split is on single spaces, so two spaces in a row produce an empty
                    // element.
                    string[] splitCode = r["InvestmentCode"].ToString().Split(' ');
 
                    if (r["InvestmentClassCode"].ToString().Equals("F")) // Is this a future?
                    {
                        // && binds tighter than ||, so a type code ending in "OC" or "OP" counts
                        // only when the first token is longer than three characters. Example:
                        // first token "ESH5C" with second token "4500" gives series "ES", type
                        // "call", strike "4500", and token "ESH5".
                        if (r["InvestmentTypeCode"].ToString().EndsWith("OC") && splitCode[0].Length > 3 || r["InvestmentTypeCode"].ToString().EndsWith("OP") && splitCode[0].Length > 3)
                        // Is this an option on a future?
                        {
                            series = splitCode[0].Substring(0, splitCode[0].Length - 3).Trim();
                            if (r["InvestmentTypeCode"].ToString().EndsWith("OP")) { r["RSN_OPTIONTYPE"] = "put"; } else { r["RSN_OPTIONTYPE"] = "call"; }
                            // The trailing call/put letter is dropped so the RSN_SECID built below
                            // uses the contract code without it.
                            splitCode[0] = splitCode[0].Substring(0, splitCode[0].Length - 1);
                            if (splitCode.Length > 1)
                            {
                                // The strike is stored as the original text, and only when it
                                // parses as a number; otherwise RSN_STRIKEPRICE stays empty.
                                if (Double.TryParse(splitCode[1], out strikePrice))
                                {
                                    r["RSN_STRIKEPRICE"] = splitCode[1];
                                }
                            }
                        }
                        else //  future
                        {
                            // For a first token longer than five characters, the three characters
                            // starting five from the end are checked against month abbreviations.
                            // A single token longer than seven drops its last seven characters.
                            // With more tokens, the last five are dropped, so "CLJAN25 X" gives
                            // "CL". Otherwise the whole token is kept.
                            if (splitCode[0].Length > 5)
                            {
                                if ((splitCode[0].Substring(splitCode[0].Length - 5, 3) == "JAN") ||
                                    (splitCode[0].Substring(splitCode[0].Length - 5, 3) == "FEB") ||
                                    (splitCode[0].Substring(splitCode[0].Length - 5, 3) == "MAR") ||
                                    (splitCode[0].Substring(splitCode[0].Length - 5, 3) == "APR") ||
                                    (splitCode[0].Substring(splitCode[0].Length - 5, 3) == "MAY") ||
                                    (splitCode[0].Substring(splitCode[0].Length - 5, 3) == "JUN") ||
                                    (splitCode[0].Substring(splitCode[0].Length - 5, 3) == "JUL") ||
                                    (splitCode[0].Substring(splitCode[0].Length - 5, 3) == "AUG") ||
                                    (splitCode[0].Substring(splitCode[0].Length - 5, 3) == "SEP") ||
                                    (splitCode[0].Substring(splitCode[0].Length - 5, 3) == "OCT") ||
                                    (splitCode[0].Substring(splitCode[0].Length - 5, 3) == "NOV") ||
                                    (splitCode[0].Substring(splitCode[0].Length - 5, 3) == "DEC"))
                                {
                                    if (splitCode.Length == 1 && splitCode[0].Length > 7)
                                    {
                                        series = splitCode[0].Substring(0, splitCode[0].Length - 7);
                                    }
                                    else if (splitCode.Length > 1 && splitCode[0].Length > 5)
                                    {
                                        series = splitCode[0].Substring(0, splitCode[0].Length - 5);
                                    }
                                    else
                                    {
                                        series = splitCode[0].Trim();
                                    }
                                }
                                else
                                {
                                    // A longer token without a month abbreviation drops its last
                                    // two characters; for example "BRNZ24" gives "BRNZ".
                                    if (splitCode[0].Length > 2)
                                    {
                                        series = splitCode[0].Substring(0, splitCode[0].Length - 2).Trim();
                                    }
                                    else
                                    {
                                        series = splitCode[0].Trim();
                                    }
                                }
                            }
                            else
                            {
                                // Tokens of five characters or fewer drop their last two
                                // characters, so "CLZ4" gives "CL"; tokens of two characters or
                                // fewer are kept whole.
                                if (splitCode[0].Length > 2)
                                {
                                    series = splitCode[0].Substring(0, splitCode[0].Length - 2).Trim();
                                }
                                else
                                {
                                    series = splitCode[0].Trim();
                                }

                            }
                        }
                    }
                    else if (r["InvestmentClassCode"].ToString().Equals("E")) // Is this an equity?
                    {
                        // Cleaning up the erroneous PHY Codes
                        if (r["InvestmentTypeCode"].ToString().Equals("PHY")) // Fix the physicals which have ETP [space] [space] Real code
                        {
                            if (splitCode.Length > 1) // Results in the second part. The first part is just the placeholder
                            {
                                series = splitCode[1].Trim();
                            }
                            else
                            {
                                series = splitCode[0].Trim();
                            }
                        }
                        else
                        {
                            series = splitCode[0].Trim(); 
                        }
                    }
                    else if (r["InvestmentClassCode"].ToString().Equals("OC") || r["InvestmentClassCode"].ToString().Equals("OP")) // Is this an option?
                    {
                        // Equity and index options use the first token as series, and the fourth
                        // token without its first character as strike when it parses, so "XYZ 1 2
                        // C150" gives strike "150".
                        if (r["InvestmentTypeCode"].ToString().StartsWith("EQTY") || r["InvestmentTypeCode"].ToString().StartsWith("INDX"))
                        {
                            series = splitCode[0];
                            if (splitCode.Length >= 4 && Double.TryParse(splitCode[3].Substring(1), out strikePrice))
                            {
                                r["RSN_STRIKEPRICE"] = splitCode[3].Substring(1);
                            }
                        }
                       else if (r["InvestmentTypeCode"].ToString().StartsWith("OPFTC") && splitCode[0].Length > 3)
                        {
                            // Same pattern as futures options: three characters are dropped for
                            // the series, the second token is the strike if numeric, and the last
                            // character is removed from the token.
                            series = splitCode[0].Substring(0, splitCode[0].Length - 3).Trim();
                            if (splitCode.Length > 1 && Double.TryParse(splitCode[1], out strikePrice))
                            {
                                r["RSN_STRIKEPRICE"] = splitCode[1];
                            }
                            splitCode[0] = splitCode[0].Substring(0, splitCode[0].Length - 1);
                        }
                        else
                        {
                            series = splitCode[0];
                            // Any other option keeps the whole token as series and takes the four
                            // characters that end one before the end as strike: "ABC1500C" gives
                            // "1500". A token shorter than five characters throws, and the row is
                            // logged.
                            r["RSN_STRIKEPRICE"] = splitCode[0].Substring(splitCode[0].Length - 5, 4);
                        }

                        // For these options, put or call comes from the class code, not from the
                        // type code as in the futures-option branch.
                        if (r["InvestmentClassCode"].ToString().Equals("OP")) { r["RSN_OPTIONTYPE"] = "put"; } else { r["RSN_OPTIONTYPE"] = "call"; }

                    }
                    // The series is stored even when empty, as happens for unrecognised class
                    // codes.
                    r["RSN_SERIES"] = series;
                    var checkSeries = ed.Rows.Find(series);
                    if (checkSeries != null)
                    {
                        r["RSN_EXCHANGETRADED"] = checkSeries["ExchangeTraded"].ToString();
                        r["RSN_EXCHANGECODE"] = checkSeries["ExchangeCode"].ToString();
                        r["RSN_RM_NAME"] = checkSeries["RMName"].ToString();
                        // Every occurrence of the series text in the token is replaced by the
                        // exchange's code, so token "ESH5", series "ES" and ComdtyExchCode "XY"
                        // give "XYH5".
                        r["RSN_SECID"] = splitCode[0].Replace(series, checkSeries["ComdtyExchCode"].ToString());
                    }
                    else
                    {
                        // Without a match, the row is marked exchange-traded "Y" and the possibly
                        // trimmed token becomes the ID, while RM name and exchange code stay
                        // empty.
                        r["RSN_EXCHANGETRADED"] = "Y";
                        r["RSN_SECID"] = splitCode[0];
                    }
                    r["RSN_SECIDTYPE"] = "TICKER";
                }
                catch (Exception ex)
                {
                    // Errors are written to the console with the code and not rethrown; values set
                    // before the failure remain on the row.
                    Console.WriteLine(r["InvestmentCode"] + " Error: " + ex.Message);
                }
            } // End looping through rows
        }

 
        /// <summary>
        /// Cleans the raw report into a ".csv" path, received through ref, and loads that path. If
        /// cleanup kept no lines, no file is written there.
        /// </summary>
        public System.Data.DataTable CSVtoDataTableRM3(string csvSource)
        {
            cleanupRM3Report (ref csvSource);
            return CSVtoDataTable(csvSource);

        }

        /// <summary>
        /// The header rewrite is made to the source file itself and is permanent before the load.
        /// </summary>
        public System.Data.DataTable CSVtoDataTableRM4(string csvSource)
        {
            modifyFirstRow(csvSource);
            return CSVtoDataTable(csvSource);
   
        }


        /// <summary>
        /// Uses the OLE DB text driver: the folder is the data source and the file name is the
        /// table. Only a backslash splits the path, so a bare name, or one with only forward
        /// slashes, is looked up in ".". HDR=Yes makes the first line the column names.
        /// </summary>
        public System.Data.DataTable CSVtoDataTableWithOLEDB(string csvSource)
        {
            var csvFile = string.Empty;
            var csvDirectory = string.Empty;
            var lastslash = csvSource.LastIndexOf("\\");
            if (lastslash == -1)
            {
                csvFile = csvSource;
                csvDirectory = ".";
            }
            else
            {
                csvDirectory = csvSource.Substring(0, csvSource.LastIndexOf("\\"));
                csvFile = csvSource.Substring(csvSource.LastIndexOf("\\") + 1);
            }

            // Square brackets let a file name with dots or spaces be used as the table name in the
            // SELECT.
            string sSelectCommand = @"SELECT * " +
                                       @"FROM [" + csvFile + "]";

            System.Data.DataTable dt = new System.Data.DataTable();
            string strConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;" +
                                        @"Data Source=" + csvDirectory + ";"	 +
                                        "Extended Properties=\"text;HDR=Yes;FMT=Delimited\"";

            using (var AdapterConnection = new System.Data.OleDb.OleDbConnection(strConnectionString))
            {
                AdapterConnection.Open();

                using (var sqlAdapter = new System.Data.OleDb.OleDbDataAdapter(sSelectCommand, AdapterConnection))
                {
                    sqlAdapter.Fill(dt);
                }

                AdapterConnection.Close();
            }
            
            return dt;
        }
    
        /// <summary>
        /// The header is the column names joined by delim, unquoted. A value containing a comma is
        /// wrapped in qualifier with inner qualifiers doubled, so say "hi", ok becomes "say ""hi"",
        /// ok". With RemoveEmptyRows, rows whose values join to an empty string are skipped.
        /// </summary>
        public static void DataTableToCSV(System.Data.DataTable d, string csvDest, bool RemoveEmptyRows = false)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            var s = string.Empty;

            using (var sw = new StreamWriter(csvDest)) 
            {
                foreach (System.Data.DataColumn column in d.Columns)
                {
                    sb.Append(column.ColumnName + delim);
                }
                // Removes the trailing delimiter; a table with no columns leaves nothing to
                // remove, and this call throws.
                sb.Remove(sb.Length - 1, 1);
                sw.WriteLine(sb.ToString());

                foreach (System.Data.DataRow row in d.Rows)
                {
                    sb.Clear();

                    if (RemoveEmptyRows)
                    {
                        // DBNull converts to an empty string, so a row of nulls and empty strings
                        // counts as empty.
                        s = String.Join("",row.ItemArray);
                        if (s.Length == 0) continue;
                    }

                    for (int i = 0; i < d.Columns.Count; i++)
                    {
                        // The test looks for a literal comma regardless of the current delim
                        // value.
                        if (row[i].ToString().Contains(","))
                        {
                            sb.Append(qualifier + row[i].ToString().Replace(qualifier, qualifier + qualifier) + qualifier + delim);
                        }
                        else
                        {
                            sb.Append(row[i].ToString() + delim);
                        }
                    }

                    sb.Remove(sb.Length - 1, 1);
                    sw.WriteLine(sb.ToString());
                }

            }

        }
        /// <summary>
        /// Same output as the static writer, without the empty-row option. Calls with two arguments
        /// bind here, because C# prefers the candidate that needs no default arguments.
        /// </summary>
        public void DataTableToCSV(System.Data.DataTable d, string csvDest)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            var s = string.Empty;



            using (var sw = new StreamWriter(csvDest))
            {
                foreach (System.Data.DataColumn column in d.Columns)
                {
                    sb.Append(column.ColumnName + delim);
                }
                sb.Remove(sb.Length - 1, 1);
                sw.WriteLine(sb.ToString());

                foreach (System.Data.DataRow row in d.Rows)
                {
                    sb.Clear();

                    for (int i = 0; i < d.Columns.Count; i++)
                    {
                        if (row[i].ToString().Contains(","))
                        {
                            sb.Append(qualifier + row[i].ToString().Replace(qualifier, qualifier + qualifier) + qualifier + delim);
                        }
                        else
                        {
                            sb.Append(row[i].ToString() + delim);
                        }
                    }

                    sb.Remove(sb.Length - 1, 1);
                    sw.WriteLine(sb.ToString());
                }
            }
        }

        /// <summary>
        /// Loads both reports after rewriting their headers in place, then inner-joins them on the
        /// string value of linkBy. Only pairs whose first column in source 1 is "0" are kept.
        /// Headers get "source1." and "source2." prefixes, and output is comma-separated whatever
        /// delim says. Unmatched rows are dropped, and several matches produce several rows.
        /// </summary>
        public void mergeReportsRM4(string csvSource1, string csvSource2, string dest, string linkBy)
        {
            var dt1 = CSVtoDataTableRM4(csvSource1);
            var dt2 = CSVtoDataTableRM4(csvSource2);

            IEnumerable<System.Data.DataRow[]> RowLookupDatatable =
                from src in dt1.AsEnumerable()
                join lkp in dt2.AsEnumerable()
                on src[linkBy].ToString() equals lkp[linkBy].ToString()
                where src[0].ToString() == "0"
                select new[] { src, lkp };

            var t1 = dt1.Columns.Cast<System.Data.DataColumn>().Select(dc => dc.ColumnName).ToArray();
            for (int i = 0; i < t1.Length; i++)
            {
                t1[i] = "source1." + t1[i];
            }

            var t2 = dt2.Columns.Cast<System.Data.DataColumn>().Select(dc => dc.ColumnName).ToArray();
            for (int i = 0; i < t2.Length; i++)
            {
                t2[i] = "source2." + t2[i];
            }

            var newCols = new string[t1.Length + t2.Length];

            t1.CopyTo(newCols, 0);
            t2.CopyTo(newCols, t1.Length);

            using (TextWriter txtWriter = new StreamWriter(dest))
            {
                txtWriter.WriteLine(string.Join(",", newCols));
                foreach (var row in RowLookupDatatable)
                {
                    var outp = string.Empty;
                    for (int i = 0; i < t1.Length; i++) { outp = outp + "\"" + row[0][i].ToString() + "\"," ; }
                    for (int i = 0; i < t2.Length; i++) { outp = outp + "\"" + row[1][i].ToString() + "\"," ; }
                    txtWriter.WriteLine(outp.Remove(outp.Length - 1));
                }
                txtWriter.Close();
            }

        }



        /// <summary>
        /// DBNull.Value is not null, but its ToString also yields an empty string, so database
        /// nulls become empty cells too.
        /// </summary>
        public static string NullToString(object Value)
        {
            return Value != null ? Value.ToString() : "";
        }


        /// <summary>
        /// Writes the header and body built by LINQResultsToString to csvDest, appending when
        /// append is true. The header is written only when the file is empty at that point. An
        /// empty body writes nothing, though opening the writer still creates the file, or
        /// truncates it when not appending.
        /// </summary>
        public static void LINQResultsToCSV(System.Linq.IQueryable query, string csvDest, string replacementDelimiter, bool append = false, bool replaceDoubleUnder = false)
        {
            string csvBody = string.Empty;
            string csvHeader = string.Empty;
            // Generate Body
            LINQResultsToString(query, ref csvBody, ref csvHeader, replacementDelimiter, replaceDoubleUnder);

            using (TextWriter writer = new StreamWriter(csvDest, append))
            {
                // The StreamWriter has already created or truncated the file, so Exists is true
                // here and Length is 0 unless existing content was kept for appending.
                System.IO.FileInfo fi = new System.IO.FileInfo(csvDest);
                if (!String.IsNullOrEmpty(csvBody))
                {
                    // Appending to a file that already has data adds only the body, so repeated
                    // calls do not repeat the header.
                    if (System.IO.File.Exists(csvDest) && fi.Length > 0)
                    {
                        writer.Write(csvBody);
                    }
                    else
                    {
                        // The header already ends in "\r\n", so adding NewLine puts an empty line
                        // between header and body in the written text.
                        csvHeader += Environment.NewLine + csvBody;
                        writer.Write(csvHeader);
                    }
                }
                else
                {
                    writer.Write(string.Empty);
                }
            }
        }

        /// <summary>
        /// Handles two shapes. Elements whose type is named DataRow are written from ItemArray;
        /// anything else from its readable public properties. Commas inside values become
        /// replacementDelimiter, every value is followed by a comma, and lines end in "\r\n". With
        /// replaceDoubleUnder, "__" in header names becomes a space, so "Trade__Date" gives "Trade
        /// Date".
        /// </summary>
        public static void LINQResultsToString(System.Linq.IQueryable query, ref string bodyDest, ref string headerDest, string replacementDelimiter, bool replaceDoubleUnder = false)
        {
            System.Text.StringBuilder csvHeader = new System.Text.StringBuilder();
            string temp = string.Empty;
            System.Text.StringBuilder csvBody = new System.Text.StringBuilder();

            // Only the simple type name is compared, so any element type named DataRow takes this
            // branch.
            if (query.ElementType.Name == "DataRow")
            {
                System.Text.StringBuilder csvTempBody = new System.Text.StringBuilder();
                try
                {
                    // write out the content
                    foreach (System.Data.DataRow item in query)
                    {
                        // A null item still gets a line break below, which leaves an empty line in
                        // the body.
                        if (item != null)
                        {
                            csvTempBody.Clear();
                            foreach (var p in item.ItemArray)
                            {
                                // DBNull converts to an empty string here, so no replacement is
                                // applied to it.
                                string value = p.ToString();
                                if (!String.IsNullOrEmpty(value))
                                    value = value.Replace(",", replacementDelimiter);

                                csvBody.Append(value + ",");
                                csvTempBody.Append(value + ",");
                            }
                        }
                        csvBody.Append("\r\n");
                    }
                    // write out the header
                    foreach (System.Data.DataRow row in query)
                    {
                        // The header comes from the first row's table, and the break stops after
                        // it. This enumerates the query a second time, and an empty result leaves
                        // the header empty.
                        foreach (System.Data.DataColumn col in row.Table.Columns)
                        {
                            if (replaceDoubleUnder)
                                temp = col.ColumnName.Replace("__", " ");
                            else temp = col.ColumnName;

                            csvHeader.Append(temp + ",");
                        }
                        csvHeader.Append("\r\n");
                        break;
                    }

                }
                catch (Exception Ex)
                {
                    // csvTempBody holds the text built so far for the row being written, which is
                    // added to the error message.
                    throw new Exception("Output File Error: Error writing out data " + csvTempBody.ToString(), Ex);
                }
            }
            else
            {
                System.Reflection.PropertyInfo[] pi = null;

                // Generate Header
                pi = query.ElementType.GetProperties();
                try
                {
                    foreach (var column in pi)
                    {
                        // Write-only properties are skipped here and in the body loop, so header
                        // and values stay aligned.
                        if (column.CanRead)
                        {
                            if (replaceDoubleUnder)
                                temp = column.Name.Replace("__", " ");
                            else temp = column.Name;

                            csvHeader.Append(temp + ",");
                        }
                    }
                    csvHeader.Append("\r\n");
                }
                catch (Exception Ex)
                {
                    throw new Exception("Error setting up output file headers", Ex);
                }

                System.Text.StringBuilder csvTempBody = new System.Text.StringBuilder();
                try
                {
                    // write out the content
                    foreach (var row in query)
                    {
                        if (row != null)
                        {
                            csvTempBody.Clear();
                            foreach (var column in pi)
                            {
                                if (column.CanRead)
                                {
                                    // Convert.ToString turns a null property value into an empty
                                    // string instead of throwing.
                                    string value = Convert.ToString(column.GetValue(row, null));
                                    if (!String.IsNullOrEmpty(value))
                                        value = value.Replace(",", replacementDelimiter);

                                    csvBody.Append(value + ",");
                                    csvTempBody.Append(value + ",");

                                }
                            }
                        }
                        csvBody.Append("\r\n");
                    }
                }
                catch (Exception Ex)
                {
                    throw new Exception("Output File Error: Error writing out data " + csvTempBody.ToString(), Ex);
                }
            }

            bodyDest = csvBody.ToString();
            headerDest = csvHeader.ToString();
        }

    }
}
