/*
 * A modal dialog edits a list of from/to path pairs shown as two-column rows. EditMapping fills
 * the rows from a StringHash. Selecting a row copies it into the two text boxes, where the user
 * edits or browses each side. Set writes the pair back once the controller accepts both sides, and
 * after OK the rows become a new StringHash. The constructor stores the controller before asking
 * it for captions.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DalteNex.Util;

namespace DalteNex.GuiUtil
{
	/// <summary>
	/// Dialog for editing a list of from/to path pairs; the controller names, browses and checks
	/// each side.
	/// </summary>
	public class PromptPathMapping : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelPrompt;
		private System.Windows.Forms.ListView listMappings;
		private System.Windows.Forms.ColumnHeader columnFrom;
		private System.Windows.Forms.ColumnHeader columnTo;
		private System.Windows.Forms.Panel panelEdit;
		private System.Windows.Forms.Label labelFrom;
		private System.Windows.Forms.TextBox textFrom;
		private System.Windows.Forms.Button buttonBrowseFrom;
		private System.Windows.Forms.Label labelTo;
		private System.Windows.Forms.TextBox textTo;
		private System.Windows.Forms.Button buttonBrowseTo;
		private System.Windows.Forms.Button buttonSet;
		private System.Windows.Forms.Button buttonRemove;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;

		private IPromptPathMappingController controller;

		private PromptPathMapping(IPromptPathMappingController controller_)
		{
			controller = controller_;
			InitializeComponent();
			// The same caption names a side's text box label and its list column.
			labelFrom.Text = columnFrom.Text = controller.GetPrompt(true);
			labelTo.Text = columnTo.Text = controller.GetPrompt(false);
		}

		private void InitializeComponent()
		{
			this.labelPrompt = new System.Windows.Forms.Label();
			this.listMappings = new System.Windows.Forms.ListView();
			this.columnFrom = new System.Windows.Forms.ColumnHeader();
			this.columnTo = new System.Windows.Forms.ColumnHeader();
			this.panelEdit = new System.Windows.Forms.Panel();
			this.labelFrom = new System.Windows.Forms.Label();
			this.textFrom = new System.Windows.Forms.TextBox();
			this.buttonBrowseFrom = new System.Windows.Forms.Button();
			this.labelTo = new System.Windows.Forms.Label();
			this.textTo = new System.Windows.Forms.TextBox();
			this.buttonBrowseTo = new System.Windows.Forms.Button();
			this.buttonSet = new System.Windows.Forms.Button();
			this.buttonRemove = new System.Windows.Forms.Button();
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.panelEdit.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelPrompt
			// 
			this.labelPrompt.Dock = System.Windows.Forms.DockStyle.Top;
			this.labelPrompt.Name = "labelPrompt";
			this.labelPrompt.Size = new System.Drawing.Size(506, 32);
			this.labelPrompt.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// listMappings
			// 
			this.listMappings.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.columnFrom,
				this.columnTo});
			this.listMappings.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listMappings.FullRowSelect = true;
			this.listMappings.HideSelection = false;
			this.listMappings.MultiSelect = false;
			this.listMappings.Name = "listMappings";
			this.listMappings.TabIndex = 0;
			this.listMappings.View = System.Windows.Forms.View.Details;
			this.listMappings.SelectedIndexChanged += new System.EventHandler(this.MappingSelected);
			// 
			// columnFrom
			// 
			this.columnFrom.Width = 250;
			// 
			// columnTo
			// 
			this.columnTo.Width = 250;
			// 
			// panelEdit
			// 
			this.panelEdit.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.labelFrom,
				this.textFrom,
				this.buttonBrowseFrom,
				this.labelTo,
				this.textTo,
				this.buttonBrowseTo,
				this.buttonSet,
				this.buttonRemove,
				this.buttonOk,
				this.buttonCancel});
			this.panelEdit.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelEdit.Name = "panelEdit";
			this.panelEdit.Size = new System.Drawing.Size(506, 104);
			// 
			// labelFrom
			// 
			this.labelFrom.Location = new System.Drawing.Point(8, 11);
			this.labelFrom.Name = "labelFrom";
			this.labelFrom.Size = new System.Drawing.Size(96, 16);
			// 
			// textFrom
			// 
			this.textFrom.Location = new System.Drawing.Point(104, 8);
			this.textFrom.Name = "textFrom";
			this.textFrom.Size = new System.Drawing.Size(288, 20);
			this.textFrom.TabIndex = 1;
			// 
			// buttonBrowseFrom
			// 
			this.buttonBrowseFrom.Location = new System.Drawing.Point(400, 7);
			this.buttonBrowseFrom.Name = "buttonBrowseFrom";
			this.buttonBrowseFrom.Size = new System.Drawing.Size(32, 23);
			this.buttonBrowseFrom.TabIndex = 2;
			this.buttonBrowseFrom.Text = "...";
			this.buttonBrowseFrom.Click += new System.EventHandler(this.buttonBrowseFrom_Click);
			// 
			// labelTo
			// 
			this.labelTo.Location = new System.Drawing.Point(8, 43);
			this.labelTo.Name = "labelTo";
			this.labelTo.Size = new System.Drawing.Size(96, 16);
			// 
			// textTo
			// 
			this.textTo.Location = new System.Drawing.Point(104, 40);
			this.textTo.Name = "textTo";
			this.textTo.Size = new System.Drawing.Size(288, 20);
			this.textTo.TabIndex = 3;
			// 
			// buttonBrowseTo
			// 
			this.buttonBrowseTo.Location = new System.Drawing.Point(400, 39);
			this.buttonBrowseTo.Name = "buttonBrowseTo";
			this.buttonBrowseTo.Size = new System.Drawing.Size(32, 23);
			this.buttonBrowseTo.TabIndex = 4;
			this.buttonBrowseTo.Text = "...";
			this.buttonBrowseTo.Click += new System.EventHandler(this.buttonBrowseTo_Click);
			// 
			// buttonSet
			// 
			this.buttonSet.Location = new System.Drawing.Point(440, 7);
			this.buttonSet.Name = "buttonSet";
			this.buttonSet.Size = new System.Drawing.Size(58, 23);
			this.buttonSet.TabIndex = 5;
			this.buttonSet.Text = "&Set";
			this.buttonSet.Click += new System.EventHandler(this.buttonSet_Click);
			// 
			// buttonRemove
			// 
			this.buttonRemove.Location = new System.Drawing.Point(440, 39);
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.Size = new System.Drawing.Size(58, 23);
			this.buttonRemove.TabIndex = 6;
			this.buttonRemove.Text = "&Remove";
			this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
			// 
			// buttonOk
			// 
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(304, 74);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(88, 23);
			this.buttonOk.TabIndex = 7;
			this.buttonOk.Text = "&OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(400, 74);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(98, 23);
			this.buttonCancel.TabIndex = 8;
			this.buttonCancel.Text = "&Cancel";
			// 
			// PromptPathMapping
			// 
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(506, 320);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.listMappings,
				this.labelPrompt,
				this.panelEdit});
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PromptPathMapping";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.panelEdit.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void MappingSelected(object sender, EventArgs e)
		{
			// This also runs when the selection is cleared; the boxes then keep their text.
			if (listMappings.SelectedItems.Count == 0)
				return;
			textFrom.Text = listMappings.SelectedItems[0].Text;
			// Every row has two subitems, because all rows are added with both a from string and a
			// to string.
			textTo.Text = listMappings.SelectedItems[0].SubItems[1].Text;
		}

		private void buttonBrowseFrom_Click(object sender, EventArgs e)
		{
			Browse(true, textFrom);
		}

		private void buttonBrowseTo_Click(object sender, EventArgs e)
		{
			Browse(false, textTo);
		}

		/// <summary>
		/// A null or empty answer from the controller leaves the text as it is.
		/// </summary>
		private void Browse(bool from, TextBox text)
		{
			string path = controller.Browse(from, text.Text);
			if (path != null && path.Length > 0)
				text.Text = path;
		}

		/// <summary>
		/// Both sides must pass the controller's check; a pair with the same from path replaces the
		/// old one.
		/// </summary>
		private void buttonSet_Click(object sender, EventArgs e)
		{
			// The to side is checked only when the from side passes, so only the first error is
			// shown.
			string error = controller.Validate(true, textFrom.Text);
			if (error == null)
				error = controller.Validate(false, textTo.Text);
			if (error != null)
			{
				MessageBox.Show(this, error, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// Matching uses exact, case-sensitive equality, so paths that differ only in case
			// become separate rows.
			foreach (ListViewItem item in listMappings.Items)
			{
				if (item.Text == textFrom.Text)
				{
					item.SubItems[1].Text = textTo.Text;
					return;
				}
			}
			// When no row matched, the pair is appended as a new row at the end.
			listMappings.Items.Add(new ListViewItem(new string[] {textFrom.Text, textTo.Text}));
		}

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			// MultiSelect is off, so at most one row is selected and removed.
			if (listMappings.SelectedItems.Count > 0)
				listMappings.Items.Remove(listMappings.SelectedItems[0]);
		}

		/// <summary>
		/// Returns the edited mapping, or null when the user cancels.
		/// </summary>
		public static StringHash EditMapping(Form parent, IPromptPathMappingController controller, string title, string prompt, StringHash map)
		{
			using (PromptPathMapping dialog = new PromptPathMapping(controller))
			{
				dialog.Text = title;
				dialog.labelPrompt.Text = prompt;
				// Pairs from map are shown as they are, without the controller's check.
				foreach (StringHash.Pair pair in map)
					dialog.listMappings.Items.Add(new ListViewItem(new string[] {pair.Key, pair.Value}));
				if (dialog.ShowDialog(parent) != DialogResult.OK)
					return null;
				// A new StringHash is built from the rows, so map itself is not changed here.
				StringHash result = new StringHash();
				foreach (ListViewItem item in dialog.listMappings.Items)
					result[item.Text] = item.SubItems[1].Text;
				return result;
			}
		}
	}
}
