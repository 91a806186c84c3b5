using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace DalteNex.GuiUtil
{
/// <summary>Cancel button preset to return DialogResult.Cancel.</summary>
public class SmartButtonCancel : System.Windows.Forms.Button
    {
    /// <summary>
    /// Holds designer components so Dispose can release them together.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>Create new instance of SmartButtonCancel</summary>
    public SmartButtonCancel()
        {
        // Presets DialogResult to Cancel, so a click closes a modal form with Cancel without any
        // handler; "&Cancel" makes Alt+C the mnemonic.
        InitializeComponent();
        }

    /// <summary>Clean up any resources being used.</summary>
    protected override void Dispose(bool disposing)
        {
        // Managed components are disposed only on an explicit Dispose, not from the finalizer.
        if(disposing)
            {
            if(components != null)
                {
                components.Dispose();
                }
            }
        base.Dispose( disposing );
        }

    #region Component Designer generated code

    /// <summary>Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
        {
        components = new System.ComponentModel.Container();
        this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.Name = "buttonCancel";
        this.Size = new System.Drawing.Size(96, 23);
        this.Text = "&Cancel";
        }
    #endregion
    }
} // namespace DalteNex.GuiUtil
