using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using MelmeTro;

namespace App.Collections
{
	// One function module call to SAP over its SOAP interface, or through SAP's NetWeaver RFC library.
	internal class SapConnection
	{
		private const string ConnectionTypes = "|netweaver|classic|classic_unicode|soap|jco|";

		// The library's return codes that the NetWeaver transport tells apart, and its parameter directions.
		private const int AbapException = 5;
		private const int BufferTooSmall = 23;
		private const int DirectionExport = 2;
		private const int DirectionTables = 7;

		// The connection properties that the NetWeaver transport passes to the library, and their RFC names.
		private static readonly string[][] RfcParameters = {
			new string[] { "Host", "ASHOST" }, new string[] { "SystemNumber", "SYSNR" }, new string[] { "MessageServer", "MSHOST" },
			new string[] { "GatewayHost", "GWHOST" }, new string[] { "GatewayService", "GWSERV" }, new string[] { "Client", "CLIENT" },
			new string[] { "User", "USER" }, new string[] { "Password", "PASSWD" } };

		private IOperationContext input;
		private string function = "";
		private bool open = false;
		private List<TableParameter> tables = new List<TableParameter>();
		private KeyValueMap<string, string> imports = new KeyValueMap<string, string>();
		private List<string> importNames = new List<string>();
		private List<string> exportNames = new List<string>();
		private List<string> exportValues = new List<string>();
		private int table = 0;
		private int row = 0;

		// The NetWeaver transport: the library's connection (null for the Soap transport) and the function's description.
		private NativeConnection native = null;
		private IntPtr functionDescription = IntPtr.Zero;

		// The coded error of the last failure: whether it applies, its code and its message.
		public bool CodedError = false;
		public int ErrorCode = 0;
		public string ErrorMessage = "";

		public SapConnection(IOperationContext input)
		{
			this.input = input;
		}

		// Name the function module.
		public void SetFunction(string name)
		{
			this.function = name;
		}

		// Load the interface of the function module.
		public void LoadInterface()
		{
			this.tables.Clear();
			this.imports.Clear();
			this.importNames.Clear();
			this.exportNames.Clear();
			this.exportValues.Clear();

			if (!this.open)
				this.Open();

			if (this.native != null)
			{
				this.LoadDescription();
				return;
			}

			TableParameter parameters = NewTable("PARAMS", "PARAMCLASS", "PARAMETER", "TABNAME", "EXID", "INTLENGTH");
			KeyValueMap<string, string> request = new KeyValueMap<string, string>();
			request.Set("FUNCNAME", this.function);
			this.Call("RFC_GET_FUNCTION_INTERFACE", request, new List<TableParameter> { parameters });

			foreach (KeyValueMap<string, string> parameter in Rows(parameters))
			{
				string name = parameter.Get("PARAMETER").Trim();
				string kind = parameter.Get("PARAMCLASS").Trim();

				if (kind.Equals("T"))
					this.tables.Add(this.LoadStructure(name, parameter.Get("TABNAME").Trim()));
				else if (kind.Equals("E"))
					this.exportNames.Add(name);
			}
		}

		// Tables.
		public int GetTableCount()
		{
			return this.tables.Count;
		}

		// Select a table.
		public void SelectTable(int nIndex)
		{
			this.table = nIndex;
		}

		// Name of the selected table.
		public string GetTableName()
		{
			return this.tables[this.table].GetTableName();
		}

		// Set the row count of the selected table.
		public void SetRowCount(int nRowCount)
		{
			this.tables[this.table].EnsureRowCount(nRowCount);
		}

		// Row count of the selected table.
		public int GetRowCount()
		{
			return this.tables[this.table].GetRowCount();
		}

		// Select a row of the selected table.
		public void SelectRow(int nRow)
		{
			this.row = nRow;
		}

		// Column count of the selected table.
		public int GetColumnCount()
		{
			return this.tables[this.table].GetColumnCount();
		}

		public string GetColumnName(int nColumn)
		{
			return this.tables[this.table].GetColumnName(nColumn);
		}

		// Column length.
		public int GetColumnLength(int nColumn)
		{
			return this.tables[this.table].GetColumnLength(nColumn);
		}

		// Write a cell of the selected row; a value longer than its column is refused.
		public void SetCellValue(int nColumn, string value)
		{
			if (value.Length > this.GetColumnLength(nColumn))
				throw new WELRERIO.Common.EngineException("The value \"" + value + "\" is longer than the " + this.GetColumnLength(nColumn) + " characters of " + this.GetTableName() + "-" + this.GetColumnName(nColumn) + ".");

			this.Cell(nColumn).SetText(value, 0, value.Length);
		}

		// Read a cell of the selected row.
		public string GetCellValue(int nColumn)
		{
			return this.Cell(nColumn).GetText();
		}

		// Set an import.
		public void SetImport(string name, string value)
		{
			if (!this.imports.ContainsKey(name))
				this.importNames.Add(name);

			this.imports.Set(name, value);
		}

		// Run the call.
		public void Execute()
		{
			if (!this.open)
				this.Open();

			if (this.native != null)
			{
				this.Invoke();
				return;
			}

			KeyValueMap<string, string> request = new KeyValueMap<string, string>();

			foreach (string name in this.importNames)
				request.Set(name, this.imports.Get(name));

			XmlReaderCursor response = this.Call(this.function, request, this.tables);

			this.exportValues.Clear();

			foreach (string name in this.exportNames)
			{
				string path = "/Envelope/Body/[1]/" + name;
				string value = "";

				if (response.HasPath(path))
				{
					response.Select(path);
					value = response.GetText();
				}

				this.exportValues.Add(value);
			}
		}

		// Exports.
		public int GetExportCount()
		{
			return this.exportNames.Count;
		}

		public string GetExportName(int nIndex)
		{
			return this.exportNames[nIndex];
		}

		public string GetExportValue(int nIndex)
		{
			return nIndex < this.exportValues.Count ? this.exportValues[nIndex] : "";
		}

		// Whether the connection is open.
		public bool IsOpen()
		{
			return this.open;
		}

		// Open the connection.
		public void Open()
		{
			string type = this.input.GetInput("ConnectionType");

			if (!StringHelpers.IsNullOrEmpty(type) && ConnectionTypes.IndexOf("|" + type.ToLower() + "|") < 0)
				throw Messages.CreateError("Connection", "The connection type {0} is invalid. Valid values are Netweaver, Classic, Classic_Unicode, Soap, or Jco", new object[] { type });

			if (StringHelpers.IsNullOrEmpty(this.input.GetInput("RFCUrl")) && StringHelpers.IsNullOrEmpty(this.input.GetInput("Host")) && StringHelpers.IsNullOrEmpty(this.input.GetInput("MessageServer")))
				throw Messages.CreateError("Connection", "The Host, MessageServer, or RFCURL must be specified.", new object[0]);

			// NetWeaver when the type says so, or when no type and no RFCUrl are given.
			if (StringHelpers.IsNullOrEmpty(type) ? StringHelpers.IsNullOrEmpty(this.input.GetInput("RFCUrl")) : type.Equals("Netweaver", StringComparison.OrdinalIgnoreCase))
			{
				KeyValueMap<string, string> parameters = new KeyValueMap<string, string>();

				foreach (string[] parameter in RfcParameters)
				{
					if (!StringHelpers.IsNullOrEmpty(this.input.GetInput(parameter[0])))
						parameters.Set(parameter[1], this.input.GetInput(parameter[0]));
				}

				NativeConnection connection = new NativeConnection();
				connection.Open(parameters);
				this.native = connection;
				this.open = true;
				return;
			}

			this.open = true;

			try
			{
				this.Call("RFC_PING", new KeyValueMap<string, string>(), new List<TableParameter>());
			}
			catch
			{
				this.open = false;
				throw;
			}
		}

		// Release the connection.
		public void Close()
		{
			this.open = false;

			if (this.native != null)
				this.native.Close();

			this.native = null;
		}

		// The rows of a table of the call, by column name.
		public List<KeyValueMap<string, string>> ReadTable(string name)
		{
			foreach (TableParameter tableParameter in this.tables)
			{
				if (tableParameter.GetTableName().Equals(name))
					return Rows(tableParameter);
			}

			return new List<KeyValueMap<string, string>>();
		}

		// The NetWeaver transport's LoadInterface(): the function's tables, their columns in characters, and its exports.
		private void LoadDescription()
		{
			ErrorStructs.ErrorDetail tError = new ErrorStructs.ErrorDetail();
			this.functionDescription = this.native.FunctionDescription(this.function, ref tError);

			if (this.functionDescription == IntPtr.Zero)
				throw NativeError(this.function, tError);

			foreach (NativeConnection.ParameterDescription parameter in this.native.Parameters(this.functionDescription))
			{
				if (parameter.Direction == DirectionTables)
					this.tables.Add(this.native.Describe(parameter.Name, parameter.TypeDescHandle, false));
				else if (parameter.Direction == DirectionExport)
					this.exportNames.Add(parameter.Name);
			}
		}

		// The NetWeaver transport's Execute(): the imports and tables set, the call run, the exports and tables read.
		private void Invoke()
		{
			ErrorStructs.ErrorDetail tError = new ErrorStructs.ErrorDetail();
			IntPtr function = this.native.CreateFunction(this.functionDescription, ref tError);

			if (function == IntPtr.Zero)
				throw NativeError(this.function, tError);

			try
			{
				foreach (string name in this.importNames)
				{
					char[] value = this.imports.Get(name).ToCharArray();

					if (this.native.SetChars(this.function, name, function, name, value, (uint)value.Length, ref tError) != 0)
						throw NativeError(this.function, tError);
				}

				foreach (TableParameter tableParameter in this.tables)
					tableParameter.BindTableParameter(this.function, tableParameter.GetTableName(), this.native, function, false, null, true);

				if (this.native.Invoke(function, ref tError) != 0)
					throw NativeError(this.function, tError);

				this.exportValues.Clear();

				foreach (string name in this.exportNames)
					this.exportValues.Add(this.ReadString(function, name));

				foreach (TableParameter tableParameter in this.tables)
					tableParameter.BindTableRows(this.function, tableParameter.GetTableName(), this.native, function, false, true);
			}
			finally
			{
				this.native.DestroyFunction(function);
			}
		}

		// The text of an elementary parameter of the function.
		private string ReadString(IntPtr function, string name)
		{
			ErrorStructs.ErrorDetail tError = new ErrorStructs.ErrorDetail();
			string buffer = new string('\0', 256);
			uint length = 0;
			CallContext.ReturnStatus status = this.native.GetString(this.function, name, function, name, buffer, (uint)buffer.Length, ref length, ref tError);

			if ((int)status == BufferTooSmall)
			{
				buffer = new string('\0', (int)length + 1);
				status = this.native.GetString(this.function, name, function, name, buffer, (uint)buffer.Length, ref length, ref tError);
			}

			if (status != 0)
				throw NativeError(this.function, tError);

			return buffer.Substring(0, (int)length);
		}

		// A failure of the library: an ABAP exception as the Soap transport reports it, else the library's error text.
		private static Exception NativeError(string name, ErrorStructs.ErrorDetail tError)
		{
			if (tError.Code == AbapException)
				return AbapError(name, tError.Key);

			return new OperationException(name, tError.Message);
		}

		// An exception raised by the function module, as both transports report it.
		private static Exception AbapError(string name, string exception)
		{
			return new WELRERIO.Common.EngineException(Messages.Format("Error returned from SAP when retrieving data from {0}. {1} = {2}", new object[] { name, "EXCEPTION", exception }));
		}

		private TableColumn Cell(int nColumn)
		{
			return (TableColumn)this.tables[this.table].GetRow(this.row).GetCells().GetItem(nColumn);
		}

		// A table parameter whose columns come from SAP's structure definition.
		private TableParameter LoadStructure(string name, string structure)
		{
			TableParameter fields = NewTable("FIELDS", "FIELDNAME", "OFFSET", "INTLENGTH", "EXID");
			KeyValueMap<string, string> request = new KeyValueMap<string, string>();
			request.Set("TABNAME", structure);
			this.Call("RFC_GET_STRUCTURE_DEFINITION", request, new List<TableParameter> { fields });

			TableParameter tableParameter = new TableParameter();
			tableParameter.SetTableName(name);
			tableParameter.SetTypeName(structure);

			foreach (KeyValueMap<string, string> field in Rows(fields))
			{
				char type = StringHelpers.IsNullOrEmpty(field.Get("EXID").Trim()) ? 'C' : field.Get("EXID").Trim()[0];
				tableParameter.AddColumn(field.Get("FIELDNAME").Trim(), int.Parse(field.Get("OFFSET").Trim()), int.Parse(field.Get("INTLENGTH").Trim()), type);
			}

			return tableParameter;
		}

		private static TableParameter NewTable(string name, params string[] columns)
		{
			TableParameter tableParameter = new TableParameter();
			tableParameter.SetTableName(name);

			for (int i = 0; i < columns.Length; i++)
				tableParameter.AddColumn(columns[i], i * 255, 255, 'C');

			return tableParameter;
		}

		private static List<KeyValueMap<string, string>> Rows(TableParameter tableParameter)
		{
			List<KeyValueMap<string, string>> rows = new List<KeyValueMap<string, string>>();

			for (int r = 0; r < tableParameter.GetRowCount(); r++)
			{
				KeyValueMap<string, string> values = new KeyValueMap<string, string>(StringComparer.OrdinalIgnoreCase);

				for (int c = 0; c < tableParameter.GetColumnCount(); c++)
					values.Set(tableParameter.GetColumnName(c), ((TableColumn)tableParameter.GetRow(r).GetCells().GetItem(c)).GetText());

				rows.Add(values);
			}

			return rows;
		}

		// Posts one call and reads the tables of its answer.
		private XmlReaderCursor Call(string name, KeyValueMap<string, string> request, List<TableParameter> tableParameters)
		{
			if (!this.open)
				this.Open();

			TextBuilder body = new TextBuilder();
			body.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap-env:Envelope xmlns:soap-env=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap-env:Body>");
			body.Append("<rfc:" + name + " xmlns:rfc=\"urn:sap-com:document:sap:rfc:functions\">");

			foreach (KeyValuePair<string, string> import in request)
				body.Append("<" + import.Key + ">" + SecurityElement.Escape(import.Value) + "</" + import.Key + ">");

			foreach (TableParameter tableParameter in tableParameters)
				tableParameter.WriteXml(body, null);

			body.Append("</rfc:" + name + "></soap-env:Body></soap-env:Envelope>");

			XmlReaderCursor response = new XmlReaderCursor(this.Post(name, body.GetText()));

			foreach (TableParameter tableParameter in tableParameters)
				tableParameter.ReadSoapDocument(response);

			return response;
		}

		private string Post(string name, string body)
		{
			string url = this.input.GetInput("RFCUrl");
			string client = this.input.GetInput("Client");

			if (!StringHelpers.IsNullOrEmpty(client))
				url += (url.IndexOf('?') < 0 ? "?" : "&") + "sap-client=" + Uri.EscapeDataString(client);

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "POST";
			request.ContentType = "text/xml; charset=utf-8";
			request.Headers.Add("SOAPAction", "urn:sap-com:document:sap:rfc:functions");

			int timeout;

			if (int.TryParse(this.input.GetInput("Timeout"), out timeout))
				request.Timeout = timeout == 0 ? System.Threading.Timeout.Infinite : timeout * 1000;

			if (!StringHelpers.IsNullOrEmpty(this.input.GetInput("User")))
				request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(this.input.GetInput("User") + ":" + this.input.GetInput("Password"))));

			this.SetProxy(request);

			if (request.RequestUri.Scheme == Uri.UriSchemeHttps)
			{
				System.Net.Security.RemoteCertificateValidationCallback check = CertificateCheck(this.input.GetInput("SSLCert"));

				if (check != null)
					request.ServerCertificateValidationCallback = check;
			}

			byte[] content = Encoding.UTF8.GetBytes(body);

			try
			{
				using (Stream stream = request.GetRequestStream())
					stream.Write(content, 0, content.Length);

				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
					return ReadText(response);
			}
			catch (WebException e)
			{
				HttpWebResponse response = e.Response as HttpWebResponse;

				if (response == null)
					throw new OperationException(name, e.Message);

				using (response)
				{
					string text = ReadText(response);
					XmlReaderCursor fault = null;

					try
					{
						fault = new XmlReaderCursor(text);
					}
					catch (System.Xml.XmlException)
					{
					}

					// An exception raised by the function module.
					if (fault != null && fault.HasPath("/Envelope/Body/Fault/faultstring"))
					{
						fault.Select("/Envelope/Body/Fault/faultstring");
						throw AbapError(name, fault.GetText());
					}

					// An HTTP failure is kept as its status code and text.
					this.CodedError = true;
					this.ErrorCode = (int)response.StatusCode;
					this.ErrorMessage = response.StatusDescription;

					throw Messages.CreateError(name, "ERROR: {0}. Message: {1}", new object[] { this.ErrorCode, this.ErrorMessage });
				}
			}
		}

		// The request's proxy: ProxyServer, else a TUNNEL firewall, else the system's proxy or none (ProxyAutoDetect).
		private void SetProxy(HttpWebRequest request)
		{
			string server = this.input.GetInput("ProxyServer");
			string firewall = this.input.GetInput("FirewallServer");

			if (!StringHelpers.IsNullOrEmpty(server))
			{
				WebProxy proxy = new WebProxy(server, PortOf(this.input.GetInput("ProxyPort")));

				if (!StringHelpers.IsNullOrEmpty(this.input.GetInput("ProxyUser")) && !"NONE".Equals(this.input.GetInput("ProxyAuthScheme"), StringComparison.OrdinalIgnoreCase))
					proxy.Credentials = new NetworkCredential(this.input.GetInput("ProxyUser"), this.input.GetInput("ProxyPassword"));

				request.Proxy = proxy;
			}
			else if ("TUNNEL".Equals(this.input.GetInput("FirewallType"), StringComparison.OrdinalIgnoreCase) && !StringHelpers.IsNullOrEmpty(firewall))
			{
				WebProxy proxy = new WebProxy(firewall, PortOf(this.input.GetInput("FirewallPort")));

				if (!StringHelpers.IsNullOrEmpty(this.input.GetInput("FirewallUser")))
					proxy.Credentials = new NetworkCredential(this.input.GetInput("FirewallUser"), this.input.GetInput("FirewallPassword"));

				request.Proxy = proxy;
			}
			else
				request.Proxy = StringHelpers.ParseBool(this.input.GetInput("ProxyAutoDetect"), true) ? WebRequest.GetSystemWebProxy() : null;
		}

		// A port setting; 80 when not given.
		private static int PortOf(string text)
		{
			int port;

			return int.TryParse(text, out port) ? port : 80;
		}

		// The check of the server's certificate that SSLCert asks for: none (the machine's validation) when empty or TRUSTED;
		// any certificate with *; else the machine's trusted ones and the one SSLCert gives: its PEM or base64 text, a file
		// holding it, or its thumbprint (hex, spaces ignored).
		private static System.Net.Security.RemoteCertificateValidationCallback CertificateCheck(string sslCert)
		{
			string text = StringHelpers.EmptyIfNull(sslCert).Trim();

			if (text.Length == 0 || text.Equals("TRUSTED", StringComparison.OrdinalIgnoreCase))
				return null;

			if (text == "*")
				return delegate { return true; };

			byte[] file = null;

			if (text.IndexOf("-----BEGIN", StringComparison.Ordinal) < 0 && File.Exists(text))
			{
				file = File.ReadAllBytes(text);
				text = Encoding.ASCII.GetString(file);
			}

			// PEM: the base64 text between the BEGIN and END lines (which a connection string may hold on one line).
			int begin = text.IndexOf("-----BEGIN", StringComparison.Ordinal);

			if (begin >= 0)
			{
				begin = text.IndexOf("-----", begin + 10, StringComparison.Ordinal);
				int end = begin < 0 ? -1 : text.IndexOf("-----END", begin + 5, StringComparison.Ordinal);
				text = end < 0 ? "" : text.Substring(begin + 5, end - begin - 5);
			}

			string compact = string.Concat(text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
			bool thumbprint = compact.Length > 0;
			byte[] data = file;

			foreach (char c in compact)
				thumbprint &= Uri.IsHexDigit(c);

			if (!thumbprint)
			{
				try
				{
					data = Convert.FromBase64String(compact);
				}
				catch (FormatException)
				{
				}
			}

			return delegate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
			{
				if (errors == System.Net.Security.SslPolicyErrors.None)
					return true;

				if (certificate == null)
					return false;

				if (thumbprint)
					return compact.Equals(certificate.GetCertHashString(), StringComparison.OrdinalIgnoreCase);

				return data != null && Convert.ToBase64String(data) == Convert.ToBase64String(certificate.GetRawCertData());
			};
		}

		private static string ReadText(HttpWebResponse response)
		{
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
				return reader.ReadToEnd();
		}
	}
}
