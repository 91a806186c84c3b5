using System;
using System.Collections;
using VaultClientOperationsLib;
using DalteNex.Util;

namespace DalteNex.VersionControl.Vault31
{
	/// <summary>
	/// Performs a recursive enumeration of all files and/or folders in a project,
	/// optionally filtering by paths.
	/// </summary>
	internal class VaultPathEnumerator : IEnumerator
	{
		VaultConnection _connection;
		bool _includeDirectories;
		bool _includeFiles;
		bool _recursive;
		bool _includeBranches;

		/// <summary>
		/// Holds folders still to be expanded; popping from the top makes the walk depth-first.
		/// </summary>
		Stack _paths = new Stack(); // not VaultClientFolder due to bizzare Vault bug
		/// <summary>
		/// Holds found items waiting to be returned, in the order they were found within each
		/// expanded folder.
		/// </summary>
		Queue _files = new Queue();  // not VaultClientFile due to bizzare Vault bug

		VaultClientTreeObject _current;

		public VaultPathEnumerator(VaultConnection connection, string rootPath, bool recursive, 
			bool includeDirectories, bool includeFiles, bool includeBranches)
		{
			// Strip one trailing slash so the lookup gets the same path form as the repository
			// tree, e.g. "$/proj/" becomes "$/proj".
			if (rootPath.EndsWith("/"))
			{
				rootPath = rootPath.Substring(0, rootPath.Length - 1);
			}
			_connection = connection;
			_recursive = recursive;
			_includeDirectories = includeDirectories;
			_includeFiles = includeFiles;
			_includeBranches = includeBranches;

			Log.Write(LogLevel.Trace, "VaultPathEnumerator: root={0}, recursive={1}, dirs={2}, files={3}, branches={4}", 
				rootPath, recursive, includeDirectories, includeFiles, includeBranches);

			VaultClientTreeObject to = _connection.Repository.Root.FindTreeObjectRecursive(rootPath);
			// An unknown root leaves both collections empty, so the first MoveNext returns false
			// and nothing is thrown.
			if (to == null) 
			{
				return;
			}

			// Handle case where passed in a path to specific file
			if (to is VaultClientFile)
			{
				// A file root yields at most that one file; the directory, recursive and branch
				// flags do not apply to it.
				if (includeFiles)
				{
					_files.Enqueue(to);
				}
				return;
			}

			_paths.Push(to);
		}

		#region IEnumerator members

		public void Reset() 
		{
			// The constructor fills the stack and queue only once, so a restart cannot rebuild
			// them.
			throw new NotSupportedException("VaultPathEnumerator.Reset()");
		}

		/// <summary>
		/// Performs depth-first search of file system.
		/// </summary>
		/// <returns>True if there are more objects; false if search is finished.</returns>
		public bool MoveNext()
		{
			// Expand folders only until something is queued, so a large tree is read lazily as
			// results are taken.
			while (_files.Count == 0 && _paths.Count > 0)
			{
				VaultClientFolder folder = (VaultClientFolder) _paths.Pop(); // Vault bug in .Pop()
				// A folder's subfolders are read only when they are to be returned or descended
				// into.
				if (_includeDirectories || _recursive)
				{
					foreach (VaultClientFolder subfolder in folder.Folders)
					{
						if (_includeDirectories)
						{
							// Branched subfolders are left out of the results, but with recursion
							// they are still descended into.
							if (_includeBranches || ! subfolder.Branched)
							{
								_files.Enqueue(subfolder);
							}
						}
						if (_recursive)
						{
							_paths.Push(subfolder);
						}
					}
				}
				if (_includeFiles)
				{
					foreach (VaultClientFile file in folder.Files)
					{
						if (_includeBranches || ! file.Branched)
						{
							_files.Enqueue(file);
						}
					}
				}
			}

			if (_files.Count > 0)
			{
				_current = (VaultClientTreeObject) _files.Dequeue();

				Log.Write(LogLevel.Trace, "VaultPathEnumerator: found {0}", _current.FullPath);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the full repository path, not the tree object; before the first successful
		/// MoveNext _current is null and this throws.
		/// </summary>
		public object Current 
		{
			get
			{
				return _current.FullPath;
			}
		}

		#endregion

		/// <summary>
		/// Returns the full VaultClientFile represented by the current enumeration result.
		/// </summary>
		public VaultClientTreeObject CurrentFile
		{
			get
			{
				return _current;
			}
		}

	}
}
