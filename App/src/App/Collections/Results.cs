using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MelmeTro;

namespace App.Collections
{
	// Runs the statements of a command: it picks the result of each.
	internal class ExecutionContext
	{
		// How the results are given.
		internal class ResultSettings
		{
			public bool NativeResults = true;
		}

		private IDictionary<string, string> properties;
		private ItemList<QueryParameter> parameters;
		private ResultSettings results = new ResultSettings();

		public ExecutionContext(IDictionary<string, string> properties, ItemList<QueryParameter> parameters)
		{
			this.properties = properties;
			this.parameters = parameters;
		}

		public ResultSettings Results
		{
			get { return this.results; }
		}

		// The result of a statement: a sys_* table is answered by SchemaMetadataReader, an EXEC
		// runs its operation, a SELECT of any other table reads it from SAP.
		public ResultSet AddQuery(Statement statement)
		{
			ConnectionProvider provider = new ConnectionProvider(this.properties);

			if (statement.IsProcedure)
				return new StoredProcedureResult(statement, this.parameters, provider);

			if (statement.GetSelectStatement() != null)
				statement.GetSelectStatement().Parameters = this.parameters;

			if (MetadataNames.IsSystemTable(statement.TableName))
				return new SchemaMetadataReader(provider).ExecuteMetadataQuery(statement, this.parameters);

			if (statement.GetSelectStatement() == null)
				throw MetadataException.Create(400, MessageFormatter.Format("Only SELECT and EXEC statements can be executed.", new object[]{}));

			return new ScriptResult(statement.GetSelectStatement(), provider);
		}
	}

	// The rows of one result, read forward.
	internal abstract class ResultSet
	{
		protected List<ColumnDescriptor> columns = new List<ColumnDescriptor>();
		protected List<object[]> rows = new List<object[]>();
		private int position = -1;

		public bool MoveNext()
		{
			if (this.rows == null || this.position >= this.rows.Count)
				return false;

			this.position++;

			return this.position < this.rows.Count;
		}

		// A row is current.
		public bool HasValidState()
		{
			return this.rows != null && this.position >= 0 && this.position < this.rows.Count;
		}

		public object GetValue(int ordinal)
		{
			return this.rows[this.position][ordinal];
		}

		public bool HasRows()
		{
			return this.rows != null && this.rows.Count > 0;
		}

		// A query changes no rows.
		public int GetRecordsAffected()
		{
			return -1;
		}

		public List<ColumnDescriptor> GetSchema()
		{
			return this.columns;
		}

		// The columns as a table keyed by column name.
		public DataTable GetScriptSchema()
		{
			DataTable schema = new DataTable("SchemaTable");
			schema.Columns.Add("ColumnName", typeof(string));
			schema.Columns.Add("ColumnOrdinal", typeof(int));
			schema.Columns.Add("DataType", typeof(Type));
			schema.PrimaryKey = new DataColumn[] { schema.Columns[0] };

			for (int i = 0; i < this.columns.Count; i++)
				schema.Rows.Add(this.columns[i].GetAttribute("ColumnName"), i, FieldTypeResolver.GetDataType(this.columns[i]));

			return schema;
		}

		public void Close()
		{
			this.rows = null;
		}

		// The column names of positional rows, in their order.
		protected static List<string> PositionalNames(ColumnDescriptor row)
		{
			List<string> names = new List<string>(row.Positions.Keys);
			names.Sort((a, b) => ((int)row.Positions[a]).CompareTo((int)row.Positions[b]));

			return names;
		}

		// A SAP value without its padding.
		protected static string Unpad(string value)
		{
			return value == null ? null : value.Trim();
		}
	}

	// The rows of a sys_* table, filtered by the WHERE and named as the SELECT asks.
	internal class MetadataDataReader : ResultSet
	{
		public MetadataDataReader(List<ColumnDescriptor> items, KeyValueMap<string, ItemList<ColumnDescriptor>> columnMap, QueryBase statement, ConnectionProvider connection)
		{
			StatementMetadata select = (StatementMetadata)statement;
			ItemList<ColumnDescriptor> all = columnMap.Get(select.TableName.ToLowerInvariant());
			List<ColumnDescriptor> sources = new List<ColumnDescriptor>();

			if (select.Columns == null)
				sources.AddRange(all);

			for (int i = 0; select.Columns != null && i < select.Columns.Count; i++)
			{
				ColumnDescriptor source = all.Find(column => MetadataNames.IsSameName(column.GetAttribute("ColumnName"), select.Columns[i].Name));

				if (source == null)
					throw MessageFormatter.CreateException("DataException", "The column [{0}] does not exist", new object[] { select.Columns[i].Name });

				sources.Add(source);
			}

			for (int i = 0; i < sources.Count; i++)
			{
				string name = select.Columns == null ? sources[i].GetAttribute("ColumnName") : select.Columns[i].OutputName;
				this.columns.Add(FieldTypeResolver.CreateColumn(select.TableName, name, i, sources[i].GetAttribute("DataType"), false, true));
			}

			foreach (ColumnDescriptor item in items)
			{
				if (select.Limit >= 0 && this.rows.Count >= select.Limit)
					break;

				if (select.Where != null && !(bool)select.Where.Matches(new ItemRowSource(item, select.Parameters)))
					continue;

				object[] values = new object[sources.Count];

				for (int i = 0; i < sources.Count; i++)
					values[i] = FieldTypeResolver.ToValue(item.GetAttribute(sources[i].GetAttribute("ColumnName")), sources[i].GetAttribute("DataType"));

				this.rows.Add(values);
			}
		}

		// A metadata row as a WHERE sees it; every parameter must be given.
		private class ItemRowSource : RowSource
		{
			private ColumnDescriptor item;
			private ItemList<QueryParameter> parameters;

			public ItemRowSource(ColumnDescriptor item, ItemList<QueryParameter> parameters)
			{
				this.item = item;
				this.parameters = parameters;
			}

			public override bool TryGetColumn(string name, out string value)
			{
				value = this.item.GetAttribute(name);

				// A column the row does not have is not known, like TABLE_NAME for TableName.
				return value != null || this.item.Names.Exists(known => MetadataNames.IsSameName(known, name));
			}

			public override bool TryGetParameter(string name, out string value)
			{
				value = ParameterHelpers.ValueOf(this.parameters, name);

				return true;
			}
		}
	}

	// The rows of a SAP table: the GetTable operation reads them, with the WHERE as SAP's Open
	// SQL condition and the LIMIT as its row count.
	internal class ScriptResult : ResultSet
	{
		public ScriptResult(StatementMetadata select, ConnectionProvider provider)
		{
			string table = select.TableName.ToUpperInvariant();
			List<string> fields = new List<string>();
			List<string> names = new List<string>();

			if (select.Columns != null)
			{
				foreach (SelectColumn column in select.Columns)
				{
					fields.Add(column.FieldName);
					names.Add(column.OutputName);
				}
			}

			Dictionary<string, string> inputs = new Dictionary<string, string>();
			inputs["Table"] = table;
			inputs["Cols"] = select.Columns == null ? "*" : string.Join(",", fields.Distinct());

			if (select.Where != null)
				inputs["Query"] = select.Where.ToOpenSql(select.Parameters);

			// SAP reads every row for a row count of 0.
			if (select.Limit > 0)
				inputs["RowCount"] = select.Limit.ToString();
			else if (select.Limit == 0)
				inputs["NoData"] = "true";

			OperationContext context = new OperationContext(provider.Properties, inputs);
			new TableDataOperation().FetchTableRows(context);

			if (select.Columns == null)
			{
				if (context.Rows.Count > 0)
					fields = PositionalNames(context.Rows[0]);
				else
					fields = provider.GetTableColumns(table, LookupMode.Default).ConvertAll(column => column.GetAttribute("ColumnName"));

				names = fields;
			}

			for (int i = 0; i < fields.Count; i++)
				this.columns.Add(FieldTypeResolver.CreateColumn(table, names[i], i, "string", false, true));

			foreach (ColumnDescriptor row in context.Rows)
				this.rows.Add(fields.ConvertAll(field => (object)Unpad(row.GetAttribute(field))).ToArray());
		}
	}

	// The rows of a procedure: the operation of the same name runs with the EXEC's inputs or
	// the command's parameters.
	internal class StoredProcedureResult : ResultSet
	{
		public StoredProcedureResult(Statement statement, ItemList<QueryParameter> parameters, ConnectionProvider provider)
		{
			IOperation operation = ConnectionProvider.FindOperation(statement.ProcedureName);

			if (operation == null)
				throw MetadataException.Create(400, MessageFormatter.Format("The procedure {0} does not exist.", new object[] { statement.ProcedureName }));

			Dictionary<string, string> inputs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			if (statement.ProcedureInputs != null)
			{
				foreach (NamedParameter input in statement.ProcedureInputs)
					inputs[input.Name] = input.IsParameter() ? ParameterHelpers.ValueOf(parameters, input.Value) : input.Value;
			}
			else if (parameters != null)
			{
				foreach (QueryParameter parameter in parameters)
					inputs[parameter.Name.TrimStart('@')] = StringHelpers.ToText(parameter.Value);
			}

			List<string> names = new List<string>();

			foreach (ProcedureParameter parameter in ConnectionProvider.ReadDescription(operation))
			{
				if (parameter.IsOutput)
					names.Add(parameter.Name);
				else if (parameter.Required && parameter.Default == null && StringHelpers.IsNullOrEmpty(inputs.ContainsKey(parameter.Name) ? inputs[parameter.Name] : null))
					throw MetadataException.Create(400, MessageFormatter.Format("The procedure {0} requires the input {1}.", new object[] { statement.ProcedureName, parameter.Name }));
			}

			OperationContext context = new OperationContext(provider.Properties, inputs);
			ConnectionProvider.RunOperation(operation, context);

			// GetTable's rows are positional: their columns are the table's, also when no row comes back.
			if (names.Count == 0 && context.GetCurrentRow().IsPositional)
				names = PositionalNames(context.GetCurrentRow());

			for (int i = 0; i < names.Count; i++)
				this.columns.Add(FieldTypeResolver.CreateColumn(statement.ProcedureName, names[i], i, "string", false, true));

			foreach (ColumnDescriptor row in context.Rows)
				this.rows.Add(names.ConvertAll(name => (object)Unpad(row.GetAttribute(name))).ToArray());
		}
	}

	// Rows kept for a reader over a backing store.
	internal class RowCache
	{
		private DataTable rows = new DataTable();

		public DataTable Rows
		{
			get { return this.rows; }
		}

		public void Delete()
		{
			this.rows.Clear();
		}
	}
}
