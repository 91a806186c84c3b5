/*
 * Keeps per-folder client cache state in CacheMember subclasses: the repository tree, working
 * folder assignments, pending local deletions, selection string, change set comment, check-out
 * list, expanded nodes, change set items, last structure get time and known changes. Each one
 * holds an in-memory copy and loads or saves it through the base class. Every constructor loads
 * the saved copy between TakeSystemMutex and ReleaseSystemMutex, and every write to disk happens
 * inside that same pair, often with MemberLock taken first. Batched members need BeginChanges
 * before any Change_ call and EndChanges to finish the batch. The repository and check-out list
 * members override serialization with their own stream formats.
 */
using System;
using System.IO;
using System.Collections;
using VaultLib;
using VaultClientNetLib;

namespace VaultClientOperationsLib {

	/// <summary>
	/// Holds the repository tree. It is loaded by the constructor and written only by SaveIfNewer
	/// or SaveIfNothingOnDisk, not on each change.
	/// </summary>
	internal class CacheMember_Repository : CacheMember {

		/// <summary>
		/// Placeholder repository kept until a saved copy loads; Update leaves it in place when
		/// nothing is read.
		/// </summary>
		private VaultClientRepository _repository = new VaultClientRepository(-1, string.Empty, 0L, null);

		public CacheMember_Repository(string folder) : base(folder) {
			TakeSystemMutex();
			try {
				Update();
			} finally {
				ReleaseSystemMutex();
			}
		}

		/// <summary>
		/// Replaces the in-memory repository only when UpdateObjectFromDisk reports a load; callers
		/// hold the system mutex around it.
		/// </summary>
		private void Update() {
			object loaded = null;
			if (UpdateObjectFromDisk(ref loaded)) {
				_repository = (VaultClientRepository)loaded;
			}
		}

		public VaultClientRepository Repository {
			get { return _repository; }
		}

		/// <summary>
		/// Writes the repository when MustSaveEntireRepository is set, the file is missing, or the
		/// in-memory RevID is above the saved summary's. For example, 12 in memory against 10 on
		/// disk saves, but 10 against 10 does not.
		/// </summary>
		public void SaveIfNewer() {
			TakeSystemMutex();
			try {
				bool mustSave = false;
				if (_repository.MustSaveEntireRepository || !File.Exists(CacheMemberFile)) {
					mustSave = true;
				} else {
					FileStream stream = new FileStream(CacheMemberFile, FileMode.Open, FileAccess.Read, FileShare.Read);
					// Only the summary is read, which is enough to compare RevID values.
					VaultClientRepository onDisk = VaultClientRepository.ReadSummary(stream);
					stream.Close();
					if (_repository.RevID > onDisk.RevID) {
						mustSave = true;
					}
				}
				if (mustSave) {
					SaveObjectToDisk(_repository);
					// Cleared only after the save has run, so a pending full save is not lost if
					// the write throws.
					_repository.MustSaveEntireRepository = false;
				}
			} finally {
				ReleaseSystemMutex();
			}
		}

		/// <summary>
		/// Writes only when no file exists, so it never replaces a saved copy; both outcomes are
		/// logged under refresh.
		/// </summary>
		public void SaveIfNothingOnDisk() {
			TakeSystemMutex();
			try {
				if (!File.Exists(CacheMemberFile)) {
					SimpleLogger.Log.WriteLine("refresh", "SaveIfNothingOnDisk: nothing on disk, saving");
					SaveObjectToDisk(_repository);
				} else {
					SimpleLogger.Log.WriteLine("refresh", "SaveIfNothingOnDisk: not saving");
				}
			} finally {
				ReleaseSystemMutex();
			}
		}

		/// <summary>
		/// Reads the repository from CacheMemberFile; with no Folder it returns false without
		/// touching disk.
		/// </summary>
		protected override bool DeserializeCacheMember(ref object o, ref DateTime lastSyncTime) {
			if (Folder == null) {
				return false;
			}
			FileStream stream = null;
			bool succeeded = false;
			try {
				stream = new FileStream(CacheMemberFile, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
				o = VaultClientRepository.Read(stream);
				succeeded = true;
			} catch (Exception) {
				if (stream != null) {
					stream.Close();
					stream = null;
				}
				File.Delete(CacheMemberFile);
				return false;
			} finally {
				if (stream != null) {
					stream.Close();
				}
				// lastSyncTime takes the file's write time only after a successful read; the catch
				// path returns false and leaves it unchanged.
				if (succeeded) {
					lastSyncTime = File.GetLastWriteTime(CacheMemberFile);
				}
			}
			return true;
		}

		/// <summary>
		/// Writes the repository to CacheMemberFile through a 32768-byte buffer; write exceptions
		/// propagate and leave lastSyncTime unchanged.
		/// </summary>
		protected override bool SerializeCacheMember(object o, ref DateTime lastSyncTime) {
			if (Folder == null) {
				return false;
			}
			EnsureFolderExists();
			FileStream stream = null;
			BufferedStream buffered = null;
			bool succeeded = false;
			try {
				// FileMode.Create truncates any older content before the new data is written.
				stream = new FileStream(CacheMemberFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
				buffered = new BufferedStream(stream, 32768);
				VaultClientRepository repository = (VaultClientRepository)o;
				repository.Write(buffered);
				succeeded = true;
			} finally {
				// The buffer is closed first so its pending bytes are flushed into the file before
				// the file stream closes.
				if (buffered != null) {
					buffered.Close();
				}
				if (stream != null) {
					stream.Close();
				}
				if (succeeded) {
					lastSyncTime = File.GetLastWriteTime(CacheMemberFile);
				}
			}
			return true;
		}

		/// <summary>
		/// Changes only the in-memory Shares table; nothing reaches disk until a later save writes
		/// the repository.
		/// </summary>
		public void DeleteShare(long ID) {
			_repository.Shares.Remove(ID);
		}

		public bool IsShared(long ID) {
			return _repository.Shares.ContainsKey(ID);
		}
	}

	/// <summary>
	/// Maps repository full paths to disk folders. Every change reloads from disk, edits and saves
	/// while holding MemberLock and the system mutex.
	/// </summary>
	internal class CacheMember_WorkingFolderAssignments : CacheMember {

		/// <summary>
		/// Keys compare case-insensitively, so $/A and $/a name one assignment.
		/// </summary>
		private Hashtable _assignments = new Hashtable(CaseInsensitiveHashCodeProvider.Default, CaseInsensitiveComparer.Default);

		public CacheMember_WorkingFolderAssignments(string folder) : base(folder) {
			TakeSystemMutex();
			try {
				Update();
			} finally {
				ReleaseSystemMutex();
			}
		}

		public void UpdateFromDisk() {
			TakeSystemMutex();
			try {
				Update();
			} finally {
				ReleaseSystemMutex();
			}
		}

		/// <summary>
		/// Swaps in the loaded table under MemberLock, the same lock the readers take.
		/// </summary>
		private void Update() {
			object loaded = null;
			if (UpdateObjectFromDisk(ref loaded)) {
				lock (MemberLock) {
					_assignments = (Hashtable)loaded;
				}
			}
		}

		/// <summary>
		/// Reloads first so the new assignment goes into the latest saved table, then saves it.
		/// Afterwards it drops pending local deletions under fullPath in a batch of its own, while
		/// MemberLock is still held but after the system mutex is released.
		/// </summary>
		public void SetWorkingFolder(string fullPath, string diskPath, CacheMember_PendingLocalDeletions pendingLocalDeletionsCacheMember) {
			lock (MemberLock) {
				TakeSystemMutex();
				try {
					Update();
					_assignments[fullPath] = diskPath;
					SaveObjectToDisk(_assignments);
				} finally {
					ReleaseSystemMutex();
				}
				pendingLocalDeletionsCacheMember.BeginChanges();
				pendingLocalDeletionsCacheMember.Change_RemovePendingLocalDeletionsByRepositoryPathPrefix(fullPath, this);
				pendingLocalDeletionsCacheMember.EndChanges();
			}
		}

		/// <summary>
		/// Moves the disk path from oldFullPath to newFullPath. If oldFullPath has no entry, the
		/// lookup yields null and newFullPath is stored with a null value.
		/// </summary>
		public void UpdateWorkingFolderPath(string oldFullPath, string newFullPath) {
			lock (MemberLock) {
				TakeSystemMutex();
				try {
					Update();
					string diskPath = (string)_assignments[oldFullPath];
					_assignments.Remove(oldFullPath);
					_assignments[newFullPath] = diskPath;
					SaveObjectToDisk(_assignments);
				} finally {
					ReleaseSystemMutex();
				}
			}
		}

		public bool HasWorkingFolder(string fullPath) {
			lock (MemberLock) {
				return _assignments.ContainsKey(fullPath);
			}
		}

		/// <summary>
		/// Keys and values are copied in one pass under the lock, so index i in both arrays comes
		/// from the same entry.
		/// </summary>
		public void GetWorkingFolderAssignments(ref string[] fullPaths, ref string[] diskPaths) {
			ArrayList fullPathList = new ArrayList();
			ArrayList diskPathList = new ArrayList();
			lock (MemberLock) {
				foreach (DictionaryEntry entry in _assignments) {
					fullPathList.Add((string)entry.Key);
					diskPathList.Add((string)entry.Value);
				}
			}
			fullPaths = (string[])fullPathList.ToArray(typeof(string));
			diskPaths = (string[])diskPathList.ToArray(typeof(string));
		}

		public string GetWorkingFolder(string fullPath) {
			lock (MemberLock) {
				return (string)_assignments[fullPath];
			}
		}

		public long GetIDForWorkingFolder(string diskPath) {
			lock (MemberLock) {
				foreach (DictionaryEntry entry in _assignments) {
					if (entry.Value != null && ((string)entry.Value).ToLower() == diskPath.ToLower()) {
						return (long)entry.Key;
					}
				}
			}
			return -1L;
		}

		/// <summary>
		/// Walks up the parents until one has an assignment, then appends the names below it. For
		/// example, with $/a mapped to C:\w and no entry for $/a/b or $/a/b/c, $/a/b/c yields
		/// C:\w\b\c. Returns null when f is null or no ancestor is assigned.
		/// </summary>
		public string GetBestWorkingFolder(VaultClientFolder f) {
			if (f == null) {
				return null;
			}
			string workingFolder = GetWorkingFolder(f.FullPath);
			if (workingFolder != null) {
				return workingFolder;
			}
			if (f.Parent != null) {
				string parentWorkingFolder = GetBestWorkingFolder(f.Parent);
				if (parentWorkingFolder != null) {
					return Path.Combine(parentWorkingFolder, f.Name);
				}
				return null;
			}
			return null;
		}

		/// <summary>
		/// Reloads, removes and saves under both locks; removing a path that has no entry still
		/// rewrites the file.
		/// </summary>
		public void RemoveWorkingFolder(string fullPath) {
			lock (MemberLock) {
				TakeSystemMutex();
				try {
					Update();
					_assignments.Remove(fullPath);
					SaveObjectToDisk(_assignments);
				} finally {
					ReleaseSystemMutex();
				}
			}
		}

		/// <summary>
		/// Disk location of a file under its parent's best working folder, or null when no ancestor
		/// has one.
		/// </summary>
		public string PhysicalPath(VaultClientFile f) {
			string workingFolder = GetBestWorkingFolder(f.Parent);
			if (workingFolder != null) {
				return Path.Combine(workingFolder, f.Name);
			}
			return null;
		}
	}

	/// <summary>
	/// Pending local deletions keyed case-insensitively by RepositoryPath; edits need BeginChanges
	/// first and end with EndChanges.
	/// </summary>
	internal class CacheMember_PendingLocalDeletions : BatchedChangesCacheMember {

		private Hashtable _deletions = new Hashtable(CaseInsensitiveHashCodeProvider.Default, CaseInsensitiveComparer.Default);

		public CacheMember_PendingLocalDeletions(string folder) : base(folder) {
			TakeSystemMutex();
			try {
				Update();
			} finally {
				ReleaseSystemMutex();
			}
		}

		private void Update() {
			object loaded = null;
			if (UpdateObjectFromDisk(ref loaded)) {
				lock (MemberLock) {
					_deletions = (Hashtable)loaded;
				}
			}
		}

		/// <summary>
		/// Hands Update to the base class as the reload callback for this batch.
		/// </summary>
		public void BeginChanges() {
			BeginChanges(new CacheMember.UpdateFunc(Update));
		}

		public void EndChanges() {
			// Hands the current table to the base class's EndChanges.
			EndChanges(_deletions);
		}

		/// <summary>
		/// Keyed by deletion.RepositoryPath, so a second deletion for the same path replaces the
		/// first.
		/// </summary>
		public void Change_UpdatePendingLocalDeletion(PendingLocalDeletion deletion) {
			if (DoingChanges == 0) {
				throw new Exception("Can't perform Change_UpdatePendingLocalDeletion without a previous call to BeginChanges().");
			}
			lock (MemberLock) {
				_deletions[deletion.RepositoryPath] = deletion;
			}
		}

		public void Change_RemovePendingLocalDeletionByRepositoryPath(string repositoryPath) {
			if (DoingChanges == 0) {
				throw new Exception("Can't perform Change_RemovePendingLocalDeletionByRepositoryPath without a previous call to BeginChanges().");
			}
			lock (MemberLock) {
				_deletions.Remove(repositoryPath);
			}
		}

		/// <summary>
		/// Drops deletions under repositoryPathPrefix unless a deeper folder on the way to them has
		/// its own working folder assignment; all other entries are put back unchanged. The table
		/// is copied and cleared, then each entry is either re-added or skipped.
		/// </summary>
		public void Change_RemovePendingLocalDeletionsByRepositoryPathPrefix(string repositoryPathPrefix, CacheMember_WorkingFolderAssignments workingFolderAssignmentsCacheMember) {
			if (DoingChanges == 0) {
				throw new Exception("Can't perform Change_RemovePendingLocalDeletionsByRepositoryPathPrefix without a previous call to BeginChanges().");
			}
			lock (MemberLock) {
				ArrayList entries = new ArrayList();
				foreach (DictionaryEntry entry in _deletions) {
					entries.Add(entry);
				}
				Change_ClearPendingLocalDeletions();
				foreach (DictionaryEntry entry in entries) {
					PendingLocalDeletion deletion = (PendingLocalDeletion)entry.Value;
					// The prefix test compares lowercase copies, so case does not matter.
					string path = deletion.RepositoryPath.ToLower();
					if (path.StartsWith(repositoryPathPrefix.ToLower())) {
						bool coveredByOtherWorkingFolder = false;
						string currentPath = repositoryPathPrefix;
						// The remainder after the prefix is lowercase because path was lowered;
						// its folder part is split into segments so each nested folder can be
						// tested in turn.
						string remainingFolder = VaultLib.RepositoryPath.GetFolder(path.Substring(repositoryPathPrefix.Length, path.Length - repositoryPathPrefix.Length));
						string[] segments = remainingFolder.TrimStart('/').Split('/');
						// For example, prefix $/a with segments b and c checks $/a/b and then
						// $/a/b/c; the first one that has an assignment keeps the deletion.
						for (int i = 0; i < segments.Length; i++) {
							currentPath = VaultLib.RepositoryPath.Combine(currentPath, segments[i]);
							if (workingFolderAssignmentsCacheMember.GetWorkingFolder(currentPath) != null) {
								coveredByOtherWorkingFolder = true;
								break;
							}
						}
						// No deeper assignment: the deletion now falls under the new working
						// folder and is dropped.
						if (!coveredByOtherWorkingFolder) {
							continue;
						}
					}
					// Re-added through Change_UpdatePendingLocalDeletion, so it is keyed by the
					// deletion's own RepositoryPath.
					Change_UpdatePendingLocalDeletion(deletion);
				}
			}
		}

		public void Change_ClearPendingLocalDeletions() {
			if (DoingChanges == 0) {
				throw new Exception("Can't perform Change_ClearPendingLocalDeletions without a previous call to BeginChanges().");
			}
			lock (MemberLock) {
				_deletions.Clear();
			}
		}

		/// <summary>
		/// Returns deletions whose key starts with repositoryFolderPrefix, ignoring case, split by
		/// type: PendingLocalDeletion_Folder values go into folders and every other value into
		/// files.
		/// </summary>
		public void GetPendingLocalDeletions(string repositoryFolderPrefix, ref PendingLocalDeletion_Folder[] folders, ref PendingLocalDeletion_File[] files) {
			ArrayList folderList = new ArrayList();
			ArrayList fileList = new ArrayList();
			lock (MemberLock) {
				foreach (DictionaryEntry entry in _deletions) {
					if (entry.Key.ToString().ToLower().StartsWith(repositoryFolderPrefix.ToLower())) {
						if (entry.Value is PendingLocalDeletion_Folder) {
							folderList.Add(entry.Value);
						} else {
							fileList.Add(entry.Value);
						}
					}
				}
			}
			folders = (PendingLocalDeletion_Folder[])folderList.ToArray(typeof(PendingLocalDeletion_Folder));
			files = (PendingLocalDeletion_File[])fileList.ToArray(typeof(PendingLocalDeletion_File));
		}

		/// <summary>
		/// Rewrites paths that start with oldPathPrefix so they start with newPathPrefix,
		/// rebuilding each deletion as a new object of its type. Every path comes back lowercased,
		/// including those that did not match. For example, old $/A, new $/B and $/a/x give $/b/x.
		/// </summary>
		public void Change_UpdatePendingLocalDeletionsRepositoryPaths(string oldPathPrefix, string newPathPrefix) {
			ArrayList entries = new ArrayList();
			foreach (DictionaryEntry entry in _deletions) {
				entries.Add(entry);
			}
			lock (MemberLock) {
				Change_ClearPendingLocalDeletions();
				foreach (DictionaryEntry entry in entries) {
					PendingLocalDeletion deletion = (PendingLocalDeletion)entry.Value;
					string path = deletion.RepositoryPath.ToLower();
					if (path.StartsWith(oldPathPrefix.ToLower())) {
						path = path.Substring(oldPathPrefix.Length, path.Length - oldPathPrefix.Length);
						path = newPathPrefix.ToLower() + path;
					}
					// Folder deletions carry no date, while file deletions keep their
					// LastModificationDate.
					if (deletion is PendingLocalDeletion_Folder) {
						Change_UpdatePendingLocalDeletion(new PendingLocalDeletion_Folder(path, deletion.DiskPath, deletion.ID));
					} else {
						Change_UpdatePendingLocalDeletion(new PendingLocalDeletion_File(path, deletion.DiskPath, deletion.ID, ((PendingLocalDeletion_File)deletion).LastModificationDate));
					}
				}
			}
		}
	}

	/// <summary>
	/// Selection string; the setter changes only memory and Save writes it.
	/// </summary>
	internal class CacheMember_SelectionString : CacheMember {

		private string _selectionString = null;

		public CacheMember_SelectionString(string folder) : base(folder) {
			TakeSystemMutex();
			try {
				Update();
			} finally {
				ReleaseSystemMutex();
			}
		}

		private void Update() {
			object loaded = null;
			if (UpdateObjectFromDisk(ref loaded)) {
				lock (MemberLock) {
					_selectionString = (string)loaded;
				}
			}
		}

		public string SelectionString {
			get { return _selectionString; }
			set {
				lock (MemberLock) {
					_selectionString = value;
				}
			}
		}

		/// <summary>
		/// A null string is never written, so a missing value keeps whatever file already exists.
		/// </summary>
		public void Save() {
			lock (MemberLock) {
				if (_selectionString != null) {
					TakeSystemMutex();
					try {
						SaveObjectToDisk(_selectionString);
					} finally {
						ReleaseSystemMutex();
					}
				}
			}
		}
	}

	/// <summary>
	/// Change set comment that is written to disk on every set.
	/// </summary>
	internal class CacheMember_ChangeSetComment : CacheMember {

		private string _changeSetComment = string.Empty;

		public CacheMember_ChangeSetComment(string folder) : base(folder) {
			TakeSystemMutex();
			try {
				Update();
			} finally {
				ReleaseSystemMutex();
			}
		}

		public void UpdateFromDisk() {
			TakeSystemMutex();
			try {
				Update();
			} finally {
				ReleaseSystemMutex();
			}
		}

		private void Update() {
			object loaded = null;
			if (UpdateObjectFromDisk(ref loaded)) {
				lock (MemberLock) {
					_changeSetComment = (string)loaded;
				}
			}
		}

		public string ChangeSetComment {
			get { return _changeSetComment; }
			// Setting saves at once, under MemberLock and the system mutex.
			set {
				lock (MemberLock) {
					TakeSystemMutex();
					try {
						_changeSetComment = value;
						SaveObjectToDisk(_changeSetComment);
					} finally {
						ReleaseSystemMutex();
					}
				}
			}
		}
	}

	/// <summary>
	/// Check-out list with its own stream format and a save-if-newer check.
	/// </summary>
	internal class CacheMember_CheckOutList : CacheMember {

		private VaultClientCheckOutList _checkOutList = new VaultClientCheckOutList();

		public CacheMember_CheckOutList(string folder) : base(folder) {
			TakeSystemMutex();
			try {
				Update();
			} finally {
				ReleaseSystemMutex();
			}
		}

		private void Update() {
			object loaded = null;
			if (UpdateObjectFromDisk(ref loaded)) {
				lock (MemberLock) {
					_checkOutList = (VaultClientCheckOutList)loaded;
				}
			}
		}

		public VaultClientCheckOutList CheckOuts {
			get { return _checkOutList; }
			// The setter takes no lock and does not save.
			set { _checkOutList = value; }
		}

		/// <summary>
		/// Saves when no file exists, or when the in-memory Revision is higher or LastUpdate is
		/// later than the saved copy's; either one is enough.
		/// </summary>
		public void SaveIfNewer() {
			TakeSystemMutex();
			try {
				bool mustSave = false;
				if (!File.Exists(CacheMemberFile)) {
					mustSave = true;
				} else {
					FileStream stream = new FileStream(CacheMemberFile, FileMode.Open, FileAccess.Read, FileShare.Read);
					VaultClientCheckOutList onDisk = VaultClientCheckOutList.Read(stream);
					stream.Close();
					if (_checkOutList.Revision > onDisk.Revision || _checkOutList.LastUpdate > onDisk.LastUpdate) {
						mustSave = true;
					}
				}
				if (mustSave) {
					SaveObjectToDisk(_checkOutList);
				}
			} finally {
				ReleaseSystemMutex();
			}
		}

		/// <summary>
		/// Same read pattern as the repository member: a failed read deletes the file and returns
		/// false.
		/// </summary>
		protected override bool DeserializeCacheMember(ref object o, ref DateTime lastSyncTime) {
			if (Folder == null) {
				return false;
			}
			FileStream stream = null;
			bool succeeded = false;
			try {
				stream = new FileStream(CacheMemberFile, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
				o = VaultClientCheckOutList.Read(stream);
				succeeded = true;
			} catch (Exception) {
				if (stream != null) {
					stream.Close();
					stream = null;
				}
				File.Delete(CacheMemberFile);
				return false;
			} finally {
				if (stream != null) {
					stream.Close();
				}
				if (succeeded) {
					lastSyncTime = File.GetLastWriteTime(CacheMemberFile);
				}
			}
			return true;
		}

		/// <summary>
		/// Writes through a 32768-byte buffer, and closing the buffer before the stream flushes it.
		/// </summary>
		protected override bool SerializeCacheMember(object o, ref DateTime lastSyncTime) {
			if (Folder == null) {
				return false;
			}
			EnsureFolderExists();
			FileStream stream = null;
			BufferedStream buffered = null;
			bool succeeded = false;
			try {
				stream = new FileStream(CacheMemberFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
				buffered = new BufferedStream(stream, 32768);
				VaultClientCheckOutList checkOutList = (VaultClientCheckOutList)o;
				checkOutList.Write(buffered);
				succeeded = true;
			} finally {
				if (buffered != null) {
					buffered.Close();
				}
				if (stream != null) {
					stream.Close();
				}
				if (succeeded) {
					lastSyncTime = File.GetLastWriteTime(CacheMemberFile);
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Expanded nodes list; the setter only replaces the list and Save writes it.
	/// </summary>
	internal class CacheMember_ExpandedNodes : CacheMember {

		private ArrayList _expandedNodes = new ArrayList();

		public CacheMember_ExpandedNodes(string folder) : base(folder) {
			TakeSystemMutex();
			try {
				Update();
			} finally {
				ReleaseSystemMutex();
			}
		}

		private void Update() {
			object loaded = null;
			if (UpdateObjectFromDisk(ref loaded)) {
				lock (MemberLock) {
					_expandedNodes = (ArrayList)loaded;
				}
			}
		}

		public ArrayList ExpandedNodes {
			get { return _expandedNodes; }
			set {
				lock (MemberLock) {
					_expandedNodes = value;
				}
			}
		}

		/// <summary>
		/// Writes the current list under MemberLock and the system mutex.
		/// </summary>
		public void Save() {
			lock (MemberLock) {
				TakeSystemMutex();
				try {
					SaveObjectToDisk(_expandedNodes);
				} finally {
					ReleaseSystemMutex();
				}
			}
		}
	}

	/// <summary>
	/// Change set items edited in batches; each Change_ method throws unless BeginChanges was
	/// called first.
	/// </summary>
	internal class CacheMember_ChangeSetItems : BatchedChangesCacheMember {

		private ChangeSetItemColl _changeSetItems = new ChangeSetItemColl();

		public CacheMember_ChangeSetItems(string folder) : base(folder) {
			TakeSystemMutex();
			try {
				Update();
			} finally {
				ReleaseSystemMutex();
			}
		}

		public void BeginChanges() {
			BeginChanges(new CacheMember.UpdateFunc(Update));
		}

		public void EndChanges() {
			EndChanges(_changeSetItems);
		}

		public void UpdateFromDisk() {
			TakeSystemMutex();
			try {
				Update();
			} finally {
				ReleaseSystemMutex();
			}
		}

		/// <summary>
		/// Unlike most Update methods here, this one swaps the collection without taking
		/// MemberLock.
		/// </summary>
		private void Update() {
			object loaded = null;
			if (UpdateObjectFromDisk(ref loaded)) {
				_changeSetItems = (ChangeSetItemColl)loaded;
			}
		}

		public ChangeSetItemColl ChangeSetItems {
			get { return _changeSetItems; }
		}

		public void Change_Append(ChangeSetItem item) {
			if (DoingChanges == 0) {
				throw new Exception("Can't perform Change_Append without a previous call to BeginChanges().");
			}
			lock (MemberLock) {
				_changeSetItems.Add(item);
			}
		}

		public void Change_AppendRange(ChangeSetItemColl items) {
			if (DoingChanges == 0) {
				throw new Exception("Can't perform Change_AppendRange without a previous call to BeginChanges().");
			}
			lock (MemberLock) {
				_changeSetItems.AddRange(items);
			}
		}

		public void Change_Remove(ChangeSetItem item) {
			if (DoingChanges == 0) {
				throw new Exception("Can't perform Change_Remove without a previous call to BeginChanges().");
			}
			ChangeSetItemColl items = new ChangeSetItemColl();
			items.Add(item);
			Change_RemoveRange(items);
		}

		/// <summary>
		/// Removes only the first equal entry for each given item. For example, two equal entries
		/// and one matching item to remove leave one.
		/// </summary>
		public void Change_RemoveRange(ChangeSetItemColl items) {
			if (DoingChanges == 0) {
				throw new Exception("Can't perform Change_RemoveRange without a previous call to BeginChanges().");
			}
			lock (MemberLock) {
				foreach (ChangeSetItem item in items) {
					for (int i = 0; i < _changeSetItems.Count; i++) {
						if (_changeSetItems[i].Equals(item)) {
							_changeSetItems.RemoveAt(i);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets the comment on every equal entry, not just the first.
		/// </summary>
		public void Change_SetItemComment(ChangeSetItem item, string comment) {
			if (DoingChanges == 0) {
				throw new Exception("Can't perform Change_SetItemComment without a previous call to BeginChanges().");
			}
			lock (MemberLock) {
				foreach (ChangeSetItem existing in _changeSetItems) {
					if (existing.Equals(item)) {
						existing.Comment = comment;
					}
				}
			}
		}

		public void Change_ResetItemComment(ChangeSetItem item) {
			if (DoingChanges == 0) {
				throw new Exception("Can't perform Change_ResetItemComment without a previous call to BeginChanges().");
			}
			Change_SetItemComment(item, string.Empty);
		}

		/// <summary>
		/// Clears the comment on every entry equal to any of the given items.
		/// </summary>
		public void Change_ResetItemComments(ChangeSetItemColl items) {
			if (DoingChanges == 0) {
				throw new Exception("Can't perform Change_ResetItemComments without a previous call to BeginChanges().");
			}
			lock (MemberLock) {
				foreach (ChangeSetItem existing in _changeSetItems) {
					foreach (ChangeSetItem item in items) {
						if (existing.Equals(item)) {
							existing.Comment = string.Empty;
						}
					}
				}
			}
		}

		public void Change_ResetAllItemComments() {
			if (DoingChanges == 0) {
				throw new Exception("Can't perform Change_ResetAllItemComments without a previous call to BeginChanges().");
			}
			lock (MemberLock) {
				foreach (ChangeSetItem existing in _changeSetItems) {
					existing.Comment = string.Empty;
				}
			}
		}
	}

	/// <summary>
	/// Last structure get time, starting at VaultDate.EmptyDate until a saved value loads.
	/// </summary>
	internal class CacheMember_LastStructureGetTime : CacheMember {

		private DateTime _lastStructureGetTime = VaultDate.EmptyDate();

		public CacheMember_LastStructureGetTime(string folder) : base(folder) {
			TakeSystemMutex();
			try {
				Update();
			} finally {
				ReleaseSystemMutex();
			}
		}

		private void Update() {
			object loaded = null;
			if (UpdateObjectFromDisk(ref loaded)) {
				lock (MemberLock) {
					_lastStructureGetTime = (DateTime)loaded;
				}
			}
		}

		public DateTime LastStructureGetTime {
			get { return _lastStructureGetTime; }
			// Setting saves at once, under MemberLock and the system mutex.
			set {
				lock (MemberLock) {
					TakeSystemMutex();
					try {
						_lastStructureGetTime = value;
						SaveObjectToDisk(_lastStructureGetTime);
					} finally {
						ReleaseSystemMutex();
					}
				}
			}
		}
	}

	/// <summary>
	/// Known changes keyed by repository path. Unlike the other tables here, its keys compare
	/// case-sensitively, and Set, Remove and Clear change only memory until Save runs.
	/// </summary>
	internal class CacheMember_KnownChanges : BatchedChangesCacheMember {

		private Hashtable _knownChanges = new Hashtable();

		public CacheMember_KnownChanges(string folder) : base(folder) {
			TakeSystemMutex();
			try {
				Update();
			} finally {
				ReleaseSystemMutex();
			}
		}

		public Hashtable KnownChanges {
			get { return _knownChanges; }
		}

		public void UpdateFromDisk() {
			TakeSystemMutex();
			try {
				Update();
			} finally {
				ReleaseSystemMutex();
			}
		}

		/// <summary>
		/// Swaps the table without taking MemberLock.
		/// </summary>
		private void Update() {
			object loaded = null;
			if (UpdateObjectFromDisk(ref loaded)) {
				_knownChanges = (Hashtable)loaded;
			}
		}

		public void Save() {
			lock (MemberLock) {
				TakeSystemMutex();
				try {
					SaveObjectToDisk(_knownChanges);
				} finally {
					ReleaseSystemMutex();
				}
			}
		}

		public void Clear() {
			lock (MemberLock) {
				_knownChanges.Clear();
			}
		}

		public void Set(string repositoryPath, ChangeSetItem csi) {
			lock (MemberLock) {
				_knownChanges[repositoryPath] = csi;
			}
		}

		public void Remove(string repositoryPath) {
			lock (MemberLock) {
				_knownChanges.Remove(repositoryPath);
			}
		}
	}
}
