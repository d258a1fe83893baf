/*
 * Holds the command text, connection and parameters and runs them as an ADO.NET command.
 * ExecuteDbDataReader copies each parameter's name and value into a QueryParameter. It parses the
 * text into statements, or wraps it as one procedure for StoredProcedure, and builds an
 * ExecutionContext from the connection properties and those values. The SAPDataReader it returns
 * works through the statements. ExecuteNonQuery and ExecuteScalar go through the same reader.
 * Prepare and Cancel do nothing, and the timeout and transaction are only stored.
 */
using System;
using System.Data;
using System.Data.Common;
using App.Collections;
namespace System.Data.CData.SAP {
	///<summary>
	///A SQL statement, or several separated by ';', or a procedure to run against SAP.
	///</summary>
	public class SAPCommand : DbCommand {
		private string commandText = "";
		private SAPConnection connection;
		private SAPParameterCollection parameters = new SAPParameterCollection();
		public SAPCommand() {
			this.CommandType = CommandType.Text;
			this.UpdatedRowSource = UpdateRowSource.None;
		}
		public SAPCommand(string commandText)
			: this() {
			this.CommandText = commandText;
		}
		public SAPCommand(string commandText, SAPConnection connection)
			: this(commandText) {
			this.connection = connection;
		}
		public override string CommandText {
			get {
				return this.commandText;
			}
			set {
				// Null is stored as "", so statement parsing never receives null.
				this.commandText = value == null ? "" : value;
			}
		}
		public override int CommandTimeout { get; set; }
		public override CommandType CommandType { get; set; }
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }
		public new SAPConnection Connection {
			get {
				return this.connection;
			}
			set {
				this.connection = value;
			}
		}
		protected override DbConnection DbConnection {
			get {
				return this.connection;
			}
			set {
				// A connection of another type throws InvalidCastException, while null is
				// accepted.
				this.connection = (SAPConnection)value;
			}
		}
		protected override DbTransaction DbTransaction { get; set; }
		public new SAPParameterCollection Parameters {
			get {
				return this.parameters;
			}
		}
		protected override DbParameterCollection DbParameterCollection {
			get {
				return this.parameters;
			}
		}
		public new SAPDataReader ExecuteReader() {
			return (SAPDataReader)this.ExecuteDbDataReader(CommandBehavior.Default);
		}
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) {
			// The connection is checked here, when the command runs, not when it is assigned.
			if (this.connection == null || this.connection.State != ConnectionState.Open)
				throw new InvalidOperationException("The command needs an open connection.");
			ItemList<QueryParameter> values = new ItemList<QueryParameter>();
			foreach (SAPParameter parameter in this.parameters)
				values.Add(new QueryParameter(parameter.ParameterName, parameter.Value));
			Statement[] statements;
			if (this.CommandType == CommandType.StoredProcedure)
				statements = new Statement[] { Statement.Procedure(this.commandText) };
			else if (this.CommandType == CommandType.Text)
				statements = Statement.ParseAll(this.commandText);
			else
				throw new NotSupportedException("CommandType " + this.CommandType + " is not supported.");
			ExecutionContext context = new ExecutionContext(this.connection.Properties, values);
			return new SAPDataReader(statements, context);
		}
		public override int ExecuteNonQuery() {
			using (DbDataReader reader = this.ExecuteDbDataReader(CommandBehavior.Default)) {
				// Walks every result set before RecordsAffected is read.
				while (reader.NextResult()) {
				}
				return reader.RecordsAffected;
			}
		}
		public override object ExecuteScalar() {
			using (DbDataReader reader = this.ExecuteDbDataReader(CommandBehavior.Default)) {
				// Looks only at the first result: it returns the first column of the first row, or
				// null when there is no row or no column.
				return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
			}
		}
		public override void Prepare() {
		}
		public override void Cancel() {
		}
		protected override DbParameter CreateDbParameter() {
			return new SAPParameter();
		}
	}
}
