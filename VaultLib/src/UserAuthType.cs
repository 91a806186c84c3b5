/*
 * Declares the user authentication types; only Vault, value 0, exists.
 */
namespace VaultLib
{
	public enum UserAuthType
	{
		Vault = 0
	}
}
