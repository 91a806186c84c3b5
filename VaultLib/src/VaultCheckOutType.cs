namespace VaultLib
{
	/// <remarks>
	/// VaultCheckOutType provides several constants that are used when specifying
	/// a "check out type" to the Login3() method call.  
	/// <br>VaultCheckOutType.CheckOut:</br> Multiple users may check out an item and
	/// make modification to it.
	/// <br>VaultCheckOutType.Exclusive:</br> Locks down an item so the current user is
	/// the only user who can modify it.
	/// </remarks>
	public class VaultCheckOutType
	{
		/// <summary>
		/// None (0) and Undefined (255) are distinct values, so a caller must test for each one
		/// separately.
		/// </summary>
		public const byte None = 0;
		
		/// <summary>
		/// VaultCheckOutType.CheckOut used when a user wants to check an items out,
		/// or acquire a working copy.  Multiple users may check out files or folders,
		/// and make changes to them.  Merges may be required upon check-in.
		/// </summary>
		public const byte CheckOut = 1;
		/// <summary>
		/// VaultCheckOutType.Exclusive used when a user wants to check out a working
		/// copy of an item that allows only the current user to make modifications to 
		/// the item.
		/// </summary>
		public const byte Exclusive = 2;
		/// <summary>
		/// Overrides per-folder checkout settings for the whole repository.
		/// </summary>
		public const byte RepositorySingleCheckout = 3;
		/// <summary>
		/// VaultCheckOutType.Undefined checkout type.
		/// </summary>
		public const byte Undefined = 255;
	}
}
