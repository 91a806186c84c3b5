/*
 * Connects the provider interfaces to the Perforce command-line client. Each operation builds a p4
 * argument list, runs it through a PerforceClientStream on the shared connection, and reads back
 * the chunks. Information chunks are matched against the static regexes, and the results are
 * pushed into ProviderFile and PerforceFile objects. Connection must be assigned before any other
 * member is used, because _connection is the only instance state and nearly every member
 * dereferences it. Metadata loading runs fstat and then, only when needed, opened. Version loading
 * walks changelog output as a small state machine that joins branch histories onto the file they
 * were branched into.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Text.RegularExpressions;

using DalteNex.Util;
using DalteNex.VersionControl;

namespace DalteNex.VersionControl.Perforce
{
	/// <summary>
	/// One instance serves one connection, and its methods keep no state between calls apart from
	/// that connection.
	/// </summary>
	public class PerforceProvider : IProviderCanBeLocal, IProviderInteractive, IProviderChangeLists, IProviderSupportsLabels, IProviderChangeJobs
	{
		#region cruft

		// server version from which the file log can include times
		static PerforceServerVersion		serverVersionTimeInFileLog = new PerforceServerVersion (2002, 2);

		// "^#(\d+) change (\d+)(.*?) on (\d+)/(\d+)/(\d+) (\d+):(\d+):(\d+) by ([^@]+)@([^\s]+)\s+\(([^\)]+)\)"
		static Regex	regexChange1 = new Regex(@"^#(\d+) change (\d+)(.*?) on (\d+)/(\d+)/(\d+) (\d+):(\d+):(\d+) by ([^@]+)@([^\s]+)\s+\(([^\)]+)\)", RegexOptions.Compiled);
		// "^#(\d+) change (\d+)(.*?) on (\d+)/(\d+)/(\d+) by ([^@]+)@([^\s]+)\s+\(([^\)]+)\)"
		static Regex	regexChange2 = new Regex(@"^#(\d+) change (\d+)(.*?) on (\d+)/(\d+)/(\d+) by ([^@]+)@([^\s]+)\s+\(([^\)]+)\)", RegexOptions.Compiled);

		/// <summary>
		/// Matches a chunk that begins with "//" and a first path segment; the capture is the whole
		/// rest of the line, which is taken as the depot path of the file whose history follows.
		/// </summary>
		static Regex	regexDepotID = new Regex(@"^(//[^/]+/.*)", RegexOptions.Compiled);

		/// <summary>
		/// The lazy capture stops at the first "#" followed by a revision number, so "... branch
		/// from //depot/main/a.c#3" yields "//depot/main/a.c".
		/// </summary>
		static Regex	branchFrom = new Regex (@".*branch from (.*?)#\d+.*", RegexOptions.Compiled);

		/// <summary>
		/// The greedy name capture runs up to the last date-like token that is followed by a quoted
		/// description, so a label name containing spaces is kept whole.
		/// </summary>
		static Regex	labelsResult = new Regex (@"^Label\s(.*)\s\d+/\d+/\d+\s'.*'$", RegexOptions.Compiled);
		/// <summary>
		/// Captures the depot path and the revision number from a "//path#rev - ..." line of
		/// "files" output.
		/// </summary>
		static Regex	labelResult = new Regex (@"^(//.*)#(\d+)\s-\s.*", RegexOptions.Compiled);

		/// <summary>
		/// The greedy ".*" before the parentheses makes the last capture take the text inside the
		/// last parenthesized group on the line. The captures are, in order, the depot path, the
		/// revision, the action word and that parenthesized text.
		/// </summary>
		static Regex	regexOpened = new Regex (@"^(//[^#]+)#(\d+)\s-\s(\w+)\s+.*\(([^\)]+)\).*$", RegexOptions.Compiled);

		#endregion

		#region IProvider Members

		/// <summary>
		/// Stays null until Connection is set; path mapping, enumeration and every command would
		/// fail with a null reference before then.
		/// </summary>
		PerforceConnection _connection = null;
		
		public PerforceProvider ()
		{
		}
		
		public string Name 
		{
			get 
			{
				return "Perforce"; 
			}
		}

		public string NameToken 
		{
			get 
			{
				return "perforce"; 
			}
		}
		
		public int NumWorkerThreads 
		{
			get 
			{
				return 2;
			}
		}
		
		public bool HasCompleteHistory
		{
			get 
			{
				return true;
			}
		}

		public bool changeIDsAreMeaningful 
		{
			get 
			{
				return true;
			}
		}
				
		/// <summary>
		/// The setter casts, so assigning parameters of any other provider type throws
		/// InvalidCastException.
		/// </summary>
		public IProviderConnectionParameters Connection
		{
			get
			{
				return _connection;
			}
			
			set
			{
				_connection = (PerforceConnection) value;
			}
		}
		
		public IConnectionEditor ConnectionEditor 
		{
			get 
			{
				return new PerforceConnectionUI();
			}
		}
		
		public IProviderFile CreateIProviderFile (string serverPath)
		{
			return new PerforceFile (_connection, serverPath);
		}
		
		public string MapServerPathToLocalPath (string serverPath)
		{
			return _connection.View.GetLocalPathFromDepotPath (serverPath);
		}

		/// <summary>
		/// Wraps the single mapped depot path in a collection; an unmapped local path, for which
		/// the view returns null, gives an empty collection rather than null.
		/// </summary>
		public StringCollection MapLocalPathToServerPath (string localPath)
		{
			StringCollection collection = new StringCollection();

			string path = _connection.View.GetDepotPathFromLocalPath (localPath);

			if (path != null)
			{
				collection.Add (path);
			}

			return collection;
		}
		
		public StringCollection ControlledLocalPaths
		{
			get
			{
				return _connection.View.ControlledLocalPaths;
			}
		}
		
		public string ServerRootPath 
		{ 
			get 
			{
				return _connection.ServerRootPath;
			}
		}

		/// <summary>
		/// Existence is decided by the generic helper, which works through this provider's
		/// EnumerateServerPaths.
		/// </summary>
		public bool PathExists (string serverPath) 
		{ 
			return Provider.PathExistsImplementationByEnumerateServerPaths (this, serverPath);
		}
		
		/// <summary>
		/// Results are collected fully into a DirectoryTree before this returns, so the returned
		/// enumerator never touches the server again.
		/// </summary>
		public IEnumerator EnumerateServerPaths (string serverRootPath, 
			bool recursive, bool includeDirectories, bool includeFiles, 
			DateTime earliestTime, DateTime latestTime)
		{
			// Any root shorter than three characters, such as "" or "/", is widened to "//", the
			// whole depot.
			if (serverRootPath.Length < 3)
			{
				serverRootPath = "//";
			}
			
			if (includeDirectories)
			{
				// Only non-recursive directory listing is supported; asking for directories
				// recursively throws before any command runs.
				if (recursive)
				{
					throw new Exception ("EnumerateServerPaths: recursive directory scan not currently supported");
				}
			}

			PerforceServerPathSetEnumerator enumerator = new PerforceServerPathSetEnumerator();

			// Files and directories are requested as two separate enumerations. The earliest and
			// latest times are passed through unchanged.
			if (includeFiles)
				enumerator.AddEnumeration (_connection, serverRootPath, false, true, recursive, earliestTime, latestTime);

			if (includeDirectories)
				enumerator.AddEnumeration (_connection, serverRootPath, true, false, recursive, earliestTime, latestTime);

			DirectoryTree tree = new DirectoryTree();
			while (enumerator.MoveNext()) 
			{
				tree.AddFile ((string) enumerator.Current);
			}

			return tree.GetEnumerator();
		}
		
		public StringCollection GetCheckedOutServerPaths(StringCollection serverDirsRecursive, StringCollection serverDirsNonRecursive, IProgressProvider progress)
		{
			// The directory lists and the progress argument are ignored; every locally changed
			// depot path on the connection is returned.
			return _connection.GetLocallyChangedDepotPaths (null);
		}

		public void LoadProviderFileMetaDataInDirectory(ProviderFileCollectionReadOnly files, string serverDirectory, IProgressProvider progress)
		{
			bool hasFile = false;

			//determine if we're updating a selected file or a directory
			bool doUpdateFile = ( (files.Count == 1) && (files[0].IProviderFile != null) );
			
			string p4FileSpec = doUpdateFile ? files[0].FullName :
				FileSystem.Combine(serverDirectory,"*").Replace('\\',serverDirectory[0]);
			
			using (PerforceClientStream enumerator = new PerforceClientStream(_connection, new string[2] {"fstat", p4FileSpec}))
			{
				// Holds the key/value pairs of the fstat record currently being read. Keys are
				// lowercased, and the hash is cleared after each record is handed off.
				StringHash metaData = new StringHash();
				
				foreach (PerforceChunk chunk in enumerator)
				{
					if (chunk.Type == PerforceChunkType.Information)
					{
						// older perforce output spec used a blank line between status sections, but
						// p4 -s has made this a bit less line-dependent
						int equals = chunk.Data.IndexOf(' ');

						// Lines with no space, or with a space in the first position, carry no key
						// and are skipped.
						if (equals > 0)
						{
							string infoKey = chunk.Data.Substring(0,equals).Trim().ToLower();
							string infoValue = chunk.Data.Substring(equals+1).Trim();
							
							// A new "depotfile" key marks the start of the next record, so the
							// pending record is handed to its file first. This runs before the new
							// key is stored, so the new path lands in the freshly cleared hash.
							if (infoKey == "depotfile" && metaData["depotfile"] != null)
							{
								ProviderFile file = files.FindByServerPath(metaData["depotfile"]);

								if (file != null)
								{
									PerforceFile perforceFile = (PerforceFile) file.IProviderFile;
									perforceFile.SetInfoFstat(metaData);

									if (perforceFile.PerforceFileType == PerforceFileType.Text)
										hasFile = true;
								}
								metaData.Clear();
							}
							
							// Repeated keys within one record get numeric suffixes starting at 2.
							// For example, three "otheropen" lines are stored as "otheropen",
							// "otheropen2" and "otheropen3": suffix starts at 1, and ++suffix
							// tries 2 first.
							if (!metaData.ContainsKey (infoKey))
							{
								metaData[infoKey] = infoValue;
							}
							else
							{
								int suffix = 1;

								while (metaData.ContainsKey (infoKey + (++suffix).ToString())) {}
								
								metaData[infoKey + suffix.ToString()] = infoValue;
							}
						}
					}
				}
				
				// The last record has no following "depotfile" line to trigger its hand-off, so it
				// is flushed here once the stream ends.
				if (metaData["depotfile"] != null)
				{
					ProviderFile file = files.FindByServerPath(metaData["depotfile"]);

					if (file != null)
					{
						PerforceFile perforceFile = (PerforceFile) file.IProviderFile;
						perforceFile.SetInfoFstat(metaData);

						if (perforceFile.PerforceFileType == PerforceFileType.Text)
							hasFile = true;
					}
				}
			}
				
			// The second query runs only when at least one matched file has the Text type.
			// Otherwise no opened information is loaded.
			if (hasFile)
			{
				// NOTE: p4 fstat ... does not have an OtherOpen field like the old client had!
				using (PerforceClientStream enumerator = new PerforceClientStream(_connection, new string[2] {"opened", p4FileSpec}))
				{
					foreach (PerforceChunk chunk in enumerator)
					{
						if (chunk.Type == PerforceChunkType.Information)
						{
							if (regexOpened.IsMatch (chunk.Data))
							{
								// The depot path capture finds the file, and the parenthesized
								// capture is what SetInfoOpened receives.
								ProviderFile file = files.FindByServerPath (Parse.UserString (regexOpened, chunk.Data, 0));
								
								if (file != null)
								{
									PerforceFile perforceFile = (PerforceFile) file.IProviderFile;
									perforceFile.SetInfoOpened (Parse.UserString (regexOpened, chunk.Data, 3));
								}
							}
						}
					}
				}
			}
		}

		public void LoadProviderFileVersionsInDirectory (ProviderFileCollectionReadOnly files, string serverDirectory, IProgressProvider progress)
		{
			StringCollection args = new StringCollection();
			args.Add ("changelist");
			
			// "-C" is added only when a message length limit is set, and "-m" only when a version
			// count limit is set.
			if (Change.MaxMessageLength != int.MaxValue)
			{
				args.Add ("-C");
				args.Add (Change.MaxMessageLength.ToString());
			}

			// "-t" is requested only from servers at or above the version in
			// serverVersionTimeInFileLog. Output with times matches regexChange1; older output
			// falls through to the date-only regexChange2.
			if (_connection.ServerVersion.CompareTo (PerforceProvider.serverVersionTimeInFileLog) >= 0)
			{
				args.Add ("-t");
			}
			
			if (ProviderFile.VersionCountLimiter != int.MaxValue)
			{
				args.Add ("-m");
				args.Add (ProviderFile.VersionCountLimiter.ToString());
			}

			int filesWithFileLog = 0;

			foreach (ProviderFile f in files)
			{
				if (f.IProviderFile != null)
				{
					// Files without a file log get a null version collection and the Local version
					// straight away, and they are never sent to the server.
					if (!((PerforceFile) f.IProviderFile).SupportsFileLog)
					{
						Log.Write (LogLevel.Debug, "Perforce.UpdateFileChanges: no file log; skipping update: {0}", f.IProviderFile.FullName);
						f.ProviderUpdateVersions (null, PerforceVersionNumber.Local);
					}
					else
					{
						++ filesWithFileLog;
						args.Add (f.IProviderFile.FullName);
					}
				}
			}

			// When no file qualifies, the command is not run at all.
			if (filesWithFileLog > 0)
			{
				using (PerforceClientStream enumerator = new PerforceClientStream (_connection, args))
				{
					LoadVersionsFromChangelogChunks (files, enumerator, _connection);
				}
			}
		}

		/// <summary>
		/// The state is the current target file, its growing version collection, the current depot
		/// path id, and chainStart, the branch sources waiting to be joined. Version lines are kept
		/// only while versions is non-null.
		/// </summary>
		internal static void LoadVersionsFromChangelogChunks (ProviderFileCollectionReadOnly files,
			IEnumerable chunks, PerforceConnection conn)
		{
			ProviderFileVersionCollection versions = null;
			ProviderFile file = null;
			StringCollection chainStart = new StringCollection();
			string id = "";
			
			foreach (PerforceChunk chunk in chunks)
			{
				// An error chunk flushes the current file and stops reading. Later chunks are
				// ignored, and the final flush finds nothing left to do.
				if (chunk.Type == PerforceChunkType.Error)
				{
					if (file != null && versions != null)
					{
						file.ProviderUpdateVersions (versions, PerforceVersionNumber.Local);
					}

					versions = null;
					file = null;
					break;
				}

				if (branchFrom.IsMatch (chunk.Data))
				{
					string branchStart = Parse.UserString (branchFrom, chunk.Data, 0);
					if (!chainStart.Contains (branchStart))
						chainStart.Add (branchStart);

					Log.Write (LogLevel.Debug, "Found branch indicator: {0}", branchStart);
				}
				else
				{
					// id is updated even when the path is a branch source, so the revisions that
					// follow carry the source path in their version numbers.
					if (regexDepotID.IsMatch (chunk.Data))
					{
						id = Parse.UserString (regexDepotID, chunk.Data, 0);

						Log.Write (LogLevel.Debug, "Found new file specification: {0} (skip={1}) -- process current file before going on", id, Parse.Join (chainStart, ";"));

						// A header naming a recorded branch source continues the current file's
						// history: the path is removed from chainStart, and file and versions are
						// kept. Any other header flushes the previous file and starts a new one.
						if (!chainStart.Contains (id))
						{
							if (file != null && versions != null)
							{
								file.ProviderUpdateVersions (versions, PerforceVersionNumber.Local);
							}

							file = files.FindByServerPath (id);

							if (file != null)
							{
								versions = new ProviderFileVersionCollection();
							}
							else
							{
								// Paths not found in the collection leave versions null, so their
								// revision lines are skipped until the next header.
								versions = null;
							}

							chainStart.Clear();
						}
						else
						{
							chainStart.Remove (id);
						}
					}
					else if (versions != null)
					{
						try
						{
							// The pattern with a time is tried first, because a line with a time
							// would not match the date-only pattern at all. For "#3 change 1234
							// edit on ..." the version is 3, changeId is 1234 and the action is
							// "edit".
							if (regexChange1.IsMatch (chunk.Data))
							{
								// Fields are parsed from the first line only; everything after it,
								// trimmed, becomes the change message.
								string header = chunk.FirstLine;
								int version = Parse.UserInteger (regexChange1, header, 0);
								int changeId = Parse.UserInteger (regexChange1, header, 1);
								string action = Parse.UserString (regexChange1, header, 2).Trim().ToLower();
								int year = Parse.UserInteger (regexChange1, header, 3);
								int month = Parse.UserInteger (regexChange1, header, 4);
								int day = Parse.UserInteger (regexChange1, header, 5);
								int hour = Parse.UserInteger (regexChange1, header, 6);
								int minute = Parse.UserInteger (regexChange1, header, 7);
								int second = Parse.UserInteger (regexChange1, header, 8);
								// DateTime throws on out-of-range fields; the catch below logs the
								// chunk and rethrows, which abandons the rest of the load.
								DateTime dateTime = new DateTime (year, month, day, hour, minute, second);
								string user = Parse.UserString (regexChange1, header, 9);
								string workspaceLocationAsFound = Parse.UserString (regexChange1, header, 10);
								string fileType = Parse.UserString (regexChange1, header, 11);
								Change cl = new Change (user, dateTime, true, chunk.Data.Substring(header.Length).Trim(), changeId);

								Log.Write (LogLevel.Debug, "Found file version: change={0}, version={1}#{2}, action={3}", changeId, id, version, action);

								// Versions with a time use the orderable number, which also
								// carries dateTime; the date-only branch below uses a plain
								// PerforceVersionNumber.
								versions.Add (new ProviderFileVersion (file,
									new PerforceVersionNumberOrderable(
										conn,
										changeId,
										version,
										dateTime,
										PerforceFile.GetPerforceAction (action),
										id),
									cl));
							}
							else if (regexChange2.IsMatch (chunk.Data))
							{
								string header = chunk.FirstLine;
								int version = Parse.UserInteger (regexChange2, header, 0);
								int changeId = Parse.UserInteger (regexChange2, header, 1);
								string action = Parse.UserString (regexChange2, header, 2).Trim().ToLower();
								int year = Parse.UserInteger (regexChange2, header, 3);
								int month = Parse.UserInteger (regexChange2, header, 4);
								int day = Parse.UserInteger (regexChange2, header, 5);
								string user = Parse.UserString (regexChange2, header, 6);
								string workspaceLocationAsFound = Parse.UserString (regexChange2, header, 7);
								string fileType = Parse.UserString (regexChange2, header, 8);

								Change cl = new Change();
								
								cl.Author = user;
								// With only a date available, the timestamp falls at midnight
								// local time.
								cl.TimeStampLocal = new DateTime (year, month, day);
								cl.Message = chunk.Data.Substring(header.Length).Trim();
								cl.Id = changeId;

								Log.Write (LogLevel.Debug, "Found file version: change={0}, version={1}#{2}, action={3}", changeId, id, version, action);
									
								versions.Add (new ProviderFileVersion (file,
									new PerforceVersionNumber (
										conn,
										changeId,
										version,
										PerforceFile.GetPerforceAction (action),
										id),
									cl));
							}
						}
						catch (Exception e)
						{
							// The file being built is not flushed before the exception leaves this
							// method.
							Log.Write (LogLevel.FatalError, "Error {0} parsing chunk: {1}", e.ToString(), chunk.Data);
							throw;
						}
					}
				}
			}

			// Flushes the last file, which no later header line arrived to close.
			if (file != null && versions != null)
			{
				file.ProviderUpdateVersions (versions, PerforceVersionNumber.Local);
			}
		}

		public void LoadLabels (ProviderFileCollectionReadOnly files, IProgressProvider progress)
		{
			// Files are grouped by parent directory. One "labels" command covers every directory,
			// and the Set removes duplicate label names.
			IDictionary filesByParent = files.BreakIntoFullNameParentDirectories();
			
			if (progress != null) progress.Activity = "Loading list of labels...";
			
			StringCollection args = new StringCollection();
			args.Add ("labels");
			
			foreach (string dir in filesByParent.Keys)
				args.Add (dir + "/...");

			Set labelNames = new Set();
			
			using (PerforceClientStream enumerator = new PerforceClientStream (_connection, args))
			{
				foreach (PerforceChunk chunk in enumerator)
				{
					if (chunk.Type == PerforceChunkType.Information)
					{
						if (labelsResult.IsMatch(chunk.Data))
						{
							labelNames.Add (Parse.UserString (labelsResult, chunk.Data, 0));
						}
					}
				}
			}

			// One step is added for each (directory, label) pair, which matches the number of
			// "files" commands run in the nested loops below.
			if (progress != null)
				progress.IncreaseNumberOfSteps (labelNames.Count * filesByParent.Count);

			foreach (string parent in filesByParent.Keys)
			{
				ProviderFileCollectionReadOnly filesInParent = (ProviderFileCollectionReadOnly) filesByParent[parent];
			
				foreach (string labelName in labelNames)
				{
					if (progress != null) 
						progress.Activity = "Loading version data for label " + labelName + " in:\n" + parent + "/...";
			
					using (PerforceClientStream enumerator = new PerforceClientStream (_connection, new string[2] {"files", parent + "/...@" + labelName}))
					{
						foreach (PerforceChunk chunk in enumerator)
						{
							if (chunk.Type == PerforceChunkType.Information)
							{
								if (labelResult.IsMatch(chunk.Data))
								{
									string depotPath = Parse.UserString (labelResult, chunk.Data, 0);
									ProviderFile file = filesInParent.FindByServerPath (depotPath);
							
									if (file != null)
									{
										// A label is attached only when that exact revision is
										// already in file.Versions, so versions must be loaded
										// before labels for this to have any effect.
										ProviderFileVersion version = file.Versions.FindByVersionNumber (
											PerforceVersionNumber.FromOnlyVersionNumber (_connection,
											depotPath,
											Parse.UserInteger (labelResult, chunk.Data, 1)));
								
										if (version != null)
											version.AddLabel (labelName);
									}
								}
							}
						}
					}
				
					if (progress != null) 
						progress.CompleteSteps (1);
				}
			}
		}

		public StringCollection GetUserList (bool force, IProgressProvider progress)
		{
			return _connection.GetUsers();
		}

		#endregion

		#region IProviderChangeLists

		public ChangeListCollection GetChangeLists()
		{
			return PerforceChangeList.GetChangeLists(_connection);
		}
		
		public bool SupportsGetOldChangeList
		{
			get 
			{
				return true;
			}
		}

		public IChangeList GetOldChangeList(string id)
		{
			// ParseChangeList returns -1 for unparsable input and passes negative numbers through,
			// so both are rejected here; zero is accepted.
			int pid = ParseChangeList (id);

			if (pid < 0)
			{
				throw new ApplicationException ("Incorrect format: A Perforce changelist is a positive integer.");
			}
				
			return new PerforceChangeList (_connection, pid);
		}
		
		public static int ParseChangeList (string id)
		{
			// Surrounding spaces and one leading "@" are removed, so " @1234 " parses to 1234. An
			// empty result, as from "@", gives -1, and any parse failure such as overflow or
			// letters also gives -1.
			id = id.Trim();
			if (id.Length > 0 && id[0] == '@')
				id = id.Substring(1);

			if (id.Length == 0)
				return -1;

			try
			{
				return Int32.Parse(id);
			}
			catch 
			{
				return -1;
			}
		}

		public ChangeJobCollection GetChangeJobs()
		{
			return PerforceJob.GetJobs (_connection, _connection.DefaultJobview);
		}
		
		#endregion

		public string[] GetJobStatuses()
		{
			return PerforceJobSpec.LoadCurrent (_connection).StatusValues;
		}

		public void Commit (ProviderFileCollectionReadOnly files, CommitParameters commitParms, IProgressProvider progress)
		{
			// Each pending changelist on the client is checked against the given files. A match by
			// depot path, or by the local path mapped from it, submits the whole changelist,
			// including files not in the collection.
			IDictionary changed = _connection.GetLocalChangeListsWithFiles (null);

			bool anySubmitted = false;

			foreach (int id in changed.Keys)
			{
				bool somethingToSubmit = false;
				
				foreach (PerforceVersionNumber vn in (ICollection) changed[id])
				{
					string conflictServerPath = vn.DepotFilePath;

					if (files.FindByServerPath (conflictServerPath) != null)
					{
						somethingToSubmit = true;
					}
					else
					{
						string conflictTransLoc = _connection.View.GetLocalPathFromDepotPath (conflictServerPath);

						if (files.FindByLocalPath (conflictTransLoc) != null)
						{
							somethingToSubmit = true;
							break;
						}
					}
				
					// Stops scanning a changelist at its first matching file, whichever of the two
					// checks found it.
					if (somethingToSubmit)
						break;
				}
				
				if (somethingToSubmit)
				{
					// Every submitted changelist gets the same comment.
					Commit (id, commitParms.Comment, commitParms.LeaveCheckedOut);
					anySubmitted = true;
				}
			}

			// Throws when no pending changelist contained any of the files.
			if (!anySubmitted)
				throw new ApplicationException (
					"Perforce: Nothing to commit on clientspec " + _connection.View.ClientName);
		}
		
		/// <summary>
		/// The spec is fetched with "change -o". A negative id leaves out the number, so the
		/// default changelist's spec is used. Its Description is replaced with the comment and the
		/// spec is fed to "submit -i"; "-r" is added when files should stay checked out.
		/// </summary>
		public void Commit (int changeId, string comment, bool leaveCheckedOut)
		{
			StringCollection args = new StringCollection();
			args.Add ("change");
			args.Add ("-o");

			if (changeId >= 0)
			{
				args.Add (changeId.ToString());
			}
			
			PerforceSpec spec = PerforceSpec.FromCommandOutput (_connection, args);
			spec.Data["Description"] = comment;
			
			Log.Write (LogLevel.Debug, "Committing change:\n{0}", spec.ToString());

			args.Clear();
			args.Add ("submit");
			args.Add ("-i");
			
			if (leaveCheckedOut)
			{
				args.Add ("-r");
			}
						
			spec.ToCommandStdin (_connection, args);
		}

		public bool IsSpecialChangeList (string changeId)
		{
			return changeId == "default";
		}

		/// <summary>
		/// Files are named by their full server names, and the loop reads every output chunk before
		/// the stream is disposed.
		/// </summary>
		public void Revert (ProviderFileCollectionReadOnly files)
		{
			StringCollection args = new StringCollection();
			args.Add ("revert");
			
			foreach (ProviderFile file in files)
				args.Add (file.FullName);
			
			using (PerforceClientStream enumerator = new PerforceClientStream (_connection, args))
			{
				foreach (PerforceChunk chunk in enumerator) {}
			}
		}
		
		public void MarkForActivity (ProviderFileCollectionReadOnly files, ProviderFileState state,
			IChangeList changeList, IProgressProvider progress)
		{
			StringCollection args = new StringCollection();

			// ProviderFileState values other than Adding, Deleting and Normal add no command word.
			switch (state)
			{
				case ProviderFileState.Adding:
					args.Add ("add");
					break;
				case ProviderFileState.Deleting:
					args.Add ("delete");
					break;
				case ProviderFileState.Normal:
					args.Add ("edit");
					break;
			}
			// "-c" is added only for a non-null, non-default changelist; otherwise the files go to
			// the default changelist.
			if (changeList != null && !changeList.IsDefault)
			{
				args.Add ("-c");
				args.Add (changeList.UniqueID);
			}
			
			// Unlike Revert, files are passed by local path here.
			foreach (ProviderFile file in files)
				args.Add (file.LocalFile.FullName);
			
			using (PerforceClientStream enumerator = new PerforceClientStream(_connection, args))
			{
				foreach (PerforceChunk chunk in enumerator) {}
			}
		}
		
		/// <summary>
		/// Fields are not zero-padded, so a time of 9:05:00 appears as "9:5:0" after the date part.
		/// </summary>
		internal static string GetPerforceDateSpecification(DateTime date)
		{
			return string.Format("{0}/{1}/{2}:{3}:{4}:{5}",
				date.Year, date.Month, date.Day,
				date.Hour, date.Minute, date.Second);
		}
	}
}
