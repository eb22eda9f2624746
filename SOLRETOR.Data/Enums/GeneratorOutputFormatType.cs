/*
 * Output formats for the generator, each with a Description attribute giving its display text.
 */
using System.ComponentModel;

namespace SOLRETOR.Data.Enums
{
    public enum GeneratorOutputFormatType
    {
        /// <summary>
        /// Implicit values run from zero in declaration order, so inserting a member renumbers the
        /// ones after it.
        /// </summary>
        [Description("Rule Modeler 3.x")]
        OutputFormatRML3,

        [Description("Rule Modeler 4.x Holdings")]
        OutputFormatRM3DPlain,

        [Description("Rule Modeler 4.x Holdings")]
        OutputFormatRML4Holdings,

        [Description("Rule Modeler 4.x Securities")]
        OutputFormatRML4Securities
    }
}
