using System;
using System.IO;
using System.Drawing;
using System.Collections;

namespace DalteNex.GuiUtil
{
	/// <summary>
	/// The root of a local disk tree: one DirectoryTreeNode per logical drive. It has no path of
	/// its own, so checking it selects nothing.
	/// </summary>
	public class MyComputerTreeNode : ITreeNode
	{
		private bool includeFiles;

		public MyComputerTreeNode(bool includeFiles_)
		{
			includeFiles = includeFiles_;
		}

		public string Title {get {return "My Computer";}}
		public string FullPath {get {return "";}}
		public ITreeNodeFlags Flags {get {return ITreeNodeFlags.CanHaveChildren;}}
		public Image Icon {get {return null;}}

		public ICollection Children
		{
			get
			{
				ArrayList children = new ArrayList();
				foreach (string drive in Directory.GetLogicalDrives())
					children.Add(new DirectoryTreeNode(drive, includeFiles));
				return children;
			}
		}
	}
}
