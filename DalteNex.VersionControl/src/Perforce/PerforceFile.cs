/*
 * Holds Perforce state for one depot path. fstat fields arrive through SetInfoFstat, or only the
 * type through SetInfoOpened, and feed the derived properties such as LocalRevision, State, Type
 * and IsLocallyModified. LoadVersion writes one revision to disk with `p4 print -o`.
 * UpdateDifferences runs the connection's `diffs` command over a list of versions and parses the
 * chunked output into per-version line diffs. Revision numbers stay -1 until fstat supplies them.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using DalteNex.Util;

namespace DalteNex.VersionControl.Perforce
{
	internal class PerforceFile: IProviderFile
	{
		#region Supporting code

		/// <summary>
		/// Matches any line that starts with `====` and contains a later `====`; it is used when
		/// the two-path form below does not match.
		/// </summary>
		private static Regex regexDiff1Header = new Regex(@"^====.+====", RegexOptions.Compiled);
		/// <summary>
		/// Captures left path#rev, right path#rev and the trailing word; for example, `==== //a.c#2
		/// (text) - //a.c#3 (text) ==== content` gives `//a.c#2`, `//a.c#3` and `content`.
		/// </summary>
		private static Regex regexDiff2Header = new Regex(@"^==== ([^#]+#\d+).+?- ([^#]+#\d+).+?====\s+(\w+)", RegexOptions.Compiled);
		
		#endregion

		#region Members

		private PerforceConnection _conn;
		private string _depotPath;

		private PerforceVersionNumber _synchedVersion;
		private string _localPath;
		private string _perforceHeadType;
		private PerforceFileType _headType;
		private PerforceAction _headAction;
		private PerforceAction _action;

		/// <summary>
		/// -1 means not set or not parseable; LocalRevision treats anything not above 0 as no local
		/// revision.
		/// </summary>
		private int _haveRev = -1;
		private int _headRev = -1;
		private int _headChange = -1;

		#endregion

		#region Constructor

		/// <summary>
		/// With a connection, FixFilePath normalizes the path; AreServerPathsEqual applies the same
		/// step to both sides before comparing.
		/// </summary>
		public PerforceFile(PerforceConnection conn, string depotPath)
		{
			_conn = conn;
			_depotPath = (conn != null) ? conn.FixFilePath(depotPath) : depotPath;
		}

		#endregion

		#region Basic properties
		
		public string FullName
		{
			get { return _depotPath; }
		}

		public bool AreServerPathsEqual(string path1, string path2)
		{
			return (_conn.FixFilePath(path2) == _conn.FixFilePath(path1));
		}

		public string Name
		{
			get { return Path.GetFileName(_depotPath); }
		}

		public string Username
		{
			get { return _conn.Username; }
		}

		/// <summary>
		/// Computed on the first read that has a revision above 0, then cached. When the local
		/// revision is the head, the head change is used directly; otherwise the changelist is
		/// looked up from path and revision.
		/// </summary>
		public IProviderFileVersionNumber LocalRevision
		{
			get 
			{
				// lazy instantiation
				if (_synchedVersion == null && _haveRev > 0)
				{
					if (_haveRev == _headRev)
						_synchedVersion = new PerforceVersionNumber(_conn, _headChange, _haveRev, FullName);
					else
					{
						_synchedVersion = new PerforceVersionNumber(_conn, int.MaxValue, _haveRev, FullName);
						_synchedVersion.SetChangelistFromPathAndVersion(_conn);
					}
				}
				return _synchedVersion; 
			}
		}

		/// <summary>
		/// A clientfile value from fstat wins; otherwise the depot path is mapped through the
		/// client view on each read.
		/// </summary>
		public string LocalPath
		{
			get 
			{
				if (_localPath != null)
					return _localPath;
				return _conn.View.GetLocalPathFromDepotPath(_depotPath); 
			}
		}

		/// <summary>
		/// Opened files count as modified unless checkContents is set, two versions exist, the
		/// first is the local one, and both versions load equal content lines.
		/// </summary>
		public bool IsLocallyModified(ProviderFile file, bool checkContents)
		{
			// the file isn't opened for any change
			if ((_action & (PerforceAction.Add|PerforceAction.Edit|PerforceAction.Delete|PerforceAction.Integrate)) == 0)
				return false;

			return !checkContents 
				|| file.Versions == null || file.Versions.Count < 2
				|| file.Versions.GetLocal() != file.Versions[0] // this situation *shouldn't* be possible, assuming diffs aren't loaded yet ?
				|| !Parse.ListsAreEqual(file.Versions[0].LoadContent(), file.Versions[1].LoadContent());
		}

		/// <summary>
		/// Branch counts as adding and delete as deleting; edit, integrate and anything else report
		/// Normal.
		/// </summary>
		public ProviderFileState State
		{
			get
			{
				if (Action == PerforceAction.Add || Action == PerforceAction.Branch)
					return ProviderFileState.Adding;
				if (Action == PerforceAction.Delete)
					return ProviderFileState.Deleting;
				return ProviderFileState.Normal;
			}
		}

		/// <summary>
		/// Tested as bit flags, so any action value with the Add or Branch bit turns the file log
		/// off.
		/// </summary>
		public bool SupportsFileLog
		{
			get { return (_action & (PerforceAction.Add|PerforceAction.Branch)) == 0; }
		}

		public PerforceFileType PerforceFileType
		{
			get { return _headType; }
		}

		public PerforceAction Action
		{
			get { return _action; }
		}

		public string TypeScm
		{
			get { return _perforceHeadType; }
		}

		/// <summary>
		/// Only keys present in the hash are applied, so fields missing from a later fstat keep
		/// their earlier values. Unparseable numbers reset to -1 and are traced, and interning
		/// makes equal type names share one string instance.
		/// </summary>
		internal void SetInfoFstat(StringHash fstatInfo)
		{
			String temp;
			if ((temp = fstatInfo["headtype"]) != null)
			{
				_perforceHeadType = string.Intern(temp.ToLower());
				_headType = GetPerforceFileType(_perforceHeadType);
			}
			if ((temp = fstatInfo["clientfile"]) != null)
			{
				_localPath = Provider.MapServerLocalToMountedLocal(temp);
			}
			if ((temp = fstatInfo["haverev"]) != null)
			{
				try { _haveRev = int.Parse(temp); }
				catch { _haveRev = -1; Log.Trace("Unknown haveRev value {0}", temp); }
			}
			if ((temp = fstatInfo["headrev"]) != null)
			{
				try { _headRev = int.Parse(temp); }
				catch { _headRev = -1; Log.Trace("Unknown headRev value {0}", temp); }
			}
			if ((temp = fstatInfo["headchange"]) != null)
			{
				try { _headChange = int.Parse(temp); }
				catch { _headChange = -1; Log.Trace("Unknown headChange value {0}", temp); }
			}
			if ((temp = fstatInfo["headaction"]) != null)
			{
				_headAction = GetPerforceAction(temp.ToLower());
			}
			if ((temp = fstatInfo["action"]) != null)
			{
				_action = GetPerforceAction(temp.ToLower());
			}
		}

		/// <summary>
		/// Sets only the parsed type; TypeScm keeps whatever raw string fstat gave earlier.
		/// </summary>
		internal void SetInfoOpened(string perforceType)
		{
			Log.Write(LogLevel.Tracing, "Setting head type from `p4 opened`: {0}", perforceType);
			_headType = PerforceFile.GetPerforceFileType(perforceType);
		}

		#endregion

		#region IProviderFile members

		/// <summary>
		/// Throws on the first error chunk, then waits for the client process to exit before
		/// checking the file.
		/// </summary>
		public void LoadVersion(string path, IProviderFileVersionNumber version)
		{
			using (PerforceClientStream stream = new PerforceClientStream(_conn, "print", "-o", path, version.FullName))
			{
				foreach (PerforceChunk chunk in stream)
				{
					if (chunk.Type == PerforceChunkType.Error)
						throw new Exception("Perforce client error: " + chunk.Data);
				}
				stream.DrainAndWaitForExit();
			}

			// make empty files to ensure they exist
			FileInfo fileInfo = new FileInfo(path);
			// Create returns an open stream, which is closed at once so the empty file is not left
			// locked.
			if (! fileInfo.Exists)
				fileInfo.Create().Close();
		}

		/// <summary>
		/// Symlink and unicode types are reported as text, apple and resource types as binary.
		/// </summary>
		public ProviderFileType Type
		{
			get 
			{
				switch (_headType)
				{
					case PerforceFileType.Text:
					case PerforceFileType.Symlink:
					case PerforceFileType.Unicode: 
						return ProviderFileType.Text;
					case PerforceFileType.Binary:
					case PerforceFileType.Apple:
					case PerforceFileType.Resource: 
						return ProviderFileType.Binary;
					default:
						return ProviderFileType.Unknown;
				}
			}
		}
		
		#endregion

		#region Perforce filestat decoders
		
		/// <summary>
		/// Substring tests run in this order and the first hit wins, so `ktext` gives Text, and a
		/// keyword containing both text and binary also gives Text.
		/// </summary>
		internal static PerforceFileType GetPerforceFileType(string keyword)
		{
			if (keyword == null)
				return PerforceFileType.Unknown;
			if (keyword.IndexOf("text") >= 0)
				return PerforceFileType.Text;
			if (keyword.IndexOf("binary") >= 0)
				return PerforceFileType.Binary;
			if (keyword.IndexOf("symlink") >= 0)
				return PerforceFileType.Symlink;
			if (keyword.IndexOf("apple") >= 0)
				return PerforceFileType.Apple;
			if (keyword.IndexOf("resource") >= 0)
				return PerforceFileType.Resource;
			if (keyword.IndexOf("unicode") >= 0)
				return PerforceFileType.Unicode;
			return PerforceFileType.Unknown;
		}

		/// <summary>
		/// Only exact lowercase words match, so callers lowercase the input first; any other word
		/// maps to None.
		/// </summary>
		internal static PerforceAction GetPerforceAction(string keyword)
		{
			if (keyword == null)
				return PerforceAction.None;
			if (keyword == "add")
				return PerforceAction.Add;
			if (keyword == "edit")
				return PerforceAction.Edit;
			if (keyword == "delete")
				return PerforceAction.Delete;
			if (keyword == "branch")
				return PerforceAction.Branch;
			if (keyword == "integrate")
				return PerforceAction.Integrate;
			return PerforceAction.None;
		}

		internal static ProviderFileVersionType ConvertPerforceActionToVersionType(PerforceAction action)
		{
			switch (action)
			{
				case PerforceAction.Add: return ProviderFileVersionType.Add;
				case PerforceAction.Branch: return ProviderFileVersionType.Branch;
				case PerforceAction.Delete: return ProviderFileVersionType.Delete;
				case PerforceAction.Edit: return ProviderFileVersionType.Edit;
				case PerforceAction.Integrate: return ProviderFileVersionType.Integrate;
				case PerforceAction.None: return ProviderFileVersionType.Unknown;
				default: return ProviderFileVersionType.Unknown;
			}
		}
		
		#endregion
		
		#region Version comparison

		/// <summary>
		/// When mounted-path mapping exists and the first of at least two versions is local, the
		/// first two versions load their content and the local one is left out of the server diff.
		/// The rest go into one diffs call, whose chunks are read header by header, each giving one
		/// version's diff.
		/// </summary>
		public void UpdateDifferences(ProviderFile file, ProviderFileVersionCollectionReadOnly versionsOrig, IProgressProvider progress)
		{
			// note which versions we're actually comparing
			// we need to strip it to meet Perforce's limit of only two files at a time
			ProviderFileVersionCollection versionsForDiffing = new ProviderFileVersionCollection(versionsOrig);
			if (Provider.MapServerLocalToMountedLocalExists 
				&& versionsOrig.Count >= 2 
				&& versionsOrig[0].VersionNumber.IsLocal)
			{
				versionsOrig[0].LoadContent();
				versionsOrig[1].LoadContent();

				// remove local version from diffing because we compare the local files already
				versionsForDiffing.RemoveAt(0);
			}

			// can't diff unless we have at least one version
			if (versionsForDiffing.Count < 1)
				return;
			
			// run the diff remotely to get a diff between each version
			PerforceChunkCollection results = GetDiffResults(_depotPath, versionsForDiffing);

			// assign each diff to the appropriate version pair
			for (int i = 0; i < results.Count; )
			{
				//
				// simulate a diff2 processor's internal results
				//
				
				// consume everything up to the next file results?
				PerforceChunk currentChunk = results[i++];
				ProviderFileVersion compareToVersion = null;
				string rcsDiff = null;
				// A header is used only if a next chunk exists and is not another `====`
				// information line; a header at the end or followed by a header is skipped.
				bool haveChunk2 = i < results.Count && (results[i].Type != PerforceChunkType.Information || results[i].FirstLine.IndexOf("====") < 0);

				//
				// interpret results
				//

				// v.2 diff
				if (haveChunk2 && currentChunk.Type == PerforceChunkType.Information && regexDiff2Header.IsMatch(currentChunk.Data))
				{
					// identify this diff with one of our versions...
					compareToVersion = versionsForDiffing.FindByVersionNumber(PerforceVersionNumber.FromOnlyVersionNumber(_conn, Parse.UserString(regexDiff2Header, currentChunk.Data, 0)));
						
					// these files' contents differ...
					string type = Parse.UserString(regexDiff2Header, currentChunk.Data, 2).ToLower();
					// CollectDataByType joins the following text chunks into one RCS diff string
					// and moves i past them.
					if (type == "content")
					{
						// ... so let's see how they differ
						results.CollectDataByType(out rcsDiff, ref i, PerforceChunkType.Text);
					}
					else if (type == "identical")
					{
						// nothing more to see here
						compareToVersion.Diffs = new LineDiffCollectionReadOnly();
					}
				}
					// v.1 diff
				else if (haveChunk2 && currentChunk.Type == PerforceChunkType.Information && regexDiff1Header.IsMatch(currentChunk.Data) && i < results.Count)
				{
					// v.1 spits out results carefree of which versions it's comparing
					// so we have to assume the arguments were ordered correctly
					compareToVersion = versionsForDiffing.GetLocal();
					// The single chunk after the header is taken as the local version's diff.
					rcsDiff = results[i++].Data;
				}

				// apply diffs
				if (compareToVersion != null && rcsDiff != null)
				{
					// A diff that fails to parse is logged with its text and leaves that version's
					// diffs null, so the loop below gives it an empty collection.
					try
					{
						compareToVersion.Diffs = LineDiffCollectionReadOnly.FromRcsDiff(rcsDiff);
					}
					catch(Exception e)
					{
						Log.Write(LogLevel.Caught, "Error setting diffs from RCS: " + e.ToString() + "\n\n" + rcsDiff);
					}
				}
			}

			// apply "blank" diffs to versions we failed to compare
			for (int i = versionsForDiffing.Count - 2; i >= 0; i--)
			{
				// Starts at Count-2, so the last version never gets a blank diff; with three
				// versions, only indexes 1 and 0 are checked.
				if (versionsForDiffing[i].Diffs == null)
					versionsForDiffing[i].Diffs = new LineDiffCollectionReadOnly();
			}
		}

		/// <summary>
		/// Builds `diffs depotPath` followed by one argument per version, `.` for a local version
		/// and the full version name otherwise. All chunks are read into the collection before the
		/// stream is disposed.
		/// </summary>
		private PerforceChunkCollection GetDiffResults(string depotPath, ProviderFileVersionCollectionReadOnly versions)
		{
			// build args
			StringCollection args = new StringCollection();
			args.Add("diffs");
				args.Add(depotPath);
			foreach (ProviderFileVersion version in versions)
			{
				if (version.VersionNumber.IsLocal)
					args.Add(".");
				else
					args.Add(version.VersionNumber.FullName);
			}

			// run command
			using (PerforceClientStream stream = new PerforceClientStream(_conn, args))
			{
				// wrap results
				return new PerforceChunkCollection(stream);
			}
		}

		/// <summary>
		/// Orders by revision time; both arguments must be PerforceVersionNumberOrderable, or the
		/// cast throws InvalidCastException.
		/// </summary>
		public int CompareVersions(IProviderFileVersionNumberOrderable r1, IProviderFileVersionNumberOrderable r2)
		{
			return ((PerforceVersionNumberOrderable)r1).RevisionTime.CompareTo(((PerforceVersionNumberOrderable)r2).RevisionTime);
		}

		public bool InSameBranch(IProviderFileVersionNumber ver, IProviderFileVersionNumber branch)
		{
			// we only compare versions within a file so this has no meaning
			return true;
		}
		#endregion
	}

}
