/*
 * Commits a change set to the server and keeps the client's local view consistent with the result.
 * It also cloaks and uncloaks paths, reloads repository options, carries out pending local
 * deletions, looks up file versions by CRC, and maintains the cached "known changes" that feed
 * later commits. Commit runs a server transaction in this order: build one request per item, check
 * sizes, BeginTx, upload each item, then EndTx in a finally block, which commits or abandons the
 * session. Afterwards the server responses are copied back onto the items, and working folders and
 * caches are updated. Most methods share the tree cache (_treeCache) and the connection
 * (_connection). Known changes live in a tree-cache table guarded by KnownChangesLock; checked-out
 * items live in a separate list with its own lock.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Threading;
using VaultLib;
using VaultClientNetLib;

namespace VaultClientOperationsLib
{
	public partial class ClientInstance
	{
		#region commit

		/// <summary>
		/// Returns true when the commit succeeded or there was nothing to commit, and false when a
		/// failure was reported through messages and a commit warning. It throws
		/// ConnectionAbortException when an abort is detected, and passes on upload exceptions. It
		/// also throws after a successful server commit if some working folders could not be
		/// updated. nRevID receives the EndTx revision only when EndTx returns 0.
		/// </summary>
		private bool Commit(ChangeSetItemColl givenItems, bool keepCheckedOut, bool removeLocalCopy, bool bIsImport, DateTime dateImport, int nUserIDImport, ref long nRevID)
		{
			SimpleLogger.Log.WriteLine("commit", "Beginning commit with " + givenItems.Count + " items");

			#region loop to catch retries due to missing file baseline on server
			// Note: if we learn something failed because the server needs a baseline
			// or a new version, it will loop
			int nTryCount = 2;
			// At most two passes. A second pass happens only when EndTx or an item reports status
			// 2001 or 1505; the baseline is repaired first if the file is in the tree cache. Every
			// other failure sets nTryCount to 0 and ends the loop.
			while(nTryCount > 0)
			{
				// This check comes before nRevID is reset and before any server call, so with no
				// items nRevID keeps the value the caller passed in.
				if(givenItems.Count == 0)
				{
					return true;
				}

				// Cleared on every pass, so that a failed pass cannot leave the revision from an
				// earlier attempt.
				nRevID = 0;

				SetStatus(Resources.StatusBarMessages.GetString("BeginningTransaction"));
				EmitMessage(new ProgressMessageBeforeTransactionBegin());

				// Requests are built from this finalized copy, while givenItems is what
				// DoneChangeSetItems receives at the end. Because finalizing happens again on each
				// pass, a retry after RepairBaseline rebuilds every request from scratch.
				ChangeSetItemColl items = FinalizeChangeSetItems(givenItems);

				#region create requests in memory

				SimpleLogger.Log.WriteLine("commit", "Creating requests.");

				foreach(ChangeSetItem item in items)
				{
					// Every request must exist before the array below is filled. items[i].Request
					// and requestItems[i] stay aligned by index, and that alignment is relied on
					// after BeginTx (SetRequest) and after EndTx (endReqs).
					item.CreateRequest(this);
				}
			
				VaultRequestItem[] requestItems = new VaultRequestItem[items.Count];
				for(int i = 0; i < items.Count; i++)
				{
					requestItems[i] = items[i].Request;
				}

				#endregion create requests in memory

				#region set keep-checked-out flags

				// Because GetType equality excludes derived types, only requests whose run-time
				// type is exactly VaultRequestCheckIn receive the KeepCheckedOut flag.
				foreach(VaultRequestItem requestItem in requestItems)
				{
					// cast to a run-time type, not a compile type
					if(requestItem.GetType() == typeof(VaultRequestCheckIn))
					{
						((VaultRequestCheckIn)requestItem).KeepCheckedOut = keepCheckedOut;
					}
				}

				#endregion set keep-checked-out flags

				#region check item sizes
			
				// Only Modified and AddFile items add bytes; every other type counts as 0.
				// nTotalSize later serves as the denominator for upload progress. Every item is
				// checked before returning, so all oversized items get reported. Example: with a
				// 10,000,000-byte limit, a 12,000,000-byte file emits ItemTooBig. A limit of 0 or
				// less disables the check.
				long nTotalSize = 0;
				bool bItemTooBig = false;
				foreach(ChangeSetItem item in items)
				{
					long itemSize = 0;
					switch(item.Type)
					{
						case ChangeSetItemType.Modified:
							// Relies on Modified items having produced a VaultRequestCheckIn and
							// AddFile items a VaultRequestAddFile; any other request type would
							// make the cast throw.
							itemSize = ((VaultRequestCheckIn)item.Request).FileLength;
							break;
						case ChangeSetItemType.AddFile:
							itemSize = ((VaultRequestAddFile)item.Request).FileLength;
							break;
					}
					nTotalSize += itemSize;
					if((_treeCache.RepositoryOptions.MaxRequestLengthBytes > 0) && (itemSize > _treeCache.RepositoryOptions.MaxRequestLengthBytes))
					{
						EmitMessage(new ProgressMessageTransactionItemTooBig(item.DisplayName, itemSize, _treeCache.RepositoryOptions.MaxRequestLengthBytes));
						bItemTooBig = true;
					}
				}

				SimpleLogger.Log.WriteLine("commit", "Total size of files:  " + nTotalSize);

				// The commit is refused before BeginTx, so no server session exists that would
				// need EndTx.
				if(bItemTooBig)
				{
					EmitMessage(new ProgressMessageTransactionFailed());
					EmitCommitWarning(Resources.ExceptionStrings.GetString("CommitFilesTooBig"),false);
					return false;
				}
				#endregion

				#region call beginTx

				// BeginTx fills in the session ID, which identifies the transaction for every
				// UploadItem call and for EndTx.
				string sessionID_ = null;
				bool bCommitFailed = false;

				EmitMessage(new ProgressMessageTransactionBegin());
				try
				{
					// The import variant passes the import date and user and an empty comment; the
					// normal variant passes the change set comment. In both cases the request
					// array comes back through ref and is pushed into the items, so the server's
					// per-item responses become visible.
					if(bIsImport)
					{
						int nRet = _connection.BeginTx_VSSImport(ActiveRepositoryID, dateImport, nUserIDImport, 
							ref requestItems, ref sessionID_, "");

						for(int i = 0; i < requestItems.Length; i++)
						{
							items[i].SetRequest(requestItems[i]);
						}
						// On a nonzero result only the first item with a nonzero response status
						// is reported (break). EndTx is not called on this path, and the method
						// returns false after a Refresh.
						if(nRet != 0)
						{
							#region report failure from beginTx
							foreach(ChangeSetItem item in items)
							{
								if((item.Request.Response != null) && (item.Request.Response.Status != 0))
								{
									EmitMessage(new ProgressMessageTransactionItemFailed(item.Request.ItemPath,
										string.Format(VaultConnection.GetSoapExceptionMessage(item.Request.Response.Status), item.Request.ItemPath)));
									break;
								}
							}
							#endregion
							EmitMessage(new ProgressMessageTransactionFailed());
							EmitCommitWarning(Resources.ExceptionStrings.GetString("CommitFailed"), false);
							Refresh();
							return false;
						}
					}
					else
					{
						int nRet = _connection.BeginTx(ActiveRepositoryID, ref requestItems, ref sessionID_, 
							InternalChangeSet_GetComment());

						for(int i = 0; i < requestItems.Length; i++)
						{
							items[i].SetRequest(requestItems[i]);
						}
						if(nRet != 0)
						{
							#region report failure from beginTx
							foreach(ChangeSetItem item in items)
							{
								if((item.Request.Response != null) && (item.Request.Response.Status != 0))
								{
									EmitMessage(new ProgressMessageTransactionItemFailed(item.Request.ItemPath,
										string.Format(VaultConnection.GetSoapExceptionMessage(item.Request.Response.Status), item.Request.ItemPath)));
									break;
								}
							}
							#endregion
							EmitMessage(new ProgressMessageTransactionFailed());
							EmitCommitWarning(Resources.ExceptionStrings.GetString("CommitFailed"), false);
							Refresh();
							return false;
						}
					}
				}
				catch (Exception ex)
				{
					EmitMessage(new ProgressMessageTransactionBeginTxFailed());
					EmitMessage(new ProgressMessageTransactionFailed());
					// A wrong-.NET-version status is shown with the server's own message and a
					// true flag. Any other exception is logged along with up to two levels of
					// inner exception messages, then emitted.
					if(VaultConnection.GetSoapExceptionStatusCodeInt(ex) == (int)VaultRC.RC.kExceptionWrongDotNetVersion)
					{
						EmitCommitWarning(VaultConnection.GetSoapExceptionMessage(ex), true);
					}
					else
					{
						SimpleLogger.Log.WriteLine("commit", ex.Message);
						if(ex.InnerException != null)
						{
							SimpleLogger.Log.WriteLine("commit", ex.InnerException.Message);
							if(ex.InnerException.InnerException != null)
							{
								SimpleLogger.Log.WriteLine("commit", ex.InnerException.InnerException.Message);
							}
						}
						EmitMessage(new ProgressMessageTransactionException(ex));
					}
					if(_connection.Connected)				// refresh unless commit failed for lost connection exception
					{
						Refresh();
					}
					EmitCommitWarning(Resources.ExceptionStrings.GetString("CommitFailed"), false);
					return false;
				}

				#endregion call beginTx

				SetStatus(Resources.StatusBarMessages.GetString("UploadingFiles"));

				// The initial DateTime.Now is only a placeholder. EndTx overwrites it, and the
				// result becomes the timestamp passed to the working folder updates after a
				// successful commit.
				long nEndTxRevID = 0;					// to be returned from endTx server call
				DateTime dtEndTx = DateTime.Now;		// to be returned from endTx server call

				// Holds "path (message)" strings for items whose working folder update fails after
				// the server commit. If any are present, an exception is thrown once the local
				// deletes are done.
				ArrayList itemsWithUploadProblems = new ArrayList();
				// A running count of uploaded bytes for the whole commit, shared with UploadItem
				// by ref. Progress is progressBytesTotal / nTotalSize * 100.
				long progressBytesTotal = 0;

				SetProgress(0);
				// One buffer is reused across all items and passed by ref, so UploadItem may
				// replace it with another.
				_uploadBuffer.Initialize();
				bool bAbortedCommit = false;
				bool bRetryCommit = false;
				try
				{
					// Cleared before any upload. TestAbort in the finally block and
					// ConnectionAbortException from UploadItem then report aborts that arrive
					// during this commit.
					_connection.ClearAbortState();

					#region upload bytes

					// upload somewhat different for add file vs. check-in version
					foreach(ChangeSetItem item in items)
					{
						// Only emits a progress message for each item type. An unlisted type
						// throws before its upload starts; the finally block still runs EndTx
						// before the exception leaves the method.
						switch(item.Type)
						{
							case ChangeSetItemType.AddFile:
								EmitMessage(new ProgressMessageTransactionAdd(item.Request.ItemPath));
								break;
							case ChangeSetItemType.AddFolder:
								EmitMessage(new ProgressMessageTransactionAdd(item.Request.ItemPath));
								break;
							case ChangeSetItemType.Modified:
								EmitMessage(new ProgressMessageTransactionCheckIn(item.Request.ItemPath));
								break;
							case ChangeSetItemType.Unmodified:
								EmitMessage(new ProgressMessageTransactionCheckIn(item.Request.ItemPath));
								break;
							case ChangeSetItemType.DeleteFile:
								EmitMessage(new ProgressMessageTransactionDelete(item.Request.ItemPath));
								break;
							case ChangeSetItemType.DeleteFolder:
								EmitMessage(new ProgressMessageTransactionDelete(item.Request.ItemPath));
								break;
                            case ChangeSetItemType.CreateFolder:
								EmitMessage(new ProgressMessageTransactionCreateFolder(item.Request.ItemPath));
								break;
							case ChangeSetItemType.Branch:
								EmitMessage(new ProgressMessageTransactionBranch(item.Request.ItemPath));
								break;
							case ChangeSetItemType.Rename:
								EmitMessage(new ProgressMessageTransactionRename(item.Request.ItemPath));
								break;
							case ChangeSetItemType.Move:
								EmitMessage(new ProgressMessageTransactionMove(item.Request.ItemPath));
								break;
							case ChangeSetItemType.Pin:
								EmitMessage(new ProgressMessageTransactionPin(item.Request.ItemPath));
								break;
							case ChangeSetItemType.Unpin:
								EmitMessage(new ProgressMessageTransactionUnPin(item.Request.ItemPath));
								break;
							case ChangeSetItemType.Share:
								EmitMessage(new ProgressMessageTransactionShare(item.Request.ItemPath));
								break;
							case ChangeSetItemType.Undelete:
								EmitMessage(new ProgressMessageTransactionUndelete(item.Request.ItemPath));
								break;
							case ChangeSetItemType.ChangeFileProperties:
								EmitMessage(new ProgressMessageTransactionChangeFileProperties(item.Request.ItemPath));
								break;
							case ChangeSetItemType.Rollback:
								EmitMessage(new ProgressMessageTransactionRollback(item.Request.ItemPath));
								break;
							case ChangeSetItemType.ChangeExtProperties:
								EmitMessage(new ProgressMessageTransactionChangeExtProperties(item.Request.ItemPath));
								break;
							case ChangeSetItemType.Snapshot:
								EmitMessage(new ProgressMessageTransactionSnapshot(item.Request.ItemPath));
								break;
							default:
								throw new Exception(string.Format("Unable to emit status message for ChangeSetItem type {0}.  Add a case handler.", item.Type.ToString()));
						}

						#region wrap-in-failure-detecting-retry-loop

						// Each item gets at most three upload attempts. Example: after three
						// caught exceptions uploadRetries is 3, so the next iteration emits
						// UploadFailedAborting with the last exception, sets bCommitFailed and
						// throws.
						bool bSuccessfullyUploaded = false;
						int uploadRetries = 0;
						Exception lastException = null;
						while(!bSuccessfullyUploaded)
						{
							if(uploadRetries >= 3)
							{
								EmitMessage(new ProgressMessageTransactionUploadFailedAborting(item.Request.ItemPath, lastException));
								SimpleLogger.Log.WriteLine("upload", "Failed uploading item " + item.Request.ItemPath + " exception " + lastException.Message);
								// Set before throwing so that the finally block passes 0 to EndTx.
								bCommitFailed = true;
								if(bIsImport)
								{
									throw new Exception("Upload failed.  Please verify your network settings using the Options dialog under the Tools menu in the Vault GUI Client.  Consult the import log file for the specific error message.");
								}
								else
								{
									throw new Exception("Upload failed.  Please verify your network settings using the Options dialog under the Tools menu in the Vault GUI Client.  Consult the Messages pane for the specific error.");
								}
							}

							// Reset for each attempt. UploadItem adds bytes to progressBytesTotal
							// and reports here how many of them belong to this request, so a
							// failed attempt can take back exactly its own share. Example: with
							// nTotalSize 1000 and progress at 600, of which this request
							// contributed 200, a failure drops progress to 400, shown as 40%.
							int nCurRequestProgress = 0;
							try
							{
								UploadItem(item, sessionID_, nTotalSize, ref progressBytesTotal, ref _uploadBuffer, ref nCurRequestProgress, bIsImport);
							}
							catch(ConnectionAbortException)
							{
								// The rethrow leaves through the finally block, where the flag
								// makes EndTx receive 0 and emit the Aborted message.
								bAbortedCommit = true;
								EmitMessage(new ProgressMessageAborted());
								throw;
							}
							catch(UploadFailedPermanentException)
							{
								// A permanent failure is not retried. bCommitFailed makes EndTx
								// receive 0.
								EmitMessage(new ProgressMessageTransactionUploadFailedPermanently(item.Request.ItemPath));
								bCommitFailed = true;
								throw;
							}
							catch(Exception ex)
							{
								// During an import a web timeout is rethrown at once rather than
								// retried. Every other exception counts as one retry.
								if(bIsImport
									&& ex is WebException
									&& ((WebException)ex).Status == WebExceptionStatus.Timeout)
								{
									// report to caller
									throw;
								}
								else
								{
									// try to upload again by resetting "bytes done" on this request back to zero
									lastException = ex;
									EmitMessage(new ProgressMessageTransactionUploadFailedRetrying(item.Request.ItemPath));
									progressBytesTotal -= nCurRequestProgress;
									SetProgress((int) (((double) progressBytesTotal / (double) nTotalSize) * 100.0));
									uploadRetries++;

									// throw memory exceptions and loop
									if(ex is OutOfMemoryException)
									{
										// our buffer can't handle this file, so go to small buffers
										GC.Collect();
									}

									continue;
								}
							}

							// done
							bSuccessfullyUploaded = true;
						}

						#endregion wrap-in-failure-detecting-retry-loop
					}

					#endregion upload bytes

				}
				finally
				{
					// ensure this clears the progress (in the event of exceptions or breaks)
					SetProgress(-1);

					#region call endTx

					// Built from the responses BeginTx returned. EndTx updates this array through
					// ref, and it is then copied back onto the items by index.
					VaultResponseItem[] endReqs = new VaultResponseItem[requestItems.Length];
					for(int i = 0; i < requestItems.Length; ++i)
					{
						endReqs[i] = requestItems[i].Response;
					}

					EmitMessage(new ProgressMessageTransactionCallingEndTx());
					SetStatus(Resources.StatusBarMessages.GetString("EndingTransaction"));
					// if an IO exception occurred, dotnet may shut down the channel...
					// so this next call will throw an exception
					// so instead of throwing a new exception, I'm trying to close the channel by calling a dummy method
					try
					{
						// An abort detected here sets bAbortedCommit. That flag makes EndTx
						// receive 0, and once no other exception is in flight it leads to
						// ConnectionAbortException after the finally block.
						_connection.TestAbort();
					}
					catch(ConnectionAbortException)
					{
						bAbortedCommit = true;
					}

					try
					{
						// 0 is passed when the commit was aborted or an upload failed, and 1
						// otherwise.
						int nRet = _connection.EndTx(sessionID_, ref nEndTxRevID, ref endReqs, 
							(bAbortedCommit || bCommitFailed) ? 0 : 1, ref dtEndTx);
						if(nRet != 0)
						{
							// A retry is requested only on the first pass (nTryCount is still 2)
							// and only for FailDeltaApply or FailFileInvalidCheckSum. Every other
							// nonzero result shows the server's message as a commit warning.
							if((nTryCount > 1) && ((nRet == VaultStatusCode.FailDeltaApply) || (nRet == VaultStatusCode.FailFileInvalidCheckSum)))
							{
								bRetryCommit = true;  // flag we want to re-try
							}
							else
							{
								EmitCommitWarning(VaultConnection.GetSoapExceptionMessage(nRet),false);
							}
							throw new Exception();		// skip execution to the warning and failed message below
						}
						// Reached only when EndTx returned 0, so nRevID never holds a revision
						// from a failed transaction.
						nRevID = nEndTxRevID;
					}
					catch(Exception ex)
					{
						SimpleLogger.Log.WriteLine("commit", ex.Message);
						if(ex.InnerException != null)
						{
							SimpleLogger.Log.WriteLine("commit", ex.InnerException.Message);
							if(ex.InnerException.InnerException != null)
							{
								SimpleLogger.Log.WriteLine("commit", ex.InnerException.InnerException.Message);
							}
						}
						// When a retry is planned, the error messages are suppressed and nTryCount
						// stays as it is. bCommitFailed is set in both cases, which later sends
						// control into the retry branch.
						if(!bRetryCommit)		// don't emit an error message if going to retry
						{
							EmitMessage(new ProgressMessageTransactionEndTxFailed());
							EmitMessage(new ProgressMessageTransactionException(ex));
							nTryCount = 0;		// no loop
						}
						bCommitFailed = true;
					}

					#endregion call endTx

					// Covers upload failures after a successful EndTx as well as EndTx failures.
					// nTryCount is set to 0 so the outer loop stops.
					if(bCommitFailed && !bRetryCommit)
					{
						EmitMessage(new ProgressMessageTransactionFailed());
						nTryCount = 0;
					}

					if(bAbortedCommit)
					{
						EmitMessage(new ProgressMessageTransactionAborted());
					}

					SetStatus(Resources.StatusBarMessages.GetString("UpdatingLocalFiles"));

					#region apply results to items
					// After this, each item's Response holds what EndTx returned; the failure
					// check below reads those values.
					if(endReqs != null)
					{
						for(int i=0; i < endReqs.Length; ++i)
						{
							items[i].Request.Response = endReqs[i];
						}
					}
					#endregion apply results to items
				}

				// Reached only when no exception is propagating out of the finally block, which
				// means the abort was found by TestAbort.
				if(bAbortedCommit)
				{
					throw new ConnectionAbortException();
				}

				#region check for failures

				// Only the first failing item is examined, because every branch breaks. A delta or
				// checksum failure costs one try: the baseline is repaired first if the file is in
				// the tree cache. Any other status ends all tries and marks the commit failed.
				foreach(ChangeSetItem item in items)
				{
					if(item.Request.Response.Status != 0)
					{
						if((item.Request.Response.Status == VaultStatusCode.FailDeltaApply) || (item.Request.Response.Status == VaultStatusCode.FailFileInvalidCheckSum))
						{
							// just missing baselines, go back for another loop after creating the baslines
							VaultClientFile missingBaselineFile = this.TreeCache.Repository.Root.FindFileRecursive(item.Request.ItemPath);
							// When the file is not in the tree cache, no repair is made, but a try
							// is still used up.
							if(missingBaselineFile == null)
							{
								--nTryCount;
								break;		// out of this check-for-failures loops (but not yet out of try count loop)
							}
							// Decrementing nTryCount after the repair leaves one more pass when it
							// was 2. When it was 1 or 0 it drops to 0 or -1, and the commit fails below.
							RepairBaseline(missingBaselineFile);
							--nTryCount;
							break;			// out of this check-for-failures loops (but not yet out of try count loop)
						}

						// all other failures
						nTryCount = 0;
						EmitMessage(new ProgressMessageTransactionItemFailed(item.Request.ItemPath, VaultConnection.GetSoapExceptionMessage(item.Request.Response.Status)));
						bCommitFailed = true;
						break;
					}
				}

				#endregion check for failures

				// Refresh runs on every failure, before either a retry or the final failure
				// report. Clearing bCommitFailed lets the next pass start clean.
				if(bCommitFailed)
				{
					Refresh();
					if(nTryCount > 0)
					{
						EmitMessage(new ProgressMessageRetryingTransaction());
						bCommitFailed = false;		// will try again because of (nTryCount > 0)
					}
					else
					{
						// all retries exhausted or there wasn't one for this type of failure
						EmitMessage(new ProgressMessageTransactionFailed());
						EmitCommitWarning(Resources.ExceptionStrings.GetString("CommitFailed"), false);
						return false;
					}
				}
				else
				{
					// all items checked in okay
					EmitMessage(new ProgressMessageTransactionEnd());
					InternalChangeSet_ResetComment(); // we do this first, because after refresh it's too late
					Refresh();

					if(bIsImport)
					{
						// skip all other after-import updates
					}
					else
					{
						#region update working folders

						// Each item is updated with the EndTx timestamp. keepCheckedOut forces
						// every file to be writable; otherwise the working folder option decides.
						// One item's failure is recorded, and the remaining items are still
						// processed.
						foreach(ChangeSetItem item in items)
						{
							try
							{
								UpdateWorkingFolderItemAfterCommit(item, dtEndTx,
									keepCheckedOut ? MakeWritableType.MakeAllFilesWritable : _workingFolderOptions.MakeWritableAfterCommit);
							}
							catch(Exception ex)
							{
								bCommitFailed = true;
								itemsWithUploadProblems.Add(item.Request.ItemPath + " (" + ex.Message + ")");
							}
						}

						#region clear change set item set if we don't have errors
						// Runs for every non-import commit that gets this far, whether or not an
						// update above failed.
						DoneChangeSetItems(givenItems);
						#endregion clear change set item set if we don't have errors
					
						#endregion update working folders
					}

					#region optional local delete
					// Applies to imports as well as normal commits. Only Modified and Unmodified
					// items are deleted, and each is looked up by repository path in the refreshed
					// tree cache. This runs before the working folder error list is checked.
					if(removeLocalCopy)
					{
						SetStatus(Resources.StatusBarMessages.GetString("DeletingLocalFiles"));

						foreach(ChangeSetItem item in items)
						{
							VaultClientFile fileToDelete;
							WorkingFolder folderForFileToDelete;
							switch(item.Type)
							{
								case ChangeSetItemType.Modified:
									ChangeSetItem_Modified itemModified = (ChangeSetItem_Modified)item;
									fileToDelete = _treeCache.Repository.Root.FindFileRecursive(itemModified.RepositoryPath);
									folderForFileToDelete = GetWorkingFolder(fileToDelete.Parent);
									folderForFileToDelete.DeleteFile(fileToDelete);
									break;
								case ChangeSetItemType.Unmodified:
									ChangeSetItem_Unmodified itemUnmodified = (ChangeSetItem_Unmodified)item;
									fileToDelete = _treeCache.Repository.Root.FindFileRecursive(itemUnmodified.RepositoryPath);
									folderForFileToDelete = GetWorkingFolder(fileToDelete.Parent);
									folderForFileToDelete.DeleteFile(fileToDelete);
									break;
							}
						}
					}
					#endregion optional local delete

					#region report and exception if working folders problems
					// The server commit has already succeeded and nRevID is set. Throwing here
					// skips the known-changes refresh and the tree notification, and the caller
					// sees an exception instead of true.
					if(itemsWithUploadProblems.Count > 0)
					{
						string errorString = Resources.ExceptionStrings.GetString("WorkingFolderUpdateFailedForFiles") + "\r\n";
						foreach(string s in itemsWithUploadProblems)
						{
							errorString += s + "\r\n";
						}
						throw new Exception(errorString);
					}
					#endregion report and exception if working folders problems

					#region update known files cache
					if(!bIsImport)
					{
						UpdateKnownChanges_RefreshKnown(true);
					}
					#endregion update known files cache

					#region refresh tree control
					NotifyTreeStructureChanged();
					#endregion refresh tree control

					// Ends the outer loop so the method returns true.
					nTryCount = 0;			// no more tries on commit
				}
			}
			#endregion loop to catch retries

			SimpleLogger.Log.WriteLine("commit", "Commit finished.");
			return true;
		}

		#endregion commit

		#region cloak

		/// <summary>
		/// Cloaking calls the server, reloads the cloak list, then purges cached known changes
		/// under the path. Uncloaking calls the server, reloads the list, and queues a recursive
		/// background rescan of the folder when it is in the tree cache. Both paths notify the tree
		/// node and return true. Exceptions from the connection propagate to the caller.
		/// </summary>
		public bool CloakOrUnCloak(string fullpath, bool bCloak)
		{
			if(bCloak)
			{
				_connection.CloakObject(_activeRepID, fullpath);
				RefreshCloakedObjectsList();
				UpdateKnownChanges_PurgeForCloak(fullpath);
			}
			else
			{
				_connection.UnCloakObject(_activeRepID, fullpath);
				RefreshCloakedObjectsList();
				VaultClientFolder foldr = _treeCache.Repository.Root.FindFolderRecursive(fullpath);
				if(foldr != null)
				{
					// Queued on the thread pool, so the known changes may update after this method
					// has returned. It scans recursively and raises the change notification when
					// done.
					UpdateKnownChanges_Folder_Background(foldr, true, true);
				}

				// when we uncloak we might have local dirty files that need to be uploaded, so the known
				// changes are recomputed here; the known changes are the client's switch for what
				// is seen when scanning for commit.
			}
			NotifyTreeNodeChanged(fullpath);
			return true;
		}

		/// <summary>
		/// Fetches the cloak list from the server, replaces the copy held in the tree cache, and
		/// signals a structure change so views redraw cloaked items.
		/// </summary>
		public void RefreshCloakedObjectsList()
		{
			VaultNameValueCollection list = null;
			_connection.ListCloakedObjects(_activeRepID, ref list);

			_treeCache.SetCloakedObjectList(list);
			NotifyTreeStructureChanged();
		}

		#endregion cloak

		#region repository options

		/// <summary>
		/// Replaces the tree cache's repository options. Commit reads MaxRequestLengthBytes from
		/// these for its item size check.
		/// </summary>
		public void RefreshRepositoryOptions()
		{
			VaultRepositoryOptions repOpt = null;
			_connection.GetRepositoryOptions(_activeRepID, ref repOpt);
			VaultClientRepositoryOptions repOptions = new VaultClientRepositoryOptions(repOpt);
			_treeCache.RepositoryOptions = repOptions;		
		}

		#endregion repository options

		#region pending local deletions

		/// <summary>
		/// DoNotRemoveWorkingCopy returns without touching the pending list. Otherwise files are
		/// handled before folders, so folders can be empty by the time their turn comes. Every
		/// pending entry processed is removed from the list, whether or not the disk delete
		/// happened.
		/// </summary>
		public void PerformPendingLocalDeletions(string repositoryFolderPrefix, PerformDeletionsType performDeletions)
		{
			if(performDeletions == PerformDeletionsType.DoNotRemoveWorkingCopy)
			{
				return;
			}

			#region get pending deletions (name/value pairs) from cache

			PendingLocalDeletion_Folder[] folders = null;
			PendingLocalDeletion_File[] files = null;
			_treeCache.GetPendingLocalDeletions(repositoryFolderPrefix, ref folders, ref files);

			#endregion get pending deletions (name/value pairs) from cache

			#region delete files

			foreach(PendingLocalDeletion_File file in files)
			{
				try
				{
					string dir = Path.GetDirectoryName(file.DiskPath);
					if(Directory.Exists(dir) && File.Exists(file.DiskPath))
					{
						WorkingFolder folder = GetWorkingFolder(dir, false);
						// RemoveWorkingCopy always deletes. Any other mode deletes only when the
						// file's last write time still equals the recorded one. Example: a file
						// edited after the deletion was recorded has a different time, so it stays
						// on disk, but its pending entry is still removed below.
						if(performDeletions == PerformDeletionsType.RemoveWorkingCopy
							|| file.LastModificationDate == File.GetLastWriteTime(file.DiskPath))
						{
							folder.DeleteFile(Path.GetFileName(file.DiskPath), file.ID);
						}
					}
				}
				catch
				{
					// ignore exceptions and continue on loop
				}

				// regardless if got deleted or not, we assume the user went to attempt anything to do with the file to be cool
				// so we remove the pending local deletions now, even if we didn't actually delete it
				_treeCache.RemovePendingLocalDeletionByRepositoryPath(file.RepositoryPath);
			}

			#endregion delete files

			#region delete folders

			// Each folder is removed only as far as SafelyDeleteDiskFolder_Recursive finds it
			// empty, so unmanaged content keeps it on disk.
			foreach(PendingLocalDeletion_Folder folder in folders)
			{
				if(Directory.Exists(folder.DiskPath))
				{
					SafelyDeleteDiskFolder_Recursive(folder.DiskPath);
				}
				// regardless if got deleted or not, we assume the user went to attempt anything to do with the file to be cool
				// so we remove the pending local deletions now, even if we didn't actually delete it
				_treeCache.RemovePendingLocalDeletionByRepositoryPath(folder.RepositoryPath);
			}

			#endregion delete folders
		}

		/// <summary>
		/// Works bottom-up: subfolders are handled first, so a parent can become empty during the
		/// same call. A folder is deleted only when it has no files and no subfolders. Example:
		/// folder A contains an empty folder B and a file x.txt; B is deleted and A is kept. For a
		/// working folder with no managed files, its hidden data folder is deleted first.
		/// </summary>
		private void SafelyDeleteDiskFolder_Recursive(string path)
		{
			// 1) recurse into sub-folders
			string[] subs = Directory.GetDirectories(path);
			foreach(string sub in subs)
			{
				SafelyDeleteDiskFolder_Recursive(sub);
			}

			// 2) test for files in the folder
			if(WorkingFolder.HasWorkingFolderData(path, WorkingFolderOptions.StoreDataInWorkingFolders, _treeCache))
			{
				// call in to test files
				WorkingFolder workFolder = GetWorkingFolder(path, true);

				if(workFolder.GetManagedFileCount() == 0)
				{
					// remove hidden folder
					ReallyDeleteDirectory(workFolder.GetHiddenFolderName());
				}
				if(Directory.GetDirectories(path).Length == 0
					&& Directory.GetFiles(path).Length == 0)
				{
					// folder is empty, now safe to delete
					Directory.Delete(path, true);
				}
			}
			else
			{
				// no hidden folder with data, so can't be a working folder... safe to remove
				if(Directory.GetDirectories(path).Length == 0
					&& Directory.GetFiles(path).Length == 0)
				{
					// folder is empty, now safe to delete
					Directory.Delete(path, true);
				}
			}
		}

		/// <summary>
		/// Collects every file under path and deletes each, ignoring individual errors, then
		/// deletes the directory tree. Any failure there is swallowed, so files may remain on disk.
		/// </summary>
		private void ReallyDeleteDirectory(string path)
		{
			ArrayList dirs = new ArrayList();
			ArrayList allFiles = new ArrayList();
			MakeRecursiveListForDirectory(new DirectoryInfo(path), ref dirs, ref allFiles, false);
			foreach(string fname in allFiles)
			{
				if((File.GetAttributes(fname) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					// Setting the attribute set to Archive alone clears ReadOnly, which
					// File.Delete would otherwise refuse.
					File.SetAttributes(fname, FileAttributes.Archive);
				}
				try
				{
					File.Delete(fname);
				}
				catch
				{
					// ignore errors
				}
			}
			try
			{
				Directory.Delete(path, true);
			}
			catch(Exception)
			{
				// sometimes if we're under another app holding a handle, this will fail; client knows to respond
				// very likely bad news in this case, so give up, but we leave the files cause the next time
				// around we can probably reply ok, otherwise leave alone rather than risk losing things
			}
			allFiles.Clear();
			dirs.Clear();
		}

		#endregion pending local deletions

		#region baseline checks

		/// <summary>
		/// Passes the whole request array to the server for the active repository; the results come
		/// back in place through ref.
		/// </summary>
		public int FindVersionsByCRCs(ref VaultVersionByCRCRequest[] requests)
		{
			return Connection.FindVersionsByCRCs(ActiveRepositoryID, ref requests);
		}

		/// <summary>
		/// Wraps one request in a one-element array. FoundObjVerID is copied back only when the
		/// call returned 0 and found a nonzero version, so otherwise the caller's request keeps its
		/// previous value.
		/// </summary>
		private int FindVersionsByCRCs(ref VaultVersionByCRCRequest request)
		{
			VaultVersionByCRCRequest[] requests = new VaultVersionByCRCRequest[1];
			requests[0] = request;
			int nRet = Connection.FindVersionsByCRCs(ActiveRepositoryID, ref requests);
			if((nRet == 0) && (requests[0].FoundObjVerID != 0))
			{
				request.FoundObjVerID = requests[0].FoundObjVerID;
			}
			return nRet;
		}

		/// <summary>
		/// Returns the version ID the server matched to this object and CRC. A nonzero server
		/// status gives 0.
		/// </summary>
		public long FindVersionsByCRCs(long objid, uint fileCRC)
		{
			VaultVersionByCRCRequest req = new VaultVersionByCRCRequest();
			req.ObjID = objid;
			req.CRC = fileCRC;
			int nRet = FindVersionsByCRCs(ref req);
			if(nRet == 0)
			{
				return req.FoundObjVerID;
			}
			return 0;
		}

		#endregion baseline checks

		#region known changes

		/// <summary>
		/// Returns early, without notifying, while the tree has not loaded. It then rebuilds the
		/// list of the current user's checkouts under its lock. Checkouts whose file is missing
		/// locally become CheckedOutMissing items; the rest get a known-change item when one
		/// applies. When checkout is not required before check-in, each known change is then
		/// re-examined against disk.
		/// </summary>
		public void UpdateKnownChanges_RefreshKnown(bool doNotify)
		{
			if((_treeCache == null) || (_treeCache.Repository == null) || (_treeCache.Repository.Root == null))
			{
				return;
			}
			#region add files that are known checked-out and missing from their working foldersRecursive

			lock(_checkedOutFileChangeSetItemsLock)
			{
				_checkedOutFileChangeSetItems.Clear();
				foreach(VaultCheckOutItem checkedOutItem in _treeCache.CheckOuts)
				{
					foreach(VaultCheckOutUser checkedOutUser in checkedOutItem.CheckOutUsers)
					{
						// Both the user name and the machine ID must match, ignoring case, so the
						// same user's checkouts on another machine are left out.
						if(string.Compare(checkedOutUser.Name, _connection.Username, true) == 0
							&& string.Compare(checkedOutUser.Hostname, VaultConnection.MachineID, true) == 0)
						{
							// it's me
							VaultClientFile dbFile = _treeCache.Repository.Root.FindFileRecursive(checkedOutUser.RepPath);
							if(dbFile != null)
							{
								WorkingFolder wf = GetWorkingFolder(dbFile);
								// With no working folder, or a file absent from it, the item
								// carries the lock time, file ID and repository path instead of a
								// disk state.
								if(wf == null || !wf.Exists(dbFile))
								{
									_checkedOutFileChangeSetItems.Add(
										new ChangeSetItem_CheckedOutMissing(
										checkedOutUser.LockedWhen,
										checkedOutItem.FileID, 
										checkedOutUser.RepPath));
								}
								else
								{
									ChangeSetItem newItem = MakeChangeSetItemForKnownChange(dbFile, wf, false);
									if(newItem != null)
									{
										_checkedOutFileChangeSetItems.Add(newItem);
									}
								}
							}
						}
					}
				}
			}

			#endregion add files that are known checked-out and missing from their working folders

			#region remove participating items which don't have workingfolders anymore

			if(!this.WorkingFolderOptions.RequireCheckOutBeforeCheckIn)
			{
				// Entries are copied out under the lock and processed after it is released.
				// UpdateKnownChanges_File and KnownChanges_Remove change the table, and changing a
				// Hashtable while enumerating it throws.
				ChangeSetItemColl tempCollection = new ChangeSetItemColl();
				lock(_treeCache.KnownChangesLock)
				{
					foreach(DictionaryEntry entry in _treeCache.KnownChanges)
					{
						tempCollection.Add((ChangeSetItem)entry.Value);
					}
				}
				foreach(ChangeSetItem item in tempCollection)
				{
					// A file that is no longer in the repository tree has its known change
					// dropped. Otherwise the file is re-checked against its physical path.
					VaultClientFile dbFile = _treeCache.Repository.Root.FindFileRecursive(item.DisplayRepositoryPath);
					if(dbFile != null)
					{
						UpdateKnownChanges_File(dbFile.Parent, _treeCache.PhysicalPath(dbFile), false);
					}
					else
					{
						// possible edge case:  users deletes file in working folder and all deletion are in known
						// changes, but user uses client to change working folder.  Then changeset item will stay
						// around until scan.
						_treeCache.KnownChanges_Remove(item.DisplayRepositoryPath);
					}
				}
			}

			#endregion remove participating items which don't have workingfolders anymore

			if(doNotify)
			{
				NotifyChangeSetItemsChanged();
			}
		}

		public void UpdateKnownChanges_All_Background(bool notifyChangeSetItemsChanged)
		{
			SimpleLogger.Log.WriteLine("updateknownchanges", "Starting new background thread, notifyChangeSetItemsChanged: {0}", notifyChangeSetItemsChanged.ToString());
			// The flag travels boxed as the work item's state object and is unboxed in the worker.
			ThreadPool.QueueUserWorkItem(new WaitCallback(UpdateKnownChanges_All), notifyChangeSetItemsChanged);
		}

		private void UpdateKnownChanges_All(object notifyChangeSetItemsChanged)
		{
			#region inform user that background scan with busy cursor, etc. is starting
			NotifyBackgroundChangeScan(true);
			#endregion inform user that background scan with busy cursor, etc. is starting
			// This overload catches all exceptions from the scan, so the closing background-scan
			// notification is always reached.
			UpdateKnownChanges_All((bool)notifyChangeSetItemsChanged);
			#region inform user that background scan with busy cursor, etc. is done
			NotifyBackgroundChangeScan(false);
			#endregion inform user that background scan with busy cursor, etc. is done
		}

		/// <summary>
		/// Scans every working folder assignment that maps to an existing, uncloaked repository
		/// folder with a non-null disk path. The assignment arrays must be non-null, non-empty and
		/// of equal length. One shared table means a disk folder reached through two assignments is
		/// scanned only once. Any exception ends the scan silently and skips the notification.
		/// </summary>
		public void UpdateKnownChanges_All(bool notifyChangeSetItemsChanged)
		{
			try
			{
				if((this.TreeCache != null) && (this.TreeCache.HasStructureData == true))
				{
					string[] allAssignedRepFolders = null;
					string[] allAssignedPhysFolders = null;
					this.TreeCache.GetWorkingFolderAssignments(ref allAssignedRepFolders, ref allAssignedPhysFolders);
					if((allAssignedRepFolders != null)
						&& (allAssignedPhysFolders != null)
						&& (allAssignedRepFolders.Length > 0)
						&& (allAssignedRepFolders.Length == allAssignedPhysFolders.Length))
					{
						#region starting looping
						string repoFolder;
						string physicalFolder;

						Hashtable alreadySearchedFolderPaths = new Hashtable();

						for(int i = 0; i < allAssignedRepFolders.Length; i++)
						{
							repoFolder = allAssignedRepFolders[i];
							physicalFolder = allAssignedPhysFolders[i];
							VaultClientFolder folder = this.TreeCache.Repository.Root.FindFolderRecursive(repoFolder);
							if((folder != null)
								&& (physicalFolder != null)
								&& !_treeCache.IsCloakedRecursive(folder))
							{
								UpdateKnownChanges_Folder(folder, alreadySearchedFolderPaths, true /* recursive */);
							}
						}
						#endregion starting looping
					}
				}
				if(notifyChangeSetItemsChanged)
				{
					NotifyChangeSetItemsChanged();
				}
			}
			catch(Exception)
			{
			}

		}


		public void UpdateKnownChanges_Folder_Background(VaultClientFolder folder, bool notifyChangeSetItemsChanged, bool recursive)
		{
			// Packs the three arguments into one object because a thread-pool callback takes a
			// single state parameter.
			BackgroundUpdateParams paramsStruct = new BackgroundUpdateParams();
			paramsStruct.Folder = folder;
			paramsStruct.NotifyChangeSetItemsChanged = notifyChangeSetItemsChanged;
			paramsStruct.Recursive = recursive;
			ThreadPool.QueueUserWorkItem(new WaitCallback(UpdateKnownChanges_Folder_Worker), paramsStruct);
		}

		private void UpdateKnownChanges_Folder_Worker(object paramsStruct)
		{
			BackgroundUpdateParams paramsData = (BackgroundUpdateParams)paramsStruct;
			#region inform user that background scan with busy cursor, etc. is starting
			NotifyBackgroundChangeScan(true);
			#endregion
			UpdateKnownChanges_Folder(paramsData.Folder, paramsData.NotifyChangeSetItemsChanged, paramsData.Recursive);
			#region inform user that background scan with busy cursor, etc. is done
			NotifyBackgroundChangeScan(false);
			#endregion
		}

		/// <summary>
		/// Uses a fresh searched-folders table for each call. Scan exceptions are swallowed, and
		/// unlike UpdateKnownChanges_All the notification is still raised afterwards.
		/// </summary>
		public void UpdateKnownChanges_Folder(VaultClientFolder folder, bool notifyChangeSetItemsChanged, bool recursive)
		{
			try
			{
				Hashtable alreadySearchedFolderPaths = new Hashtable();
				UpdateKnownChanges_Folder(folder, alreadySearchedFolderPaths, recursive);
			}
			catch
			{
			}
			if(notifyChangeSetItemsChanged)
			{
				NotifyChangeSetItemsChanged();
			}
		}

		/// <summary>
		/// Does nothing for a null folder. When recursive, the folder list comes from
		/// GetFoldersRecursive, which is given the cloak set. A disk folder is marked as searched
		/// before the file check, so later assignments skip it even when it held no data.
		/// </summary>
		private void UpdateKnownChanges_Folder(VaultClientFolder folder, Hashtable alreadySearchedFolderPaths, bool recursive)
		{
			if(folder == null)
			{
				return;
			}

			#region get collection to iterate

			// use an intermediate data structure so that we can use foreach
			VaultClientFolderColl colFols = new VaultClientFolderColl();
			if(recursive)
			{
				folder.GetFoldersRecursive(ref colFols, _treeCache.Cloaks, true);
			}
			else
			{
				colFols.Add(folder);
			}

			#endregion get collection to iterate

			foreach(VaultClientFolder foldr in colFols)
			{
				string workingFolder = this.TreeCache.GetBestWorkingFolder(foldr);
				if(workingFolder != null
					&& Directory.Exists(workingFolder))
				{
					// Keys are the disk path strings as returned, compared exactly by the
					// Hashtable, so two spellings of the same folder count as different keys.
					if(alreadySearchedFolderPaths.Contains(workingFolder))
					{
						// more than one repository folder maps to a working folder on disk; just skip this folder
						// as it's equiv to one we already scanned
						continue;
					}

					if(_treeCache.IsCloakedRecursive(foldr))
					{
						continue;
					}

					alreadySearchedFolderPaths.Add(workingFolder, null);

					// Repository folders without files, and disk folders without working folder
					// data, are skipped, so no known-change entries change for them.
					if(foldr.Files.Count > 0
						&& WorkingFolder.HasWorkingFolderData(workingFolder, WorkingFolderOptions.StoreDataInWorkingFolders, _treeCache))
					{
						// when not 'store data in WF's' work folders aren't created until used
						WorkingFolder wf = GetWorkingFolder(workingFolder, true);

						foreach(VaultClientFile file in foldr.Files)
						{
							// A null result means the file has no change worth tracking, so any
							// existing entry for its full path is removed.
							ChangeSetItem newItem = MakeChangeSetItemForKnownChange(file, wf, true);

							if(newItem != null)
							{
								_treeCache.KnownChanges_Set(file.FullPath, newItem);
							}
							else
							{
								_treeCache.KnownChanges_Remove(file.FullPath);
							}
						}
					}
				}
			}
		}

		public void UpdateKnownChanges_PurgeAllInFolder(string diskFolder)
		{
			ArrayList changesToRemove = new ArrayList();
			// Ensures a trailing separator so the prefix match stops at folder boundaries.
			// Example: "C:\work" becomes "C:\work\", which matches "C:\work\a.txt" but not
			// "C:\workspace\a.txt".
			string diskFolderIncludeSlash = 
				(diskFolder.LastIndexOf(Path.DirectorySeparatorChar) == diskFolder.Length - 1) ? diskFolder
				: diskFolder + Path.DirectorySeparatorChar;

			#region build up array of other working folder assignments that are not part of diskFolder

			string[] otherWorkingFolderRepositoryPaths = null;		// because we are not using Folder argument here
			string[] otherWorkingFolderDiskPaths = null;			// because we are not using Folder argument here
			_treeCache.GetWorkingFolderAssignments(
				ref otherWorkingFolderRepositoryPaths,
				ref otherWorkingFolderDiskPaths);

			#endregion

			#region iterate over known changes
			lock(_treeCache.KnownChangesLock)
			{
				foreach(DictionaryEntry changeEntry in _treeCache.KnownChanges)
				{
					ChangeSetItem changedFile = (ChangeSetItem)changeEntry.Value;
					// Only Modified and Unmodified entries are purged. Matching is a lower-cased
					// prefix test of the display name against the folder path.
					if((changedFile.Type == ChangeSetItemType.Modified
						|| changedFile.Type == ChangeSetItemType.Unmodified)	//note we don't purge my checkouts: don't want to allow straight exclusion here!
						&& changedFile.DisplayName.ToLower().StartsWith(diskFolderIncludeSlash.ToLower()))
					{
						#region check that this is not part of another working folder assignment

						bool foundInAnother = false;
						// An entry is kept when its display name also starts with any assigned
						// working folder path from the tree cache, again compared with a trailing
						// separator and lower-cased.
						foreach(string otherFolder in otherWorkingFolderDiskPaths)
						{
							if(otherFolder != null)
							{
								string otherIncludeSlash =
									(otherFolder.LastIndexOf(Path.DirectorySeparatorChar) == otherFolder.Length - 1) ? otherFolder
									: otherFolder + Path.DirectorySeparatorChar;
								if(changedFile.DisplayName.ToLower().StartsWith(otherIncludeSlash.ToLower()))
								{
									// file is managed by a different assignment, so don't delete
									foundInAnother = true;
									break;
								}
							}
						}
						if(foundInAnother)
						{
							continue;
						}

						#endregion check that this is not part of another working folder assignment

						// track changes to remove
						changesToRemove.Add(changeEntry.Key);
					}
				}
			}
			#endregion

			#region remove our temporary known change set items and inform ui refresh requirements
			// Keys were collected under the lock and are removed only after it is released,
			// because removing during enumeration would break the loop. Listeners are notified
			// only if something was removed.
			if(changesToRemove.Count > 0)
			{
				foreach(string fullpath in changesToRemove)
				{
					_treeCache.KnownChanges_Remove(fullpath);
				}
				NotifyChangeSetItemsChanged();
			}
			#endregion
		}

		public void UpdateKnownChanges_PurgeForCloak(string repositoryPath)
		{
			ArrayList changesToRemove = new ArrayList();
			// A "/" is appended so the prefix match stays inside the folder. Example: "$/proj"
			// matches "$/proj/a.txt" but not "$/project/a.txt". Only Modified and Unmodified
			// entries are removed; the match is on the lower-cased display repository path.
			string repositoryPathIncludeSlash = repositoryPath.EndsWith("/") ? repositoryPath : repositoryPath + "/";

			#region iterate over known changes

			lock(_treeCache.KnownChangesLock)
			{
				foreach(DictionaryEntry changeEntry in _treeCache.KnownChanges)
				{
					ChangeSetItem changedFile = (ChangeSetItem)changeEntry.Value;
					if((changedFile.Type == ChangeSetItemType.Modified
						|| changedFile.Type == ChangeSetItemType.Unmodified)	//note we don't purge my checkouts: don't want to allow straight exclusion here!
						&& changedFile.DisplayRepositoryPath.ToLower().StartsWith(repositoryPathIncludeSlash.ToLower()))
					{
						// track changes to remove
						changesToRemove.Add(changeEntry.Key);
					}
				}
			}
			#endregion

			#region remove our temporary known change set items and inform ui refresh requirements
			if(changesToRemove.Count > 0)
			{
				foreach(string fullpath in changesToRemove)
				{
					_treeCache.KnownChanges_Remove(fullpath);
				}
				NotifyChangeSetItemsChanged();
			}
			#endregion
		}

		#endregion known changes
    }
}
