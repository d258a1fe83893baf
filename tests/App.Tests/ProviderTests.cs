using System;
using System.Collections.Generic;
using System.Data;
using System.Data.CData.SAP;
using System.Data.Common;
using System.Linq;
using Xunit;

namespace App.Tests {
	// The provider answering SQL against the SAP stand-in: SAPConnection, SAPCommand, SAPDataReader, SAPDataAdapter.
	[Collection("StandIn")]
	public class ProviderTests {
		readonly string connectionString;

		public ProviderTests(StandInFixture standIn) {
			this.connectionString = standIn.ConnectionString;
		}

		static SAPParameter[] Parameters() {
			// The key parameter has no @ prefix, yet @key still finds it in the sys_keycolumns
			// case. @note holds an apostrophe, and it must match as a value without breaking the
			// statement.
			return new[] { new SAPParameter("@cur", "EUR"), new SAPParameter("@pat", "A%"), new SAPParameter("@note", "%O'Hare%"),
				new SAPParameter("@table", "V_SCARR"), new SAPParameter("key", "SPFLI"), new SAPParameter("@proc", "gettable") };
		}

		// Fills a DataTable through the adapter.
		DataTable Fill(string sql, params SAPParameter[] parameters) {
			using (SAPConnection connection = new SAPConnection(this.connectionString)) {
				SAPDataAdapter adapter = new SAPDataAdapter(sql, connection);
				// Fill opens the closed connection and closes it again itself. The using disposes
				// the connection afterwards.
				adapter.SelectCommand.Parameters.AddRange(parameters);
				DataTable table = new DataTable();
				adapter.Fill(table);
				return table;
			}
		}

		static string Columns(DataTable table) {
			return string.Join(",", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
		}

		static string Values(DataTable table, int column = 0) {
			// Convert.ToString turns DBNull into an empty string, so nulls show up as empty
			// entries.
			return string.Join(",", table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column])));
		}

		DbException Refused(string sql, CommandType type = CommandType.Text) {
			using (SAPConnection connection = new SAPConnection(this.connectionString)) {
				connection.Open();
				SAPCommand command = new SAPCommand(sql, connection) { CommandType = type };
				command.Parameters.AddRange(Parameters());
				// ThrowsAny accepts any DbException subclass. Close ends the reader if the
				// statement were accepted.
				return Assert.ThrowsAny<DbException>(() => command.ExecuteReader().Close());
			}
		}

		[Theory]
		[InlineData("SELECT * FROM SCARR", "CARRID,CARRNAME,CURRCODE,URL", "AA,AB,AF,AZ,BA,LH,SQ,UA")]
		[InlineData("SELECT carrid, CarrName AS Name FROM scarr WHERE CURRCODE = 'EUR'", "carrid,Name", "AB,AF,AZ,LH")]
		[InlineData("SELECT CARRID FROM SCARR WHERE CURRCODE <> 'EUR' AND CARRID LIKE 'A%'", "CARRID", "AA")]
		[InlineData("SELECT CARRID FROM SCARR WHERE CARRID = 'LH' OR CARRID = 'BA'", "CARRID", "BA,LH")]
		[InlineData("SELECT CARRID FROM SCARR WHERE CURRCODE = @cur AND (CARRID LIKE @pat OR CARRID = 'LH')", "CARRID", "AB,AF,AZ,LH")]
		[InlineData("SELECT CARRID, NOTENO AS No FROM ZNOTES WHERE NOTE LIKE @note", "CARRID,No", "AA")]
		[InlineData("SELECT CARRID, CONNID FROM SPFLI LIMIT 2", "CARRID,CONNID", "AA,AA")]
		[InlineData("SELECT CARRID FROM SCARR LIMIT 0", "CARRID", "")]
		public void Select_reads_a_sap_table(string sql, string columns, string values) {
			// Only column 0 is compared. Column names keep the case written in the SELECT, so
			// carrid stays lowercase, while the table name scarr matches regardless of case. LIMIT
			// 0 gives the columns with no rows.
			DataTable table = Fill(sql, Parameters());
			Assert.Equal(columns, Columns(table));
			Assert.Equal(values, Values(table));
		}

		[Theory]
		[InlineData("EXEC GetTable Table = 'SPFLI', Cols = 'CARRID,CONNID', RowCount = 2", "CARRID,CONNID", "0017,0064")]
		[InlineData("EXEC GetTable Table = 'SCARR', Cols = 'CARRID,CARRNAME', NoData = 'true'", "CARRID,CARRNAME", "")]
		[InlineData("EXEC GetRowCount Table = 'SCARR', Query = 'CURRCODE = ''EUR''', ReadTableFunction = 'Z_CUSTOM_READ_TABLE'", "Count", "4")]
		[InlineData("EXEC ListQueries UserGroup = @cur", "QueryName,UserGroup,Variant", "")]
		[InlineData("EXEC ListQueries UserGroup = 'SALES'", "QueryName,UserGroup,Variant", "TOP10")]
		[InlineData("EXECUTE GetQueryInfo UserGroup = 'FLIGHTS', Query = 'CARRIERS'", "FieldClass,FieldName,FieldApiName,FieldDescription,FieldType,FieldInputIndex,FieldDecimals,FieldLength", "3,20,5")]
		[InlineData("EXEC TestConnection", "", "")]
		public void Exec_runs_the_operation_with_its_inputs(string sql, string columns, string lastValues) {
			// Only the last column's values are compared. EXEC TestConnection yields a table with
			// no columns, which the guard maps to the empty string. ListQueries with @cur, which
			// is EUR, gives the columns but no rows.
			DataTable table = Fill(sql, Parameters());
			Assert.Equal(columns, Columns(table));
			Assert.Equal(lastValues, table.Columns.Count == 0 ? "" : Values(table, table.Columns.Count - 1));
		}

		[Fact]
		public void A_stored_procedure_command_takes_its_parameters_as_inputs() {
			using (SAPConnection connection = new SAPConnection(this.connectionString)) {
				connection.Open();
				SAPCommand command = new SAPCommand("GetTable", connection) { CommandType = CommandType.StoredProcedure };
				// The inputs are taken with or without the @ prefix, and RowCount is passed as an
				// int rather than text.
				command.Parameters.AddRange(new[] { new SAPParameter("@Table", "SCARR"), new SAPParameter("Cols", "CARRNAME"), new SAPParameter("RowCount", 2) });
				using (SAPDataReader reader = command.ExecuteReader()) {
					Assert.True(reader.Read());
					// Lookup by column name ignores case, so carrname finds CARRNAME.
					Assert.Equal("American Airlines", reader["carrname"]);
					Assert.True(reader.Read());
					Assert.Equal("Air Berlin", reader.GetString(0));
					Assert.False(reader.Read());
				}
			}
		}

		[Theory]
		[InlineData("SELECT TableName, Type FROM sys_tables", "DD02L,DD03L,SCARR,SPFLI,ZNOTES")]
		[InlineData("SELECT TableName FROM sys_views", "V_SCARR")]
		[InlineData("SELECT ColumnName, IsKey FROM sys_tablecolumns WHERE TableName = 'spfli'", "CARRID,CONNID,CITYFROM,CITYTO,DISTANCE")]
		[InlineData("SELECT TableName, ColumnName FROM sys_tablecolumns WHERE ColumnName = 'CARRID' AND TableName LIKE 'S%'", "SCARR,SPFLI")]
		[InlineData("SELECT ColumnName FROM sys_viewcolumns WHERE TABLE_NAME = @table", "CARRID,CARRNAME,CURRCODE")]
		[InlineData("SELECT ColumnName FROM sys_keycolumns WHERE TableName = @key", "CARRID,CONNID")]
		[InlineData("SELECT ParameterName FROM sys_procedureparameters WHERE ProcedureName = 'ListQueries'", "Query,UserGroup,Workspace,QueryName,UserGroup,Variant")]
		[InlineData("SELECT ProcedureName AS Name FROM sys_procedures WHERE ProcedureName = @proc", "GetTable")]
		[InlineData("SELECT Name FROM sys_connection_props WHERE Name LIKE 'Proxy%' LIMIT 3", "ProxyAutoDetect,ProxyServer,ProxyPort")]
		public void Select_from_a_sys_table_answers_from_the_provider(string sql, string values) {
			// Only the first selected column is compared. The procedure's parameter list repeats
			// UserGroup, because ListQueries has it as both input and output.
			Assert.Equal(values, Values(Fill(sql, Parameters())));
		}

		[Fact]
		public void Sys_table_values_are_typed() {
			DataTable table = Fill("SELECT ColumnName, IsKey, ColumnSize, Ordinal FROM sys_tablecolumns WHERE TableName = 'SCARR'");
			// Values keep their types: IsKey is a bool, ColumnSize and Ordinal are ints, and
			// Ordinal counts from 0. A value of another numeric type would fail the comparison.
			Assert.Equal(new object[] { "CARRID", true, 3, 0 }, table.Rows[0].ItemArray);
			Assert.Equal(new object[] { "URL", false, 40, 3 }, table.Rows[3].ItemArray);
		}

		[Fact]
		public void Several_statements_are_read_with_NextResult() {
			using (SAPConnection connection = new SAPConnection(this.connectionString)) {
				connection.Open();
				// Statements split at semicolons whether or not a space follows.
				SAPCommand command = new SAPCommand("SELECT CARRNAME FROM SCARR WHERE CARRID = 'LH'; SELECT TableName FROM sys_views;EXEC GetRowCount Table = 'SPFLI', ReadTableFunction = 'Z_CUSTOM_READ_TABLE'", connection);
				List<string> seen = new List<string>();
				using (SAPDataReader reader = command.ExecuteReader()) {
					// The do/while reads the first result before NextResult moves on, so all three
					// results are seen.
					do {
						while (reader.Read())
							seen.Add(reader.GetName(0) + "=" + reader.GetValue(0));
					} while (reader.NextResult());
				}
				// GetRowCount without a Query counts every SPFLI row, 9 here.
				Assert.Equal(new[] { "CARRNAME=Lufthansa", "TableName=V_SCARR", "Count=9" }, seen);
			}
		}

		[Fact]
		public void The_adapter_fills_a_table_and_raises_the_update_events() {
			using (SAPConnection connection = new SAPConnection(this.connectionString)) {
				SAPDataAdapter adapter = new SAPDataAdapter("SELECT CARRID, CARRNAME FROM SCARR LIMIT 2", connection);
				DataTable table = new DataTable();
				Assert.Equal(2, adapter.Fill(table));
				List<string> events = new List<string>();
				// Any command will do as UpdateCommand; the test only checks the events it raises.
				adapter.UpdateCommand = new SAPCommand("EXEC TestConnection", connection);
				// Only the changed row raises events, so AB alone appears, as an Update.
				adapter.RowUpdating += (sender, e) => events.Add("updating " + e.Row["CARRID"] + " " + e.StatementType);
				// SkipCurrentRow lets Update continue past this row without raising an error for
				// it.
				adapter.RowUpdated += (sender, e) => { events.Add("updated " + e.Row["CARRID"]); e.Status = UpdateStatus.SkipCurrentRow; };
				table.Rows[1]["CARRNAME"] = "Air Berlin Group";
				adapter.Update(table);
				Assert.Equal(new[] { "updating AB Update", "updated AB" }, events);
			}
		}

		// The statements that searchform.cs builds: with and without the LIKE filter and the LIMIT.
		[Theory]
		[InlineData("SELECT TableName AS TableName FROM sys_tables", null, "TableName", "DD02L,DD03L,SCARR,SPFLI,ZNOTES")]
		[InlineData("SELECT TableName AS TableName FROM sys_tables WHERE TableName LIKE @filter LIMIT 1000", "S%", "TableName", "SCARR,SPFLI")]
		[InlineData("SELECT TableName AS TableName FROM sys_tables WHERE TableName LIKE @filter LIMIT 1", "%0%", "TableName", "DD02L")]
		[InlineData("SELECT CURRCODE AS Result FROM SCARR WHERE CARRNAME LIKE @filter", "Air%", "Result", "EUR,EUR")]
		[InlineData("SELECT CARRNAME AS Name FROM SCARR LIMIT 3", null, "Name", "American Airlines,Air Berlin,Air France")]
		public void The_search_form_statements_work(string sql, string filter, string column, string values) {
			using (SAPConnection connection = new SAPConnection(this.connectionString)) {
				SAPDataAdapter da = new SAPDataAdapter(sql, connection);
				// The parameter is added only for statements that name @filter.
				if (filter != null)
					da.SelectCommand.Parameters.Add(new SAPParameter("@filter", filter));
				DataTable dt1 = new DataTable();
				// The connection is open before Fill, so the adapter leaves it open and the using
				// closes it.
				connection.Open();
				da.Fill(dt1);
				// For example, LIKE '%0%' with LIMIT 1 keeps only DD02L, the first of DD02L and
				// DD03L.
				Assert.Equal(values, string.Join(",", dt1.Rows.Cast<DataRow>().Select(row => row[column])));
			}
		}

		// Statements that cannot run are refused with the provider's 400 error.
		[Theory]
		[InlineData("SELEC * FROM SCARR", "SELECT or EXEC expected")]
		[InlineData("SELECT FROM SCARR", "a column name expected, found 'FROM'")]
		[InlineData("SELECT * FROM SCARR WHERE CARRID > 'A'", "Unexpected character '>'")]
		[InlineData("SELECT * FROM SCARR WHERE (CARRID = 'A'", "')' expected")]
		[InlineData("SELECT * FROM SCARR WHERE CARRID = 'A", "Unterminated string literal")]
		[InlineData("SELECT * FROM SCARR WHERE CARRID = CURRCODE", "a value or @parameter expected")]
		[InlineData("SELECT * FROM SCARR LIMIT ten", "a row count expected")]
		[InlineData("SELECT * FROM SCARR SELECT", "';' expected")]
		[InlineData("EXEC GetTable Table 'SCARR'", "'=' expected")]
		[InlineData(" ; ", "holds no statement")]
		[InlineData("SELECT * FROM SCARR WHERE CARRID = @missing", "Parameter @missing was not found in the parameter collection.")]
		[InlineData("SELECT * FROM sys_tables WHERE TableName = @missing", "Parameter @missing was not found in the parameter collection.")]
		[InlineData("DELETE FROM sys_tables WHERE TableName = 'SCARR'", "Only SELECT queries can be executed on metadata tables.")]
		[InlineData("UPDATE SCARR SET CARRNAME = 'X'", "Only SELECT and EXEC statements can be executed.")]
		[InlineData("EXEC Nothing", "The procedure Nothing does not exist.")]
		[InlineData("EXEC GetTable Cols = 'CARRID'", "The procedure GetTable requires the input Table.")]
		public void Statements_that_cannot_run_are_refused(string sql, string message) {
			// Every refusal carries error code 400, whether it comes from parsing, a missing
			// parameter or an unknown procedure.
			DbException error = Refused(sql);
			Assert.Equal(400, error.ErrorCode);
			Assert.Contains(message, error.Message);
		}

		[Theory]
		[InlineData("before Read", "Read must be called before a value can be read.")]
		[InlineData("after the last row", "Invalid attempt to read when no data is present.")]
		[InlineData("closed", "Invalid attempt to read from a closed data reader.")]
		public void The_reader_refuses_a_value_out_of_a_row(string state, string message) {
			using (SAPConnection connection = new SAPConnection(this.connectionString)) {
				connection.Open();
				SAPDataReader reader = new SAPCommand("SELECT CARRID FROM SCARR WHERE CARRID = 'LH'", connection).ExecuteReader();
				// Reading to the end leaves the reader past its last row. In the before Read case
				// nothing has been read yet.
				if (state != "before Read") {
					while (reader.Read()) {
					}
				}
				if (state == "closed") {
					reader.Close();
					Assert.True(reader.IsClosed);
					// A closed reader refuses Read itself as well as GetValue, with the same
					// message.
					Assert.Equal(message, Assert.Throws<InvalidOperationException>(() => reader.Read()).Message);
				}
				Assert.Equal(message, Assert.Throws<InvalidOperationException>(() => reader.GetValue(0)).Message);
			}
		}

		[Theory]
		[InlineData("GetString")]
		[InlineData("GetInt32")]
		[InlineData("GetBoolean")]
		[InlineData("GetDateTime")]
		public void Typed_getters_refuse_DBNull(string getter) {
			using (SAPConnection connection = new SAPConnection(this.connectionString)) {
				connection.Open();
				// SCARR's key column has no referenced table, so this value is DBNull.
				using (SAPDataReader reader = new SAPCommand("SELECT ReferencedTableName FROM sys_keycolumns WHERE TableName = 'SCARR'", connection).ExecuteReader()) {
					Assert.True(reader.Read());
					Assert.True(reader.IsDBNull(0));
					// Reflection calls each getter by name and wraps what it throws in
					// TargetInvocationException. The inner exception must be InvalidCastException.
					Exception error = Assert.Throws<System.Reflection.TargetInvocationException>(() => typeof(SAPDataReader).GetMethod(getter).Invoke(reader, new object[] { 0 }));
					Assert.IsType<InvalidCastException>(error.InnerException);
				}
			}
		}
	}
}
