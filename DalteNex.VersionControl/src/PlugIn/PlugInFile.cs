/*
 * Represents one file of a plug-in provider, identified only by its path. Most file properties
 * return fixed answers: the type is binary, the state is normal, there is no local revision or
 * path, and the file is never locally modified. Loading a version is passed to the connection's
 * configuration, and ordering versions compares PlugInVersionNumber ordinals.
 */
using System;
using DalteNex.Util;

namespace DalteNex.VersionControl.PlugIn
{
	public class PlugInFile : IProviderFile
	{
		private string _path;
		private PlugInConnection _connection;

		public PlugInFile (PlugInConnection connection, string path)
		{
			_connection = connection;
			_path = path;
		}

		public string FullName
		{
			get {
				return _path;
			}
		}

		/// <summary>
		/// Compares with ordinal, case-sensitive string equality, so two paths that differ only in
		/// case or separator are unequal.
		/// </summary>
		public bool AreServerPathsEqual (string path1, string path2)
		{
			return (path2 == path1);
		}

		public string Name
		{
			get {
				return System.IO.Path.GetFileName (_path);
			}
		}

		public string Username
		{
			get {
				return SmartEnvironment.UserName;
			}
		}

		public ProviderFileType Type { 
			get {
				return ProviderFileType.Binary;
			}
		}

		public ProviderFileState State
		{
			get {
				return ProviderFileState.Normal;
			}
		}

		public string TypeScm
		{
			get {
				return null;
			}
		}

		public IProviderFileVersionNumber LocalRevision
		{
			get {
				return null;
			}
		}

		public string LocalPath
		{
			get {
				return null;
			}
		}

		public bool IsLocallyModified (ProviderFile file, bool checkContents) {
			return false;
		}
		
		public void LoadVersion(string path, IProviderFileVersionNumber version)
		{
			// The version is identified to the configuration only by its ToString text.
			_connection.Configuration.LoadFileContents (path, FullName, version.ToString ());
		}


		public void UpdateDifferences(ProviderFile file, ProviderFileVersionCollectionReadOnly versions, IProgressProvider progress)
		{
			// Differences are worked out by ProviderFile from the complete content of each
			// version.
			file.UpdateDifferencesByCompleteVersions(versions, progress);
		}


		public int CompareVersions(IProviderFileVersionNumberOrderable r1, IProviderFileVersionNumberOrderable r2)
		{
			// Both arguments must be PlugInVersionNumber, or the cast throws; the sign of the
			// ordinal difference gives the order, and zero means equal.
			return ((PlugInVersionNumber)r1).Ordinal - ((PlugInVersionNumber)r2).Ordinal;
		}

		public bool InSameBranch(IProviderFileVersionNumber ver, IProviderFileVersionNumber branch)
		{
			return true;
		}
	}
}
