using System.Collections.Generic;
using SOLRETOR.Data.Enums;

namespace SOLRETOR.Data
{
    /// <summary>
    /// Describes MappingRule for ApplyToAll Mapping Facilities
    /// </summary>
    public class RMLSchemaApplyToAllMappingRules
    {        
        /// <summary>
        /// List of ApplyToAll mapping rules
        /// </summary>        
        public List<RMLSchemaApplyToAllMappingRule> Rules
        {
            get;
            private set;
        }

        public RMLSchemaApplyToAllMappingRules()
        {
            Rules = new List<RMLSchemaApplyToAllMappingRule>();
        }

        /// <summary>
        /// Adds ApplyToAll mapping rule
        /// </summary>
        /// <param name="rule">Rule to add</param>
        public void AddRule(RMLSchemaApplyToAllMappingRule rule)
        {
            // Rules are appended without a duplicate check. Lookup returns the first rule whose
            // path matches ignoring case, so a later duplicate is never found.
            Rules.Add(rule);
        }
    }

    public class RMLSchemaApplyToAllMappingRule
    {
        /// <summary>
        /// Path to RML where mapping must be applied
        /// </summary>
        public string XSLTPath
        {
            get;
            set;
        }

        public string XSLTPathToValue
        {
            get;
            set;
        }
        
        /// <summary>
        /// Type of mapping. Defines which XSLT to use
        /// </summary>
        public ApplyMappingToAllType RuleType
        {
            get;
            set;
        }

        /// <summary>
        /// This overwrites all three properties of this instance. No collection is changed.
        /// </summary>
        public void AddApplyToAllMappingRule(string xsltPath, string xsltPathToValue, ApplyMappingToAllType ruleType)
        {
            XSLTPath = xsltPath;
            RuleType = ruleType;
            XSLTPathToValue = xsltPathToValue;
        }

        /// <summary>
        /// Only the path is replaced. RuleType and XSLTPathToValue keep their earlier values.
        /// </summary>
        public void AddPath(string path)
        {
            XSLTPath = path;
        }
    }
}
