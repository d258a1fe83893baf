using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using App.Collections;
using MelmeTro;
using Xunit;

namespace App.Tests
{
	// The proxy, firewall and SSL settings of the Soap transport, through a loopback relay in front of the SAP stand-in.
	[Collection("StandIn")]
	public class ConnectionSettingsTests
	{
		/// <summary>
		/// The value the relay must record as Proxy-Authorization when a test passes puser and
		/// ppass as the proxy or firewall user and password.
		/// </summary>
		const string Credentials = "Basic cHVzZXI6cHBhc3M="; // puser:ppass

		readonly StandInFixture sap;
		readonly int port;

		public ConnectionSettingsTests(StandInFixture sap)
		{
			this.sap = sap;
			this.port = new Uri(sap.Url).Port;
		}

		// The stand-in as a host that WebProxy does not bypass (it bypasses loopback names) and that never leaves the machine.
		string UnboundUrl
		{
			get { return this.sap.Url.Replace("127.0.0.1", "0.0.0.0"); }
		}

		static void TestConnection(string url, params string[] settings)
		{
			// Settings come as name/value pairs and replace these defaults by key. A repeated name
			// keeps its last value, and an odd-length list throws on its last name.
			Dictionary<string, string> properties = new Dictionary<string, string> { { "RFCUrl", url }, { "User", "TESTER" }, { "Password", "secret" }, { "Timeout", "5" } };
			for (int i = 0; i < settings.Length; i += 2)
				properties[settings[i]] = settings[i + 1];
			// The null second argument passes no operation inputs, so the call only checks the
			// connection. A test passes when no exception escapes.
			new TestConnectionOperation().TestConnection(new OperationContext(properties, null));
		}

		[Fact]
		public void ProxyServerCarriesTheCallWithItsCredentialsUnlessTheSchemeIsNone()
		{
			using (LoopbackRelay proxy = new LoopbackRelay(this.port, true))
			{
				TestConnection(this.UnboundUrl, "ProxyServer", "127.0.0.1", "ProxyPort", proxy.Port.ToString(), "ProxyUser", "puser", "ProxyPassword", "ppass");
				// Exactly one counted request shows the call went through the relay and not
				// straight to the host.
				Assert.Equal(1, proxy.Requests);
				Assert.Equal(Credentials, proxy.ProxyAuthorization);

				// With ProxyAuthScheme NONE, the same user and password no longer get the call
				// through. The 407 comes back in the operation's coded error format.
				OperationException error = Assert.Throws<OperationException>(() => TestConnection(this.UnboundUrl, "ProxyServer", "127.0.0.1", "ProxyPort", proxy.Port.ToString(), "ProxyUser", "puser", "ProxyPassword", "ppass", "ProxyAuthScheme", "NONE"));
				Assert.Equal("ERROR: 407. Message: Proxy Authentication Required", error.Message);
			}
		}

		[Fact]
		public void TunnelFirewallCarriesTheCallWithItsCredentials()
		{
			using (LoopbackRelay firewall = new LoopbackRelay(this.port, true))
			{
				// FirewallType TUNNEL routes the call through FirewallServer and FirewallPort. The
				// firewall credentials arrive in the same header that ProxyUser and ProxyPassword
				// fill.
				TestConnection(this.UnboundUrl, "FirewallType", "TUNNEL", "FirewallServer", "127.0.0.1", "FirewallPort", firewall.Port.ToString(), "FirewallUser", "puser", "FirewallPassword", "ppass");
				Assert.Equal(1, firewall.Requests);
				Assert.Equal(Credentials, firewall.ProxyAuthorization);
			}
		}

		[Fact]
		public void ProxyAutoDetectTakesTheSystemProxyAndFalseGoesDirect()
		{
			// Saved so that finally can restore the process environment. A null saved value
			// removes the variable again.
			string saved = Environment.GetEnvironmentVariable("http_proxy");
			using (LoopbackRelay system = new LoopbackRelay(this.port))
			{
				try
				{
					Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + system.Port + "/");
					// No proxy property is given, so the relay count shows that the http_proxy
					// variable was taken by default.
					TestConnection(this.UnboundUrl);
					Assert.Equal(1, system.Requests);

					// Direct to 0.0.0.0 fails here, or reaches the stand-in where the system routes it to loopback.
					Record.Exception(() => TestConnection(this.UnboundUrl, "ProxyAutoDetect", "false"));
					// The count stays 1 whatever the direct attempt did, which shows that
					// ProxyAutoDetect false skipped the system proxy.
					Assert.Equal(1, system.Requests);
				}
				finally
				{
					Environment.SetEnvironmentVariable("http_proxy", saved);
				}
			}
		}

		[Fact]
		public void SslCertAcceptsTheServersCertificateOnlyWhenTrustedOrGiven()
		{
			// A unique temporary directory keeps the generated key and certificates apart from
			// other runs; finally removes it.
			string directory = Path.Combine(Path.GetTempPath(), "sslcert-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(directory);
			try
			{
				Openssl(directory, "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 2 -subj /CN=127.0.0.1");
				// The PFX bundles the key and certificate under password x, which the next line
				// uses to load them.
				Openssl(directory, "pkcs12 -export -in cert.pem -inkey key.pem -out cert.pfx -passout pass:x -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
				using (X509Certificate2 certificate = new X509Certificate2(Path.Combine(directory, "cert.pfx"), "x"))
				using (LoopbackRelay https = new LoopbackRelay(this.port, false, certificate))
				{
					string url = "https://127.0.0.1:" + https.Port + new Uri(this.sap.Url).AbsolutePath;
					string file = Path.Combine(directory, "cert.pem");
					// Lowercase hex pairs each followed by a space, for example AB12CD becomes "ab
					// 12 cd " with a trailing space. This checks that SSLCert accepts the spaced
					// form.
					string thumbprint = Regex.Replace(certificate.Thumbprint, "..", "$0 ").ToLowerInvariant();

					// Refusals first: a TLS session that was accepted once could be resumed without a new check.
					Assert.Throws<OperationException>(() => TestConnection(url, "SSLCert", "TRUSTED"));
					// Forty hex digits, the length of a thumbprint, that differ from this
					// certificate's.
					Assert.Throws<OperationException>(() => TestConnection(url, "SSLCert", new string('0', 40)));
					// No request was counted, so both refusals happened before any call got
					// through the relay.
					Assert.Equal(0, https.Requests);

					// SSLCert is accepted as a wildcard, as the PEM text, as a path to the PEM
					// file and as the spaced thumbprint. Each form must complete one request, four
					// in total.
					TestConnection(url, "SSLCert", "*");
					TestConnection(url, "SSLCert", File.ReadAllText(file));
					TestConnection(url, "SSLCert", file);
					TestConnection(url, "SSLCert", thumbprint);
					Assert.Equal(4, https.Requests);
				}
			}
			finally
			{
				// The recursive delete removes the key, PEM and PFX files even after a failed
				// assertion.
				Directory.Delete(directory, true);
			}
		}

		static void Openssl(string directory, string arguments)
		{
			// openssl is started by name, so it must be on the PATH.
			ProcessStartInfo start = new ProcessStartInfo("openssl", arguments) { WorkingDirectory = directory, UseShellExecute = false, RedirectStandardError = true };
			using (Process process = Process.Start(start))
			{
				// Draining stderr before waiting keeps openssl from blocking on a full pipe.
				process.StandardError.ReadToEnd();
				// Waits at most thirty seconds, then requires a zero exit code.
				Assert.True(process.WaitForExit(30000));
				Assert.Equal(0, process.ExitCode);
			}
		}
	}
}
