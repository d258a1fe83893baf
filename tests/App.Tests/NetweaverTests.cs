using System;
using System.Collections.Generic;
using System.Data.CData.SAP;
using System.Linq;
using App.Collections;
using MelmeTro;
using WELRERIO.Common;
using Xunit;

namespace App.Tests
{
	// The NetWeaver transport: SAP's RFC library (here its stand-in, stubs/sapnwrfc) reaching the SAP stand-in.
	[Collection("StandIn")]
	public class NetweaverTests
	{
		/// <summary>
		/// Not readonly, because a test replaces it to point later connections at an unused port.
		/// </summary>
		string port;

		public NetweaverTests(StandInFixture sap)
		{
			this.port = new Uri(sap.Url).Port.ToString();
		}

		string ConnectionString
		{
			get { return "Host=127.0.0.1;GatewayService=" + this.port + ";User=TESTER;Password=secret"; }
		}

		OperationContext Run(Action<IOperationContext> operation, params string[] inputs)
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			for (int i = 0; i < inputs.Length; i += 2)
				values[inputs[i]] = inputs[i + 1];
			// The properties come from parsing the connection string, so operations see the
			// settings the provider would pass them.
			OperationContext context = new OperationContext(new SAPConnection(this.ConnectionString).Properties, values);
			operation(context);
			return context;
		}

		string[] Query(string sql)
		{
			List<string> rows = new List<string>();
			using (SAPConnection connection = new SAPConnection(this.ConnectionString))
			{
				connection.Open();
				using (SAPDataReader reader = new SAPCommand(sql, connection).ExecuteReader())
				{
					// Each field is converted to text and trimmed, so padded values compare as
					// plain strings. For example, "AB  " and "Air Berlin" give "AB|Air Berlin".
					while (reader.Read())
						rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader[i]).Trim())));
				}
			}
			return rows.ToArray();
		}

		[Fact]
		public void TestConnectionOpensTheLibrarysConnectionAndReportsARefusedOne()
		{
			// A successful TestConnection returns no rows.
			Assert.Empty(this.Query("EXEC TestConnection"));
			// Later connections go to this free port, and the test expects them to be refused.
			this.port = SapStandIn.Server.FindFreePort().ToString();
			Assert.Contains("refused", Assert.Throws<OperationException>(() => this.Run(new TestConnectionOperation().TestConnection)).Message);
		}

		[Fact]
		public void SelectAndGetTableReadThroughTheLibrary()
		{
			Assert.Equal(new[] { "AB|Air Berlin", "AF|Air France" }, this.Query("SELECT CARRID, CARRNAME AS Name FROM SCARR WHERE CURRCODE = 'EUR' LIMIT 2"));
			// RowIndex 3 with RowCount 2 skips three rows and takes two. CONNID keeps its leading
			// zeros because only spaces are trimmed.
			Assert.Equal(new[] { "AZ|0788", "LH|0400" }, this.Query("EXEC GetTable Table = 'SPFLI', Cols = 'CARRID,CONNID', RowIndex = 3, RowCount = 2"));
			// LIMIT 0 gives an empty result, not an error.
			Assert.Empty(this.Query("SELECT CARRID FROM SCARR LIMIT 0"));
		}

		[Fact]
		public void GetRowCountReadsTheIntExportAndNeedsTheCustomFunction()
		{
			// The doubled single quotes inside the Query literal give the condition CARRID = 'AA'.
			Assert.Equal(new[] { "2" }, this.Query("EXEC GetRowCount Table = 'SPFLI', Query = 'CARRID = ''AA''', ReadTableFunction = 'Z_CUSTOM_READ_TABLE'"));
			// Without ReadTableFunction the count cannot be made, and this fixed message is
			// reported.
			Assert.Equal("The row count could not be determined. Make sure the custom RFC_READ_TABLE has been added.", Assert.Throws<OperationException>(() => this.Run(new TableRowCountOperation().ExecuteRowCount, "Table", "SPFLI")).Message);
		}

		[Fact]
		public void AnAbapExceptionGivesTheSoapTransportsMessages()
		{
			// The exception raised by the function surfaces as an EngineException whose text
			// matches the Soap transport's.
			string message = Assert.Throws<EngineException>(() => this.Run(new TableDataOperation().FetchTableRows, "Table", "ZNOTES", "Cols", "*")).Message;
			Assert.StartsWith("Error returned from SAP when retrieving data from RFC_READ_TABLE. EXCEPTION = DATA_BUFFER_EXCEEDED", message);
			Assert.Contains("You may only select limited columns", message);
		}

		[Fact]
		public void ListQueriesThroughTheLibrary()
		{
			Assert.Equal(new[] { "TOP10" }, this.Run(new ListQueriesOperation().ExecuteListQueries, "UserGroup", "SALES").Rows.Select(r => r.GetAttribute("Variant")));
		}

		// Rows written into a table of the library and read back: int, float and numeric text columns.
		[Fact]
		public void BoundRowsConvertThroughTheLibrarysFieldTypes()
		{
			// The native connection is opened with only a host and a gateway service, without user
			// or password.
			NativeConnection native = new NativeConnection();
			native.Open(new KeyValueMap<string, string> { { "ASHOST", "127.0.0.1" }, { "GWSERV", this.port } });
			ErrorStructs.ErrorDetail error = new ErrorStructs.ErrorDetail();
			// One function handle serves every bind below. finally destroys it before closing the
			// connection.
			IntPtr function = native.CreateFunction(native.FunctionDescription("RFC_READ_TABLE", ref error), ref error);
			try
			{
				TableParameter written = Fields(1);
				// Zip pairs the four cells of row 0 with the texts in column order. ToList forces
				// the lazy Zip so that the assignments actually happen.
				written.GetRow(0).GetCells().Cast<TableColumn>().Zip(new[] { "CARRID", "42", "0007", "2.5" }, (cell, value) => cell.data = NumberFormatter.FromText(value)).ToList();
				// Writes the single row into the function's FIELDS table.
				written.BindTableParameter("RFC_READ_TABLE", "FIELDS", native, function, false, null, true);
				TableParameter read = Fields(0);
				// Reads FIELDS back into a table that was built with no rows.
				read.BindTableRows("RFC_READ_TABLE", "FIELDS", native, function, false, true);
				// 0007 in the N column comes back as 7, and 2.5 in the F column stays 2.5.
				Assert.Equal(new[] { "CARRID", "42", "7", "2.5" }, read.GetRow(0).GetCells().Cast<TableColumn>().Select(cell => cell.GetText().Trim()));

				TableParameter data = Fields(2);
				// Renamed to DATA to bind the function's other table. Nothing was written there,
				// so even this two-row table ends with no rows.
				data.SetTableName("DATA");
				data.BindTableRows("RFC_READ_TABLE", "DATA", native, function, false, true);
				Assert.Equal(0, data.GetRowCount());
			}
			finally
			{
				native.DestroyFunction(function);
				native.Close();
			}
		}

		static TableParameter Fields(int rows)
		{
			// Each column gets a name, two numbers and a type letter (C, I, N or F).
			// EnsureRowCount then sizes the table for the rows the caller asks for.
			TableParameter table = new TableParameter();
			table.SetTableName("FIELDS");
			table.AddColumn("FIELDNAME", 0, 30, 'C');
			table.AddColumn("OFFSET", 30, 6, 'I');
			table.AddColumn("LENGTH", 36, 6, 'N');
			table.AddColumn("FIELDTEXT", 43, 60, 'F');
			table.EnsureRowCount(rows);
			return table;
		}
	}
}
