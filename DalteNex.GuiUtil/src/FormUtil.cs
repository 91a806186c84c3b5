using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using DalteNex.Util;
using DalteNex.Resources;

namespace DalteNex.GuiUtil
{
/// <summary>Form handling utilites.</summary>
public sealed class FormUtil
    {
    /// <summary>Class to set/reset the Floating-point Control Word (FPU Control Word)</summary>
    public sealed class FixFPU 
        {
        // Modifier values for FPU control word 
        public const int _RC_NEAR     = 0x00000;
        public const int _PC_53       = 0x10000;
        public const int _EM_INVALID  = 0x00010;
        public const int _EM_UNDERFLOW= 0x00002;
        public const int _EM_ZERODIVIDE=0x00008;
        public const int _EM_OVERFLOW = 0x00004;
        public const int _EM_INEXACT  = 0x00001;
        public const int _EM_DENORMAL = 0x80000;
        public const int _CW_DEFAULT  = ( _RC_NEAR + _PC_53 + _EM_INVALID + _EM_DENORMAL + 
                                            _EM_ZERODIVIDE + _EM_OVERFLOW + _EM_UNDERFLOW + _EM_INEXACT ); 

        [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl )]
        public static extern int _controlfp(int n, int mask);

        public static void Reset()
            {
            }
        }

    /// <summary>
    /// Runs once, before the first use of any FormUtil member, so Message output only goes to a
    /// message box after FormUtil has been touched.
    /// </summary>
    static FormUtil()
        {
            DalteNex.Util.Message.ShowMessageEvent
               +=new DalteNex.Util.Message.Shower(FormUtil.ShowMessageBox);
         }

    private static void ShowMessageBox(string title, string message)
        {
        // MessageBox.Show takes the text first and the caption second, the reverse of the event's
        // argument order.
        MessageBox.Show(message, title);
        }

    /// <summary>Set Icon from file assigned to form associated with product</summary>
    public static void SetFormIcon(Form form, string iconName)
        {
        Icon icon = ImageFiles.GetIcon(iconName);
        // A null icon leaves the form's current icon in place.
        if (icon != null)
            {
            form.Icon = icon;
            }
        }

    /// <summary>Browse to Help manual file</summary>
    /// <param name="section">section name in help</param>
    public static void InvokeHelp(string section)
        {
        // The page is the section name plus ".html" inside the "manual" folder of the installation
        // directory, so section "setup" opens manual/setup.html.
        string path = FileSystem.Combine(Product.Current.InstallationDirectory, "manual", section + ".html");
        Internet.SurfToLocalPath(path);
        return;
        }

    /// <summary>Browse to Help manual file</summary>
    /// <param name="section">section name in help</param>
    public static void InvokeHelp(string section, HelpEventArgs hlpevent)
        {
        if (hlpevent != null)
            {
            // Marking the event handled stops the help request from also reaching parent controls;
            // a null argument just opens the page.
            hlpevent.Handled = true;
            }
        InvokeHelp(section);
        }

    /// <summary>Close the form and all it's owned decendants</summary>
    /// <param name="form">form to be closed</param>
    public static void CloseRecursively(Form form)
        {
        // Owned forms are closed depth first, before their owner, so the deepest descendants close
        // before the forms above them.
        foreach (Form ownedForm in form.OwnedForms)
            {
            CloseRecursively(ownedForm);
            }
        form.Close();
        }

    /// <summary>Create all child controls recursively, if not already created.</summary>
    public static void CreateControls(Control form)
        {
        foreach (Control control in form.Controls)
            {
            // Children are created before the control that holds them.
            if (control.HasChildren)
                {
                CreateControls(control);
                }
            try
                {
                Log.Trace("CreateControl {0} ({1})", control.Name, control.ToString());
                control.CreateControl();
                }
            catch (Win32Exception ex)
                {
                Log.Write(LogLevel.Error, "Exception {0} creating {1} ({2})", ex, control.Name, control.ToString());
                // The failure is logged and rethrown with its stack intact, and controls later in
                // the collection are left uncreated.
                throw;
                }
            }
        }

    /// <summary>Show dialog including exception handling (legacy interface)</summary>
    /// <param name="form">form to be shown</param>
    public static DialogResult ShowDialogSafe(Form form)
        {
        return ShowDialogSafe(form, null);
        }

    /// <summary>Show dialog including exception handling</summary>
    /// <param name="form">form to be shown</param>
    /// <param name="parent">parent of the dialog</param>
    public static DialogResult ShowDialogSafe(Form form, Form parent)
        {
        DialogResult dlgResult;

        try
            {
            // Owning a dialog needs a window handle, so a parent without one is dropped and the
            // dialog opens with the default owner.
            if (parent != null && !parent.IsHandleCreated)
                {
                Log.Write(LogLevel.Error, "ShowDialogSafe: Handle not created {0}", parent.ToString());
                parent = null;
                }
            dlgResult = (parent == null)
              ? form.ShowDialog()
              : form.ShowDialog(parent);
            }
        catch (Exception ex)
            {
            Log.Write(LogLevel.Error, "ShowDialogSafe: {0}", ex);
            // Logged and rethrown unchanged; this method never swallows an exception.
            throw;
            }

        return dlgResult;
        }

    /// <summary>Enable/Disable a control and adjust other controls vertically around it</summary>
    /// <param name="controls">The collection of controls containing the target control</param>
    /// <param name="target">The control to be enabled/disabled</param>
    /// <param name="enable">true to enable and make visible; false to disable and make invisible</param>
    /// <returns>Returns whether/not target in controls AND adjust made</returns>
    public static bool AdjustVertical(Control.ControlCollection controls, Control target, bool enable)
        {
        bool found = false;
        foreach (Control control in controls)
            {
            if (target == control)
                {
                found = true;
                break;
                }
            }
        // A target outside the collection leaves every control untouched.
        if (!found)
            {
            return false;  //couldn't find it, return false
            }
        // Positive when showing, negative when hiding; the shift is always the target's full
        // height.
        int _height = (enable) ? target.Height : -target.Height;
        foreach (Control control in controls)
            {
            if (target != control)
                {
                // When showing, controls starting up to one target height above it also move down,
                // so they clear the reappearing target. When hiding, only controls at or below its
                // top move. Horizontal overlap counts edges as touching. For example, hiding a 20
                // px target at Y=50 moves a control at Y=80 to Y=60.
                if ((  (( control.Location.Y + ((_height > 0) ? _height : 0)) >= target.Location.Y)
                    && (   control.Location.X <= target.Bounds.Right))
                    && (control.Bounds.Right>= target.Location.X))
                    {
                    control.Top += _height;
                    }
                }
            }
        // The target keeps its position; only its neighbours move.
        target.Visible = enable;
        target.Enabled = enable;
        return true;
        }

    /// <summary>Set form dimensions to acceptable, on Desktop screens</summary>
    /// <param name="form">form to dimension</param>
    /// <param name="dimensions">form dimensions (whole window)</param>
    /// <param name="ensureOnscreen">constrain dimensions to visible part of the screen</param>
    public static void PositionOnDesktop(Form form, Rectangle dimensions, bool ensureOnscreen)
        {
        // respect minimum size
        if (!form.MinimumSize.IsEmpty)
            {
            // The minimum is applied before the maximum, so the maximum wins when the two
            // conflict.
            dimensions.Width = Math.Max(dimensions.Width, form.MinimumSize.Width);
            dimensions.Height = Math.Max(dimensions.Height, form.MinimumSize.Height);
            }

        // respect maximum size
        if (!form.MaximumSize.IsEmpty)
            {
            dimensions.Width = Math.Min(dimensions.Width, form.MaximumSize.Width);
            dimensions.Height = Math.Min(dimensions.Height, form.MaximumSize.Height);
            }

        // maybe move it on to the desktop
        if (ensureOnscreen)
            {
            try
                {
                // use a fake area 64 pixels high at the top of dimensions
                Rectangle fakeButton = new Rectangle(dimensions.Location, new Size(dimensions.Width, 64));
                // The working area of the screen holding most of the strip; the strip stands for
                // the title bar, which must stay reachable.
                Rectangle screen = Screen.GetWorkingArea(fakeButton);
                Rectangle overlap = Rectangle.Intersect(fakeButton, screen);
                // At least 100 px of the strip must be visible across. For example, with
                // screen.Left=0 and a strip from X=-500 to -50, amount is -50 and X moves by 150,
                // leaving 100 px visible.
                if (overlap.Width < 100)
                    {
                    // Too far left is checked first; the right edge is only checked when the left
                    // one is fine.
                    int amount = fakeButton.Right - screen.Left;
                    if (amount < 100)
                        {
                        dimensions.X += 100 - amount;
                        }
                    else
                        {
                        amount = screen.Right - fakeButton.Left;
                        if (amount < 100)
                            {
                            dimensions.X -= 100 - amount;
                            }
                        }
                    }
                // The whole 64 px strip height must be inside the working area, or the form is
                // moved up or down by the shortfall.
                if (overlap.Height < 64)
                    {
                    int amount = fakeButton.Bottom - screen.Top;
                    if (amount < 64)
                        {
                        dimensions.Y += 64 - amount;
                        }
                    else
                        {
                        amount = screen.Bottom - fakeButton.Top;
                        if (amount < 64)
                            {
                            dimensions.Y -= 64 - amount;
                            }
                        }
                    }
                }
            catch (Exception ex)
                {
                Log.Write(LogLevel.Error, "Error {0} setting dimensions {1} on screen", ex.ToString(), dimensions.ToString());
                // Screen may not exist under Remote Desktop:
                //		keep part of the form visible
                if (dimensions.Bottom < 64)
                    {
                    // With no screen information, the form is kept at least 64 px below and 100 px
                    // right of the origin of the virtual desktop.
                    dimensions.Y += 64- dimensions.Bottom;
                    }
                if (dimensions.Right < 100)
                    {
                    dimensions.X += 100- dimensions.Right;
                    }
                }
            }

        // set position and size in one statement so ProcessResize
        // is only called once.
        form.Location = dimensions.Location;
        form.Size = dimensions.Size;
        }

        /// <summary>Get a finalized system font</summary>
        public static Font GetSystemFont(string fontName, float pointSize, FontStyle style, GraphicsUnit unit, byte gdiCharSet)
        {
            FixFPU.Reset();
            return new Font(fontName, pointSize, style, unit, gdiCharSet);
        }

        /// <summary>Get a finalized system font</summary>
        public static Font GetSystemFont(string fontName, float pointSize, FontStyle style)
        {
            FixFPU.Reset();
            return new Font(fontName, pointSize, style);
        }

        /// <summary>Get a finalized system font</summary>
        public static Font GetSystemFont(string fontName, float pointSize)
        {
            return GetSystemFont(fontName, pointSize, FontStyle.Regular);
        }
    }
}
