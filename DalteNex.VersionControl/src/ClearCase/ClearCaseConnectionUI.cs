/*
 * Builds the editor panel for a ClearCase connection's two settings, a view root and a list of
 * VOBs, and converts between them and connection parameters. At construction, Populate asks
 * ClearCaseAPI for dynamic view mappings and fills a combo box with them. When there are none, it
 * swaps in a plain text box at the same place, and ViewRootControl then reads and writes whichever
 * of the two is present. VOBs enter the sorted list box by typing and pressing Enter, by the query
 * button, or from a stored connection, and each one passes through AddVob. After the list changes,
 * MyValidate enables the parent dialog's OK button only while the list holds at least one entry.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Forms;

using DalteNex.GuiUtil;
using DalteNex.Util;

namespace DalteNex.VersionControl.ClearCase
{
  public class ClearCaseConnectionUI : System.Windows.Forms.UserControl,IConnectionEditor
  {
    /// <summary>
    /// Created only by Populate when no dynamic views are mapped; ViewRootControl uses it instead
    /// of the combo box whenever it is non-null.
    /// </summary>
    private TextBox  textBoxViewRoot;
    private System.Windows.Forms.Button buttonQueryVobs;
    private System.Windows.Forms.Label labelAddVob;
    private System.Windows.Forms.Label labelVobList;
    private System.Windows.Forms.TextBox textBoxAddVob;
    private System.Windows.Forms.ListBox listBoxVobList;
    private System.Windows.Forms.Label labelViewRoot;
    private System.Windows.Forms.ComboBox comboBoxViewRoot;
    private System.Windows.Forms.Label labelViewRootHelp;
    private System.Windows.Forms.Button buttonBrowseViewRoot;
    private System.ComponentModel.Container components = null;
    /// <summary>
    /// Shared by Populate and the query button; after a failed listing, the button reads
    /// HadVPNError and LastError from it.
    /// </summary>
    internal ClearCaseAPI _CAL = new ClearCaseAPI();
    /// <summary>
    /// Holds the mapped view drives found by Populate; when this is null or empty, the text box has
    /// replaced the combo box.
    /// </summary>
    internal StringCollection _dynamicViews = null;
    private System.Windows.Forms.Button buttonRemoveVobs;
    private System.Windows.Forms.Label labelVobListHelp;

    public ClearCaseConnectionUI()
    {
      InitializeComponent();
      Populate();
    }

    internal void Populate()
    {
      _dynamicViews = _CAL.GetDynamicViewMappings();
        if ((_dynamicViews != null) && (_dynamicViews.Count > 0))
        {
          comboBoxViewRoot.BeginUpdate();
          comboBoxViewRoot.Items.Clear();
          foreach (string view in _dynamicViews)
          {
            comboBoxViewRoot.Items.Add(view);
          }
          comboBoxViewRoot.EndUpdate();
          // Preselects the first mapped view, so the designer's placeholder text never stays in
          // the field.
          comboBoxViewRoot.Text = _dynamicViews[0];
          labelViewRootHelp.Text = "Enter the root directory of your view (e.g., S:\\) or select a mapped view drive from the list";
          return;
        }
        // With no mapped views, a text box takes the combo box's position, size, tab order and
        // font, and the combo box is hidden rather than removed.
        textBoxViewRoot = new TextBox();
        textBoxViewRoot.Location =    comboBoxViewRoot.Location;
        textBoxViewRoot.Size =        comboBoxViewRoot.Size;
        textBoxViewRoot.TabIndex =    comboBoxViewRoot.TabIndex;
        textBoxViewRoot.Font =        comboBoxViewRoot.Font;
        textBoxViewRoot.Text =        string.Empty;
        this.Controls.Add(textBoxViewRoot);
        comboBoxViewRoot.Hide();
        labelViewRootHelp.Text = "Enter the root directory of your view (e.g., C:\\ClearCase\\int_InitialProject)";
    }




    public void SetToDefaults()
    {
    }

   

    /// <summary>
    /// Refreshes the OK button through MyValidate and returns true whatever the list holds.
    /// </summary>
    public bool SetEnabledness()
    {
      MyValidate();
      return true;
    }


    /// <summary>
    /// A missing key loads as an empty string; setting VobListControl splits the stored list and
    /// revalidates.
    /// </summary>
    public void SetFromConnection(IProviderConnectionParameters connection)
    {
      string v = connection.Parameters["viewroot"];
      ViewRootControl = (v == null) ? string.Empty : v;
      v = connection.Parameters["voblist"];
      VobListControl = (v == null) ? string.Empty : v;
    }

    internal string ViewRootControl
    {
      get
      {
        // Reads the text box if Populate created one, otherwise the combo box text; the value is
        // trimmed only after it is logged.
        string v = ((textBoxViewRoot != null) ? textBoxViewRoot.Text : comboBoxViewRoot.Text);
        Log.Trace("ClearCaseConnectionUI: Returned view root {0}",v);
        return v.Trim();
      }
      set
      {
        if (textBoxViewRoot != null)
        {
          textBoxViewRoot.Text = value;
        }
        else
        {
          // Deselects any mapped view before setting the text, so the value stands as given rather
          // than as a list choice.
          comboBoxViewRoot.SelectedIndex = -1;
          comboBoxViewRoot.Text = value;
        }
      }
    }

    internal string VobListControl
    {
      get
      {
        // An empty list gives an empty string without going through ConvertVobs.
        if (listBoxVobList.Items.Count == 0)
        {
          return string.Empty;
        }
        string[] v = new string[listBoxVobList.Items.Count];
        for (int i = 0; i < listBoxVobList.Items.Count; i++)
        {
          v[i] = listBoxVobList.Items[i].ToString();
        }
        // ConvertVobs turns the entries, in the list box's sorted order, into the single stored
        // string; the setter passes such a string to ConvertVobs to get the entries back.
        return ClearCaseAPI.ConvertVobs(v);
      }
      set
      {
        // Replaces rather than merges: the list is cleared, and each parsed VOB goes through
        // AddVob's duplicate check.
        listBoxVobList.Items.Clear();
        StringCollection vobs = ClearCaseAPI.ConvertVobs(value);
        foreach (string vob in vobs)
        {
          AddVob(vob);
        }
        MyValidate();
      }
    }

    /// <summary>
    /// Builds a new connection on each call; the username comes from the logged-on Windows user,
    /// not from the form.
    /// </summary>
    public IProviderConnectionParameters GetConnection()
    {
      ClearCaseConnection connection = new ClearCaseConnection();
      StringHash d = new StringHash();
      d["username"] = System.Windows.Forms.SystemInformation.UserName;
      d["viewroot"] = ViewRootControl;
      d["voblist"]  = VobListControl;
      connection.Parameters = d;
      return connection;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code
   
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.buttonQueryVobs = new System.Windows.Forms.Button();
      this.labelAddVob = new System.Windows.Forms.Label();
      this.labelVobList = new System.Windows.Forms.Label();
      this.textBoxAddVob = new System.Windows.Forms.TextBox();
      this.listBoxVobList = new System.Windows.Forms.ListBox();
      this.labelViewRoot = new System.Windows.Forms.Label();
      this.comboBoxViewRoot = new System.Windows.Forms.ComboBox();
      this.labelViewRootHelp = new System.Windows.Forms.Label();
      this.buttonBrowseViewRoot = new System.Windows.Forms.Button();
      this.buttonRemoveVobs = new System.Windows.Forms.Button();
      this.labelVobListHelp = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // buttonQueryVobs
      // 
      this.buttonQueryVobs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonQueryVobs.Location = new System.Drawing.Point(352, 112);
      this.buttonQueryVobs.Name = "buttonQueryVobs";
      this.buttonQueryVobs.Size = new System.Drawing.Size(160, 24);
      this.buttonQueryVobs.TabIndex = 8;
      this.buttonQueryVobs.Text = "Add all VOBs";
      this.buttonQueryVobs.Click += new System.EventHandler(this.buttonQueryVobs_Click);
      // 
      // labelAddVob
      // 
      this.labelAddVob.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.labelAddVob.Location = new System.Drawing.Point(288, 72);
      this.labelAddVob.Name = "labelAddVob";
      this.labelAddVob.Size = new System.Drawing.Size(64, 23);
      this.labelAddVob.TabIndex = 6;
      this.labelAddVob.Text = "Add VOB:";
      this.labelAddVob.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // labelVobList
      // 
      this.labelVobList.Location = new System.Drawing.Point(8, 72);
      this.labelVobList.Name = "labelVobList";
      this.labelVobList.Size = new System.Drawing.Size(64, 23);
      this.labelVobList.TabIndex = 4;
      this.labelVobList.Text = "VOB list:";
      this.labelVobList.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // textBoxAddVob
      // 
      this.textBoxAddVob.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.textBoxAddVob.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.textBoxAddVob.Location = new System.Drawing.Point(360, 72);
      this.textBoxAddVob.Name = "textBoxAddVob";
      this.textBoxAddVob.Size = new System.Drawing.Size(192, 21);
      this.textBoxAddVob.TabIndex = 7;
      this.textBoxAddVob.Text = "";
      // 
      // listBoxVobList
      // 
      this.listBoxVobList.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.listBoxVobList.HorizontalScrollbar = true;
      this.listBoxVobList.ItemHeight = 15;
      this.listBoxVobList.Location = new System.Drawing.Point(80, 72);
      this.listBoxVobList.Name = "listBoxVobList";
      this.listBoxVobList.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
      this.listBoxVobList.Size = new System.Drawing.Size(192, 109);
      this.listBoxVobList.Sorted = true;
      this.listBoxVobList.TabIndex = 5;
      // 
      // labelViewRoot
      // 
      this.labelViewRoot.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.labelViewRoot.Location = new System.Drawing.Point(8, 8);
      this.labelViewRoot.Name = "labelViewRoot";
      this.labelViewRoot.Size = new System.Drawing.Size(128, 23);
      this.labelViewRoot.TabIndex = 0;
      this.labelViewRoot.Text = "View root directory:";
      this.labelViewRoot.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // comboBoxViewRoot
      // 
      this.comboBoxViewRoot.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.comboBoxViewRoot.ItemHeight = 15;
      this.comboBoxViewRoot.Location = new System.Drawing.Point(144, 8);
      this.comboBoxViewRoot.Name = "comboBoxViewRoot";
      this.comboBoxViewRoot.Size = new System.Drawing.Size(280, 23);
      this.comboBoxViewRoot.TabIndex = 1;
      this.comboBoxViewRoot.Text = "comboBoxViewRoot";
      // 
      // labelViewRootHelp
      // 
      this.labelViewRootHelp.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.labelViewRootHelp.Location = new System.Drawing.Point(104, 32);
      this.labelViewRootHelp.Name = "labelViewRootHelp";
      this.labelViewRootHelp.Size = new System.Drawing.Size(360, 32);
      this.labelViewRootHelp.TabIndex = 3;
      this.labelViewRootHelp.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      // 
      // buttonBrowseViewRoot
      // 
      this.buttonBrowseViewRoot.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonBrowseViewRoot.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.buttonBrowseViewRoot.Location = new System.Drawing.Point(464, 8);
      this.buttonBrowseViewRoot.Name = "buttonBrowseViewRoot";
      this.buttonBrowseViewRoot.Size = new System.Drawing.Size(88, 23);
      this.buttonBrowseViewRoot.TabIndex = 2;
      this.buttonBrowseViewRoot.Text = "Browse...";
      this.buttonBrowseViewRoot.Click += new System.EventHandler(this.buttonBrowseViewRoot_Click);
      // 
      // buttonRemoveVobs
      // 
      this.buttonRemoveVobs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonRemoveVobs.Location = new System.Drawing.Point(352, 152);
      this.buttonRemoveVobs.Name = "buttonRemoveVobs";
      this.buttonRemoveVobs.Size = new System.Drawing.Size(160, 24);
      this.buttonRemoveVobs.TabIndex = 9;
      this.buttonRemoveVobs.Text = "Remove selected VOBs";
      this.buttonRemoveVobs.Click += new System.EventHandler(this.buttonRemoveVobs_Click);
      // 
      // labelVobListHelp
      // 
      this.labelVobListHelp.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.labelVobListHelp.Location = new System.Drawing.Point(112, 192);
      this.labelVobListHelp.Name = "labelVobListHelp";
      this.labelVobListHelp.Size = new System.Drawing.Size(344, 32);
      this.labelVobListHelp.TabIndex = 10;
      this.labelVobListHelp.Text = "Add or remove VOB names to create the list of VOBs to be used as search paths unde" +
        "r the view root directory";
      this.labelVobListHelp.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      // 
      // ClearCaseConnectionUI
      // 
      this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                  this.labelVobListHelp,
                                                                  this.buttonRemoveVobs,
                                                                  this.labelViewRoot,
                                                                  this.comboBoxViewRoot,
                                                                  this.labelViewRootHelp,
                                                                  this.buttonBrowseViewRoot,
                                                                  this.labelAddVob,
                                                                  this.textBoxAddVob,
                                                                  this.buttonQueryVobs,
                                                                  this.listBoxVobList,
                                                                  this.labelVobList});
      this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.Name = "ClearCaseConnectionUI";
      this.Size = new System.Drawing.Size(568, 240);
      this.Load += new System.EventHandler(this.ClearCaseConnectionUI_Load);
      this.ResumeLayout(false);

    }
    #endregion

    #region Event handlers

    /// <summary>
    /// Handles keys before normal dialog processing: Enter in the add box adds its text and clears
    /// it, Delete in the list removes the selected VOBs, and Ctrl+A selects all. Returning true
    /// keeps the key from reaching the dialog's own handling.
    /// </summary>
    protected override bool ProcessDialogKey(Keys keyData)
    {
      if (textBoxAddVob.Focused)
      {
        if (keyData == Keys.Enter)
        {
          AddVob(textBoxAddVob.Text);
          MyValidate();
          textBoxAddVob.Text = string.Empty;
          return true;
        }
      }
      else if (listBoxVobList.Focused)
      {
        if (keyData == Keys.Delete)
        {
          DeleteSelectedVobs();
          return true;
        }
        else if ((keyData & Keys.Control) == Keys.Control)
        {
          // Masking with KeyCode drops the modifier bits, so Ctrl+Shift+A also selects all.
          if ((keyData & Keys.KeyCode) == Keys.A)
          {
            SelectAllVobs();
            return true;
          }
        }
      }
      return base.ProcessDialogKey(keyData);
    }

    private void ClearCaseConnectionUI_Load(object sender, System.EventArgs e)
    {
 
    }

    private void buttonBrowseViewRoot_Click(object sender, System.EventArgs e)
    {
      // The view root changes only when the chooser returns a non-null path.
      string viewRoot = Pickers.DirectoryChooser(ParentForm, "Select view root diretory", null);
      if (viewRoot != null)
      {
        ViewRootControl = viewRoot;
      }
    }

    private void buttonQueryVobs_Click(object sender, System.EventArgs e)
    {
      // A null collection signals failure. The message then names the VPN case, or else LastError,
      // or else a generic error, and in every case ends by pointing to manual entry. On success
      // the VOBs are added to the existing ones, and AddVob discards duplicates.
      StringCollection vobs = _CAL.ListVobs(false);
      if (vobs == null)
      {
        string message = null;
        if (_CAL.HadVPNError == true)
        {
          message = "Cannot list VOBs over this VPN connection.";
        }
        else if (_CAL.LastError.Length > 0)
        {
          message = string.Format("Error listing VOBs: {0}.", _CAL.LastError);
        }
        else
        {
          message = "Error listing VOBS.";
        }
        message += " Correct the error or enter VOB names manually";
        MessageBox.Show(this,message);
      }
      else
      { 
        foreach (string vob in vobs)
        {
          AddVob(vob);
        }
        MyValidate();
      }
    }

    private void buttonRemoveVobs_Click(object sender, System.EventArgs e)
    {
      DeleteSelectedVobs();
    }


    #endregion

    #region private methods

    /// <summary>
    /// The owning ConnectionEditor's OK button is enabled only while at least one VOB is listed;
    /// the view root is not checked.
    /// </summary>
    private void MyValidate()
    {
      bool ok = (listBoxVobList.Items.Count > 0);
      ((ConnectionEditor)ParentForm).buttonOk.Enabled = ok;
    }

    /// <summary>
    /// Trims the entry and strips leading path separators to compare; an entry that is blank or
    /// made only of separators is dropped. If '\' is among the separators, "\vob1" is refused when
    /// "vob1" is listed, but "vob1" is still added when "\vob1" is listed, because an entry with no
    /// leading separator is checked only against its own text.
    /// </summary>
    private void AddVob(object item)
    {
      string vob = item.ToString().Trim();
      string norm = vob.TrimStart(ClearCaseAPI.PathSeparators);
      if ((norm.Length > 0) && (!listBoxVobList.Items.Contains(vob)) &&
          ((vob == norm) || (!listBoxVobList.Items.Contains(norm))))
      {
        listBoxVobList.Items.Add(vob);
      }
    }

    private void SelectAllVobs()
    {
      for (int i = 0; i < listBoxVobList.Items.Count; i++)
      {
        listBoxVobList.SetSelected(i, true);
      }
    }

    private void DeleteSelectedVobs()
    {
      listBoxVobList.BeginUpdate();
      // The selection is copied into an ArrayList first, because removing items while enumerating
      // the live SelectedItems would invalidate the enumeration.
      foreach (object item in new ArrayList(listBoxVobList.SelectedItems))
      {
        listBoxVobList.Items.Remove(item);
      }
      listBoxVobList.EndUpdate();
      MyValidate();
    }
    #endregion
  }
}
