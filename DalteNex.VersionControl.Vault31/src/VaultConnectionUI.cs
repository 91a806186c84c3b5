/*
 * Editor panel that loads a Vault connection's parameters into text boxes and builds a new
 * VaultConnection from them. Whenever the host or repository text changes, it enables or disables
 * the hosting form's accept button. The List button builds a connection from the current, unsaved
 * values and asks it for a repository name, then puts the choice back into the repository box.
 */
using System;
using System.Windows.Forms;

using DalteNex.Util;

namespace DalteNex.VersionControl.Vault31
{
	/// <summary>
	/// Settings panel for the Vault server, login, repository and SSL. "List..." logs in with the
	/// entered values and lets the user pick one of the server's repositories.
	/// </summary>
	public class VaultConnectionUI : System.Windows.Forms.UserControl, IConnectionEditor
	{
		private System.Windows.Forms.Label labelHost;
		private System.Windows.Forms.TextBox textBoxHost;
		private System.Windows.Forms.CheckBox checkBoxSsl;
		private System.Windows.Forms.Label labelUsername;
		private System.Windows.Forms.TextBox textBoxUsername;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.Label labelRepository;
		private System.Windows.Forms.TextBox textBoxRepository;
		private System.Windows.Forms.Button buttonList;
		private System.ComponentModel.Container components = null;

		public VaultConnectionUI()
		{
			InitializeComponent();
		}

		public void SetToDefaults()
		{
		}

		public bool SetEnabledness()
		{
			// Always returns true; its only effect is refreshing the OK button.
			MyValidate();
			return true;
		}

		public void SetFromConnection(IProviderConnectionParameters connection)
		{
			StringHash p = connection.Parameters;
			// A null value shows as an empty box.
			textBoxHost.Text = (p["host"] == null) ? string.Empty : p["host"];
			textBoxUsername.Text = (p["username"] == null) ? string.Empty : p["username"];
			// The stored password is encoded.
			textBoxPassword.Text = ByteForm.DecodeStringOrClearText(p["password"]);
			textBoxRepository.Text = (p["repository"] == null) ? string.Empty : p["repository"];
			// Checked only when the stored value equals bool.TrueString, "True"; any other value
			// or a null leaves it unchecked.
			checkBoxSsl.Checked = (p["ssl"] == true.ToString());
		}

		public IProviderConnectionParameters GetConnection()
		{
			// The password is passed as typed; the other fields are trimmed.
			return new VaultConnection(textBoxUsername.Text.Trim(), textBoxPassword.Text,
				textBoxHost.Text.Trim(), textBoxRepository.Text.Trim(), checkBoxSsl.Checked);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.labelHost = new System.Windows.Forms.Label();
			this.textBoxHost = new System.Windows.Forms.TextBox();
			this.checkBoxSsl = new System.Windows.Forms.CheckBox();
			this.labelUsername = new System.Windows.Forms.Label();
			this.textBoxUsername = new System.Windows.Forms.TextBox();
			this.labelPassword = new System.Windows.Forms.Label();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.labelRepository = new System.Windows.Forms.Label();
			this.textBoxRepository = new System.Windows.Forms.TextBox();
			this.buttonList = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelHost
			// 
			this.labelHost.Location = new System.Drawing.Point(8, 8);
			this.labelHost.Name = "labelHost";
			this.labelHost.Size = new System.Drawing.Size(128, 23);
			this.labelHost.TabIndex = 0;
			this.labelHost.Text = "Vault server:";
			this.labelHost.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxHost
			// 
			this.textBoxHost.Location = new System.Drawing.Point(144, 8);
			this.textBoxHost.Name = "textBoxHost";
			this.textBoxHost.Size = new System.Drawing.Size(280, 23);
			this.textBoxHost.TabIndex = 1;
			this.textBoxHost.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			// 
			// checkBoxSsl
			// 
			this.checkBoxSsl.Location = new System.Drawing.Point(440, 8);
			this.checkBoxSsl.Name = "checkBoxSsl";
			this.checkBoxSsl.Size = new System.Drawing.Size(112, 23);
			this.checkBoxSsl.TabIndex = 2;
			this.checkBoxSsl.Text = "Use SSL";
			// 
			// labelUsername
			// 
			this.labelUsername.Location = new System.Drawing.Point(8, 40);
			this.labelUsername.Name = "labelUsername";
			this.labelUsername.Size = new System.Drawing.Size(128, 23);
			this.labelUsername.TabIndex = 3;
			this.labelUsername.Text = "Username:";
			this.labelUsername.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxUsername
			// 
			this.textBoxUsername.Location = new System.Drawing.Point(144, 40);
			this.textBoxUsername.Name = "textBoxUsername";
			this.textBoxUsername.Size = new System.Drawing.Size(192, 23);
			this.textBoxUsername.TabIndex = 4;
			// 
			// labelPassword
			// 
			this.labelPassword.Location = new System.Drawing.Point(8, 72);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size(128, 23);
			this.labelPassword.TabIndex = 5;
			this.labelPassword.Text = "Password:";
			this.labelPassword.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(144, 72);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new System.Drawing.Size(192, 23);
			this.textBoxPassword.TabIndex = 6;
			// 
			// labelRepository
			// 
			this.labelRepository.Location = new System.Drawing.Point(8, 104);
			this.labelRepository.Name = "labelRepository";
			this.labelRepository.Size = new System.Drawing.Size(128, 23);
			this.labelRepository.TabIndex = 7;
			this.labelRepository.Text = "Repository:";
			this.labelRepository.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxRepository
			// 
			this.textBoxRepository.Location = new System.Drawing.Point(144, 104);
			this.textBoxRepository.Name = "textBoxRepository";
			this.textBoxRepository.Size = new System.Drawing.Size(280, 23);
			this.textBoxRepository.TabIndex = 8;
			this.textBoxRepository.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			// 
			// buttonList
			// 
			this.buttonList.Location = new System.Drawing.Point(440, 104);
			this.buttonList.Name = "buttonList";
			this.buttonList.Size = new System.Drawing.Size(88, 23);
			this.buttonList.TabIndex = 9;
			this.buttonList.Text = "List...";
			this.buttonList.Click += new System.EventHandler(this.buttonList_Click);
			// 
			// VaultConnectionUI
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.labelHost,
																		  this.textBoxHost,
																		  this.checkBoxSsl,
																		  this.labelUsername,
																		  this.textBoxUsername,
																		  this.labelPassword,
																		  this.textBoxPassword,
																		  this.labelRepository,
																		  this.textBoxRepository,
																		  this.buttonList});
			this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "VaultConnectionUI";
			this.Size = new System.Drawing.Size(568, 240);
			this.ResumeLayout(false);
		}

		#endregion

		#region Event handlers

		private void textBox_TextChanged(object sender, System.EventArgs e)
		{
			MyValidate();
		}

		private void MyValidate()
		{
			// Until the panel sits in the connection editor there is no OK button to set; the
			// editor's AcceptButton is its OK button.
			Button ok = (ParentForm == null) ? null : ParentForm.AcceptButton as Button;
			if (ok != null)
			{
				// Username is not required, and a host or repository of only spaces counts as
				// empty.
				ok.Enabled = (textBoxHost.Text.Trim().Length > 0) && (textBoxRepository.Text.Trim().Length > 0);
			}
		}

		private void buttonList_Click(object sender, System.EventArgs e)
		{
			try
			{
				string repository = ((VaultConnection)GetConnection()).GetRepositoryNameFromUserDialog(ParentForm, textBoxRepository.Text.Trim());
				// A null result leaves the box unchanged; login or lookup errors are shown in a
				// message box instead.
				if (repository != null)
				{
					textBoxRepository.Text = repository;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ParentForm, ex.Message, "Vault Repositories");
			}
		}

		#endregion
	}
}
