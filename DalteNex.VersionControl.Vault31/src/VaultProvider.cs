/*
 * Adapts one Vault client connection to the provider interfaces: mapping between server and local
 * paths, file lookup, listing checked-out items, loading file history, committing and undoing
 * check-outs. Every member works through the single VaultConnection stored by the Connection
 * setter, so that property must be assigned before any other call. Loading versions runs one
 * non-recursive history query on the folder of the first file, then matches the returned items to
 * each file by "folder/name" and hands the resulting list to the file. Commit merges each change
 * set item's own comment with the commit comment before sending the whole set.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using DalteNex.Util;
using VaultClientOperationsLib;
using VaultLib;

namespace DalteNex.VersionControl.Vault31 {
	/// <summary>
	/// Provider - consume the Vault VCS
	/// </summary>
	public class VaultProvider : IProviderCanBeLocal, IProviderInteractive, IProvider, IProviderSupportsLabels {
		/// <summary>
		/// Upper bound on rows requested from HistoryBegin; the number actually found comes back in
		/// its records argument.
		/// </summary>
		private const int _maxHistoryRows = 999999;

		public VaultProvider() {}

		#region IProvider implementation

		public string Name => "Vault v3.1";

		public string NameToken => "vault";

		public int NumWorkerThreads => 4;

		#endregion // IProvider implementation

		#region IProviderCanBeLocal implementation

		public bool CanBeLocal => true;

		#endregion // IProviderCanBeLocal implementation

		#region IProviderInteractive implementation

		public bool HasCompleteHistory => true;

		public bool changeIDsAreMeaningful => false;

		public IProviderConnectionParameters Connection {
			get {
				return this._connection;
			}
			set {
				// The cast throws InvalidCastException for any connection type other than
				// VaultConnection.
				this._connection = (VaultConnection)value;
			}
		}

		public IConnectionEditor ConnectionEditor => new VaultConnectionUI();

		#endregion // IProviderInteractive implementation

		#region IProviderCanBeLocal implementation

		public string MapServerPathToLocalPath(string serverPath) {
			return _connection.LocalProjectPathMap.MapFrom1(serverPath);
		}

		public StringCollection MapLocalPathToServerPath(string localPath) {
			return _connection.LocalProjectPathMap.MapToAll(localPath);
		}

		public StringCollection ControlledLocalPaths {
			get {
				StringCollection sc = new StringCollection();
				// Builds a fresh collection from the values of the path map on every read, so
				// callers may change it freely.
				sc.AddRange(_connection.LocalProjectPathMap.ToStringHash().Values);
				return sc;
			}
		}

		#endregion // IProviderCanBeLocal implementation

		#region IProvider interface

		public IProviderFile CreateIProviderFile(string serverPath) {
			try {
				return new VaultFile(_connection, serverPath);
			} catch (VaultFileDoesNotExistException) {
				return null;
			}
		}

		public string ServerRootPath => _connection.RootPath;

		public bool PathExists(string serverPath) {
			// The search starts at the repository root; a null result means the path is absent.
			VaultClientTreeObject vcf = _connection.Repository.Root.FindTreeObjectRecursive(serverPath);
			return vcf != null;
		}

		public IEnumerator EnumerateServerPaths(string serverRootPath, bool recursive, bool includeDirectories, bool includeFiles, DateTime earliestTime, DateTime latestTime) {
			return new VaultPathEnumerator(this._connection, serverRootPath, recursive, includeDirectories, includeFiles, true);
		}

		public StringCollection GetCheckedOutServerPaths(StringCollection serverDirsRecursive, StringCollection serverDirsNonRecursive, IProgressProvider progress) {
			StringCollection files = new StringCollection();
			ChangeSetItemColl checkedOuts = _connection.GetCurrentChangeSet();
			foreach (ChangeSetItem item in checkedOuts) {
				// Null entries in the change set are skipped, and only the display repository path
				// of each item is kept.
				if (item != null) {
					Log.Write(LogLevel.Full, "    change: {1}: {0}", item.DisplayRepositoryPath, item.TypeString);
					files.Add(item.DisplayRepositoryPath);
				}
			}
			return files;
		}

		public void LoadLabels(ProviderFileCollectionReadOnly files, IProgressProvider progress) {}

		public void LoadProviderFileMetaDataInDirectory(ProviderFileCollectionReadOnly files, string serverDirectory, IProgressProvider progress) {}

		public void LoadProviderFileVersionsInDirectory(ProviderFileCollectionReadOnly files, string serverDirectory, IProgressProvider progress) {
			// The query below takes its folder from files[0], so an empty collection has to return
			// first.
			if (files.Count == 0) return;
			VaultHistoryQueryRequest queryParms = new VaultHistoryQueryRequest();
			queryParms.RepID = _connection.ClientInstance.ActiveRepositoryID;
			queryParms.Recursive = false;
			// The history is fetched only for the parent folder of the first file, so the files
			// passed in are expected to share that folder.
			queryParms.TopName = FileSystem.GetParentPath(files[0].FullName);
			queryParms.TopID = _connection.Repository.Root.FindFolderRecursive(queryParms.TopName).ID;
			queryParms.IsFolder = true;
			// Both dates are empty and the date mask is zero.
			queryParms.BeginDate = queryParms.EndDate = VaultDate.EmptyDate();
			queryParms.Sorts = new long[0];
			queryParms.DateFilterMask = 0;
			int records = 0;
			string id = null;
			VaultHistoryItem[] historyItems = new VaultHistoryItem[0];
			// HistoryBegin fills in the record count and a query id; HistoryFetch then takes rows
			// 0 to records-1 inclusive, for example 0..2 when records is 3. With no records,
			// historyItems stays an empty array, so the loops below do nothing. HistoryEnd always
			// releases the query id.
			_connection.ClientInstance.Connection.HistoryBegin(queryParms, _maxHistoryRows, ref records, ref id);
			if (records > 0)
				_connection.ClientInstance.Connection.HistoryFetch(id, 0, records - 1, ref historyItems);
			_connection.ClientInstance.Connection.HistoryEnd(id);
			// The guard avoids walking every history item unless Full logging is on.
			if (Log.LogLevelThreshold >= LogLevel.Full)
			{
				Log.Write(LogLevel.Full, "Vault: loaded {0} history items on [{2}] `{1}`", records, queryParms.TopName, queryParms.TopID);
				foreach (VaultHistoryItem history in historyItems)
				{
					Log.Write(LogLevel.Full, "Vault: History: txid={0} name={1} user={2} date={3} objverid={4} version={5}", 
						history.TxID, history.Name, history.UserLogin, history.TxDate, history.ObjVerID, history.Version);
				}
			}

			foreach (ProviderFile file in files) {
				if (file.IProviderFile != null) {
					VaultFile vaultFile = (VaultFile)file.IProviderFile;
					ProviderFileVersionCollection versionInformation = new ProviderFileVersionCollection();

					// The match key is the last segment of the parent folder, a slash and the file
					// name; for a.cs in folder src the key is "src/a.cs", compared with
					// history.Name.
					string fileName = Path.GetFileName(FileSystem.GetParentPath(vaultFile.FullName)) + '/' + vaultFile.Name;
					foreach (VaultHistoryItem history in historyItems)
						if (history.Name == fileName) {
							Change cmInfo = new Change();
							cmInfo.Author = history.UserLogin;
							// The transaction id is reduced to its hash code, so Id is not the
							// transaction number itself.
							cmInfo.Id = history.TxID.GetHashCode();
							cmInfo.Message = history.Comment;
							cmInfo.TimeStampLocal = history.TxDate;
							versionInformation.Add(new ProviderFileVersion(file, new VaultVersionNumber(history.ObjVerID, history.Version), cmInfo));
						}
					// The collected versions are handed over with Local as the working-copy
					// marker, even when none matched.
					file.ProviderUpdateVersions(versionInformation, VaultVersionNumber.Local);
				}
				// Files without a Vault file still get a null version list, so Versions is set
				// after loading.
				if (file.Versions == null)
					file.ProviderUpdateVersions(null, VaultVersionNumber.Local);
			}
		}

		public void Commit(ProviderFileCollectionReadOnly files, CommitParameters commitParms, IProgressProvider progress) {
			// Null entries are filtered out so that only real items are commented and committed.
			ChangeSetItem[] csiAll = _connection.GetChangeSetForFiles(files);
			ChangeSetItemColl csiwAll = new ChangeSetItemColl();
			foreach (ChangeSetItem item in csiAll)
				if (item != null) csiwAll.Add(item);
			foreach (ChangeSetItem csi in csiwAll) {
				// An item comment " fix " with commit comment "release" becomes "fix\r\nrelease";
				// a null or blank item comment becomes just "release".
				string comment = csi.Comment == null ? "" : csi.Comment.Trim();
				if (comment.Length > 0) csi.Comment = comment + "\r\n" + commitParms.Comment;
				else csi.Comment = commitParms.Comment;
			}
			_connection.ClientInstance.Commit(csiwAll, commitParms.LeaveCheckedOut, false);
			
		}

		public void Revert(ProviderFileCollectionReadOnly files) {
			// Only entries backed by a VaultFile are included, and LocalCopyType.Leave is passed
			// for the local copies.
			_connection.ClientInstance.UndoCheckOut(VaultClientFileArrayFromProviderFileCollection(files), LocalCopyType.Leave);
		}

		public void MarkForActivity(ProviderFileCollectionReadOnly files, ProviderFileState state, IChangeList changeList, IProgressProvider progress) {}

		public void BringUpToDate(string[] directories, bool recursive, bool overwriteLocalChanges, IProgressProvider progress) {}

		public StringCollection GetUserList(bool force, IProgressProvider progress) {
			return null;
		}

		#endregion // IProvider interface

		#region Implementation

		private static VaultClientFileColl VaultClientFileCollFromProviderFileCollection(ProviderFileCollectionReadOnly files) {
			VaultClientFileColl clientFiles = new VaultClientFileColl();
			foreach (ProviderFile file in files) {
				// Entries without a Vault file are skipped rather than causing an error.
				if (file.IProviderFile != null && file.IProviderFile is VaultFile) {
					VaultFile vaultFile = file.IProviderFile as VaultFile;
					clientFiles.Add(vaultFile.VaultClientFile);
				}
			}
			return clientFiles;
		}

		private static VaultClientFile[] VaultClientFileArrayFromProviderFileCollection(ProviderFileCollectionReadOnly files) {
			// The typed ToArray call gives a VaultClientFile[] that can be cast directly.
			return (VaultClientFile[])VaultClientFileCollFromProviderFileCollection(files).ToArray(typeof(VaultClientFile));
		}

		VaultConnection _connection;

		#endregion // Implementation
	}
}
