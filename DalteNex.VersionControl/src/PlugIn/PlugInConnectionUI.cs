/*
 * Edits the single scriptPath setting of a plug-in connection. SetFromConnection loads it, and
 * GetConnection wraps the trimmed text in a new PlugInConnection. MyValidate enables the host
 * editor's OK button only while the trimmed path is non-empty, and it reruns on every edit.
 */
using System;
using System.Windows.Forms;

using DalteNex.GuiUtil;

namespace DalteNex.VersionControl.PlugIn {
	/// <summary>
	/// Settings panel for the plug-in's XML configuration file, whose folder also holds the
	/// scripts. OK stays disabled while the path is empty.
	/// </summary>
	public class PlugInConnectionUI : System.Windows.Forms.UserControl, IConnectionEditor {
		private System.Windows.Forms.Label labelScriptPath;
		private System.Windows.Forms.TextBox textBoxScriptPath;
		private System.Windows.Forms.Button buttonBrowseScriptPath;
		private System.Windows.Forms.Label labelScriptPathHelp;
		private System.ComponentModel.Container components = null;

		public PlugInConnectionUI() {
			InitializeComponent();
		}

		public void SetToDefaults() {
		}

		public bool SetEnabledness() {
			MyValidate();
			return true;
		}

		public void SetFromConnection(IProviderConnectionParameters connection) {
			string v = connection.Parameters["scriptPath"];
			// A missing scriptPath shows as an empty box, which leaves OK disabled.
			textBoxScriptPath.Text = (v == null) ? string.Empty : v;
		}

		public IProviderConnectionParameters GetConnection() {
			return new PlugInConnection(textBoxScriptPath.Text.Trim());
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent() {
			this.labelScriptPath = new System.Windows.Forms.Label();
			this.textBoxScriptPath = new System.Windows.Forms.TextBox();
			this.buttonBrowseScriptPath = new System.Windows.Forms.Button();
			this.labelScriptPathHelp = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labelScriptPath
			// 
			this.labelScriptPath.Location = new System.Drawing.Point(8, 8);
			this.labelScriptPath.Name = "labelScriptPath";
			this.labelScriptPath.Size = new System.Drawing.Size(128, 23);
			this.labelScriptPath.TabIndex = 0;
			this.labelScriptPath.Text = "Configuration file:";
			this.labelScriptPath.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxScriptPath
			// 
			this.textBoxScriptPath.Location = new System.Drawing.Point(144, 8);
			this.textBoxScriptPath.Name = "textBoxScriptPath";
			this.textBoxScriptPath.Size = new System.Drawing.Size(312, 23);
			this.textBoxScriptPath.TabIndex = 1;
			this.textBoxScriptPath.TextChanged += new System.EventHandler(this.textBoxScriptPath_TextChanged);
			// 
			// buttonBrowseScriptPath
			// 
			this.buttonBrowseScriptPath.Location = new System.Drawing.Point(464, 8);
			this.buttonBrowseScriptPath.Name = "buttonBrowseScriptPath";
			this.buttonBrowseScriptPath.Size = new System.Drawing.Size(88, 23);
			this.buttonBrowseScriptPath.TabIndex = 2;
			this.buttonBrowseScriptPath.Text = "Browse...";
			this.buttonBrowseScriptPath.Click += new System.EventHandler(this.buttonBrowseScriptPath_Click);
			// 
			// labelScriptPathHelp
			// 
			this.labelScriptPathHelp.Location = new System.Drawing.Point(144, 32);
			this.labelScriptPathHelp.Name = "labelScriptPathHelp";
			this.labelScriptPathHelp.Size = new System.Drawing.Size(408, 32);
			this.labelScriptPathHelp.TabIndex = 3;
			this.labelScriptPathHelp.Text = "The plug-in's XML configuration; its scripts must be in the same folder";
			// 
			// PlugInConnectionUI
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		this.labelScriptPath,
																		this.textBoxScriptPath,
																		this.buttonBrowseScriptPath,
																		this.labelScriptPathHelp});
			this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "PlugInConnectionUI";
			this.Size = new System.Drawing.Size(568, 240);
			this.ResumeLayout(false);
		}

		#endregion

		#region Event handlers

		private void textBoxScriptPath_TextChanged(object sender, System.EventArgs e) {
			MyValidate();
		}

		private void buttonBrowseScriptPath_Click(object sender, System.EventArgs e) {
			// A null result leaves the box as it was. A chosen path sets Text, which raises
			// TextChanged and so revalidates.
			string path = Pickers.OpenFile(ParentForm, "Select the plug-in configuration file", "XML", "xml", null);
			if (path != null) {
				textBoxScriptPath.Text = path;
			}
		}

		#endregion

		private void MyValidate() {
			// Until the panel sits in the connection editor there is no OK button to set.
			ConnectionEditor editor = ParentForm as ConnectionEditor;
			if (editor != null) {
				// A path with surrounding spaces still counts, but a box holding only spaces does
				// not.
				editor.buttonOk.Enabled = (textBoxScriptPath.Text.Trim().Length > 0);
			}
		}
	}
}
