using System;
using System.Threading;
using VaultLib;

namespace VaultLib
{
	/// <summary>
	/// Summary description for SystemMutex.
	/// </summary>
	public class SystemMutex : IDisposable
	{
		/// <summary>
		/// Closed by Dispose; Close frees the handle and does not give up ownership, so call
		/// Release first.
		/// </summary>
		private Mutex _mutex = null;

		/// <summary>
		/// A named mutex is shared by every process that opens the same name. Passing false means
		/// it is created without an owner, so the caller must Take it before Release.
		/// </summary>
		public SystemMutex( String name )
		{
			// create the underlying windows system mutex
			_mutex = new Mutex( false, name );
			SimpleLogger.Log.WriteLine( "mutex", "Created mutex {0} ({1})", _mutex.Handle.ToString(), name );
		}

		public static SystemMutex LockFile( String fileOrFolderPath )
		{
			// Paths are lowercased before hashing, so paths that differ only in case map to the
			// same mutex name.
			SimpleLogger.Log.WriteLine( "mutex", "LockFile called for file {0}", fileOrFolderPath );

			// create a named mutex for this operation
			SystemMutex mutex = new SystemMutex( "Vault_File_ " + fileOrFolderPath.ToLower().GetHashCode().ToString() );

			try
			{
				// wait for mutex to become availble, or timeout after 5 seconds - should not occur
				// This mutex is target specific because it only prevents overlapping operations.
				mutex.Take( 5000 );
			}
			catch
			{
				// On a timeout the handle is closed before the exception goes on, so a failed lock
				// does not leave a handle open.
				mutex.Dispose();
				throw;
			}

			// return locked mutex
			return mutex;
		}

		public void Take()
		{
			// This waits with no time limit.
			_mutex.WaitOne();
			SimpleLogger.Log.WriteLine( "mutex", "Took mutex {0}", _mutex.Handle.ToString() );
		}

		public void Take( UInt32 ms )
		{
			// wait for mutex to become availble, or timeout
			if( false == _mutex.WaitOne( (int)ms, false ) )
			{
				SimpleLogger.Log.WriteLine( "mutex", "Wait timeout for mutex {0} after {1} milliseconds", _mutex.Handle.ToString(), ms.ToString() );
				throw new Exception( String.Format( "Wait timeout for mutex after {0} milliseconds.", ms.ToString() ) );
			}

			SimpleLogger.Log.WriteLine( "mutex", "Took mutex {0}", _mutex.Handle.ToString(), ms.ToString() );
		}

		public void Release()
		{
			// ReleaseMutex throws if the calling thread does not own the mutex, so only the thread
			// that called Take may call this.
			_mutex.ReleaseMutex();
			SimpleLogger.Log.WriteLine( "mutex", "Released mutex {0}", _mutex.Handle.ToString() );
		}

		public void Dispose()
		{
			_mutex.Close();
		}

	}
}
