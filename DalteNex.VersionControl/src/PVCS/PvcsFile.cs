/*
 * Represents one PVCS server file for the provider interface, keeping the connection and server
 * path it was built with. Name and local path are derived from that path, and user name comes from
 * the connection. Most other properties and checks return fixed answers. LoadVersion sends a
 * single "Get" command through the connection, passing the given path after "-a" and then the
 * server path.
 */
using System;
using System.IO;

namespace DalteNex.VersionControl.PVCS
{
	public class PvcsFile : IProviderFile
	{
		private string _path;
		private PvcsConnection _connection;

		public PvcsFile( PvcsConnection connection, string path )
		{
			_connection = connection;
			_path = path;
		}

		public string FullName
		{
			get
			{
				return _path;
			}
		}
		public bool AreServerPathsEqual( string path1, string path2 )
		{
			// Plain string equality, so the comparison is ordinal and case-sensitive.
			return ( path2 == path1 );
		}
		public string Name
		{
			get
			{
				return Path.GetFileName( _path );
			}
		}
		public string Username
		{
			get
			{
				return _connection.Username;
			}
		}

		public ProviderFileType Type
		{
			get
			{
				return ProviderFileType.Binary;
			}
		}

		public ProviderFileState State
		{
			get
			{
				return ProviderFileState.Normal;
			}
		}

		public string TypeScm
		{
			get
			{
				return null;
			}
		}

		public IProviderFileVersionNumber LocalRevision
		{
			get
			{
				return null;
			}
		}


		public string LocalPath
		{
			get
			{
				return _connection.MapServerPathToLocalPath( _path );
			}
		}

		public bool IsLocallyModified( ProviderFile file, bool checkContents )
		{
			// Every file is reported as modified; neither argument is read.
			return true;
		}

		public void LoadVersion( string path, IProviderFileVersionNumber version )
		{
			PvcsCommand cmd = new PvcsCommand( "Get" );
			cmd.Arguments.Add( "-a" + DalteNex.Util.Transform.EscapeForCommandLine( path ) );
			cmd.Arguments.Add( DalteNex.Util.Transform.EscapeForCommandLine( this.FullName ) );

			_connection.ExecuteClientString( new PvcsCommandCollection( cmd ) );
		}

		public void UpdateDifferences( ProviderFile file, ProviderFileVersionCollectionReadOnly versions, DalteNex.Util.IProgressProvider progress )
		{
			// Differences are computed by the ProviderFile from the complete version contents.
			file.UpdateDifferencesByCompleteVersions( versions, progress );
		}

		public int CompareVersions( IProviderFileVersionNumberOrderable r1, IProviderFileVersionNumberOrderable r2 )
		{
			// Both arguments must be PvcsVersionNumber or the cast throws; ordinals 3 and 5 give
			// -2, so r1 sorts first.
			return ((PvcsVersionNumber) r1 ).Ordinal - ((PvcsVersionNumber) r2 ).Ordinal;
		}

		public bool InSameBranch( IProviderFileVersionNumber ver, IProviderFileVersionNumber branch )
		{
			// Any version is treated as lying on any branch.
			return true;
		}
	}
}
