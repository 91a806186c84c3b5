using System;
using System.IO;
using System.Collections;
using VaultLib;
using VaultClientNetLib;

namespace VaultClientOperationsLib
{
	#region MergeBranchesOpList

	/// <summary>
	/// A collection of MergeBranchesOpItem objects
	/// </summary>
	public class MergeBranchesOpList : ArrayList
	{
		internal ClientInstance ci;
		private VaultClientFolder _targetFolderTop;
		private VaultClientFolder _originFolderBeginTop;
		private VaultClientFolder _originFolderEndTop;
		internal MergeBranchesOpFilter _filter;

		/// <summary>
		/// The destination folder.
		/// </summary>
		public VaultClientFolder TargetFolder
		{
			get { return _targetFolderTop; }
		}
		/// <summary>
		/// The beginning of the folder range.
		/// </summary>
		public VaultClientFolder OriginFolderBegin
		{
			get { return _originFolderBeginTop; }
		}
		/// <summary>
		/// The end of the folder range
		/// </summary>
		public VaultClientFolder OriginFolderEnd
		{
			get { return _originFolderEndTop; }
		}

		/// <summary>
		/// The number of operations executed
		/// </summary>
		public int CountItemsExecuted = 0;

		internal MergeBranchesOpList(ClientInstance theci, VaultClientFolder targetFolder, VaultClientFolder originFolderBegin,
			VaultClientFolder originFolderEnd, MergeBranchesOpFilter filter)
		{
			ci = theci;
			_targetFolderTop = targetFolder;
			_originFolderBeginTop = originFolderBegin;
			_originFolderEndTop = originFolderEnd;
			_filter = filter;
		}

		internal void Merge()
		{
			Merge(_targetFolderTop, _originFolderBeginTop, _originFolderEndTop);
		}

		/// <summary>
		/// Walks the begin and end trees of one folder and recurses into changed subfolders. Each
		/// pass adds only the operations that match _filter. Lookups always search from the
		/// top-level roots, so an item can match anywhere in the tree, not only in the current
		/// folder.
		/// </summary>
		private void Merge(VaultClientFolder targetFolder, VaultClientFolder originFolderBegin, VaultClientFolder originFolderEnd)
		{
			if (originFolderEnd.ID != originFolderEnd.ID || originFolderEnd.ObjVerID < originFolderEnd.ObjVerID)
			{
				throw new Exception("This function requires that originFolderEnd be a later version of originFolderEnd");
			}
			//if nothing has changed, we're done
			if (originFolderBegin.ObjVerID == originFolderEnd.ObjVerID)
			{
				return;
			}

			//we copy in the files that are new
			//we update files that have changed
			//we rename files that have been renamed
			//we compare the files in the originFolderBegin, comparing files to the originFolderEnd
			foreach (VaultClientFile originEndFile in originFolderEnd.Files)
			{
				VaultClientFile originBeginFile;
				// Matching on both ID and parent ID comes first, so a file shared into several
				// folders pairs with its copy in the same parent.
				originBeginFile = _originFolderBeginTop.FindFileRecursive(originEndFile.ID, originEndFile.Parent.ID);

				//For some reason the parent file ID doesn't match up, but the file does.
				if (originBeginFile == null)
				{
					// Falls back to a match on ID alone. This finds the file under a different
					// parent, which is the case the Moves pass later handles.
					originBeginFile = _originFolderBeginTop.FindFileRecursive(originEndFile.ID);
				}
				if (originBeginFile == null)
				{
					//File doesn't exist in repository rooted at originFolderBegin
					//therefore, it must have been added to the repository rooted at originFolderEnd
					//Add it.
					if (_filter == MergeBranchesOpFilter.Other && !IsDuplicateShareFileOp(originEndFile))
						Add(new MBOI_AddFile(this, targetFolder, originEndFile));
				}
				else
				{
					VaultClientFile targetFile = null;
					{
						// The target file is found by the path it had in the begin tree. For
						// example, begin top $/main and file $/main/a/x.cs give a/x.cs, which maps
						// to $/target/a/x.cs. The result is null when the target has no such file.
						string strOriginalFolderBegin = RepositoryPath.GetRelativePath(_originFolderBeginTop.FullPath, originBeginFile.FullPath);
						string strTargetFile = RepositoryPath.Combine(_targetFolderTop.FullPath, strOriginalFolderBegin);
						targetFile = _targetFolderTop.FindFileRecursive(strTargetFile);
					}
					//we copy over the file if it has changed.
					if (_filter == MergeBranchesOpFilter.Other && MB_Helpers.ContentChanged(originBeginFile, originEndFile) && !IsDuplicateShareFileOp(targetFile))
					{
						Add(new MBOI_ModifyFile(this, originBeginFile, originEndFile, targetFile));
					}
					//if the file in the source repository belongs to a different folder that it did
					//in targetFolder, move it.
					if (_filter == MergeBranchesOpFilter.Moves && originEndFile.Parent.ID != originBeginFile.Parent.ID)
					{
						VaultClientFolder ft_destFolder= null;

						string strRelativePath;
						
						//we need to find out the destFolderNewname in the destFolder folder repository tree
						//eg. we need to find out the name of the dest folder in the dest repository sub-tree
						//eg. destFolderNewname == "A"
						strRelativePath = RepositoryPath.GetRelativePath(_originFolderEndTop.FullPath, originEndFile.Parent.FullPath);
						string strTargetNormFolder = RepositoryPath.Combine(_targetFolderTop.FullPath, strRelativePath);
						strTargetNormFolder = RepositoryPath.NormalizeFolder(strTargetNormFolder);
						ft_destFolder = _targetFolderTop.FindFolderRecursive(strTargetNormFolder);

						VaultClientFileColl vfcSingleBegin = new VaultClientFileColl();
						_originFolderBeginTop.FindFilesRecursive(originEndFile.ID, ref vfcSingleBegin);
						VaultClientFileColl vfcSingleEnd = new VaultClientFileColl();
						_originFolderEndTop.FindFilesRecursive(originEndFile.ID, ref vfcSingleEnd);
						// If the file occurs exactly once in each tree it is a plain move. Any
						// other count means it is shared, so a share operation is queued instead.
						if (vfcSingleBegin.Count == 1 && vfcSingleEnd.Count == 1)
						{
							MBOI_MoveFile mbNewOp = new MBOI_MoveFile(this, originBeginFile, originEndFile, targetFile, ft_destFolder);
							Add(mbNewOp);
						}
						else
						{
							MBOI_ShareFile mbNewOp = new MBOI_ShareFile(this, originBeginFile, originEndFile, targetFile, ft_destFolder);
							Add(mbNewOp);
						}
					}
					if (_filter == MergeBranchesOpFilter.Renames && originEndFile.Name != originBeginFile.Name && !IsDuplicateShareFileOp(targetFile))
					{
						MBOI_RenameFile mbNewOp = new MBOI_RenameFile(this, originBeginFile, originEndFile, targetFile);
						Add(mbNewOp);
					}
				}
			}
			//Return the files that are no longer in the repository
			if (_filter == MergeBranchesOpFilter.Other)
			{
				// Deletes are found only in the Other pass. The lookup uses ID alone across the
				// whole end tree, so a file that moved elsewhere is not treated as deleted.
				foreach (VaultClientFile originBeginFile in originFolderBegin.Files)
				{
					VaultClientFile originEndFile;
					originEndFile = _originFolderEndTop.FindFileRecursive(originBeginFile.ID);
					if (originEndFile == null)
					{
						//File no longer exists in repository rooted at originFolderEnd
						//therefore, it must have been deleted.
						//Delete it.
						string strOriginalFolderBegin = RepositoryPath.GetRelativePath(_originFolderBeginTop.FullPath, originBeginFile.FullPath);
						string strTargetFile = RepositoryPath.Combine(_targetFolderTop.FullPath, strOriginalFolderBegin);
						VaultClientFile targetFile = _targetFolderTop.FindFileRecursive(strTargetFile);
						if (!IsDuplicateShareFileOp(targetFile))
							Add(new MBOI_DeleteFile(this, originBeginFile, null, targetFile));
					}
				}
			}

			//now the subfolders
			//compare the folders in the originFolderBegin, comparing folders to the originFolderEnd
			foreach (VaultClientFolder originEndSubfolder in originFolderEnd.Folders)
			{
				VaultClientFolder originBeginSubfolder;
				// Same two-step match as for files: ID and parent first, then ID alone.
				originBeginSubfolder = _originFolderBeginTop.FindFolderRecursive(originEndSubfolder.ID, originEndSubfolder.Parent.ID);
				//For some reason the parent file ID doesn't match up, but the file does.
				if (originBeginSubfolder == null)
				{
					originBeginSubfolder = _originFolderBeginTop.FindFolderRecursive(originEndSubfolder.ID);
				}
				if (originBeginSubfolder == null)
				{
					//Subfolder doesn't exist in repository rooted at originFolderBegin
					//therefore, it must have been added to the repository rooted at originFolderEnd
					//Add it.
					if (_filter == MergeBranchesOpFilter.Other && !IsDuplicateShareFolderOp(originEndSubfolder))
						Add(new MBOI_AddSubfolder(this, targetFolder, originEndSubfolder));
				}
				else
				{
					VaultClientFolder targetSubfolder = null;
					{
						string strOriginalFolderBegin = RepositoryPath.GetRelativePath(_originFolderBeginTop.FullPath, originBeginSubfolder.FullPath);
						string strTargetSubfolder = RepositoryPath.Combine(_targetFolderTop.FullPath, strOriginalFolderBegin);
						targetSubfolder = _targetFolderTop.FindFolderRecursive(strTargetSubfolder);
					}
					//if the file in the source repository belongs to a different folder that it did
					//in targetFolder, move it.
					if (_filter == MergeBranchesOpFilter.Moves && originEndSubfolder.Parent.ID != originBeginSubfolder.Parent.ID)
					{
						VaultClientFolder ft_destFolder = null;

						string strRelativePath;
						//we need to find out the destFolderNewname in the destFolder folder repository tree
						//eg. we need to find out the name of the dest folder in the dest repository sub-tree
						//eg. destFolderNewname == "A"
						strRelativePath = RepositoryPath.GetRelativePath(_originFolderEndTop.FullPath, originEndSubfolder.Parent.FullPath);
						string strTargetNormFolder = RepositoryPath.Combine(_targetFolderTop.FullPath, strRelativePath);
						strTargetNormFolder = RepositoryPath.NormalizeFolder(strTargetNormFolder);
						ft_destFolder = _targetFolderTop.FindFolderRecursive(strTargetNormFolder);
						VaultClientFolderColl vfcSingleBegin = new VaultClientFolderColl();
						_originFolderBeginTop.FindFoldersRecursive(originEndSubfolder.ID, ref vfcSingleBegin);
						VaultClientFolderColl vfcSingleEnd = new VaultClientFolderColl();
						_originFolderEndTop.FindFoldersRecursive(originEndSubfolder.ID, ref vfcSingleEnd);
						// One occurrence in each tree gives a move, otherwise a share.
						if (vfcSingleBegin.Count == 1 && vfcSingleEnd.Count == 1)
						{
							Add(new MBOI_MoveSubfolder(this, originBeginSubfolder, originEndSubfolder, targetSubfolder, ft_destFolder));
						}
						else
						{
							Add(new MBOI_ShareSubfolder(this, originBeginSubfolder, originEndSubfolder, targetSubfolder,
								ft_destFolder));
						}
					}
					if (_filter == MergeBranchesOpFilter.Renames && originEndSubfolder.Name != originBeginSubfolder.Name && !IsDuplicateShareFolderOp(targetSubfolder))
					{
						Add(new MBOI_RenameSubfolder(this, originBeginSubfolder, originEndSubfolder, targetSubfolder));
					}
					// Recursion happens only when the subfolder's version changed, so untouched
					// subtrees are never walked.
					if (originEndSubfolder.ObjVerID != originBeginSubfolder.ObjVerID)
					{
						if (targetSubfolder == null)
						{
							Merge(targetSubfolder, originBeginSubfolder, originEndSubfolder);
						}
						else
						{
							Merge(targetSubfolder, originBeginSubfolder, originEndSubfolder);
						}

					}
				}
			}
			//Return the folders that are no longer in the repository
			if (_filter == MergeBranchesOpFilter.Other)
			{
				foreach (VaultClientFolder originBeginSubfolder in originFolderBegin.Folders)
				{
					VaultClientFolder originEndSubfolder;
					// Matching on ID alone keeps a moved subfolder from being queued for deletion.
					originEndSubfolder = _originFolderEndTop.FindFolderRecursive(originBeginSubfolder.ID);
					if (originEndSubfolder == null)
					{
						//Subfolder no longer exists in repository rooted at originFolderEnd
						//therefore, it must have been deleted.
						//Delete it.
						string strOriginalFolderBegin = RepositoryPath.GetRelativePath(_originFolderBeginTop.FullPath, originBeginSubfolder.FullPath);
						string strTargetSubfolder = RepositoryPath.Combine(_targetFolderTop.FullPath, strOriginalFolderBegin);
						VaultClientFolder targetSubfolder = _targetFolderTop.FindFolderRecursive(strTargetSubfolder);
						if (!IsDuplicateShareFolderOp(targetSubfolder))
							Add(new MBOI_DeleteSubfolder(this, originBeginSubfolder, null, targetSubfolder));
					}
				}
			}
		}

		internal int Add(MergeBranchesOpItem opitem)
		{
			return base.Add(opitem);
		}

		/// <summary>
		/// Add operations are compared by origin end file ID, all other file operations by target
		/// file ID. A null argument returns false, so an unresolved target never blocks an
		/// operation.
		/// </summary>
		internal bool IsDuplicateShareFileOp(VaultClientFile vcf)
		{
			if (vcf == null) return (false);
			for (int i = 0; i < Count; i++)
			{
				switch (((MergeBranchesOpItem)this[i]).Op)
				{
					case MergeBranchesOperation.AddFile:
						if (((MBOI_AddFile)this[i])._originEndFile == null)
							continue;
						if (((MBOI_AddFile)this[i])._originEndFile.ID == vcf.ID)
							return (true);
						break;
					case MergeBranchesOperation.MoveFile:
					case MergeBranchesOperation.ShareFile:
					case MergeBranchesOperation.RenameFile:
					case MergeBranchesOperation.ModifyFile:
					case MergeBranchesOperation.DeleteFile:
						if (((MBOI_FileOp)this[i])._targetFile == null)
							continue;
						if (((MBOI_FileOp)this[i])._targetFile.ID == vcf.ID)
							return (true);
						break;
				}
			}
			return (false);
		}
		/// <summary>
		/// Same rule as for files: add operations match on origin end subfolder ID, the rest on
		/// target subfolder ID.
		/// </summary>
		internal bool IsDuplicateShareFolderOp(VaultClientFolder vcf)
		{
			if (vcf == null) return (false);
			for (int i = 0; i < Count; i++)
			{
				switch (((MergeBranchesOpItem)this[i]).Op)
				{
					case MergeBranchesOperation.AddSubfolder:
						if (((MBOI_AddSubfolder)this[i])._originEndSubfolder == null)
							continue;
						if (((MBOI_AddSubfolder)this[i])._originEndSubfolder.ID == vcf.ID)
							return (true);
						break;
					case MergeBranchesOperation.MoveSubfolder:
					case MergeBranchesOperation.ShareSubfolder:
					case MergeBranchesOperation.RenameSubfolder:
					case MergeBranchesOperation.DeleteSubfolder:
						if (((MBOI_SubfolderOp)this[i])._targetSubfolder == null)
							continue;
						if (((MBOI_SubfolderOp)this[i])._targetSubfolder.ID == vcf.ID)
							return (true);
						break;
				}
			}
			return (false);
		}

		/// <summary>
		/// Determines the files and folders that are needed but that we don't have locally
		/// </summary>
		/// <param name="aHidden"></param>
		/// <param name="aWorking"></param>
		/// <param name="aFolders"></param>
		public void FindNeededDownloads(ArrayList aHidden, ArrayList aWorking, ArrayList aFolders)
		{
			foreach (MergeBranchesOpItem mbitem in this)
			{
				// Only items that can proceed add to the download lists, whatever their Proceed
				// flag.
				if (mbitem.CanProceed())
					mbitem.FindNeededDownloads(aHidden, aWorking, aFolders);
			}
		}

		/// <summary>
		/// Check out the files that are needed
		/// </summary>
		/// <param name="bExclusive"></param>
		/// <param name="merge"></param>
		/// <returns></returns>
		public bool CheckOutFiles(bool bExclusive, MergeType merge)
		{
			bool bRet = true;
			{
				// Both roots must have a working folder. The check throws before any item is
				// checked out.
				string orig_working_folder = ci.TreeCache.GetBestWorkingFolder(_originFolderEndTop);
				if (orig_working_folder == null)
				{
					throw new Exception(string.Format("No working folder for {0}",
						_originFolderEndTop.FullPath));
				}
				string target_working_folder = ci.TreeCache.GetBestWorkingFolder(_targetFolderTop);
				if (target_working_folder == null)
				{
					throw new Exception(string.Format("No working folder for {0}",
						_targetFolderTop.FullPath));
				}
			}

			bool bSub;//return a subbranch's results
			foreach (MergeBranchesOpItem mbitem in this)
			{
				// An item is checked out only when it is selected and able to proceed. One failure
				// makes the result false, but the remaining items still run.
				if (mbitem.Proceed && mbitem.CanProceed())
				{
					bSub = mbitem.CheckOutFiles(bExclusive, merge);
					if (!bSub)
						bRet = false;
				}
			}
			return (bRet);
		}

		/// <summary>
		/// Retrieve files and folders that are needed
		/// </summary>
		/// <param name="listener"></param>
		/// <returns></returns>
		public bool RetrieveNeededFiles(RetrieveListener listener)
		{
			ArrayList aHidden = new ArrayList();
			ArrayList aWorking = new ArrayList();
			ArrayList aFolders = new ArrayList();
			FindNeededDownloads(aHidden, aWorking, aFolders);

			long totalBytes = 0;
			long totalFiles = 0;
			totalFiles += aHidden.Count;
			foreach (VaultClientFile file in aHidden)
			{
				totalBytes += file.FileLength;
			}
			totalFiles += aWorking.Count;
			foreach (VaultClientFile file in aWorking)
			{
				totalBytes += file.FileLength;
			}
			foreach (MBOI_AddSubfolder srvFolder in aFolders)
			{
				ArrayList aSub = new ArrayList();
				MB_Helpers.CollectFiles(aSub, srvFolder._originEndSubfolder);
				totalFiles += aSub.Count;
				foreach (VaultClientFile file in aSub)
				{
					totalBytes += file.FileLength;
				}
			}

			bool bret = true;
			{
				VaultClientFile[] afiles = (VaultClientFile[])aHidden.ToArray(typeof(VaultClientFile));
				{
					string strRetrieve_Localized = "Step 1/3:  Retrieving {0} files";
					if (listener != null)
						listener.ReportStatus (string.Format(strRetrieve_Localized, afiles.Length));
				}
				SimpleLogger.Log.WriteLine("mergebranches", "RetrieveNeededFiles: hidden: before GetToHiddenFolderOnly: {0} files", afiles.Length);
				// Step 1 fetches into the hidden folder only. Each managed copy is then confirmed
				// on disk, and the first missing one stops the check and marks failure.
				ci.GetToHiddenFolderOnly(afiles, false);
				SimpleLogger.Log.WriteLine("mergebranches", "RetrieveNeededFiles: hidden: after GetToHiddenFolderOnly: {0} files", afiles.Length);
				foreach (VaultClientFile fv in afiles)
				{
					string strtest = ci.GetManagedFilename(fv);
					SimpleLogger.Log.WriteLine("mergebranches", "RetrieveNeededFiles: hidden: f.ID={0}, f.ObjVerID={1}, s={2}", fv.ID, fv.ObjVerID, strtest);
					if (File.Exists(strtest) == false)
					{
						SimpleLogger.Log.WriteLine("mergebranches", "RetrieveNeededFiles: hidden: ERROR! file does not exist: {0}", strtest);
						bret = false;
						break;
					}
				}
				VaultClientFile[] afiles2 = (VaultClientFile[])aWorking.ToArray(typeof(VaultClientFile));
				{
					string strRetrieve_Localized = "Step 2/3:  Retrieving {0} files";
					if (listener != null)
						listener.ReportStatus (string.Format (strRetrieve_Localized, afiles2.Length));
				}
				SimpleLogger.Log.WriteLine("mergebranches", "RetrieveNeededFiles: hidden: before Get (working): {0} files", afiles2.Length);
				// Step 2 fetches into the working folder and makes the files writable. It is
				// verified the same way as step 1.
				ci.Get(afiles2, false, MakeWritableType.MakeAllFilesWritable, SetFileTimeType.Current,
					MergeType.AttemptAutomaticMerge, null);
				SimpleLogger.Log.WriteLine("mergebranches", "RetrieveNeededFiles: hidden: after Get (working): {0} files", afiles2.Length);
				foreach (VaultClientFile fv in afiles2)
				{
					string strtest = ci.GetWorkingFilename(fv);
					SimpleLogger.Log.WriteLine("mergebranches", "RetrieveNeededFiles: working: f.ID={0}, f.ObjVerID={1}, s={2}", fv.ID, fv.ObjVerID, strtest);
					if (File.Exists(strtest) == false)
					{
						SimpleLogger.Log.WriteLine("mergebranches", "RetrieveNeededFiles: working: ERROR! file does not exist: {0}", strtest);
						bret = false;
						break;
					}
				}
				{
					string strRetrieve_Localized = "Step 3/3:  Retrieving {0} folders";
					if (listener != null)
						listener.ReportStatus (string.Format (strRetrieve_Localized, aFolders.Count));
				}
				foreach (MBOI_AddSubfolder mbaso in aFolders)
				{
					VaultGetResponse[] re1;
					// Step 3 fetches each added subfolder into its local copy path.
					re1 = ci.GetToNonWorkingFolder(mbaso._originEndSubfolder, true, false, true, MakeWritableType.MakeAllFilesWritable, SetFileTimeType.Current,
						mbaso.strLocalCopy, null);
					foreach (VaultGetResponse re in re1)
					{
						// Any response status other than 0 or 1590 marks the retrieval as failed.
						if (re.Response.Status != 0 && re.Response.Status != 1590)
						{
							bret = false;
							break;
						}
					}
				}
				if (listener != null)
					listener.ReportStatus (string.Empty);
				// Because of short-circuit evaluation, Download_Step2 runs only when all three
				// steps succeeded.
				bret = bret && Download_Step2();
				return (bret);
			}
		}

		/// <summary>
		/// Checks that the needed files have been updated
		/// </summary>
		/// <returns></returns>
		public bool Download_Step2()
		{
			bool bRet = true;
			{
				// Same working-folder precondition as CheckOutFiles, checked again because this
				// method is public.
				string orig_working_folder = ci.TreeCache.GetBestWorkingFolder(_originFolderEndTop);
				if (orig_working_folder == null)
				{
					throw new Exception(string.Format("No working folder for {0}",
						_originFolderEndTop.FullPath));
				}
				string target_working_folder = ci.TreeCache.GetBestWorkingFolder(_targetFolderTop);
				if (target_working_folder == null)
				{
					throw new Exception(string.Format("No working folder for {0}",
						_targetFolderTop.FullPath));
				}
			}


			bool bRetSub;//return a subbranch's results
			foreach (MergeBranchesOpItem mbitem in this)
			{
				// This uses CanProceed alone, unlike CheckOutFiles and Execute, which also require
				// Proceed.
				if (mbitem.CanProceed())
				{
					bRetSub = mbitem.Download_Step2();
					if (!bRetSub)
						bRet = false;
				}
			}
			return (bRet);
		}


		/// <summary>
		/// Returns the number of items that will be executed. Used for progress indicators.
		/// </summary>
		/// <returns></returns>
		public int CountItemsToExecute()
		{
			int iCount = 0;
			foreach (MergeBranchesOpItem mbitem in this)
			{
				// Uses the same condition as Execute, so this count matches CountItemsExecuted
				// after a full run.
				if (mbitem.Proceed && mbitem.CanProceed())
				{
					iCount++;
				}
			}
			return (iCount);
		}


		/// <summary>
		/// Execute the merges
		/// </summary>
		/// <param name="csic"></param>
		/// <param name="bAutoMerge"></param>
		public void Execute(ChangeSetItemColl csic, bool bAutoMerge)
		{
			foreach (MergeBranchesOpItem mbitem in this)
			{
				// CountItemsExecuted grows only for items that actually ran.
				if (mbitem.Proceed && mbitem.CanProceed())
				{
					mbitem.Execute(csic, bAutoMerge);
					CountItemsExecuted++;
				}
			}
		}
	}
	#endregion
}
