/*
 * Describes one node of a position tree that is stored as a flat list, where each node points to
 * its parent through ParentID and carries flags and a validation level shown in a property grid
 * under "Item Settings". Two static builders walk those parent links to give each node a
 * slash-separated path made of NodeType values, one keyed by node and one keyed by path.
 * GetDisplayNameForMappingTree picks the label used in the mapping tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using SOLRETOR.Data.Enums;

namespace SOLRETOR.Data
{
    /// <summary>
    /// Describes RML Position Tree node
    /// </summary>
    public class RMLPositionTreeNode
    {
        /// <summary>
        /// Matched against other nodes' ParentID by the path builders; hidden from the property
        /// grid.
        /// </summary>
        [Browsable(false)]
        public int ID
        {
            get;
            set;
        }
        /// <summary>
        /// Null marks a root; the path builders stop climbing there and leave the root's NodeType
        /// out of the paths of its descendants.
        /// </summary>
        [Browsable(false)]
        public int? ParentID
        {
            get;
            set;
        }
        /// <summary>
        /// Get full node path (e.g. "BatchLeader/ProcessStageMarker")
        /// </summary>
        [Category("Item Settings")]
        [Description("Type")]
        public string NodeType
        {
            get;
            set;
        }

        [Description("MappingTreeDisplayName")]
        [Category("Item Settings")]
        public string MappingTreeDisplayName
        {
            get;
            set;
        }

        [Description("IsObligatory")]
        [Category("Item Settings")]
        public bool IsObligatory
        {
            get;
            set;
        }

        [Category("Item Settings")]

        [Description("IsUsedForMapping")]
        public bool IsUsedForMapping 
        {
            get; 
            set;
        }

        [Description("IsMultipleInstances")]
        [Category("Item Settings")]
        public bool IsMultipleInstances
        {
            get;
            set;
        }

        [Description("IsRequireExpansion")]
        [Category("Item Settings")]
        public bool IsRequireExpansion
        {
            get;
            set;
        }

        [Browsable(false)]
        public int RelativePositionForThisLevel { get; set; }

        [Description("IsUnary")]
        [Category("Item Settings")]
        public bool IsUnary { get; set; }

        [Description("IsRestricted")]
        [Category("Item Settings")]
        public bool IsRestricted { get; set; }

        [Category("Item Settings")]
        [Description("IsActive")]
        public bool IsActive { get; set; }

        [Category("Item Settings")]
        [Description("IsInUnaryGroup")]
        public bool IsInUnaryGroup { get; set; }

        [Category("Item Settings")]
        [Description("IsBelongToParent")]
        public bool IsBelongToParent { get; set; }
        
        [Description("IsApplyMappingToAll")]
        [Category("Item Settings")]
        public bool IsApplyMappingToAll { get; set; }

        [Category("Item Settings")]
        [Description("IsVisible")]
        public bool IsVisible { get; set; }

        [Category("Item Settings")]
        [Description("IsDependencyRule")]
        public bool HasDependencyRule { get; set; }

        [Description("ValidationType")]
        [Category("Item Settings")]
        public ValidationLevelType ValidationLevel { get; set; }

        [Description("Description")]
        [Category("Item Settings")]
        public string Description 
        { 
            get; 
            set; 
        }
             
        [Browsable(false)]
        public string TreeItemValue
        {
            get;
            set;
        }
        [Browsable(false)]
        public string TreeItemType
        {
            get;
            set;
        }
        /// <summary>
        /// Maps each node to its path by climbing ParentID links with a linear search of the same
        /// list, so the list must hold every ancestor or the step after a failed search throws a
        /// NullReferenceException. Paths skip the root: for root R (ID 1), A (ID 2, parent 1) and B
        /// (ID 3, parent 2), B gets "A/B", A gets "A" and R gets "R".
        /// </summary>
        public static Dictionary<RMLPositionTreeNode, string> BuildXSLTPathSchema(List<RMLPositionTreeNode> configItemsByPositionName)
        {
            Dictionary<RMLPositionTreeNode, string> dic = new Dictionary<RMLPositionTreeNode, string>();
            foreach (RMLPositionTreeNode item in configItemsByPositionName)
            {
                RMLPositionTreeNode ci = item;
                int? pid = ci.ParentID;
                string xmlPath = ci.NodeType;
                // Parent links must end at a node whose ParentID is null, or this loop does not
                // stop.
                while (pid != null)
                {
                    RMLPositionTreeNode parent = null;
                    foreach (RMLPositionTreeNode candidate in configItemsByPositionName)
                    {
                        if (candidate.ID == pid && pid != null)
                        {
                            parent = candidate;
                            break;
                        }
                    }
                    // Steps up one level; ci then holds the parent, whose ParentID decides whether
                    // the climb continues.
                    ci = parent;
                    pid = ci.ParentID;
                    if (pid != null)
                    {
                        xmlPath = string.Format("{0}/{1}", parent.NodeType, xmlPath);
                    }
                }
                // Keys compare by reference, so passing the same node instance twice makes Add
                // throw an ArgumentException.
                dic.Add(item, xmlPath);
            }
            return dic;
        }

        /// <summary>
        /// Builds the same paths as BuildXSLTPathSchema with path and node swapped, giving a lookup
        /// from path to node.
        /// </summary>
        public static Dictionary<string,RMLPositionTreeNode> BuildXSLTPathSchemaStringToNode(List<RMLPositionTreeNode> configItemsByPositionName)
        {
            Dictionary<string, RMLPositionTreeNode> dic = new Dictionary<string, RMLPositionTreeNode>();
            foreach (RMLPositionTreeNode item in configItemsByPositionName)
            {
                RMLPositionTreeNode ci = item;
                int? pid = ci.ParentID;
                string xmlPath = ci.NodeType;
                while (pid != null)
                {
                    RMLPositionTreeNode parent = null;
                    foreach (RMLPositionTreeNode candidate in configItemsByPositionName)
                    {
                        if (candidate.ID == pid && pid != null)
                        {
                            parent = candidate;
                            break;
                        }
                    }
                    ci = parent;
                    pid = ci.ParentID;
                    if (pid != null)
                    {
                        xmlPath = string.Format("{0}/{1}", parent.NodeType, xmlPath);
                    }
                }
                // Two nodes that end with the same path, such as two children of one parent
                // sharing a NodeType, make Add throw an ArgumentException.
                dic.Add(xmlPath, item);
            }
            return dic;
        }

        /// <summary>
        /// Returns MappingTreeDisplayNode to use in MappingTree
        /// </summary>
        /// <returns>MappingTreeDisplayNode if defined, or TypeName by default</returns>
        public string GetDisplayNameForMappingTree()
        {
            // A null or empty MappingTreeDisplayName falls back to NodeType, so a node with no
            // display name still shows its type.
            if (string.IsNullOrEmpty(MappingTreeDisplayName))
            {

                return NodeType;
            }
            return MappingTreeDisplayName;
        }
    }
}
