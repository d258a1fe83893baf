using System;
using System.Data;
using System.Data.Common;

namespace App.Collections
{
	// The schema table of a reader: one row per result column.
	internal class SchemaTableView : DataTable
	{
		public const string ColumnName = "ColumnName";
		public const string DataType = "DataType";
		public const string E = "ColumnOrdinal";
		public const string m = "ColumnSize";
		public const string c = "NumericPrecision";
		public const string R = "NumericScale";
		public const string g = "ProviderType";
		public const string Q = "NonVersionedProviderType";
		public const string n = "IsLong";
		public const string J = "AllowDBNull";
		public const string y = "IsReadOnly";
		public const string D = "IsRowVersion";
		public const string W = "IsUnique";
		public const string v = "IsKey";
		public const string o = "IsAutoIncrement";
		public const string U = "BaseSchemaName";
		public const string i = "BaseCatalogName";
		public const string iu = "BaseTableName";
		public const string P = "BaseColumnName";

		public SchemaTableView() : base("SchemaTable")
		{
			this.Columns.Add(ColumnName, typeof(string));
			this.Columns.Add(E, typeof(int));
			this.Columns.Add(m, typeof(int));
			this.Columns.Add(c, typeof(int));
			this.Columns.Add(R, typeof(int));
			this.Columns.Add(DataType, typeof(Type));
			this.Columns.Add(g, typeof(Type));
			this.Columns.Add(Q, typeof(Type));
			this.Columns.Add(n, typeof(bool));
			this.Columns.Add(J, typeof(bool));
			this.Columns.Add(y, typeof(bool));
			this.Columns.Add(D, typeof(bool));
			this.Columns.Add(W, typeof(bool));
			this.Columns.Add(v, typeof(bool));
			this.Columns.Add(o, typeof(bool));
			this.Columns.Add(U, typeof(string));
			this.Columns.Add(i, typeof(string));
			this.Columns.Add(iu, typeof(string));
			this.Columns.Add(P, typeof(string));
		}

		// The row of a column.
		public DataRow GetRow(int ordinal)
		{
			if (ordinal < 0 || ordinal >= this.Rows.Count)
				throw new IndexOutOfRangeException();

			return this.Rows[ordinal];
		}

		// The position of a column by name, or -1; the case does not matter.
		public int GetOrdinal(string name)
		{
			for (int row = 0; row < this.Rows.Count; row++)
			{
				if (string.Equals((string)this.Rows[row][ColumnName], name, StringComparison.OrdinalIgnoreCase))
					return row;
			}

			return -1;
		}
	}

	// Column descriptors: items whose attributes are the columns of sys_tablecolumns.
	internal static class FieldTypeResolver
	{
		// The data types of the columns of sys_tablecolumns, in their order.
		public static readonly string[] aax = {
			"string", "string", "int", "int", "string", "string", "string", "string", "string", "string",
			"boolean", "int", "boolean", "boolean", "boolean", "string", "string", "boolean", "boolean", "boolean",
			"boolean", "string", "boolean", "boolean", "string", "boolean", "string", "int", "int", "int" };

		// A column of a result.
		public static ColumnDescriptor c(string table, string name, int ordinal, string dataType, bool isKey, bool isReadOnly)
		{
			ColumnDescriptor column = new ColumnDescriptor();
			column.SetAttribute("Id", table + "." + name);
			column.SetAttribute("ColumnName", name);
			column.SetAttribute("ColumnOrdinal", ordinal.ToString());
			column.SetAttribute("TableName", table);
			column.SetAttribute("DataType", dataType);
			column.SetAttribute("IsKey", isKey.ToString());
			column.SetAttribute("IsReadOnly", isReadOnly.ToString());

			return column;
		}

		// The .NET type of a data type name.
		public static Type TypeOf(string dataType)
		{
			switch (StringHelpers.pb(dataType).Trim().ToLowerInvariant())
			{
				case "int":
					return typeof(int);
				case "long":
					return typeof(long);
				case "boolean":
				case "bool":
					return typeof(bool);
				case "decimal":
					return typeof(decimal);
				case "double":
					return typeof(double);
				case "datetime":
					return typeof(DateTime);
				case "type":
					return typeof(Type);
				default:
					return typeof(string);
			}
		}

		// A value of a column as its data type; null stays null.
		public static object ToValue(string text, string dataType)
		{
			if (text == null)
				return null;

			Type type = TypeOf(dataType);

			if (type == typeof(string))
				return text;

			if (text.Trim().Length == 0)
				return null;

			if (type == typeof(Type))
				return Type.GetType(text.Trim());

			return Convert.ChangeType(text.Trim(), type, System.Globalization.CultureInfo.InvariantCulture);
		}

		public static Type Q(ColumnDescriptor column)
		{
			return TypeOf(column.cz("DataType"));
		}

		// The type of a column of a script schema.
		public static Type Resolve(DataRow column)
		{
			return column["DataType"] as Type ?? typeof(string);
		}

		public static object G(ColumnDescriptor column)
		{
			return column.cz("ColumnName");
		}

		public static object Z(ColumnDescriptor column)
		{
			return Number(column, "ColumnOrdinal");
		}

		public static object uw(ColumnDescriptor column)
		{
			return Number(column, "ColumnSize");
		}

		public static object I(ColumnDescriptor column)
		{
			return Number(column, "NumericPrecision");
		}

		public static object e(ColumnDescriptor column)
		{
			return Number(column, "NumericScale");
		}

		public static object uu(ColumnDescriptor column)
		{
			return Flag(column, "IsLong", false);
		}

		public static object uX(ColumnDescriptor column)
		{
			return Flag(column, "AllowDBNull", true);
		}

		public static object uF(ColumnDescriptor column)
		{
			return Flag(column, "IsReadOnly", false);
		}

		public static object um(ColumnDescriptor column)
		{
			return Flag(column, "IsRowVersion", false);
		}

		public static object uB(ColumnDescriptor column)
		{
			return Flag(column, "IsUnique", false);
		}

		public static object uL(ColumnDescriptor column)
		{
			return Flag(column, "IsKey", false);
		}

		public static object uP(ColumnDescriptor column)
		{
			return Flag(column, "IsAutoIncrement", false);
		}

		public static object s(ColumnDescriptor column)
		{
			return Text(column, "BaseSchemaName");
		}

		public static object uN(ColumnDescriptor column)
		{
			return Text(column, "BaseCatalogName");
		}

		public static object R(ColumnDescriptor column)
		{
			return Text(column, column.cz("BaseTableName") != null ? "BaseTableName" : "TableName");
		}

		public static object v(ColumnDescriptor column)
		{
			return Text(column, column.cz("BaseColumnName") != null ? "BaseColumnName" : "ColumnName");
		}

		private static object Text(ColumnDescriptor column, string name)
		{
			string value = column.cz(name);

			return value == null ? (object)DBNull.Value : value;
		}

		private static object Number(ColumnDescriptor column, string name)
		{
			int value;

			return int.TryParse(column.cz(name), out value) ? (object)value : DBNull.Value;
		}

		private static object Flag(ColumnDescriptor column, string name, bool defaultValue)
		{
			bool value;

			return bool.TryParse(column.cz(name), out value) ? value : defaultValue;
		}

		// The table name of a filter; empty when the filter is a pattern or empty.
		public static string L(string filter)
		{
			filter = StringHelpers.pb(filter).Trim();

			return filter.IndexOf('%') >= 0 ? "" : filter;
		}

		// One item per row of a table, its columns as attributes.
		public static ItemList<ColumnDescriptor> ue(DataTable table)
		{
			ItemList<ColumnDescriptor> rows = new ItemList<ColumnDescriptor>();

			foreach (DataRow row in table.Rows)
			{
				ColumnDescriptor item = new ColumnDescriptor();

				foreach (DataColumn column in table.Columns)
					item.SetAttribute(column.ColumnName, row.IsNull(column) ? null : Convert.ToString(row[column]));

				rows.Add(item);
			}

			return rows;
		}
	}

	internal static class MetadataNames
	{
		// Names are compared without regard to case.
		public static bool t(string name, string other)
		{
			return string.Equals(name, other, StringComparison.OrdinalIgnoreCase);
		}

		// The sys_* tables describe the provider itself.
		public static bool IsSystemTable(string name)
		{
			return name != null && name.StartsWith("sys_", StringComparison.OrdinalIgnoreCase);
		}
	}

	// How a table's columns are looked up.
	internal enum LookupMode
	{
		Default
	}

	// The connection properties that the provider reads.
	internal static class SystemTables
	{
		private static readonly string[][] Properties = {
			new string[] { "RFCUrl", "The URL of the SOAP RFC service of the SAP system.", "string", "", "", "Connection" },
			new string[] { "User", "The user of the SAP system.", "string", "", "", "Connection" },
			new string[] { "Password", "The password of the user.", "string", "", "", "Connection" },
			new string[] { "Client", "The SAP client.", "string", "", "", "Connection" },
			new string[] { "Host", "The host of the SAP application server.", "string", "", "", "Connection" },
			new string[] { "MessageServer", "The message server of the SAP system.", "string", "", "", "Connection" },
			new string[] { "SystemNumber", "The system number of the SAP application server.", "string", "", "", "Connection" },
			new string[] { "ConnectionType", "The way the provider connects to SAP.", "string", "Netweaver, Classic, Classic_Unicode, Soap, Jco", "", "Connection" },
			new string[] { "ReadTableFunction", "The function that reads tables, in place of RFC_READ_TABLE.", "string", "", "RFC_READ_TABLE", "Connection" },
			new string[] { "Timeout", "A timeout for the adapter. If the Timeout property is set to 0, operations do not time out, and they run until they complete successfully or encounter an error condition.", "int", "", "60", "Connection" },
			new string[] { "Charset", "The system code page used for Unicode to Multibyte translations. Use DEFAULT to use the machine default.", "string", "", "", "Connection" },
			new string[] { "EndianType", "The endian type for the SAP Server.", "string", "DEFAULT, Little, Big", "DEFAULT", "Connection" },
			new string[] { "GatewayHost", "The gateway host you wish to connect to.", "string", "", "", "Connection" },
			new string[] { "GatewayService", "The gateway service you wish to connect to.", "string", "", "", "Connection" },
			new string[] { "SSLCert", "The certificate to be accepted from the server when connecting using SSL. Use TRUSTED to only accept certificates that are already trusted by your machine.", "string", "", "", "SSL" },
			new string[] { "FirewallType", "The type of firewall to connect through.", "string", "NO FIREWALL, TUNNEL, SOCKS4, SOCKS5", "NO FIREWALL", "Firewall" },
			new string[] { "FirewallServer", "Specify a firewall name or IP address to authenticate requested connections, if necessary.", "string", "", "", "Firewall" },
			new string[] { "FirewallPort", "The TCP port for the firewall FirewallServer.", "int", "", "", "Firewall" },
			new string[] { "FirewallUser", "A username, if authenticating a connection to a firewall.", "string", "", "", "Firewall" },
			new string[] { "FirewallPassword", "A password, if authentication is required to connect through a firewall.", "string", "", "", "Firewall" },
			new string[] { "ProxyAutoDetect", "This indicates whether to use the default system proxy settings or not.", "bool", "true, false", "true", "Proxy" },
			new string[] { "ProxyServer", "If a proxy server is given, then the HTTP request is sent to the proxy instead of the server otherwise specified.", "string", "", "", "Proxy" },
			new string[] { "ProxyPort", "The TCP port for the proxy ProxyServer.", "int", "", "80", "Proxy" },
			new string[] { "ProxyUser", "A user name, if authentication is to be used for the proxy.", "string", "", "", "Proxy" },
			new string[] { "ProxyPassword", "A password, if authenticating with a proxy server.", "string", "", "", "Proxy" },
			new string[] { "ProxyAuthScheme", "The proxy server authorization scheme.", "string", "NONE, BASIC, DIGEST, NTLM, PROPRIETARY", "BASIC", "Proxy" },
			new string[] { "ProxySSLType", "The SSL type to use when connecting to the proxy server.", "string", "AUTO, ALWAYS, NEVER, TUNNEL", "AUTO", "Proxy" } };

		// The sys_connection_props table.
		public static DataTable Q()
		{
			DataTable table = new DataTable("sys_connection_props");

			foreach (string column in new string[] { "Name", "ShortDescription", "Type", "Values", "Default", "Category" })
				table.Columns.Add(column, typeof(string));

			foreach (string[] property in Properties)
				table.Rows.Add(property);

			return table;
		}
	}

	// An error of the provider with a status code, like 400 for a request it cannot run.
	internal class MetadataException : System.Data.Common.DbException
	{
		private int code;

		public MetadataException(string message, int code) : base(message)
		{
			this.code = code;
		}

		public override int ErrorCode
		{
			get { return this.code; }
		}

		public static MetadataException r(int code, string message)
		{
			return new MetadataException(message, code);
		}
	}

	// Message texts, translated like the operations' messages.
	internal static class MessageFormatter
	{
		public const string DataReader = "Invalid attempt to read from a closed data reader.";
		public const string DataReaderNoRows = "Invalid attempt to read when no data is present.";
		public const string DataReaderReadMustBeCalled = "Read must be called before a value can be read.";
		public const string ConvertNullToNotNullType = "A null value cannot be converted to a non-nullable type.";
		public const string SchemaTable = "The schema table could not be built: {0}";

		public static string j(string format, object[] args)
		{
			return Messages.Format(format, args);
		}

		public static string Format(string text)
		{
			return Messages.Format(text);
		}

		// An exception of a System.Data type, by name.
		public static Exception CreateException(string typeName, string format, object[] args)
		{
			string message = MessageFormatter.j(format, args);

			return typeName == "DataException" ? new DataException(message) : new Exception(message);
		}
	}

	internal static class ErrorFactory
	{
		// The error of a reader used in the wrong state, or of a null read as a value type.
		public static Exception Get(string format, params object[] args)
		{
			string message = MessageFormatter.j(format, args);

			if (format == MessageFormatter.ConvertNullToNotNullType)
				return new InvalidCastException(message);

			return new InvalidOperationException(message);
		}
	}
}
