/*
 * Lists the ways one mapping can be applied to a whole tree, including no mapping.
 */
namespace SOLRETOR.Data.Enums
{
    public enum ApplyMappingToAllType
    {
        NoMapping,
        ByPath,
        ByTreeItemValue,
        ReplaceWholeTree
    }
}
