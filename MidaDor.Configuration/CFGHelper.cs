/*
 * Reads SeriesType elements from an XML document into lookup tables keyed by series name: the
 * inner texts of the Meta children, a single Obs text and the series file name. The constructor
 * creates the tables and InitFromXMLNode fills them. GDFConfiguration calls InitFromXMLNode once
 * after loading its file and exposes the same table instances.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace MidaDor.Configuration
{
    // This class holds some useful code for handling the xml sections in the configuration file
    public class CFGHelper
    {
        const string SERIES_TYPE_SECTION = "SeriesType";
        const string SERIES_TYPE_NAME_SECTION = "SeriesTypeName";
        const string SERIES_FILE_NAME_SECTION = "SeriesFileName";
        const string META_ATTRIBUTES_SECTION = "Meta";
        const string OBS_ATTRIBUTES_SECTION = "Obs";
        const string ATTRIBUTE_TYPE_SECTION = "AttributeType";


        /// <summary>
        /// Maps series name to a List&lt;string&gt; of the Meta children's inner texts, in document
        /// order.
        /// </summary>
        public Hashtable MetaAttributeTypes { get; set; }
        public Hashtable ObsAttributeTypes { get; set; }
        /// <summary>
        /// A new list is made for each series, so after loading this holds the last series' Meta
        /// texts, the same instance stored for it in MetaAttributeTypes.
        /// </summary>
        public List<string> AttributeTypes { get; set; }
        public List<string> SeriesTypes { get; set; }
        public Hashtable HashSeriesTypes { get; set; }

        public CFGHelper()
        {
            MetaAttributeTypes = new Hashtable();
            ObsAttributeTypes = new Hashtable();
            AttributeTypes = new List<string>();
            HashSeriesTypes = new Hashtable();
        }

        /// <summary>
        /// Each SeriesType element must contain SeriesTypeName, SeriesFileName, Meta and Obs
        /// children. If one is missing, SelectSingleNode returns null and the next member access
        /// throws.
        /// </summary>
        public void InitFromXMLNode(XmlDocument xmlDoc)
        {
            string SeriesName = string.Empty;
            string FileName = string.Empty;
            string ObsValue = string.Empty;
            // reset it
            MetaAttributeTypes.Clear();
            XmlNodeList seriesTypes = xmlDoc.GetElementsByTagName(SERIES_TYPE_SECTION);
            
            // An empty document yields no elements, so the tables stay empty.
            if (seriesTypes.Count == 0)
            {
                // nothing to read
                return;
            }
            // retrieve series and their meta attributes
            foreach(XmlNode series in seriesTypes)
            {
                SeriesName = series.SelectSingleNode(SERIES_TYPE_NAME_SECTION).InnerText;
                FileName = series.SelectSingleNode(SERIES_FILE_NAME_SECTION).InnerText;
                AttributeTypes = new List<string>();
                XmlNode attrNode = series.SelectSingleNode(META_ATTRIBUTES_SECTION);

                for (int i = 0; i < attrNode.ChildNodes.Count; i++)
                {
                    XmlNode attr = attrNode.ChildNodes[i];
                    AttributeTypes.Add(attr.InnerText);
                }
                // Hashtable.Add throws ArgumentException if two SeriesType elements share a name,
                // which stops the load with earlier series already added.
                MetaAttributeTypes.Add(SeriesName, AttributeTypes);

                // retrieve Obs Value
                attrNode = series.SelectSingleNode(OBS_ATTRIBUTES_SECTION);

                // the last child wins
                for (int i = 0; i < attrNode.ChildNodes.Count; i++)
                {
                    XmlNode attr = attrNode.ChildNodes[i];
                    // For example, with Obs children <a>X</a><b>Y</b>, ObsValue ends as "Y".
                    ObsValue = attr.InnerText;
                }
                ObsAttributeTypes.Add(SeriesName, ObsValue);

                HashSeriesTypes.Add(SeriesName, FileName);
            }
        }
    }
}
