/*
 * Builds and reads the column metadata that a data reader exposes. SchemaTableView is a DataTable
 * with a fixed set of typed columns and one row per result column, looked up by position or by
 * name. FieldTypeResolver turns column descriptors, whose attributes are all strings, into typed
 * schema values. In that mapping, a number that cannot be parsed becomes DBNull, a flag falls back
 * to a per-attribute default, and missing text becomes DBNull. TypeOf maps a data type name to a
 * .NET type, which ToValue uses to convert text, while ToItems goes the other way and turns table
 * rows into string attributes. The remaining classes supply name rules, the connection-properties
 * table, and the exceptions and messages the provider raises.
 */
using System;
using System.Data;
using System.Data.Common;

namespace App.Collections
{
	// The schema table of a reader: one row per result column.
	internal class SchemaTableView : DataTable
	{
		/// <summary>
		/// These constants serve both as the column names added in the constructor and as the keys
		/// used to index rows, so renaming one changes both.
		/// </summary>
		public const string ColumnName = "ColumnName";
		public const string DataType = "DataType";
		public const string ColumnOrdinal = "ColumnOrdinal";
		public const string ColumnSize = "ColumnSize";
		public const string NumericPrecision = "NumericPrecision";
		public const string NumericScale = "NumericScale";
		public const string ProviderType = "ProviderType";
		public const string NonVersionedProviderType = "NonVersionedProviderType";
		public const string IsLong = "IsLong";
		public const string AllowDBNull = "AllowDBNull";
		public const string IsReadOnly = "IsReadOnly";
		public const string IsRowVersion = "IsRowVersion";
		public const string IsUnique = "IsUnique";
		public const string IsKey = "IsKey";
		public const string IsAutoIncrement = "IsAutoIncrement";
		public const string BaseSchemaName = "BaseSchemaName";
		public const string BaseCatalogName = "BaseCatalogName";
		public const string BaseTableName = "BaseTableName";
		public const string BaseColumnName = "BaseColumnName";

		/// <summary>
		/// Columns are added in a different order from the constants (ColumnOrdinal comes before
		/// DataType), so any code that fills a row by position must follow this Add order.
		/// </summary>
		public SchemaTableView() : base("SchemaTable")
		{
			this.Columns.Add(ColumnName, typeof(string));
			this.Columns.Add(ColumnOrdinal, typeof(int));
			this.Columns.Add(ColumnSize, typeof(int));
			this.Columns.Add(NumericPrecision, typeof(int));
			this.Columns.Add(NumericScale, typeof(int));
			this.Columns.Add(DataType, typeof(Type));
			this.Columns.Add(ProviderType, typeof(Type));
			this.Columns.Add(NonVersionedProviderType, typeof(Type));
			this.Columns.Add(IsLong, typeof(bool));
			this.Columns.Add(AllowDBNull, typeof(bool));
			this.Columns.Add(IsReadOnly, typeof(bool));
			this.Columns.Add(IsRowVersion, typeof(bool));
			this.Columns.Add(IsUnique, typeof(bool));
			this.Columns.Add(IsKey, typeof(bool));
			this.Columns.Add(IsAutoIncrement, typeof(bool));
			this.Columns.Add(BaseSchemaName, typeof(string));
			this.Columns.Add(BaseCatalogName, typeof(string));
			this.Columns.Add(BaseTableName, typeof(string));
			this.Columns.Add(BaseColumnName, typeof(string));
		}

		// The row of a column.
		public DataRow GetRow(int ordinal)
		{
			// The explicit check rejects negative and too-large ordinals alike, so ordinal 3 on a
			// table of three rows throws IndexOutOfRangeException.
			if (ordinal < 0 || ordinal >= this.Rows.Count)
				throw new IndexOutOfRangeException();

			return this.Rows[ordinal];
		}

		// The position of a column by name, or -1; the case does not matter.
		public int GetOrdinal(string name)
		{
			// The scan is linear and returns the first match, so if two rows share a name
			// differing only in case, the lower row wins; for example, "ID" finds a row named
			// "id".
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
		public static readonly string[] ColumnTypes = {
			"string", "string", "int", "int", "string", "string", "string", "string", "string", "string",
			"boolean", "int", "boolean", "boolean", "boolean", "string", "string", "boolean", "boolean", "boolean",
			"boolean", "string", "boolean", "boolean", "string", "boolean", "string", "int", "int", "int" };

		// A column of a result.
		public static ColumnDescriptor CreateColumn(string table, string name, int ordinal, string dataType, bool isKey, bool isReadOnly)
		{
			// Every value is stored as a string, and Id joins table and name with a dot, so
			// ("orders", "id") gives "orders.id". The flags become "True" or "False", which
			// bool.TryParse in Flag reads back.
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
			// A null name becomes empty before trimming and lowering, so " Int " maps to int,
			// while empty or unknown names fall through to string. Both "boolean" and "bool" map
			// to bool.
			switch (StringHelpers.EmptyIfNull(dataType).Trim().ToLowerInvariant())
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
			// Null is returned before any other check, so even a string column yields null rather
			// than an empty string.
			if (text == null)
				return null;

			Type type = TypeOf(dataType);

			// String text is returned untrimmed, whitespace included, while every other type works
			// on the trimmed text.
			if (type == typeof(string))
				return text;

			// Blank text for a non-string type becomes null, so " " for an int column gives null
			// rather than a conversion error.
			if (text.Trim().Length == 0)
				return null;

			// Type names are resolved by Type.GetType, which returns null for a name it cannot
			// find instead of throwing.
			if (type == typeof(Type))
				return Type.GetType(text.Trim());

			// The invariant culture makes "1.5" read as 1.5 for decimal or double on any machine;
			// text that does not parse makes Convert.ChangeType throw.
			return Convert.ChangeType(text.Trim(), type, System.Globalization.CultureInfo.InvariantCulture);
		}

		public static Type GetDataType(ColumnDescriptor column)
		{
			// A missing or unknown DataType attribute resolves to string through TypeOf.
			return TypeOf(column.GetAttribute("DataType"));
		}

		// The type of a column of a script schema.
		public static Type Resolve(DataRow column)
		{
			// The DataType cell of a schema row holds a Type; DBNull or any non-Type value fails
			// the as cast and gives string.
			return column["DataType"] as Type ?? typeof(string);
		}

		public static object GetColumnName(ColumnDescriptor column)
		{
			// Unlike Text, this returns the raw attribute, so a missing name stays null instead of
			// becoming DBNull.
			return column.GetAttribute("ColumnName");
		}

		public static object GetColumnOrdinal(ColumnDescriptor column)
		{
			// The ordinal is parsed from its string form, so "2" gives the int 2, and a missing or
			// malformed value gives DBNull.
			return Number(column, "ColumnOrdinal");
		}

		public static object GetColumnSize(ColumnDescriptor column)
		{
			return Number(column, "ColumnSize");
		}

		public static object GetNumericPrecision(ColumnDescriptor column)
		{
			return Number(column, "NumericPrecision");
		}

		public static object GetNumericScale(ColumnDescriptor column)
		{
			return Number(column, "NumericScale");
		}

		public static object GetIsLong(ColumnDescriptor column)
		{
			return Flag(column, "IsLong", false);
		}

		public static object GetAllowDBNull(ColumnDescriptor column)
		{
			// AllowDBNull is the only flag here that defaults to true; the other flags default to
			// false when absent or unparsable.
			return Flag(column, "AllowDBNull", true);
		}

		public static object GetIsReadOnly(ColumnDescriptor column)
		{
			return Flag(column, "IsReadOnly", false);
		}

		public static object GetIsRowVersion(ColumnDescriptor column)
		{
			return Flag(column, "IsRowVersion", false);
		}

		public static object GetIsUnique(ColumnDescriptor column)
		{
			return Flag(column, "IsUnique", false);
		}

		public static object GetIsKey(ColumnDescriptor column)
		{
			return Flag(column, "IsKey", false);
		}

		public static object GetIsAutoIncrement(ColumnDescriptor column)
		{
			return Flag(column, "IsAutoIncrement", false);
		}

		public static object GetBaseSchemaName(ColumnDescriptor column)
		{
			return Text(column, "BaseSchemaName");
		}

		public static object GetBaseCatalogName(ColumnDescriptor column)
		{
			return Text(column, "BaseCatalogName");
		}

		public static object GetBaseTableName(ColumnDescriptor column)
		{
			// With no BaseTableName attribute, the TableName attribute is used instead, so a
			// descriptor from CreateColumn("orders", "id", ...) reports "orders" here.
			return Text(column, column.GetAttribute("BaseTableName") != null ? "BaseTableName" : "TableName");
		}

		public static object GetBaseColumnName(ColumnDescriptor column)
		{
			// The same fallback applies to columns: the example above reports "id" as its base
			// column name.
			return Text(column, column.GetAttribute("BaseColumnName") != null ? "BaseColumnName" : "ColumnName");
		}

		private static object Text(ColumnDescriptor column, string name)
		{
			string value = column.GetAttribute(name);

			// A missing attribute is reported as DBNull.Value, the value a schema table cell takes
			// for "no value".
			return value == null ? (object)DBNull.Value : value;
		}

		private static object Number(ColumnDescriptor column, string name)
		{
			int value;

			// For example, "12" gives 12, while an empty, null or non-numeric value gives DBNull.
			return int.TryParse(column.GetAttribute(name), out value) ? (object)value : DBNull.Value;
		}

		private static object Flag(ColumnDescriptor column, string name, bool defaultValue)
		{
			bool value;

			// bool.TryParse ignores case, so "true" and "False" both parse; anything else,
			// including null, gives the default.
			return bool.TryParse(column.GetAttribute(name), out value) ? value : defaultValue;
		}

		// The table name of a filter; empty when the filter is a pattern or empty.
		public static string GetFilterTableName(string filter)
		{
			// A percent sign marks a pattern, so "ord%" gives an empty string while " orders "
			// gives "orders"; null becomes empty.
			filter = StringHelpers.EmptyIfNull(filter).Trim();

			return filter.IndexOf('%') >= 0 ? "" : filter;
		}

		// One item per row of a table, its columns as attributes.
		public static ItemList<ColumnDescriptor> ToItems(DataTable table)
		{
			// Each column becomes an attribute named after it, and null cells become null
			// attributes, so Text, Number and Flag treat them as missing.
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
		public static bool IsSameName(string name, string other)
		{
			// The comparison is ordinal and ignores case, with no culture rules applied, and two
			// nulls compare as equal.
			return string.Equals(name, other, StringComparison.OrdinalIgnoreCase);
		}

		// The sys_* tables describe the provider itself.
		public static bool IsSystemTable(string name)
		{
			// A null name is not a system table, and the prefix ignores case, so "SYS_Tables"
			// counts as one.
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
		/// <summary>
		/// Each row holds six values in this order: Name, ShortDescription, Type, Values, Default
		/// and Category, matching the columns that GetConnectionPropsTable adds. Values lists the
		/// allowed choices separated by commas and is empty when any value is accepted.
		/// </summary>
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
		public static DataTable GetConnectionPropsTable()
		{
			DataTable table = new DataTable("sys_connection_props");

			// All six columns are strings, so type names and defaults such as "60" are stored as
			// text.
			foreach (string column in new string[] { "Name", "ShortDescription", "Type", "Values", "Default", "Category" })
				table.Columns.Add(column, typeof(string));

			// Each string array is passed as the object array of Rows.Add and fills cells by
			// position, so the column order above must match the order of the entries in each row.
			foreach (string[] property in Properties)
				table.Rows.Add(property);

			return table;
		}
	}

	// An error of the provider with a status code, like 400 for a request it cannot run.
	internal class MetadataException : System.Data.Common.DbException
	{
		/// <summary>
		/// The code is fixed at construction and returned by ErrorCode in place of the base value.
		/// </summary>
		private int code;

		public MetadataException(string message, int code) : base(message)
		{
			this.code = code;
		}

		public override int ErrorCode
		{
			get { return this.code; }
		}

		/// <summary>
		/// The arguments are the reverse of the constructor's, with the code first and the message
		/// second.
		/// </summary>
		public static MetadataException Create(int code, string message)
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
		/// <summary>
		/// The {0} placeholder is filled from the args passed to Format.
		/// </summary>
		public const string SchemaTable = "The schema table could not be built: {0}";

		public static string Format(string format, object[] args)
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
			string message = MessageFormatter.Format(format, args);

			// Only the exact name "DataException" yields a DataException; any other name,
			// including one differing only in case, gives a plain Exception.
			return typeName == "DataException" ? new DataException(message) : new Exception(message);
		}
	}

	internal static class ErrorFactory
	{
		// The error of a reader used in the wrong state, or of a null read as a value type.
		public static Exception Get(string format, params object[] args)
		{
			string message = MessageFormatter.Format(format, args);

			// The raw format is compared with the constant, not the formatted message, so only
			// that exact text maps to InvalidCastException and every other message maps to
			// InvalidOperationException.
			if (format == MessageFormatter.ConvertNullToNotNullType)
				return new InvalidCastException(message);

			return new InvalidOperationException(message);
		}
	}
}
