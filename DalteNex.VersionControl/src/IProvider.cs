using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using DalteNex.Util;

namespace DalteNex.VersionControl
{
	/*
		 * BIG QUESTION: 
			 * 1, How does client determine whether a server path found on a Provider is a DIRECTORY or a FILE?
			 * The only knowledge about a path a provider tells you is its server path name in string.
			 * How does client figure it out whether the path is a directory or an actual file?
			 * In the old days, Directory and File classes hides this difference.  But in StorageProvider
			 * Level, we have to find out explicitly.
		 */

	/// <summary>
	/// A providing of control of a version control system
	/// </summary>
	public interface IProvider
	{
		/// <summary>
		/// The text describing this provider (must be unique among all providers in group)
		/// </summary>
		string Name { get; }

		/// <summary>
		/// A string that uniquely identifies this provider type (must be unique within executable, a heuristic test can be written to make sure only one exists)
		/// </summary>
		string NameToken { get; }

		/// <summary>
		/// The maximum number of worker threads the current provider can tolerate.
		/// </summary>
		int NumWorkerThreads { get; }

		/// <summary>
		/// Whether or not the provider can fully return old versions of files
		/// </summary>
		bool HasCompleteHistory { get; }

		/// <summary>
		/// Whether or not change IDs are meaningful (e.g. In SVN 3 was committed before 2)
		/// </summary>
		bool changeIDsAreMeaningful { get; }

		/// <summary>
		/// Connection parameters for the connection
		/// </summary>
		IProviderConnectionParameters Connection
		{
			// Connection parameters; the server paths and other queries depend on them.
			get; set;
		}

		/// <summary>
		/// The root path on the server of all this connection's resources
		/// </summary>
		string ServerRootPath { get; }

		/// <summary>
		/// Enumerate through paths on the server
		/// </summary>
		/// <param name="serverRootPath">create an enumeration starting at serverRootPath (must be the connection's ServerRootPath)</param>
		/// <param name="recursive">recursively search folders for files</param>
		/// <param name="includeDirectories">return directories in the enumeration</param>
		/// <param name="includeFiles">return files in the enumeration</param>
		/// <param name="earliestTime">return files without checking for versions older than earliestTime</param>
		/// <param name="latestTime">return files without checking for versions newer than latestTime</param>
		/// <returns></returns>
		IEnumerator EnumerateServerPaths(string serverRootPath, bool recursive, bool includeDirectories, bool includeFiles, DateTime earliestTime, DateTime latestTime);

		/// <summary>
		/// find out if the given server path is actually there
		/// </summary>
		/// <param name="serverPath">The path to check</param>
		/// <returns>true if the path exists</returns>
		bool PathExists(string serverPath);

		/// <summary>
		/// Create a provider file object for the given path
		/// </summary>
		/// <param name="serverPath">The path to create from</param>
		/// <returns></returns>
		IProviderFile CreateIProviderFile(string serverPath);

		/// <summary>
		/// Load metadata for all the files in the specified server directory
		/// </summary>
		/// <param name="files">Files to update</param>
		/// <param name="serverDirectory">Directory to query for</param>
		/// <param name="progress">A place to provide progress</param>
		void LoadProviderFileMetaDataInDirectory(ProviderFileCollectionReadOnly files, string serverDirectory, IProgressProvider progress);

		/// <summary>
		/// Load all version information for all the files in the specified server directory
		/// </summary>
		/// <param name="files">Files to update</param>
		/// <param name="serverDirectory">Directory to query for</param>
		/// <param name="progress">A place to provide progress</param>
		void LoadProviderFileVersionsInDirectory(ProviderFileCollectionReadOnly files, string serverDirectory, IProgressProvider progress);

		/// <summary>
		/// Get a list of the users known by the version control provider
		/// </summary>
		/// <param name="force">re-ask the server?</param>
		/// <param name="progress">a place to display details of progress</param>
		/// <returns></returns>
		StringCollection GetUserList(bool force, IProgressProvider progress);
	}
}
