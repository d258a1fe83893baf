using System;
using System.Data;
using System.Data.CData.SAP;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using CData.Demos;
using Xunit;

namespace App.Tests {
	// The real dialogs, driven through their controls (run under xvfb-run).
	static class FormThread {
		/// <summary>
		/// Shared by every form test in the process, so only one dialog runs at a time.
		/// </summary>
		static readonly object gate = new object();

		// Runs the form code on its own STA thread, one form test at a time, and rethrows what it threw.
		public static void Run(Action action) {
			lock (gate) {
				Exception error = null;
				// The exception is caught inside the thread because an unhandled one there would
				// end the process instead of failing the test.
				Thread thread = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
				// Windows Forms needs a single-threaded apartment, and the state must be set
				// before Start.
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
				thread.Join();
				// Join comes first, so the thread has finished and its error is set before this
				// check. ExceptionDispatchInfo keeps the original stack trace.
				if (error != null)
					ExceptionDispatchInfo.Capture(error).Throw();
			}
		}

		public static T Find<T>(Control form, string name) where T : Control {
			// Searches nested containers too. Single throws when the name is missing or used
			// twice, and the cast throws on the wrong control type.
			return (T)form.Controls.Find(name, true).Single();
		}
	}

	public class AdvancedSettingsTests {
		/// <summary>
		/// Fields whose enabled state also follows the proxy auto-detect checkbox.
		/// </summary>
		static readonly string[] ProxyFields = { "txtProxyServer", "txtProxyPort", "txtProxyUser", "txtProxyPassword", "cmbProxyAuthScheme", "cmbProxySSLType" };
		/// <summary>
		/// Fields that only connection string mode disables.
		/// </summary>
		static readonly string[] OtherFields = { "txtFirewallServer", "txtFirewallPort", "txtFirewallUser", "txtFirewallPassword", "cmbFirewallType",
			"chkProxyAutoDetect", "cmbEndianType", "txtCharset", "txtSSLCert", "txtTimeout", "txtGatewayHost", "txtGatewayService" };

		[Theory]
		[InlineData("SOCKS5", "SOCKS5")]
		[InlineData("socks5", "TUNNEL")]
		[InlineData(null, "TUNNEL")]
		public void A_combo_value_selects_its_item_only_when_it_matches(string value, string selected) {
			FormThread.Run(() => {
				using (advancedsettings form = new advancedsettings()) {
					// TUNNEL is set first so every case starts from a known selection. A value
					// matching no item exactly, such as socks5 or null, leaves TUNNEL selected.
					form.FirewallType = "TUNNEL";
					form.FirewallType = value;
					Assert.Equal(selected, FormThread.Find<ComboBox>(form, "cmbFirewallType").SelectedItem);
				}
			});
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void Connection_string_mode_disables_the_other_fields_and_leaving_it_keeps_the_proxy_lock(bool autoDetect) {
			FormThread.Run(() => {
				using (advancedsettings form = new advancedsettings()) {
					// Set before entering connection string mode so the test can see whether
					// leaving that mode restores the lock that auto-detect puts on the proxy
					// fields.
					FormThread.Find<CheckBox>(form, "chkProxyAutoDetect").Checked = autoDetect;
					CheckBox useConnectionString = FormThread.Find<CheckBox>(form, "chkConnectionString");
					useConnectionString.Checked = true;
					Assert.True(FormThread.Find<TextBox>(form, "txtConnectionString").Enabled);
					// In connection string mode every other field is disabled, proxy fields
					// included, whatever autoDetect is.
					Assert.All(OtherFields.Concat(ProxyFields), name => Assert.False(FormThread.Find<Control>(form, name).Enabled, name));
					useConnectionString.Checked = false;
					Assert.False(FormThread.Find<TextBox>(form, "txtConnectionString").Enabled);
					Assert.All(OtherFields, name => Assert.True(FormThread.Find<Control>(form, name).Enabled, name));
					// When autoDetect is true the proxy fields stay disabled; when it is false
					// they come back enabled.
					Assert.All(ProxyFields, name => Assert.Equal(!autoDetect, FormThread.Find<Control>(form, name).Enabled));
				}
			});
		}

		[Theory]
		[InlineData("txtTimeout", "Timeout", "A timeout for the adapter.")]
		[InlineData("txtGatewayService", "Gateway Server", "The gateway service you wish to connect to.")]
		[InlineData("cmbProxySSLType", "Proxy SSL Type", "The SSL type to use when connecting to the proxy server (default: AUTO).")]
		public void Entering_a_field_describes_it_in_the_info_panel(string field, string title, string description) {
			FormThread.Run(() => {
				using (advancedsettings form = new advancedsettings()) {
					// Focus only takes effect on a shown form. DoEvents lets the focus handlers
					// run before the labels are read.
					form.Show();
					// txtCharset is focused first so that focusing the field under test is a real
					// change of focus.
					FormThread.Find<Control>(form, "txtCharset").Focus();
					Application.DoEvents();
					FormThread.Find<Control>(form, field).Focus();
					Application.DoEvents();
					Assert.Equal(title, FormThread.Find<Label>(form, "lblInfoLabel").Text);
					// StartsWith is used because the panel text may go on past the given sentence.
					Assert.StartsWith(description, FormThread.Find<Label>(form, "lblInfo").Text);
				}
			});
		}
	}

	[Collection("StandIn")]
	public class SearchFormTests {
		readonly StandInFixture standIn;

		public SearchFormTests(StandInFixture standIn) {
			this.standIn = standIn;
		}

		// Searches through the form and returns the grid's values; then runs check while the form is open.
		string[] Search(string table, string column, string matching, string maxResults, Action<searchform, DataGridView> check = null, string alias = null) {
			// Assigned on the form thread and read only after Run has joined that thread.
			string[] values = null;
			FormThread.Run(() => {
				using (searchform form = new searchform())
				using (System.Windows.Forms.Timer closeMessages = new System.Windows.Forms.Timer { Interval = 200 }) {
					form.ConnectionString = standIn.ConnectionString;
					form.TableName = table;
					// The same column is both selected and filtered on. The alias defaults to the
					// column name, and the grid is read under that name later.
					form.SelectColumn = form.WhereColumn = column;
					form.ColumnAs = alias ?? column;
					form.Show();
					FormThread.Find<TextBox>(form, "txtMatching").Text = matching;
					FormThread.Find<TextBox>(form, "txtMaxResults").Text = maxResults;
					// An error shows a MessageBox that waits for a click: close every other form instead.
					closeMessages.Tick += (s, e) => { foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList()) open.Close(); };
					// ToList takes a snapshot first, so the handler can close forms while going
					// over OpenForms.
					closeMessages.Start();
					FormThread.Find<Button>(form, "btnSearchTables").PerformClick();
					// Stopped as soon as the click returns, so the timer cannot close anything
					// later.
					closeMessages.Stop();
					// Processes the messages the search left queued before the grid is read.
					Application.DoEvents();
					DataGridView grid = FormThread.Find<DataGridView>(form, "dgvResults");
					DataTable shown = grid.DataSource as DataTable;
					// A search whose error box was closed leaves no rows, and this assertion
					// reports it.
					Assert.True(shown != null && shown.Rows.Count > 0, "the search showed no rows");
					// Values are read under the alias, so the form must have named its result
					// column by ColumnAs.
					values = shown.Rows.Cast<DataRow>().Select(row => (string)row[alias ?? column]).ToArray();
					if (check != null)
						check(form, grid);
				}
			});
			return values;
		}

		[Theory]
		[InlineData("S*", "S", "")]
		[InlineData("*CARR", "", "CARR")]
		public void Wildcards_find_the_matching_table_names_only(string matching, string prefix, string suffix) {
			string[] all = Search("sys_tables", "TableName", "*", "");
			string[] found = Search("sys_tables", "TableName", matching, "");
			Assert.Contains("SCARR", found);
			// The filtered result must equal the subset of the full list with that prefix and
			// suffix, in the same order. For example, S* keeps only names starting with S.
			Assert.Equal(all.Where(name => name.StartsWith(prefix) && name.EndsWith(suffix)), found);
			// Also proves the filter removed something, so a search that ignored the filter would
			// fail.
			Assert.True(all.Length > found.Length);
		}

		[Fact]
		public void The_alias_names_the_column_with_and_without_a_filter() {
			// With S* and the alias Name, the two S tables come back under the column Name.
			Assert.Equal(new[] { "SCARR", "SPFLI" }, Search("sys_tables", "TableName", "S*", "", alias: "Name"));
			// An empty filter returns the same list as *, here under the alias.
			Assert.Equal(Search("sys_tables", "TableName", "*", ""), Search("sys_tables", "TableName", "", "", alias: "Name"));
		}

		[Fact]
		public void Maximum_results_limits_the_rows() {
			// A maximum of 2 gives the first two names of the unlimited list.
			Assert.Equal(Search("sys_tables", "TableName", "*", "").Take(2), Search("sys_tables", "TableName", "*", "2"));
		}

		[Fact]
		public void Repeated_values_are_shown_once() {
			DataTable flights = new DataTable();
			using (SAPConnection connection = new SAPConnection(standIn.ConnectionString))
				new SAPDataAdapter("SELECT CARRID FROM SPFLI", connection).Fill(flights);
			string[] carriers = flights.Rows.Cast<DataRow>().Select(row => (string)row["CARRID"]).ToArray();
			// Guards the premise: without a repeated carrier, the comparison below would prove
			// nothing about duplicates.
			Assert.True(carriers.Distinct().Count() < carriers.Length, "SPFLI should repeat a CARRID");
			// The grid must list each carrier once, in the order Distinct yields them.
			Assert.Equal(carriers.Distinct(), Search("SPFLI", "CARRID", "*", "1000"));
		}

		[Fact]
		public void The_chosen_cell_is_the_selected_value() {
			string chosen = null;
			string[] names = Search("sys_tables", "TableName", "*", "", (form, grid) => {
				// Exactly one cell is selected, so SelectedValue can only come from row 1.
				grid.ClearSelection();
				grid.Rows[1].Cells[0].Selected = true;
				chosen = form.SelectedValue;
				// SelectedValue was read before Exit, and Exit must then hide the form.
				FormThread.Find<Button>(form, "btnExit").PerformClick();
				Assert.False(form.Visible);
			});
			// Checked after Run returns, against the value the grid showed in row 1.
			Assert.Equal(names[1], chosen);
		}
	}
}
