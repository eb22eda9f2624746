/*
 * Tests lookups over RMLSchemaData. It covers the positions tree keyed by root position name,
 * unary position groups and apply-to-all mapping rules keyed by type name and found by path, and
 * the static builders that turn a node list into XSLT-style paths. The constructor builds one
 * five-node tree for BondPosition, in which each node points to its parent by ParentID. It also
 * adds one group holding the path Instrument/Name and one rule holding Quantity, both under Bond.
 * Path matching for groups and rules ignores case, but a path must match in full.
 */
using System;
using System.Collections.Generic;
using SOLRETOR.Data;
using Xunit;

namespace SmallParsingPluginsSuite.Tests.SOLRETORData
{
    public class RMLSchemaLookUpTests
    {
        private readonly RMLSchemaData data = new RMLSchemaData();
        private readonly List<RMLPositionTreeNode> nodes = new List<RMLPositionTreeNode>();

        public RMLSchemaLookUpTests()
        {
            // Builds the tree: BondPosition (1) is the root, Instrument (2) and Quantity (5) hang
            // off it, Name (3) sits under Instrument, and Code (4) sits under Name.
            Node(1, null, "BondPosition");
            Node(2, 1, "Instrument");
            Node(3, 2, "Name").MappingTreeDisplayName = "Instrument name";
            Node(4, 3, "Code");
            Node(5, 1, "Quantity");
            // The root is keyed by its PositionName, and the value is the whole node list, root
            // included.
            data.PositionsTree.Positions.Add(new RMLPositionTreeRoot { PositionName = "BondPosition" }, nodes);

            var group = new RMLSchemaUnaryPositionGroup();
            group.AddPath("Instrument/Name");
            data.PositionGroups["Bond"] = new RMLSchemaUnaryPositionGroups();
            data.PositionGroups["Bond"].AddGroup(group);

            var rule = new RMLSchemaApplyToAllMappingRule();
            rule.AddPath("Quantity");
            data.ApplyMappingToAllRules["Bond"] = new RMLSchemaApplyToAllMappingRules();
            data.ApplyMappingToAllRules["Bond"].AddRule(rule);
        }

        [Fact]
        public void LooksUpPositionsGroupsRulesAndBuildsPaths()
        {
            var tree = data.PositionsTree;

            // Assert.Same rather than Equal, because the tree hands back the very list it was
            // given.
            Assert.Same(nodes, tree.GetPositionsListByPositionName("BondPosition"));
            // nodes[4] is the node with ID 5, found by its node name within BondPosition.
            Assert.Same(nodes[4], tree.GetNodeDescriptionByTypeIDAndNodeName("BondPosition", "Quantity"));
            // Lowercase "instrument" and uppercase "NAME" still match the stored path
            // Instrument/Name.
            Assert.Same(data.PositionGroups["Bond"].Groups[0], data.GetUnaryPositionGroupForMappingTreeItem("Bond", "instrument/NAME"));
            Assert.Same(data.ApplyMappingToAllRules["Bond"].Rules[0], data.GetApplyToAllMappingRulesForMappingTreeItem("Bond", "QUANTITY"));

            var paths = RMLPositionTreeNode.BuildXSLTPathSchema(nodes);
            // The root's path is its own name, but its children leave the root out. So Code, whose
            // parents are Name, Instrument and the root, becomes Instrument/Name/Code.
            Assert.Equal(new[] { "BondPosition", "Instrument", "Instrument/Name", "Instrument/Name/Code", "Quantity" },
                         nodes.ConvertAll(n => paths[n]));
            var byPath = RMLPositionTreeNode.BuildXSLTPathSchemaStringToNode(nodes);
            Assert.Same(nodes[3], byPath["Instrument/Name/Code"]);
            // A node with MappingTreeDisplayName set shows that name, and otherwise it falls back
            // to its NodeType.
            Assert.Equal("Instrument name", nodes[2].GetDisplayNameForMappingTree());
            Assert.Equal("Code", nodes[3].GetDisplayNameForMappingTree());
        }

        [Fact]
        public void UnknownNamesOrPathsFindNothing()
        {
            Assert.Null(data.PositionsTree.GetPositionsListByPositionName("EquityPosition"));
            Assert.Null(data.PositionsTree.GetNodeDescriptionByTypeIDAndNodeName("BondPosition", "Price"));
            // Instrument is only a prefix of the group's path, so it does not match.
            Assert.Null(data.GetUnaryPositionGroupForMappingTreeItem("Bond", "Instrument"));
            // Equity has no group or rule entry at all, so these lookups find nothing even for
            // paths that exist under Bond.
            Assert.Null(data.GetUnaryPositionGroupForMappingTreeItem("Equity", "Instrument/Name"));
            Assert.Null(data.GetApplyToAllMappingRulesForMappingTreeItem("Bond", "Instrument"));
            Assert.Null(data.GetApplyToAllMappingRulesForMappingTreeItem("Equity", "Quantity"));
        }

        [Fact]
        public void SamePathTwiceIsRefusedByPathSchema()
        {
            // A second Quantity under the root produces the same path as node 5.
            Node(6, 1, "Quantity");

            // The node-to-path map is keyed by node, so both Quantity nodes are kept, giving 6
            // entries.
            Assert.Equal(6, RMLPositionTreeNode.BuildXSLTPathSchema(nodes).Count);
            // The reverse map is keyed by path string, so the repeated Quantity path throws an
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => RMLPositionTreeNode.BuildXSLTPathSchemaStringToNode(nodes));
        }

        /// <summary>
        /// Adds each node to the shared list in call order, so for the constructor's nodes nodes[i]
        /// has ID i+1.
        /// </summary>
        private RMLPositionTreeNode Node(int id, int? parentId, string nodeType)
        {
            var node = new RMLPositionTreeNode { ID = id, ParentID = parentId, NodeType = nodeType };
            nodes.Add(node);
            return node;
        }
    }
}
