/*
 * Builds file download requests, fetches the files from the server and writes them into working
 * folders or into plain disk paths. CreateGetFileRequests turns each VaultClientFile into a
 * GetFileInfo, attaching a VaultRequestGetFile with a base and target version only when the file
 * needs downloading, and ProcessGetFileRequests takes such an array. ProcessGetFileRequests starts
 * a download on the connection, reads each file from the response stream into a temp file and
 * passes it either to ProcessFile_NonWorkingFolder or to commands on a background update thread.
 * The download pass is retried up to three times, and infos already handled are skipped on each
 * retry. Afterwards it collects the command results, updates files that had no request, repairs
 * corrupt baselines once, and reports errors collected along the way.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections;

using VaultLib;
using VaultClientNetLib;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// Represents an instance of a vault client, including a connection, active repository, and working folder cache.
	/// </summary>
	public partial class ClientInstance
	{
		#region Private Methods


		/// <summary>
		/// Returns true when there is nothing to do or every pass finished, and false when the
		/// update thread cannot be created or all three download passes ended wanting a retry. If
		/// any per-file error was recorded, the errors are emitted and
		/// GetLatestVersionFailedException is thrown instead. A non-null ancestorDiskPath sends
		/// every downloaded file to ProcessFile_NonWorkingFolder; otherwise updateHiddenFilesOnly
		/// chooses between the two update-thread command types.
		/// </summary>
		private bool ProcessGetFileRequests(
				GetFileInfo[] infos,
				MakeWritableType makeWritable,
				SetFileTimeType setFileTime,
				MergeType merge,
				bool updateHiddenFilesOnly,
				string ancestorFullPath,
				string ancestorDiskPath,
				OverwritePrompt PromptData,
				bool isLabelGet,
				string currentPathToLabelItem,
				long labelID,
				bool isRetry )
		{
			SimpleLogger.Log.WriteLine("get", "ProcessGetFileRequests started");

			// The outer try exists only so the finish log line is written on every exit, including
			// the early returns below.
			try
			{

				// An empty array returns before the update thread is created, so no thread is
				// started or stopped.
				if ( infos.Length == 0 )
					return true;

				// Infos whose background update failed with a VCDiffException; they get a baseline
				// repair and one more download at the end.
				ArrayList corruptBaselines = new ArrayList();
				// Maps each update-thread command ID to its GetFileInfo, so a failed command can
				// be traced back to the file it was for.
				Hashtable commandIDToInfoMap = new Hashtable();
				// Holds every info that needs no further download work, whether it succeeded,
				// failed on the server, or had no request. Each pass skips infos already in here.
				ArrayList succeededInfos = new ArrayList();

				// Per-file progress messages are held back and emitted in one batch by
				// EmitBulkMessages, in the finally block or before a baseline repair.
				ArrayList bulkEmittedMessages = new ArrayList();
				// Errors are gathered here rather than emitted at once, so every file is still
				// attempted; they are emitted together and turned into an exception at the end.
				ArrayList deferredErrors = new ArrayList();

				ArrayList backgroundProcessHandleIDsUsed = new ArrayList();

				Thread updateThread = null;
				UpdateThread updateThreadParams = null;

				// Failure to create the update thread ends the call with false before any request
				// is sent.
				if ( !UpdateThread.CreateThreadInstance( out updateThread, out updateThreadParams, isLabelGet ) )
				{
					return false;
				}
				updateThread.Name = "GetUpdate";
				updateThread.Start();
				SimpleLogger.Log.WriteLine("get", "UpdateThread started");


				try
				{
					// With retryCountDown at 3 the post-decrement lets three passes run, logging
					// 2, 1 and 0 as tries left; if the third still wants a retry, the check 0 > 0
					// fails and leaves the counter at -1, which is how running out of retries is
					// detected later. A pass that clears shouldRetry exits without decrementing.
					bool shouldRetry = true;
					int retryCountDown = 3;
					while ( shouldRetry && retryCountDown-- > 0 )
					{
						SimpleLogger.Log.WriteLine("get", "In download loop, tries left: {0}", retryCountDown);

						string downloadID = null;
						try
						{
                            // Skip anything which was already handled in a previous pass
                            ArrayList realFileInfos = new ArrayList();
                            ArrayList realFileRequests = new ArrayList();
                            foreach ( GetFileInfo info in infos )
                            {
                                if ( !succeededInfos.Contains( info ) )
                                {
                                    SimpleLogger.Log.WriteLine( "get", "Server Request: GetFileInfo path: {0}, request version: {1}, request base version {2},  request target objverid: {3}",
                                        info.File.FullPath,
                                        info.Request != null ? info.Request.Version.ToString() : "<no request>",
                                        info.Request != null ? info.Request.BaseObjVerID.ToString() : "<no request>",
                                        info.Request != null ? info.Request.TargetObjVerID.ToString() : "<no request>");
                                    realFileInfos.Add( info );
                                    // Infos without a request are still kept in realInfos, so they
                                    // count toward the all-handled check in the download loop even
                                    // though nothing is fetched for them.
                                    if ( info.Request != null )
                                    {
                                        realFileRequests.Add( info.Request );
                                    }
                                }
                            }

                            // Now get the requests
                            GetFileInfo[] realInfos = (GetFileInfo[])realFileInfos.ToArray( typeof( GetFileInfo ) );
                            VaultRequestGetFile[] requests = (VaultRequestGetFile[])realFileRequests.ToArray( typeof( VaultRequestGetFile ) );

							// If no remaining info has a request, the loop ends with
							// retryCountDown still at or above zero, so the method continues on
							// its success path.
							if ( requests.Length == 0 )
							{
								break;
							}

							SetStatus( Resources.StatusBarMessages.GetString("RequestingFiles") );

							// We submit a bunch of requests to the server which need to be downloaded
							try
							{
                                // The label download is used only when a real labelID was given; a
                                // label get with labelID of -1 goes through the plain file
                                // download.
                                if ( isLabelGet && ( labelID != -1 ) )
                                {
                                    // Both calls take the request array by ref and set downloadID;
                                    // the returned array is expected to keep the order of the
                                    // submitted requests.
                                    _connection.BeginDownloadLabelFiles( _activeRepID, currentPathToLabelItem, labelID, ref requests, ref downloadID );
                                }
                                else
                                {
                                    _connection.BeginDownloadFiles( _activeRepID, ref requests, ref downloadID );
                                }
							}
							catch ( Exception e )
							{
								// A failure to start the download is recorded as an error and not
								// retried; clearing downloadID makes the next check break out, and
								// the finally block then skips EndDownloadFiles.
								deferredErrors.Add( new ProgressMessageGetLatestVersionException( e ) );
								shouldRetry = false;
								downloadID = null;
							}
							SimpleLogger.Log.WriteLine("get", "BeginDownloadFiles called, downloadID: {0}", downloadID );

							if ( downloadID == null )
							{
								break;
							}

							// Copies the returned requests back onto their infos by position: only
							// infos with a request consume an index, matching the order in which
							// realFileRequests was built.
							int i = 0;
							foreach (GetFileInfo info in realInfos )
							{
								if (info.Request != null)
								{
									info.Request = requests[i++];
								}
							}



							// Anything without a response, or whose request failed, needs no download
							foreach ( GetFileInfo info in realInfos )
							{
								if ( succeededInfos.Contains( info ) )
								{
									continue;
								}

								VaultRequestGetFile request = info.Request;
								if ( ( request != null ) && ( request.Response != null ) )
								{
									SimpleLogger.Log.WriteLine( "get", "Server Response: GetFileInfo request path: {0}, response status: {1}, response version: {2}, response objverid: {3}, response objverid: {4}",
										request.ItemPath, request.Response.Status,
										((VaultResponseGetFile)request.Response).Version,
										((VaultResponseGetFile)request.Response).ObjVerID,
										((VaultResponseGetFile)request.Response).FileCRC );
									// Success and SuccessRequireFileDownload leave the info
									// pending so its file is read from the stream; every other
									// status records an error and marks the info handled so no
									// download is awaited for it.
									switch(request.Response.Status)
									{
										case VaultStatusCode.Success:
										case VaultStatusCode.SuccessRequireFileDownload:
											continue;
									}
									deferredErrors.Add( new ProgressMessageGetLatestVersionFileFailed( request.ItemPath, VaultConnection.GetSoapExceptionMessage( request.Response.Status ) ) );
									succeededInfos.Add( info );
								}
								else
								{
									SimpleLogger.Log.WriteLine( "get", "No request present for GetFileInfo {0}, not trying to download", info.File.FullPath );
									succeededInfos.Add( info );
								}
							}


							// Now we need to add a token -> GetFileInfo mapping, so each downloaded file can be matched to its info
							Hashtable fileTokenToInfoMap = new Hashtable();
							foreach ( GetFileInfo info in realInfos )
							{
								if ( ( info.Request != null ) && ( info.Request.Response != null ) )
								{
									// The stream identifies each file by the FileToken from its
									// response, so this map is the only link from a downloaded
									// temp file back to its info.
									fileTokenToInfoMap[ ((VaultResponseGetFile)info.Request.Response).FileToken ] = info;
								}
							}


							// We then retrieve the downloaded stream
							SetStatus( Resources.StatusBarMessages.GetString("DownloadingFiles") );

                            // The progress total counts the delta length when one is sent and the
                            // full length otherwise; for example a 1000-byte file with delta
                            // length 0 adds 1000, while the same file with a 120-byte delta adds
                            // 120.
                            long numUncompressedBytesToDownload = 0;
							long numRunningUncompressedByteTotal = 0;
                            foreach ( VaultRequestGetFile request in requests )
                            {
                                VaultResponseGetFile response = (VaultResponseGetFile)request.Response;
                                if ( response.FileDeltaLength == 0 )
                                {
                                    numUncompressedBytesToDownload += response.FileLength;
                                }
                                else
                                {
                                    numUncompressedBytesToDownload += response.FileDeltaLength;
                                }
                            }


							_connection.ClearAbortState();
							SetProgress(0);

							// The inner loop runs while doneDownloading is true; each iteration
							// opens one new stream for the same downloadID and reads files until
							// that stream ends.
							bool doneDownloading = true;

							while ( doneDownloading )
							{
								// Once every info of this pass is handled there is nothing left on
								// the server side, so no further stream is opened.
								if ( succeededInfos.Count == realInfos.Length )
								{
									break;
								}

								System.Net.HttpWebResponse serverResponse = null;
								SimpleLogger.Log.WriteLine("get", "Creating file download stream");



								try
								{
									// If the stream cannot be opened, the continue re-tests the
									// loop condition, which is now false, so the inner loop ends
									// and shouldRetry starts a new pass.
									serverResponse = _connection.GetDownloadFileStream( downloadID );
								}
								catch (Exception)
								{
									doneDownloading = false;
									shouldRetry = true;
									continue;
								}
								SimpleLogger.Log.WriteLine("get", "File download stream created");
								Stream appStream = serverResponse.GetResponseStream();

                                int numFilesDownloadedThisFetch = 0;
                                while ( true )
                                {
                                    // Each file is read into its own temp file, which is handed on
                                    // to the processing step and must not be deleted here on
                                    // success.
                                    string tempNewFile = System.IO.Path.GetTempFileName();
                                    FileStream fs = new FileStream( tempNewFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read );


                                    string requestResultStatus = null;
                                    try
                                    {
                                        // ReadDownloadFileFromStream writes the next file into fs,
                                        // sets requestResultStatus to its file token, advances the
                                        // running byte total and reports progress through
                                        // SetProgress; it returns false when the stream holds no
                                        // more files.
                                        if ( !_connection.ReadDownloadFileFromStream( appStream, fs, out requestResultStatus, numUncompressedBytesToDownload, ref numRunningUncompressedByteTotal, new VaultConnection.ProgressUpdateFunc( SetProgress ) ) )
                                        {
                                            SimpleLogger.Log.WriteLine("get", "Download stream: end of stream reached, reconnecting to see if there's more" );
                                            if ( fs != null )
                                            {
                                                fs.Close();
                                            }
                                            try
                                            {
                                                System.IO.File.Delete( tempNewFile );
                                            }
                                            catch
                                            {
                                            }


                                            // if it looks like we're doing no work, then let's kill this off
                                            if ( numFilesDownloadedThisFetch == 0 )
                                            {
                                                doneDownloading = false;
                                            }
                                            else
                                            {
                                                doneDownloading = true;
                                            }
                                            shouldRetry = true;
                                            break;
                                        }

                                        ++numFilesDownloadedThisFetch;

                                    }
                                    catch (ConnectionAbortException)
                                    {
                                        SimpleLogger.Log.WriteLine("get", "Download stream: received user abort");
                                        if ( fs != null )
                                        {
                                            fs.Close();
                                        }
                                        try
                                        {
                                            System.IO.File.Delete( tempNewFile );
                                        }
                                        catch
                                        {
                                        }
                                        // A user abort stops both loops without a retry; the files
                                        // already handed off stay handled.
                                        EmitMessage( new ProgressMessageAborting() );
                                        EmitMessage( new ProgressMessageAborted() );
                                        doneDownloading = false;
                                        shouldRetry = false;
                                        break;
                                    }
                                    catch (Exception n)
                                    {
                                        // reset the connection and try again for the current request
                                        SimpleLogger.Log.WriteLine("get", "Download stream: error parsing header or some other weird error: " + n.Message );
                                        if ( fs != null )
                                        {
                                            fs.Close();
                                        }
                                        try
                                        {
                                            System.IO.File.Delete( tempNewFile );
                                        }
                                        catch
                                        {
                                        }


                                        
                                        // need to indicate that we have to do a retry
                                        EmitMessage( new ProgressMessageGetLatestVersionStreamErrorRetrying( n.Message ) );
                                        // Any other read error resets progress and starts a new
                                        // pass, which calls BeginDownloadFiles again only for
                                        // infos not yet in succeededInfos.
                                        SetProgress(0);

                                        doneDownloading = false;
                                        shouldRetry = true;

                                        break;
                                    }

                                    SimpleLogger.Log.WriteLine("get", "Download stream: read one new file, sending for processing");

                                    // The temp file is closed before processing so the processing
                                    // step can open it.
                                    fs.Close();
                                    GetFileInfo info = (GetFileInfo)fileTokenToInfoMap[ requestResultStatus ];
                                    if ( info != null )
                                    {
                                        VaultClientFile file = info.File;
                                        if ( ( file != null ) && ( info.Request != null ) && ( info.Request.Response != null ) )
                                        {
                                            // With SuppressEOLTranslation set, EOL is forced to 1,
                                            // which ProcessFile_NonWorkingFolder treats as needing
                                            // no line-break conversion.
                                            if ( !SuppressEOLTranslation )
                                            {
                                                file.EOL = ((VaultResponseGetFile)info.Request.Response).EOL;
                                            }
                                            else
                                            {
                                                file.EOL = 1;
                                            }
                                        }



                                        VaultRequestGetFile request = info.Request;
                                        // ProcessFile_NonWorkingFolder runs synchronously here and
                                        // outside the stream-reading try block, so an exception
                                        // from it leaves this method instead of causing a retry.
                                        if ( ancestorDiskPath != null  )
                                        {
                                            SetStatus( file.FullPath ) ;
                                            ProcessFile_NonWorkingFolder( tempNewFile, file, (VaultResponseGetFile)info.Request.Response, ancestorFullPath, ancestorDiskPath, setFileTime, makeWritable, merge, PromptData );
                                            bulkEmittedMessages.Add( new ProgressMessageGetLatestVersionFile( file.FullPath ) );
                                        }
                                        else if (updateHiddenFilesOnly)
                                        {
                                            // Generate a command data object to update the hidden file, or order a merge with the working file
                                            UpdateHiddenFileOnlyData updateHiddenFileOnly = new UpdateHiddenFileOnlyData( this, request, file, tempNewFile );

                                            // Create an update command in the background thread, which will wait for the download to finish before it applies the updates
                                            long newCommandID = updateThreadParams.MakeNewCommandID();
                                            // The command ID is recorded before the command runs
                                            // so its result can be collected and traced back to
                                            // this info after the download finishes.
                                            backgroundProcessHandleIDsUsed.Add( newCommandID );
                                            commandIDToInfoMap[ newCommandID ] = info;
                                            // With UseUpdateThread the command is queued on the
                                            // background thread; otherwise it runs at once on this
                                            // thread. In both cases the result is read later
                                            // through GetCommandResult.
                                            if ( this.UseUpdateThread ) {
                                                updateThreadParams.BeginCommand( new UpdateThreadCommand( newCommandID, UpdateThreadCommandType.UpdateHiddenFileOnly, true /*requires ownership is true*/, updateHiddenFileOnly ) );
                                            } else {
                                                updateThreadParams.ExecuteCommandInCallingThread( new UpdateThreadCommand( newCommandID, UpdateThreadCommandType.UpdateHiddenFileOnly, true /*requires ownership is true*/, updateHiddenFileOnly ) );
                                            }

                                            bulkEmittedMessages.Add( new ProgressMessageGetLatestVersionFile( updateHiddenFileOnly.File.FullPath ) ); // inaccurate, but good enough
                                        }
                                        else
                                        {
                                            // Generate a command data object to update the working file
                                            SetStatus( file.FullPath );
                                            UpdateHiddenAndWorkingFileData updateHiddenAndWorkingFile = new UpdateHiddenAndWorkingFileData( this, request, file, tempNewFile, merge, makeWritable, setFileTime, PromptData );

                                            // Create an update command in the background thread, which will wait for the download to finish before it applies the updates
                                            long newCommandID = updateThreadParams.MakeNewCommandID();
                                            backgroundProcessHandleIDsUsed.Add( newCommandID );
                                            commandIDToInfoMap[ newCommandID ] = info;
                                            if ( this.UseUpdateThread ) {
                                                updateThreadParams.BeginCommand( new UpdateThreadCommand( newCommandID, UpdateThreadCommandType.UpdateHiddenAndWorkingFile, true /*requires ownership is true*/, updateHiddenAndWorkingFile ) );
                                            } else {
                                                updateThreadParams.ExecuteCommandInCallingThread( new UpdateThreadCommand( newCommandID, UpdateThreadCommandType.UpdateHiddenAndWorkingFile, true /*requires ownership is true*/, updateHiddenAndWorkingFile ) );
                                            }

                                            bulkEmittedMessages.Add( new ProgressMessageGetLatestVersionFile( updateHiddenAndWorkingFile.File.FullPath ) ); // inaccurate, but good enough
                                        }
                                    }

                                    // The info is marked handled as soon as its file is handed
                                    // off; a failure while applying the update is only found when
                                    // the command results are collected.
                                    succeededInfos.Add( info );

                                    // goto top and read next file
                                }


                                SimpleLogger.Log.WriteLine("get", "Download stream: done reading from stream, closing");
                                // Close errors are ignored because every file read from this
                                // stream has already been handed off.
                                try
                                {
                                    appStream.Close();
                                    serverResponse.Close();
                                }
                                catch
                                {
                                }

								if( !doneDownloading )
                                {
									break;
                                }
							}

							// The continue runs the finally block first, so EndDownloadFiles is
							// called before the next pass requests a new downloadID.
							if (shouldRetry)
								continue;
							SetProgress(-1);
							shouldRetry = false;
						}
						finally
						{
							try
							{
								// EndDownloadFiles is called whenever a download was started,
								// whether the pass ended by break, continue or exception; its
								// failure is only logged.
								if( downloadID != null )
								{
									_connection.EndDownloadFiles( downloadID );
									SimpleLogger.Log.WriteLine("get", "EndDownloadFiles succeeded");
								}
							}
							catch ( Exception e )
							{
								SimpleLogger.Log.WriteLine("get", "EndDownloadFiles failed: " + e.Message );
							}
						}
					}


					// Now, we have to wait for all the update commands to finish
					for ( int i = 0; i < backgroundProcessHandleIDsUsed.Count; i++ )
					{
						// Results are read in submission order; results whose ResultObject is null
						// are not examined further.
						UpdateThreadCommandResult result = updateThreadParams.GetCommandResult( (long)backgroundProcessHandleIDsUsed[i], true );
						string resultStatus = (string)result.ResultObject;
						if ( resultStatus != null )
						{
							if ( ( result == null ) || !result.Success || ( result.Exception != null ) )
							{
								if ( result.Exception != null )
								{
									// Only an exception of exactly type VCDiffException, not a
									// subclass, marks the baseline as corrupt; any other exception
									// becomes a local update error.
									if ( result.Exception.GetType() == typeof( VCDiffException ) )
									{
										corruptBaselines.Add( (GetFileInfo) commandIDToInfoMap[ (long)backgroundProcessHandleIDsUsed[i] ] );
									}
									else
									{
										deferredErrors.Add( new ProgressMessageGetLatestVersionLocalUpdateFailed( resultStatus, result.Exception.ToString() ) );
									}
								}
								else
								{
									deferredErrors.Add( new ProgressMessageGetLatestVersionLocalUpdateFailedNoReason( resultStatus ) );
								}
							}
						}
					}



					// Now, all files which don't have a request need to have their status determined, because they are files in structured folders
					// which don't exist anywhere, so we need to set the file time on them anyway
					SetStatus( Resources.StatusBarMessages.GetString("UpdatingLocalFiles") );
					// Infos without a request include files CreateGetFileRequests found already at
					// their target version, where base and target matched.
					ArrayList noRequestInfos = new ArrayList();
					foreach ( GetFileInfo info in infos )
					{
						if (info.Request == null)
						{
							noRequestInfos.Add( info );
						}
					}

					SetProgress(0);
					for ( int noRequestInfoIndex = 0; noRequestInfoIndex < noRequestInfos.Count; noRequestInfoIndex++ )
					{
						// The percentage is index over count, truncated; for example item 3 of 8
						// gives 37.5, reported as 37.
						SetProgress( (int)(((double)noRequestInfoIndex / (double)noRequestInfos.Count) * 100.0) );
						GetFileInfo info = (GetFileInfo)noRequestInfos[noRequestInfoIndex];
						// In hidden-files-only mode these infos are skipped entirely and only the
						// progress value moves.
						if ( !updateHiddenFilesOnly )
						{
							try
							{
								WorkingFolder folder = ( isLabelGet ? GetLabelWorkingFolder( info.File.Parent ) : GetWorkingFolder( info.File.Parent ) );
								folder.UpdateHiddenFileAttributes( info.File, makeWritable );

								// Any SetFileTimeType not listed keeps the current time.
								DateTime fileTime = DateTime.Now;
								switch ( setFileTime )
								{
									case SetFileTimeType.CheckIn:
										fileTime = info.File.TxDate;
										break;
									case SetFileTimeType.Current:
										fileTime = DateTime.Now;
										break;
									case SetFileTimeType.Modification:
										fileTime = info.File.ModifiedDate;
										break;
								}

								bool updatedFile = folder.UpdateWorkingFile( info.File, info.File.ObjVerID, info.File.Version, merge, fileTime, PromptData );
								// When the overwrite prompt reports KeepGoing as false, the
								// remaining request-less files are left untouched.
								if ( ( PromptData != null ) && !PromptData.KeepGoing )
								{
									break;
								}

								if ( updatedFile )
								{
									bulkEmittedMessages.Add( new ProgressMessageGetLatestVersionFile( info.File.FullPath ) );
								}
							}
							catch (Exception e)
							{
								// A failure on one file is recorded and the loop moves on to the
								// next.
								deferredErrors.Add( new ProgressMessageGetLatestVersionLocalUpdateFailed( info.File.FullPath, e.ToString() ) );
							}
						}
					}

					SetProgress( -1 );


					// When applying a delta fails because the baseline in the working folder is corrupt,
					// the file goes into the corrupt-baseline list; the baseline is then repaired and the
					// files are fetched once more.
					if ( ( corruptBaselines.Count > 0 ) && !isRetry )
					{
						// Before we retry, go ahead and show all the messages emitted by stuff that actually succeeded first
						EmitBulkMessages( bulkEmittedMessages );
						bulkEmittedMessages.Clear();

						foreach ( GetFileInfo info in corruptBaselines )
						{
							EmitMessage( new ProgressMessageGetLatestVersionCorruptBaseLine( info.File.FullPath ) );
							RepairBaseline( info.File );
						}

						ProcessGetFileRequests( (GetFileInfo[])corruptBaselines.ToArray( typeof( GetFileInfo ) ), makeWritable, setFileTime, merge, updateHiddenFilesOnly, ancestorFullPath, ancestorDiskPath, PromptData, isLabelGet, currentPathToLabelItem, labelID, true /*isRetry*/ );
					}


					// Emit error messages for anything that failed
					if ( deferredErrors.Count > 0 )
					{
						foreach ( ProgressMessage msg in deferredErrors )
						{
							EmitMessage( msg );
						}
						// Every deferred error is emitted before the throw, so callers see all
						// failures and not just the first.
						throw new GetLatestVersionFailedException();
					}


					// Display a message if we ran out of retries
					if ( retryCountDown < 0 )
					{
						EmitMessage( new ProgressMessageGetLatestVersionFailedTooManyTimes() );
						return false;
					}
					else
					{
						// Success
						return true;
					}
				}
				finally
				{
					// The batched messages are emitted and the update thread is stopped on every
					// path, including after the exception thrown above.
					EmitBulkMessages( bulkEmittedMessages );

					if ( updateThreadParams != null )
					{
						updateThreadParams.Stop();
					}

					// Let the update thread run one more time before we terminate
					Thread.Sleep( 1 );
				}
			}
			finally
			{
				SimpleLogger.Log.WriteLine("get", "ProcessGetFileRequests finished");
			}
		}



		/// <summary>
		/// Writes a downloaded file to a disk path outside any working folder. The delta is applied
		/// without a reference file, and the existing target is replaced only when it is absent or
		/// merge is OverwriteWorkingCopy.
		/// </summary>
		private void ProcessFile_NonWorkingFolder( string tempFile, VaultClientFile file, VaultResponseGetFile response, string ancestorFullPath, string ancestorDiskPath, SetFileTimeType setFileTime, MakeWritableType makeWritable, MergeType merge, OverwritePrompt PromptData )
		{
			// nTargetEOL starts as the file's own EOL value and only changes for EOL 2, where
			// OverrideNativeEOL wins when above 1 and NativeEOL is used otherwise.
			bool bNeedToConvertToNativeLineBreaks = false;
			int nTargetEOL = file.EOL ;

			if (file.EOL != 1)
			{
				// Conversion happens for EOL 2 when NativeEOL is not 5 or an override above 1 is
				// set, and for any EOL other than 1, 2 or 5; for example EOL 2 with NativeEOL 5
				// and no override is copied unchanged, while EOL 3 is converted from 5 to 3.
				if ( (file.EOL == 2) && (NativeEOL != 5) ||
					 (file.EOL != 2) && (file.EOL != 5) ||
					 (file.EOL == 2) && (this.WorkingFolderOptions.OverrideNativeEOL > 1) )
				{
					if (file.EOL == 2)
					{
						if (this.WorkingFolderOptions.OverrideNativeEOL > 1)
						{
							nTargetEOL = this.WorkingFolderOptions.OverrideNativeEOL;
						}
						else
						{
							nTargetEOL = NativeEOL;
						}
					}

					bNeedToConvertToNativeLineBreaks = true;
				}
			}



			// tempDiskFilename is the final destination on disk; finalTargetFilename is a
			// GUID-named scratch file in the temp folder that holds the rebuilt file before it is
			// copied or converted.
			string tempDiskFilename = ConvertPathToNonWorkingDiskPath( file.FullPath, ancestorFullPath, ancestorDiskPath );
			string finalTargetFilename = System.IO.Path.Combine( System.IO.Path.GetTempPath(), "vault" + Guid.NewGuid().ToString() );


			Stream foundFileStream = null;
			Stream referenceFileStream = null;
			Stream deltaFileStream = null;

			VCDiff.VCDiff differ;

			try
			{
				foundFileStream = new System.IO.FileStream( finalTargetFilename, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite );
				referenceFileStream = null;
				deltaFileStream = new System.IO.FileStream( tempFile, System.IO.FileMode.Open, System.IO.FileAccess.Read );
				differ = new VCDiff.VCDiff();

				differ.SetTarget( foundFileStream );
				// SetSource is given no reference stream, so the downloaded data is applied as a
				// delta without a baseline and rebuilds the whole file into finalTargetFilename.
				differ.SetSource();
				differ.SetDelta( deltaFileStream );
				if ( !differ.Apply() )
				{
					// Throwing here leaves both temp files in place and skips writing the
					// destination.
					throw new VCDiffException( differ.ErrorMessage );
				}
			}
			finally
			{
				if (foundFileStream != null)
				{
					foundFileStream.Close();
				}
				if (referenceFileStream != null)
				{
					referenceFileStream.Close();
				}
				if (deltaFileStream != null)
				{
					deltaFileStream.Close();
				}
			}




			// The prompt runs only when the destination exists and a prompt object was supplied,
			// and it may change merge by ref.
			if ( System.IO.File.Exists(tempDiskFilename) && (PromptData != null) )
			{
				PromptData.DoPrompt( null, file, tempDiskFilename, finalTargetFilename, ref merge );
			}

			// When the target exists and merge is anything other than OverwriteWorkingCopy, the target is
			// left untouched, but both temp files are still deleted.
			if ( !System.IO.File.Exists(tempDiskFilename) || (merge == MergeType.OverwriteWorkingCopy) )
			{
				if ( System.IO.File.Exists(tempDiskFilename) )
				{
                    // With MakeBackups set, the existing file is copied into the backup folder
                    // beside it before being replaced, and an existing backup of the same name is
                    // overwritten.
                    if (this.WorkingFolderOptions.MakeBackups) 
                    {
                        string sBackupFolder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(tempDiskFilename), WorkingFolder.BackupFolderName);
                        System.IO.Directory.CreateDirectory(sBackupFolder);
                        System.IO.File.Copy(
                            tempDiskFilename, 
                            WorkingFolder.MakeBackupFilename(sBackupFolder, System.IO.Path.GetFileName(tempDiskFilename)), 
                            true
                            );
                    }

					// Attributes are reset first because File.Delete fails on a read-only file.
					System.IO.File.SetAttributes(tempDiskFilename, System.IO.FileAttributes.Normal );
					System.IO.File.Delete( tempDiskFilename );
                    
				}
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(tempDiskFilename)))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(tempDiskFilename));
                }

				// ChangeEOL converts from line-break type 5 to the target chosen above while
				// copying into place; otherwise the rebuilt file is copied as is.
				if ( bNeedToConvertToNativeLineBreaks ) 
				{
					OperationsMisc.ChangeEOL( finalTargetFilename, tempDiskFilename, 5, nTargetEOL );
				}
				else
				{
					System.IO.File.Copy( finalTargetFilename, tempDiskFilename, true );
				}

				// The file time comes from the server response, not from the VaultClientFile, and
				// any unlisted SetFileTimeType keeps the current time.
				DateTime fileTime = DateTime.Now;
				switch ( setFileTime )
				{
					case SetFileTimeType.CheckIn:
						fileTime = response.TxDate;
						break;
					case SetFileTimeType.Current:
						fileTime = DateTime.Now;
						break;
					case SetFileTimeType.Modification:
						fileTime = response.ModifiedDate;
						break;
				}
				System.IO.File.SetLastWriteTime( tempDiskFilename, fileTime );
				// Archive is set in every listed case; MakeNonMergableFilesReadOnly leaves the
				// file writable when Mergable is 1, or when it is -1 and the tree cache judges it
				// mergeable.
				switch ( makeWritable )
				{
					case MakeWritableType.MakeAllFilesReadOnly:
						System.IO.File.SetAttributes( tempDiskFilename, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Archive );
						break;
					case MakeWritableType.MakeAllFilesWritable:
						System.IO.File.SetAttributes( tempDiskFilename, System.IO.FileAttributes.Archive );
						break;
					case MakeWritableType.MakeNonMergableFilesReadOnly:
						if ( ( file.Mergable == 1 ) || ( ( file.Mergable == -1 ) && _treeCache.IsMergeable( file ) ) )
						{
							System.IO.File.SetAttributes( tempDiskFilename, System.IO.FileAttributes.Archive );
						}
						else
						{
							System.IO.File.SetAttributes( tempDiskFilename, System.IO.FileAttributes.Archive | System.IO.FileAttributes.ReadOnly );
						}
						break;
				}
			}

			// Both temp files are deleted whether or not the destination was replaced.
			System.IO.File.Delete( tempFile );
			System.IO.File.Delete( finalTargetFilename );
		}



		/// <summary>
		/// Same as the full overload with bIsRetry false.
		/// </summary>
		private GetFileInfo[] CreateGetFileRequests( VaultClientFile[] files, bool forceLatest, bool forceDisplayVersion, bool dontCheckWorkingFolders, MakeWritableType makeWritable, bool isLabelGet, string labelSubItemPath, bool isLabelGetForSingleFile )
		{
            return CreateGetFileRequests(files, forceLatest, forceDisplayVersion, dontCheckWorkingFolders, makeWritable, 
                isLabelGet, labelSubItemPath, isLabelGetForSingleFile, false);
		}

		/// <summary>
		/// Returns one GetFileInfo per input file that still needs attention, with a null Request
		/// when the file is already at its target. Files whose working status is None get no entry
		/// at all, and unknown files are left out of the main pass and appended at the end for
		/// whatever ResolveUnknownFiles returns.
		/// </summary>
		private GetFileInfo[] CreateGetFileRequests( VaultClientFile[] files, bool forceLatest, bool forceDisplayVersion, bool dontCheckWorkingFolders, MakeWritableType makeWritable, bool isLabelGet, string labelSubItemPath, bool isLabelGetForSingleFile, bool bIsRetry )
		{
			ArrayList retval = new ArrayList();

            ArrayList unknownFiles = new ArrayList();


			for ( int i = 0; i < files.Length; i++ )
			{
				VaultClientFile file = files[i];
				GetFileInfo info = new GetFileInfo( file, null );

				VaultRequestGetFile request = new VaultRequestGetFile();

                if ( isLabelGet )
                {
                    // For a label get, a labelSubItemPath without a slash uses the file name or
                    // full path as is; otherwise the folder part of labelSubItemPath is prefixed,
                    // with isLabelGetForSingleFile choosing name over full path in both cases.
                    if ( labelSubItemPath.IndexOf('/') == -1 )
                    {
                        if ( isLabelGetForSingleFile )
                        {
                            request.ItemPath = file.Name;
                        }
                        else
                        {
                            request.ItemPath = file.FullPath;
                        }
                    }
                    else
                    {
                        if ( isLabelGetForSingleFile )
                        {
                            request.ItemPath = RepositoryPath.Combine( RepositoryPath.GetFolder(labelSubItemPath), file.Name );
                        }
                        else
                        {
                            request.ItemPath = RepositoryPath.Combine( RepositoryPath.GetFolder(labelSubItemPath), file.FullPath );
                        }
                    }
                }
                else
                {
					request.ItemPath = file.FullPath;
                }
				request.ObjID = file.ID;
				request.Version = 0;


				// An explicit version request always gets a request, with base and target left at
				// 0, and skips the working folder checks.
				if (forceDisplayVersion && !forceLatest)
				{
					request.Version = file.Version;
					request.BaseObjVerID = 0;
					request.TargetObjVerID = 0;
					info.Request = request;
				}
				else
				{
					long[] allSatisfactoryBaselines = null;

					// With dontCheckWorkingFolders no baselines are collected, so the base falls
					// back to 0.
					if ( !dontCheckWorkingFolders )
					{
						string workingFolderPath = null;
						if ( isLabelGet )
						{
							workingFolderPath = _treeCache.GetBestLabelWorkingFolder( file.Parent );
						}
						else
						{
							workingFolderPath = _treeCache.GetBestWorkingFolder( file.Parent );
						}

						if (
								( workingFolderPath != null ) &&
								WorkingFolder.HasWorkingFolderData( workingFolderPath, this.WorkingFolderOptions.StoreDataInWorkingFolders, _treeCache )
						   )
						{
							WorkingFolder folder = GetWorkingFolder( workingFolderPath, true );

							// Make sure the file in this path is actually part of this structure before doing stuff
							if ( folder.HasManagedFile(file) )
							{
								bool hasDoneWrong = false;
								bool checkedOutByOtherUserOnThisMachine = false;
								string checkedOutLocation = string.Empty;
								WorkingFolderFileStatus status = folder.GetStatus( file, ref hasDoneWrong, ref checkedOutByOtherUserOnThisMachine, ref checkedOutLocation);

                                // A file with status None is never returned; at most its read-only
                                // attribute is brought in line with makeWritable, and it is left
                                // alone entirely when it is checked out here and writable.
                                if ( status == WorkingFolderFileStatus.None )
								{
									// If this file is checked out to my local user on this machine, and is not read-only,
									// then just leave it alone.
									FileInfo fileInfo = new FileInfo(checkedOutLocation);
									if (IsCheckedOutByMeOnThisMachine(file) && !((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly))
									{
										// No further work here, get next file
										continue;
									}


									// Each case changes the attribute only when it differs from
									// the wanted state; for example MakeAllFilesReadOnly on a
									// writable file sets ReadOnly and Archive, while a file
									// already read-only is skipped.
									switch ( makeWritable )
									{
										case MakeWritableType.MakeAllFilesReadOnly:
											// No further work here
											if ( ( fileInfo.Attributes & FileAttributes.ReadOnly ) == FileAttributes.ReadOnly )
											{
												continue;
											}
											System.IO.File.SetAttributes( checkedOutLocation, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Archive );
											continue;
										case MakeWritableType.MakeAllFilesWritable:
											// No further work here
											if ( ( fileInfo.Attributes & FileAttributes.ReadOnly ) != FileAttributes.ReadOnly )
											{
												continue;
											}
											System.IO.File.SetAttributes( checkedOutLocation, System.IO.FileAttributes.Archive );
											continue;
										case MakeWritableType.MakeNonMergableFilesReadOnly:
											// Mergeable means Mergable is 1, or -1 with the tree
											// cache judging it mergeable; mergeable files are made
											// writable and the rest read-only.
											if ( ( ( file.Mergable == 1 ) || ( ( file.Mergable == -1 ) && this.TreeCache.IsMergeable( file ) ) ) )
											{
												if ( ( fileInfo.Attributes & FileAttributes.ReadOnly ) != FileAttributes.ReadOnly )
												{
													continue;
												}
												System.IO.File.SetAttributes( checkedOutLocation, System.IO.FileAttributes.Archive );
											}
											else
											{
												if ( ( fileInfo.Attributes & FileAttributes.ReadOnly ) == FileAttributes.ReadOnly )
												{
													continue;
												}
												System.IO.File.SetAttributes( checkedOutLocation, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Archive );
											}
											continue;
										default:
											continue;
									}
								}
								else if ( status == WorkingFolderFileStatus.Unknown )
								{
									UnknownFile unknownFile = new UnknownFile();
									unknownFile.file = file;
									unknownFile.diskpath = checkedOutLocation;
									unknownFile.workingfolderpath = workingFolderPath;
									unknownFiles.Add( unknownFile );
									continue;
								}



								CachedObjectVersionInfo[] cachedVersions = null;
								// optimize case so we don't scan through the cache so much
								if ( folder.GetBaselineVersion( file.ID ) == file.ObjVerID )
								{
									cachedVersions = new CachedObjectVersionInfo[1];
									cachedVersions[0] = new CachedObjectVersionInfo( file.ObjVerID, file.FileLength );
								}
								else
								{
									cachedVersions = folder.GetCachedObjectVersionInfos( file );
								}
								
								if ( cachedVersions != null )
								{
									// Latest version, 0,
									allSatisfactoryBaselines = new long[cachedVersions.Length+1];
									allSatisfactoryBaselines[allSatisfactoryBaselines.Length-1] = (long)0;

									for ( int j = 0; j < cachedVersions.Length; j++ )
									{
										allSatisfactoryBaselines[j] = cachedVersions[j].ObjVerID;
									}
								}
							}
							else
							{
								string unmanagedFile = System.IO.Path.Combine( workingFolderPath, file.Name);
								if ( System.IO.File.Exists( unmanagedFile ) )
								{
									UnknownFile unknownFile = new UnknownFile();
									unknownFile.file = file;
									unknownFile.diskpath = unmanagedFile;
									unknownFile.workingfolderpath = workingFolderPath;
									unknownFiles.Add( unknownFile );
									continue;
								}
							}
						}
						else
						{
							// A working folder without working-folder data still counts a
							// same-named disk file as unknown.
							if (workingFolderPath != null)
							{
								string unmanagedFile = System.IO.Path.Combine( workingFolderPath, file.Name);
								if ( System.IO.File.Exists( unmanagedFile ) )
								{
									UnknownFile unknownFile = new UnknownFile();
									unknownFile.file = file;
									unknownFile.diskpath = unmanagedFile;
									unknownFile.workingfolderpath = workingFolderPath;
									unknownFiles.Add( unknownFile );
									continue;
								}
							}
						}
					}




					// forceLatest targets the ObjVerID found in the repository tree; if the path
					// is not found there, the target is left as the new request had it.
					if ( forceLatest )
					{
						// Look up the most current version
						VaultClientFile repFile = _treeCache.Repository.Root.FindFileRecursive( file.FullPath );
						if ( repFile != null )
						{
							request.Version = 0;
							request.TargetObjVerID = repFile.ObjVerID;
						}
					}
					else
					{
						request.Version = 0;
						request.TargetObjVerID = file.ObjVerID;
					}


					if ( ( allSatisfactoryBaselines != null ) && ( allSatisfactoryBaselines.Length > 0 ) )
					{
						// we pick whichever of them is nearest to the current version we're requesting, under
						// the idea that that should minimize the delta package
						request.BaseObjVerID = Misc.GetNearest( request.TargetObjVerID, allSatisfactoryBaselines );
					}
					else
					{
						request.BaseObjVerID = 0;
					}

					// Note: if we have something which is already synced, no request is made for it,
					// but the info is still returned.
					if ( request.BaseObjVerID != request.TargetObjVerID )
					{
						info.Request = request;
					}
				}



				retval.Add( info );
			}

            VaultClientFile[] unknownFileDownloadAttempts = ResolveUnknownFiles((UnknownFile[]) unknownFiles.ToArray(typeof(UnknownFile)));
            if (unknownFileDownloadAttempts.Length > 0)
            {
                // Files returned by ResolveUnknownFiles go through the same request building
                // again, and their infos are appended after the main results.
                GetFileInfo[] unknownFileGetInfo = CreateGetFileRequests(unknownFileDownloadAttempts, forceLatest, forceDisplayVersion, dontCheckWorkingFolders, makeWritable, isLabelGet, labelSubItemPath, isLabelGetForSingleFile, true);
                retval.AddRange(unknownFileGetInfo);
            }

			return (GetFileInfo[])retval.ToArray( typeof( GetFileInfo ) );
		}


        #endregion // Private Methods



    }
}
