// Stand-in for an SAP system (not SAP): serves SOAP RFC calls over HTTP on the loopback address.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace SapStandIn
{
	/// <summary>
	/// One call of a function module: the imports and tables as sent, and the exports to answer.
	/// The tables are answered as they stand after the call.
	/// </summary>
	public class RfcCall
	{
		public string Name;
		public Dictionary<string, string> Imports = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, string> Exports = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, List<Dictionary<string, string>>> Tables = new Dictionary<string, List<Dictionary<string, string>>>(StringComparer.OrdinalIgnoreCase);

		public string Import(string name)
		{
			string value;
			return this.Imports.TryGetValue(name, out value) ? value : "";
		}

		public List<Dictionary<string, string>> Table(string name)
		{
			List<Dictionary<string, string>> rows;
			if (!this.Tables.TryGetValue(name, out rows))
			{
				rows = new List<Dictionary<string, string>>();
				this.Tables[name] = rows;
			}
			return rows;
		}

		public static string Cell(Dictionary<string, string> row, string field)
		{
			string value;
			return row.TryGetValue(field, out value) ? value : "";
		}
	}

	/// <summary>
	/// An ABAP exception raised by a function module; it is answered as a SOAP fault.
	/// </summary>
	public class RfcException : Exception
	{
		public RfcException(string exceptionName) : base(exceptionName)
		{
		}
	}

	/// <summary>
	/// The HTTP server: accepts POSTs at /sap/bc/soap/rfc, reads the SOAP call, runs the function
	/// module and writes the SOAP response or fault. Basic authentication is accepted as sent.
	/// </summary>
	public class Server
	{
		public const string ServicePath = "/sap/bc/soap/rfc";
		const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
		const string RfcNamespace = "urn:sap-com:document:sap:rfc:functions";

		HttpListener listener;
		Thread thread;
		FunctionModules functions;

		public int Port { get; private set; }

		public string Url
		{
			get { return "http://127.0.0.1:" + this.Port + ServicePath; }
		}

		/// <summary>
		/// A loopback port that is free at the moment of the call.
		/// </summary>
		public static int FindFreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public void Start(int port)
		{
			this.functions = new FunctionModules(TableStore.DataDirectory());
			this.listener = new HttpListener();
			this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			this.listener.Start();
			this.Port = port;
			this.thread = new Thread(this.Listen);
			this.thread.IsBackground = true;
			this.thread.Start(this.listener);
		}

		public void Stop()
		{
			if (this.listener != null)
			{
				// Mono's Close alone leaves IsListening true, and Listen would go on failing in GetContext.
				this.listener.Stop();
				this.listener.Close();
				this.listener = null;
				this.thread.Join();
			}
		}

		void Listen(object state)
		{
			HttpListener running = (HttpListener)state;
			while (running.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = running.GetContext();
				}
				catch (Exception)
				{
					// closed by Stop()
					continue;
				}
				ThreadPool.QueueUserWorkItem(delegate { this.Handle(context); });
			}
		}

		void Handle(HttpListenerContext context)
		{
			try
			{
				if (context.Request.Url.AbsolutePath != ServicePath)
				{
					Reply(context, 404, "text/plain", "Not found: " + context.Request.Url.AbsolutePath);
					return;
				}
				if (context.Request.HttpMethod != "POST")
				{
					Reply(context, 405, "text/plain", "Only POST is served.");
					return;
				}
				XmlDocument request = new XmlDocument();
				// OPTIONS pieces keep their own spaces
				request.PreserveWhitespace = true;
				request.Load(context.Request.InputStream);
				RfcCall call;
				try
				{
					call = this.ReadCall(request);
					this.functions.Run(call);
				}
				catch (RfcException e)
				{
					Reply(context, 500, "text/xml; charset=utf-8", Fault("soap-env:Client", e.Message));
					return;
				}
				Reply(context, 200, "text/xml; charset=utf-8", this.WriteResponse(call));
			}
			catch (Exception e)
			{
				Reply(context, 500, "text/xml; charset=utf-8", Fault("soap-env:Server", e.Message));
			}
		}

		RfcCall ReadCall(XmlDocument request)
		{
			XmlElement body = null;
			foreach (XmlElement element in ChildElements(request.DocumentElement))
			{
				if (element.LocalName == "Body")
				{
					body = element;
				}
			}
			List<XmlElement> bodyChildren = body == null ? new List<XmlElement>() : ChildElements(body);
			if (bodyChildren.Count == 0)
			{
				throw new RfcException("FU_NOT_FOUND");
			}
			XmlElement function = bodyChildren[0];
			RfcCall call = new RfcCall();
			call.Name = function.LocalName;
			FunctionInterface definition = this.functions.Find(call.Name);
			if (definition == null)
			{
				throw new RfcException("FU_NOT_FOUND");
			}
			foreach (XmlElement parameter in ChildElements(function))
			{
				Parameter described = definition.Find(parameter.LocalName);
				if (described != null && described.ParamClass == "T")
				{
					List<Dictionary<string, string>> rows = call.Table(described.Name);
					foreach (XmlElement item in ChildElements(parameter))
					{
						Dictionary<string, string> row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						foreach (XmlElement cell in ChildElements(item))
						{
							row[cell.LocalName] = cell.InnerText;
						}
						rows.Add(row);
					}
				}
				else
				{
					call.Imports[parameter.LocalName] = parameter.InnerText;
				}
			}
			return call;
		}

		string WriteResponse(RfcCall call)
		{
			FunctionInterface definition = this.functions.Find(call.Name);
			StringBuilder xml = new StringBuilder();
			xml.Append("<soap-env:Envelope xmlns:soap-env=\"").Append(SoapNamespace).Append("\"><soap-env:Header/><soap-env:Body>");
			xml.Append("<rfc:").Append(call.Name).Append(".Response xmlns:rfc=\"").Append(RfcNamespace).Append("\">");
			foreach (Parameter parameter in definition.Parameters)
			{
				if (parameter.ParamClass == "E")
				{
					string value;
					call.Exports.TryGetValue(parameter.Name, out value);
					AppendElement(xml, parameter.Name, value);
				}
			}
			foreach (Parameter parameter in definition.Parameters)
			{
				if (parameter.ParamClass != "T")
				{
					continue;
				}
				List<Dictionary<string, string>> rows = call.Table(parameter.Name);
				if (rows.Count == 0)
				{
					xml.Append('<').Append(parameter.Name).Append("/>");
					continue;
				}
				xml.Append('<').Append(parameter.Name).Append('>');
				List<StructureField> fields = this.functions.Structure(parameter.TypeName);
				foreach (Dictionary<string, string> row in rows)
				{
					xml.Append("<item>");
					foreach (StructureField field in fields)
					{
						AppendElement(xml, field.Name, RfcCall.Cell(row, field.Name));
					}
					xml.Append("</item>");
				}
				xml.Append("</").Append(parameter.Name).Append('>');
			}
			xml.Append("</rfc:").Append(call.Name).Append(".Response></soap-env:Body></soap-env:Envelope>");
			return xml.ToString();
		}

		static string Fault(string code, string text)
		{
			StringBuilder xml = new StringBuilder();
			xml.Append("<soap-env:Envelope xmlns:soap-env=\"").Append(SoapNamespace).Append("\"><soap-env:Header/><soap-env:Body><soap-env:Fault>");
			AppendElement(xml, "faultcode", code);
			AppendElement(xml, "faultstring", text);
			xml.Append("</soap-env:Fault></soap-env:Body></soap-env:Envelope>");
			return xml.ToString();
		}

		static void AppendElement(StringBuilder xml, string name, string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				xml.Append('<').Append(name).Append("/>");
				return;
			}
			xml.Append('<').Append(name).Append('>');
			xml.Append(value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\r", "&#13;"));
			xml.Append("</").Append(name).Append('>');
		}

		static List<XmlElement> ChildElements(XmlNode node)
		{
			List<XmlElement> elements = new List<XmlElement>();
			foreach (XmlNode child in node.ChildNodes)
			{
				if (child is XmlElement)
				{
					elements.Add((XmlElement)child);
				}
			}
			return elements;
		}

		static void Reply(HttpListenerContext context, int status, string contentType, string body)
		{
			try
			{
				byte[] bytes = new UTF8Encoding(false).GetBytes(body);
				context.Response.StatusCode = status;
				context.Response.ContentType = contentType;
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
				// the client went away
			}
		}
	}
}
