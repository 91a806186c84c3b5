namespace VaultLib
{
	/// <remarks>
	/// VaultDBLicenseTypes provides constants for use against the getLicense method.
	/// </remarks>
	public class VaultDBLicenseTypes
	{
		/// <summary>
		/// The values are 1 and 4, with no codes defined between them.
		/// </summary>
		public const int SerialNum = 1;
		public const int SimpleSerial = 4;
	}
}
