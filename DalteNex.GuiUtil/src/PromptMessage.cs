/*
 * Shows a modal message window with a read-only scrolling text box, an OK button and an optional
 * second button labelled by the caller. Show, ShowError and ShowCustom all go through Run, which
 * builds a fresh form, fills it and returns true only when the dialog closes with
 * DialogResult.Yes, the result wired to the custom button. ShowError also logs the full exception
 * before showing only its message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DalteNex.Util;

namespace DalteNex.GuiUtil
{
	/// <summary>
	/// Message box with an OK button and, optionally, one more button labelled by the caller.
	/// </summary>
	public class PromptMessage : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox textMessage;
		private System.Windows.Forms.Panel panelActions;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCustom;

		/// <summary>
		/// Private, so windows are made only through the static methods.
		/// </summary>
		private PromptMessage()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.textMessage = new System.Windows.Forms.TextBox();
			this.panelActions = new System.Windows.Forms.Panel();
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonCustom = new System.Windows.Forms.Button();
			this.panelActions.SuspendLayout();
			this.SuspendLayout();
			// 
			// textMessage
			// 
			this.textMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textMessage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textMessage.Multiline = true;
			this.textMessage.Name = "textMessage";
			this.textMessage.ReadOnly = true;
			this.textMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textMessage.TabStop = false;
			// 
			// panelActions
			// 
			this.panelActions.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.buttonCustom,
				this.buttonOk});
			this.panelActions.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelActions.Name = "panelActions";
			this.panelActions.Size = new System.Drawing.Size(408, 40);
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(312, 8);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(88, 23);
			this.buttonOk.TabIndex = 0;
			this.buttonOk.Text = "&OK";
			// 
			// buttonCustom
			// 
			this.buttonCustom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCustom.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.buttonCustom.Location = new System.Drawing.Point(192, 8);
			this.buttonCustom.Name = "buttonCustom";
			this.buttonCustom.Size = new System.Drawing.Size(112, 23);
			this.buttonCustom.TabIndex = 1;
			this.buttonCustom.Visible = false;
			// 
			// PromptMessage
			// 
			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonOk;
			this.ClientSize = new System.Drawing.Size(408, 160);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.textMessage,
				this.panelActions});
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PromptMessage";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.panelActions.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Shows the message; a non-null customButton adds that button. Returns true only when the
		/// custom button was pressed.
		/// </summary>
		private static bool Run(string title, string customButton, string message)
		{
			using (PromptMessage prompt = new PromptMessage())
			{
				prompt.Text = title;
				// Lines splits on '\n' so the breaks show on every platform.
				prompt.textMessage.Lines = message.Replace("\r\n", "\n").Split('\n');
				if (customButton != null)
				{
					prompt.buttonCustom.Text = customButton;
					prompt.buttonCustom.Visible = true;
				}
				// OK is both accept and cancel button, so Enter, Escape and OK all give OK; only
				// the custom button yields Yes.
				return prompt.ShowDialog() == DialogResult.Yes;
			}
		}

		public static void Show(string title, string message)
		{
			Run(title, null, message);
		}

		/// <summary>
		/// Logs the whole exception and shows its message.
		/// </summary>
		public static void ShowError(string title, Exception e)
		{
			Log.Write(LogLevel.Error, "{0}: {1}", title, e);
			Run(title, null, e.Message);
		}

		/// <summary>
		/// Shows the formatted message with OK and the customButton; true when customButton was
		/// pressed.
		/// </summary>
		public static bool ShowCustom(string title, string customButton, string format, params object[] args)
		{
			// Literal braces in format must be doubled, or string.Format throws FormatException.
			return Run(title, customButton, string.Format(format, args));
		}
	}
}
