/*
 * Edits Perforce connection settings. SetFromConnection copies the port, user, decoded password
 * and client from a connection's parameter hash into the text boxes, and GetConnection builds a
 * new PerforceConnection from them. The ix flag has no box, so a field carries it from the last
 * loaded connection into the next one built; a panel never loaded builds with it false. MyValidate
 * drives the host ConnectionEditor's OK button from the port box alone and runs both on
 * SetEnabledness and on every port edit.
 */
using System;
using System.Windows.Forms;

using DalteNex.Util;

namespace DalteNex.VersionControl.Perforce {
	/// <summary>
	/// Settings panel for P4PORT, P4USER, P4PASSWD and P4CLIENT. OK stays disabled while the port
	/// is empty.
	/// </summary>
	public class PerforceConnectionUI : System.Windows.Forms.UserControl, IConnectionEditor {
		private System.Windows.Forms.Label labelPort;
		private System.Windows.Forms.TextBox textBoxPort;
		private System.Windows.Forms.Label labelUser;
		private System.Windows.Forms.TextBox textBoxUser;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.Label labelClient;
		private System.Windows.Forms.TextBox textBoxClient;
		/// <summary>
		/// InitializeComponent never fills this, so it stays null and Dispose skips it.
		/// </summary>
		private System.ComponentModel.Container components = null;

		// Not offered on this panel; an edited connection keeps its setting.
		private bool _isInternationalized = false;

		public PerforceConnectionUI () {
			InitializeComponent ();
		}

		/// <summary>
		/// Does nothing; a new panel already has empty boxes, which keeps OK disabled once
		/// validation runs.
		/// </summary>
		public void SetToDefaults () {
		}

		/// <summary>
		/// Brings the OK button in line with the current port text, then always reports true.
		/// </summary>
		public bool SetEnabledness () {
			MyValidate ();
			return true;
		}

		public void SetFromConnection (IProviderConnectionParameters connection) {
			StringHash p = connection.Parameters;
			// A null entry, such as an absent key, is shown as an empty box.
			textBoxPort.Text = (p["P4PORT"] == null) ? string.Empty : p["P4PORT"];
			textBoxUser.Text = (p["P4USER"] == null) ? string.Empty : p["P4USER"];
			// The stored password is encoded.
			textBoxPassword.Text = ByteForm.DecodeStringOrClearText (p["P4PASSWD"]);
			textBoxClient.Text = (p["P4CLIENT"] == null) ? string.Empty : p["P4CLIENT"];
			// Only the exact lowercase value yes sets the flag; Yes, an empty value or a missing
			// key leave it false.
			_isInternationalized = (p["ix"] == "yes");
		}

		public IProviderConnectionParameters GetConnection () {
			// Port, user and client are trimmed, but the password is passed as typed. For example,
			// " p4:1666 " becomes "p4:1666", while a password with a trailing space keeps it.
			return new PerforceConnection (textBoxPort.Text.Trim (), textBoxUser.Text.Trim (),
				textBoxPassword.Text, textBoxClient.Text.Trim (), _isInternationalized);
		}

		/// <summary>
		/// Disposes the container when present, then lets the base control release its child
		/// controls.
		/// </summary>
		protected override void Dispose (bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose ();
			}
			base.Dispose (disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent () {
			this.labelPort = new System.Windows.Forms.Label ();
			this.textBoxPort = new System.Windows.Forms.TextBox ();
			this.labelUser = new System.Windows.Forms.Label ();
			this.textBoxUser = new System.Windows.Forms.TextBox ();
			this.labelPassword = new System.Windows.Forms.Label ();
			this.textBoxPassword = new System.Windows.Forms.TextBox ();
			this.labelClient = new System.Windows.Forms.Label ();
			this.textBoxClient = new System.Windows.Forms.TextBox ();
			this.SuspendLayout ();
			// 
			// labelPort
			// 
			this.labelPort.Location = new System.Drawing.Point (8, 8);
			this.labelPort.Name = "labelPort";
			this.labelPort.Size = new System.Drawing.Size (128, 23);
			this.labelPort.TabIndex = 0;
			this.labelPort.Text = "Server (P4PORT):";
			this.labelPort.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxPort
			// 
			this.textBoxPort.Location = new System.Drawing.Point (144, 8);
			this.textBoxPort.Name = "textBoxPort";
			this.textBoxPort.Size = new System.Drawing.Size (280, 23);
			this.textBoxPort.TabIndex = 1;
			// Only the port box is wired to validation, since the port is the one field the OK
			// rule looks at.
			this.textBoxPort.TextChanged += new System.EventHandler (this.textBoxPort_TextChanged);
			// 
			// labelUser
			// 
			this.labelUser.Location = new System.Drawing.Point (8, 40);
			this.labelUser.Name = "labelUser";
			this.labelUser.Size = new System.Drawing.Size (128, 23);
			this.labelUser.TabIndex = 2;
			this.labelUser.Text = "User (P4USER):";
			this.labelUser.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxUser
			// 
			this.textBoxUser.Location = new System.Drawing.Point (144, 40);
			this.textBoxUser.Name = "textBoxUser";
			this.textBoxUser.Size = new System.Drawing.Size (192, 23);
			this.textBoxUser.TabIndex = 3;
			// 
			// labelPassword
			// 
			this.labelPassword.Location = new System.Drawing.Point (8, 72);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size (128, 23);
			this.labelPassword.TabIndex = 4;
			this.labelPassword.Text = "Password:";
			this.labelPassword.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point (144, 72);
			this.textBoxPassword.Name = "textBoxPassword";
			// Masks the password on screen; Text still holds the value that GetConnection passes
			// on.
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new System.Drawing.Size (192, 23);
			this.textBoxPassword.TabIndex = 5;
			// 
			// labelClient
			// 
			this.labelClient.Location = new System.Drawing.Point (8, 104);
			this.labelClient.Name = "labelClient";
			this.labelClient.Size = new System.Drawing.Size (128, 23);
			this.labelClient.TabIndex = 6;
			this.labelClient.Text = "Client (P4CLIENT):";
			this.labelClient.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxClient
			// 
			this.textBoxClient.Location = new System.Drawing.Point (144, 104);
			this.textBoxClient.Name = "textBoxClient";
			this.textBoxClient.Size = new System.Drawing.Size (192, 23);
			this.textBoxClient.TabIndex = 7;
			// 
			// PerforceConnectionUI
			// 
			this.Controls.AddRange (new System.Windows.Forms.Control[] {
																		this.labelPort,
																		this.textBoxPort,
																		this.labelUser,
																		this.textBoxUser,
																		this.labelPassword,
																		this.textBoxPassword,
																		this.labelClient,
																		this.textBoxClient});
			this.Font = new System.Drawing.Font ("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "PerforceConnectionUI";
			this.Size = new System.Drawing.Size (568, 240);
			this.ResumeLayout (false);
		}

		#endregion

		private void textBoxPort_TextChanged (object sender, System.EventArgs e) {
			MyValidate ();
		}

		private void MyValidate () {
			// Until the panel sits in the connection editor there is no OK button to set.
			ConnectionEditor editor = ParentForm as ConnectionEditor;
			if (editor != null) {
				// Whitespace counts as empty: a port of three spaces trims to length 0 and
				// disables OK. The user, password and client play no part.
				editor.buttonOk.Enabled = (textBoxPort.Text.Trim ().Length > 0);
			}
		}
	}
}
