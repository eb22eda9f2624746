using System.Collections.Generic;

namespace SOLRETOR.Data
{
    /// <summary>
    /// Contains some support data to perform positions multiplication (e.g. LookUpRules not work)
    /// </summary>
    public class PositionItemMultiplicationData
    {
        /// <summary>
        /// DataRow from ProductLot DataView binded to position (including data row mappings)
        /// </summary>
        public RSTranslatorControllerStateDO.WorkingPositionsRow WorkingPosition
        {
            get;
            private set;
        }
        /// <summary>
        /// Contains Dictionary RMLPath,Value for manual substitution (e.g. LookUp rules not worked and you need to get values manually)
        /// </summary>
        public Dictionary<string, string> SubstitutionPairs
        {
            get;
            private set;
        }

        /// <summary>
        /// The row is kept by reference without a null check.
        /// </summary>
        public PositionItemMultiplicationData(RSTranslatorControllerStateDO.WorkingPositionsRow referenceRow)
        {
            WorkingPosition = referenceRow;
            // Every instance starts with an empty substitution set.
            SubstitutionPairs = new Dictionary<string, string>();
        }

        /// <summary>
        /// Adds RMLPath,Value substitution pair to SubstitutionPairs
        /// </summary>
         /// <param name="xsltPath">Path defined in XSLT</param>        
        /// <param name="value">Value to be substituted</param>
        public void AddSubstitutionPair(string xsltPath, string value)
        {
            // Dictionary.Add throws ArgumentException for a path that was already added. Keys are
            // case-sensitive, so paths differing only by case become separate entries.
            SubstitutionPairs.Add(xsltPath, value);
        }
    }
}
