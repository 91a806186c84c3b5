/*
 * Caches the check-out items for one folder, passing the folder to the CacheMember base
 * constructor. The array starts empty rather than null, so callers can loop over it before
 * anything is assigned.
 */
namespace VaultClientOperationsLib
{
	//################################################################################
	//################################################################################
	internal class CacheMember_CheckOuts : CacheMember
	{
		//##############################################################################
		private VaultLib.VaultCheckOutItem[] _checkOuts = new VaultLib.VaultCheckOutItem[0];
		//##############################################################################
		public CacheMember_CheckOuts(string folder):base(folder)
		{
		}
		//##############################################################################
		public VaultLib.VaultCheckOutItem[] CheckOuts
		{
			// Returns the stored array itself, not a copy, so changing its elements changes the
			// cached data.
			get{return _checkOuts;}
			// Stores the given array as it is, with no copy or null check, replacing the empty
			// default.
			set{_checkOuts = value;}
		}

	} // class CacheMember_CheckOuts
}
