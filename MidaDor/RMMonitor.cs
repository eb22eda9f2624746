using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using CSV = CsvHelper;

namespace MidaDor
{
    /// <summary>
    /// Enriches a position log with the SOLRETOR status and the issue found for each position
    /// </summary>
    public class RMMonitor
    {
        public void enrichPositionLogDataTable(DataTable positionLog, string logType)
        {
            enrichPositionLogDataTable(positionLog, logType, null);
        }

        /// <summary>
        /// Adds SOLRETOR_Status, SOLRETOR_IssueID, SOLRETOR_Issue, SOLRETOR_ConfLevel_RMTranslate and SOLRETOR_IssueDetail1 to the log.
        /// The issue map is CSV: a header line, then IssueMap,Issue,Description,ConfLevel;
        /// the first row whose IssueMap text occurs in the message gives the issue of a position.
        /// </summary>
        /// <param name="positionLog">"RM3" process log or "RML4" translation log</param>
        /// <param name="logType">"RM3" or "RML4"</param>
        /// <param name="issueMapStream">Issue map, may be null</param>
        public void enrichPositionLogDataTable(DataTable positionLog, string logType, Stream issueMapStream)
        {
            // Any logType other than "RM3" takes the RML4 column names.
            string messageColumn = logType == "RM3" ? "Issue Message" : "ErrorWarning";
            string statusColumn = logType == "RM3" ? "Status Level" : "Status1";
            // The map is read before any column is added, so a map that fails to parse leaves the
            // table unchanged.
            List<string[]> issueMap = readIssueMap(issueMapStream);

            // Adding a column that already exists throws, so a table can be enriched only once.
            positionLog.Columns.Add("SOLRETOR_Status");
            positionLog.Columns.Add("SOLRETOR_IssueID");
            positionLog.Columns.Add("SOLRETOR_Issue");
            positionLog.Columns.Add("SOLRETOR_ConfLevel_RMTranslate");
            positionLog.Columns.Add("SOLRETOR_IssueDetail1");

            foreach (DataRow row in positionLog.Rows)
            {
                string message = row[messageColumn].ToString();
                row["SOLRETOR_Status"] = row[statusColumn].ToString().ToUpper();
                row["SOLRETOR_IssueDetail1"] = message;

                // The first map row, in file order, whose IssueMap text occurs in the message
                // wins. The match is ordinal and case-sensitive, so more specific texts must come
                // earlier in the map.
                string[] issue = issueMap.Find(fields => message.Contains(fields[0]));
                // With no match, the three issue columns stay DBNull.
                if (issue != null)
                {
                    row["SOLRETOR_IssueID"] = issue[1];
                    row["SOLRETOR_Issue"] = issue[2];
                    row["SOLRETOR_ConfLevel_RMTranslate"] = issue[3];
                }
            }
        }

        private static List<string[]> readIssueMap(Stream issueMapStream)
        {
            var issueMap = new List<string[]>();
            if (issueMapStream == null)
                return issueMap;

            // leaveOpen is true, so the caller still owns the stream and must dispose it. A byte
            // order mark overrides the UTF-8 default.
            using (var rdr = new StreamReader(issueMapStream, Encoding.UTF8, true, 1024, true))
            using (var parser = new CSV.CsvParser(rdr))
            {
                string[] fields = null;
                parser.Configuration.BadDataFound = null;
                // Skips the header line.
                parser.Read();
                while ((fields = parser.Read()) != null)
                {
                    // Rows with fewer than four fields are dropped. So are rows with an empty
                    // IssueMap, because every message contains the empty string and such a row
                    // would match every position.
                    if (fields.Length > 3 && fields[0].Length > 0)
                        issueMap.Add(fields);
                }
            }
            return issueMap;
        }
    }
}
