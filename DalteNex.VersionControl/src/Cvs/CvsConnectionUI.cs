/*
 * Editor panel for a CVS connection: SetFromConnection copies the root and checkout parameters and
 * the connection's password into the text boxes, and GetConnection builds a new CvsConnection from
 * them. Only edits to the root box revalidate, enabling the ConnectionEditor's OK button while the
 * trimmed root is non-empty. SetEnabledness has no effect until the panel's ParentForm is a
 * ConnectionEditor, because MyValidate looks for one.
 */
using System;
using System.IO;
using System.Windows.Forms;

using DalteNex.GuiUtil;

namespace DalteNex.VersionControl.Cvs
{
    /// <summary>
    /// Settings panel for the CVS root, the password and an optional local checkout. OK stays
    /// disabled while the root is empty.
    /// </summary>
    public class CvsConnectionUI : System.Windows.Forms.UserControl, IConnectionEditor
    {
        private System.Windows.Forms.Label labelRoot;
        private System.Windows.Forms.TextBox textBoxRoot;
        /// <summary>
        /// Static hint under the root box; it shows sample root formats and the code never reads
        /// it.
        /// </summary>
        private System.Windows.Forms.Label labelRootHelp;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.Label labelCheckout;
        private System.Windows.Forms.TextBox textBoxCheckout;
        private System.Windows.Forms.Button buttonBrowseCheckout;
        /// <summary>
        /// Stays null here, because no designer component is added to it; Dispose checks for that.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Builds the child controls; no values are loaded until SetFromConnection.
        /// </summary>
        public CvsConnectionUI ()
        {
            InitializeComponent ();
        }

        /// <summary>
        /// Nothing to reset; the boxes keep whatever InitializeComponent or the last load left in
        /// them.
        /// </summary>
        public void SetToDefaults ()
        {
        }

        /// <summary>
        /// Always returns true after refreshing the OK button state.
        /// </summary>
        public bool SetEnabledness ()
        {
            MyValidate ();
            return true;
        }

        public void SetFromConnection (IProviderConnectionParameters connection)
        {
            // The password is not among the parameters, so it is read from the connection itself.
            string v = connection.Parameters ["root"];
            // A missing root or checkout value shows as an empty box.
            textBoxRoot.Text = (v == null) ? string.Empty : v;
            v = connection.Parameters ["checkout"];
            textBoxCheckout.Text = (v == null) ? string.Empty : v;
            // The cast throws if the connection is not a CvsConnection.
            textBoxPassword.Text = ((CvsConnection) connection).Password;
        }

        /// <summary>
        /// With a checkout directory the connection reads CVS\Repository there, so a directory
        /// that is not a CVS checkout makes this throw.
        /// </summary>
        public IProviderConnectionParameters GetConnection ()
        {
            CvsConnection connection;
            // Only the checkout path is trimmed; the root is passed exactly as typed, including
            // any spaces that MyValidate ignores.
            string checkout = textBoxCheckout.Text.Trim ();
            // An empty or whitespace-only checkout selects the constructor without a directory.
            if (checkout.Length > 0)
                connection = new CvsConnection (textBoxRoot.Text, new DirectoryInfo (checkout));
            else
                connection = new CvsConnection (textBoxRoot.Text);
            // Set after construction, so it applies in the same way to either constructor.
            connection.Password = textBoxPassword.Text;
            return connection;
        }

        /// <summary>
        /// Releases the designer container if there is one, then the base control and its child
        /// controls.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose ();
            }
            base.Dispose (disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent ()
        {
            this.labelRoot = new System.Windows.Forms.Label ();
            this.textBoxRoot = new System.Windows.Forms.TextBox ();
            this.labelRootHelp = new System.Windows.Forms.Label ();
            this.labelPassword = new System.Windows.Forms.Label ();
            this.textBoxPassword = new System.Windows.Forms.TextBox ();
            this.labelCheckout = new System.Windows.Forms.Label ();
            this.textBoxCheckout = new System.Windows.Forms.TextBox ();
            this.buttonBrowseCheckout = new System.Windows.Forms.Button ();
            // Layout is suspended while the controls are positioned, and resumed at the end
            // without forcing an immediate layout pass.
            this.SuspendLayout ();
            // 
            // labelRoot
            // 
            this.labelRoot.Location = new System.Drawing.Point (8, 8);
            this.labelRoot.Name = "labelRoot";
            this.labelRoot.Size = new System.Drawing.Size (128, 23);
            this.labelRoot.TabIndex = 0;
            this.labelRoot.Text = "CVS root:";
            this.labelRoot.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxRoot
            // 
            this.textBoxRoot.Location = new System.Drawing.Point (144, 8);
            this.textBoxRoot.Name = "textBoxRoot";
            this.textBoxRoot.Size = new System.Drawing.Size (408, 23);
            this.textBoxRoot.TabIndex = 1;
            // The root box is the only field wired to revalidation.
            this.textBoxRoot.TextChanged += new System.EventHandler (this.textBoxRoot_TextChanged);
            // 
            // labelRootHelp
            // 
            this.labelRootHelp.Location = new System.Drawing.Point (144, 32);
            this.labelRootHelp.Name = "labelRootHelp";
            this.labelRootHelp.Size = new System.Drawing.Size (408, 32);
            this.labelRootHelp.TabIndex = 2;
            this.labelRootHelp.Text = "e.g., :pserver:user@server:/cvsroot or :local:C:\\cvsroot";
            // 
            // labelPassword
            // 
            this.labelPassword.Location = new System.Drawing.Point (8, 72);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size (128, 23);
            this.labelPassword.TabIndex = 3;
            this.labelPassword.Text = "Password:";
            this.labelPassword.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point (144, 72);
            this.textBoxPassword.Name = "textBoxPassword";
            // Masks the password on screen; Text still holds the plain value that GetConnection
            // reads.
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size (192, 23);
            this.textBoxPassword.TabIndex = 4;
            // 
            // labelCheckout
            // 
            this.labelCheckout.Location = new System.Drawing.Point (8, 112);
            this.labelCheckout.Name = "labelCheckout";
            this.labelCheckout.Size = new System.Drawing.Size (128, 23);
            this.labelCheckout.TabIndex = 5;
            this.labelCheckout.Text = "Local checkout:";
            this.labelCheckout.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxCheckout
            // 
            this.textBoxCheckout.Location = new System.Drawing.Point (144, 112);
            this.textBoxCheckout.Name = "textBoxCheckout";
            this.textBoxCheckout.Size = new System.Drawing.Size (312, 23);
            // No TextChanged handler: the checkout is optional and never blocks OK.
            this.textBoxCheckout.TabIndex = 6;
            // 
            // buttonBrowseCheckout
            // 
            this.buttonBrowseCheckout.Location = new System.Drawing.Point (464, 112);
            this.buttonBrowseCheckout.Name = "buttonBrowseCheckout";
            this.buttonBrowseCheckout.Size = new System.Drawing.Size (88, 23);
            this.buttonBrowseCheckout.TabIndex = 7;
            this.buttonBrowseCheckout.Text = "Browse...";
            this.buttonBrowseCheckout.Click += new System.EventHandler (this.buttonBrowseCheckout_Click);
            // 
            // CvsConnectionUI
            // 
            this.Controls.AddRange (new System.Windows.Forms.Control [] {
                                                                  this.labelRoot,
                                                                  this.textBoxRoot,
                                                                  this.labelRootHelp,
                                                                  this.labelPassword,
                                                                  this.textBoxPassword,
                                                                  this.labelCheckout,
                                                                  this.textBoxCheckout,
                                                                  this.buttonBrowseCheckout});
            // The panel's font is inherited by every child control that does not set its own.
            this.Font = new System.Drawing.Font ("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
            this.Name = "CvsConnectionUI";
            this.Size = new System.Drawing.Size (568, 240);
            this.ResumeLayout (false);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Each keystroke in the root box reruns the OK check.
        /// </summary>
        private void textBoxRoot_TextChanged (object sender, System.EventArgs e)
        {
            MyValidate ();
        }

        private void buttonBrowseCheckout_Click (object sender, System.EventArgs e)
        {
            // The current text seeds the chooser; a null result means no choice, and the box keeps
            // its text.
            string checkout = Pickers.DirectoryChooser (ParentForm, "Select the local CVS checkout directory", textBoxCheckout.Text);
            if (checkout != null) {
                textBoxCheckout.Text = checkout;
            }
        }

        #endregion

        /// <summary>
        /// Reaches into ConnectionEditor's buttonOk directly, so that field must stay accessible
        /// from this panel.
        /// </summary>
        private void MyValidate ()
        {
            // Until the panel sits in the connection editor there is no OK button to set.
            ConnectionEditor editor = ParentForm as ConnectionEditor;
            // Any other parent form, or none at all, leaves OK untouched.
            if (editor != null) {
                // For example, a root of "  " trims to length 0 and disables OK, while
                // ":local:C:\cvsroot" enables it.
                editor.buttonOk.Enabled = (textBoxRoot.Text.Trim ().Length > 0);
            }
        }
    }
}
