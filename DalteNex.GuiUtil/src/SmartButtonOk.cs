using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DalteNex.GuiUtil
{
	/// <summary>
	/// Button preset to return DialogResult.OK, so it closes a modal form when clicked.
	/// </summary>
	public class SmartButtonOk : Button
	{
		private System.ComponentModel.IContainer components;

		public SmartButtonOk()
		{
			InitializeComponent();
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();

			this.DialogResult = DialogResult.OK;
			this.Name = "buttonOk";
			this.Size = new System.Drawing.Size(96, 23);
			this.Text = "&OK";
		}
		#endregion
	}
}
