using System.Collections.Generic;
using SOLRETOR.Data.Enums;

namespace SOLRETOR.Data
{

    /// <summary>
    /// Contains Dependency Rules for specific Positiontype
    /// </summary>
    public class RMLSchemaDependencyRules
    {
        /// <summary>
        /// List of dependency rules
        /// </summary>        
        public List<RMLSchemaDependencyRule> Rules
        {
            get;
            private set;
        }

        public RMLSchemaDependencyRules()
        {
            // Rules is never null after construction and is empty when no rules exist.
            Rules = new List<RMLSchemaDependencyRule>();
        }

        /// <summary>
        /// Adds dependency rule
        /// </summary>
        /// <param name="rule">Rule to add</param>
        public void AddRule(RMLSchemaDependencyRule rule)
        {
            // Rules keep insertion order. Duplicates and null are accepted.
            Rules.Add(rule);
        }
    }

    
}
