// A relay on 127.0.0.1 in front of the SAP stand-in, for the tests of the connection settings: an HTTP proxy (which may
// ask for Basic credentials) or, given a certificate, an https front. One request a connection (each answer says so),
// on one thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace App.Tests
{
	/// <summary>
	/// Listens on a loopback port and serves one connection at a time on a background thread: it
	/// reads the request head and body, rebuilds the request for the target port with a path, Host
	/// and Connection: close, forwards it, and copies the answer back. The constructor starts
	/// listening and serving at once, and Port is read before the thread starts. Dispose stops the
	/// listener and closes the current client so a blocked accept or read fails and the thread can
	/// end. Requests and ProxyAuthorization are written on the relay thread for the tests to read.
	/// </summary>
	sealed class LoopbackRelay : IDisposable
	{
		/// <summary>
		/// Port 0 lets the system pick a free port, read back into Port after Start.
		/// </summary>
		readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		readonly Thread thread;
		readonly int target;
		readonly bool challenge;
		readonly X509Certificate2 certificate;
		/// <summary>
		/// Kept so Dispose can close the connection being served and wake the relay thread from a
		/// blocked read.
		/// </summary>
		TcpClient client;

		// The requests passed on to the stand-in, and the Proxy-Authorization header of the last one.
		public int Requests;
		public string ProxyAuthorization;

		public LoopbackRelay(int target, bool challenge = false, X509Certificate2 certificate = null)
		{
			this.target = target;
			this.challenge = challenge;
			this.certificate = certificate;
			this.listener.Start();
			this.Port = ((IPEndPoint)this.listener.LocalEndpoint).Port;
			this.thread = new Thread(this.Run) { IsBackground = true };
			this.thread.Start();
		}

		public int Port { get; private set; }

		void Run()
		{
			while (true)
			{
				try
				{
					this.client = this.listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					// Once Dispose stops the listener, AcceptTcpClient throws and this ends the
					// thread.
					return;
				}

				try
				{
					// A stalled peer fails after five seconds instead of holding the only thread.
					this.client.ReceiveTimeout = this.client.SendTimeout = 5000;
					this.Serve(this.client.GetStream());
				}
				catch (Exception)
				{
					// A refused handshake or a closed connection: the test sees it on its side.
				}
				finally
				{
					this.client.Close();
				}
			}
		}

		void Serve(Stream stream)
		{
			if (this.certificate != null)
			{
				SslStream ssl = new SslStream(stream);
				ssl.AuthenticateAsServer(this.certificate);
				stream = ssl;
			}

			string[] head = ReadHead(stream);
			string[] requestLine = head[0].Split(' ');
			string path = requestLine[1].StartsWith("/") ? requestLine[1] : new Uri(requestLine[1]).PathAndQuery;
			StringBuilder forward = new StringBuilder(requestLine[0] + " " + path + " HTTP/1.1\r\nHost: 127.0.0.1:" + this.target + "\r\nConnection: close\r\n");
			string authorization = null;
			int length = 0;

			for (int i = 1; i < head.Length; i++)
			{
				Match header = Regex.Match(head[i], @"^([^:]+):\s*(.*)$");
				string name = header.Groups[1].Value.ToLowerInvariant();

				if (name == "content-length")
					length = int.Parse(header.Groups[2].Value);
				else if (name == "proxy-authorization")
					authorization = header.Groups[2].Value;
				else if (name == "expect")
					Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");

				// These headers are dropped because the forwarded head sets its own Host and
				// Connection and the proxy headers stop here.
				if (!Regex.IsMatch(name, "^(host|connection|proxy-connection|proxy-authorization|expect|keep-alive)$"))
					forward.Append(head[i] + "\r\n");
			}

			// Length stays 0 without Content-Length, so no body is read.
			byte[] body = new byte[length];

			for (int read = 0, n; read < length; read += n)
				if ((n = stream.Read(body, read, length - read)) == 0)
					throw new EndOfStreamException();

			// An unauthorized request gets a 407 and is neither forwarded nor counted, so the
			// client must retry with credentials.
			if (this.challenge && authorization == null)
			{
				Write(stream, "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"x\"\r\nContent-Length: 0\r\nProxy-Connection: close\r\n\r\n");
				return;
			}

			this.ProxyAuthorization = authorization;
			Interlocked.Increment(ref this.Requests);

			using (TcpClient upstream = new TcpClient("127.0.0.1", this.target))
			{
				upstream.ReceiveTimeout = upstream.SendTimeout = 5000;
				NetworkStream standIn = upstream.GetStream();
				Write(standIn, forward + "\r\n");
				standIn.Write(body, 0, body.Length);
				// Through a proxy, Mono's HttpWebRequest keeps a connection unless Proxy-Connection says close.
				Write(stream, string.Join("\r\n", ReadHead(standIn)) + "\r\nProxy-Connection: close\r\n\r\n");
				standIn.CopyTo(stream);
			}
		}

		static string[] ReadHead(Stream stream)
		{
			List<byte> head = new List<byte>();

			// Ends when the last byte and the byte two before it are both newlines, the blank line
			// of "\r\n\r\n".
			while (head.Count < 4 || head[head.Count - 1] != '\n' || head[head.Count - 3] != '\n')
			{
				int b = stream.ReadByte();

				if (b < 0)
					throw new EndOfStreamException();

				head.Add((byte)b);
			}

			// TrimEnd drops the closing line breaks so the split leaves no empty last entry.
			return Encoding.ASCII.GetString(head.ToArray()).TrimEnd().Split(new[] { "\r\n" }, StringSplitOptions.None);
		}

		static void Write(Stream stream, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
			stream.Flush();
		}

		public void Dispose()
		{
			this.listener.Stop();
			TcpClient current = this.client;

			if (current != null)
				current.Close();

			// The wait is bounded to ten seconds.
			this.thread.Join(10000);
		}
	}
}
