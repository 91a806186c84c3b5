/*
 * Edits a Subversion connection given either as a server URL or as a local working copy, plus a
 * user name and password. SetFromConnection reads the properties of an SvnConnection directly, and
 * GetConnection builds a new one from the boxes. MyValidate enables the host editor's OK button
 * while at least one of the URL and working-copy boxes holds text, and it reruns whenever either
 * changes.
 */
using System;
using System.IO;
using System.Windows.Forms;

using DalteNex.GuiUtil;

namespace DalteNex.VersionControl.Subversion {
	/// <summary>
	/// Settings panel for the server URL or a local working copy, plus the credentials. OK stays
	/// disabled until either the URL or the working copy is filled in.
	/// </summary>
	public class SvnConnectionUI : System.Windows.Forms.UserControl, IConnectionEditor {
		private System.Windows.Forms.Label labelServerUrl;
		private System.Windows.Forms.TextBox textBoxServerUrl;
		private System.Windows.Forms.Label labelLocalDir;
		private System.Windows.Forms.TextBox textBoxLocalDir;
		private System.Windows.Forms.Button buttonBrowseLocalDir;
		private System.Windows.Forms.Label labelLocalDirHelp;
		private System.Windows.Forms.Label labelUserName;
		private System.Windows.Forms.TextBox textBoxUserName;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.ComponentModel.Container components = null;

		public SvnConnectionUI() {
			InitializeComponent();
		}

		public void SetToDefaults() {
		}

		public bool SetEnabledness() {
			MyValidate();
			return true;
		}

		public void SetFromConnection(IProviderConnectionParameters connection) {
			// The fields are read directly because the stored password is encoded.
			SvnConnection svn = (SvnConnection)connection;
			textBoxServerUrl.Text = svn.ServerUrl;
			textBoxLocalDir.Text = svn.LocalCheckoutDirectory;
			textBoxUserName.Text = svn.UserName;
			textBoxPassword.Text = svn.Password;
		}

		/// <summary>
		/// A working copy takes precedence: its server URL is read from the working copy, and the URL
		/// field is then ignored.
		/// </summary>
		public IProviderConnectionParameters GetConnection() {
			// Only the working-copy and URL texts are trimmed; the user name and password are
			// passed as typed. With both boxes filled, e.g. a URL and C:\wc, this branch is taken
			// and the URL text is not used.
			string localDir = textBoxLocalDir.Text.Trim();
			if (localDir.Length > 0) {
				return new SvnConnection(new DirectoryInfo(localDir), textBoxUserName.Text, textBoxPassword.Text);
			}
			return new SvnConnection(textBoxServerUrl.Text.Trim(), textBoxUserName.Text, textBoxPassword.Text);
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent() {
			this.labelServerUrl = new System.Windows.Forms.Label();
			this.textBoxServerUrl = new System.Windows.Forms.TextBox();
			this.labelLocalDir = new System.Windows.Forms.Label();
			this.textBoxLocalDir = new System.Windows.Forms.TextBox();
			this.buttonBrowseLocalDir = new System.Windows.Forms.Button();
			this.labelLocalDirHelp = new System.Windows.Forms.Label();
			this.labelUserName = new System.Windows.Forms.Label();
			this.textBoxUserName = new System.Windows.Forms.TextBox();
			this.labelPassword = new System.Windows.Forms.Label();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// labelServerUrl
			// 
			this.labelServerUrl.Location = new System.Drawing.Point(8, 8);
			this.labelServerUrl.Name = "labelServerUrl";
			this.labelServerUrl.Size = new System.Drawing.Size(128, 23);
			this.labelServerUrl.TabIndex = 0;
			this.labelServerUrl.Text = "Server URL:";
			this.labelServerUrl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxServerUrl
			// 
			this.textBoxServerUrl.Location = new System.Drawing.Point(144, 8);
			this.textBoxServerUrl.Name = "textBoxServerUrl";
			this.textBoxServerUrl.Size = new System.Drawing.Size(408, 23);
			this.textBoxServerUrl.TabIndex = 1;
			this.textBoxServerUrl.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			// 
			// labelLocalDir
			// 
			this.labelLocalDir.Location = new System.Drawing.Point(8, 48);
			this.labelLocalDir.Name = "labelLocalDir";
			this.labelLocalDir.Size = new System.Drawing.Size(128, 23);
			this.labelLocalDir.TabIndex = 2;
			this.labelLocalDir.Text = "Working copy:";
			this.labelLocalDir.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxLocalDir
			// 
			this.textBoxLocalDir.Location = new System.Drawing.Point(144, 48);
			this.textBoxLocalDir.Name = "textBoxLocalDir";
			this.textBoxLocalDir.Size = new System.Drawing.Size(312, 23);
			this.textBoxLocalDir.TabIndex = 3;
			this.textBoxLocalDir.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			// 
			// buttonBrowseLocalDir
			// 
			this.buttonBrowseLocalDir.Location = new System.Drawing.Point(464, 48);
			this.buttonBrowseLocalDir.Name = "buttonBrowseLocalDir";
			this.buttonBrowseLocalDir.Size = new System.Drawing.Size(88, 23);
			this.buttonBrowseLocalDir.TabIndex = 4;
			this.buttonBrowseLocalDir.Text = "Browse...";
			this.buttonBrowseLocalDir.Click += new System.EventHandler(this.buttonBrowseLocalDir_Click);
			// 
			// labelLocalDirHelp
			// 
			this.labelLocalDirHelp.Location = new System.Drawing.Point(144, 72);
			this.labelLocalDirHelp.Name = "labelLocalDirHelp";
			this.labelLocalDirHelp.Size = new System.Drawing.Size(408, 32);
			this.labelLocalDirHelp.TabIndex = 5;
			this.labelLocalDirHelp.Text = "Optional; when given, the server URL is read from the working copy";
			// 
			// labelUserName
			// 
			this.labelUserName.Location = new System.Drawing.Point(8, 112);
			this.labelUserName.Name = "labelUserName";
			this.labelUserName.Size = new System.Drawing.Size(128, 23);
			this.labelUserName.TabIndex = 6;
			this.labelUserName.Text = "User name:";
			this.labelUserName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxUserName
			// 
			this.textBoxUserName.Location = new System.Drawing.Point(144, 112);
			this.textBoxUserName.Name = "textBoxUserName";
			this.textBoxUserName.Size = new System.Drawing.Size(192, 23);
			this.textBoxUserName.TabIndex = 7;
			// 
			// labelPassword
			// 
			this.labelPassword.Location = new System.Drawing.Point(8, 144);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size(128, 23);
			this.labelPassword.TabIndex = 8;
			this.labelPassword.Text = "Password:";
			this.labelPassword.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(144, 144);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new System.Drawing.Size(192, 23);
			this.textBoxPassword.TabIndex = 9;
			// 
			// SvnConnectionUI
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		this.labelServerUrl,
																		this.textBoxServerUrl,
																		this.labelLocalDir,
																		this.textBoxLocalDir,
																		this.buttonBrowseLocalDir,
																		this.labelLocalDirHelp,
																		this.labelUserName,
																		this.textBoxUserName,
																		this.labelPassword,
																		this.textBoxPassword});
			this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "SvnConnectionUI";
			this.Size = new System.Drawing.Size(568, 240);
			this.ResumeLayout(false);
		}

		#endregion

		#region Event handlers

		private void textBox_TextChanged(object sender, System.EventArgs e) {
			MyValidate();
		}

		private void buttonBrowseLocalDir_Click(object sender, System.EventArgs e) {
			// The chooser opens at the current box text. A null result leaves the box unchanged,
			// and a chosen folder sets Text, which revalidates through TextChanged.
			string localDir = Pickers.DirectoryChooser(ParentForm, "Select the Subversion working copy", textBoxLocalDir.Text);
			if (localDir != null) {
				textBoxLocalDir.Text = localDir;
			}
		}

		#endregion

		private void MyValidate() {
			// Until the panel sits in the connection editor there is no OK button to set.
			ConnectionEditor editor = ParentForm as ConnectionEditor;
			if (editor != null) {
				// Either box alone is enough; OK is disabled only when both trim to empty.
				editor.buttonOk.Enabled = (textBoxServerUrl.Text.Trim().Length > 0) || (textBoxLocalDir.Text.Trim().Length > 0);
			}
		}
	}
}
