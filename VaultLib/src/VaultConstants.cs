namespace VaultLib
{
	public class VaultConstants
	{
		/// <summary>
		/// Length in bytes of an MD5 hash.
		/// </summary>
		public const int CONST_MD5_LENGTH = 16;
	}
}
