/*
 * Stores unary groups as lists of XSLT paths: RMLSchemaUnaryPositionGroups collects groups, and
 * each RMLSchemaUnaryPositionGroup collects the paths added to it through AddPath.
 */
using System.Collections.Generic;

namespace SOLRETOR.Data
{
    public class RMLSchemaUnaryPositionGroup
    {
        /// <summary>
        /// List of XSLT Paths to RML for UnaryGroup
        /// </summary>
        public List<string> XSLTPathsToUnaryItems
        {
            get;
            private set;
        }

        public RMLSchemaUnaryPositionGroup()
        {            
            XSLTPathsToUnaryItems = new List<string>();
        }

        /// <summary>
        /// Appends without checking for duplicates or null, and paths keep the case they are given.
        /// </summary>
        public void AddPath(string path)
        {
            XSLTPathsToUnaryItems.Add(path);
        }
    }
    /// <summary>
    /// Defines the list of unary position groups
    /// </summary>   

    public class RMLSchemaUnaryPositionGroups
    {
        public List<RMLSchemaUnaryPositionGroup> Groups
        {
            get;
            private set;
        }

        public RMLSchemaUnaryPositionGroups()
        {
            Groups = new List<RMLSchemaUnaryPositionGroup>();
        }

        /// <summary>
        /// Groups keep the order in which they are added.
        /// </summary>
        public void AddGroup(RMLSchemaUnaryPositionGroup group)
        {
            Groups.Add(group);
        }
    }
}
