using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using VaultLib;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// A disk folder that receives repository files, with its hidden folder. The hidden folder
	/// holds the baseline contents of retrieved versions (file "ID.ObjVerID") and the state file,
	/// which records for each managed file the version its working copy was retrieved at and the
	/// working copy's write time, length and CRC right after that get.
	/// </summary>
	public class WorkingFolder
	{
		public static string BackupFolderName = "_sgbak";
		private const string HiddenFolderShortName = "_sgvault";
		private const string StateFileName = "state";

		[Serializable]
		private class FileState
		{
			public long ObjVerID;
			public long Version;
			public DateTime ModificationTimeAtLastGet;
			public long Length;
			public uint CRC;
		}

		private static FileCRC32 _crc = new FileCRC32();

		private ClientInstance _clientInstance;
		private string _diskPath;
		private string _hiddenFolder;
		private Hashtable _state = new Hashtable();

		internal WorkingFolder(ClientInstance clientInstance, string diskPath, bool create)
		{
			_clientInstance = clientInstance;
			_diskPath = diskPath;
			_hiddenFolder = GetHiddenFolderName(diskPath, clientInstance.WorkingFolderOptions.StoreDataInWorkingFolders, clientInstance.TreeCache);
			if (create)
			{
				Directory.CreateDirectory(_hiddenFolder);
			}
			string stateFile = Path.Combine(_hiddenFolder, StateFileName);
			if (File.Exists(stateFile))
			{
				using (FileStream fs = new FileStream(stateFile, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					_state = (Hashtable)new BinaryFormatter().Deserialize(fs);
				}
			}
		}

		/// <summary>
		/// The hidden folder lies in the working folder itself, or else under the client cache,
		/// named by a hash of the disk path.
		/// </summary>
		private static string GetHiddenFolderName(string diskPath, bool storeDataInWorkingFolders, TreeCache treeCache)
		{
			if (storeDataInWorkingFolders)
			{
				return Path.Combine(diskPath, HiddenFolderShortName);
			}
			return Path.Combine(Path.Combine(treeCache.Folder, HiddenFolderShortName), Misc.GetStringHashCode(Path.GetFullPath(diskPath).ToLower()).ToString("X8"));
		}

		public static bool HasWorkingFolderData(string diskPath, bool storeDataInWorkingFolders, TreeCache treeCache)
		{
			return Directory.Exists(GetHiddenFolderName(diskPath, storeDataInWorkingFolders, treeCache));
		}

		/// <summary>
		/// A backup name that does not overwrite earlier backups of the same file.
		/// </summary>
		public static string MakeBackupFilename(string backupFolder, string fileName)
		{
			return Path.Combine(backupFolder, fileName + "." + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak");
		}

		public string GetHiddenFolderName()
		{
			return _hiddenFolder;
		}

		public string GetWorkingFilename(VaultClientFile file)
		{
			return Path.Combine(_diskPath, file.Name);
		}

		public bool Exists(VaultClientFile file)
		{
			return File.Exists(GetWorkingFilename(file));
		}

		public bool HasManagedFile(VaultClientFile file)
		{
			return _state.ContainsKey(file.ID);
		}

		public int GetManagedFileCount()
		{
			return _state.Count;
		}

		/// <summary>
		/// The version the working copy was retrieved at; 0 for a file not managed here.
		/// </summary>
		public long GetBaselineVersion(long id)
		{
			FileState state = (FileState)_state[id];
			return (state == null) ? 0 : state.ObjVerID;
		}

		public DateTime GetModificationTimeAtLastGet(VaultClientFile file)
		{
			FileState state = (FileState)_state[file.ID];
			if (state == null)
			{
				throw new InvalidOperationException(file.FullPath + " is not managed by working folder " + _diskPath);
			}
			return state.ModificationTimeAtLastGet;
		}

		/// <summary>
		/// The baseline versions of the file held in the hidden folder.
		/// </summary>
		public CachedObjectVersionInfo[] GetCachedObjectVersionInfos(VaultClientFile file)
		{
			ArrayList infos = new ArrayList();
			if (Directory.Exists(_hiddenFolder))
			{
				foreach (string baseline in Directory.GetFiles(_hiddenFolder, file.ID + ".*"))
				{
					long objVerID;
					if (long.TryParse(Path.GetExtension(baseline).TrimStart('.'), out objVerID))
					{
						infos.Add(new CachedObjectVersionInfo(objVerID, new FileInfo(baseline).Length));
					}
				}
			}
			return (CachedObjectVersionInfo[])infos.ToArray(typeof(CachedObjectVersionInfo));
		}

		private string GetBaselineFilename(long id, long objVerID)
		{
			return Path.Combine(_hiddenFolder, id + "." + objVerID);
		}

		private bool IsModified(FileState state, string workingFile)
		{
			FileInfo fi = new FileInfo(workingFile);
			if (fi.LastWriteTime == state.ModificationTimeAtLastGet && fi.Length == state.Length)
			{
				return false;
			}
			return (fi.Length != state.Length) || (_crc.GetCRC(workingFile) != state.CRC);
		}

		public WorkingFolderFileStatus GetStatus(VaultClientFile file, ref bool hasDoneWrong, ref bool checkedOutByOtherUserOnThisMachine, ref string checkedOutLocation)
		{
			string workingFile = GetWorkingFilename(file);
			checkedOutLocation = workingFile;
			checkedOutByOtherUserOnThisMachine = false;
			FileState state = (FileState)_state[file.ID];
			WorkingFolderFileStatus status;
			if (!File.Exists(workingFile))
			{
				status = WorkingFolderFileStatus.Missing;
			}
			else if (state == null)
			{
				status = WorkingFolderFileStatus.Unknown;
			}
			else if (state.ObjVerID == file.ObjVerID)
			{
				if (!IsModified(state, workingFile))
				{
					status = WorkingFolderFileStatus.None;
				}
				else
				{
					status = _clientInstance.IsCheckedOutByMeOnThisMachine(file) ? WorkingFolderFileStatus.Edited : WorkingFolderFileStatus.Renegade;
				}
			}
			else
			{
				status = IsModified(state, workingFile) ? WorkingFolderFileStatus.NeedsMerge : WorkingFolderFileStatus.Old;
			}
			hasDoneWrong = (status == WorkingFolderFileStatus.Renegade);
			return status;
		}

		/// <summary>
		/// Rebuilds the baseline of targetObjVerID by applying the delta to the baseline of
		/// baseObjVerID (or to nothing when it is 0). A result whose length or CRC differs from the
		/// server's throws VCDiffException, which makes the get repair the baseline.
		/// </summary>
		public void UpdateHiddenFileContentsFromDelta(VaultClientFile file, string deltaFile, long baseObjVerID, long targetObjVerID, uint crc, long length)
		{
			Directory.CreateDirectory(_hiddenFolder);
			string target = GetBaselineFilename(file.ID, targetObjVerID);
			if (File.Exists(target))
			{
				File.SetAttributes(target, FileAttributes.Normal);
			}
			Stream targetStream = null;
			Stream sourceStream = null;
			Stream deltaStream = null;
			try
			{
				targetStream = new FileStream(target, FileMode.Create, FileAccess.ReadWrite);
				deltaStream = new FileStream(deltaFile, FileMode.Open, FileAccess.Read);
				VCDiff.VCDiff differ = new VCDiff.VCDiff();
				differ.SetTarget(targetStream);
				if (baseObjVerID == 0)
				{
					differ.SetSource();
				}
				else
				{
					sourceStream = new FileStream(GetBaselineFilename(file.ID, baseObjVerID), FileMode.Open, FileAccess.Read);
					differ.SetSource(sourceStream);
				}
				differ.SetDelta(deltaStream);
				if (!differ.Apply())
				{
					throw new VCDiffException(differ.ErrorMessage);
				}
			}
			finally
			{
				if (targetStream != null) targetStream.Close();
				if (sourceStream != null) sourceStream.Close();
				if (deltaStream != null) deltaStream.Close();
			}
			if (new FileInfo(target).Length != length || _crc.GetCRC(target) != crc)
			{
				File.Delete(target);
				throw new VCDiffException("The rebuilt contents of " + file.FullPath + " do not match the server's length and CRC.");
			}
		}

		/// <summary>
		/// Makes the baseline of the file's current version read-only or writable as makeWritable
		/// asks; UpdateWorkingFile gives the working copy the same attribute.
		/// </summary>
		public void UpdateHiddenFileAttributes(VaultClientFile file, MakeWritableType makeWritable)
		{
			FileState state = (FileState)_state[file.ID];
			string baseline = GetBaselineFilename(file.ID, (state == null) ? file.ObjVerID : state.ObjVerID);
			if (File.Exists(baseline))
			{
				File.SetAttributes(baseline, IsWritable(file, makeWritable) ? FileAttributes.Normal : FileAttributes.ReadOnly);
			}
		}

		/// <summary>
		/// Makes the working copy read-only or writable as makeWritable asks.
		/// </summary>
		public void UpdateWorkingFileAttributes(VaultClientFile file, MakeWritableType makeWritable)
		{
			File.SetAttributes(GetWorkingFilename(file), IsWritable(file, makeWritable) ? FileAttributes.Archive : FileAttributes.Archive | FileAttributes.ReadOnly);
		}

		private bool IsWritable(VaultClientFile file, MakeWritableType makeWritable)
		{
			return (makeWritable == MakeWritableType.MakeAllFilesWritable)
				|| (makeWritable == MakeWritableType.MakeNonMergableFilesReadOnly && ((file.Mergable == 1) || ((file.Mergable == -1) && _clientInstance.TreeCache.IsMergeable(file))));
		}

		/// <summary>
		/// Copies the baseline of objVerID over the working copy. A working copy changed since the
		/// last get is replaced only when merge is OverwriteWorkingCopy (the prompt may change
		/// merge), and is backed up first when MakeBackups is set. Returns whether the working copy
		/// was written.
		/// </summary>
		public bool UpdateWorkingFile(VaultClientFile file, long objVerID, long version, MergeType merge, DateTime fileTime, OverwritePrompt prompt)
		{
			string workingFile = GetWorkingFilename(file);
			string baseline = GetBaselineFilename(file.ID, objVerID);
			FileState state = (FileState)_state[file.ID];
			if (File.Exists(workingFile))
			{
				bool modified = (state == null) || IsModified(state, workingFile);
				if (!modified && state.ObjVerID == objVerID)
				{
					return false;
				}
				if (modified)
				{
					if ((merge != MergeType.OverwriteWorkingCopy) && (prompt != null))
					{
						prompt.DoPrompt(this, file, workingFile, baseline, ref merge);
					}
					if (merge != MergeType.OverwriteWorkingCopy)
					{
						return false;
					}
					if (_clientInstance.WorkingFolderOptions.MakeBackups)
					{
						string backupFolder = Path.Combine(_diskPath, BackupFolderName);
						Directory.CreateDirectory(backupFolder);
						File.Copy(workingFile, MakeBackupFilename(backupFolder, file.Name), true);
					}
				}
				File.SetAttributes(workingFile, FileAttributes.Normal);
			}
			Directory.CreateDirectory(_diskPath);
			FileAttributes attributes = File.GetAttributes(baseline) & FileAttributes.ReadOnly;
			File.Copy(baseline, workingFile, true);
			File.SetAttributes(workingFile, FileAttributes.Archive);
			File.SetLastWriteTime(workingFile, fileTime);
			SetState(file.ID, objVerID, version, workingFile);
			File.SetAttributes(workingFile, FileAttributes.Archive | attributes);
			return true;
		}

		/// <summary>
		/// Takes the working copy as the baseline of objVerID (after a commit, or for a file on disk
		/// found to equal that version).
		/// </summary>
		public void SetBaselineFromWorkingFile(VaultClientFile file, long objVerID, long version)
		{
			string workingFile = GetWorkingFilename(file);
			string baseline = GetBaselineFilename(file.ID, objVerID);
			Directory.CreateDirectory(_hiddenFolder);
			if (File.Exists(baseline))
			{
				File.SetAttributes(baseline, FileAttributes.Normal);
			}
			File.Copy(workingFile, baseline, true);
			SetState(file.ID, objVerID, version, workingFile);
		}

		/// <summary>
		/// Deletes all baselines held for the file.
		/// </summary>
		public void DeleteBaselines(long id)
		{
			if (Directory.Exists(_hiddenFolder))
			{
				foreach (string baseline in Directory.GetFiles(_hiddenFolder, id + ".*"))
				{
					File.SetAttributes(baseline, FileAttributes.Normal);
					File.Delete(baseline);
				}
			}
		}

		public void DeleteFile(VaultClientFile file)
		{
			DeleteFile(file.Name, file.ID);
		}

		/// <summary>
		/// Deletes the working copy and all that is kept for it.
		/// </summary>
		public void DeleteFile(string fileName, long id)
		{
			string workingFile = Path.Combine(_diskPath, fileName);
			if (File.Exists(workingFile))
			{
				File.SetAttributes(workingFile, FileAttributes.Normal);
				File.Delete(workingFile);
			}
			DeleteBaselines(id);
			_state.Remove(id);
			SaveState();
		}

		private void SetState(long id, long objVerID, long version, string workingFile)
		{
			FileState state = new FileState();
			state.ObjVerID = objVerID;
			state.Version = version;
			state.ModificationTimeAtLastGet = File.GetLastWriteTime(workingFile);
			state.Length = new FileInfo(workingFile).Length;
			state.CRC = _crc.GetCRC(workingFile);
			_state[id] = state;
			SaveState();
		}

		private void SaveState()
		{
			Directory.CreateDirectory(_hiddenFolder);
			using (FileStream fs = new FileStream(Path.Combine(_hiddenFolder, StateFileName), FileMode.Create, FileAccess.Write, FileShare.None))
			{
				new BinaryFormatter().Serialize(fs, _state);
			}
		}
	}
}
