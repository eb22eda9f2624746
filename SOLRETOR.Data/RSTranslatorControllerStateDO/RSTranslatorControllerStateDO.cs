/*
 * Defines the typed tables of the translator controller state on one generic base. The base stores
 * the table name and a row factory, and DataTable calls NewRowFromBuilder whenever it makes a row,
 * so NewRow and each table's NewXRow wrapper return the table's own row class. Each table's
 * constructor adds its columns. Each row class reads and writes those columns through typed
 * properties that cast the stored value, so a column still holding DBNull makes the getter throw
 * InvalidCastException; the IsXNull methods test for this first. No keys, constraints or relations
 * are set, and WorkingPositions starts with no columns.
 */
using System;
using System.Data;

namespace SOLRETOR.Data.RSTranslatorControllerStateDO
{
    /// <summary>
    /// Typed table of the translator controller state: makes the rows of its own row type
    /// </summary>
    public abstract class StateDataTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
    {
        /// <summary>
        /// Makes the concrete row from the builder. It is set in the base constructor, before any
        /// row can be made.
        /// </summary>
        private readonly Func<DataRowBuilder, TRow> rowFactory;

        /// <summary>
        /// Derived tables pass a lambda that calls their row class's internal constructor.
        /// </summary>
        protected StateDataTable(string tableName, Func<DataRowBuilder, TRow> rowFactory)
        {
            TableName = tableName;
            this.rowFactory = rowFactory;
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            // Called whenever the table creates a row, so every row in the table is a TRow. The
            // TypedTableBase enumerator casts each row to TRow and relies on this.
            return rowFactory(builder);
        }

        protected override Type GetRowType()
        {
            // Must report the same type that rowFactory builds, so the two change together.
            return typeof(TRow);
        }
    }

    /// <summary>
    /// One row per input dataset column: an ID, the column name and three int counters.
    /// </summary>
    public class InputDatasetColumnsDataTable : StateDataTable<InputDatasetColumnsRow>
    {
        public InputDatasetColumnsDataTable()
            : base("InputDatasetColumns", builder => new InputDatasetColumnsRow(builder))
        {
            // No primary key is set, so the table itself accepts duplicate IDs.
            Columns.Add("ID", typeof(int));
            Columns.Add("ColumnName", typeof(string));
            Columns.Add("TreeCounter", typeof(int));
            Columns.Add("FilterCounter", typeof(int));
            Columns.Add("CustomBucketsCounter", typeof(int));
        }

        /// <summary>
        /// Returns a detached row with every column DBNull. It must be filled and then passed to
        /// Rows.Add to join the table.
        /// </summary>
        public InputDatasetColumnsRow NewInputDatasetColumnsRow()
        {
            // The cast holds because this table's factory always makes InputDatasetColumnsRow.
            return (InputDatasetColumnsRow)NewRow();
        }
    }

    public class InputDatasetColumnsRow : DataRow
    {
        /// <summary>
        /// Called only by the table's row factory.
        /// </summary>
        internal InputDatasetColumnsRow(DataRowBuilder builder)
            : base(builder)
        {
        }

        public int ID
        {
            // Reading ID before it is set, for example on a fresh row, throws InvalidCastException
            // because the cell holds DBNull.
            get { return (int)this["ID"]; }
            set { this["ID"] = value; }
        }

        public string ColumnName
        {
            get { return (string)this["ColumnName"]; }
            set { this["ColumnName"] = value; }
        }

        public int TreeCounter
        {
            get { return (int)this["TreeCounter"]; }
            set { this["TreeCounter"] = value; }
        }

        public int FilterCounter
        {
            get { return (int)this["FilterCounter"]; }
            set { this["FilterCounter"] = value; }
        }

        public int CustomBucketsCounter
        {
            get { return (int)this["CustomBucketsCounter"]; }
            set { this["CustomBucketsCounter"] = value; }
        }

        /// <summary>
        /// Only FilterCounter has a null test here. For the other columns, DataRow.IsNull can be
        /// called with the column name.
        /// </summary>
        public bool IsFilterCounterNull()
        {
            return IsNull("FilterCounter");
        }
    }

    /// <summary>
    /// No DataRelation or foreign-key constraint is defined for InputDatasetColumnID,
    /// CalculatedFieldID or LookUpRuleID, so values with no matching row elsewhere are accepted.
    /// </summary>
    public class MappingTreeItemsDataTable : StateDataTable<MappingTreeItemsRow>
    {
        public MappingTreeItemsDataTable()
            : base("MappingTreeItems", builder => new MappingTreeItemsRow(builder))
        {
            Columns.Add("TreeItemMappingType", typeof(int));
            Columns.Add("InputDatasetColumnID", typeof(int));
            Columns.Add("TreeItemValue", typeof(string));
            Columns.Add("CalculatedFieldID", typeof(int));
            Columns.Add("LookUpRuleID", typeof(int));
        }

        public MappingTreeItemsRow NewMappingTreeItemsRow()
        {
            return (MappingTreeItemsRow)NewRow();
        }
    }

    public class MappingTreeItemsRow : DataRow
    {
        internal MappingTreeItemsRow(DataRowBuilder builder)
            : base(builder)
        {
        }

        public int TreeItemMappingType
        {
            get { return (int)this["TreeItemMappingType"]; }
            set { this["TreeItemMappingType"] = value; }
        }

        public int InputDatasetColumnID
        {
            get { return (int)this["InputDatasetColumnID"]; }
            set { this["InputDatasetColumnID"] = value; }
        }

        public string TreeItemValue
        {
            // IsTreeItemValueNull tells an unset value apart from an empty string.
            get { return (string)this["TreeItemValue"]; }
            set { this["TreeItemValue"] = value; }
        }

        public int CalculatedFieldID
        {
            get { return (int)this["CalculatedFieldID"]; }
            set { this["CalculatedFieldID"] = value; }
        }

        public int LookUpRuleID
        {
            get { return (int)this["LookUpRuleID"]; }
            set { this["LookUpRuleID"] = value; }
        }

        /// <summary>
        /// Test before reading: for a row with TreeItemValue "X" and no InputDatasetColumnID,
        /// IsInputDatasetColumnIDNull() is true and the InputDatasetColumnID getter would throw.
        /// </summary>
        public bool IsInputDatasetColumnIDNull()
        {
            return IsNull("InputDatasetColumnID");
        }

        public bool IsTreeItemValueNull()
        {
            return IsNull("TreeItemValue");
        }

        public bool IsCalculatedFieldIDNull()
        {
            return IsNull("CalculatedFieldID");
        }

        public bool IsLookUpRuleIDNull()
        {
            return IsNull("LookUpRuleID");
        }
    }

    /// <summary>
    /// ID and expression text for each calculated field. Neither column has a null test, so reading
    /// either one before it is set throws.
    /// </summary>
    public class CalculatedFieldsDataTable : StateDataTable<CalculatedFieldsRow>
    {
        public CalculatedFieldsDataTable()
            : base("CalculatedFields", builder => new CalculatedFieldsRow(builder))
        {
            Columns.Add("ID", typeof(int));
            Columns.Add("Expression", typeof(string));
        }

        public CalculatedFieldsRow NewCalculatedFieldsRow()
        {
            return (CalculatedFieldsRow)NewRow();
        }
    }

    public class CalculatedFieldsRow : DataRow
    {
        internal CalculatedFieldsRow(DataRowBuilder builder)
            : base(builder)
        {
        }

        public int ID
        {
            get { return (int)this["ID"]; }
            set { this["ID"] = value; }
        }

        public string Expression
        {
            // The string cast also throws on DBNull, so an unset expression is not read as null.
            get { return (string)this["Expression"]; }
            set { this["Expression"] = value; }
        }
    }

    /// <summary>
    /// ID and the name of a data source binding column for each lookup rule.
    /// </summary>
    public class LookUpRulesDataTable : StateDataTable<LookUpRulesRow>
    {
        public LookUpRulesDataTable()
            : base("LookUpRules", builder => new LookUpRulesRow(builder))
        {
            Columns.Add("ID", typeof(int));
            Columns.Add("DataSourceBindingColumnName", typeof(string));
        }

        public LookUpRulesRow NewLookUpRulesRow()
        {
            return (LookUpRulesRow)NewRow();
        }
    }

    public class LookUpRulesRow : DataRow
    {
        internal LookUpRulesRow(DataRowBuilder builder)
            : base(builder)
        {
        }

        public int ID
        {
            get { return (int)this["ID"]; }
            set { this["ID"] = value; }
        }

        public string DataSourceBindingColumnName
        {
            get { return (string)this["DataSourceBindingColumnName"]; }
            set { this["DataSourceBindingColumnName"] = value; }
        }
    }

    /// <summary>
    /// A filter type ID, an input dataset column ID and a value. Only FilterValue has a null test.
    /// </summary>
    public class FilterExpressionItemsDataTable : StateDataTable<FilterExpressionItemsRow>
    {
        public FilterExpressionItemsDataTable()
            : base("FilterExpressionItems", builder => new FilterExpressionItemsRow(builder))
        {
            Columns.Add("FilterTypeID", typeof(int));
            Columns.Add("InputDatasetColumnID", typeof(int));
            Columns.Add("FilterValue", typeof(string));
        }

        public FilterExpressionItemsRow NewFilterExpressionItemsRow()
        {
            return (FilterExpressionItemsRow)NewRow();
        }
    }

    public class FilterExpressionItemsRow : DataRow
    {
        internal FilterExpressionItemsRow(DataRowBuilder builder)
            : base(builder)
        {
        }

        public int FilterTypeID
        {
            get { return (int)this["FilterTypeID"]; }
            set { this["FilterTypeID"] = value; }
        }

        public int InputDatasetColumnID
        {
            get { return (int)this["InputDatasetColumnID"]; }
            set { this["InputDatasetColumnID"] = value; }
        }

        public string FilterValue
        {
            get { return (string)this["FilterValue"]; }
            set { this["FilterValue"] = value; }
        }

        public bool IsFilterValueNull()
        {
            return IsNull("FilterValue");
        }
    }

    /// <summary>
    /// Each row holds two parallel groups of five columns, one for the bucket value and one for the
    /// dimension: a mapping type, a literal value, a column ID, a calculated field ID and a lookup
    /// rule ID.
    /// </summary>
    public class GlobalCustomBucketsDataTable : StateDataTable<GlobalCustomBucketsRow>
    {
        public GlobalCustomBucketsDataTable()
            : base("GlobalCustomBuckets", builder => new GlobalCustomBucketsRow(builder))
        {
            Columns.Add("CustomBucketValueMappingType", typeof(int));
            Columns.Add("CustomDimensionMappingType", typeof(int));
            Columns.Add("CustomBucketValue", typeof(string));
            Columns.Add("CustomDimensionValue", typeof(string));
            Columns.Add("CustomBucketValueColumnID", typeof(int));
            Columns.Add("CustomDimensionColumnID", typeof(int));
            Columns.Add("CustomBucketValueCalculatedFieldID", typeof(int));
            Columns.Add("CustomDimensionCalculatedFieldID", typeof(int));
            Columns.Add("CustomBucketValueLookUpRuleID", typeof(int));
            Columns.Add("CustomDimensionLookUpRuleID", typeof(int));
        }

        public GlobalCustomBucketsRow NewGlobalCustomBucketsRow()
        {
            return (GlobalCustomBucketsRow)NewRow();
        }
    }

    public class GlobalCustomBucketsRow : DataRow
    {
        internal GlobalCustomBucketsRow(DataRowBuilder builder)
            : base(builder)
        {
        }

        public int CustomBucketValueMappingType
        {
            get { return (int)this["CustomBucketValueMappingType"]; }
            set { this["CustomBucketValueMappingType"] = value; }
        }

        public int CustomDimensionMappingType
        {
            get { return (int)this["CustomDimensionMappingType"]; }
            set { this["CustomDimensionMappingType"] = value; }
        }

        public string CustomBucketValue
        {
            get { return (string)this["CustomBucketValue"]; }
            set { this["CustomBucketValue"] = value; }
        }

        public string CustomDimensionValue
        {
            get { return (string)this["CustomDimensionValue"]; }
            set { this["CustomDimensionValue"] = value; }
        }

        public int CustomBucketValueColumnID
        {
            // Like every int getter here, this throws InvalidCastException while the cell is
            // DBNull. IsCustomBucketValueColumnIDNull checks for that.
            get { return (int)this["CustomBucketValueColumnID"]; }
            set { this["CustomBucketValueColumnID"] = value; }
        }

        public int CustomDimensionColumnID
        {
            get { return (int)this["CustomDimensionColumnID"]; }
            set { this["CustomDimensionColumnID"] = value; }
        }

        public int CustomBucketValueCalculatedFieldID
        {
            get { return (int)this["CustomBucketValueCalculatedFieldID"]; }
            set { this["CustomBucketValueCalculatedFieldID"] = value; }
        }

        public int CustomDimensionCalculatedFieldID
        {
            get { return (int)this["CustomDimensionCalculatedFieldID"]; }
            set { this["CustomDimensionCalculatedFieldID"] = value; }
        }

        public int CustomBucketValueLookUpRuleID
        {
            get { return (int)this["CustomBucketValueLookUpRuleID"]; }
            set { this["CustomBucketValueLookUpRuleID"] = value; }
        }

        public int CustomDimensionLookUpRuleID
        {
            get { return (int)this["CustomDimensionLookUpRuleID"]; }
            set { this["CustomDimensionLookUpRuleID"] = value; }
        }

        /// <summary>
        /// Every column except the two mapping types has a null test, so a row may leave any of the
        /// eight other columns DBNull. Test a column before calling its getter.
        /// </summary>
        public bool IsCustomBucketValueNull()
        {
            return IsNull("CustomBucketValue");
        }

        public bool IsCustomDimensionValueNull()
        {
            return IsNull("CustomDimensionValue");
        }

        public bool IsCustomBucketValueColumnIDNull()
        {
            return IsNull("CustomBucketValueColumnID");
        }

        public bool IsCustomDimensionColumnIDNull()
        {
            return IsNull("CustomDimensionColumnID");
        }

        public bool IsCustomBucketValueCalculatedFieldIDNull()
        {
            return IsNull("CustomBucketValueCalculatedFieldID");
        }

        public bool IsCustomDimensionCalculatedFieldIDNull()
        {
            return IsNull("CustomDimensionCalculatedFieldID");
        }

        public bool IsCustomBucketValueLookUpRuleIDNull()
        {
            return IsNull("CustomBucketValueLookUpRuleID");
        }

        public bool IsCustomDimensionLookUpRuleIDNull()
        {
            return IsNull("CustomDimensionLookUpRuleID");
        }
    }

    /// <summary>
    /// Named table with no columns of its own. Its schema must be added before its rows can hold
    /// values.
    /// </summary>
    public class WorkingPositionsDataTable : StateDataTable<WorkingPositionsRow>
    {
        public WorkingPositionsDataTable()
            : base("WorkingPositions", builder => new WorkingPositionsRow(builder))
        {
        }

        public WorkingPositionsRow NewWorkingPositionsRow()
        {
            // The row has no values until columns exist.
            return (WorkingPositionsRow)NewRow();
        }
    }

    /// <summary>
    /// Row class with no typed properties; values are reached through the DataRow indexer.
    /// </summary>
    public class WorkingPositionsRow : DataRow
    {
        internal WorkingPositionsRow(DataRowBuilder builder)
            : base(builder)
        {
        }
    }
}
