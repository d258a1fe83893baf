/*
 * Adapts the provider's commands to the DbDataAdapter fill and update pipeline. Four command
 * fields back both the typed properties and the explicit IDbDataAdapter properties, so the base
 * class and typed callers always see the same commands. During Update the base class obtains
 * per-row event arguments from the two Create factories and passes them to OnRowUpdating and
 * OnRowUpdated. Those raise whatever handlers the RowUpdating and RowUpdated events stored in the
 * inherited Events list under two static keys.
 */
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
namespace System.Data.CData.SAP {
	/// <summary>
	/// Adds nothing to the base constructor. The factory overrides below construct these types
	/// because the framework's row event argument types are abstract.
	/// </summary>
	sealed class TemplateRowUpdatingEventArgs : Data.Common.RowUpdatingEventArgs {
		public TemplateRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType statementType, Data.Common.DataTableMapping tableMapping)
			: base(row, command, statementType, tableMapping) {
		}
	}
	sealed class TemplateRowUpdatedEventArgs : Data.Common.RowUpdatedEventArgs {
		public TemplateRowUpdatedEventArgs(DataRow row, IDbCommand command, StatementType statementType, Data.Common.DataTableMapping tableMapping)
			: base(row, command, statementType, tableMapping) {
		}
	}
	///<summary>
	///Represents a set of data commands and a database connection used to fill a DataSet and update a database.
	///<seealso
	///href="http://msdn.microsoft.com/en-us/library/system.data.oledb.oledbdataadapter.aspx">http://msdn.microsoft.com/en-us/library/system.data.oledb.oledbdataadapter.aspx</seealso>
	///</summary>
	[Designer("System.Data.CData.SAP.SAPDataAdapterDesigner, System.Data.CData.SAP.Designer, Version=15.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf")]
	[ToolboxItem("System.Data.CData.SAP.SAPDataAdapterToolboxItem, System.Data.CData.SAP.Designer, Version=15.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf")]
	public class SAPDataAdapter : Data.Common.DbDataAdapter, IDbDataAdapter {
		/// <summary>
		/// Static key objects identify each event's handler chain in the inherited Events list;
		/// adding, removing and raising must all use the same key.
		/// </summary>
		private static readonly object EventRowUpdated = new object();
		private static readonly object EventRowUpdating = new object();
		private SAPCommand selectCommand;
		private SAPCommand insertCommand;
		private SAPCommand updateCommand;
		private SAPCommand deleteCommand;
		[DefaultValue("CData ADO.NET Provider for SAP 2015 - www.cdata.com"),
			ParenthesizePropertyName(true),
			Editor(typeof(AboutSAPConnectionTypeEditor), typeof(UITypeEditor)),
			Description("Information about the component. Click to visit the product web page.")]
		public string About {
			// Always returns a fixed string, and the empty setter discards any assigned value.
			get {
				return "CData ADO.NET Provider for SAP 2015 [Build 5619]";
			}
			set {
			}
		}
		public SAPDataAdapter()
			: base() {
		}
		public SAPDataAdapter(SAPCommand command)
			: this() {
			this.selectCommand = command;
		}
		public SAPDataAdapter(string commandText, SAPConnection connection)
			: this() {
			this.selectCommand = new SAPCommand(commandText, connection);
		}
		/// <summary>
		/// Builds a new connection from the string, owned by the new select command only.
		/// </summary>
		public SAPDataAdapter(string commandText, string connectionString)
			: this() {
			this.selectCommand = new SAPCommand(commandText, new SAPConnection(connectionString));
		}
		public SAPCommand SelectCommand {
			get {
				return this.selectCommand;
			}
			set {
				this.selectCommand = value;
			}
		}
		/// <summary>
		/// The explicit setters cast to the concrete command type, so assigning any other
		/// IDbCommand implementation throws InvalidCastException; null passes through the cast.
		/// </summary>
		System.Data.IDbCommand IDbDataAdapter.SelectCommand {
			get {
				return selectCommand;
			}
			set {
				selectCommand = (SAPCommand)value;
			}
		}
		public SAPCommand InsertCommand {
			get {
				return this.insertCommand;
			}
			set {
				this.insertCommand = value;
			}
		}
		System.Data.IDbCommand IDbDataAdapter.InsertCommand {
			get {
				return insertCommand;
			}
			set {
				insertCommand = (SAPCommand)value;
			}
		}
		public SAPCommand UpdateCommand {
			get {
				return this.updateCommand;
			}
			set {
				this.updateCommand = value;
			}
		}
		System.Data.IDbCommand IDbDataAdapter.UpdateCommand {
			get {
				return updateCommand;
			}
			set {
				updateCommand = (SAPCommand)value;
			}
		}
		public SAPCommand DeleteCommand {
			get {
				return this.deleteCommand;
			}
			set {
				this.deleteCommand = value;
			}
		}
		System.Data.IDbCommand IDbDataAdapter.DeleteCommand {
			get {
				return deleteCommand;
			}
			set {
				deleteCommand = (SAPCommand)value;
			}
		}
		/// <summary>
		/// Called by the base class for each row during Update; the object returned here is what
		/// OnRowUpdated hands to handlers.
		/// </summary>
		protected override Data.Common.RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, Data.Common.DataTableMapping tableMapping) {
			Data.Common.RowUpdatedEventArgs value = new TemplateRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
			return value;
		}
		protected override Data.Common.RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, Data.Common.DataTableMapping tableMapping) {
			Data.Common.RowUpdatingEventArgs value = new TemplateRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
			return value;
		}
		protected override void OnRowUpdating(Data.Common.RowUpdatingEventArgs value) {
			// Handlers are fetched at raise time, so subscriptions made between rows apply from
			// the next row. Nothing is raised when no handler is attached or the arguments are
			// null.
			RowUpdatingEventHandler handler = (RowUpdatingEventHandler)Events[SAPDataAdapter.EventRowUpdating];
			if (((null != handler) && (null != value))) {
				handler(this, value);
			}
		}
		protected override void OnRowUpdated(Data.Common.RowUpdatedEventArgs value) {
			RowUpdatedEventHandler handler = (RowUpdatedEventHandler)Events[SAPDataAdapter.EventRowUpdated];
			if (((null != handler) && (null != value))) {
				handler(this, value);
			}
		}
		public event RowUpdatingEventHandler RowUpdating {
			add {
				this.Events.AddHandler(SAPDataAdapter.EventRowUpdating, value);
			}
			remove {
				this.Events.RemoveHandler(SAPDataAdapter.EventRowUpdating, value);
			}
		}
		public event RowUpdatedEventHandler RowUpdated {
			add {
				this.Events.AddHandler(SAPDataAdapter.EventRowUpdated, value);
			}
			remove {
				this.Events.RemoveHandler(SAPDataAdapter.EventRowUpdated, value);
			}
		}
	}
}
