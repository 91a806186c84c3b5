namespace VaultLib
{
	/// <remarks>
	/// VaultLogArchive provides constants related to the _SetLogArchiveOption call.
	/// </remarks>
	public class VaultLogArchive
	{
		/// <summary>
		/// Monthly is 4 with no 3 in use, so the values may be tested as bit flags.
		/// </summary>
		public const int Never = 0;
		public const int Daily = 1;
		public const int Weekly = 2;
		public const int Monthly = 4;
	}
}
