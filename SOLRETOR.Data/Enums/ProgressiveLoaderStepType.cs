/*
 * Names the steps of a progressive loader, from reading the file header to checking license
 * features.
 */
namespace SOLRETOR.Data.Enums
{
    /// <summary>
    /// Values are implicit and run from zero in declaration order.
    /// </summary>
    public enum ProgressiveLoaderStepType
    {
        LoadFileHeader,
        ValidateInputSourceFileLocked,
        LoadMappingDO,
        LoadDataFromInputSource,
        ValidateInputSourceConsistency,
        LoadRMLSchemaConfiguration,
        LoadLayout,
        CopyEnvironmentSettings,
        FixPostProcessRulesConfiguration,
        CheckLicenseFeatures
    }
}
