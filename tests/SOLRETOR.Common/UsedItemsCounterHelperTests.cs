/*
 * Checks how UsedItemsCounterHelper recounts, for each input dataset column, the mapping tree
 * items, filter items and global custom buckets that use it. It also lists the using rows per
 * column in a references dictionary. The constructor sets up columns Price, Quantity and Currency
 * (ids 1 to 3) with stale counters of 9. It adds calculated fields 10 ([Price] * 2) and 11
 * (Quantity * Price), and lookup rules 20 and 21 bound to Currency and Quantity. Depending on its
 * mapping type, an item counts a column by its column id, through its expression text, through a
 * calculated field's expression or through a lookup rule's binding column. Rows marked Deleted are
 * skipped.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SOLRETOR.Common.Helpers;
using SOLRETOR.Data.RSTranslatorControllerStateDO;
using Xunit;

namespace SmallParsingPluginsSuite.Tests.SOLRETORCommon
{
    public class UsedItemsCounterHelperTests
    {
        /// <summary>
        /// Mapping type codes of tree items and buckets, as the helper reads them.
        /// </summary>
        private const int Column = 0;
        private const int Expression = 2;
        private const int CalculatedField = 4;
        private const int LookUpRule = 5;

        /// <summary>
        /// Rows need a table so that Delete can mark them Deleted.
        /// </summary>
        private readonly InputDatasetColumnsDataTable columnsTable = new InputDatasetColumnsDataTable();
        private readonly MappingTreeItemsDataTable treeTable = new MappingTreeItemsDataTable();
        private readonly FilterExpressionItemsDataTable filtersTable = new FilterExpressionItemsDataTable();
        private readonly GlobalCustomBucketsDataTable bucketsTable = new GlobalCustomBucketsDataTable();
        /// <summary>
        /// The lists handed to the helper; each row in them also sits in its table.
        /// </summary>
        private readonly List<InputDatasetColumnsRow> columns = new List<InputDatasetColumnsRow>();
        private readonly List<CalculatedFieldsRow> fields = new List<CalculatedFieldsRow>();
        private readonly List<LookUpRulesRow> rules = new List<LookUpRulesRow>();
        /// <summary>
        /// Filled by the helper; a column that nothing uses gets no key.
        /// </summary>
        private readonly Dictionary<InputDatasetColumnsRow, List<DataRow>> references = new Dictionary<InputDatasetColumnsRow, List<DataRow>>();
        private readonly InputDatasetColumnsRow price;
        private readonly InputDatasetColumnsRow quantity;
        private readonly InputDatasetColumnsRow currency;

        public UsedItemsCounterHelperTests()
        {
            price = AddColumn(1, "Price");
            quantity = AddColumn(2, "Quantity");
            currency = AddColumn(3, "Currency");

            var fieldsTable = new CalculatedFieldsDataTable();
            AddField(fieldsTable, 10, "[Price] * 2");
            AddField(fieldsTable, 11, "Quantity * Price");

            var rulesTable = new LookUpRulesDataTable();
            AddRule(rulesTable, 20, "Currency");
            AddRule(rulesTable, 21, "Quantity");
        }

        [Fact]
        public void CountsTreeItemsOfEachMappingTypeAndFillsReferences()
        {
            // Price counts 4: the column item, the expression's [Price], and two items on field
            // 10, whose expression names Price. Quantity counts only the expression item, and
            // Currency only the item on rule 20.
            var byColumn = TreeItem(Column, columnId: 1);
            var byExpression = TreeItem(Expression, value: "[Price] + Quantity");
            var byField1 = TreeItem(CalculatedField, fieldId: 10);
            var byField2 = TreeItem(CalculatedField, fieldId: 10);
            var byRule = TreeItem(LookUpRule, ruleId: 20);

            var changed = RecalculateTree();

            Assert.Equal(new[] { 4, 1, 1 }, columns.Select(c => c.TreeCounter));
            Assert.Equal(new DataRow[] { byColumn, byExpression, byField1, byField2 }, references[price]);
            Assert.Equal(new DataRow[] { byExpression }, references[quantity]);
            Assert.Equal(new DataRow[] { byRule }, references[currency]);
            // All three counters moved off their stale 9, so every column comes back as changed.
            Assert.Equal(columns, changed.OrderBy(c => c.ID));
        }

        [Fact]
        public void ColumnMappingCountsOnlyColumnItemsLeftInPlace()
        {
            TreeItem(Column, columnId: 1);
            TreeItem(Expression, columnId: 1, value: "Quantity");
            // The deleted column item is not counted, and the expression item counts by its text,
            // not its column id, so Price counts 1.
            TreeItem(Column, columnId: 1).Delete();

            RecalculateTree();

            Assert.Equal(1, price.TreeCounter);
        }

        [Fact]
        public void ExpressionCountsWholeNamesOncePerItem()
        {
            TreeItem(Expression, value: "Price + Price");
            TreeItem(Expression, value: "PriceAdj * 2");

            RecalculateTree();

            // A name counts once per item even when written twice, and PriceAdj does not hold the
            // whole word Price.
            Assert.Equal(1, price.TreeCounter);
            Assert.False(UsedItemsCounterHelper.ExpressionContainsWord("Price", "PriceAdj * 2"));
        }

        [Fact]
        public void CalculatedFieldCountsTheColumnsOfItsExpression()
        {
            TreeItem(CalculatedField, fieldId: 11, value: "Currency");

            RecalculateTree();

            // The field's expression decides, not the item's own value: field 11 names Quantity
            // and Price, while Currency stays at 0 with no key.
            Assert.Equal(new[] { 1, 1, 0 }, columns.Select(c => c.TreeCounter));
            Assert.False(references.ContainsKey(currency));
        }

        [Fact]
        public void LookUpRuleCountsItsBindingColumn()
        {
            TreeItem(LookUpRule, ruleId: 21);
            TreeItem(LookUpRule, ruleId: 21);
            TreeItem(LookUpRule, columnId: 3);

            RecalculateTree();

            // Rule 21 binds Quantity, giving 2; a lookup item without a rule id counts nothing,
            // even with a column id.
            Assert.Equal(new[] { 0, 2, 0 }, columns.Select(c => c.TreeCounter));
        }

        [Fact]
        public void CountsWithoutReferenceDictionary()
        {
            TreeItem(Column, columnId: 2);

            // Passing null instead of a dictionary still updates the counters.
            UsedItemsCounterHelper.RecalculateInputDataSetColumnUsageForMappingTreeItems(columns, TreeItems(), fields, rules, null);

            Assert.Equal(1, quantity.TreeCounter);
        }

        [Fact]
        public void CountsFiltersByColumnAndByExpression()
        {
            var equal = Filter(0, 1, null);
            var inList = Filter(1, 1, null);
            var expression = Filter(2, 2, "[Price] > 0");
            Filter(3, 3, null);
            Filter(0, 3, null).Delete();

            UsedItemsCounterHelper.RecalculateInputDataSetColumnUsageToFilterItems(
                columns, filtersTable.Rows.Cast<FilterExpressionItemsRow>().ToList(), references);

            // Types 0 and 1 count their column id, type 2 counts both its column id and the names
            // in its value, and type 3 counts nothing. With the deleted filter ignored, Price gets
            // 3, Quantity 1 and Currency 0.
            Assert.Equal(new[] { 3, 1, 0 }, columns.Select(c => c.FilterCounter));
            Assert.Equal(new DataRow[] { equal, inList, expression }, references[price]);
            Assert.Equal(new DataRow[] { expression }, references[quantity]);
            Assert.False(references.ContainsKey(currency));
        }

        [Fact]
        public void CountsCustomBucketsOfEachMappingType_AlsoThoseSharingAFieldOrARule()
        {
            var byColumns = Bucket(Column, Column);
            byColumns.CustomBucketValueColumnID = 1;
            byColumns.CustomDimensionColumnID = 1;
            var byExpressionAndRule = Bucket(Expression, LookUpRule);
            byExpressionAndRule.CustomBucketValue = "[Quantity] * 2";
            byExpressionAndRule.CustomDimensionLookUpRuleID = 20;
            var byFieldAndExpression = Bucket(CalculatedField, Expression);
            byFieldAndExpression.CustomBucketValueCalculatedFieldID = 11;
            byFieldAndExpression.CustomDimensionValue = "Currency";
            var sharingFieldAndRule = Bucket(CalculatedField, LookUpRule);
            sharingFieldAndRule.CustomBucketValueCalculatedFieldID = 11;
            sharingFieldAndRule.CustomDimensionLookUpRuleID = 20;
            var deleted = Bucket(Column, Column);
            deleted.CustomBucketValueColumnID = 3;
            // Accepting first lets Delete keep the row in the table as Deleted.
            deleted.AcceptChanges();
            deleted.Delete();

            UsedItemsCounterHelper.RecalculateInputDataSetColumnUsageToCustomBucketsItems(
                columns, bucketsTable.Rows.Cast<GlobalCustomBucketsRow>().ToList(), fields, rules, references);

            // Each side of a bucket counts on its own, so byColumns counts Price twice. Price gets
            // 4: byColumns twice plus the two buckets on field 11. Quantity gets 3: the [Quantity]
            // expression and the two buckets on field 11. Currency gets 3: the Currency dimension
            // expression and the two buckets on rule 20. The deleted bucket on column 3 adds
            // nothing.
            Assert.Equal(new[] { 4, 3, 3 }, columns.Select(c => c.CustomBucketsCounter));
            Assert.Equal(new DataRow[] { byColumns, byColumns, byFieldAndExpression, sharingFieldAndRule }, references[price]);
            Assert.Equal(new DataRow[] { byExpressionAndRule, byFieldAndExpression, sharingFieldAndRule }, references[quantity]);
            // In Currency's list, the bucket matched by expression comes before the earlier-added
            // one matched by rule, so the list is not in row order.
            Assert.Equal(new DataRow[] { byFieldAndExpression, byExpressionAndRule, sharingFieldAndRule }, references[currency]);
        }

        /// <summary>
        /// Returns the columns whose counters changed.
        /// </summary>
        private HashSet<InputDatasetColumnsRow> RecalculateTree()
        {
            return UsedItemsCounterHelper.RecalculateInputDataSetColumnUsageForMappingTreeItems(columns, TreeItems(), fields, rules, references);
        }

        private List<MappingTreeItemsRow> TreeItems()
        {
            return treeTable.Rows.Cast<MappingTreeItemsRow>().ToList();
        }

        private InputDatasetColumnsRow AddColumn(int id, string name)
        {
            var row = columnsTable.NewInputDatasetColumnsRow();
            row.ID = id;
            row.ColumnName = name;
            // stale counts, to be reset by each recalculation
            row.TreeCounter = 9;
            row.FilterCounter = 9;
            row.CustomBucketsCounter = 9;
            columnsTable.Rows.Add(row);
            columns.Add(row);
            return row;
        }

        private void AddField(CalculatedFieldsDataTable table, int id, string expression)
        {
            var row = table.NewCalculatedFieldsRow();
            row.ID = id;
            row.Expression = expression;
            table.Rows.Add(row);
            fields.Add(row);
        }

        private void AddRule(LookUpRulesDataTable table, int id, string bindingColumn)
        {
            var row = table.NewLookUpRulesRow();
            row.ID = id;
            row.DataSourceBindingColumnName = bindingColumn;
            table.Rows.Add(row);
            rules.Add(row);
        }

        // Rows are accepted so that Delete() marks them Deleted instead of detaching them
        private MappingTreeItemsRow TreeItem(int type, int? columnId = null, string value = null, int? fieldId = null, int? ruleId = null)
        {
            var row = treeTable.NewMappingTreeItemsRow();
            row.TreeItemMappingType = type;
            // The object cast lets ?? fall back to DBNull, so an argument left out writes a null
            // column value through the indexer.
            row["InputDatasetColumnID"] = (object)columnId ?? System.DBNull.Value;
            row["TreeItemValue"] = (object)value ?? System.DBNull.Value;
            row["CalculatedFieldID"] = (object)fieldId ?? System.DBNull.Value;
            row["LookUpRuleID"] = (object)ruleId ?? System.DBNull.Value;
            treeTable.Rows.Add(row);
            row.AcceptChanges();
            return row;
        }

        /// <summary>
        /// Filter rows are accepted too, so a deleted filter stays in the table as Deleted.
        /// </summary>
        private FilterExpressionItemsRow Filter(int type, int columnId, string value)
        {
            var row = filtersTable.NewFilterExpressionItemsRow();
            row.FilterTypeID = type;
            row.InputDatasetColumnID = columnId;
            row["FilterValue"] = (object)value ?? System.DBNull.Value;
            filtersTable.Rows.Add(row);
            row.AcceptChanges();
            return row;
        }

        /// <summary>
        /// Bucket rows are left unaccepted; the bucket test accepts only the one it deletes.
        /// </summary>
        private GlobalCustomBucketsRow Bucket(int valueType, int dimensionType)
        {
            var row = bucketsTable.NewGlobalCustomBucketsRow();
            row.CustomBucketValueMappingType = valueType;
            row.CustomDimensionMappingType = dimensionType;
            bucketsTable.Rows.Add(row);
            return row;
        }
    }
}
