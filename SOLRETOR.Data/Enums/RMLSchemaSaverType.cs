/*
 * Ways to save an RML schema, with the same members as the loader enum.
 */
namespace SOLRETOR.Data.Enums
{
    public enum RMLSchemaSaverType
    {
        HardcodeScheme,
        CustomXMLScheme,
        RML3Scheme
    }
}
