/*
 * Shows a modal dialog in which the user picks a version control provider, fills in that
 * provider's connection parameters and has them validated. The static Show builds a new form for
 * each attempt, selects and locks the provider if one is passed in, and loads any existing
 * connection into that provider's editor. Choosing a combo entry swaps in the provider's own
 * editor control, so a provider must be selected before a connection can be loaded. After OK, the
 * connection is read back and validated under a progress dialog, and a failed validation reports
 * the error and reopens the form.
 */
using System;
using System.Windows.Forms;
using DalteNex.Util;
using DalteNex.GuiUtil;

namespace DalteNex.VersionControl
{
    /// <summary>
    /// A UI component for defining connection paramaters for version control systems.
    /// The set of Providers (IProviders) determines the available version control systems
    /// and their corresponding IProviderConnectionEditors.
    ///
    /// Any additional version control systems and/or IProviders are automatically integrated
    /// into this UI, without requiring any UI changes.
    /// </summary>
    internal class ConnectionEditor : Form
    {
        private Panel panelFooter;
        private Button buttonCancel;
        /// <summary>
        /// Internal rather than private, so other code in the assembly can reach it.
        /// </summary>
        internal Button buttonOk;
        private Panel panelParams;
        private Panel panelVcSelector;
        private Label label1;
        private ComboBox comboVersionControl;
        private GroupBox groupBoxParameters;
        private Label labelNoSelection;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Set only by VersionControlChanged and null until a provider is selected.
        /// </summary>
        private IConnectionEditor _connEditor;

        private ConnectionEditor()
        {
            InitializeComponent();
            // Combo index i matches Provider.IProviders[i], which both CurrentIProvider and Show
            // rely on.
            foreach (IProvider vc in Provider.IProviders)
                comboVersionControl.Items.Add(vc.Name);
            RedoEnabledness();
        }

        private void RedoEnabledness()
        {
            // OK stays disabled until a provider is chosen.
            buttonOk.Enabled = comboVersionControl.SelectedIndex >= 0;
        }

        public static bool Show(Form parent, ref IProvider iProvider, ref IProviderConnectionParameters connection)
        {
            // Loops until the user cancels, an error ends it, or validation succeeds.
            while (true)
            {
                ConnectionEditor ce = new ConnectionEditor();
                try
                {
                    if (iProvider != null)
                    {
                        // Setting SelectedIndex fires VersionControlChanged, which installs the
                        // provider's editor that SetFromConnection then uses. Providers are
                        // matched by Name, and if none matches the combo stays unselected.
                        for (int i = 0; i < Provider.IProviders.Length; i++)
                            if (Provider.IProviders[i].Name == iProvider.Name)
                            {
                                ce.comboVersionControl.SelectedIndex = i;
                                break;
                            }
                        // Locks the provider choice, which also holds on retries because iProvider
                        // is assigned before validation.
                        ce.comboVersionControl.Enabled = false;
                    }
                    if (connection != null)
                    {
                        try
                        {
                            // With no provider selected, _connEditor is null, so this throws and
                            // the outer handler returns false.
                            ce._connEditor.SetFromConnection(connection);
                        }
                        catch (Exception e)
                        {
                            // Failing to load the connection is only traced, and the editor keeps
                            // its defaults.
                            Log.Trace("SetFromConnection exception {0}", e);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Write(LogLevel.Error, "Error loading provider/connection data: {0}", e);
                    return false;
                }
                try
                {
                    if (ce.ShowDialog(parent) == DialogResult.Cancel)
                        return false;
                }
                catch (Exception e)
                {
                    Log.Write(LogLevel.Error, "Error editing connection: {0}", e);
                    MessageBox.Show(parent,
                        string.Format("Error editing connection:\n\n{0}", e.Message),
                        "Error Editing Connection");
                    return false;
                }

                // Null if nothing is selected.
                iProvider = ce.CurrentIProvider;

                IProgressProvider progress = ProgressDialog.CreateProgressDialog(parent);
                try
                {
                    // connection is assigned before validation, so after a failure the next form
                    // is prefilled with the rejected values.
                    connection = ce._connEditor.GetConnection();
                    connection.ValidateConnection(progress);
                    // Finished is called on both paths so the progress dialog always closes.
                    progress.Finished();
                }
                catch (Exception e)
                {
                    progress.Finished();
                    Log.Write(LogLevel.Error, "Error validating connection: {0}: {1}",
                        ((iProvider == null) ? "[null]" : iProvider.Name), e);
                    MessageBox.Show(parent,
                        string.Format("The connection to {0} could not be established:\n\n{1}", iProvider.Name, e.Message),
                        "Invalid Connection Parameters");
                    // Reopens a new form instead of returning.
                    continue;
                }
                break;
            }
            return true;
        }

        public IProviderInteractive CurrentIProvider
        {
            get
            {
                try
                {
                    // With no selection the index is -1, which throws and makes the getter return
                    // null.
                    return Provider.IProviders[comboVersionControl.SelectedIndex];
                }
                catch
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelFooter = new System.Windows.Forms.Panel();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBoxParameters = new System.Windows.Forms.GroupBox();
            this.panelParams = new System.Windows.Forms.Panel();
            this.labelNoSelection = new System.Windows.Forms.Label();
            this.panelVcSelector = new System.Windows.Forms.Panel();
            this.comboVersionControl = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panelFooter.SuspendLayout();
            this.groupBoxParameters.SuspendLayout();
            this.panelParams.SuspendLayout();
            this.panelVcSelector.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelFooter
            // 
            this.panelFooter.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.buttonOk,
            this.buttonCancel});
            this.panelFooter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelFooter.Location = new System.Drawing.Point(5, 295);
            this.panelFooter.Name = "panelFooter";
            this.panelFooter.Size = new System.Drawing.Size(560, 40);
            this.panelFooter.TabIndex = 2;
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Location = new System.Drawing.Point(304, 8);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(120, 24);
            this.buttonOk.TabIndex = 0;
            this.buttonOk.Text = "&OK";
            this.buttonOk.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(432, 8);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(120, 24);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            // 
            // groupBoxParameters
            // 
            this.groupBoxParameters.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.panelParams});
            this.groupBoxParameters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxParameters.Location = new System.Drawing.Point(5, 40);
            this.groupBoxParameters.Name = "groupBoxParameters";
            this.groupBoxParameters.Size = new System.Drawing.Size(560, 255);
            this.groupBoxParameters.TabIndex = 1;
            this.groupBoxParameters.TabStop = false;
            // 
            // panelParams
            // 
            this.panelParams.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.labelNoSelection});
            this.panelParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelParams.Location = new System.Drawing.Point(3, 19);
            this.panelParams.Name = "panelParams";
            this.panelParams.Size = new System.Drawing.Size(554, 233);
            this.panelParams.TabIndex = 0;
            // 
            // labelNoSelection
            // 
            this.labelNoSelection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelNoSelection.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelNoSelection.Name = "labelNoSelection";
            this.labelNoSelection.Size = new System.Drawing.Size(554, 233);
            this.labelNoSelection.TabIndex = 0;
            this.labelNoSelection.Text = "Select a version control system from the drop-down list above.";
            this.labelNoSelection.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panelVcSelector
            // 
            this.panelVcSelector.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.comboVersionControl,
            this.label1});
            this.panelVcSelector.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelVcSelector.Location = new System.Drawing.Point(5, 0);
            this.panelVcSelector.Name = "panelVcSelector";
            this.panelVcSelector.Size = new System.Drawing.Size(560, 40);
            this.panelVcSelector.TabIndex = 0;
            // 
            // comboVersionControl
            // 
            this.comboVersionControl.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboVersionControl.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.comboVersionControl.Location = new System.Drawing.Point(168, 8);
            this.comboVersionControl.MaxDropDownItems = 9;
            this.comboVersionControl.Name = "comboVersionControl";
            this.comboVersionControl.Size = new System.Drawing.Size(336, 23);
            this.comboVersionControl.TabIndex = 0;
            this.comboVersionControl.SelectedIndexChanged += new System.EventHandler(this.VersionControlChanged);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(152, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "Version Control System:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ConnectionEditor
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 16);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(570, 335);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.groupBoxParameters,
            this.panelFooter,
            this.panelVcSelector});
            this.DockPadding.Left = 5;
            this.DockPadding.Right = 5;
            this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnectionEditor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Connection Parameters";
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.InvokeHelp);
            this.panelFooter.ResumeLayout(false);
            this.groupBoxParameters.ResumeLayout(false);
            this.panelParams.ResumeLayout(false);
            this.panelVcSelector.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        private void VersionControlChanged(object sender, EventArgs e)
        {
            try
            {
                // Runs on every selection change, including the programmatic one in Show.
                _connEditor = CurrentIProvider.ConnectionEditor;
                groupBoxParameters.Text = CurrentIProvider.Name + " Parameters";
                // Also removes labelNoSelection and any previously chosen provider's editor.
                panelParams.Controls.Clear();
                _connEditor.SetToDefaults();
                // Every provider editor must be a UserControl; otherwise the cast throws and the
                // error box is shown.
                UserControl uc = (UserControl)_connEditor;
                uc.Dock = DockStyle.Fill;
                panelParams.Controls.Add(uc);
                // If the editor's SetEnabledness returns false, the form falls back to its own
                // OK-button rule.
                if (!_connEditor.SetEnabledness())
                    RedoEnabledness();
            }
            catch (Exception ex)
            {
                Log.Trace("VersionControlChanged exception: {0}", ex);
                MessageBox.Show(this,
                    "Had an error connecting to version control:\n\n" + ex.Message
                    + "\n\nContact support for assistance: " + Product.Current.SupportEmail,
                    "Error Selecting Version Control");
            }
        }

        private void InvokeHelp(object sender, HelpEventArgs hlpevent)
        {
            FormUtil.InvokeHelp("vcConfig", hlpevent);
        }
    }
}
