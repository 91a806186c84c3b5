namespace VaultLib
{
	/// <remarks>
	/// VaultLabelResultType provides constant definition for determining how
	/// a "VersionsResult" item relates to the label query.
	/// </remarks>
	public class VaultLabelResultType
	{
		/// <summary>
		/// MainLabel is the item that carries the label itself, while codes 2 and 3 come from
		/// recursive labelling.
		/// </summary>
		public const short MainLabel = 1;					// Actual Labelled Item
		public const short InheritedLabel = 2;				// Item is not labelled because of "Recursive Labling", but it is the same version as the Primary Item
		public const short RecursiveLabel = 3;				// Item *is* labelled because of "Recursive Labeling"
	}
}
