/*
 * Represents one Perforce changelist, built from `p4 change -o` spec output. Instances created
 * from an id also read `p4 describe -s` to get a fixed list of depot file versions. Instances
 * created by GetChangeLists keep that list null, which IsPending treats as pending, and they ask
 * the connection for their opened files on every request. The Comment and Jobs setters fetch a
 * fresh spec, change one field and send it back with `p4 change -i`. Instances can also be
 * serialized or exported as XML with their jobs.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

using DalteNex.Util;

namespace DalteNex.VersionControl.Perforce
{
	[Serializable()]
	public class PerforceChangeList : IChangeList, IXmlExportable, ISerializable
	{
		#region Supporting code

		/// <summary>
		/// Captures a leading depot path and revision up to the last `#digits` that is followed by
		/// whitespace; for example, `//depot/a.c#3 edit` yields `//depot/a.c#3`.
		/// </summary>
		private static Regex regexDescribeFile = new Regex(@"^(//.*#\d+)\s.*", RegexOptions.Compiled);

		#endregion

		#region Instance variables

		/// <summary>
		/// Groups paths by parent directory so GetFiles can decide caching once per directory; each
		/// key holds its paths in input order, duplicates are kept twice, and a null collection
		/// leaves the map empty.
		/// </summary>
		public class DirectoryFileMapping
		{
			private Hashtable map = new Hashtable();
			public DirectoryFileMapping(StringCollection paths)
			{
				if (paths != null)
				{
					foreach (string path in paths)
					{
						string parent = FileSystem.GetParentPath(path);
						
						StringCollection files = (StringCollection)(map[parent]);
						if (files == null)
						{
							files = new StringCollection();
							map.Add(parent, files);
						}
						files.Add(path);
					}
				}
			}

			/// <summary>
			/// Returns the collection stored under exactly this parent key, or null for a null or
			/// unknown directory.
			/// </summary>
			public StringCollection Files(string directory)
			{
				if (directory != null)
					return (StringCollection)(map[directory]);
				return null;
			}

			/// <summary>
			/// Copies the keys into a new collection on every read; the order follows the
			/// Hashtable, not the input.
			/// </summary>
			public StringCollection Directories
			{
				get
				{
					StringCollection directories = new StringCollection();
					foreach (string parent in map.Keys)
						directories.Add(parent);
					return directories;
				}
			}
		}
		
		/// <summary>
		/// GetFiles replaces this when it has to recover a provider, so later calls use the
		/// recovered connection.
		/// </summary>
		public PerforceConnection _conn;

		/// <summary>
		/// Values below 1 stand for the client's default changelist; see IsDefault, UniqueID and
		/// GetChangeSpec.
		/// </summary>
		public int _id;
		public string _name;
		public string _author;
		public string _description;
		public DateTime _date;
		/// <summary>
		/// Null means pending (IsPending); otherwise it holds the versions read from describe, each
		/// built with this changelist id and int.MaxValue in the revision position.
		/// </summary>
		private ArrayList/*<PerforceVersionNumber>*/ _fileVersions;
		/// <summary>
		/// Starts empty and is replaced only when a fetched spec has a Jobs field.
		/// </summary>
		public StringCollection _jobs = new StringCollection();

		#endregion

		#region Construction
	
		/// <summary>
		/// Used by GetChangeLists; it leaves the file list null, so the instance is pending, and
		/// LoadJobList still queries the server for ids of 1 or more.
		/// </summary>
		private PerforceChangeList(PerforceConnection connection, int changeId, DateTime date, string name, string author, string description)
		{
			_conn = connection;
			_id = changeId;
			_name = name;
			_author = author;
			_description = description;
			_date = date;
			LoadJobList(null);
		}
		
		public PerforceChangeList(PerforceConnection connection, int changeId)
		{
			_conn = connection;
			_id = changeId;

			PerforceSpec spec = GetChangeSpec(_conn, _id);
			_author = spec.Data["User"];
			_name = string.Format("@{0} - {1} - {2}", changeId, spec.Data["User"], spec.Data["Date"]);
			_description = spec.Data.ContainsKey("Description") 
				? Parse.TrimLines(spec.Data["Description"], "\r\n") 
				: ""; // no description specified
			// DateTime.Parse throws on Date text it cannot read, which aborts construction.
			_date = DateTime.Parse(spec.Data["Date"]);
			// Passing the spec that was already fetched avoids a second `p4 change -o` call.
			LoadJobList(spec);

			// get files for this changelist
			_fileVersions = new ArrayList();
			
			using (PerforceClientStream stream = new PerforceClientStream(_conn, "describe", "-s", _id.ToString()))
			{
				foreach (PerforceChunk chunk in stream)
				{
					// Only information chunks that begin with a depot path and revision become
					// versions; all other describe lines are skipped.
					if (chunk.Type == PerforceChunkType.Information
						&& regexDescribeFile.IsMatch(chunk.Data))
					{
						_fileVersions.Add(new PerforceVersionNumber(connection, _id, int.MaxValue,
							Parse.UserString(regexDescribeFile, chunk.Data, 0)));
					}
				}
			}
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Only the connection, id and name are required; each later field is read in its own try,
		/// so stored data that lacks one still loads, leaving that field at its default, or
		/// "unknown" for the author.
		/// </summary>
		public PerforceChangeList(SerializationInfo info, StreamingContext context)
		{
			_conn = (PerforceConnection)info.GetValue("_conn", typeof(PerforceConnection));

			_id = info.GetInt32("_id");
			_name = info.GetString("_name");
			try { _date = info.GetDateTime("_date"); }
			catch (Exception) { }
			try { _description = info.GetString("_description"); }
			catch (Exception e) { Log.Trace("PerforceChangeList: from disk: description: {0}: {1}: {2}", _id, _name, e.Message); }
			try { _author = info.GetString("_author"); }
			catch (Exception) { _author = "unknown"; }
			// A missing entry leaves the list null, so the object comes back pending;
			// GetObjectData omits the entry when the list was null, which keeps that round trip
			// consistent.
			try { _fileVersions = (ArrayList)info.GetValue("_fileVersions", typeof(ArrayList)); }
			catch (Exception e) { Log.Trace("PerforceChangeList: from disk: versions {0}: {1}: {2}", _id, _name, e.Message); }
			try { _jobs = (StringCollection)info.GetValue("_jobs", typeof(StringCollection)); }
			catch (Exception e) { Log.Trace("PerforceChangeList: from disk: jobs {0}: {1}: {2}", _id, _name, e, e.Message); }
			// For ids of 1 or more this queries the server again, so a Jobs field on the server
			// overrides the stored job list.
			try { LoadJobList(null); }
			catch (Exception e) { Log.Trace("PerforceChangeList: from disk: LoadJobList {0}: {1}: {2}", _id, _name, e.Message); }

			Log.Trace("PerforceChangeList: loaded: {0}", this.DisplayString);
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_conn", _conn);
			info.AddValue("_id", _id);
			info.AddValue("_date", _date);
			info.AddValue("_name", _name);
			info.AddValue("_author", _author);
			info.AddValue("_description", _description);
			if (_fileVersions != null)
				info.AddValue("_fileVersions", _fileVersions);
			info.AddValue("_jobs", _jobs);
		}
		
		#endregion

		#region XML export

		/// <summary>
		/// Writes the id ("default" below 1), the author, the date via Transform.ConvertToXml, and
		/// one job element per stored name; files are not exported.
		/// </summary>
		public void ExportXml(System.Xml.XmlWriter writer)
		{
			// open changelist tag
			writer.WriteStartElement("perforce-changelist");
				// changelist id
				writer.WriteAttributeString("id", (this.IsDefault ? "default" : _id.ToString()));

				// version attributes
				writer.WriteAttributeString("author", this.Username);
				writer.WriteAttributeString("date", Transform.ConvertToXml(this.Timestamp));

				// collect all jobs for this changelist
				writer.WriteStartElement("jobs");
				foreach (string job in _jobs)
				{
					writer.WriteElementString("job", job);
				}
				writer.WriteEndElement();
			// close changelist tag
			writer.WriteEndElement();
		}
		#endregion

		#region Implementation of IChangeList
		/// <summary>
		/// Uses the same threshold as IsDefault: ids of 1 or more give their number, anything else
		/// gives "default".
		/// </summary>
		public string UniqueID
		{
			get 
			{ 
				if (_id >= 1)
					return _id.ToString();
				return "default";
			}
		}

		public string DisplayString
		{
			get
			{
				return _name;
			}
		}

		public string Username
		{
			get 
			{
				return _author;
			}
		}

		public DateTime Timestamp
		{
			get
			{
				return _date;
			}
		}
	
		public string Comment
		{
			get 
			{
				return _description;
			}
			// The cached description changes only after the command call returns. `-f` is added
			// unless the changelist is pending and its spec user equals the connection user,
			// compared without case.
			set
			{
				// build up change file specification
				PerforceSpec spec = GetChangeSpec(_conn, _id);
				spec.Data["Description"] = value;
				// A value equal to the server placeholder is stored as blank, matching what
				// GetChangeSpec does when reading.
				if (spec.Data["Description"] == "<enter description here>")
					spec.Data["Description"] = "";

				if (IsPending && 0 == String.Compare(spec.Data["User"], _conn.Username, true))
					spec.ToCommandStdin(_conn, "change", "-i");
				else
					spec.ToCommandStdin(_conn, "change", "-i", "-f");

				_description = value;
			}
		}

		public bool IsDefault
		{
			get { return _id < 1; }
		}

		public bool IsPending
		{
			get { return _fileVersions == null; }
		}

		/// <summary>
		/// For a pending list this queries the connection's changelist-to-files map on every call;
		/// an id missing from that map counts as zero files.
		/// </summary>
		public int GetNumFiles(IProgressProvider progress)
		{
			if (_fileVersions != null)
				return _fileVersions.Count;
			else
			{
				IDictionary map = _conn.GetLocalChangeListsWithFiles(null);
				if (!map.Contains(_id))
					return 0;
				ICollection files = (map[_id] as ICollection);
				return files.Count;
			}
		}

		/// <summary>
		/// Returns null when no Perforce provider can be obtained or a pending id is not among the
		/// client's changelists. Described versions come from the server; a pending list's files
		/// fall back to the local copy when the server has none.
		/// </summary>
		public ProviderFileCollectionReadOnly GetFiles(bool loadVersions, bool wereOurFiles, IProgressProvider progress)
		{
			ProviderFileCollection remotes = new ProviderFileCollection();

			// get a provider, and remind the user how to login if needed
			Provider provider = Provider.ProviderFromConnection(typeof(PerforceProvider), _conn, false);
			if (provider == null)
			{
				// If recovery yields a provider of another type, the method returns null;
				// otherwise later calls use the recovered connection.
				provider = Provider.ComplainAndFixProvider(null);
				if (provider == null)
					return null;
				else if (provider.IProvider.GetType().GUID != typeof(PerforceProvider).GUID)
					return null;
				else
					_conn = (PerforceConnection)provider.Connection;
			}

			// if we're making a real set of changes on the local system...
			if (_fileVersions != null)
			{
				// get a list of files with versions that we should look at
				foreach (PerforceVersionNumber ver in _fileVersions)
				{
					// get the file object with the containing version
					ProviderFile file = provider.GetServerFile(ver.DepotFilePath,
						Product.Current.MultiPathCaching, loadVersions, progress);
					if (file == null)
						continue;
					// add it to the results
					file.Versions.RemoveAllButTwo(file.Versions.FindByVersionNumber(ver));
					remotes.Add(file);
				}
				return remotes;
			}
				// we need to go searching for changes on this changelist
			else
			{
				IDictionary changelists = _conn.GetLocalChangeListsWithFiles(null);
				if (!changelists.Contains(_id))
					return null;

				// build a list of files for each version in the change list
				StringCollection depotFiles = new StringCollection();
				foreach (PerforceVersionNumber version in (ICollection)(changelists[_id]))
					depotFiles.Add(version.DepotFilePath);
				changelists = null;

				// optimize network traffic by intelligently determining cache usage
				string progressText = "ChangeList {0}: Loading {1} files";
				Log.Trace(progressText, _id, depotFiles.Count);
				if (progress != null)
					progress.IncreaseNumberOfSteps(depotFiles.Count);

				// Grouping by directory lets the cache decision below be made once per directory
				// instead of once per file.
				DirectoryFileMapping map = new DirectoryFileMapping(depotFiles);
				foreach (string path in map.Directories)
				{
					// get files in this directory
					StringCollection files = map.Files(path);
					
					// does the project we belong to have a cached listing tree for this directory?
					int numFilesControlledInDirectory = provider.NumControlledServerPaths(path);
					/// DO cache tree if:
					///  - we're viewing more than one file in this directory
					///  - there are more than one local controlled files in this directory
					///  - if there are < 10 files in existance in the tree, or
					///     we're viewing more than the other 50%, and
					///  - we're not missing too many (over 50) files
					bool cacheTree = files.Count > 1 && numFilesControlledInDirectory > 1
						&& (numFilesControlledInDirectory <= 10 || files.Count > numFilesControlledInDirectory / 2)
						&& numFilesControlledInDirectory - files.Count < 50;
					
					foreach (string depotFile in files)
					{
						// get the file object with the containing version
						ProviderFile file = provider.GetServerFile(depotFile,
							cacheTree, loadVersions, progress);
						Log.Trace("ChangeList {0}: Loading {1}: {2}", _id, depotFile, (file != null));
						// happens sometimes when a file has been moved - we get it as a "delete" from this
						// changelist
						if (file == null)
						{
							// load the local copy directly if it exists
							string localPath = _conn.View.GetLocalPathFromDepotPath(depotFile);
							// A fallback file is built only when the depot path maps through the
							// client view to a file that exists on disk.
							if (localPath != null)
							{
								FileInfo localPathFileInfo = new FileInfo(localPath);
								Log.Write(LogLevel.Tracing, "ChangeList {0}: Loading {1}: checking local path: {2}: exists: {3}", _id, depotFile, localPath, localPathFileInfo.Exists);
								if (localPathFileInfo.Exists)
								{
									file = new ProviderFile();
									file.SetLocalPath(localPathFileInfo);
									file.SetProviderFile(provider, null);
								}
							}
						}

						// Progress advances once per path even when no file is produced, so it
						// matches the step count added earlier.
						if (file != null)
							remotes.Add(file);

						// next file
						if (progress != null)
							progress.CompleteSteps(1);
					}
				}
				return remotes;
			}
		}

		/// <summary>
		/// Creates a new PerforceJob for each stored name on every read.
		/// </summary>
		public ChangeJobCollection Jobs
		{
			get
			{
				ChangeJobCollection resultJobs = new ChangeJobCollection();
				foreach (string jobName in _jobs)
				{
					resultJobs.Add(new PerforceJob(_conn, jobName));
					Log.Trace("GetChangeJobs({0}) - got: {1}", _id, resultJobs[resultJobs.Count - 1]);
				}
				return resultJobs;
			}
			
			// When old and new are both empty, nothing is sent. Otherwise the names go into Jobs
			// one per line, or the field is removed for an empty list, and the names are cached
			// only after `p4 change -i` returns.
			set
			{
				if (_jobs.Count == 0 && value.Count == 0)
					return;
				PerforceSpec spec = GetChangeSpec(_conn, _id);
				if (value.Count > 0)
					spec.Data["Jobs"] = Parse.Join(value.GetJobNames(), "\r\n");
				else
					spec.Data.Remove("Jobs");
				spec.ToCommandStdin(_conn, "change", "-i");
				_jobs = value.GetJobNames();
			}
		}

		#endregion

		#region Load Changelists

		/// <summary>
		/// Merges ids from the pending descriptions and the local files map into one sorted list
		/// without duplicates. Each id becomes a pending instance stamped with the current UTC time
		/// and the connection user.
		/// </summary>
		internal static ChangeListCollection GetChangeLists(PerforceConnection connection)
		{
			ChangeListCollection changelists = new ChangeListCollection();

			// get a list of known changes on this client
			IDictionary changesPending = connection.GetChangeListDescriptions();
			IDictionary changesLocal = connection.GetLocalChangeListsWithFiles(null);
			IntArray changesAll = new IntArray();
			foreach (int changelist in changesPending.Keys)
			{
				if (!changesAll.ContainsSorted(changelist))
					changesAll.InsertSorted(changelist);
			}
			foreach (int changelist in changesLocal.Keys)
			{
				if (!changesAll.ContainsSorted(changelist))
					changesAll.InsertSorted(changelist);
			}

			// determine if we should label changes with more context info (host instead of client)
			bool p4PortVaries = false, p4ClientVaries = false;
			Provider defaultProvider = null;
			// Each known Perforce provider's P4PORT and P4CLIENT are compared with those of the
			// first one found; the resulting flags pick the label prefix.
			foreach (Provider provider in Provider.KnownProviders)
			{
				if (provider.IProvider.GetType().GUID.Equals(typeof(PerforceProvider).GUID))
				{
					if (defaultProvider == null)
					{
						defaultProvider = provider;
					}
					else
					{
						if (provider.Connection.Parameters["P4PORT"] != defaultProvider.Connection.Parameters["P4PORT"])
						{
							p4PortVaries = true;
						}
						if (provider.Connection.Parameters["P4CLIENT"] != defaultProvider.Connection.Parameters["P4CLIENT"])
						{
							p4ClientVaries = true;
						}
					}
				}
			}

			// output the list of changes
			string prefix = (!p4PortVaries && p4ClientVaries) 
				? connection.Parameters["P4CLIENT"] 
				: connection.Parameters["P4PORT"];
			string name, description = null;
			// The prefix is the client name only when ports all match but clients differ,
			// otherwise the port. Described ids get `@id - text` flattened to one line, and labels
			// over 40 characters are cut to 37 plus "...", so a 55-character label becomes 40.
			foreach (int id in changesAll)
			{
				description = null;
				if (id < 1)
					name = "default changelist on " + prefix;
				else if (changesPending.Contains(id))
				{
					description = string.Format("@{0} - {1}", id, changesPending[id]);
					name = Transform.Replace(description, "\n", " ");
					name = Transform.Replace(name, "\r", " ");
					if (name.Length > 40)
						name = name.Substring(0, 37) + "...";
				}
				else
					name = string.Format("@{0} on {1}", id, prefix);

				changelists.Add(new PerforceChangeList(connection, id, DateTime.UtcNow, name,
					connection.Username, description));
			}
			return changelists;
		}

		#endregion

		#region Change Specifications

		/// <summary>
		/// Without a given spec, one is fetched only for ids of 1 or more, so the default
		/// changelist keeps its current jobs. An absent Jobs field also leaves _jobs unchanged.
		/// </summary>
		private void LoadJobList(PerforceSpec changeSpec)
		{
			if (changeSpec == null && _id > 0)
				changeSpec = GetChangeSpec(_conn, _id);
			if (changeSpec == null)
				return;

			if (changeSpec.Data.ContainsKey("Jobs"))
				_jobs = Parse.BreakIntoLines(changeSpec.Data["Jobs"], true, true);
			
			Log.Trace("LoadJobList({0}) -> {1}", _id, Parse.Join(_jobs, ","));
		}

		/// <summary>
		/// Ids below 1 run `p4 change -o` without an id, which asks for the default changelist's
		/// spec.
		/// </summary>
		private static PerforceSpec GetChangeSpec(PerforceConnection conn, int id)
		{
			PerforceSpec result;
			if (id < 1)
				result = PerforceSpec.FromCommandOutput(conn, "change", "-o");
			else
				result = PerforceSpec.FromCommandOutput(conn, "change", "-o", id.ToString());

			// the server echoes this placeholder back when the description is blank
			if (result.Data["Description"] == "<enter description here>")
				result.Data["Description"] = String.Empty;

			return result;
		}
		
		#endregion
	}
}
