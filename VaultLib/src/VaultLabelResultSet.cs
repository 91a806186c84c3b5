namespace VaultLib
{
	/// <remarks>
	/// VaultLabelResultSet provides constants that determine which set of results are
	/// desired - strictly labelled items (MainLabelResultSet), or items that are effected
	/// by "recursive labelling" (RecursiveLabelResultSet).
	/// </remarks>
	public class VaultLabelResultSet
	{
		/// <summary>
		/// Selects strictly labelled items or the larger set affected by recursive labelling.
		/// </summary>
		public const int MainLabelResultSet = 1;
		public const int RecursiveLabelResultSet = 2;
	}
}
