/*
 * A modal dialog in which the user checks files and directories in a file-system tree and moves
 * them into a sorted list of paths on the right. Query shows the dialog and returns the listed
 * paths, normalized, on OK, or null on cancel. The Select button either expands the checked paths
 * recursively through the provider's exclusion filters or, in modified mode, passes the checked
 * directories and files to the provider and adds only the files it returns. The pathList ArrayList
 * backs the list box and is the state that every add and remove edits. Tree expansion is restored
 * from an option set at construction and saved back on close.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Collections.Specialized;

using DalteNex.GuiUtil;
using DalteNex.Util;

namespace DalteNex.VersionControl
{
	public class MultiFileSpecialPicker : Form
	{
		#region Data Members

		/// <summary>
		/// Option set that holds the expanded-node string; the constructor reads it and OnClosed
		/// writes it back.
		/// </summary>
		MultiFileSpecialPickerOption options =
			(MultiFileSpecialPickerOption) Options.GetOptionSet(typeof(MultiFileSpecialPickerOption));

		/// <summary>
		/// Smallest width in pixels that splitter dragging and resizing leave to the left and right
		/// panels.
		/// </summary>
		private const int minPanelWidth = 75;
		/// <summary>
		/// Bit tested in a tree node's Flags to sort checked nodes into directories or files in
		/// GetSelectedPaths.
		/// </summary>
		private const int FlagIsDirectory = 1;

		private Panel headerPanel;
		private Label headerLabel;
		private Panel footerPanel;
		private Button buttonCancel;
		private Button buttonOk;
		private Panel rightPanel;
		private Panel leftPanel;
		/// <summary>
		/// Backing store of the list box; AddPathsToSelectedList keeps its string entries unique
		/// and sorted.
		/// </summary>
		private ArrayList pathList = new ArrayList();
		private Panel centerPanel;
		private Button buttonRemoveFiles;
		private Button buttonSelectFiles;
		private GartatiaTreeView treeView;
		private ListBox selectedItems;
		private Container components = null;

		#endregion

		#region Public Methods

		// Parent: Parent frame and/or icon for form. Required.
		// selectModified: Only include modified/checked-out files (if true).
		// titleText: Title to put on form (optional; defaults to "Select files for review").
		// return: null = cancel; nonnull = list of local paths to files and directories.
		public static StringCollection Query(Form parent, bool selectModified, string titleText)
		{
			MultiFileSpecialPicker dlg = new MultiFileSpecialPicker(selectModified);
			if (titleText != null) dlg.Text = titleText;
			if (dlg.ShowDialog(parent) == DialogResult.OK)
			{
				StringCollection list = new StringCollection();
				Log.Write( LogLevel.Verbose, "Manual changelist selected:" ); 
				// Entries are normalized only here, so the list box shows paths as they were added
				// rather than normalized.
				foreach (object item in dlg.selectedItems.Items)
				{
					string path = item.ToString();
					string normalizedPath = DalteNex.Util.FileSystem.NormalizePath(path);
					Log.Write( LogLevel.Verbose, "\tSelected File: {0} -> {1}", path, normalizedPath ); 
					list.Add(normalizedPath);
				}
				return list;
			}
			return null;
		}

		#endregion

		#region Constructors

		private MultiFileSpecialPicker(bool selectModified)
		{
			_selectModified = selectModified;

			InitializeComponent();
			this.buttonSelectFiles.Text = selectModified
				? "Search paths for checked-out or modified files"
				: "Select checked files (recursive)    ---->";
			FormUtil.SetFormIcon(this, "IconCheck.ico");

			// Activate exclusions
			string ignoreDirs, ignoreFiles;
			// An empty exclusion string leaves the corresponding tree filter unassigned.
			Provider.GetExclusionStrings(out ignoreDirs, out ignoreFiles);
			if (ignoreDirs.Length > 0) treeView.ExcludeDirs = new FileSystem.FilenameFilter(ignoreDirs);
			if (ignoreFiles.Length > 0) treeView.ExcludeFiles = new FileSystem.FilenameFilter(ignoreFiles);

			// Show tree view
			treeView.AddRoot(new MyComputerTreeNode(true));

			// Restored after the root node is added, so the saved expanded paths have nodes to
			// expand.
			treeView.ExpandedNodeString = options.expandedPaths;
			selectedItems.DataSource = pathList;

			RedoEnabledness(null, null);
		}

		#endregion

		#region Form Code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.headerPanel = new System.Windows.Forms.Panel();
			this.headerLabel = new System.Windows.Forms.Label();
			this.footerPanel = new System.Windows.Forms.Panel();
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.rightPanel = new System.Windows.Forms.Panel();
			this.selectedItems = new System.Windows.Forms.ListBox();
			this.centerPanel = new System.Windows.Forms.Panel();
			this.buttonRemoveFiles = new System.Windows.Forms.Button();
			this.buttonSelectFiles = new System.Windows.Forms.Button();
			this.leftPanel = new System.Windows.Forms.Panel();
			this.treeView = new GartatiaTreeView();
			this.headerPanel.SuspendLayout();
			this.footerPanel.SuspendLayout();
			this.rightPanel.SuspendLayout();
			this.centerPanel.SuspendLayout();
			this.leftPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// headerPanel
			// 
			this.headerPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.headerLabel});
			this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.headerPanel.DockPadding.All = 10;
			this.headerPanel.Name = "headerPanel";
			this.headerPanel.Size = new System.Drawing.Size(680, 48);
			this.headerPanel.TabIndex = 0;
			// 
			// headerLabel
			// 
			this.headerLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.headerLabel.Font = new System.Drawing.Font("Arial", 9.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.headerLabel.Location = new System.Drawing.Point(10, 10);
			this.headerLabel.Name = "headerLabel";
			this.headerLabel.Size = new System.Drawing.Size(660, 28);
			this.headerLabel.TabIndex = 0;
			this.headerLabel.Text = "Check the desired files and directories in the tree view.  Use buttons to move ch" +
				"ecked files into your selection list on the right.  Right-click on files and d" +
				"irectories for more commands.";
			this.headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// footerPanel
			// 
			this.footerPanel.BackColor = System.Drawing.Color.Transparent;
			this.footerPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.buttonOk,
																					  this.buttonCancel});
			this.footerPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.footerPanel.Location = new System.Drawing.Point(0, 509);
			this.footerPanel.Name = "footerPanel";
			this.footerPanel.Size = new System.Drawing.Size(680, 40);
			this.footerPanel.TabIndex = 1;
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonOk.Location = new System.Drawing.Point(464, 8);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(96, 23);
			this.buttonOk.TabIndex = 0;
			this.buttonOk.Text = "&OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonCancel.Location = new System.Drawing.Point(568, 8);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(96, 23);
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "&Cancel";
			// 
			// rightPanel
			// 
			this.rightPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.rightPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.selectedItems});
			this.rightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rightPanel.Location = new System.Drawing.Point(440, 48);
			this.rightPanel.Name = "rightPanel";
			this.rightPanel.Size = new System.Drawing.Size(240, 461);
			this.rightPanel.TabIndex = 6;
			// 
			// selectedItems
			// 
			this.selectedItems.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.selectedItems.Dock = System.Windows.Forms.DockStyle.Fill;
			this.selectedItems.Font = new System.Drawing.Font("Arial", 9.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.selectedItems.HorizontalScrollbar = true;
			this.selectedItems.IntegralHeight = false;
			this.selectedItems.ItemHeight = 15;
			this.selectedItems.Name = "selectedItems";
			this.selectedItems.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.selectedItems.Size = new System.Drawing.Size(236, 457);
			this.selectedItems.TabIndex = 0;
			this.selectedItems.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDownFileList);
			this.selectedItems.SelectedIndexChanged += new System.EventHandler(this.RedoEnabledness);
			// 
			// centerPanel
			// 
			this.centerPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.buttonRemoveFiles,
																					  this.buttonSelectFiles});
			this.centerPanel.Cursor = System.Windows.Forms.Cursors.VSplit;
			this.centerPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.centerPanel.Location = new System.Drawing.Point(328, 48);
			this.centerPanel.Name = "centerPanel";
			this.centerPanel.Size = new System.Drawing.Size(112, 461);
			this.centerPanel.TabIndex = 0;
			this.centerPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUpCenterPanel);
			this.centerPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMoveCenterPanel);
			this.centerPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDownCenterPanel);
			// 
			// buttonRemoveFiles
			// 
			this.buttonRemoveFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonRemoveFiles.Cursor = System.Windows.Forms.Cursors.Default;
			this.buttonRemoveFiles.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonRemoveFiles.Location = new System.Drawing.Point(8, 200);
			this.buttonRemoveFiles.Name = "buttonRemoveFiles";
			this.buttonRemoveFiles.Size = new System.Drawing.Size(96, 64);
			this.buttonRemoveFiles.TabIndex = 1;
			this.buttonRemoveFiles.Text = "Remove selected files from list";
			this.buttonRemoveFiles.Click += new System.EventHandler(this.buttonRemoveFiles_Click);
			// 
			// buttonSelectFiles
			// 
			this.buttonSelectFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonSelectFiles.Cursor = System.Windows.Forms.Cursors.Default;
			this.buttonSelectFiles.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonSelectFiles.Location = new System.Drawing.Point(8, 112);
			this.buttonSelectFiles.Name = "buttonSelectFiles";
			this.buttonSelectFiles.Size = new System.Drawing.Size(96, 64);
			this.buttonSelectFiles.TabIndex = 0;
			this.buttonSelectFiles.Click += new System.EventHandler(this.buttonSelectFiles_Click);
			// 
			// leftPanel
			// 
			this.leftPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.treeView});
			this.leftPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.leftPanel.Location = new System.Drawing.Point(0, 48);
			this.leftPanel.Name = "leftPanel";
			this.leftPanel.Size = new System.Drawing.Size(328, 461);
			this.leftPanel.TabIndex = 4;
			// 
			// treeView
			// 
			this.treeView.CheckBoxes = true;
			this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView.ExpandedNodeString = "";
			this.treeView.Font = new System.Drawing.Font("Arial", 9.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.treeView.Name = "treeView";
			this.treeView.Size = new System.Drawing.Size(328, 461);
			this.treeView.TabIndex = 0;
			this.treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDownTreeView);
			this.treeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.AfterSelectTreeView);
			this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.AfterSelectTreeView);
			// 
			// MultiFileSpecialPicker
			// 
			this.AcceptButton = this.buttonOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(680, 549);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.rightPanel,
																		  this.centerPanel,
																		  this.leftPanel,
																		  this.footerPanel,
																		  this.headerPanel});
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(528, 344);
			this.Name = "MultiFileSpecialPicker";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select files for review";
			this.headerPanel.ResumeLayout(false);
			this.footerPanel.ResumeLayout(false);
			this.rightPanel.ResumeLayout(false);
			this.centerPanel.ResumeLayout(false);
			this.leftPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Clearing every check and recomputing enabledness disables Select until something is
		/// checked again.
		/// </summary>
		private void UnselectTree()
		{
			treeView.SetCheckedAll(false);
			RedoEnabledness(null,null);
		}

		/// <summary>
		/// Collects the non-empty full paths of the checked nodes and lets ExpandPaths expand them,
		/// using the tree's directory and file exclusion filters.
		/// </summary>
		private StringCollection GetSelectedPathsRecursively(IProgressProvider progress)
		{
			StringCollection pathList = new StringCollection();
			foreach (ITreeNode node in treeView.CheckedNodes)
			{
				string path = node.FullPath;
				if (path != null && path.Length > 0)
					pathList.Add(path);
			}
			return DalteNex.Util.FileSystem.ExpandPaths(pathList, treeView.ExcludeDirs, treeView.ExcludeFiles, progress);
		}

		/// <summary>
		/// Each checked node is normalized and added to the directory or file set according to
		/// FlagIsDirectory. Only its immediate parent is then removed, and only if that parent was
		/// added earlier in CheckedNodes order. If C:\src is visited before C:\src\a.cs, only the
		/// file remains; in the reverse order, both remain.
		/// </summary>
		private void GetSelectedPaths(out Set directories, out Set files, IProgressProvider progress)
		{
			directories = new Set();
			files = new Set();
			foreach (ITreeNode node in treeView.CheckedNodes)
			{
				string path = node.FullPath;
				if (path != null && path.Length > 0)
				{
					path = DalteNex.Util.FileSystem.NormalizePath(path);
					if (((int)node.Flags & FlagIsDirectory) == FlagIsDirectory)
					{
						directories.Add(path);
					}
					else
					{
						files.Add(path);
					}

					// Remove parents.
					string parent = DalteNex.Util.FileSystem.GetParentPath(path);
					directories.Remove(parent);
					files.Remove(parent);
				}
			}
		}

		private void AddPathsToSelectedList(StringCollection paths)
		{
			using (new WaitCursor())
			{
				selectedItems.BeginUpdate();
				// The list box is unbound while pathList changes and rebound afterwards, so it
				// reloads the edited ArrayList. Paths that are already present are skipped, and
				// the list is sorted with the default comparer.
				selectedItems.DataSource = new object[]{};
				foreach (string path in paths)
					if (!pathList.Contains(path))
						pathList.Add(path);
				pathList.Sort();
				selectedItems.DataSource = pathList;
				selectedItems.EndUpdate();
			}
		}

		private void buttonRemoveFiles_Click(object sender, EventArgs e)
		{
			using (new WaitCursor())
			{
				selectedItems.BeginUpdate();

				// The selection is copied first because unbinding the list box replaces its items
				// and their selection.
				ArrayList selected = new ArrayList(selectedItems.SelectedItems);
				selectedItems.DataSource = new object[]{};
				foreach (object obj in selected)
					pathList.Remove(obj);
				selectedItems.DataSource = pathList;

				selectedItems.EndUpdate();
				RedoEnabledness(null,null);
			}
		}

		private void buttonSelectFiles_Click(object sender, EventArgs e)
		{
			using (new WaitCursor())
			{
				IProgressProvider progress = ProgressDialog.CreateProgressDialog(this);
				progress.Action = this._selectModified ? "Adding locally-modified files" : "Adding files";
				try
				{
					if (_selectModified)
					{
						Set directories, files;
						GetSelectedPaths(out directories, out files, progress);
						// The provider receives the directory and file sets from GetSelectedPaths;
						// only the local paths of the files it returns are added.
						ProviderFileCollectionReadOnly returnedFiles =
							Provider.LoadModifiedFiles(directories, files, false, false, progress);
						AddPathsToSelectedList(returnedFiles.GetLocalPaths());
					}
					else
					{
						AddPathsToSelectedList(GetSelectedPathsRecursively(progress));
					}

					// Reached only if adding succeeded; on an exception the error is logged and
					// shown, and the tree checks stay in place. The progress dialog is finished in
					// either case.
					UnselectTree();
				}
				catch (Exception exc)
				{
					Log.Write( LogLevel.Minimum, "Selecting modified files: {0}", exc );
					MessageBox.Show(this, exc.Message, "Load Files Error");
				}
				finally
				{
					progress.Finished();
				}
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			// Saves the tree's current expansion so that the next dialog opens with the same nodes
			// expanded.
			options.expandedPaths = treeView.ExpandedNodeString;
			Options.Save();

			base.OnClosed(e);
		}

		protected override void OnResize(EventArgs e)
		{
			// Clamps the right panel between minPanelWidth and the form width minus the center
			// panel and minPanelWidth. For example, a form 300 wide with a center panel of 112
			// allows at most 113, so a right panel of 240 shrinks to 113.
			rightPanel.Width = Math.Max( Math.Min
				(this.Width - centerPanel.Width - minPanelWidth, rightPanel.Width),
				minPanelWidth);

			base.OnResize (e);
		}

		private int _mouseCenterOrigin;
		/// <summary>
		/// Left-button press starts a splitter drag: the mouse is captured and the starting X is
		/// recorded.
		/// </summary>
		private void OnMouseDownCenterPanel(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				centerPanel.Capture = true;
				_mouseCenterOrigin = e.X;
			}
		}

		private void OnMouseMoveCenterPanel(object sender, MouseEventArgs e)
		{
			if (centerPanel.Capture)
			{
				// Dragging left shrinks the left panel, but not below minPanelWidth. Dragging
				// right widens it only while the filled right panel would keep at least
				// minPanelWidth. For example, with the left panel at 328, a delta of +10 gives
				// 338.
				int delta = e.X - _mouseCenterOrigin;

				if (delta < 0)
				{
					if (leftPanel.Width + delta < minPanelWidth)
						leftPanel.Width = minPanelWidth;
					else
						leftPanel.Width += delta;
				} else if (rightPanel.Width - delta >= minPanelWidth)
					leftPanel.Width += delta;
			}

		}

		private void OnMouseUpCenterPanel(object sender, MouseEventArgs e)
		{
			if (centerPanel.Capture)
				centerPanel.Capture = false;
		}


		/// <summary>
		/// Selects the node under the cursor on any button press, so that right-click commands act
		/// on that node.
		/// </summary>
		private void OnMouseDownTreeView(object sender, MouseEventArgs e)
		{
			treeView.SelectedNode = treeView.GetNodeAt(e.X, e.Y);
		}

		/// <summary>
		/// A right-click selects only the item under the cursor; a point off any item yields -1,
		/// which clears the selection.
		/// </summary>
		private void OnMouseDownFileList(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
				selectedItems.SelectedIndex = selectedItems.IndexFromPoint(e.X, e.Y);
		}

		/// <summary>
		/// Returns the path of the tree's selected node or of the list box's selected item,
		/// depending on the sender; otherwise it returns null.
		/// </summary>
		private string GetPathFromSelectedItem(object sender)
		{
			string path = null;
			if (sender == this.treeView)
			{
				ITreeNode node = treeView.SelectedITreeNode;
				if (node != null)
					path = node.FullPath;
			}
			else if (sender == this.selectedItems)
			{
				int index = selectedItems.SelectedIndex;
				if (index >= 0 && index < selectedItems.Items.Count)
					path = selectedItems.Items[index].ToString();
			}
			return path;
		}

		/// <summary>
		/// Shows a message and returns null when nothing is selected or when the path exists as a
		/// kind that is not allowed. A path that exists as neither a file nor a directory passes
		/// both checks.
		/// </summary>
		private string GetFilePathFromSelectedItem(object sender, bool allowFile, bool allowDirectory)
		{
			string path = GetPathFromSelectedItem(sender);

			if (path == null)
			{
				MessageBox.Show("No file is currently selected.", "No file selected");
				return null;
			}

			if (!allowDirectory && Directory.Exists(path))
			{
				MessageBox.Show("The selected path is a directory; this operation is" +
					" only valid on files:\n\n" + path, "Selection is a Directory");
				return null;
			}

			if (!allowFile && File.Exists(path))
			{
				MessageBox.Show("The selected path is a file; this operation is" +
					" only valid on directories:\n\n" + path, "Selection is a File");
				return null;
			}

			return path;
		}

		private bool _selectModified;

		/// <summary>
		/// OK needs a non-empty list, Remove needs a selected list item, and Select needs at least
		/// one checked tree node.
		/// </summary>
		private void RedoEnabledness(object sender, EventArgs e)
		{
			int checkCount = treeView.CheckedNodes.Count;

			buttonOk.Enabled           = selectedItems.Items.Count > 0;
			buttonRemoveFiles.Enabled  = selectedItems.SelectedIndices.Count > 0;
			buttonSelectFiles.Enabled  = checkCount > 0;
		}

		private void AfterSelectTreeView(object sender, TreeViewEventArgs e)
		{
			RedoEnabledness(sender, e);
		}

		#endregion
	}
}
