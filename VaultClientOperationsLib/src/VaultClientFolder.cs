using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using VaultLib;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// VaultClientFolder represents an individual folder in the Vault
	/// </summary>
	[Serializable]
	public class VaultClientFolder : VaultClientTreeObject
	{
		/// <summary>
		/// These must match the Change values on incoming deltas. Any other value is ignored by the
		/// switches below.
		/// </summary>
		private const int ChangeAdd = 1;
		private const int ChangeDelete = 2;
		private const int ChangeMove = 4;
		private const int ChangeUpdate = 5;

		protected VaultClientFileColl _files = new VaultClientFileColl();
		protected VaultClientFolderColl _folders = new VaultClientFolderColl();


		/// <summary>
		/// Starts with empty file and folder collections from the field initializers. Clone relies
		/// on this before copying fields in.
		/// </summary>
		public VaultClientFolder() : base(null, 0, 0, 0, null, System.DateTime.Now,
			System.DateTime.Now, 0, false, false)
		{
		}

		public VaultClientFolder(VaultFolderDelta fd, VaultClientFolder parent)
			: base(parent, fd.ID, fd.Version, fd.ObjVerID, fd.Name, fd.ModifiedDate,
				fd.TxDate,  fd.PinFromObjVerID, fd.Snapshot, fd.Branched)
		{
			VaultClientFolder_Real(fd, null);
		}

		public VaultClientFolder(VaultFolderDelta fd, VaultClientFolder parent, TreeCache treeCache)
			: base(parent, fd.ID, fd.Version, fd.ObjVerID, fd.Name, fd.ModifiedDate,
			fd.TxDate, fd.PinFromObjVerID, fd.Snapshot, fd.Branched)
		{
			VaultClientFolder_Real(fd, treeCache);
		}

		/// <summary>
		/// Only children marked ChangeAdd are built into the new subtree; other change kinds are
		/// skipped here.
		/// </summary>
		private void VaultClientFolder_Real(VaultFolderDelta fd, TreeCache treeCache)
		{
			if(fd.Folders != null)
			{
				foreach(VaultFolderDelta child in fd.Folders)
				{
					if (child.Change == ChangeAdd)
					{
						if (treeCache != null)
						{
							// remove pending local deletion info, since the folder or one of its contents 
							// still exists on the server
							treeCache.RemovePendingLocalDeletionByRepositoryPath(RepositoryPath.Combine(FullPath, child.Name));
						}

						_folders.Add(new VaultClientFolder(child, this, treeCache));
					}
				}
			}
			if(fd.Files != null)
			{
				foreach(VaultFileDelta child in fd.Files)
				{
					if (child.Change == ChangeAdd)
					{
						if (treeCache != null)
						{
							// remove pending local deletion info, since the folder or one of its contents 
							// still exists on the server
							treeCache.RemovePendingLocalDeletionByRepositoryPath(RepositoryPath.Combine(FullPath, child.Name));
						}

						_files.Add(new VaultClientFile(child, this));
					}
				}
			}
		}


		public void Update(VaultFolderDelta fd, string deltaFolderPath, Hashtable deletedObjects, Hashtable addedObjects, TreeCache treeCache)
		{
			// Identity fields are copied before the children are processed, so paths built for
			// children during this update use the new values.
			_id = fd.ID;
			_version = fd.Version;
			_objVerID = fd.ObjVerID;
			_name = fd.Name;
			_modifiedDate = fd.ModifiedDate;
			_txDate = fd.TxDate;
			_pinFromObjVerID = fd.PinFromObjVerID;
			_labeled = fd.Snapshot;
			_branched = fd.Branched;
			
			
			if(fd.Folders != null)
			{
				foreach(VaultFolderDelta child in fd.Folders)
				{
					switch(child.Change)
					{
						case ChangeUpdate:
							// Update, move and delete assume the child id is already in _folders
							// or _files.
							VaultClientFolder updatedSubFolder = _folders.Get(child.ID);
							updatedSubFolder.Update(child, RepositoryPath.Combine(deltaFolderPath, child.Name), deletedObjects, addedObjects, treeCache);

							if (treeCache != null)
							{
								// Notify after the recursive update, so the reported path reflects
								// the new name.
								treeCache.NotifyTreeNodeChanged(updatedSubFolder.FullPath);
							}
							break;

						case ChangeMove:
							// we only want to notify about changes in the currently loaded folders (not the ones that are not
							// loaded)
							VaultClientFolder movedFolder = _folders.Get(child.ID);
							
							// Working folder and pending deletion paths are remapped before
							// movedFolder.Update, while movedFolder.FullPath still gives the
							// pre-move location. Doing it after the update would pass the new path
							// as both old and new.
							if(treeCache != null)
							{
								// adjust working folder path (if a working folder was set)
								treeCache.UpdateWorkingFolderPath(movedFolder.FullPath, RepositoryPath.Combine(deltaFolderPath, child.Name));

								// update pending local deletion paths (if there are any)
								treeCache.UpdatePendingLocalDeletionsRepositoryPaths(movedFolder.FullPath, RepositoryPath.Combine(deltaFolderPath, child.Name));					
							}

							// just like remove / add (because we may want to re-create a folder on the client side)...notify
							// first about removal and then about addition
							string oldPath = movedFolder.FullPath;

							movedFolder.Update(child, RepositoryPath.Combine(deltaFolderPath, child.Name), deletedObjects, addedObjects, treeCache);

							if(treeCache != null)
							{
								treeCache.NotifyTreeNodeRemoved(oldPath);
								treeCache.NotifyTreeNodeAdded(movedFolder.FullPath);
							}
							break;
						
						case ChangeDelete:
							VaultClientFolder deletedFolder = _folders.Get(child.ID);

							// Added/deleted bookkeeping for folders runs only when fd.RefCount is
							// 1. For any other count the tree still changes but both maps stay
							// untouched.
							if(fd.RefCount == 1)
							{
								// An id added and then deleted within the same batch cancels out,
								// so both entries are dropped. Otherwise the full path of the
								// deleted object is stored; for example, "$/a" plus "b" gives
								// "$/a/b".
								if(addedObjects.Contains(child.ID))
								{
									addedObjects.Remove(child.ID);
									deletedObjects.Remove(child.ID);
								}
								else
								{
									deletedObjects[child.ID] = RepositoryPath.Combine(deltaFolderPath, child.Name);
								}
							}

							// check if there is a pending local deletion for this folder (there will be if we are about
							// to delete a checked out folder)
							if(treeCache != null)
							{
								string workingFolderPath = treeCache.GetBestWorkingFolder(deletedFolder);

								
								// With no working folder for the deleted folder, no pending local
								// deletions are recorded.
								if(workingFolderPath != null)
								{
									VaultClientFileColl filesInFolder = new VaultClientFileColl();
									// descendLabels is true and there are no cloaks, so files
									// under labeled subfolders are included too.
									deletedFolder.GetFilesRecursive(ref filesInFolder, null, true);

									if(treeCache != null)
									{
										foreach(VaultClientFile f in filesInFolder)
										{
											// A file whose working folder or last-get time cannot
											// be obtained is skipped silently. Only the remaining
											// files get a pending local deletion.
											try
											{
												WorkingFolder wf = treeCache.ClientInstance.GetWorkingFolder(f);
												DateTime lastWriteTimeAtGet = wf.GetModificationTimeAtLastGet(f);

												treeCache.UpdatePendingLocalDeletion(
													new PendingLocalDeletion_File(f.FullPath, treeCache.PhysicalPath(f), f.ID, lastWriteTimeAtGet));
											}
											catch
											{
												// file is not checked out but is in a deleted folder
											}
										}

										// The folder's own pending deletion is recorded after its
										// files.
										treeCache.UpdatePendingLocalDeletion(
											new PendingLocalDeletion_Folder(deletedFolder.FullPath, 
											treeCache.GetBestWorkingFolder(deletedFolder), deletedFolder.ID));
									}
								}
							}

							if(treeCache != null)
							{
								// Notify while the folder is still in _folders, so its path still
								// resolves; it is removed afterwards.
								treeCache.NotifyTreeNodeRemoved(deletedFolder.FullPath);
							}

							_folders.Remove(child.ID);
							break;
						
						case ChangeAdd:
							if(fd.RefCount == 1)
							{
								if(deletedObjects.Contains(child.ID))
								{
									addedObjects.Remove(child.ID);
									deletedObjects.Remove(child.ID);
								}
								else
								{
									// Unlike deletions, additions record the parent path. For
									// example, adding "b" under "$/a" stores "$/a", not "$/a/b".
									addedObjects[child.ID] = deltaFolderPath;
								}
							}

							if (treeCache != null)
							{
								// remove pending local deletion info, since the folder or one of its contents 
								// still exists on the server
								treeCache.RemovePendingLocalDeletionByRepositoryPath(RepositoryPath.Combine(deltaFolderPath, child.Name));
							}

							VaultClientFolder addedFolder = new VaultClientFolder(child, this, treeCache);

							_folders.Add(addedFolder);

							if(treeCache != null)
							{
								treeCache.NotifyTreeNodeAdded(addedFolder.FullPath);
							}

							break;
					}
				}
			}

			if(fd.Files != null)
			{
				foreach(VaultFileDelta child in fd.Files)
				{
					switch(child.Change)
					{
						case ChangeUpdate:
							VaultClientFile updatedFile = _files.Get(child.ID);

							updatedFile.Update(child);
							break;
						case ChangeMove:
							VaultClientFile movedFile = _files.Get(child.ID);

							// Any pending deletion is recorded under the file's pre-move path
							// first. Then any pending deletion at the destination path is cleared,
							// because that path now exists on the server.
							if (treeCache != null && treeCache.ClientInstance != null)
							{
								string workingPath = treeCache.PhysicalPath(movedFile);

								if (workingPath != null)
								{
									// check if we need to adjust pending deletion info for a locally
									// deleted checked out file
									try
									{
										WorkingFolder wf = treeCache.ClientInstance.GetWorkingFolder(movedFile);

										DateTime lastWriteTimeAtGet = wf.GetModificationTimeAtLastGet(movedFile);
										treeCache.UpdatePendingLocalDeletion(new PendingLocalDeletion_File(movedFile.FullPath, workingPath, child.ID, lastWriteTimeAtGet));
									}
									catch
									{ 
									}
								}

								// remove pending local deletion info, since the folder or one of its contents 
								// still exists on the server
								treeCache.RemovePendingLocalDeletionByRepositoryPath(RepositoryPath.Combine(deltaFolderPath, child.Name));
							}

							// The file is updated only after the pending deletion bookkeeping,
							// which needs its old FullPath.
							movedFile.Update(child);
							break;
						
						case ChangeDelete:

							VaultClientFile deletedFile = _files.Get(child.ID);

							// File deletions do the same add/delete cancelling as folders, but
							// without the RefCount check.
							if(addedObjects.Contains(child.ID))
							{
								addedObjects.Remove(child.ID);
								deletedObjects.Remove(child.ID);
							}
							else
							{
								deletedObjects[child.ID] = RepositoryPath.Combine(deltaFolderPath, child.Name);
							}

							// The pending deletion is recorded before _files.Remove, while
							// deletedFile is still reachable from this folder.
							if (treeCache != null && treeCache.ClientInstance != null)
							{
								string oldWorkingPath = treeCache.PhysicalPath(deletedFile);
								
								if (oldWorkingPath != null)
								{
									// check if we need to adjust pending deletion info for a locally
									// deleted checked out file
									try
									{
										WorkingFolder wf = treeCache.ClientInstance.GetWorkingFolder(deletedFile);

										DateTime lastWriteTimeAtGet = wf.GetModificationTimeAtLastGet(deletedFile);
										treeCache.UpdatePendingLocalDeletion(new PendingLocalDeletion_File(deletedFile.FullPath, oldWorkingPath, child.ID, lastWriteTimeAtGet));
									}
									catch
									{ 
									}
								}
							}

							_files.Remove(child.ID);
							break;
						
						case ChangeAdd:

							if (deletedObjects.Contains(child.ID))
							{
								addedObjects.Remove(child.ID);
								deletedObjects.Remove(child.ID);
							}
							else
							{
								addedObjects[child.ID] = deltaFolderPath;
							}

							if (treeCache != null && treeCache.ClientInstance != null)
							{
								// remove pending local deletion info, since the folder or one of its contents 
								// still exists on the server
								treeCache.RemovePendingLocalDeletionByRepositoryPath(RepositoryPath.Combine(deltaFolderPath, child.Name));
							}


							_files.Add(new VaultClientFile(child, this));
							break;
					}
				}
			}
		}


		/// <summary>
		/// Deep copy: every child is cloned with the new folder as its Parent, so the copy shares
		/// no tree nodes with the source. The source collections are locked while being read.
		/// </summary>
		public VaultClientFolder Clone(VaultClientFolder parent)
		{
			VaultClientFolder cloned = new VaultClientFolder();

			cloned.Parent = parent;

			cloned.ID = _id;
			cloned.Version = _version;
			cloned.ObjVerID = _objVerID;
			cloned.Name = _name;
			cloned.ModifiedDate = _modifiedDate;
			cloned.TxDate = _txDate;
			cloned.PinFromObjVerID = _pinFromObjVerID;
			cloned.Labeled = _labeled;
			cloned.Branched = _branched;

			if (_files != null)
			{
				lock(_files.SyncRoot)
				{
					foreach(VaultClientFile f in _files)
					{
						cloned._files.Add(f.Clone(cloned));
					}
				}
			}

			if (_folders != null)
			{
				lock(_folders.SyncRoot)
				{
					foreach(VaultClientFolder f in _folders)
					{
						cloned._folders.Add(f.Clone(cloned));
					}
				}
			}
		
			return cloned;
		}

		public VaultClientFileColl Files
		{
			set
			{
				_files = value;
			}
			get
			{
				return _files;
			}
		}

		public VaultClientFolderColl Folders
		{
			set
			{
				_folders = value;
			}
			get
			{
				return _folders;
			}
		}

		
		/// <summary>
		/// Checks to see whether an object exists
		/// </summary>
		/// <param name="name">The name of the object</param>
		/// <returns>A VaultClientTreeObject if the object is found in either the Files or Folders collection</returns>
		public VaultClientTreeObject GetObjectByName(string name)
		{
			if (_files != null)
			{
				lock(_files.SyncRoot)
				{
					foreach(VaultClientFile f in _files)
					{
						if (string.Compare(f.Name, name, true) == 0) 
						{ 
							return f; 
						}
					}
				}
			}

			if (_folders != null)
			{
				lock(_folders.SyncRoot)
				{
					foreach(VaultClientFolder f in _folders)
					{
						if (string.Compare(f.Name, name, true) == 0) 
						{ 
							return f; 
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Checks to see whether the object exists
		/// </summary>
		/// <param name="id">The id of the object</param>
		/// <returns>VaultCleintTreeObject</returns>
		public VaultClientTreeObject GetObjectByID(long id)
		{
			if (_files != null)
			{
				lock(_files.SyncRoot)
				{
					foreach(VaultClientFile f in _files)
					{
						if (f.ID == id) 
						{ 
							return f; 
						}
					}
				}
			}

			if (_folders != null)
			{
				lock(_folders.SyncRoot)
				{
					foreach(VaultClientFolder f in _folders)
					{
						if (f.ID == id) 
						{ 
							return f; 
						}
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// Recursively recurses the VaultClientTree adding all VaultClientFiles to the passed
		/// in VaultClientFileColl.
		/// </summary>
		/// <param name="coll">A REFERENCE to a VaultClientFileColl that will be filled with all of the VaultClientFiles</param>
		public void GetFilesRecursive(ref VaultClientFileColl coll, VaultNameValueCollection nvcCloaks)
		{
			GetFilesRecursive(ref coll, nvcCloaks, false);
		}

		/// <summary>
		/// Recursively recurses the VaultClientTree adding all VaultClientFiles to the passed
		/// in VaultClientFileColl.
		/// </summary>
		/// <param name="coll">A REFERENCE to a VaultClientFileColl that will be filled with all of the VaultClientFiles</param>
		public void GetFilesRecursive(ref VaultClientFileColl coll, VaultNameValueCollection nvcCloaks, bool descendLabels)
		{
			if (coll != null)
			{
				// don't extract cloaked folders or labeled folders
				if ((nvcCloaks != null && nvcCloaks[this.FullPath.ToLower()] != null)
					|| (!descendLabels && this.Labeled))
				{
					return;
				}

				coll.AddRange(Files);
				
				lock (_folders.SyncRoot)
				{
					foreach (VaultClientFolder f in _folders)
					{
						f.GetFilesRecursive(ref coll, nvcCloaks, descendLabels);
					}
				}
			}
		}

		public void GetFilesByRegex(ref VaultClientFileColl coll, ArrayList regexList, bool recursive, VaultNameValueCollection nvcCloaks, bool
			descendLabels)
		{
			if (coll != null)
			{
				// don't extract cloaked folders or labeled folders
				if ((nvcCloaks != null && nvcCloaks[this.FullPath.ToLower()] != null)
					|| (!descendLabels && this.Labeled))
				{
					return;
				}

				foreach(VaultClientFile f in Files)
				{
					foreach(Regex regex in regexList)
					{
						// Each file is added at most once, even when several patterns match. An
						// empty regexList adds no files.
						if (regex.Match(f.Name).Success)
						{
							coll.Add(f);
							break;
						}
					}
				}

				if(recursive)
				{
					lock (_folders.SyncRoot)
					{
						foreach (VaultClientFolder f in _folders)
						{
							f.GetFilesByRegex(ref coll, regexList, recursive, nvcCloaks, descendLabels);
						}
					}
				}
			}
		}

		/// <summary>
		/// Recursively recurses the VaultClientTree adding all VaultClientFields to the passed
		/// in VaultClientFolderColl
		/// </summary>
		/// <param name="coll">A REFERENCE to a VaultClientFolderColl that will be filled with all of the VaultClientFolders</param>
		public void GetFoldersRecursive(ref VaultClientFolderColl coll, VaultNameValueCollection nvcCloaks)
		{
			GetFoldersRecursive(ref coll, nvcCloaks, false);
		}

		/// <summary>
		/// Recursively recurses the VaultClientTree adding all VaultClientFields to the passed
		/// in VaultClientFolderColl
		/// </summary>
		/// <param name="coll">A REFERENCE to a VaultClientFolderColl that will be filled with all of the VaultClientFolders</param>
		public void GetFoldersRecursive(ref VaultClientFolderColl coll, VaultNameValueCollection nvcCloaks, bool descendLabels)
		{
			if (coll != null)
			{
				// don't extract cloaked folders or labeled folders
				if ((nvcCloaks != null && nvcCloaks[this.FullPath.ToLower()] != null)
					|| (!descendLabels && this.Labeled))
				{
					return;
				}

				coll.Add(this);
				
				lock (_folders.SyncRoot)
				{
					foreach (VaultClientFolder f in _folders)
					{
						f.GetFoldersRecursive(ref coll, nvcCloaks, descendLabels);
					}
				}
			}
		}

		public void GetFoldersRecursive_DiskPath(ArrayList diskPaths, string strPrefix)
		{
			if (diskPaths != null)
			{
				// Don't extract labeled folders
				if (Labeled)
				{
					return;
				}

				// Path built as prefix, separator, name. For example, prefix "C:\w" and Name "src"
				// give "C:\w\src". Labeled folders are always skipped here, with their subtrees.
				diskPaths.Add(strPrefix + Path.DirectorySeparatorChar + Name);

				lock (_folders.SyncRoot)
				{
					foreach (VaultClientFolder vaultFolder in _folders)
					{
						vaultFolder.GetFoldersRecursive_DiskPath(diskPaths, strPrefix + Path.DirectorySeparatorChar + Name);
					}
				}

				return;
			}
		}

		public void GetFoldersByRegex(ref VaultClientFolderColl coll, ArrayList regexList, bool recursive, VaultNameValueCollection nvcCloaks, bool
			descendLabels)
		{
			if (coll != null)
			{
				// don't extract cloaked folders or labeled folders
				if ((nvcCloaks != null && nvcCloaks[this.FullPath.ToLower()] != null)
					|| (!descendLabels && this.Labeled))
				{
					return;
				}
				
				foreach(Regex regex in regexList)
				{
					if (regex.Match(this.Name).Success)
					{
						coll.Add(this);
						break;
					}
				}

				if(recursive)
				{
					lock (_folders.SyncRoot)
					{
						foreach (VaultClientFolder f in _folders)
						{
							f.GetFoldersByRegex(ref coll, regexList, recursive, nvcCloaks, descendLabels);
						}
					}
				}
			}
		}


		/// <summary>
		/// Returns the file with the specified full path. Expensive operation.
		/// </summary>
		/// <param name="fullPath">Full path of the file</param>
		/// <returns>Returns a VaultClientFile or null if the file can't be found</returns>
		public VaultClientFile FindFileRecursive(string fullPath)
		{
			try
			{
				string relativePath = null;

				// The prefix test is case-insensitive. Substring skips the '/' after this folder's
				// path. For example, this "$/a" and "$/a/b/c.txt" give "b/c.txt", which splits
				// into ["b", "c.txt"].
				if(fullPath.ToLower().StartsWith(this.FullPath.ToLower()))
				{
					relativePath = fullPath.Substring(this.FullPath.Length + 1);
				}
				else
				{
					return null;
				}


				string[] components = relativePath.Split('/');
		
				VaultClientFolder curFolder = this;
				int i = 0;

				// Every component but the last is a folder; the last is looked up as a file.
				while(i < components.Length - 1 && curFolder != null) // path must point inside this folder
				{
					curFolder = curFolder.Folders.Get(components[i++]);
				}

				return curFolder.Files.Get(components[i]);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the file specified by the given id. Expensive operation.
		/// </summary>
		/// <param name="fileID">ID of the file</param>
		/// <returns>Returns a VaultClientFile or null if the file can't be found</returns>
		public VaultClientFile FindFileRecursive(long fileID, long parentID)
		{
			// Matches on both file id and parent id, since the same id can appear in more than one
			// folder. The search is depth-first and returns the first hit.
			lock (_files.SyncRoot)
			{
				foreach (VaultClientFile f in _files)
				{
					if (f.ID == fileID && f.Parent.ID == parentID)
					{
						return f;
					}
				}
			}

			VaultClientFile matchingFile;

			lock (_folders.SyncRoot)
			{
				foreach (VaultClientFolder f in _folders)
				{
					matchingFile = f.FindFileRecursive(fileID, parentID);
					if (matchingFile != null)
					{
						return matchingFile;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the file specified by the given id. Expensive operation.
		/// </summary>
		/// <param name="id">The id of the file to find</param>
		/// <returns>Returns a VaultClientFile or null if the file can't be found</returns>
		public VaultClientFile FindFileRecursive(long id)
		{
			lock (_files.SyncRoot)
			{
				foreach (VaultClientFile f in _files)
				{
					if (f.ID == id)
					{
						return f;
					}
				}
			}

			VaultClientFile matchingFile;
			
			lock (_folders.SyncRoot)
			{
				foreach (VaultClientFolder f in _folders)
				{
					matchingFile = f.FindFileRecursive(id);
					if (matchingFile != null)
					{
						return matchingFile;
					}
				}
			}

			return null;
		}

		
		/// <summary>
		/// Returns the folder specified by the given ID. Expensive operation.
		/// </summary>
		/// <param name="id">The id of the folder to find</param>
		/// <returns>Returns a VaultClientFolder or null if the folder can't be found</returns>
		public VaultClientFolder FindFolderRecursive(long id)
		{
			// Returns the first folder found with this id; other folders sharing the id are not
			// reported.
			if (id == this.ID)
			{
				return this;
			}

			lock (_folders.SyncRoot)
			{
				foreach (VaultClientFolder f in _folders)
				{
					if (f.ID == id)
					{					
						return f;
					}
				}
			}

			VaultClientFolder matchingFolder;

			lock (_folders.SyncRoot)
			{
				foreach (VaultClientFolder f in _folders)
				{
					matchingFolder = f.FindFolderRecursive(id);
					if (matchingFolder != null)
					{
						return matchingFolder;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the folder specified by the given ID. Expensive operation.
		/// </summary>
		/// <param name="folderID">The id of the folder to find</param>
		/// <param name="parentID">The id of the folder's parent</param>
		/// <returns>Returns a VaultClientFolder or null if the folder can't be found</returns>
		public VaultClientFolder FindFolderRecursive(long folderID, long parentID)
		{
			if (folderID == this.ID && parentID == this.Parent.ID)
			{
				return this;
			}

			lock (_folders.SyncRoot)
			{
				foreach (VaultClientFolder f in _folders)
				{
					if (f.ID == folderID && f.Parent.ID == parentID)
					{					
						return f;
					}
				}
			}

			VaultClientFolder matchingFolder;

			lock (_folders.SyncRoot)
			{
				foreach (VaultClientFolder f in _folders)
				{
					matchingFolder = f.FindFolderRecursive(folderID, parentID);
					if (matchingFolder != null)
					{
						return matchingFolder;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the folder specified by the fullpath.  Recursive function.
		/// </summary>
		/// <param name="fullPath">The full path of the folder to find</param>
		/// <returns>Returns a VaultClientFolder or null if the folder can't be found</returns>
		public VaultClientFolder FindFolderRecursive(string fullPath)
		{
			try
			{
				// if the path is the same, then return this folder
				if (String.Compare(this.FullPath, fullPath, true) == 0)
				{
					return this;
				}

				string relativePath = null;

				if(fullPath.ToLower().StartsWith(this.FullPath.ToLower()))
				{
					relativePath = fullPath.Substring(this.FullPath.Length + 1);
				}
				else
				{
					return null;
				}

				string[] components = relativePath.Split('/');
		
				VaultClientFolder curFolder = this;
				int i = 0;

				// while array is not all folders and curFolder is not null
				// get the sub folders
				while(i < components.Length && curFolder != null)
				{
					curFolder = curFolder.Folders.Get(components[i++]);
				}

				return curFolder;
			}
			catch (Exception)
			{
				return null;
			}
		}
		/// <summary>
		/// Returns all the files that are in this folder and its subfolders that have the given id.
		/// </summary>
		
		public void FindFilesRecursive(long id, ref VaultClientFileColl files)
		{
			// Collects every match rather than stopping at the first, since one id can occur at
			// several places in the tree.
			lock (_files.SyncRoot)
			{
				foreach (VaultClientFile f in _files)
				{
					if (f.ID == id) 
					{ 
						files.Add(f);
					}
				}
			}

			lock (_folders.SyncRoot)
			{
				foreach (VaultClientFolder f in Folders)
				{
					f.FindFilesRecursive(id, ref files);
				}
			}
		}

		/// <summary>
		///  Returns this folder and all the folders below it that have the given id.
		/// </summary>
		public void FindFoldersRecursive(long id, ref VaultClientFolderColl folders)
		{
			if (this.ID == id)
			{
				folders.Add(this);
			}
				
			lock (_folders.SyncRoot)
			{
				foreach (VaultClientFolder f in _folders)
				{
					f.FindFoldersRecursive(id, ref folders);
				}
			}
		}

		/// <summary>
		///  Returns this folder and all the files and folders below it that have the given id.
		/// </summary>
		public void FindTreeObjectsRecursive(long id, ref VaultClientTreeObjectColl objects)
		{
			if (this.ID == id)
			{
				objects.Add(this);
			}
			
			lock (_files.SyncRoot)
			{
				foreach (VaultClientFile f in _files)
				{
					if (f.ID == id) 
					{ 
						objects.Add(f);
					}
				}
			}

			lock (_folders.SyncRoot)
			{
				foreach (VaultClientFolder f in _folders)
				{
					f.FindTreeObjectsRecursive(id, ref objects);
				}
			}
		}

		/// <summary>
		/// Gets a tree object (a file or a folder) by specifying its full path.
		/// </summary>
		/// <param name="fullPath">Full path of the tree object.</param>
		/// <returns>VaultClientTreeObject or null, if the path cannot be resolved.</returns>
		public VaultClientTreeObject FindTreeObjectRecursive(string fullPath)
		{
			try
			{
				// if the path is the same, then return this folder
				if (String.Compare(this.FullPath, fullPath, true) == 0)
				{
					return this;
				}

				string relativePath = null;

				if(fullPath.ToLower().StartsWith(this.FullPath.ToLower()))
				{
					relativePath = fullPath.Substring(this.FullPath.Length + 1);
				}
				else
				{
					return null;
				}

				string[] components = relativePath.Split('/');
		
				VaultClientFolder curFolder = this;
				int i = 0;

				// while array is not all folders and curFolder is not null
				// get the sub folders
				while (i < components.Length && curFolder != null)
				{
					// The last component goes through GetObjectByName, so a file is preferred over
					// a folder with the same name.
					if (i == components.Length - 1)
					{
						return curFolder.GetObjectByName(components[i]);
					}
					else
					{
						curFolder = curFolder.Folders.Get(components[i++]);
					}
				}

				return curFolder;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public bool HasFile(string fullPath)
		{
			lock(_files.SyncRoot)
			{
				foreach (VaultClientFile f in _files)
				{
					// Compares against each file's Name, case-insensitively, and only in this
					// folder, not in subfolders.
					if (String.Compare(f.Name, fullPath, true) == 0)
					{
						return true;
					}
				}
			}
			
			return false;
		}

		public bool HasFolder(string fullPath)
		{
			// All direct children are checked by full path before descending, and the whole
			// subtree is searched.
			lock(_folders.SyncRoot)
			{
				foreach(VaultClientFolder f in _folders)
				{
					if (string.Compare(f.FullPath, fullPath, true) == 0)
					{
						return true;
					}
				}
			}

			// pass the call down the tree
			lock(_folders.SyncRoot)
			{
				foreach(VaultClientFolder f in _folders)
				{
					if (f.HasFolder(fullPath))
					{
						return true;
					}
				}
			}

			return false;
		}


		/// <summary>
		/// The field order here is the binary cache format, and a reader must consume values in
		/// exactly this order. Dates are stored as Ticks (long). Each collection's count comes
		/// before its items, and subfolders are written depth-first after the files.
		/// </summary>
		public void Write(BinaryWriter bw)
		{
			bw.Write(_id);
			bw.Write(_version);
			bw.Write(_objVerID);
			bw.Write(_name);
			bw.Write(_modifiedDate.Ticks);
			bw.Write(_txDate.Ticks);
			bw.Write(_pinFromObjVerID);
			bw.Write(_labeled);
			bw.Write(_branched);

			// The count and the items are written under one lock, so the count always matches the
			// number of records that follow.
			lock (_files.SyncRoot)
			{
				bw.Write(_files.Count);
				foreach (VaultClientFile f in _files)
				{
					f.Write(bw);
				}
			}

			lock (_folders.SyncRoot)
			{
				bw.Write(_folders.Count);
				foreach (VaultClientFolder f in _folders)
				{
					f.Write(bw);
				}
			}
		}
	}
}
