/*
 * Serves the metadata lookups of a SAP data source. The procedure list and its parameters come
 * from the five fixed operations and the descriptions they give. Tables, views, columns and keys
 * are read from SAP's dictionary tables DD02L and DD03L by running TableDataOperation with the
 * stored properties. Column lookups first ask RFC_READ_TABLE for the field list over a
 * SapConnection opened for that call, and fall back to DD03L when the call fails with
 * DATA_BUFFER_EXCEEDED. Each call builds a fresh OperationContext around the same properties map,
 * so nothing is held between calls.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MelmeTro;

namespace App.Collections
{
	// Answers the metadata questions of SchemaMetadataReader from SAP and from the operations.
	internal class ConnectionProvider
	{
		// The procedures, as sys_procedures lists them.
		public static readonly string[] ProcedureNames = { "GetQueryInfo", "GetRowCount", "GetTable", "ListQueries", "TestConnection" };

		// What a WHERE is checked against before any metadata is loaded: nothing is known yet.
		public RowSource EmptyRowSource = new RowSource();
		/// <summary>
		/// Connection settings handed, as the same map object, to every OperationContext this class
		/// creates; the constructor keeps the caller's reference.
		/// </summary>
		private IDictionary<string, string> properties;

		public ConnectionProvider(IDictionary<string, string> properties)
		{
			this.properties = properties;
		}

		public IDictionary<string, string> Properties
		{
			get { return this.properties; }
		}

		// The operation of a procedure, or null.
		public static IOperation FindOperation(string name)
		{
			// The name is matched in lower case, and null becomes empty, so null and unknown names
			// both return null; every call returns a new operation object.
			switch (StringHelpers.EmptyIfNull(name).ToLowerInvariant())
			{
				case "testconnection":
					return new TestConnectionOperation();
				case "gettable":
					return new TableDataOperation();
				case "getrowcount":
					return new TableRowCountOperation();
				case "listqueries":
					return new ListQueriesOperation();
				case "getqueryinfo":
					return new QueryInfoOperation();
				default:
					return null;
			}
		}

		// Runs an operation; its rows are collected by the context.
		public static void RunOperation(IOperation operation, IOperationContext context)
		{
			// Dispatches on the runtime type because each operation's entry method has its own
			// name. The last branch takes whatever remains, so only the five types FindOperation
			// creates are expected here; results go to the context, not to a return value.
			if (operation is TestConnectionOperation)
				((TestConnectionOperation)operation).TestConnection(context);
			else if (operation is TableDataOperation)
				((TableDataOperation)operation).FetchTableRows(context);
			else if (operation is TableRowCountOperation)
				((TableRowCountOperation)operation).ExecuteRowCount(context);
			else if (operation is ListQueriesOperation)
				((ListQueriesOperation)operation).ExecuteListQueries(context);
			else
				((QueryInfoOperation)operation).ExecuteQueryInfo(context);
		}

		// The <input/> and <output/> elements of an operation's description; "internalconfig#"
		// is no parameter.
		public static List<ProcedureParameter> ReadDescription(IOperation operation)
		{
			// Reads the description text with regular expressions instead of an XML parser, so
			// input and output elements are found wherever they stand; only the lowercase tag
			// names input and output match.
			List<ProcedureParameter> parameters = new List<ProcedureParameter>();
			// A value may be in single quotes, in double quotes, or bare up to a space, '/' or
			// '>'; exactly one of groups 2 to 4 succeeds. For name="Table" required=true the pairs
			// are (name, Table) and (required, true).
			Regex attribute = new Regex("(\\w+)\\s*=\\s*(?:'([^']*)'|\"([^\"]*)\"|([^\\s/>]+))");

			foreach (Match element in Regex.Matches(operation.GetDescription(), "<(input|output)\\b([^>]*?)/?>"))
			{
				ProcedureParameter parameter = new ProcedureParameter();
				parameter.IsOutput = element.Groups[1].Value == "output";

				foreach (Match pair in attribute.Matches(element.Groups[2].Value))
				{
					string value = pair.Groups[2].Success ? pair.Groups[2].Value : pair.Groups[3].Success ? pair.Groups[3].Value : pair.Groups[4].Value;

					// Attribute names are compared in lower case; unknown attributes are skipped
					// and a repeated one overwrites the earlier value.
					switch (pair.Groups[1].Value.ToLowerInvariant())
					{
						case "name":
							parameter.Name = value;
							break;
						case "desc":
							parameter.Description = value;
							break;
						case "required":
							parameter.Required = StringHelpers.ParseBool(value, false);
							break;
						case "default":
							parameter.Default = value;
							break;
					}
				}

				// Elements without a name are dropped along with those ending in '#'; the rest
				// keep their order in the description.
				if (parameter.Name != null && !parameter.Name.EndsWith("#"))
					parameters.Add(parameter);
			}

			return parameters;
		}

		// The procedures; a filter names one.
		public ItemList<ColumnDescriptor> GetProcedures(string filter)
		{
			ItemList<ColumnDescriptor> rows = new ItemList<ColumnDescriptor>();

			foreach (string name in ProcedureNames)
			{
				// A null or empty filter keeps all five names; otherwise a filter that IsSameName
				// matches to none of them yields an empty list.
				if (!StringHelpers.IsNullOrEmpty(filter) && !MetadataNames.IsSameName(filter, name))
					continue;

				ColumnDescriptor row = new ColumnDescriptor();
				row.SetAttribute("Id", name);
				row.SetAttribute("ProcedureName", name);
				row.SetAttribute("SchemaName", "SAP");
				row.SetAttribute("CatalogName", "SAP");
				rows.Add(row);
			}

			return rows;
		}

		// The parameters of a procedure: its inputs, then its output columns.
		public ItemList<ColumnDescriptor> GetProcedureParameters(string procedure)
		{
			ItemList<ColumnDescriptor> rows = new ItemList<ColumnDescriptor>();
			IOperation operation = FindOperation(procedure);

			if (operation == null)
				return rows;

			// The rows carry the name as spelled in ProcedureNames, found through IsSameName,
			// rather than the caller's spelling.
			string name = Array.Find(ProcedureNames, known => MetadataNames.IsSameName(known, procedure));
			List<ProcedureParameter> parameters = ReadDescription(operation);

			for (int i = 0; i < parameters.Count; i++)
			{
				ColumnDescriptor row = new ColumnDescriptor();
				row.SetAttribute("Id", name + "." + parameters[i].Name);
				row.SetAttribute("ProcedureName", name);
				row.SetAttribute("ParameterName", parameters[i].Name);
				// Ordinal counts from 1 in description order, and every parameter is reported as a
				// string.
				row.SetAttribute("Ordinal", (i + 1).ToString());
				row.SetAttribute("DataType", "string");
				row.SetAttribute("SystemDataType", typeof(string).FullName);
				row.SetAttribute("Description", parameters[i].Description);
				row.SetAttribute("Direction", parameters[i].IsOutput ? "Output" : "Input");
				row.SetAttribute("Scale", "0");
				rows.Add(row);
			}

			return rows;
		}

		// The tables (TRANSP in SAP's table directory DD02L); a filter names one or is a LIKE pattern.
		public ItemList<ColumnDescriptor> GetTables(string filter)
		{
			return this.ReadDirectory("TRANSP", "TABLE", filter);
		}

		// The views (VIEW in DD02L).
		public ItemList<ColumnDescriptor> GetViews(string filter)
		{
			return this.ReadDirectory("VIEW", "VIEW", filter);
		}

		private ItemList<ColumnDescriptor> ReadDirectory(string tableClass, string type, string filter)
		{
			string query = "TABCLASS = '" + tableClass + "'";

			if (!StringHelpers.IsNullOrEmpty(filter))
				query += " AND TABNAME " + (filter.IndexOf('%') >= 0 ? "LIKE" : "=") + " '" + filter.Trim().ToUpperInvariant().Replace("'", "''") + "'";

			ItemList<ColumnDescriptor> rows = new ItemList<ColumnDescriptor>();

			foreach (ColumnDescriptor entry in this.ReadTable("DD02L", "TABNAME", query))
			{
				string name = entry.GetAttribute("TABNAME").Trim();
				ColumnDescriptor row = new ColumnDescriptor();
				row.SetAttribute("Id", name);
				row.SetAttribute("SchemaName", "SAP");
				row.SetAttribute("TableName", name);
				row.SetAttribute("CatalogName", "SAP");
				row.SetAttribute("Type", type);
				rows.Add(row);
			}

			return rows;
		}

		// The columns of a table, as rows of sys_tablecolumns: RFC_READ_TABLE with NO_DATA
		// returns its fields. A table wider than its data line is refused even so; then its
		// fields are read from DD03L.
		public ItemList<ColumnDescriptor> GetTableColumns(string table, LookupMode mode)
		{
			List<string> keys = new List<string>();

			// Keys are read first, with the table name as given, because GetKeyColumns upper-cases
			// it itself.
			foreach (ColumnDescriptor key in this.GetKeyColumns(table, mode))
				keys.Add(key.GetAttribute("ColumnName"));

			table = table.ToUpperInvariant();
			List<KeyValueMap<string, string>> fields = null;

			try
			{
				fields = this.ReadFields(table);
			}
			catch (Exception e)
			{
				// Only a failure whose message contains DATA_BUFFER_EXCEEDED leaves fields null
				// and selects the DD03L path; any other exception propagates.
				if (e.Message.IndexOf("DATA_BUFFER_EXCEEDED") < 0)
					throw;
			}

			if (fields == null)
			{
				fields = new List<KeyValueMap<string, string>>();
				string query = "TABNAME = '" + table.Replace("'", "''") + "'";

				foreach (ColumnDescriptor entry in this.ReadFieldDirectory(query))
				{
					// DD03L rows are renamed to the keys ReadFields yields (FIELDNAME, LENGTH,
					// TYPE) so TableColumn treats both paths alike; they bring no FIELDTEXT.
					KeyValueMap<string, string> field = new KeyValueMap<string, string>(StringComparer.OrdinalIgnoreCase);
					field.Set("FIELDNAME", entry.GetAttribute("FIELDNAME").Trim());
					field.Set("LENGTH", entry.GetAttribute("LENG"));
					field.Set("TYPE", entry.GetAttribute("INTTYPE").Trim());
					fields.Add(field);
				}
			}

			ItemList<ColumnDescriptor> rows = new ItemList<ColumnDescriptor>();

			for (int r = 0; r < fields.Count; r++)
				rows.Add(TableColumn(table, fields[r], r, keys.Contains(fields[r].Get("FIELDNAME"))));

			return rows;
		}

		// The FIELDS rows that RFC_READ_TABLE returns with NO_DATA.
		private List<KeyValueMap<string, string>> ReadFields(string table)
		{
			// Opens a connection for this one call and closes it in the finally block, also when
			// Execute throws; the imports are set after the interface is loaded and before
			// Execute.
			SapConnection connection = new SapConnection(new OperationContext(this.properties, null));

			try
			{
				connection.SetFunction("RFC_READ_TABLE");
				connection.LoadInterface();
				connection.SetImport("QUERY_TABLE", table);
				connection.SetImport("NO_DATA", "X");
				connection.Execute();

				List<KeyValueMap<string, string>> fields = connection.ReadTable("FIELDS");

				foreach (KeyValueMap<string, string> field in fields)
					foreach (string name in new List<string>(field.Keys))
						field.Set(name, field.Get(name).Trim());

				return fields;
			}
			finally
			{
				connection.Close();
			}
		}

		private static ColumnDescriptor TableColumn(string table, KeyValueMap<string, string> field, int ordinal, bool isKey)
		{
			string name = field.Get("FIELDNAME");
			string length = StringHelpers.TrimLeadingZeros(field.Get("LENGTH"));
			ColumnDescriptor row = new ColumnDescriptor();
			// Name, value pairs in one flat array, read two at a time below, so its length must
			// stay even. ColumnOrdinal and Ordinal are zero-based, ORDINAL_POSITION one-based: the
			// third field gets 2 and 3. Keys are reported as not nullable.
			string[] attributes = {
				"Id", table + "." + name, "ColumnName", name, "ColumnOrdinal", ordinal.ToString(), "Ordinal", ordinal.ToString(),
				"TableName", table, "BaseServerName", null, "BaseSchemaName", "SAP", "BaseCatalogName", "SAP",
				"BaseTableName", table, "BaseColumnName", name, "IsDBGenerated", "false", "ColumnSize", length,
				"IsLong", "false", "IsKey", isKey ? "true" : "false", "IsRowVersion", "false", "SystemDataType", typeof(string).FullName,
				"DataType", "string", "IsNullable", isKey ? "false" : "true", "IsExpression", "false", "IsHidden", "false",
				"IsReadOnly", "true", "Description", field.Get("FIELDTEXT"), "IsAutoIncrement", "false", "IsUnique", "false",
				"NonVersionedProviderType", field.Get("TYPE"), "AllowDBNull", isKey ? "false" : "true", "ProviderType", field.Get("TYPE"),
				"NumericScale", null, "NumericPrecision", null, "ORDINAL_POSITION", (ordinal + 1).ToString() };

			for (int a = 0; a < attributes.Length; a += 2)
				row.SetAttribute(attributes[a], attributes[a + 1]);

			return row;
		}

		// The key columns of a table (KEYFLAG 'X' in DD03L), in their order.
		public ItemList<ColumnDescriptor> GetKeyColumns(string table, LookupMode mode)
		{
			table = table.ToUpperInvariant();
			// For mara the query is TABNAME = 'MARA' AND KEYFLAG = 'X'; rows come in DD03L
			// position order and no foreign keys are reported.
			string query = "TABNAME = '" + table.Replace("'", "''") + "' AND KEYFLAG = 'X'";
			ItemList<ColumnDescriptor> rows = new ItemList<ColumnDescriptor>();

			foreach (ColumnDescriptor field in this.ReadFieldDirectory(query))
			{
				ColumnDescriptor row = new ColumnDescriptor();
				row.SetAttribute("TableName", table);
				row.SetAttribute("ColumnName", field.GetAttribute("FIELDNAME").Trim());
				row.SetAttribute("IsKey", "true");
				row.SetAttribute("IsForeignKey", "false");
				row.SetAttribute("ReferencedTableName", null);
				row.SetAttribute("ReferencedColumnName", null);
				rows.Add(row);
			}

			return rows;
		}

		// Fields of SAP's field directory DD03L, in their order.
		private ItemList<ColumnDescriptor> ReadFieldDirectory(string query)
		{
			ItemList<ColumnDescriptor> fields = this.ReadTable("DD03L", "FIELDNAME,POSITION,INTTYPE,LENG", query);
			// POSITION arrives as text, so it is compared through ParseInt rather than as strings,
			// where "10" would sort before "9".
			fields.Sort((a, b) => StringHelpers.ParseInt(a.GetAttribute("POSITION")).CompareTo(StringHelpers.ParseInt(b.GetAttribute("POSITION"))));

			return fields;
		}

		// Rows of a SAP table, read through the GetTable operation.
		private ItemList<ColumnDescriptor> ReadTable(string table, string columns, string query)
		{
			// Passes Table, Cols (a comma-separated column list) and Query (the WHERE condition)
			// as inputs and returns the rows the context collected.
			Dictionary<string, string> inputs = new Dictionary<string, string>();
			inputs["Table"] = table;
			inputs["Cols"] = columns;
			inputs["Query"] = query;
			OperationContext context = new OperationContext(this.properties, inputs);
			new TableDataOperation().FetchTableRows(context);

			return context.Rows;
		}
	}

	// An input or output of a procedure, from its description.
	internal class ProcedureParameter
	{
		public string Name;
		public string Description;
		public string Default;
		public bool Required;
		public bool IsOutput;
	}
}
