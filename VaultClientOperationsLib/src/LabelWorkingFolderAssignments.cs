/*
 * Maps repository folder paths to local disk folders and resolves the disk location of any folder
 * or file. A folder without its own entry inherits one from its nearest assigned ancestor, with
 * the intervening folder names appended; if no ancestor has an entry, the result is null.
 */
using System.Collections;
using System.IO;

namespace VaultClientOperationsLib
{
	public class LabelWorkingFolderAssignments
	{
		/// <summary>
		/// Keys compare without regard to case, so repository paths that differ only in case share
		/// one entry.
		/// </summary>
		Hashtable _assignments = new Hashtable(CaseInsensitiveHashCodeProvider.Default, CaseInsensitiveComparer.Default);

		public LabelWorkingFolderAssignments()
		{
		}

		public void SetWorkingFolder(string fullPath, string diskPath)
		{
			_assignments[fullPath] = diskPath;
		}

		public bool HasWorkingFolder(string fullPath)
		{
			return _assignments.ContainsKey(fullPath);
		}

		public string GetWorkingFolder(string fullPath)
		{
			return (string)_assignments[fullPath];
		}

		/// <summary>
		/// Recurses up through Parent until a folder with an entry is found, then combines names
		/// back down; for example, if $/a maps to C:\w, folder $/a/b/c resolves to C:\w\b\c.
		/// </summary>
		public string GetBestWorkingFolder(VaultClientFolder f)
		{
			if (f == null)
				return null;

			string path = GetWorkingFolder(f.FullPath);
			if (path != null)
				return path;

			if (f.Parent != null)
			{
				string parentPath = GetBestWorkingFolder(f.Parent);
				if (parentPath != null)
					return Path.Combine(parentPath, f.Name);
				else
					return null;
			}
			else return null;
		}

    	public void RemoveWorkingFolder(string fullPath)
		{
			_assignments.Remove(fullPath);
		}
		public string PhysicalPath(VaultClientFile f)
		{
			string path = GetBestWorkingFolder(f.Parent);
			if (path != null)
				return Path.Combine(path, f.Name);
			else
				return null;
		}




		public void ClearAssignments()
		{
			_assignments.Clear();
		}
	}
}
