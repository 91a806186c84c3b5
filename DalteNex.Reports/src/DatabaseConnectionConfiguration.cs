/*
 * A modal dialog chooses between an ODBC data source and a named PostgreSQL database. Show copies
 * an existing configuration into the fields and picks the radio button that matches it. After OK
 * it builds a fresh DatabaseConfiguration that holds only the fields of the chosen kind.
 * SetEnabledness is wired to both radio buttons and keeps only the chosen kind's fields editable.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalteNex.Data;
using DalteNex.Util;

namespace DalteNex.Reports {
	/// <summary>
	/// The database dialog: an ODBC data source (with user, password and extra parameters), or a
	/// PostgreSQL database reached through the standard DalteNex driver.
	/// </summary>
	public class DatabaseConnectionConfiguration : Form {
		private RadioButton radioOdbc;
		private RadioButton radioPostgres;
		private ComboBox comboDsn;
		private TextBox textUsername;
		private TextBox textPassword;
		private TextBox textParameters;
		private TextBox textPostgresDatabase;
		private Button buttonOk;
		private Button buttonCancel;

		private DatabaseConnectionConfiguration() {
			InitializeComponent();
			// The data sources known to ODBC are offered; a name can also be typed.
			try {
				foreach (string dsn in OdbcProvider.GetOdbcDataSources().Keys) {
					comboDsn.Items.Add(dsn);
				}
			} catch (Exception e) {
				Log.Write(LogLevel.Warning, "Could not list the ODBC data sources: {0}", e);
			}
		}

		/// <summary>
		/// Edits a copy of config; returns the new configuration, or null on cancel.
		/// </summary>
		public static DatabaseConfiguration Show(Form parent, DatabaseConfiguration config) {
			using (DatabaseConnectionConfiguration form = new DatabaseConnectionConfiguration()) {
				if (config != null) {
					form.comboDsn.Text = config.OdbcDsn;
					form.textUsername.Text = config.OdbcUsername;
					form.textPassword.Text = config.OdbcPassword;
					form.textParameters.Text = config.OdbcConnectionParameters;
					form.textPostgresDatabase.Text = config.PostgresDatabase;
					// PostgreSQL is preselected only when the DSN is empty and a database name is
					// set; when both are set, ODBC wins.
					form.radioPostgres.Checked = config.OdbcDsn.Length == 0 && config.PostgresDatabase.Length > 0;
				}
				form.radioOdbc.Checked = !form.radioPostgres.Checked;
				// This is called directly so that the enabled fields match the radios even if
				// neither assignment above raised CheckedChanged.
				form.SetEnabledness(null, null);

				if (form.ShowDialog(parent) != DialogResult.OK) {
					return null;
				}

				// Only the chosen kind's fields are copied; the others keep
				// DatabaseConfiguration's defaults. The DSN and the database name are trimmed, but
				// the credentials and parameters are not.
				DatabaseConfiguration result = new DatabaseConfiguration();
				if (form.radioOdbc.Checked) {
					result.OdbcDsn = form.comboDsn.Text.Trim();
					result.OdbcUsername = form.textUsername.Text;
					result.OdbcPassword = form.textPassword.Text;
					result.OdbcConnectionParameters = form.textParameters.Text;
				} else {
					result.PostgresDatabase = form.textPostgresDatabase.Text.Trim();
				}
				return result;
			}
		}

		private void SetEnabledness(object sender, EventArgs e) {
			comboDsn.Enabled = textUsername.Enabled = textPassword.Enabled = textParameters.Enabled = radioOdbc.Checked;
			textPostgresDatabase.Enabled = radioPostgres.Checked;
		}

		/// <summary>
		/// The label sits 3 pixels below the row top so that its text lines up with the box placed
		/// at that top.
		/// </summary>
		private Label AddLabel(string text, int top) {
			Label label = new Label();
			label.Text = text;
			label.Location = new Point(30, top + 3);
			label.Size = new Size(110, 20);
			this.Controls.Add(label);
			return label;
		}

		private void InitializeComponent() {
			this.radioOdbc = new RadioButton();
			this.radioPostgres = new RadioButton();
			this.comboDsn = new ComboBox();
			this.textUsername = new TextBox();
			this.textPassword = new TextBox();
			this.textParameters = new TextBox();
			this.textPostgresDatabase = new TextBox();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();

			this.radioOdbc.Text = "ODBC data source";
			this.radioOdbc.Location = new Point(12, 12);
			this.radioOdbc.Size = new Size(300, 20);
			this.radioOdbc.CheckedChanged += new EventHandler(this.SetEnabledness);

			AddLabel("Data source:", 38);
			this.comboDsn.Location = new Point(140, 38);
			this.comboDsn.Size = new Size(230, 21);
			AddLabel("Username:", 64);
			this.textUsername.Location = new Point(140, 64);
			this.textUsername.Size = new Size(230, 20);
			AddLabel("Password:", 90);
			this.textPassword.Location = new Point(140, 90);
			this.textPassword.Size = new Size(230, 20);
			this.textPassword.PasswordChar = '*';
			AddLabel("Parameters:", 116);
			this.textParameters.Location = new Point(140, 116);
			this.textParameters.Size = new Size(230, 20);

			this.radioPostgres.Text = "PostgreSQL database on this machine";
			this.radioPostgres.Location = new Point(12, 148);
			this.radioPostgres.Size = new Size(300, 20);
			this.radioPostgres.CheckedChanged += new EventHandler(this.SetEnabledness);

			AddLabel("Database name:", 174);
			this.textPostgresDatabase.Location = new Point(140, 174);
			this.textPostgresDatabase.Size = new Size(230, 20);

			this.buttonOk.Text = "OK";
			this.buttonOk.DialogResult = DialogResult.OK;
			this.buttonOk.Location = new Point(214, 210);
			this.buttonOk.Size = new Size(75, 25);
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(295, 210);
			this.buttonCancel.Size = new Size(75, 25);

			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(384, 247);
			this.Controls.AddRange(new Control[] {
				this.radioOdbc, this.comboDsn, this.textUsername, this.textPassword, this.textParameters,
				this.radioPostgres, this.textPostgresDatabase, this.buttonOk, this.buttonCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Database Connection";
			this.ResumeLayout(false);
		}
	}
}
