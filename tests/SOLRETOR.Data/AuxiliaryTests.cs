/*
 * Checks small helpers of the data layer. It covers the mapping between connection types and their
 * names in both directions, including the fallback to Unknown, and shows that
 * ChangedSynchronizationItems keeps lists of its own, apart from the ones passed to its
 * constructor.
 */
using System.Collections.Generic;
using SOLRETOR.Data;
using SOLRETOR.Data.Enums;
using Xunit;

namespace SmallParsingPluginsSuite.Tests.SOLRETORData
{
    public class AuxiliaryTests
    {
        [Fact]
        public void ConnectionTypesHaveNames()
        {
            Assert.Equal("CSV", ConnectionParams.GetConnectionTypeName(DBConnectionType.CSV));
            Assert.Equal("OLEDB", ConnectionParams.GetConnectionTypeName(DBConnectionType.OLEDB));
            // Looking up a type by name ignores case, so both "csv" and "OleDb" resolve.
            Assert.Equal(DBConnectionType.CSV, ConnectionParams.GetConnectionType("csv"));
            Assert.Equal(DBConnectionType.OLEDB, ConnectionParams.GetConnectionType("OleDb"));
        }

        [Fact]
        public void UnknownConnectionTypeOrNameIsUnknown()
        {
            // An enum value with no name of its own gets the name Unknown, and an unrecognized
            // name such as ODBC gets the Unknown member.
            Assert.Equal("Unknown", ConnectionParams.GetConnectionTypeName((DBConnectionType)42));
            Assert.Equal(DBConnectionType.Unknown, ConnectionParams.GetConnectionType("ODBC"));
        }

        [Fact]
        public void ChangedSynchronizationItemsKeepTheirOwnCopiesUntilCleared()
        {
            var added = new List<string> { "Price" };
            var updated = new List<string> { "Quantity" };
            var deleted = new List<string> { "Fee", "Rate" };
            var items = new ChangedSynchronizationItems(added, updated, deleted);
            // Clearing the caller's list after construction must leave the items untouched, so the
            // constructor has to keep copies.
            added.Clear();

            Assert.Equal(new[] { "Price" }, items.AddedItemsList);
            Assert.Equal(new[] { "Quantity" }, items.UpdatedItemsList);
            Assert.Equal(new[] { "Fee", "Rate" }, items.DeletedItemsList);

            items.Clear();

            Assert.Empty(items.AddedItemsList);
            Assert.Empty(items.UpdatedItemsList);
            Assert.Empty(items.DeletedItemsList);
            // Clear empties only the instance's own lists, and the list passed in stays as it was.
            Assert.Equal(new[] { "Quantity" }, updated);
        }
    }
}
