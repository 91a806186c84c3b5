namespace VaultLib
{
	/// <remarks>
	/// VaultDeltaChangeType provides constants that are used when specifying a
	/// "delta" operation on a folder's (or any subfolder's) contents.  The
	/// delta operation takes a long and computes a delta between the long
	/// and the current version of the folder, returning an XML string containing
	/// a list of changes - files or subfolders that have been deleted, renamed, or
	/// have been added that have a version newer than the lVersionNumber argument's version.
	/// </remarks>
	public class VaultDeltaChangeType
	{
		/// <summary>
		/// Add change type
		/// </summary>

		public const int Add = 1;
		/// <summary>
		/// Delete change type
		/// </summary>

		public const int Delete = 2;
		/// <summary>
		/// Rename change type
		/// </summary>

		public const int Rename = 4;
		/// <summary>
		/// Modified change type
		/// </summary>

		public const int Modified = 5;
	}
}
