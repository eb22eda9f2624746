/*
 * Kinds of database connection; Unknown is zero and is the default.
 */
using System.ComponentModel;

namespace SOLRETOR.Data.Enums
{
    public enum DBConnectionType
    {
        Unknown,

        [Description("CSV")]
        CSV,

        [Description("OLEDB")]
        OLEDB
    }
}
