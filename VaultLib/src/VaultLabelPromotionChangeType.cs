namespace VaultLib
{
	/// <remarks>
	/// VaultLabelPromotionChangeType provides the change type constants used
	/// when promoting items within a label.
	/// </remarks>
	public class VaultLabelPromotionChangeType
	{
		/// <summary>
		/// These Add and Delete values match VaultDeltaChangeType, but Modify here is 3 while
		/// Modified there is 5.
		/// </summary>
		public const int Add = 1;
		public const int Delete = 2;
		public const int Modify = 3;
	}
}
