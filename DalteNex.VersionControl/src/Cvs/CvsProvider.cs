/*
 * Exposes a CVS repository as a version-control provider by running the cvs client and reading the
 * CVS bookkeeping files beside a working copy. When a checkout exists, server paths are mapped to
 * local paths through the connection's project map, and file lists come from CVS/Entries or from
 * "cvs up" status output. When the protocol is "local" and there is no checkout, it reads the
 * repository's ",v" RCS files directly. Version history comes from parsing "cvs log" output, or
 * from the RCS files in the local-only case. Commit, revert, add, delete and update each launch
 * one cvs process per call and throw with the client's stderr if the exit code is nonzero. Most
 * members dereference the connection, so Connection must be set before they are called.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using DalteNex.Util;
using DalteNex.GuiUtil;

namespace DalteNex.VersionControl.Cvs
{
    /// <summary>
    /// Provider for CVS; the connection assigned through Connection is the only state shared by its
    /// members, and the regular expressions at the end drive the log parser.
    /// </summary>
    public class CvsProvider : IProviderCanBeLocal, IProviderLocalDriven, IProviderInteractive, IProvider, IProviderSupportsLabels
    {
        public string Name { get { return "CVS"; } }
        public string NameToken { get { return "cvs"; } }
        public int NumWorkerThreads { get { return 2; } }
        public bool HasCompleteHistory { get { return true; } }
        public bool changeIDsAreMeaningful { get { return false; } }

        public CvsProvider()
        {
        }
		
		CvsConnection _connection;
        /// <summary>
        /// The setter casts, so only a CvsConnection (or null) can be assigned; any other
        /// connection type throws.
        /// </summary>
        public IProviderConnectionParameters Connection { get { return _connection; } set { _connection = (CvsConnection)value; } }

        public IConnectionEditor ConnectionEditor { get { return new CvsConnectionUI(); } }

        /// <summary>
        /// Empty when there is no working copy, otherwise the normalized repository path of the
        /// checkout.
        /// </summary>
        public string ServerRootPath { get { return _connection.Checkout == null ? "" : FileSystem.NormalizePath(_connection.CheckoutRepository); } }

        /// <summary>
        /// Uses the first local match from the connection's project path map; it can be null when
        /// the server path is not mapped.
        /// </summary>
        public string MapServerPathToLocalPath(string serverPath)
        {
            return _connection.ProjectLocalPathMap.MapFrom1(serverPath);
        }

        /// <summary>
        /// Reverse of the mapping above: returns every server path that the given path maps to.
        /// </summary>
        public StringCollection MapLocalPathToServerPath(string serverPath)
        {
            return _connection.ProjectLocalPathMap.MapTo(serverPath);
        }

        /// <summary>
        /// Holds at most one entry, the checkout directory, and is empty when there is no
        /// connection or no checkout.
        /// </summary>
        public StringCollection ControlledLocalPaths { get {
            StringCollection sc = new StringCollection();
            if (_connection != null && _connection.Checkout != null)
                sc.Add(_connection.Checkout.FullName);
            return sc; } }

        public IProviderFile CreateIProviderFile(string serverPath)
        {
            return new CvsFile(_connection, serverPath);
        }

        public Boolean PathExists(string serverPath)
        {
            // Answered by enumerating server paths, so its cost follows EnumerateServerPaths.
            return Provider.PathExistsImplementationByEnumerateServerPaths(this, serverPath);
        }

        /// <summary>
        /// Lists server paths under a root by scanning the local disk rather than asking the
        /// server; latestTime is not consulted here.
        /// </summary>
        public IEnumerator EnumerateServerPaths(string serverRootPath, bool recursive,
            bool includeDirectories, bool includeFiles, DateTime earliestTime, DateTime latestTime)
        {
            // Local protocol without a working copy means the repository itself is on disk and its
            // ",v" files are scanned directly.
            bool localOnlyScan = _connection.Protocol == "local" && _connection.Checkout == null;
            // A caller who passes DateTime.MinValue has given no lower time bound.
            bool earliestSpecified = earliestTime.CompareTo(DateTime.MinValue) > 0;

            // The local root comes from the repository path in local-only mode, and from the
            // working-copy map otherwise.
            string localRoot;
            if (localOnlyScan)
                localRoot = _connection.GetLocalPathFromServer(serverRootPath);
            else
                localRoot = _connection.ProjectLocalPathMap.MapFrom1(serverRootPath);

            Log.Write(LogLevel.FunctionCalls, "Cvs.EnumerateServerPaths({0}) -> scanning in {1}", serverRootPath, localRoot);
            

            // An unmapped root yields an empty enumerator instead of an error.
            if (localRoot == null)
                return new ArrayList().GetEnumerator();
            StringCollection results = new StringCollection();
			
            DirectoryInfo localDir = new DirectoryInfo(localRoot);

            if (includeDirectories)
            {
                if (recursive)
                {
                    // The recursive directory search is made without first checking that localRoot
                    // exists.
                    foreach (DirectoryInfo d in FileSystem.FindAllDirectories(new string[] { localRoot }, recursive))
                        results.Add(d.FullName);
                }
                else if (localDir.Exists)
                {
                    foreach (DirectoryInfo d in localDir.GetDirectories())
                        results.Add(d.FullName);
                }
            }

            if (includeFiles && localDir.Exists)
            {
                if (localOnlyScan)
                {
                    if (recursive)
                    {
                        // The recursive local-only file scan collects every ",v" file below the
                        // root; the earliest-time filter below applies only to the non-recursive
                        // branch.
                        FileSystem.GetDirectoryFiles(localDir, results, recursive, "*,v", null);
                    }
                    else
                    {
                        foreach (FileInfo localDirFile in localDir.GetFiles())
                        {
                            if (localOnlyScan && localDirFile.Name.EndsWith(",v"))
                            {
                                // Files whose UTC last-write time is older than earliestTime are
                                // skipped, so only recently touched RCS files are reported.
                                if (earliestSpecified && localDirFile.LastWriteTime.ToUniversalTime().CompareTo(earliestTime) < 0)
                                    continue;

                                results.Add(localDirFile.FullName);
                            }
                        }
                    }
                }
                else
                {
                    // In a working copy, only files listed in CVS/Entries count, which leaves out
                    // unversioned files.
                    LocalFileScan(results, localDir, recursive);
                }
            }

            // Every local path collected above is turned back into a server path before being
            // returned.
            ArrayList rr = new ArrayList(results.Count);
            foreach (string s in results)
            {
                if (localOnlyScan)
                {
                    // Repository paths that cannot be mapped back return null and are dropped,
                    // after being logged.
                    string serverPath = _connection.GetServerPathFromLocal(s);
                    Log.Write(LogLevel.FunctionCalls, "EnumerateServerPaths({0}) -> returning {1} -> {2}",
                        serverRootPath, s, serverPath == null ? "[null]" : serverPath);
                    if (serverPath != null)
                        rr.Add(serverPath);
                }
                else
                {
                    // The path is normalized, mapped to the server side, and then given
                    // backslashes and a leading backslash, for example "proj/a.c" becomes
                    // "\proj\a.c".
                    rr.Add(CleanMappedServerPath(_connection.ProjectLocalPathMap.MapTo1(FileSystem.NormalizePath(s))));
                }
            }

            return rr.GetEnumerator();
        }

        /// <summary>
        /// Collects the files named in each CVS/Entries file. A directory without a CVS subfolder
        /// returns before recursing, so its entire subtree is skipped even if deeper folders are
        /// controlled.
        /// </summary>
        void LocalFileScan(StringCollection results, DirectoryInfo scanDir, bool recursive)
        {
            string cvsDir = FileSystem.Combine(scanDir.FullName, "CVS");
            if (!Directory.Exists(cvsDir))
                return;
            // The Entries file path is built by appending with a backslash separator.
            cvsDir += "\\Entries";
            foreach (CvsEntries.Entry e in new CvsEntries(cvsDir))
            {
                // Entries names are joined to the scanned directory, so files listed there are
                // reported even if they are missing on disk.
                results.Add(FileSystem.Combine(scanDir.FullName, e.FileName));
            }
            if (recursive)
            {
                foreach (DirectoryInfo subDir in scanDir.GetDirectories())
                {
                    LocalFileScan(results, subDir, recursive);
                }
            }
        }

        /// <summary>
        /// Returns server paths that "cvs up" reports as modified, added, removed or in conflict.
        /// It is empty without a checkout, and null recursive directories default to the whole
        /// server root.
        /// </summary>
        public StringCollection GetCheckedOutServerPaths(StringCollection serverDirsRecursive, StringCollection serverDirsNonRecursive, IProgressProvider progress)
        {
            StringCollection paths = new StringCollection();
            if (_connection.Checkout == null)
                return paths;

            if (serverDirsRecursive == null)
            {
                serverDirsRecursive = new StringCollection();
                serverDirsRecursive.Add(this.ServerRootPath);
            }
            // One progress step per directory; AddModifiedPaths completes exactly one step each,
            // even when the directory is missing.
            if (progress != null)
                progress.IncreaseNumberOfSteps(serverDirsRecursive.Count + (serverDirsNonRecursive == null ? 0 : serverDirsNonRecursive.Count));
            foreach (string serverPath in serverDirsRecursive)
                AddModifiedPaths(paths, serverPath, true, progress);
            if (serverDirsNonRecursive != null)
                foreach (string serverPath in serverDirsNonRecursive)
                    AddModifiedPaths(paths, serverPath, false, progress);
            return paths;
        }

        /// <summary>
        /// Runs a read-only quiet "cvs up" in the mapped local directory and parses its status
        /// lines. A missing directory is logged and shown as the progress activity, not thrown.
        /// </summary>
        void AddModifiedPaths(StringCollection results, string serverRootPath, bool recursive, IProgressProvider progress)
        {
            Log.Trace("CVS: GetCheckedOutServerPaths: `{0}`", serverRootPath);
            string localDir = MapServerPathToLocalPath(serverRootPath);
            if (!Directory.Exists(localDir))
            {
                string msg = string.Format("Invalid CVS configuration - {0} does not exist", localDir);
                Log.Write(LogLevel.Error, msg);
                if (progress != null)
                    progress.Activity = msg;
            }
            else
            {
                if (progress != null)
                    progress.Activity = "Determining which files are checked out in:\n" + localDir;

                // "-R" recurses into subdirectories, while "-l" restricts the update to this
                // directory only.
                string command = recursive ? "up -R" : "up -l";
                using (CvsClientProcessStream cps = new CvsClientProcessStream(CvsClientProcessStream.GlobalOption.ReadOnlyQuiet, _connection, command, localDir, false, true, false))
                {
                    while (!cps.StdoutReader.Eof)
                    {
                        string line = cps.StdoutReader.ReadLine();
                        Log.Write(LogLevel.FunctionCalls, "--> `{0}`", line);
                        // Status lines have the form "X path", a one-letter code followed by a
                        // space; anything shorter or shaped differently is ignored.
                        if (line.Length < 3 || line[1] != ' ')
                            continue;
                        // Only M, A, D, R and C codes count; "?" and "U" lines are left out. For
                        // example, "M src/a.c" under "\proj" yields "\proj\src\a.c".
                        if ("MADRC".IndexOf(line[0]) >= 0)
                        {
                            results.Add(CleanMappedServerPath(serverRootPath + '\\' + line.Substring(2)));
                        }
                    }
                }
            }
            if (progress != null)
                progress.CompleteSteps(1);
        }

        /// <summary>
        /// Builds a connection from a working-copy directory's CVS folder, which must contain Root,
        /// Repository and Entries. Any failure, including I/O errors, ends in null.
        /// </summary>
        public IProviderConnectionParameters ConnectionFromDirectory(DirectoryInfo dir)
        {
            try
            {
                string cvsDir = FileSystem.Combine(dir.FullName, "CVS");
                if (Directory.Exists(cvsDir))
                {
                    string checkRoot = FileSystem.Combine(cvsDir, "Root");
                    string checkRepo = FileSystem.Combine(cvsDir, "Repository");
                    string checkEntries = FileSystem.Combine(cvsDir, "Entries");
                    if (File.Exists(checkRoot) && File.Exists(checkRepo) && File.Exists(checkEntries))
                    {
                        Log.Write(LogLevel.FunctionCalls, "CVS: Checking {0}", cvsDir);
                        string root = Streams.ReadFileAsString(checkRoot).Trim();
                        Log.Write(LogLevel.FunctionCalls, "CVS/Root: {0}", root);
                        // The Repository contents are only logged; the connection is built from
                        // the Root string and the directory.
                        string repo = Streams.ReadFileAsString(checkRepo).Trim();
                        Log.Write(LogLevel.FunctionCalls, "CVS/Repository: {0}", repo);
                        return new CvsConnection(root, dir);
                    }
                    else
                    {
                        Log.Write(LogLevel.Error, "ConnectionFromDirectory: not all CVS file exist: {0} | {1} | {2}", checkRoot, checkRepo, checkEntries);
                    }
                }
                else
                {
                    Log.Write(LogLevel.Error, "ConnectionFromDirectory: CVS directory doesn't exist: {0}", cvsDir);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Turns forward slashes into backslashes and makes sure there is a leading backslash, for
        /// example "a/b" becomes "\a\b" and "\a" is unchanged.
        /// </summary>
        public string CleanMappedServerPath(string mappedServerPath)
        {
            mappedServerPath = Transform.Replace(mappedServerPath, '/', '\\');
            if (!mappedServerPath.StartsWith("\\"))
                mappedServerPath = '\\' + mappedServerPath;
            return mappedServerPath;
        }

        public void LoadLabels(ProviderFileCollectionReadOnly files, IProgressProvider progress)
        {
        }


        /// <summary>
        /// Copies each CVS/Entries record onto the matching file, giving it the entry, the
        /// repository path and its local file. It does nothing without a checkout or a CVS folder
        /// next to the mapped directory.
        /// </summary>
        public void LoadProviderFileMetaDataInDirectory(ProviderFileCollectionReadOnly files, string serverDirectory, IProgressProvider progress)
        {
            if (files == null || serverDirectory == null || serverDirectory.Length == 0 || files.Count == 0)
                return;
            string localDirectory = _connection.ProjectLocalPathMap.MapFrom1(serverDirectory);

            Log.Write(LogLevel.FunctionCalls, "LoadProviderFileMetaDataInDirectory: {0} files, checkout={2}, CVS expected in {1}",
                files.Count, localDirectory, _connection.Checkout);
            if (_connection.Checkout == null || localDirectory == null || !Directory.Exists(FileSystem.Combine(localDirectory, "CVS")))
                return;
            string localCvsDir = FileSystem.Combine(localDirectory, "CVS");
            string localCvsRoot = FileSystem.Combine(localCvsDir, "Root");
            string localCvsRepository = FileSystem.Combine(localCvsDir, "Repository");
            string localCvsEntries = FileSystem.Combine(localCvsDir, "Entries");
            try
            {
                // Root is read only for logging, but a missing Root still throws and ends the
                // method through the empty catch.
                string root = Streams.ReadFileAsString(localCvsRoot).Trim();
                Log.Write(LogLevel.FunctionCalls, "CVS/Root: {0}", root);
                string repo = Streams.ReadFileAsString(localCvsRepository).Trim();
                Log.Write(LogLevel.FunctionCalls, "CVS/Repository: {0}", repo);
                foreach (CvsEntries.Entry e in new CvsEntries(localCvsEntries))
                {
                    // Files are matched by local file name, and Entries records with no matching
                    // file are ignored.
                    ProviderFile f = files.FindByLocalName(e.FileName);
                    if (f != null)
                    {
                        CvsFile cf = (CvsFile)f.IProviderFile;
                        cf.SetEntry(e);
                        cf.RepositoryPath = repo;
                        f.SetLocalPath(new FileInfo(FileSystem.Combine(localDirectory, e.FileName)));
                    }
                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// Loads version history for files in one server directory. With a working copy it parses
        /// "cvs log"; in local-only mode it reads the ",v" files; otherwise it loads nothing.
        /// </summary>
        public void LoadProviderFileVersionsInDirectory(ProviderFileCollectionReadOnly files, string serverDirectory, IProgressProvider progress)
        {
            if (files == null || serverDirectory == null || serverDirectory.Length == 0 || files.Count == 0)
                return;
            string localDirectory = _connection.ProjectLocalPathMap.MapFrom1(serverDirectory);
            if (_connection.Checkout == null || localDirectory == null || !Directory.Exists(FileSystem.Combine(localDirectory, "CVS")))
            {
                if (_connection.Protocol == "local" && _connection.Checkout == null)
                {
                    UpdateVersionsFromRepository(files, new DirectoryInfo(_connection.GetLocalPathFromServer(serverDirectory)), progress);
                }
                return;
            }
            using (CvsClientProcessStream cps = new CvsClientProcessStream(_connection, "log", files, false, true, false))
            {
                LoadProviderFileVersionsFromCvsLog(cps.StdoutReader, files, serverDirectory, progress);
            }
        }


        /// <summary>
        /// Line-driven state machine over "cvs log" output. rcsFile non-null means a file header is
        /// being read (working file, tags, selected revision count); totalRevs above zero means
        /// revisions are being read; v set means a revision's date line is expected; logLines
        /// non-null means message lines are being collected.
        /// </summary>
        void LoadProviderFileVersionsFromCvsLog(PutbackReader cvslog, ProviderFileCollectionReadOnly files, string serverDirectory, IProgressProvider progress)
        {
            ProviderFileVersion v = null;
            ProviderFileVersionCollection vcol = null;
            StringHash labels = null;
            string rcsFile = null;
            CvsFile thisFile = null;
            ProviderFile pf = null;
            int totalRevs = 0;
            int savedVersions = 0;
            string logLines = null;

            // The trailing blank lines make sure another line is read after the last revision is
            // saved, so the flush below also runs for the final file.
            cvslog.Append("\r\n\r\n");
            while (!cvslog.Eof)
            {
                string nextLine = cvslog.ReadLine();
                // Flush point: all expected revisions have been saved, so the collected versions
                // are finished, labeled and handed to the file, and the state is reset. The
                // current line is still processed afterwards.
                if (vcol != null && savedVersions >= totalRevs)
                {
                    if (thisFile != null)
                    {
                        if (labels != null)
                            foreach (StringHash.Pair label in labels)
                            {
                                // Each tag becomes a label on the version whose number equals the
                                // tag's revision; tags pointing at revisions that were not kept
                                // are dropped.
                                v = vcol.FindByVersionNumber(new CvsRevision(label.Value));
                                if (v != null)
                                {
                                    v.AddLabel(label.Key);
                                }
                            }
                        string entryTag = thisFile.Entry.Tag;
                        // When the working copy has a sticky tag that is also a known label,
                        // history is limited to that tag's branch and the local revision is moved
                        // onto it.
                        if (entryTag != null && entryTag.Length > 0 && labels != null && labels.ContainsKey(entryTag))
                        {
                            CvsRevision r = new CvsRevision(labels[entryTag]);
                            vcol.RemoveNotInHeadBranch(pf, r);
                            if (!thisFile.InSameBranch(thisFile.LocalRevision, r))
                            {
                                // If the local revision lies on another branch, the nearest older
                                // version in the tag's branch becomes the local revision.
                                ProviderFileVersion puf = vcol.GetOlderInBranch(thisFile, r, true);
                                if (puf != null)
                                    thisFile.SetLocalRevision((CvsRevision)puf.VersionNumber);
                            }
                        }
                        pf.ProviderUpdateVersions(vcol, CvsRevision.Local);
                    }
                    totalRevs = savedVersions = 0;
                    vcol = null;
                    v = null;
                    rcsFile = null;
                    thisFile = null;
                    labels = null;
                }
                if (v != null && logLines != null)
                {
                    // A separator ends the message: the version is saved and counted toward
                    // totalRevs.
                    if (IsSeparator(nextLine))
                    {
                        // CVS's placeholder for an empty message is stored as an empty string.
                        if (logLines == "*** empty log message ***")
                            logLines = "";
                        v.Change.Message = logLines;
                        // The id is derived from the change's string form, so changes with equal
                        // string forms get equal ids.
                        v.Change.Id = v.Change.ToString().GetHashCode();
                        Log.Write(LogLevel.FunctionCalls, "LoadChange: Saving Change: {3}/{0}/{1}/{2}", v.Change.TimeStampGmt, v.Change.Author, v.Change.MessageInOneLine, v.VersionNumber.Name);
                        vcol.Add(v);
                        v = null;
                        logLines = null;
                        ++savedVersions;
                        continue;
                    }
                    else
                    {
                        // Message lines are joined with "\n", with no leading newline on the first
                        // one because logLines starts out empty.
                        logLines += (logLines.Length > 0 ? "\n" : "") + nextLine;
                        continue;
                    }
                }
                else if (totalRevs > 0)
                {
                    // A "revision N" line opens a version only if it lies on the local revision's
                    // branch, or if there is no local revision. Otherwise the expected count is
                    // lowered so the flush test still fires.
                    if (v == null && CvsProvider.revisionRegex.IsMatch(nextLine))
                    {
                        CvsRevision r = new CvsRevision(Parse.UserString(CvsProvider.revisionRegex, nextLine, 0));
                        if (thisFile.LocalRevision == null || thisFile.InSameBranch(thisFile.LocalRevision, r))
                            v = new ProviderFileVersion(pf, r, new Change());
                        else
                            --totalRevs;
                    }
                    else if (v != null && CvsProvider.infoRegex.IsMatch(nextLine))
                    {
                        // Groups 0 to 5 are year, month, day, hour, minute and second, taken as
                        // GMT; group 6 is the author and group 7 the state.
                        v.Change.TimeStampGmt = new DateTime(Parse.UserInteger(CvsProvider.infoRegex, nextLine, 0), Parse.UserInteger(CvsProvider.infoRegex, nextLine, 1), Parse.UserInteger(CvsProvider.infoRegex, nextLine, 2),
                            Parse.UserInteger(CvsProvider.infoRegex, nextLine, 3), Parse.UserInteger(CvsProvider.infoRegex, nextLine, 4), Parse.UserInteger(CvsProvider.infoRegex, nextLine, 5));
                        v.Change.Author = Parse.UserString(CvsProvider.infoRegex, nextLine, 6);
                        string revisionState = Parse.UserString(CvsProvider.infoRegex, nextLine, 7).ToLower();
                        // Only revisions whose state is "exp" (case-insensitive) are kept; for
                        // example, "dead" revisions are dropped and no longer counted.
                        if (revisionState != "exp")
                        {
                            Log.Write(LogLevel.FunctionCalls, "LoadChange: revisionState={0}", revisionState);
                            v = null;
                            --totalRevs;
                        }
                        else
                        {
                            // An empty, non-null logLines switches the parser to collecting
                            // message lines.
                            logLines = "";
                        }
                    }
                    continue;
                }
                else if (rcsFile != null)
                {
                    if (CvsProvider.workingFileRegex.IsMatch(nextLine))
                    {
                        pf = files.FindByLocalName(Parse.UserString(CvsProvider.workingFileRegex, nextLine, 0));
                        Log.Write(LogLevel.FunctionCalls, "LoadChange: ProviderFile: {0}, Local Rev: {1}",
                            pf == null ? "[null]" : pf.FullName,
                            pf == null ? "[null]" : pf.IProviderFile.LocalRevision == null ? "[nope]" : pf.IProviderFile.LocalRevision.Name);
                        // A log entry for a file that is not in the collection is skipped by
                        // resetting to the "look for RCS file" state.
                        if (pf == null)
                        {
                            thisFile = null;
                            rcsFile = null;
                            vcol = null;
                            labels = null;
                            totalRevs = 0;
                        }
                        else
                        {
                            thisFile = (CvsFile)pf.IProviderFile;
                        }
                    }
                    else if (CvsProvider.tagRegex.IsMatch(nextLine))
                    {
                        if (labels == null)
                            labels = new StringHash();
                        string name = Parse.UserString(CvsProvider.tagRegex, nextLine, 0);
                        string revision = Parse.UserString(CvsProvider.tagRegex, nextLine, 1);
                        labels[name] = revision;
                        Log.Write(LogLevel.FunctionCalls, "LoadChange: Found Tag: `{0}`=`{1}`", name, revision);
                    }
                    else if (CvsProvider.selectedRevisionsRegex.IsMatch(nextLine))
                    {
                        totalRevs = Parse.UserInteger(CvsProvider.selectedRevisionsRegex, nextLine, 0);
                        Log.Write(LogLevel.FunctionCalls, "LoadChange: Total Revisions: {0}", totalRevs);
                        vcol = new ProviderFileVersionCollection();
                        // A file with no selected revisions contributes nothing, and the parser
                        // returns to looking for the next "RCS file:" line.
                        if (totalRevs <= 0)
                        {
                            thisFile = null;
                            rcsFile = null;
                            vcol = null;
                            labels = null;
                        }
                    }
                    continue;
                }
                else if (CvsProvider.rcsFileRegex.IsMatch(nextLine))
                {
                    rcsFile = FileSystem.NormalizePath(Parse.UserString(CvsProvider.rcsFileRegex, nextLine, 0));
                    Log.Write(LogLevel.FunctionCalls, "LoadChange: RCS File: {0} -> {1}", Parse.UserString(CvsProvider.rcsFileRegex, nextLine, 0), rcsFile);
                    continue;
                }
            }
            // Files that got no history from the log still receive an update call, with null
            // versions.
            foreach (ProviderFile f in files)
            {
                if (f.Versions == null)
                {
                    f.ProviderUpdateVersions(null, CvsRevision.Local);
                }
            }
        }

        /// <summary>
        /// Local-only history: each file's "&lt;name&gt;,v" in the repository directory is parsed
        /// and a synthetic Entries record is built for it. Missing RCS files are skipped silently,
        /// and unparsable ones are logged and skipped.
        /// </summary>
        internal void UpdateVersionsFromRepository(ProviderFileCollectionReadOnly files, DirectoryInfo repoDir, IProgressProvider progress)
        {
            Log.Write(LogLevel.FunctionCalls, "UpdateVersionsFromRepository: {0} files in {1}", files.Count, repoDir);

            foreach (ProviderFile pf in files)
            {
                Log.Write(LogLevel.FunctionCalls, "Update RCS: {0}", pf.IProviderFile.FullName);
                CvsFile uf = (CvsFile)pf.IProviderFile;
                FileInfo rcsFile = new FileInfo(FileSystem.Combine(repoDir.FullName, uf.Name) + ",v");
                Log.Write(LogLevel.FunctionCalls, "\trcsPath: {0}", rcsFile);

                if(!rcsFile.Exists) {
                    continue;
                }
                RcsFile rcs;
                try
                {
                    rcs = new RcsFile(rcsFile, true);
                }
                catch (Exception ee)
                {
                    Log.Write(LogLevel.Warning, "Error parsing RCS file: {0}", ee.ToString());
                    continue;
                }
                // The synthetic entry points at the head revision with no sticky tag, and "kb"
                // marks binary files.
                CvsEntries.Entry e;
                e.Date = DateTime.UtcNow;
                e.Flags = rcs.IsBinary ? "kb" : "";
                e.Tag = String.Empty;
                e.Revision = rcs.HeadRevision;
                e.FileName = uf.Name;
                e.State = ProviderFileState.Normal;
                uf.SetEntry(e);

                pf.ProviderUpdateVersions(rcs.GetVersions(pf), CvsRevision.Local);
                Log.Write(LogLevel.FunctionCalls, "\trcsFile parsed; {0} versions", pf.Versions.Count);
            }
        }

        /// <summary>
        /// The commit message goes to a temporary file passed with -F, which avoids quoting it on
        /// the command line. With CommitUnmodifiedFiles, -f forces unchanged files to be committed
        /// too.
        /// </summary>
        public void Commit(ProviderFileCollectionReadOnly files, CommitParameters commitParms, IProgressProvider progress)
        {
            string logFile = TemporaryFiles.GetTemporaryPath("txt");
            Streams.WriteFile(logFile, commitParms.Comment);
            try
            {
                string command = commitParms.CommitUnmodifiedFiles ?
                    String.Format(@"commit -f -F ""{0}""", logFile) :
                    String.Format(@"commit -F ""{0}""", logFile);
                using (CvsClientProcessStream cps = new CvsClientProcessStream(CvsClientProcessStream.GlobalOption.ReadWriteQuiet, _connection, command, files, false, false, true))
                {
                    // The process must exit before ExitCode is read; a nonzero code throws with
                    // all of stderr.
                    cps.WaitForProcessExit();
                    if (cps.ExitCode != 0)
                        throw new Exception("CVS client error:\n\n" + cps.StderrReader.ReadToEnd());
                }
            }
            finally
            {
                // The temporary message file is removed whether or not the commit succeeded, and
                // errors while deleting it are ignored.
                try { File.Delete(logFile); }
                catch { }
            }
        }

        /// <summary>
        /// Reverts by deleting the local copies first, waiting up to 10 seconds for locks. If any
        /// deletion fails, no cvs command runs.
        /// </summary>
        public void Revert(ProviderFileCollectionReadOnly files)
        {
            if (!FileSystem.DeleteWithWait(files.GetLocalPaths(), TimeSpan.FromSeconds(10.0)))
                throw new ApplicationException("Couldn't revert some CVS files.\n\nFiles might be locked by editors or other development tools.");
            ProviderFileCollection addThese = new ProviderFileCollection();
            ProviderFileCollection revertThese = new ProviderFileCollection();
            foreach (ProviderFile uf in files)
            {
                // Files in the Deleting state get "cvs add" again, which undoes the scheduled
                // removal. All others get "cvs up", which restores them from the repository.
                if (uf.State == ProviderFileState.Deleting)
                    addThese.Add(uf);
                else
                    revertThese.Add(uf);
            }
            if (addThese.Count > 0)
            {
                using (CvsClientProcessStream cps = new CvsClientProcessStream(CvsClientProcessStream.GlobalOption.ReadWriteQuiet, _connection, "add", addThese, false, false, true))
                {
                    cps.WaitForProcessExit();
                    if (cps.ExitCode != 0)
                        throw new ApplicationException("CVS client error (cvs add):\n\n" + cps.StderrReader.ReadToEnd());
                }
            }
            if (revertThese.Count > 0)
            {
                using (CvsClientProcessStream cps = new CvsClientProcessStream(CvsClientProcessStream.GlobalOption.ReadWriteQuiet, _connection, "up", revertThese, false, false, true))
                {
                    cps.WaitForProcessExit();
                    if (cps.ExitCode != 0)
                        throw new ApplicationException("CVS client error (cvs up):\n\n" + cps.StderrReader.ReadToEnd());
                }
            }
        }

        /// <summary>
        /// Schedules files with "cvs add" or "cvs delete -f"; with -f, the working files are
        /// removed as well. Normal and any other state do nothing.
        /// </summary>
        public void MarkForActivity(ProviderFileCollectionReadOnly files, ProviderFileState state, IChangeList changeList, IProgressProvider progress)
        {
            switch (state)
            {
                case ProviderFileState.Adding:
                    {
                        using (CvsClientProcessStream cps = new CvsClientProcessStream(CvsClientProcessStream.GlobalOption.ReadWriteQuiet, _connection, "add", files, false, false, true))
                        {
                            cps.WaitForProcessExit();
                            if (cps.ExitCode != 0)
                                throw new ApplicationException("CVS client error:\n\n" + cps.StderrReader.ReadToEnd());
                        }
                        break;
                    }
                case ProviderFileState.Deleting:
                    {
                        using (CvsClientProcessStream cps = new CvsClientProcessStream(CvsClientProcessStream.GlobalOption.ReadWriteQuiet, _connection, "delete -f", files, false, false, true))
                        {
                            cps.WaitForProcessExit();
                            if (cps.ExitCode != 0)
                                throw new ApplicationException("CVS client error:\n\n" + cps.StderrReader.ReadToEnd());
                        }
                        break;
                    }
                case ProviderFileState.Normal:
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs one update per directory. For example, overwrite with non-recursive gives "update
        /// -C -d -l ", where -C discards local changes and -d creates new directories.
        /// </summary>
        public void BringUpToDate(string[] directories, bool recursive, bool overwriteLocalChanges, IProgressProvider progress)
        {
            foreach (string s in directories)
            {
                string command = String.Format("update {0} -d {1} ", overwriteLocalChanges ? "-C" : "", recursive ? "-R" : "-l");
                using (CvsClientProcessStream cps = new CvsClientProcessStream(CvsClientProcessStream.GlobalOption.ReadWriteQuiet, _connection, command, s, false, true, true))
                {
                    // Stdout is read to the end before waiting for exit, so the child is not
                    // blocked on a full output pipe.
                    Log.Write(LogLevel.FunctionCalls, "{0}:\r\n{1}", command, cps.StdoutStreamReader.ReadToEnd());
                    cps.WaitForProcessExit();
                    if (cps.ExitCode != 0)
                        throw new Exception("CVS client error:\n\n" + cps.StderrReader.ReadToEnd());
                }
            }
        }

        /// <summary>
        /// In cvs log output, dashed lines separate revisions and equals-sign lines end a file's
        /// entry; both close a pending message.
        /// </summary>
        static bool IsSeparator(string line)
        {
            return line.StartsWith("---------") || line.StartsWith("=========");
        }

        /// <summary>
        /// Finds user names for local repositories. It tries CVSROOT/passwd first, then, only when
        /// forced, the authors of every ",v" file. It returns null when nothing is found or the
        /// protocol is not local.
        /// </summary>
        public StringCollection GetUserList(bool force, IProgressProvider progress)
        {
            Log.Write(LogLevel.FunctionCalls, "CvsProvider.GetUserList( {0} ), protocol={1}", force, _connection.Protocol);
            if (_connection.Protocol == "local")
            {
                try
                {
                    FileInfo f = new FileInfo(FileSystem.Combine(FileSystem.Combine(_connection.ModulePath, "CVSROOT"), "passwd"));
                    if (f.Exists)
                    {
                        StringCollection results = new StringCollection();
                        foreach (string s in Streams.ReadFileAsLines(f.FullName))
                        {
                            // A user is the text before the first colon; lines with no colon, or
                            // that start with one, are skipped.
                            if (s.IndexOf(':') > 0)
                                results.Add(s.Substring(0, s.IndexOf(':')));
                        }
                        // An empty passwd result falls through to the repository scan.
                        if (results.Count > 0)
                            return results;
                    }
                }
                catch (Exception e)
                {
                    Log.Write(LogLevel.Warning, "Error scanning passwd file for CVS users: " + e.ToString());
                }
            }

            // We'll scan the repo for users if:
            //
            // - we have local access to the root directory, and
            // - forced to by the caller.
            // 
            // Scanning repositories with many or large files is painfully slow,
            // so the passwd file above is tried first.
            if (_connection.Protocol == "local")
            {
                if (force)
                {
                    FileSystem.FileEnumerator fe = FileSystem.GetEnumerator(_connection.ModulePath, "*,v");
                    Set users = new Set();
                    while (fe.MoveNext())
                    {
                        if (progress != null)
                            progress.Activity = String.Format("Found {0} users in {1} files\nscanning: {2}", users.Count, fe.NumFilesSoFar, fe.Current);
                        RcsFile r;
                        try
                        {
                            r = new RcsFile(new FileInfo(fe.Current.ToString()), false);
                        }
                        catch (Exception ex)
                        {
                            Log.Write(LogLevel.Warning, "Error parsing RCS file: {0}", ex.ToString());
                            continue;
                        }
                        // Authors from all parsed RCS files are merged into one set, so each name
                        // appears once.
                        users.AddSet(r.Authors);
                    }
                    if (users.Count > 0)
                        return Transform.SetToStringCollection(users);
                }
            }
            return null;
        }



        /// <summary>
        /// Captures the repository path from the "RCS file:" header of each log entry.
        /// </summary>
        static Regex rcsFileRegex = new Regex(@"^RCS file:\s+(.+)", RegexOptions.Compiled);
        static Regex workingFileRegex = new Regex(@"^Working file:\s+(.+)", RegexOptions.Compiled);
        /// <summary>
        /// Captures the count after "selected revisions:", which is the number of revision blocks
        /// that follow for the file.
        /// </summary>
        static Regex selectedRevisionsRegex = new Regex(@".+selected\s+revisions: ([0-9]+).*", RegexOptions.Compiled);
        static Regex revisionRegex = new Regex(@"^revision\s+(" + CvsRevision.RevisionRegex + @").*", RegexOptions.Compiled);
        /// <summary>
        /// Matches a revision's date line. \D accepts any separator between date parts, [^;]*
        /// allows a time-zone suffix, and the last group keeps the rest of the line.
        /// </summary>
        static Regex infoRegex = new Regex(@"date:\s+([0-9]{4})\D([0-9]{2})\D([0-9]{2})\s+([0-9]{2}):([0-9]{2}):([0-9]{2})[^;]*;\s+author:\s+([^;]+);\s+state:\s+([^;]+);(.*)$", RegexOptions.Compiled);
        static Regex lineDeltaRegex = new Regex(@".*?\s+lines:\s+\+(\d+)\s+\-(\d+).*$", RegexOptions.Compiled);
        /// <summary>
        /// Matches the indented "name: revision" lines listed under a file's symbolic names.
        /// </summary>
        static Regex tagRegex = new Regex(@"^\s+([^:]+):\s+(" + CvsRevision.RevisionRegex + @")$", RegexOptions.Compiled);
    }
}
