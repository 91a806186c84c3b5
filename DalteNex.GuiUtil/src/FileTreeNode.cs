using System;
using System.IO;
using System.Drawing;
using System.Collections;

namespace DalteNex.GuiUtil
{
	/// <summary>
	/// A local file in a GartatiaTreeView; it has no children.
	/// </summary>
	public class FileTreeNode : ITreeNode
	{
		private string path;

		public FileTreeNode(string path_)
		{
			path = path_;
		}

		public string Title {get {return Path.GetFileName(path);}}
		public string FullPath {get {return path;}}
		public ITreeNodeFlags Flags {get {return 0;}}
		public Image Icon {get {return null;}}
		public ICollection Children {get {return null;}}
	}
}
