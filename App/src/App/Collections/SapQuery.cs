/*
 * Lists SAP queries and describes a query's fields through an SAP connection that the context
 * builds. Set the workspace, user group and query first. ListQueries or ReadFields then calls
 * RSAQ_REMOTE_QUERY_CATALOG or RSAQ_REMOTE_QUERY_FIELDLIST with those values and keeps the
 * returned tables, which the index getters read. The GetInput* methods read the row chosen by
 * SelectInput and fail with a null reference until it has been called. Close releases the
 * connection.
 */
using System;
using System.Collections.Generic;
using MelmeTro;

namespace App.Collections
{
	// Lists SAP queries and describes their fields through SAP's query catalog and field list
	// function modules.
	internal class SapQuery
	{
		/// <summary>
		/// "X" matches SetWorkspace(1), so a new instance targets the global area.
		/// </summary>
		private string workspace = "X";
		private string userGroup = "";
		private string query = "";
		private List<KeyValueMap<string, string>> catalog = new List<KeyValueMap<string, string>>();
		private List<KeyValueMap<string, string>> outputs = new List<KeyValueMap<string, string>>();
		private List<KeyValueMap<string, string>> inputs = new List<KeyValueMap<string, string>>();
		private KeyValueMap<string, string> input = null;

		public SapQuery(IOperationContext context)
		{
			this.Connection = new SapConnection(context);
		}

		// The function module call.
		public SapConnection Connection;

		// Workspace: 1 the global area, 0 the local one.
		public void SetWorkspace(int nWorkspace)
		{
			// Any value other than 1 gives "", so both 0 and 2 select the local area.
			this.workspace = nWorkspace == 1 ? "X" : "";
		}

		// User group.
		public void SetUserGroup(string userGroup)
		{
			this.userGroup = userGroup;
		}

		// Query name.
		public void SetQuery(string query)
		{
			this.query = query;
		}

		// Lists the queries.
		public void ListQueries()
		{
			// The query name and user group go into the GENERIC_ imports here, and each call
			// replaces the whole catalog list.
			this.Call("RSAQ_REMOTE_QUERY_CATALOG", "GENERIC_QUERYNAME", "GENERIC_USERGROUP");
			this.catalog = this.Connection.ReadTable("QUERYCATALOG");
		}

		public int GetQueryCount()
		{
			return this.catalog.Count;
		}

		public string GetQueryName(int nIndex)
		{
			// Catalog values are trimmed, but the GetOutput* strings below are returned untrimmed.
			return this.catalog[nIndex].Get("QUERY").Trim();
		}

		public string GetQueryUserGroup(int nIndex)
		{
			// The user group is read from the NUM column.
			return this.catalog[nIndex].Get("NUM").Trim();
		}

		public string GetQueryVariant(int nIndex)
		{
			return this.catalog[nIndex].Get("VARIANT").Trim();
		}

		// Reads the fields of the query.
		public void ReadFields()
		{
			// Uses the same three settings under the imports QUERY and USERGROUP, and replaces
			// both field lists.
			this.Call("RSAQ_REMOTE_QUERY_FIELDLIST", "QUERY", "USERGROUP");
			this.outputs = this.Connection.ReadTable("FIELDS");
			this.inputs = this.Connection.ReadTable("SEL_FIELDS");
		}

		// Output fields.
		public int GetOutputCount()
		{
			return this.outputs.Count;
		}

		public string GetOutputName(int nIndex)
		{
			return this.outputs[nIndex].Get("FNAME");
		}

		public string GetOutputType(int nIndex)
		{
			return this.outputs[nIndex].Get("FTYPE");
		}

		public string GetOutputDescription(int nIndex)
		{
			return this.outputs[nIndex].Get("FDESC");
		}

		public int GetOutputDecimals(int nIndex)
		{
			return ToInt(this.outputs[nIndex].Get("FDECIMALS"));
		}

		public int GetOutputLength(int nIndex)
		{
			return ToInt(this.outputs[nIndex].Get("FLENGTH"));
		}

		// Input (selection) fields.
		public int GetInputCount()
		{
			return this.inputs.Count;
		}

		// Select an input.
		public void SelectInput(int nIndex)
		{
			// Keeps a reference to the row, so a later ReadFields leaves this selection on the old
			// row until SelectInput is called again. An index out of range throws.
			this.input = this.inputs[nIndex];
		}

		// Name of the field the input selects on.
		public string GetInputFieldName()
		{
			return this.input.Get("FNAME").Trim();
		}

		// Api name.
		public string GetInputApiName()
		{
			return this.input.Get("SPNAME");
		}

		// Text.
		public string GetInputText()
		{
			return this.input.Get("SPTEXT");
		}

		// Type letter.
		public string GetInputType()
		{
			return this.input.Get("FTYPE");
		}

		public int GetInputLength()
		{
			return ToInt(this.input.Get("FLENGTH"));
		}

		// Index.
		public int GetInputIndex()
		{
			return ToInt(this.input.Get("SPINDEX"));
		}

		// Release the connection.
		public void Close()
		{
			this.Connection.Close();
		}

		/// <summary>
		/// Every call sets the function, loads its interface and only then sets the imports.
		/// WORKSPACE is always sent, together with the current query and user group.
		/// </summary>
		private void Call(string function, string queryImport, string userGroupImport)
		{
			this.Connection.SetFunction(function);
			this.Connection.LoadInterface();
			this.Connection.SetImport("WORKSPACE", this.workspace);
			this.Connection.SetImport(queryImport, this.query);
			this.Connection.SetImport(userGroupImport, this.userGroup);
			this.Connection.Execute();
		}

		private static int ToInt(string value)
		{
			int number;

			// A null, blank or non-integer value gives 0; for example, " 12 " gives 12 and "1.5"
			// gives 0.
			return int.TryParse(StringHelpers.EmptyIfNull(value).Trim(), out number) ? number : 0;
		}
	}
}
