using System;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// A working file to delete once its deletion on the server is seen. LastModificationDate is
	/// the write time the file had after the last get, so a file edited since then can be kept.
	/// </summary>
	[Serializable]
	public class PendingLocalDeletion_File : PendingLocalDeletion
	{
		public DateTime LastModificationDate;

		public PendingLocalDeletion_File(string repositoryPath, string diskPath, long id, DateTime lastModificationDate) : base(repositoryPath, diskPath, id)
		{
			LastModificationDate = lastModificationDate;
		}
	}
}
