/*
 * Declares the watcher types; only AllChanges, value 0, exists.
 */
namespace VaultLib
{
	public enum VaultWatcherType
	{
		AllChanges = 0
	}
}
