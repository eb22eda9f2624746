/*
 * Holds the add-in's settings (user fields, log file paths, drill-down choices, field names and
 * enriched log column names) and converts them to and from XML text with XmlSerializer, rooted at
 * a LogReaderConfiguration element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace LogReaderAddIn
{
    [XmlRoot(ElementName = "LogReaderConfiguration")]
    public class LogReaderConfiguration
    {
        
        public List<string> UserFields {  get; set; }
        public string RawLogFilePath { get; set; }
        public string EnrichedLogFilePath { get; set; }        
        public string DrillDown1 { get; set; }
        public string DrillDown2 { get; set; }
        public string InstrumentTypeFieldName { get; set; }
        public string PositionNameFieldName { get; set; }

        public List<string> EnrichedLogColumnNames { get; set; }

        /// <summary>
        /// Both lists start empty rather than null, so callers can add to them directly.
        /// XmlSerializer relies on this public parameterless constructor.
        /// </summary>
        public LogReaderConfiguration()
        {
            UserFields = new List<string>();
            EnrichedLogColumnNames = new List<string>();
        }

        public static LogReaderConfiguration GetDefaultConfiguration()
        {
            // Every string property stays null and both lists are empty.
            return new LogReaderConfiguration();
        }

        public static string SerializeToString(LogReaderConfiguration configuration)
        {
            XmlSerializer xs = new XmlSerializer(typeof(LogReaderConfiguration));
            XmlNode configurationNode = null;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                try
                {
                    // Serialization failures surface as InvalidOperationException and make the
                    // method return null.
                    xs.Serialize(memoryStream, configuration);
                }

                catch (System.InvalidOperationException)
                {
                    return null;
                }

                // The stream is rewound and reloaded so that only the root element's OuterXml is
                // returned, without the XML declaration.
                memoryStream.Position = 0;
                XmlDocument doc = new XmlDocument();
                doc.Load(memoryStream);
                configurationNode = doc.DocumentElement;
            }
            return configurationNode.OuterXml;
        }

        public static LogReaderConfiguration DeserializeFromString(string configXMLString)
        {
            XmlSerializer xs = new XmlSerializer(typeof(LogReaderConfiguration));
            LogReaderConfiguration instance = null;
            using (TextReader tr = new StringReader(configXMLString))
            {
                // Malformed XML or an unexpected root element makes Deserialize throw
                // InvalidOperationException; this method does not catch it.
                instance = (LogReaderConfiguration)xs.Deserialize(tr);
            }
            return instance;
        }
    }
}
