using System.Collections.Generic;
using System.Xml.Serialization;

namespace SOLRETOR.Data
{
    /// <summary>
    /// Somehow describes LookUp rules for data source binding sample
    /// </summary>
    [XmlRoot(ElementName = "lookUpRule")]
    public class LookUpRule
    {
        /// <summary>
        /// Name of the column to add
        /// </summary>
        [XmlAttribute("columnNameToAdd")]
        public string ColumnNameToAdd
        {
            // Every rule field is an XML attribute. An attribute missing from the document leaves
            // its property null.
            get;
            set;
        }

        /// <summary>
        /// RealColumnNameToAdd (for akward cases)
        /// </summary>
        [XmlAttribute("columnNameToAddRaw")]
        public string ColumnNameToAddRaw
        {
            // Each Raw attribute is a separate value from its plain counterpart. Neither one is
            // derived from the other here.
            get;
            set;
        }

        /// <summary>
        /// Defines along which source (column) will the lookup be performed
        /// </summary>
        [XmlAttribute("dataSourceBindingColumnName")]
        public string DataSourceBindingColumnName
        {
            get;
            set;
        }

        /// <summary>
        /// RealDataSourceBindingColumnName (for akward cases)
        /// </summary>
        [XmlAttribute("dataSourceBindingColumnNameRaw")]
        public string DataSourceBindingColumnNameRaw
        {
            get;
            set;
        }

        /// <summary>
        /// Column name to look-up value in the lookup source by
        /// </summary>
        [XmlAttribute("lookUpKey")]
        public string LookUpKey
        {
            get;
            set;
        }

        /// <summary>
        /// RealColumnName to look-up value in the lookup source by
        /// </summary>
        [XmlAttribute("lookUpKeyRaw")]
        public string LookUpKeyRaw
        {
            get;
            set;
        }


        /// <summary>
        /// Column name what to add after lookup has been perfomed
        /// </summary>
        [XmlAttribute("lookUpValue")]
        public string LookUpValue
        {
            get;
            set;
        }

        /// <summary>
        /// RealColumnName what to add after lookup has been performed
        /// </summary>
        [XmlAttribute("lookUpValueRaw")]
        public string LookUpValueRaw
        {
            get;
            set;
        }

        /// <summary>
        /// Source to perform lookup (e.g. query)
        /// </summary>
        [XmlAttribute("lookUpSource")]
        public string LookUpSource
        {
            // This is a plain string with no check against any known source.
            get;
            set;
        }


        /// <summary>        
        /// Source type that should be used in the LookUp
        /// </summary>
        [XmlAttribute("sourceType")]
        public string SourceType
        {
            // This is a free string rather than a DBConnectionType, so unrecognised values are
            // kept as read.
            get;
            set;
        }
    }
    
    /// <summary>
    /// Defines LookUpRules
    /// </summary>
    [XmlRoot(ElementName="lookUpRules")]
    public class LookUpRulesGroup
    {
        
        /// <summary>
        /// Lookup rules for single data source (e.g. DES)
        /// </summary>
        [XmlElement("lookUpRule")]
        public List<LookUpRule> LookUpRules
        {
            // Without a wrapper element, each rule is written as a repeated lookUpRule child
            // directly under lookUpRules.
            get;
            set;
        }

        public LookUpRulesGroup()
        {
            // The list starts empty, so a new group has no rules and enumerates without a null
            // check. It is null only if a caller sets it to null.
            LookUpRules = new List<LookUpRule>();
        }
    }
}
