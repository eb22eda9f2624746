/*
 * Credit exposure layers, each with a Description label as its display text.
 */
using System.ComponentModel;

namespace SOLRETOR.Data.Enums
{
    public enum LayerType
    {
        [Description("Net Credit Exposure")]
        All,

        /// <summary>
        /// All is zero and is the default.
        /// </summary>
        [Description("Net Credit Exposure (Holdings)")]
        Holdings,

        [Description("Net Credit Exposure (Securities)")]
        Securities
    }
}
