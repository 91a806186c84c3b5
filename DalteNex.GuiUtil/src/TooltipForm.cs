using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DalteNex.GuiUtil {
	/// <summary>
	/// Form class that integrates with the Tooltip class to display tooltips on all
	/// controls within the current form.
	/// 
	/// To implement a tooltip for a given control, include the tooltip text in the
	/// AccessibleDescription property.
	/// </summary>
	public class TooltipForm : System.Windows.Forms.Form {
		private System.Windows.Forms.ToolTip toolTip;
		private System.ComponentModel.IContainer components;

		public TooltipForm() {
			this.InitializeComponent();
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.toolTip = new System.Windows.Forms.ToolTip(components);
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.Name = "TooltipForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "TooltipForm";

		}

		protected override void OnLoad(EventArgs e) {
			// Skipped in the designer so design-time forms don't register tooltips.
			if( !DesignMode ) {
				EnableTooltips(this);
			}

			base.OnLoad (e);
		}

		/// <summary>
		/// Only top-level descendants with a non-empty AccessibleDescription start a tooltip.
		/// Controls without one are searched further, so a description set on a nested control
		/// still takes effect. The form's own description is never used.
		/// </summary>
		private void EnableTooltips(Control parent) {
			foreach (Control control in parent.Controls) {
				if (control.AccessibleDescription != null && control.AccessibleDescription.Length > 0)
					EnableTooltips(control, control.AccessibleDescription);
				else
					EnableTooltips(control);
			}
		}

		/// <summary>
		/// Every descendant gets the ancestor's text, even if it has its own AccessibleDescription.
		/// </summary>
		private void EnableTooltips(Control parent, string text) {
			toolTip.SetToolTip(parent, text);
			foreach (Control control in parent.Controls) {
				EnableTooltips(control, text);
			}
		}
	}
}
