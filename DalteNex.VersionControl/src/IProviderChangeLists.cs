using DalteNex.Util;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// A Provider that ALSO supports ChangeLists
	/// </summary>
	public interface IProviderChangeLists
	{
		/// <summary>
		/// Get a list of the changelists the provider understands
		/// </summary>
		/// <returns></returns>
		ChangeListCollection GetChangeLists();

		/// <summary>
		/// Add a new changelist to the system
		/// </summary>
		/// <param name="changeId"></param>
		/// <param name="comment"></param>
		/// <param name="leaveCheckedOut"></param>
		void Commit(int changeId, string comment, bool leaveCheckedOut);

		/// <summary>
		/// Test whether or not a given string user-id represents a special change id that can't be queried.
		/// </summary>
		/// <param name="changeId"></param>
		/// <returns></returns>
		bool IsSpecialChangeList(string changeId);

		/// <summary>
		/// Signals whether or not this provider supports getting an actual IChangeList object from a change ID
		/// </summary>
		bool SupportsGetOldChangeList
		{
			// When false, GetOldChangeList cannot be relied on.
			get;
		}

		/// <summary>
		/// gets an IChangeList object representing a changelist, but does not add it to the internal change list collection
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		IChangeList GetOldChangeList(string id);
	}
}
