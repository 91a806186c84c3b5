using System;
using DalteNex.Util;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// Status of a file
	/// </summary>
	public interface IProviderFile
	{
		/// <summary>
		/// Server path of the file.
		/// </summary>
		string FullName { get; }

		/// <summary>
		/// Compares two server paths to see if they are the same path
		/// </summary>
		bool AreServerPathsEqual(string path1, string path2);

		string Name { get; }
		string Username { get; }
		ProviderFileType Type { get; }
		string TypeScm { get; }
		ProviderFileState State { get; }
		IProviderFileVersionNumber LocalRevision { get; }

		string LocalPath { get; }

		// not really caring about synchronization for now
		// note you can ask all these questions directly to the StorageProvider via mapping LocalPath -> ServerPath, etc

		bool IsLocallyModified(ProviderFile file, bool checkContents);

		/// <summary>
		/// don't use this, call this at the ProviderFile level instead
		/// </summary>
		/// <param name="path"></param>
		/// <param name="version"></param>
		void LoadVersion(string path, IProviderFileVersionNumber version);

		/// <summary>
		/// Compute differences between the provided versions of a file
		/// </summary>
		/// <param name="versions">The versions to compute amongst</param>
		/// <param name="progress">A place to provide progress</param>
		void UpdateDifferences(ProviderFile file, ProviderFileVersionCollectionReadOnly versions, IProgressProvider progress);

		/// <summary>
		/// Compares two version numbers of the same file, like EARLIER versionS are GREATER than NEWER versions
		/// </summary>
		/// <param name="r1"></param>
		/// <param name="r2"></param>
		/// <returns></returns>
		int CompareVersions(IProviderFileVersionNumberOrderable r1, IProviderFileVersionNumberOrderable r2);

		/// <summary>
		/// Compares two version numbers of the same file; gets which ones are from the same branch
		/// </summary>
		/// <param name="r1"></param>
		/// <param name="r2"></param>
		/// <returns></returns>
		bool InSameBranch(IProviderFileVersionNumber r1, IProviderFileVersionNumber r2);
	}
}
