/*
 * Serves as the settings panel for the local file system. It shows one centered help label, built
 * in the constructor, and has no fields to load or save.
 */
using System;
using System.Windows.Forms;

namespace DalteNex.VersionControl.SimpleLocal {
	/// <summary>
	/// Settings panel for the local file system, which has nothing to set.
	/// </summary>
	public class LocalFileConnectionUI : System.Windows.Forms.UserControl, IConnectionEditor {
		private System.Windows.Forms.Label labelHelp;

		public LocalFileConnectionUI() {
			this.labelHelp = new System.Windows.Forms.Label();
			this.labelHelp.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelHelp.Text = "Files are read directly from the local disk; there is nothing to configure.";
			this.labelHelp.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.Controls.Add(this.labelHelp);
			this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "LocalFileConnectionUI";
			this.Size = new System.Drawing.Size(568, 240);
		}

		public void SetToDefaults() {
		}

		/// <summary>
		/// Always returns false and never touches the host editor's OK button.
		/// </summary>
		public bool SetEnabledness() {
			return false;
		}

		public void SetFromConnection(IProviderConnectionParameters connection) {
		}

		public IProviderConnectionParameters GetConnection() {
			// Returns a fresh connection on every call, whatever was loaded before.
			return new LocalFileConnection();
		}
	}
}
