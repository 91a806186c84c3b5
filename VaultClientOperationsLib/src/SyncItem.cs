/*
 * Pending repository changes as plain serializable data. The concrete type names the operation
 * (delete, rename or move of a file or folder). Rename and move items keep the source path in
 * RepositoryPath and the destination in NewRepositoryPath. Paths are stored exactly as given,
 * without validation.
 */
using System;
using VaultLib;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// [Serializable] is not inherited, so each subclass repeats it, and a subclass without it
	/// cannot be serialized. Runtime serialization records fields by name, so renaming
	/// _repositoryPath or _newRepositoryPath changes the serialized form.
	/// </summary>
	[Serializable]
	public abstract class SyncItem
	{
		protected string _repositoryPath;
		public SyncItem(string repositoryPath) { _repositoryPath = repositoryPath; }

		public string RepositoryPath { get { return _repositoryPath; } set { _repositoryPath = value; } }
	}

	[Serializable]
	public abstract class SyncItem_Rename_Move : SyncItem
	{
		protected string _newRepositoryPath;
		public SyncItem_Rename_Move(string oldRepositoryPath, string newRepositoryPath) : base(oldRepositoryPath)
		{
			_newRepositoryPath = newRepositoryPath;
		}

		public string NewRepositoryPath { get { return _newRepositoryPath; } set { _newRepositoryPath = value; } }
	}

	[Serializable]
	public class SyncItem_DeleteFile : SyncItem
	{
		public SyncItem_DeleteFile(string repositoryPath) : base(repositoryPath) { }
	}
	[Serializable]
	public class SyncItem_DeleteFolder : SyncItem
	{
		public SyncItem_DeleteFolder(string repositoryPath) : base(repositoryPath) { }
	}

	[Serializable]
	public class SyncItem_RenameFile : SyncItem_Rename_Move
	{
		public SyncItem_RenameFile(string oldRepositoryPath, string newRepositoryPath) : base(oldRepositoryPath, newRepositoryPath) { }
	}
	/// <summary>
	/// The file and folder variants carry identical data, so only the runtime type distinguishes
	/// them.
	/// </summary>
	[Serializable]
	public class SyncItem_RenameFolder : SyncItem_Rename_Move
	{
		public SyncItem_RenameFolder(string oldRepositoryPath, string newRepositoryPath) : base(oldRepositoryPath, newRepositoryPath) { }
	}

	[Serializable]
	public class SyncItem_MoveFile : SyncItem_Rename_Move
	{
		public SyncItem_MoveFile(string oldRepositoryPath, string newRepositoryPath) : base(oldRepositoryPath, newRepositoryPath) { }
	}
	[Serializable]
	public class SyncItem_MoveFolder : SyncItem_Rename_Move
	{
		public SyncItem_MoveFolder(string oldRepositoryPath, string newRepositoryPath) : base(oldRepositoryPath, newRepositoryPath) { }
	}
}
