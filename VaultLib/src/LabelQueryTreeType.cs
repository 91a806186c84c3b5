/*
 * Holds three short constants for label query tree modes.
 */
namespace VaultLib
{
	public class LabelQueryTreeType
	{
		public const short Standard = 0;
		public const short UnpinnedOnly = 1;
		public const short UnpinnedUndeleted = 2;
	}
}
