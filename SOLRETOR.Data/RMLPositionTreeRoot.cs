using System.Xml.Serialization;

namespace SOLRETOR.Data
{
    /// <summary>
    /// Describes RML Position tree root
    /// </summary>
    public class RMLPositionTreeRoot
    {
        /// <summary>
        /// There is no default, so this is null until assigned.
        /// </summary>
        public string PositionName
        {
            get;
            set;
        }
    }
}
