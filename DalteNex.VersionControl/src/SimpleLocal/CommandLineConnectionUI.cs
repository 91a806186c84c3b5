/*
 * Edits the load-head and commit commands of a CommandLineConnection. SetFromConnection fills the
 * two boxes from the loadHead and commit parameters, and GetConnection builds a new connection
 * from their trimmed text. MyValidate enables the host editor's OK button while both boxes are
 * non-empty.
 */
using System;
using System.Windows.Forms;

namespace DalteNex.VersionControl.SimpleLocal {
	/// <summary>
	/// Settings panel for the two user commands of CommandLineConnection. OK stays disabled until
	/// both are filled in.
	/// </summary>
	public class CommandLineConnectionUI : System.Windows.Forms.UserControl, IConnectionEditor {
		private System.Windows.Forms.Label labelLoadHead;
		private System.Windows.Forms.TextBox textBoxLoadHead;
		private System.Windows.Forms.Label labelLoadHeadHelp;
		private System.Windows.Forms.Label labelCommit;
		private System.Windows.Forms.TextBox textBoxCommit;
		private System.Windows.Forms.Label labelCommitHelp;

		public CommandLineConnectionUI() {
			InitializeComponent();
		}

		public void SetToDefaults() {
		}

		public bool SetEnabledness() {
			MyValidate();
			return true;
		}

		public void SetFromConnection(IProviderConnectionParameters connection) {
			string v = connection.Parameters["loadHead"];
			// A missing parameter shows as an empty box.
			textBoxLoadHead.Text = (v == null) ? string.Empty : v;
			v = connection.Parameters["commit"];
			textBoxCommit.Text = (v == null) ? string.Empty : v;
		}

		public IProviderConnectionParameters GetConnection() {
			return new CommandLineConnection(textBoxLoadHead.Text.Trim(), textBoxCommit.Text.Trim());
		}

		#region Component Designer generated code

		private void InitializeComponent() {
			this.labelLoadHead = new System.Windows.Forms.Label();
			this.textBoxLoadHead = new System.Windows.Forms.TextBox();
			this.labelLoadHeadHelp = new System.Windows.Forms.Label();
			this.labelCommit = new System.Windows.Forms.Label();
			this.textBoxCommit = new System.Windows.Forms.TextBox();
			this.labelCommitHelp = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labelLoadHead
			// 
			this.labelLoadHead.Location = new System.Drawing.Point(8, 8);
			this.labelLoadHead.Name = "labelLoadHead";
			this.labelLoadHead.Size = new System.Drawing.Size(128, 23);
			this.labelLoadHead.TabIndex = 0;
			this.labelLoadHead.Text = "Load-head command:";
			this.labelLoadHead.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxLoadHead
			// 
			this.textBoxLoadHead.Location = new System.Drawing.Point(144, 8);
			this.textBoxLoadHead.Name = "textBoxLoadHead";
			this.textBoxLoadHead.Size = new System.Drawing.Size(408, 23);
			this.textBoxLoadHead.TabIndex = 1;
			this.textBoxLoadHead.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			// 
			// labelLoadHeadHelp
			// 
			this.labelLoadHeadHelp.Location = new System.Drawing.Point(144, 32);
			this.labelLoadHeadHelp.Name = "labelLoadHeadHelp";
			this.labelLoadHeadHelp.Size = new System.Drawing.Size(408, 48);
			this.labelLoadHeadHelp.TabIndex = 2;
			this.labelLoadHeadHelp.Text = "Writes the checked-in version of %LOCALFILE% (run in its folder) to %OUTPUTPATH%";
			// 
			// labelCommit
			// 
			this.labelCommit.Location = new System.Drawing.Point(8, 88);
			this.labelCommit.Name = "labelCommit";
			this.labelCommit.Size = new System.Drawing.Size(128, 23);
			this.labelCommit.TabIndex = 3;
			this.labelCommit.Text = "Commit command:";
			this.labelCommit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxCommit
			// 
			this.textBoxCommit.Location = new System.Drawing.Point(144, 88);
			this.textBoxCommit.Name = "textBoxCommit";
			this.textBoxCommit.Size = new System.Drawing.Size(408, 23);
			this.textBoxCommit.TabIndex = 4;
			this.textBoxCommit.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			// 
			// labelCommitHelp
			// 
			this.labelCommitHelp.Location = new System.Drawing.Point(144, 112);
			this.labelCommitHelp.Name = "labelCommitHelp";
			this.labelCommitHelp.Size = new System.Drawing.Size(408, 48);
			this.labelCommitHelp.TabIndex = 5;
			this.labelCommitHelp.Text = "Checks in %PATHS% (relative to their common folder, where it runs) with the comment %COMMENT%";
			// 
			// CommandLineConnectionUI
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		this.labelLoadHead,
																		this.textBoxLoadHead,
																		this.labelLoadHeadHelp,
																		this.labelCommit,
																		this.textBoxCommit,
																		this.labelCommitHelp});
			this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "CommandLineConnectionUI";
			this.Size = new System.Drawing.Size(568, 240);
			this.ResumeLayout(false);
		}

		#endregion

		/// <summary>
		/// Both boxes share this handler, so an edit to either reruns the check.
		/// </summary>
		private void textBox_TextChanged(object sender, System.EventArgs e) {
			MyValidate();
		}

		private void MyValidate() {
			// Until the panel sits in the connection editor there is no OK button to set.
			ConnectionEditor editor = ParentForm as ConnectionEditor;
			if (editor != null) {
				// Both boxes must hold more than whitespace; a filled load-head command with a
				// blank commit command keeps OK disabled.
				editor.buttonOk.Enabled = textBoxLoadHead.Text.Trim().Length > 0 && textBoxCommit.Text.Trim().Length > 0;
			}
		}
	}
}
