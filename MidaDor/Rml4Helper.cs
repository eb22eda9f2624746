/*
 * Turns XML position logs and risk result files into CSV text, and builds, merges and edits
 * position XML documents. The main path loads a translation log, fills a holdings DataTable and a
 * securities DataTable from one of two XML layouts, inner-joins them on priced security name,
 * passes the merged table to RMMonitor for enrichment and renders header and body strings through
 * CsvHelper. The two layouts are told apart by whether namespaced HoldingInfo elements are
 * present. Custom bucket names get column positions in order of first appearance, kept in paired
 * hashtables that feed the header step. The remaining public methods each load their own input
 * file and write their own output, sharing only the delimeter and qualifier fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Data;
using System.IO;
using System.Data.OleDb;
using MidaDor.Configuration;
using System.Xml.XPath;
using System.Text;

namespace MidaDor
{
    /// <summary>
    /// Stateless between calls apart from the delimeter and qualifier fields: every processing
    /// method builds its own tables, hashtables and writers, so one instance can run several
    /// conversions in sequence.
    /// </summary>
    public class Rml4Helper
    {
        /// <summary>
        /// Shape of a log parser: it reads the log from rmlSourceStream, may read an issue map from
        /// issueMapStream, and hands back the CSV body and header through the two ref strings.
        /// ProcessLogToCSV takes one of these, and both private four-argument
        /// ProcessPosition*ToString overloads match it.
        /// </summary>
        public delegate void FileProcessingAction(Stream rmlSourceStream, Stream issueMapStream, ref string body, ref string header);

        private string rmlDestination;
        private RMModel[] rmModels;

        public string RmlDestination
        {
            get { return rmlDestination; }
            set { rmlDestination = value; }
        }

        /// <summary>
        /// Upper bound on holding bucket columns filled per row. It matches the ten
        /// HldCustomBucket1..10 columns and the ten HldCstmBck properties in the merge projections;
        /// raising it without adding those columns would make the row assignment address a column
        /// that does not exist.
        /// </summary>
        private int nofHldCustomBucket = 10;
        /// <summary>
        /// Upper bound on security bucket columns filled per row, matching SecCustomBucket1..30 and
        /// SecCstmBck1..30. Names found after the thirtieth distinct one still get a position and
        /// still appear in SecCustomBucketList, but never reach a column of their own.
        /// </summary>
        private int nofSecCustomBucket = 30;
        /// <summary>
        /// Field separator used by the legacy writers further down; the DataTable path instead
        /// passes its own local headerDelimiter to CsvHelper.ReplaceHeadersLine. It is a public
        /// field, so callers can change it between calls.
        /// </summary>
        public string delimeter = ",";
        /// <summary>
        /// Wrapped around text values in merged rows and in legacy CSV lines. Several message
        /// strings have '"' removed before wrapping, which keeps them from clashing with this
        /// default qualifier; values such as DateKey, Quantity and InputPrice are left unwrapped.
        /// </summary>
        public string qualifier = "\"";

        /// <summary>
        /// Construction only fills the model table; no file or stream is touched until a processing
        /// method is called.
        /// </summary>
        public Rml4Helper()
        {
            initModels();
        }

        /// <summary>
        /// Builds a fixed table of fifteen model element names, each paired with the number 3, the
        /// same shape CSVtoRML4PositionFile uses for its per-model limit on a local table of its
        /// own.
        /// </summary>
        private void initModels()
        {
            rmModels = new RMModel[15];

            rmModels[0] = new RMModel("cashModel", 3);
            rmModels[1] = new RMModel("equityModel", 3);
            rmModels[2] = new RMModel("equityOptionModel", 3);
            rmModels[3] = new RMModel("equityFutureModel", 3);
            rmModels[4] = new RMModel("moneyMarketModel", 3);
            rmModels[5] = new RMModel("fxOptionModel", 3);

            rmModels[6] = new RMModel("fxForwardModel", 3);
            rmModels[7] = new RMModel("genericBondModel", 3);
            rmModels[8] = new RMModel("bondFutureModel", 3);
            rmModels[9] = new RMModel("bondFutureOptionModel", 3);
            rmModels[10] = new RMModel("convertibleBondModel", 3);
            rmModels[11] = new RMModel("creditDefaultSwapModel", 3);

            rmModels[12] = new RMModel("mortgageBackedSecurityModel", 3);
            rmModels[13] = new RMModel("interestRateFutureModel", 3);
            rmModels[14] = new RMModel("commodityFutureModel", 3);
        }

        /// <summary>
        /// File-to-file entry point for the plain, unnamespaced log layout. The method group
        /// ProcessPositionLogToString resolves here to the private four-argument overload, because
        /// only that overload matches the FileProcessingAction signature.
        /// </summary>
        public void ProcessPositionLog(string rmlSource, string csvDestination, Stream issueMapStream = null, bool append=false)
        {
             ProcessLogToCSV(rmlSource, csvDestination, ProcessPositionLogToString, issueMapStream,append) ;
        }

        /// <summary>
        /// File-to-file entry point for the namespaced layout; as above, the method group binds to
        /// the four-argument ProcessPositionLogMSToString overload.
        /// </summary>
        public void ProcessPositionLogMS(string rmlSource, string csvDestination, Stream issueMapStream = null, bool append = false)
        {
            ProcessLogToCSV(rmlSource, csvDestination, ProcessPositionLogMSToString, issueMapStream, append);
        }

        /// <summary>
        /// Runs a parser over the log file and writes its output to csvDestination. The header is
        /// written only when the destination is empty at the moment it is opened, so repeated calls
        /// with append=true build one CSV with a single header line.
        /// </summary>
        public void ProcessLogToCSV(string rmlSource, string csvDestination, FileProcessingAction action, Stream issueMapStream, bool append=false)
        {
            string strLog = string.Empty;
            string headerString = string.Empty;

            // The source stream stays open until the CSV is written and is closed by the using
            // block even when the parser throws.
            using (Stream rmlSourceStream = new FileStream(rmlSource, FileMode.Open, FileAccess.Read))
            {
                // The parser fills strLog with body rows and headerString with the header line;
                // both start empty, so a parser that finds nothing leaves them empty.
                action(rmlSourceStream, issueMapStream, ref strLog, ref headerString);

                // With append=false the StreamWriter truncates the destination, so its length is 0
                // and the header is always written; with append=true existing content is kept and
                // counted by the length test below.
                using (TextWriter tw = new StreamWriter(csvDestination, append))
                {
                    // Created after the writer has opened, and therefore already created, the
                    // file, so the length it reports is the size before this call writes anything.
                    FileInfo f = new FileInfo(csvDestination);

                    // An empty body writes nothing, yet the destination has still been created, or
                    // truncated when append is false; the result is an empty file rather than a
                    // header-only file.
                    if (!String.IsNullOrEmpty(strLog))
                    {
                        // Non-empty destination: only body rows are appended. For example, a
                        // second call with append=true on a file holding a header and 40 rows adds
                        // just the new rows.
                        if (File.Exists(csvDestination) && f.Length > 0)
                        {
                            tw.Write(strLog); 
                        }
                        else
                        {
                            // Empty destination: header first, then the body, since the header
                            // string is expected to carry its own line ending ahead of the first
                            // row.
                            headerString += strLog;
                            tw.Write(headerString);
                        }
                    }
                    else
                    {
                        tw.Write(string.Empty);
                    }
                }

            }
        }

        /// <summary>
        /// Stream-to-string entry point that picks the layout itself. The stream must be seekable,
        /// because it is read once here for detection and again by the chosen parser; the result is
        /// header followed by body.
        /// </summary>
        public string ProcessPositionLog(Stream rmlSourceStream, Stream issueMapStream)
        {
            XDocument positiondet = XDocument.Load(rmlSourceStream);

            // A document with no HoldingInfo elements in the logtransform-types namespace is
            // treated as the plain layout, and any other as the namespaced layout.
            if (positiondet.Descendants(XName.Get("HoldingInfo", "urn:RiskMetricsDirect:1.0:logtransform-types")).Count() == 0)
            {
                // XDocument.Load has read the stream to its end, so the position is reset before
                // the parser loads it again.
                rmlSourceStream.Position = 0;
                return ProcessPositionLogToString(rmlSourceStream, issueMapStream);
            }
            else
            {
                rmlSourceStream.Position = 0;
                return ProcessPositionLogMSToString(rmlSourceStream, issueMapStream);
            }
        }

        /// <summary>
        /// Adapter that runs the four-argument parser and joins header and body into one string,
        /// header first.
        /// </summary>
        private string ProcessPositionLogToString(Stream rmlSourceStream, Stream issueMapStream)
        {
            string body = string.Empty;
            string header = string.Empty;

            ProcessPositionLogToString(rmlSourceStream, issueMapStream, ref body, ref header);

            StringBuilder resultData = new StringBuilder();
            resultData.Append(header);
            resultData.Append(body);
            return resultData.ToString();
        }

        /// <summary>
        /// Same adapter for the namespaced parser.
        /// </summary>
        private string ProcessPositionLogMSToString(Stream rmlSourceStream, Stream issueMapStream)
        {
            string body = string.Empty;
            string header = string.Empty;

            ProcessPositionLogMSToString(rmlSourceStream, issueMapStream, ref body, ref header);

            StringBuilder resultData = new StringBuilder();
            resultData.Append(header);
            resultData.Append(body);
            return resultData.ToString();
        }

        /// <summary>
        /// Parses the plain layout in three stages: holdingGroup/holdingSummary elements become
        /// DTHoldings rows, securitySummary elements become DTSecurities rows, and the two are
        /// joined and rendered into body and header. Each stage wraps failures in an Exception
        /// whose message names the stage, so a missing required element stops the whole parse.
        /// </summary>
        private void ProcessPositionLogToString(Stream rmlSourceStream, Stream issueMapStream, ref string body, ref string header)
        {
            string issueMessage, mappingMessage, securityMessages, enrichmentMessage, warningMessage, errorMessage,
                securityMessageType, proxyMessage, statusLevel, hldCustomBucketList, customBucket, inputModel, outputModel,
                securityDesc, positionIsProxied, positionStatus, positionType, currency, yieldCurveFamily, longShortIndicator,
                maturityDate, securityType, region, gicsSector, gicsIndustryGrp, gicsIndustry, gicsSubIndustry,
                dateKey, holdingName, holdingGroupName, clientMarketValueCCY, clientMarketValue, amount, amountType,
                solretorMappingRule, solretorMapVersion, pricedSecurityName, inputPrice, inputPriceDate;

            // Separator handed to CsvHelper.ReplaceHeadersLine when bucket placeholders in the
            // header are rewritten.
            string headerDelimiter = ",";

            XDocument doc = XDocument.Load(rmlSourceStream);

            // All columns of both tables are untyped and therefore hold strings; every value read
            // from XML goes in as text.
            DataTable DTHoldings = new DataTable();
            DataTable DTSecurities = new DataTable();
            // hHldCustomBucketColumns maps a 1-based position to a holding bucket name, and
            // hHldCustomBucketColumnIndex maps the name back to its position. They live for the
            // whole document, so a name keeps the same position in every row.
            Hashtable hHldCustomBucketColumns = new Hashtable();
            Hashtable hHldCustomBucketColumnIndex = new Hashtable();
            // The security pair works the same way and is shared by customBucketList entries and
            // unrecognised engineTagList entries.
            Hashtable hSecCustomBucketColumns = new Hashtable();
            Hashtable hSecCustomBucketColumnIndex = new Hashtable();
            // Per-row scratch maps from bucket position to value; both are replaced with a fresh
            // Hashtable for each holding or security so values never carry over to the next row.
            Hashtable hHldCstm = new Hashtable();
            Hashtable hSecCstm = new Hashtable();

            int colIndex;
            RMMonitor rmMonitorTask = new RMMonitor();

            #region create table and columns
            
            DTHoldings.Columns.Add("DateKey");
            DTHoldings.Columns.Add("PricedSecurityName");
            DTHoldings.Columns.Add("StatusLevel");
            DTHoldings.Columns.Add("IssueMessage");
            DTHoldings.Columns.Add("ProxyMessage");
            DTHoldings.Columns.Add("HldStatus");
            DTHoldings.Columns.Add("SecResolutionMessage");
            DTHoldings.Columns.Add("HoldingName");
            DTHoldings.Columns.Add("HoldingGroupName");
            DTHoldings.Columns.Add("clientMarketValue");
            DTHoldings.Columns.Add("clientMarketValueCCY");
            DTHoldings.Columns.Add("Quantity");
            DTHoldings.Columns.Add("QuantityType");
            DTHoldings.Columns.Add("RMG_SecurityDescription");
            DTHoldings.Columns.Add("RMG_PositionIsProxied");
            DTHoldings.Columns.Add("RMG_PositionStatus");
            // HldCustomBucketList holds every unrecognised bucket of a holding as name~value pairs
            // joined by '|', while HldCustomBucket1..10 hold the same values split out by
            // position.
            DTHoldings.Columns.Add("HldCustomBucketList");
            DTHoldings.Columns.Add("HldCustomBucket1");
            DTHoldings.Columns.Add("HldCustomBucket2");
            DTHoldings.Columns.Add("HldCustomBucket3");
            DTHoldings.Columns.Add("HldCustomBucket4");
            DTHoldings.Columns.Add("HldCustomBucket5");
            DTHoldings.Columns.Add("HldCustomBucket6");
            DTHoldings.Columns.Add("HldCustomBucket7");
            DTHoldings.Columns.Add("HldCustomBucket8");
            DTHoldings.Columns.Add("HldCustomBucket9");
            DTHoldings.Columns.Add("HldCustomBucket10");
            
            DTSecurities.Columns.Add("PriceDate");
            DTSecurities.Columns.Add("PricedSecurityName");
            DTSecurities.Columns.Add("SecStatus");
            DTSecurities.Columns.Add("ValidationMessage");
            DTSecurities.Columns.Add("EnrichmentMessage");
            DTSecurities.Columns.Add("WarningMessage");
            DTSecurities.Columns.Add("ErrorMessage");
            DTSecurities.Columns.Add("MappingMessage");
            DTSecurities.Columns.Add("SecurityMessages");
            DTSecurities.Columns.Add("InputModel");
            DTSecurities.Columns.Add("OutputModel");
            DTSecurities.Columns.Add("SOLRETOR_MappingRule");
            DTSecurities.Columns.Add("SOLRETOR_Map_Version");

            DTSecurities.Columns.Add("Currency");
            DTSecurities.Columns.Add("PresentValue");
            DTSecurities.Columns.Add("PresentValueLocal");
            DTSecurities.Columns.Add("InputPrice");
            DTSecurities.Columns.Add("YieldCurveFamily");
            DTSecurities.Columns.Add("LongShort");
            DTSecurities.Columns.Add("MaturityDate");
            DTSecurities.Columns.Add("SecurityType");
            DTSecurities.Columns.Add("Region");
            DTSecurities.Columns.Add("gicsSector");
            DTSecurities.Columns.Add("gicsIndustryGroup");
            DTSecurities.Columns.Add("gicsIndustry");
            DTSecurities.Columns.Add("gicsSubIndustry");

            // SecCustomBucketList carries only customBucketList entries; unrecognised engine tags
            // land in the numbered columns but not in this list.
            DTSecurities.Columns.Add("SecCustomBucketList");
            DTSecurities.Columns.Add("SecCustomBucket1");
            DTSecurities.Columns.Add("SecCustomBucket2");
            DTSecurities.Columns.Add("SecCustomBucket3");
            DTSecurities.Columns.Add("SecCustomBucket4");
            DTSecurities.Columns.Add("SecCustomBucket5");
            DTSecurities.Columns.Add("SecCustomBucket6");
            DTSecurities.Columns.Add("SecCustomBucket7");
            DTSecurities.Columns.Add("SecCustomBucket8");
            DTSecurities.Columns.Add("SecCustomBucket9");
            DTSecurities.Columns.Add("SecCustomBucket10");
            DTSecurities.Columns.Add("SecCustomBucket11");
            DTSecurities.Columns.Add("SecCustomBucket12");
            DTSecurities.Columns.Add("SecCustomBucket13");
            DTSecurities.Columns.Add("SecCustomBucket14");
            DTSecurities.Columns.Add("SecCustomBucket15");
            DTSecurities.Columns.Add("SecCustomBucket16");
            DTSecurities.Columns.Add("SecCustomBucket17");
            DTSecurities.Columns.Add("SecCustomBucket18");
            DTSecurities.Columns.Add("SecCustomBucket19");
            DTSecurities.Columns.Add("SecCustomBucket20");
            DTSecurities.Columns.Add("SecCustomBucket21");
            DTSecurities.Columns.Add("SecCustomBucket22");
            DTSecurities.Columns.Add("SecCustomBucket23");
            DTSecurities.Columns.Add("SecCustomBucket24");
            DTSecurities.Columns.Add("SecCustomBucket25");
            DTSecurities.Columns.Add("SecCustomBucket26");
            DTSecurities.Columns.Add("SecCustomBucket27");
            DTSecurities.Columns.Add("SecCustomBucket28");
            DTSecurities.Columns.Add("SecCustomBucket29");
            DTSecurities.Columns.Add("SecCustomBucket30");
            #endregion

            #region Get Transaction LogInfo
            // A document without a translationLogs root gets an empty DateKey; one that has the
            // root but lacks summaryInfo or processDate throws and stops the parse.
            try
            {
                // Carriage returns become the character '0' and line feeds become NUL characters,
                // so no raw line break can split a CSV row; the same pair of replacements is
                // applied to most text read below.
                if (doc.Elements("translationLogs").Any())
                    dateKey = doc.Element("translationLogs").Element("summaryInfo").Element("processDate").Value.Replace('\r', '0').Replace('\n', '\0');
                else
                    dateKey = String.Empty;
            }
            catch (Exception ex)
            {
                dateKey = String.Empty;
                // The original exception is kept as InnerException, so the missing element can
                // still be traced.
                throw new Exception("Error reading transaction Logs: " + ex.Message, ex);
            }
            #endregion

            #region Get Holdings Summary Amount
            try
            {
                // Progress text goes to standard output; callers running this without a console
                // simply lose it.
                Console.WriteLine("Processing Holdings");
                IEnumerable<XElement> holdingGroupElements =
                from hg in doc.Descendants("holdingGroup")
                select hg;
                // Descendants finds holdingGroup elements at any depth, and each group's holdings
                // are read only from its direct holdingSummary children.
                foreach (XElement hg in holdingGroupElements)
                {
                    // Only the two-character "\r\n" sequence is removed here; a lone '\r' or '\n'
                    // in the group name stays as it is.
                    holdingGroupName = hg.Attribute("name").Value.Replace("\r\n", String.Empty);

                    IEnumerable<XElement> holdingElements =
                    from h in hg.Elements("holdingSummary")
                    select h;
                    foreach (XElement h in holdingElements)
                    {
                        // Every per-holding variable is reset before reading, so an optional
                        // element missing from this holding yields an empty field instead of the
                        // previous holding's value.
                        issueMessage = string.Empty;
                        // holdingName, status and pricedSecurityName are required; a
                        // holdingSummary without one of them throws and the parse ends with "Error
                        // processing holdings".
                        holdingName = h.Element("holdingName").Value.Replace('\r', '0').Replace('\n', '\0');
                        statusLevel = h.Element("status").Value.Replace('\r', '0').Replace('\n', '\0');
                        clientMarketValueCCY = string.Empty;
                        hldCustomBucketList = string.Empty;
                        // Any status containing "Proxy", case-sensitive, is copied to
                        // ProxyMessage; other statuses leave it empty.
                        proxyMessage = statusLevel.Contains("Proxy") ? statusLevel : string.Empty;
                        positionIsProxied = string.Empty;
                        positionStatus = string.Empty;
                        securityDesc = string.Empty;
                        // The cleaned name is the join key later on; securities apply the same
                        // replacements to their pricedSecurityName, so the two sides compare
                        // equal.
                        pricedSecurityName = h.Element("pricedSecurityName").Value.Replace('\r', '0').Replace('\n', '\0');
                        amount = string.Empty;
                        amountType = string.Empty;
                        clientMarketValue = string.Empty;

                        // Fresh per-row value map, so bucket positions this holding does not use
                        // stay unset in its row.
                        hHldCstm = new Hashtable(); //initialize

                        // amountInfo is optional, but when present it must contain both amount and
                        // amountType.
                        if (h.Elements("amountInfo").Any())
                        {
                            amount = h.Element("amountInfo").Element("amount").Value.Replace('\r', '0').Replace('\n', '\0');
                            amountType = h.Element("amountInfo").Element("amountType").Value.Replace('\r', '0').Replace('\n', '\0');
                        }
                        if (h.Elements("clientMarketValue").Any())
                        {
                            clientMarketValue = h.Element("clientMarketValue").Value.Replace('\r', '0').Replace('\n', '\0');
                        }

                        // customBucketList itself is required; only its customBucket children are
                        // optional.
                        if (h.Element("customBucketList").Elements("customBucket").Any())
                        {
                            foreach (XElement hb in h.Element("customBucketList").Elements("customBucket"))
                            {
                                if (!hb.Attribute("name").Value.Equals("SOLRETOR_HldMappingRule") && !hb.Attribute("name").Value.Equals("clientMarketValue")) // ignore these as they are potential key value pairs and might happen that have different values at different levels
                                {
                                    // Four bucket names are lifted into dedicated columns and
                                    // excluded from the numbered bucket columns and from
                                    // HldCustomBucketList.
                                    if (hb.Attribute("name").Value.Equals("clientMarketValueCCY"))
                                    {
                                        clientMarketValueCCY = hb.Value.Replace('\r', '0').Replace('\n', '\0');
                                    }
                                    else if (hb.Attribute("name").Value.Equals("RMG_SecurityDescription"))
                                    {
                                        securityDesc = hb.Value.Replace('\r', '0').Replace('\n', '\0');
                                    }
                                    else if (hb.Attribute("name").Value.Equals("RMG_PositionIsProxied"))
                                    {
                                        positionIsProxied = hb.Value.Replace('\r', '0').Replace('\n', '\0');
                                    }
                                    else if (hb.Attribute("name").Value.Equals("RMG_PositionStatus"))
                                    {
                                        positionStatus = hb.Value.Replace('\r', '0').Replace('\n', '\0');
                                    }
                                    else
                                    {
                                        // A name seen for the first time gets the next free
                                        // position in both maps.
                                        if (!(hHldCustomBucketColumns.ContainsValue(hb.Attribute("name").Value)) || hHldCustomBucketColumns.Count == 0)
                                        {
                                            // Worked example: holding one carries buckets Fund and
                                            // Desk, so Fund=1 and Desk=2; holding two carries Desk
                                            // and Book, so Book=3, and its row gets
                                            // HldCustomBucket2 and HldCustomBucket3 filled while
                                            // HldCustomBucket1 has no value.
                                            hHldCustomBucketColumns.Add(hHldCustomBucketColumns.Keys.Count + 1, hb.Attribute("name").Value);
                                            hHldCustomBucketColumnIndex.Add(hb.Attribute("name").Value, hHldCustomBucketColumnIndex.Keys.Count + 1);
                                        }

                                        // Position lookup is by exact, case-sensitive name, the
                                        // same key used to register it.
                                        colIndex = (int)hHldCustomBucketColumnIndex[hb.Attribute("name").Value];
                                        hHldCstm[colIndex] = hb.Value;
                                        // Raw values are joined here, so line breaks in a value
                                        // are cleaned only when the finished list is cleaned
                                        // below.
                                        hldCustomBucketList += hb.Attribute("name").Value + "~" + hb.Value + "|";
                                    }
                                }
                            }

                            // Removes the trailing '|' left by the loop; for example
                            // "Fund~A|Desk~B|" becomes "Fund~A|Desk~B".
                            if (hldCustomBucketList.Length > 0)
                                hldCustomBucketList = hldCustomBucketList.Substring(0, hldCustomBucketList.Length - 1).Replace('\r', '0').Replace('\n', '\0');
                        }

                        // Each securityResolutionMessage must have code and description children.
                        if (h.Elements("securityResolutionMessageList").Any())
                        {
                            foreach (XElement sr in h.Element("securityResolutionMessageList").Elements("securityResolutionMessage"))
                            {
                                issueMessage += sr.Element("code").Value + "~" + sr.Element("description").Value + "|";
                            }
                        }

                        // Trims the final '|' and then turns every '~' into '-'. Example: codes C1
                        // and C2 with descriptions "x" and "y" give "C1~x|C2~y|", which ends as
                        // "C1-x|C2-y"; double quotes are also removed.
                        if (issueMessage.Length > 0)
                        {
                            issueMessage = issueMessage.Substring(0, issueMessage.Length - 1);
                            issueMessage = issueMessage.Replace('\r', '0').Replace('\n', '\0').Replace("\"", "").Replace("~", "-");
                        }

                        // DataRow Insert
                        DataRow drHoldings = DTHoldings.NewRow();
                        // The DateKey read from the summary is repeated on every holding row.
                        drHoldings["DateKey"] = dateKey;
                        drHoldings["PricedSecurityName"] = pricedSecurityName;
                        drHoldings["StatusLevel"] = statusLevel;
                        // StatusLevel and HldStatus carry the same status; the merge reads
                        // HldStatus.
                        drHoldings["HldStatus"] = statusLevel;
                        drHoldings["IssueMessage"] = issueMessage;
                        drHoldings["ProxyMessage"] = proxyMessage;
                        // The same message text fills IssueMessage and SecResolutionMessage, and
                        // the merge reads the latter.
                        drHoldings["SecResolutionMessage"] = issueMessage;
                        drHoldings["HoldingName"] = holdingName;
                        drHoldings["HoldingGroupName"] = holdingGroupName;
                        drHoldings["clientMarketValue"] = clientMarketValue;
                        drHoldings["clientMarketValueCCY"] = clientMarketValueCCY;
                        drHoldings["Quantity"] = amount;
                        drHoldings["QuantityType"] = amountType;
                        drHoldings["RMG_SecurityDescription"] = securityDesc;
                        drHoldings["RMG_PositionIsProxied"] = positionIsProxied;
                        drHoldings["RMG_PositionStatus"] = positionStatus;
                        drHoldings["HldCustomBucketList"] = hldCustomBucketList;


                        // Copies only positions 1..min(names registered so far, 10). Names
                        // registered by later holdings do not affect earlier rows, and any
                        // position above 10 is never copied.
                        for (colIndex = 1; colIndex <= Math.Min(hHldCustomBucketColumns.Keys.Count, nofHldCustomBucket); colIndex++)
                            drHoldings["HldCustomBucket" + colIndex] = hHldCstm[colIndex];

                        // Rows keep document order, and the body rows follow that order.
                        DTHoldings.Rows.Add(drHoldings);
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps every holding-stage failure, including a missing required element, under
                // one stage message.
                throw new Exception("Error processing holdings: " + ex.Message, ex);
            }
            #endregion

            #region Get Securities
            try
            {
                Console.WriteLine("Processing Securities");
                IEnumerable<XElement> securityElements =
                    from s in doc.Descendants("securitySummary")
                    select s;

                // Each securitySummary at any depth yields exactly one DTSecurities row.
                foreach (XElement s in securityElements)
                {
                    // Chained assignment resets all six message accumulators to empty for each
                    // security.
                    securityMessages =
                    enrichmentMessage =
                    warningMessage =
                    errorMessage =
                    mappingMessage =
                    securityMessageType =
                    "";

                    // pricedSecurityName is required; a security without it ends the parse with
                    // "Error processing securities".
                    pricedSecurityName = s.Element("pricedSecurityName").Value.Replace('\r', '0').Replace('\n', '\0');
                    solretorMappingRule = string.Empty;
                    solretorMapVersion = string.Empty;
                    customBucket = string.Empty;
                    inputModel = string.Empty;

                    // status is read unconditionally here, so it is required; the guarded read a
                    // few lines below returns the same value.
                    statusLevel = s.Element("status").Value;
                    outputModel = string.Empty;
                    inputPrice = string.Empty;
                    inputPriceDate = string.Empty;
                    yieldCurveFamily = string.Empty;
                    longShortIndicator = string.Empty;
                    maturityDate = string.Empty;
                    securityType = string.Empty;
                    currency = string.Empty;
                    region = string.Empty;
                    gicsSector = string.Empty;
                    gicsIndustryGrp = string.Empty;
                    gicsIndustry = string.Empty;
                    gicsSubIndustry = string.Empty;

                    hSecCstm = new Hashtable();

                    if (s.Elements("status").Any())
                    {
                        statusLevel = s.Element("status").Value;
                    }

                    // When both input and output model sections are missing, both model fields
                    // stay empty.
                    if (s.Elements("securityModelInfo").Any())
                    {
                        if (s.Element("securityModelInfo").Elements("input").Any())
                        {
                            // The full chain input/modelList/calibratedModel/name must exist once
                            // input is present; only the first calibratedModel is read.
                            inputModel = s.Element("securityModelInfo").Element("input").Element("modelList").Element("calibratedModel").Element("name").Value;
                        }

                        if (s.Element("securityModelInfo").Elements("output").Any())
                        {
                            // No output section means the output model is reported as equal to the
                            // input model.
                            outputModel = s.Element("securityModelInfo").Element("output").Element("modelList").Element("calibratedModel").Element("name").Value;
                        }

                        else
                            outputModel = inputModel;
                    }

                    // inputPrice and inputPriceDate come from the first valuation element and stay
                    // empty if absent.
                    if (s.Elements("valuation").Any())
                    {
                        if (s.Elements("valuation").Elements("inputPrice").Any())
                        {
                            inputPrice = s.Element("valuation").Element("inputPrice").Value;
                        }
                        if (s.Elements("valuation").Elements("inputPriceDate").Any())
                        {
                            inputPriceDate = s.Element("valuation").Element("inputPriceDate").Value;
                        }
                    }
                    
                    // Validation messages are built as Code~Description pairs joined by '|'.
                    // Unlike the holding issue messages, '~' is kept here, and only line breaks
                    // and quotes are cleaned after the join.
                    if (s.Elements("validationMessageList").Any())
                    {
                        foreach (XElement sm in s.Element("validationMessageList").Elements("validationMessage"))
                        {
                            securityMessages += sm.Element("Code").Value + "~" + sm.Element("Description").Value + "|";
                        }
                        if (securityMessages.Length > 0)
                        {
                            securityMessages = securityMessages.Substring(0, securityMessages.Length - 1);
                            securityMessages = securityMessages.Replace('\r', '0').Replace('\n', '\0').Replace("\"", "");
                        }
                    }

                    // Each enrichment message is cleaned before it is joined, with '|' between
                    // messages.
                    if (s.Elements("EnrichmentMessageList").Any())
                    {
                        foreach (XElement em in s.Element("EnrichmentMessageList").Elements("EnrichmentMessage"))
                        {
                            enrichmentMessage = enrichmentMessage + em.Value.Replace('\r', '0').Replace('\n', '\0').Replace("\"", "") + "|";
                        }
                        if (enrichmentMessage.Length > 0)
                        {
                            enrichmentMessage = enrichmentMessage.Substring(0, enrichmentMessage.Length - 1);
                        }
                    }

                    // Warnings and errors are gathered separately from the same riskServerNotices
                    // element, and each list loses its trailing '|'.
                    if (s.Elements("riskServerNotices").Any())
                    {
                        if (s.Element("riskServerNotices").Elements("warningList").Any())
                        {
                            foreach (XElement rsn in s.Element("riskServerNotices").Element("warningList").Elements("warning"))
                            {
                                warningMessage = warningMessage + rsn.Value.Replace('\r', '0').Replace('\n', '\0').Replace("\"", "") + "|";
                            }
                        }
                        if (warningMessage.Length > 0)
                        {
                            warningMessage = warningMessage.Substring(0, warningMessage.Length - 1);
                        }
                        if (s.Element("riskServerNotices").Elements("errorList").Any())
                        {
                            foreach (XElement rsn in s.Element("riskServerNotices").Element("errorList").Elements("error"))
                            {
                                errorMessage = errorMessage + rsn.Value.Replace('\r', '0').Replace('\n', '\0').Replace("\"", "") + "|";
                            }
                        }
                        if (errorMessage.Length > 0)
                        {
                            errorMessage = errorMessage.Substring(0, errorMessage.Length - 1);
                        }
                    }

                    // Mapping messages come only from mappingNotices/messageList/message.
                    if (s.Elements("mappingNotices").Any())
                    {
                        if (s.Element("mappingNotices").Elements("messageList").Any())
                        {
                            foreach (XElement rm in s.Element("mappingNotices").Element("messageList").Elements("message"))
                            {
                                mappingMessage = mappingMessage + rm.Value.Replace('\r', '0').Replace('\n', '\0').Replace("\"", "") + "|";
                            }
                        }
                        if (mappingMessage.Length > 0)
                        {
                            mappingMessage = mappingMessage.Substring(0, mappingMessage.Length - 1);
                        }
                    }

                    // SecurityMessages joins the non-empty groups in the order errors, warnings,
                    // enrichment, validation, mapping, each followed by '~' except mapping.
                    // Example: error "E1", warnings "W1|W2", mapping "M1" give "E1~W1|W2~M1";
                    // without mapping the result ends "E1~W1|W2~".
                    if (errorMessage.Length > 0)
                    {
                        securityMessageType = errorMessage + "~";
                    }

                    if (warningMessage.Length > 0)
                    {
                        securityMessageType = securityMessageType + warningMessage + "~";
                    }

                    if (enrichmentMessage.Length > 0)
                    {
                        securityMessageType = securityMessageType + enrichmentMessage + "~";
                    }

                    if (securityMessages.Length > 0)
                    {
                        securityMessageType = securityMessageType + securityMessages + "~";
                    }

                    if (mappingMessage.Length > 0)
                    {
                        securityMessageType += mappingMessage;
                    }

                    // Eight names fill dedicated columns; any other name is registered as a
                    // numbered security bucket and added to the name~value list.
                    if (s.Elements("customBucketList").Any())
                    {
                        foreach (XElement sb in s.Element("customBucketList").Elements("customBucket"))
                        {
                            if (sb.Attribute("name").Value.Equals("SOLRETOR_SecMappingRule"))
                            {
                                solretorMappingRule = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("name").Value.Equals("SOLRETOR_Map_Version"))
                            {
                                solretorMapVersion = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("name").Value.Equals("MaturityDate"))
                            {
                                maturityDate = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("name").Value.Equals("Region"))
                            {
                                region = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("name").Value.Equals("gicsSector"))
                            {
                                gicsSector = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("name").Value.Equals("gicsIndustryGroup"))
                            {
                                gicsIndustryGrp = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("name").Value.Equals("gicsIndustry"))
                            {
                                gicsIndustry = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("name").Value.Equals("gicsSubIndustry"))
                            {
                                gicsSubIndustry = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else
                            {
                                // Same first-seen position rule as for holdings, on the security
                                // maps.
                                if (!(hSecCustomBucketColumns.ContainsValue(sb.Attribute("name").Value)))
                                {
                                    hSecCustomBucketColumns.Add(hSecCustomBucketColumns.Keys.Count + 1, sb.Attribute("name").Value);
                                    hSecCustomBucketColumnIndex.Add(sb.Attribute("name").Value, hSecCustomBucketColumnIndex.Keys.Count + 1);
                                }

                                colIndex = (int)hSecCustomBucketColumnIndex[sb.Attribute("name").Value];
                                hSecCstm[colIndex] = sb.Value;

                                // The joined list has its trailing '|' removed and line breaks and
                                // quotes stripped once the loop ends.
                                customBucket += sb.Attribute("name").Value + "~" + sb.Value + "|";
                            }
                        }
                        if (customBucket.Length > 0)
                        {
                            customBucket = customBucket.Substring(0, customBucket.Length - 1).Replace('\r', '0').Replace('\n', '\0').Replace("\"", "");
                        }
                    }

                    // Engine tags are read after custom buckets, so an engine tag maturityDate
                    // replaces a custom bucket MaturityDate for the same security.
                    if (s.Elements("engineTagList").Any())
                    {
                        foreach (XElement et in s.Element("engineTagList").Elements("customBucket"))
                        {
                            if (et.Attribute("name").Value.Equals("positionType"))
                            {
                                positionType = et.Value;
                            }
                            else if (et.Attribute("name").Value.Equals("currency"))
                            {
                                currency = et.Value;
                            }
                            else if (et.Attribute("name").Value.Equals("yieldCurveFamily"))
                            {
                                yieldCurveFamily = et.Value;
                            }
                            else if (et.Attribute("name").Value.Equals("longShort"))
                            {
                                longShortIndicator = et.Value;
                            }
                            else if (et.Attribute("name").Value.Equals("maturityDate"))
                            {
                                maturityDate = et.Value;
                            }
                            else if (et.Attribute("name").Value.Equals("securityType"))
                            {
                                securityType = et.Value;
                            }
                            else
                            {
                                // Unrecognised engine tag names share the security position maps
                                // with custom bucket names, so one name appearing in both places
                                // fills one column.
                                if (!(hSecCustomBucketColumns.ContainsValue(et.Attribute("name").Value)))
                                {
                                    hSecCustomBucketColumns.Add(hSecCustomBucketColumns.Keys.Count + 1, et.Attribute("name").Value);
                                    hSecCustomBucketColumnIndex.Add(et.Attribute("name").Value, hSecCustomBucketColumnIndex.Keys.Count + 1);
                                }

                                colIndex = (int)hSecCustomBucketColumnIndex[et.Attribute("name").Value];
                                hSecCstm[colIndex] = et.Value;
                            }
                        }
                    }

                    // DataRow Insert
                    DataRow drSecurities = DTSecurities.NewRow();
                    // The line break replacements are applied again at insert time; values already
                    // cleaned are unchanged by a second pass.
                    drSecurities["PriceDate"] = inputPriceDate.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["PricedSecurityName"] = pricedSecurityName.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["SecStatus"] = statusLevel.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["ValidationMessage"] = securityMessages;
                    drSecurities["EnrichmentMessage"] = enrichmentMessage;
                    drSecurities["WarningMessage"] = warningMessage;
                    drSecurities["ErrorMessage"] = errorMessage;
                    drSecurities["MappingMessage"] = mappingMessage;
                    // Receives the combined error/warning/enrichment/validation/mapping string
                    // built above.
                    drSecurities["SecurityMessages"] = securityMessageType;
                    drSecurities["InputModel"] = inputModel.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["OutputModel"] = outputModel.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["SOLRETOR_MappingRule"] = solretorMappingRule.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["SOLRETOR_Map_Version"] = solretorMapVersion.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["Currency"] = currency.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["InputPrice"] = inputPrice.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["YieldCurveFamily"] = yieldCurveFamily.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["LongShort"] = longShortIndicator.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["MaturityDate"] = maturityDate.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["SecurityType"] = securityType.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["Region"] = region.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["gicsSector"] = gicsSector.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["gicsIndustryGroup"] = gicsIndustryGrp.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["gicsIndustry"] = gicsIndustry.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["gicsSubIndustry"] = gicsSubIndustry.Replace('\r', '0').Replace('\n', '\0');

                    // The list already had quotes and line breaks removed when it was built.
                    drSecurities["SecCustomBucketList"] = customBucket;
                    // Copies positions 1..min(names registered, 30); each assignment is wrapped so
                    // a failing copy leaves that column unset instead of ending the stage.
                    for (colIndex = 1; colIndex <= Math.Min(hSecCustomBucketColumns.Keys.Count, nofSecCustomBucket); colIndex++)
                        try { drSecurities["SecCustomBucket" + colIndex] = hSecCstm[colIndex]; }
                        catch { }
                    DTSecurities.Rows.Add(drSecurities);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error processing securities: " + ex.Message, ex);
            }
            #endregion

            #region Merge holdings & securities
            // The merge stage has two shapes: a join when any security rows exist, or a
            // holdings-only projection otherwise, and the two differ in columns and in status
            // mapping.
            try
            {
                Console.WriteLine("Enriching Log File");

                // A single security row anywhere in the log switches every holding to the join
                // branch.
                if (DTSecurities.Rows.Count > 0)
                {

                    EnumerableRowCollection<DataRow> dH = DTHoldings.AsEnumerable();
                    EnumerableRowCollection<DataRow> dS = DTSecurities.AsEnumerable();

                    // Inner join on cleaned PricedSecurityName: a holding with no matching
                    // security row is dropped from the output, and a name with two security rows
                    // yields two rows for that holding. Most text values are wrapped in qualifier;
                    // ClientMarketValue, Quantity, InputPrice and MaturityDate are left bare.
                    var joinresult = from h in dH
                                     join s in dS on h.Field<string>("PricedSecurityName") equals s.Field<string>("PricedSecurityName")
                                     select new
                                     {
                                         // Status1 is "ERROR" when either side's status is exactly
                                         // "Error", otherwise the security status upper-cased.
                                         // ErrorWarning is the security's SecurityMessages, then
                                         // '~', then the holding's resolution message, or just the
                                         // resolution message when SecurityMessages is empty.
                                         DateKey = h.Field<string>("DateKey"),
                                         Status1 = qualifier + (h.Field<string>("HldStatus") == "Error" || s.Field<string>("SecStatus") == "Error" ? "ERROR" : s.Field<string>("SecStatus").ToUpper()) + qualifier,
                                         HoldingGroupName = qualifier + h.Field<string>("HoldingGroupName") + qualifier,
                                         HoldingName = qualifier + h.Field<string>("HoldingName") + qualifier,
                                         SecurityName = qualifier + h.Field<string>("PricedSecurityName") + qualifier,
                                         ErrorWarning = qualifier + (s.Field<string>("SecurityMessages").Length > 0 ? s.Field<string>("SecurityMessages") + "~" + h.Field<string>("SecResolutionMessage") : h.Field<string>("SecResolutionMessage")) + qualifier,
                                         Status2 = qualifier + h.Field<string>("HldStatus") + qualifier,
                                         Status3 = qualifier + h.Field<string>("SecResolutionMessage") + qualifier,
                                         ClientMarketValue = h.Field<string>("clientMarketValue"),
                                         ClientMarketValueCCY = qualifier + h.Field<string>("clientMarketValueCCY") + qualifier,
                                         Quantity = h.Field<string>("Quantity"),
                                         QuantityType = qualifier + h.Field<string>("QuantityType") + qualifier,
                                         ProxyMessage = qualifier + h.Field<string>("ProxyMessage") + qualifier,
                                         SecurityDesc = qualifier + h.Field<string>("RMG_SecurityDescription") + qualifier,
                                         RMG_PositionIsProxied = qualifier + h.Field<string>("RMG_PositionIsProxied") + qualifier,
                                         RMG_PositionStatus = qualifier + h.Field<string>("RMG_PositionStatus") + qualifier,
                                         HldCstmBckLst = qualifier + h.Field<string>("HldCustomBucketList") + qualifier,

                                         HldCstmBck1 = qualifier + h.Field<string>("HldCustomBucket1") + qualifier,
                                         HldCstmBck2 = qualifier + h.Field<string>("HldCustomBucket2") + qualifier,
                                         HldCstmBck3 = qualifier + h.Field<string>("HldCustomBucket3") + qualifier,
                                         HldCstmBck4 = qualifier + h.Field<string>("HldCustomBucket4") + qualifier,
                                         HldCstmBck5 = qualifier + h.Field<string>("HldCustomBucket5") + qualifier,
                                         HldCstmBck6 = qualifier + h.Field<string>("HldCustomBucket6") + qualifier,
                                         HldCstmBck7 = qualifier + h.Field<string>("HldCustomBucket7") + qualifier,
                                         HldCstmBck8 = qualifier + h.Field<string>("HldCustomBucket8") + qualifier,
                                         HldCstmBck9 = qualifier + h.Field<string>("HldCustomBucket9") + qualifier,
                                         HldCstmBck10 = qualifier + h.Field<string>("HldCustomBucket10") + qualifier,

                                         SOLRETOR_MappingRule = qualifier + s.Field<string>("SOLRETOR_MappingRule") + qualifier,
                                         SOLRETOR_Map_Version = qualifier + s.Field<string>("SOLRETOR_Map_Version") + qualifier,
                                         Status4 = qualifier + s.Field<string>("SecStatus") + qualifier,
                                         ValidationMessage = qualifier + CsvHelper.NullToString(s.Field<string>("ValidationMessage")) + qualifier,
                                         EnrichmentMessage = qualifier + CsvHelper.NullToString(s.Field<string>("EnrichmentMessage")) + qualifier,
                                         WarningMessage = qualifier + CsvHelper.NullToString(s.Field<string>("WarningMessage")) + qualifier,
                                         ErrorMessage = qualifier + CsvHelper.NullToString(s.Field<string>("ErrorMessage")) + qualifier,
                                         MappingMessage = qualifier + CsvHelper.NullToString(s.Field<string>("MappingMessage")) + qualifier,
                                         InputModel = qualifier + CsvHelper.NullToString(s.Field<string>("InputModel")) + qualifier,
                                         OutputModel = qualifier + CsvHelper.NullToString(s.Field<string>("OutputModel")) + qualifier,
                                         Currency = qualifier + CsvHelper.NullToString(s.Field<string>("Currency")) + qualifier,
                                         PresentValue = qualifier + CsvHelper.NullToString(s.Field<string>("PresentValue")) + qualifier,
                                         PresentValueLocal = qualifier + CsvHelper.NullToString(s.Field<string>("PresentValueLocal")) + qualifier,
                                         InputPrice = CsvHelper.NullToString(s.Field<string>("InputPrice")),
                                         YieldCurveFamily = qualifier + CsvHelper.NullToString(s.Field<string>("YieldCurveFamily")) + qualifier,
                                         LongShortIndicator = qualifier + CsvHelper.NullToString(s.Field<string>("LongShort")) + qualifier,
                                         MaturityDate = CsvHelper.NullToString(s.Field<string>("MaturityDate")),
                                         SecurityType = qualifier + CsvHelper.NullToString(s.Field<string>("SecurityType")) + qualifier,
                                         Region = qualifier + CsvHelper.NullToString(s.Field<string>("Region")) + qualifier,
                                         GICSSector = qualifier + CsvHelper.NullToString(s.Field<string>("gicsSector")) + qualifier,
                                         GICSIndustryGrp = qualifier + CsvHelper.NullToString(s.Field<string>("gicsIndustryGroup")) + qualifier,
                                         GICSIndustry = qualifier + CsvHelper.NullToString(s.Field<string>("gicsIndustry")) + qualifier,
                                         GICSSUbIndustry = qualifier + CsvHelper.NullToString(s.Field<string>("gicsSubIndustry")) + qualifier,
                                         SecurityCustBucketList = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucketList")) + qualifier,

                                         SecCstmBck1 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket1")) + qualifier,
                                         SecCstmBck2 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket2")) + qualifier,
                                         SecCstmBck3 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket3")) + qualifier,
                                         SecCstmBck4 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket4")) + qualifier,
                                         SecCstmBck5 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket5")) + qualifier,
                                         SecCstmBck6 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket6")) + qualifier,
                                         SecCstmBck7 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket7")) + qualifier,
                                         SecCstmBck8 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket8")) + qualifier,
                                         SecCstmBck9 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket9")) + qualifier,
                                         SecCstmBck10 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket10")) + qualifier,
                                         SecCstmBck11 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket11")) + qualifier,
                                         SecCstmBck12 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket12")) + qualifier,
                                         SecCstmBck13 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket13")) + qualifier,
                                         SecCstmBck14 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket14")) + qualifier,
                                         SecCstmBck15 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket15")) + qualifier,
                                         SecCstmBck16 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket16")) + qualifier,
                                         SecCstmBck17 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket17")) + qualifier,
                                         SecCstmBck18 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket18")) + qualifier,
                                         SecCstmBck19 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket19")) + qualifier,
                                         SecCstmBck20 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket20")) + qualifier,
                                         SecCstmBck21 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket21")) + qualifier,
                                         SecCstmBck22 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket22")) + qualifier,
                                         SecCstmBck23 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket23")) + qualifier,
                                         SecCstmBck24 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket24")) + qualifier,
                                         SecCstmBck25 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket25")) + qualifier,
                                         SecCstmBck26 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket26")) + qualifier,
                                         SecCstmBck27 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket27")) + qualifier,
                                         SecCstmBck28 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket28")) + qualifier,
                                         SecCstmBck29 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket29")) + qualifier,
                                         SecCstmBck30 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket30")) + qualifier,
                                     };

                    // The joined rows are materialised into a DataTable so RMMonitor can work on
                    // them in place.
                    DataTable dtMerged = joinresult.CopyToDataTable();

                    // The issue map stream is passed only when the caller supplied one; both calls
                    // tag the data as "RML4".
                    if (issueMapStream == null)
                        rmMonitorTask.enrichPositionLogDataTable(dtMerged, "RML4");
                    else
                        rmMonitorTask.enrichPositionLogDataTable(dtMerged, "RML4", issueMapStream);

                    // The enriched table rows are rendered by CsvHelper.LINQResultsToString, which
                    // writes body and header through the ref parameters.
                    var query = from ddef in dtMerged.AsEnumerable()
                                select ddef;
                    CsvHelper.LINQResultsToString(query.AsQueryable(), ref body, ref header, String.Empty, true);

                    // The 1-based keys of each column map line up with the numeric suffixes of the
                    // HldCstmBck and SecCstmBck properties, so the placeholder header names can be
                    // replaced by the real bucket names.
                    CsvHelper.ReplaceHeadersLine(ref header, "HldCstmBck", hHldCustomBucketColumns, headerDelimiter);
                    CsvHelper.ReplaceHeadersLine(ref header, "SecCstmBck", hSecCustomBucketColumns, headerDelimiter);


                }
                else
                {
                    // Holdings-only branch: no join is made, and PresentValue, PresentValueLocal
                    // and InputPrice are the integer 0 while YieldCurveFamily and
                    // LongShortIndicator are the unqualified text "NA".
                    EnumerableRowCollection<DataRow> dH = DTHoldings.AsEnumerable();

                    var joinresult = from h in dH
                                     select new
                                     {
                                         // Status1 here maps a holding status of exactly "Proxy to
                                         // cash" to "WARN" and upper-cases any other status;
                                         // ErrorWarning is only the resolution message.
                                         DateKey = h.Field<string>("DateKey"),
                                         Status1 = qualifier + (h.Field<string>("HldStatus") == "Proxy to cash" ? "WARN" : h.Field<string>("HldStatus").ToUpper()) + qualifier,
                                         HoldingGroupName = qualifier + h.Field<string>("HoldingGroupName") + qualifier,
                                         HoldingName = qualifier + h.Field<string>("HoldingName") + qualifier,
                                         SecurityName = qualifier + h.Field<string>("PricedSecurityName") + qualifier,
                                         ErrorWarning = qualifier + h.Field<string>("SecResolutionMessage") + qualifier,
                                         Status2 = qualifier + h.Field<string>("HldStatus") + qualifier,
                                         Status3 = qualifier + h.Field<string>("SecResolutionMessage") + qualifier,
                                         ClientMarketValue = h.Field<string>("clientMarketValue"),
                                         ClientMarketValueCCY = qualifier + h.Field<string>("clientMarketValueCCY") + qualifier,
                                         Quantity = h.Field<string>("Quantity"),
                                         QuantityType = qualifier + h.Field<string>("QuantityType") + qualifier,
                                         PresentValue = 0, PresentValueLocal = 0, InputPrice = 0,
                                         YieldCurveFamily = "NA",
                                         LongShortIndicator = "NA",
                                         ProxyMessage = qualifier + h.Field<string>("ProxyMessage") + qualifier,
                                         SecurityDesc = qualifier + h.Field<string>("RMG_SecurityDescription") + qualifier,
                                         RMG_PositionIsProxied = qualifier + h.Field<string>("RMG_PositionIsProxied") + qualifier,
                                         RMG_PositionStatus = qualifier + h.Field<string>("RMG_PositionStatus") + qualifier,
                                         HldCstmBckLst = qualifier + h.Field<string>("HldCustomBucketList") + qualifier,

                                         HldCstmBck1 = qualifier + h.Field<string>("HldCustomBucket1") + qualifier,
                                         HldCstmBck2 = qualifier + h.Field<string>("HldCustomBucket2") + qualifier,
                                         HldCstmBck3 = qualifier + h.Field<string>("HldCustomBucket3") + qualifier,
                                         HldCstmBck4 = qualifier + h.Field<string>("HldCustomBucket4") + qualifier,
                                         HldCstmBck5 = qualifier + h.Field<string>("HldCustomBucket5") + qualifier,
                                         HldCstmBck6 = qualifier + h.Field<string>("HldCustomBucket6") + qualifier,
                                         HldCstmBck7 = qualifier + h.Field<string>("HldCustomBucket7") + qualifier,
                                         HldCstmBck8 = qualifier + h.Field<string>("HldCustomBucket8") + qualifier,
                                         HldCstmBck9 = qualifier + h.Field<string>("HldCustomBucket9") + qualifier,
                                         HldCstmBck10 = qualifier + h.Field<string>("HldCustomBucket10") + qualifier,
                                     };

                    // Same materialise, enrich and render steps as the join branch.
                    DataTable dtMerged = joinresult.CopyToDataTable();

                    if (issueMapStream == null)
                        rmMonitorTask.enrichPositionLogDataTable(dtMerged, "RML4");
                    else
                        rmMonitorTask.enrichPositionLogDataTable(dtMerged, "RML4", issueMapStream);

                    var query = from ddef in dtMerged.AsEnumerable()
                                select ddef;
                    CsvHelper.LINQResultsToString(query.AsQueryable(), ref body, ref header, String.Empty, true);

                    // Only holding bucket placeholders exist in this projection, so only their
                    // header names are replaced.
                    CsvHelper.ReplaceHeadersLine(ref header, "HldCstmBck", hHldCustomBucketColumns, headerDelimiter);
                }
            }
            catch (Exception ex)
            {
                // Failures from enrichment or CSV rendering are reported under this merge-stage
                // message as well.
                throw new Exception("Error merging holdings and securities: " + ex.Message, ex);
            }
            #endregion


        }

        /// <summary>
        /// Parses the namespaced layout with the same three stages and the same output columns as
        /// the plain parser. The differences: element names are qualified with ns1 and capitalised,
        /// attributes are read as an unqualified "Name", holdings sit under
        /// HoldingInfoList/HoldingInfo/HoldingDetail, and model names, currency and present values
        /// are direct child elements.
        /// </summary>
        private void ProcessPositionLogMSToString(Stream rmlSourceStream, Stream issueMapStream, ref string body, ref string header)
        {
            string issueMessage, mappingMessage, securityMessages, enrichmentMessage, warningMessage, errorMessage,
                securityMessageType, proxyMessage, statusLevel, hldCustomBucketList, customBucket, inputModel, outputModel,
                securityDesc, positionIsProxied, positionStatus, positionType, currency, presentValue, presentValueLocal,
                yieldCurveFamily, longShortIndicator, maturityDate, securityType, region, gicsSector, gicsIndustryGrp,
                gicsIndustry, gicsSubIndustry, dateKey, holdingName, holdingGroupName, clientMarketValueCCY,
                clientMarketValue, amount, amountType, solretorMappingRule, solretorMapVersion, pricedSecurityName,
                inputPrice, inputPriceDate;

            string headerDelimiter = ",";

            // Stream ownership stays with the caller; this method only reads from the current
            // position to the end.
            XDocument doc = XDocument.Load(rmlSourceStream);

            // Every element lookup below prefixes this namespace; attribute lookups do not,
            // because unprefixed attributes belong to no namespace.
            XNamespace ns1 = XNamespace.Get("urn:RiskMetricsDirect:1.0:logtransform-types");

            DataTable DTHoldings = new DataTable();
            DataTable DTSecurities = new DataTable();

            Hashtable hHldCustomBucketColumns = new Hashtable();
            Hashtable hHldCustomBucketColumnIndex = new Hashtable();
            Hashtable hSecCustomBucketColumns = new Hashtable();
            Hashtable hSecCustomBucketColumnIndex = new Hashtable();

            Hashtable hHldCstm = new Hashtable();
            Hashtable hSecCstm = new Hashtable();

            // colIndex is shared by the bucket position lookups and the column copy loops; each
            // use sets it before reading.
            int colIndex = 0;
            RMMonitor rmMonitorTask = new RMMonitor();

            #region create table and columns
            
            DTHoldings.Columns.Add("DateKey");
            DTHoldings.Columns.Add("PricedSecurityName");
            DTHoldings.Columns.Add("StatusLevel");
            DTHoldings.Columns.Add("IssueMessage");
            DTHoldings.Columns.Add("ProxyMessage");
            DTHoldings.Columns.Add("HldStatus");
            DTHoldings.Columns.Add("SecResolutionMessage");
            DTHoldings.Columns.Add("HoldingName");
            DTHoldings.Columns.Add("HoldingGroupName");
            DTHoldings.Columns.Add("clientMarketValue");
            DTHoldings.Columns.Add("clientMarketValueCCY");
            DTHoldings.Columns.Add("Quantity");
            DTHoldings.Columns.Add("QuantityType");
            DTHoldings.Columns.Add("RMG_SecurityDescription");
            DTHoldings.Columns.Add("RMG_PositionIsProxied");
            DTHoldings.Columns.Add("RMG_PositionStatus");

            DTHoldings.Columns.Add("HldCustomBucketList");
            DTHoldings.Columns.Add("HldCustomBucket1");
            DTHoldings.Columns.Add("HldCustomBucket2");
            DTHoldings.Columns.Add("HldCustomBucket3");
            DTHoldings.Columns.Add("HldCustomBucket4");
            DTHoldings.Columns.Add("HldCustomBucket5");
            DTHoldings.Columns.Add("HldCustomBucket6");
            DTHoldings.Columns.Add("HldCustomBucket7");
            DTHoldings.Columns.Add("HldCustomBucket8");
            DTHoldings.Columns.Add("HldCustomBucket9");
            DTHoldings.Columns.Add("HldCustomBucket10");

            DTSecurities.Columns.Add("PriceDate");
            DTSecurities.Columns.Add("PricedSecurityName");
            DTSecurities.Columns.Add("SecStatus");
            DTSecurities.Columns.Add("ValidationMessage");
            DTSecurities.Columns.Add("EnrichmentMessage");
            DTSecurities.Columns.Add("WarningMessage");
            DTSecurities.Columns.Add("ErrorMessage");
            DTSecurities.Columns.Add("MappingMessage");
            DTSecurities.Columns.Add("SecurityMessages");
            DTSecurities.Columns.Add("InputModel");
            DTSecurities.Columns.Add("OutputModel");
            DTSecurities.Columns.Add("SOLRETOR_MappingRule");
            DTSecurities.Columns.Add("SOLRETOR_Map_Version");

            DTSecurities.Columns.Add("Currency");
            DTSecurities.Columns.Add("PresentValue");
            DTSecurities.Columns.Add("PresentValueLocal");
            DTSecurities.Columns.Add("InputPrice");
            DTSecurities.Columns.Add("YieldCurveFamily");
            DTSecurities.Columns.Add("LongShort");
            DTSecurities.Columns.Add("MaturityDate");
            DTSecurities.Columns.Add("SecurityType");
            DTSecurities.Columns.Add("Region");
            DTSecurities.Columns.Add("gicsSector");
            DTSecurities.Columns.Add("gicsIndustryGroup");
            DTSecurities.Columns.Add("gicsIndustry");
            DTSecurities.Columns.Add("gicsSubIndustry");

            DTSecurities.Columns.Add("SecCustomBucketList");
            DTSecurities.Columns.Add("SecCustomBucket1");
            DTSecurities.Columns.Add("SecCustomBucket2");
            DTSecurities.Columns.Add("SecCustomBucket3");
            DTSecurities.Columns.Add("SecCustomBucket4");
            DTSecurities.Columns.Add("SecCustomBucket5");
            DTSecurities.Columns.Add("SecCustomBucket6");
            DTSecurities.Columns.Add("SecCustomBucket7");
            DTSecurities.Columns.Add("SecCustomBucket8");
            DTSecurities.Columns.Add("SecCustomBucket9");
            DTSecurities.Columns.Add("SecCustomBucket10");
            DTSecurities.Columns.Add("SecCustomBucket11");
            DTSecurities.Columns.Add("SecCustomBucket12");
            DTSecurities.Columns.Add("SecCustomBucket13");
            DTSecurities.Columns.Add("SecCustomBucket14");
            DTSecurities.Columns.Add("SecCustomBucket15");
            DTSecurities.Columns.Add("SecCustomBucket16");
            DTSecurities.Columns.Add("SecCustomBucket17");
            DTSecurities.Columns.Add("SecCustomBucket18");
            DTSecurities.Columns.Add("SecCustomBucket19");
            DTSecurities.Columns.Add("SecCustomBucket20");
            DTSecurities.Columns.Add("SecCustomBucket21");
            DTSecurities.Columns.Add("SecCustomBucket22");
            DTSecurities.Columns.Add("SecCustomBucket23");
            DTSecurities.Columns.Add("SecCustomBucket24");
            DTSecurities.Columns.Add("SecCustomBucket25");
            DTSecurities.Columns.Add("SecCustomBucket26");
            DTSecurities.Columns.Add("SecCustomBucket27");
            DTSecurities.Columns.Add("SecCustomBucket28");
            DTSecurities.Columns.Add("SecCustomBucket29");
            DTSecurities.Columns.Add("SecCustomBucket30");
            #endregion

            #region Get Summary Amount
            // The root element must be PositionTranslationStatus in ns1; any other root leaves
            // summ null and the next access throws inside the try.
            XElement summ = doc.Element(ns1 + "PositionTranslationStatus");

            try
            {
                // A missing SummaryInfo/ProcessDate gives an empty DateKey instead of an
                // exception.
                if (summ.Elements(ns1 + "SummaryInfo").Elements(ns1 + "ProcessDate").Any())
                    dateKey = summ.Element(ns1 + "SummaryInfo").Element(ns1 + "ProcessDate").Value.Replace('\r', '0').Replace('\n', '\0');
                else
                    dateKey = String.Empty;
            }
            catch (Exception ex)
            {
                dateKey = String.Empty;
                // Stage message differs from the plain parser, which says "transaction Logs".
                throw new Exception("Error reading Summary Info: " + ex.Message, ex);
            }
            #endregion

            #region Get Holdings
            try
            {
                Console.WriteLine("Processing Holdings");
                // HoldingGroup elements are searched at any depth.
                IEnumerable<XElement> holdingGroupElements =
                    from hg in doc.Descendants(ns1 + "HoldingGroup")
                    select hg;

                foreach (XElement hg in holdingGroupElements)
                {
                    // The group name comes from the unqualified "Name" attribute; only "\r\n"
                    // pairs are removed.
                    holdingGroupName = hg.Attribute("Name").Value.Replace("\r\n", String.Empty);

                    // HoldingInfoList is required on every HoldingGroup; each HoldingInfo may
                    // contain several HoldingDetail elements, and each becomes its own row.
                    IEnumerable<XElement> holdingElements =
                        from h in hg.Element(ns1 + "HoldingInfoList").Elements(ns1 + "HoldingInfo").Elements(ns1 + "HoldingDetail")
                        select h;

                    foreach (XElement h in holdingElements)
                    {
                        issueMessage = string.Empty;
                        holdingName = h.Element(ns1 + "HoldingName").Value.Replace('\r', '0').Replace('\n', '\0');
                        // The status element name is lower-case "status" even in this capitalised
                        // layout, for both holdings and securities.
                        statusLevel = h.Element(ns1 + "status").Value.Replace('\r', '0').Replace('\n', '\0');
                        clientMarketValueCCY = string.Empty;
                        hldCustomBucketList = string.Empty;
                        proxyMessage = statusLevel.Contains("Proxy") ? statusLevel : string.Empty;
                        positionIsProxied = string.Empty;
                        positionStatus = string.Empty;
                        securityDesc = string.Empty;
                        pricedSecurityName = h.Element(ns1 + "PricedSecurityName").Value.Replace('\r', '0').Replace('\n', '\0');
                        amount = string.Empty;
                        amountType = string.Empty;
                        clientMarketValue = string.Empty;

                        // Reset per holding so positions this holding does not use remain unset in
                        // its row.
                        hHldCstm = new Hashtable(); //initialize

                        // When AmountInfo is present, both Amount and AmountType must be present
                        // too.
                        if (h.Elements(ns1 + "AmountInfo").Any())
                        {
                            amount = h.Element(ns1 + "AmountInfo").Element(ns1 + "Amount").Value.Replace('\r', '0').Replace('\n', '\0');
                            amountType = h.Element(ns1 + "AmountInfo").Element(ns1 + "AmountType").Value.Replace('\r', '0').Replace('\n', '\0');
                        }
                        if (h.Elements(ns1 + "ClientMarketValue").Any())
                        {
                            clientMarketValue = h.Element(ns1 + "ClientMarketValue").Value.Replace('\r', '0').Replace('\n', '\0');
                        }

                        // CustomBucketList is required on every HoldingDetail.
                        if (h.Element(ns1 + "CustomBucketList").Elements(ns1 + "CustomBucket").Any())
                        {
                            foreach (XElement hb in h.Element(ns1 + "CustomBucketList").Elements(ns1 + "CustomBucket"))
                            {
                                if (!hb.Attribute("Name").Value.Equals("SOLRETOR_HldMappingRule") && !hb.Attribute("Name").Value.Equals("clientMarketValue")) // ignore these as they are potential key value pairs and might happen that have different values at different levels
                                {
                                    if (hb.Attribute("Name").Value.Equals("clientMarketValueCCY"))
                                    {
                                        clientMarketValueCCY = hb.Value.Replace('\r', '0').Replace('\n', '\0');
                                    }
                                    else if (hb.Attribute("Name").Value.Equals("RMG_SecurityDescription"))
                                    {
                                        securityDesc = hb.Value.Replace('\r', '0').Replace('\n', '\0');
                                    }
                                    else if (hb.Attribute("Name").Value.Equals("RMG_PositionIsProxied"))
                                    {
                                        positionIsProxied = hb.Value.Replace('\r', '0').Replace('\n', '\0');
                                    }
                                    else if (hb.Attribute("Name").Value.Equals("RMG_PositionStatus"))
                                    {
                                        positionStatus = hb.Value.Replace('\r', '0').Replace('\n', '\0');
                                    }
                                    else
                                    {
                                        // New names get the next position, with the same
                                        // first-seen numbering as the plain parser.
                                        if (!(hHldCustomBucketColumns.ContainsValue(hb.Attribute("Name").Value)))
                                        {
                                            hHldCustomBucketColumns.Add(hHldCustomBucketColumns.Keys.Count + 1, hb.Attribute("Name").Value);
                                            hHldCustomBucketColumnIndex.Add(hb.Attribute("Name").Value, hHldCustomBucketColumnIndex.Keys.Count + 1);
                                        }

                                        colIndex = (int)hHldCustomBucketColumnIndex[hb.Attribute("Name").Value];
                                        hHldCstm[colIndex] = hb.Value;
                                        hldCustomBucketList += hb.Attribute("Name").Value + "~" + hb.Value + "|";

                                    }
                                }
                            }

                            if (hldCustomBucketList.Length > 0)
                                hldCustomBucketList = hldCustomBucketList.Substring(0, hldCustomBucketList.Length - 1).Replace('\r', '0').Replace('\n', '\0');
                        }

                        // Resolution messages use capitalised Code and Description children in
                        // ns1.
                        if (h.Elements(ns1 + "SecurityResolutionMessageList").Any())
                        {
                            foreach (XElement sr in h.Element(ns1 + "SecurityResolutionMessageList").Elements(ns1 + "SecurityResolutionMessage"))
                            {
                                issueMessage += sr.Element(ns1 + "Code").Value + "~" + sr.Element(ns1 + "Description").Value + "|";
                            }
                        }

                        // After trimming, '~' becomes '-' and quotes and line breaks are removed,
                        // as in the plain parser.
                        if (issueMessage.Length > 0)
                        {
                            issueMessage = issueMessage.Substring(0, issueMessage.Length - 1);
                            issueMessage = issueMessage.Replace('\r', '0').Replace('\n', '\0').Replace("\"", "").Replace("~", "-");
                        }

                        // DataRow Insert
                        DataRow drHoldings = DTHoldings.NewRow();
                        drHoldings["DateKey"] = dateKey;
                        drHoldings["PricedSecurityName"] = pricedSecurityName;
                        drHoldings["StatusLevel"] = statusLevel;
                        drHoldings["HldStatus"] = statusLevel;
                        drHoldings["IssueMessage"] = issueMessage;
                        drHoldings["ProxyMessage"] = proxyMessage;
                        drHoldings["SecResolutionMessage"] = issueMessage;
                        drHoldings["HoldingName"] = holdingName;
                        drHoldings["HoldingGroupName"] = holdingGroupName;
                        drHoldings["clientMarketValue"] = clientMarketValue;
                        drHoldings["clientMarketValueCCY"] = clientMarketValueCCY;
                        drHoldings["Quantity"] = amount;
                        drHoldings["QuantityType"] = amountType;
                        drHoldings["RMG_SecurityDescription"] = securityDesc;
                        drHoldings["RMG_PositionIsProxied"] = positionIsProxied;
                        drHoldings["RMG_PositionStatus"] = positionStatus;
                        drHoldings["HldCustomBucketList"] = hldCustomBucketList;

                        // Copy bounded by min(names registered so far, nofHldCustomBucket).
                        for (colIndex = 1; colIndex <= Math.Min(hHldCustomBucketColumns.Keys.Count, nofHldCustomBucket); colIndex++)
                            drHoldings["HldCustomBucket" + colIndex] = hHldCstm[colIndex];

                        DTHoldings.Rows.Add(drHoldings);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error processing holdings: " + ex.Message, ex);
            }
            #endregion

            #region Get Securities
            try
            {
                Console.WriteLine("Processing Securities");
                // Securities are read only at SecurityInfoList/SecurityInfo/SecurityDetail; a
                // SecurityDetail elsewhere is ignored.
                IEnumerable<XElement> securityElements =
                    from s in doc.Descendants(ns1 + "SecurityInfoList").Elements(ns1 + "SecurityInfo").Elements(ns1 + "SecurityDetail")
                    select s;

                foreach (XElement s in securityElements)
                {
                    securityMessages =
                    enrichmentMessage =
                    warningMessage =
                    errorMessage =
                    mappingMessage =
                    securityMessageType =
                    "";

                    // PricedSecurityName is required and is cleaned the same way as the holding
                    // side so the join keys match.
                    pricedSecurityName = s.Element(ns1 + "PricedSecurityName").Value.Replace('\r', '0').Replace('\n', '\0');

                    solretorMappingRule = string.Empty;
                    solretorMapVersion = string.Empty;
                    customBucket = string.Empty;
                    inputModel = string.Empty;

                    // The status element is required here as well.
                    statusLevel = s.Element(ns1 + "status").Value;
                    outputModel = string.Empty;
                    inputPrice = string.Empty;
                    inputPriceDate = string.Empty;
                    yieldCurveFamily = string.Empty;
                    longShortIndicator = string.Empty;
                    maturityDate = string.Empty;
                    securityType = string.Empty;
                    currency = string.Empty;
                    presentValue = string.Empty;
                    presentValueLocal = string.Empty;
                    region = string.Empty;
                    gicsSector = string.Empty;
                    gicsIndustryGrp = string.Empty;
                    gicsIndustry = string.Empty;
                    gicsSubIndustry = string.Empty;

                    hSecCstm = new Hashtable();

                    if (s.Elements(ns1 + "status").Any())
                    {
                        statusLevel = s.Element(ns1 + "status").Value;
                    }

                    // Model names are read directly from InputModel and OutputModel children
                    // instead of a calibratedModel chain.
                    if (s.Elements(ns1 + "InputModel").Any())
                    {
                        inputModel = s.Element(ns1 + "InputModel").Value;
                    }
                    // Without OutputModel the input model is repeated, and when both are missing
                    // both stay empty.
                    if (s.Elements(ns1 + "OutputModel").Any())
                    {
                        outputModel = s.Element(ns1 + "OutputModel").Value;
                    }
                    else
                        outputModel = inputModel;

                    // Currency and both present values can come from direct children; engine tags
                    // read later replace them when present.
                    if (s.Elements(ns1 + "Currency").Any())
                    {
                        currency = s.Element(ns1 + "Currency").Value;
                    }
                    if (s.Elements(ns1 + "PresentValue").Any())
                    {
                        presentValue = s.Element(ns1 + "PresentValue").Value;
                    }
                    if (s.Elements(ns1 + "PresentValueLocal").Any())
                    {
                        presentValueLocal = s.Element(ns1 + "PresentValueLocal").Value;
                    }
                    // Only the first Valuation element is read for price and price date.
                    if (s.Elements(ns1 + "Valuation").Any())
                    {
                        if (s.Elements(ns1 + "Valuation").Elements(ns1 + "InputPrice").Any())
                        {
                            inputPrice = s.Element(ns1 + "Valuation").Element(ns1 + "InputPrice").Value;
                        }
                        if (s.Elements(ns1 + "Valuation").Elements(ns1 + "InputPriceDate").Any())
                        {
                            inputPriceDate = s.Element(ns1 + "Valuation").Element(ns1 + "InputPriceDate").Value;
                        }
                    }

                    // Each ValidationMessage contributes its whole text, cleaned of line breaks
                    // and quotes, instead of a Code~Description pair.
                    if (s.Elements(ns1 + "ValidationMessageList").Any())
                    {
                        foreach (XElement sm in s.Element(ns1 + "ValidationMessageList").Elements(ns1 + "ValidationMessage"))
                        {
                            securityMessages += sm.Value.Replace('\r', '0').Replace('\n', '\0').Replace("\"", "") + "|";
                        }
                        if (securityMessages.Length > 0)
                        {
                            securityMessages = securityMessages.Substring(0, securityMessages.Length - 1);
                        }
                    }
                    // Enrichment messages are joined by '|' with the trailing separator removed.
                    if (s.Elements(ns1 + "EnrichmentMessageList").Any())
                    {
                        foreach (XElement em in s.Element(ns1 + "EnrichmentMessageList").Elements(ns1 + "EnrichmentMessage"))
                        {
                            enrichmentMessage = enrichmentMessage + em.Value.Replace('\r', '0').Replace('\n', '\0').Replace("\"", "") + "|";
                        }
                        if (enrichmentMessage.Length > 0)
                        {
                            enrichmentMessage = enrichmentMessage.Substring(0, enrichmentMessage.Length - 1);
                        }
                    }

                    // Warning and Error lists are read from the first RiskServerNotices element.
                    if (s.Elements(ns1 + "RiskServerNotices").Any())
                    {
                        if (s.Element(ns1 + "RiskServerNotices").Elements(ns1 + "WarningList").Any())
                        {
                            foreach (XElement rsn in s.Element(ns1 + "RiskServerNotices").Element(ns1 + "WarningList").Elements(ns1 + "Warning"))
                            {
                                warningMessage = warningMessage + rsn.Value.Replace('\r', '0').Replace('\n', '\0').Replace("\"", "") + "|";
                            }
                        }
                        if (warningMessage.Length > 0)
                        {
                            warningMessage = warningMessage.Substring(0, warningMessage.Length - 1);
                        }
                        if (s.Element(ns1 + "RiskServerNotices").Elements(ns1 + "ErrorList").Any())
                        {
                            foreach (XElement rsn in s.Element(ns1 + "RiskServerNotices").Element(ns1 + "ErrorList").Elements(ns1 + "Error"))
                            {
                                errorMessage = errorMessage + rsn.Value.Replace('\r', '0').Replace('\n', '\0').Replace("\"", "") + "|";
                            }
                        }
                        if (errorMessage.Length > 0)
                        {
                            errorMessage = errorMessage.Substring(0, errorMessage.Length - 1);
                        }
                    }

                    // Mapping messages come from MappingNotices/MessageList/Message.
                    if (s.Elements(ns1 + "MappingNotices").Any())
                    {
                        if (s.Element(ns1 + "MappingNotices").Elements(ns1 + "MessageList").Any())
                        {
                            foreach (XElement mn in s.Element(ns1 + "MappingNotices").Element(ns1 + "MessageList").Elements(ns1 + "Message"))
                            {
                                mappingMessage = mappingMessage + mn.Value.Replace('\r', '0').Replace('\n', '\0').Replace("\"", "") + "|";
                            }
                        }
                        if (mappingMessage.Length > 0)
                        {
                            mappingMessage = mappingMessage.Substring(0, mappingMessage.Length - 1);
                        }
                    }

                    // Combined message order and '~' separators are the same as in the plain
                    // parser.
                    if (errorMessage.Length > 0)
                    {
                        securityMessageType = errorMessage + "~";
                    }

                    if (warningMessage.Length > 0)
                    {
                        securityMessageType = securityMessageType + warningMessage + "~";
                    }

                    if (enrichmentMessage.Length > 0)
                    {
                        securityMessageType = securityMessageType + enrichmentMessage + "~";
                    }

                    if (securityMessages.Length > 0)
                    {
                        securityMessageType = securityMessageType + securityMessages + "~";
                    }

                    if (mappingMessage.Length > 0)
                    {
                        securityMessageType += mappingMessage;
                    }

                    // Custom buckets are split between eight dedicated columns and the numbered
                    // bucket columns, with the same names as the plain parser.
                    if (s.Elements(ns1 + "CustomBucketList").Any())
                    {
                        foreach (XElement sb in s.Element(ns1 + "CustomBucketList").Elements(ns1 + "CustomBucket"))
                        {
                            if (sb.Attribute("Name").Value.Equals("SOLRETOR_SecMappingRule"))
                            {
                                solretorMappingRule = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("Name").Value.Equals("SOLRETOR_Map_Version"))
                            {
                                solretorMapVersion = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("Name").Value.Equals("MaturityDate"))
                            {
                                maturityDate = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("Name").Value.Equals("Region"))
                            {
                                region = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("Name").Value.Equals("gicsSector"))
                            {
                                gicsSector = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("Name").Value.Equals("gicsIndustryGroup"))
                            {
                                gicsIndustryGrp = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("Name").Value.Equals("gicsIndustry"))
                            {
                                gicsIndustry = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("Name").Value.Equals("gicsSubIndustry"))
                            {
                                gicsSubIndustry = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else
                            {
                                if (!(hSecCustomBucketColumns.ContainsValue(sb.Attribute("Name").Value)))
                                {
                                    hSecCustomBucketColumns.Add(hSecCustomBucketColumns.Keys.Count + 1, sb.Attribute("Name").Value);
                                    hSecCustomBucketColumnIndex.Add(sb.Attribute("Name").Value, hSecCustomBucketColumnIndex.Keys.Count + 1);
                                }

                                colIndex = (int)hSecCustomBucketColumnIndex[sb.Attribute("Name").Value];
                                hSecCstm[colIndex] = sb.Value;

                                customBucket += sb.Attribute("Name").Value + "~" + sb.Value + "|";

                            }
                        }

                        if (customBucket.Length > 0)
                        {
                            customBucket = customBucket.Substring(0, customBucket.Length - 1).Replace('\r', '0').Replace('\n', '\0').Replace("\"", "");
                        }
                    }

                    // Engine tags come after custom buckets, so engine values for currency,
                    // present values and maturityDate replace any set earlier for this security.
                    if (s.Elements(ns1 + "EngineTagList").Any())
                    {
                        foreach (XElement et in s.Element(ns1 + "EngineTagList").Elements(ns1 + "CustomBucket"))
                        {
                            if (et.Attribute("Name").Value.Equals("positionType"))
                            {
                                positionType = et.Value;
                            }
                            else if (et.Attribute("Name").Value.Equals("currency"))
                            {
                                currency = et.Value;
                            }
                            else if (et.Attribute("Name").Value.Equals("presentValue"))
                            {
                                presentValue = et.Value;
                            }
                            else if (et.Attribute("Name").Value.Equals("presentValueLocal"))
                            {
                                presentValueLocal = et.Value;
                            }
                            else if (et.Attribute("Name").Value.Equals("yieldCurveFamily"))
                            {
                                yieldCurveFamily = et.Value;
                            }
                            else if (et.Attribute("Name").Value.Equals("longShort"))
                            {
                                longShortIndicator = et.Value;
                            }
                            else if (et.Attribute("Name").Value.Equals("maturityDate"))
                            {
                                maturityDate = et.Value;
                            }
                            else if (et.Attribute("Name").Value.Equals("securityType"))
                            {
                                securityType = et.Value;
                            }
                            else
                            {
                                // Unrecognised engine tags share the security position maps but
                                // are not added to the SecCustomBucketList text.
                                if (!(hSecCustomBucketColumns.ContainsValue(et.Attribute("Name").Value)))
                                {
                                    hSecCustomBucketColumns.Add(hSecCustomBucketColumns.Keys.Count + 1, et.Attribute("Name").Value);
                                    hSecCustomBucketColumnIndex.Add(et.Attribute("Name").Value, hSecCustomBucketColumnIndex.Keys.Count + 1);
                                }

                                colIndex = (int)hSecCustomBucketColumnIndex[et.Attribute("Name").Value];
                                hSecCstm[colIndex] = et.Value;
                            }
                        }
                    }

                    // DataRow Insert
                    DataRow drSecurities = DTSecurities.NewRow();

                    drSecurities["PriceDate"] = inputPriceDate.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["PricedSecurityName"] = pricedSecurityName.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["SecStatus"] = statusLevel.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["ValidationMessage"] = securityMessages;
                    drSecurities["EnrichmentMessage"] = enrichmentMessage;
                    drSecurities["WarningMessage"] = warningMessage;
                    drSecurities["ErrorMessage"] = errorMessage;
                    drSecurities["MappingMessage"] = mappingMessage;
                    drSecurities["SecurityMessages"] = securityMessageType;
                    drSecurities["InputModel"] = inputModel.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["OutputModel"] = outputModel.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["SOLRETOR_MappingRule"] = solretorMappingRule.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["SOLRETOR_Map_Version"] = solretorMapVersion.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["Currency"] = currency.Replace('\r', '0').Replace('\n', '\0');
                    // Present values are filled only in this layout; the plain parser leaves these
                    // columns empty.
                    drSecurities["PresentValue"] = presentValue.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["PresentValueLocal"] = presentValueLocal.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["InputPrice"] = inputPrice.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["YieldCurveFamily"] = yieldCurveFamily.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["LongShort"] = longShortIndicator.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["MaturityDate"] = maturityDate.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["SecurityType"] = securityType.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["Region"] = region.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["gicsSector"] = gicsSector.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["gicsIndustryGroup"] = gicsIndustryGrp.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["gicsIndustry"] = gicsIndustry.Replace('\r', '0').Replace('\n', '\0');
                    drSecurities["gicsSubIndustry"] = gicsSubIndustry.Replace('\r', '0').Replace('\n', '\0');

                    drSecurities["SecCustomBucketList"] = customBucket;
                    // Bounded by min(names registered, 30), with a failing assignment skipped.
                    for (colIndex = 1; colIndex <= Math.Min(hSecCustomBucketColumns.Keys.Count, nofSecCustomBucket); colIndex++)
                        try { drSecurities["SecCustomBucket" + colIndex] = hSecCstm[colIndex]; }
                        catch { }
                    DTSecurities.Rows.Add(drSecurities);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error processing securities: " + ex.Message, ex);
            }
            #endregion

            #region Merge holdings & securities
            try
            {
                Console.WriteLine("Enriching Log File");

                // Branch choice and output shapes are identical to the plain parser's merge stage.
                if (DTSecurities.Rows.Count > 0)
                {

                    EnumerableRowCollection<DataRow> dH = DTHoldings.AsEnumerable();
                    EnumerableRowCollection<DataRow> dS = DTSecurities.AsEnumerable();

                    // Inner join on cleaned PricedSecurityName; unmatched holdings are dropped,
                    // and duplicate security names multiply rows.
                    var joinresult = from h in dH
                                     join s in dS on h.Field<string>("PricedSecurityName") equals s.Field<string>("PricedSecurityName")
                                     select new
                                     {
                                         DateKey = h.Field<string>("DateKey"),
                                         Status1 = qualifier + (h.Field<string>("HldStatus") == "Error" || s.Field<string>("SecStatus") == "Error" ? "ERROR" : s.Field<string>("SecStatus").ToUpper()) + qualifier,
                                         HoldingGroupName = qualifier + h.Field<string>("HoldingGroupName") + qualifier,
                                         HoldingName = qualifier + h.Field<string>("HoldingName") + qualifier,
                                         SecurityName = qualifier + h.Field<string>("PricedSecurityName") + qualifier,
                                         ErrorWarning = qualifier + (s.Field<string>("SecurityMessages").Length > 0 ? s.Field<string>("SecurityMessages") + "~" + h.Field<string>("SecResolutionMessage") : h.Field<string>("SecResolutionMessage")) + qualifier,
                                         Status2 = qualifier + h.Field<string>("HldStatus") + qualifier,
                                         Status3 = qualifier + h.Field<string>("SecResolutionMessage") + qualifier,
                                         ClientMarketValue = h.Field<string>("clientMarketValue"),
                                         ClientMarketValueCCY = qualifier + h.Field<string>("clientMarketValueCCY") + qualifier,
                                         Quantity = h.Field<string>("Quantity"),
                                         QuantityType = qualifier + h.Field<string>("QuantityType") + qualifier,
                                         ProxyMessage = qualifier + h.Field<string>("ProxyMessage") + qualifier,
                                         SecurityDesc = qualifier + h.Field<string>("RMG_SecurityDescription") + qualifier,
                                         RMG_PositionIsProxied = qualifier + h.Field<string>("RMG_PositionIsProxied") + qualifier,
                                         RMG_PositionStatus = qualifier + h.Field<string>("RMG_PositionStatus") + qualifier,
                                         HldCstmBckLst = qualifier + h.Field<string>("HldCustomBucketList") + qualifier,

                                         HldCstmBck1 = qualifier + h.Field<string>("HldCustomBucket1") + qualifier,
                                         HldCstmBck2 = qualifier + h.Field<string>("HldCustomBucket2") + qualifier,
                                         HldCstmBck3 = qualifier + h.Field<string>("HldCustomBucket3") + qualifier,
                                         HldCstmBck4 = qualifier + h.Field<string>("HldCustomBucket4") + qualifier,
                                         HldCstmBck5 = qualifier + h.Field<string>("HldCustomBucket5") + qualifier,
                                         HldCstmBck6 = qualifier + h.Field<string>("HldCustomBucket6") + qualifier,
                                         HldCstmBck7 = qualifier + h.Field<string>("HldCustomBucket7") + qualifier,
                                         HldCstmBck8 = qualifier + h.Field<string>("HldCustomBucket8") + qualifier,
                                         HldCstmBck9 = qualifier + h.Field<string>("HldCustomBucket9") + qualifier,
                                         HldCstmBck10 = qualifier + h.Field<string>("HldCustomBucket10") + qualifier,

                                         SOLRETOR_MappingRule = qualifier + s.Field<string>("SOLRETOR_MappingRule") + qualifier,
                                         SOLRETOR_Map_Version = qualifier + s.Field<string>("SOLRETOR_Map_Version") + qualifier,
                                         Status4 = qualifier + s.Field<string>("SecStatus") + qualifier,
                                         ValidationMessage = qualifier + CsvHelper.NullToString(s.Field<string>("ValidationMessage")) + qualifier,
                                         EnrichmentMessage = qualifier + CsvHelper.NullToString(s.Field<string>("EnrichmentMessage")) + qualifier,
                                         WarningMessage = qualifier + CsvHelper.NullToString(s.Field<string>("WarningMessage")) + qualifier,
                                         ErrorMessage = qualifier + CsvHelper.NullToString(s.Field<string>("ErrorMessage")) + qualifier,
                                         MappingMessage = qualifier + CsvHelper.NullToString(s.Field<string>("MappingMessage")) + qualifier,
                                         InputModel = qualifier + CsvHelper.NullToString(s.Field<string>("InputModel")) + qualifier,
                                         OutputModel = qualifier + CsvHelper.NullToString(s.Field<string>("OutputModel")) + qualifier,
                                         Currency = qualifier + CsvHelper.NullToString(s.Field<string>("Currency")) + qualifier,
                                         PresentValue = qualifier + CsvHelper.NullToString(s.Field<string>("PresentValue")) + qualifier,
                                         PresentValueLocal = qualifier + CsvHelper.NullToString(s.Field<string>("PresentValueLocal")) + qualifier,
                                         InputPrice = CsvHelper.NullToString(s.Field<string>("InputPrice")),
                                         YieldCurveFamily = qualifier + CsvHelper.NullToString(s.Field<string>("YieldCurveFamily")) + qualifier,
                                         LongShortIndicator = qualifier + CsvHelper.NullToString(s.Field<string>("LongShort")) + qualifier,
                                         MaturityDate = CsvHelper.NullToString(s.Field<string>("MaturityDate")),
                                         SecurityType = qualifier + CsvHelper.NullToString(s.Field<string>("SecurityType")) + qualifier,
                                         Region = qualifier + CsvHelper.NullToString(s.Field<string>("Region")) + qualifier,
                                         GICSSector = qualifier + CsvHelper.NullToString(s.Field<string>("gicsSector")) + qualifier,
                                         GICSIndustryGrp = qualifier + CsvHelper.NullToString(s.Field<string>("gicsIndustryGroup")) + qualifier,
                                         GICSIndustry = qualifier + CsvHelper.NullToString(s.Field<string>("gicsIndustry")) + qualifier,
                                         GICSSUbIndustry = qualifier + CsvHelper.NullToString(s.Field<string>("gicsSubIndustry")) + qualifier,
                                         SecurityCustBucketList = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucketList")) + qualifier,

                                         SecCstmBck1 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket1")) + qualifier,
                                         SecCstmBck2 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket2")) + qualifier,
                                         SecCstmBck3 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket3")) + qualifier,
                                         SecCstmBck4 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket4")) + qualifier,
                                         SecCstmBck5 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket5")) + qualifier,
                                         SecCstmBck6 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket6")) + qualifier,
                                         SecCstmBck7 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket7")) + qualifier,
                                         SecCstmBck8 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket8")) + qualifier,
                                         SecCstmBck9 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket9")) + qualifier,
                                         SecCstmBck10 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket10")) + qualifier,
                                         SecCstmBck11 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket11")) + qualifier,
                                         SecCstmBck12 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket12")) + qualifier,
                                         SecCstmBck13 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket13")) + qualifier,
                                         SecCstmBck14 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket14")) + qualifier,
                                         SecCstmBck15 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket15")) + qualifier,
                                         SecCstmBck16 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket16")) + qualifier,
                                         SecCstmBck17 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket17")) + qualifier,
                                         SecCstmBck18 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket18")) + qualifier,
                                         SecCstmBck19 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket19")) + qualifier,
                                         SecCstmBck20 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket20")) + qualifier,
                                         SecCstmBck21 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket21")) + qualifier,
                                         SecCstmBck22 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket22")) + qualifier,
                                         SecCstmBck23 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket23")) + qualifier,
                                         SecCstmBck24 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket24")) + qualifier,
                                         SecCstmBck25 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket25")) + qualifier,
                                         SecCstmBck26 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket26")) + qualifier,
                                         SecCstmBck27 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket27")) + qualifier,
                                         SecCstmBck28 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket28")) + qualifier,
                                         SecCstmBck29 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket29")) + qualifier,
                                         SecCstmBck30 = qualifier + CsvHelper.NullToString(s.Field<string>("SecCustomBucket30")) + qualifier,
                                     };

                    // Materialised so RMMonitor can enrich it before rendering.
                    DataTable dtMerged = joinresult.CopyToDataTable();

                    if (issueMapStream == null)
                        rmMonitorTask.enrichPositionLogDataTable(dtMerged, "RML4");
                    else
                        rmMonitorTask.enrichPositionLogDataTable(dtMerged, "RML4", issueMapStream);

                    var query = from ddef in dtMerged.AsEnumerable()
                                select ddef;
                    CsvHelper.LINQResultsToString(query.AsQueryable(), ref body, ref header, String.Empty, true);

                    // Header placeholder names are replaced by the registered bucket names,
                    // holdings first and then securities.
                    CsvHelper.ReplaceHeadersLine(ref header, "HldCstmBck", hHldCustomBucketColumns, headerDelimiter);
                    CsvHelper.ReplaceHeadersLine(ref header, "SecCstmBck", hSecCustomBucketColumns, headerDelimiter);


                }
                else
                {
                    // Holdings-only output when the log has no SecurityDetail rows. Unlike the
                    // plain parser's version, this projection has no PresentValue, InputPrice,
                    // YieldCurveFamily or LongShortIndicator columns.
                    EnumerableRowCollection<DataRow> dH = DTHoldings.AsEnumerable();

                    var joinresult = from h in dH
                                     select new
                                     {
                                         // Status1 maps "Proxy to cash" to "WARN" and upper-cases
                                         // any other holding status.
                                         DateKey = h.Field<string>("DateKey"),
                                         Status1 = qualifier + (h.Field<string>("HldStatus") == "Proxy to cash" ? "WARN" : h.Field<string>("HldStatus").ToUpper()) + qualifier,
                                         HoldingGroupName = qualifier + h.Field<string>("HoldingGroupName") + qualifier,
                                         HoldingName = qualifier + h.Field<string>("HoldingName") + qualifier,
                                         SecurityName = qualifier + h.Field<string>("PricedSecurityName") + qualifier,
                                         ErrorWarning = qualifier + h.Field<string>("SecResolutionMessage") + qualifier,
                                         Status2 = qualifier + h.Field<string>("HldStatus") + qualifier,
                                         Status3 = qualifier + h.Field<string>("SecResolutionMessage") + qualifier,
                                         ClientMarketValue = h.Field<string>("clientMarketValue"),
                                         ClientMarketValueCCY = qualifier + h.Field<string>("clientMarketValueCCY") + qualifier,
                                         Quantity = h.Field<string>("Quantity"),
                                         QuantityType = qualifier + h.Field<string>("QuantityType") + qualifier,
                                         ProxyMessage = qualifier + h.Field<string>("ProxyMessage") + qualifier,
                                         SecurityDesc = qualifier + h.Field<string>("RMG_SecurityDescription") + qualifier,
                                         RMG_PositionIsProxied = qualifier + h.Field<string>("RMG_PositionIsProxied") + qualifier,
                                         RMG_PositionStatus = qualifier + h.Field<string>("RMG_PositionStatus") + qualifier,
                                         HldCstmBckLst = qualifier + h.Field<string>("HldCustomBucketList") + qualifier,

                                         HldCstmBck1 = qualifier + h.Field<string>("HldCustomBucket1") + qualifier,
                                         HldCstmBck2 = qualifier + h.Field<string>("HldCustomBucket2") + qualifier,
                                         HldCstmBck3 = qualifier + h.Field<string>("HldCustomBucket3") + qualifier,
                                         HldCstmBck4 = qualifier + h.Field<string>("HldCustomBucket4") + qualifier,
                                         HldCstmBck5 = qualifier + h.Field<string>("HldCustomBucket5") + qualifier,
                                         HldCstmBck6 = qualifier + h.Field<string>("HldCustomBucket6") + qualifier,
                                         HldCstmBck7 = qualifier + h.Field<string>("HldCustomBucket7") + qualifier,
                                         HldCstmBck8 = qualifier + h.Field<string>("HldCustomBucket8") + qualifier,
                                         HldCstmBck9 = qualifier + h.Field<string>("HldCustomBucket9") + qualifier,
                                         HldCstmBck10 = qualifier + h.Field<string>("HldCustomBucket10") + qualifier,
                                     };

                    DataTable dtMerged = joinresult.CopyToDataTable();

                    if (issueMapStream == null)
                        rmMonitorTask.enrichPositionLogDataTable(dtMerged, "RML4");
                    else
                        rmMonitorTask.enrichPositionLogDataTable(dtMerged, "RML4", issueMapStream);

                    var query = from ddef in dtMerged.AsEnumerable()
                                select ddef;
                    CsvHelper.LINQResultsToString(query.AsQueryable(), ref body, ref header, String.Empty, true);

                    // Only holding bucket names exist in this branch.
                    CsvHelper.ReplaceHeadersLine(ref header, "HldCstmBck", hHldCustomBucketColumns, headerDelimiter);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error merging holdings and securities: " + ex.Message, ex);
            }
            #endregion
        }

        /// <summary>
        /// Namespaced-layout conversion with no issue map, so enrichment gets only the "RML4" tag.
        /// </summary>
        public void ProcessPositionLogWS(string rmlSource, string csvDestination, bool append=false)
        {
            ProcessPositionLogMS(rmlSource, csvDestination, null, append);
        }

        #region Legacy methods
        /// <summary>
        /// Writes a holdings CSV and a securities CSV directly from a plain-layout log, without
        /// DataTables or a join. Both writers open before any data is read and truncate existing
        /// files.
        /// </summary>
        public void ProcessPositionLogHldSec(string rmlSource, string csvDestination)
        {
            // Output names come from replacing every ".csv" in the destination path; for example
            // "out.csv" becomes "outHoldings.csv" and "outSecurities.csv".
            string holdingsFile = csvDestination.Replace(".csv", "Holdings.csv");
            string securitiesFile = csvDestination.Replace(".csv", "Securities.csv");

            // Initializing strings
            string issueMessage = string.Empty;
            string mappingMessage = string.Empty;
            string securityMessages = string.Empty;

            string statusLevel, warningMessage, hldCustomBucketList, secCustomBucketList, inputModel,
                outputModel, securityDesc, positionIsProxied, positionStatus, positionType, currency, yieldCurveFamily,
                longShortIndicator, maturityDate, securityType, region, gicsSector, gicsIndustryGrp, gicsIndustry,
                gicsSubIndustry, dateKey, holdingName, holdingGroupName, clientMarketValueCCY, solretorMappingRule,
                solretorMapVersion, pricedSecurityName, inputPrice, inputPriceDate;

            // The whole log is loaded into memory from the path.
            XDocument doc = XDocument.Load(rmlSource);

            using (TextWriter writer = new StreamWriter(holdingsFile))
            using (TextWriter sec_writer = new StreamWriter(securitiesFile))
            {

                // The header lists ten customBucket columns; rows append however many unrecognised
                // bucket values the holding has, each as its own field.
                writer.WriteLine("DateKey" + delimeter + "PricedSecurityName" + delimeter + "StatusLevel" + delimeter +
                    "IssueMessage" + delimeter + "HoldingName" + delimeter + "HoldingGroupName" + delimeter + "clientMarketValue" +
                    delimeter + "clientMarketValueCCY" + delimeter + "Quantity" + delimeter + "QuantityType" + delimeter +
                    "RMG_SecurityDescription" + delimeter + "RMG_PositionIsProxied" + delimeter + "RMG_PositionStatus" + delimeter + "customBucket1" + delimeter + "customBucket2" + delimeter + "customBucket3" + delimeter + "customBucket4" + delimeter + "customBucket5" + delimeter + "customBucket6" + delimeter + "customBucket7" + delimeter + "customBucket8" + delimeter + "customBucket9" + delimeter + "customBucket10");

                // Header line for the securities file, which ends in a customBuckets column
                // holding name~value pairs.
                sec_writer.WriteLine("DateKey" + delimeter + "PricedSecurityName" + delimeter + "SecStatus" + delimeter + "ValidationMessage" + delimeter + "WarningMessage" + delimeter + "MappingMessage" + delimeter + "InputModel" + delimeter + "OutputModel" + delimeter + "SOLRETOR_MappingRule" + delimeter + "SOLRETOR_Map_Version" + delimeter + "Currency" + delimeter + "InputPrice" + delimeter + "YieldCurveFamily" + delimeter + "LongShort" + delimeter + "MaturityDate" + delimeter + "SecurityType" + delimeter + "Region" + delimeter + "gicsSector" + delimeter + "gicsIndustryGroup" + delimeter + "gicsIndustry" + delimeter + "gicsSubIndustry" + delimeter + "customBuckets");

                // Without a translationLogs root the date key is empty; no line break cleaning is
                // applied to it here.
                if (doc.Elements("translationLogs").Any())
                {
                    dateKey = doc.Element("translationLogs").Element("summaryInfo").Element("processDate").Value;
                }
                else
                {
                    dateKey = string.Empty;
                }

                IEnumerable<XElement> holdingGroupElements =
                    from hg in doc.Descendants("holdingGroup")
                    select hg;

                foreach (XElement hg in holdingGroupElements)
                {
                    // In this legacy path the group name is taken exactly as the attribute value.
                    holdingGroupName = hg.Attribute("name").Value;
                    IEnumerable<XElement> holdingElements =
                    from h in hg.Elements("holdingSummary")
                    select h;

                    foreach (XElement h in holdingElements)
                    {
                        issueMessage = string.Empty;
                        // holdingName is cleaned only when the row is written.
                        holdingName = h.Element("holdingName").Value;
                        statusLevel = h.Element("status").Value.Replace('\r', '0').Replace('\n', '\0');
                        clientMarketValueCCY = string.Empty;
                        hldCustomBucketList = string.Empty;
                        positionIsProxied = string.Empty;
                        positionStatus = string.Empty;
                        securityDesc = string.Empty;

                        pricedSecurityName = h.Element("pricedSecurityName").Value.Replace('\r', '0').Replace('\n', '\0');

                        // customBucketList is required on each holdingSummary.
                        if (h.Element("customBucketList").Elements("customBucket").Any())
                        {
                            foreach (XElement hb in h.Element("customBucketList").Elements("customBucket"))
                            {
                                if (!hb.Attribute("name").Value.Equals("SOLRETOR_HldMappingRule") && !hb.Attribute("name").Value.Equals("clientMarketValue")) // ignore these as they are potential key value pairs and might happen that have different values at different levels
                                {
                                    if (hb.Attribute("name").Value.Equals("clientMarketValueCCY"))
                                    {
                                        clientMarketValueCCY = hb.Value.Replace('\r', '0').Replace('\n', '\0');
                                    }
                                    else if (hb.Attribute("name").Value.Equals("RMG_SecurityDescription"))
                                    {
                                        securityDesc = hb.Value.Replace('\r', '0').Replace('\n', '\0');
                                    }
                                    else if (hb.Attribute("name").Value.Equals("RMG_PositionIsProxied"))
                                    {
                                        positionIsProxied = hb.Value.Replace('\r', '0').Replace('\n', '\0');
                                    }
                                    else if (hb.Attribute("name").Value.Equals("RMG_PositionStatus"))
                                    {
                                        positionStatus = hb.Value.Replace('\r', '0').Replace('\n', '\0');
                                    }
                                    else
                                    {
                                        // Each unrecognised bucket value becomes a qualified field
                                        // followed by the delimiter, for example values X and Y
                                        // give "X","Y", with the qualifier around each.
                                        hldCustomBucketList += qualifier + hb.Value + qualifier + delimeter;
                                    }
                                }
                            }
                            // Removes the last character, the trailing delimiter; this relies on
                            // delimeter being one character long.
                            if (hldCustomBucketList.Length > 0)
                                hldCustomBucketList = hldCustomBucketList.Substring(0, hldCustomBucketList.Length - 1).Replace('\r', '0').Replace('\n', '\0');
                        }

                        if (h.Elements("securityResolutionMessageList").Any())
                        {
                            foreach (XElement sr in h.Element("securityResolutionMessageList").Elements("securityResolutionMessage"))
                            {
                                // Here the '~' between code and description is kept, and quotes
                                // are not removed.
                                issueMessage = issueMessage + sr.Element("code").Value + "~" + sr.Element("description").Value + "|";
                            }
                        }

                        if (issueMessage.Length > 0)
                        {
                            issueMessage = issueMessage.Substring(0, issueMessage.Length - 1);
                            issueMessage = issueMessage.Replace('\r', '0').Replace('\n', '\0');
                        }

                        // clientMarketValue and amountInfo with amount and amountType are required
                        // on every holding, since they are read without a presence check.
                        writer.WriteLine(dateKey + delimeter + pricedSecurityName.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                            statusLevel.Replace('\r', '0').Replace('\n', '\0') + delimeter + qualifier + issueMessage + qualifier +
                            delimeter + qualifier + holdingName.Replace('\r', '0').Replace('\n', '\0') + qualifier + delimeter +
                            holdingGroupName + delimeter +
                            h.Element("clientMarketValue").Value.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                            clientMarketValueCCY.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                            h.Element("amountInfo").Element("amount").Value.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                            h.Element("amountInfo").Element("amountType").Value.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                            qualifier + securityDesc + qualifier + delimeter + positionIsProxied + delimeter +
                            positionStatus + delimeter + hldCustomBucketList);

                    }

                }
                // Closing here flushes the holdings file before the securities pass; the using
                // block's later disposal has nothing left to do.
                writer.Close();
                IEnumerable<XElement> securityElements =
                    from s in doc.Descendants("securitySummary")
                    select s;

                foreach (XElement s in securityElements)
                {
                    // Per-security message accumulators start empty; this legacy path collects no
                    // enrichment or error messages.
                    securityMessages = string.Empty;
                    warningMessage = string.Empty;
                    mappingMessage = string.Empty;

                    pricedSecurityName = s.Element("pricedSecurityName").Value.Replace('\r', '0').Replace('\n', '\0');
                    solretorMappingRule = string.Empty;
                    solretorMapVersion = string.Empty;
                    secCustomBucketList = string.Empty;
                    inputModel = string.Empty;

                    // status is required on every securitySummary.
                    statusLevel = s.Element("status").Value;
                    outputModel = string.Empty;
                    inputPrice = string.Empty;
                    inputPriceDate = string.Empty;
                    yieldCurveFamily = string.Empty;
                    longShortIndicator = string.Empty;
                    maturityDate = string.Empty;
                    securityType = string.Empty;
                    currency = string.Empty;
                    region = string.Empty;
                    gicsSector = string.Empty;
                    gicsIndustryGrp = string.Empty;
                    gicsIndustry = string.Empty;
                    gicsSubIndustry = string.Empty;

                    if (s.Elements("status").Any())
                    {
                        statusLevel = s.Element("status").Value;
                    }

                    // If output is missing, the input model name is repeated; the chains must be
                    // complete once input or output exists.
                    if (s.Elements("securityModelInfo").Any())
                    {


                        if (s.Element("securityModelInfo").Elements("input").Any())
                        {
                            inputModel = s.Element("securityModelInfo")
                                .Element("input")
                                .Element("modelList")
                                .Element("calibratedModel")
                                .Element("name").Value;
                        }
                        if (s.Element("securityModelInfo").Elements("output").Any())
                        {
                            outputModel = s.Element("securityModelInfo")
                                .Element("output")
                                .Element("modelList")
                                .Element("calibratedModel")
                                .Element("name").Value;
                        }
                        else
                            outputModel = inputModel;
                    }

                    if (s.Elements("valuation").Any())
                    {
                        if (s.Element("valuation").Elements("inputPrice").Any())
                        {
                            inputPrice = s.Element("valuation").Element("inputPrice").Value;
                        }

                        if (s.Element("valuation").Elements("inputPriceDate").Any())
                        {
                            inputPriceDate = s.Element("valuation").Element("inputPriceDate").Value;
                        }

                    }

                    // Validation messages are Code~Description pairs joined by '|'.
                    if (s.Elements("validationMessageList").Any())
                    {
                        foreach (XElement sm in s.Element("validationMessageList").Elements("validationMessage"))
                        {
                            securityMessages = securityMessages + sm.Element("Code").Value + "~" + sm.Element("Description").Value + "|";
                        }
                        if (securityMessages.Length > 0)
                        {
                            securityMessages = securityMessages.Substring(0, securityMessages.Length - 1);
                            securityMessages = securityMessages.Replace('\r', '0').Replace('\n', '\0');
                        }
                    }

                    if (s.Elements("riskServerNotices").Any())
                    {
                        if (s.Element("riskServerNotices").Elements("warningList").Any())
                        {

                            foreach (XElement rsn in s.Element("riskServerNotices").Element("warningList").Elements("warning"))
                            {
                                warningMessage = warningMessage + rsn.Value.Replace('\r', '0').Replace('\n', '\0').Replace("\"", "") + "|";
                            }
                        }
                        // The trailing '|' is removed from the warning list.
                        if (warningMessage.Length > 0)
                        {
                            warningMessage = warningMessage.Substring(0, warningMessage.Length - 1);
                        }
                    }

                    if (s.Elements("mappingNotices").Any())
                    {
                        if (s.Element("mappingNotices").Elements("messageList").Any())
                        {
                            foreach (XElement mn in s.Element("mappingNotices").Element("messageList").Elements("message"))
                            {
                                // Mapping message text is cleaned of line breaks but keeps any
                                // quotes.
                                mappingMessage = mappingMessage + mn.Value.Replace('\r', '0').Replace('\n', '\0') + "|";
                            }
                        }
                        if (mappingMessage.Length > 0)
                        {
                            mappingMessage = mappingMessage.Substring(0, mappingMessage.Length - 1);
                        }
                    }

                    // Engine tags are read before custom buckets in this legacy path, so a custom
                    // MaturityDate replaces an engine tag maturityDate for the same security.
                    if (s.Elements("engineTagList").Any())
                    {
                        foreach (XElement et in s.Element("engineTagList").Elements("customBucket"))
                        {
                            if (et.Attribute("name").Value.Equals("positionType"))
                            {
                                positionType = et.Value;
                            }
                            else if (et.Attribute("name").Value.Equals("currency"))
                            {
                                currency = et.Value;
                            }
                            else if (et.Attribute("name").Value.Equals("yieldCurveFamily"))
                            {
                                yieldCurveFamily = et.Value;
                            }
                            else if (et.Attribute("name").Value.Equals("longShort"))
                            {
                                longShortIndicator = et.Value;
                            }
                            else if (et.Attribute("name").Value.Equals("maturityDate"))
                            {
                                maturityDate = et.Value;
                            }
                            else if (et.Attribute("name").Value.Equals("securityType"))
                            {
                                securityType = et.Value;
                            }
                        }
                    }

                    if (s.Elements("customBucketList").Any())
                    {
                        foreach (XElement sb in s.Element("customBucketList").Elements("customBucket"))
                        {
                            if (sb.Attribute("name").Value.Equals("SOLRETOR_SecMappingRule"))
                            {
                                solretorMappingRule = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("name").Value.Equals("SOLRETOR_Map_Version"))
                            {
                                solretorMapVersion = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("name").Value.Equals("MaturityDate"))
                            {
                                maturityDate = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("name").Value.Equals("Region"))
                            {
                                region = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("name").Value.Equals("gicsSector"))
                            {
                                gicsSector = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("name").Value.Equals("gicsIndustryGroup"))
                            {
                                gicsIndustryGrp = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("name").Value.Equals("gicsIndustry"))
                            {
                                gicsIndustry = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else if (sb.Attribute("name").Value.Equals("gicsSubIndustry"))
                            {
                                gicsSubIndustry = sb.Value.Replace('\r', '0').Replace('\n', '\0');
                            }
                            else
                            {
                                // Unrecognised buckets are joined as name~value pairs with '|';
                                // this path assigns no numbered bucket positions.
                                secCustomBucketList += sb.Attribute("name").Value + "~" + sb.Value + "|";
                            }
                        }

                        // Removes the trailing '|' and cleans line breaks.
                        if (secCustomBucketList.Length > 0)
                            secCustomBucketList = secCustomBucketList.Substring(0, secCustomBucketList.Length - 1).Replace('\r', '0').Replace('\n', '\0');
                    }

                    // Each line ends with a delimiter after the qualified bucket list.
                    sec_writer.WriteLine(inputPriceDate.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                         pricedSecurityName.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                         statusLevel.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                         qualifier + securityMessages + qualifier + delimeter +
                         qualifier + warningMessage + qualifier + delimeter +
                         qualifier + mappingMessage + qualifier + delimeter + inputModel.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                         outputModel.Replace('\r', '0').Replace('\n', '\0') + delimeter + solretorMappingRule.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                         solretorMapVersion.Replace('\r', '0').Replace('\n', '\0') + delimeter + currency.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                         inputPrice.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                         yieldCurveFamily.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                         longShortIndicator.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                         maturityDate.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                         securityType.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                         region.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                         gicsSector.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                         gicsIndustryGrp.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                         gicsIndustry.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                         gicsSubIndustry.Replace('\r', '0').Replace('\n', '\0') + delimeter +
                         qualifier + secCustomBucketList + qualifier + delimeter);

                }

                // Flushes and closes the securities file before the using block disposes it.
                sec_writer.Close();
            }
        }

        /// <summary>
        /// Writes a pipe-separated securities summary and a message file listing errors and
        /// warnings one per line. Both outputs derive from the destination name by replacing
        /// ".csv".
        /// </summary>
        public void ProcessLogSecurityDetails(string rmlSource, string csvDestination)
        {
            string securitiesFile = csvDestination.Replace(".csv", "Securities.csv");
            string securitiesMessageFile = csvDestination.Replace(".csv", "SecuritiesMessage.csv");

            XDocument doc = XDocument.Load(rmlSource);

            using (TextWriter sec_writer = new StreamWriter(securitiesFile))
            using (TextWriter msg_writer = new StreamWriter(securitiesMessageFile))
            {

                // Both files use '|' as separator regardless of the delimeter field.
                sec_writer.WriteLine("processDate|status|pricedSecurityName|inputModel|outputModel|Errors|Warnings");
                msg_writer.WriteLine("processDate|pricedSecurityName|MessageType|Message");

                string inputModel,
                        outputModel,
                        statusLevel,
                        errors,
                        warnings,
                        processDate;

                // Only securitySummary elements that are direct children of a securityList are
                // read.
                IEnumerable<XElement> securityElements =
                    from s in doc.Descendants("securityList").Elements("securitySummary")
                    select s;

                foreach (XElement s in securityElements)
                {
                    inputModel = string.Empty;
                    outputModel = string.Empty;
                    errors = string.Empty;
                    warnings = string.Empty;

                    statusLevel = s.Element("status").Value;
                    // processDate is the second ':'-separated part of pricedSecurityName; for
                    // "X:Y:Z" it is "Y", and a name without ':' gives an empty date.
                    processDate = s.Element("pricedSecurityName").Value.Contains(":") ? s.Element("pricedSecurityName").Value.Split(':')[1] : string.Empty;

                    // securityModelInfo is required on every security in this path.
                    if (s.Element("securityModelInfo").Elements("input").Any())
                    {
                        // When several calibratedModel entries are listed, the last one's name is
                        // kept.
                        foreach (XElement m in s.Element("securityModelInfo").Element("input").Element("modelList").Elements("calibratedModel"))
                        {
                            inputModel = m.Element("name").Value;
                        }
                    }

                    if (s.Element("securityModelInfo").Elements("output").Any())
                    {
                        foreach (XElement m in s.Element("securityModelInfo").Element("output").Element("modelList").Elements("calibratedModel"))
                        {
                            outputModel = m.Element("name").Value;
                        }
                    }
                    else
                    {
                        // Without an output section, the input model name is repeated.
                        outputModel = inputModel;
                    }

                    if (s.Elements("mappingNotices").Any())
                    {
                        if (s.Elements("mappingNotices").Elements("errorList").Any())
                        {
                            // Every descendant of errorList at any depth yields its own entry, so
                            // an element with children contributes their combined text and then
                            // each child again.
                            foreach (XElement err in s.Element("mappingNotices").Element("errorList").Descendants())
                            {
                                // Errors are joined with a trailing ':' after each, and each is
                                // also written as an Error line in the message file.
                                errors = errors + err.Value + ":";
                                msg_writer.WriteLine(processDate + "|" + s.Element("pricedSecurityName").Value + "|Error|" + err.Value);
                            }
                        }
                    }
                    // Warnings follow the same pattern from riskServerNotices/warningList, written
                    // with type Warning.
                    if (s.Elements("riskServerNotices").Elements("warningList").Any())
                    {
                        foreach (XElement warn in s.Element("riskServerNotices").Element("warningList").Descendants())
                        {
                            warnings = warnings + warn.Value + ":";
                            msg_writer.WriteLine(processDate + "|" + s.Element("pricedSecurityName").Value + "|Warning|" + warn.Value);
                        }
                    }

                    // One summary line per security, with the accumulated errors and warnings as
                    // the last two fields.
                    sec_writer.WriteLine(processDate + "|" + statusLevel + "|" + s.Element("pricedSecurityName").Value + "|" + inputModel + "|" + outputModel + "|" + errors + "|" + warnings);
                }
                sec_writer.Close();
                msg_writer.Close();
            }
        }

        /// <summary>
        /// Writes one securities line per security element of a position file, with its model and
        /// three custom dimensions. The message file is created with only its header line.
        /// </summary>
        public void ProcessOutputSecurityDetails(string rmlSource, string csvDestination)
        {
            string securitiesFile = csvDestination.Replace(".csv", "Securities.csv");
            string securitiesMessageFile = csvDestination.Replace(".csv", "SecuritiesMessage.csv");

            XDocument doc = XDocument.Load(rmlSource);

            using (TextWriter sec_writer = new StreamWriter(securitiesFile))
            using (TextWriter msg_writer = new StreamWriter(securitiesMessageFile))
            {

                // Uses the delimeter field and no qualifier, so values containing the delimiter
                // shift columns.
                sec_writer.WriteLine("processDate" + delimeter + "pricedSecurityName" + delimeter + "outputModel" + delimeter + "custom.InvestmentType" + delimeter + "custom.AssetType" + delimeter + "custom.RMSecurityModel");
                msg_writer.WriteLine("processDate" + delimeter + "pricedSecurityName" + delimeter + "MessageType" + delimeter + "Message");

                string outputModel,
                        pricedSecurityName,
                        processDate,
                        investmentType,
                        assetType,
                        rmSecurityModel ;

                IEnumerable<XElement> securityElements =
                    from s in doc.Descendants("securityList").Elements("security")
                    select s;

                foreach (XElement s in securityElements)
                {
                    outputModel = string.Empty;
                    investmentType = string.Empty;
                    assetType = string.Empty;
                    rmSecurityModel = string.Empty;

                    // pricingDataList/pricingData/pricedSecurityName is required on every
                    // security.
                    pricedSecurityName = s.Element("pricingDataList")
                        .Element("pricingData")
                        .Element("pricedSecurityName").Value;

                    // processDate is the second ':'-separated part of the name; for "X:Y" it is
                    // "Y".
                    if (pricedSecurityName.Contains(":"))
                    {
                        processDate = pricedSecurityName.Split(':')[1];
                    }
                    else
                    {
                        processDate = "";
                    }

                    // outputModel is the element name of the first child of each calibratedModel,
                    // the last one winning. The first child node must be an element or the cast
                    // throws, and a namespaced name prints in XName's {namespace}local form.
                    if (s.Elements("calibratedModel").Any())
                    {
                        foreach (XElement m in s.Elements("calibratedModel"))
                        {
                            outputModel = ((XElement)m.FirstNode).Name.ToString();
                        }
                    }

                    // Only the three named dimensions are kept, and a later bucket with the same
                    // dimension replaces an earlier value.
                    if (s.Elements("customBucketList").Any())
                    {
                        foreach (XElement cb in s.Element("customBucketList").Elements("customBucket"))
                        {
                            if (cb.Element("customDimensionName").Value.Equals("custom.InvestmentType"))
                            {
                                investmentType = cb.Element("customBucketValue").Value;
                            }
                            else if (cb.Element("customDimensionName").Value.Equals("custom.AssetType"))
                            {
                                assetType = cb.Element("customBucketValue").Value;
                            }
                            else if (cb.Element("customDimensionName").Value.Equals("custom.RMSecurityModel"))
                            {
                                rmSecurityModel = cb.Element("customBucketValue").Value;
                            }

                        }
                    }

                    // Values are written unqualified.
                    sec_writer.WriteLine(processDate + delimeter + pricedSecurityName + delimeter + outputModel + delimeter
                                            + investmentType + delimeter + assetType + delimeter + rmSecurityModel);
                }
                sec_writer.Close();
                msg_writer.Close();
            }
        }


        /// <summary>
        /// Writes one CSV line per holding in any holdingList, with nine named custom dimensions
        /// flattened into fixed columns.
        /// </summary>
        public void RML4toCSVHoldings1(string sourceRML, string outputCSV)
        {
            XDocument doc = XDocument.Load(sourceRML);
            using (TextWriter writer = new StreamWriter(outputCSV))
            {
                // Column order in this header matches the order the bucket values are joined
                // below.
                writer.WriteLine("holdingId" + delimeter + "holdingName" + delimeter + "pricedSecurityName" + delimeter + "amount" + delimeter + "Fund" + delimeter + "StrategyGroup" + delimeter + "StrategyType" + delimeter + "PositionStrategy" + delimeter + "ReportingFundGroup" + delimeter + "SecurityCode" + delimeter + "SecurityId" + delimeter + "clientMarketValue" + delimeter + "clientMarketValueCCY");

                string customBucket,
                        Fund,
                        StrategyGroup,
                        StrategyType,
                        PositionStrategy,
                        ReportingFundGroup,
                        SecurityCode,
                        SecurityId,
                        clientMarketValue,
                        clientMarketValueCCY;

                IEnumerable<XElement> holdingElements =
                    from h in doc.Descendants("holdingList").Elements("holding")
                    select h;

                foreach (XElement h in holdingElements)
                {
                    customBucket = string.Empty;
                    Fund = string.Empty;
                    StrategyGroup = string.Empty;
                    StrategyType = string.Empty;
                    PositionStrategy = string.Empty;
                    ReportingFundGroup = string.Empty;
                    SecurityCode = string.Empty;
                    SecurityId = string.Empty;
                    clientMarketValue = string.Empty;
                    clientMarketValueCCY = string.Empty;

                    // customBucketList is required on every holding.
                    foreach (XElement hb in h.Element("customBucketList").Elements("customBucket"))
                    {
                        // Independent if statements rather than else-if, so when a dimension
                        // appears twice the last value wins.
                        if (hb.Element("customDimensionName").Value.Equals("custom.Fund"))
                        { Fund = hb.Element("customBucketValue").Value; }

                        if (hb.Element("customDimensionName").Value.Equals("custom.StrategyGroup"))
                        { StrategyGroup = hb.Element("customBucketValue").Value; }

                        if (hb.Element("customDimensionName").Value.Equals("custom.StrategyType"))
                        { StrategyType = hb.Element("customBucketValue").Value; }

                        if (hb.Element("customDimensionName").Value.Equals("custom.PositionStrategy"))
                        { PositionStrategy = hb.Element("customBucketValue").Value; }

                        if (hb.Element("customDimensionName").Value.Equals("custom.ReportingFundGroup"))
                        { ReportingFundGroup = hb.Element("customBucketValue").Value; }

                        if (hb.Element("customDimensionName").Value.Equals("custom.SecurityCode"))
                        { SecurityCode = hb.Element("customBucketValue").Value; }

                        if (hb.Element("customDimensionName").Value.Equals("custom.SecurityId"))
                        { SecurityId = hb.Element("customBucketValue").Value; }

                        if (hb.Element("customDimensionName").Value.Equals("clientMarketValue"))
                        { clientMarketValue = hb.Element("customBucketValue").Value; }

                        if (hb.Element("customDimensionName").Value.Equals("clientMarketValueCCY"))
                        { clientMarketValueCCY = hb.Element("customBucketValue").Value; }
                    }

                    // Fixed field order: dimensions missing from the holding contribute empty
                    // fields, so every line has the same column count.
                    customBucket = Fund + delimeter + StrategyGroup + delimeter + StrategyType + delimeter + PositionStrategy + delimeter + ReportingFundGroup + delimeter + SecurityCode + delimeter + SecurityId + delimeter + clientMarketValue + delimeter + clientMarketValueCCY;

                    // holdingId, holdingName, pricedSecurityName and amount are required children
                    // of each holding.
                    writer.WriteLine(h.Element("holdingId").Value + delimeter + h.Element("holdingName").Value + delimeter + h.Element("pricedSecurityName").Value + delimeter + h.Element("amount").Value + delimeter + customBucket);


                }

                writer.Close();
            }
        }

        /// <summary>
        /// Writes one CSV line per security in a position file: name, model, first price amount and
        /// currency, four custom dimensions and the list of rml field names.
        /// </summary>
        public void RML4toCSVSecurities(string sourceRML, string outputCSV)
        {
            XDocument doc = XDocument.Load(sourceRML);
            using (TextWriter writer = new StreamWriter(outputCSV))
            {
                writer.WriteLine("pricedSecurityName" + delimeter + "calibratedModel" + delimeter + "price" + delimeter + "currency" + delimeter + "SecurityDesc" + delimeter + "InvestmentType" + delimeter + "AssetType" + delimeter + "RMSecurityModel" + delimeter + "rmlFieldList");

                string pricedSecurityName,
                        model,
                        modelAmount,
                        currency,
                        SecurityDesc,
                        InvestmentType,
                        AssetType,
                        RMSecurityModel,
                        rmlFieldList;

                IEnumerable<XElement> securityElements =
                    from s in doc.Descendants("securityList").Elements("security")
                    select s;

                foreach (XElement s in securityElements)
                {
                    rmlFieldList = string.Empty;
                    modelAmount = string.Empty;
                    model = string.Empty;
                    currency = string.Empty;
                    SecurityDesc = string.Empty;
                    InvestmentType = string.Empty;
                    AssetType = string.Empty;
                    RMSecurityModel = string.Empty;

                    // pricingDataList/pricingData/pricedSecurityName is required.
                    pricedSecurityName = s.Element("pricingDataList").Element("pricingData").Element("pricedSecurityName").Value;

                    // Only the first price in priceList is read, and amount and currency are each
                    // optional.
                    if (s.Element("pricingDataList").Element("pricingData").Elements("priceList").Any())
                    {
                        XElement prices = s.Element("pricingDataList").Element("pricingData").Element("priceList");

                        if (prices.Element("price").Elements("amount").Any())
                        {
                            modelAmount = prices.Element("price").Element("amount").Value;
                        }

                        if (prices.Element("price").Elements("currency").Any())
                        {
                            currency = prices.Element("price").Element("currency").Value;
                        }
                    }
                    // calibratedModel is required and its first child must be an element; that
                    // element's name is reported as the model.
                    model = ((XElement)s.Element("calibratedModel").FirstNode).Name.ToString();
                    if (s.Elements("customBucketList").Any())
                    {
                        foreach (XElement sb in s.Element("customBucketList").Elements("customBucket"))
                        {
                            if (sb.Element("customDimensionName").Value.Equals("custom.SecurityDesc"))
                            {
                                SecurityDesc = sb.Element("customBucketValue").Value;
                            }
                            if (sb.Element("customDimensionName").Value.Equals("custom.InvestmentType"))
                            {
                                InvestmentType = sb.Element("customBucketValue").Value;
                            }
                            if (sb.Element("customDimensionName").Value.Equals("custom.AssetType"))
                            {
                                AssetType = sb.Element("customBucketValue").Value;
                            }
                            if (sb.Element("customDimensionName").Value.Equals("custom.RMSecurityModel"))
                            {
                                RMSecurityModel = sb.Element("customBucketValue").Value;
                            }

                        }
                    }

                    // SecurityDesc is reused to carry the qualified description followed by the
                    // other three dimensions, so one variable supplies four CSV fields.
                    SecurityDesc = qualifier + SecurityDesc + qualifier + delimeter + InvestmentType + delimeter + AssetType + delimeter + RMSecurityModel;
                    // rmlFieldList elements are found two or more levels below calibratedModel.
                    if (s.Element("calibratedModel").Descendants().Elements("rmlFieldList").Any())
                    {
                        foreach (XElement sb in s.Element("calibratedModel").Descendants().Elements("rmlFieldList").Elements("rmlField"))
                        {
                            // Each field name is prefixed with '|'; names a and b give "|a|b".
                            rmlFieldList = rmlFieldList + "|" + sb.Element("rmlFieldName").Value;
                        }
                    }

                    writer.WriteLine(pricedSecurityName + delimeter + model + delimeter + modelAmount + delimeter + currency + delimeter + SecurityDesc + delimeter + rmlFieldList);

                }

                writer.Close();
            }
        }

        /// <summary>
        /// Writes a pipe-separated line for every child element of every holdingList inside each
        /// holdingGroup.
        /// </summary>
        public void RML4toCSVHoldings(string sourceRML, string outputCSV)
        {
            XDocument doc = XDocument.Load(sourceRML);
            using (TextWriter writer = new StreamWriter(outputCSV))
            {
                writer.WriteLine("holdingGroupName|holdingName|amount|pricedSecurityName");

                string holdingGroupName = string.Empty;

                IEnumerable<XElement> holdingGroupElements =
                        from hg in doc.Descendants("holdingGroup")
                        select hg;

                foreach (XElement hg in holdingGroupElements)
                {
                    // Here the group name is the holdingGroupName child element, not an attribute.
                    holdingGroupName = hg.Element("holdingGroupName").Value;
                    // Descendants finds holdingList at any depth within the group, and every child
                    // element is treated as a holding.
                    IEnumerable<XElement> holdingElements =
                    from h in hg.Descendants("holdingList").Elements()
                    select h;

                    foreach (XElement h in holdingElements)
                    {
                        // holdingName, amount and pricedSecurityName are required on every child.
                        writer.WriteLine(holdingGroupName + "|" + h.Element("holdingName").Value + "|" + h.Element("amount").Value + "|" + h.Element("pricedSecurityName").Value);
                    }
                }
                writer.Close();
            }
        }

        /// <summary>
        /// Builds a position XML file from a comma-separated positions file: distinct securities go
        /// into securityList, and each distinct portfolio becomes a holdingGroup with its holdings.
        /// </summary>
        public void CSVtoRML4(string csvIn, string rmlOut)
        {
            //read rows in positions file into collection
            string[] fileIn = File.ReadAllLines(csvIn);


            XDocument doc = new XDocument();

            // A plain split on ',' ignores quoting, so a field containing a comma shifts every
            // later index. The query is lazy and re-splits every line each time rows is
            // enumerated.
            var rows = from line in fileIn
                       let data = line.Split(',')
                       select new
                       {
                           // Fields are taken by fixed index, so every line needs at least 30
                           // fields; a shorter line throws when the query runs.
                           InvestmentCategory = data[0],
                           IssuerName = data[1],
                           PortfolioName = data[7],
                           MinorIssueType = data[10],
                           LegalStatus = data[12],
                           PositionType = data[16],
                           OwnershipCode = data[28],
                           AnalystArea = data[29],
                           Cusip09 = data[20]
                       };

            // Anonymous types compare by all property values, so Distinct keeps one entry per
            // combination of CUSIP, minor issue type, position type and investment category,
            // excluding rows whose LegalStatus is "Private".
            var uniqueSecurity = (from s in rows where s.LegalStatus != "Private" select new { s.Cusip09, s.MinorIssueType, s.PositionType, s.InvestmentCategory }).Distinct();
            // One entry per portfolio name among non-private rows.
            var tHoldingGroup = (from h in rows where h.LegalStatus != "Private" select new { h.PortfolioName}).Distinct();
            //Create root element

            XElement positionInformation = new XElement("positionInformation");
            XElement securityList = new XElement("securityList");
            XElement holdingList = new XElement("holdingList");
            XElement holdingGroupList = new XElement("holdingGroupList");

            // count starts at 0 and is raised after the test, so the first distinct security, the
            // one built from the first qualifying line, is skipped.
            var count = 0;
            foreach (var i in uniqueSecurity)
            {
                if (count>0)
                {
                    // The CUSIP value serves both as the exchange-traded model id, typed "CUSIP",
                    // and as pricedSecurityName, which is how holdings reference it.
                    XElement security = new XElement("security",
                        new XElement("calibratedModel",
                            new XElement("exchangeTradedModel",
                                new XElement("id", new XAttribute("type", "CUSIP"),
                                    i.Cusip09)
                            )
                        ),
                        new XElement("pricingDataList",
                            new XElement("pricingData",
                                new XElement("pricedSecurityName", i.Cusip09)
                            )
                        ),
                        new XElement("customBucketList", 
                            new XElement("customBucket",
                                new XElement("customDimensionName", "MinorIssueType"),
                                new XElement("customBucketValue", i.MinorIssueType)
                            ),
                            new XElement("customBucket",
                                new XElement("customDimensionName", "PositionType"),
                                new XElement("customBucketValue", i.PositionType)
                            ),
                            new XElement("customBucket",
                                new XElement("customDimensionName", "InvestmentCategory"),
                                new XElement("customBucketValue", i.InvestmentCategory)
                            )
                        )
                    );

                    securityList.Add(security);
                }

                count ++;
            }

            // Reset so the first portfolio is skipped in the same way as the first security.
            count = 0;
            foreach (var g in tHoldingGroup)
            {
                if (count > 0)
                {
                    // This query does not apply the Private filter, so every row of a listed
                    // portfolio becomes a holding.
                    var holdings = from h in rows 
                                   where h.PortfolioName == g.PortfolioName
                                   select h;
                    
                    // A new holdingList per group keeps holdings of one portfolio out of the next
                    // group.
                    holdingList = new XElement("holdingList");
                    
                    foreach (var h in holdings)
                    {
                        // Inside this branch count is already above zero, so every matching row
                        // becomes a holding.
                        if (count > 0)
                        {
                            // Each holding gets amount 1 and carries OwnershipCode and AnalystArea
                            // as custom buckets.
                            XElement holding = new XElement("holding",
                                new XElement("holdingName", h.IssuerName),
                                new XElement("pricedSecurityName", h.Cusip09),
                                new XElement("amount", 1),
                                new XElement("customBucketList",
                                    new XElement("customBucket",
                                        new XElement("customDimensionName", "OwnershipCode"),
                                        new XElement("customBucketValue", h.OwnershipCode)
                                    ),
                                    new XElement("customBucket",
                                        new XElement("customDimensionName", "AnalystArea"),
                                        new XElement("customBucketValue", h.AnalystArea)
                                    )
                                )
                            );

                            holdingList.Add(holding);

                        }

                        count++;
                    }

                    // Every group gets the same single SOLRETOR_Map_Version bucket with a constant
                    // value.
                    XElement holdingGroup =
                        new XElement("holdingGroup",
                            new XElement("holdingGroupName", g.PortfolioName),
                            new XElement("customBucketList", 
                                new XElement("customBucket",
                                    new XElement("customDimensionName", "SOLRETOR_Map_Version"),
                                    new XElement("customBucketValue", "V1_0")
                                )                                
                            )
                        );

                    holdingGroup.Add(holdingList);
                    holdingGroupList.Add(holdingGroup);
                }
                count ++;
            }

            //Add security list and holding group elements to positionInformation
            positionInformation.Add(securityList);
            // Written in order securityList then holdingGroupList under positionInformation, and
            // saved over any existing file at rmlOut.
            positionInformation.Add(holdingGroupList);


            //Add positionInformation element to document
            doc.Add(positionInformation);

            //Save document
            doc.Save(rmlOut);
        }

        /// <summary>
        /// Extracts a small sample from a position file: up to three securities having a
        /// securityType element, up to three securities per listed model, and all holdings that
        /// reference them, under one fixed holding group.
        /// </summary>
        public void CSVtoRML4PositionFile(string fileIn, string fileOut)
        {

            //state positions to extract
            RMModel[] RMModels = new RMModel[1];
            // Local model table with one entry; its model name is matched against descendants of
            // calibratedModel and its count caps how many securities are taken for it.
            RMModels[0] = new RMModel("exchangeTradedModel",3);

            // Collects the priced security names of every extracted security, in extraction order,
            // and drives the holdings search below.
            ArrayList rmlCusip09Ext = new ArrayList();
            
            //read rml file
            XDocument rmlDoc = XDocument.Load(fileIn);

            //Create empty rml document
            XDocument doc = new XDocument();

            //Create root element
            XElement positionInformation = new XElement("positionInformation");

            XElement securityList = new XElement("securityList");
            XElement holdingGroupList = new XElement("holdingGroupList");
            XElement holdingList;

            // The sample group and its custom buckets are fixed literals, independent of the input
            // file.
            XElement holdingGroup =
                new XElement("holdingGroup",
                    new XElement("holdingGroupName", "Example Fund"),
                    new XElement("customBucketList",
                        new XElement("customBucket",
                            new XElement("customDimensionName", "RMG_ImportMode"),
                            new XElement("customBucketValue", "Batch")
                            ),
                        new XElement("customBucket",
                            new XElement("customDimensionName", "RMG_Owner"),
                            new XElement("customBucketValue", "risk.owner@fund.example")
                        ),
                        new XElement("customBucket",
                            new XElement("customDimensionName", "clientPortfolioID"),
                            new XElement("customBucketValue", "Example Fund")
                        ),
                        new XElement("customBucket",
                            new XElement("customDimensionName", "Permission"),
                            new XElement("customBucketValue", "Shared")
                        ),
                        new XElement("customBucket",
                            new XElement("customDimensionName", "Owner"),
                            new XElement("customBucketValue", "risk.owner@fund.example")
                        )
                    )
                );

            // Receives every holding whose pricedSecurityName matches an extracted security.
            holdingList = new XElement("holdingList");
            //set of all security in holding list

            var secList = from sec in rmlDoc.Descendants("securityList").Elements() select sec;


            // The first pass keeps scanning after three matches but adds nothing more.
            int secCount = 0;
            foreach (XElement sec in secList)
            {
                if (sec.Descendants("securityType").Count() > 0 && secCount<3)
                {
                    // The element already has a parent in the source document, so XContainer.Add
                    // stores a copy; the source stays intact for the next pass over secList.
                    securityList.Add(sec);
                    rmlCusip09Ext.Add(sec.Element("pricingDataList").Element("pricingData").Element("pricedSecurityName").Value);

                    secCount ++;
                }             
            }


            // A security already taken in the first pass can be taken again here, and then appears
            // twice in securityList and its name twice in rmlCusip09Ext.
            foreach (RMModel rmModel in RMModels)
            {
                // Count restarts for each model, so each model gets its own limit.
                secCount = 0;
                //set of all security in holding list
                foreach (XElement sec in secList)
                {
                    //get child element for control
                    if (sec.Element("calibratedModel").Descendants(rmModel.model).Count() > 0)
                    {
                        //check number of element
                        if (secCount >= rmModel.secCount)
                        {
                            // Stops scanning once this model's limit is reached.
                            break;
                        }

                        securityList.Add(sec);
                        rmlCusip09Ext.Add(sec.Element("pricingDataList").Element("pricingData").Element("pricedSecurityName").Value);

                        secCount ++;
                    }
                }
            }

            //Add holdings referring to securities extracted
            foreach (var rmlCusip09 in rmlCusip09Ext)
            {

                // Searches every holdingList in the source; each holding must have a
                // pricedSecurityName child. A name listed twice adds its holdings twice.
                var hld = from h in rmlDoc.Descendants("holdingList").Elements() where h.Element("pricedSecurityName").Value == rmlCusip09.ToString() select h;

                foreach (XElement h in hld)
                {
                    // Copied on add, as the holding still belongs to the source document.
                    holdingList.Add(h);
                }
            }

            //Add holding list referring to securities extracted
            holdingGroup.Add(holdingList);

            //Add holding group to holding group list
            holdingGroupList.Add(holdingGroup);

            //Add securities and holding group elements to positionInformation
            positionInformation.Add(securityList);
            // Output layout matches CSVtoRML4: securityList then holdingGroupList under
            // positionInformation.
            positionInformation.Add(holdingGroupList);

            //Add positionInformation element to document
            doc.Add(positionInformation);

            //Save document
            doc.Save(fileOut);

        }
        
        /// <summary>
        /// Merges every file in dir matching pattern into one position document: all securities are
        /// appended as they are, and holding groups with the same holdingGroupName are merged into
        /// the first group seen.
        /// </summary>
        public void combineRMLPositions(string dir, string pattern, string xmlDest)
        {
            string[] positions = null;
            //Create empty rml document
             XDocument doc = new XDocument();
            XDocument currentRMLPositions = new XDocument();

            //Create root element
            XElement positionInformation = new XElement("positionInformation");

            XElement securityList = new XElement("securityList");
            XElement holdingGroupList = new XElement("holdingGroupList");
            // Records holding group names already placed in the output; its values are the source
            // elements, not the copies in holdingGroupList.
            Hashtable groupHash= new Hashtable();
            string holdingGroupName = string.Empty;
                    
            try
            {
                // Files are processed in the order Directory.GetFiles returns them, which decides
                // which group becomes the merge target.
                positions = Directory.GetFiles(dir, pattern);
                foreach (string position_file in positions)
                {
                     //read rml file
                     currentRMLPositions= XDocument.Load(position_file);
                    // Securities are appended without checking for duplicates across files.
                    foreach (XElement sec in currentRMLPositions.Descendants("securityList").Elements())
                    {
                        securityList.Add(sec);
                    }

                    // Every holding group must have a holdingGroupName child.
                    foreach (XElement holdingGroup in currentRMLPositions.Descendants("holdingGroupList").Elements())
                    {
                        holdingGroupName = holdingGroup.Element("holdingGroupName").Value;

                        if (!groupHash.ContainsKey(holdingGroupName))
                        {
                            groupHash.Add(holdingGroupName, holdingGroup);
                            // The group still belongs to its source document, so Add stores a
                            // copy; that is why merging below searches holdingGroupList by name
                            // rather than using the element kept in groupHash.
                            holdingGroupList.Add(holdingGroup);
                        }
                        else
                        {

                            // Finds the copied group with the same name in the output list.
                            foreach (XElement e in holdingGroupList.Elements())
                            {
                                if (e.Element("holdingGroupName").Value == holdingGroupName)
                                {
                                    foreach (XElement hd in holdingGroup.Descendants("holdingList").Elements())
                                    {
                                        // Holdings from the later file are copied into the earlier
                                        // group's holdingList; a first group with no holdingList
                                        // would throw here.
                                        e.Element("holdingList").Add(hd);

                                    }
                                }
                            }
                        }

                    }


                }


                //Add security list and holding group elements to positionInformation
                positionInformation.Add(securityList);
                positionInformation.Add(holdingGroupList);


                //Add positionInformation element to document
                doc.Add(positionInformation);

                //Save document
                doc.Save(xmlDest);
            }
            catch (XmlException ex)
            {
                // XML parse errors report the file they came from through SourceUri.
                throw new Exception("Error combining XML positions: " + ex.Message + " from " + ex.SourceUri);

            }
            catch (Exception ex)
            {
                throw new Exception("Error combining XML positions: " + ex.Message);
            }

        }

        /// <summary>
        /// Applies override records to securities ("RML4Sec") or holdings ("RML4Hld") of a position
        /// file and saves the file in place. Each object's key is the value of its custom bucket
        /// named overridBy, and RmlOverrideHelper selects the overrides matching that key.
        /// </summary>
        public void applyRMLOverrides(string RMLType, string sourceFile, string overridBy, RMLOverride[] ro)
        {

            string xPath = "";
            string filterTagValue = "";

            RmlOverrideHelper rh = new RmlOverrideHelper();

            string tagPath = string.Empty;
            // Only these two RMLType values set an XPath; securities are the children of
            // securityList, and holdings the children of every holdingList.
            if (RMLType == "RML4Sec")
                xPath = "/positionInformation/securityList/*";
            else if (RMLType == "RML4Hld")
                xPath = "/positionInformation/holdingGroupList/holdingGroup/holdingList/*";


            // The source file is loaded once and written back over itself after all overrides.
            XDocument rmlDoc = XDocument.Load(sourceFile);
            IEnumerable<XElement> objectNodes = rmlDoc.XPathSelectElements(xPath);

            foreach (XElement obj in objectNodes)
            {
                // Reset per object, so an object without the overridBy bucket is filtered with an
                // empty key.
                filterTagValue = "";

                // customBucketList is required on every object, and this lookup sits outside the
                // per-override try, so a missing list stops the method before anything is saved.
                foreach (XElement cb in obj.Element("customBucketList").Elements("customBucket"))
                {

                    if (cb.Element("customDimensionName").Value.Equals(overridBy))
                    {
                        filterTagValue = cb.Element("customBucketValue").Value;
                    }
                    // Stops at the first bucket that sets a non-empty key.
                    if (filterTagValue != "")
                    {
                        break;
                    }

                }

                // Matching of overrides to the key is done by
                // RmlOverrideHelper.filterRMLOverrides.
                RMLOverride[] rmlOverride = rh.filterRMLOverrides(filterTagValue, ro);

                foreach (RMLOverride ro1 in rmlOverride)
                {
                    // A failing override is logged and skipped; later overrides and objects still
                    // run and the file is still saved.
                    try
                    {
                        // TagGroup picks the helper call. Field-list overrides get a path from
                        // buildTagPath, cash-flow groups use a fixed path, the CDO collateral
                        // groups differ only in the flag passed, any other non-empty TagGroup is
                        // treated as a path segment, and an empty TagGroup uses the first pair's
                        // key as the path.
                        if (ro1.TagGroup.Equals("rmlFieldList"))
                        {
                            tagPath = buildTagPath(RMLType, ro1.TagGroup, obj);

                            rh.addRmlFieldList(obj, ro1, tagPath);
                            // The log reads the first override pair, so every override is expected
                            // to carry at least one pair.
                            Console.WriteLine("Override Rml tag: Instrument Key = " + filterTagValue + ": Tag = " + ro1.overridePairs[0].tagValue);
                        }
                        else if (ro1.TagGroup.Equals("rmlFieldListCollat"))
                        {
                            // The collateral variant reuses the rmlFieldList path.
                            tagPath = buildTagPath(RMLType, "rmlFieldList", obj);

                            rh.addRmlFieldListCollat(obj, ro1, tagPath);
                            Console.WriteLine("Override Rml tag: Instrument Key = " + filterTagValue + ": Tag = " + ro1.overridePairs[0].tagValue);
                        }
                        else if (ro1.TagGroup.Equals("cashFlows"))
                        {
                            tagPath = "calibratedModel/cashFlowModel/cashFlows";
                            rh.addRmlCashflows(obj, ro1, tagPath);
                            Console.WriteLine("Override CasFlow: Instrument Key = " + filterTagValue + ": Tag = " + ro1.overridePairs[0].tagValue);
                        }
                        else if (ro1.TagGroup.Equals("cashFlowsNotional"))
                        {
                            tagPath = "calibratedModel/cashFlowModel/cashFlows";
                            rh.addRmlCashFlowsNotional(obj, ro1, tagPath);
                            Console.WriteLine("Override CasFlow: Instrument Key = " + filterTagValue + ": Tag = " + ro1.overridePairs[0].tagValue);
                        }
                        else if (ro1.TagGroup.Equals("syntheticCdoCollat"))
                        {
                            tagPath = "calibratedModel/cashFlowModel/cashFlows";
                            // The issuer variant below passes true where this one passes false.
                            rh.addRmlSynthticCdoCollat(obj, ro1, false);
                            Console.WriteLine("Override CasFlow: Instrument Key = " + filterTagValue + ": Tag = " + ro1.overridePairs[0].tagValue);
                        }
                        else if (ro1.TagGroup.Equals("syntheticCdoCollatIssuer"))
                        {
                            tagPath = "calibratedModel/cashFlowModel/cashFlows";
                            rh.addRmlSynthticCdoCollat(obj, ro1, true);
                            Console.WriteLine("Override CasFlow: Instrument Key = " + filterTagValue + ": Tag = " + ro1.overridePairs[0].tagValue);
                        } 
                        else if (ro1.TagGroup.Length > 0)
                        {
                            // Any other non-empty TagGroup becomes the final path segment,
                            // resolved under the security's model element.
                            tagPath = buildTagPath(RMLType, ro1.TagGroup, obj);

                            rh.addRmlTagGroupElement(obj, ro1, tagPath);        
                            Console.WriteLine(ro1.TagGroup + " Added: Instrument Key = " + filterTagValue + ": Date = " + ro1.overridePairs[0].tagValue);
                        }
                        else
                        {
                            // With no TagGroup, the first pair's key is the path segment and its
                            // value is the value written.
                            tagPath = buildTagPath(RMLType, ro1.overridePairs[0].tagKey, obj);
                            rh.addRmlTag(obj, ro1.overridePairs[0].tagValue, tagPath);
                            Console.WriteLine(ro1.overridePairs[0].tagKey + " Added: Instrument Key = " + filterTagValue + ": Date = " + ro1.overridePairs[0].tagValue);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The failure message also reads the first pair, so an override with no
                        // pairs throws from inside the catch.
                        Console.WriteLine("Override Failed: Instrument Key = " + filterTagValue + ": Tag = " + ro1.overridePairs[0].tagKey + ": " + ex.Message);
                    }
                }
            }



            // Saving happens once, after every object has been processed.
            rmlDoc.Save(sourceFile);
        }

        /// <summary>
        /// Builds a relative element path for an override. Holdings use the segment unchanged;
        /// securities get it under their model element, and other RMLType values yield an empty
        /// path.
        /// </summary>
        public string buildTagPath(string RMLType, string tagPathIn, XElement node)
        {
            string tagPath = string.Empty;

            if (RMLType == "RML4Hld")
            {
                tagPath = tagPathIn;
            }
            else if (RMLType == "RML4Sec")
            {
                // Considers only calibratedModel children of the node; if there are several, the
                // last one decides the path.
                var calibratedModels = node.XPathSelectElements("./calibratedModel");
                foreach (XElement t in calibratedModels)
                {
                    var firstN = (XElement)t.FirstNode;
                    // Example: a calibratedModel whose first child is genericBondModel with
                    // tagPathIn "couponRate" gives "calibratedModel/genericBondModel/couponRate".
                    // The first child node must be an element or the cast throws.
                    tagPath = "calibratedModel/" + firstN.Name + "/" + tagPathIn;
                }
            }

            return tagPath;
        }

        /// <summary>
        /// Removes every holding group whose holdingGroupName equals the given name and saves the
        /// file in place.
        /// </summary>
        public void deleteHoldingGroup(string sourceFile, string holdingGroupName)
        {
            string xPath = string.Empty;

            xPath = "/positionInformation/holdingGroupList/*";
            XDocument rmlDoc = XDocument.Load(sourceFile);
            // ToList takes a snapshot of the groups, so removing elements during the loop does not
            // disturb the enumeration.
            IEnumerable<XElement> objectNodes = rmlDoc.XPathSelectElements(xPath).ToList();

            foreach (XElement obj in objectNodes)
            {

                // Every group must have a holdingGroupName child; the comparison is exact and
                // case-sensitive.
                if (obj.Element("holdingGroupName").Value.Equals(holdingGroupName))
                {
                    obj.Remove();
                }
            }

            rmlDoc.Save(sourceFile);
        }
        /// <summary>
        /// Flattens a results document into one CSV row per text or numeric statistic, covering
        /// both position results and custom bucket results.
        /// </summary>
        public void ProcessRiskResultsStatistics(string rmlSource, string csvDestination, bool includeTotals)
        {
            XDocument doc = XDocument.Load(rmlSource);

            // All seven columns are strings; positionName and positionId stay empty when a result
            // cell has neither a position nor a customBucket.
            DataTable DTStatResults = new DataTable();
            DTStatResults.Columns.Add("valuationSpecName");
            DTStatResults.Columns.Add("baseBenchmarkPairName");
            DTStatResults.Columns.Add("statisticName");
            DTStatResults.Columns.Add("drilldownName");
            DTStatResults.Columns.Add("positionName");
            DTStatResults.Columns.Add("positionId");
            DTStatResults.Columns.Add("resultValue");

            try
            {
                // The document root must be rmlResults containing runAnalysis/statResults; a
                // missing level throws and is reported as "Error reading statResults".
                XElement statResults = doc.Element("rmlResults").Element("runAnalysis").Element("statResults");

                IEnumerable<XElement> statResultElements =
                    from s in statResults.Elements("textStatResult").Where(s => !s.Element("statisticName").Name.ToString().Contains("simulatedReturnsStatResult"))
                    select s;

                foreach (XElement txtSr in statResultElements)
                {
                    // Result cells without any descendants produce no row.
                    if (txtSr.Elements("resultCell").Descendants().Any())
                    {
                        DataRow DRStatResults = DTStatResults.NewRow();

                        DRStatResults["valuationSpecName"] = txtSr.Element("valuationSpecName").Value;
                        DRStatResults["baseBenchmarkPairName"] = txtSr.Element("baseBenchmarkPairName").Value;
                        DRStatResults["statisticName"] = txtSr.Element("statisticName").Value;

                        // When positionDetailName is present it is appended with ':'; for example
                        // statistic "S" with detail "D" becomes "S:D".
                        if (txtSr.Elements("positionDetailName").Any())
                        {
                            string statisticName = txtSr.Element("statisticName").Value;
                            string positionDetailName = txtSr.Element("positionDetailName").Value;

                            DRStatResults["statisticName"] = statisticName + ":" + positionDetailName;
                        }

                        DRStatResults["drilldownName"] = txtSr.Element("drilldownName").Value;
                        // Text results take their value from textResultValue, while numeric
                        // results read resultValue in extractStatValue.
                        DRStatResults["resultValue"] = txtSr.Element("textResultValue").Value;

                        // A position cell supplies positionName and positionId; otherwise a custom
                        // bucket supplies its dimension name and value in those columns.
                        if (txtSr.Element("resultCell").Elements("position").Any())
                        {
                            XElement position = txtSr.Element("resultCell").Element("position");
                            DRStatResults["positionName"] = position.Element("positionName").Value;
                            DRStatResults["positionId"] = position.Element("positionId").Value;

                        }
                        else if (txtSr.Element("resultCell").Elements("customBucket").Any())
                        {
                            XElement customBucket = txtSr.Element("resultCell").Element("customBucket");
                            DRStatResults["positionName"] = customBucket.Element("customDimensionName").Value;
                            DRStatResults["positionId"] = customBucket.Element("customBucketValue").Value;
                        }

                        DTStatResults.Rows.Add(DRStatResults);
                    }
                }

                // Numeric statistics come second, so their rows follow all text statistic rows in
                // the CSV.
                statResultElements =
                    from s in statResults.Elements("statResult").Where(s => !s.Element("statisticName").Name.ToString().Contains("simulatedReturnsStatResult"))
                    select s;

                foreach (XElement sr in statResultElements)
                {

                    if (sr.Elements("resultCell").Descendants().Any())
                    {
                        if (sr.Element("resultCell").Elements("position").Any())
                        {
                            // Rows are added only when the cell holds a position or a
                            // customBucket; any other non-empty cell is skipped.
                            extractStatValue(DTStatResults, sr, "position", "positionName", "positionId");
                        }
                        else if (sr.Element("resultCell").Elements("customBucket").Any())
                        {
                            extractStatValue(DTStatResults, sr, "customBucket", "customDimensionName", "customBucketValue");
                        }
                    }
                }

                // The whole table is written in one call; the flag is passed to
                // CsvHelper.DataTableToCSV as true.
                CsvHelper.DataTableToCSV(DTStatResults, csvDestination, true);
            }
            catch (Exception ex)
            {
                throw new Exception("Error reading statResults: " + ex.Message, ex);
            }

        }

        /// <summary>
        /// Produces one CSV row per simulated return value of each simulatedReturnsStatResult,
        /// pairing every value with the scenario name at the same index.
        /// </summary>
        public void ProcessRiskResultsPnL(string rmlSource, string csvDestination, bool includeTotals)
        {
            XDocument doc = XDocument.Load(rmlSource);
            DataTable DTReturnStatistics = new DataTable();

            string[] arSimulatedReturnsValues = null;
            string[] arSimulatedReturnsNames = null;

            DTReturnStatistics.Columns.Add("valuationSpecName");
            DTReturnStatistics.Columns.Add("positionId");
            DTReturnStatistics.Columns.Add("simulatedReturnsName");
            DTReturnStatistics.Columns.Add("simulatedReturnsValue");

            // These lookups run outside the try, so a missing rmlResults, runAnalysis or
            // statResults surfaces as an unwrapped exception.
            XElement statResults = doc.Element("rmlResults").Element("runAnalysis").Element("statResults");
            XElement runAnalysis = doc.Element("rmlResults").Element("runAnalysis");

            try
            {
                // A document with no simulatedReturnsStatResult under statResults writes no CSV at
                // all.
                if (statResults.Elements("simulatedReturnsStatResult").Any())
                {
                    if (runAnalysis.Elements("simulatedReturnsNamesForStatistics").Any())
                    {
                        int i = 0;

                        // Scenario names are the tab-separated text of the first
                        // simulatedReturnsNames element.
                        arSimulatedReturnsNames = runAnalysis.
                            Element("simulatedReturnsNamesForStatistics").
                            Element("simulatedReturnsNamesForStatistic").
                            Element("simulatedReturnsNames").Value.Split('\t');

                        // The array is two slots longer than the name list, and slots past the
                        // names stay null.
                        arSimulatedReturnsValues = new string[arSimulatedReturnsNames.Length + 2];

                        // Copies the names into the start of the larger array in their original
                        // order.
                        foreach (string s in arSimulatedReturnsNames)
                        {
                            arSimulatedReturnsValues[i] = s;
                            i++;
                        }
                    }

                    IEnumerable<XElement> statResultElements =
                        from s in doc.Descendants("simulatedReturnsStatResult")
                        select s;

                    // Return results are searched at any depth in the document, not only under
                    // statResults.
                    foreach (XElement sr in statResultElements)
                    {
                        // Results with empty value text are skipped.
                        if (sr.Element("simulatedReturnsValues").Value.Length > 0)
                        {
                            if (sr.Element("resultCell").Elements("position").Any())
                            {
                                extractReturnValues(DTReturnStatistics, arSimulatedReturnsValues, sr, "position", "positionName", "positionId");
                            }
                            else if (sr.Element("resultCell").Elements("customBucket").Any())
                            {
                                extractReturnValues(DTReturnStatistics, arSimulatedReturnsValues, sr, "customBucket", "customDimensionName", "customBucketValue");
                            }
                        }
                    }
                    // The CSV is written once, after all results are flattened.
                    CsvHelper.DataTableToCSV(DTReturnStatistics, csvDestination, true);
                }

            }
            catch (Exception ex)
            {
                // The message goes to standard output before the wrapped exception is thrown.
                Console.WriteLine(ex.Message);
                throw new Exception("Error reading statResults", ex);
            }


        }

        /// <summary>
        /// Splits one result's tab-separated values and adds one row per value, pairing value i
        /// with name i. Example: names "A\tB" and values "1.5\t-2.0" give rows (A, 1.5) and (B,
        /// -2.0); each row also gets valuationSpecName and the cell's id.
        /// </summary>
        private static void extractReturnValues(DataTable dtStatResults, string[] arSimulatedReturnsNames, XElement sr, string elemName, string posName, string posId)
        {
            // Value count decides the number of rows; more values than the name array has slots
            // throws.
            string[] arSimulatedReturnsValues = sr.Element("simulatedReturnsValues").Value.Split('\t');
            int i = 0;

            DataRow DRStatResults;
            XElement elem;

            foreach (string s in arSimulatedReturnsValues)
            {
                DRStatResults = dtStatResults.NewRow();

                DRStatResults["valuationSpecName"] = sr.Element("valuationSpecName").Value;
                // The cell element and its id child are looked up again for every value; elemName
                // selects position or customBucket.
                elem = sr.Element("resultCell").Element(elemName);
                DRStatResults["positionId"] = elem.Element(posId).Value;
                DRStatResults["simulatedReturnsName"] = arSimulatedReturnsNames[i];
                DRStatResults["simulatedReturnsValue"] = s;

                dtStatResults.Rows.Add(DRStatResults);
                i++;
            }

        }

        /// <summary>
        /// Adds one row for a numeric statistic; posName and posId name the children of the cell
        /// element that fill positionName and positionId.
        /// </summary>
        private static void extractStatValue(DataTable dtStatResults, XElement sr, string elemName, string posName, string posId)
        {
            DataRow DRStatResults = dtStatResults.NewRow();

            DRStatResults["valuationSpecName"] = sr.Element("valuationSpecName").Value;
            DRStatResults["baseBenchmarkPairName"] = sr.Element("baseBenchmarkPairName").Value;
            DRStatResults["statisticName"] = sr.Element("statisticName").Value;

            DRStatResults["drilldownName"] = sr.Element("drilldownName").Value;
            DRStatResults["resultValue"] = sr.Element("resultValue").Value;

            // The caller has already checked that resultCell contains an element named elemName.
            XElement elem = sr.Element("resultCell").Element(elemName);
            DRStatResults["positionName"] = elem.Element(posName).Value;
            DRStatResults["positionId"] = elem.Element(posId).Value;

            dtStatResults.Rows.Add(DRStatResults);
        }
        /// <summary>
        /// Returns a new empty list on every call.
        /// </summary>
        public List<string> ListHoldingGroups()
        {
            return new List<string>();
        }
        /// <summary>
        /// Returns a new empty list on every call.
        /// </summary>
        public List<string> ListSecurities()
        {
            return new List<string>();
        }
        /// <summary>
        /// Returns a new empty list on every call; holdingGroup is not read.
        /// </summary>
        public List<string> ListHoldings(string holdingGroup)
        {
            return new List<string>();
        }
        #endregion
    }
}
