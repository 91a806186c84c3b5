/*
 * Declares the shared vocabulary of the client operations library as enums for connection, diff,
 * merge, copy, file-time and working-folder choices, plus delegate signatures for events about
 * repositories, connection state, status text, background scans, working-folder associations and
 * tree-node changes. The file holds no state or logic, so behaviour lives in the code that raises
 * these events or switches on these values.
 */
using System;

using VaultLib;

namespace VaultClientOperationsLib
{
   public delegate void ActiveRepositoryChangedEventHandler(object sender, string repositoryName);
   public enum ConnectionStateType { Unconnected, Connecting, Connected, Disconnecting }
   /// <summary>
   /// Handlers receive both the old and the new state, so a move from Connecting to Connected can
   /// be told apart from one from Unconnected to Connected.
   /// </summary>
   public delegate void ConnectionStateChangedEventHandler(object sender, ConnectionStateType oldState, ConnectionStateType newState);
   public enum DiffAgainstType
   {
      PreviousRepositoryVersion,
      CurrentRepositoryVersion,
      WorkingFolderItem,
      Label,
      AnyLocalItem,
      AnyRepositoryItem
   }
   public enum DoubleClickOnFile { View, Edit }
   public enum KindOfMerge { None, ConcurrentEditsFromRepository, MergeBranches }
   public enum LocalCopyType
   {
      Replace,
      Leave,
      Delete,
      Unspecified
   }
   public enum MakeWritableType
   {
      MakeNonMergableFilesReadOnly,
      MakeAllFilesReadOnly,
      MakeAllFilesWritable
   }
   public enum MergeBranchesOperation
   {
      Unknown,
      AddFile,
      MoveFile,
      ShareFile,
      RenameFile,
      ModifyFile,
      DeleteFile,
      AddSubfolder,
      MoveSubfolder,
      ShareSubfolder,
      RenameSubfolder,
      DeleteSubfolder
   }
   public enum MergeBranchesOpFilter { MovesAndShares, Renames, Other }
   public enum MergeType
   {
      OverwriteWorkingCopy,
      MergeLater,
      AttemptAutomaticMerge,
      Unspecified
   }
   public enum PerformDeletionsType { RemoveWorkingCopy, DoNotRemoveWorkingCopy, RemoveWorkingCopyIfUnmodified }
   public enum SetFileTimeType { Current, Modification, CheckIn }
   public delegate void StatusChangedEventHandler(object sender, string message);
   public delegate void BackgroundChangeScanEventHandler(bool started);

   public delegate void WorkingFolderAssociationAddedEventHandler(string repositoryFolder, string diskFolder);
   public delegate void WorkingFolderAssociationRemovedEventHandler(string repositoryFolder, string oldDiskFolder);
   public enum WorkingFolderFileAge { Old, Current, New }
   /// <summary>
   /// The explicit values 0, 1 and 2 fix the integers this serializable enum carries, so reordering
   /// its members does not change them.
   /// </summary>
   [Serializable()]
   public enum WorkingFolderFileMergeState { None = 0, NeedsMerge = 1, Merged = 2 }

   public enum WorkingFolderFileStatus { None, Edited, Merged, Missing, MoreRecent, NeedsMerge, Old, Renegade, Unknown }
   public delegate void TreeNodeEventHandler(string repositoryPath);
   public delegate void TreeNodeChangesBeginEndEventHandler();

   /// <summary>
   /// Being internal, this enum is visible only inside this assembly; its first three members
   /// differ only in whether they name the hidden file, the working file or both.
   /// </summary>
   internal enum UpdateThreadCommandType
   {
      UpdateHiddenAndWorkingFile,
      UpdateHiddenFileOnly,
      UpdateWorkingFileOnly,
      Exit
   }
}
