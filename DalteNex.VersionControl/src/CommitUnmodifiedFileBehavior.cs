namespace DalteNex.VersionControl
{
	/// <summary>
	/// How to handle bums who try to commit unchanged files
	/// </summary>
	public enum CommitUnmodifiedFileBehavior
	{
		/// <summary>
		/// Commit them normally
		/// </summary>
		CommitNormally,

		/// <summary>
		/// Un-mark them for edit
		/// </summary>
		Uncheckout,

		/// <summary>
		/// Leave checked out on behalf of somebody likely to edit it later
		/// </summary>
		LeaveCheckedOut
	}
}
