using System;

namespace VaultLib
{
	/// <summary>
	/// Helpers for repository paths such as "$/a/b/c.txt" (forward slashes, root "$").
	/// </summary>
	public class RepositoryPath
	{
		private const char Separator = '/';

		/// <summary>
		/// Joins a folder and a relative path with exactly one separator; an empty part gives the
		/// other one back.
		/// </summary>
		public static string Combine(string folder, string path)
		{
			if (folder == null || folder.Length == 0)
				return path;
			if (path == null || path.Length == 0)
				return folder;
			return folder.TrimEnd(Separator) + Separator + path.TrimStart(Separator);
		}

		/// <summary>
		/// The folder part of a path: "$/a/b.txt" gives "$/a"; a path without a separator gives "".
		/// </summary>
		public static string GetFolder(string path)
		{
			int i = path.LastIndexOf(Separator);
			return (i < 0) ? string.Empty : path.Substring(0, i);
		}

		/// <summary>
		/// The part of path below folder (compared without case): "$/a" and "$/a/b/c.txt" give
		/// "b/c.txt", and the folder itself gives "". A path outside folder comes back unchanged.
		/// </summary>
		public static string GetRelativePath(string folder, string path)
		{
			string top = NormalizeFolder(folder);
			if (string.Compare(path, top, true) == 0)
				return string.Empty;
			if (path.ToLower().StartsWith(top.ToLower() + Separator))
				return path.Substring(top.Length + 1);
			return path;
		}

		/// <summary>
		/// A folder path without trailing separators, as the tree stores it ("$/a/" gives "$/a").
		/// </summary>
		public static string NormalizeFolder(string folder)
		{
			string result = folder.TrimEnd(Separator);
			return (result.Length == 0) ? folder : result;
		}
	}
}
