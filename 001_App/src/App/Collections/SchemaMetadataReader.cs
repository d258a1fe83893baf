using System;
using System.Data;
using System.Data.SqlTypes;
using System.Collections.Generic;

namespace App.Collections 
{
  internal partial class SchemaMetadataReader 
  {
    /// <summary>
    /// Adds one schema row per descriptor, keeping the order of the list.
    /// </summary>
    internal static void FillRows(SchemaTableView rowset, List<ColumnDescriptor> columns) 
    {
      for (int i = 0; i < columns.Count; i++) 
      {
          ColumnDescriptor op = columns[i];
          DataRow newRow = rowset.NewRow();
          Type type = FieldTypeResolver.Q(op);
          newRow[SchemaTableView.ColumnName] = FieldTypeResolver.G(op);
          newRow[SchemaTableView.E] = FieldTypeResolver.Z(op);
          newRow[SchemaTableView.m] = FieldTypeResolver.uw(op);
          newRow[SchemaTableView.c] = FieldTypeResolver.I(op);
          // The resolved type is reused for three schema columns, so Q is called once per
          // descriptor.
          newRow[SchemaTableView.DataType] = type;
          newRow[SchemaTableView.R] = FieldTypeResolver.e(op);
          newRow[SchemaTableView.n] = FieldTypeResolver.uu(op);
          newRow[SchemaTableView.J] = FieldTypeResolver.uX(op);
          newRow[SchemaTableView.y] = FieldTypeResolver.uF(op);
          newRow[SchemaTableView.D] = FieldTypeResolver.um(op);
          newRow[SchemaTableView.W] = FieldTypeResolver.uB(op);
          newRow[SchemaTableView.v] = FieldTypeResolver.uL(op);
          newRow[SchemaTableView.g] = type;
          newRow[SchemaTableView.Q] = type;
          newRow[SchemaTableView.o] = FieldTypeResolver.uP(op);
          newRow[SchemaTableView.U] = FieldTypeResolver.s(op);
          newRow[SchemaTableView.i] = FieldTypeResolver.uN(op);
          newRow[SchemaTableView.iu] = FieldTypeResolver.R(op);
          newRow[SchemaTableView.P] = FieldTypeResolver.v(op);
          rowset.Rows.Add(newRow);
      }
    }

    /// <summary>
    /// Builds a fresh schema table each call, with one row per descriptor.
    /// </summary>
    internal static SchemaTableView BuildTable(List<ColumnDescriptor> columns) 
    {
      SchemaTableView rowset = new SchemaTableView();
      SchemaMetadataReader.FillRows(rowset, columns);

      return rowset;
    }
    private ConnectionProvider connection;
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
        throw MetadataException.r(400, MessageFormatter.j("Only SELECT queries can be executed on metadata tables.", new object[]{}));

      StatementMetadata statement = parser.GetSelectStatement();
      ItemList<ColumnDescriptor> columns = new ItemList<ColumnDescriptor>();
      // Metadata rows are skipped only when statement.abm is present and its n(...) result equals
      // false. A null abm always loads them.
      if (!(statement.abm != null && statement.abm.n(this.connection.ub).Equals(false))) 
      {
        columns = this.LoadColumns(statement, args);
      }
      ItemList<ColumnDescriptor> resultColumns = null;
      KeyValueMap<string, ItemList<ColumnDescriptor>> resultColumnMap = new KeyValueMap<string, ItemList<ColumnDescriptor>>();

      if (MetadataNames.t("sys_procedures", statement.r)) 
      {
        resultColumns = new ItemList<ColumnDescriptor>();
        int iCol = 0;
        // Id is the only column passing true as the fifth argument; all columns pass true as the
        // sixth.
        resultColumns.Add(FieldTypeResolver.c("sys_procedures", "Id", iCol++, "string", true, true));
        resultColumns.Add(FieldTypeResolver.c("sys_procedures", "ProcedureName", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.c("sys_procedures", "SchemaName", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.c("sys_procedures", "CatalogName", iCol++, "string", false, true));
      }
      else if (MetadataNames.t("sys_procedureparameters", statement.r)) 
      {
        resultColumns = new ItemList<ColumnDescriptor>();
        int iCol = 0;
        resultColumns.Add(FieldTypeResolver.c("sys_procedureparameters", "Id", iCol++, "string", true, true));
        resultColumns.Add(FieldTypeResolver.c("sys_procedureparameters", "ProcedureName", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.c("sys_procedureparameters", "ParameterName", iCol++, "string", false, true)); 
        resultColumns.Add(FieldTypeResolver.c("sys_procedureparameters", "Ordinal", iCol++, "int", false, true));
        resultColumns.Add(FieldTypeResolver.c("sys_procedureparameters", "DataType", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.c("sys_procedureparameters", "SystemDataType", iCol++, "Type", false, true));
        resultColumns.Add(FieldTypeResolver.c("sys_procedureparameters", "Description", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.c("sys_procedureparameters", "Direction", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.c("sys_procedureparameters", "Scale", iCol++, "int", false, true));
      }
      else if (MetadataNames.t("sys_tables", statement.r)) 
      {
        resultColumns = SchemaMetadataReader.GetTablesColumns();
      }
      else if (MetadataNames.t("sys_views", statement.r)) 
      {
        resultColumns = SchemaMetadataReader.GetViewsColumns();
      }
      else if (MetadataNames.t("sys_tablecolumns", statement.r) || MetadataNames.t("sys_viewcolumns", statement.r)) 
      {
        resultColumns = SchemaMetadataReader.GetTableColumnsSchema(); 
      }
      else if (MetadataNames.t("sys_connection_props", statement.r)) 
      {   
        int iCol = 0;
        resultColumns = new ItemList<ColumnDescriptor>();
        resultColumns.Add(FieldTypeResolver.c("sys_connection_props", "Name", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.c("sys_connection_props", "ShortDescription", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.c("sys_connection_props", "Type", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.c("sys_connection_props", "Values", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.c("sys_connection_props", "Default", iCol++, "string", false, true));
        resultColumns.Add(FieldTypeResolver.c("sys_connection_props", "Category", iCol++, "string", false, true));
      }
      else if (MetadataNames.t("sys_keycolumns", statement.r)) 
      {
        // sys_keycolumns has no Id column, unlike the other fixed schemas.
        resultColumns = SchemaMetadataReader.GetKeyColumnsSchema(); 
      }
      else 
      { 
        // For any name that is not a known system table, the result columns are taken from a
        // sys_tablecolumns query for that name. Single quotes are doubled so the name stays inside
        // the SQL literal, e.g. O'Brien becomes 'O''Brien'.
        Statement tableDetailsQuery = Statement.V("Select * from sys_tablecolumns WHERE TableName='" + statement.r.Replace("'", "''") + "'");
        resultColumns = this.LoadColumns(tableDetailsQuery.GetSelectStatement(), null);
      }

      // The map key is lowercased, so lookups against it must use the lowercased table name.
      resultColumnMap.U(statement.r.ToLowerInvariant(), resultColumns);
      ResultSet schema = new MetadataDataReader(columns, resultColumnMap, statement, this.connection);

      return schema;
    }

    public static ItemList<ColumnDescriptor> GetTablesColumns()  
    {
      ItemList<ColumnDescriptor> columns1= new ItemList<ColumnDescriptor>();
      int iCol = 0;
      columns1.Add(FieldTypeResolver.c("sys_tables", "Id", iCol++, "string", true, true));
      columns1.Add(FieldTypeResolver.c("sys_tables", "SchemaName", iCol++, "string", false, true));
      columns1.Add(FieldTypeResolver.c("sys_tables", "TableName", iCol++, "string", false, true));
      columns1.Add(FieldTypeResolver.c("sys_tables", "CatalogName", iCol++, "string", false, true));
      columns1.Add(FieldTypeResolver.c("sys_tables", "Type", iCol++, "string", false, true));
      ItemList<ColumnDescriptor> resultColumns = columns1;

      return resultColumns;
    }

    public static ItemList<ColumnDescriptor> GetViewsColumns()  
    {
      ItemList<ColumnDescriptor> columns;
      ItemList<ColumnDescriptor> columns1;
      // Both variables refer to the same list, so the columns added through one are returned
      // through the other.
      columns1= columns=new ItemList<ColumnDescriptor>();
      int iCol = 0;
      columns.Add(FieldTypeResolver.c("sys_views", "Id", iCol++, "string", true, true));
      columns.Add(FieldTypeResolver.c("sys_views", "SchemaName", iCol++, "string", false, true));
      columns.Add(FieldTypeResolver.c("sys_views", "TableName", iCol++, "string", false, true));
      columns.Add(FieldTypeResolver.c("sys_views", "CatalogName", iCol++, "string", false, true));
      columns.Add(FieldTypeResolver.c("sys_views", "Type", iCol++, "string", false, true));
      ItemList<ColumnDescriptor> resultColumns = columns1;

      return resultColumns;
    }

    public static ItemList<ColumnDescriptor> GetTableColumnsSchema()  
    {
      ItemList<ColumnDescriptor> columns = new ItemList<ColumnDescriptor>();
      int iCol = 0;
      // C# evaluates arguments left to right, so iCol+1 is read before aax[iCol++] increments it.
      // The first column gets ordinal 1 with type aax[0], the second ordinal 2 with aax[1]. These
      // ordinals are 1-based, unlike the 0-based ordinals of the other tables. aax needs at least
      // 30 entries, in this column order.
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "Id", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), true, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "ColumnName", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "ColumnOrdinal", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "Ordinal", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "TableName", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "BaseServerName", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "BaseSchemaName", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "BaseCatalogName", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "BaseTableName", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "BaseColumnName", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "IsDBGenerated", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "ColumnSize", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "IsLong", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "IsKey", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "IsRowVersion", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "SystemDataType", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "DataType", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "IsNullable", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "IsExpression", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "IsHidden", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "IsReadOnly", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "Description", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "IsAutoIncrement", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "IsUnique", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "NonVersionedProviderType", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "AllowDBNull", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "ProviderType", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "NumericScale", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "NumericPrecision", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      columns.Add(FieldTypeResolver.c("sys_tablecolumns", "ORDINAL_POSITION", iCol+1, ParameterHelpers.p(FieldTypeResolver.aax[iCol++]), false, true));
      ItemList<ColumnDescriptor> columns1= columns;

      return columns1;
    }

    public static ItemList<ColumnDescriptor> GetKeyColumnsSchema()  
    {
      ItemList<ColumnDescriptor> columns = new ItemList<ColumnDescriptor>();
      int iCol = 0;

      columns.Add(FieldTypeResolver.c("sys_keycolumns", "TableName", iCol++, "string", false, true));
      columns.Add(FieldTypeResolver.c("sys_keycolumns", "ColumnName", iCol++, "string", false, true));
      columns.Add(FieldTypeResolver.c("sys_keycolumns", "IsKey", iCol++, "boolean", false, true));
      columns.Add(FieldTypeResolver.c("sys_keycolumns", "IsForeignKey", iCol++, "boolean", false, true));
      columns.Add(FieldTypeResolver.c("sys_keycolumns", "ReferencedTableName", iCol++, "string", false, true));
      columns.Add(FieldTypeResolver.c("sys_keycolumns", "ReferencedColumnName", iCol++, "string", false, true));

      return columns;
    }

    private ItemList<ColumnDescriptor> LoadColumns(StatementMetadata statement, ItemList<QueryParameter> parameters) 
    {
      string filter = null;
      ItemList<ColumnDescriptor> results = null;

      /* Different information schema views have different column name representations */
      if (MetadataNames.t(statement.r, "sys_procedures") || MetadataNames.t(statement.r, "sys_procedureparameters"))
        filter = this.ResolveFilter(statement, "ProcedureName", parameters);
      else 
      {
        filter = this.ResolveFilter(statement, "TableName", parameters);

        // When no TableName filter is given, or it is empty, the TABLE_NAME spelling is tried
        // before giving up.
        if (filter == null || filter.Length <= 0)
          filter = this.ResolveFilter(statement, "TABLE_NAME", parameters);
      }

      // The same table name that chose the result columns in ExecuteMetadataQuery chooses the data
      // source here. The two chains must stay in step.
      if (MetadataNames.t("sys_procedures", statement.r)) 
      {
        results = this.connection.NY(filter);
      }
      else if (MetadataNames.t("sys_procedureparameters", statement.r)) 
      {
        results = this.CollectProcedureParameters(filter);
      }
      else if (MetadataNames.t("sys_tables", statement.r)) 
      {
        results = this.connection.s(filter);
      }
      else if (MetadataNames.t("sys_views", statement.r)) 
      {
        results = this.connection.O(filter);
      }
      else if (MetadataNames.t("sys_tablecolumns", statement.r)) 
      {
        results = this.CollectTableColumns(filter);
      }
      else if (MetadataNames.t("sys_viewcolumns", statement.r))
      {
        results = this.CollectViewColumns(filter);
      }
      else if (MetadataNames.t("sys_keycolumns", statement.r)) 
      {
        results = this.CollectKeyColumns(filter);
      }
      else if (MetadataNames.t("sys_connection_props", statement.r)) 
      {
        System.Data.DataTable propsTable = SystemTables.Q(); 
        results = FieldTypeResolver.ue(propsTable);
      }
      else 
      {
        // Unknown table names yield an empty list, not an error.
        results = new ItemList<ColumnDescriptor>();
      }

      return results;
    }

    private string ResolveFilter(StatementMetadata statement, string filterName, ItemList<QueryParameter> parameters) 
    {
      // Returns null when the statement carries no filter under this name, which callers treat
      // like an empty filter.
      NamedParameter named = ParameterHelpers.H(statement.abm, filterName);

      if (named == null) 
      {
        return null;
      }

      // When H() is true, the filter value names an entry in the parameter collection instead of
      // being the literal value. A missing entry is reported as a 400 error, not treated as no
      // filter.
      if (named.H()) 
      {
        QueryParameter parameter = ParameterHelpers.R(parameters, named.S);

        if (parameter == null) 
        {
          throw MetadataException.r(400, MessageFormatter.j("Parameter {0} was not found in the parameter collection.", new object[]{named.S}));
        }

        // The parameter value is passed through ey before being used as the filter.
        return StringHelpers.ey(parameter.S);
      }
  
      return named.S;
    }
 
    private ItemList<ColumnDescriptor> CollectTableColumns(string filter) 
    {
      // A null filter is turned into an empty string before L and s see it.
      filter = filter != null ? filter : "";

      string tableName = FieldTypeResolver.L(filter);

      // With a resolvable table name, its columns are read directly. Otherwise every table
      // matching the filter is listed and each is resolved by recursion on its TableName. That
      // recursion ends only if L yields a non-empty name for those names.
      if (tableName != null && !tableName.Equals("")) 
      {
        return connection.l(tableName, LookupMode.Default);
      }

      ItemList<ColumnDescriptor> results = connection.s(filter);
      ItemList<ColumnDescriptor> enrichedResults = new ItemList<ColumnDescriptor>();

      for (int i = 0; i < results.s(); i++) {
        string name = results.t(i).cz("TableName");
        ItemList<ColumnDescriptor> columns = this.CollectTableColumns(name);
        CopyColumns(columns, enrichedResults);
      }

      return enrichedResults;
    }

    private ItemList<ColumnDescriptor> CollectViewColumns(string filter) 
    {
      // Unlike the table variant, a null filter is passed unchanged to O below; only the L call
      // sees an empty string.
      string tableName = FieldTypeResolver.L(filter == null ? "" : filter);

      if (!StringHelpers.es(tableName)) 
      {
        return connection.l(tableName, LookupMode.Default);
      }

      ItemList<ColumnDescriptor> results = connection.O(filter);
      ItemList<ColumnDescriptor> enrichedResults = new ItemList<ColumnDescriptor>();

      for (int i = 0; i < results.s(); i++) {
        string name = results.t(i).cz("TableName");
        ItemList<ColumnDescriptor> columns = this.CollectViewColumns(name);
        CopyColumns(columns, enrichedResults);
      }

      return enrichedResults;
    }

    private ItemList<ColumnDescriptor> CollectKeyColumns(string filter) 
    {
      // Same shape as CollectTableColumns, but each table is resolved through i, and tables are
      // listed through s, not views.
      filter = filter != null ? filter : "";

      string tableName = FieldTypeResolver.L(filter);

      if (tableName != null && !tableName.Equals("")) 
      {
        return connection.i(tableName, LookupMode.Default);
      }

      ItemList<ColumnDescriptor> results = connection.s(filter);
      ItemList<ColumnDescriptor> enrichedResults = new ItemList<ColumnDescriptor>();

      for (int i = 0; i < results.s(); i++) {
        string name = results.t(i).cz("TableName");
        ItemList<ColumnDescriptor> columns = this.CollectKeyColumns(name);
        CopyColumns(columns, enrichedResults);
      }

      return enrichedResults;
    }

    private ItemList<ColumnDescriptor> CollectProcedureParameters(string filter) 
    {
      // A null or empty filter means all procedures. Each listed procedure's parameters are
      // fetched and concatenated in listing order.
      if (filter == null || filter.Equals(""))
      {
        ItemList<ColumnDescriptor> results = connection.NY(filter);
        ItemList<ColumnDescriptor> enrichedResults = new ItemList<ColumnDescriptor>();

        for (int i = 0; i < results.s(); i++) {
          ItemList<ColumnDescriptor> columns = connection.NU(results.t(i).cz("ProcedureName"));
          CopyColumns(columns, enrichedResults);
        }

        return enrichedResults;
      }

      return connection.NU(filter);
    }
    /// <summary>
    /// Appends in source order. The descriptors are shared, not copied.
    /// </summary>
    private void CopyColumns(ItemList<ColumnDescriptor> source, ItemList<ColumnDescriptor> dest) 
    {
      for (int i = 0; i < source.s(); i++) {
        dest.Add(source.t(i));
      }
    }
  }
  
}
