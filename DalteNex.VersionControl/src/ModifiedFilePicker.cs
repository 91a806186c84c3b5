/*
 * Shows a modal dialog where the user builds a list of version-controlled files and returns that
 * list, or null if the dialog is not closed with OK. Query creates the form, seeds the list, shows
 * it, and on OK copies the list box items into a new collection. Each add button gathers files
 * from the provider or from a path picker and passes them to the Add overloads, which drop
 * case-insensitive duplicates by FullName. SetEnabledness runs after every list or selection
 * change to keep OK, View and Remove in step with the list. The static ShowFileHistory event is
 * shared by all instances, and its handler is what the View button invokes.
 */
using System;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using DalteNex.GuiUtil;
using DalteNex.Util;

namespace DalteNex.VersionControl
{
	public class ModifiedFilePicker : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonAllModified;
		private System.Windows.Forms.Button buttonSelectModified;
		private System.Windows.Forms.Button buttonSelectOther;
		private System.Windows.Forms.ListBox listBoxFiles;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonRemoveFiles;
		private System.Windows.Forms.Label labelList;
		private System.Windows.Forms.Button buttonView;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private string titleText;
		/// <summary>
		/// this delegate is used for showing file histories
		/// </summary>
		public delegate void ShowFileHistoryHandler(Form sender, ProviderFile file);
		/// <summary>
		/// Backing delegate shared by every instance; SetEnabledness shows the View button only
		/// while this is non-null.
		/// </summary>
		private static ShowFileHistoryHandler showFileHistory;

		private ModifiedFilePicker()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			FormUtil.SetFormIcon(this, "IconCheck.ico");
		}

		public string TitleText
		{
			get { return titleText;	}
			set { titleText = value; }
		}

		/// <summary>
		/// if an event handler is registered for this event, the form will
		/// display a "View" button, that when clicked will fire the handler.
		/// The event handler can be used to invoke a view of the currently selected file.
		/// </summary>
		public static event ShowFileHistoryHandler ShowFileHistory
		{
			// synchronized so others (namely the client) won't produce unexpected consequences
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { showFileHistory += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { showFileHistory -= value; }
		}

		/// <returns>ProviderFileCollectionReadOnly if successful, null otherwise</returns>
		public static ProviderFileCollectionReadOnly Query(Form parent, ProviderFileCollectionReadOnly startingPaths, string title)
		{
			// The constructor is private, so Query is the only way to obtain and show this form.
			ModifiedFilePicker form = new ModifiedFilePicker();

			if (startingPaths != null)
				form.Add(startingPaths);

			if (title != null)
			{
				form.TitleText = title;
				// TitleText is also passed as the title to MultiFileSpecialPicker when the user
				// picks paths.
				form.labelList.Text = title + ":";
			}

			// The list box is Sorted, so the returned collection follows the list's sort order,
			// not the order files were added.
			if (FormUtil.ShowDialogSafe(form, parent) == DialogResult.OK)
			{
				ProviderFileCollection output = new ProviderFileCollection();
				Log.Trace("ReviewFilePicker selections:");
				foreach (ProviderFile file in (form.listBoxFiles.Items))
				{
					Log.Trace("\t{0}", file.FullName);
					output.Add(file);
				}
				return output;
			}
			else
				return null;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.listBoxFiles = new System.Windows.Forms.ListBox();
			this.labelList = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonAllModified = new System.Windows.Forms.Button();
			this.buttonSelectModified = new System.Windows.Forms.Button();
			this.buttonSelectOther = new System.Windows.Forms.Button();
			this.buttonRemoveFiles = new System.Windows.Forms.Button();
			this.buttonView = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listBoxFiles
			// 
			this.listBoxFiles.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right;
			this.listBoxFiles.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.listBoxFiles.HorizontalScrollbar = true;
			this.listBoxFiles.IntegralHeight = false;
			this.listBoxFiles.ItemHeight = 15;
			this.listBoxFiles.Location = new System.Drawing.Point(24, 48);
			this.listBoxFiles.Name = "listBoxFiles";
			this.listBoxFiles.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.listBoxFiles.Size = new System.Drawing.Size(592, 184);
			this.listBoxFiles.Sorted = true;
			this.listBoxFiles.TabIndex = 0;
			this.listBoxFiles.SelectedIndexChanged += new System.EventHandler(this.listBoxFiles_SelectedIndexChanged);
			// 
			// labelList
			// 
			this.labelList.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelList.Location = new System.Drawing.Point(24, 24);
			this.labelList.Name = "labelList";
			this.labelList.Size = new System.Drawing.Size(280, 16);
			this.labelList.TabIndex = 0;
			this.labelList.Text = "Files for review:";
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonOK.Location = new System.Drawing.Point(432, 16);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 5;
			this.buttonOK.Text = "&OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonCancel.Location = new System.Drawing.Point(528, 16);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 6;
			this.buttonCancel.Text = "&Cancel";
			// 
			// buttonAllModified
			// 
			this.buttonAllModified.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.buttonAllModified.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonAllModified.Location = new System.Drawing.Point(24, 248);
			this.buttonAllModified.Name = "buttonAllModified";
			this.buttonAllModified.Size = new System.Drawing.Size(104, 40);
			this.buttonAllModified.TabIndex = 1;
			this.buttonAllModified.Text = "Add all &modified files";
			this.buttonAllModified.Click += new System.EventHandler(this.buttonAllModified_Click);
			// 
			// buttonSelectModified
			// 
			this.buttonSelectModified.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.buttonSelectModified.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonSelectModified.Location = new System.Drawing.Point(144, 248);
			this.buttonSelectModified.Name = "buttonSelectModified";
			this.buttonSelectModified.Size = new System.Drawing.Size(104, 40);
			this.buttonSelectModified.TabIndex = 2;
			this.buttonSelectModified.Text = "Add modified files from &paths";
			this.buttonSelectModified.Click += new System.EventHandler(this.buttonSelectModified_Click);
			// 
			// buttonSelectOther
			// 
			this.buttonSelectOther.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.buttonSelectOther.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonSelectOther.Location = new System.Drawing.Point(272, 248);
			this.buttonSelectOther.Name = "buttonSelectOther";
			this.buttonSelectOther.Size = new System.Drawing.Size(104, 40);
			this.buttonSelectOther.TabIndex = 3;
			this.buttonSelectOther.Text = "Add any &files";
			this.buttonSelectOther.Click += new System.EventHandler(this.buttonSelectOther_Click);
			// 
			// buttonRemoveFiles
			// 
			this.buttonRemoveFiles.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonRemoveFiles.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonRemoveFiles.Location = new System.Drawing.Point(512, 248);
			this.buttonRemoveFiles.Name = "buttonRemoveFiles";
			this.buttonRemoveFiles.Size = new System.Drawing.Size(104, 40);
			this.buttonRemoveFiles.TabIndex = 4;
			this.buttonRemoveFiles.Text = "&Remove selected files";
			this.buttonRemoveFiles.Click += new System.EventHandler(this.buttonRemoveFiles_Click);
			// 
			// buttonView
			// 
			this.buttonView.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonView.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonView.Location = new System.Drawing.Point(392, 248);
			this.buttonView.Name = "buttonView";
			this.buttonView.Size = new System.Drawing.Size(104, 40);
			this.buttonView.TabIndex = 7;
			this.buttonView.Text = "&View selected file diffs";
			this.buttonView.Click += new System.EventHandler(this.buttonView_Click);
			// 
			// ModifiedFilePicker
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(632, 301);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.buttonView,
																		  this.buttonRemoveFiles,
																		  this.buttonSelectOther,
																		  this.buttonSelectModified,
																		  this.buttonAllModified,
																		  this.buttonCancel,
																		  this.buttonOK,
																		  this.labelList,
																		  this.listBoxFiles});
			this.MinimumSize = new System.Drawing.Size(640, 176);
			this.Name = "ModifiedFilePicker";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Change List Wizard";
			this.Load += new System.EventHandler(this.ReviewFilePicker_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// override this to support ctrl-a, "select all" in list
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Only the Control bit is tested, so Ctrl+Shift+A also selects all; returning true
			// consumes the key.
			if (((keyData & Keys.Control) == Keys.Control) &&
				((keyData & Keys.KeyCode) == Keys.A))
			{
				// The list uses MultiExtended selection, so each SetSelected adds to the
				// selection, and each change raises SelectedIndexChanged, which re-runs
				// SetEnabledness.
				for (int i = 0; i < this.listBoxFiles.Items.Count; i++)
					this.listBoxFiles.SetSelected(i, true);
				return true;
			}

			return base.ProcessDialogKey (keyData);
		}

		private void Add(ProviderFile file)
		{
			if (file != null)
			{
				// Linear scan per file, so adding n files costs about n squared comparisons; the
				// comparison ignores case, so "C:\A.cs" and "c:\a.cs" count as one file.
				foreach (ProviderFile alreadyAdded in this.listBoxFiles.Items)
				{
					if (String.Compare(alreadyAdded.FullName, file.FullName, true) == 0)
					{
						Log.Trace("ModifiedFilePicker: Ignoring duplicate file {0}", file.FullName);
						return;
					}
				}

				Log.Trace("ModifiedFilePicker: Adding {0}", file.FullName);
				this.listBoxFiles.Items.Add(file);
			}
		}

		private void Add(ProviderFileCollectionReadOnly files)
		{
			if (files != null && files.Count > 0)
			{
				// BeginUpdate and EndUpdate suppress repainting during the bulk add, and Refresh
				// then forces an immediate redraw.
				this.listBoxFiles.BeginUpdate();
				foreach (ProviderFile file in files)
					Add (file);
				this.listBoxFiles.EndUpdate();
				Refresh(this.listBoxFiles);
			}
		}

		/// <summary>
		/// Add a StringCollection of local file paths to the list box
		/// </summary>
		private void Add(StringCollection localFiles)
		{
			// A null or empty collection does nothing and opens no progress dialog.
			if (localFiles != null && localFiles.Count > 0)
			{
				IProgressProvider progress = ProgressDialog.CreateProgressDialog(this);
				try
				{
				progress.Activity = "Adding files...";

				ProviderFileCollectionReadOnly loadedFiles = Provider.LoadFilesFromLocalPath(localFiles, false, progress);

				// Only loaded files matching the requested local paths are added.
				Add(loadedFiles.FindByLocalPaths(localFiles));

				// pending deletes won't be picked
				// up by the value add process, so add them, too
				if (loadedFiles.Count < localFiles.Count)
				{
					progress.Activity = "Searching for pending deletes";
					// Worked example: with 5 paths of which 3 loaded, 2 extra steps are added, and
					// each unmatched path completes one step whether or not a server path was
					// found for it.
					progress.IncreaseNumberOfSteps(localFiles.Count - loadedFiles.Count);
					foreach (string localName in localFiles)
					{
						ProviderFile file = loadedFiles.FindByLocalName(localName);
						if (file == null)
						{
							Provider foundProvider;
							// Paths with no server mapping are skipped without logging, but still
							// count as a completed step.
							string serverPath = Provider.GetServerPathFromLocalPath(localName, true, out foundProvider);
							if (serverPath != null)
							{
								file = foundProvider.GetDiskFile(localName, false, progress);
								if (file != null)
								{
									Log.Trace("ModifiedFilePicker: Adding pending delete {0}", file.FullName);
									Add(file);
								}
								else
									Log.Write(LogLevel.Error, "ModifiedFilePicker: Error loading {0}", localName);
							}
							progress.CompleteSteps(1);
						}
					}
				}

				}
				catch (System.Exception e1)
				{
					// The error is logged and shown in the progress dialog rather than rethrown;
					// files added before the failure stay in the list.
					string statusText = "Error adding files: " + e1.Message;
					Log.Write(LogLevel.Error, "ModifiedFilePicker: {0}", statusText);
					progress.Action = statusText;
				}
				finally
				{
					// Runs on success and on failure so the progress dialog is always closed.
					progress.Finished();
				}
			}
		}

		private static void Refresh(ListBox listBox)
		{
			// refresh..
			if (listBox.Items.Count > 0)
			{
				// Writing the first item back into its own slot makes the list box replace that
				// entry; Invalidate and Update then repaint immediately.
				object save = listBox.Items[0];
				listBox.Items[0] = save;
			}
			listBox.Invalidate();
			listBox.Update();
		}

		private void SetEnabledness()
		{
			// Visibility is re-evaluated on every call, so a handler registered while the dialog
			// is open shows the button at the next list or selection change.
			this.buttonView.Visible = (showFileHistory != null);

			buttonOK.Enabled = this.listBoxFiles.Items.Count > 0;
			// Requires exactly one selected item, matching the check in buttonView_Click.
			buttonView.Enabled = this.listBoxFiles.SelectedIndices.Count == 1;

			buttonRemoveFiles.Enabled = this.listBoxFiles.SelectedIndices.Count > 0;
		}

		private void buttonSelectOther_Click(object sender, System.EventArgs e)
		{
			// Follows the same path as buttonSelectModified_Click; only the boolean passed to the
			// picker differs.
			StringCollection localFiles = MultiFileSpecialPicker.Query(this, false, TitleText);
			Add(localFiles);
			SetEnabledness();
		}

		private void buttonSelectModified_Click(object sender, System.EventArgs e)
		{
			StringCollection localFiles = MultiFileSpecialPicker.Query(this, true, TitleText);
			Add(localFiles);
			SetEnabledness();
		}

		private void buttonAllModified_Click(object sender, System.EventArgs e)
		{
			ProviderFileCollectionReadOnly files = null;
			IProgressProvider progress = ProgressDialog.CreateProgressDialog(this);
			try
			{
				progress.Action = "Searching for checked-out files";
				// If loading throws, Add is never reached and the list is left unchanged.
				files = Provider.LoadModifiedFiles(false, false, progress);
				Add(files);
			}
			catch (System.Exception e1)
			{
				string statusText = "Error adding checked-out files: " + e1.Message;
				Log.Write(LogLevel.Error, "ModifiedFilePicker: {0}", statusText);
				progress.Action = statusText;
			}
			finally
			{
				progress.Finished();
			}
			SetEnabledness();
		}

		private void buttonRemoveFiles_Click(object sender, System.EventArgs e)
		{
			Log.Trace("ModifiedFilePicker: Removing files");
			this.listBoxFiles.BeginUpdate();
			// Walks the selection from its last entry down; SelectedIndices is ascending, so with
			// items 1 and 3 selected, 3 is removed first and index 1 stays valid, whereas removing
			// 1 first would shift item 3 to index 2.
			for (int i = this.listBoxFiles.SelectedIndices.Count; i-- > 0; )
				this.listBoxFiles.Items.RemoveAt(this.listBoxFiles.SelectedIndices[i]);		
			this.listBoxFiles.EndUpdate();
			SetEnabledness();
		}

		private void ReviewFilePicker_Load(object sender, System.EventArgs e)
		{
			SetEnabledness();
		}

		private void buttonView_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (this.listBoxFiles.SelectedIndices.Count == 1)
				{
					// The cast holds because the Add overloads put only ProviderFile objects into
					// the list.
					ProviderFile selectedFile = (ProviderFile) this.listBoxFiles.SelectedItems[0];
			
					// Checked again because the static handler can be removed while the dialog is
					// open.
					if (showFileHistory != null)
						showFileHistory(this, selectedFile);
				}
			}
				// Drop and log exceptions from user actions rather than crashing
			catch (Exception ex) 
			{
				// Any exception from the handler is logged and reported in a message box, so the
				// dialog stays open.
				Log.Trace("Exception viewing file in modified-file picker: {0}", ex);
				MessageBox.Show(this, "Error viewing file:\n\n" + ex.Message, "Error");
			}
		}

		private void listBoxFiles_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Keeps the View and Remove buttons in step with the current selection.
			SetEnabledness();
		}
	}
}
