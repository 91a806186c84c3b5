/*
 * Groups one repository's client-side cache behind a single object. Each persisted part is a
 * CacheMember built on the same folder, while label working folders, repository options and cloaks
 * are held only in memory. Changes to pending local deletions and the change set run between
 * BeginChanges and EndChanges, with EndChanges in a finally block so a failing change still closes
 * its batch. Tree notifications pass straight through to the owning ClientInstance.
 */
using System;
using System.Collections;
using System.IO;
using VaultLib;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// The client-side cache of one repository for one user, kept in Folder: the repository tree,
	/// check-outs, working folder assignments, pending local deletions, the change set and its
	/// comment, and the known changes. Each part is a CacheMember stored in its own file.
	/// </summary>
	public class TreeCache
	{
		private ClientInstance _clientInstance;
		private string _folder;
		private CacheMember_Repository _repository;
		private CacheMember_CheckOutList _checkOuts;
		private CacheMember_WorkingFolderAssignments _workingFolderAssignments;
		private CacheMember_PendingLocalDeletions _pendingLocalDeletions;
		private CacheMember_ChangeSetItems _changeSetItems;
		private CacheMember_ChangeSetComment _changeSetComment;
		private CacheMember_KnownChanges _knownChanges;
		private LabelWorkingFolderAssignments _labelWorkingFolderAssignments = new LabelWorkingFolderAssignments();
		/// <summary>
		/// This holds options built from a new VaultRepositoryOptions until RepositoryOptions is
		/// assigned.
		/// </summary>
		private VaultClientRepositoryOptions _repositoryOptions = new VaultClientRepositoryOptions(new VaultRepositoryOptions());
		/// <summary>
		/// SetCloakedObjectList replaces this collection as a whole rather than merging into it.
		/// </summary>
		private VaultNameValueCollection _cloaks = new VaultNameValueCollection();

		internal TreeCache(ClientInstance clientInstance, string folder)
		{
			_clientInstance = clientInstance;
			_folder = folder;
			// Each member gets the same folder, where it keeps its own file.
			_repository = new CacheMember_Repository(folder);
			_checkOuts = new CacheMember_CheckOutList(folder);
			_workingFolderAssignments = new CacheMember_WorkingFolderAssignments(folder);
			_pendingLocalDeletions = new CacheMember_PendingLocalDeletions(folder);
			_changeSetItems = new CacheMember_ChangeSetItems(folder);
			_changeSetComment = new CacheMember_ChangeSetComment(folder);
			_knownChanges = new CacheMember_KnownChanges(folder);
		}

		public ClientInstance ClientInstance
		{
			get { return _clientInstance; }
		}

		public string Folder
		{
			get { return _folder; }
		}

		#region repository

		public VaultClientRepository Repository
		{
			get { return _repository.Repository; }
		}

		public bool HasStructureData
		{
			// True once the repository has a root folder.
			get { return _repository.Repository.Root != null; }
		}

		internal void SaveRepository()
		{
			_repository.SaveIfNewer();
		}

		public VaultClientRepositoryOptions RepositoryOptions
		{
			get { return _repositoryOptions; }
			set { _repositoryOptions = value; }
		}

		/// <summary>
		/// Whether the file's extension is listed in the repository's mergeable extensions.
		/// </summary>
		public bool IsMergeable(VaultClientFile file)
		{
			// For example, for a file named Form1.cs, ext is cs, and a listed entry written as
			// *.cs or .cs trims to cs and matches.
			string ext = Path.GetExtension(file.Name).TrimStart('.');
			if (_repositoryOptions.MergeableFileExtensions != null)
			{
				foreach (string mergeable in _repositoryOptions.MergeableFileExtensions)
				{
					// The third argument true makes the comparison ignore case, so CS matches cs.
					if (string.Compare(mergeable.TrimStart('*', '.'), ext, true) == 0)
					{
						return true;
					}
				}
			}
			return false;
		}

		#endregion

		#region check-outs and cloaks

		public VaultClientCheckOutList CheckOuts
		{
			get { return _checkOuts.CheckOuts; }
		}

		internal void SetCheckOuts(VaultClientCheckOutList checkOuts)
		{
			// The new list is saved right after it is stored, with no batch around it.
			_checkOuts.CheckOuts = checkOuts;
			_checkOuts.SaveIfNewer();
		}

		/// <summary>
		/// Cloaked repository folders; names are the lower-case paths.
		/// </summary>
		public VaultNameValueCollection Cloaks
		{
			get { return _cloaks; }
		}

		public void SetCloakedObjectList(VaultNameValueCollection cloaks)
		{
			// A null argument becomes a new collection, so the lookups in IsCloakedRecursive
			// always have a collection to read.
			_cloaks = (cloaks == null) ? new VaultNameValueCollection() : cloaks;
		}

		/// <summary>
		/// Whether the folder or one of its ancestors is cloaked.
		/// </summary>
		public bool IsCloakedRecursive(VaultClientFolder folder)
		{
			// This walks up through Parent until it passes the root. For example, for folder A/B
			// with its parent A cloaked, the first step misses and the second hits.
			for (VaultClientFolder f = folder; f != null; f = f.Parent)
			{
				// The path is lower-cased to match how cloak names are stored; any non-null value
				// marks the path cloaked.
				if (_cloaks[f.FullPath.ToLower()] != null)
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region working folders

		public void GetWorkingFolderAssignments(ref string[] repositoryPaths, ref string[] diskPaths)
		{
			_workingFolderAssignments.GetWorkingFolderAssignments(ref repositoryPaths, ref diskPaths);
		}

		public string GetBestWorkingFolder(VaultClientFolder folder)
		{
			return _workingFolderAssignments.GetBestWorkingFolder(folder);
		}

		public string GetBestLabelWorkingFolder(VaultClientFolder folder)
		{
			// This uses the in-memory label assignments, not the saved working folder assignments.
			return _labelWorkingFolderAssignments.GetBestWorkingFolder(folder);
		}

		public string PhysicalPath(VaultClientFile file)
		{
			return _workingFolderAssignments.PhysicalPath(file);
		}

		public void UpdateWorkingFolderPath(string oldFullPath, string newFullPath)
		{
			_workingFolderAssignments.UpdateWorkingFolderPath(oldFullPath, newFullPath);
		}

		#endregion

		#region pending local deletions

		public void UpdatePendingLocalDeletion(PendingLocalDeletion deletion)
		{
			_pendingLocalDeletions.BeginChanges();
			try
			{
				_pendingLocalDeletions.Change_UpdatePendingLocalDeletion(deletion);
			}
			finally
			{
				_pendingLocalDeletions.EndChanges();
			}
		}

		public void RemovePendingLocalDeletionByRepositoryPath(string repositoryPath)
		{
			_pendingLocalDeletions.BeginChanges();
			try
			{
				_pendingLocalDeletions.Change_RemovePendingLocalDeletionByRepositoryPath(repositoryPath);
			}
			finally
			{
				_pendingLocalDeletions.EndChanges();
			}
		}

		public void UpdatePendingLocalDeletionsRepositoryPaths(string oldPathPrefix, string newPathPrefix)
		{
			_pendingLocalDeletions.BeginChanges();
			try
			{
				_pendingLocalDeletions.Change_UpdatePendingLocalDeletionsRepositoryPaths(oldPathPrefix, newPathPrefix);
			}
			finally
			{
				_pendingLocalDeletions.EndChanges();
			}
		}

		public void GetPendingLocalDeletions(string repositoryFolderPrefix, ref PendingLocalDeletion_Folder[] folders, ref PendingLocalDeletion_File[] files)
		{
			_pendingLocalDeletions.GetPendingLocalDeletions(repositoryFolderPrefix, ref folders, ref files);
		}

		#endregion

		#region change set

		public ChangeSetItemColl ChangeSetItems
		{
			get { return _changeSetItems.ChangeSetItems; }
		}

		internal void UpdateChangeSetFromDisk()
		{
			// The change set items, its comment and the known changes are reloaded from their own
			// files one after another.
			_changeSetItems.UpdateFromDisk();
			_changeSetComment.UpdateFromDisk();
			_knownChanges.UpdateFromDisk();
		}

		internal void RemoveChangeSetItems(ChangeSetItemColl items)
		{
			_changeSetItems.BeginChanges();
			try
			{
				_changeSetItems.Change_RemoveRange(items);
			}
			finally
			{
				_changeSetItems.EndChanges();
			}
		}

		public string ChangeSetComment
		{
			get { return _changeSetComment.ChangeSetComment; }
			set { _changeSetComment.ChangeSetComment = value; }
		}

		/// <summary>
		/// This exposes the member's own lock object, so a caller can hold it around reads of the
		/// KnownChanges table.
		/// </summary>
		public object KnownChangesLock
		{
			get { return _knownChanges.MemberLock; }
		}

		/// <summary>
		/// Repository path to the ChangeSetItem found for that file by the last scan.
		/// </summary>
		public Hashtable KnownChanges
		{
			get { return _knownChanges.KnownChanges; }
		}

		public void KnownChanges_Set(string repositoryPath, ChangeSetItem item)
		{
			_knownChanges.Set(repositoryPath, item);
		}

		public void KnownChanges_Remove(string repositoryPath)
		{
			_knownChanges.Remove(repositoryPath);
		}

		internal void SaveKnownChanges()
		{
			_knownChanges.Save();
		}

		#endregion

		#region tree notifications

		public void NotifyTreeNodeAdded(string repositoryPath)
		{
			// The cache raises no tree events itself; it forwards them to its ClientInstance.
			_clientInstance.NotifyTreeNodeAdded(repositoryPath);
		}

		public void NotifyTreeNodeRemoved(string repositoryPath)
		{
			_clientInstance.NotifyTreeNodeRemoved(repositoryPath);
		}

		public void NotifyTreeNodeChanged(string repositoryPath)
		{
			_clientInstance.NotifyTreeNodeChanged(repositoryPath);
		}

		#endregion
	}
}
