/*
 * Roots of a registry location, numbered 0 to 2.
 */
namespace DalteNex.Util
{
	/// <summary>
	/// Root of a registry location.
	/// </summary>
	public enum RegistryRoot
	{
		Root = 0,
		CurrentUser = 1,
		LocalMachine = 2
	}
}
