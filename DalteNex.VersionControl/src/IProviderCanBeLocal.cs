using System.Collections.Specialized;
using DalteNex.Util;

namespace DalteNex.VersionControl
{
	/*
		Provider providers access to:
		-file update listings
		-commits
		-checkouts
		-other control ops
	*/
	public interface IProviderCanBeLocal : IProvider
	{
		/// <summary>
		/// What local path does a server path correspond to?
		/// </summary>
		/// <param name="serverPath"></param>
		/// <returns></returns>
		string MapServerPathToLocalPath(string serverPath);

		/// <summary>
		/// What server paths could a local path correspond to?
		/// 
		/// Consider the case where a local resource is mapped to multiple server resources,
		/// a client may choose to provide any of these mappings.
		/// 
		/// Though not synchronized *now*, deleted files may have already been synchronized and
		/// must be mapped as though they existed.
		/// </summary>
		/// <param name="localPath">the input local path</param>
		/// <returns>a relative server path with wildcards</returns>
		StringCollection MapLocalPathToServerPath(string localPath);

		/// <summary>
		/// What local paths can SourceTools work with?
		/// </summary>
		StringCollection ControlledLocalPaths
		{
			// Local roots that the provider can map back to the server.
			get;
		}

		/// <summary>
		/// List servers paths that are currently checked out from the server
		/// </summary>
		/// <param name="serverDirsRecursive">Look in these directories recursively</param>
		/// <param name="serverDirsNonRecursive">Look in these directories, but no further!</param>
		/// <param name="progress">A place to put progress details</param>
		/// <returns>a collection of the matching checked out files</returns>
		StringCollection GetCheckedOutServerPaths(StringCollection serverDirsRecursive, StringCollection serverDirsNonRecursive, IProgressProvider progress);

		/// <summary>
		/// Save the contents of the supplied file collection modifications as permanent history.
		/// </summary>
		/// <param name="files">The collection of files to be commited</param>
		/// <param name="commitParms">Particulars about how the commit should be done</param>
		/// <param name="progress">A place to display details of progress</param>
		void Commit(ProviderFileCollectionReadOnly files, CommitParameters commitParms, IProgressProvider progress);
	
		/// <summary>
		/// Restore the current local files in the collection to the version controlled state.
		/// </summary>
		/// <param name="files">The files to revert</param>
		void Revert(ProviderFileCollectionReadOnly files);

		/// <summary>
		/// Mark the files so they correspond to the specified state, perhaps caused by a check out operation
		/// </summary>
		/// <param name="files">The files to change</param>
		/// <param name="state">The new state</param>
		/// <param name="changeList">optional -- the changelist to put the files in</param>
		/// <param name="progress">A place for details of progress</param>
		void MarkForActivity(ProviderFileCollectionReadOnly files, ProviderFileState state, IChangeList changeList, IProgressProvider progress);
	}
}
