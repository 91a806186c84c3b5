using System;
using System.IO;
using System.Drawing;
using System.Collections;

namespace DalteNex.GuiUtil
{
	/// <summary>
	/// A local directory in a GartatiaTreeView; its children are its subdirectories, followed by
	/// its files when includeFiles is set.
	/// </summary>
	public class DirectoryTreeNode : ITreeNode
	{
		private string path;
		private bool includeFiles;

		public DirectoryTreeNode(string path_, bool includeFiles_)
		{
			path = path_;
			includeFiles = includeFiles_;
		}

		/// <summary>
		/// The last path segment; a drive root shows as "C:", the Unix root as "/".
		/// </summary>
		public string Title
		{
			get
			{
				string trimmed = path.TrimEnd('\\', '/');
				if (trimmed.Length == 0)
					return "/";
				string name = Path.GetFileName(trimmed);
				return (name.Length == 0) ? trimmed : name;
			}
		}

		public string FullPath {get {return path;}}
		public ITreeNodeFlags Flags {get {return ITreeNodeFlags.CanHaveChildren;}}
		public Image Icon {get {return ImageFiles.GetBitmap("Folder.bmp");}}

		public ICollection Children
		{
			get
			{
				ArrayList children = new ArrayList();
				string[] dirs = Directory.GetDirectories(path);
				Array.Sort(dirs);
				foreach (string dir in dirs)
					children.Add(new DirectoryTreeNode(dir, includeFiles));
				if (includeFiles)
				{
					string[] files = Directory.GetFiles(path);
					Array.Sort(files);
					foreach (string file in files)
						children.Add(new FileTreeNode(file));
				}
				return children;
			}
		}
	}
}
