/*
 * Wraps one version-control back end (an IProvider) and puts two caches of server file metadata in
 * front of it, one keyed by directory and one by single file. It also keeps the static registry of
 * known providers, which is stored in an encrypted file and loaded lazily. A typical request maps
 * a local path to server paths through the local-capable interface, then confirms the path exists
 * with PathExists. PathExists checks the cached listings first, then the disk, then the provider.
 * GetServerFile then reads an ObjectCache whose factory delegates enumerate the server and
 * batch-load metadata. Shared state includes the static _providers list (locked on itself), the
 * product-wide multi-path flag, the mount-point map and the cached IProvider instances.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DalteNex.GuiUtil;
using DalteNex.Util;
using DalteNex.VersionControl.ClearCase;

namespace DalteNex.VersionControl
{
    //--------------------------------------------------------------------
    /// <summary>
    /// Wraps calls to IProvider with intelligent caching.
    /// </summary>
    [Serializable]
    public class Provider : ISerializable
    {
        /// <summary>
        /// Three display labels in a fixed order for callers that offer a choice; nothing else in
        /// this class refers to the array.
        /// </summary>
        public static string[] CommitUnmodifiedFileBehaviorActions = new string[] { 
			"commit normally", "revert; un-checkout", "leave checked out"
		};

        /// <summary>
        /// The wrapped back end, assigned once in Init, which refuses it unless its Connection is
        /// non-null. Represents, ToString and most methods depend on that.
        /// </summary>
        private IProvider _iProvider;
        /// <summary>
        /// Each of these capability views is non-null only when _iProvider implements that
        /// interface. Methods test them for null instead of casting again, and return null or false
        /// when the capability is absent.
        /// </summary>
        private IProviderLocalDriven _iProviderLocalDriven;
        private IProviderInteractive _iProviderInteractive;
        private IProviderCanBeLocal _iProviderLocal;
        private IProviderSupportsLabels _iProviderSupportsLabels;
        /// <summary>
        /// Shared counter for instance ids, starting at 1. An instance keeps -1 until Init assigns
        /// the next value, and the id appears in ToString as "[id:name]".
        /// </summary>
        private static int _next_id = 1;
        private int _id = -1;
        /// <summary>
        /// Worker pool named "ProviderPool", sized by the wrapped provider's NumWorkerThreads. Init
        /// creates it before the connection check.
        /// </summary>
        internal ThreadPool ThreadPool;
        /// <summary>
        /// Keyed by server directory path. Each entry is a CacheObject listing every file the
        /// provider enumerates in that directory. PathExists, NumControlledServerPaths and the
        /// multi-file branch of GetServerFile all read it under a lock on this object.
        /// </summary>
        private ObjectCache _cacheServerDirectories;
        /// <summary>
        /// Keyed by single server file path. Each entry is a CacheObject holding at most one file,
        /// which the single-file branch of GetServerFile reads under a lock on this object.
        /// </summary>
        private ObjectCache _cacheServerFiles;
        /// <summary>
        /// Shared by every instance: maps paths as seen by the server to locally mounted paths.
        /// Null or an empty map means MapServerLocalToMountedLocal returns its input unchanged.
        /// </summary>
        internal static PathMap _serverLocalToMappedLocal = null;
        /// <summary>
        /// The known-provider registry. Init adds every interactive provider to it, KnownProviders
        /// fills it from disk when it is empty, and ReloadPreferences and RemoveProvider shrink it.
        /// Most access locks on the collection itself.
        /// </summary>
        private static ProviderCollection _providers = new ProviderCollection();

        //--------------------------------------------------------------------
        static Provider()
        {
            // Registers this assembly so that Introspection can later find the IProvider
            // implementations inside it; the IProviders property depends on this.
            Introspection.AddAssembly(Assembly.GetExecutingAssembly());
            // After a product change, ReloadPreferences clears every cache and empties the
            // registry, so the next KnownProviders read reloads it under the new preferences.
            Product.ProductChanged += new EventHandler(ReloadPreferences);
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Creates a new Provider.
        /// </summary>
        public Provider(IProvider iProvider)
        {
            // All set-up lives in Init so that the deserialization constructor can run the same
            // steps after it rebuilds the IProvider.
            Init(iProvider);
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Checks that the connection is valid somehow, and then assigns a
        /// provider object to it.
        /// </summary>
        private void Init(IProvider iProvider)
        {
            // Created before the connection check, so the pool exists even when the exception
            // below ends construction.
            this.ThreadPool = new ThreadPool("ProviderPool", iProvider.NumWorkerThreads, 0);
            // A null connection would break Represents, which calls Connection.Equals, and the
            // registry lookups that rely on it, so it is rejected up front.
            if (iProvider.Connection == null)
            {
                throw new ApplicationException("Cannot have an unconnected IProvider in Provider object");
            }
            _iProvider = iProvider;
            // The id is assigned before the trace call so that ToString in the log already shows
            // it. Successive successful Inits give 1, 2, 3 and so on.
            _id = _next_id++;
            // The trace formats Name, which calls into the wrapped provider. Any exception it
            // raises is swallowed so that logging cannot stop construction.
            try
            {
                Log.Trace("Init Provider: {0} {1}", this, Name);
            }
            catch
            {
            }
            // Capability casts are done once here; after that, every capability test in the class
            // is a simple null check on these fields.
            if (_iProvider is IProviderLocalDriven) _iProviderLocalDriven = (IProviderLocalDriven) _iProvider;
            if (_iProvider is IProviderInteractive) _iProviderInteractive = (IProviderInteractive) _iProvider;
            if (_iProvider is IProviderCanBeLocal) _iProviderLocal = (IProviderCanBeLocal) _iProvider;
            if (_iProvider is IProviderSupportsLabels) _iProviderSupportsLabels = (IProviderSupportsLabels)_iProvider;
            // Both caches take their capacity from the current product's ProviderFileCacheSize. On
            // a miss, ObjectCache calls the delegate with the Sender the caller set and the
            // requested key.
            _cacheServerDirectories = new ObjectCache(
                Product.Current.ProviderFileCacheSize, new ObjectCache.CreateFromKeyDelegate(CreateCacheObjectFromDirectory));
            _cacheServerFiles = new ObjectCache(
                Product.Current.ProviderFileCacheSize, new ObjectCache.CreateFromKeyDelegate(CreateCacheObjectFromFile));
            Log.Write(LogLevel.TranscriptImportant, "Provider Cache Size: {0}", Product.Current.ProviderFileCacheSize);
            // Only interactive providers are registered. A non-interactive wrapper still works on
            // its own, but KnownProviders and the static lookups will not see it.
            if (_iProviderInteractive != null)
            {
                _providers.Add(this);
            }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Returns the name of this Provider as defined in IProvider.
        /// </summary>
        public string Name
        {
            get
            {
                return _iProvider.Name;
            }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Returns the name token of this Provider as defined in IProvider.
        /// </summary>
        public string NameToken
        {
            get
            {
                return _iProvider.NameToken;
            }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Returns true if this provider has labels.
        /// </summary>
        public bool HasLabels
        {
            get
            {
                // True exactly when the wrapped object implements IProviderSupportsLabels; nothing
                // is asked of the server.
                return _iProviderSupportsLabels != null;
            }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Returns the IProvider object wrapped by this Provider.
        /// </summary>
        public IProvider IProvider
        {
            get
            {
                return _iProvider;
            }
        }

        /// <summary>
        /// Lets other classes in the assembly reach the local-mapping capability; null when the
        /// wrapped provider cannot map to local disk.
        /// </summary>
        internal IProviderCanBeLocal IProviderLocal
        {
            get
            {
                return _iProviderLocal;
            }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Returns the connection of thie provider.
        /// </summary>
        public IProviderConnectionParameters Connection
        {
            get
            {
                return _iProvider.Connection;
            }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Returns true if this Provider object "represents" this type of
        /// IProvider, and this particular IProvider connection.
        /// </summary>
        internal bool Represents(Type iProviderType, IProviderConnectionParameters conn)
        {
            // Compares the exact runtime type, not assignability, so a subclass of iProviderType
            // does not count. The connection must be equal by its own Equals.
            // ProviderFromConnection uses this to reuse an existing provider instead of creating a
            // duplicate.
            return _iProvider.GetType() == iProviderType && _iProvider.Connection.Equals(conn);
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Enumerates paths on the server, calling EnumerateServerPaths on
        /// the contained IProvider.
        /// </summary>
        /// <param name="serverRootPath">the root path to search</param>
        /// <param name="recursive">true if should search recursively</param>
        /// <param name="includeDirectories">true if should include
        /// directories in results</param>
        /// <param name="includeFiles">true if should include files in
        /// results</param>
        /// <returns>enumerator</returns>
        public IEnumerator EnumerateServerPaths(string serverRootPath, bool recursive, bool includeDirectories, bool includeFiles)
        {
            // Passing MinValue and MaxValue to the wrapped call means no date filtering.
            Log.Write(LogLevel.TraceMore, "Enumerating {0} in {1} recursive={2}, dirs={3}, files={4}", serverRootPath, this, recursive, includeDirectories, includeFiles);
            // The flag is a field of the shared product object. This overload sets it true and the
            // date-ranged overload sets it false, so whichever ran last decides it for every
            // caller, not just this provider.
            if (Product.Current.Id == ProductId.DalteNex)
            {
                ((DalteNexServer)Product.Current)._multiPathCaching = true;
            }
            return _iProvider.EnumerateServerPaths(serverRootPath, recursive, includeDirectories, includeFiles, DateTime.MinValue, DateTime.MaxValue);
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Enumerates paths on the server, calling EnumerateServerPaths on
        /// the contained IProvider.
        /// </summary>
        /// <param name="serverRootPath">the root path to search</param>
        /// <param name="earliestDate">date beyond which to exclude modified files</param>
        /// <param name="latestDate">date prior to which to exclude modified files</param>
        /// <returns>enumerator</returns>
        public IEnumerator EnumerateServerPaths(string serverRootPath, DateTime earliestDate, DateTime latestDate)
        {
            Log.Write(LogLevel.TraceMore, "Enumerating {0} in {1} from {2} to {3}", serverRootPath, this, earliestDate, latestDate);
            if (Product.Current.Id == ProductId.DalteNex)
            {
                ((DalteNexServer)Product.Current)._multiPathCaching = false;
            }
            // The date-ranged form is always recursive and lists files only, never directories.
            return _iProvider.EnumerateServerPaths(serverRootPath, true, false, true, earliestDate, latestDate);
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Maps a path on the server into a local disk path (calls
        /// MapServerPathToLocalPath).
        /// </summary>
        /// <param name="serverPath"></param>
        /// <returns></returns>
        public string MapServerPathToLocalPath(string serverPath)
        {
            // Returns null when the wrapped provider cannot map to disk, and likewise when the
            // provider itself yields null. GetDiskFile and PathExists both rely on that.
            if (_iProviderLocal == null) return null;
            return _iProviderLocal.MapServerPathToLocalPath(serverPath);
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Determines if the given path exists in the server (PathExists
        /// is called on the contained IProvider if needed).
        /// </summary>
        /// <param name="serverPath">the path to check for existance</param>
        /// <param name="fast">if true, then only use the local mapping to
        /// determine existance (don't ask provider unless local mapping
        /// exists).  If true, then could possibly return true erroneously.</param>
        /// <returns>true if exists, false if not.</returns>
        public bool PathExists(string serverPath, bool fast)
        {
            // The prefix test ignores case through ToLower. For a root "//depot", the path
            // "//Depot/a" passes this check, while a path under another root returns false without
            // any server call.
            if (!serverPath.ToLower().StartsWith(ServerPathRoot.ToLower()))
            {
                // If it's not even in the server path root, to hell with it.
                return false;
            }
            // Exact, case-sensitive equality. A root spelled in different case is not caught here
            // and goes on to the checks below.
            if (serverPath == ServerPathRoot)
            {
                // The root always exists.
                return true;
            }
            // The parent is computed outside the lock because it needs no cached state.
            string parentPath = FileSystem.GetParentPath(serverPath);
            // The same lock guards this cache in GetServerFile and NumControlledServerPaths.
            // Sender must not change between being set and being used by Get.
            lock (_cacheServerDirectories)
            {
                // If we've already cached this path, then it certainly exists.
                if (_cacheServerDirectories.Contains(serverPath))
                {
                    return true;
                }

                // If we haven't cached this path, but we've cached a parent
                // directory, then well go through providerFiles in the
                // parent directory and see if we can see an entry with a
                // matching server path.
                if (_cacheServerDirectories.Contains(parentPath))
                {
                    _cacheServerDirectories.Sender = this;
                    CacheObject co = (CacheObject)_cacheServerDirectories.Get(parentPath);
                    ProviderFile providerFile = co._files.FindByServerPath(serverPath);
                    // An entry counts as existing only when its type is greater than
                    // DirectoryEmpty in the enum's order. An entry found with a lower type gives
                    // false.
                    return providerFile != null && providerFile.Type > ProviderFileType.DirectoryEmpty;
                }
            }

            // Do simple and quick check -- map the path to local path and see if
            // it exists on disk.
            string localPath = MapServerPathToLocalPath(serverPath);
            if (localPath != null)
            {
                if (fast)
                {
                    if (File.Exists(localPath) || Directory.Exists(localPath))
                    {
                        return true;
                    }
                }
            }

            if (fast)
            {
                // We don't know, but since the only way would called us was because they
                // want to save time, we'll just return true.
                return true;
            }

            Log.Write(LogLevel.TraceMore, "PathExists(`{0}`) -> asking IProvider {1}", serverPath, this);
            // Only non-fast calls whose parent directory is not cached get this far, so the
            // expensive server query is the last resort.
            return _iProvider.PathExists(serverPath);
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// A really dumb and slow way to implement PathExists on a provider,
        /// if the provider doesn't really support the functionality.
        /// </summary>
        public static bool PathExistsImplementationByEnumerateServerPaths(IProvider iProvider, string serverPath)
        {
            // For "//depot/a/b.txt", toFind is "b.txt". The parent directory is listed without
            // recursion, including both files and directories.
            string parentPath = FileSystem.GetParentPath(serverPath);
            string toFind = Path.GetFileName(serverPath);
            Log.Write(LogLevel.TraceMore, "PathExists(`{0}`) -> enumerating in `{1}` for `{2}`", serverPath, parentPath, toFind);
            // Any exception from the enumeration is swallowed, and the method returns false, as it
            // does when nothing matches.
            try
            {
                IEnumerator en = iProvider.EnumerateServerPaths(parentPath, false, true, true, DateTime.MinValue, DateTime.MaxValue);
                while (en.MoveNext())
                {
                    Log.Write(LogLevel.TraceMore, "     trying `{0}`", en.Current.ToString());
                    // The comparison is on the last name segment only and is case-sensitive
                    // ordinal equality, so "B.txt" does not match "b.txt".
                    if (Path.GetFileName(en.Current.ToString()) == toFind)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        //--------------------------------------------------------------------
        public string ServerPathRoot
        {
            get
            {
                return _iProvider.ServerRootPath;
            }
        }

        //--------------------------------------------------------------------
        public override string ToString()
        {
            // Produces "[id:name]", for example "[3:SomeName]" for the third provider initialised;
            // the log lines throughout the class use this form.
            return string.Format("[{1}:{0}]", Name, _id);
        }

        //--------------------------------------------------------------------
        public static ChangeListCollection GetAllChangeLists()
        {
            // Stays null when no known provider returns a list, so callers see null rather than an
            // empty collection. Providers without change-list support add nothing.
            ChangeListCollection ret = null;
            foreach (Provider provider in KnownProviders)
            {
                ChangeListCollection providerLists = provider.GetChangeLists();
                if (providerLists != null)
                {
                    if (ret == null)
                    {
                        ret = new ChangeListCollection();
                    }
                    ret.AddRange(providerLists);
                }
            }
            return ret;
        }



        //--------------------------------------------------------------------
        /// <summary>
        /// Returns a ChangeListCollection of all current change lists
        /// on this provider.
        /// </summary>
        public ChangeListCollection GetChangeLists()
        {
            // Null signals that change lists are not supported at all, which callers can tell
            // apart from an empty collection.
            if (_iProvider is IProviderChangeLists)
            {
                return ((IProviderChangeLists)_iProvider).GetChangeLists();
            }
            else
            {
                return null;
            }
        }

        //--------------------------------------------------------------------
        public bool SupportsOldChangeLists
        {
            // Both conditions are needed: the interface must be implemented, and the
            // implementation must also report that old lists are supported.
            get { return (_iProvider is IProviderChangeLists && ((IProviderChangeLists)_iProvider).SupportsGetOldChangeList); }
        }

        //--------------------------------------------------------------------
        public static ProviderCollectionReadOnly KnownProvidersSupportingOldChangeLists
        {
            get
            {
                // Builds a filtered copy of the registry as it is at this moment. Providers added
                // later do not appear in the returned collection.
                ProviderCollection ret = new ProviderCollection();
                foreach (Provider provider in KnownProviders)
                {
                    if (provider.SupportsOldChangeLists)
                    {
                        ret.Add(provider);
                    }
                }
                return ret;
            }
        }

        //--------------------------------------------------------------------
        public IChangeList GetOldChangeList(string id)
        {
            // Guarded by the same test as SupportsOldChangeLists, so the cast on the next line
            // cannot fail.
            if (!SupportsOldChangeLists) throw new NotSupportedException(this + " GetOldChangeList()");
            return ((IProviderChangeLists)_iProvider).GetOldChangeList(id);
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Returns a string array of job names (if the underlying provider
        /// supports IProviderChangeJobs).
        /// </summary>
        public string[] JobStatuses
        {
            get
            {
                // Null when the provider has no job capability, as with GetChangeJobs below.
                if (_iProvider is IProviderChangeJobs)
                {
                    return ((IProviderChangeJobs)_iProvider).GetJobStatuses();
                }
                else
                {
                    return null;
                }
            }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Returns a ChangeJobCollection of all current change jobs
        /// on this provider.
        /// </summary>
        public ChangeJobCollection GetChangeJobs()
        {
            if (_iProvider is IProviderChangeJobs)
            {
                return ((IProviderChangeJobs)_iProvider).GetChangeJobs();
            }
            else
            {
                return null;
            }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Returns a string collection of all current user names.
        /// </summary>
        public StringCollection GetUserList()
        {
            // Passes false and no progress sink. The two-argument overload passes true and falls
            // back to scanning history when the provider returns null.
            return _iProvider.GetUserList(false, null);
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Returns a string collection of all current user names in
        /// the given paths on the server.
        /// </summary>
        /// <param name="serverPaths">list of server paths to search, or null to search everything</param>
        /// <param name="progress">progress provider for user feedback</param>
        /// <returns>a string collection of all available user names</returns>
        public StringCollection GetUserList(ICollection serverPaths, IProgressProvider progress)
        {
            // The provider is asked first. Any non-null list is returned as it is, even an empty
            // one, and only null leads to the history scan below.
            StringCollection providerList = _iProvider.GetUserList(true, progress);
            if (providerList != null)
            {
                return providerList;
            }
            Set users = new Set();
            // A null or empty path list means scanning the whole tree from the provider's root.
            if (serverPaths == null || serverPaths.Count == 0)
            {
                serverPaths = new string[] { _iProvider.ServerRootPath };
            }
            foreach (string serverPath in serverPaths)
            {
                // Recursive, files only. As a side effect this also sets the product's multi-path
                // flag through EnumerateServerPaths.
                IEnumerator enumServerPaths = EnumerateServerPaths(serverPath, true, false, true);
                while (enumServerPaths.MoveNext())
                {
                    if (progress != null)
                        progress.Activity = string.Format("Found {0} users so far; now scanning:\n{1}",
                            users.Count, enumServerPaths.Current);
                    // Loads each file with versions, using the product's multi-path setting.
                    // Authors go into a Set, so an author seen in 40 versions is counted once.
                    ProviderFile pf = GetServerFile(enumServerPaths.Current.ToString(), progress);
                    if (pf != null)
                    {
                        foreach (ProviderFileVersion version in pf.Versions)
                        {
                            users.Add(version.Change.Author);
                        }
                        // The file's cached content is dropped as soon as its authors are read, so
                        // a whole-tree scan does not keep every file's content in memory.
                        pf.ClearContentCaches();
                    }
                }
            }
            // The Set is converted to a StringCollection; the order of the result follows the
            // Set's enumeration.
            return Transform.SetToStringCollection(users);
        }

        //====================================================================

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        protected Provider(SerializationInfo info, StreamingContext context)
        {
            // Only the name and the connection are stored. The provider object is rebuilt by
            // finding the IProviders entry with the same Name.
            string name = info.GetString("name");
            IProvider iProvider = null;
            foreach (IProvider ip in IProviders)
            {
                if (ip.Name == name)
                {
                    // A fresh instance of the matching type is built, so assigning the connection
                    // below does not change the shared instance cached in IProviders.
                    iProvider = (IProvider) Introspection.ConstructClass(ip.GetType());
                    break;
                }
            }
            if (iProvider == null)
            {
                // A name missing from IProviders, for example a provider that the current product
                // filters out there, throws and fails the whole deserialization.
                throw new Exception("Don't know about this provider: " + name);
            }
            {
                IProviderConnectionParameters iConnection =
                    (IProviderConnectionParameters) info.GetValue("connection", typeof(IProviderConnectionParameters));
                // The connection is set before Init because Init rejects an unconnected IProvider.
                // Init also registers interactive providers in _providers, so deserializing a
                // saved collection fills the registry as a side effect.
                iProvider.Connection = iConnection;
                Init(iProvider);
            }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Implements the ISerializable interface.
        /// The serialization only stores the IProvider's name.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The key names here must match those read by the deserialization constructor, which
            // looks the name up among unconnected IProviders (a connected plug-in answers its title).
            info.AddValue("name", ((IProvider) Introspection.ConstructClass(_iProvider.GetType())).Name);
            // The connection object is stored as it is, so its type must itself be serializable
            // for the encrypted save to succeed.
            info.AddValue("connection", _iProvider.Connection);
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Returns the provider file corresponding to the given server path
        /// in any known provider, or returns null if not found.
        /// </summary>
        public static ProviderFile FindServerFile(string serverPath, IProgressProvider progress)
        {
            // Providers are tried in registry order with a full, non-fast existence check. The
            // first that confirms the path supplies the file, even if a later provider also has
            // it.
            foreach (Provider provider in KnownProviders)
            {
                if (provider.PathExists(serverPath, false))
                {
                    return provider.GetServerFile(serverPath, progress);
                }
            }
            return null;
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Returns how many server paths in the given directory are
        /// in source control.
        /// </summary>
        public int NumControlledServerPaths(string dir)
        {
            // Reads the directory cache, so the first call for a directory enumerates it and loads
            // metadata through the provider. Later calls are answered from the cache.
            lock (_cacheServerDirectories)
            {
                _cacheServerDirectories.Sender = this;
                CacheObject co = (CacheObject)_cacheServerDirectories.Get(dir);
                return co._files.CountControlled;
            }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Returns a File object for the given server path and a list of
        /// FileVersion objects, or returns null if the path doesn't exist.
        /// This is a threadsafe function!
        /// </summary>
        /// <param name="serverPath">The server path 
        /// (e.g., //depot)</param>
        /// <param name="multi">true iff we should check entire directory for version history.</param>
        /// <param name="loadVersions">false if you do not want to load the version list</param>
        public ProviderFile GetServerFile(string serverPath, bool multi, bool loadVersions, IProgressProvider progress)
        {
            // Assumes nothing about existence, so PathExists runs before any cache access.
            return GetServerFile(serverPath, multi, loadVersions, false, progress);
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Returns a File object for the given server path and a list of
        /// FileVersion objects, or returns null if the path doesn't exist.
        /// This is a threadsafe function!
        /// </summary>
        /// <param name="serverPath">The server path 
        /// (e.g., //depot)</param>
        /// <param name="multi">true iff we should check entire directory for version history.</param>
        /// <param name="loadVersions">false if you do not want to load the version list</param>
        /// <param name="knownToExist">true iff this is already known to exist in the server</param>
        public ProviderFile GetServerFile(string serverPath, bool multi, bool loadVersions, bool knownToExist, IProgressProvider progress)
        {
            // Non-existent paths return null before the caches are touched. knownToExist skips
            // this check when the caller already has the path from the server, as
            // LoadModifiedFilesWorker does.
            if (!knownToExist && !PathExists(serverPath, false)) return null;
            Log.Trace("Loading Server File: {1} {0} (multi={2})", this, serverPath, multi);
            lock (_cacheServerFiles)
            {
                // The single-file cache serves non-multi requests. It also serves a multi request
                // for a file already cached on its own, so the request is answered without listing
                // the directory.
                if (!multi || _cacheServerFiles.Contains(serverPath))
                {
                    // Set under the lock right before Get, because the file factory casts Sender
                    // back to this Provider.
                    _cacheServerFiles.Sender = this;
                    CacheObject co = (CacheObject)_cacheServerFiles.Get(serverPath);
                    ProviderFile pf = co._files.FindByServerPath(serverPath);
                    if (Log.IsTracing)
                    {
                        Log.Trace("\tfile = {0}  |  {1}", pf == null ? "[null]" : pf.FullName, pf == null ? "[null]" : pf.LocalFile == null ? "[notlocal]" : pf.LocalFile.FullName);
                    }
                    if (loadVersions)
                    {
                        // For a single-file entry the collection holds at most that one file, so
                        // only its versions are loaded.
                        co._files.LoadVersions(progress);
                    }
                    return pf;
                }
            }
            // Multi mode loads the whole parent directory in one batch, so later requests for
            // sibling files hit the same cached entry.
            string parentPath = FileSystem.GetParentPath(serverPath);
            lock (_cacheServerDirectories)
            {
                // Progress is shown only when the directory is not cached yet, that is, when the
                // Get below will do the slow load.
                if (progress != null && !_cacheServerDirectories.Contains(parentPath))
                {
                    progress.Activity = "Loading history for files in:\n" + parentPath;
                    progress.Flush();
                }
                _cacheServerDirectories.Sender = this;
                CacheObject co = (CacheObject)_cacheServerDirectories.Get(parentPath);
                ProviderFile pf = co._files.FindByServerPath(serverPath);
                if (Log.IsTracing)
                {
                    Log.Trace("\tfile = {0}  |  {1}", pf == null ? "[null]" : pf.FullName, pf == null ? "[null]" : pf.LocalFile == null ? "[notlocal]" : pf.LocalFile.FullName);
                }
                if (loadVersions)
                {
                    // Versions load for every file in the directory, not only the requested one;
                    // this is the cost multi mode pays for later sibling hits.
                    co._files.LoadVersions(progress);
                }
                // May be null even after the existence check when the directory listing holds no
                // entry for this path, for example a directory path, since listings include files
                // only.
                return pf;
            }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Returns a File object for the given server path and a list of
        /// FileVersion objects, or returns null if the path doesn't exist.
        /// This is a threadsafe function!
        /// </summary>
        /// <param name="serverPath">The server path 
        /// (e.g., //depot)</param>
        /// <param name="multi">true iff we should check entire directory for version history.</param>
        public ProviderFile GetServerFile(string serverPath, bool multi, IProgressProvider progress)
        {
            // Defaults loadVersions to true.
            return GetServerFile(serverPath, multi, true, progress);
        }

        //--------------------------------------------------------------------
        public ProviderFile GetServerFile(string serverPath, IProgressProvider progress)
        {
            // The multi choice comes from the product's MultiPathCaching setting.
            return GetServerFile(serverPath, Product.Current.MultiPathCaching, progress);
        }

        //--------------------------------------------------------------------
        public ProviderFileCollectionReadOnly GetServerFiles(IEnumerator paths, bool multi, IProgressProvider progress)
        {
            // Defaults knownToExist to false, so every path is checked with PathExists first.
            return GetServerFiles(paths, multi, false, progress);
        }

        public ProviderFileCollectionReadOnly GetServerFiles(IEnumerator paths, bool multi, bool knownToExist, IProgressProvider progress)
        {
            // Defaults loadVersions to true.
            return GetServerFiles(paths, multi, true, knownToExist, progress);
        }

        public ProviderFileCollectionReadOnly GetServerFiles(IEnumerator paths, bool multi, bool loadVersions, bool knownToExist, IProgressProvider progress)
        {
            ProviderFileCollection ret = new ProviderFileCollection();
            // Each element is turned into a string with ToString. Paths that yield null are
            // dropped, so the result can be shorter than the input and positions do not line up
            // with it.
            while (paths.MoveNext())
            {
                ProviderFile pf = GetServerFile(paths.Current.ToString(), multi, loadVersions, knownToExist, progress);
                if (pf != null) ret.Add(pf);
            }
            return ret;
        }

        //--------------------------------------------------------------------
        public ProviderFileCollectionReadOnly GetServerFiles(IEnumerator paths, IProgressProvider progress)
        {
            // Uses the product's multi setting and, through the overloads, loadVersions true and
            // knownToExist false.
            return GetServerFiles(paths, Product.Current.MultiPathCaching, progress);
        }

        //--------------------------------------------------------------------
        // CACHING CODE
        //--------------------------------------------------------------------

        private sealed class CacheObject : ObjectCache.ICacheable
        {
            /// <summary>
            /// In a directory entry this includes files whose IProviderFile was null, so it can
            /// hold entries with no server data.
            /// </summary>
            public ProviderFileCollectionReadOnly _files;
            /// <summary>
            /// The UTC creation time is given to each file's IsStale, so each file decides whether
            /// it changed since this entry was built.
            /// </summary>
            public DateTime _creationDate;

            public CacheObject(ProviderFileCollectionReadOnly files)
            {
                _files = files;
                _creationDate = DateTime.UtcNow;
            }

            /// <summary>
            /// Stale as soon as any one file reports a change. An empty collection is never stale.
            /// </summary>
            public bool IsStale
            {
                get
                {
                    foreach (ProviderFile file in _files)
                    {
                        if (file.IsStale(_creationDate))
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            public void Purge()
            {
                // Drops the reference to the collection so the file objects can be released once
                // nothing else holds them.
                _files = null;
            }
        }

        //--------------------------------------------------------------------
        private static ObjectCache.ICacheable CreateCacheObjectFromDirectory(
            object sender, object dirPath)
        {
            // Static so one delegate instance serves the cache. The Provider arrives through the
            // Sender that the caller set just before Get.
            Provider provider = (Provider)sender;
            Log.Write(LogLevel.TraceMore, "Caching Server Directory: {1} {0}", provider, dirPath);
            ProviderFileCollection adds = new ProviderFileCollection();
            ProviderFileCollection providerFiles = new ProviderFileCollection();
            // A non-recursive, files-only listing with no date limits. It calls the wrapped
            // provider directly, so it does not touch the product's multi-path flag.
            IEnumerator en = provider._iProvider.EnumerateServerPaths((string)dirPath, false, false, true, DateTime.MinValue, DateTime.MaxValue);
            while (en.MoveNext())
            {
                // Every listed path gets a ProviderFile, even when the provider returns no
                // IProviderFile for it. adds receives all of them, and providerFiles only those
                // with provider data.
                ProviderFile newFile = new ProviderFile();
                IProviderFile iFile = provider._iProvider.CreateIProviderFile((string)en.Current);
                newFile.SetProviderFile(provider, iFile);
                if (iFile != null)
                {
                    Log.Write(LogLevel.TraceMore, "\tCaching: {0}", newFile.FullName);
                    providerFiles.Add(newFile);
                }
                adds.Add(newFile);
            }
            // Metadata for the whole directory is loaded in one batch call, and the call is
            // skipped when no file has provider data.
            if (providerFiles.Count > 0)
            {
                provider._iProvider.LoadProviderFileMetaDataInDirectory(providerFiles, (string)dirPath, null);
            }
            // Temporary files made during enumeration and metadata loading are removed before the
            // entry is handed to the cache.
            TemporaryFiles.DeleteTemporaries();
            // The cache keeps adds, the full list, so FindByServerPath finds entries even for
            // files without provider data.
            return new CacheObject(adds);
        }

        //--------------------------------------------------------------------
        // Note that this routine relies on te fact that the PathExists
        // routine explicitly checks for the existance of server paths
        // (and dir paths) before trying to load directory info on them.
        // By guaranteeing this result, we can honestly impute a fixed number
        // of empty outputs to say, "file doesn't exist!".
        //--------------------------------------------------------------------
        private static ObjectCache.ICacheable CreateCacheObjectFromFile(
            object sender, object filePath)
        {
            Provider provider = (Provider)sender;
            Log.Write(LogLevel.TraceMore, "Caching Server File: {1} {0}", provider, filePath);
            ProviderFileCollection providerFiles = new ProviderFileCollection();
            ProviderFile newFile = new ProviderFile();
            // When the provider returns null, the entry below holds an empty collection, and
            // GetServerFile's FindByServerPath then yields null.
            IProviderFile iFile = provider._iProvider.CreateIProviderFile((string)filePath);
            newFile.SetProviderFile(provider, iFile);
            if (iFile != null)
            {
                Log.Write(LogLevel.TraceMore, "\tCaching: {0}", filePath);
                providerFiles.Add(newFile);
                // A one-file batch that uses the parent of the file's FullName as the directory
                // argument the batch loader expects.
                provider._iProvider.LoadProviderFileMetaDataInDirectory(providerFiles, FileSystem.GetParentPath(newFile.FullName), null);
            }
            TemporaryFiles.DeleteTemporaries();
            return new CacheObject(providerFiles);
        }

        //--------------------------------------------------------------------
        public void ClearProviderFileCache()
        {
            lock (_cacheServerDirectories)
            {
                Log.Trace("about to clear directory cache for {0}", ToString());
                // Under each cache's own lock, the cache size is set back to the current
                // preference. The two locks are taken one after another and never nested.
                _cacheServerDirectories.CacheSize = Product.Current.ProviderFileCacheSize;
            }
            lock (_cacheServerFiles)
            {
                Log.Trace("about to clear file cache for {0}", ToString());
                _cacheServerFiles.CacheSize = Product.Current.ProviderFileCacheSize;
            }
        }

        //--------------------------------------------------------------------
        public static void ClearAllProviderFileCaches()
        {
            // Runs over a registry snapshot, which loads the registry from disk if it is empty.
            foreach (Provider provider in KnownProviders)
            {
                provider.ClearProviderFileCache();
            }
        }


        //--------------------------------------------------------------------
        public static bool GetMultiFileLoad(ICollection paths)
        {
            // The product setting forces multi-file loading regardless of the paths.
            if (Product.Current.MultiPathCaching)
            {
                return true;
            }
            // Compute number of directories in collection which have-or-share
            // a parent directory
            int numMulties = 0;
            string lastDir = "";
            bool wasEqual = false;
            // Counts paths that share a parent with the path just before them, plus the first path
            // of each such run. For dirs a, a, b, c, c the count is 4. Only adjacent runs count,
            // so unsorted input lowers the count.
            foreach (string path in paths)
            {
                string dir = FileSystem.GetParentPath(path);
                if (dir == lastDir)
                {
                    if (!wasEqual)
                    {
                        numMulties++;
                    }
                    numMulties++;
                    wasEqual = true;
                }
                else
                {
                    wasEqual = false;
                }
                lastDir = dir;
            }
            // Integer division sets the bar. In the example, 4 > 5/2 = 2 gives true; for 3 paths
            // at least 2 must be in runs, since the bar is 1.
            return numMulties > paths.Count/2;
        }

        //--------------------------------------------------------------------
        public bool ControlsDirectory(DirectoryInfo dirInfo)
        {
            // False without local mapping or without a connection. True when the local path maps
            // to at least one server path, whether or not that path exists.
            if (_iProviderLocal == null) return false;
            string localPath = dirInfo.FullName;
            if (_iProvider.Connection == null)
            {
                Log.Write(LogLevel.TraceMore, "ControlsDirectory({0}) {1} -- no connection!", localPath, this);
                return false;
            }
            StringCollection matches = _iProviderLocal.MapLocalPathToServerPath(localPath);
            if (Log.IsTracing)
            {
                Log.Write(LogLevel.TraceMore, "ControlsDirectory({0}) {1} -- matches -- {2}", localPath, this, Parse.Join(matches, ";"));
            }
            return matches.Count > 0;
        }

        //--------------------------------------------------------------------
        public string GetServerPathFromLocalPath(string localPath, bool fast)
        {
            // Both a local mapping and a connection are required; otherwise the result is null
            // with no mapping attempted.
            if (_iProviderLocal == null || _iProvider.Connection == null)
            {
                Log.Trace("GetServerPathFromLocalPath({1},{2},{0}) = null (begin)", localPath, fast, this);
                return null;
            }
            // Candidates are tried in the order the mapping returns them, and the first one
            // PathExists accepts wins.
            StringCollection matches = _iProviderLocal.MapLocalPathToServerPath(localPath);
            if (matches.Count == 0)
            {
                Log.Trace("GetServerPathFromLocalPath({1},{2},{0}) = 0", localPath, fast, this);
                return null;
            }
            foreach (string serverPath in matches)
            {
                if (PathExists(serverPath, fast))
                {
                    string ret = serverPath;
                    // A local-driven provider may rewrite the mapped path before it is returned.
                    // Both return points apply the same cleaning.
                    if (_iProviderLocalDriven != null)
                    {
                        ret = _iProviderLocalDriven.CleanMappedServerPath(ret);
                    }
                    Log.Trace("GetServerPathFromLocalPath({1},{2},{0}) = {3}", localPath, fast, this, ret);
                    return ret;
                }
                Log.Trace("GetServerPathFromLocalPath({1},{2},{0}): path doesn't exist: {3}", localPath, fast, this, serverPath);
            }
            // In fast mode the first candidate is returned even when none was confirmed, for
            // example when every candidate lay outside the server root. Non-fast mode returns null
            // instead.
            if (fast)
            {
                string ret = matches[0];
                if (_iProviderLocalDriven != null)
                {
                    ret = _iProviderLocalDriven.CleanMappedServerPath(ret);
                }
                Log.Trace("GetServerPathFromLocalPath({1},{2},{0}) = {3}", localPath, fast, this, ret);
                return ret;
            }
            Log.Trace("GetServerPathFromLocalPath({1},{2},{0}) = null (end)", localPath, fast, this);
            return null;
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Given a collection of local paths, returns a hash table of serverPath
        /// collections in which each local path was successfully converted to
        /// a server path.
        /// </summary>
        /// <param name="localPaths">the local repository paths from which to derive server paths</param>
        /// <param name="fast">true if should bypass the check for path-existance when calculating</param>
        /// <returns>a hash table of provider->server-path-collection</returns>
        public static IDictionary GetServerPathsFromLocalPaths(ICollection localPaths, bool fast)
        {
            // Keys are Provider objects, and each value is a StringCollection of server paths in
            // input order. Local paths that no provider maps are left out.
            Hashtable ret = new Hashtable();

            // These are initially in order of _providers, but bubble up ones which are
            // interactive by the user.  That way if one provider always matches and another
            // never does, the interactive one gets used.
            ProviderCollection providers = new ProviderCollection(KnownProviders);

            foreach (string localPath in localPaths)
            {
                Provider provider = null;
                string serverPath = null;
                foreach (Provider testProvider in providers)
                {
                    // Each local path goes to the providers in their current order, and the first
                    // non-null mapping decides both the provider and the path.
                    string testServerPath = testProvider.GetServerPathFromLocalPath(localPath, fast);
                    if (testServerPath != null)
                    {
                        // Clean off trailing slashes.
                        int index = testServerPath.LastIndexOfAny(FileSystem.DirectorySeparators);
                        if (index > 0 && index == testServerPath.Length - 1)
                            testServerPath = testServerPath.Substring(0, index);
                        provider = testProvider;
                        serverPath = testServerPath;
                        break;
                    }
                }
                if (provider != null)
                {
                    // Moves the winning provider to the front. With [A, B] and B matching, the
                    // list becomes [B, A], so the next path tries B first.
                    if (providers[0] != provider)
                    {
                        providers.RemoveAt(providers.IndexOf(provider));
                        providers.Insert(0, provider);
                    }
                    StringCollection paths = (StringCollection) ret[provider];
                    if (paths == null)
                    {
                        paths = new StringCollection();
                        ret.Add(provider, paths);
                    }
                    paths.Add(serverPath);
                }
            }
            return ret;
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Given one local path, gets the exact server path in the current provider
        /// where that local path can be found on the server.
        /// </summary>
        public static string GetServerPathFromLocalPath(string localPath, bool fast, out Provider provider)
        {
            string[] localPaths = new string[] { localPath };
            IDictionary paths = GetServerPathsFromLocalPaths(localPaths, fast);
            // With one input path, the dictionary has at most one key holding one path, so the
            // loop returns on its first pass.
            if (paths.Count > 0)
            {
                foreach (Provider testProvider in paths.Keys)
                {
                    provider = testProvider;
                    return ((StringCollection) paths[testProvider])[0];
                }
            }
            provider = null;
            return null;
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Loads the Provider file object for the given local path.
        /// If it fails (because doesn't exist out in the server) returns null.
        /// </summary>
        public ProviderFile GetDiskFile(string path, bool loadVersions, IProgressProvider progress)
        {
            if (_iProviderLocal == null)
            {
                return null;
            }
            Log.Write(LogLevel.TraceMore, "GetDiskFile({1}) {0}", this, path);
            // Non-fast, so the server path is confirmed by the provider before the file is loaded.
            string serverPath = GetServerPathFromLocalPath(path, false);
            ProviderFile ret = serverPath == null ? null : GetServerFile(serverPath, Product.Current.MultiPathCaching, loadVersions, progress);
            Log.Write(LogLevel.TraceMore, "\tserverPath={1}, file={2}, localpath={3}", path, serverPath, ret == null ? "[null]" : "ok", ret == null || ret.LocalFile == null ? "[null]" : ret.LocalFile.FullName);
            // The result counts only when the loaded file's local path equals the request,
            // ignoring case. "C:\Src\A.cs" matches "c:\src\a.cs"; a mapping that resolves to some
            // other local file gives null.
            if (ret != null && ret.LocalFile != null && ret.LocalFile.FullName.ToLower() == path.ToLower())
            {
                return ret;
            }
            return null;
        }

        //--------------------------------------------------------------------
        public ProviderFile GetDiskFile(string path, IProgressProvider progress)
        {
            // Defaults loadVersions to true.
            return GetDiskFile(path, true, progress);
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Loads the list of modified files, returns results as a ProviderFileCollection.
        /// Calls ToString() on all ICollection-returned objects for thread safety.
        /// </summary>
        public static ProviderFileCollection LoadModifiedFiles(bool checkContents, bool loadVersions, IProgressProvider progress)
        {
            ProviderFileCollection files = new ProviderFileCollection();
            Log.Trace("LoadModifiedFiles({0})", checkContents);
            // Inefficient but okay for now.
            foreach (Provider provider in KnownProviders)
            {
                // Providers that cannot map to local disk are skipped. Null filters make the
                // worker list and keep every checked-out file.
                if (provider._iProviderLocal == null) continue;
                LoadModifiedFilesWorker(provider, files, null, null, null, null, checkContents, loadVersions, progress);
            }
            return files;
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Loads the list of modified files, returns results as a ProviderFileCollection.
        /// Calls ToString() on all ICollection-returned objects for thread safety.
        /// </summary>
        /// <param name="localDirectories">local directories to search (sets containing strings)</param>
        /// <param name="localFiles">local files to focus results on</param>
        /// <param name="checkContents">true if should check the contents of the file for differences</param>
        /// <param name="progress">where to display progress</param>
        /// <returns></returns>
        public static ProviderFileCollection LoadModifiedFiles(Set localDirectories, Set localFiles, bool checkContents, bool loadVersions, IProgressProvider progress)
        {
            ProviderFileCollection files = new ProviderFileCollection();
            Log.Trace("LoadModifiedFiles, checkContents={0}, loadVersions={3}, numDirs={2}, numFiles={1}", checkContents, localFiles.Count, localDirectories.Count, loadVersions);
            // Lowercased copies let the worker match local file names regardless of case.
            Set localFileLower = new Set();
            foreach (string f in localFiles)
            {
                localFileLower.Add(f.ToLower());
            }
            {
                // Build the large completel list of localDirectories to scan.
                foreach (Provider provider in KnownProviders)
                {
                    if (provider._iProviderLocal != null)
                    {
                        // Each controlled local root for which FileSystem.IsParentOf holds against
                        // the requested set is added to localDirectories. That is the caller's own
                        // set, changed in place.
                        foreach (string dir in provider._iProviderLocal.ControlledLocalPaths)
                        {
                            if (FileSystem.IsParentOf(dir, localDirectories))
                            {
                                localDirectories.Add(dir);
                            }
                        }
                    }
                }
                // Both mappings run in fast mode, and the union of their providers goes into a
                // Set, so each provider is handled once even if it appears in both dictionaries.
                IDictionary dirPaths = GetServerPathsFromLocalPaths(localDirectories, true);
                IDictionary filePaths = GetServerPathsFromLocalPaths(FileSystem.GetParentDirectories(localFiles), true);
                Set providers = new Set();
                foreach (Provider provider in dirPaths.Keys)
                {
                    providers.Add(provider);
                }
                foreach (Provider provider in filePaths.Keys)
                {
                    providers.Add(provider);
                }
                foreach (Provider provider in providers)
                {
                    StringCollection serverDirsNonRecursive = (StringCollection)dirPaths[provider];
                    // A provider missing from one dictionary gets an empty collection, so the
                    // worker always receives non-null directory lists here.
                    if (serverDirsNonRecursive == null) serverDirsNonRecursive = new StringCollection();

                    StringCollection serverDirsRecursive = (StringCollection)filePaths[provider];
                    if (serverDirsRecursive == null) serverDirsRecursive = new StringCollection();

                    LoadModifiedFilesWorker(provider, files, localDirectories, 
                        localFileLower, serverDirsRecursive, serverDirsNonRecursive,
                        checkContents, loadVersions, progress);
                }
                return files;
            }
        }

        //--------------------------------------------------------------------
        private static void LoadModifiedFilesWorker(Provider provider, ProviderFileCollection results,
            Set localDirectories, Set localFileSet, 
            StringCollection serverDirsNonRecursive, StringCollection serverDirsRecursive,
            bool checkContents, bool loadVersions, IProgressProvider progress)
        {
            if (serverDirsRecursive != null && serverDirsNonRecursive != null)
            {
                Log.Trace("LoadModifiedFiles: checking {0}|{1} paths in {2}", serverDirsRecursive.Count, serverDirsNonRecursive.Count, provider);
            }
            // A null result means the provider does not report checked-out files, and nothing is
            // added for it.
            StringCollection serverPaths = provider._iProviderLocal.GetCheckedOutServerPaths(serverDirsRecursive, serverDirsNonRecursive, progress);
            if (serverPaths == null)
            {
                Log.Trace("LoadModifiedFiles: provider doesn't support modified files");
                return;
            }
            Log.Trace("LoadModifiedFiles: found {0} modified files", serverPaths.Count);
            // Adds one progress step per checked-out path, and one step completes per file
            // processed below.
            if (progress != null) progress.IncreaseNumberOfSteps(serverPaths.Count);
            // Single-file cache, no version loading, and knownToExist true, so the paths the
            // provider just reported skip the PathExists round trip.
            ProviderFileCollectionReadOnly modded = provider.GetServerFiles(Transform.StringCollectionToArray(serverPaths).GetEnumerator(), false, false, true, progress);
            foreach (ProviderFile file in modded)
            {
                // Files with no local counterpart are dropped. The scan-list filter applies only
                // when both sets are supplied, so the all-providers overload keeps every file. A
                // content comparison runs only when checkContents is true.
                if (progress != null) progress.CompleteSteps(1);
                if (file == null)
                {
                    Log.Trace("LoadModifiedFiles: no matching file: {0}", file.FullName);
                }
                else if (file.LocalFile == null)
                {
                    Log.Trace("LoadModifiedFiles: no matching local file: {0}", file.FullName);
                }
                else if (localDirectories != null && localFileSet != null && 
                         !localFileSet.Contains(file.LocalFile.FullName.ToLower()) && 
                         !FileSystem.IsParentOf(file.LocalFile.FullName, localDirectories))
                {
                    Log.Trace("LoadModifiedFiles: outside the scan list: {0} -> {1}", file.FullName, file.LocalFile.FullName);
                }
                else if (checkContents && !file.IsLocallyModified(checkContents))
                {
                    Log.Trace("LoadModifiedFiles: ! IsLocallyModified: {0} -> {1}", file.FullName, file.LocalFile.FullName);
                }
                else
                {
                    Log.Trace("LoadModifiedFiles: passed! : {0} -> {1}", file.FullName, file.LocalFile.FullName);
                    results.Add(file);
                }
            }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Returns a collection of all ProviderFiles that are checked out
        /// locally AND were modified in the server between the two given values.
        /// </summary>
        /// <param name="localFiles">the local files to scan and convert to remote</param>
        /// <param name="earliestDate">the earliest server date to examine (not inclusive)</param>
        /// <param name="latestDate">the latest server date to examine (not inclusive)</param>
        /// <param name="progress">an progress provider to display the events</param>
        /// <returns>a collection of all matching provider files</returns>
        public static ProviderFileCollection LoadFilesBetweenDates(ICollection localFiles, DateTime earliestDate, DateTime latestDate, IProgressProvider progress)
        {
            ProviderFileCollection files = new ProviderFileCollection();
            Log.Trace("LoadFilesBetweenDates, numFiles={0}, {1} .. {2}", localFiles.Count, earliestDate, latestDate);
            Set localFileLower = new Set();
            // Lowercased so that the check against each file's local path ignores case.
            foreach (string f in localFiles)
            {
                localFileLower.Add(f.ToLower());
            }
            {
                // Build the large completel list of localDirectories to scan.
                IDictionary filePaths = GetServerPathsFromLocalPaths(FileSystem.GetParentDirectories(localFiles), true);
                // Per provider, the parents of the requested files are enumerated for changes in
                // the date range. Results are kept only when they lie in a mapped directory and
                // their local file is one of the requested files.
                foreach (Provider provider in filePaths.Keys)
                {
                    StringCollection serverDirsRecursive = (StringCollection)filePaths[provider];

                    // The date-ranged enumeration below is recursive, so it runs once per
                    // directory returned here rather than once per mapped directory.
                    string[] dirs = FileSystem.GetTopParentDirectories(serverDirsRecursive, true);

                    foreach (string dir in dirs)
                    {
                        if (progress != null)
                        {
                            progress.Activity = "Determining which files are checked out inside:\n" + dir;
                        }
                        // Recursive and files only. Through EnumerateServerPaths it also sets the
                        // product's multi-path flag to false.
                        IEnumerator en = provider.EnumerateServerPaths(dir, earliestDate, latestDate);
                        while (en.MoveNext())
                        {
                            string serverPath = (string)en.Current;
                            // StringCollection.Contains is an exact, case-sensitive match, so a
                            // file's parent must be spelled exactly as the mapping produced it.
                            if (!serverDirsRecursive.Contains(FileSystem.GetParentPath(serverPath)))
                            {
                                Log.Trace("LoadFilesBetweenDates: no matching server file: {0}", serverPath);
                                continue;
                            }

                            // Multi true loads and caches the whole directory, with versions, on
                            // the first file seen there.
                            ProviderFile file = provider.GetServerFile(serverPath, true, progress);

                            if (file == null)
                            {
                                Log.Trace("LoadFilesBetweenDates: no matching file: {0}", serverPath);
                            }
                            else if (file.LocalFile == null)
                            {
                                Log.Trace("LoadFilesBetweenDates: no matching local file: {0}", serverPath);
                            }
                            else if (!localFileLower.Contains(file.LocalFile.FullName.ToLower()))
                            {
                                Log.Trace("LoadFilesBetweenDates: outside the scan list: {0} -> {1}", serverPath, file.LocalFile.FullName);
                            }
                            else
                            {
                                Log.Trace("LoadFilesFromModifiedLocalPaths: passed! : {0} -> {1}", serverPath, file.LocalFile.FullName);
                                files.Add(file);
                            }
                        }
                    }
                }
                return files;
            }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Loads all files (using multipathcaching feature) at the given paths.
        /// </summary>
        /// <param name="paths">Collection of Strings contaning local paths.</param>
        /// <param name="recursive">true iff we should traverse the directories recursively</param>
        /// <returns></returns>
        public static ProviderFileCollection LoadFilesFromLocalPath(ICollection paths, bool recursive, IProgressProvider progress)
        {
            if (progress != null)
            {
                // A single non-recursive path gets no scanning message because the directory
                // search is quick.
                if (recursive || paths.Count > 1)
                {
                    progress.Activity = "Scanning paths...";
                }
            }
            ProviderFileCollection pfc = new ProviderFileCollection();
            DirectoryInfo[] dirs = FileSystem.FindAllDirectories(paths, recursive);
            if (progress != null)
            {
                // One progress step per directory, completed at the end of each loop pass
                // whichever branch handled the directory.
                progress.IncreaseNumberOfSteps(dirs.Length);
            }

            int iDir = 0;
            foreach (DirectoryInfo dir in dirs)
            {
                if (progress != null)
                {
                    progress.Activity = string.Format("Loading file data from directory {0} of {1}:\n{2}", ++iDir, dirs.Length, dir.FullName);
                }

                bool done = false;
                // The first known provider that controls the directory and owns at least one file
                // in it handles the directory. An exception from one provider is logged, and the
                // next provider is tried.
                foreach (Provider provider in KnownProviders)
                {
                    try
                    {
                        if (provider.ControlsDirectory(dir))
                        {
                            if (LoadFiles(pfc, paths, provider, dir, progress))
                            {
                                done = true;
                            }
                            else
                            {
                                Log.Trace("\tno files controlled here");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Write(LogLevel.Error, e.ToString());
                    }
                    if (done) break;
                }
                if (!done)
                {
                    // Fallback: each local-driven provider class is asked whether it can derive a
                    // connection from the directory itself.
                    foreach (IProvider iprovider in IProviders)
                    {
                        if (iprovider is IProviderLocalDriven)
                        {
                            IProviderConnectionParameters conn = ((IProviderLocalDriven)iprovider).ConnectionFromDirectory(
                                dir);
                            if (conn != null)
                            {
                                Provider newProvider = null;
                                try
                                {
                                    conn.ValidateConnection(progress);
                                    // Validation runs before lookup. A matching registered
                                    // provider is reused; otherwise one is created and the
                                    // registry is saved.
                                    newProvider = ProviderFromConnection(iprovider.GetType(), conn, true);
                                }
                                catch (Exception e2)
                                {
                                    // A validation or creation failure opens the configuration
                                    // dialog, which may return null if the user cancels, and the
                                    // loop then goes on.
                                    newProvider = ComplainAndFixIProvider(iprovider, conn, e2.Message);
                                }
                                if (newProvider != null && LoadFiles(pfc, paths, newProvider, dir, progress))
                                {
                                    done = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (!done)
                {
                    // No provider claimed the directory, so every file in it is added as an
                    // uncontrolled entry carrying only its local path, whether or not it was among
                    // the requested paths.
                    foreach (FileInfo file in dir.GetFiles())
                    {
                        Log.Trace("Adding uncontrolled file: {0}", file.FullName);
                        ProviderFile pf = new ProviderFile();
                        pf.SetLocalPath(file);
                        pfc.Add(pf);
                    }
                }
                if (progress != null)
                {
                    progress.CompleteSteps(1);
                }
            }
            return pfc;
        }

        //--------------------------------------------------------------------
        private static bool LoadFiles(ProviderFileCollection allFiles, ICollection paths, Provider provider, DirectoryInfo dir, IProgressProvider progress)
        {
            // Counts files the provider recognises. The directory's files are added to the output
            // only if this count ends above zero.
            int found_some_controlled = 0;
            ProviderFileCollection allFilesHere = new ProviderFileCollection();
            if (Product.Current.MultiPathCaching)
            {
                // In multi-path mode every file in the directory is looked up, not only the
                // requested ones.
                foreach (FileInfo fileInfo in dir.GetFiles())
                {
                    ProviderFile file = provider.GetDiskFile(fileInfo.FullName, progress);
                    // Unrecognised files still get a blank ProviderFile, so the directory's
                    // listing is complete once it is accepted.
                    if (file == null)
                    {
                        file = new ProviderFile();
                    }
                    else
                    {
                        found_some_controlled++;
                    }
                    file.SetLocalPath(fileInfo);
                    allFilesHere.Add(file);
                }
            }
            else
            {
                FileInfo[] fileInfos = dir.GetFiles();
                // Otherwise only files whose full name equals a requested path, ignoring case, are
                // looked up. The nested loops cost paths times files comparisons.
                foreach (string path in paths)
                {
                    foreach (FileInfo fileInfo in fileInfos)
                    {
                        if (string.Compare(fileInfo.FullName, path, true) == 0)
                        {
                            ProviderFile file = provider.GetDiskFile(fileInfo.FullName, progress);
                            if (file == null)
                            {
                                file = new ProviderFile();
                            }
                            else
                            {
                                found_some_controlled++;
                            }
                            file.SetLocalPath(fileInfo);
                            allFilesHere.Add(file);
                        }
                    }
                }
            }
            // All or nothing: a directory of 3 files with 1 controlled adds all 3 and returns
            // true, while 0 controlled adds nothing and returns false so the caller can try
            // another provider.
            if (found_some_controlled > 0)
            {
                allFiles.AddRange(allFilesHere);
                return true;
            }
            return false;
        }

        //--------------------------------------------------------------------
        public static ProviderFileCollection LoadFilesFromLocalPath(string path, bool recursive, IProgressProvider progress)
        {
            return LoadFilesFromLocalPath(new string[] { path }, recursive, progress);
        }

        //--------------------------------------------------------------------
        public static ProviderFile LoadFileFromLocalPath(string path, IProgressProvider progress)
        {
            // FindByLocalPath can return null when the path is not in the loaded collection.
            return LoadFilesFromLocalPath(new string[] { path }, false, progress).FindByLocalPath(path);
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Reverts the given files.
        /// </summary>
        /// <param name="files">files to revert</param>
        /// <param name="progress">progress provider</param>
        internal void Revert(ProviderFileCollectionReadOnly files, IProgressProvider progress)
        {
            // Does nothing for null or empty input, or when the provider cannot work with local
            // files.
            if (files != null && files.Count > 0 && _iProviderLocal != null)
            {
                if (progress != null)
                {
                    progress.Activity = string.Format("Reverting {0} files...", files.Count);
                }
                // The provider's revert runs first. Files whose State is Adding then have their
                // local copies deleted, and finally the caches are cleared.
                _iProviderLocal.Revert(files);
                StringCollection deleteBeforeRevert = new StringCollection();
                try
                {
                    foreach (ProviderFile file in files)
                    {
                        if (file.State == ProviderFileState.Adding && file.LocalFile != null)
                        {
                            deleteBeforeRevert.Add(file.LocalFile.FullName);
                        }
                    }
                    // Waits up to five seconds for the deletions. Any failure is logged and
                    // ignored, so the cache clearing below still happens.
                    FileSystem.DeleteWithWait(deleteBeforeRevert, TimeSpan.FromSeconds(5));
                }
                catch (Exception e)
                {
                    Log.Write(LogLevel.ErrorImportant, "Provider.Revert(): had error deleting {0} files with add, but ignoring: {1}", deleteBeforeRevert.Count, e);
                }
                // Cleared so that later lookups reload from the server instead of returning the
                // state from before the revert.
                ClearProviderFileCache();
            }
        }

        //--------------------------------------------------------------------
        // MOUNT POINT OPTIONS
        //--------------------------------------------------------------------

        public static bool MapServerLocalToMountedLocalExists
        {
            get
            {
                // False for both a null map and an empty one.
                return _serverLocalToMappedLocal != null && _serverLocalToMappedLocal.Count > 0;
            }
        }

        public static string MapServerLocalToMountedLocal(string localPath)
        {
            if (!MapServerLocalToMountedLocalExists)
            {
                return localPath;
            }
            // When no entry applies, MapFrom1 returns null and the original path is returned
            // unchanged.
            string test = _serverLocalToMappedLocal.MapFrom1(localPath);
            if (test == null) return localPath;
            return test;
        }

        public static string MapServerLocalToMountedLocalData
        {
            get
            {
                // Empty text when no map exists. Otherwise the map is written as text with "==="
                // and ";;;" as separators, the same ones the setter passes when parsing.
                if (_serverLocalToMappedLocal == null) return "";
                return _serverLocalToMappedLocal.ToStringHash().ToString(
                    "===", ";;;");
            }
            set
            {
                if (value != null && value.Length == 0) _serverLocalToMappedLocal = null;
                _serverLocalToMappedLocal = PathMap.FromStringHash(
                    StringHash.FromString(value, "===", ";;;", false, false), true, false);
            }
        }

        public static void MapServerLocalToMountedLocalEdit(Form parent)
        {
            // The dialog edits a copy of the map; the stored map is replaced only when the dialog
            // returns a non-null result.
            StringHash sh = PromptPathMapping.EditMapping(
                parent, new ServerLocalMappingController(),
                "Local Path Mapping", "Configure your local mount points:",
                _serverLocalToMappedLocal == null ? new StringHash() : _serverLocalToMappedLocal.ToStringHash());
            if (sh != null)
            {
                _serverLocalToMappedLocal = PathMap.FromStringHash(sh, true, false);
            }
        }

        private class ServerLocalMappingController : IPromptPathMappingController
        {
            /// <summary>
            /// from true is the remote side and from false the local mount, the same convention
            /// Browse and Validate use.
            /// </summary>
            public string GetPrompt(bool from)
            {
                return from ? "Remote Path:" : "Local Mount:";
            }
            public string Browse(bool from, string path)
            {
                // Remote paths cannot be browsed. A null local path returns an empty string
                // without opening the chooser.
                if (from) return null;
                if (path == null) return "";
                return Pickers.DirectoryChooser(null, "Select Path", path);
            }
            public string Validate(bool from, string path)
            {
                // Only local mount points must exist on disk. A null return means the value is
                // accepted.
                if (!from && !Directory.Exists(path))
                {
                    return string.Format("The local mount point doesn't exist:\n\n{0}", path);
                }
                return null;
            }
        }

        //--------------------------------------------------------------------
        // THE PROVIDER LIST
        //--------------------------------------------------------------------

        private static void ReloadPreferences(object sender, EventArgs ea)
        {
            Log.Write(LogLevel.TranscriptImportant, "Provider: Reloading Preferences");
            // Caches are cleared before the registry is emptied, so the current providers pick up
            // the new size. The empty registry makes the next KnownProviders read reload from
            // disk.
            ClearAllProviderFileCaches();
            lock (_providers)
            {
                _providers.Clear();
            }
        }

        //--------------------------------------------------------------------
        public static ProviderCollectionReadOnly KnownProviders
        {
            get
            {
                lock (_providers)
                {
                    // Loading happens only while the registry is empty, so after the last provider
                    // is removed, the next read tries the saved file again.
                    if (_providers.Count == 0)
                    {
                        bool firstSavedObject = false;
                        bool resave = false;
                        // Search order: this product's file first, then the providers.dat in this
                        // product's directory returned by GetApplicationDataDirectory(false), then
                        // the same file name in every other product's directory. The first file
                        // found wins.
                        string path = SavedProviderFile;
                        if (File.Exists(path))
                        {
                            firstSavedObject = true;
                        }
                        else
                        {
                            // Convert old from DalteNex.Review to DalteNex
                            path = FileSystem.Combine(Product.Current.GetApplicationDataDirectory(false), "providers.dat");
                            if (File.Exists(path))
                            {
                                // Finding the file at a fallback location sets resave, so the
                                // loaded collection is written back to this product's own file.
                                resave = true;
                            }
                            else
                            {
                                // Convert old from DalteNex.VCM to DalteNex -- beware, one of these 
                                // is correct and the rest are just random left over crap.
                                foreach (Product p in Product.ProductList)
                                {
                                    if (p.Id != Product.Current.Id)
                                    {
                                        path = FileSystem.Combine(p.GetApplicationDataDirectory(false), "providers.dat");
                                        if (File.Exists(path))
                                        {
                                            Log.Write(LogLevel.TranscriptImportant, "Found old provider file {0}", path);
                                            resave = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if (firstSavedObject || resave)
                        {
                            try
                            {
                                // Deserializing runs Provider's deserialization constructor for
                                // each entry, and its Init call adds the provider to _providers.
                                // The loop below therefore walks the providers just restored.
                                ProviderCollection loaded = (ProviderCollection)Transform.UnserializeFromEncryptedFile(path);
                                foreach (Provider provider in _providers)
                                {
                                    Log.Trace("Loading Provider: {0} {1}", provider, provider.Name);
                                    IProviderConnectionParameters connection = provider.Connection;
                                    Log.Write(LogLevel.TranscriptImportant, "Loaded Provider: {0}: {1} {2}", provider, provider.Name, connection.DisplayString);
                                    // A ClearCase connection that reports a configuration change
                                    // also forces the registry to be saved again.
                                    if (connection is ClearCaseConnection && ((ClearCaseConnection)connection).ConfigurationChanged())
                                    {
                                        resave = true;
                                    }
                                }
                                if (resave)
                                {
                                    SaveProviders();
                                }
                            }
                            catch (Exception e)
                            {
                                // Load errors are logged, not thrown, and the property still
                                // returns whatever _providers holds at that point.
                                Log.Write(e);
                            }
                        }
                    }
                    return new ProviderCollectionReadOnly(_providers);
                }
            }
        }

        //--------------------------------------------------------------------
        public static void GetExclusionStrings(out string excludedDirs, out string excludedFiles)
        {
            excludedDirs = string.Empty;
            excludedFiles = string.Empty;

            bool isCVS = false;
            bool isSubversion = false;

            // Name tokens are compared exactly in lower case. With both kinds present,
            // excludedDirs becomes "CVS;.svn;_svn"; with neither, both outputs stay empty strings.
            foreach (Provider p in Provider.KnownProviders)
            {
                if (p.NameToken == "cvs")
                {
                    isCVS = true;
                }
                else if (p.NameToken == "subversion")
                {
                    isSubversion = true;
                }
            }

            if (isCVS)
            {
                excludedDirs = "CVS";
            }
            if (isSubversion)
            {
                if (excludedDirs.Length > 0)
                {
                    excludedDirs = excludedDirs + ";";
                }
                excludedDirs = excludedDirs + ".svn;_svn";
            }
        }

        //--------------------------------------------------------------------
        public static void RemoveProvider(Provider provider)
        {
            // The caches of every known provider are cleared outside the lock; removal and saving
            // then happen together under it.
            ClearAllProviderFileCaches();
            lock (_providers)
            {
                _providers.Remove(provider);
                SaveProviders();
            }
        }

        //--------------------------------------------------------------------
        public static Provider AddProvider(Form parent)
        {
            IProvider iProvider = null;
            IProviderConnectionParameters curParams = null;
            // A cancelled editor returns null. Otherwise an existing provider with the same type
            // and equal connection is reused instead of a duplicate being created.
            if (!ConnectionEditor.Show(parent, ref iProvider, ref curParams))
            {
                return null;
            }
            return ProviderFromConnection(iProvider.GetType(), curParams, true);
        }

        //--------------------------------------------------------------------
        public static Provider EditProvider(Form parent, Provider provider)
        {
            if (provider == null) return AddProvider(parent);
            IProvider iProvider = provider.IProvider;
            IProviderConnectionParameters curParams = provider.Connection;
            if (!ConnectionEditor.Show(parent, ref iProvider, ref curParams))
            {
                return null;
            }
            // The old provider is removed and the registry saved before the replacement is looked
            // up, so the lookup cannot return the old instance.
            RemoveProvider(provider);
            return ProviderFromConnection(iProvider.GetType(), curParams, true);
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Returns the provider in the known providers list that represents the 
        /// given IProvider type with the given connection parameters.
        /// If can't find one, and allowCreate==true, then we create a new one.
        /// If can't find one, and allowCreate==false, then we return null.
        /// </summary>
        /// <param name="providerType">Type of the IProvider (must be an IProviderInteractive object.</param>
        /// <param name="conn">IProviderConnectionParameters * appropriate for IProvider.</param>
        /// <param name="allowCreate">True iff we can attempt to create a new IProvider (good idea).</param>
        /// <returns></returns>
        public static Provider ProviderFromConnection(Type providerType, IProviderConnectionParameters conn, bool allowCreate)
        {
            // Lookup and creation share one lock. Init's own registration of the new provider runs
            // inside it on the same thread, since the lock is re-entrant.
            lock (_providers)
            {
                foreach (Provider provider in _providers)
                {
                    if (provider.Represents(providerType, conn)) return provider;
                }
                if (allowCreate)
                {
                    IProvider iProvider;
                    iProvider = (IProvider) Introspection.ConstructClass(providerType);
                    iProvider.Connection = conn;
                    // The new Provider adds itself to _providers in Init, which happens only for
                    // interactive types, and SaveProviders then writes the registry.
                    Provider ret = new Provider(iProvider);
                    SaveProviders();
                    return ret;
                }
                return null;
            }
        }

        //--------------------------------------------------------------------
        public static Provider ComplainAndFixProvider(Provider provider)
        {
            return ComplainAndFixProvider(provider, null, null);
        }

        //--------------------------------------------------------------------
        public static Provider ComplainAndFixProvider(Provider provider, IProviderConnectionParameters conn, string message)
        {
            // A null provider means the user picks an existing connection from the list instead of
            // editing one.
            if (provider == null)
            {
                PromptMessage.Show("Version control provider is gone",
                    "The version control connection used to create this review is no longer available.\n\n" +
                    "You will now be prompted to select the version control connection actually associated with this review.");
                return VersionControlList.Pick(null, "Select the version control connection associated with this review.");
            }
            return ComplainAndFixIProvider(provider.IProvider, conn, message);
        }

        //--------------------------------------------------------------------
        public static Provider ComplainAndFixIProvider(IProvider iProvider, IProviderConnectionParameters conn, string message)
        {
            // With a provider named "X" and message "timeout", the dialog's last line reads "From
            // X: timeout", with two spaces because iProviderName carries a leading space. With no
            // provider it reads "Error message: timeout".
            string iProviderName = string.Empty;
            string extra = string.Empty;
            if (message == null) message = string.Empty;
            if (iProvider == null)
            {
                if (message != string.Empty)
                {
                    extra = "Error message:";
                }
            }
            else
            {
                iProviderName = " " + iProvider.Name;
                if (message != string.Empty)
                {
                    extra = "From " + iProviderName + ":";
                }
            }
            MessageBox.Show(string.Format("A new{0} connection has been found, but more configuration is necessary.\n\n" +
                "You will now be prompted to enter the additional configuration information.\n\n" +
                "{2} {1}", iProviderName, message, extra));
            // If the user confirms the editor, the edited connection goes through
            // ProviderFromConnection, which reuses or creates and saves a provider.
            if (ConnectionEditor.Show(null, ref iProvider, ref conn))
            {
                return ProviderFromConnection(iProvider.GetType(), conn, true);
            }
            return null;
        }

        //--------------------------------------------------------------------
        private static string SavedProviderFile
        {
            get
            {
                // Always this product's own location. Legacy locations are read only by
                // KnownProviders when this file is absent.
                return FileSystem.Combine(Product.Current.GetApplicationDataDirectory(true), "providers.dat");
            }
        }

        //--------------------------------------------------------------------
        private static void SaveProviders()
        {
            // Every caller in this class holds the _providers lock when it calls this, so the
            // collection cannot change while it is being written.
            Transform.SerializeToEncryptedFile(_providers, SavedProviderFile);
        }

        //--------------------------------------------------------------------
        // IPROVIDER HANDLING
        //--------------------------------------------------------------------
		
        private static IProviderInteractive[] _iProviderCache = null;
        /// <summary>
        /// Orders the IProviders array by Name so that the list appears in a stable order.
        /// </summary>
        private static IComparer _iProviderNameSorter = new IProviderNameSorter();
        /// <summary>
        /// Filled on first use of IProviders, and only when it is empty. It holds one constructed
        /// instance per IProvider class that Introspection found.
        /// </summary>
        public static ArrayList _iProviderClasses = new ArrayList();

        //--------------------------------------------------------------------
        private class IProviderNameSorter : IComparer
        {
            public int Compare(object x, object y)
            {
                // Uses string.CompareTo, which compares by the current culture rather than
                // ordinally.
                return ((IProvider) x).Name.CompareTo(((IProvider) y).Name);
            }
        }

        //--------------------------------------------------------------------
        public static IProviderInteractive[] IProviders
        {
            get
            {
                // Built once and then cached, so later product changes do not re-filter this list.
                if (_iProviderCache == null)
                {
                    // One instance of each IProvider class in the assemblies registered with
                    // Introspection.AddAssembly.
                    if (_iProviderClasses.Count == 0)
                        _iProviderClasses.AddRange(Introspection.GetConstructedClassesByInterface(typeof(IProvider)));
                    ArrayList ret = new ArrayList();
                    foreach (IProvider ip in _iProviderClasses)
                    {
                        // A class is kept only if it is interactive, if it can be local when the
                        // product needs local files, and if it has complete history when the
                        // product needs that. ClearCase is excluded in suite apps whose major
                        // version is below 3.
                        if (ip is IProviderInteractive)
                        {
                            if (Product.Current.RequiresLocalFiles && ! (ip is IProviderCanBeLocal))
                            {
                                continue;
                            }
                            if (Product.Current.RequiresCompleteHistory && ! ip.HasCompleteHistory)
                            {
                                continue;
                            }
                            if (ip.NameToken == "clearcase" && Product.IsSuiteApp && Product.Current.VersionMajor < 3)
                            {
                                continue;
                            }
                            ret.Add(ip);
                        }
                    }
                    ret.Sort(_iProviderNameSorter);
                    _iProviderCache = (IProviderInteractive[]) ret.ToArray(typeof (IProviderInteractive));
                }
                return _iProviderCache;
            }
        }

        //--------------------------------------------------------------------
        public static void EditProviders(Form parent)
        {
            VersionControlList.Edit(parent);
        }

        //--------------------------------------------------------------------
        public static bool GetServerPaths(Form parent, string title, string prompt, int minNumPaths, int maxNumPaths,
                                          ProviderCollectionReadOnly roots,
                                          out ProviderCollection providers, out StringCollection paths,
                                          StringCollection initialPaths)
        {
            providers = new ProviderCollection();
            paths = new StringCollection();
            // Null roots means every known provider. The out collections are created before the
            // dialog, so they are non-null even when the call returns false.
            if (roots == null) roots = new ProviderCollectionReadOnly(KnownProviders);
            return ServerPathSelector.Show(parent, title, prompt, minNumPaths, maxNumPaths, roots, providers, paths,
                                           initialPaths);
        }

        public static void IntegrationTests(string outputDirectory, string directory, StringCollection exceptions)
        {
            // For each file under the directory whose name is not listed in exceptions, every
            // non-local version of a text file is loaded twice, as linked lines and as raw bytes.
            // The two are compared line by line, and the first mismatch writes a.txt and b.txt and
            // ends the run.
            IProgressProvider progress = ProgressDialog.CreateProgressDialog(null);
            try
            {
                directory = FileSystem.NormalizePath(directory);
                progress.Action = "Integration Tests on " + directory;
                StringCollection scc = FileSystem.ExpandPaths(directory, progress);
                int iFiles = 0;
                foreach (string path in scc)
                {
                    bool skip = false;
                    string entryName = Path.GetFileName(path);
                    foreach (string except in exceptions)
                    {
                        // The file name must equal an exception exactly, case included.
                        if (entryName == except)
                        {
                            skip = true;
                        }
                    }
                    if (!skip)
                    {
                        // The total shown is scc.Count minus exceptions.Count.
                        progress.Action = string.Format("Testing file {0} of {1}: {2}", ++iFiles,
                                                        scc.Count - exceptions.Count, entryName);
                        ProviderFile file = LoadFileFromLocalPath(path, progress);
                        if (file.Type == ProviderFileType.Text)
                        {
                            file.LoadDifferences(progress);
                            foreach (ProviderFileVersion version in file.Versions)
                            {
                                if (!version.VersionNumber.IsLocal)
                                {
                                    Log.Write(LogLevel.ErrorUrgent, "Loading {0}: {1}", file.FullName,
                                              version.VersionNumber.FullName);
                                    LinkedLineCollection a = new LinkedLineCollection(version.LoadContentAsLinkedLine());
                                    // Caches are cleared between the two loads so that the
                                    // raw-byte read reaches the provider again instead of reusing
                                    // the first result.
                                    version.ClearCaches();
                                    // The raw bytes are decoded with the system default encoding
                                    // before being split into lines.
                                    LinkedLineCollection b = new LinkedLineCollection(Parse.BreakIntoLines(Transform.GetStringFromBytes(version.LoadContent(), System.Text.Encoding.Default)));
                                    a.DeleteOddWhitespaceLines();
                                    b.DeleteOddWhitespaceLines();
                                    // Only the first min(a.Count, b.Count) lines are compared,
                                    // trimmed and after DeleteOddWhitespaceLines, so extra lines
                                    // in the longer side are not checked.
                                    for (int i = 0; i < a.Count && i < b.Count; i++)
                                    {
                                        if (a[i].Text.Trim() != b[i].Text.Trim())
                                        {
                                            Log.Write(LogLevel.ErrorUrgent, "TEST FAILED");
                                            Log.Write(LogLevel.ErrorUrgent, "Files differ on line {0}:", i + 1);
                                            Log.Write(LogLevel.ErrorUrgent, "a: `{0}`", a[i].Text.Trim());
                                            Log.Write(LogLevel.ErrorUrgent, "b: `{0}`", b[i].Text.Trim());
                                            Streams.WriteFile(FileSystem.Combine(outputDirectory, "a.txt"), a.GetLines());
                                            version.LoadContent(FileSystem.Combine(outputDirectory, "b.txt"));
                                            return;
                                        }
                                    }
                                }
                            }
                            file.ClearContentCaches();
                        }
                    }
                }
            }
            finally
            {
                // The progress dialog is finished on every exit, including the early return after
                // a mismatch and any exception.
                progress.Finished();
            }
        }
    }
}
