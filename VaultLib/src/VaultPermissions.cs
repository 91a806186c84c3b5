namespace VaultLib
{
	/// <summary>
	/// VaultPermissions
	/// </summary>
	///
	/// <remarks>
	/// VaultPermissions are bitflag definitions for Read, CheckOut, Add, and ReadSubRight.
	/// To query a VaultUserObj sub-rights, one can use the following (C#):
	/// if((VaultPermissions.Read &amp; nMask) > 0)
	/// </remarks>
	public class VaultPermissions
	{
		/// <summary>
		/// Bitflag for Read.
		/// </summary>
		///
		public const uint Read = 0x00000001; 
		/// <summary>
		/// Bitflag for CheckOut.
		/// </summary>
		///
		public const uint CheckOut = 0x00000002;
		/// <summary>
		/// Bitflag for Add.
		/// </summary>
		///
		public const uint Add = 0x00000004;
		/// <summary>
		/// Bitflag for ReadSubRight.
		/// </summary>
		///
		public const uint ReadSubRight = 0xF0000000;
	}
}
