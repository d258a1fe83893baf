/*
 * A Windows Forms dialog searches one column of an SAP table through the CData provider and lets
 * the user pick one distinct value. The caller sets the connection string, table, selected column,
 * filter column and alias through the properties before the search runs. The search button builds
 * a SELECT from them, adds a LIKE filter from the match box and a LIMIT from the max-results box,
 * then fills a table and removes duplicate values before binding the grid. After OK closes the
 * form, SelectedValue reads the single chosen cell.
 */
using System;
using System.Data;
using System.Data.CData.SAP;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CData.Demos {
  public class searchform : Form {
    private System.Windows.Forms.DataGridView dgvResults;
    private System.Windows.Forms.TextBox txtMatching;
    private System.Windows.Forms.Label lblMatching;
    private System.Windows.Forms.Label lblMaxResults;
    private System.Windows.Forms.TextBox txtMaxResults;
    private System.Windows.Forms.Button btnExit;
    private System.Windows.Forms.Button btnSearchTables;
    
    /// <summary>
    /// These query parts are read only when the search button is clicked, so they can be set any
    /// time before then.
    /// </summary>
    String _connectionString;
    String tablename;
    String selectcolumn;
    String wherecolumn;
    String columnas;

    public searchform() {
      InitializeComponent();
    }

    #region Properties

    public string ConnectionString { get { return _connectionString; } set { _connectionString = value; } }
    public string TableName { get { return tablename; } set { tablename = value; } }
    public string SelectColumn { get { return selectcolumn; } set { selectcolumn = value; } }
    public string WhereColumn { get { return wherecolumn; } set { wherecolumn = value; } }
    public string ColumnAs { get { return columnas; } set { columnas = value; } }
    public string BtnSearchText { get { return btnSearchTables.Text; } set { btnSearchTables.Text = value; } }
    public string LblMatchingText { get { return lblMatching.Text; } set { lblMatching.Text = value; } }
    public string SearchFormText { get { return Text; } set { Text = value; } }
    /// <summary>
    /// Yields a value only for exactly one selected cell; zero or several selected cells give an
    /// empty string.
    /// </summary>
    public string SelectedValue { get { if (dgvResults.SelectedCells != null && dgvResults.SelectedCells.Count == 1) return (String)dgvResults.SelectedCells[0].Value; else return ""; } }

    #endregion

    #region Events

    private void btnSearchTables_Click(object sender, EventArgs e) {
      SAPConnection conn = new SAPConnection(_connectionString);
      try {
        //show the wait cursor
        Cursor = Cursors.WaitCursor;

        //build a query
        SAPDataAdapter da = new SAPDataAdapter("SELECT " + selectcolumn + " AS " + columnas + " FROM " + tablename, conn);

        // An empty box or a lone "*" matches everything, so no filter is added.
        if (txtMatching.Text.Length > 0 && !txtMatching.Text.Equals("*")) {
          String filterValue = txtMatching.Text;
          // Only a leading and a trailing * become SQL wildcards, so "*abc*" becomes "%abc%" and
          // an inner * stays literal.
          if (filterValue.IndexOf("*") == 0)
            filterValue = "%" + filterValue.Substring(1);
          // This runs after the leading replacement, so "*abc*" first becomes "%abc*" and then
          // "%abc%", while "abc" is left unchanged and is matched exactly.
          if (filterValue.LastIndexOf("*") == (filterValue.Length - 1))
            filterValue = filterValue.Substring(0, (filterValue.Length - 1)) + "%";

          // The filtered query replaces the unfiltered one. The pattern travels as a parameter.
          da.SelectCommand.CommandText = "SELECT " + selectcolumn + " AS " + columnas + " FROM " + tablename + " WHERE " + wherecolumn + " LIKE @filter";
          da.SelectCommand.Parameters.Add(new SAPParameter("@filter", filterValue));
        }
        int maxResults;
        // Text that doesn't parse, such as "ten", adds no LIMIT. Trim lets " 50 " count as 50. The
        // LIMIT is appended last, after any WHERE clause.
        if (!txtMaxResults.Text.Equals("") && int.TryParse(txtMaxResults.Text.Trim(), out maxResults))
          da.SelectCommand.CommandText += " LIMIT " + maxResults;

        DataTable finalResult = new DataTable();
        // The column name matches the SELECT alias, so dRow[columnas] below finds the value.
        finalResult.Columns.Add(columnas);

        DataTable dt1 = new DataTable();
        conn.Open();
        da.Fill(dt1);

        // Distinct compares the anonymous objects by their col1 value, so a value returned by
        // several rows is shown only once.
        var distinctRows = dt1.Rows.Cast<DataRow>().Select(dRow => new { col1 = dRow[columnas] }).Distinct();
        foreach (var row in distinctRows) {
          finalResult.Rows.Add(row.col1);
        }


        dgvResults.DataSource = finalResult;
        // The catch block resets the cursor too, because finally only closes the connection.
        Cursor = Cursors.Default;
      }
      catch (Exception ex) {
        Cursor = Cursors.Default;
        MessageBox.Show(ex.Message, "Error");
      }
      finally {
        // This also runs when Open or Fill throws.
        conn.Close();
      }
    }

    private void btnExit_Click(object sender, EventArgs e) {
      // With more than one cell selected, the form stays open. With zero or one selected it
      // closes, and SelectedValue then returns "" or that cell's value.
      if (dgvResults.SelectedCells != null && dgvResults.SelectedCells.Count > 1) {
        MessageBox.Show("Please select only one result.", "Error");
      }
      else
        this.Close();
    }

    #endregion

    #region Windows Form Designer

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.dgvResults = new System.Windows.Forms.DataGridView();
      this.txtMatching = new System.Windows.Forms.TextBox();
      this.lblMatching = new System.Windows.Forms.Label();
      this.lblMaxResults = new System.Windows.Forms.Label();
      this.txtMaxResults = new System.Windows.Forms.TextBox();
      this.btnExit = new System.Windows.Forms.Button();
      this.btnSearchTables = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.dgvResults)).BeginInit();
      this.SuspendLayout();
      // 
      // dgvResults
      // 
      this.dgvResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.dgvResults.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.dgvResults.Location = new System.Drawing.Point(13, 69);
      this.dgvResults.Name = "dgvResults";
      this.dgvResults.Size = new System.Drawing.Size(417, 246);
      this.dgvResults.TabIndex = 0;
      // 
      // txtMatching
      // 
      this.txtMatching.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.txtMatching.Location = new System.Drawing.Point(138, 12);
      this.txtMatching.Name = "txtMatching";
      this.txtMatching.Size = new System.Drawing.Size(292, 20);
      this.txtMatching.TabIndex = 1;
      this.txtMatching.Text = "*";
      // 
      // lblMatching
      // 
      this.lblMatching.AutoSize = true;
      this.lblMatching.Location = new System.Drawing.Point(12, 15);
      this.lblMatching.Name = "lblMatching";
      this.lblMatching.Size = new System.Drawing.Size(120, 13);
      this.lblMatching.TabIndex = 2;
      this.lblMatching.Text = "Table Names Matching:";
      // 
      // lblMaxResults
      // 
      this.lblMaxResults.AutoSize = true;
      this.lblMaxResults.Location = new System.Drawing.Point(12, 46);
      this.lblMaxResults.Name = "lblMaxResults";
      this.lblMaxResults.Size = new System.Drawing.Size(92, 13);
      this.lblMaxResults.TabIndex = 3;
      this.lblMaxResults.Text = "Maximum Results:";
      // 
      // txtMaxResults
      // 
      this.txtMaxResults.Location = new System.Drawing.Point(138, 43);
      this.txtMaxResults.Name = "txtMaxResults";
      this.txtMaxResults.Size = new System.Drawing.Size(88, 20);
      this.txtMaxResults.TabIndex = 4;
      this.txtMaxResults.Text = "1000";
      this.txtMaxResults.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      // 
      // btnExit
      // 
      this.btnExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnExit.Location = new System.Drawing.Point(374, 328);
      this.btnExit.Name = "btnExit";
      this.btnExit.Size = new System.Drawing.Size(56, 23);
      this.btnExit.TabIndex = 5;
      this.btnExit.Text = "OK";
      this.btnExit.UseVisualStyleBackColor = true;
      this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
      // 
      // btnSearchTables
      // 
      this.btnSearchTables.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.btnSearchTables.Location = new System.Drawing.Point(333, 41);
      this.btnSearchTables.Name = "btnSearchTables";
      this.btnSearchTables.Size = new System.Drawing.Size(97, 23);
      this.btnSearchTables.TabIndex = 6;
      this.btnSearchTables.Text = "Search Tables";
      this.btnSearchTables.UseVisualStyleBackColor = true;
      this.btnSearchTables.Click += new System.EventHandler(this.btnSearchTables_Click);
      // 
      // SearchForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(442, 358);
      this.Controls.Add(this.btnSearchTables);
      this.Controls.Add(this.btnExit);
      this.Controls.Add(this.txtMaxResults);
      this.Controls.Add(this.lblMaxResults);
      this.Controls.Add(this.lblMatching);
      this.Controls.Add(this.txtMatching);
      this.Controls.Add(this.dgvResults);
      this.MinimumSize = new System.Drawing.Size(458, 396);
      this.Name = "SearchForm";
      this.Text = "Search Tables";
      ((System.ComponentModel.ISupportInitialize)(this.dgvResults)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
