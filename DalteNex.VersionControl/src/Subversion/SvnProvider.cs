using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using DalteNex.Util;
using DalteNex.GuiUtil;
using System.Xml;
using System.Text.RegularExpressions;

namespace DalteNex.VersionControl.Subversion
    {
    /// <summary>
    /// IProvider implementation for Subversion.
    /// </summary>
    public class SvnProvider : IProviderCanBeLocal, IProviderLocalDriven, IProviderInteractive
        {
        /// <summary>
        /// Default constructor: produce a new instance of a Subversion provider with
        /// empty parameters.
        /// </summary>
        public SvnProvider()
            {
            }

        /// <summary>
        /// Name of the provider
        /// </summary>
        public string Name { get { return "Subversion"; } }
        /// <summary>
        /// Token for the provider
        /// </summary>
        public string NameToken { get { return "subversion"; } }
        /// <summary>
        /// Number of worker threads
        /// </summary>
        public int NumWorkerThreads { get { return 3; } }

        /// <summary>
        /// Does the provider has complete history
        /// </summary>
        public bool HasCompleteHistory { get { return true; } }

        /// <summary>
        /// Are ChangeIDs meaningful with respect to Change.
        /// </summary>
        public bool changeIDsAreMeaningful { get { return true; } }


        /// <summary>
        /// Connection member, holds details about connecting to Subversion
        /// </summary>
        private SvnConnection _connection;
        /// <summary>
        /// A tree of server paths
        /// </summary>
        private DirectoryTree _serverPaths;

        #region IProviderInteractive

        /// <summary>
        /// Connection parameters for saving state of the connection
        /// </summary>
        public IProviderConnectionParameters Connection { get { return _connection; } set { _connection = (SvnConnection)value; } }
        /// <summary>
        /// User interfae for changing the connection details
        /// </summary>
        public IConnectionEditor ConnectionEditor { get { return new SvnConnectionUI(); } }

        #endregion

        #region IProviderLocalDriven

        /// <summary>
        /// Determine the server path for the provider
        /// </summary>
        public string ServerRootPath { get { return _connection.ServerUrl; } }
        /// <summary>
        /// Map a path on the serve to a local path on the file system
        /// </summary>
        /// <param name="serverPath">Path on the server associated with the repository</param>
        /// <returns>a string version of the associated path on the file system</returns>
        public string MapServerPathToLocalPath(string serverPath)
            {
            return _connection.ProjectLocalPathMap.MapFrom1(serverPath);
            }
        /// <summary>
        /// Convert a local path in the SVN file system into a path on the controlling server
        /// </summary>
        /// <param name="localPath">file system path to the file we're interested in</param>
        /// <returns>a string version of the equivalent path on the subversion repository</returns>
        public StringCollection MapLocalPathToServerPath(string localPath)
            {
            // Remove any .svn directories that got attached
            StringCollection maps = _connection.ProjectLocalPathMap.MapToExact(localPath);

            // Known mappings can include paths inside .svn control directories; those are dropped,
            // and if none remain the working copy is asked instead.
            if (maps.Count > 0)
                {
                // we've seen this path before -- use the known mappings
                for (int i = maps.Count; i-- != 0; )
                    {
                    // Iterating from the end keeps indexes valid while RemoveAt shifts later items
                    // down.
                    if (SvnDirectoryInfo.containsSvnControlDirectory(maps[i]))
                        maps.RemoveAt(i);
                    }
                if (maps.Count > 0)
                    return maps;
                }
            // otherwise we haven't mapped this path yet, so we must ask the working copy
            bool isDirectory = Directory.Exists(localPath);

            // A directory is looked up through its own control data; a file through its parent
            // directory's entries.
            string localRoot;
            if (isDirectory)
                localRoot = localPath;
            else
                localRoot = FileSystem.GetParentPath(localPath);

            SvnDirectoryInfo svnDirInfo;
            // Try to create an SvnDirectoryInfo object
            try
                {
                svnDirInfo = new SvnDirectoryInfo(localRoot);
                }
            catch (SvnDoesNotControlException e)
                {
                Log.Trace("Subversion->MapLocalPathToServerPath: exception: {0}", e.Message);
                // A path outside any working copy yields the (now empty) mapping list rather than
                // an error.
                return maps;
                }

            // The empty name selects the directory's own entry; a file is looked up by its leaf
            // name.
            SvnEntry entry = svnDirInfo.GetEntryByFileName(isDirectory ? "" : FileSystem.GetLeafName(localPath));
            if (entry == null)
                {
                Log.Trace("Subversion->MapLocalPathToServerPath: no entry for this file: {0}", localPath);
                return maps;
                }

            // Validate that this entry is actually one controlled by this provider instance
            if (!entry.ServerUrl.ToLower().StartsWith(ServerRootPath.ToLower()))
                {
                // The prefix test ignores case, so a URL differing from ServerUrl only in case
                // still counts as belonging to this provider.
                Log.Trace("Subversion->MapLocalPathToServerPath: File {0} doesn't seem to belong to provider {1}", localPath, ToString());
                return maps;
                }

            // For a file the parent URL is mapped to the parent directory, so later files in the
            // same directory resolve from the map without querying the working copy.
            maps.Add(entry.ServerUrl);
            // Remember the mapping even for files that don't exist so we can avoid asking
            //   subversion repeatedly
            if (isDirectory)
                _connection.ProjectLocalPathMap.AddMapping(entry.ServerUrl, localRoot);
            else
                _connection.ProjectLocalPathMap.AddMapping(FileSystem.GetParentPath(entry.ServerUrl), localRoot);

            return maps;
            }
        /// <summary>
        /// Build a collection of all local paths controlled by this (entire) provider
        /// </summary>
        public StringCollection ControlledLocalPaths
            {
            get
                {
                StringCollection c = new StringCollection();
                if (_connection.LocalCheckoutDirectory != null && _connection.LocalCheckoutDirectory.Length > 0)
                    c.Add(_connection.LocalCheckoutDirectory);
                return c;
                }
            }
        /// <summary>
        /// Create a provider file at the specified Subversion path
        /// </summary>
        /// <param name="serverPath">Subversion path</param>
        /// <returns>IProviderFile implementation for the requested path</returns>
        public IProviderFile CreateIProviderFile(string serverPath)
            {
            return new SvnFile(_connection, serverPath);
            }

        /// <summary>
        /// Tree of the server's directories, if one has been built
        /// </summary>
        private DirectoryTree ServerPaths { get { return _serverPaths; } }

        /// <summary>
        /// Determine if the file at the specified path exists.  The idea is to find the
        /// path from the enumerator.
        /// </summary>
        /// <param name="serverPath">The path we'd like to have exist</param>
        /// <returns>TRUE if the path exists, else FALSE</returns>
        public bool PathExists(string serverPath)
            {
            // First, see if the path looks like one of our directories
            if (SvnDirectoryInfo.isSvnControlDirectory(Path.GetFileName(serverPath)))
                return false;
            // Control directory names are rejected first so they never show up as existing server
            // paths.
            return Provider.PathExistsImplementationByEnumerateServerPaths(this, serverPath);
            }
        /// <summary>
        /// Enumerate the server with the specified parameters
        /// </summary>
        /// <param name="serverRootPath">The starting point for enumeration</param>
        /// <param name="recursive">should we recurse through directory hierarchies</param>
        /// <param name="includeDirectories">include directores</param>
        /// <param name="includeFiles">include files</param>
        /// <param name="earliestTime">The earliest time stamp of the files</param>
        /// <param name="latestTime">The latest time stamp of the files</param>
        /// <returns>enumerator of the matching server paths</returns>
        public IEnumerator EnumerateServerPaths(string serverRootPath, bool recursive, bool includeDirectories,
            bool includeFiles, DateTime earliestTime, DateTime latestTime)
            {
            // Only the cached tree and the two-date-bound check decide the path; a recursive query
            // with any time bound falls through to scanning the log.
            try
                {
                // Without time filters, the cached tree can answer the request
                if (includeFiles && ServerPaths != null && earliestTime == DateTime.MinValue && latestTime == DateTime.MaxValue)
                    {
                    // Use the local cache
                    return ServerPaths.GetEnumerator(serverRootPath, recursive);
                    }
                else if (earliestTime == DateTime.MinValue && latestTime == DateTime.MaxValue || !recursive)
                    {
                    // Filters not set or non-recursive -- defer to server enumerator
                    return new SvnServerFileEnumerator(_connection, serverRootPath, recursive, includeFiles, includeDirectories);
                    }
                else
                    {
                    // Oh no -- we have to scan all checkins in the time frame in the recursive search
                    Set paths = new Set();
                    // The trailing slash keeps sibling paths such as "/trunkX" from matching a
                    // root of "/trunk", and excludes the root itself.
                    string prefix = serverRootPath + "/";
                    string[] checkinParams =
                        {
                        "log", "--non-interactive", "--quiet", "--verbose",
                        "--revision", DateAsVersion(earliestTime) + ":" + DateAsVersion(latestTime),
                        serverRootPath
                        };
                    // Quiet verbose log output lists only revision headers and changed paths,
                    // which is all this loop needs.
                    PutbackReader reader = _connection.ExecuteCommand(checkinParams, true);
                    while (!reader.Eof)
                        {
                        string s = reader.ReadLine();
                        // An empty line ends the scan, so changed paths after the first blank line
                        // are not read.
                        if (s.Length == 0)
                            break;

                        // Changed-path lines look like "   M /path"
                        if (s.Length >= 7 && s[0] == ' ' && s[1] == ' ' && s[2] == ' ' && s[4] == ' ' && s[5] == '/')
                            {
                            // A line such as "   M /a/b.cs" has the action letter at index 3 and
                            // the path starting at index 5.
                            int pathStart = 5;
                            int pathEnd = s.Length;
                            // A copy entry like "   A /b (from /a:12)" is cut before " (from /" so
                            // only the new path remains.
                            if (s.IndexOf(" (from /") > 0)
                                pathEnd = s.IndexOf(" (from /");

                            string serverRelativePath = s.Substring(pathStart, pathEnd - pathStart);
                            // Log paths are relative to the repository root, so the root is
                            // recovered from the configured URL before joining.
                            s = CombineSubversionUrls(FindRootUrl(ServerRootPath, serverRelativePath),
                                serverRelativePath);

                            if ( s.StartsWith( prefix ) )
                                paths.Add(s);
                            }
                        }

                    // Linearize by sorting and augmenting with all non-direct parents
                    Set parents = new Set();
                    // Every changed path's parent is treated as a directory; a changed path that
                    // is itself a parent is then reported only as a directory.
                    foreach (string path in paths)
                        parents.Add(FileSystem.GetParentPath(path));

                    // Files come from the paths set, directories from the parents set
                    ArrayList result = new ArrayList(paths.Count);
                    if ( includeDirectories )
                        foreach ( string path in parents )
                            result.Add( path );
                    if ( includeFiles )
                        foreach (string path in paths)
                        {
                            if ( !parents.Contains( path ) )
                                result.Add(path);
                        }
                    // Sorting orders directories and files together by URL.
                    result.Sort();

                    return result.GetEnumerator();
                    }
                }
            catch (SvnClientException e)
                {
                if (e.IsPathDoesNotExist)
                    {
                    // A nonexistent root path yields an empty enumeration; any other client error
                    // propagates.
                    return new ArrayList().GetEnumerator();
                    }
                else
                    {
                    throw;
                    }
                }
            }
        /// <summary>
        /// Determine which files under the server paths are checked out
        /// </summary>
        /// <param name="serverDirsRecursive">list of directories to scan recursively</param>
        /// <param name="serverDirsNonRecursive">list of directories to scan non-recursively</param>
        /// <param name="progress">update for activities in these loops</param>
        /// <returns>server paths of the locally changed files</returns>
        public StringCollection GetCheckedOutServerPaths( StringCollection serverDirsRecursive, StringCollection serverDirsNonRecursive, IProgressProvider progress )
            {
            StringCollection results = new StringCollection();
            // Without a local checkout there is nothing to scan, and null rather than an empty
            // list is returned.
            if (_connection.LocalCheckoutDirectory == null)
                return null;

            // If neither specified it means scan the entire repository recursively
            if (serverDirsRecursive == null)
                {
                // A null recursive list means the whole repository from ServerRootPath; the
                // non-recursive list may stay null.
                serverDirsRecursive = new StringCollection();
                serverDirsRecursive.Add( ServerRootPath );
                }

            // One progress step per directory, matched by the single CompleteSteps call in
            // AddModifiedPaths.
            if (progress != null)
                progress.IncreaseNumberOfSteps(serverDirsRecursive.Count + (serverDirsNonRecursive == null ? 0 : serverDirsNonRecursive.Count));

            foreach (string p in serverDirsRecursive)
                AddModifiedPaths(results, p, true, progress);
            if ( serverDirsNonRecursive != null )
                foreach (string p in serverDirsNonRecursive)
                    AddModifiedPaths(results, p, false, progress);
            return results;
            }

        private void AddModifiedPaths(StringCollection results, string serverPath, bool recursive, IProgressProvider progress)
            {
            // Directories with no local mapping are skipped but still complete their progress
            // step.
            string localPath = _connection.ProjectLocalPathMap.MapFrom1(serverPath);
            Log.Trace("Subversion: AddModifiedPaths: scanning in {0} -> {1}", serverPath, localPath == null ? "[null]" : localPath );
            if (localPath != null)
                {
                if (progress != null)
                    progress.Activity = "Determining which files are checked out in:\n" + localPath;
                IEnumerator it = SvnStatus.LoadStatus(_connection, localPath, recursive, SvnStatusLocalState.LocallyChangedMask);
                while (it.MoveNext())
                    {
                    // Convert from local to server paths
                    SvnStatus stat = (SvnStatus)it.Current;
                    // Only the first mapped server path is reported for each changed local file.
                    StringCollection s = MapLocalPathToServerPath(stat.RelativeFilePath);
                    if (s.Count > 0)
                        {
                        results.Add( s[0] );
                        }
                    }
                }
            if (progress != null)
                progress.CompleteSteps(1);
            }
        /// <summary>
        /// Create a connection from a sample file in a directory in the local file system
        /// </summary>
        /// <param name="dir">reference directory to use for finding the details about the repository</param>
        /// <returns>IProviderConnectionParameters interface representing the generic connection</returns>
        public IProviderConnectionParameters ConnectionFromDirectory(DirectoryInfo dir)
            {
            // Create based on directory information only -- don't need a file
            try
                {
                // Any failure to read working copy details means the directory is not under
                // Subversion, reported as null.
                return new SvnConnection(dir, "", "");
                }
            catch
                {
                }
            return null;
            }

        /// <summary>
        /// Clean up a mapped server path; Subversion paths are returned unchanged
        /// </summary>
        /// <param name="mappedServerPath">path to clean</param>
        /// <returns>cleaned path</returns>
        public string CleanMappedServerPath(string mappedServerPath)
            {
            return mappedServerPath;
            }
        /// <summary>
        /// Load entries, local status and version history for the given files of a
        /// server directory.
        /// </summary>
        /// <param name="files">list of ProviderFile objects to update</param>
        /// <param name="serverDirectory">server repository to scan</param>
        /// <param name="progress">progress provider for reporting activity</param>
        public void LoadProviderFileMetaDataInDirectory(
            ProviderFileCollectionReadOnly files, string serverDirectory, IProgressProvider progress)
            {
            // Null or empty inputs return immediately without running any command.
            if (files == null || serverDirectory == null || serverDirectory.Length == 0 ||
                files.Count == 0)
                return;

            bool isSingleFile = (files.Count == 1) && (files[0].IProviderFile != null);

            string localDirectory = _connection.ProjectLocalPathMap.MapFrom1(serverDirectory);

            Log.Write(LogLevel.Debug, "UpdateVersionsInDirectory: {0} files, .svn expected in {1}", files.Count, localDirectory);

            // Local entries and status are read only when a checkout exists and the directory maps
            // locally; otherwise history comes only from the server.
            bool isCheckedOutLocallyAndHasLocalDirectory = _connection.IsCheckedOutLocally && localDirectory != null;

            if (isCheckedOutLocallyAndHasLocalDirectory)
                {
                //assign provider-specific data from local files i.e. .svn/entries and svn status
                try
                    {
                    // A failure reading control data or status is logged and skipped so server
                    // history can still be loaded.
                    SvnDirectoryInfo svnDirectoryInfo = new SvnDirectoryInfo(localDirectory);
                    foreach (SvnEntry e in svnDirectoryInfo.Entries)
                        {
                        ProviderFile file = files.FindByLocalName(e.Name);
                        if (file != null)
                            {
                            SvnFile file2 = (SvnFile)file.IProviderFile;
                            file2.SetEntry(e);
                            file.SetLocalPath(new FileInfo( FileSystem.Combine(localDirectory, e.Name)));
                            }
                        }

                    IEnumerator stati = SvnStatus.LoadStatus(_connection, localDirectory, false, SvnStatusLocalState.NoFilter);
                    while (stati.MoveNext())
                        {
                        SvnStatus status = (SvnStatus)stati.Current;
                        Log.Write(LogLevel.Debug, "Read status: {0} for {1}", status.LocalState, status.RelativeFilePath);
                        ProviderFile file = files.FindByLocalPath(status.RelativeFilePath);
                        if (file != null)
                            {
                            Log.Write(LogLevel.Debug, "\tAttaching status: {0} for {1}", status.LocalState, file.FullName);
                            ((SvnFile)file.IProviderFile).SetStatus(status);
                            }
                        }
                    }
                catch (Exception e)
                    {
                    Log.Write(Util.LogLevel.Warning, "error loading subversion control and status: {0}", e);
                    }
                }

            //collect the files whose history has to be read from the server
            ProviderFileCollection filesProviderIsInterestedIn = new ProviderFileCollection();
            foreach (ProviderFile f in files)
                {
                if (f.IProviderFile != null)
                    {
                    // Without local control data the files cannot be checked, so they are assumed
                    // to be controlled.
                    if (!isCheckedOutLocallyAndHasLocalDirectory)
                        ((SvnFile)f.IProviderFile).IsControlled = true;
                        
                    // With a local checkout only huge binary files need server history; all files
                    // need it otherwise.
                    if (!isCheckedOutLocallyAndHasLocalDirectory || f.Type >= ProviderFileType.BinaryFileHuge)
                        filesProviderIsInterestedIn.Add(f);
                    }
                }

            if (filesProviderIsInterestedIn.Count == 0)
                return;

            // Recomputed on the filtered set: a single remaining file can be logged alone instead
            // of the whole directory.
            isSingleFile = (filesProviderIsInterestedIn.Count == 1);

            //assign version information from the log:
            //svn log -xml -v
            StringCollection serverCommandLine = new StringCollection();
            serverCommandLine.Add("log");
            serverCommandLine.Add("--non-interactive");
            serverCommandLine.Add("--xml");
            serverCommandLine.Add("--verbose");
            // Logging a single loggable file avoids fetching the history of every file in the
            // directory.
            serverCommandLine.Add(isSingleFile && ((SvnFile)filesProviderIsInterestedIn[0].IProviderFile).IsLoggable ?
                filesProviderIsInterestedIn[0].FullName : serverDirectory);
            {
            Hashtable fileAndVersionsTable;
            try
                {
                fileAndVersionsTable = LoadVersionsFromLogXml(filesProviderIsInterestedIn, _connection.ServerUrl, _connection.ExecuteCommandRaw(serverCommandLine, true));
                }
            catch (SvnClientException e)
                {
                // A server directory that no longer exists leaves the files without versions
                // instead of failing.
                if (e.IsPathDoesNotExist)
                    return;
                throw;
                }

            // Assign the versions to the right files
            foreach (ProviderFile f in filesProviderIsInterestedIn)
                {
                // Files absent from the log receive a null collection.
                f.ProviderUpdateVersions((ProviderFileVersionCollection)fileAndVersionsTable[f.FullName],
                    SvnVersionNumber.Local);
                }
            }
            }

        /// <summary>
        /// Not used by this provider: versions are loaded together with the metadata.
        /// </summary>
        /// <param name="files">files to update</param>
        /// <param name="serverDirectory">server directory of the files</param>
        /// <param name="progress">progress provider for reporting activity</param>
        public void LoadProviderFileVersionsInDirectory(ProviderFileCollectionReadOnly files, string serverDirectory, IProgressProvider progress) { }

        /// <summary>
        /// Parse the xml of the file returned when a "svn log" call is made
        /// </summary>
        /// <param name="files">Files we're interested in</param>
        /// <param name="baseUrl">The base of the file system path expected in the url</param>
        /// <param name="svnLogXmlSource">Input stream containing the results of the svn log command</param>
        /// <returns>table from server path to its collection of versions</returns>
        internal static Hashtable LoadVersionsFromLogXml(ProviderFileCollectionReadOnly files, string baseUrl, Stream svnLogXmlSource)
            {
            // Maps a URL as seen in the log to the requested server path; renames through copies
            // rewrite the keys while values stay the same.
            StringHash cachedPaths = new StringHash();

            foreach (ProviderFile pf in files)
                cachedPaths[pf.FullName] = pf.FullName;

            Hashtable returnMap = new Hashtable();

            XmlTextReader reader = null;
            // begin: read metadata from "svn log -xml -v" file into our own model
            try
                {
                reader = new XmlTextReader(svnLogXmlSource);
                // No resolver, so external entities in the log output are not fetched.
                reader.XmlResolver = null;
                reader.WhitespaceHandling = WhitespaceHandling.None;
                string repositoryRoot = null;

                // Author, date, msg and path elements assume a preceding logentry has set change.
                Change change = null;
                while (reader.Read())
                    {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "logentry")
                        {
                        change = new Change();
                        // Revision must be an integer; a missing or malformed attribute throws
                        // int.Parse's exception.
                        change.Id = int.Parse(reader.GetAttribute("revision"));
                        }
                    else if (reader.NodeType == XmlNodeType.Element && reader.Name == "author")
                        {
                        change.Author = NormalizeUsername(reader.ReadString());
                        }
                    else if (reader.NodeType == XmlNodeType.Element && reader.Name == "date")
                        {
                        change.TimeStampGmt = ParseXmlDate(reader.ReadString());
                        }
                    else if (reader.NodeType == XmlNodeType.Element && reader.Name == "msg")
                        {
                        change.Message = reader.ReadString();
                        }
                    else if (reader.NodeType == XmlNodeType.Element && reader.Name == "path")
                        {
                        string action = reader.GetAttribute("action");
                        string copiedfrom = reader.GetAttribute("copyfrom-path");
                        string url = Internet.UrlEncode(reader.ReadString());
                        // The root is taken from the first non-deleted path, since a deleted path
                        // may no longer sit under the queried URL.
                        if (repositoryRoot == null && action != "D")
                            {
                            repositoryRoot = FindBaseUrl(baseUrl, url);
                            // if finding base url didn't work, however, try using trunk url; empirically, this seems to work best
                            if (repositoryRoot == null)
                                repositoryRoot = baseUrl;
                            Log.Trace("SVN LOG ROOT: {0}", repositoryRoot);
                            }
                        if (repositoryRoot != null)
                            {
                            // find rooted urls for copiedfrom & file
                            string rootedCopiedfrom = CombineSubversionUrls(repositoryRoot, copiedfrom);
                            string rootedUrl = CombineSubversionUrls(repositoryRoot, url);
                            string realUrl = cachedPaths[rootedUrl];
                            // begin: get version info, for all cached paths
                            // begin: if a copy has been recorded, look for urls rooted with the copied-from-url, and isolate the substring that is added to the copied-from-url
                            // this is what the copied-from-url in fact becomes when the copied-from-entry is checked out again later
                            // we then transform all other entries from the log, and only consider entries which can be mapped back onto files requested by the user
                            if (rootedCopiedfrom != null && action == "A")
                                {
                                // Keys are iterated while being removed and added; this relies on
                                // StringHash allowing that during enumeration.
                                foreach (string p in cachedPaths.Keys)
                                    {
                                    if (p == rootedUrl || FileSystem.IsParentOf(p, rootedUrl))
                                        {
                                        // For example p "/r/new/x.cs", rootedUrl "/r/new" and copy
                                        // source "/r/old" give "/r/old/x.cs".
                                        string oldRootedUrl = Transform.Replace(FileSystem.ReRootPath(p, rootedUrl, rootedCopiedfrom), '\\', '/');
                                        string serverPath = cachedPaths[p];
                                        cachedPaths.Remove(p);
                                        cachedPaths[oldRootedUrl] = serverPath;
                                        ProviderFile file = files.FindByServerPath(serverPath);
                                        if (file != null)
                                            {
                                            ProviderFileVersionCollection v = (ProviderFileVersionCollection)returnMap[serverPath];
                                            if (v == null)
                                                returnMap.Add(serverPath, v = new ProviderFileVersionCollection());
                                            SvnVersionNumber vn = new SvnVersionNumber(change.Id, p, serverPath);
                                            v.Add(new ProviderFileVersion(file, vn, change));
                                            }
                                        }
                                    }
                                }
                            // else no copy recorded: do normal handling, and don't filter, since not all urls returned in log may be under cached directory
                            else
                                {
                                // Without a copy, paths not in the cache give a null realUrl and
                                // are ignored.
                                ProviderFile file = files.FindByServerPath(realUrl);
                                if (file != null)
                                    {
                                    ProviderFileVersionCollection v = (ProviderFileVersionCollection)returnMap[realUrl];
                                    if (v == null)
                                        returnMap.Add(realUrl, v = new ProviderFileVersionCollection());
                                    String serverPath = cachedPaths[rootedUrl];
                                    SvnVersionNumber vn = new SvnVersionNumber(change.Id, rootedUrl, serverPath);
                                    v.Add(new ProviderFileVersion(file, vn, change));
                                    }
                                }
                            // end: get version info, for all cached paths
                            }
                        }
                    }
                }
            catch (Exception e)
                {
                // the only error we can swallow is a subversion no-record found error
                if (e.Message.IndexOf("no element found") <= 0)
                    throw;
                }
            finally
                {
                if (reader != null)
                    reader.Close();
                }
            // end: read metadata from "svn log -xml -v" file into our own model
            return returnMap;
            }
        /// <summary>
        /// Commit a file collection into the controlling repository on the server
        /// </summary>
        /// <param name="files">collection of files we'd like to commit</param>
        /// <param name="commitParms">parameters (e.g. message)</param>
        /// <param name="progress">updated during the progression of the items with the content seen</param>
        public void Commit(ProviderFileCollectionReadOnly files, CommitParameters commitParms, IProgressProvider progress)
            {
            // The comment goes through a file so multi-line or special text is passed to the
            // client unchanged; --force-log accepts it even if it looks like a file name.
            string temporaryCommentFile = TemporaryFiles.GetTemporaryPath("txt");
            Streams.WriteFile(temporaryCommentFile, commitParms.Comment);

            StringCollection s = new StringCollection();
            s.Add("commit");
            s.Add("--non-interactive");
            s.Add("--force-log");
            s.Add("--file");
            s.Add(temporaryCommentFile);
            foreach (ProviderFile f in files)
                s.Add(f.LocalFile.FullName);
            // Reading to the end waits for the commit to finish.
            string pipe = _connection.ExecuteCommand(s, true).ReadToEnd();
            Log.Write(LogLevel.Debug, "Commit Stdout: {0}", pipe);
            }
        /// <summary>
        /// Revert the collection of local paths into their status at the HEAD of the 
        /// repository on the server (i.e. get the latest version)
        /// </summary>
        /// <param name="files">list of files to revert</param>
        public void Revert(ProviderFileCollectionReadOnly files)
            {
            StringCollection s = new StringCollection();
            s.Add("revert");
            foreach (ProviderFile f in files)
                if (f.LocalFile != null)
                    s.Add(f.LocalFile.FullName);
            // Index 0 is "revert", so the command runs only if at least one file has a local path.
            if (s.Count > 1)
                _connection.ExecuteCommandToFile(null, s, false);
            }
        /// <summary>
        /// Mark a collection of files for the indicated activity (i.e. add a new
        /// file to the repository controller by Subversion).
        /// </summary>
        /// <param name="files">All files to add/delete</param>
        /// <param name="state">the state the the files to indicate (.e.g. Adding or Deleting)</param>
        /// <param name="changeList">Ignored by this provider</param>
        /// <param name="progress">activity</param>
        public void MarkForActivity(ProviderFileCollectionReadOnly files, ProviderFileState state, IChangeList changeList, IProgressProvider progress)
            {
            StringCollection s = new StringCollection();
            switch (state)
                {
                case ProviderFileState.Adding:
                    s.Add("add");
                    break;
                case ProviderFileState.Deleting:
                    // Files are removed locally before "svn delete" is issued for them.
                    FileSystem.DeleteWithWait(files.GetLocalPaths(), TimeSpan.FromSeconds(2));
                    s.Add("delete");
                    break;
                case ProviderFileState.Normal:
                    // Normal needs no command; other states fall through with only paths and no
                    // subcommand.
                    return;
                }
            foreach (ProviderFile f in files)
                s.Add(f.LocalFile.FullName);
            _connection.ExecuteCommandToFile(null, s, false);
            }
        #endregion

        /// <summary>
        /// Get the user list
        /// </summary>
        /// <param name="force">force the scan if TRUE, else do not scan</param>
        /// <param name="progress">progress provider to receive activity updates</param>
        /// <returns>list of users</returns>
        public StringCollection GetUserList(bool force, IProgressProvider progress)
            {
            // Expensive to scan for authors.  Use force flag to perform the scan
            if (!force)
                return null;

            StringCollection s = new StringCollection();
            s.Add("log");
            s.Add("--non-interactive");
            s.Add("--quiet");
            s.Add(_connection.ServerUrl);

            Set results = new Set();

            PutbackReader reader = _connection.ExecuteCommand(s, true);
            while (!reader.Eof)
                {
                string line = reader.ReadLine();
                // Quiet log lines look like "r12 | name | date"; separator lines start with '-'
                // and are skipped.
                if (line == null)
                    break;
                if (line.Length > 0 && line[0] != '-')
                    {
                    string[] comma = line.Split('|');
                    // Only lines with exactly three fields count, so author names containing '|'
                    // are dropped.
                    if (comma.Length == 3 && comma[1] != null)
                        {
                        results.Add(comma[1].Trim());
                        }
                    }
                }

            // Sort them up
            StringCollection sorted = new StringCollection();
            // The Set removes duplicate authors before sorting.
            sorted.AddRange((string[])results.ToArray(typeof(string)));
            Transform.Sort(sorted);
            return sorted;
            }

        /// <summary>
        /// Combine two urls properly
        /// </summary>
        /// <param name="url">a full url to the repository</param>
        /// <param name="path">a relative path in the repository</param>
        /// <returns>the two joined appropriately</returns>
        internal static string CombineSubversionUrls(string url, string path)
            {
            // Null on either side propagates null, which lets a missing copyfrom-path produce a
            // null copy source.
            if (url == null || path == null)
                return null;
            if (url.Length == 0)
                return path;
            if (path.Length == 0)
                return url;
            bool urlEndsWithSlashHasPath = path[0] == '/';
            bool pathEndsWithSlashHasUrl = url[url.Length - 1] == '/';
            if (urlEndsWithSlashHasPath && pathEndsWithSlashHasUrl)
                return url + path.Substring(1);
            if (urlEndsWithSlashHasPath || pathEndsWithSlashHasUrl)
                return url + path;
            return url + '/' + path; // not fileName.GetCompletePath, because that asserts that prefix is existing local directory
            }

        /// <summary>
        /// Find the root url from the repository-relative path
        /// </summary>
        /// <param name="url">url the user specified to retrieve files from</param>
        /// <param name="path">relative path on the server</param>
        /// <returns>the root of the repository -- this value should only be
        ///   used internally for resolving URLs in the log and uniqueness of files</returns>
        internal static string FindRootUrl(string url, string path)
            {
            if (path == null)
                return null;
            if (path.Length == 0)
                return url;
            if (url.Length == 0)
                return "";
            if (path[0] != '/')
                path = '/' + path;
            int urlLength = url.Length;
            int pathLength = path.Length;
            for (int i = Math.Max(0, urlLength - pathLength); i < urlLength; i++)
                {
                if (url[i] == '/' && url.Substring(i, urlLength - i) == path.Substring(0, urlLength - i) && (pathLength == urlLength - i || path[urlLength - i] == '/'))
                    return url.Substring(0, i);
                }
            // When no overlap is found the whole url is taken as the root.
            return url;
            }

        /// <summary>
        /// Find the base url, e.g. find /project/release as the closest matching parent url
        /// </summary>
        /// <param name="queryUrl">url the files were requested from</param>
        /// <param name="exemplar">repository-relative path taken from the log</param>
        /// <returns>the base url, or null if none matches</returns>
        internal static string FindBaseUrl (string queryUrl, string exemplar)
            {
            Log.Trace ("SVN: FindBaseUrl( `{0}`, `{1}` )", queryUrl, exemplar);
            // make sure the queryUrl contains the relative path
            if ( queryUrl [queryUrl.Length - 1] != '/' )
                    queryUrl = queryUrl + '/';
            if ( exemplar [0] != '/' )
                exemplar = '/' + exemplar;
            while ( exemplar.Length > 1 )
                {
                // determine if the queryUrl contains the relative path somewhere
                int start = queryUrl.LastIndexOf ( exemplar + '/' );

                // truncate it back to the start of the relative path
                if ( start >= 0 )
                    {
                    queryUrl = queryUrl.Substring (0, start);
                    Log.Trace("SVN: FindBaseUrl( `{0}`, `{1}` ) OUT", queryUrl, exemplar);
                    return queryUrl;
                    }
                // otherwise, strip off the last component
                exemplar = FileSystem.GetParentPath (exemplar);
                }
            // Null tells the caller to fall back to the queried URL itself.
            return null;
            }

        /// <summary>
        /// Format a date into the Subversion syntax
        /// </summary>
        /// <param name="x">Date to format</param>
        /// <returns>string version of the Subversion date stamp for query purposes</returns>
        public static string FormatForSubversion(DateTime x)
            {
            return x.ToString("yyyy-MM-dd HH:mm:ss");
            }
        /// <summary>
        /// Format a date into a version number for query purposes only
        /// </summary>
        /// <param name="x">date to convert</param>
        /// <returns>subversion version string</returns>
        public static string DateAsVersion(DateTime x)
            {
            // Braces make Subversion treat the value as a date revision, e.g. "{2004-03-01
            // 12:00:00}".
            return "{" + FormatForSubversion(ClampDate(x)) + "}";
            }
        /// <summary>
        /// Clamp a date into the heurstic ranges where Subversion expects dates to be.
        /// </summary>
        /// <param name="x">Date to clamp</param>
        /// <returns>Date that's definitely after Subversion existed and before it is actually logically
        /// possible given the time setting on the client machine/client XML gmt dates/etc..</returns>
        public static DateTime ClampDate(DateTime x)
            {
            // Dates before 1980 or more than a day ahead are clamped, so DateTime.MinValue and
            // MaxValue become valid query bounds.
            if (x.CompareTo(_earliestSubversionDate) < 0)
                x = _earliestSubversionDate;
            else if (x.CompareTo(LatestSubversionDate) > 0)
                x = LatestSubversionDate;
            return x;
            }
        /// <summary>
        /// Date string returned by the SVN xml server
        /// </summary>
        private static Regex _regexXmlDate = new Regex("^(\\d\\d\\d\\d)-(\\d\\d)-(\\d\\d)T(\\d\\d):(\\d\\d):(\\d\\d)\\.?\\d*Z$", RegexOptions.Compiled);

        /// <summary>
        /// Produce a DateTime object from Subversion format dates
        /// </summary>
        /// <param name="text">date formatted by Subversion to parse</param>
        /// <returns>DateTime implementation version of the text date stamp</returns>
        public static DateTime ParseXmlDate(string text)
            {
            if (text == null)
                return DateTime.MinValue;

            Match m = _regexXmlDate.Match(text);
            // Unparsable text gives DateTime.MinValue rather than an exception; fractional seconds
            // are dropped.
            if (m == null || !m.Success)
                return DateTime.MinValue;

            return new DateTime(
                Parse.ToInteger(m.Groups[1].Value, 0),
                Parse.ToInteger(m.Groups[2].Value, 0),
                Parse.ToInteger(m.Groups[3].Value, 0),
                Parse.ToInteger(m.Groups[4].Value, 0),
                Parse.ToInteger(m.Groups[5].Value, 0),
                Parse.ToInteger(m.Groups[6].Value, 0));
            }
        /// <summary>
        /// Subversion is case sensitive, yet we want to turn some into case insensitive
        /// sets.
        /// </summary>
        /// <param name="username">String version of the author username</param>
        /// <returns>String version of the normalized username</returns>
        internal static string NormalizeUsername(string username)
            {
            // Only the last path component is kept and lowercased, so "DOM\User" and "user" count
            // as the same author.
            return Path.GetFileName(username).ToLower();
            }
        /// <summary>
        /// Earliest date to use for scan purposes.
        /// </summary>
        private static DateTime _earliestSubversionDate = new DateTime(1980, 1, 1);
        /// <summary>
        /// Slightly in the future, to allow for clock and time zone differences
        /// between the client and the server.
        /// </summary>
        private static DateTime LatestSubversionDate { get { return DateTime.Now.AddDays(1); } }
        }
    }
