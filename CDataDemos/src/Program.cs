using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Windows.Forms;

namespace CData.Demos {
	static class Program {
		/// <summary>
		/// Shows the advanced settings on the connection string given as the first argument, then
		/// searches the table names on the connection string that results and prints the chosen one.
		/// </summary>
		[STAThread]
		static void Main(string[] args) {
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			advancedsettings settings = new advancedsettings();
			settings.UseConnectionString = true;
			settings.ConnectionString = args.Length > 0 ? args[0] : "";
			if (settings.ShowDialog() != DialogResult.OK)
				return;
			searchform search = new searchform();
			search.ConnectionString = ConnectionStringOf(settings);
			search.TableName = "sys_tables";
			search.SelectColumn = "TableName";
			search.WhereColumn = "TableName";
			search.ColumnAs = "TableName";
			// ShowDialog only hides the form on close, so the selection can still be read.
			search.ShowDialog();
			Console.WriteLine(search.SelectedValue);
		}

		// In connection-string mode the text alone; otherwise the settings that are set are added to it.
		static string ConnectionStringOf(advancedsettings settings) {
			if (settings.UseConnectionString)
				return settings.ConnectionString;
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = settings.ConnectionString;
			Dictionary<string, string> values = new Dictionary<string, string> {
				{ "FirewallType", settings.FirewallType }, { "FirewallServer", settings.FirewallServer },
				{ "FirewallPort", settings.FirewallPort }, { "FirewallUser", settings.FirewallUser },
				{ "FirewallPassword", settings.FirewallPassword }, { "ProxyAutoDetect", settings.ProxyAutoDetect ? "true" : "false" },
				{ "ProxyServer", settings.ProxyServer }, { "ProxyPort", settings.ProxyPort },
				{ "ProxyUser", settings.ProxyUser }, { "ProxyPassword", settings.ProxyPassword },
				{ "ProxyAuthScheme", settings.ProxyAuthScheme }, { "ProxySSLType", settings.ProxySSLType },
				{ "Charset", settings.Charset }, { "EndianType", settings.EndianType },
				{ "GatewayHost", settings.GatewayHost }, { "GatewayService", settings.GatewayService },
				{ "SSLCert", settings.SSLCert }, { "Timeout", settings.Timeout }
			};
			foreach (KeyValuePair<string, string> pair in values)
				if (pair.Value.Length > 0)
					builder[pair.Key] = pair.Value;
			return builder.ConnectionString;
		}
	}
}
