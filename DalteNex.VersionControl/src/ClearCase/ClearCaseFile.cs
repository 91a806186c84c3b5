//csharp
using System;
using System.Collections;
using DalteNex.Util;

namespace DalteNex.VersionControl.ClearCase
{
	/// <summary>
	/// Exposes one ClearCase element's version history. The history is filled only by GetVersions,
	/// so History, LocalRevision and the ordering methods depend on GetVersions having run first.
	/// </summary>
	public class ClearCaseFile : IProviderFile
	{
		private string _path;
		private ClearCaseConnection _connection;
		private string _head;
		private string _checkedOut; // Not null if file is checked out; set to last version checked out.
		private ClearCaseFileInfo[] _history;
		private ClearCaseVersionNumber _localRevision;
		private ProviderFileState _state = ProviderFileState.Normal;
		private int _headIndex = -1;

		public ClearCaseFile(ClearCaseConnection connection, string path)
		{
			_connection = connection;
			_path = path;
		}
		
		public string FullName
		{
			get { return _path;	}
		}
		
		///<summary>
		/// Method is bullshit, determining whether two paths are equal
		/// should not depend on file system.
		///</summary>
		public bool AreServerPathsEqual(string path1, string path2)
			{ return path2 == path1; }
		public string Name
			{ get { return System.IO.Path.GetFileName(_path); } }
		public string Username
			{ get {	return _connection.Username; } }
		public ProviderFileType Type
			{ get {	return ProviderFileType.Binary; } }
		public string TypeScm
			{ get {	return null; } }
		public ProviderFileState State
		{
			get { return _state; }
			set { _state = value; }
		}

		// Used by ClearCaseFileProvider
		public string Head
		{
			get { return _head; }
			set { _head = value; }
		}

		public bool IsCheckedOut
			{ get { return _checkedOut != null; } }

		public void SetHead(string checkedOut, string head)
		{
			_checkedOut = checkedOut;
			_head = head;
		}

		public ClearCaseFileInfo[] History
			{ get { return _history; } }


		public IProviderFileVersionNumber LocalRevision
			{ get { return _localRevision; } }

		public string LocalPath
		{
			get { return _connection.MapServerPathToLocalPath(_path); }
		}

		///<summary>Are there changes in the local version, relative to the previous version?</summary>
		public bool IsLocallyModified(ProviderFile file, bool checkContents)
		{
			if (checkContents && file.Versions != null && file.Versions.Count >= 2 && file.Versions.GetLocal() == file.Versions[0])
			{
				return !Parse.ListsAreEqual(file.Versions[0].LoadContent(), file.Versions[1].LoadContent());
			}
			else
				// Only return IsCheckedOut when not checking the contents, or for a non-checkedout
				// (!= normal provider) file.
				return IsCheckedOut;
		}

		public void LoadVersion(string path, IProviderFileVersionNumber version)
		{
			_connection.CAL.Get(LocalPath, version.FullName, path);
		}

		/// <summary>
		/// Filters the raw history down to version entries. Versions whose predecessor is a zero
		/// version are relinked to the nearest real ancestor. Zero versions and branch-creation
		/// entries are then dropped, so every kept entry points at a real predecessor where one
		/// could be found.
		/// </summary>
		private void LoadHistory(string history)
		{
			// Keep only the version entries.
			ArrayList vlist = new ArrayList();
			ClearCaseFileInfoEnumerator hist = new ClearCaseFileInfoEnumerator(history);

			while (hist.MoveNext())
			{
				ClearCaseFileInfo info = (ClearCaseFileInfo) hist.Current;
				if (info.IsVersion)
					vlist.Add(info);
			}

			// A head that is itself a zero version holds no content. Head is moved to its
			// predecessor so that GetVersions can match it against the filtered list.
			if (Head != null && ClearCaseAPI.IsZeroVersion(Head))
			{
				string predecessor = FindPredecessor(Head, 0, vlist);
				if (predecessor == null)
				{
					Log.Write(LogLevel.Error, "Cannot find {0} predecessor", Head);
				}
				else
				{
					Head = predecessor;
				}
			}

			for (int i = 0; i < vlist.Count; i++)
			{
				ClearCaseFileInfo info = (ClearCaseFileInfo) vlist[i];
				if (ClearCaseAPI.IsZeroVersion(info.PredecessorVersion))
				{
					string predecessor = FindPredecessor(info.Version, i, vlist);
					if (predecessor != null)
					{
						string oldver = info.PredecessorVersion;
						// Every later entry that shares the same zero predecessor is rewritten,
						// not just the current one. This keeps sibling versions on a branch linked
						// to the same ancestor. The scan starts at i because earlier entries were
						// already handled.
						for (int j = i; j < vlist.Count; j++)
						{
							ClearCaseFileInfo other = (ClearCaseFileInfo) vlist[j];
							if (other.PredecessorVersion == oldver)
								other.PredecessorVersion = predecessor;
						}
					}
				}
			}

			// Kick out any 0-predecessors.
			for (int i = vlist.Count - 1; i >= 0; i--)
			{
				ClearCaseFileInfo info = (ClearCaseFileInfo) vlist[i];
				if (info.IsZeroVersion)
					vlist.RemoveAt(i);
				else if (info.IsBranch)
				{
					Log.Write(LogLevel.Error,
						"Removing dangling mkbranch for {0}",
						info.Version);
					vlist.RemoveAt(i);
				}
			}

			_history = (ClearCaseFileInfo[])vlist.ToArray(typeof(ClearCaseFileInfo));
		}

		///<summary>Some of the head versions now has zero-version as
		/// their predecessors (usually in a removed branch).
		/// We should instead get the root version in the branch.</summary>
		private string FindPredecessor(string version, int startIdx,
			ArrayList versionList)
		{
			// The scan follows a chain of zero predecessors forward through the list. For example,
			// for v3 -> zero1 -> zero0 -> v1, it returns v1. It only finds the chain if each link
			// appears at or after the previous one; otherwise it returns null.
			for (int i = startIdx; i < versionList.Count; i++)
			{
				ClearCaseFileInfo info = (ClearCaseFileInfo) versionList[i];
				if (info.Version == version)
				{
					if (!ClearCaseAPI.IsZeroVersion(info.PredecessorVersion))
						return info.PredecessorVersion;
					else
						version = info.PredecessorVersion;
				}
			}
			return null;
		}

		public ProviderFileVersionCollection GetVersions(ProviderFile file)
		{
			return GetVersions(file, _connection.CAL.LsHistory(LocalPath), true);
		}

		public ProviderFileVersionCollection GetVersions(ProviderFile file, string history, bool getComments)
		{
			LoadHistory(history);

			// Search for head. All following in the _history array are ancestors.
			_localRevision = IsCheckedOut ? new ClearCaseVersionNumber(_checkedOut) :
				new ClearCaseVersionNumber(Head);

			ProviderFileVersionCollection versions = new ProviderFileVersionCollection();
			Change local;

			// A checked-out file gets a pseudo local version at index 0, ahead of all history
			// entries. CompareVersions and Annotation rely on this newest-first order.
			if (IsCheckedOut)
			{
				// Add a pseudo local version.
				local = file.CreateLocalChange();
				if (local != null)
					versions.Add(new ProviderFileVersion(file, LocalRevision, local));
			}

			// Add remote versions.
			_headIndex = -1;
			int addCount = 0;
			for (int i = 0; i < History.Length; i++)
			{
				if (History[i].IsCheckedOut)
					continue;
				// Only the first match sets the head index. Versions before the head are always
				// added. Once the head is found, at most VersionCountLimiter versions are added,
				// counting the head itself.
				if (_headIndex < 0 && Head != null && History[i].Version == Head)
					_headIndex = i;

				ClearCaseVersionNumber rev = new ClearCaseVersionNumber(History[i].Version);
				bool hashBasedOnDescription = false;
				local = new Change();
				local.Id = 0;   // Change control API will set this.
				local.Author = History[i].Username;

				if (!getComments)
				{
					// Don't get change description: use a constant, which will be a message
					// that tells the user to check in a description.
					hashBasedOnDescription = true;
				}
				else
				{
					local.Message = _connection.CAL.GetComment( History[i].ExtendedName);
				}

				// Need to add user temporarily to change time, since
				// ClearCase uses the local timezone (bleck).
				local.TimeStampLocal = History[i].Timestamp;

				// Need to check this since the comment thingie automatically adds *something*.
				if (hashBasedOnDescription || local.Message.Length == 0)
				{
					// Id is still 0 when ToString is called here. That value is folded into the
					// hash, so the resulting id depends on this ordering.
					local.Id = (local.ToString() + " # " + History[i].ExtendedName).GetHashCode();
					Log.Write(LogLevel.Detail, "Change \"{0}\" =>{1} / new: {2}", local.ToString(),
						local.ToString().GetHashCode(), local.Id);
				}
				else
				{
					local.Id = local.ToString().GetHashCode();
					Log.Write(LogLevel.Detail, "Change: \"{0}\" =>{1}", local.ToString(),
						local.ToString().GetHashCode(), local.Id);
				}

				ProviderFileVersion version = new ProviderFileVersion(file, rev, local);
				foreach (string label in History[i].Labels)
					version.AddLabel(label);

				versions.Add(version);
				if (_headIndex >= 0)
				{
					addCount++;
					if (addCount >= ProviderFile.VersionCountLimiter)
					{
						Log.Trace("Stopped adding versions at {0}", versions.Count.ToString());
						break;
					}
				}
			}

			return versions;
		}

		public void UpdateDifferences(ProviderFile file,
			ProviderFileVersionCollectionReadOnly versions, IProgressProvider progress)
		{
			Log.Trace("Updating differences for {0} versions", versions.Count);
			file.UpdateDifferencesByCompleteVersions(versions, progress);
			Log.Trace("Differences updated");
		}

		// This assumes that you do not give a version more than once
		int FindVersion(string version)
		{
			return FindVersion(version, 0);
		}

		int FindVersion(string version, int offset)
		{
			for (int i = offset; i < History.Length; i++)
				if (History[i].Version == version)
					return i;
			return -1;
		}

		///<summary>Positive return means that r1 is *before* r2 in the list
		/// Negative means r2 before r1.
		/// In Clearcase, because Clearcase does not have a discrete changeset number,
		/// comparison does not need to be restricted to same branch.
		///</summary>
		public int CompareVersions(IProviderFileVersionNumberOrderable r1, IProviderFileVersionNumberOrderable r2)
		{	
			if (r1.FullName == r2.FullName)
				return 0;

			// Local is always first, unless r2 is local
			if (r1.IsLocal)
				if (r2.IsLocal)
					return 0;
				else
					return 1;
			else if (r2.IsLocal)
				if (r1.IsLocal)
					return -1;
				else
					return -1;

			for (int i = 0; i < History.Length; i++)
			{
				if (History[i].Version == r1.FullName)
					return 1;
				else if (History[i].Version == r2.FullName)
					return -1;
			}

			string message = String.Format("Could not find Clearcase versions {0} and {1}", r1, r2);
			Log.Write(LogLevel.Error, message);
			throw new ApplicationException(message);
		}

		///<summary>Check if two versions are in the same branch; i.e., on the same downwards
		/// path from head to root of other.</summary>
		public bool InSameBranch(IProviderFileVersionNumber r1, IProviderFileVersionNumber r2)
		{
			if (r1.FullName == r2.FullName)
				return true;

			// local and head are always "in the same branch"
			if ((r1.IsLocal || r1.FullName == Head) &&
				(r2.IsLocal || r2.FullName == Head))
			{
				return true;
			}

			// Replace other with null to indicate comparing against "head"
			string other = null;

			int startPos;
			for (startPos = 0; startPos < History.Length; startPos++)
			{
				if (History[startPos].Version == r1.FullName)
				{
					other = r2.FullName;
					break;
				}
				else if (History[startPos].Version == r2.FullName)
				{
					other = r1.FullName;
					break;
				}
			}

			// Find the versions *other* into the history - i.e. depth first search.
			// Need to do this after previous loop in case both were equal to begin with.
			if (other != null)
			{
				string current = History[startPos].Version;
				for (; startPos < History.Length; startPos++)
				{
					// Entries that are not the current ancestor are skipped. Each match advances
					// current to its predecessor.
					if (History[startPos].Version == current)
					{
						if (current == other)
							return true;

						current = History[startPos].PredecessorVersion;
					}
				}
			}

			// did not find both versions? Maybe a zero version?
			return false;
		}


	} // ClearCaseFile
} // namespace
