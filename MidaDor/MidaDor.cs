/*
 * Reads override records from CSV files or a SQL Server query into RMLOverride objects, and writes
 * them into XML position elements. Each record holds an instrument key, a tag group path, an
 * optional operation and list item, and an array of key/value pairs whose layout is fixed by the
 * parser that built it. RmlOverrideHelper.getRMLOverridesFromCSV picks a parser by
 * overrideFileType, and filterRMLOverrides narrows the result to one instrument. The add methods
 * then take a position XElement and create any missing path elements through createMissingNode
 * before appending new child elements. TableauXMLHelper separately loads a workbook XML file, sets
 * one attribute on the element an XPath selects, and saves the file back to the same path.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using CsvHelper;


namespace MidaDor
{
    public enum CSVProcessingType
    {
        ExternalLibraryProcessing = 0,
        OLEDBProcessing = 1,

    }

    public enum XDateTimeType
    {
        Calendar = 0,
        Business = 1,

    }

    /// <summary>
    /// Values start at 1, and getRMLOverridesFromCSV has a case for each one; any other integer
    /// cast to this type makes it return null.
    /// </summary>
    public enum overrideFileType
    {
        Default = 1,
        SinkSchedule = 2,
        CashFlow = 3,
        CashFlowNotional = 4,
        PutCallSchedule = 5,
        SecTrancheCollat = 6,
        SyntheticCDO = 7,
        SyntheticCDOIssuer = 8,
    }
    #region Overrides
    /// <summary>
    /// A struct, so code fills pairs in place through array indexing (o.overridePairs[i].tagKey =
    /// ...); copying an element into a local and assigning to that would change only the copy.
    /// </summary>
    public struct overridePair
    {
        public string tagKey { get; set; }
        public string tagValue { get; set; }
    }

    /// <summary>
    /// The add methods read overridePairs by fixed position, so the order each parser writes pairs
    /// in is the contract between parsing and applying. Fields a parser does not set stay null.
    /// </summary>
    public class RMLOverride
    {
        public overridePair[] overridePairs;
        public string InstrumentKey { get; set; }
        public string TagGroup { get; set; }
        public string Operation { get; set; }
        public string ListItem { get; set; }

    }

    /// <summary>
    /// The iKey field is shared state: filterRMLOverrides writes it and matchInstrument reads it
    /// during the same call.
    /// </summary>
    public class RmlOverrideHelper
    {
        private string iKey;

        /// <summary>
        /// CashFlow and CashFlowNotional share one parser and differ only in the tag group string
        /// it stamps on each record. Any value without a case leaves outRo null.
        /// </summary>
        public RMLOverride[] getRMLOverridesFromCSV(overrideFileType ofType, string path)
        {
            RMLOverride[] outRo = null;

            switch (ofType)
            {
                case overrideFileType.Default:
                    outRo = getRMLOverridesFromCSV_Default(path);
                    break;
                case overrideFileType.CashFlow:
                    outRo = getRMLOverridesFromCSV_CashFlow(path, "cashFlows");
                    break;
                case overrideFileType.CashFlowNotional:
                    outRo = getRMLOverridesFromCSV_CashFlow(path, "cashFlowsNotional");
                    break;
                case overrideFileType.SinkSchedule:
                    outRo = getRMLOverridesFromCSV_SinkSchedule(path);
                    break;
                case overrideFileType.PutCallSchedule:
                    outRo = getRMLOverridesFromCSV_PutCallSchedule(path);
                    break;
                case overrideFileType.SecTrancheCollat:
                    outRo = getRMLOverridesFromCSV_SecTrancheCollat(path);
                    break;
                case overrideFileType.SyntheticCDO:
                    outRo = getRMLOverridesFromCSV_SyntheticCdoCollat(path, false);
                    break;
                case overrideFileType.SyntheticCDOIssuer:
                    outRo = getRMLOverridesFromCSV_SyntheticCdoCollat(path, true);
                    break;
                default:
                    break;
            }

            return outRo;

        }



        /// <summary>
        /// Lines are split on every comma with no quote handling, and no header line is skipped, so
        /// each line is judged only by its field count. A line that does not split into exactly
        /// fldCnt fields, including an empty line (one empty field), prints a warning and is
        /// dropped.
        /// </summary>
        public RMLOverride[] getRMLOverridesFromCSV_Default(string path)
        {

            int ptCnt = 4;
            // 4 fixed fields plus 4 key/value pairs gives 12 fields per line.
            int fldCnt = 4 + ptCnt * 2;
            string line;
            System.Collections.ArrayList roArray = new System.Collections.ArrayList();

            using (TextReader reader = new StreamReader(path))
            {
                while ((line = reader.ReadLine()) != null)
                {
                    string[] pieces = line.Split(',');
                    int currCnt = pieces.Length;
                    if (currCnt == fldCnt)
                    {
                        RMLOverride o = new RMLOverride();
                        o.InstrumentKey = pieces[0].ToString();
                        o.TagGroup = pieces[1].ToString();
                        o.Operation = pieces[2].ToString();
                        o.ListItem = pieces[3].ToString();
                        o.overridePairs = new overridePair[ptCnt];
                        for (int i = 0; i < ptCnt; i++)
                        {
                            // Pair i takes fields 2i+4 and 2i+5: i = 0 reads fields 4 and 5, and i
                            // = 3 reads fields 10 and 11, the last two of the 12.
                            o.overridePairs[i].tagKey = pieces[2 * i + 4].ToString();
                            o.overridePairs[i].tagValue = pieces[2 * i + 5].ToString();
                        }
                        roArray.Add(o);
                    }
                    else
                    {
                        Console.WriteLine("Warning: getRMLOverridesFromCSV_Default - wrong number of fields in Override record: " + line);
                        Console.WriteLine("Expected: overrideKey,TagGroup,Operation,ListItem,TagName1,TagValue1,TagName2,TagValue2,TagName3,TagValue3,TagName4,TagValue4");
                    }

                }
            }

            // ArrayList.ToArray(Type) returns a typed array as Array, so the cast to RMLOverride[]
            // succeeds.
            return (RMLOverride[])roArray.ToArray(typeof(RMLOverride));


        }

        /// <summary>
        /// Each line must have exactly 3 fields: key, sink date, sink amount. The tag group and
        /// list item are constants, Operation stays null, and no header line is skipped.
        /// </summary>
        public RMLOverride[] getRMLOverridesFromCSV_SinkSchedule(string path)
        {

            string line;
            System.Collections.ArrayList roArray = new System.Collections.ArrayList();


            using (TextReader reader = new StreamReader(path))
            {
                while ((line = reader.ReadLine()) != null)
                {
                    string[] pieces = line.Split(',');
                    int currCnt = pieces.Length;
                    if (currCnt == 3)
                    {
                        RMLOverride o = new RMLOverride();
                        o.InstrumentKey = pieces[0].ToString();
                        o.TagGroup = @"sinkingFundProvisions/sinkSchedule";
                        o.ListItem = "sink";
                        o.overridePairs = new overridePair[2];
                        o.overridePairs[0].tagKey = @"sinkDate/explicitDate";
                        o.overridePairs[0].tagValue = pieces[1].ToString();
                        o.overridePairs[1].tagKey = @"sinkAmount";
                        o.overridePairs[1].tagValue = pieces[2].ToString();
                        roArray.Add(o);
                    }
                    else
                    {
                        Console.WriteLine("Warning: getRMLOverridesFromCSV_SinkSchedule - wrong number of fields in Override record: " + line);
                        Console.WriteLine("Expected: overrideKey,sinkDate,sinkAmount");
                    }

                }
            }

            return (RMLOverride[])roArray.ToArray(typeof(RMLOverride));


        }

        /// <summary>
        /// Each line must have exactly 4 fields: key, put/call flag, strike date, strike price. The
        /// flag selects the tag group, and no header line is skipped.
        /// </summary>
        public RMLOverride[] getRMLOverridesFromCSV_PutCallSchedule(string path)
        {

            string line;
            System.Collections.ArrayList roArray = new System.Collections.ArrayList();


            using (TextReader reader = new StreamReader(path))
            {
                while ((line = reader.ReadLine()) != null)
                {
                    string[] pieces = line.Split(',');

                    int currCnt = pieces.Length;
                    if (currCnt == 4)
                    {

                        RMLOverride o = new RMLOverride();
                        // ToUpper makes the flag match regardless of case, so "call", "Call" and
                        // "CALL" all select callProvisions.
                        if (pieces[1].ToUpper().Equals("CALL"))
                        {
                            o.TagGroup = @"callProvisions/optionSchedule";
                        }
                        if (pieces[1].ToUpper().Equals("PUT"))
                        {
                            o.TagGroup = @"putProvisions/optionSchedule";
                        }
                        // TagGroup is still null from construction only when the flag was neither
                        // word; continue drops the record before it is added.
                        if (o.TagGroup == null)
                        {
                            Console.WriteLine("Warning: getRMLOverridesFromCSV_PutCallSchedule - neither Put nor Call in Override record: " + line);
                            continue;
                        }
                        o.InstrumentKey = pieces[0].ToString();
                        o.ListItem = "strike";
                        o.overridePairs = new overridePair[2];
                        o.overridePairs[0].tagKey = @"strikeDate/explicitDate";
                        o.overridePairs[0].tagValue = pieces[2].ToString();
                        o.overridePairs[1].tagKey = @"strikePrice";
                        o.overridePairs[1].tagValue = pieces[3].ToString();
                        roArray.Add(o);
                    }
                    else
                    {
                        Console.WriteLine("Warning: getRMLOverridesFromCSV_PutCallSchedule - wrong number of fields in Override record: " + line);
                        Console.WriteLine("Expected: overrideKey,'Put'|'Call',strikeDate,strikePrice");
                    }

                }
            }

            return (RMLOverride[])roArray.ToArray(typeof(RMLOverride));


        }



        /// <summary>
        /// The first line is discarded as a header. Each remaining line needs 5 fields in the order
        /// key, currency, date, amount, curve. The pairs are stored as maturityDate, currency,
        /// notional, discountCurve, which is not the column order; addRmlCashFlowsNotional depends
        /// on notional sitting at index 2.
        /// </summary>
        public RMLOverride[] getRMLOverridesFromCSV_CashFlow(string path, string tagGroup)
        {

            string line;
            System.Collections.ArrayList roArray = new System.Collections.ArrayList();


            using (TextReader reader = new StreamReader(path))
            {
                // Discards the header line; on an empty file ReadLine returns null and the loop
                // below does not run.
                reader.ReadLine();
                while ((line = reader.ReadLine()) != null)
                {
                    string[] pieces = line.Split(',');
                    int currCnt = pieces.Length;
                    if (currCnt == 5)
                    {
                        RMLOverride o = new RMLOverride();
                        o.InstrumentKey = pieces[0].ToString();
                        o.TagGroup = tagGroup;
                        o.ListItem = "flow";
                        o.overridePairs = new overridePair[4];
                        o.overridePairs[0].tagKey = @"maturityDate";
                        o.overridePairs[0].tagValue = pieces[2].ToString();
                        o.overridePairs[1].tagKey = @"currency";
                        o.overridePairs[1].tagValue = pieces[1].ToString();
                        o.overridePairs[2].tagKey = @"notional";
                        o.overridePairs[2].tagValue = pieces[3].ToString();
                        o.overridePairs[3].tagKey = "discountCurve";
                        o.overridePairs[3].tagValue = pieces[4].ToString();
                        roArray.Add(o);
                    }
                    else
                    {
                        Console.WriteLine("Warning: getRMLOverridesFromCSV_CashFlow - wrong number of fields in Override record: " + line);
                        Console.WriteLine("Expected: overrideKey,Currency,CashFlowDate,CashflowAmount,DiscountCurve");
                    }

                }
            }

            return (RMLOverride[])roArray.ToArray(typeof(RMLOverride));


        }

        /// <summary>
        /// The first line is skipped as a header. Each line must be a key followed by whole
        /// key/value pairs, so the field count must be odd. Two fixed pairs are placed ahead of the
        /// file's pairs: the rmlFieldName entry and an rmlFieldValue key whose value stays null.
        /// </summary>
        public RMLOverride[] getRMLOverridesFromCSV_SecTrancheCollat(string path)
        {

            string line;
            System.Collections.ArrayList roArray = new System.Collections.ArrayList();


            using (TextReader reader = new StreamReader(path))
            {
                reader.ReadLine();
                while ((line = reader.ReadLine()) != null)
                {
                    string[] pieces = line.Split(',');
                    int currCnt = pieces.Length;
                    // Example: 5 fields give (5-1)/2 + 2 = 4 pairs, where pairs 2 and 3 come from
                    // fields 1-2 and 3-4. A line holding only the key, or an empty line (one empty
                    // field), passes the odd-count check with 2 pairs.
                    int ptCnt = ((currCnt - 1) / 2) + 2;
                    if ((currCnt - 1) % 2 == 0)
                    {
                        RMLOverride o = new RMLOverride();
                        o.InstrumentKey = pieces[0].ToString();
                        o.TagGroup = @"rmlFieldListCollat";
                        o.Operation = "xml";
                        o.ListItem = "rmlField";
                        o.overridePairs = new overridePair[ptCnt];
                        o.overridePairs[0].tagKey = @"rmlFieldName";
                        o.overridePairs[0].tagValue = @"securitizedTrancheDetails/collateralRepaymentForecastOverrideList";
                        o.overridePairs[1].tagKey = @"rmlFieldValue";

                        for (int i = 0; i < ptCnt - 2; i++)
                        {
                            o.overridePairs[i + 2].tagKey = pieces[2 * i + 1].ToString();
                            o.overridePairs[i + 2].tagValue = pieces[2 * i + 2].ToString();
                        }
                        roArray.Add(o);
                    }
                    else
                    {
                        Console.WriteLine("Warning: getRMLOverridesFromCSV_SecTrancheCollat - wrong number of fields in Override record: " + line);
                        Console.WriteLine("Expected: overrideKey,key1,value1,key2,value2,....");
                    }

                }
            }

            return (RMLOverride[])roArray.ToArray(typeof(RMLOverride));


        }

        /// <summary>
        /// The first line is skipped as a header, and lines must again have an odd field count. All
        /// pairs come from the file; Operation and ListItem stay null. addRmlSynthticCdoCollat
        /// reads pairs up to index 6, so records used there need at least 15 fields.
        /// </summary>
        public RMLOverride[] getRMLOverridesFromCSV_SyntheticCdoCollat(string path, bool doIssuer)
        {

            string line;
            System.Collections.ArrayList roArray = new System.Collections.ArrayList();


            using (TextReader reader = new StreamReader(path))
            {
                reader.ReadLine();
                while ((line = reader.ReadLine()) != null)
                {
                    string[] pieces = line.Split(',');
                    int currCnt = pieces.Length;
                    // Example: 7 fields give (7-1)/2 = 3 pairs, read from fields 1-2, 3-4 and 5-6.
                    int ptCnt = (currCnt - 1) / 2;
                    if ((currCnt - 1) % 2 == 0)
                    {
                        RMLOverride o = new RMLOverride();
                        o.InstrumentKey = pieces[0].ToString();
                        if (doIssuer)
                        {
                            o.TagGroup = @"syntheticCdoCollatIssuer";
                        }
                        else
                        {
                            o.TagGroup = @"syntheticCdoCollat";
                        }
                        o.overridePairs = new overridePair[ptCnt];

                        for (int i = 0; i < ptCnt; i++)
                        {
                            o.overridePairs[i].tagKey = pieces[2 * i + 1].ToString();
                            o.overridePairs[i].tagValue = pieces[2 * i + 2].ToString();
                        }
                        roArray.Add(o);
                    }
                    else
                    {
                        Console.WriteLine("Warning: getRMLOverridesFromCSV_SyntheticCdoCollat - wrong number of fields in Override record: " + line);
                        Console.WriteLine("Expected: overrideKey,key1,value1,key2,value2,....");
                    }

                }
            }

            return (RMLOverride[])roArray.ToArray(typeof(RMLOverride));


        }

        /// <summary>
        /// Runs the command text "selectRMLOverrides" and reads the first five columns of each row
        /// as key, tag group, operation, tag key and tag value, giving exactly one pair per record;
        /// ListItem is not set. A NULL column becomes an empty string through DBNull.ToString.
        /// </summary>
        public RMLOverride[] getRMLOverridesFromDB(string connectionString)
        {

            System.Collections.ArrayList roArray = new System.Collections.ArrayList();
            using (SqlConnection sqlConnectionResult = new SqlConnection(connectionString))
            {
                SqlCommand sqlCommandResult;
                sqlCommandResult = new SqlCommand("selectRMLOverrides", sqlConnectionResult);
                sqlConnectionResult.Open();
                SqlDataReader rdr = sqlCommandResult.ExecuteReader();
                while (rdr.Read())
                {
                    RMLOverride o = new RMLOverride();
                    o.InstrumentKey = rdr.GetValue(0).ToString();
                    o.TagGroup = rdr.GetValue(1).ToString();
                    o.Operation = rdr.GetValue(2).ToString();
                    o.overridePairs = new overridePair[1];
                    o.overridePairs[0].tagKey = rdr.GetValue(3).ToString();
                    o.overridePairs[0].tagValue = rdr.GetValue(4).ToString();
                    roArray.Add(o);
                }

                // The reader is not in a using block, so it is closed here, after the loop; the
                // using then disposes the connection.
                rdr.Close();
                sqlConnectionResult.Close();
            }

            return (RMLOverride[])roArray.ToArray(typeof(RMLOverride));


        }

        #region addOverrides

        /// <summary>
        /// Creates the tagGroup path under pos and appends a new list item element named
        /// r.ListItem. That element gets an op attribute from r.Operation; SetAttributeValue with a
        /// null value sets no attribute. Pair 0 is always written, and pair 1 only when its key is
        /// not blank, but the record must still have at least 2 pairs. Each call appends; no
        /// existing item is reused.
        /// </summary>
        public void addRmlFieldList(XElement pos, RMLOverride r, string tagGroup)
        {

            XElement parentElement = createMissingNode(pos, tagGroup);
            XElement li = new XElement(r.ListItem);
            li.SetAttributeValue("op", r.Operation);
            // A key containing slashes becomes nested elements under the list item, through
            // createMissingNode.
            addRmlTag(li, r.overridePairs[0].tagValue, r.overridePairs[0].tagKey);

            if (!string.IsNullOrWhiteSpace(r.overridePairs[1].tagKey))
            {
                addRmlTag(li, r.overridePairs[1].tagValue, r.overridePairs[1].tagKey);

            }

            parentElement.Add(li);

        }


        /// <summary>
        /// Finds the rmlField entries under rmlFieldList whose name child matches pair 0, creating
        /// one if none exists. It then appends a new collateralRepaymentForecastOverride built from
        /// pairs 2 onward to each match's rmlFieldValue, so repeated calls add further override
        /// blocks rather than replacing one.
        /// </summary>
        public void addRmlFieldListCollat(XElement pos, RMLOverride r, string tagGroup)
        {
            XElement parentElement = createMissingNode(pos, "rmlFieldList");

            IEnumerable<XElement> deallocOverrides = from nodes in parentElement.Elements().Descendants() //IMPORTANT: DESCENDANTS ENABLES SEARCHING FULL DEPTH OF XML STRUCTURE 
                                                     where nodes.Name.LocalName.Equals(r.overridePairs[0].tagKey) && nodes.Value.Equals(r.overridePairs[0].tagValue)
                                                     select nodes.Parent;
            // No entry has this field name yet, so an rmlField with op="xml" and the name child is
            // appended and picked up by the query below.
            if (deallocOverrides.Count() == 0)
            {
                XElement li = new XElement("rmlField");
                li.SetAttributeValue("op", "xml");

                XElement nm = new XElement(r.overridePairs[0].tagKey, r.overridePairs[0].tagValue);
                li.Add(nm);


                parentElement.Add(li);

            }

            // The query is deferred, so it runs only when the foreach enumerates it, and that
            // happens after any entry added above.
            deallocOverrides = from nodes in parentElement.Elements().Descendants()
                               where nodes.Name.LocalName.Equals(r.overridePairs[0].tagKey) && nodes.Value.Equals(r.overridePairs[0].tagValue)
                               select nodes.Parent;
            XElement ro;
            XElement no;
            foreach (XElement node in deallocOverrides)
            {
                // Returns the entry's existing rmlFieldValue child or creates one; parentElement
                // is reused here to mean that child.
                parentElement = createMissingNode(node, "rmlFieldValue");
                ro = new XElement("collateralRepaymentForecastOverride");
                parentElement.Add(ro);

                bool isUnit;
                for (int i = 2; i < r.overridePairs.Length; i++)
                {
                    // For a key containing "Units", the value becomes the name of an empty child
                    // element instead of text. Example: pair (xUnits, v) gives <xUnits><v
                    // /></xUnits>, so such values must be valid XML names.
                    isUnit = r.overridePairs[i].tagKey.Contains("Units");
                    if (isUnit)
                    {
                        no = new XElement(r.overridePairs[i].tagKey);
                        no.Add(new XElement(r.overridePairs[i].tagValue));

                    }
                    else
                    {
                        no = new XElement(r.overridePairs[i].tagKey, r.overridePairs[i].tagValue);
                    }

                    ro.Add(no);
                }
            }

        }

        /// <summary>
        /// Needs at least 4 pairs in parser order. Each call appends a new list item under the
        /// tagGroup path, even when an identical one already exists.
        /// </summary>
        public void addRmlCashflows(XElement pos, RMLOverride r, string tagGroup)
        {
            XElement parentElement = createMissingNode(pos, tagGroup);
            XElement li = new XElement(r.ListItem);
            addRmlTag(li, r.overridePairs[0].tagValue, r.overridePairs[0].tagKey);
            addRmlTag(li, r.overridePairs[1].tagValue, r.overridePairs[1].tagKey);
            addRmlTag(li, r.overridePairs[2].tagValue, r.overridePairs[2].tagKey);
            addRmlTag(li, r.overridePairs[3].tagValue, r.overridePairs[3].tagKey);

            parentElement.Add(li);

        }

        /// <summary>
        /// Scales the record's amount by the position's rs_notional child before writing the flow.
        /// Example: rs_notional 1000000 and amount 0.25 write notional 250000. Both numbers are
        /// parsed with the invariant culture, so the decimal separator must be '.'.
        /// </summary>
        public void addRmlCashFlowsNotional(XElement pos, RMLOverride r, string tagGroup)
        {
            string originalValue = r.overridePairs[2].tagValue;
            // pos.Element returns null when there is no rs_notional child, and reading .Value then
            // throws.
            double notional = Double.Parse(pos.Element("rs_notional").Value, CultureInfo.InvariantCulture);
            notional *= Double.Parse(r.overridePairs[2].tagValue, CultureInfo.InvariantCulture);

            // r is a shared object from the parsed array and the pair is changed in place, so the
            // scaled value is visible until it is restored below.
            r.overridePairs[2].tagValue = notional.ToString(CultureInfo.InvariantCulture);
            addRmlCashflows(pos, r, tagGroup);
            // Restoring the file value lets the same record be applied to another position and
            // scaled from its own notional rather than an already scaled figure.
            r.overridePairs[2].tagValue = originalValue;

        }

        /// <summary>
        /// Builds one cdsInfo entry from pairs by fixed index. Pairs 1, 2 and 5 go under
        /// obligorDefaultModel/cdsSpreadCurveModel, pair 4 under maturity, and pair 6 directly
        /// under cdsInfo. With doIssuer set, an issuer entry is also appended, holding pair 3 and a
        /// second cdsSpreadCurveModel with the same three pairs. Each call appends new entries.
        /// </summary>
        public void addRmlSynthticCdoCollat(XElement pos, RMLOverride r, bool doIssuer)
        {
            string tagGroup = "calibratedModel/syntheticCDOModel/cdsInfoList";
            XElement parentElement = createMissingNode(pos, tagGroup);
            XElement li = new XElement("cdsInfo");

            XElement li2 = new XElement("obligorDefaultModel");

            XElement li2_1 = new XElement("cdsSpreadCurveModel");

            addRmlTag(li2_1, r.overridePairs[1].tagValue, r.overridePairs[1].tagKey);
            addRmlTag(li2_1, r.overridePairs[2].tagValue, r.overridePairs[2].tagKey);
            addRmlTag(li2_1, r.overridePairs[5].tagValue, r.overridePairs[5].tagKey);

            li2.Add(li2_1);
            li.Add(li2);
            XElement li3 = new XElement("maturity");
            addRmlTag(li3, r.overridePairs[4].tagValue, r.overridePairs[4].tagKey);

            li.Add(li3);
            addRmlTag(li, r.overridePairs[6].tagValue, r.overridePairs[6].tagKey);

            parentElement.Add(li);


            // The issuer path is created separately under pos, so issuerList entries are added
            // alongside the cdsInfoList entry written above.
            if (doIssuer)
            {
                tagGroup = "calibratedModel/syntheticCDOModel/mappingMethod/expectedTrancheLoss/issuerList";

                parentElement = createMissingNode(pos, tagGroup);
                li = new XElement("issuer");
                addRmlTag(li, r.overridePairs[3].tagValue, r.overridePairs[3].tagKey);

                li2_1 = new XElement("cdsSpreadCurveModel");

                addRmlTag(li2_1, r.overridePairs[1].tagValue, r.overridePairs[1].tagKey);
                addRmlTag(li2_1, r.overridePairs[2].tagValue, r.overridePairs[2].tagKey);
                addRmlTag(li2_1, r.overridePairs[5].tagValue, r.overridePairs[5].tagKey);

                li.Add(li2_1);

                parentElement.Add(li);


            }

        }


        /// <summary>
        /// Treats pair 0 as a lookup key and pair 1 as the value to set. Example: with pair 0 =
        /// (id, X) and pair 1 = (rate, 5), an existing
        /// &lt;item&gt;&lt;id&gt;X&lt;/id&gt;&lt;/item&gt; under the group gets
        /// &lt;rate&gt;5&lt;/rate&gt;; if none matches, a new
        /// &lt;ListItem&gt;&lt;id&gt;X&lt;/id&gt;&lt;rate&gt;5&lt;/rate&gt;&lt;/ListItem&gt; is
        /// appended.
        /// </summary>
        public void addRmlTagGroupElement(XElement pos, RMLOverride r, string tagGroup)
        {
            XElement parentElement = createMissingNode(pos, tagGroup);


            // Elements().Descendants() searches every depth below the group's children, but not
            // the children themselves.
            IEnumerable<XElement> deallocOverrides = from nodes in parentElement.Elements().Descendants()
                                                     where nodes.Name.LocalName.Equals(r.overridePairs[0].tagKey) && nodes.Value.Equals(r.overridePairs[0].tagValue)
                                                     select nodes;

            if (deallocOverrides.Count() > 0)
            {
                foreach (XElement node in deallocOverrides)
                {
                    // The match's parent is the list item holding it. addRmlTag reuses an existing
                    // element at the pair 1 path, so that value is overwritten in place rather
                    // than duplicated.
                    parentElement = node.Parent;
                    addRmlTag(parentElement, r.overridePairs[1].tagValue, r.overridePairs[1].tagKey);
                }
            }
            else
            {
                XElement li = new XElement(r.ListItem);
                addRmlTag(li, r.overridePairs[0].tagValue, r.overridePairs[0].tagKey);
                addRmlTag(li, r.overridePairs[1].tagValue, r.overridePairs[1].tagKey);
                parentElement = createMissingNode(pos, tagGroup);
                parentElement.Add(li);

            }

        }


        /// <summary>
        /// tagKey may be a slash path; the first element it selects is created if missing and
        /// returned. An empty tagValue leaves that element as it is, so a new element stays empty
        /// and an existing value is kept.
        /// </summary>
        public void addRmlTag(XElement pos, string tagValue, string tagKey)
        {

            XElement tag = createMissingNode(pos, tagKey);

            if (!(tagValue == ""))
            {
                tag.SetValue(tagValue);
            }

        }



        #endregion

        /// <summary>
        /// Makes sure the relative path exists under node and returns the first element it selects.
        /// Each segment is used directly as an element name, so the path must be a plain
        /// slash-separated list of names.
        /// </summary>
        public XElement createMissingNode(XElement node, string Xpath)
        {
            // If the full path already matches, no nodes are created.
            if (!node.XPathSelectElements(Xpath).Any())
            {
                string[] tags = Xpath.Split('/');
                string stepPath = ".";
                string stepNext = "";
                XElement dummy = node;
                foreach (string tk in tags)
                {
                    stepNext = stepPath + "/" + tk;
                    // Checks the cumulative path from node, such as ./a and then ./a/b. Example:
                    // for "a/b/c" where <a><b/></a> exists, only <c/> is added, under b.
                    if (!node.XPathSelectElements(stepNext).Any())
                    {
                        dummy.Add(new XElement(tk));
                    }
                    // Steps into the first child with this name, the one just added or an existing
                    // one, so the next segment is created beneath it.
                    dummy = dummy.Element(tk);
                    stepPath = stepNext;
                }

            }

            return node.XPathSelectElement(Xpath);


        }

        /// <summary>
        /// Returns the records whose InstrumentKey equals instrumentKey with exact, case-sensitive
        /// string comparison, or an empty array when none match. Array.FindAll throws on a null
        /// array.
        /// </summary>
        public RMLOverride[] filterRMLOverrides(string instrumentKey, RMLOverride[] ro)
        {
            this.iKey = instrumentKey;
            return Array.FindAll(ro, new Predicate<RMLOverride>(this.matchInstrument));
        }

        /// <summary>
        /// Reads the key stored by filterRMLOverrides, so the result depends on that call having
        /// set it first.
        /// </summary>
        private bool matchInstrument(RMLOverride o)
        {
            return (o.InstrumentKey == this.iKey);
        }


    }

    #endregion
    #region Models
    /// <summary>
    /// Pairs a model name with an integer count, both set by the constructor and left publicly
    /// settable.
    /// </summary>
    public class RMModel
    {
        public string model {
            get; set;
        }
        public int secCount {
            get; set;
        }

        public RMModel(string nm, int cnt)
        {
            model = nm;
            secCount = cnt;
        }
    }
    #endregion

    #region tableau
    public class TableauXMLHelper
    {
        /// <summary>
        /// Loads the file at workbookName and requires a root element named workbook. It evaluates
        /// paramPath relative to that root and sets paramAttribute there, which removes the
        /// attribute when paramValue is null. Errors in the lookup or set are printed and then
        /// swallowed, and the document is still written back. Only a failed load is rethrown.
        /// </summary>
        public void UpdateTableauParameter(string workbookName, string paramPath, string paramAttribute, string paramValue)
        {


            XElement root = null;
            XElement paramRegNode = null;
            XDocument workbookXml = null;
            XmlWriterSettings xmlWriterSettings = null;
            XmlWriter xmlWriter = null;

            try
            {
                xmlWriterSettings = new XmlWriterSettings();
                // UTF8Encoding(false) writes the file without a byte order mark.
                xmlWriterSettings.Encoding = new System.Text.UTF8Encoding(false);

                XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
                // DTDs are skipped and no external resources are resolved while the workbook is
                // read.
                xmlReaderSettings.DtdProcessing = DtdProcessing.Ignore;
                xmlReaderSettings.XmlResolver = null;
                // Whitespace-only nodes are dropped on load, and the writer settings do not turn
                // indentation on, so the saved file loses its original layout.
                xmlReaderSettings.IgnoreWhitespace = true;
                using (XmlReader xmlReader = XmlReader.Create(workbookName, xmlReaderSettings))
                {
                    workbookXml = XDocument.Load(xmlReader);
                }
                // If the root is not named workbook, root is null and the next line throws into
                // the catch; the file is then rewritten unchanged apart from whitespace.
                root = workbookXml.Element("workbook");

                paramRegNode = root.XPathSelectElement(paramPath);
                paramRegNode.SetAttributeValue(paramAttribute, paramValue);
            }
            catch (Exception oEx)
            {
                Console.WriteLine("Error overwriting tag " + paramPath + ": " + oEx.Message);
                // workbookXml is null only when the load itself failed, and then there is nothing
                // to save.
                if (workbookXml == null)
                    throw;
            }
            // The reader's using block has already closed the file, so it can be reopened here for
            // writing and overwritten in place.
            xmlWriter = XmlWriter.Create(workbookName, xmlWriterSettings);
            workbookXml.Save(xmlWriter);
            xmlWriter.Close();
            xmlWriter.Flush();


        }

        /// <summary>
        /// Same path-creation logic as RmlOverrideHelper.createMissingNode: missing segments of the
        /// plain slash path are added one level at a time, and the first element the full path
        /// selects is returned.
        /// </summary>
        public XElement createMissingNode(XElement node, string Xpath)
        {
            if (!node.XPathSelectElements(Xpath).Any())
            {
                string[] tags = Xpath.Split('/');
                string stepPath = ".";
                string stepNext = "";
                XElement dummy = node;
                foreach (string tk in tags)
                {
                    stepNext = stepPath + "/" + tk;
                    if (!node.XPathSelectElements(stepNext).Any())
                    {
                        dummy.Add(new XElement(tk));
                    }
                    dummy = dummy.Element(tk);
                    stepPath = stepNext;
                }

            }

            return node.XPathSelectElement(Xpath);


        }
    }

    #endregion

}
