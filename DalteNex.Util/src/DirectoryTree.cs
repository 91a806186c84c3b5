using System;
using System.Collections;

namespace DalteNex.Util
{
	/// <summary>
	/// Set of paths that lists them in tree order: each folder's entries come right after it, and
	/// '/' or '\' sorts before every other character.
	/// </summary>
	public class DirectoryTree : IEnumerable
	{
		ArrayList _paths = new ArrayList();
		Hashtable _known = new Hashtable();
		bool _sorted = true;

		public DirectoryTree()
		{
		}

		public void AddFile(string path)
		{
			if (_known.ContainsKey(path))
				return;
			_known[path] = path;
			_paths.Add(path);
			_sorted = false;
		}

		public IEnumerator GetEnumerator()
		{
			return GetEnumerator(null, true);
		}

		/// <summary>
		/// Paths under root (all of them for a null root); without recursive, only those directly
		/// in root.
		/// </summary>
		public IEnumerator GetEnumerator(string root, bool recursive)
		{
			if (!_sorted)
			{
				_paths.Sort(new TreeOrder());
				_sorted = true;
			}

			ArrayList result = new ArrayList();
			foreach (string path in _paths)
			{
				if (root == null)
				{
					result.Add(path);
					continue;
				}
				string prefix = root.TrimEnd('/', '\\');
				if (path.Length <= prefix.Length + 1 || !path.StartsWith(prefix) || !IsSeparator(path[prefix.Length]))
					continue;
				if (recursive || path.IndexOfAny(_separators, prefix.Length + 1) < 0)
					result.Add(path);
			}
			return result.GetEnumerator();
		}

		static char[] _separators = new char[] { '/', '\\' };

		static bool IsSeparator(char c)
		{
			return c == '/' || c == '\\';
		}

		class TreeOrder : IComparer
		{
			public int Compare(object x, object y)
			{
				string a = (string)x;
				string b = (string)y;
				for (int i = 0; i < a.Length && i < b.Length; i++)
				{
					if (a[i] == b[i] || (IsSeparator(a[i]) && IsSeparator(b[i])))
						continue;
					if (IsSeparator(a[i]))
						return -1;
					if (IsSeparator(b[i]))
						return 1;
					return a[i] < b[i] ? -1 : 1;
				}
				return a.Length - b.Length;
			}
		}
	}
}
