namespace CData.Demos {
	partial class advancedsettings {
		private System.Windows.Forms.GroupBox grpFirewall;
		private System.Windows.Forms.Label lblFirewallUser;
		private System.Windows.Forms.Label lblFirewallType;
		private System.Windows.Forms.Label lblFirewallServer;
		private System.Windows.Forms.Label lblFirewallPort;
		private System.Windows.Forms.Label lblFirewallPassword;
		private System.Windows.Forms.TextBox txtFirewallPort;
		private System.Windows.Forms.TextBox txtFirewallPassword;
		private System.Windows.Forms.TextBox txtFirewallUser;
		private System.Windows.Forms.TextBox txtFirewallServer;
		private System.Windows.Forms.ComboBox cmbFirewallType;
		private System.Windows.Forms.GroupBox grpProxy;
		private System.Windows.Forms.ComboBox cmbProxySSLType;
		private System.Windows.Forms.TextBox txtProxyUser;
		private System.Windows.Forms.TextBox txtProxyServer;
		private System.Windows.Forms.TextBox txtProxyPort;
		private System.Windows.Forms.TextBox txtProxyPassword;
		private System.Windows.Forms.Label lblProxyUser;
		private System.Windows.Forms.Label lblProxySSLType;
		private System.Windows.Forms.Label lblProxyServer;
		private System.Windows.Forms.Label lblProxyPort;
		private System.Windows.Forms.Label lblProxyPassword;
		private System.Windows.Forms.CheckBox chkProxyAutoDetect;
		private System.Windows.Forms.ComboBox cmbProxyAuthScheme;
		private System.Windows.Forms.Label lblProxyAuthScheme;

		private System.Windows.Forms.GroupBox grpOtherSettings;
		private System.Windows.Forms.TextBox txtGatewayService;
		private System.Windows.Forms.Label lblGatewayService;
		private System.Windows.Forms.TextBox txtGatewayHost;
		private System.Windows.Forms.Label lblGatewayHost;
		private System.Windows.Forms.TextBox txtCharset;
		private System.Windows.Forms.Label lblEndianType;
		private System.Windows.Forms.Label lblCharset;
		private System.Windows.Forms.TextBox txtTimeout;
		private System.Windows.Forms.Label lblTimeout;
		private System.Windows.Forms.TextBox txtSSLCert;
		private System.Windows.Forms.Label lblSSLCert;

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label lblInfo;
		private System.Windows.Forms.ComboBox cmbEndianType;
		private System.Windows.Forms.Label lblInfoLabel;
		private System.Windows.Forms.Button btnSave;

		private System.Windows.Forms.CheckBox chkConnectionString;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtConnectionString;

		/// <summary>
		///  Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		///  Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		///  Required method for Designer support - do not modify
		///  the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			grpFirewall = new System.Windows.Forms.GroupBox();
			cmbFirewallType = new System.Windows.Forms.ComboBox();
			txtFirewallUser = new System.Windows.Forms.TextBox();
			txtFirewallServer = new System.Windows.Forms.TextBox();
			txtFirewallPort = new System.Windows.Forms.TextBox();
			txtFirewallPassword = new System.Windows.Forms.TextBox();
			lblFirewallUser = new System.Windows.Forms.Label();
			lblFirewallType = new System.Windows.Forms.Label();
			lblFirewallServer = new System.Windows.Forms.Label();
			lblFirewallPort = new System.Windows.Forms.Label();
			lblFirewallPassword = new System.Windows.Forms.Label();
			grpProxy = new System.Windows.Forms.GroupBox();
			cmbProxyAuthScheme = new System.Windows.Forms.ComboBox();
			lblProxyAuthScheme = new System.Windows.Forms.Label();
			chkProxyAutoDetect = new System.Windows.Forms.CheckBox();
			cmbProxySSLType = new System.Windows.Forms.ComboBox();
			txtProxyUser = new System.Windows.Forms.TextBox();
			txtProxyServer = new System.Windows.Forms.TextBox();
			txtProxyPort = new System.Windows.Forms.TextBox();
			txtProxyPassword = new System.Windows.Forms.TextBox();
			lblProxyUser = new System.Windows.Forms.Label();
			lblProxySSLType = new System.Windows.Forms.Label();
			lblProxyServer = new System.Windows.Forms.Label();
			lblProxyPort = new System.Windows.Forms.Label();
			lblProxyPassword = new System.Windows.Forms.Label();
			grpOtherSettings = new System.Windows.Forms.GroupBox();
			cmbEndianType = new System.Windows.Forms.ComboBox();
			txtTimeout = new System.Windows.Forms.TextBox();
			lblTimeout = new System.Windows.Forms.Label();
			txtSSLCert = new System.Windows.Forms.TextBox();
			lblSSLCert = new System.Windows.Forms.Label();
			txtGatewayService = new System.Windows.Forms.TextBox();
			lblGatewayService = new System.Windows.Forms.Label();
			txtGatewayHost = new System.Windows.Forms.TextBox();
			lblGatewayHost = new System.Windows.Forms.Label();
			txtCharset = new System.Windows.Forms.TextBox();
			lblEndianType = new System.Windows.Forms.Label();
			lblCharset = new System.Windows.Forms.Label();
			groupBox1 = new System.Windows.Forms.GroupBox();
			lblInfoLabel = new System.Windows.Forms.Label();
			lblInfo = new System.Windows.Forms.Label();
			btnSave = new System.Windows.Forms.Button();
			chkConnectionString = new System.Windows.Forms.CheckBox();
			label1 = new System.Windows.Forms.Label();
			txtConnectionString = new System.Windows.Forms.TextBox();
			grpFirewall.SuspendLayout();
			grpProxy.SuspendLayout();
			grpOtherSettings.SuspendLayout();
			groupBox1.SuspendLayout();
			SuspendLayout();
			// 
			// grpFirewall
			// 
			grpFirewall.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			grpFirewall.Controls.Add(this.cmbFirewallType);
			grpFirewall.Controls.Add(this.txtFirewallUser);
			grpFirewall.Controls.Add(this.txtFirewallServer);
			grpFirewall.Controls.Add(this.txtFirewallPort);
			grpFirewall.Controls.Add(this.txtFirewallPassword);
			grpFirewall.Controls.Add(this.lblFirewallUser);
			grpFirewall.Controls.Add(this.lblFirewallType);
			grpFirewall.Controls.Add(this.lblFirewallServer);
			grpFirewall.Controls.Add(this.lblFirewallPort);
			grpFirewall.Controls.Add(this.lblFirewallPassword);
			grpFirewall.Location = new System.Drawing.Point(12, 59);
			grpFirewall.Name = "grpFirewall";
			grpFirewall.Size = new System.Drawing.Size(354, 156);
			grpFirewall.TabIndex = 3;
			grpFirewall.TabStop = false;
			grpFirewall.Text = "Firewall Settings";
			// 
			// cmbFirewallType
			// 
			cmbFirewallType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			cmbFirewallType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			cmbFirewallType.FormattingEnabled = true;
			cmbFirewallType.Items.AddRange(new object[] { "NO FIREWALL", "TUNNEL", "SOCKS4", "SOCKS5" });
			cmbFirewallType.Location = new System.Drawing.Point(131, 19);
			cmbFirewallType.Name = "cmbFirewallType";
			cmbFirewallType.Size = new System.Drawing.Size(159, 21);
			cmbFirewallType.TabIndex = 5;
			cmbFirewallType.Enter += new System.EventHandler(cmbFirewallType_Enter);
			// 
			// txtFirewallUser
			// 
			txtFirewallUser.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			txtFirewallUser.Location = new System.Drawing.Point(131, 98);
			txtFirewallUser.Name = "txtFirewallUser";
			txtFirewallUser.Size = new System.Drawing.Size(159, 20);
			txtFirewallUser.TabIndex = 8;
			txtFirewallUser.Enter += new System.EventHandler(txtFirewallUser_Enter);
			// 
			// txtFirewallServer
			// 
			txtFirewallServer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			txtFirewallServer.Location = new System.Drawing.Point(131, 72);
			txtFirewallServer.Name = "txtFirewallServer";
			txtFirewallServer.Size = new System.Drawing.Size(159, 20);
			txtFirewallServer.TabIndex = 7;
			txtFirewallServer.Enter += new System.EventHandler(txtFirewallServer_Enter);
			// 
			// txtFirewallPort
			// 
			txtFirewallPort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			txtFirewallPort.Location = new System.Drawing.Point(131, 46);
			txtFirewallPort.Name = "txtFirewallPort";
			txtFirewallPort.Size = new System.Drawing.Size(159, 20);
			txtFirewallPort.TabIndex = 6;
			txtFirewallPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			txtFirewallPort.Enter += new System.EventHandler(txtFirewallPort_Enter);
			// 
			// txtFirewallPassword
			// 
			txtFirewallPassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			txtFirewallPassword.Location = new System.Drawing.Point(131, 124);
			txtFirewallPassword.Name = "txtFirewallPassword";
			txtFirewallPassword.PasswordChar = '*';
			txtFirewallPassword.Size = new System.Drawing.Size(159, 20);
			txtFirewallPassword.TabIndex = 9;
			txtFirewallPassword.Enter += new System.EventHandler(txtFirewallPassword_Enter);
			// 
			// lblFirewallUser
			// 
			lblFirewallUser.AutoSize = true;
			lblFirewallUser.Location = new System.Drawing.Point(20, 101);
			lblFirewallUser.Name = "lblFirewallUser";
			lblFirewallUser.Size = new System.Drawing.Size(70, 13);
			lblFirewallUser.TabIndex = 3;
			lblFirewallUser.Text = "Firewall User:";
			// 
			// lblFirewallType
			// 
			lblFirewallType.AutoSize = true;
			lblFirewallType.Location = new System.Drawing.Point(20, 22);
			lblFirewallType.Name = "lblFirewallType";
			lblFirewallType.Size = new System.Drawing.Size(72, 13);
			lblFirewallType.TabIndex = 0;
			lblFirewallType.Text = "Firewall Type:";
			// 
			// lblFirewallServer
			// 
			lblFirewallServer.AutoSize = true;
			lblFirewallServer.Location = new System.Drawing.Point(20, 75);
			lblFirewallServer.Name = "lblFirewallServer";
			lblFirewallServer.Size = new System.Drawing.Size(79, 13);
			lblFirewallServer.TabIndex = 2;
			lblFirewallServer.Text = "Firewall Server:";
			// 
			// lblFirewallPort
			// 
			lblFirewallPort.AutoSize = true;
			lblFirewallPort.Location = new System.Drawing.Point(20, 49);
			lblFirewallPort.Name = "lblFirewallPort";
			lblFirewallPort.Size = new System.Drawing.Size(67, 13);
			lblFirewallPort.TabIndex = 1;
			lblFirewallPort.Text = "Firewall Port:";
			// 
			// lblFirewallPassword
			// 
			lblFirewallPassword.AutoSize = true;
			lblFirewallPassword.Location = new System.Drawing.Point(20, 127);
			lblFirewallPassword.Name = "lblFirewallPassword";
			lblFirewallPassword.Size = new System.Drawing.Size(94, 13);
			lblFirewallPassword.TabIndex = 4;
			lblFirewallPassword.Text = "Firewall Password:";
			// 
			// grpProxy
			// 
			grpProxy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			grpProxy.Controls.Add(this.cmbProxyAuthScheme);
			grpProxy.Controls.Add(this.lblProxyAuthScheme);
			grpProxy.Controls.Add(this.chkProxyAutoDetect);
			grpProxy.Controls.Add(this.cmbProxySSLType);
			grpProxy.Controls.Add(this.txtProxyUser);
			grpProxy.Controls.Add(this.txtProxyServer);
			grpProxy.Controls.Add(this.txtProxyPort);
			grpProxy.Controls.Add(this.txtProxyPassword);
			grpProxy.Controls.Add(this.lblProxyUser);
			grpProxy.Controls.Add(this.lblProxySSLType);
			grpProxy.Controls.Add(this.lblProxyServer);
			grpProxy.Controls.Add(this.lblProxyPort);
			grpProxy.Controls.Add(this.lblProxyPassword);
			grpProxy.Location = new System.Drawing.Point(14, 219);
			grpProxy.Name = "grpProxy";
			grpProxy.Size = new System.Drawing.Size(351, 203);
			grpProxy.TabIndex = 4;
			grpProxy.TabStop = false;
			grpProxy.Text = "Proxy Settings";
			// 
			// cmbProxyAuthScheme
			// 
			cmbProxyAuthScheme.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			cmbProxyAuthScheme.AutoCompleteCustomSource.AddRange(new string[] { "NONE", "BASIC", "DIGEST", "NTLM", "PROPRIETARY" });
			cmbProxyAuthScheme.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			cmbProxyAuthScheme.FormattingEnabled = true;
			cmbProxyAuthScheme.Items.AddRange(new object[] { "NONE", "BASIC", "DIGEST", "NTLM", "PROPRIETARY" });
			cmbProxyAuthScheme.Location = new System.Drawing.Point(142, 173);
			cmbProxyAuthScheme.Name = "cmbProxyAuthScheme";
			cmbProxyAuthScheme.Size = new System.Drawing.Size(159, 21);
			cmbProxyAuthScheme.TabIndex = 12;
			cmbProxyAuthScheme.Enter += new System.EventHandler(cmbProxyAuthScheme_Enter);
			// 
			// lblProxyAuthScheme
			// 
			lblProxyAuthScheme.AutoSize = true;
			lblProxyAuthScheme.Location = new System.Drawing.Point(31, 176);
			lblProxyAuthScheme.Name = "lblProxyAuthScheme";
			lblProxyAuthScheme.Size = new System.Drawing.Size(103, 13);
			lblProxyAuthScheme.TabIndex = 6;
			lblProxyAuthScheme.Text = "Proxy Auth Scheme:";
			// 
			// chkProxyAutoDetect
			// 
			chkProxyAutoDetect.AutoSize = true;
			chkProxyAutoDetect.Location = new System.Drawing.Point(21, 19);
			chkProxyAutoDetect.Name = "chkProxyAutoDetect";
			chkProxyAutoDetect.Size = new System.Drawing.Size(193, 17);
			chkProxyAutoDetect.TabIndex = 0;
			chkProxyAutoDetect.Text = "Automatically Detect Proxy Settings";
			chkProxyAutoDetect.UseVisualStyleBackColor = true;
			chkProxyAutoDetect.CheckedChanged += new System.EventHandler(chkProxyAutoDetect_CheckedChanged);
			chkProxyAutoDetect.Enter += new System.EventHandler(chkProxyAutoDetect_Enter);
			// 
			// cmbProxySSLType
			// 
			cmbProxySSLType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			cmbProxySSLType.AutoCompleteCustomSource.AddRange(new string[] { "NONE", "BASIC", "DIGEST", "NTLM", "PROPRIETARY" });
			cmbProxySSLType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			cmbProxySSLType.FormattingEnabled = true;
			cmbProxySSLType.Items.AddRange(new object[] { "AUTO", "ALWAYS", "NEVER", "TUNNEL" });
			cmbProxySSLType.Location = new System.Drawing.Point(142, 42);
			cmbProxySSLType.Name = "cmbProxySSLType";
			cmbProxySSLType.Size = new System.Drawing.Size(159, 21);
			cmbProxySSLType.TabIndex = 7;
			cmbProxySSLType.Enter += new System.EventHandler(cmbProxySSLType_Enter);
			// 
			// txtProxyUser
			// 
			txtProxyUser.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			txtProxyUser.Location = new System.Drawing.Point(142, 121);
			txtProxyUser.Name = "txtProxyUser";
			txtProxyUser.Size = new System.Drawing.Size(159, 20);
			txtProxyUser.TabIndex = 10;
			txtProxyUser.Enter += new System.EventHandler(txtProxyUser_Enter);
			// 
			// txtProxyServer
			// 
			txtProxyServer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			txtProxyServer.Location = new System.Drawing.Point(142, 95);
			txtProxyServer.Name = "txtProxyServer";
			txtProxyServer.Size = new System.Drawing.Size(159, 20);
			txtProxyServer.TabIndex = 9;
			txtProxyServer.Enter += new System.EventHandler(txtProxyServer_Enter);
			// 
			// txtProxyPort
			// 
			txtProxyPort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			txtProxyPort.Location = new System.Drawing.Point(142, 69);
			txtProxyPort.Name = "txtProxyPort";
			txtProxyPort.Size = new System.Drawing.Size(159, 20);
			txtProxyPort.TabIndex = 8;
			txtProxyPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			txtProxyPort.Enter += new System.EventHandler(txtProxyPort_Enter);
			// 
			// txtProxyPassword
			// 
			txtProxyPassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			txtProxyPassword.Location = new System.Drawing.Point(142, 147);
			txtProxyPassword.Name = "txtProxyPassword";
			txtProxyPassword.PasswordChar = '*';
			txtProxyPassword.Size = new System.Drawing.Size(159, 20);
			txtProxyPassword.TabIndex = 11;
			txtProxyPassword.Enter += new System.EventHandler(txtProxyPassword_Enter);
			// 
			// lblProxyUser
			// 
			lblProxyUser.AutoSize = true;
			lblProxyUser.Location = new System.Drawing.Point(31, 124);
			lblProxyUser.Name = "lblProxyUser";
			lblProxyUser.Size = new System.Drawing.Size(61, 13);
			lblProxyUser.TabIndex = 4;
			lblProxyUser.Text = "Proxy User:";
			// 
			// lblProxySSLType
			// 
			lblProxySSLType.AutoSize = true;
			lblProxySSLType.Location = new System.Drawing.Point(31, 45);
			lblProxySSLType.Name = "lblProxySSLType";
			lblProxySSLType.Size = new System.Drawing.Size(86, 13);
			lblProxySSLType.TabIndex = 1;
			lblProxySSLType.Text = "Proxy SSL Type:";
			// 
			// lblProxyServer
			// 
			lblProxyServer.AutoSize = true;
			lblProxyServer.Location = new System.Drawing.Point(31, 98);
			lblProxyServer.Name = "lblProxyServer";
			lblProxyServer.Size = new System.Drawing.Size(70, 13);
			lblProxyServer.TabIndex = 3;
			lblProxyServer.Text = "Proxy Server:";
			// 
			// lblProxyPort
			// 
			lblProxyPort.AutoSize = true;
			lblProxyPort.Location = new System.Drawing.Point(31, 72);
			lblProxyPort.Name = "lblProxyPort";
			lblProxyPort.Size = new System.Drawing.Size(58, 13);
			lblProxyPort.TabIndex = 2;
			lblProxyPort.Text = "Proxy Port:";
			// 
			// lblProxyPassword
			// 
			lblProxyPassword.AutoSize = true;
			lblProxyPassword.Location = new System.Drawing.Point(31, 150);
			lblProxyPassword.Name = "lblProxyPassword";
			lblProxyPassword.Size = new System.Drawing.Size(85, 13);
			lblProxyPassword.TabIndex = 5;
			lblProxyPassword.Text = "Proxy Password:";
			// 
			// grpOtherSettings
			// 
			grpOtherSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			grpOtherSettings.Controls.Add(this.cmbEndianType);
			grpOtherSettings.Controls.Add(this.txtTimeout);
			grpOtherSettings.Controls.Add(this.lblTimeout);
			grpOtherSettings.Controls.Add(this.txtSSLCert);
			grpOtherSettings.Controls.Add(this.lblSSLCert);
			grpOtherSettings.Controls.Add(this.txtGatewayService);
			grpOtherSettings.Controls.Add(this.lblGatewayService);
			grpOtherSettings.Controls.Add(this.txtGatewayHost);
			grpOtherSettings.Controls.Add(this.lblGatewayHost);
			grpOtherSettings.Controls.Add(this.txtCharset);
			grpOtherSettings.Controls.Add(this.lblEndianType);
			grpOtherSettings.Controls.Add(this.lblCharset);
			grpOtherSettings.Location = new System.Drawing.Point(16, 435);
			grpOtherSettings.Name = "grpOtherSettings";
			grpOtherSettings.Size = new System.Drawing.Size(348, 194);
			grpOtherSettings.TabIndex = 5;
			grpOtherSettings.TabStop = false;
			grpOtherSettings.Text = "Other Settings";
			// 
			// cmbEndianType
			// 
			cmbEndianType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			cmbEndianType.AutoCompleteCustomSource.AddRange(new string[] { "NONE", "BASIC", "DIGEST", "NTLM", "PROPRIETARY" });
			cmbEndianType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			cmbEndianType.FormattingEnabled = true;
			cmbEndianType.Items.AddRange(new object[] { "DEFAULT", "Little", "Big" });
			cmbEndianType.Location = new System.Drawing.Point(127, 56);
			cmbEndianType.Name = "cmbEndianType";
			cmbEndianType.Size = new System.Drawing.Size(159, 21);
			cmbEndianType.TabIndex = 7;
			cmbEndianType.Enter += new System.EventHandler(cmbEndianType_Enter);
			// 
			// txtTimeout
			// 
			txtTimeout.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			txtTimeout.Location = new System.Drawing.Point(127, 160);
			txtTimeout.Name = "txtTimeout";
			txtTimeout.Size = new System.Drawing.Size(159, 20);
			txtTimeout.TabIndex = 11;
			txtTimeout.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			txtTimeout.Enter += new System.EventHandler(txtTimeout_Enter);
			// 
			// lblTimeout
			// 
			lblTimeout.AutoSize = true;
			lblTimeout.Location = new System.Drawing.Point(16, 163);
			lblTimeout.Name = "lblTimeout";
			lblTimeout.Size = new System.Drawing.Size(48, 13);
			lblTimeout.TabIndex = 5;
			lblTimeout.Text = "Timeout:";
			// 
			// txtSSLCert
			// 
			txtSSLCert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			txtSSLCert.Location = new System.Drawing.Point(127, 134);
			txtSSLCert.Name = "txtSSLCert";
			txtSSLCert.Size = new System.Drawing.Size(159, 20);
			txtSSLCert.TabIndex = 10;
			txtSSLCert.Text = "TRUSTED";
			txtSSLCert.Enter += new System.EventHandler(txtSSLCert_Enter);
			// 
			// lblSSLCert
			// 
			lblSSLCert.AutoSize = true;
			lblSSLCert.Location = new System.Drawing.Point(16, 137);
			lblSSLCert.Name = "lblSSLCert";
			lblSSLCert.Size = new System.Drawing.Size(52, 13);
			lblSSLCert.TabIndex = 4;
			lblSSLCert.Text = "SSL Cert:";
			// 
			// txtGatewayService
			// 
			txtGatewayService.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			txtGatewayService.Location = new System.Drawing.Point(127, 108);
			txtGatewayService.Name = "txtGatewayService";
			txtGatewayService.Size = new System.Drawing.Size(159, 20);
			txtGatewayService.TabIndex = 9;
			txtGatewayService.Enter += new System.EventHandler(txtGatewayService_Enter);
			// 
			// lblGatewayService
			// 
			lblGatewayService.AutoSize = true;
			lblGatewayService.Location = new System.Drawing.Point(16, 111);
			lblGatewayService.Name = "lblGatewayService";
			lblGatewayService.Size = new System.Drawing.Size(91, 13);
			lblGatewayService.TabIndex = 3;
			lblGatewayService.Text = "Gateway Service:";
			// 
			// txtGatewayHost
			// 
			txtGatewayHost.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			txtGatewayHost.Location = new System.Drawing.Point(127, 82);
			txtGatewayHost.Name = "txtGatewayHost";
			txtGatewayHost.Size = new System.Drawing.Size(159, 20);
			txtGatewayHost.TabIndex = 8;
			txtGatewayHost.Enter += new System.EventHandler(txtGatewayHost_Enter);
			// 
			// lblGatewayHost
			// 
			lblGatewayHost.AutoSize = true;
			lblGatewayHost.Location = new System.Drawing.Point(16, 85);
			lblGatewayHost.Name = "lblGatewayHost";
			lblGatewayHost.Size = new System.Drawing.Size(77, 13);
			lblGatewayHost.TabIndex = 2;
			lblGatewayHost.Text = "Gateway Host:";
			// 
			// txtCharset
			// 
			txtCharset.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			txtCharset.Location = new System.Drawing.Point(127, 30);
			txtCharset.Name = "txtCharset";
			txtCharset.Size = new System.Drawing.Size(159, 20);
			txtCharset.TabIndex = 6;
			txtCharset.Text = "DEFAULT";
			txtCharset.Enter += new System.EventHandler(txtCharset_Enter);
			// 
			// lblEndianType
			// 
			lblEndianType.AutoSize = true;
			lblEndianType.Location = new System.Drawing.Point(16, 59);
			lblEndianType.Name = "lblEndianType";
			lblEndianType.Size = new System.Drawing.Size(70, 13);
			lblEndianType.TabIndex = 1;
			lblEndianType.Text = "Endian Type:";
			// 
			// lblCharset
			// 
			lblCharset.AutoSize = true;
			lblCharset.Location = new System.Drawing.Point(16, 33);
			lblCharset.Name = "lblCharset";
			lblCharset.Size = new System.Drawing.Size(46, 13);
			lblCharset.TabIndex = 0;
			lblCharset.Text = "Charset:";
			// 
			// groupBox1
			// 
			groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			groupBox1.BackColor = System.Drawing.SystemColors.Control;
			groupBox1.Controls.Add(this.lblInfoLabel);
			groupBox1.Controls.Add(this.lblInfo);
			groupBox1.Location = new System.Drawing.Point(16, 635);
			groupBox1.Name = "groupBox1";
			groupBox1.Size = new System.Drawing.Size(348, 94);
			groupBox1.TabIndex = 6;
			groupBox1.TabStop = false;
			// 
			// lblInfoLabel
			// 
			lblInfoLabel.AutoSize = true;
			lblInfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			lblInfoLabel.Location = new System.Drawing.Point(19, 16);
			lblInfoLabel.Name = "lblInfoLabel";
			lblInfoLabel.Size = new System.Drawing.Size(0, 13);
			lblInfoLabel.TabIndex = 0;
			// 
			// lblInfo
			// 
			lblInfo.BackColor = System.Drawing.SystemColors.Control;
			lblInfo.Location = new System.Drawing.Point(19, 35);
			lblInfo.Name = "lblInfo";
			lblInfo.Size = new System.Drawing.Size(311, 42);
			lblInfo.TabIndex = 1;
			// 
			// btnSave
			// 
			btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			btnSave.DialogResult = System.Windows.Forms.DialogResult.OK;
			btnSave.Location = new System.Drawing.Point(291, 735);
			btnSave.Name = "btnSave";
			btnSave.Size = new System.Drawing.Size(75, 23);
			btnSave.TabIndex = 7;
			btnSave.Text = "OK";
			btnSave.UseVisualStyleBackColor = true;
			btnSave.Click += new System.EventHandler(btnSave_Click);
			// 
			// chkConnectionString
			// 
			chkConnectionString.AutoSize = true;
			chkConnectionString.Location = new System.Drawing.Point(16, 12);
			chkConnectionString.Name = "chkConnectionString";
			chkConnectionString.Size = new System.Drawing.Size(129, 17);
			chkConnectionString.TabIndex = 0;
			chkConnectionString.Text = "Set Connection String";
			chkConnectionString.UseVisualStyleBackColor = true;
			chkConnectionString.CheckedChanged += new System.EventHandler(chkConnectionString_CheckedChanged);
			chkConnectionString.Enter += new System.EventHandler(chkConnectionString_Enter);
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(16, 36);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(94, 13);
			label1.TabIndex = 1;
			label1.Text = "Connection String:";
			// 
			// txtConnectionString
			// 
			txtConnectionString.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			txtConnectionString.Enabled = false;
			txtConnectionString.Location = new System.Drawing.Point(145, 33);
			txtConnectionString.Name = "txtConnectionString";
			txtConnectionString.Size = new System.Drawing.Size(221, 20);
			txtConnectionString.TabIndex = 2;
			txtConnectionString.Enter += new System.EventHandler(txtConnectionString_Enter);
			// 
			// advancedsettings
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(378, 768);
			Controls.Add(this.txtConnectionString);
			Controls.Add(this.label1);
			Controls.Add(this.chkConnectionString);
			Controls.Add(this.btnSave);
			Controls.Add(this.groupBox1);
			Controls.Add(this.grpOtherSettings);
			Controls.Add(this.grpProxy);
			Controls.Add(this.grpFirewall);
			MinimumSize = new System.Drawing.Size(394, 38);
			Name = "advancedsettings";
			Text = "Advanced Settings";
			grpFirewall.ResumeLayout(false);
			grpFirewall.PerformLayout();
			grpProxy.ResumeLayout(false);
			grpProxy.PerformLayout();
			grpOtherSettings.ResumeLayout(false);
			grpOtherSettings.PerformLayout();
			groupBox1.ResumeLayout(false);
			groupBox1.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
