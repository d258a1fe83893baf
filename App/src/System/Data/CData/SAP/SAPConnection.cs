using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Drawing.Design;
namespace System.Data.CData.SAP {
	///<summary>
	///A connection to SAP over a connection string of properties (RFCUrl, User, Password, Client, ...).
	///Property names are case-insensitive.
	///</summary>
	public class SAPConnection : DbConnection {
		private string connectionString = "";
		private ConnectionState state = ConnectionState.Closed;
		public SAPConnection() {
		}
		public SAPConnection(string connectionString) {
			this.ConnectionString = connectionString;
		}
		public override string ConnectionString {
			get {
				return this.connectionString;
			}
			set {
				this.connectionString = value == null ? "" : value;
			}
		}
		// The connection properties by name.
		internal IDictionary<string, string> Properties {
			get {
				DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
				builder.ConnectionString = this.connectionString;
				Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				foreach (string key in builder.Keys)
					properties[key] = Convert.ToString(builder[key]);
				return properties;
			}
		}
		public override string Database {
			get {
				return "";
			}
		}
		public override string DataSource {
			get {
				string url;
				return this.Properties.TryGetValue("RFCUrl", out url) ? url : "";
			}
		}
		public override string ServerVersion {
			get {
				return "";
			}
		}
		public override ConnectionState State {
			get {
				return this.state;
			}
		}
		public override void Open() {
			// The properties are read here so that a malformed connection string fails at Open.
			IDictionary<string, string> properties = this.Properties;
			this.state = ConnectionState.Open;
		}
		public override void Close() {
			this.state = ConnectionState.Closed;
		}
		public override void ChangeDatabase(string databaseName) {
			throw new NotSupportedException();
		}
		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) {
			throw new NotSupportedException();
		}
		protected override DbCommand CreateDbCommand() {
			return new SAPCommand("", this);
		}
	}
	public delegate void RowUpdatingEventHandler(object sender, RowUpdatingEventArgs e);
	public delegate void RowUpdatedEventHandler(object sender, RowUpdatedEventArgs e);
	///<summary>
	///The editor of the About property.
	///</summary>
	public class AboutSAPConnectionTypeEditor : UITypeEditor {
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
			return UITypeEditorEditStyle.Modal;
		}
		// Opens the web page the property's DefaultValue ends with, after its " - ".
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
			string about = (string)((DefaultValueAttribute)context.PropertyDescriptor.Attributes[typeof(DefaultValueAttribute)]).Value;
			string address = "http://" + about.Substring(about.LastIndexOf(" - ") + 3);
			try {
				using (Process.Start(new ProcessStartInfo(address) { UseShellExecute = true })) {
				}
			} catch (Win32Exception) when (Environment.OSVersion.Platform == PlatformID.Unix) {
				// Mono 6.8 on Linux looks xdg-open up for an address but does not start it.
				using (Process.Start(new ProcessStartInfo("xdg-open", address) { UseShellExecute = false })) {
				}
			}
			return value;
		}
	}
}
