/*
 * A resizable modal dialog offers a list of strings and returns the index of the one chosen. Show
 * loads the items and the preselection, runs the form over parent and reads SelectedIndex after
 * OK. A double-click on an item also closes the dialog with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalteNex.GuiUtil
{
	/// <summary>
	/// Dialog for choosing one item of a list.
	/// </summary>
	public class PromptList : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelPrompt;
		private System.Windows.Forms.ListBox listItems;
		private System.Windows.Forms.Panel panelActions;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;

		private PromptList()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.labelPrompt = new System.Windows.Forms.Label();
			this.listItems = new System.Windows.Forms.ListBox();
			this.panelActions = new System.Windows.Forms.Panel();
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.panelActions.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelPrompt
			// 
			this.labelPrompt.Dock = System.Windows.Forms.DockStyle.Top;
			this.labelPrompt.Name = "labelPrompt";
			this.labelPrompt.Size = new System.Drawing.Size(408, 32);
			this.labelPrompt.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// listItems
			// 
			this.listItems.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listItems.IntegralHeight = false;
			this.listItems.Name = "listItems";
			this.listItems.TabIndex = 0;
			this.listItems.DoubleClick += new System.EventHandler(this.ItemDoubleClick);
			// 
			// panelActions
			// 
			this.panelActions.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.buttonCancel,
				this.buttonOk});
			this.panelActions.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelActions.Name = "panelActions";
			this.panelActions.Size = new System.Drawing.Size(408, 40);
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(216, 8);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(88, 23);
			this.buttonOk.TabIndex = 1;
			this.buttonOk.Text = "&OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(312, 8);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(88, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "&Cancel";
			// 
			// PromptList
			// 
			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(408, 280);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.listItems,
				this.labelPrompt,
				this.panelActions});
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PromptList";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.panelActions.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void ItemDoubleClick(object sender, EventArgs e)
		{
			// Setting DialogResult ends ShowDialog, so a double-click closes the dialog only while
			// an item is selected.
			if (listItems.SelectedIndex >= 0)
				DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Returns the index of the chosen item, or -1 when the user cancels or chooses nothing;
		/// selectedIndex -1 preselects nothing.
		/// </summary>
		public static int Show(Form parent, string title, string prompt, string[] items, int selectedIndex)
		{
			using (PromptList dialog = new PromptList())
			{
				dialog.Text = title;
				dialog.labelPrompt.Text = prompt;
				dialog.listItems.Items.AddRange(items);
				// -1 clears the selection; any other value must lie within the items, or the
				// ListBox throws.
				dialog.listItems.SelectedIndex = selectedIndex;
				if (dialog.ShowDialog(parent) != DialogResult.OK)
					return -1;
				return dialog.listItems.SelectedIndex;
			}
		}
	}
}
