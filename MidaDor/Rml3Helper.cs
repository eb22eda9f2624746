/*
 * Reads and rewrites position files in an XML format with LINQ to XML. Children of any "positions"
 * element are flattened into quoted CSV rows or counted, several files are merged into one, two
 * files are compared position by position, and override records are applied to a file in place.
 * Other members read portfolio details from comma-split CSV files, list stress test names, set the
 * analysis date in every .rml file of one folder, and send a process-log CSV through CsvHelper and
 * RMMonitor. Most methods stand alone: each takes file paths, loads the whole document, and writes
 * its output with a StreamWriter. The only shared instance state is ProcessingType, the path
 * fields and the model table set by every constructor, and compareRMLPositions relies on
 * findMatchingTag to write detail rows to the exception writer it passes in.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections;


namespace MidaDor
{
    /// <summary>
    /// Holds a processing type, three path properties and a fixed model table; every constructor
    /// fills the table and the risk-settings folder before any method runs.
    /// </summary>
    public class Rml3Helper
    {
        /// <summary>
        /// Backing field of RmlSource; ProcessPositionLog overwrites it with a fixed path.
        /// </summary>
        private string rmlSource;
        /// <summary>
        /// Backing field of RmlDestination, set by the two path-taking constructors.
        /// </summary>
        private string rmlDestination;
        /// <summary>
        /// Backing field of CsvDestination; ProcessPositionLog overwrites it as well.
        /// </summary>
        private string csvDestination;
        /// <summary>
        /// Folder scanned by UpdateRiskSettings, set only through initRiskSettingsPath.
        /// </summary>
        private string pathRiskSettingsExplicitDate;
         
        /// <summary>
        /// Static so that the static findMatchingTag can use it when it builds exception rows;
        /// RMLtoCSV and transformRMLtoCSVinput declare locals with the same name that hide it.
        /// </summary>
        private static string delim = ",";
        /// <summary>
        /// Quote character that findMatchingTag puts around the position name in exception rows.
        /// </summary>
        private static string qualifier = "\"";
        /// <summary>
        /// Model table with fifteen entries, built by initModels.
        /// </summary>
        private RMModel[] rmModels;
 
        /// <summary>
        /// The conversion and comparison methods take their paths as parameters instead of reading
        /// these properties.
        /// </summary>
        public string RmlSource
        {
            get { return rmlSource; }
            set { rmlSource = value; }
        }
        public string RmlDestination
        {
            get { return rmlDestination; }
            set { rmlDestination = value; }
        }
        public string CsvDestination
        {
            get { return csvDestination; }
            set { csvDestination = value; }
        }

        /// <summary>
        /// Fixed at construction and handed to each CsvHelper that the process-log methods create.
        /// </summary>
        public CSVProcessingType ProcessingType { get; private set; }

        /// <summary>
        /// Sets no paths; use this constructor for methods that take their file paths as arguments.
        /// </summary>
        public Rml3Helper(CSVProcessingType processingType)
        {
            this.ProcessingType = processingType;
            
            initModels();
            initRiskSettingsPath();
       }
       /// <summary>
       /// Stores source and destination paths, then builds the same model table and settings folder
       /// as the other constructors.
       /// </summary>
       public Rml3Helper(CSVProcessingType processingType,string pathSourceRml, string pathDestRml)
        {

            ProcessingType = processingType;
            this.RmlSource = pathSourceRml;
            this.RmlDestination = pathDestRml;
 
            initModels();
            initRiskSettingsPath();
        }
        /// <summary>
        /// Builds the object the same way as the two-path constructor; outputType is not stored.
        /// </summary>
        public Rml3Helper(CSVProcessingType processingType, string pathSourceRml, string pathDestRml, string outputType)
        {

            ProcessingType = processingType;
            this.RmlSource = pathSourceRml;
            this.RmlDestination = pathDestRml;

            initModels();
            initRiskSettingsPath();
        }

        /// <summary>
        /// Fills all fifteen slots. Each entry has a model name and the value 3, so the array has
        /// no null entries after construction.
        /// </summary>
        private void initModels()
        {
            rmModels = new RMModel[15];
            rmModels[0] = new RMModel("cashModel", 3);
            rmModels[1] = new RMModel("equityModel", 3 );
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
        /// Any constructor calls this, so UpdateRiskSettings always has a folder to scan.
        /// </summary>
        private void initRiskSettingsPath()
        {
            pathRiskSettingsExplicitDate = @"\\fileserver.example\risk$\Automated\Production\RiskSettings\ExplicitDate";
        }

        /// <summary>
        /// For each .rml file in the settings folder, follows valuationSpecList, valuationSpec,
        /// analysisDateType and analysisDate from the root, replaces the date text and saves the
        /// file in place. The date string is written as given, with no format check. If any step is
        /// missing, Element returns null and the next call throws NullReferenceException, so files
        /// handled earlier stay changed and later ones stay unchanged.
        /// </summary>
        public void UpdateRiskSettings(string analysisDate)
        {
            string[] filesRiskSettings = System.IO.Directory.GetFiles(pathRiskSettingsExplicitDate, "*.rml");
            foreach (string fileRiskSettings in filesRiskSettings)
            {
                XDocument doc = XDocument.Load(fileRiskSettings);

                // XDocument.Element only matches the root, so the root must be named
                // valuationSpecList; only the first valuationSpec child and its first analysisDate
                // are changed.
                doc.Element("valuationSpecList")
                    .Element("valuationSpec")
                    .Element("analysisDateType")
                    .Element("analysisDate")
                    .SetValue(analysisDate);

                // Overwrites the file it was loaded from; there is no separate output path.
                doc.Save(fileRiskSettings);
            }
        }

        /// <summary>
        /// Writes one pipe-delimited line per entry in each security's model list: the priced
        /// security name, its status and the calibrated model name.
        /// </summary>
        public void ProcessPositionLog()
        {
            // Overwrites the rmlSource and csvDestination fields, so after a call RmlSource and
            // CsvDestination return these fixed paths whatever was set before.
            rmlSource = @"C:\TalsaVel\ClientA\CDS\error logn Portfolio - YY - 80 CDS sprd.rml";
            csvDestination = @"C:\TalsaVel\ClientA\CDS\error logn Portfolio - YY - 80 CDS sprd.csv";

            XDocument doc = XDocument.Load(rmlSource);

            // The writer creates or truncates the destination, and the using block flushes and
            // closes it even if a missing element throws partway through.
            using (TextWriter sw = new StreamWriter(csvDestination))
            {
                sw.WriteLine("pricedSecurityName|status|model|RiskServerNoticeType|RiskServerNoticeType");

                // Takes the child elements of every securitySummary element in the document, so
                // nested or repeated summaries all contribute.
                IEnumerable<XElement> secs = from s in doc.Descendants("securitySummary").Elements()
                                             select s;
                foreach (XElement sec in secs)
                {
                    // securityModelInfo, input and modelList must all exist on each security; if
                    // any is absent, the chained Element call throws and ends the run with the
                    // rows written so far.
                    foreach (XElement model in sec.Element("securityModelInfo").Element("input").Element("modelList").Elements())
                    {
                        // Each modelList child needs calibratedModel/Name, and the security needs
                        // pricedSecurityName and status; these are read once for each model row.
                        sw.WriteLine(sec.Element("pricedSecurityName").Value+"|"+sec.Element("status").Value+ "|" + model.Element("calibratedModel").Element("Name").Value);
                    }
                }
            }

        }

        /// <summary>
        /// Flattens each child of every "positions" element into one CSV row of nine quoted fields:
        /// id, name, the element name as the position type, and six values taken from the
        /// position's custom buckets by dimension name.
        /// </summary>
        public void RMLtoCSV(string rmlSource, string csvDest)
        {
            string positionID, positionName, positionType, clientPositionID, clientPortfolioID, clientMarketValue, clientMarketValueCurrency, clientSecurityType, RSMappingRule;
            string delim = ",";
            string qualifier = "\"";
            int count = 0;

            // Loads the whole file into memory before writing anything, so a parse error leaves
            // csvDest untouched.
            XDocument positionDoc = XDocument.Load(rmlSource);

            ///create output file and define headers.
            using (TextWriter outfile = new StreamWriter(csvDest))
            {
                // The header names are written unquoted, while every data field below is wrapped
                // in the qualifier.
                outfile.WriteLine(
                "positionID"+delim
                +"positionName"+delim
                +"positionType"+delim
                + "clientPositionID" + delim
                + "clientPortfolioID" + delim
                +"clientMarketValue"+delim
                + "clientMarketValueCurrency" + delim
                + "clientSecurityType"+delim
                +"RSMappingRule");

                // Descendants finds "positions" elements at any depth, and each of their direct
                // children counts as one position, whatever its element name.
                IEnumerable<XElement> positions = from pos in positionDoc.Descendants("positions").Elements()
                                                  select pos;
                ///Parse paths of rml file to csv file
                foreach (XElement position in positions)
                {
                    // Reset for each position so that a bucket missing on one position gives an
                    // empty field instead of the previous position's value.
                    positionID = string.Empty;
                    positionName = string.Empty;
                    positionType = string.Empty;
                    clientPositionID = string.Empty;
                    clientPortfolioID = string.Empty;
                    clientMarketValue = string.Empty;
                    clientMarketValueCurrency = string.Empty;
                    clientSecurityType = string.Empty;
                    RSMappingRule = string.Empty;

                    // The Any guard turns a missing positionId into an empty field instead of an
                    // exception.
                    if (position.Elements("positionId").Any())
                    {
                        positionID = position.Element("positionId").Value;
                    }
                    if (position.Elements("positionName").Any())
                    {
                        positionName = position.Element("positionName").Value;
                    }
                    // The position type is the element's own name: a child element named
                    // genericBond, for example, gives "genericBond" in the third column.
                    positionType = position.Name.ToString();

                    // Unlike positionId, customBucketList is not guarded: a position without it
                    // makes Element return null and the loop throws. Each customBucket must also
                    // contain customDimensionName.
                    foreach (XElement customBucket in position.Element("customBucketList").Elements("customBucket"))
                    {
                        // Dimension names are matched exactly and case-sensitively. If the same
                        // dimension appears twice, the later bucket's value overwrites the earlier
                        // one.
                        if (customBucket.Element("customDimensionName").Value.Equals("clientPositionID"))
                        {
                            clientPositionID = customBucket.Element("customBucketValue").Value;
                        }
                        if (customBucket.Element("customDimensionName").Value.Equals("clientPortfolioID"))
                        {
                            clientPortfolioID = customBucket.Element("customBucketValue").Value;
                        }
                        if (customBucket.Element("customDimensionName").Value.Equals("clientMarketValue"))
                        {
                            clientMarketValue = customBucket.Element("customBucketValue").Value;
                        }
                        if (customBucket.Element("customDimensionName").Value.Equals("clientMarketValueCurrency"))
                        {
                            clientMarketValueCurrency = customBucket.Element("customBucketValue").Value;
                        }
                        if (customBucket.Element("customDimensionName").Value.Equals("clientSecurityType"))
                        {
                            clientSecurityType = customBucket.Element("customBucketValue").Value;
                        }
                        // The mapping rule is found under the dimension name "Mapping Rule", with
                        // a space, but is written to the RSMappingRule column.
                        if (customBucket.Element("customDimensionName").Value.Equals("Mapping Rule"))
                        {
                            RSMappingRule = customBucket.Element("customBucketValue").Value;
                        }
                    }

                    count++;

                   ///output processed pos paths to csv.
                    outfile.WriteLine(
                             qualifier + positionID + qualifier + delim
                            + qualifier + positionName + qualifier + delim
                            + qualifier + positionType + qualifier + delim
                            + qualifier + clientPositionID + qualifier + delim
                            + qualifier + clientPortfolioID + qualifier + delim
                            + qualifier + clientMarketValue + qualifier + delim
                            + qualifier + clientMarketValueCurrency + qualifier + delim
                            + qualifier + clientSecurityType + qualifier + delim 
                            + qualifier + RSMappingRule + qualifier);
                }

            }

        } ///End:RMLtoCSV()

        /// <summary>
        /// Same flattening as RMLtoCSV with two more bucket-derived columns, Fund and Strategy,
        /// placed before RSMappingRule, which gives eleven fields per row.
        /// </summary>
        public void transformRMLtoCSVinput(string rmlSource, string csvDest)
        {
            string positionID, positionName, positionType, clientPositionID, clientPortfolioID, clientMarketValue, clientMarketValueCurrency, clientSecurityType, fund, strategy, RSMappingRule;
            string delim = ",";
            string qualifier = "\"";
            int count = 0;
           
            // The whole file is loaded first, so a malformed file throws before the output file is
            // created.
            XDocument positionDoc = XDocument.Load(rmlSource);

            using (TextWriter outfile = new StreamWriter(csvDest))
            {
                outfile.WriteLine(
                "positionID" + delim
                + "positionName" + delim
                + "positionType" + delim
                + "clientPositionID" + delim
                + "clientPortfolioID" + delim
                + "clientMarketValue" + delim
                + "clientMarketValueCurrency" + delim
                + "clientSecurityType" + delim
                + "Fund" + delim
                + "Strategy" + delim
                + "RSMappingRule");

                // Uses the same position selection as RMLtoCSV and RML3PositionCount, so row
                // counts agree with RML3PositionCount for the same file.
                IEnumerable<XElement> positions = from pos in positionDoc.Descendants("positions").Elements()
                                                  select pos;
                foreach (XElement position in positions)
                {
                    // Every field starts empty for each position, so absent buckets produce empty
                    // quoted fields such as "" in the row.
                    positionID = string.Empty;
                    positionName = string.Empty;
                    positionType = string.Empty;
                    clientPositionID = string.Empty;
                    clientPortfolioID = string.Empty;
                    clientMarketValue = string.Empty;
                    clientMarketValueCurrency = string.Empty;
                    clientSecurityType = string.Empty;
                    fund = string.Empty;
                    strategy = string.Empty;
                    RSMappingRule = string.Empty;

                    if (position.Elements("positionId").Any())
                    {
                        positionID = position.Element("positionId").Value;
                    }
                    if (position.Elements("positionName").Any())
                    {
                        positionName = position.Element("positionName").Value;
                    }
                    positionType = position.Name.ToString();

                    // customBucketList must exist on every position; a position without it throws
                    // NullReferenceException and stops the conversion.
                    foreach (XElement customBucket in position.Element("customBucketList").Elements("customBucket"))
                    {
                        if (customBucket.Element("customDimensionName").Value.Equals("clientPositionID"))
                        {
                            clientPositionID = customBucket.Element("customBucketValue").Value;
                        }
                        if (customBucket.Element("customDimensionName").Value.Equals("clientPortfolioID"))
                        {
                            clientPortfolioID = customBucket.Element("customBucketValue").Value;
                        }
                        if (customBucket.Element("customDimensionName").Value.Equals("clientMarketValue"))
                        {
                            clientMarketValue = customBucket.Element("customBucketValue").Value;
                        }
                        if (customBucket.Element("customDimensionName").Value.Equals("clientMarketValueCurrency"))
                        {
                            clientMarketValueCurrency = customBucket.Element("customBucketValue").Value;
                        }
                        if (customBucket.Element("customDimensionName").Value.Equals("clientSecurityType"))
                        {
                            clientSecurityType = customBucket.Element("customBucketValue").Value;
                        }
                        // Fund and Strategy are matched by these exact dimension names; a bucket
                        // named "fund" in lower case would not fill the column.
                        if (customBucket.Element("customDimensionName").Value.Equals("Fund"))
                        {
                            fund = customBucket.Element("customBucketValue").Value;
                        }
                        if (customBucket.Element("customDimensionName").Value.Equals("Strategy"))
                        {
                            strategy = customBucket.Element("customBucketValue").Value;
                        }
                        if (customBucket.Element("customDimensionName").Value.Equals("Mapping Rule"))
                        {
                            RSMappingRule = customBucket.Element("customBucketValue").Value;
                        }
                    }

                    count++;

                    ///output processed pos paths to csv.
                    outfile.WriteLine(
                                qualifier + positionID + qualifier + delim
                                + qualifier + positionName + qualifier + delim
                                + qualifier + positionType + qualifier + delim
                                + qualifier + clientPositionID + qualifier + delim
                                + qualifier + clientPortfolioID + qualifier + delim
                                + qualifier + clientMarketValue + qualifier + delim
                                + qualifier + clientMarketValueCurrency + qualifier + delim
                                + qualifier + clientSecurityType + qualifier + delim
                                + qualifier + fund + qualifier + delim
                                + qualifier + strategy + qualifier + delim
                                + qualifier + RSMappingRule + qualifier);
                            
                };

            }

        } ///End: transformRMLtoCSVinput()

        /// <summary>
        /// Counts direct children of every "positions" element. For example, two such elements with
        /// 3 and 2 children return 5; a file without any returns 0.
        /// </summary>
        public int RML3PositionCount(string rmlSource)
        {
            int count = 0;
            XDocument positionDoc = XDocument.Load(rmlSource);
            IEnumerable<XElement> positions = from pos in positionDoc.Descendants("positions").Elements()
                                              select pos;
            foreach (XElement position in positions)
            {
                count++;
            }

            return count;
        }

        /// <summary>
        /// Runs the process-log pipeline in a fixed order: clean up the log, parse it into a
        /// DataTable, enrich the rows, then write the table to csvDestination. Each step needs the
        /// output of the one before it, and a progress line is printed after each.
        /// </summary>
        public void processPositionLogCSV(string csvSource, string csvDestination, Stream issueMapStream = null)
        {
            // The helper gets this object's ProcessingType, which is how the constructor argument
            // affects parsing and writing.
            CsvHelper ch = new CsvHelper(ProcessingType);

            DataTable pslDataTable = new DataTable();
            RMMonitor rmm = new RMMonitor();

            // csvSource is passed by ref, so cleanup may replace the path, and CSVtoDataTable
            // reads whatever path cleanup leaves behind.
            ch.cleanupProcessLog(ref csvSource);

            Console.WriteLine("Completed cleanupProcessLog");

            string outputMsg = null;

            // The table created above is replaced by the parsed one; any parse message comes back
            // through outputMsg.
            pslDataTable = ch.CSVtoDataTable(csvSource, out outputMsg);

            // The message is printed only when it is non-empty.
            if (!String.IsNullOrEmpty(outputMsg))
                Console.WriteLine(outputMsg);

            Console.WriteLine("Completed CSVtoDataTable");

            // A null stream selects the two-argument overload; otherwise the caller's issue map
            // stream is passed on. Both calls use the tag "RM3".
            if (issueMapStream == null)
                rmm.enrichPositionLogDataTable(pslDataTable, "RM3");
            else
                rmm.enrichPositionLogDataTable(pslDataTable, "RM3", issueMapStream);

            Console.WriteLine("Completed enrichPositionLogDataTable");

            ch.DataTableToCSV(pslDataTable, csvDestination);

            Console.WriteLine("Completed DataTableToCSV");

        }

        /// <summary>
        /// Runs the same cleanup, parse and enrich steps as processPositionLogCSV but returns the
        /// enriched table instead of writing a CSV, and gives the parse message to the caller
        /// instead of printing it.
        /// </summary>
        public DataTable processPositionLogToDataTable(string csvSource, out string outputMsg, Stream issueMapStream = null)
        {
            CsvHelper ch = new CsvHelper(ProcessingType);

            DataTable pslDataTable = new DataTable();
            RMMonitor rmm = new RMMonitor();

            // As in processPositionLogCSV, cleanup may change csvSource before it is parsed.
            ch.cleanupProcessLog(ref csvSource);

            Console.WriteLine("Completed cleanupProcessLog");

            pslDataTable = ch.CSVtoDataTable(csvSource, out outputMsg);

            Console.WriteLine("Completed CSVtoDataTable");

            // Enrichment changes the table that is then returned, so the caller gets the enriched
            // rows.
            if (issueMapStream == null)
                rmm.enrichPositionLogDataTable(pslDataTable, "RM3");
            else
                rmm.enrichPositionLogDataTable(pslDataTable, "RM3", issueMapStream);

            return pslDataTable;
        }


        /// <summary>
        /// Loads sourceFile and, for each position, finds its key in the custom bucket whose
        /// dimension name equals overridBy. It then applies every override record that the helper
        /// matches to that key and saves the file in place. A failing override is logged and
        /// skipped, so the remaining overrides and positions still run.
        /// </summary>
        public void applyRMLOverrides(string sourceFile, string overridBy, RMLOverride[] ro)
        {
            string instrumentKey;
            RmlOverrideHelper rmlOvrdH = new RmlOverrideHelper();
            string elementXpath = string.Empty;
            // Absolute XPath: only children of a root element named "positions" are selected,
            // unlike the Descendants queries elsewhere, which match at any depth.
            elementXpath = "/positions/*";

            string overrideXpath = string.Empty;

            XDocument doc = XDocument.Load(sourceFile);

            //Run the above XPath query
            IEnumerable<XElement> bookvalues = doc.XPathSelectElements(elementXpath);

            //Run through each node that the above query selected
            foreach (XElement bookvalue in bookvalues)
            {
                // Reset for each position so that a key found on one position is not reused for
                // the next one that has no matching bucket.
                instrumentKey = "";
                // This scan is outside the try block, so a position without customBucketList ends
                // the whole method before doc.Save and the file stays as it was.
                foreach (XElement customBucket in bookvalue.Element("customBucketList").Elements("customBucket"))
                {
                    if (customBucket.Element("customDimensionName").Value.Equals(overridBy))
                    {
                        instrumentKey = customBucket.Element("customBucketValue").Value;
                    }

                    // Stops at the first bucket that yields a non-empty key. A matching bucket
                    // with an empty value does not stop the scan.
                    if (instrumentKey != "")
                    {
                        break;
                    }
                }

                // If no bucket matched, the empty key is still passed to the filter, and whatever
                // records it returns for "" are applied.
                RMLOverride[] aroRecords = rmlOvrdH.filterRMLOverrides(instrumentKey, ro);
                foreach (RMLOverride roRec in aroRecords)
                {

                    try
                    {
                        // TagGroup picks the helper method and is compared exactly and
                        // case-sensitively; a null TagGroup throws here and is caught below as a
                        // failed override.
                        if (roRec.TagGroup.Equals("rmlFieldList"))
                        {
                            rmlOvrdH.addRmlFieldList(bookvalue, roRec, roRec.TagGroup);
                            Console.WriteLine("Override Rml tag: Instrument Key = " + instrumentKey + ": Tag = " + roRec.overridePairs[0].tagValue);
                        }
                        else if (roRec.TagGroup.Equals("rmlFieldListCollat"))
                        {
                            rmlOvrdH.addRmlFieldListCollat(bookvalue, roRec, roRec.TagGroup);
                            Console.WriteLine("Override Rml tag: Instrument Key = " + instrumentKey + ": Tag = " + roRec.overridePairs[0].tagValue);
                        }
                        else if (roRec.TagGroup.Equals("cashFlows"))
                        {
                            rmlOvrdH.addRmlCashflows(bookvalue, roRec, roRec.TagGroup);
                            Console.WriteLine("Override CashFlow: Instrument Key = " + instrumentKey + ": Tag = " + roRec.overridePairs[0].tagValue);
                        }
                        else if (roRec.TagGroup.Equals("cashFlowsNotional"))
                        {
                            // For notional cash-flow overrides, the literal "cashFlows" is passed
                            // as the target instead of the record's TagGroup.
                            overrideXpath = "cashFlows";
                            rmlOvrdH.addRmlCashFlowsNotional(bookvalue, roRec, overrideXpath);
                            Console.WriteLine("Override CashFlowNotional: Instrument Key = " + instrumentKey + ": Tag = " + roRec.overridePairs[0].tagValue);
                        }
                        else if (roRec.TagGroup.Length > 0)
                        {
                            rmlOvrdH.addRmlTagGroupElement(bookvalue, roRec, roRec.TagGroup);
                            Console.WriteLine(roRec.TagGroup + " Added: Instrument Key = " + instrumentKey + ": Date = " + roRec.overridePairs[0].tagValue);
                        }
                        else
                        {
                            // An empty TagGroup means a single tag: the first override pair
                            // supplies the value and the tag name.
                            rmlOvrdH.addRmlTag(bookvalue, roRec.overridePairs[0].tagValue, roRec.overridePairs[0].tagKey);
                            Console.WriteLine(roRec.overridePairs[0].tagKey + " Added: Instrument Key = " + instrumentKey + ": Date = " + roRec.overridePairs[0].tagValue);
                        }
                    }
                    catch (Exception e)
                    {
                        // Logs the instrument key, tag name and message, then carries on with the
                        // next record.
                        Console.WriteLine("Override Failed: Instrument Key = " + instrumentKey + ": Tag = " + roRec.overridePairs[0].tagKey + ": " + e.Message);
                    }
                }
            }
            // Saves even when some overrides failed, so the file holds every override that
            // succeeded.
            doc.Save(sourceFile);
        }

        /// <summary>
        /// Skips the first line as a header, then requires exactly six comma-separated fields per
        /// line, mapped in order to name, blend, currency, benchmark name, benchmark ID and NAV.
        /// </summary>
        public PortfolioInfo[] getPortfolioInfoFromCSV(string path)
        {
            string strLine;
            int ciFieldCnt = 6;
            ArrayList arlP = new ArrayList();
            using (TextReader readFile = new StreamReader(path))
            {
                // The header is read and discarded without being checked. For an empty file this
                // returns null, the loop does not run, and an empty array is returned.
                readFile.ReadLine();

                while ((strLine = readFile.ReadLine()) != null)
                {

                    // A plain split with no quote handling: a value that contains a comma adds a
                    // field, and the line then fails the six-field check.
                    string[] fields = strLine.Split(',');

                    int field_length = fields.Length;

                    // Any other count, including a blank line (one field), prints a warning and
                    // throws, and the rows read so far are not returned.
                    if (field_length == ciFieldCnt)
                    {
                        PortfolioInfo portInfo = new PortfolioInfo();

                        portInfo.portfolioName = fields[0].ToString();
                        portInfo.blendName = fields[1].ToString();
                        portInfo.currency = fields[2].ToString();
                        portInfo.benchmarkName = fields[3].ToString();
                        portInfo.benchmarkID = fields[4].ToString();
                        portInfo.NAV = fields[5].ToString();

                        arlP.Add(portInfo);
                    } //if
                    else
                    {
                        Console.WriteLine("Warning: getPortfolioInfoFromCSV - wrong number of fields if Override record: " + strLine);
                        throw new Exception("Warning: getPortfolioInfoFromCSV - wrong number of fields if Override record: " + strLine);
                    }
                }
            }
            // The ArrayList holds only PortfolioInfo objects, so the typed ToArray cast succeeds.
            return (PortfolioInfo[])arlP.ToArray(typeof(PortfolioInfo));
        }

        /// <summary>
        /// Reads a five-field variant: date, an unused second field, portfolio name, currency and
        /// NAV. The blend and benchmark fields are left unset.
        /// </summary>
        public PortfolioInfo[] getPortfolioInfoMELREVANFromCSV(string path)
        {
            string strLine;
            int ciFieldCnt = 5;
            ArrayList arlP = new ArrayList();
            using (TextReader readFile = new StreamReader(path))
            {
                readFile.ReadLine();

                while ((strLine = readFile.ReadLine()) != null)
                {

                    string[] fields = strLine.Split(',');

                    int field_length = fields.Length;

                    // Exactly five fields are needed; otherwise a warning is printed and an
                    // exception thrown, using the same message text as the six-field reader.
                    if (field_length == ciFieldCnt)
                    {
                        PortfolioInfo portInfo = new PortfolioInfo();

                        // DateTime.Parse uses the current culture, and the result is written as an
                        // eight-digit year-month-day string. Text it cannot parse throws
                        // FormatException and ends the read.
                        portInfo.AsOfDate = DateTime.Parse(fields[0]).ToString("yyyyMMdd");
                        portInfo.portfolioName = fields[2];
                        portInfo.currency = fields[3];
                        portInfo.NAV = fields[4];

                        arlP.Add(portInfo);
                    } //if
                    else
                    {
                        Console.WriteLine("Warning: getPortfolioInfoFromCSV - wrong number of fields if Override record: " + strLine);
                        throw new Exception("Warning: getPortfolioInfoFromCSV - wrong number of fields if Override record: " + strLine);
                    }
                }
            }
            return (PortfolioInfo[])arlP.ToArray(typeof(PortfolioInfo));
        }

        /// <summary>
        /// Runs GetStressTestNamesFile on each *.XML file in dirIn with the same output file, so
        /// the results of all files end up in one list.
        /// </summary>
        public void GetStressTestNamesDir(string dirIn, string fileOut)
        {
            string[] asFileList = null;
            asFileList = System.IO.Directory.GetFiles(dirIn, "*.XML");

            foreach (string file in asFileList)
            {
                GetStressTestNamesFile(file, fileOut);
            }
        }

        /// <summary>
        /// Appends pipe-delimited lines to fileOut: one per child of each stressTests element, then
        /// one more per entry in its stressList, with the time series name added.
        /// </summary>
        public void GetStressTestNamesFile(string fileIn, string fileOut)
        {
            XDocument doc = XDocument.Load(fileIn);

            // Opened in append mode, so output builds up across files in a directory run and
            // across separate runs until the file is deleted.
            using (TextWriter sw = new StreamWriter(fileOut, true))
            {
                string delim2 = "|";

                IEnumerable<XElement> tests = from stress in doc.Descendants("stressTests").Elements()
                                              select stress;
                foreach (XElement test in tests)
                {
                    // Each test element must have stressTestName; if it is missing, Value is read
                    // on null and the method throws with this file only partly listed.
                    sw.WriteLine(fileIn + delim2 + test.Name + delim2 + test.Element("stressTestName").Value);
                    // The stress list is optional, and a test without one gives only its summary
                    // line.
                    if (test.Elements("stressList").Any())
                    {
                        foreach (XElement stress in test.Element("stressList").Elements())
                        {
                            // Every stress entry must have timeSeriesName; the test's name is
                            // repeated on each line so that lines can be grouped by test.
                            sw.WriteLine(fileIn + delim2 + test.Name + delim2 + test.Element("stressTestName").Value + delim2
                                + stress.Name + delim2
                                + stress.Element("timeSeriesName").Value);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Compares two position files keyed by element name and positionId. It writes positions
        /// found in only one file, then a match summary for each pair, and writes per-element
        /// mismatches to a second file at a fixed path.
        /// </summary>
        public void compareRMLPositionsTake1(string file1, string file2, string fileDiff)
        {
            string fileExcpt = @"D:\TalsaVel\Clients\ClientB\RSTranslator2.0\user.20130304.exception.csv";
            XDocument x1Doc = XDocument.Load(file1);
            XDocument x2Doc = XDocument.Load(file2);

            using (TextWriter sw = new StreamWriter(fileDiff))
            using (TextWriter swExcpt = new StreamWriter(fileExcpt))
            {

                string c = ",";
                string q = "\"";
                sw.WriteLine("DiffDescription" + c + "File1.PositionId" + c + q + "File1.PositionName" + q + c + "File1.PositionType" + c
                    + "File2.PositionId" + c + q + "File2.PositionName" + q + c + "File2.PositionType" + c + "Comment");
                swExcpt.WriteLine("File1.PositionId" + c + q + "File1.PositionName" + q + c + "File1.PositionType" + c + "Tag" + c + "TagValue1" + c + "TagValue2");

                var diffin1 = from pos1elms in x1Doc.Descendants("positions").Elements()
                              select pos1elms;
                // A position of file1 is reported when no file2 position has the same element name
                // and positionId. The inner query re-scans file2 for each position, so the cost
                // grows with the product of the two counts.
                IEnumerable<XElement>
                newPosIn1 = diffin1.Where(p1 => !x2Doc.Descendants("positions").Elements().Any(p2 => p2.Name == p1.Name && p2.Element("positionId").Value == p1.Element("positionId").Value));
                foreach (XElement pstn in newPosIn1)
                {
                    // Rows for file1-only positions end with two empty fields so that the column
                    // count fits the header; positionId and positionName must exist or this
                    // throws.
                    sw.WriteLine("diffin1" + c + pstn.Element("positionId").Value + c + q + pstn.Element("positionName").Value + q + c + pstn.Name.ToString() + c + c);
                }

                IEnumerable<XElement> diffin2 = from pos2elms in x2Doc.Descendants("positions").Elements()
                                                                   select pos2elms;
                IEnumerable<XElement>
                newPosIn2 = diffin2.Where(p2 => !x1Doc.Descendants("positions").Elements().Any(p1 => p1.Name == p2.Name && p1.Element("positionId").Value == p2.Element("positionId").Value));
                foreach (XElement pstn in newPosIn2)
                {
                    // Three leading delimiters leave the File1 columns empty so that file2 values
                    // fall under the File2 headers.
                    sw.WriteLine("diffin2" + c + c + c + pstn.Element("positionId").Value + c + q + pstn.Element("positionName").Value + q + c + pstn.Name.ToString());
                }

                IEnumerable<XElement> matchedPos1 = from positions1 in x1Doc.Descendants("positions").Elements()
                                                    select positions1;
                IEnumerable<XElement> matchedPos2 = from positions2 in x2Doc.Descendants("positions").Elements()
                                                    select positions2;
                // Inner join on an anonymous key of id and element name. Duplicate keys pair every
                // copy with every other, so two file1 and two file2 positions sharing a key give
                // four summary rows.
                var fullIdPosMatch =
                        from positions1 in matchedPos1
                        join positions2 in matchedPos2
                        on new { Id = positions1.Element("positionId").Value, Name = positions1.Name } equals
                        new { Id = positions2.Element("positionId").Value, Name = positions2.Name }
                        select new { position1 = positions1, position2 = positions2 };

                bool nbMatched;
                string nbMatchNote;
                string nbNotes;
                XElement cbl1;
                XElement cbl2;
                bool nbMatched2;
                XElement rfl1;
                XElement rfl2;
                foreach (var x in fullIdPosMatch)
                {
                    nbMatched = false;
                    nbMatchNote = string.Empty;
                    nbNotes = string.Empty;

                    // These two lists are compared separately below; Except removes them by
                    // reference, so a position that lacks one has a null in the array and nothing
                    // else is affected.
                    XElement[] subelements = { x.position1.Element("customBucketList"), x.position1.Element("rmlFieldList") };
                    //Each Position Subelement
                    foreach (XElement node in (x.position1.Elements().Except(subelements)))
                    {
                        nbNotes = string.Empty;
                        foreach (XElement node2 in x.position2.Elements())
                        {
                            if (XNode.DeepEquals(node, node2))
                            {
                                nbMatched = true;
                                nbNotes = node.Name + " matched:";
                                break;
                            }
                            else
                            {
                                nbMatched = false;
                                nbNotes = node.Name + " unmatched:";
                            }
                        }
                        // Notes are concatenated with no separator other than the trailing colon,
                        // for example "positionId matched:positionName matched:".
                        nbMatchNote = nbMatchNote + nbNotes;

                        // An unmatched child is logged with its own value and the text of the
                        // first same-named element in position2, which is empty when there is none
                        // because the string cast of a null element gives null.
                        if (!nbMatched)
                        {
                            //Record the positionId, positionName, positionTag
                            swExcpt.WriteLine(x.position1.Element("positionId").Value + c + q + x.position1.Element("positionName").Value + q + c
                                + x.position1.Name.ToString() + c + node.Name + c + node.Value + c + (string)x.position2.Element(node.Name));
                        }
                    }

                    // Both positions must have customBucketList, or the loop below throws
                    // NullReferenceException.
                    cbl1 = x.position1.Element("customBucketList");
                    cbl2 = x.position2.Element("customBucketList");
                    nbMatched = false;
                    // Matched only if every bucket in file1 has a deep-equal bucket in file2;
                    // extra buckets in file2 are ignored. For example, file1 {A,B} against file2
                    // {B,A,C} matches, while file1 {A,D} stops at D as unmatched. An empty list in
                    // file1 counts as unmatched because nbMatched stays false.
                    foreach (XElement customBucket1 in cbl1.Elements("customBucket"))
                    {
                        foreach (XElement customBucket2 in cbl2.Elements("customBucket"))
                        {
                            if (XNode.DeepEquals(customBucket1, customBucket2))
                            {

                                nbMatched = true;
                                break;
                            }
                            else
                            {
                                nbMatched = false;
                            }
                        }
                        if (!nbMatched)
                        {
                            break;
                        }
                    }
                    if (nbMatched)
                    {
                        nbNotes = "customBucketList matched:";
                    }
                    else
                    {
                        nbNotes = "customBucketList unmatched:";
                    }
                    nbMatchNote = nbMatchNote + nbNotes;


                    // The field list is compared only when at least one side has one. If file1
                    // lacks it or has no rmlField entries, the result is unmatched.
                    if (x.position1.Elements("rmlFieldList").Any() || x.position2.Elements("rmlFieldList").Any())
                    {
                        rfl1 = x.position1.Element("rmlFieldList");
                        rfl2 = x.position2.Element("rmlFieldList");

                        nbMatched2 = false;
                        if (rfl1 == null)
                        {
                            nbMatched2 = false;
                        }
                        else
                        {
                            // Uses the same subset rule as the buckets: each rmlField in file1
                            // needs a deep-equal field in file2, and the first one without a match
                            // ends the check.
                            foreach (XElement rmlField1 in rfl1.Elements("rmlField"))
                            {
                                if (rfl2 != null)
                                {
                                    foreach (XElement rmlField2 in rfl2.Elements("rmlField"))
                                    {
                                        if (XNode.DeepEquals(rmlField1, rmlField2))
                                        {

                                            nbMatched2 = true;
                                            break;
                                        }
                                        else
                                        {
                                            nbMatched2 = false;
                                        }
                                    }
                                }
                                else
                                {
                                    nbMatched2 = false;
                                }
                                if (!nbMatched2)
                                {
                                    break;
                                }
                            }
                        }
                        if (nbMatched2)
                        {
                            nbNotes = "rmlFieldList matched:";
                        }
                        else
                        {
                            nbNotes = "rmlFieldList unmatched:";
                        }
                        nbMatchNote = nbMatchNote + nbNotes;
                    }
                    // One summary row per joined pair, with the collected notes in the Comment
                    // column.
                    sw.WriteLine("MatchedPositions"
                    + c + x.position1.Element("positionId").Value + c + q + x.position1.Element("positionName").Value + q + c + x.position1.Name.ToString()
                    + c + x.position2.Element("positionId").Value + c + q + x.position2.Element("positionName").Value + q + c + x.position2.Name.ToString() + c + nbMatchNote);
                }
            }
        }

        /// <summary>
        /// Copies the children of every "positions" element in each file that matches pattern under
        /// a single new "positions" root and saves the result to xmlDest. If no file matches, an
        /// empty "positions" root is saved.
        /// </summary>
        public void combineRMLPositions(string dir, string pattern, string xmlDest)
        {

            string[] asFileList = null;
            XDocument doc = new XDocument();
            XDocument docIn = new XDocument();
            XElement positions = null;

            positions = new XElement("positions");

            try
            {
                asFileList = System.IO.Directory.GetFiles(dir, pattern);

                foreach (string file in asFileList)
                {
                    docIn = XDocument.Load(file);

                    // Adding an element that already has a parent makes LINQ to XML add a copy, so
                    // the loaded documents are not changed.
                    foreach (XElement this_positions in docIn.Descendants("positions").Elements())
                    {
                        positions.Add(this_positions);
                    }
                }

                doc.Add(positions);
                doc.Save(xmlDest);
            }
            catch (XmlException e)
            {
                // For XML parse errors the message also names the document's source URI, which
                // identifies the failing file.
                throw new System.Exception("Error combining XML positions: " + e.Message + " from " + e.SourceUri);
            }
            catch (System.Exception e)
            { throw new System.Exception("Error combining XML positions: " + e.Message); }
        }

        /// <summary>
        /// Writes the same only-in-one-file sections as compareRMLPositionsTake1. For matched
        /// pairs, every child of position1, bucket and field lists included, is checked through
        /// findMatchingTag, which writes detail rows to the exception file itself.
        /// </summary>
        public void compareRMLPositions(string file1, string file2, string fileDiff, string fileExcpt)
        {

            XDocument x1Doc = XDocument.Load(file1);
            XDocument x2Doc = XDocument.Load(file2);

            using (TextWriter sw = new StreamWriter(fileDiff))
            using (TextWriter swExcpt = new StreamWriter(fileExcpt))
            {

                string c = ",";
                string q = "\"";
                sw.WriteLine("DiffDescription" + c + "File1.PositionId" + c + q + "File1.PositionName" + q + c + "File1.PositionType" + c
                    + "File2.PositionId" + c + q + "File2.PositionName" + q + c + "File2.PositionType" + c + "Comment");
                // Exception rows here end in a single comment column, filled either with "missing
                // Tag" or with the notes that findMatchingTag writes.
                swExcpt.WriteLine("File1.PositionId" + c + q + "File1.PositionName" + q + c + "File1.PositionType" + c + "Tag" + c + "TagComment");

                var diffin1 = from positions1 in x1Doc.Descendants("positions").Elements()
                              select positions1;
                IEnumerable<XElement> newPosIn1 = diffin1.Where(p1 => !x2Doc.Descendants("positions").Elements().Any(p2 => p2.Name == p1.Name && p2.Element("positionId").Value == p1.Element("positionId").Value));
                foreach (XElement position in newPosIn1)
                {
                    sw.WriteLine("diffin1" + c + position.Element("positionId").Value + c + q + position.Element("positionName").Value + q + c + position.Name.ToString() + c + c);
                }

                IEnumerable<XElement> diffin2 = from positions2 in x2Doc.Descendants("positions").Elements()
                                                select positions2;
                IEnumerable<XElement> newPosIn2 = diffin2.Where(p2 => !x1Doc.Descendants("positions").Elements().Any(p1 => p1.Name == p2.Name && p1.Element("positionId").Value == p2.Element("positionId").Value));
                foreach (XElement position in newPosIn2)
                {
                    sw.WriteLine("diffin2" + c + c + c + position.Element("positionId").Value + c + q + position.Element("positionName").Value + q + c + position.Name.ToString());
                }

                IEnumerable<XElement> matchedPos1 = from positions1 in x1Doc.Descendants("positions").Elements()
                                                    select positions1;
                IEnumerable<XElement> matchedPos2 = from positions2 in x2Doc.Descendants("positions").Elements()
                                                    select positions2;
                var fullIdPosMatch =
                        from positions1 in matchedPos1
                        join positions2 in matchedPos2
                        on new { Id = positions1.Element("positionId").Value, Name = positions1.Name } equals
                        new { Id = positions2.Element("positionId").Value, Name = positions2.Name }
                        select new { position1 = positions1, position2 = positions2 };

                foreach (var x in fullIdPosMatch)
                {
                    string nbMatchNote = string.Empty;
                    string nbMatchTagNote = string.Empty;
                    //Each Position Subelement
                    foreach (XElement position1Tag in x.position1.Elements())
                    {
                        // Returns the matching element of position2, or null, and puts a text note
                        // for this tag in nbMatchTagNote.
                        XElement matchTagParent = findMatchingTag(x.position2, position1Tag, out nbMatchTagNote, swExcpt);
                    
                        // An empty note together with a null result means position2 had no child
                        // with this name and none deep-equal to it, so the tag is reported as
                        // missing.
                        if ((nbMatchTagNote == string.Empty) && (matchTagParent == null))
                        {
                            swExcpt.WriteLine(x.position1.Element("positionId").Value + c + q + x.position1.Element("positionName").Value + q + c
                            + x.position1.Name.ToString() + c + position1Tag.Name + c + "missing Tag");
                        }
                        // Each tag adds its note and a colon, for example "positionId
                        // matched:customBucketList unmatched:".
                        nbMatchNote = nbMatchNote + nbMatchTagNote + ":";
                    }

                    sw.WriteLine("MatchedPositions"
                        + c + x.position1.Element("positionId").Value + c + q + x.position1.Element("positionName").Value + q + c + x.position1.Name.ToString()
                        + c + x.position2.Element("positionId").Value + c + q + x.position2.Element("positionName").Value + q + c + x.position2.Name.ToString() + c + nbMatchNote);
                }
            }
        }

        /// <summary>
        /// Looks for inputTag among parent's children. A deep-equal child wins at once. Otherwise
        /// each same-named child is checked part by part: child elements for a container, then
        /// value and attributes for a leaf. Misses are written to swExcpt, and the first candidate
        /// that passes is returned. The note reflects the last candidate examined, and when no
        /// child has the name the note stays empty.
        /// </summary>
        static XElement findMatchingTag(XElement parent, XElement inputTag, out string matchNotes, TextWriter swExcpt)
        {
            XElement positionTag = null;
            bool nbMatched = false;
            bool nbMatchedTag = false;
            bool nbMatchedTagAttrib = false;

            string nbNotes = string.Empty;
            string nbNodeTagAttribNotes = string.Empty;
            string nbNodeTagNotes = string.Empty;

            foreach (XElement parentTag in parent.Elements())
            {
                //Compare node name first - if matched then compare node names and value
                nbMatched = false;

                // A full match covers name, attributes and content, so no detailed comparison is
                // needed.
                if (XNode.DeepEquals(inputTag, parentTag))
                {
                    nbMatched = true;
                    positionTag = parentTag;
                    nbNotes = inputTag.Name + " matched";
                    break;
                }
                else
                {
                    if (inputTag.Name == parentTag.Name)
                    {
                        // A container matches if every child of inputTag has a deep-equal child in
                        // this candidate; extra children in the candidate are ignored.
                        if (inputTag.HasElements)
                        {
                            nbMatched = true;
                            foreach (XElement tag in inputTag.Elements())
                            {
                                nbNodeTagNotes = string.Empty;
                                nbMatchedTag = false;

                                foreach (XNode tag1 in parentTag.Elements())
                                {
                                    if (XNode.DeepEquals(tag, tag1))
                                    {
                                        nbMatchedTag = true;
                                        nbNodeTagNotes = tag.Name + " matched";
                                        break;
                                    }
                                    else
                                    {
                                        nbMatchedTag = false;
                                    }
                                }

                                if (!nbMatchedTag)
                                {
                                    nbNodeTagNotes = tag.Name + " unmatched|" + tag.Value;
                                    // Exception rows name the position through parent's positionId
                                    // and positionName, which belong to the second file's
                                    // position; both must exist or this throws.
                                    swExcpt.WriteLine(parent.Element("positionId").Value + delim + qualifier + parent.Element("positionName").Value + qualifier + delim
                                        + parent.Name.ToString() + delim + inputTag.Name + delim + nbNodeTagNotes);
                                }

                                // Acts as an AND: once a child misses, nbMatched stays false for
                                // this candidate while the other children are still checked and
                                // logged.
                                nbMatched = (nbMatched) ? nbMatchedTag : false;
                                nbNotes = nbNotes + "|" + nbNodeTagNotes;
                            }
                            if (nbMatched)
                            {
                                positionTag = parentTag;
                                nbNotes = inputTag.Name + " matched";
                                break;
                            }
                            // This candidate failed; the outer loop goes on to later siblings,
                            // which may share the name.
                            nbNotes = inputTag.Name + " unmatched";
                        }
                        else //Node has no elements
                        {

                            // A leaf candidate must have the same text value before attributes are
                            // checked.
                            if ((inputTag.Name == parentTag.Name) &&(inputTag.Value == parentTag.Value))
                            {
                                if (inputTag.HasAttributes)
                                {
                                    nbMatched = true;
                                    // Each attribute of inputTag is compared against the
                                    // candidate's attributes in order. The scan stops at the first
                                    // attribute with the same name and value, or with the same
                                    // value but another name, or the same name but another value,
                                    // so the result depends on attribute order.
                                    foreach (XAttribute attrb1 in inputTag.Attributes())
                                    {
                                        nbNodeTagAttribNotes = string.Empty;
                                        nbMatchedTagAttrib = false;

                                        foreach (XAttribute attrb2 in parentTag.Attributes())
                                        {
                                            if (attrb1.Name == attrb2.Name && attrb1.Value == attrb2.Value)
                                            {
                                                nbMatchedTagAttrib = true;
                                                nbNodeTagAttribNotes = attrb1.Name + " matched";
                                                break;
                                            }
                                            else if ((attrb1.Name != attrb2.Name) && (attrb1.Value == attrb2.Value))
                                            {
                                                nbMatchedTagAttrib = false;
                                                nbNodeTagAttribNotes = attrb1.Name + " mismatched|"+attrb1.Name+"|"+attrb2.Name;
                                                break;
                                            }
                                            else if ((attrb1.Name == attrb2.Name) && (attrb1.Value != attrb2.Value))
                                            {
                                                nbMatchedTagAttrib = false;
                                                nbNodeTagAttribNotes = attrb1.Name + " mismatched|" + attrb1.Value + "|" + attrb2.Value;
                                                break;
                                            }
                                            else
                                            {
                                                nbMatchedTagAttrib = false;
                                                nbNodeTagAttribNotes = attrb1.Name + " unmatched";
                                            }
                                        }

                                        if (!nbMatchedTagAttrib)
                                        {
                                            swExcpt.WriteLine(parent.Element("positionId").Value + delim + qualifier + parent.Element("positionName").Value + qualifier + delim
                                                + parent.Name.ToString() + delim + inputTag.Name + delim + nbNodeTagAttribNotes);
                                        }

                                        // Same AND rule as for child elements: one failed
                                        // attribute fails the whole candidate.
                                        nbMatched = (nbMatched) ? nbMatchedTagAttrib : false;
                                        nbNotes = nbNotes + "|" + nbNodeTagAttribNotes;
                                    }
                                    if (nbMatched)
                                    {
                                        positionTag = parentTag;
                                        nbNotes = inputTag.Name + " matched";
                                        break;
                                    }
                                    nbNotes = inputTag.Name + " unmatched";
                                }
                                else    //Neither Elements nor Attributes 
                                {
                                    // Name and value already agree and there are no attributes, so
                                    // this is a match. positionTag is not set here, so the method
                                    // returns null with a "matched" note, and the caller does not
                                    // report the tag as missing.
                                    nbMatched = true;
                                    //inputTag already equal parentTag s.i. inputTag.Name == parentTag.Name && inputTag.Value == parentTag.Value
                                    nbNotes = inputTag.Name + " matched";
                                    break;
                                }

                            }
                            else
                            {
                                // Each same-named candidate with a different value writes its own
                                // exception row with the value from inputTag.
                                nbMatched = false;
                                nbNotes = inputTag.Name + " unmatched";
                                swExcpt.WriteLine(parent.Element("positionId").Value + delim + qualifier + parent.Element("positionName").Value + qualifier + delim
                                    + parent.Name.ToString() + delim + inputTag.Name + delim + "unmatchedValue|"+inputTag.Value);
                            }
                        }////End Parent Tag has no Elements
                    } //End different NodeTags (not DeepEquals)
                }//End different Tags (not DeepEquals)
            } // End foreach parent node
            // Only the note from the last candidate examined is returned, not a history of all
            // candidates.
            matchNotes = nbNotes;
            return positionTag;
        }

        /// <summary>
        /// For each file named sample.&lt;reportDate&gt;.output.rml, writes a tab-separated line
        /// per position whose Fund bucket matches fund and whose InstrumentSubType bucket is "Nat
        /// Gas". Each line gives a derived instrument kind, a commodity or equity name, the
        /// position name and the id, and the count is printed at the end.
        /// </summary>
        private static void ReadPositionFile(string reportDate, string fund)
        {
           string completePath = "";
            // Used as a Directory.GetFiles search pattern, so only files with exactly this name in
            // completePath are returned.
            string fileName = "sample." + reportDate + ".output.rml";
            string[] asFileList = System.IO.Directory.GetFiles(completePath, fileName);

            foreach (string file in asFileList)
            {
                string formatReportDate = string.Empty;

                XDocument doc = XDocument.Load(file);
                XDocument doc2 = new XDocument();
                XElement positions = new XElement("positions");
                IEnumerable<XElement> XEfindPos = from pos in doc.Descendants("positions").Elements()
                                                  select pos;
                int count = 0;

                //Use reportdate so when run in the morning - RiskServer houskeeping has a record to work from.
                //Will not work on weekends and post pre-proxy files will need to be cleaned up.
                TextWriter sw = new StreamWriter(@"C:\RiskReporting\MarketData\NG_" + reportDate + ".txt");

                foreach (XElement position in XEfindPos)
                {

                    foreach (XElement customBucket in position.Element("customBucketList").Elements("customBucket"))
                    {
                        if (customBucket.Element("customDimensionName").Value.Equals("Fund"))
                        {
                            // The bucket value is upper-cased before comparison, so fund must be
                            // passed in upper case: a value of "abc" matches "ABC" but not "abc".
                            if (customBucket.Element("customBucketValue").Value.ToUpper() == fund)
                            {
                                // Searches the same bucket list again for the sub-type; the break
                                // after a hit means each position is written and counted at most
                                // once per Fund bucket.
                                foreach (XElement subTypeBucket in position.Element("customBucketList").Elements("customBucket"))
                                {
                                    if (subTypeBucket.Element("customDimensionName").Value.Equals("InstrumentSubType"))
                                    {
                                        if (subTypeBucket.Element("customBucketValue").Value.Equals("Nat Gas"))
                                        {
                                            try
                                            {
                                                // The order of checks gives the kind: optionType
                                                // makes a commodity future option, then
                                                // futuresExpiryDate a commodity future, otherwise a
                                                // plain commodity.
                                                if (position.Element("commodityName") != null)
                                                {
                                                    string fType = string.Empty;
                                                    if (position.Element("optionType") != null)
                                                    {
                                                        fType = "commodityFutureOption";
                                                    }
                                                    else if (position.Element("futuresExpiryDate") != null)
                                                    {
                                                        fType = "commodityFuture";
                                                    }
                                                    else
                                                    {
                                                        fType = "commodity";
                                                    }
                                                    sw.WriteLine(fType + "\t" + position.Element("commodityName").Value + "\t" + position.Element("positionName").Value + "\t" + position.Element("positionId").Value);
                                                }
                                                else if (position.Element("commodityBasisCurve") != null)
                                                {
                                                    sw.WriteLine("commodityBasisSwap" + "\t" + position.Element("commodityBasisCurve").Value + "\t" + position.Element("positionName").Value + "\t" + position.Element("positionId").Value);
                                                }
                                                else if (position.Element("longLeg").Element("commodityName") != null)
                                                {
                                                    sw.WriteLine("commodityFutureSpreadOption" + "\t" + position.Element("longLeg").Element("commodityName").Value + "\t" + position.Element("positionName").Value + "\t" + position.Element("positionId").Value);
                                                }
                                                else if (position.Element("equity") != null)
                                                {
                                                    sw.WriteLine("equity" + "\t" + position.Element("equityName").Value + "\t" + position.Element("positionName").Value + "\t" + position.Element("positionId").Value);
                                                }
                                                else if (position.Element("equityOption") != null)
                                                {
                                                    sw.WriteLine("equityOption" + "\t" + position.Element("equityName").Value + "\t" + position.Element("positionName").Value + "\t" + position.Element("positionId").Value);
                                                }
                                                else
                                                {
                                                    sw.WriteLine("" + "\t" + "" + "\t" + position.Element("positionName").Value + "\t" + position.Element("positionId").Value);
                                                }

                                            }
                                            catch (NullReferenceException b)
                                            {
                                                // The fallback line has three fields instead of
                                                // four, with no separate column for the kind.
                                                sw.WriteLine("" + "\t" + position.Element("positionName").Value + "\t" + position.Element("positionId").Value);
                                                Console.WriteLine(b.Message);
                                            }
                                            // Counts the position whether it was classified or
                                            // went through the catch.
                                            count++;
                                            break;
                                        }
                                    }
                                }

                            }
                        }

                    }
                }
                sw.Close();
                System.Console.WriteLine(count.ToString());
            }
        }

        /// <summary>
        /// For each file named P.rml in completePath, writes a tab-separated line per position to
        /// MC.txt in that folder. Positions whose element name contains "bond" in any case also get
        /// their discountCurve, and the number of positions is printed.
        /// </summary>
        static void ListPositionInfo()
        {
            string completePath = "";
            string positionId = "P.rml";

            string[] asFileList = System.IO.Directory.GetFiles(completePath, positionId);

            foreach (string file in asFileList)
            {
                string formatReportDate = string.Empty;
                string formattedDate = string.Empty;

                XDocument doc = XDocument.Load(file);
                XDocument doc2 = new XDocument();
                XElement positions = new XElement("positions");
                IEnumerable<XElement> XEfindPos = from pos in doc.Descendants("positions").Elements()
                                                  select pos;
                int count = 0;

                // Created or truncated for each input file found, and closed explicitly after the
                // loop.
                TextWriter sw = new StreamWriter(completePath + "MC.txt");

                foreach (XElement position in XEfindPos)
                {
                    try
                    {
                        // The check is case-insensitive, so element names such as genericBond or
                        // convertibleBond both take the discount-curve branch.
                        if (position.Name.ToString().ToLower().Contains("bond"))
                        {
                            // The whole line is built before WriteLine, so a missing element
                            // throws before anything is written and no partial line appears for
                            // that position.
                            sw.WriteLine(position.Name.ToString() + "\t" + position.Element("positionName").Value + "\t" + position.Element("positionId").Value + "\t" + position.Element("discountCurve").Value);
                        }
                        else
                        {
                            sw.WriteLine(position.Name.ToString() + "\t" + position.Element("positionName").Value + "\t" + position.Element("positionId").Value);
                        }
                    }
                    catch (NullReferenceException b)
                    {
                        Console.WriteLine(b.Message);
                    }
                    // Counts every position selected, including those that failed and wrote
                    // nothing.
                    count++;
                }
                sw.Close();

                System.Console.WriteLine(count.ToString());
            }
        }
    }
}
