/*
 * Tests the shared position type lookup that is filled from name mapping items. Once it is filled,
 * a type can be found by id or by name, and an unknown key gives null. An item repeated with the
 * same id and the same name is accepted. A repeated id, or a repeated name under another id,
 * throws an Exception whose message names the later item. After such a refusal, the first item of
 * the clashing pair is still found and the second is not.
 */
using System;
using SOLRETOR.Data;
using Xunit;

namespace SmallParsingPluginsSuite.Tests.SOLRETORData
{
    // The proxy is a process-wide singleton: each test uses its own ids and names
    public class PostionTypeProxyTests
    {
        private readonly PostionTypeProxy proxy = PostionTypeProxy.Instance;

        [Fact]
        public void FilledFromConfigurationGivesTypesByIdAndName()
        {
            // 9001/ProxyBond appears twice with an identical id and name, and the fill must not
            // treat that as a duplicate.
            proxy.FillWithRMLSchemaConfiguration(new[] { Item(9001, "ProxyBond"), Item(9002, "ProxyEquity"), Item(9001, "ProxyBond") });

            var byId = proxy.GetPostionTypeByID(9002);
            var byName = proxy.GetPostionTypeByName("ProxyBond");

            Assert.Equal("ProxyEquity", byId.TypeName);
            Assert.Equal(9002, byId.TypeID);
            Assert.Equal("ProxyBond", byName.TypeName);
            Assert.Equal(9001, byName.TypeID);
        }

        [Fact]
        public void UnknownIdOrNameGivesNoType()
        {
            Assert.Null(proxy.GetPostionTypeByID(9099));
            Assert.Null(proxy.GetPostionTypeByName("ProxyUnknown"));
        }

        [Fact]
        public void DuplicateIdIsRefused()
        {
            var error = Assert.Throws<Exception>(() =>
                proxy.FillWithRMLSchemaConfiguration(new[] { Item(9011, "ProxyCash"), Item(9011, "ProxyLoan") }));

            // For an id clash, the message gives the id first and the later item's name in
            // parentheses.
            Assert.Equal("Error. ID 9011(ProxyLoan) is duplicated.", error.Message);
            // ProxyCash was taken in before the clash was found, so it is still returned by its
            // id.
            Assert.Equal("ProxyCash", proxy.GetPostionTypeByID(9011).TypeName);
        }

        [Fact]
        public void DuplicateNameIsRefused()
        {
            var error = Assert.Throws<Exception>(() =>
                proxy.FillWithRMLSchemaConfiguration(new[] { Item(9021, "ProxySwap"), Item(9022, "ProxySwap") }));

            // For a name clash, the order flips: the name comes first and the later item's id goes
            // in parentheses.
            Assert.Equal("Error. Name ProxySwap(9022) is duplicated.", error.Message);
            // The item that carries the repeated name is not stored under its id.
            Assert.Null(proxy.GetPostionTypeByID(9022));
        }

        private static RMLPositionNameMappingItem Item(int id, string name)
        {
            return new RMLPositionNameMappingItem { PositionTypeID = id, PositionTypeName = name };
        }
    }
}
