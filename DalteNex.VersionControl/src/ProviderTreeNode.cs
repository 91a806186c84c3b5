/*
 * Presents a version-control provider's server folders as a tree for the GuiUtil tree control,
 * built only as far as it is browsed. A ProviderTreeNode root is labelled with the provider name
 * and connection and has one child for the server root path. Each ServerDirectoryTreeNode asks the
 * provider for the subfolders of its own path and wraps each one as another node. Nodes sort by
 * Title through IComparable.
 */
using System;
using System.Drawing;
using System.Collections;
using DalteNex.GuiUtil;

namespace DalteNex.VersionControl
{
	public abstract class ProviderTreeNodeBase : ITreeNode, IComparable
	{
		private Provider _provider;

		protected ProviderTreeNodeBase(Provider provider)
		{
			_provider = provider;
		}

		public abstract string Title { get; }
		public abstract string FullPath { get; }
		public abstract ITreeNodeFlags Flags { get; }
		public virtual Image Icon { get { return ImageFiles.GetBitmap("Folder.bmp"); } }
		public abstract System.Collections.ICollection Children { get; }

		public Provider Provider { get { return _provider; } }

		/// <summary>
		/// Orders nodes by Title alone, so sibling folders with equal names compare as equal; the
		/// argument must be an ITreeNode or the cast throws.
		/// </summary>
		public int CompareTo(object x)
		{
			return Title.CompareTo(((ITreeNode) x).Title);
		}
	}

	public class ProviderTreeNode : ProviderTreeNodeBase
	{
		public ProviderTreeNode(Provider provider)
			: base(provider)
		{}

		public override string Title
		{
			get { return string.Format("{0}: {1}", Provider.Name, Provider.Connection.DisplayString); }
		}

		public override string FullPath
		{
			get { return Provider.ServerPathRoot; }
		}

		public override ITreeNodeFlags Flags
		{
			get { return ITreeNodeFlags.Expandable | ITreeNodeFlags.SupportsPath; }
		}

		public override System.Collections.ICollection Children
		{
			get
			{
				ArrayList children = new ArrayList();
				// The root node's only child is the directory node for the server root path.
				children.Add(new ServerDirectoryTreeNode(Provider, Provider.ServerPathRoot));
				return children;
			}
		}
	}

	public class ServerDirectoryTreeNode : ProviderTreeNodeBase
	{
		private string _path;

		public ServerDirectoryTreeNode(Provider provider, string path)
			: base(provider)
		{
			_path = path;
		}

		public override string Title
		{
			get
			{
				// Keeps the text after the last / or \, so "root/proj/src" gives "src"; a path
				// ending in a separator, like "root/", leaves an empty name that is shown as "/".
				string folder = _path;
				int pos = folder.LastIndexOfAny(_pathSepChars);
				if (pos >= 0)
					folder = folder.Substring(pos + 1);
				if (folder.Length == 0)
					return "/";	// fake root path name 
				return folder;
			}
		}
		public override string FullPath { get { return _path; } }
		public override ITreeNodeFlags Flags { get { return ITreeNodeFlags.Expandable; } }

		private static char[] _pathSepChars = new char[] { '/', '\\' };

		public override System.Collections.ICollection Children
		{
			get
			{
				// Built fresh on every read, so each read queries the provider again and nothing
				// is cached; Sort then orders the subfolders by Title through CompareTo.
				ArrayList children = new ArrayList();
				IEnumerator i = Provider.EnumerateServerPaths(_path, false, true, false);
				while (i.MoveNext())
				{
					children.Add(new ServerDirectoryTreeNode(Provider, i.Current.ToString()));
				}
				children.Sort();
				return children;
			}
		}
	}
}
