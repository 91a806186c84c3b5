/*
 * Shows the connections in Provider.KnownProviders in a fixed dialog, in one of two modes. Pick
 * shows OK and returns the selected Provider, while Edit hides OK and only offers Add, Edit and
 * Remove. List row i is always KnownProviders[i], so the selection index doubles as the provider
 * index. Every change rebuilds the list through FillList, which restores the selection and then
 * recomputes which buttons are enabled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// The list of known version control connections, with Add, Edit and Remove. Pick also
	/// returns the one the user chose.
	/// </summary>
	public class VersionControlList : Form
	{
		private Label labelPrompt;
		private ListBox listProviders;
		private Button buttonAdd;
		private Button buttonEdit;
		private Button buttonRemove;
		private Button buttonOk;
		private Button buttonCancel;

		private VersionControlList(string prompt, bool pick)
		{
			InitializeComponent();
			// Only a null prompt is replaced by the default heading.
			labelPrompt.Text = prompt == null ? "Version control connections:" : prompt;
			buttonOk.Visible = pick;
			// In edit mode the Cancel button is labelled Close, but it still returns
			// DialogResult.Cancel.
			buttonCancel.Text = pick ? "&Cancel" : "Close";
			FillList(null);
		}

		/// <summary>
		/// Returns the chosen connection, or null on Cancel.
		/// </summary>
		public static Provider Pick(Form parent, string prompt)
		{
			// The using block disposes the form, so SelectedProvider is read inside it while the
			// list still exists.
			using (VersionControlList form = new VersionControlList(prompt, true))
			{
				if (form.ShowDialog(parent) != DialogResult.OK)
					return null;
				return form.SelectedProvider;
			}
		}

		/// <summary>
		/// Lets the user change the known connections, until Close.
		/// </summary>
		public static void Edit(Form parent)
		{
			using (VersionControlList form = new VersionControlList(null, false))
			{
				form.ShowDialog(parent);
			}
		}

		/// <summary>
		/// This relies on rows having been added in KnownProviders order; an index of -1 (no
		/// selection) maps to null.
		/// </summary>
		private Provider SelectedProvider
		{
			get
			{
				if (listProviders.SelectedIndex < 0)
					return null;
				return Provider.KnownProviders[listProviders.SelectedIndex];
			}
		}

		private void FillList(Provider select)
		{
			listProviders.Items.Clear();
			foreach (Provider provider in Provider.KnownProviders)
			{
				listProviders.Items.Add(string.Format("[{0}] {1}", provider.Name, provider.Connection.DisplayString));
			}
			// IndexOf gives -1 for a provider that is not in the list, which leaves nothing
			// selected, as a null argument does.
			listProviders.SelectedIndex = select == null ? -1 : Provider.KnownProviders.IndexOf(select);
			// This is called directly so the buttons match the new selection whether or not
			// SelectedIndexChanged fired.
			RedoEnabledness(null, null);
		}

		private void RedoEnabledness(object sender, EventArgs e)
		{
			// OK, Edit and Remove need a selected row; Add stays enabled throughout.
			buttonOk.Enabled = buttonEdit.Enabled = buttonRemove.Enabled = listProviders.SelectedIndex >= 0;
		}

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			Provider provider = Provider.AddProvider(this);
			if (provider != null)
				FillList(provider);
		}

		private void buttonEdit_Click(object sender, EventArgs e)
		{
			Provider provider = SelectedProvider;
			if (provider != null)
			{
				provider = Provider.EditProvider(this, provider);
				if (provider != null)
					FillList(provider);
			}
		}

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			Provider provider = SelectedProvider;
			// The question quotes the row text, the same "[name] connection" string the list
			// shows.
			if (provider != null && MessageBox.Show(this, "Remove the connection \"" + listProviders.SelectedItem + "\"?",
				"Remove Connection", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				Provider.RemoveProvider(provider);
				// With nothing selected afterwards, OK, Edit and Remove become disabled.
				FillList(null);
			}
		}

		private void listProviders_DoubleClick(object sender, EventArgs e)
		{
			// OK's visibility tells the mode: in Pick a double-click on a row closes with OK, and
			// in Edit it opens that row for editing.
			if (buttonOk.Visible)
			{
				if (listProviders.SelectedIndex >= 0)
					DialogResult = DialogResult.OK;
			}
			else
				buttonEdit_Click(sender, e);
		}

		/// <summary>
		/// As AcceptButton and CancelButton, OK and Cancel also answer Enter and Escape, and their
		/// DialogResult values end ShowDialog.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelPrompt = new Label();
			this.listProviders = new ListBox();
			this.buttonAdd = new Button();
			this.buttonEdit = new Button();
			this.buttonRemove = new Button();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();

			this.labelPrompt.Location = new Point(12, 8);
			this.labelPrompt.Size = new Size(462, 32);
			this.labelPrompt.TextAlign = ContentAlignment.MiddleLeft;
			this.listProviders.Location = new Point(12, 44);
			this.listProviders.Size = new Size(360, 200);
			this.listProviders.IntegralHeight = false;
			this.listProviders.SelectedIndexChanged += new EventHandler(this.RedoEnabledness);
			this.listProviders.DoubleClick += new EventHandler(this.listProviders_DoubleClick);

			this.buttonAdd.Text = "&Add...";
			this.buttonAdd.Location = new Point(384, 44);
			this.buttonAdd.Size = new Size(90, 25);
			this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
			this.buttonEdit.Text = "&Edit...";
			this.buttonEdit.Location = new Point(384, 75);
			this.buttonEdit.Size = new Size(90, 25);
			this.buttonEdit.Click += new EventHandler(this.buttonEdit_Click);
			this.buttonRemove.Text = "&Remove";
			this.buttonRemove.Location = new Point(384, 106);
			this.buttonRemove.Size = new Size(90, 25);
			this.buttonRemove.Click += new EventHandler(this.buttonRemove_Click);
			this.buttonOk.Text = "&OK";
			this.buttonOk.DialogResult = DialogResult.OK;
			this.buttonOk.Location = new Point(384, 188);
			this.buttonOk.Size = new Size(90, 25);
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(384, 219);
			this.buttonCancel.Size = new Size(90, 25);

			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(486, 256);
			this.Controls.AddRange(new Control[] { this.labelPrompt, this.listProviders, this.buttonAdd, this.buttonEdit, this.buttonRemove, this.buttonOk, this.buttonCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Version Control Connections";
			this.ResumeLayout(false);
		}
	}
}
