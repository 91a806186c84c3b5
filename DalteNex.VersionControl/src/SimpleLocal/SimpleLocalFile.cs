/*
 * Presents a plain local file to the version control layer, answering most queries with fixed
 * values and handing path mapping and content loading to the connection it was built with. Every
 * instance reports itself as binary, normal and locally modified, with no local revision.
 */
using System;
using System.IO;
using DalteNex.Util;

using DalteNex.VersionControl.Cvs;

namespace DalteNex.VersionControl.SimpleLocal
{
	public class SimpleLocalFile : IProviderFile
	{
		public SimpleLocalFile(SimpleLocalConnectionBase connection, string path)
		{
			_connection = connection;
			_path = path;
		}
	
		#region IProviderFile Members

		public string FullName
		{
			get { return _path; }
		}

		public bool AreServerPathsEqual(string path1, string path2)
		{
			return FileSystem.DoLocalFilesystemPathsMatch(path1, path2);
		}

		public string Name
		{
			get 
			{
				return Path.GetFileName(_path);
			}
		}

		public string Username 
		{
			get
			{
				return SmartEnvironment.UserName;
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
				return _connection.MapServerPathToLocalPath(_path);
			}
		}

		public bool IsLocallyModified(ProviderFile file, bool checkContents)
		{
			return true;
		}

		public void LoadVersion(string path, IProviderFileVersionNumber version)
		{
			// The version argument is ignored: the connection is given the mapped local path and
			// the requested path, so the same head data is loaded for any version.
			_connection.LoadHeadData(LocalPath, path);
		}

		public void UpdateDifferences (ProviderFile file, ProviderFileVersionCollectionReadOnly versions, IProgressProvider progress)
		{
			file.UpdateDifferencesByCompleteVersions(versions, progress);
		}

		public int CompareVersions(IProviderFileVersionNumberOrderable r1, IProviderFileVersionNumberOrderable r2)
		{
			// The ordinal difference gives the sign the ordering needs, so ordinals 5 and 3 give 2
			// and r1 sorts after r2; both arguments must be SimpleLocalVersionNumber or the cast
			// throws.
			return ((SimpleLocalVersionNumber)(object)r1).Ordinal - ((SimpleLocalVersionNumber)(object)r2).Ordinal;
		}

		public bool InSameBranch(IProviderFileVersionNumber ver, IProviderFileVersionNumber branch)
		{
			return true;
		}

		#endregion

		#region Private Fields

		private string _path;
		private SimpleLocalConnectionBase _connection;

		#endregion
	}
}
