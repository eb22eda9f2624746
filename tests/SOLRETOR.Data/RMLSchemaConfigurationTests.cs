/*
 * Tests the name lookups of RMLSchemaConfiguration over four mapping items built in the
 * constructor. Each field is derived from the type name, so every expected string can be traced
 * back. A position type matches an item only when both its name and its id agree. A missing, null
 * or mismatched type yields an empty string. Only enabled items count as available positions,
 * returned either in list order or sorted by type name.
 */
using System.Linq;
using SOLRETOR.Data;
using Xunit;

namespace SmallParsingPluginsSuite.Tests.SOLRETORData
{
    public class RMLSchemaConfigurationTests
    {
        private readonly RMLSchemaConfiguration configuration = new RMLSchemaConfiguration();

        public RMLSchemaConfigurationTests()
        {
            // Swap is added first and is disabled, so it must be left out of both available lists.
            // The enabled items follow in the order Bond, Equity, Arbitrage.
            Add("SwapPosition", "Swap", 4, "Swap", false);
            Add("BondPosition", "Bond", 1, "Bond", true);
            Add("EquityPosition", "Equity", 2, "Equity", true);
            Add("ArbitragePosition", "Arbitrage", 3, "Arbitrage", true);
        }

        [Fact]
        public void GivesNamesByPositionTypeAndAvailablePositions()
        {
            var bond = new PositionType("Bond", 1);

            Assert.Equal("BondPosition", configuration.GetPositionName(bond));
            Assert.Equal("RMLBond", configuration.GetOutputPositionName(bond));
            Assert.Equal("Bond shown", configuration.GetPositionDisplayName(bond));
            // The internal output name comes back as Bond, not the RMLBond stored as
            // OutputPositionName.
            Assert.Equal("Bond", configuration.GetInternalOutputPositionName(bond));
            Assert.Equal("notes/Bond", configuration.GetTechnicalNotesLink(bond));
            Assert.Equal(new[] { "Bond", "Equity", "Arbitrage" }, configuration.GetAvailablePositions().Select(p => p.PositionTypeName));
            // Sorting by type name moves Arbitrage ahead of Bond and Equity, while the unsorted
            // list keeps the order in which the items were added.
            Assert.Equal(new[] { "Arbitrage", "Bond", "Equity" }, configuration.GetAvailablePositionsAlphabetically().Select(p => p.PositionTypeName));
        }

        [Fact]
        public void UnknownOrMissingPositionTypeOrAnotherIdGivesEmptyNames()
        {
            var unknown = new PositionType("Future", 9);

            Assert.Equal(string.Empty, configuration.GetPositionName(unknown));
            // A null position type gives an empty string rather than an exception.
            Assert.Equal(string.Empty, configuration.GetOutputPositionName(null));
            Assert.Equal(string.Empty, configuration.GetPositionDisplayName(unknown));
            Assert.Equal(string.Empty, configuration.GetInternalOutputPositionName(null));
            Assert.Equal(string.Empty, configuration.GetTechnicalNotesLink(unknown));
            // Equity is stored with id 2, so a type named Equity with id 99 finds no item.
            Assert.Equal(string.Empty, configuration.GetPositionName(new PositionType("Equity", 99)));
        }

        /// <summary>
        /// Derives each item's fields from its arguments: typeName Bond gives the output name
        /// RMLBond and the link notes/Bond, and displayed Bond gives "Bond shown".
        /// </summary>
        private void Add(string schemaName, string typeName, int typeId, string displayed, bool enabled)
        {
            configuration.NameMappingItemList.Add(new RMLPositionNameMappingItem
            {
                ItemNameFromRMLSchema = schemaName,
                PositionTypeName = typeName,
                PositionTypeID = typeId,
                DisplayedPositionName = displayed + " shown",
                OutputPositionName = "RML" + typeName,
                Enabled = enabled,
                TechnicalNotesLink = "notes/" + typeName
            });
        }
    }
}
