/*
 * Answers SELECT queries against a fixed set of metadata tables (sys_procedures,
 * sys_procedureparameters, sys_tables, sys_views, sys_tablecolumns, sys_viewcolumns,
 * sys_keycolumns, sys_connection_props) by fetching row descriptors from a ConnectionProvider and
 * pairing them with a column schema for the queried table. ExecuteMetadataQuery is the entry
 * point: it may pre-evaluate the WHERE clause against an empty row, calls LoadColumns for the
 * rows, picks the result schema by table name, and hands both to a MetadataDataReader. LoadColumns
 * pulls a name filter from an equality condition through ResolveFilter, then dispatches either to
 * the connection or to the Collect helpers, which fan out over every matching table, view or
 * procedure when no single name resolves. The static FillRows and BuildTable turn a descriptor
 * list into a SchemaTableView with one row per descriptor. The connection passed to the
 * constructor is the only instance state.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Collections.Generic;

namespace App.Collections 
{
  internal partial class SchemaMetadataReader 
  {
    /// <summary>
    /// Appends one row to rowset per descriptor, in list order, with every schema field read from
    /// FieldTypeResolver. Existing rows are kept, so filling the same rowset twice gives each
    /// descriptor two rows. An empty list adds nothing, and a null list throws at columns.Count.
    /// </summary>
    internal static void FillRows(SchemaTableView rowset, List<ColumnDescriptor> columns) 
    {
      for (int i = 0; i < columns.Count; i++) 
      {
          ColumnDescriptor op = columns[i];
          // NewRow gives a detached row shaped like the table; it joins the table only at Rows.Add
          // below, once every field is set.
          DataRow newRow = rowset.NewRow();
          Type type = FieldTypeResolver.GetDataType(op);
          newRow[SchemaTableView.ColumnName] = FieldTypeResolver.GetColumnName(op);
          newRow[SchemaTableView.ColumnOrdinal] = FieldTypeResolver.GetColumnOrdinal(op);
          newRow[SchemaTableView.ColumnSize] = FieldTypeResolver.GetColumnSize(op);
          newRow[SchemaTableView.NumericPrecision] = FieldTypeResolver.GetNumericPrecision(op);
          // The resolved type is reused for three schema columns, so GetDataType is called once per
          // descriptor.
          newRow[SchemaTableView.DataType] = type;
          newRow[SchemaTableView.NumericScale] = FieldTypeResolver.GetNumericScale(op);
          newRow[SchemaTableView.IsLong] = FieldTypeResolver.GetIsLong(op);
          newRow[SchemaTableView.AllowDBNull] = FieldTypeResolver.GetAllowDBNull(op);
          newRow[SchemaTableView.IsReadOnly] = FieldTypeResolver.GetIsReadOnly(op);
          newRow[SchemaTableView.IsRowVersion] = FieldTypeResolver.GetIsRowVersion(op);
          newRow[SchemaTableView.IsUnique] = FieldTypeResolver.GetIsUnique(op);
          newRow[SchemaTableView.IsKey] = FieldTypeResolver.GetIsKey(op);
          // ProviderType and NonVersionedProviderType get the same resolved Type object as
          // DataType, not a separate provider type code.
          newRow[SchemaTableView.ProviderType] = type;
          newRow[SchemaTableView.NonVersionedProviderType] = type;
          newRow[SchemaTableView.IsAutoIncrement] = FieldTypeResolver.GetIsAutoIncrement(op);
          newRow[SchemaTableView.BaseSchemaName] = FieldTypeResolver.GetBaseSchemaName(op);
          newRow[SchemaTableView.BaseCatalogName] = FieldTypeResolver.GetBaseCatalogName(op);
          newRow[SchemaTableView.BaseTableName] = FieldTypeResolver.GetBaseTableName(op);
          newRow[SchemaTableView.BaseColumnName] = FieldTypeResolver.GetBaseColumnName(op);
          rowset.Rows.Add(newRow);
      }
    }

    /// <summary>
    /// Creates a new SchemaTableView and fills it through FillRows, so the returned table holds
    /// exactly one row per descriptor, in list order.
    /// </summary>
    internal static SchemaTableView BuildTable(List<ColumnDescriptor> columns) 
    {
      SchemaTableView rowset = new SchemaTableView();
      SchemaMetadataReader.FillRows(rowset, columns);

      return rowset;
    }
    /// <summary>
    /// Used by every lookup in LoadColumns and the Collect helpers, and its EmptyRowSource is what
    /// the WHERE clause is pre-evaluated against.
    /// </summary>
    private ConnectionProvider connection;
    /// <summary>
    /// Stores conn without checking it; nothing else is set up here.
    /// </summary>
    public SchemaMetadataReader(ConnectionProvider conn) 
    {
      this.connection = conn;
    }

    /// <summary>Gets the filtered schema</summary>
    /// <param name="parser">The statement to gather filter information from.</param>
    /// <returns>Result set describing the requested metadata.</returns>
    public ResultSet ExecuteMetadataQuery(Statement parser, ItemList<QueryParameter> args) 
    {
      // Anything other than a SELECT has no SELECT statement and is refused with a 400 error.
      if (parser.GetSelectStatement() == null)
        throw MetadataException.Create(400, MessageFormatter.Format("Only SELECT queries can be executed on metadata tables.", new object[]{}));

      StatementMetadata statement = parser.GetSelectStatement();
      // Starting from an empty list means a WHERE that pre-evaluates to false gives the reader
      // zero rows but still the full result schema built below.
      ItemList<ColumnDescriptor> columns = new ItemList<ColumnDescriptor>();
      // Metadata rows are skipped only when statement.Where is present and its Matches(...) result equals
      // false. A null Where always loads them.
      if (!(statement.Where != null && statement.Where.Matches(this.connection.EmptyRowSource).Equals(false))) 
      {
        columns = this.LoadColumns(statement, args);
      }
      ItemList<ColumnDescriptor> resultColumns = null;
      // Holds a single entry keyed by the lower-cased name of the queried table, mapping it to the
      // result schema chosen below.
      KeyValueMap<string, ItemList<ColumnDescriptor>> resultColumnMap = new KeyValueMap<string, ItemList<ColumnDescriptor>>();

      // Each known system table gets a fixed schema; any other name falls through to the last
      // branch. For sys_procedures the ordinals run 0 to 3, and Id is the only column whose fifth
      // CreateColumn argument is true.
      if (MetadataNames.IsSameName("sys_procedures", statement.TableName)) 
      {
        resultColumns = new ItemList<ColumnDescriptor>();
        int iCol = 0;
        resultColumns.Add(FieldTypeResolver.CreateColumn("sys_procedures", "Id", iCol++, "string", true, true));
        resultColumns.Add(FieldTypeResolver.CreateColumn("sys_procedures", "ProcedureName", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.CreateColumn("sys_procedures", "SchemaName", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.CreateColumn("sys_procedures", "CatalogName", iCol++, "string", false, true));
      }
      else if (MetadataNames.IsSameName("sys_procedureparameters", statement.TableName)) 
      {
        resultColumns = new ItemList<ColumnDescriptor>();
        int iCol = 0;
        resultColumns.Add(FieldTypeResolver.CreateColumn("sys_procedureparameters", "Id", iCol++, "string", true, true));
        resultColumns.Add(FieldTypeResolver.CreateColumn("sys_procedureparameters", "ProcedureName", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.CreateColumn("sys_procedureparameters", "ParameterName", iCol++, "string", false, true)); 
        resultColumns.Add(FieldTypeResolver.CreateColumn("sys_procedureparameters", "Ordinal", iCol++, "int", false, true));
        resultColumns.Add(FieldTypeResolver.CreateColumn("sys_procedureparameters", "DataType", iCol++, "string", false, true));
        // SystemDataType is declared with the type name "Type" rather than "string", unlike the
        // other columns here.
        resultColumns.Add(FieldTypeResolver.CreateColumn("sys_procedureparameters", "SystemDataType", iCol++, "Type", false, true));
        resultColumns.Add(FieldTypeResolver.CreateColumn("sys_procedureparameters", "Description", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.CreateColumn("sys_procedureparameters", "Direction", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.CreateColumn("sys_procedureparameters", "Scale", iCol++, "int", false, true));
      }
      else if (MetadataNames.IsSameName("sys_tables", statement.TableName)) 
      {
        resultColumns = SchemaMetadataReader.GetTablesColumns();
      }
      else if (MetadataNames.IsSameName("sys_views", statement.TableName)) 
      {
        resultColumns = SchemaMetadataReader.GetViewsColumns();
      }
      else if (MetadataNames.IsSameName("sys_tablecolumns", statement.TableName) || MetadataNames.IsSameName("sys_viewcolumns", statement.TableName)) 
      {
        resultColumns = SchemaMetadataReader.GetTableColumnsSchema(); 
      }
      else if (MetadataNames.IsSameName("sys_connection_props", statement.TableName)) 
      {   
        // Six string columns with ordinals 0 to 5, none with the fifth CreateColumn argument true.
        int iCol = 0;
        resultColumns = new ItemList<ColumnDescriptor>();
        resultColumns.Add(FieldTypeResolver.CreateColumn("sys_connection_props", "Name", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.CreateColumn("sys_connection_props", "ShortDescription", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.CreateColumn("sys_connection_props", "Type", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.CreateColumn("sys_connection_props", "Values", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.CreateColumn("sys_connection_props", "Default", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.CreateColumn("sys_connection_props", "Category", iCol++, "string", false, true));
      }
      else if (MetadataNames.IsSameName("sys_keycolumns", statement.TableName)) 
      {
        resultColumns = SchemaMetadataReader.GetKeyColumnsSchema(); 
      }
      else 
      { 
        // Any other name is treated as a user table: a sys_tablecolumns query for it is built,
        // with single quotes doubled so a name such as a'b becomes the literal 'a''b'. The column
        // descriptors of that table then serve as the result schema.
        Statement tableDetailsQuery = Statement.Parse("Select * from sys_tablecolumns WHERE TableName='" + statement.TableName.Replace("'", "''") + "'");
        // Null is passed for the parameters because the generated WHERE holds a quoted literal
        // rather than a parameter reference.
        resultColumns = this.LoadColumns(tableDetailsQuery.GetSelectStatement(), null);
      }

      // The key is lower-cased with ToLowerInvariant; the rows, this map, the statement and the
      // connection all go to MetadataDataReader, which is returned as the ResultSet.
      resultColumnMap.Set(statement.TableName.ToLowerInvariant(), resultColumns);
      return new MetadataDataReader(columns, resultColumnMap, statement, this.connection);
    }

    /// <summary>
    /// Five string columns for sys_tables with ordinals 0 to 4, only Id having the fifth
    /// CreateColumn argument true. Each call builds a new list.
    /// </summary>
    public static ItemList<ColumnDescriptor> GetTablesColumns()  
    {
      ItemList<ColumnDescriptor> columns = new ItemList<ColumnDescriptor>();
      int iCol = 0;
      columns.Add(FieldTypeResolver.CreateColumn("sys_tables", "Id", iCol++, "string", true, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tables", "SchemaName", iCol++, "string", false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tables", "TableName", iCol++, "string", false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tables", "CatalogName", iCol++, "string", false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tables", "Type", iCol++, "string", false, true));

      return columns;
    }

    /// <summary>
    /// Same five-column layout as GetTablesColumns, differing only in the table name sys_views.
    /// Each call builds a new list.
    /// </summary>
    public static ItemList<ColumnDescriptor> GetViewsColumns()  
    {
      ItemList<ColumnDescriptor> columns = new ItemList<ColumnDescriptor>();
      int iCol = 0;
      columns.Add(FieldTypeResolver.CreateColumn("sys_views", "Id", iCol++, "string", true, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_views", "SchemaName", iCol++, "string", false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_views", "TableName", iCol++, "string", false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_views", "CatalogName", iCol++, "string", false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_views", "Type", iCol++, "string", false, true));

      return columns;
    }

    /// <summary>
    /// Builds the schema shared by sys_tablecolumns and sys_viewcolumns, taking each column's type
    /// name from FieldTypeResolver.ColumnTypes by position and normalising it with
    /// NormalizeTypeName. Reordering, adding or removing a line here shifts which type every later
    /// column gets.
    /// </summary>
    public static ItemList<ColumnDescriptor> GetTableColumnsSchema()  
    {
      ItemList<ColumnDescriptor> columns = new ItemList<ColumnDescriptor>();
      int iCol = 0;
      // C# evaluates arguments left to right, so iCol+1 is read before ColumnTypes[iCol++] increments it.
      // The first column gets ordinal 1 with type ColumnTypes[0], the second ordinal 2 with ColumnTypes[1]. These
      // ordinals are 1-based, unlike the 0-based ordinals of the other tables. ColumnTypes needs at least
      // 30 entries, in this column order.
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "Id", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), true, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "ColumnName", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "ColumnOrdinal", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "Ordinal", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "TableName", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "BaseServerName", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "BaseSchemaName", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "BaseCatalogName", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "BaseTableName", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "BaseColumnName", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "IsDBGenerated", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "ColumnSize", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "IsLong", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "IsKey", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "IsRowVersion", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "SystemDataType", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "DataType", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "IsNullable", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "IsExpression", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "IsHidden", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "IsReadOnly", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "Description", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "IsAutoIncrement", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "IsUnique", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "NonVersionedProviderType", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "AllowDBNull", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "ProviderType", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "NumericScale", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "NumericPrecision", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));
      // Thirtieth and last column: ordinal 30 with type ColumnTypes[29], after which iCol is 30.
      columns.Add(FieldTypeResolver.CreateColumn("sys_tablecolumns", "ORDINAL_POSITION", iCol+1, ParameterHelpers.NormalizeTypeName(FieldTypeResolver.ColumnTypes[iCol++]), false, true));

      return columns;
    }

    /// <summary>
    /// Six columns for sys_keycolumns with ordinals 0 to 5; IsKey and IsForeignKey are declared
    /// "boolean", the rest "string", and none has the fifth CreateColumn argument true.
    /// </summary>
    public static ItemList<ColumnDescriptor> GetKeyColumnsSchema()  
    {
      ItemList<ColumnDescriptor> columns = new ItemList<ColumnDescriptor>();
      int iCol = 0;

      columns.Add(FieldTypeResolver.CreateColumn("sys_keycolumns", "TableName", iCol++, "string", false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_keycolumns", "ColumnName", iCol++, "string", false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_keycolumns", "IsKey", iCol++, "boolean", false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_keycolumns", "IsForeignKey", iCol++, "boolean", false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_keycolumns", "ReferencedTableName", iCol++, "string", false, true));
      columns.Add(FieldTypeResolver.CreateColumn("sys_keycolumns", "ReferencedColumnName", iCol++, "string", false, true));

      return columns;
    }

    /// <summary>
    /// Works in two steps: resolve a name filter from the WHERE clause, then choose the data source
    /// by table name. An unrecognised table name gives an empty list, so the reader returns no
    /// rows. The filter may be null when no matching equality condition exists.
    /// </summary>
    private ItemList<ColumnDescriptor> LoadColumns(StatementMetadata statement, ItemList<QueryParameter> parameters) 
    {
      string filter = null;
      ItemList<ColumnDescriptor> results = null;

      /* Different information schema views have different column name representations */
      if (MetadataNames.IsSameName(statement.TableName, "sys_procedures") || MetadataNames.IsSameName(statement.TableName, "sys_procedureparameters"))
        filter = this.ResolveFilter(statement, "ProcedureName", parameters);
      else 
      {
        // For every table other than the two procedure tables, TableName is tried first and
        // TABLE_NAME only when that gives null or an empty string. For example, WHERE
        // TABLE_NAME='Orders' yields null on the first lookup and 'Orders' on the second.
        filter = this.ResolveFilter(statement, "TableName", parameters);

        if (filter == null || filter.Length <= 0)
          filter = this.ResolveFilter(statement, "TABLE_NAME", parameters);
      }

      if (MetadataNames.IsSameName("sys_procedures", statement.TableName)) 
      {
        // The filter, possibly null, is handed to the connection unchanged.
        results = this.connection.GetProcedures(filter);
      }
      else if (MetadataNames.IsSameName("sys_procedureparameters", statement.TableName)) 
      {
        // Procedure parameters are filtered by ProcedureName, resolved above, and expanded over
        // all procedures when that is missing.
        results = this.CollectProcedureParameters(filter);
      }
      else if (MetadataNames.IsSameName("sys_tables", statement.TableName)) 
      {
        // The filter, possibly null, is handed to the connection unchanged.
        results = this.connection.GetTables(filter);
      }
      else if (MetadataNames.IsSameName("sys_views", statement.TableName)) 
      {
        // The filter, possibly null, is handed to the connection unchanged.
        results = this.connection.GetViews(filter);
      }
      else if (MetadataNames.IsSameName("sys_tablecolumns", statement.TableName)) 
      {
        // CollectTableColumns and CollectViewColumns turn a null filter into an empty name before
        // resolving it.
        results = this.CollectTableColumns(filter);
      }
      else if (MetadataNames.IsSameName("sys_viewcolumns", statement.TableName))
      {
        results = this.CollectViewColumns(filter);
      }
      else if (MetadataNames.IsSameName("sys_keycolumns", statement.TableName)) 
      {
        // Key columns are resolved per table, fanning out over every table when no single name
        // resolves.
        results = this.CollectKeyColumns(filter);
      }
      else if (MetadataNames.IsSameName("sys_connection_props", statement.TableName)) 
      {
        // The resolved filter plays no part here: the rows come from the connection properties
        // table, converted to descriptors by ToItems.
        System.Data.DataTable propsTable = SystemTables.GetConnectionPropsTable(); 
        results = FieldTypeResolver.ToItems(propsTable);
      }
      else 
      {
        results = new ItemList<ColumnDescriptor>();
      }

      return results;
    }

    /// <summary>
    /// Returns the value compared to filterName by an equality condition that FindEquality finds in
    /// the WHERE clause, or null when there is none, which callers treat as no filter.
    /// </summary>
    private string ResolveFilter(StatementMetadata statement, string filterName, ItemList<QueryParameter> parameters) 
    {
      NamedParameter named = ParameterHelpers.FindEquality(statement.Where, filterName);

      if (named == null) 
      {
        return null;
      }

      // When IsParameter() is true, the filter value names an entry in the parameter collection instead of
      // being the literal value. A missing entry is reported as a 400 error, not treated as no
      // filter.
      if (named.IsParameter()) 
      {
        // The parameter is looked up by named.Value in parameters; from the generated query in
        // ExecuteMetadataQuery that collection is null.
        QueryParameter parameter = ParameterHelpers.FindParameter(parameters, named.Value);

        if (parameter == null) 
        {
          throw MetadataException.Create(400, MessageFormatter.Format("Parameter {0} was not found in the parameter collection.", new object[]{named.Value}));
        }

        // The parameter value is passed through ToText before being used as the filter.
        return StringHelpers.ToText(parameter.Value);
      }
  
      // A literal value is returned as written in the statement.
      return named.Value;
    }
 
    /// <summary>
    /// Returns column descriptors for the table named by the filter. A null filter becomes an empty
    /// string, so both GetFilterTableName and GetTables below receive "" rather than null.
    /// </summary>
    private ItemList<ColumnDescriptor> CollectTableColumns(string filter) 
    {
      filter = filter != null ? filter : "";

      string tableName = FieldTypeResolver.GetFilterTableName(filter);

      // With a resolvable table name, its columns are read directly. Otherwise every table
      // matching the filter is listed and each is resolved by recursion on its TableName. That
      // recursion ends only if GetFilterTableName yields a non-empty name for those names.
      if (tableName != null && !tableName.Equals("")) 
      {
        return connection.GetTableColumns(tableName, LookupMode.Default);
      }

      // The filter is passed to GetTables so it decides which tables are listed; each row's
      // TableName attribute feeds the recursive call.
      ItemList<ColumnDescriptor> results = connection.GetTables(filter);
      ItemList<ColumnDescriptor> enrichedResults = new ItemList<ColumnDescriptor>();

      for (int i = 0; i < results.GetCount(); i++) {
        string name = results.GetItem(i).GetAttribute("TableName");
        ItemList<ColumnDescriptor> columns = this.CollectTableColumns(name);
        // Each table's columns are appended to the combined list, so the output follows the order
        // in which GetTables returned the tables.
        CopyColumns(columns, enrichedResults);
      }

      return enrichedResults;
    }

    /// <summary>
    /// Same pattern as CollectTableColumns, but views are listed through GetViews while each
    /// resolved name is still read through GetTableColumns.
    /// </summary>
    private ItemList<ColumnDescriptor> CollectViewColumns(string filter) 
    {
      // Unlike the table variant, a null filter is passed unchanged to GetViews below; only the GetFilterTableName call
      // sees an empty string.
      string tableName = FieldTypeResolver.GetFilterTableName(filter == null ? "" : filter);

      // IsNullOrEmpty covers the same two cases as the explicit null and "" check in the table
      // variant.
      if (!StringHelpers.IsNullOrEmpty(tableName)) 
      {
        return connection.GetTableColumns(tableName, LookupMode.Default);
      }

      ItemList<ColumnDescriptor> results = connection.GetViews(filter);
      ItemList<ColumnDescriptor> enrichedResults = new ItemList<ColumnDescriptor>();

      for (int i = 0; i < results.GetCount(); i++) {
        string name = results.GetItem(i).GetAttribute("TableName");
        // Recursion on each view's TableName attribute, with results appended in the order
        // GetViews returned them.
        ItemList<ColumnDescriptor> columns = this.CollectViewColumns(name);
        CopyColumns(columns, enrichedResults);
      }

      return enrichedResults;
    }

    /// <summary>
    /// Mirrors CollectTableColumns but reads key columns; the fan-out lists tables through
    /// GetTables, never views.
    /// </summary>
    private ItemList<ColumnDescriptor> CollectKeyColumns(string filter) 
    {
      filter = filter != null ? filter : "";

      string tableName = FieldTypeResolver.GetFilterTableName(filter);

      if (tableName != null && !tableName.Equals("")) 
      {
        // A resolvable name returns that table's key columns directly, without listing tables.
        return connection.GetKeyColumns(tableName, LookupMode.Default);
      }

      ItemList<ColumnDescriptor> results = connection.GetTables(filter);
      ItemList<ColumnDescriptor> enrichedResults = new ItemList<ColumnDescriptor>();

      for (int i = 0; i < results.GetCount(); i++) {
        string name = results.GetItem(i).GetAttribute("TableName");
        // Recursion on each table name; key columns of every table are appended in GetTables
        // order.
        ItemList<ColumnDescriptor> columns = this.CollectKeyColumns(name);
        CopyColumns(columns, enrichedResults);
      }

      return enrichedResults;
    }

    /// <summary>
    /// The filter is used directly as a procedure name, with no GetFilterTableName step and no
    /// recursion. A null or empty filter is passed unchanged to GetProcedures, and the parameters
    /// of every procedure it returns are gathered through GetProcedureParameters.
    /// </summary>
    private ItemList<ColumnDescriptor> CollectProcedureParameters(string filter) 
    {
      if (filter == null || filter.Equals(""))
      {
        ItemList<ColumnDescriptor> results = connection.GetProcedures(filter);
        ItemList<ColumnDescriptor> enrichedResults = new ItemList<ColumnDescriptor>();

        for (int i = 0; i < results.GetCount(); i++) {
          ItemList<ColumnDescriptor> columns = connection.GetProcedureParameters(results.GetItem(i).GetAttribute("ProcedureName"));
          CopyColumns(columns, enrichedResults);
        }

        return enrichedResults;
      }

      // A non-empty filter goes straight to GetProcedureParameters as the procedure name.
      return connection.GetProcedureParameters(filter);
    }
    /// <summary>
    /// Appends every item of source to the end of dest in order, keeping whatever dest already
    /// holds; duplicates are not removed.
    /// </summary>
    private void CopyColumns(ItemList<ColumnDescriptor> source, ItemList<ColumnDescriptor> dest) 
    {
      for (int i = 0; i < source.GetCount(); i++) {
        dest.Add(source.GetItem(i));
      }
    }
  }
  
}
