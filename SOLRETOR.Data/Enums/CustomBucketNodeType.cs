/*
 * Node kinds of a custom bucket tree: root, name, key and value.
 */
namespace SOLRETOR.Data.Enums
{
    public enum CustomBucketNodeType
    {
        Root,
        Name,
        Key,
        Value
    }
}
