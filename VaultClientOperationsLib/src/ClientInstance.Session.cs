using System;
using System.Collections;
using System.IO;
using VaultLib;
using VaultClientNetLib;

namespace VaultClientOperationsLib
{
	public partial class ClientInstance
	{
		#region state

		private VaultConnection _connection = null;
		private ConnectionStateType _connectionState = ConnectionStateType.Unconnected;
		private EventEngine _eventEngine = new EventEngine();
		private TreeCache _treeCache = null;
		private int _activeRepID = -1;
		private WorkingFolderOptions _workingFolderOptions = new WorkingFolderOptions(false, LocalCopyType.Replace, MakeWritableType.MakeAllFilesReadOnly, false, true, 1, false, -1);
		private byte[] _uploadBuffer = new byte[32768];
		private ChangeSetItemColl _checkedOutFileChangeSetItems = new ChangeSetItemColl();
		private object _checkedOutFileChangeSetItemsLock = new object();
		private bool _useFileSystemWatchers = true;
		private bool _useUpdateThread = true;
		private bool _suppressEOLTranslation = false;
		private int _nativeEOL = OperationsMisc.GetNativeEOL();
		private static FileCRC32 _crcEngine = new FileCRC32();

		public event StatusChangedEventHandler StatusChanged;
		public event VaultConnection.ProgressUpdateFunc ProgressChanged;
		public event ConnectionStateChangedEventHandler ConnectionStateChanged;
		public event TreeNodeEventHandler TreeNodeAdded;
		public event TreeNodeEventHandler TreeNodeRemoved;
		public event TreeNodeEventHandler TreeNodeChanged;
		public event EventHandler TreeStructureChanged;
		public event EventHandler ChangeSetItemsChanged;
		public event BackgroundChangeScanEventHandler BackgroundChangeScan;

		public VaultConnection Connection
		{
			get { return _connection; }
		}

		public ConnectionStateType ConnectionStateType
		{
			get { return _connectionState; }
		}

		/// <summary>
		/// Listeners for MessageEvent and BulkMessageEvent register here.
		/// </summary>
		public EventEngine EventEngine
		{
			get { return _eventEngine; }
		}

		/// <summary>
		/// The cache of the active repository; null until SetActiveRepositoryID.
		/// </summary>
		public TreeCache TreeCache
		{
			get { return _treeCache; }
		}

		public VaultClientRepository Repository
		{
			get { return (_treeCache == null) ? null : _treeCache.Repository; }
		}

		public int ActiveRepositoryID
		{
			get { return _activeRepID; }
		}

		public WorkingFolderOptions WorkingFolderOptions
		{
			get { return _workingFolderOptions; }
			set { _workingFolderOptions = value; }
		}

		public bool UseFileSystemWatchers
		{
			get { return _useFileSystemWatchers; }
			set { _useFileSystemWatchers = value; }
		}

		/// <summary>
		/// Whether retrieved files are written to working folders by a background thread.
		/// </summary>
		public bool UseUpdateThread
		{
			get { return _useUpdateThread; }
			set { _useUpdateThread = value; }
		}

		/// <summary>
		/// When set, retrieved files keep the line endings they have on the server.
		/// </summary>
		public bool SuppressEOLTranslation
		{
			get { return _suppressEOLTranslation; }
			set { _suppressEOLTranslation = value; }
		}

		/// <summary>
		/// This system's line ending, as a VaultEOLForm value.
		/// </summary>
		public int NativeEOL
		{
			get { return _nativeEOL; }
		}

		#endregion

		#region session

		public void Init(VaultConnection.AccessLevelType accessLevel)
		{
			_connection = new VaultConnection(accessLevel);
			SetConnectionState(ConnectionStateType.Unconnected);
		}

		/// <summary>
		/// url is the server's service folder, e.g. http://host/VaultService.
		/// </summary>
		public void Login(string url, string username, string password)
		{
			SetConnectionState(ConnectionStateType.Connecting);
			try
			{
				_connection.Login(url, username, password);
			}
			catch
			{
				SetConnectionState(ConnectionStateType.Unconnected);
				throw;
			}
			SetConnectionState(ConnectionStateType.Connected);
		}

		public void ListRepositories(ref VaultRepositoryInfo[] repositories)
		{
			_connection.ListRepositories(ref repositories);
		}

		/// <summary>
		/// Makes repID the active repository, with its cache in a folder of the user's local
		/// application data named by uniqueRepID and username.
		/// </summary>
		public void SetActiveRepositoryID(int repID, string username, string uniqueRepID, bool doRefresh, bool updateKnownChangesAll)
		{
			VaultRepositoryInfo[] repositories = null;
			ListRepositories(ref repositories);
			VaultRepositoryInfo info = null;
			foreach (VaultRepositoryInfo candidate in repositories)
			{
				if (candidate.RepID == repID)
				{
					info = candidate;
				}
			}
			if (info == null)
			{
				throw new ArgumentException(string.Format(Resources.ExceptionStrings.GetString("RepositoryNotFound"), repID));
			}

			string cacheFolder = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VaultClientOperations"), uniqueRepID), username);
			_activeRepID = repID;
			_treeCache = new TreeCache(this, cacheFolder);
			_treeCache.Repository.RepID = repID;
			_treeCache.Repository.RepName = info.RepName;
			RefreshRepositoryOptions();
			RefreshCloakedObjectsList();
			if (doRefresh)
			{
				Refresh();
			}
			if (updateKnownChangesAll)
			{
				UpdateKnownChanges_All(true);
			}
		}

		/// <summary>
		/// Brings the cached tree up to the server's current revision (the whole tree when nothing
		/// is cached yet) and reloads the check-out list.
		/// </summary>
		public void Refresh()
		{
			EmitMessage(new ProgressMessageRefreshBegin());
			VaultClientRepository repository = _treeCache.Repository;
			long baseRevision = (repository.Root == null) ? 0 : repository.RevID;
			VaultRepositoryDelta delta = null;
			_connection.GetRepositoryStructure(_activeRepID, baseRevision, ref delta);
			if ((delta != null) && (delta.Root != null))
			{
				if (repository.Root == null)
				{
					repository.Root = new VaultClientFolder(delta.Root, null);
				}
				else
				{
					repository.Root.Update(delta.Root, repository.Root.FullPath, new Hashtable(), new Hashtable(), _treeCache);
				}
				repository.RevID = delta.TargetRevision;
				repository.Shares.Clear();
				if (delta.Shares != null)
				{
					foreach (long id in delta.Shares)
					{
						repository.Shares[id] = null;
					}
				}
				_treeCache.SaveRepository();
				NotifyTreeStructureChanged();
			}
			VaultCheckOutItem[] checkOuts = null;
			_connection.GetCheckOutList(_activeRepID, ref checkOuts);
			_treeCache.SetCheckOuts(new VaultClientCheckOutList(checkOuts, repository.RevID));
			EmitMessage(new ProgressMessageRefreshEnd());
		}

		private void SetConnectionState(ConnectionStateType state)
		{
			ConnectionStateType oldState = _connectionState;
			_connectionState = state;
			if (ConnectionStateChanged != null)
			{
				ConnectionStateChanged(this, oldState, state);
			}
		}

		#endregion

		#region messages and notifications

		internal void EmitMessage(ProgressMessage message)
		{
			_eventEngine.fireEvent(new MessageEvent(message));
		}

		internal void EmitBulkMessages(ArrayList messages)
		{
			if (messages.Count > 0)
			{
				_eventEngine.fireEvent(new BulkMessageEvent(messages));
			}
		}

		internal void EmitCommitWarning(string message, bool isError)
		{
			EmitMessage(new ProgressMessageCommitWarning(message, isError));
		}

		internal void SetStatus(string message)
		{
			if (StatusChanged != null)
			{
				StatusChanged(this, message);
			}
		}

		/// <summary>
		/// percent is 0-100, or -1 when no operation is in progress.
		/// </summary>
		internal void SetProgress(int percent)
		{
			if (ProgressChanged != null)
			{
				ProgressChanged(percent);
			}
		}

		internal void NotifyTreeStructureChanged()
		{
			if (TreeStructureChanged != null)
			{
				TreeStructureChanged(this, EventArgs.Empty);
			}
		}

		internal void NotifyTreeNodeAdded(string repositoryPath)
		{
			if (TreeNodeAdded != null)
			{
				TreeNodeAdded(repositoryPath);
			}
		}

		internal void NotifyTreeNodeRemoved(string repositoryPath)
		{
			if (TreeNodeRemoved != null)
			{
				TreeNodeRemoved(repositoryPath);
			}
		}

		internal void NotifyTreeNodeChanged(string repositoryPath)
		{
			if (TreeNodeChanged != null)
			{
				TreeNodeChanged(repositoryPath);
			}
		}

		/// <summary>
		/// Also writes the known changes to the cache.
		/// </summary>
		internal void NotifyChangeSetItemsChanged()
		{
			_treeCache.SaveKnownChanges();
			if (ChangeSetItemsChanged != null)
			{
				ChangeSetItemsChanged(this, EventArgs.Empty);
			}
		}

		internal void NotifyBackgroundChangeScan(bool started)
		{
			if (BackgroundChangeScan != null)
			{
				BackgroundChangeScan(started);
			}
		}

		#endregion

		#region get

		/// <summary>
		/// Retrieves obj (a file, or a folder's files, all files below it when recursive) at the
		/// versions given by their ObjVerID into toFolder, outside any working folder;
		/// localChildPath is the repository folder that corresponds to toFolder. An existing file
		/// is replaced unless the prompt decides otherwise. With makeWritable false the files are
		/// made read-only.
		/// </summary>
		public void GetToNonWorkingFolder(VaultClientTreeObject obj, bool recursive, bool makeWritable, MakeWritableType makeWritableType, SetFileTimeType setFileTime, string localChildPath, string toFolder, OverwritePrompt prompt)
		{
			if (!makeWritable)
			{
				makeWritableType = MakeWritableType.MakeAllFilesReadOnly;
			}
			VaultClientFileColl files = new VaultClientFileColl();
			if (obj is VaultClientFile)
			{
				files.Add((VaultClientFile)obj);
			}
			else if (recursive)
			{
				((VaultClientFolder)obj).GetFilesRecursive(ref files, _treeCache.Cloaks);
			}
			else
			{
				files.AddRange(((VaultClientFolder)obj).Files);
			}
			EmitMessage(new ProgressMessageGetLatestVersionBeginFileOrFolder(obj.FullPath));
			GetFileInfo[] infos = CreateGetFileRequests((VaultClientFile[])files.ToArray(typeof(VaultClientFile)), false, false, true, makeWritableType, false, null, false);
			ProcessGetFileRequests(infos, makeWritableType, setFileTime, MergeType.OverwriteWorkingCopy, false, localChildPath, toFolder, prompt, false, null, -1, false);
			EmitMessage(new ProgressMessageGetLatestVersionEndFileOrFolder(obj.FullPath));
		}

		/// <summary>
		/// The disk path of fullPath below ancestorDiskPath, which corresponds to the repository
		/// folder ancestorFullPath.
		/// </summary>
		private string ConvertPathToNonWorkingDiskPath(string fullPath, string ancestorFullPath, string ancestorDiskPath)
		{
			string relativePath = fullPath.Substring(ancestorFullPath.Length).TrimStart('/');
			return Path.Combine(ancestorDiskPath, relativePath.Replace('/', Path.DirectorySeparatorChar));
		}

		/// <summary>
		/// Takes unknown files whose contents the server knows (by CRC) under their working folders'
		/// management at the version found, and returns them; the others are left alone.
		/// </summary>
		private VaultClientFile[] ResolveUnknownFiles(UnknownFile[] unknownFiles)
		{
			ArrayList resolved = new ArrayList();
			if (unknownFiles.Length == 0)
			{
				return new VaultClientFile[0];
			}
			VaultVersionByCRCRequest[] requests = new VaultVersionByCRCRequest[unknownFiles.Length];
			for (int i = 0; i < unknownFiles.Length; i++)
			{
				requests[i] = new VaultVersionByCRCRequest(unknownFiles[i].file.FullPath, unknownFiles[i].file.ID, _crcEngine.GetCRC(unknownFiles[i].diskpath));
			}
			if (FindVersionsByCRCs(ref requests) == VaultStatusCode.Success)
			{
				for (int i = 0; i < unknownFiles.Length; i++)
				{
					if (requests[i].FoundObjVerID != 0)
					{
						unknownFiles[i].foundexactmatch = true;
						GetWorkingFolder(unknownFiles[i].workingfolderpath, true).SetBaselineFromWorkingFile(unknownFiles[i].file, requests[i].FoundObjVerID, requests[i].FoundVersion);
						resolved.Add(unknownFiles[i].file);
					}
				}
			}
			return (VaultClientFile[])resolved.ToArray(typeof(VaultClientFile));
		}

		/// <summary>
		/// Replaces the file's baselines in its working folder by a fresh full download of the
		/// version its working copy is based on.
		/// </summary>
		private void RepairBaseline(VaultClientFile file)
		{
			WorkingFolder wf = GetWorkingFolder(file);
			if (wf == null)
			{
				return;
			}
			long baseObjVerID = wf.GetBaselineVersion(file.ID);
			wf.DeleteBaselines(file.ID);
			if (baseObjVerID != 0)
			{
				VaultRequestGetFile request = new VaultRequestGetFile();
				request.ItemPath = file.FullPath;
				request.ObjID = file.ID;
				request.BaseObjVerID = 0;
				request.TargetObjVerID = baseObjVerID;
				ProcessGetFileRequests(new GetFileInfo[] { new GetFileInfo(file, request) }, MakeWritableType.MakeAllFilesReadOnly, SetFileTimeType.Current, MergeType.Unspecified, true, null, null, null, false, null, -1, true);
			}
		}

		#endregion

		#region working folders

		public WorkingFolder GetWorkingFolder(VaultClientFile file)
		{
			return GetWorkingFolder(file.Parent);
		}

		/// <summary>
		/// Null when no working folder is assigned to the folder or an ancestor.
		/// </summary>
		public WorkingFolder GetWorkingFolder(VaultClientFolder folder)
		{
			string diskPath = _treeCache.GetBestWorkingFolder(folder);
			return (diskPath == null) ? null : GetWorkingFolder(diskPath, true);
		}

		public WorkingFolder GetWorkingFolder(string diskPath, bool create)
		{
			return new WorkingFolder(this, diskPath, create);
		}

		public WorkingFolder GetLabelWorkingFolder(VaultClientFolder folder)
		{
			string diskPath = _treeCache.GetBestLabelWorkingFolder(folder);
			return (diskPath == null) ? null : GetWorkingFolder(diskPath, true);
		}

		/// <summary>
		/// Lists the folders and files below dir into dirs and allFiles (full paths); with
		/// excludeHiddenFolders the working folders' hidden folders are skipped.
		/// </summary>
		private void MakeRecursiveListForDirectory(DirectoryInfo dir, ref ArrayList dirs, ref ArrayList allFiles, bool excludeHiddenFolders)
		{
			foreach (FileInfo file in dir.GetFiles())
			{
				allFiles.Add(file.FullName);
			}
			foreach (DirectoryInfo sub in dir.GetDirectories())
			{
				if (excludeHiddenFolders && string.Compare(sub.Name, "_sgvault", true) == 0)
				{
					continue;
				}
				dirs.Add(sub.FullName);
				MakeRecursiveListForDirectory(sub, ref dirs, ref allFiles, excludeHiddenFolders);
			}
		}

		public bool IsCheckedOutByMeOnThisMachine(VaultClientFile file)
		{
			foreach (VaultCheckOutItem item in _treeCache.CheckOuts)
			{
				if ((item.FileID == file.ID) && (item.CheckOutUsers != null))
				{
					foreach (VaultCheckOutUser user in item.CheckOutUsers)
					{
						if (string.Compare(user.Name, _connection.Username, true) == 0
							&& string.Compare(user.Hostname, VaultConnection.MachineID, true) == 0)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Releases this user's check-outs of the files, then handles their working copies as
		/// localCopy says (Unspecified: the working folder options' default).
		/// </summary>
		public void UndoCheckOut(VaultClientFile[] files, LocalCopyType localCopy)
		{
			if (localCopy == LocalCopyType.Unspecified)
			{
				localCopy = _workingFolderOptions.DefaultLocalCopyType;
			}
			VaultRequestUndoCheckOut[] requests = new VaultRequestUndoCheckOut[files.Length];
			for (int i = 0; i < files.Length; i++)
			{
				requests[i] = new VaultRequestUndoCheckOut();
				requests[i].ItemPath = files[i].FullPath;
				requests[i].ID = files[i].ID;
				requests[i].Hostname = VaultConnection.MachineID;
			}
			_connection.UndoCheckOut(_activeRepID, ref requests);
			Refresh();
			for (int i = 0; i < files.Length; i++)
			{
				if ((requests[i].Response != null) && (requests[i].Response.Status != VaultStatusCode.Success))
				{
					EmitMessage(new ProgressMessageUndoCheckOutFailed(files[i].FullPath, VaultConnection.GetSoapExceptionMessage(requests[i].Response.Status)));
					continue;
				}
				EmitMessage(new ProgressMessageUndoCheckOut(files[i].FullPath));
				WorkingFolder wf = GetWorkingFolder(files[i]);
				if ((wf == null) || !wf.HasManagedFile(files[i]))
				{
					continue;
				}
				switch (localCopy)
				{
					case LocalCopyType.Replace:
						wf.UpdateWorkingFile(files[i], wf.GetBaselineVersion(files[i].ID), files[i].Version, MergeType.OverwriteWorkingCopy, DateTime.Now, null);
						wf.UpdateWorkingFileAttributes(files[i], MakeWritableType.MakeAllFilesReadOnly);
						break;
					case LocalCopyType.Delete:
						wf.DeleteFile(files[i]);
						break;
				}
			}
			UpdateKnownChanges_RefreshKnown(true);
		}

		#endregion

		#region change set

		/// <summary>
		/// The pending changes: the items added to the change set, the known changes of the last
		/// scan and this user's checked-out files, each repository path once.
		/// </summary>
		public ChangeSetItemColl InternalChangeSet_GetItems(bool updateFromDisk)
		{
			if (updateFromDisk)
			{
				_treeCache.UpdateChangeSetFromDisk();
			}
			ChangeSetItemColl items = new ChangeSetItemColl();
			Hashtable paths = new Hashtable();
			foreach (ChangeSetItem item in _treeCache.ChangeSetItems)
			{
				items.Add(item);
				paths[item.DisplayRepositoryPath] = null;
			}
			lock (_treeCache.KnownChangesLock)
			{
				foreach (DictionaryEntry entry in _treeCache.KnownChanges)
				{
					ChangeSetItem item = (ChangeSetItem)entry.Value;
					if (!paths.ContainsKey(item.DisplayRepositoryPath))
					{
						items.Add(item);
						paths[item.DisplayRepositoryPath] = null;
					}
				}
			}
			lock (_checkedOutFileChangeSetItemsLock)
			{
				foreach (ChangeSetItem item in _checkedOutFileChangeSetItems)
				{
					if (!paths.ContainsKey(item.DisplayRepositoryPath))
					{
						items.Add(item);
						paths[item.DisplayRepositoryPath] = null;
					}
				}
			}
			return items;
		}

		public string InternalChangeSet_GetComment()
		{
			return _treeCache.ChangeSetComment;
		}

		public void InternalChangeSet_ResetComment()
		{
			_treeCache.ChangeSetComment = string.Empty;
		}

		/// <summary>
		/// Commits the items in one transaction; see the private overload.
		/// </summary>
		public bool Commit(ChangeSetItemColl items, bool keepCheckedOut, bool removeLocalCopy)
		{
			long revID = 0;
			return Commit(items, keepCheckedOut, removeLocalCopy, false, DateTime.Now, 0, ref revID);
		}

		/// <summary>
		/// The items one commit pass sends: copies, so each pass builds its own requests.
		/// </summary>
		private ChangeSetItemColl FinalizeChangeSetItems(ChangeSetItemColl givenItems)
		{
			return givenItems.Clone();
		}

		/// <summary>
		/// Drops committed items from the change set, the known changes and the checked-out items.
		/// </summary>
		private void DoneChangeSetItems(ChangeSetItemColl items)
		{
			_treeCache.RemoveChangeSetItems(items);
			foreach (ChangeSetItem item in items)
			{
				_treeCache.KnownChanges_Remove(item.DisplayRepositoryPath);
			}
			lock (_checkedOutFileChangeSetItemsLock)
			{
				foreach (ChangeSetItem item in items)
				{
					_checkedOutFileChangeSetItems.Remove(item);
				}
			}
			NotifyChangeSetItemsChanged();
		}

		/// <summary>
		/// After a check-in the committed working copy is the baseline of the new version.
		/// </summary>
		private void UpdateWorkingFolderItemAfterCommit(ChangeSetItem item, DateTime txDate, MakeWritableType makeWritable)
		{
			if ((item.Type != ChangeSetItemType.Modified) && (item.Type != ChangeSetItemType.Unmodified))
			{
				return;
			}
			VaultResponseAddFile response = (VaultResponseAddFile)item.Request.Response;
			VaultClientFile file = _treeCache.Repository.Root.FindFileRecursive(item.DisplayRepositoryPath);
			WorkingFolder wf = GetWorkingFolder(file);
			wf.SetBaselineFromWorkingFile(file, response.ObjVerID, response.Version);
			wf.UpdateWorkingFileAttributes(file, makeWritable);
		}

		/// <summary>
		/// Uploads the contents of an item that carries a file (add or check-in) under the token
		/// the server gave it in BeginTx. bytesThisRequest receives the bytes sent by this call.
		/// </summary>
		private void UploadItem(ChangeSetItem item, string txID, long totalBytes, ref long runningTotalBytes, ref byte[] buffer, ref int bytesThisRequest, bool isImport)
		{
			VaultResponseAddFile response = item.Request.Response as VaultResponseAddFile;
			if (!(item.Request is VaultRequestAddFile) || (response == null) || (response.Status != VaultStatusCode.Success))
			{
				return;
			}
			long before = runningTotalBytes;
			string error;
			try
			{
				using (FileStream fs = new FileStream(item.DisplayName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					error = _connection.UploadFile(txID, response.FileToken, fs, fs.Length, buffer, totalBytes, ref runningTotalBytes, new VaultConnection.ProgressUpdateFunc(SetProgress));
				}
			}
			finally
			{
				bytesThisRequest = (int)(runningTotalBytes - before);
			}
			if (error == VaultServiceHeaderValues.UploadRequestTooBig)
			{
				throw new UploadFailedPermanentException(error);
			}
			if (error != null)
			{
				throw new Exception(error);
			}
		}

		#endregion

		#region known changes

		/// <summary>
		/// The change set item for a file of a working folder: Modified when its working copy was
		/// changed, otherwise Unmodified, or null when modifiedOnly. Null for files the working
		/// folder does not hold, and for changed files not checked out when check-out is required.
		/// </summary>
		private ChangeSetItem MakeChangeSetItemForKnownChange(VaultClientFile file, WorkingFolder wf, bool modifiedOnly)
		{
			if (!wf.HasManagedFile(file) || !wf.Exists(file))
			{
				return null;
			}
			bool hasDoneWrong = false;
			bool checkedOutByOtherUserOnThisMachine = false;
			string diskFile = null;
			WorkingFolderFileStatus status = wf.GetStatus(file, ref hasDoneWrong, ref checkedOutByOtherUserOnThisMachine, ref diskFile);
			DateTime time = File.GetLastWriteTime(diskFile);
			switch (status)
			{
				case WorkingFolderFileStatus.Edited:
				case WorkingFolderFileStatus.Renegade:
				case WorkingFolderFileStatus.NeedsMerge:
					if (_workingFolderOptions.RequireCheckOutBeforeCheckIn && !IsCheckedOutByMeOnThisMachine(file))
					{
						return null;
					}
					return new ChangeSetItem_Modified(time, string.Empty, string.Empty, file.ID, wf.GetBaselineVersion(file.ID), diskFile, file.FullPath);
				default:
					if (modifiedOnly)
					{
						return null;
					}
					return new ChangeSetItem_Unmodified(time, string.Empty, string.Empty, file.ID, wf.GetBaselineVersion(file.ID), diskFile, file.FullPath);
			}
		}

		/// <summary>
		/// Rescans one file of folder (diskPath is its working copy) for the known changes.
		/// </summary>
		public void UpdateKnownChanges_File(VaultClientFolder folder, string diskPath, bool notifyChangeSetItemsChanged)
		{
			VaultClientFile file = folder.Files.Get(Path.GetFileName(diskPath));
			if (file == null)
			{
				return;
			}
			WorkingFolder wf = GetWorkingFolder(folder);
			ChangeSetItem item = (wf == null) ? null : MakeChangeSetItemForKnownChange(file, wf, true);
			if (item != null)
			{
				_treeCache.KnownChanges_Set(file.FullPath, item);
			}
			else
			{
				_treeCache.KnownChanges_Remove(file.FullPath);
			}
			if (notifyChangeSetItemsChanged)
			{
				NotifyChangeSetItemsChanged();
			}
		}

		#endregion
	}
}
