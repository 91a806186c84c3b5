namespace VaultLib
{
	// <remarks>
	// These are all possible response codes
	// <remarks>
	public class VaultShadowFolderStatusCode
	{
		/// <summary>
		/// Codes run as 0 and 1 for general results, the 100s for configuration failures, and the
		/// 200s for destination errors.
		/// </summary>
		public const int Success = 0;
		public const int Failure = 1;
		public const int ConfigFileFailure = 101;
		public const int ConfigRegisterFailure = 102;
		public const int InvalidShadowFolderDest = 201;
	}
}
