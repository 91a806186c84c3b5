/*
 * The main window offers three buttons. Configure calls Main.Configure, Update runs
 * DatabaseUpdate.Update over Main.Configurations, and Exit closes the form. Both action handlers
 * catch every exception and show it through PromptMessage, so a failure never escapes a click
 * handler. The listOnly flag given to the constructor is passed to every update.
 */
using System;
using System.Windows.Forms;
using DalteNex.GuiUtil;
using DalteNex.Util;

namespace DalteNex.Reports {
	/// <summary>
	/// The main window of the server application: configure, update the database, exit.
	/// </summary>
	public class MainMenu : Form {
		private Button buttonConfigure;
		private Button buttonUpdate;
		private Button buttonExit;

		/// <summary>
		/// Passed on to the update: only write the list of files to scan.
		/// </summary>
		private bool _listOnly;

		public MainMenu(bool listOnly) {
			_listOnly = listOnly;
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.buttonConfigure = new Button();
			this.buttonUpdate = new Button();
			this.buttonExit = new Button();
			this.SuspendLayout();
			// 
			// buttonConfigure
			// 
			this.buttonConfigure.Location = new System.Drawing.Point(12, 12);
			this.buttonConfigure.Name = "buttonConfigure";
			this.buttonConfigure.Size = new System.Drawing.Size(200, 30);
			this.buttonConfigure.Text = "&Configure...";
			this.buttonConfigure.Click += new EventHandler(this.buttonConfigure_Click);
			// 
			// buttonUpdate
			// 
			this.buttonUpdate.Location = new System.Drawing.Point(12, 48);
			this.buttonUpdate.Name = "buttonUpdate";
			this.buttonUpdate.Size = new System.Drawing.Size(200, 30);
			this.buttonUpdate.Text = "&Update Database";
			this.buttonUpdate.Click += new EventHandler(this.buttonUpdate_Click);
			// 
			// buttonExit
			// 
			this.buttonExit.Location = new System.Drawing.Point(12, 84);
			this.buttonExit.Name = "buttonExit";
			this.buttonExit.Size = new System.Drawing.Size(200, 30);
			this.buttonExit.Text = "E&xit";
			this.buttonExit.Click += new EventHandler(this.buttonExit_Click);
			// 
			// MainMenu
			// 
			this.ClientSize = new System.Drawing.Size(224, 126);
			this.Controls.Add(this.buttonConfigure);
			this.Controls.Add(this.buttonUpdate);
			this.Controls.Add(this.buttonExit);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "MainMenu";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = Product.Current.Name;
			this.ResumeLayout(false);
		}

		private void buttonConfigure_Click(object sender, EventArgs e) {
			try {
				Main.Configure(this);
			} catch (Exception ex) {
				PromptMessage.ShowError("Configuring " + Product.Current.Name, ex);
			}
		}

		private void buttonUpdate_Click(object sender, EventArgs e) {
			try {
				DatabaseUpdate.Update(this, Main.Configurations, true, _listOnly);
			} catch (Exception ex) {
				PromptMessage.ShowError("Updating Database", ex);
			}
		}

		private void buttonExit_Click(object sender, EventArgs e) {
			Close();
		}
	}
}
