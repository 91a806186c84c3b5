namespace VaultLib
{
	/// <summary>
	/// Summary description for VaultHistoryFavoritesType.
	/// </summary>
	public class VaultHistoryFavoriteItemType
	{
		/// <summary>
		/// These codes must stay distinct, because each value identifies one item type.
		/// </summary>
		public const int		User		= 0;
		public const int		FileOrExtString	= 1;
		public const int		Action		= 2;
	}
}
