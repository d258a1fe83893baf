using System;
using System.Collections.Generic;
using MelmeTro;

namespace App.Collections
{
	// Lists SAP queries and describes their fields through SAP's query catalog and field list
	// function modules.
	internal class SapQuery
	{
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
		public void KU(int nWorkspace)
		{
			this.workspace = nWorkspace == 1 ? "X" : "";
		}

		// User group.
		public void KD(string userGroup)
		{
			this.userGroup = userGroup;
		}

		// Query name.
		public void D(string query)
		{
			this.query = query;
		}

		// Lists the queries.
		public void QX()
		{
			this.Call("RSAQ_REMOTE_QUERY_CATALOG", "GENERIC_QUERYNAME", "GENERIC_USERGROUP");
			this.catalog = this.Connection.ReadTable("QUERYCATALOG");
		}

		public int H()
		{
			return this.catalog.Count;
		}

		public string s(int nIndex)
		{
			return this.catalog[nIndex].a("QUERY").Trim();
		}

		public string M(int nIndex)
		{
			return this.catalog[nIndex].a("NUM").Trim();
		}

		public string E(int nIndex)
		{
			return this.catalog[nIndex].a("VARIANT").Trim();
		}

		// Reads the fields of the query.
		public void Z()
		{
			this.Call("RSAQ_REMOTE_QUERY_FIELDLIST", "QUERY", "USERGROUP");
			this.outputs = this.Connection.ReadTable("FIELDS");
			this.inputs = this.Connection.ReadTable("SEL_FIELDS");
		}

		// Output fields.
		public int o()
		{
			return this.outputs.Count;
		}

		public string o(int nIndex)
		{
			return this.outputs[nIndex].a("FNAME");
		}

		public string P(int nIndex)
		{
			return this.outputs[nIndex].a("FTYPE");
		}

		public string W(int nIndex)
		{
			return this.outputs[nIndex].a("FDESC");
		}

		public int L(int nIndex)
		{
			return ToInt(this.outputs[nIndex].a("FDECIMALS"));
		}

		public int a(int nIndex)
		{
			return ToInt(this.outputs[nIndex].a("FLENGTH"));
		}

		// Input (selection) fields.
		public int P()
		{
			return this.inputs.Count;
		}

		// Select an input.
		public void KM(int nIndex)
		{
			this.input = this.inputs[nIndex];
		}

		// Name of the field the input selects on.
		public string C()
		{
			return this.input.a("FNAME").Trim();
		}

		// Api name.
		public string t()
		{
			return this.input.a("SPNAME");
		}

		// Text.
		public string k()
		{
			return this.input.a("SPTEXT");
		}

		// Type letter.
		public string D()
		{
			return this.input.a("FTYPE");
		}

		public int Y()
		{
			return ToInt(this.input.a("FLENGTH"));
		}

		// Index.
		public int j()
		{
			return ToInt(this.input.a("SPINDEX"));
		}

		// Release the connection.
		public void G()
		{
			this.Connection.U();
		}

		private void Call(string function, string queryImport, string userGroupImport)
		{
			this.Connection.q(function);
			this.Connection.k();
			this.Connection.j("WORKSPACE", this.workspace);
			this.Connection.j(queryImport, this.query);
			this.Connection.j(userGroupImport, this.userGroup);
			this.Connection.G();
		}

		private static int ToInt(string value)
		{
			int number;

			return int.TryParse(StringHelpers.pb(value).Trim(), out number) ? number : 0;
		}
	}
}
