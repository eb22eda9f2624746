using SOLRETOR.Data.Enums;
using SOLRETOR.Data.RSTranslatorControllerStateDO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace SOLRETOR.Common.Helpers
{
    /// <summary>
    /// Static helper that rebuilds three usage counters on input dataset columns: TreeCounter from
    /// mapping tree items, FilterCounter from filter items and CustomBucketsCounter from global
    /// custom buckets. When a reference dictionary is passed, it also collects the rows that caused
    /// each column's count. Rows are only ever appended to that dictionary, so one reused across
    /// calls keeps rows from earlier calls next to the new ones.
    /// </summary>
    public class UsedItemsCounterHelper
    {
        /// <summary>
        /// Extensibility: New mapping object for data translators must be added in here to reflect the value mapping changes over the input data columns
        /// Recalculates the usage (mapping count) of input dataset columns, caused by the passed mapping tree items. 
        /// Extensibility: This method may become very expencive in terms of CPU. In order to determine whether or not an mapping tree item is using
        /// an input colum name in it would need to parse ever value of it. 
        /// </summary>
        /// <param name="inputDatasetColumns">All of the input dataset columns</param>
        /// <param name="mappingTreeItems">All of the mapping tree items to be processed</param>
        /// <param name="calculatedFields">All of the calculated fields</param>
        /// <param name="lookUpRules">All of the look up rules</param>
        /// <param name="inputColumnsReferenceDictionary">Reference dictionary to put all of the matched data rows in</param>
        /// <returns>list of all of the input datasets columns with recalculated tree counters</returns>
        public static HashSet<InputDatasetColumnsRow> RecalculateInputDataSetColumnUsageForMappingTreeItems(List<InputDatasetColumnsRow> inputDatasetColumns,
                                                                                                                        List<MappingTreeItemsRow> mappingTreeItems,
                                                                                                                        List<CalculatedFieldsRow> calculatedFields,
                                                                                                                        List<LookUpRulesRow> lookUpRules,
                                                                                                                        Dictionary<InputDatasetColumnsRow, List<DataRow>> inputColumnsReferenceDictionary)
        {
            // Every pass below adds to TreeCounter with +=, so the reset must come first. Running
            // a pass again without it would count the same items twice. Each pass adds every
            // column it visits to its set, so the returned set holds every passed column.
            var valueChangedRows = new HashSet<InputDatasetColumnsRow>();

            // Reset counter
            inputDatasetColumns.ForEach(item => { item.TreeCounter = 0; });

            // Retrieve actual data from source
            var sourceData = mappingTreeItems
                .Where(mappingTreeItem => mappingTreeItem.RowState != DataRowState.Deleted &&
                              (!mappingTreeItem.IsInputDatasetColumnIDNull() ||
                               !mappingTreeItem.IsTreeItemValueNull() ||
                               !mappingTreeItem.IsCalculatedFieldIDNull() ||
                               !mappingTreeItem.IsLookUpRuleIDNull()))
                .ToList();

            // Update counter depending on changed value
            valueChangedRows.UnionWith(UpdateDataSetTreeColumnMapping(inputDatasetColumns, sourceData, inputColumnsReferenceDictionary));
            // Each pass filters on one TreeItemMappingType, so a tree item is counted by at most
            // one of these four passes. Their order does not change the totals.
            valueChangedRows.UnionWith(UpdateDataSetTreeExpressionMapping(inputDatasetColumns, sourceData, inputColumnsReferenceDictionary));
            valueChangedRows.UnionWith(UpdateDataSetTreeCalculatedFieldsMapping(inputDatasetColumns, sourceData, calculatedFields, inputColumnsReferenceDictionary));
            valueChangedRows.UnionWith(UpdateDataSetTreeLookUpRulesMapping(inputDatasetColumns, sourceData, lookUpRules, inputColumnsReferenceDictionary));

            return valueChangedRows;
        }

        /// <summary>
        /// Recalculates the usage of input dataset columns, caused by the passed filter items. 
        /// </summary>
        /// <param name="inputDatasetColumns">All of the input dataset columns</param>
        /// <param name="filterExpressionItems">All of the filter items to be processed</param>
        /// <returns>list of all of the input datasets columns with recalculated filters counters</returns>
        public static HashSet<InputDatasetColumnsRow> RecalculateInputDataSetColumnUsageToFilterItems(List<InputDatasetColumnsRow> inputDatasetColumns,
                                                                                                                List<FilterExpressionItemsRow> filterExpressionItems,
                                                                                                                Dictionary<InputDatasetColumnsRow, List<DataRow>> filterExpressionItemsReferenceDictionary)
        {
            // The column pass assigns FilterCounter instead of adding to it, so it has to run
            // first. The expression pass then adds on top of that value. Swapping the two would
            // wipe out the expression counts.
            var valueChangedRows = new HashSet<InputDatasetColumnsRow>();

            // Reset counter
            inputDatasetColumns.ForEach(item => { item.FilterCounter = 0; });

            // Update counter depending on changed value
            valueChangedRows.UnionWith(UpdateDataSetFiltersColumnMapping(inputDatasetColumns, filterExpressionItems, filterExpressionItemsReferenceDictionary));
            // An Expression-type filter row is counted here by name. The column pass may already
            // have counted it by its InputDatasetColumnID, so one row can add two to the same
            // column.
            valueChangedRows.UnionWith(UpdateDataSetFiltersExpressionMapping(inputDatasetColumns, filterExpressionItems, filterExpressionItemsReferenceDictionary));

            return valueChangedRows;
        }

        /// <summary>
        /// Recalculates the usage of input dataset columns, caused by the passed custom buckets rows. 
        /// </summary>
        /// <param name="inputDatasetColumns">All of the input dataset columns</param>
        /// <param name="globalCustomBuckets">All of the custom buckets rows to be processed</param>
        /// <param name="calculatedFields">All of the calculated fields</param>
        /// <param name="lookUpRules">All of the look up rules rows</param>
        /// <param name="customBucketsReferenceDictionary">Reference dictionary to put all of the matched data rows in</param>
        /// <returns></returns>
        public static HashSet<InputDatasetColumnsRow> RecalculateInputDataSetColumnUsageToCustomBucketsItems(List<InputDatasetColumnsRow> inputDatasetColumns,
                                                                                                                        List<GlobalCustomBucketsRow> globalCustomBuckets,
                                                                                                                        List<CalculatedFieldsRow> calculatedFields,
                                                                                                                        List<LookUpRulesRow> lookUpRules,
                                                                                                                        Dictionary<InputDatasetColumnsRow, List<DataRow>> customBucketsReferenceDictionary)
        {
            // All four passes add with +=, so the reset must run before them.
            var valueChangedRows = new HashSet<InputDatasetColumnsRow>();

            // Reset counter
            inputDatasetColumns.ForEach(item => { item.CustomBucketsCounter = 0; });

            // Calculate usage 
            valueChangedRows.UnionWith(UpdateDataSetCustomBucketsColumnMapping(inputDatasetColumns, globalCustomBuckets, customBucketsReferenceDictionary));
            valueChangedRows.UnionWith(UpdateDataSetCustomBucketsExpressionMapping(inputDatasetColumns, globalCustomBuckets, customBucketsReferenceDictionary));
            valueChangedRows.UnionWith(UpdateDataSetCustomBucketsCalculatedFieldMapping(inputDatasetColumns, globalCustomBuckets, calculatedFields, customBucketsReferenceDictionary));
            valueChangedRows.UnionWith(UpdateDataSetCustomBucketsLookUpRuleMapping(inputDatasetColumns, globalCustomBuckets, lookUpRules, customBucketsReferenceDictionary));

            // return hash set of value changed rows
            return valueChangedRows;
        }

        /// <summary>
        /// Recalculates the usage (mapping count) of input dataset columns, caused by the passed mapping tree items. 
        /// Column mapping case
        /// </summary>
        /// <param name="inputDatasetColumns">All of the input dataset columns</param>
        /// <param name="mappingTreeItems">All of the mapping tree items to be processed</param>
        /// <param name="referenceDictionary">Reference dictionary to put all of the matched data rows in</param>
        /// <returns>list of all of the input datasets columns with recalculated mapping counters</returns>
        private static HashSet<InputDatasetColumnsRow> UpdateDataSetTreeColumnMapping(List<InputDatasetColumnsRow> inputDatasetColumns,
                                                                                            List<MappingTreeItemsRow> mappingTreeItems,
                                                                                            Dictionary<InputDatasetColumnsRow, List<DataRow>> referenceDictionary)
        {
            var valueChangedRows = new HashSet<InputDatasetColumnsRow>();
            var columnTypeInt = (int)PositionDataTreeItemMappingType.Column;

            // Lazy query, re-run for each input column. Deleted tree items were already removed by
            // the caller's filter.
            var datasetColumnsInSource = mappingTreeItems
                .Where(mappingTreeItem => mappingTreeItem.TreeItemMappingType == columnTypeInt && !mappingTreeItem.IsInputDatasetColumnIDNull());

            foreach(var inputColumn in inputDatasetColumns)
            {
                // Deleted input columns are not excluded here, unlike in the filter column pass.
                var matchedItems = datasetColumnsInSource.Where(row => row.InputDatasetColumnID == inputColumn.ID);
                inputColumn.TreeCounter += matchedItems.Count();

                ProcessInputColumnAndReferenceDictionary(inputColumn, referenceDictionary, matchedItems);

                valueChangedRows.Add(inputColumn);
            }

            return valueChangedRows;
        }

        /// <summary>
        /// Recalculates the usage (mapping count) of input dataset columns, caused by the passed mapping tree items. 
        /// Expression mapping case
        /// </summary>
        /// <param name="inputDatasetColumns">All of the input dataset columns</param>
        /// <param name="mappingTreeItems">All of the mapping tree items to be processed</param>
        /// <param name="referenceDictionary">Reference dictionary to put all of the matched data rows in</param>
        /// <returns>list of all of the input datasets columns with recalculated mapping counters</returns>
        private static HashSet<InputDatasetColumnsRow> UpdateDataSetTreeExpressionMapping(List<InputDatasetColumnsRow> inputDatasetColumns,
                                                                                                List<MappingTreeItemsRow> mappingTreeItems,
                                                                                                Dictionary<InputDatasetColumnsRow, List<DataRow>> referenceDictionary)
        {
            var valueChangedRows = new HashSet<InputDatasetColumnsRow>();
            var expressionTypeInt = (int)PositionDataTreeItemMappingType.Expression;

            // Retrieve a list of only expressions for item mapping to inpuy dataset columns
            var expressions = mappingTreeItems.Where(mappingTreeItem => mappingTreeItem.TreeItemMappingType == expressionTypeInt && !mappingTreeItem.IsTreeItemValueNull()).ToList();

            // Iterate through all of the input dataset columns, getting how many tree mapping items use any of their names
            foreach (var inputColumn in inputDatasetColumns)
            {
                // The sequence is lazy. Count and the reference dictionary step each enumerate it
                // again, so the parser runs again for every item that passes the substring test.
                var matchedItems = expressions.Where(item => ExpressionContainsWord(inputColumn.ColumnName, item.TreeItemValue));
                inputColumn.TreeCounter += matchedItems.Count();

                ProcessInputColumnAndReferenceDictionary(inputColumn, referenceDictionary, matchedItems);

                valueChangedRows.Add(inputColumn);
            }

            return valueChangedRows;
        }

        /// <summary>
        /// Recalculates the usage (mapping count) of input dataset columns, caused by the passed mapping tree items. 
        /// Calculated Field case
        /// </summary>
        /// <param name="inputDatasetColumns">All of the input dataset columns</param>
        /// <param name="mappingTreeItems">All of the mapping tree items to be processed</param>
        /// <param name="calculatedFields">All of the calculated fields</param>
        /// <param name="referenceDictionary">Reference dictionary to put all of the matched data rows in</param>
        /// <returns>list of all of the input datasets columns with recalculated mapping counters</returns>
        private static HashSet<InputDatasetColumnsRow> UpdateDataSetTreeCalculatedFieldsMapping(List<InputDatasetColumnsRow> inputDatasetColumns,
                                                                                                    List<MappingTreeItemsRow> mappingTreeItems,
                                                                                                    List<CalculatedFieldsRow> calculatedFields,
                                                                                                    Dictionary<InputDatasetColumnsRow, List<DataRow>> referenceDictionary)
        {
            var valueChangedRows = new HashSet<InputDatasetColumnsRow>();
            var calculatedFieldTypeInt = (int)PositionDataTreeItemMappingType.CalculatedField;

            // Materialized once so the grouping loop below does not re-run the type filter.
            var calculatedFieldsInSource = mappingTreeItems.Where(mappingTreeItem => mappingTreeItem.TreeItemMappingType == calculatedFieldTypeInt && !mappingTreeItem.IsCalculatedFieldIDNull()).ToList();
            var calculatedFieldLogicExpressions = new Dictionary<CalculatedFieldsRow, List<MappingTreeItemsRow>>();

            // Tree items are grouped by calculated field so each field's expression is parsed once
            // per column, however many tree items use that field.
            foreach (var item in calculatedFieldsInSource)
            {
                // Every CalculatedFieldID in these items must exist in calculatedFields. A missing
                // one yields null, and a null Dictionary key throws ArgumentNullException.
                var calculatedField = GetCalculatedFieldByID(item.CalculatedFieldID, calculatedFields);
                if (!calculatedFieldLogicExpressions.Keys.Contains(calculatedField))
                    calculatedFieldLogicExpressions[calculatedField] = new List<MappingTreeItemsRow>();
                calculatedFieldLogicExpressions[calculatedField].Add(item);
            }

            // Iterate through all of the input dataset columns, getting how many tree mapping items use any of their names
            foreach (var inputColumn in inputDatasetColumns)
            {
                // This counts tree items, not calculated fields. A field whose expression names
                // "Price" and which is used by 3 tree items adds 3 to Price's TreeCounter. Each
                // field's Expression must be non-null, because ExpressionContainsWord calls
                // Contains on it.
                var tempResult = calculatedFieldLogicExpressions.Where(pair => ExpressionContainsWord(inputColumn.ColumnName, pair.Key.Expression)).Select(pair => pair.Value).ToList();
                var listForCounter = new List<MappingTreeItemsRow>();
                tempResult.ForEach(l => listForCounter.AddRange(l));
                inputColumn.TreeCounter += listForCounter.Count();

                ProcessInputColumnAndReferenceDictionary(inputColumn, referenceDictionary, listForCounter);

                valueChangedRows.Add(inputColumn);
            }

            return valueChangedRows;
        }

        /// <summary>
        /// Recalculates the usage (mapping count) of input dataset columns, caused by the passed mapping tree items. 
        /// Look up rule mapping case
        /// </summary>
        /// <param name="inputDatasetColumns">All of the input dataset columns</param>
        /// <param name="mappingTreeItems">All of the mapping tree items to be processed</param>
        /// <param name="lookUpRules">All of the Look Up Rules</param>
        /// <param name="referenceDictionary">Reference dictionary to put all of the matched data rows in</param>
        /// <returns>list of all of the input datasets columns with recalculated mapping counters</returns>
        private static HashSet<InputDatasetColumnsRow> UpdateDataSetTreeLookUpRulesMapping(List<InputDatasetColumnsRow> inputDatasetColumns,
                                                                                                List<MappingTreeItemsRow> mappingTreeItems,
                                                                                                List<LookUpRulesRow> lookUpRules,
                                                                                                Dictionary<InputDatasetColumnsRow, List<DataRow>> referenceDictionary)
        {
            var valueChangedRows = new HashSet<InputDatasetColumnsRow>();
            var lookUpRuleTypeInt = (int)PositionDataTreeItemMappingType.LookUpRule;

            var lookUpRuleInSource = mappingTreeItems.Where(mappingTreeItem => mappingTreeItem.TreeItemMappingType == lookUpRuleTypeInt && !mappingTreeItem.IsLookUpRuleIDNull()).ToList();
            var rulesToMappingTreeItems = new Dictionary<LookUpRulesRow, List<MappingTreeItemsRow>>();

            // Match every look up rule row occurrence to a look up rule row from the given input
            foreach (MappingTreeItemsRow item in lookUpRuleInSource)
            {
                // FirstOrDefault gives null when no rule has this ID, and Keys.Contains or the
                // indexer then throws on the null key. Every referenced LookUpRuleID must exist in
                // lookUpRules.
                var lookUpRuleMatch = lookUpRules.Where(rule => rule.ID == item.LookUpRuleID).FirstOrDefault();
                if (!rulesToMappingTreeItems.Keys.Contains(lookUpRuleMatch))
                    rulesToMappingTreeItems[lookUpRuleMatch] = new List<MappingTreeItemsRow>();
                rulesToMappingTreeItems[lookUpRuleMatch].Add(item);
            }

            // Iterate through all of the input dataset columns, getting how many look up rules and tree mapping items use any of their names
            foreach (var inputColumn in inputDatasetColumns)
            {
                // Look up rules match by exact, case-sensitive equality with
                // DataSourceBindingColumnName, with no expression parsing. A matching rule
                // contributes every tree item that references it.
                var tempResult = rulesToMappingTreeItems.Where(pair => inputColumn.ColumnName == pair.Key.DataSourceBindingColumnName).Select(pair => pair.Value).ToList();
                var listForCounter = new List<MappingTreeItemsRow>();
                tempResult.ForEach(l => listForCounter.AddRange(l));
                inputColumn.TreeCounter += listForCounter.Count();

                ProcessInputColumnAndReferenceDictionary(inputColumn, referenceDictionary, listForCounter);

                valueChangedRows.Add(inputColumn);
            }

            return valueChangedRows;
        }

        /// <summary>
        /// Recalculates the usage (filters count) of input dataset columns, caused by the passed filter. 
        /// Column filter case
        /// </summary>
        /// <param name="inputDatasetColumns">All of the input dataset columns</param>
        /// <param name="filterExpressionItems">All of the filter items to be processed</param>
        /// <param name="referenceDictionary">Reference dictionary to put all of the matched data rows in</param>
        /// <returns>list of all of the input datasets columns with recalculated filter counters</returns>
        private static HashSet<InputDatasetColumnsRow> UpdateDataSetFiltersColumnMapping(List<InputDatasetColumnsRow> inputDatasetColumns, 
                                                                                            List<FilterExpressionItemsRow> filterExpressionItems,
                                                                                            Dictionary<InputDatasetColumnsRow, List<DataRow>> referenceDictionary)
        {
            var valueChangedRows = new HashSet<InputDatasetColumnsRow>();

            // RowState is tested first for the same reason: fields of a deleted row cannot be
            // read. Column, Constant and Expression rows are all matched by their
            // InputDatasetColumnID.
            var datasetColumnsInSource = filterExpressionItems.Where(row => row.RowState != DataRowState.Deleted &&
                                                                            (row.FilterTypeID == (int)PositionDataFilterMappingType.Column ||
                                                                            row.FilterTypeID == (int)PositionDataFilterMappingType.Constant ||
                                                                            row.FilterTypeID == (int)PositionDataFilterMappingType.Expression));

            foreach (var inputColumn in inputDatasetColumns)
            {
                // A deleted input column gets no matches, so its FilterCounter becomes 0.
                IEnumerable<FilterExpressionItemsRow> matchedItems = datasetColumnsInSource.Where(row => inputColumn.RowState != DataRowState.Deleted && row.InputDatasetColumnID == inputColumn.ID);

                // FilterCounter is assigned here, not incremented. Through the public method the
                // counter was just reset, so oldValue is 0 and only columns with a nonzero count
                // reach the result set from this pass.
                int oldValue = inputColumn.IsFilterCounterNull() ? 0 : inputColumn.FilterCounter;

                int count = matchedItems.Count();
                inputColumn.FilterCounter = count;

                if (oldValue != inputColumn.FilterCounter)
                    valueChangedRows.Add(inputColumn);

                // Same behaviour as ProcessInputColumnAndReferenceDictionary. A new key gets its
                // own copied list, and matchedItems is enumerated again to fill it.
                if (referenceDictionary != null)
                    if (count > 0)
                    {
                        if (referenceDictionary.Keys.Contains(inputColumn))
                            referenceDictionary[inputColumn].AddRange(matchedItems);
                        else
                        {
                            var listToAdd = new List<DataRow>();
                            matchedItems.ToList().ForEach(o => listToAdd.Add(o));
                            referenceDictionary.Add(inputColumn, listToAdd);
                        }
                    }
            }

            return valueChangedRows;
        }

        /// <summary>
        /// Recalculates the usage (filters count) of input dataset columns, caused by the passed filter items. 
        /// Expression mapping case
        /// </summary>
        /// <param name="inputDatasetColumns">All of the input dataset columns</param>
        /// <param name="filterExpressionItems">All of the filter items to be processed</param>
        /// <param name="referenceDictionary">Reference dictionary to put all of the matched data rows in</param>
        /// <returns>list of all of the input datasets columns with recalculated filter counters</returns>
        private static HashSet<InputDatasetColumnsRow> UpdateDataSetFiltersExpressionMapping(List<InputDatasetColumnsRow> inputDatasetColumns, 
                                                                                                    List<FilterExpressionItemsRow> filterExpressionItems,
                                                                                                    Dictionary<InputDatasetColumnsRow, List<DataRow>> referenceDictionary)
        {
            var valueChangedRows = new HashSet<InputDatasetColumnsRow>();

            // Retrieve a list of only expressions for item mapping to inpuy dataset columns
            var expressions = filterExpressionItems.Where(filterItem => filterItem.RowState != DataRowState.Deleted && filterItem.FilterTypeID == (int)PositionDataFilterMappingType.Expression && !filterItem.IsFilterValueNull()).ToList();

            // Iterate through all of the input dataset columns, getting how many tree mapping items use any of their names
            foreach (var inputColumn in inputDatasetColumns)
            {
                var matchedItems = expressions.Where(f => ExpressionContainsWord(inputColumn.ColumnName, f.FilterValue));
                inputColumn.FilterCounter += matchedItems.Count();

                ProcessInputColumnAndReferenceDictionary(inputColumn, referenceDictionary, matchedItems);

                valueChangedRows.Add(inputColumn);
            }

            return valueChangedRows;
        }

        /// <summary>
        /// Recalculates the usage (filters count) of input dataset columns, caused by the passed Custom Bucket. 
        /// Input Column mapping case
        /// </summary>
        /// <param name="inputDatasetColumns">All of the input dataset columns</param>
        /// <param name="globalCustomBuckets">All of the Custom Bucket Rows to be processed</param>
        /// <param name="referenceDictionary">Reference dictionary to put all of the matched data rows in</param>
        /// <returns>list of all of the input datasets columns with recalculated filter counters</returns>
        private static HashSet<InputDatasetColumnsRow> UpdateDataSetCustomBucketsColumnMapping(List<InputDatasetColumnsRow> inputDatasetColumns,
                                                                                                    List<GlobalCustomBucketsRow> globalCustomBuckets,
                                                                                                    Dictionary<InputDatasetColumnsRow, List<DataRow>> referenceDictionary)
        {
            var valueChangedRows = new HashSet<InputDatasetColumnsRow>();

            foreach (InputDatasetColumnsRow inputColumn in inputDatasetColumns)
            {
                int count = 0;
                var list = new List<DataRow>();
                // A bucket whose value column and dimension column are both this column is added
                // to the list twice and counts 2.
                foreach (GlobalCustomBucketsRow customBucketRow in globalCustomBuckets)
                {
                    // RowState is checked before any field is read, because reading column values
                    // of a deleted DataRow throws.
                    if (inputColumn.RowState != DataRowState.Deleted && customBucketRow.RowState != DataRowState.Deleted)
                    {
                        if (!customBucketRow.IsCustomBucketValueColumnIDNull() && customBucketRow.CustomBucketValueColumnID == inputColumn.ID)
                        {
                            list.Add(customBucketRow);
                            count++;
                        }
                        if (!customBucketRow.IsCustomDimensionColumnIDNull() && customBucketRow.CustomDimensionColumnID == inputColumn.ID)
                        {
                            list.Add(customBucketRow);
                            count++;
                        }
                    }
                }

                if (referenceDictionary != null)
                    if (count > 0)
                    {
                        if (referenceDictionary.Keys.Contains(inputColumn))
                            referenceDictionary[inputColumn].AddRange(list);
                        else
                            referenceDictionary.Add(inputColumn, list);
                    }
                inputColumn.CustomBucketsCounter += count;
                valueChangedRows.Add(inputColumn);
            }

            return valueChangedRows;
        }

        /// <summary>
        /// Recalculates the usage (filters count) of input dataset columns, caused by the passed Custom Bucket. 
        /// Expression mapping case
        /// </summary>
        /// <param name="inputDatasetColumns">All of the input dataset columns</param>
        /// <param name="globalCustomBuckets">All of the Custom Bucket Rows to be processed</param>
        /// <param name="referenceDictionary">Reference dictionary to put all of the matched data rows in</param>
        /// <returns>list of all of the input datasets columns with recalculated filter counters</returns>
        private static HashSet<InputDatasetColumnsRow> UpdateDataSetCustomBucketsExpressionMapping(List<InputDatasetColumnsRow> inputDatasetColumns,
                                                                                                    List<GlobalCustomBucketsRow> globalCustomBuckets,
                                                                                                    Dictionary<InputDatasetColumnsRow, List<DataRow>> referenceDictionary)
        {
            var valueChangedRows = new HashSet<InputDatasetColumnsRow>();
            // Value and dimension expressions are kept apart. A bucket whose value expression and
            // dimension expression both name the column counts 2.
            var customBucketsValueExpressions = globalCustomBuckets.Where(item => item.RowState != DataRowState.Deleted && item.CustomBucketValueMappingType == (int)PositionDataTreeItemMappingType.Expression && !item.IsCustomBucketValueNull()).ToList();
            var customBucketsDimensionExpressions = globalCustomBuckets.Where(item => item.RowState != DataRowState.Deleted && item.CustomDimensionMappingType == (int)PositionDataTreeItemMappingType.Expression && !item.IsCustomDimensionValueNull()).ToList();

            foreach (InputDatasetColumnsRow inputColumn in inputDatasetColumns)
            {
                int count = 0;
                // Lazy. Count and the dictionary step each re-run the match, so every expression
                // is parsed twice per column.
                var countValueCollection = customBucketsValueExpressions.Where(o => ExpressionContainsWord(inputColumn.ColumnName, o.CustomBucketValue));
                var countDimensionCollection = customBucketsDimensionExpressions.Where(o => ExpressionContainsWord(inputColumn.ColumnName, o.CustomDimensionValue));

                count += countValueCollection.Count();
                ProcessInputColumnAndReferenceDictionary(inputColumn, referenceDictionary, countValueCollection);
                count += countDimensionCollection.Count();
                ProcessInputColumnAndReferenceDictionary(inputColumn, referenceDictionary, countDimensionCollection);

                inputColumn.CustomBucketsCounter += count;
                valueChangedRows.Add(inputColumn);
            }

            return valueChangedRows;
        }

        /// <summary>
        /// Recalculates the usage (filters count) of input dataset columns, caused by the passed Custom Bucket. 
        /// Calculated Field mapping case
        /// </summary>
        /// <param name="inputDatasetColumns">All of the input dataset columns</param>
        /// <param name="globalCustomBuckets">All of the Custom Bucket Rows to be processed</param>
        /// <param name="calculatedFields">All of the calculated fields</param>
        /// <param name="referenceDictionary">Reference dictionary to put all of the matched data rows in</param>
        /// <returns>list of all of the input datasets columns with recalculated filter counters</returns>
        private static HashSet<InputDatasetColumnsRow> UpdateDataSetCustomBucketsCalculatedFieldMapping(List<InputDatasetColumnsRow> inputDatasetColumns,
                                                                                                            List<GlobalCustomBucketsRow> globalCustomBuckets,
                                                                                                            List<CalculatedFieldsRow> calculatedFields,
                                                                                                            Dictionary<InputDatasetColumnsRow, List<DataRow>> referenceDictionary)
        {
            var valueChangedRows = new HashSet<InputDatasetColumnsRow>();
            var customBucketsValueCalcFieldLogics = globalCustomBuckets.Where(item => item.RowState != DataRowState.Deleted && item.CustomBucketValueMappingType == (int)PositionDataTreeItemMappingType.CalculatedField && !item.IsCustomBucketValueCalculatedFieldIDNull())
                                                                       .ToList();
            var customBucketsDimensionCalcFieldLogics = globalCustomBuckets.Where(item => item.RowState != DataRowState.Deleted && item.CustomDimensionMappingType == (int)PositionDataTreeItemMappingType.CalculatedField && !item.IsCustomDimensionCalculatedFieldIDNull())
                                                                           .ToList();

            // Unlike a Dictionary, a lookup accepts a null key when no calculated field has the
            // ID. The group.Key.Expression read below would then throw NullReferenceException, so
            // every referenced ID must exist.
            var dicCalcFieldToCustomBucketValues = customBucketsValueCalcFieldLogics.ToLookup(item => GetCalculatedFieldByID(item.CustomBucketValueCalculatedFieldID, calculatedFields));

            var dicCalcFieldToCustomBucketDimensions = customBucketsDimensionCalcFieldLogics.ToLookup(item => GetCalculatedFieldByID(item.CustomDimensionCalculatedFieldID, calculatedFields));

            foreach (InputDatasetColumnsRow inputColumn in inputDatasetColumns)
            {
                // Counts custom bucket rows, not calculated fields. A field naming the column that
                // is used by 2 bucket values adds 2.
                var countValueCustomBucketsMatch = dicCalcFieldToCustomBucketValues.Where(group => ExpressionContainsWord(inputColumn.ColumnName, group.Key.Expression)).SelectMany(group => group);
                var countDimensionCustomBucketsMatch = dicCalcFieldToCustomBucketDimensions.Where(group => ExpressionContainsWord(inputColumn.ColumnName, group.Key.Expression)).SelectMany(group => group);

                inputColumn.CustomBucketsCounter += countValueCustomBucketsMatch.Count();
                ProcessInputColumnAndReferenceDictionary(inputColumn, referenceDictionary, countValueCustomBucketsMatch);
                inputColumn.CustomBucketsCounter += countDimensionCustomBucketsMatch.Count();
                ProcessInputColumnAndReferenceDictionary(inputColumn, referenceDictionary, countDimensionCustomBucketsMatch);

                valueChangedRows.Add(inputColumn);
            }

            return valueChangedRows;
        }

        /// <summary>
        /// Recalculates the usage (filters count) of input dataset columns, caused by the passed Custom Bucket. 
        /// Look Up Rule mapping case
        /// </summary>
        /// <param name="inputDatasetColumns">All of the input dataset columns</param>
        /// <param name="globalCustomBuckets">All of the Custom Bucket Rows to be processed</param>
        /// <param name="lookUpRules">All of the Look Up Rules</param>
        /// <param name="referenceDictionary">Reference dictionary to put all of the matched data rows in</param>
        /// <returns>list of all of the input datasets columns with recalculated filter counters</returns>
        private static IEnumerable<InputDatasetColumnsRow> UpdateDataSetCustomBucketsLookUpRuleMapping(List<InputDatasetColumnsRow> inputDatasetColumns,
                                                                                                            List<GlobalCustomBucketsRow> globalCustomBuckets,
                                                                                                            List<LookUpRulesRow> lookUpRules,
                                                                                                            Dictionary<InputDatasetColumnsRow, List<DataRow>> referenceDictionary)
        {
            var valueChangedRows = new HashSet<InputDatasetColumnsRow>();
            var customBucketsValueLookUpRules = globalCustomBuckets.Where(item => item.RowState != DataRowState.Deleted && item.CustomBucketValueMappingType == (int)PositionDataTreeItemMappingType.LookUpRule && !item.IsCustomBucketValueLookUpRuleIDNull())
                                                                 .ToList();
            var customBucketsDimensionLookUpRules = globalCustomBuckets.Where(item => item.RowState != DataRowState.Deleted && item.CustomDimensionMappingType == (int)PositionDataTreeItemMappingType.LookUpRule && !item.IsCustomDimensionLookUpRuleIDNull())
                                                                     .ToList();

            // Same rule as the calculated field lookups: a rule ID with no match gives a null key,
            // and reading group.Key.DataSourceBindingColumnName below then throws.
            var dicLookUpRuleToCustomBucketValues = customBucketsValueLookUpRules.ToLookup(item => GetLookUpRuleByID(item.CustomBucketValueLookUpRuleID, lookUpRules));

            var dicLookUpRuleToCustomBucketDimensions = customBucketsDimensionLookUpRules.ToLookup(item => GetLookUpRuleByID(item.CustomDimensionLookUpRuleID, lookUpRules));

            foreach (InputDatasetColumnsRow inputColumn in inputDatasetColumns)
            {
                // Exact, case-sensitive name equality with the rule's binding column, as in the
                // tree look up rule pass.
                var countValueCustomBucketsMatch = dicLookUpRuleToCustomBucketValues.Where(group => inputColumn.ColumnName == group.Key.DataSourceBindingColumnName).SelectMany(group => group);
                var countDimensionCustomBucketsMatch = dicLookUpRuleToCustomBucketDimensions.Where(group => inputColumn.ColumnName == group.Key.DataSourceBindingColumnName).SelectMany(group => group);

                inputColumn.CustomBucketsCounter += countValueCustomBucketsMatch.Count();
                ProcessInputColumnAndReferenceDictionary(inputColumn, referenceDictionary, countValueCustomBucketsMatch);
                inputColumn.CustomBucketsCounter += countDimensionCustomBucketsMatch.Count();
                ProcessInputColumnAndReferenceDictionary(inputColumn, referenceDictionary, countDimensionCustomBucketsMatch);

                valueChangedRows.Add(inputColumn);
            }

            return valueChangedRows;
        }

        /// <summary>
        /// This method uses a <see cref="RegexExpressionParser"/> to get all of the names that appear in a given expression. 
        /// This method does not count if the item appears more than once in the the expression.
        /// </summary>
        /// <param name="expression">Expression to parse</param>
        /// <returns>List of strings that appear in the given expression</returns>
        private static List<string> GetNamesFromExpression(string expression)
        {
            var parser = new RegexExpressionParser();
            var tokens = parser.Parse(expression);
            // Only tokens the parser types as ColumnName are returned, so a name inside any other
            // kind of token does not count. Duplicates are kept; callers only test presence.
            return tokens.Where(item=>item.Type == TokenData.TokenType.ColumnName).Select(item=>item.Value).ToList();
        }

        /// <summary>
        /// Determines the number of occurrences of the first string in the rest of the list.
        /// </summary>
        /// <param name="itemToFind">Thes tring to find the number of occurrences for</param>
        /// <param name="expressions">The set of sentences to determine the number of occurrences in</param>
        /// <returns>The number of occurrences of itemToFind in the expressions</returns>
        private static int GetNumberOfMatches(string itemToFind, List<string> expressions)
        {
            int counter = 0;
            foreach(string s in expressions)
                if (ExpressionContainsWord(itemToFind, s))
                    counter++;
            return counter;
        }

        /// <summary>
        /// Determines whether an expression contains the given word. The word's presence within the expression is established by it's placement
        /// in the set of variables of the expressions.
        /// </summary>
        /// <param name="itemToFind">Thes tring to find the number of occurrences for</param>
        /// <param name="expression">The set of sentences to determine the number of occurrences in</param>
        /// <returns>Whether or not expression contains itemToFind</returns>
        public static bool ExpressionContainsWord(string itemToFind, string expression)
        {
            // The cheap substring test runs first, so the parser only runs when the name appears
            // somewhere as text. The parsed names then reject text-only hits. For example, column
            // "Amount" and an expression naming "TotalAmount" pass Contains, but the result is
            // false if the parser returns "TotalAmount" as one name. Both checks are ordinal and
            // case-sensitive. A null expression throws, so callers pass only non-null values.
            return expression.Contains(itemToFind) && (GetNamesFromExpression(expression).Contains(itemToFind));
        }

        /// <summary>
        /// Processes the input dataset column item and its matched items.
        /// This method checks if the input dataset columns item is already used in the passed dictionary, if so it adds to its collection
        /// all of the passed matched items but if the input dataset column item is not yet used as a key in the passed dictionary it 
        /// creates it and adds all of the passed list of matched items the dictionary entry.
        /// </summary>
        /// <param name="inputColumn">The input dataset column to process</param>
        /// <param name="dictionary">Dictionary(refernce) to save all of the matched items to</param>
        /// <param name="itemsWithColumn">The list of matchedItems to save</param>
        private static void ProcessInputColumnAndReferenceDictionary(InputDatasetColumnsRow inputColumn,
                                                                        Dictionary<InputDatasetColumnsRow, List<DataRow>> dictionary, 
                                                                        IEnumerable<DataRow> itemsWithColumn)
        {
            // With no dictionary only the counters are updated; every pass still computes its
            // counts.
            if (dictionary == null)
                return;

            // Count() enumerates the sequence once and AddRange or ToList enumerates it again.
            // When nothing matched, no key is created, so unused columns have no entry.
            if (itemsWithColumn.Count() > 0)
            {
                // An existing entry is extended in place. A new key gets a ToList copy, so later
                // appends never touch the caller's sequence.
                if (dictionary.Keys.Contains(inputColumn))
                    dictionary[inputColumn].AddRange(itemsWithColumn);
                else
                    dictionary.Add(inputColumn, itemsWithColumn.ToList());
            }
        }

        /// <summary>
        /// Returns null when no field has the ID, and the first match when several share it.
        /// </summary>
        private static CalculatedFieldsRow GetCalculatedFieldByID(int calculatedFieldID, List<CalculatedFieldsRow> calculatedFields)
        {
            return calculatedFields.Where(field => field.ID == calculatedFieldID).FirstOrDefault();
        }

        /// <summary>
        /// Returns null when no rule has the ID, and the first match when several share it.
        /// </summary>
        private static LookUpRulesRow GetLookUpRuleByID(int ruleID, List<LookUpRulesRow> lookUpRules)
        {
            return lookUpRules.Where(field => field.ID == ruleID).FirstOrDefault();
        }
    }
}
