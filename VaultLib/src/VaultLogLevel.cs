namespace VaultLib
{
	/// <remarks>
	/// VaultLogLevel provides constants used with the the _SetLogging call.
	/// </remarks>
	public class VaultLogLevel
	{
		/// <summary>
		/// Only these two levels are defined, with Quiet as zero.
		/// </summary>
		public const int Quiet = 0;
		public const int Debug = 1;
	}
}
