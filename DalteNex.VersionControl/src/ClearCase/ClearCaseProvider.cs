/*
 * Adapts a ClearCase connection to the provider interfaces. Most members forward to the
 * ClearCaseConnection held in _connection, so Connection must be assigned before any path,
 * metadata or commit call. Metadata loading first asks the connection for head info keyed by file
 * name. Only if some file lacks head info does it query the directory's added files, to mark them
 * Adding. Commit and MarkForActivity run CAL commands file by file, collect each failure's
 * LastError, and throw one ApplicationException after every file has been processed and progress
 * finished.
 */
using System;
using System.IO;
using StreamReader = System.IO.StreamReader;
using DictionaryEntry = System.Collections.DictionaryEntry;
using Hashtable = System.Collections.Hashtable;
using IDictionaryEnumerator = System.Collections.IDictionaryEnumerator;
using IList = System.Collections.IList;
using ArrayList = System.Collections.ArrayList;
using StringBuilder = System.Text.StringBuilder;
using StringCollection = System.Collections.Specialized.StringCollection;

using DalteNex.Util;

namespace DalteNex.VersionControl.ClearCase
{
	public sealed class ClearCaseProvider : IProviderCanBeLocal, IProviderInteractive, IProvider, IProviderSupportsLabels
	{
		/// <summary>
		/// Assigned only through the Connection setter; every forwarding member dereferences it
		/// without a null check.
		/// </summary>
		private ClearCaseConnection		_connection;
		
		#region	IProvider impl

		public string Name
		{
			get {return "ClearCase";}
		}
		public string NameToken
		{
			get {return "clearcase";}
		}
		public IConnectionEditor ConnectionEditor
		{
			get {return new ClearCaseConnectionUI();}
		}
		public int NumWorkerThreads
		{
			get {return  10;}
		}
		public bool HasCompleteHistory
		{
			get {return true;}
		}
		public bool changeIDsAreMeaningful
		{
			get {return false;}
		}
		public IProviderConnectionParameters Connection
		{
			get {return _connection;}
			// The cast throws InvalidCastException for any connection object that is not a
			// ClearCaseConnection.
			set {_connection = (ClearCaseConnection) value;}
		}
		public IProviderFile CreateIProviderFile(string serverPath)
		{
			return new ClearCaseFile(_connection, serverPath);
		}
		public string MapServerPathToLocalPath(string serverPath)
		{
			return _connection.MapServerPathToLocalPath(serverPath);
		}
		public StringCollection MapLocalPathToServerPath(string serverPath)
		{
			return _connection.MapLocalPathToServerPath(serverPath);
		}
		public StringCollection ControlledLocalPaths
		{
			get {return _connection.ValidViewPaths;}
		}
		public string ServerRootPath
		{
			get {return _connection.ValidServerRoot;}
		}
		public bool PathExists(string serverPath)
		{
			return _connection.PathExists(serverPath);
		}
		public System.Collections.IEnumerator EnumerateServerPaths(string serverRootPath,
						bool recursive,
						bool includeDirectories,
						bool includeFiles,
						DateTime earliestTime,
						DateTime latestTime)
		{
			Log.Trace("ClearCase: EnumerateServerPaths");
			// The second argument is always true, and only earliestTime is passed on; latestTime
			// does not reach the connection.
			return _connection.EnumerateServerPaths(
						serverRootPath, true, recursive, includeDirectories, includeFiles, earliestTime).GetEnumerator();
		}
		public StringCollection GetCheckedOutServerPaths(StringCollection serverDirsRecursive, StringCollection serverDirsNonRecursive,
												IProgressProvider progress)
		{
			StringCollection c = new StringCollection();
			IList l = _connection.EnumerateModifiedServerPaths();
			foreach (string p in l)
			{
				bool designatedForSnapshot = false;
				// A null recursive list keeps every modified path, and the non-recursive list is
				// then not consulted.
				if (serverDirsRecursive == null)
				{
					designatedForSnapshot = true;
				}
				else
				{
					foreach (string q in serverDirsRecursive)
						if (FileSystem.IsParentOf(p, q))
						{
							designatedForSnapshot = true;
							break;
						}
					// Non-recursive directories are tried only when no recursive one matched, and
					// need an exact string match with the path's parent, e.g. "/v/src" keeps
					// "/v/src/a.c" but not "/v/src/sub/b.c".
					if (!designatedForSnapshot && serverDirsNonRecursive != null)
						foreach (string y in serverDirsNonRecursive)
							if (string.Compare(y, FileSystem.GetParentPath(p)) == 0)
							{
								designatedForSnapshot = true;
								break;
							}
				}
				if (designatedForSnapshot)
					c.Add(p);
			}
			return c;
		}
		public void LoadLabels(ProviderFileCollectionReadOnly files, IProgressProvider progress)
		{
		}
		public void LoadProviderFileMetaDataInDirectory(ProviderFileCollectionReadOnly files,
									string serverDirectory,
									IProgressProvider progress)
		{
			Log.Trace("ClearCase: LoadProviderFileMetaDataInDirectory " + serverDirectory);
			if (progress != null)
				progress.IncreaseNumberOfSteps(files.Count);
			
			// The table is keyed by file name; a missing entry means the connection reported no
			// head for that file.
			Hashtable headVersionDictionary = _connection.GetHeads(files, serverDirectory);
			bool foundNonFile = false;

			foreach (ProviderFile pf in files)
			{
				if (pf.IProviderFile != null)
				{
					ClearCaseFile ccf = (ClearCaseFile) pf.IProviderFile;
					ClearCaseHeadInfo headInfo = (ClearCaseHeadInfo) headVersionDictionary[ccf.Name];
					if (headInfo == null)
						foundNonFile = true;
					else
						ccf.SetHead(headInfo.IsCheckedOut ? headInfo.Version : null, headInfo.Head);
				}
				if (progress != null)
					progress.CompleteSteps(1);
			}
			
			if (foundNonFile)
			{
				// Queried only when at least one head was missing; files with no head whose name
				// appears in the added list become Adding, while the rest keep their state.
				StringCollection addedFiles = _connection.GetAdds(serverDirectory);
				foreach (ProviderFile pf in files)
					if (pf.IProviderFile != null)
					{
						ClearCaseFile ccf = (ClearCaseFile) pf.IProviderFile;
						if (ccf.Head == null && addedFiles.Contains(pf.Name))
							ccf.State = ProviderFileState.Adding;
					}
			}
			
			if (progress != null)
				progress.Finished();
		}
		public void LoadProviderFileVersionsInDirectory(ProviderFileCollectionReadOnly files, string serverDirectory, IProgressProvider progress)
		{
			Log.Trace("ClearCase: LoadProviderFileVersionsInDirectory " + serverDirectory);
			if (progress != null)
				progress.IncreaseNumberOfSteps(files.Count);
			foreach (ProviderFile pf in files)
			{
				if (pf.IProviderFile != null)
				{
					ClearCaseFile ccf = (ClearCaseFile) pf.IProviderFile;
					ProviderFileVersionCollection pvc = ccf.GetVersions(pf);
					pf.ProviderUpdateVersions(pvc, ccf.LocalRevision);
				}
				if (progress != null)
					progress.CompleteSteps(1);
				// Files with no IProviderFile, or whose update left Versions null, still get a
				// call with nulls.
				if (pf.Versions == null)
					pf.ProviderUpdateVersions(null, null);
			}
			if (progress != null)
				progress.Finished();
		}
		public StringCollection GetUserList(bool force, IProgressProvider progress)
		{
			Log.Trace("ClearCase: GetUserList");
			StringCollection users = new StringCollection();
			// Always a single entry, whatever force and progress are.
			users.Add("Unknown");
			return users;
		}
		public void Commit(ProviderFileCollectionReadOnly files,
						CommitParameters commitParms,
						IProgressProvider progress)
		{
			Log.Trace("ClearCase: Commit files");
			string tempComment = TemporaryFiles.GetTemporaryPath("txt");
			// The comment is written once to a temporary file and passed to every Checkin in the
			// loop.
			Streams.WriteFile(tempComment, commitParms.Comment);
			if (progress != null)
				progress.IncreaseNumberOfSteps(files.Count);
			// Stays null until a failure occurs; += on null yields just the appended text, so two
			// failures give "e1\ne2\n" and a non-null value means at least one file failed.
			string error = null;
			foreach (ProviderFile pf in files)
			{
				ClearCaseFile ccf = (ClearCaseFile) pf.IProviderFile;
				
				bool success = _connection.CAL.Checkin(tempComment, ccf.LocalPath);
				// The checkout after a checkin runs only when the checkin succeeded, and either
				// failure records the CAL's LastError.
				if (success && commitParms.LeaveCheckedOut)
					success = _connection.CAL.Checkout(ccf.LocalPath);
				
				if (!success)
					error += _connection.CAL.LastError + "\n";
				if (progress != null)
					progress.CompleteSteps(1);
			}
			if (progress != null)
				progress.Finished();
			if (error != null)
				throw new ApplicationException(error);
		}
		public void Revert(ProviderFileCollectionReadOnly files)
		{
			foreach (ProviderFile pf in files)
			{
				ClearCaseFile ccf = (ClearCaseFile) pf.IProviderFile;
				// The Uncheckout result is not examined, so failures are not reported to the
				// caller.
				_connection.CAL.Uncheckout(ccf.LocalPath);
			}
		}
		public void MarkForActivity(ProviderFileCollectionReadOnly files,
									ProviderFileState state,
									IChangeList changeList,
									IProgressProvider progress)
		{
			Log.Trace("ClearCase: MarkForActivity");
			if (progress != null)
				progress.IncreaseNumberOfSteps(files.Count);
			string error = null;
			foreach (ProviderFile pf in files)
			{
				bool success = true;
				ClearCaseFile ccf = (ClearCaseFile) pf.IProviderFile;
				// Only Normal and Adding trigger a checkout, and only for files not already
				// checked out; any other state counts as success.
				switch (state)
				{
				case ProviderFileState.Normal:
				case ProviderFileState.Adding:
					if (!ccf.IsCheckedOut)
						success = _connection.CAL.Checkout(ccf.LocalPath);
					break;
				}
				
				if (!success)
					error += _connection.CAL.LastError + "\n";
				if (progress != null)
					progress.CompleteSteps(1);
			}
			if (progress != null)
				progress.Finished();
			if (error != null)
				throw new ApplicationException(error);
		}
		public void BringUpToDate(string[] directories, bool recursive, bool overwriteLocalChanges, IProgressProvider progress)
		{
			throw new NotImplementedException("ClearCaseProvider.BringUpToDate() not yet implemented");
		}
		#endregion
	}
}
