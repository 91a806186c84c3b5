/*
 * Serializable record of a local item awaiting deletion: its repository path, disk path and ID.
 * The folder subclass adds nothing, because the pending-deletions cache tells folders from files
 * by type.
 */
using System;
using VaultLib;
using VaultClientNetLib;

namespace VaultClientOperationsLib {
	[Serializable]
	public abstract class PendingLocalDeletion {
		
		public string RepositoryPath;
		public string DiskPath;
		public long ID;

		public PendingLocalDeletion(string repositoryPath, string diskPath, long id) {
			RepositoryPath = repositoryPath;
			DiskPath = diskPath;
			ID = id;
		}		
	}

	[Serializable]
	public class PendingLocalDeletion_Folder : PendingLocalDeletion {
		
		public PendingLocalDeletion_Folder(string repositoryPath, string diskPath, long id) : base(repositoryPath, diskPath, id) {}
	}
}
