/*
 * Post-process rule kinds, each with a Description for display.
 */
using System.ComponentModel;

namespace SOLRETOR.Data.Enums
{
    public enum PostProcessRuleType
    {
        /// <summary>
        /// Numbering starts at 1, so zero names no rule.
        /// </summary>
        [Description("Reduce if empty")]
        ReduceIfEmptyRule = 1,

        [Description("Value equals")]
        ExpressionRule = 2
    }
}
