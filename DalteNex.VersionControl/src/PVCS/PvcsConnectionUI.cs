/*
 * Editor panel for a PVCS connection that moves its settings between a StringHash and text boxes.
 * SetFromConnection copies the parameters in and turns the ';'-joined path map into one line per
 * mapping. GetConnection collects the boxes into a new StringHash, joins the non-blank map lines
 * with ';' and assigns the hash to a new PvcsConnection. Only edits to the project path
 * revalidate, enabling the ConnectionEditor's OK button while that path is non-blank.
 */
using System;
using System.Windows.Forms;

using DalteNex.GuiUtil;
using DalteNex.Util;

namespace DalteNex.VersionControl.PVCS
{
	/// <summary>
	/// Settings panel for the PVCS credentials, project, PCLI executable and the server-to-local
	/// path mapping. OK stays disabled while the project path is empty.
	/// </summary>
	public class PvcsConnectionUI : System.Windows.Forms.UserControl, IConnectionEditor
	{
		private System.Windows.Forms.Label labelUsername;
		private System.Windows.Forms.TextBox textBoxUsername;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.Label labelProjectPath;
		private System.Windows.Forms.TextBox textBoxProjectPath;
		private System.Windows.Forms.Button buttonBrowseProjectPath;
		private System.Windows.Forms.Label labelWorkspace;
		private System.Windows.Forms.TextBox textBoxWorkspace;
		private System.Windows.Forms.Label labelPcliPath;
		private System.Windows.Forms.TextBox textBoxPcliPath;
		private System.Windows.Forms.Button buttonBrowsePcliPath;
		private System.Windows.Forms.Label labelPathMap;
		private System.Windows.Forms.TextBox textBoxPathMap;
		private System.ComponentModel.Container components = null;

		public PvcsConnectionUI()
		{
			InitializeComponent();
		}

		public void SetToDefaults()
		{
		}

		public bool SetEnabledness()
		{
			MyValidate();
			return true;
		}

		public void SetFromConnection(IProviderConnectionParameters connection)
		{
			StringHash p = connection.Parameters;
			// Values go in unchanged; a null value shows as empty text.
			textBoxUsername.Text = p["username"];
			textBoxPassword.Text = p["password"];
			textBoxProjectPath.Text = p["projectpath"];
			textBoxWorkspace.Text = p["workspace"];
			textBoxPcliPath.Text = p["pclipath"];
			// The stored map joins its "server->local" pairs with ';'; the box shows one per line.
			textBoxPathMap.Lines = (p["pathmap"] == null) ? new string[0] :
				p["pathmap"].Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
		}

		public IProviderConnectionParameters GetConnection()
		{
			StringHash p = new StringHash();
			p["username"] = textBoxUsername.Text.Trim();
			// The password alone is stored untrimmed.
			p["password"] = textBoxPassword.Text;
			p["projectpath"] = textBoxProjectPath.Text.Trim();
			p["workspace"] = textBoxWorkspace.Text.Trim();
			p["pclipath"] = textBoxPcliPath.Text.Trim();
			string map = string.Empty;
			// Example: the lines " A->B ", "" and "C->D" give "A->B;C->D"; blank lines are
			// dropped, and a ';' goes only between entries.
			foreach (string line in textBoxPathMap.Lines)
			{
				if (line.Trim().Length > 0)
				{
					// A line that itself contains ';' comes back as separate lines after
					// SetFromConnection splits on it.
					map += ((map.Length > 0) ? ";" : string.Empty) + line.Trim();
				}
			}
			p["pathmap"] = map;
			// The connection is filled only through its Parameters property.
			PvcsConnection connection = new PvcsConnection();
			connection.Parameters = p;
			return connection;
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
			this.labelUsername = new System.Windows.Forms.Label();
			this.textBoxUsername = new System.Windows.Forms.TextBox();
			this.labelPassword = new System.Windows.Forms.Label();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.labelProjectPath = new System.Windows.Forms.Label();
			this.textBoxProjectPath = new System.Windows.Forms.TextBox();
			this.buttonBrowseProjectPath = new System.Windows.Forms.Button();
			this.labelWorkspace = new System.Windows.Forms.Label();
			this.textBoxWorkspace = new System.Windows.Forms.TextBox();
			this.labelPcliPath = new System.Windows.Forms.Label();
			this.textBoxPcliPath = new System.Windows.Forms.TextBox();
			this.buttonBrowsePcliPath = new System.Windows.Forms.Button();
			this.labelPathMap = new System.Windows.Forms.Label();
			this.textBoxPathMap = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// labelUsername
			// 
			this.labelUsername.Location = new System.Drawing.Point(8, 8);
			this.labelUsername.Name = "labelUsername";
			this.labelUsername.Size = new System.Drawing.Size(128, 23);
			this.labelUsername.TabIndex = 0;
			this.labelUsername.Text = "Username:";
			this.labelUsername.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxUsername
			// 
			this.textBoxUsername.Location = new System.Drawing.Point(144, 8);
			this.textBoxUsername.Name = "textBoxUsername";
			this.textBoxUsername.Size = new System.Drawing.Size(144, 23);
			this.textBoxUsername.TabIndex = 1;
			// 
			// labelPassword
			// 
			this.labelPassword.Location = new System.Drawing.Point(296, 8);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size(104, 23);
			this.labelPassword.TabIndex = 2;
			this.labelPassword.Text = "Password:";
			this.labelPassword.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(408, 8);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new System.Drawing.Size(144, 23);
			this.textBoxPassword.TabIndex = 3;
			// 
			// labelProjectPath
			// 
			this.labelProjectPath.Location = new System.Drawing.Point(8, 40);
			this.labelProjectPath.Name = "labelProjectPath";
			this.labelProjectPath.Size = new System.Drawing.Size(128, 23);
			this.labelProjectPath.TabIndex = 4;
			this.labelProjectPath.Text = "Project path:";
			this.labelProjectPath.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxProjectPath
			// 
			this.textBoxProjectPath.Location = new System.Drawing.Point(144, 40);
			this.textBoxProjectPath.Name = "textBoxProjectPath";
			this.textBoxProjectPath.Size = new System.Drawing.Size(312, 23);
			this.textBoxProjectPath.TabIndex = 5;
			this.textBoxProjectPath.TextChanged += new System.EventHandler(this.textBoxProjectPath_TextChanged);
			// 
			// buttonBrowseProjectPath
			// 
			this.buttonBrowseProjectPath.Location = new System.Drawing.Point(464, 40);
			this.buttonBrowseProjectPath.Name = "buttonBrowseProjectPath";
			this.buttonBrowseProjectPath.Size = new System.Drawing.Size(88, 23);
			this.buttonBrowseProjectPath.TabIndex = 6;
			this.buttonBrowseProjectPath.Text = "Browse...";
			this.buttonBrowseProjectPath.Click += new System.EventHandler(this.buttonBrowseProjectPath_Click);
			// 
			// labelWorkspace
			// 
			this.labelWorkspace.Location = new System.Drawing.Point(8, 72);
			this.labelWorkspace.Name = "labelWorkspace";
			this.labelWorkspace.Size = new System.Drawing.Size(128, 23);
			this.labelWorkspace.TabIndex = 7;
			this.labelWorkspace.Text = "Workspace:";
			this.labelWorkspace.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxWorkspace
			// 
			this.textBoxWorkspace.Location = new System.Drawing.Point(144, 72);
			this.textBoxWorkspace.Name = "textBoxWorkspace";
			this.textBoxWorkspace.Size = new System.Drawing.Size(312, 23);
			this.textBoxWorkspace.TabIndex = 8;
			// 
			// labelPcliPath
			// 
			this.labelPcliPath.Location = new System.Drawing.Point(8, 104);
			this.labelPcliPath.Name = "labelPcliPath";
			this.labelPcliPath.Size = new System.Drawing.Size(128, 23);
			this.labelPcliPath.TabIndex = 9;
			this.labelPcliPath.Text = "PCLI executable:";
			this.labelPcliPath.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxPcliPath
			// 
			this.textBoxPcliPath.Location = new System.Drawing.Point(144, 104);
			this.textBoxPcliPath.Name = "textBoxPcliPath";
			this.textBoxPcliPath.Size = new System.Drawing.Size(312, 23);
			this.textBoxPcliPath.TabIndex = 10;
			// 
			// buttonBrowsePcliPath
			// 
			this.buttonBrowsePcliPath.Location = new System.Drawing.Point(464, 104);
			this.buttonBrowsePcliPath.Name = "buttonBrowsePcliPath";
			this.buttonBrowsePcliPath.Size = new System.Drawing.Size(88, 23);
			this.buttonBrowsePcliPath.TabIndex = 11;
			this.buttonBrowsePcliPath.Text = "Browse...";
			this.buttonBrowsePcliPath.Click += new System.EventHandler(this.buttonBrowsePcliPath_Click);
			// 
			// labelPathMap
			// 
			this.labelPathMap.Location = new System.Drawing.Point(8, 136);
			this.labelPathMap.Name = "labelPathMap";
			this.labelPathMap.Size = new System.Drawing.Size(128, 40);
			this.labelPathMap.TabIndex = 12;
			this.labelPathMap.Text = "Path mapping (server->local):";
			this.labelPathMap.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// textBoxPathMap
			// 
			this.textBoxPathMap.Location = new System.Drawing.Point(144, 136);
			this.textBoxPathMap.Multiline = true;
			this.textBoxPathMap.Name = "textBoxPathMap";
			this.textBoxPathMap.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxPathMap.Size = new System.Drawing.Size(408, 88);
			this.textBoxPathMap.TabIndex = 13;
			// 
			// PvcsConnectionUI
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		this.labelUsername,
																		this.textBoxUsername,
																		this.labelPassword,
																		this.textBoxPassword,
																		this.labelProjectPath,
																		this.textBoxProjectPath,
																		this.buttonBrowseProjectPath,
																		this.labelWorkspace,
																		this.textBoxWorkspace,
																		this.labelPcliPath,
																		this.textBoxPcliPath,
																		this.buttonBrowsePcliPath,
																		this.labelPathMap,
																		this.textBoxPathMap});
			this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "PvcsConnectionUI";
			this.Size = new System.Drawing.Size(568, 240);
			this.ResumeLayout(false);
		}

		#endregion

		#region Event handlers

		private void textBoxProjectPath_TextChanged(object sender, System.EventArgs e)
		{
			MyValidate();
		}

		private void buttonBrowseProjectPath_Click(object sender, System.EventArgs e)
		{
			// A null result from the chooser means no choice, and the box keeps its text.
			string path = Pickers.DirectoryChooser(ParentForm, "Select the PVCS project directory", textBoxProjectPath.Text);
			if (path != null)
			{
				textBoxProjectPath.Text = path;
			}
		}

		private void buttonBrowsePcliPath_Click(object sender, System.EventArgs e)
		{
			// Unlike the project path browser, this picker is not seeded with the current text.
			string path = Pickers.OpenFile(ParentForm, "Select the PCLI executable", null, null, null);
			if (path != null)
			{
				textBoxPcliPath.Text = path;
			}
		}

		#endregion

		private void MyValidate()
		{
			// Until the panel sits in the connection editor there is no OK button to set.
			ConnectionEditor editor = ParentForm as ConnectionEditor;
			if (editor != null)
			{
				// Only the project path gates OK; username, password and PCLI path may stay empty.
				editor.buttonOk.Enabled = (textBoxProjectPath.Text.Trim().Length > 0);
			}
		}
	}
}
