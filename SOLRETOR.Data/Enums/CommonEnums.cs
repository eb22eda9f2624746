/*
 * Enums that classify mapping validation rules, issue severities and issue sources, plus field
 * kinds and dependency states and items. The values are implicit and run from zero in declaration
 * order, so the first member of each is its default.
 */
using System;

namespace SOLRETOR.Data.Enums
{
    [Flags]
    public enum MappingValidationRuleType
    {
        ObligatoryItemsMapping,

        FilterExpressionsNotEmpty,

        FilterExpressionItemsNotEmpty,

        ObligatoryGlobalCustomBucketMapping,

        LookUpRuleIssue
    }

    [Flags]
    public enum MappingValidationIssueType
    {
        Success,

        Warning,

        Error
    }

    [Flags]
    public enum MappingValidationIssueSource
    {
        MappingTree,

        FilteringExpressions,

        FilteringExpressionRules,

        GlobalCustomBuckets,

        LookUpRule
    }

    public enum FieldType
    {
        SourceField,
        CalculatedField,
        LookUpRule
    }


    /// <summary>
    /// Has a single member, Checked, which is also its zero default.
    /// </summary>
    public enum DependencyState
    {
        Checked
    }

    public enum DependencyItemType
    {
        IsVisible,
        IsObligatory
    }


}
