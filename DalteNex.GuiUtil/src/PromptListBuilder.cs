/*
 * Shows a modal dialog with two sorted, multi-select list boxes in which the user moves items left
 * and right, then writes the accepted contents back into the caller's lists. Run and RunFromTo
 * fill both boxes, call ShowDialog and copy the boxes back only when OK closes the dialog. The
 * arrow buttons and double-clicks all go through TransferItems. The selection handlers keep at
 * most one box selected at a time and call UpdateUI so each arrow is enabled only when its source
 * box has a selection.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;

using DalteNex.GuiUtil;

namespace DalteNex.GuiUtil {
	/// <summary>
	/// Dialog for moving items between an available list and a selected list.
	/// </summary>
	public class PromptListBuilder : System.Windows.Forms.Form {
		protected System.Windows.Forms.Panel panelActions;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;
		protected System.Windows.Forms.Label labelHeader;
		private System.Windows.Forms.Panel panelMain;
		public System.Windows.Forms.ListBox listLeft;
		public System.Windows.Forms.ListBox listRight;
		protected System.Windows.Forms.Button buttonLeftToRight;
		protected System.Windows.Forms.Label labelLeftHeader;
		protected System.Windows.Forms.Label labelRightHeader;
		protected System.Windows.Forms.Button buttonRightToLeft;
		private System.ComponentModel.Container components;

		public PromptListBuilder() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.panelActions = new System.Windows.Forms.Panel();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOk = new System.Windows.Forms.Button();
			this.labelHeader = new System.Windows.Forms.Label();
			this.panelMain = new System.Windows.Forms.Panel();
			this.buttonRightToLeft = new System.Windows.Forms.Button();
			this.labelRightHeader = new System.Windows.Forms.Label();
			this.labelLeftHeader = new System.Windows.Forms.Label();
			this.buttonLeftToRight = new System.Windows.Forms.Button();
			this.listRight = new System.Windows.Forms.ListBox();
			this.listLeft = new System.Windows.Forms.ListBox();
			this.panelActions.SuspendLayout();
			this.panelMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelActions
			// 
			this.panelActions.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.buttonCancel,
				this.buttonOk});
			this.panelActions.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelActions.Location = new System.Drawing.Point(0, 335);
			this.panelActions.Name = "panelActions";
			this.panelActions.Size = new System.Drawing.Size(506, 40);
			this.panelActions.TabIndex = 0;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(392, 8);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(104, 23);
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "&Cancel";
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(272, 8);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(104, 23);
			this.buttonOk.TabIndex = 0;
			this.buttonOk.Text = "&OK";
			// 
			// labelHeader
			// 
			this.labelHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.labelHeader.Name = "labelHeader";
			this.labelHeader.Size = new System.Drawing.Size(506, 32);
			this.labelHeader.TabIndex = 1;
			this.labelHeader.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panelMain
			// 
			this.panelMain.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.buttonRightToLeft,
				this.labelRightHeader,
				this.labelLeftHeader,
				this.buttonLeftToRight,
				this.listRight,
				this.listLeft});
			this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelMain.Location = new System.Drawing.Point(0, 32);
			this.panelMain.Name = "panelMain";
			this.panelMain.Size = new System.Drawing.Size(506, 303);
			this.panelMain.TabIndex = 2;
			// 
			// buttonRightToLeft
			// 
			this.buttonRightToLeft.Enabled = false;
			this.buttonRightToLeft.Location = new System.Drawing.Point(233, 160);
			this.buttonRightToLeft.Name = "buttonRightToLeft";
			this.buttonRightToLeft.Size = new System.Drawing.Size(40, 23);
			this.buttonRightToLeft.TabIndex = 5;
			this.buttonRightToLeft.Text = "<---";
			this.buttonRightToLeft.Click += new System.EventHandler(this.buttonRightToLeft_Click);
			// 
			// labelRightHeader
			// 
			this.labelRightHeader.Location = new System.Drawing.Point(280, 8);
			this.labelRightHeader.Name = "labelRightHeader";
			this.labelRightHeader.Size = new System.Drawing.Size(216, 16);
			this.labelRightHeader.TabIndex = 4;
			// 
			// labelLeftHeader
			// 
			this.labelLeftHeader.Location = new System.Drawing.Point(8, 8);
			this.labelLeftHeader.Name = "labelLeftHeader";
			this.labelLeftHeader.Size = new System.Drawing.Size(216, 16);
			this.labelLeftHeader.TabIndex = 3;
			// 
			// buttonLeftToRight
			// 
			this.buttonLeftToRight.Enabled = false;
			this.buttonLeftToRight.Location = new System.Drawing.Point(232, 112);
			this.buttonLeftToRight.Name = "buttonLeftToRight";
			this.buttonLeftToRight.Size = new System.Drawing.Size(40, 23);
			this.buttonLeftToRight.TabIndex = 2;
			this.buttonLeftToRight.Text = "--->";
			this.buttonLeftToRight.Click += new System.EventHandler(this.buttonLeftToRight_Click);
			// 
			// listRight
			// 
			this.listRight.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listRight.IntegralHeight = false;
			this.listRight.Location = new System.Drawing.Point(280, 24);
			this.listRight.Name = "listRight";
			this.listRight.ScrollAlwaysVisible = true;
			this.listRight.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.listRight.Size = new System.Drawing.Size(215, 272);
			this.listRight.Sorted = true;
			this.listRight.TabIndex = 1;
			this.listRight.DoubleClick += new System.EventHandler(this.RightDoubleClick);
			this.listRight.SelectedIndexChanged += new System.EventHandler(this.RightSelectionChanged);
			// 
			// listLeft
			// 
			this.listLeft.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listLeft.IntegralHeight = false;
			this.listLeft.Location = new System.Drawing.Point(8, 24);
			this.listLeft.Name = "listLeft";
			this.listLeft.ScrollAlwaysVisible = true;
			this.listLeft.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.listLeft.Size = new System.Drawing.Size(215, 272);
			this.listLeft.Sorted = true;
			this.listLeft.TabIndex = 0;
			this.listLeft.DoubleClick += new System.EventHandler(this.LeftDoubleClick);
			this.listLeft.SelectedIndexChanged += new System.EventHandler(this.LeftSelectionChanged);
			// 
			// PromptListBuilder
			// 
			this.AcceptButton = this.buttonOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(506, 375);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.panelMain,
				this.labelHeader,
				this.panelActions});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PromptListBuilder";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.panelActions.ResumeLayout(false);
			this.panelMain.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Left box gets fullList minus selectedList; right box gets selectedList. For example,
		/// full {A,B,C} and selected {B} show left {A,C} and right {B}; moving A right and pressing
		/// OK makes selectedList {A,B}. Cancel leaves selectedList untouched.
		/// </summary>
		public bool Run(Form parent, string windowTitle, string windowHeader, string leftHeader, string rightHeader, IList fullList, IList selectedList) {
			this.Text = windowTitle;
			labelHeader.Text = windowHeader;
			labelLeftHeader.Text = leftHeader;
			labelRightHeader.Text = rightHeader;

			foreach( object item in fullList )
				if( !selectedList.Contains(item) )
					listLeft.Items.Add(item);

			// Items of selectedList absent from fullList still appear on the right and survive OK.
			foreach( object item in selectedList )
				listRight.Items.Add(item);

			if( ShowDialog(parent) == DialogResult.OK ) {
				selectedList.Clear();

				// Because listRight is Sorted, selectedList comes back in the box's sorted order,
				// not the caller's order.
				foreach( object item in listRight.Items )
					selectedList.Add(item);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Unlike Run, no filtering: both boxes are loaded as given, and on OK both lists are
		/// rewritten from the boxes.
		/// </summary>
		public bool RunFromTo(Form parent, string windowTitle, string windowHeader, string leftHeader, string rightHeader, IList fromList, IList toList) {
			this.Text = windowTitle;
			labelHeader.Text = windowHeader;
			labelLeftHeader.Text = leftHeader;
			labelRightHeader.Text = rightHeader;

			foreach( object item in fromList )
				listLeft.Items.Add(item);

			foreach( object item in toList )
				listRight.Items.Add(item);

			if( ShowDialog(parent) == DialogResult.OK ) {
				fromList.Clear();

				foreach( object item in listLeft.Items )
					fromList.Add(item);

				toList.Clear();

				foreach( object item in listRight.Items )
					toList.Add(item);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Updates the left/right transfer button availability
		/// </summary>
		protected void UpdateUI() {
			buttonLeftToRight.Enabled = (listLeft.SelectedIndices.Count > 0);
			buttonRightToLeft.Enabled = (listRight.SelectedIndices.Count > 0);
		}

		#region Event Handlers

		/// <summary>
		/// Event handler for selecting items in the left list.
		/// 
		/// Updates available transfer actions, and clears the selection in the
		/// right list, favoring selections in the left list.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void LeftSelectionChanged(object sender, System.EventArgs e) {
			// Clearing the other box raises its SelectedIndexChanged, but its count is then zero,
			// so it does not clear this box back.
			if( listLeft.SelectedIndices.Count > 0 )
				listRight.SelectedIndex = -1;

			UpdateUI();
		}

		/// <summary>
		/// Event handler for selecting items in the right list.
		/// 
		/// Updates available transfer actions, and clears the selection in the
		/// left list, favoring selections in the right list.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void RightSelectionChanged(object sender, System.EventArgs e) {
			if( listRight.SelectedIndices.Count > 0 )
				listLeft.SelectedIndex = -1;

			UpdateUI();
		}

		private void buttonLeftToRight_Click(object sender, System.EventArgs e) {
			TransferItems(listLeft, listRight);
		}

		private void buttonRightToLeft_Click(object sender, System.EventArgs e) {
			TransferItems(listRight, listLeft);
		}

		/// <summary>
		/// Transfers selected items from one list to another
		/// </summary>
		/// <param name="from">ListBox to pull items from</param>
		/// <param name="to">ListBox to push items to</param>
		protected void TransferItems(ListBox from, ListBox to) {
			// Copying first matters because removing from Items changes the live SelectedItems
			// collection, which cannot be enumerated while it is modified.
			ArrayList temp = new ArrayList(from.SelectedItems);

			foreach( object item in temp ) {
				to.Items.Add(item);
				// Remove drops the first equal item, so with duplicates it may not be the selected
				// instance.
				from.Items.Remove(item);
			}

			// Buttons are refreshed because the moved items leave the source box with no
			// selection.
			UpdateUI();
		}

		/// <summary>
		/// Moves all selected items from source to target when the
		/// source list's items are double-clicked
		/// </summary>
		private void LeftDoubleClick(object sender, System.EventArgs e) {
			// With MultiExtended selection, a double-click moves the whole current selection, not
			// just the clicked item.
			TransferItems(listLeft, listRight);
		}

		/// <summary>
		/// Moves all selected items from source to target when the
		/// source list's items are double-clicked
		/// </summary>
		private void RightDoubleClick(object sender, System.EventArgs e) {
			TransferItems(listRight, listLeft);
		}
		#endregion
	}
}
