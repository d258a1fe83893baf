/*
 * A modal options dialog whose public properties read and write its controls directly, so a caller
 * sets them before ShowDialog and reads them back after it returns; each getter returns the
 * control's current text or check state at the moment of the call. Every control's Enter handler
 * writes a title and an explanation into the shared lblInfoLabel/lblInfo panel, so the panel shows
 * help for whichever control last took focus. Two CheckedChanged handlers decide which inputs are
 * enabled: connection-string mode disables every other setting, and proxy auto-detect disables the
 * manual proxy fields.
 */
using System;
using System.Windows.Forms;

namespace CData.Demos {
	public partial class advancedsettings : Form {
		public advancedsettings() {
			// Must run before any property or handler is used, since they all dereference the
			// controls it creates. It leaves every combo box with no selection, txtCharset holding
			// "DEFAULT", txtSSLCert holding "TRUSTED" and txtConnectionString disabled.
			InitializeComponent();
		}

		/// <summary>
		/// The combo box is a DropDownList, so the getter returns an empty string until an item is
		/// selected. The setter looks for an exact, case-sensitive match among the items; for
		/// example "SOCKS4" selects index 2, while "socks4" or null matches nothing and leaves the
		/// current selection unchanged without any error.
		/// </summary>
		public string FirewallType {
			get { return cmbFirewallType.Text; }
			set {
				for (int i = 0; i < cmbFirewallType.Items.Count; i++) {
					// The cast holds because the designer fills the items only with string
					// literals.
					string item = (string)cmbFirewallType.Items[i];
					if (item.Equals(value)) {
						cmbFirewallType.SelectedIndex = i;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Only updates the help panel; it reads and changes no setting.
		/// </summary>
		private void cmbFirewallType_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "Firewall Type";
			lblInfo.Text = "The type of firewall to connect through.";
		}

		/// <summary>
		/// Port, server and similar fields pass raw text both ways with no parsing or range check,
		/// so callers must validate numbers such as the port themselves.
		/// </summary>
		public string FirewallPort {
			get { return txtFirewallPort.Text; }
			set { txtFirewallPort.Text = value; }
		}

		private void txtFirewallPort_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "Firewall Port";
			lblInfo.Text = "The TCP port for the firewall FirewallServer. See the description of the FirewallServer option for details.";
		}

		public string FirewallServer {
			get { return txtFirewallServer.Text; }
			set { txtFirewallServer.Text = value; }
		}

		private void txtFirewallServer_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "Firewall Server";
			lblInfo.Text = "Specify a firewall name or IP address to authenticate requested connections, if necessary.";
		}

		public string FirewallUser {
			get { return txtFirewallUser.Text; }
			set { txtFirewallUser.Text = value; }
		}

		private void txtFirewallUser_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "Firewall User";
			lblInfo.Text = "A username, if authenticating a connection to a firewall.";
		}

		public string FirewallPassword {
			get { return txtFirewallPassword.Text; }
			set { txtFirewallPassword.Text = value; }
		}

		private void txtFirewallPassword_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "Firewall Password";
			lblInfo.Text = "A password, if authentication is required to connect through a firewall.";
		}

		/// <summary>
		/// Assigning a different value raises chkProxyAutoDetect_CheckedChanged, so setting this
		/// property also updates which proxy fields are enabled; assigning the current value raises
		/// nothing.
		/// </summary>
		public bool ProxyAutoDetect {
			get { return chkProxyAutoDetect.Checked; }
			set { chkProxyAutoDetect.Checked = value; }
		}

		private void chkProxyAutoDetect_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "Automatically Detect Proxy Settings";
			lblInfo.Text = "This indicates whether to use the default system proxy settings or not.";
		}

		/// <summary>
		/// Same exact-match rule as FirewallType, over the items AUTO, ALWAYS, NEVER and TUNNEL.
		/// </summary>
		public string ProxySSLType {
			get { return cmbProxySSLType.Text; }
			set {
				for (int i = 0; i < cmbProxySSLType.Items.Count; i++) {
					string item = (string)cmbProxySSLType.Items[i];
					if (item.Equals(value)) {
						cmbProxySSLType.SelectedIndex = i;
						break;
					}
				}
			}
		}

		private void cmbProxySSLType_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "Proxy SSL Type";
			lblInfo.Text = "The SSL type to use when connecting to the proxy server (default: AUTO).";
		}

		public string ProxyPort {
			get { return txtProxyPort.Text; }
			set { txtProxyPort.Text = value; }
		}

		private void txtProxyPort_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "Proxy Port";
			lblInfo.Text = "The TCP port for the proxy ProxyServer (default: 80).";
		}

		public string ProxyServer {
			get { return txtProxyServer.Text; }
			set { txtProxyServer.Text = value; }
		}

		private void txtProxyServer_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "Proxy Server";
			lblInfo.Text = "If a proxy server is given, then the HTTP request is sent to the proxy instead of the server otherwise specified.";
		}

		public string ProxyUser {
			get { return txtProxyUser.Text; }
			set { txtProxyUser.Text = value; }
		}

		private void txtProxyUser_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "Proxy User";
			lblInfo.Text = "A user name, if authentication is to be used for the proxy.";
		}

		public string ProxyPassword {
			get { return txtProxyPassword.Text; }
			set { txtProxyPassword.Text = value; }
		}

		private void txtProxyPassword_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "Proxy Password";
			lblInfo.Text = "A password, if authenticating with a proxy server.";
		}

		/// <summary>
		/// Same exact-match rule, over NONE, BASIC, DIGEST, NTLM and PROPRIETARY.
		/// </summary>
		public string ProxyAuthScheme {
			get { return cmbProxyAuthScheme.Text; }
			set {
				for (int i = 0; i < cmbProxyAuthScheme.Items.Count; i++) {
					string item = (string)cmbProxyAuthScheme.Items[i];
					if (item.Equals(value)) {
						cmbProxyAuthScheme.SelectedIndex = i;
						break;
					}
				}
			}
		}

		private void cmbProxyAuthScheme_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "Proxy Auth Scheme";
			lblInfo.Text = "The proxy server authorization scheme.";
		}

		/// <summary>
		/// Starts as "DEFAULT" from the designer, so it reads back non-empty even if never set.
		/// </summary>
		public string Charset {
			get { return txtCharset.Text; }
			set { txtCharset.Text = value; }
		}

		private void txtCharset_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "Charset";
			lblInfo.Text = "The system code page used for Unicode to Multibyte translations. Use DEFAULT to use the machine default.";
		}

		/// <summary>
		/// Matching is case-sensitive against "DEFAULT", "Little" and "Big", so "little" or "BIG"
		/// leaves the selection unchanged.
		/// </summary>
		public string EndianType {
			get { return cmbEndianType.Text; }
			set {
				for (int i = 0; i < cmbEndianType.Items.Count; i++) {
					string item = (string)cmbEndianType.Items[i];
					if (item.Equals(value)) {
						cmbEndianType.SelectedIndex = i;
						break;
					}
				}
			}
		}

		private void cmbEndianType_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "Endian Type";
			lblInfo.Text = "The endian type for the SAP Server.";
		}

		public string GatewayHost {
			get { return txtGatewayHost.Text; }
			set { txtGatewayHost.Text = value; }
		}

		private void txtGatewayHost_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "Gateway Host";
			lblInfo.Text = "The gateway host you wish to connect to.";
		}

		public string GatewayService {
			get { return txtGatewayService.Text; }
			set { txtGatewayService.Text = value; }
		}

		private void txtGatewayService_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "Gateway Server";
			lblInfo.Text = "The gateway service you wish to connect to.";
		}

		/// <summary>
		/// Starts as "TRUSTED" from the designer.
		/// </summary>
		public string SSLCert {
			get { return txtSSLCert.Text; }
			set { txtSSLCert.Text = value; }
		}

		private void txtSSLCert_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "SSL Cert";
			lblInfo.Text = "The certificate to be accepted from the server when connecting using SSL. Use TRUSTED to only accept certificates that are already trusted by your machine.";
		}

		/// <summary>
		/// Returned as text; the help text gives 0 as meaning no timeout.
		/// </summary>
		public string Timeout {
			get { return txtTimeout.Text; }
			set { txtTimeout.Text = value; }
		}

		private void txtTimeout_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "Timeout";
			lblInfo.Text = "A timeout for the adapter. If the Timeout property is set to 0, operations do not time out, and they run until they complete successfully or encounter an error condition.";
		}

		private void btnSave_Click(object sender, EventArgs e) {
			// The button's DialogResult is OK, so ShowDialog returns OK; a modal form is not
			// disposed by Close, so the caller can still read the properties afterwards.
			Close();
		}

		/// <summary>
		/// Like ProxyAutoDetect, a changed value raises chkConnectionString_CheckedChanged and
		/// updates the enabled state of every other input.
		/// </summary>
		public bool UseConnectionString {
			get { return chkConnectionString.Checked; }
			set { chkConnectionString.Checked = value; }
		}

		private void chkConnectionString_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "Set Connection String";
			lblInfo.Text = "A boolean determining if the specified connection string will be used to connect to SAP. If the Connection String is used, all other connection properties will be ignored.";
		}

		public string ConnectionString {
			get { return txtConnectionString.Text; }
			set { txtConnectionString.Text = value; }
		}

		private void txtConnectionString_Enter(object sender, EventArgs e) {
			lblInfoLabel.Text = "Connection String";
			lblInfo.Text = "The full connection string used by the provider to connect to SAP.";
		}

		/// <summary>
		/// Auto-detect uses the system proxy, so the manual proxy fields are locked while it is on.
		/// In connection-string mode they stay locked when ProxyAutoDetect is set to false.
		/// </summary>
		private void chkProxyAutoDetect_CheckedChanged(object sender, EventArgs e) {
			// The guard in the else branch matters because the ProxyAutoDetect setter can raise
			// this handler while connection-string mode is on, even though the checkbox itself is
			// disabled then.
			if (chkProxyAutoDetect.Checked) {
				txtProxyPassword.Enabled = false;
				txtProxyUser.Enabled = false;
				txtProxyPort.Enabled = false;
				txtProxyServer.Enabled = false;
				cmbProxyAuthScheme.Enabled = false;
				cmbProxySSLType.Enabled = false;
			} else if (!chkConnectionString.Checked) {
				txtProxyPassword.Enabled = true;
				txtProxyUser.Enabled = true;
				txtProxyPort.Enabled = true;
				txtProxyServer.Enabled = true;
				cmbProxyAuthScheme.Enabled = true;
				cmbProxySSLType.Enabled = true;
			}
		}

		private void chkConnectionString_CheckedChanged(object sender, EventArgs e) {
			// Entering connection-string mode enables only txtConnectionString and disables every
			// other input, including the auto-detect checkbox itself.
			if (chkConnectionString.Checked) {
				txtConnectionString.Enabled = true;
				txtFirewallPassword.Enabled = false;
				txtFirewallPort.Enabled = false;
				txtFirewallServer.Enabled = false;
				txtFirewallUser.Enabled = false;
				cmbFirewallType.Enabled = false;
				chkProxyAutoDetect.Enabled = false;
				cmbProxyAuthScheme.Enabled = false;
				cmbProxySSLType.Enabled = false;
				txtProxyPassword.Enabled = false;
				txtProxyPort.Enabled = false;
				txtProxyServer.Enabled = false;
				txtProxyUser.Enabled = false;
				cmbEndianType.Enabled = false;
				txtCharset.Enabled = false;
				txtSSLCert.Enabled = false;
				txtTimeout.Enabled = false;
				txtGatewayHost.Enabled = false;
				txtGatewayService.Enabled = false;
			} else {
				// Leaving connection-string mode re-enables every non-proxy input and the
				// auto-detect checkbox, but not the manual proxy fields yet.
				txtConnectionString.Enabled = false;
				txtFirewallPassword.Enabled = true;
				txtFirewallPort.Enabled = true;
				txtFirewallServer.Enabled = true;
				txtFirewallUser.Enabled = true;
				cmbFirewallType.Enabled = true;
				cmbEndianType.Enabled = true;
				txtCharset.Enabled = true;
				txtSSLCert.Enabled = true;
				txtTimeout.Enabled = true;
				txtGatewayHost.Enabled = true;
				txtGatewayService.Enabled = true;
				chkProxyAutoDetect.Enabled = true;
				// Keeps the rule from chkProxyAutoDetect_CheckedChanged. With auto-detect on,
				// turning the connection string on and then off leaves the six proxy fields
				// disabled. As a result, setting ProxyAutoDetect and UseConnectionString in either
				// order gives the same enabled state.
				if (!chkProxyAutoDetect.Checked) {
					cmbProxyAuthScheme.Enabled = true;
					cmbProxySSLType.Enabled = true;
					txtProxyPassword.Enabled = true;
					txtProxyPort.Enabled = true;
					txtProxyServer.Enabled = true;
					txtProxyUser.Enabled = true;
				}
			}
		}
	}
}
