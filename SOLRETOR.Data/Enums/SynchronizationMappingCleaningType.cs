/*
 * Parts of a mapping that can be cleaned during synchronization.
 */
namespace SOLRETOR.Data.Enums
{
    public enum SynchronizationMappingCleaningType
    {
        MappingTree,
        CustomBucketValue,
        CustomBucketDimension,
        FilterExpression,
        CalculatedField,
        LookUpRule
    }
}
