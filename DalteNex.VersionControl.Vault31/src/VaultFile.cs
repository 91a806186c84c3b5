using System;
using System.IO;
using DalteNex.GuiUtil;
using DalteNex.Util;
using VaultLib;
using VaultClientNetLib;
using VaultClientOperationsLib;

namespace DalteNex.VersionControl.Vault31
{
	/// <summary>
	/// Vault file provider.
	/// </summary>
	public class VaultFile: IProviderFile, IProviderFileVersionLoadDirect
	{
		/// <summary>
		/// Number of sub-paths under Vault temp to allow more than one temporary 
		/// file without raising exceptions.  Limits it to one thread.
		/// </summary>
		const int _numTempPaths = 50;

		/// <summary>
		/// Shared by all instances: the root under which the numbered download folders are created,
		/// set on first use.
		/// </summary>
		static string _tempPath = null;
		static int _tempPathCounter = 0;
		static object _tempPathLock = new object();

		VaultConnection _connection;
		VaultClientFile _vaultFile;

		public VaultFile(VaultConnection connection, string path)
		{
			_connection = connection;

			VaultClientTreeObject to = _connection.Repository.Root.FindTreeObjectRecursive(path);
			if (to == null)
				throw new VaultFileDoesNotExistException(path);

			if (!(to is VaultClientFile))
				throw new VaultNotFileException(path);

			_vaultFile = (VaultClientFile) to;
		}

		#region IProviderFile

		public string FullName
		{
			get
			{
				return _vaultFile.FullPath;
			}
		}

		/// <summary>
		/// Overrides IProviderFile for performance optimization.
		/// </summary>
		public bool AreServerPathsEqual(string path1, string path2)
		{
			// Plain ordinal comparison, so paths differing only in case count as different.
			return path2 == path1;
		}

		public string Name
		{
			get
			{
				return _vaultFile.Name;
			}
		}

		public string Username
		{
			get
			{
				return _connection.Username;
			}
		}

		public ProviderFileType Type
		{
			get
			{
				return ProviderFileType.Binary;
			}
		}

		public ProviderFileState State
		{
			get
			{
				return ProviderFileState.Normal;
			}
		}

		public string TypeScm
		{
			get
			{
				return null;
			}
		}

		public IProviderFileVersionNumber LocalRevision
		{
			get
			{
				return new VaultVersionNumber(_vaultFile);
			}
		}

		public string LocalPath
		{
			get
			{
				return _connection.LocalProjectPathMap.MapFrom1(this.FullName);
			}
		}

		public bool IsLocallyModified(ProviderFile file, bool checkContents)
		{
			// A file not checked out by this user on this machine is never reported as modified.
			if (! _connection.ClientInstance.IsCheckedOutByMeOnThisMachine(_vaultFile))
				return false;

			// With contents checked, a local copy equal to the latest server version counts as
			// unmodified, so that the later commit finds nothing to send.
			if (checkContents 
				&& file.Versions != null && file.Versions.Count >= 2
				&& file.Versions.GetLocal() == file.Versions[0]
                && Parse.ListsAreEqual(file.Versions[0].LoadContent(), file.Versions[1].LoadContent()))
			{
				// file is really not modified; for success with getting 'no changes to commit' from Vault 
				// server, we have to client copy to match what's on the server
				return false;
			}

			return true;
		}

		public void LoadVersion(string path, IProviderFileVersionNumber version)
		{
			string vaultPath = LoadVersion(version);
			// Move fails if the target path already exists; the downloaded temporary file is then
			// left behind.
			File.Move(vaultPath, path);
		}

		public byte [] LoadVersionDirect(IProviderFileVersionNumber version)
		{
			string vaultPath = LoadVersion(version);
			try
			{
				return Streams.ReadAll(vaultPath);
			}
			finally
			{
				// Cleanup errors are swallowed so they never hide the content or the exception
				// from the read.
				try
				{
					FileSystem.ClearReadOnly(vaultPath);
					File.Delete(vaultPath);
				}
				catch {}
			}
		}

		/// <summary>
		/// Do not support "historical differences" because Vault needs to download both 
		/// versions and do a MD5 comparison, even when historic differences are enabled.
		/// </summary>
		public void UpdateDifferences(ProviderFile file, ProviderFileVersionCollectionReadOnly versions, IProgressProvider progress)
		{
			file.UpdateDifferencesByCompleteVersions(versions, progress);
		}

		public int CompareVersions(IProviderFileVersionNumberOrderable r1, IProviderFileVersionNumberOrderable r2)
		{
			// will never have to worry about Int32 overflow
			long diff = ((VaultVersionNumber) r1).ObjVerID - ((VaultVersionNumber) r2).ObjVerID;
			return (int) diff;
		}

        public bool InSameBranch(IProviderFileVersionNumber ver, IProviderFileVersionNumber branch)
        {
            return true;
        }

		#endregion

		private VaultClientFile GetVaultFileVersion(IProviderFileVersionNumber version)
		{
			// A clone pointed at the requested version, so the cached tree entry keeps its own
			// version fields.
			VaultClientFile myVaultFile = _vaultFile.Clone(_vaultFile.Parent);
			myVaultFile.ObjVerID = ((VaultVersionNumber) version).ObjVerID;
			myVaultFile.Version = ((VaultVersionNumber) version).DisplayVersion;
			return myVaultFile;
		}

		/// <summary>
		/// Vault will often refuse to overwrite existing files, so we go to odd lengths to download 
		/// the file in a temporary directory that it has to create for us.  Returns full path to file.
		/// </summary>
		private string LoadVersion(IProviderFileVersionNumber version)
		{
			// Each call gets the next numbered folder; with 50 folders, the 51st download reuses
			// folder 0.
			string temporaryPath = TemporaryPath;
			string loadPath = FileSystem.Combine(temporaryPath, Name);
			try
			{
				// Downloads for the same file object run one at a time; other VaultFile objects
				// are not held back.
				lock (this)
				{
					Log.Trace("Vault: LoadVersion: path={0}; version={1}; loadpath={2}", FullName, version.FullName, loadPath);
					_connection.ClientInstance.GetToNonWorkingFolder(
						/* obj */ GetVaultFileVersion(version),
						/* recursive */ false, 
						/* makewritable */ true, 
						/* mwType */ MakeWritableType.MakeAllFilesWritable, 
						/* fileTime */ SetFileTimeType.Current,
						/* localChildPath */ FileSystem.GetParentPath(FullName),
						/* toFolder */ temporaryPath, 
						/* overwritePrompt */ null);
					// Checked first so the FileInfo lookup is done only when trace logging is on.
					if (Log.LogLevelThreshold >= LogLevel.Trace)
					{
						Log.Trace("Vault: LoadVersion: Downloaded {0} bytes", new FileInfo(loadPath).Length);
					}
				}
			}
			catch 
			{
				// Remove any partial download, then rethrow the original error; a failure in
				// cleanup is ignored.
				try
				{
					FileSystem.ClearReadOnly(loadPath);
					File.Delete(loadPath);
				}
				catch {}
				throw;
			}

			return loadPath;
		}

		/// <summary>
		/// Returns path to a Vault-writable temporary directory.  Vault will not download a file 
		/// to ~/Temporary Files because there's already a file with the same name in in it.  So
		/// a sub-path under Vault's own temp directory is created.  The root temp path is cleared 
		/// each time DalteNex is launched.  Sub-path names come from an internal counter.  When 
		/// the counter rolls over, the former contents of that sub-path are cleared.
		/// </summary>
		private static string TemporaryPath
		{
			get
			{
				lock (_tempPathLock)
				{
					if (_tempPath == null)
					{
						// Only the parent folder of a temporary file path is used; the "foo" name
						// itself is discarded.
						string tempPath = FileSystem.GetParentPath(TemporaryFiles.GetTemporaryPath("foo"));
						_tempPath = FileSystem.Combine(tempPath, "VaultTemp");

						// All 50 numbered folders are created once, on first use in this process.
						Directory.CreateDirectory(_tempPath);
						for (int i = 0; i < _numTempPaths; i++)
						{
							Directory.CreateDirectory(FileSystem.Combine(_tempPath, i.ToString()));
						}
					}

					string thisTempPath = FileSystem.Combine(_tempPath, _tempPathCounter.ToString());
					// Wraps to 0 after 49, e.g. counter 49 returns folder "49" and resets to 0.
					_tempPathCounter = (_tempPathCounter + 1) % _numTempPaths;
					return thisTempPath;
				}
			}
		}

		internal VaultClientFile VaultClientFile
		{
			get
			{
				return _vaultFile;
			}
		}
	}
}
