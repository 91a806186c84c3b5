/*
 * A fixed-size modal dialog asks for one line of text. Show sets the title, the description and
 * the starting text, runs the form over parent and copies the box back into value only on OK. The
 * constructor is private, so Show is the only way in, and its using block disposes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalteNex.GuiUtil
{
	/// <summary>
	/// Dialog asking for one line of text.
	/// </summary>
	public class Prompt : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelDescription;
		private System.Windows.Forms.TextBox textValue;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;

		private Prompt()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.labelDescription = new System.Windows.Forms.Label();
			this.textValue = new System.Windows.Forms.TextBox();
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelDescription
			// 
			this.labelDescription.Location = new System.Drawing.Point(8, 8);
			this.labelDescription.Name = "labelDescription";
			this.labelDescription.Size = new System.Drawing.Size(392, 40);
			this.labelDescription.TabIndex = 0;
			// 
			// textValue
			// 
			this.textValue.Location = new System.Drawing.Point(8, 52);
			this.textValue.Name = "textValue";
			this.textValue.Size = new System.Drawing.Size(392, 20);
			this.textValue.TabIndex = 1;
			// 
			// buttonOk
			// 
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(216, 84);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(88, 23);
			this.buttonOk.TabIndex = 2;
			this.buttonOk.Text = "&OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(312, 84);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(88, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "&Cancel";
			// 
			// Prompt
			// 
			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(408, 116);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.buttonCancel,
				this.buttonOk,
				this.textValue,
				this.labelDescription});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Prompt";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Returns true and sets value to the text entered when the user presses OK; on Cancel value
		/// is left as it was.
		/// </summary>
		public static bool Show(Form parent, string title, string description, ref string value)
		{
			using (Prompt prompt = new Prompt())
			{
				prompt.Text = title;
				prompt.labelDescription.Text = description;
				prompt.textValue.Text = value;
				// Enter presses OK and Esc presses Cancel, because these buttons are the form's
				// AcceptButton and CancelButton.
				if (prompt.ShowDialog(parent) != DialogResult.OK)
					return false;
				value = prompt.textValue.Text;
				return true;
			}
		}
	}
}
