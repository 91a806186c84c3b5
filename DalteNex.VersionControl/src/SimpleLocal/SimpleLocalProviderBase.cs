using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Xml.Serialization;
using DalteNex.Util;
using DalteNex.VersionControl;

namespace DalteNex.VersionControl.SimpleLocal
{
	/// <summary>
	/// Final class that implements support for IProviderCanBeLocal and has support for most operations of the VSS
	/// provider.  It is intended to correspond to other version control providers that may be added in the future
	/// such as CVS and SubVersion, both of which appear to support the idea of local targets and on-going server
	/// targets, but do not support a secure database like SourceSafe.  
	/// </summary>
	/// <descr>
	/// To implement a new version control provider, sublcass this to gain the implementation of IProviderCanBeLocal
	/// and rename some of the virtual methods in Provider.cs with new signatures that correspond to what you need
	/// to get from the new version control system.
	/// </descr>
	public abstract class SimpleLocalProviderBase : IProviderCanBeLocal, IProviderInteractive
	{
		/// <summary>
		/// Every provider built on this base reports the same token regardless of its Name.
		/// </summary>
		public string NameToken																{ get { return "local"; } }
		public abstract string Name															{ get; }
		public int NumWorkerThreads															{ get { return 2; } }
		public abstract IConnectionEditor ConnectionEditor										{ get; }
		public bool HasCompleteHistory														{ get { return false; } }
		public virtual bool	changeIDsAreMeaningful											{ get { return false; } }

		public IProviderConnectionParameters Connection
		{
			get { return _connection; }
			// The cast throws InvalidCastException if a connection of another type is assigned.
			set { _connection = ( SimpleLocalConnectionBase ) value; }
		}

		public IProviderFile CreateIProviderFile( string serverPath )
		{
			return new SimpleLocalFile( _connection, serverPath );
		}

		public string MapServerPathToLocalPath( string serverPath )
		{
			return _connection.MapServerPathToLocalPath( serverPath );
		}

		/// <summary>
		/// Always returns exactly one server path, since a local path maps to a single location.
		/// </summary>
		public StringCollection MapLocalPathToServerPath( string serverPath )
		{
			StringCollection serverPaths = new StringCollection( );
			serverPaths.Add( _connection.MapLocalPathToServerPath( serverPath ) );
			return serverPaths;
		}

		public StringCollection ControlledLocalPaths
		{
			get
			{
				StringCollection localPaths = new StringCollection( );
				// Every logical drive counts as controlled, so any local path falls under this
				// provider.
				localPaths.AddRange( Directory.GetLogicalDrives( ) );
				return localPaths;
			}
		}

		public string ServerRootPath															{ get { return "/"; } }

		public bool PathExists( string serverPath )
		{
			return Provider.PathExistsImplementationByEnumerateServerPaths( this, serverPath );
		}

		public IEnumerator EnumerateServerPaths( string serverRootPath, bool recursive, bool includeDirectories, bool includeFiles, DateTime earliestTime, DateTime latestTime )
		{
			ArrayList serverPaths = new ArrayList( );
			// The root lists drives rather than folders; each drive is mapped through the
			// connection so callers see server-style paths.
			if ( serverRootPath == "/" )
			{
				ArrayList drives = new ArrayList( 26 );
				foreach ( string drive in Directory.GetLogicalDrives( ) )
				{
					drives.Add( _connection.MapLocalPathToServerPath( drive ) );
					// This calls the mapping a second time purely for the log message.
					Log.Write( LogLevel.Audit, "mapping {0} -> {1}", drive, _connection.MapLocalPathToServerPath( drive ) );
				}
				if ( includeDirectories )
					serverPaths.AddRange( drives );
				if ( recursive )
					foreach ( string drive in drives )
						foreach ( string serverPath in FileSystem.FindFilesAndDirectories( MapServerPathToLocalPath( drive ), recursive, includeDirectories, includeFiles ) )
							serverPaths.Add( _connection.MapLocalPathToServerPath( serverPath ) );
			}
			else
			{
				foreach ( string serverPath in FileSystem.FindFilesAndDirectories( MapServerPathToLocalPath( serverRootPath ), recursive, includeDirectories, includeFiles ) )
					serverPaths.Add( _connection.MapLocalPathToServerPath( serverPath ) );
			}
			return serverPaths.GetEnumerator( );
		}

		public StringCollection GetCheckedOutServerPaths( StringCollection serverDirsRecursive, StringCollection serverDirsNonRecursive, IProgressProvider progress )
		{
			// SSA-specific functionality; always return null
			return null;
		}

		/// <summary>
		/// No real history exists, so every file gets one synthetic HEAD version whose change is
		/// stamped 30 seconds before now in UTC.
		/// </summary>
		public void LoadProviderFileMetaDataInDirectory( ProviderFileCollectionReadOnly files, string serverDirectory, IProgressProvider progress )
		{
			Change change = new Change( );
			change.Author = "Unknown";
			change.Id = 4;
			change.Message = "Last version checked into version control";
			change.TimeStampGmt = DateTime.UtcNow.AddSeconds( -30 );
			foreach ( ProviderFile file in files )
			{
				file.SetLocalPath( new FileInfo( _connection.MapServerPathToLocalPath( file.FullName ) ) );
				// Each file's local path is resolved first so the version update can refer to the
				// file on disk.
				file.ProviderUpdateVersions( new ProviderFileVersionCollectionReadOnly( new ProviderFileVersion( file, new SimpleLocalVersionNumber( 1, "HEAD" ), change ) ), SimpleLocalVersionNumber.Local );
			}
		}

		public void LoadProviderFileVersionsInDirectory( ProviderFileCollectionReadOnly files, string serverDirectory, IProgressProvider progress )
		{
		}

		public StringCollection GetUserList( bool force, IProgressProvider progress )
		{
			StringCollection list = new StringCollection( );
			// Matches the author set on the synthetic change above.
			list.Add( "Unknown" );
			return list;
		}

		public void Commit( ProviderFileCollectionReadOnly files, CommitParameters commitParms, IProgressProvider progress )
		{
			// Only the comment and local paths reach the connection; other commit parameters are
			// not used.
			_connection.Commit( commitParms.Comment, files.GetLocalPaths( ) );
		}

		public void Revert( ProviderFileCollectionReadOnly files )
		{
		}

		public void MarkForActivity( ProviderFileCollectionReadOnly files, ProviderFileState state, IChangeList changeList, IProgressProvider progress )
		{
		}

		public void BringUpToDate( string[] directories, bool recursive, bool overwriteLocalChanges, IProgressProvider progress )
		{
			throw new NotImplementedException( "SimpleLocalProviderBase.BringUpToDate() not yet implemented" );
		}

		private SimpleLocalConnectionBase _connection;
	}
}
