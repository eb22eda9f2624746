using System.Collections.Generic;
using SOLRETOR.Data.Enums;

namespace SOLRETOR.Data
{
    /// <summary>
    /// All setters are private, so an item cannot change after construction.
    /// </summary>
    public class RMLSchemaDependencyItem
    {
        /// <summary>
        /// Path to CDP from XSLT
        /// </summary>
        public string TargetXSLTPath
        {
            get;
            private set;
        }
        /// <summary>
        /// Target item type should be enabled or disabled 
        /// </summary>
        public DependencyItemType Type
        {
            get;
            private set;
        }
        /// <summary>
        /// New required state of target item
        /// </summary>
        public bool Value
        {
            get;
            private set;
        }

        /// <summary>
        /// Arguments are stored without validation.
        /// </summary>
        public RMLSchemaDependencyItem(string targetXSLTPath, DependencyItemType type, bool value)
        {
            TargetXSLTPath = targetXSLTPath;
            Type = type;
            Value = value;
        }
    }
    /// <summary>
    /// Contains dependency rule for according element in DependencyRules
    /// </summary>
    public class RMLSchemaDependencyRule
    {
        /// <summary>
        /// Path to the source item of the dependency
        /// </summary>                
        public string SourcePath
        {
            get;
            private set;
        }

        public DependencyState State
        {
            get;
            private set;
        }

        public List<RMLSchemaDependencyItem> DependencyItems
        {
            get;
            private set;
        }

        /// <summary>
        /// The list is stored by reference, so later changes the caller makes to it show through
        /// DependencyItems.
        /// </summary>
        public RMLSchemaDependencyRule(string sourcePath, DependencyState state, List<RMLSchemaDependencyItem> dependencyItems)
        {
            SourcePath = sourcePath;
            State = state;
            // A null list is accepted and would make DependencyItems null.
            DependencyItems = dependencyItems;
        }
    }
}
