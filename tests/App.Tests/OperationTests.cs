using System;
using System.Collections.Generic;
using System.Linq;
using App.Collections;
using MelmeTro;
using WELRERIO.Common;
using Xunit;

namespace App.Tests
{
	// The operations, run as the provider runs them, against the SAP stand-in.
	[Collection("StandIn")]
	public class OperationTests
	{
		readonly StandInFixture sap;

		public OperationTests(StandInFixture sap)
		{
			this.sap = sap;
		}

		OperationContext Context(string url, params string[] inputs)
		{
			// Only the URL, user and password are set; every other connection property stays
			// unset.
			Dictionary<string, string> properties = new Dictionary<string, string> { { "RFCUrl", url }, { "User", "TESTER" }, { "Password", "secret" } };
			Dictionary<string, string> values = new Dictionary<string, string>();
			// Inputs come as name/value pairs, and a repeated name keeps its last value.
			for (int i = 0; i < inputs.Length; i += 2)
				values[inputs[i]] = inputs[i + 1];
			return new OperationContext(properties, values);
		}

		OperationContext Run(Action<IOperationContext> operation, params string[] inputs)
		{
			// Always uses the fixture URL; tests that need another URL call Context themselves.
			OperationContext context = this.Context(this.sap.Url, inputs);
			operation(context);
			return context;
		}

		static string[] Column(OperationContext context, string name)
		{
			// A row without the attribute yields null at its position.
			return context.Rows.Select(row => row.GetAttribute(name)).ToArray();
		}

		[Fact]
		public void TestConnectionPassesOnAGoodUrlAndGivesTheCodedErrorOnAWrongPath()
		{
			new TestConnectionOperation().TestConnection(this.Context(this.sap.Url));
			// Only the path changes, so the server answers 404 and the message carries the code
			// and the reason.
			OperationException error = Assert.Throws<OperationException>(() => new TestConnectionOperation().TestConnection(this.Context(this.sap.Url.Replace("/rfc", "/nothing"))));
			Assert.Equal("ERROR: 404. Message: Not Found", error.Message);
		}

		[Fact]
		public void ConnectionSettingsAreChecked()
		{
			// An unknown ConnectionType is reported with its own name in the message.
			OperationContext context = new OperationContext(new Dictionary<string, string> { { "ConnectionType", "Modem" }, { "RFCUrl", this.sap.Url } }, null);
			Assert.StartsWith("The connection type Modem is invalid", Assert.Throws<OperationException>(() => new TestConnectionOperation().TestConnection(context)).Message);
			// User alone, with no Host, MessageServer or RFCURL, fails the required-location
			// check.
			context = new OperationContext(new Dictionary<string, string> { { "User", "TESTER" } }, null);
			Assert.Equal("The Host, MessageServer, or RFCURL must be specified.", Assert.Throws<OperationException>(() => new TestConnectionOperation().TestConnection(context)).Message);
		}

		[Fact]
		public void GetTableReadsTheChosenColumnsOfTheFilteredRows()
		{
			// The lowercase spfli still finds the table, and the Cols list may have a space after
			// the comma.
			OperationContext context = this.Run(new TableDataOperation().FetchTableRows, "Table", "spfli", "Cols", "CARRID, CITYTO", "Query", "CITYFROM = 'NEW YORK' OR CITYFROM = 'ROME'");
			// Values are space-padded, hence the Trim before Distinct.
			Assert.Equal(new[] { "AA", "AZ" }, Column(context, "CARRID").Select(v => v.Trim()).Distinct().ToArray());
			Assert.Equal("SAN FRANCISCO", context.Rows[0].GetAttribute("CITYTO").Trim());
			// A column not named in Cols is absent from the rows, so GetAttribute gives null.
			Assert.Null(context.Rows[0].GetAttribute("CITYFROM"));
		}

		[Fact]
		public void GetTableHonoursRowCountRowIndexAndNoData()
		{
			string[] all = Column(this.Run(new TableDataOperation().FetchTableRows, "Table", "SCARR", "Cols", "*"), "CARRID");
			string[] page = Column(this.Run(new TableDataOperation().FetchTableRows, "Table", "SCARR", "Cols", "CARRID", "RowCount", "2", "RowIndex", "1"), "CARRID");
			// RowIndex 1 with RowCount 2 equals Skip(1).Take(2) of the full read, so RowIndex
			// counts the rows skipped, from zero.
			Assert.Equal(all.Skip(1).Take(2).Select(v => v.Trim()), page.Select(v => v.Trim()));
			// NoData true returns no rows at all.
			Assert.Empty(this.Run(new TableDataOperation().FetchTableRows, "Table", "SCARR", "NoData", "true").Rows);
		}

		[Fact]
		public void GetTableReportsSapErrors()
		{
			// A quoted literal of 80 X characters makes the condition too long, and the 500 error
			// quotes it back.
			string longValue = "'" + new string('X', 80) + "'";
			OperationContext context = this.Context(this.sap.Url, "Table", "SCARR", "Query", "CARRNAME = " + longValue);
			Assert.StartsWith("ERROR: 500. Message: Failed on condition \"" + longValue + "\". The entered condition exceeds", Assert.Throws<OperationException>(() => new TableDataOperation().FetchTableRows(context)).Message);
			context = this.Context(this.sap.Url, "Table", "ZNOTES", "Cols", "*");
			// Errors raised inside the read function arrive as EngineException, while the HTTP
			// failure above is an OperationException.
			Assert.Contains("You may only select limited columns", Assert.Throws<EngineException>(() => new TableDataOperation().FetchTableRows(context)).Message);
			context = this.Context(this.sap.Url, "Table", "NOSUCHTABLE");
			Assert.Contains("TABLE_NOT_AVAILABLE", Assert.Throws<EngineException>(() => new TableDataOperation().FetchTableRows(context)).Message);
		}

		[Fact]
		public void AConnectionGuidReusesItsPreparedCall()
		{
			string guid = Guid.NewGuid().ToString();
			// The first call under this GUID reads SCARR carriers whose CURRCODE is EUR.
			this.Run(new TableDataOperation().FetchTableRows, "Table", "SCARR", "Cols", "CARRID", "Query", "CURRCODE = 'EUR'", "ConnectionGuid", guid);
			// Although it names SPFLI, this call reuses the prepared read from the first call. Its
			// single row is therefore an EUR carrier, which the next line confirms with a fresh
			// call that has no GUID.
			OperationContext again = this.Run(new TableDataOperation().FetchTableRows, "Table", "SPFLI", "ConnectionGuid", guid, "RowCount", "1");
			Assert.Single(again.Rows);
			Assert.Equal("EUR", this.Run(new TableDataOperation().FetchTableRows, "Table", "SCARR", "Cols", "CURRCODE", "Query", "CARRID = '" + again.Rows[0].GetAttribute("CARRID").Trim() + "'").Rows[0].GetAttribute("CURRCODE").Trim());
		}

		[Fact]
		public void GetRowCountNeedsTheReadTableFunctionWithTableRows()
		{
			OperationContext context = this.Run(new TableRowCountOperation().ExecuteRowCount, "Table", "SPFLI", "ReadTableFunction", "Z_CUSTOM_READ_TABLE", "Query", "CARRID = 'AA'");
			// The 2 rows with CARRID AA give a single row holding Count 2.
			Assert.Equal(new[] { "2" }, Column(context, "Count"));
			Assert.Equal("The row count could not be determined. Make sure the custom RFC_READ_TABLE has been added.", Assert.Throws<OperationException>(() => this.Run(new TableRowCountOperation().ExecuteRowCount, "Table", "SPFLI")).Message);
		}

		[Fact]
		public void ListQueriesMatchesWildcardsInTheChosenWorkspace()
		{
			OperationContext global = this.Run(new ListQueriesOperation().ExecuteListQueries, "Query", "C*");
			// C* matches query names starting with C in every user group, in the server's order;
			// CONNECTIONS has an empty Variant.
			Assert.Equal(new[] { "CARRIERS|FLIGHTS|STANDARD", "CARRIERS|FLIGHTS|EUROPE", "CONNECTIONS|FLIGHTS|" }, global.Rows.Select(r => r.GetAttribute("QueryName") + "|" + r.GetAttribute("UserGroup") + "|" + r.GetAttribute("Variant")));
			// The Local workspace with group SALES gives a list different from the default one.
			OperationContext local = this.Run(new ListQueriesOperation().ExecuteListQueries, "UserGroup", "SALES", "Workspace", "Local");
			Assert.Equal(new[] { "MY_ROUTES" }, Column(local, "QueryName"));
		}

		[Fact]
		public void QueryInfoMergesInputsIntoTheOutputFieldsByName()
		{
			OperationContext context = this.Run(new QueryInfoOperation().ExecuteQueryInfo, "Query", "CONNECTIONS", "UserGroup", "FLIGHTS");
			// Output and input fields are merged by name into this one list, in this order.
			Assert.Equal(new[] { "CARRID", "CONNID", "CITYFROM", "CITYTO", "DISTANCE", "FLDATE" }, Column(context, "FieldName"));
			ColumnDescriptor cityFrom = context.Rows[2];
			// CITYFROM is an output field that is also input 1, so its input index is filled in
			// from the inputs.
			Assert.Equal(new[] { "output", "1", "Departure city", "string" }, new[] { cityFrom.GetAttribute("FieldClass"), cityFrom.GetAttribute("FieldInputIndex"), cityFrom.GetAttribute("FieldDescription"), cityFrom.GetAttribute("FieldType") });
			ColumnDescriptor flightDate = context.Rows[5];
			// FLDATE appears only as input 2, with its API name and the date type.
			Assert.Equal(new[] { "input", "SP$00002", "date", "2" }, new[] { flightDate.GetAttribute("FieldClass"), flightDate.GetAttribute("FieldApiName"), flightDate.GetAttribute("FieldType"), flightDate.GetAttribute("FieldInputIndex") });
			// An unknown query name surfaces as an EngineException naming QUERY_NOT_FOUND.
			Assert.Contains("QUERY_NOT_FOUND", Assert.Throws<EngineException>(() => this.Run(new QueryInfoOperation().ExecuteQueryInfo, "Query", "NOPE", "UserGroup", "FLIGHTS")).Message);
		}
	}
}
