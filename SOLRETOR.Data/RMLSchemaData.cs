using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SOLRETOR.Data
{
    /// <summary>
    /// Contains Ruleset for files and mapping facilities
    /// </summary>
    public class RMLSchemaData
    {
        public RMLSchemaData()
        {
            // A new instance and a cleared instance start in the same state.
            Clear();
        }

        public void Clear()
        {
            // New objects replace the old ones rather than being emptied, so references taken
            // before Clear keep the old content. ConfigurationVersion is not reset.
            PositionsTree = new RMLSchemaPositionsTree();
            PositionGroups = new Dictionary<string, RMLSchemaUnaryPositionGroups>();
            ApplyMappingToAllRules = new Dictionary<string, RMLSchemaApplyToAllMappingRules>();
            RMLSchemaConfiguration = new RMLSchemaConfiguration();
            // These dictionaries use the default comparer, so position type names are matched
            // case-sensitively. Paths below are matched ignoring case.
            DependencyRules = new Dictionary<string, RMLSchemaDependencyRules>();
        }

        /// <summary>
        /// RMLSchemaConfiguration version. Version 1 is used then there are now limitations on mapping (mapping allowed to all fields). Version 2 is used when mapping restrictions have appeared.
        /// </summary>
        public int ConfigurationVersion
        {
            // This defaults to 0 until set.
            get;
            set;
        }

        /// <summary>
        /// Schema with RML Position tree
        /// </summary>
        public RMLSchemaPositionsTree PositionsTree
        {
            get;
            set;
        }

        /// <summary>
        /// List of RMLSchemaUnaryPositionGroups. Each  in position group corresponds to unary position type
        /// </summary>
        public Dictionary<string, RMLSchemaUnaryPositionGroups> PositionGroups
        {
            get;
            set;
        }

        /// <summary>
        /// Defines rule that should be applied when mapping item is multiply
        /// </summary>
        public Dictionary<string, RMLSchemaApplyToAllMappingRules> ApplyMappingToAllRules
        {
            get;
            set;
        }
        /// <summary>
        /// Contains dependency rules indexed with according positions
        /// </summary>
        public Dictionary<string, RMLSchemaDependencyRules> DependencyRules
        {
            get;
            set;
        }
        /// <summary>
        /// Contains configuration for mapping items
        /// </summary>
        public RMLSchemaConfiguration RMLSchemaConfiguration { get; set; }

        /// <summary>
        /// If mapping item is unary, returns unary group that contains this item
        /// </summary>
        /// <param name="positionTypeName">Position type (name) of schema</param>
        /// <param name="xsltPath">Path to mapping item</param>
        /// <returns></returns>
        public RMLSchemaUnaryPositionGroup GetUnaryPositionGroupForMappingTreeItem(string positionTypeName, string xsltPath)
        {
            //Contains mapping for given position type
            if (!PositionGroups.ContainsKey(positionTypeName))
            {
                // Null means the position type has no unary groups. Callers must check for it.
                return null;
            }

            RMLSchemaUnaryPositionGroups unaryGroups = PositionGroups[positionTypeName];

            foreach (var group in unaryGroups.Groups)
            {
                foreach (var item in group.XSLTPathsToUnaryItems)
                {
                    // Comparison ignores case, and the first group listing the path wins. A null
                    // xsltPath throws once any item is compared.
                    if (item.ToLower() == xsltPath.ToLower())
                    {
                        return group;
                    }
                }
            }
            // Null here means no group lists this path.
            return null;
        }

        /// <summary>
        /// If mapping item defines apply to all rule, return this rule
        /// </summary>
        /// <param name="positionTypeName">Position type (name) of schema</param>
        /// <param name="xsltPath">Path to mapping item</param>
        /// <returns></returns>
        public RMLSchemaApplyToAllMappingRule GetApplyToAllMappingRulesForMappingTreeItem(string positionTypeName, string xsltPath)
        {
            //Contains mapping for given position type
            if (!ApplyMappingToAllRules.ContainsKey(positionTypeName))
            {
                // Null means the position type has no apply-to-all rules.
                return null;
            }

            RMLSchemaApplyToAllMappingRules applyRules = ApplyMappingToAllRules[positionTypeName];

            foreach (var item in applyRules.Rules)
            {
                // Every stored rule needs a non-null XSLTPath, or this comparison throws
                // NullReferenceException.
                if (item.XSLTPath.ToLower() == xsltPath.ToLower())
                {
                    return item;
                }
            }
            return null;
        }


    }
}
