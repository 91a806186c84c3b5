using VaultLib;

namespace VaultLib
{
	/// <summary>
	/// Summary description for VaultRegistry.
	/// </summary>
	public sealed class VaultRegistryEntries
	{
		// registry settings
		public const string		RegistrySystemKey					= "Software\\DorlaRen\\Vault Server";

		// crypto registry keys
		public const string		RegistryCryptoInitVector			= "CryptoInitVector";
		/// <summary>
		/// Keep this string exactly as is, because it is the value name read from the registry.
		/// </summary>
		public const string		RegsitryCryptoKey					= "CryptoKey";

		/// <summary>
		/// The private constructor and sealed class stop this holder of constants from being
		/// created or extended.
		/// </summary>
		private VaultRegistryEntries() {}
	}
}
