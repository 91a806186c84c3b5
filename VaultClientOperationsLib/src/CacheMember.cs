using System; 
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using VaultLib; 


namespace VaultClientOperationsLib
{
    /// <summary>
    /// A member class of CacheManager that stores a cache collection to disk.
    /// </summary>
	abstract class CacheMember
	{
		#region Private members
        /// <summary>
        /// The folder this cache member stores itself on disk in.
        /// </summary>
		private string _folder = null;
        /// <summary>
        /// The shortname of the cache class which is used to store itself on disk.
        /// </summary>
		private string _shortname = null;
        /// <summary>
        /// The amount of time in miliseconds we wait for the system mutex when accessing our method.
        /// </summary>
		protected uint _systemMutexTimeout = 30000;
        /// <summary>
        /// The system mutex that allows us to sync reads/write operations to this cache member.
        /// </summary>
		protected SystemMutex _systemMutex = null;
        /// <summary>
        /// The last time the cache member on disk was stamped.
        /// </summary>
		private DateTime _lastSyncTime = DateTime.MinValue;
        /// <summary>
        /// Generic lock that is available to subclasses to operation 
        /// </summary>
		private object _memberLock = new object(); 
		#endregion

        /// <summary>
        /// Ctor that takes in the folder this member stores data on disk in.
        /// </summary>
        /// <param name="folder">The folder this member stores data on disk in.</param>
		public CacheMember(string folder)
		{			
			_folder = folder;
			// The type name of the concrete subclass becomes the file name, so two subclasses in
			// one folder write separate files.
			_shortname = this.GetType().Name;
			// The mutex name combines the class name with a hash of the folder, so every process
			// using the same class and folder shares one lock, while other folders or cache
			// classes get separate locks.
			_systemMutex = new SystemMutex("Vault_" + _shortname + "_" + Misc.GetStringHashCode(_folder).ToString()); 
		}

        /// <summary>
        /// Generic lock that is available to subclasses to operation 
        /// </summary>
        public object MemberLock { get { return _memberLock; } }

        #region Protected members
        /// <summary>
        /// Ensures the cache folder exists.
        /// </summary>
		protected void EnsureFolderExists()
		{
			Directory.CreateDirectory(_folder);
		}
        /// <summary>
        /// Deserializes a cache member into memory.
        /// </summary>
        /// <param name="o">The object that stores the serialized output.</param>
        /// <param name="lastSyncTime">The last write time of the on-disk file once the file is read.</param>
        /// <returns>True if the deserialization was successful.</returns>
		protected virtual bool DeserializeCacheMember(ref object o, ref DateTime lastSyncTime)
		{
			if (_folder == null)
				return false;

			FileStream fs = null;
			StreamReader sr = null;			
			bool success = false;

			try
			{
                // FileShare.None keeps other writers out while the file is read.
                fs = new FileStream(CacheMemberFile, FileMode.Open, FileAccess.Read, FileShare.None);

				sr = new StreamReader(fs);			

				IFormatter formatter = new BinaryFormatter();				
				o = formatter.Deserialize(fs); 
				success = true; 
			}
			catch (Exception)
			{
				// Any failure to open or deserialize, including a missing file, is reported as
				// false rather than thrown, and o is left unchanged.
				return false;
			}
			finally
			{
				if (sr != null)
					sr.Close(); 

				if (fs != null)
					fs.Close();

				// The write time is recorded only after the streams are closed and only on
				// success, so a failed read never marks the file as synced.
				if (success)
                    lastSyncTime = File.GetLastWriteTime(CacheMemberFile);
			}

			return true; 			
		}
        /// <summary>
        /// Serializes a cache member to disk.
        /// </summary>
        /// <param name="o">The object to serialize to disk.</param>
        /// <param name="lastSyncTime">The last write time of the on-disk file once the file is written.</param>
        /// <returns>True if the serialization was successful.</returns>
		protected virtual bool SerializeCacheMember(object o, ref DateTime lastSyncTime)
		{
			if (_folder == null)
				return false;

			// The folder may have been deleted since construction, so it is recreated before every
			// write.
			EnsureFolderExists(); 

			FileStream fs = null;
			BufferedStream bs = null; 
			StreamWriter sw = null;			
			bool success = false;

			try
			{
				// FileMode.Create truncates an existing file, so a failed serialization can leave
				// a partial file on disk.
				fs = new FileStream(CacheMemberFile, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
				bs = new BufferedStream(fs, 32768); 

				sw = new StreamWriter(bs); 

				IFormatter formatter = new BinaryFormatter(); 				
				formatter.Serialize(bs, o); 

				success = true; 
			}
			catch (Exception e)
			{
				// Unlike reading, write errors propagate to the caller, so SerializeCacheMember
				// never returns false once the folder is set.
				throw e;
			}
			finally
			{				
				if (sw != null)
					sw.Close();

				if (bs != null)
					bs.Close();

				if (fs != null)
					fs.Close();

				// The write time is read after all streams are closed, so the stamp matches the
				// final flush and the next UpdateObjectFromDisk skips reloading this instance's
				// own write.
				if (success)
                    lastSyncTime = File.GetLastWriteTime(CacheMemberFile);
			}

			return true; 			
		}
        /// <summary>
        /// Takes the system mutex on the cache member. Blocks until it gets the mutex.
        /// </summary>
		protected void TakeSystemMutex()
		{
			// Waits at most _systemMutexTimeout, 30000 ms by default, for another process holding
			// this cache member.
			_systemMutex.Take(_systemMutexTimeout); 
		}
        /// <summary>
        /// Releases the system mutex on the cache member.
        /// </summary>
		protected void ReleaseSystemMutex()
		{
			_systemMutex.Release();
		}		
        /// <summary>
        /// Updates a cached object from disk.
        /// </summary>
        /// <param name="o">The object to store the on-disk contents in.</param>
        /// <returns>True if an update from disk occured or false if the object was already synced.</returns>
		protected bool UpdateObjectFromDisk(ref object o)
		{			
			if (_folder == null)
				return false;

			// Reloading happens only when the file's write time differs from the one recorded at
			// the last read or write, so a file this instance just wrote is not read back.
			if (File.Exists(CacheMemberFile) && File.GetLastWriteTime(CacheMemberFile) != _lastSyncTime)
			{
				// On a failed read, _lastSyncTime keeps its old value, so the next call tries the
				// file again.
				if (DeserializeCacheMember(ref o, ref _lastSyncTime))
					return true;
			}		

			return false; 
		}
        /// <summary>
        /// Serializes a cache member to disk.
        /// </summary>
        /// <param name="o">The cache member to serialize to disk.</param>
		protected void SaveObjectToDisk(object o)
		{
			if (_folder == null)
				return; 

			SerializeCacheMember(o, ref _lastSyncTime); 
		}
        #endregion

        /// <summary>
        /// The cache member file that stores the cache data on disk.
        /// </summary>
		public string CacheMemberFile
        {
            // The file is the folder plus the short name, for example the folder joined with the
            // class name, with no extension.
            get { return Path.Combine( _folder, _shortname ); }
        }
        /// <summary>
        /// The folder the cache member is stored in.
        /// </summary>
        public string Folder
        {
            get { return _folder; }
        }

        /// <summary>
        /// A function that refreshes a cache member from disk.
        /// </summary>
        public delegate void UpdateFunc();
    }
}
