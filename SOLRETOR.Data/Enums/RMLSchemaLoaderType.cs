/*
 * Ways to load an RML schema: hard-coded, custom XML or RML3.
 */
namespace SOLRETOR.Data.Enums
{
    public enum RMLSchemaLoaderType
    {
        HardcodeScheme,
        CustomXMLScheme,
        RML3Scheme
    }
}
