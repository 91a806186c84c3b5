namespace VaultLib
{
	/// <remarks>
	/// VaultHistoryQueryType provides constants that are used when calling getItemProperties3.
	/// VaultHistoryQueryType.FolderVersion will generate resulting query for current version of
	/// folder.  VaultHistoryQueryType.Item <b>must</b> be used when querying for a file's history.
	/// </remarks>
	public class VaultHistoryQueryType
	{
		/// <summary>Queries for folder version.</summary>
		public const byte FolderVersion = 0;
		/// <summary>Queries for item history.</summary>
		public const byte Item = 1;
	}
}
