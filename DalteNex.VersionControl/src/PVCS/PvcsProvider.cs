/*
 * Exposes PVCS through the provider interfaces by passing path mapping, existence checks and
 * enumeration to a PvcsConnection held in one field, and by building a PVCS "Put" command for
 * check-ins. The Connection setter must run before any member that reads that field, since those
 * members dereference it directly. Metadata loading does not query history: it gives every file
 * one version, number 1, tied to a single placeholder change. Names, root path, thread count and
 * history flags are fixed values.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using DalteNex.Util;

namespace DalteNex.VersionControl.PVCS
{
    /// <summary>
    /// Provides access to PVCS files.
    /// </summary>
    public sealed class PvcsProvider : IProviderCanBeLocal, IProviderInteractive, IProvider
    {
        #region Fields
        /// <summary>
        /// Stays null until the Connection setter runs; every delegating member below reads it.
        /// </summary>
        private PvcsConnection _connection = null;
        #endregion

        #region Public Properties - IProvider members
        public string Name
        {
            get
            {
                return "PVCS";
            }
        }

        public string NameToken
        {
            get
            {
                return "pvcs";
            }
        }

        public IConnectionEditor ConnectionEditor
        {
            get
            {
                return new PvcsConnectionUI();
            }
        }

        public int NumWorkerThreads
        {
            get
            {
                // This number is a bit arbitrary, but formally, PVCS is a
                // client/server application, so it should be running multiple
                // worker threads.
                return 10;
            }
        }

        public bool HasCompleteHistory
        {
            get
            {
                return false;
            }
        }

        public bool changeIDsAreMeaningful
        {
            get
            {
                return false;
            }
        }
        public IProviderConnectionParameters Connection
        {
            get
            {
                return _connection;
            }
            set
            {
                // The cast throws InvalidCastException if value is another
                // IProviderConnectionParameters type; a null value is stored as null.
                _connection = (PvcsConnection)value;
            }
        }

        public IProviderFile CreateIProviderFile(string serverPath)
        {
            // Each call builds a new PvcsFile bound to whatever connection is current at that
            // moment.
            return new PvcsFile(_connection, serverPath);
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
            get
            {
                return _connection.ControlledLocalPaths;
            }
        }
        public string ServerRootPath
        {
            get
            {
                return "/";
            }
        }

        public bool PathExists(string serverPath)
        {
            return _connection.PathExists(serverPath);
        }

        public IEnumerator EnumerateServerPaths(string serverRootPath, bool recursive, bool includeDirectories, bool includeFiles, DateTime earliestTime, DateTime latestTime)
        {
            // The second argument is always true, and earliestTime and latestTime are not
            // forwarded, so the result is not filtered by time here.
            return _connection.EnumerateServerPaths(serverRootPath, true, recursive, includeDirectories, includeFiles).GetEnumerator();
        }

        public StringCollection GetCheckedOutServerPaths(StringCollection serverDirsRecursive, StringCollection serverDirsNonRecursive, IProgressProvider progress)
        {
            return null;
        }

        public void LoadProviderFileMetaDataInDirectory(ProviderFileCollectionReadOnly files, string serverDirectory, IProgressProvider progress)
        {
            //
            // Setup the change object that we will associate with each of the versions of the files
            //
            Change change = new Change();
            // All files in this call share this one Change instance, so changing it later affects
            // every version built below.
            change.Author = "Unknown";
            change.Id = 4;
            change.Message = "Last version checked into version control";
            // Computed once per call, so every file gets the same time: thirty minutes before now,
            // in UTC.
            change.TimeStampGmt = DateTime.UtcNow.AddMinutes(-30);

            foreach (ProviderFile pf in files)
            {
                // Each file's version list is replaced by a one-element collection holding version
                // 1, with PvcsVersionNumber.Local passed as the second argument.
                pf.ProviderUpdateVersions(new ProviderFileVersionCollectionReadOnly(new ProviderFileVersion(pf, new PvcsVersionNumber(1), change)), PvcsVersionNumber.Local);
            }
        }

        public void LoadProviderFileVersionsInDirectory(ProviderFileCollectionReadOnly files, string serverDirectory, IProgressProvider progress)
        {
        }

        public StringCollection GetUserList(bool force, IProgressProvider progress)
        {
            StringCollection users = new StringCollection();
            // The single name matches the Author given to the placeholder change in
            // LoadProviderFileMetaDataInDirectory.
            users.Add("Unknown");
            return users;
        }
        #endregion

        #region Public Methods - IProvider members
        public void Commit(ProviderFileCollectionReadOnly files, CommitParameters commitParms, IProgressProvider progress)
        {
            //
            // Write the comment to a temporary file
            //
            string commentFileName = TemporaryFiles.GetTemporaryPath("txt");
            // The comment goes to a file rather than onto the command line; the "-m@" argument
            // below refers to this path.
            Streams.WriteFile(commentFileName, commitParms.Comment);

            //
            // Create a Command that will check in all of the files
            //
            PvcsCommand cmd = new PvcsCommand("Put");
            cmd.Arguments.Add("-yf");
            // The "-l" flag is added only when the caller asks to keep the files checked out.
            if (commitParms.LeaveCheckedOut)
            {
                cmd.Arguments.Add("-l");
            }

            cmd.Arguments.Add("-ym");
            // The path is escaped so that spaces or special characters in the temporary file name
            // survive command-line parsing.
            cmd.Arguments.Add("-m@" + Transform.EscapeForCommandLine(commentFileName));
            // Every file goes into this one command, which is then wrapped in a one-element
            // command collection for the connection to run.
            cmd.Files.AddRange(files);

            _connection.ExecuteClientString(new PvcsCommandCollection(cmd));
        }

        public void Revert(ProviderFileCollectionReadOnly files)
        {
        }

        public void MarkForActivity(ProviderFileCollectionReadOnly files, ProviderFileState state, IChangeList changeList, IProgressProvider progress)
        {
        }

        public void BringUpToDate(string[] directories, bool recursive, bool overwriteLocalChanges, IProgressProvider progress)
        {
            // Callers always get NotImplementedException from this method.
            throw new NotImplementedException("SimpleLocalProviderBase.BringUpToDate() not yet implemented");
        }

        #endregion
    }
}
