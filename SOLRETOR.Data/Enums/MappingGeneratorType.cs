/*
 * Mapping generator kinds; only the RML3 generator has a member.
 */
using System.ComponentModel;

namespace SOLRETOR.Data.Enums
{
    public enum MappingGeneratorType
    {
        [Description("RML3 Mapping Generator")]
        RML3MappingGeneratorType
    }
}
