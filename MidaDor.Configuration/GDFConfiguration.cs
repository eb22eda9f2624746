/*
 * Loads the GDF XML configuration and exposes the series tables parsed by CFGHelper. It prefers
 * the copy under the common application-data folder and falls back to the relative path. Loading
 * happens once, in the constructor, so a missing or broken file surfaces there.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using SOLRETOR.Common.Helpers;

namespace MidaDor.Configuration
{
    public class GDFConfiguration
    {
        private const string GDF_CONFIG_FILE = @"Configuration\GDF.Config.xml";

        CFGHelper cfgHelper = null;

        /// <summary>
        /// Returns the helper's own table, so callers see, and can change, the instance that was
        /// loaded.
        /// </summary>
        public Hashtable MetaAttributeTypes
        {
            get { return cfgHelper.MetaAttributeTypes; }
            private set { }
        }

        public Hashtable ObsAttributeTypes
        {
            get { return cfgHelper.ObsAttributeTypes; }
            private set { }
        }

        public Hashtable SourceTypes
        {
            get { return cfgHelper.HashSeriesTypes; }
            private set { }
        }


        public GDFConfiguration()
        {
            cfgHelper = new CFGHelper();

            // load default configuration
            LoadConfigurations();
        }

        private void LoadConfigurations()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                
                // Load from config file if not use default config
                string configFile = AppDataPathHelper.AttachCommonAppDataFolderToSettings(GDF_CONFIG_FILE);
                // If neither file exists, the document stays empty and InitFromXMLNode leaves
                // every table empty instead of failing.
                if (File.Exists(configFile))
                {
                    xmlDoc.LoadXml(File.ReadAllText(configFile));
                }
                else if (File.Exists(GDF_CONFIG_FILE)) // get from installation folder
                {
                    // This relative path resolves against the process's current directory.
                    configFile = GDF_CONFIG_FILE;
                    xmlDoc.LoadXml(File.ReadAllText(configFile));
                }

                cfgHelper.InitFromXMLNode(xmlDoc);
            }
            catch (Exception ex)
            {
                // Only the original message is kept, whether the error came from reading the file,
                // parsing the XML or a missing element.
                throw new Exception("Error loading GDF Configuration: " + ex.Message);
            }
        }
    }
}
