using System.Collections.Generic;
using System.Linq;

namespace SOLRETOR.Data
{
    /// <summary>
    /// Olds RMLPositionsTree objects
    /// </summary>
    public class RMLSchemaPositionsTree
    {
        public RMLSchemaPositionsTree()
        {
            Positions = new Dictionary<RMLPositionTreeRoot, List<RMLPositionTreeNode>>();
        }      

        /// <summary>
        /// Serialized tree collections
        /// </summary>
        public Dictionary<RMLPositionTreeRoot, List<RMLPositionTreeNode>> Positions
        {
            get;
            set;
        }

        /// <summary>
        /// Returns positionlist by the position name
        /// </summary>
        /// <param name="positionName"></param>
        /// <returns></returns>
        public List<RMLPositionTreeNode> GetPositionsListByPositionName(string positionName)
        {
            // When several roots share the name, which one wins depends on dictionary enumeration
            // order. The stored list itself is returned, so changes to it change the tree.
            IEnumerable<KeyValuePair<RMLPositionTreeRoot, List<RMLPositionTreeNode>>> items = Positions.Where(positionItem => positionItem.Key.PositionName == positionName);
            if (items == null || items.Count() == 0)
            {
                // null, not an empty list, for an unknown name.
                return null;
            }
            return items.First().Value;
        }

        /// <summary>
        /// Returns configuration item by position type and node name
        /// </summary>
        /// <param name="positionName">Position name such as GeneralIngredientPosition</param>
        /// <param name="nodeName">Node name such as Description</param>
        /// <returns></returns>
        public RMLPositionTreeNode GetNodeDescriptionByTypeIDAndNodeName(string positionName, string nodeName)
        {
            
            // null when no root has the name or its list has no node whose NodeType equals
            // nodeName; comparison is exact and case-sensitive.
            RMLPositionTreeRoot nodeRoot = Positions.Keys.Where(o => o.PositionName == positionName).FirstOrDefault();
            if (nodeRoot == null)
            {
                return null;
            }
            // The first node in list order wins if several share the NodeType.
            return Positions[nodeRoot].Where(o => o.NodeType == nodeName).FirstOrDefault();
        }
    }
}
