/*
 * Serializable record of one user's watch on a path, defaulting to all changes.
 */
namespace VaultLib
{
	using System;

	[System.Serializable]
	public class VaultWatcher
	{
		public string FullPath = "";
		public long ID = 0;
		public int UserID = 0;
		public VaultWatcherType WatcherType = VaultWatcherType.AllChanges;
	}
}
