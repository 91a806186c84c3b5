/*
 * Runs a modal dialog that lists each provider as a checkable root of a folder tree and returns
 * the checked server paths. The constructor is private, so the static Show is the only entry. Show
 * fills the tree, preselects the initial paths, shows the dialog and, on OK, copies the checked
 * nodes out. buttonOk_Click enforces the count limits before the dialog may close.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using DalteNex.GuiUtil;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// Tree of the server folders of one or more providers, where the user checks the paths to use.
	/// </summary>
	public class ServerPathSelector : Form
	{
		private Label labelPrompt;
		private GartatiaTreeView treeView;
		private Panel panelActions;
		private Button buttonOk;
		private Button buttonCancel;

		private int _minNumPaths;
		private int _maxNumPaths;

		private ServerPathSelector(int minNumPaths, int maxNumPaths)
		{
			_minNumPaths = minNumPaths;
			_maxNumPaths = maxNumPaths;
			InitializeComponent();
		}

		/// <summary>
		/// Shows the roots' folders with initialPaths checked. On OK, adds each checked path and
		/// its provider to paths and providers, and returns true; returns false on Cancel.
		/// </summary>
		public static bool Show(Form parent, string title, string prompt, int minNumPaths, int maxNumPaths,
			ProviderCollectionReadOnly roots, ProviderCollection providers, StringCollection paths,
			StringCollection initialPaths)
		{
			using (ServerPathSelector form = new ServerPathSelector(minNumPaths, maxNumPaths))
			{
				form.Text = title;
				form.labelPrompt.Text = prompt;
				foreach (Provider provider in roots)
					form.treeView.AddRoot(new ProviderTreeNode(provider));
				if (initialPaths != null && initialPaths.Count > 0 && roots.Count > 0)
					form.treeView.GoToNodes(initialPaths, true);
				if (form.ShowDialog(parent) != DialogResult.OK)
					return false;
				// Both collections are appended to, not cleared, and they stay in step: the
				// provider at each new index belongs to the path at the same index.
				foreach (ProviderTreeNodeBase node in form.treeView.CheckedNodes)
				{
					providers.Add(node.Provider);
					paths.Add(node.FullPath);
				}
				return true;
			}
		}

		private void buttonOk_Click(object sender, EventArgs e)
		{
			int count = treeView.CheckedNodes.Count;
			if (count < _minNumPaths || count > _maxNumPaths)
			{
				MessageBox.Show(this, count < _minNumPaths
					? string.Format("Check at least {0} path(s).", _minNumPaths)
					: string.Format("Check at most {0} path(s).", _maxNumPaths), Text);
				// Cancels the close that the button's OK DialogResult would cause. For example,
				// with a minimum of 1 and nothing checked, the message shows and the dialog stays
				// open.
				DialogResult = DialogResult.None;
			}
		}

		private void InitializeComponent()
		{
			this.labelPrompt = new Label();
			this.treeView = new GartatiaTreeView();
			this.panelActions = new Panel();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.panelActions.SuspendLayout();
			this.SuspendLayout();

			this.labelPrompt.Dock = DockStyle.Top;
			this.labelPrompt.Size = new Size(408, 32);
			this.labelPrompt.TextAlign = ContentAlignment.MiddleLeft;
			this.treeView.Dock = DockStyle.Fill;
			this.treeView.CheckBoxes = true;
			this.treeView.TabIndex = 0;

			this.panelActions.Controls.AddRange(new Control[] { this.buttonCancel, this.buttonOk });
			this.panelActions.Dock = DockStyle.Bottom;
			this.panelActions.Size = new Size(408, 40);
			this.buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonOk.DialogResult = DialogResult.OK;
			this.buttonOk.Location = new Point(216, 8);
			this.buttonOk.Size = new Size(88, 23);
			this.buttonOk.TabIndex = 1;
			this.buttonOk.Text = "&OK";
			this.buttonOk.Click += new EventHandler(this.buttonOk_Click);
			this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(312, 8);
			this.buttonCancel.Size = new Size(88, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "&Cancel";

			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(408, 400);
			this.Controls.AddRange(new Control[] { this.treeView, this.labelPrompt, this.panelActions });
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.panelActions.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
