using System; 
using System.Runtime.Serialization.Formatters.Binary;
using VaultLib; 

namespace VaultClientOperationsLib
{
    /// <summary>
    /// An abstract class that allows deriving classes to support batched changes to the cache in order to minimize 
    /// serializations to disk (which are expensive) when we need to update multiple parts of the cache at once.
    /// Sample impl. for AddToRealFileCache below an this ex. :
    /// 
    ///   In our ctor: ctor( _cache ) { _cache.BeginChanges( this.BeginChange ); }
    ///   
    ///   public void AddToRealFileCache(MasterName masterName, string absFilePath, string md5)
    ///   {
    ///     AddToRealFileCache_NonWrapped( masterName, absFilePath, md5 );
    ///
    ///     // Calls our BeginChange() func if we are not currently batched changes (ie. we are not inside another AddToRealFileCache_NonWrapped call elsewhere ), and calls 
    ///    // our EndChange() func, which will serialize our file to to disk, before ending the batched call.
    ///    EndChanges(); 
    ///  }
    /// </summary>
	abstract class BatchedChangesCacheMember : CacheMember
    {
        /// <summary>
        /// The total number of calls to BeginChanges() and EndChanges() performed. If we have 3 BeginChanges() calls and one EndChanges()
        /// call, this variable will have the value of 2.
        /// </summary>
        private int _doingChanges = 0;
        /// <summary>
        /// Ctor that takes in the folder the cache member stores data on disk in.
        /// </summary>
        /// <param name="folder">The folder this member stores data on disk in.</param>
        public BatchedChangesCacheMember(string folder) : base(folder)
        {
        }
        /// <summary>
        /// The total number of calls to BeginChanges() and EndChanges() performed. If we have 3 BeginChanges() calls and one EndChanges()
        /// call, this variable will have the value of 2.
        /// </summary>
        protected int DoingChanges { get { return _doingChanges; } }

        /// <summary>
        /// Starts a block of batched changes. These changes are stored in memory until the last block of changes exits (which are then
        /// serialized immediately to the file system). This functionality is necessary since making cache changes on disk is expensive,
        /// and we sometimes have to make multiple changes in the cache with each API call. Ex:
        /// 
        /// Suppose the cache stores both local hashes and remote hashes per file AND we have a method that adds them both simultaneously.
        /// We can either serialize the cache do disk twice (once for each array added, by writing
        /// 
        /// void AddToLocal() { LocalCache.Add( table ); }
        /// void AddToRemote() { RemoteCache.Add( table ); }
        /// void Add() { AddToLocal(); AddToRemote(); }
        /// 
        /// or we can use BeginChanges and EndChanges so the file is only written to disk once:
        /// 
        /// void AddToLocal() { BeginChange(); LocalCache.Add( table ); EndChange(); }
        /// void AddToRemote() { BeginChange(); RemoteCache.Add( table ); EndChange(); }
        /// void Add() { BeginChange(); AddToLocal(); AddToRemote(); EndChange(); } // Ensures less writes to disk!
        ///
        /// An AddToLocal() can also be called by itself and the database will be written to disk after this modification, if this is what is wanted.
        /// </summary>
        protected void BeginChanges(UpdateFunc updateFunc)
        {
            // MemberLock serializes threads within this process, and the system mutex serializes
            // processes.
            lock (MemberLock)
            {
                // If we aren't already in a batch changes block, syncronize and read from the disk first.
                if (_doingChanges == 0)
                {
                    // Only the outermost BeginChanges takes the system mutex and reloads, so
                    // nested blocks of 3 deep take the mutex once and read the disk once.
                    TakeSystemMutex();
                    // Reloading after taking the mutex means changes are applied to the latest
                    // on-disk state, not a stale copy.
                    try
                    {
                        updateFunc();
                    }
                    catch
                    {
                        ReleaseSystemMutex();
                        throw;
                    }
                }
                // Each BeginChanges must be matched by exactly one EndChanges, or the mutex stays
                // held and nothing is saved.
                _doingChanges++;
            }
        }
        /// <summary>
        /// Exits a block of batched changes. These changes are stored in memory until the last batched change block exits, which are 
        /// then serialized immediately to the disk.
        /// </summary>
        /// <param name="cacheMember">The cache member to serialize to disk if this EndChanges() call concludes all the pending changes outstanding.</param>
        protected void EndChanges(object cacheMember)
        {
            lock (MemberLock)
            {
                // The counter is decremented before the check, so an unmatched call leaves it at
                // -1 and later calls keep throwing.
                _doingChanges--;
                if (_doingChanges < 0)
                    throw new Exception("EndChanges() called too many times.");

                // If no other batches are open, save our changes to the cache
                if (_doingChanges == 0)
                {
                    // The save happens before the mutex is released, so no other process can read
                    // or write the file between this change and its write to disk.
                    try
                    {
                        SaveObjectToDisk(cacheMember);
                    }
                    finally
                    {
                        // The system mutex is released even if SaveObjectToDisk throws.
                        ReleaseSystemMutex();
                    }
                }
            }
        }
    }
}
