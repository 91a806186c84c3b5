/*
 * Modal dialog that edits a ReportConfigurationCollection in place: the static Edit creates the
 * form, shows it over the parent and disposes it when it closes. Add, Edit and Remove change the
 * collection at once and then refill the list box from it, so Close has nothing left to commit or
 * undo. Edit and Remove are enabled only while a list item is selected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalteNex.Reports {
	/// <summary>
	/// The list of saved configurations, with Add, Edit and Remove.
	/// </summary>
	public class ReportConfigurationList : Form {
		private ListBox listConfigurations;
		private Button buttonAdd;
		private Button buttonEdit;
		private Button buttonRemove;
		private Button buttonClose;

		private ReportConfigurationCollection _configurations;

		private ReportConfigurationList(ReportConfigurationCollection configurations) {
			_configurations = configurations;
			InitializeComponent();
			FillList();
		}

		/// <summary>
		/// Lets the user change the configurations in place, until Close.
		/// </summary>
		public static void Edit(Form parent, ReportConfigurationCollection configurations) {
			using (ReportConfigurationList form = new ReportConfigurationList(configurations)) {
				form.ShowDialog(parent);
			}
		}

		private void FillList() {
			listConfigurations.Items.Clear();
			foreach (ReportConfiguration config in _configurations) {
				listConfigurations.Items.Add(config);
			}
			// Refilling drops the selection, so both buttons stay off until the user selects an
			// item again.
			buttonEdit.Enabled = buttonRemove.Enabled = false;
		}

		private void listConfigurations_SelectedIndexChanged(object sender, EventArgs e) {
			buttonEdit.Enabled = buttonRemove.Enabled = listConfigurations.SelectedIndex >= 0;
		}

		private void buttonAdd_Click(object sender, EventArgs e) {
			ReportConfiguration config = new ReportConfiguration();
			// Only a configuration the editor confirms is added; on cancel the new object is
			// dropped.
			if (ReportConfigurationEditor.Edit(this, config)) {
				_configurations.Add(config);
				FillList();
			}
		}

		private void buttonEdit_Click(object sender, EventArgs e) {
			// Double-clicking the list also lands here, and SelectedItem can then be null, hence
			// the check.
			ReportConfiguration config = (ReportConfiguration) listConfigurations.SelectedItem;
			if (config != null && ReportConfigurationEditor.Edit(this, config)) {
				FillList();
			}
		}

		private void buttonRemove_Click(object sender, EventArgs e) {
			ReportConfiguration config = (ReportConfiguration) listConfigurations.SelectedItem;
			if (config != null && MessageBox.Show(this, "Remove the configuration \"" + config + "\"?\n\nIts data stays in the database.", "Remove Configuration", MessageBoxButtons.YesNo) == DialogResult.Yes) {
				_configurations.Remove(config);
				FillList();
			}
		}

		private void InitializeComponent() {
			this.listConfigurations = new ListBox();
			this.buttonAdd = new Button();
			this.buttonEdit = new Button();
			this.buttonRemove = new Button();
			this.buttonClose = new Button();
			this.SuspendLayout();

			this.listConfigurations.Location = new Point(12, 12);
			this.listConfigurations.Size = new Size(360, 200);
			this.listConfigurations.SelectedIndexChanged += new EventHandler(this.listConfigurations_SelectedIndexChanged);
			this.listConfigurations.DoubleClick += new EventHandler(this.buttonEdit_Click);

			this.buttonAdd.Text = "&Add...";
			this.buttonAdd.Location = new Point(384, 12);
			this.buttonAdd.Size = new Size(90, 25);
			this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
			this.buttonEdit.Text = "&Edit...";
			this.buttonEdit.Location = new Point(384, 43);
			this.buttonEdit.Size = new Size(90, 25);
			this.buttonEdit.Click += new EventHandler(this.buttonEdit_Click);
			this.buttonRemove.Text = "&Remove";
			this.buttonRemove.Location = new Point(384, 74);
			this.buttonRemove.Size = new Size(90, 25);
			this.buttonRemove.Click += new EventHandler(this.buttonRemove_Click);
			this.buttonClose.Text = "Close";
			this.buttonClose.DialogResult = DialogResult.OK;
			this.buttonClose.Location = new Point(384, 187);
			this.buttonClose.Size = new Size(90, 25);

			this.AcceptButton = this.buttonClose;
			this.CancelButton = this.buttonClose;
			this.ClientSize = new Size(486, 224);
			this.Controls.AddRange(new Control[] { this.listConfigurations, this.buttonAdd, this.buttonEdit, this.buttonRemove, this.buttonClose });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Report Configurations";
			this.ResumeLayout(false);
		}
	}
}
