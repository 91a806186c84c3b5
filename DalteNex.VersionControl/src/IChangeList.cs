using System;
using DalteNex.Util;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// A coherent series of changes to files
	/// </summary>
	public interface IChangeList : IXmlExportable
	{
		/// <summary>
		/// A un...unique...identifying string.
		/// </summary>
		string UniqueID { get; }

		/// <summary>
		/// A string that should look nice to the user
		/// </summary>
		string DisplayString { get; }

		/// <summary>
		/// Commit comment
		/// </summary>
		string Comment { get; set; }

		/// <summary>
		/// Author
		/// </summary>
		string Username { get; }

		/// <summary>
		/// Timestamp indicating last commit time
		/// </summary>
		DateTime Timestamp { get; }

		/// <summary>
		/// true if this change list is ye olde deflte changelist
		/// </summary>
		bool IsDefault { get; }

		/// <summary>
		/// true if this change list is still in pending status and not actually committed
		/// </summary>
		bool IsPending { get; }

		/// <summary>
		/// Count the files in this changelist
		/// </summary>
		/// <param name="progress">A place to report progress</param>
		/// <returns>The number</returns>
		int GetNumFiles(IProgressProvider progress);

		/// <summary>
		/// Enumerate the file details in this change list, try to get a version if complete is true
		/// </summary>
		/// <param name="loadVersions">true to download version information and content</param>
		/// <param name="wereOurFiles">true to blindly assume our cached list of pending client files is the correct answer</param>
		/// <param name="progress">a place to talk about progress</param>
		/// <returns></returns>
		ProviderFileCollectionReadOnly GetFiles(bool loadVersions, bool wereOurFiles, IProgressProvider progress);

		/// <summary>
		/// Get/set the jobs linked to this changelist
		/// </summary>
		ChangeJobCollection Jobs
		{
			// Jobs linked to this change list.
			get;
			set;
		}
	}
}
