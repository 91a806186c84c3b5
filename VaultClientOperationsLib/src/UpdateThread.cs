namespace VaultClientOperationsLib
{
	using System;
	using System.IO;
	using System.Collections;
	using VaultLib;
	using VaultClientNetLib;
	using System.Threading;



	internal class UpdateThread
	{
		private Thread _threadInstance = null;
		/// <summary>
		/// The queue is bounded by _commandQueueMaxCount through BeginCommand. It is also used as
		/// the monitor that wakes the worker when work arrives or Stop is called.
		/// </summary>
		private Queue _commandQueue = Queue.Synchronized(new Queue());
		private object _commandQueueItemRemoved = new object();
		private int _commandQueueMaxCount = 100;
		/// <summary>
		/// Finished results are keyed by command ID. Each result is removed when it is read, so it
		/// can be fetched only once. PulseAll on this table wakes every waiting caller, and each
		/// one re-checks its own ID.
		/// </summary>
		private Hashtable _resultHash = System.Collections.Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// This boxed bool is used both as the stop flag and as a lock object.
		/// </summary>
		private object _stop = false;
		private Int64 _commandID = 0;
		private bool _isForLabelGet = false;

		internal UpdateThread(bool isForLabelGet)
		{
			_isForLabelGet = isForLabelGet;
		}

		/// <summary>
		/// Post-increment, so the first ID handed out is 0. IDs key _resultHash, where Add throws
		/// on a duplicate key, so two live commands must never share an ID.
		/// </summary>
		internal Int64 MakeNewCommandID()
		{
			return _commandID++;
		}

		internal System.Threading.Thread ThreadInstance
		{
			get
			{
				return _threadInstance;
			}
			set
			{
				_threadInstance = value;
			}
		}

		/// <summary>
		/// This runs a command synchronously but publishes its result the same way the worker does.
		/// Callers can therefore use GetCommandResult for both paths. An Exit command produces no
		/// result.
		/// </summary>
		internal void ExecuteCommandInCallingThread(UpdateThreadCommand command)
		{
			UpdateThreadCommandResult result = null;

			if (!ProcessCommand(command, ref result))
			{
				return;
			}

			// fill hash with result

			if (command.WantResult)
			{
				lock(_resultHash)
				{
					// Hashtable.Add throws if a result for this ID is already stored and has not
					// been read yet.
					_resultHash.Add(command.ID, result);
					Monitor.PulseAll(_resultHash);
				}
			}
		}

		/// <summary>
		/// This call blocks while the queue holds _commandQueueMaxCount items (100). Each check
		/// then needs one free slot before the item is added.
		/// </summary>
		internal void BeginCommand(UpdateThreadCommand item)
		{
			lock (_commandQueue)
			{
				while ((_commandQueue.Count + 1) > _commandQueueMaxCount)
				{
					// let items free up
					Monitor.Exit(_commandQueue);
					// The lock is released while sleeping so the worker can take the queue lock,
					// dequeue items and free space. Holding it here would stall both threads.
					Thread.Sleep(20);
					Monitor.Enter(_commandQueue);
				}

				_commandQueue.Enqueue(item);
				// This wakes the worker if it is waiting on an empty queue.
				Monitor.PulseAll(_commandQueue);
			}
		}

		/// <summary>
		/// With block true, this waits until a result for this ID is stored. If the command was
		/// queued with WantResult false, no result is ever stored and the wait never ends. With
		/// block false, it returns null when the result is not ready yet.
		/// </summary>
		internal UpdateThreadCommandResult GetCommandResult(Int64 id, bool block)
		{
			if (block)
			{
				UpdateThreadCommandResult result = null;

				while (true)
				{
					lock(_resultHash)
					{
						result = GetCommandResult_NoWait(id);
						if (result != null)
						{
							return result;
						}

						// Wait releases the lock, so the worker can add results while this thread
						// waits. After every PulseAll the loop looks up its own ID again, because
						// the pulse may have been for another command.
						Monitor.Wait(_resultHash);
					}
				}
			}
			else
			{
				return GetCommandResult_NoWait(id);
			}
		}

		private UpdateThreadCommandResult GetCommandResult_NoWait(Int64 id)
		{
			UpdateThreadCommandResult result = null;

			lock(_resultHash)
			{
				result = (UpdateThreadCommandResult) _resultHash[id];
				if (result != null)
				{
					_resultHash.Remove(id);
				}
			}
			return result;
		}

		/// <summary>
		/// This is the worker loop. It waits for commands, runs them outside the queue lock, and
		/// stores results for commands that want them. It ends on Stop, on an Exit command, or on
		/// any exception.
		/// </summary>
		internal void Start()
		{
			try
			{
				UpdateThreadCommand item = null;
				UpdateThreadCommandResult result = null;

				while(true)
				{
					lock(_commandQueue)
					{
						lock(_stop)
						{
							// if stop
							if ((bool) _stop)
							{
								break;
							}
						}

						if (_commandQueue.Count == 0)
						{
							Monitor.Wait(_commandQueue);
						}

						lock(_stop)
						{
							// The stop flag is checked again after the wait, because Stop pulses
							// the queue. Without this check, a stop request would be treated as a
							// wake-up for work.
							if ((bool) _stop)
							{
								break;
							}
						}

						// try to dequeue
						try
						{
							// The queue can still be empty here, for example after a wake-up that
							// brought no item. Dequeue then throws InvalidOperationException, and
							// the loop simply goes back to waiting.
							item = (UpdateThreadCommand) _commandQueue.Dequeue();
						}
						catch
						{
							continue;
						}
					}

					// if shutdown
					if (!ProcessCommand(item, ref result))
					{
						break;
					}

					// fill hash with result

					if (item.WantResult)
					{
						lock(_resultHash)
						{
							_resultHash.Add(item.ID, result);
							Monitor.PulseAll(_resultHash);
						}
					}

					item = null;
					result = null;	// probably unnecessary
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch
			{
				// unexpected exception!
			}
		}

		/// <summary>
		/// The queue is pulsed so that a worker blocked in Wait wakes up and sees the flag.
		/// </summary>
		internal void Stop()
		{
			lock(_commandQueue)
			{
				// Stop worker thread. The queue is locked before the flag, in the worker's order.
				lock(_stop)
				{
					_stop = true;
				}
				Monitor.PulseAll(_commandQueue);
			}
		}

		/// <summary>
		/// This returns false only for Exit, which tells the caller to stop. Every other outcome,
		/// including a failure, returns true with a result in outputResult, and Success tells them
		/// apart. A failed file does not stop the worker.
		/// </summary>
		private bool ProcessCommand(UpdateThreadCommand command, ref UpdateThreadCommandResult outputResult)
		{
			UpdateThreadCommandResult resultItem = new UpdateThreadCommandResult(command);

			switch (command.Type)
			{
				case UpdateThreadCommandType.UpdateHiddenAndWorkingFile:
					{
						UpdateHiddenAndWorkingFileData data = (UpdateHiddenAndWorkingFileData)command.CommandObject;
						// The path is set before any work is done, so that a failed result still
						// identifies the file.
						resultItem.ResultObject = data.File.FullPath;
						try
						{
							WorkingFolder workingInstance;

							if (_isForLabelGet)
							{
								workingInstance = data.ClientInstance.GetLabelWorkingFolder(data.File.Parent);
							}
							else
							{
								workingInstance = data.ClientInstance.GetWorkingFolder(data.File.Parent);
							}

							// The hidden copy is rebuilt from the delta in TempFile, moving from
							// the base to the target version. The CRC and length are passed along
							// with it. Its attributes are set only after the contents are written,
							// and the working file is updated last.
							workingInstance.UpdateHiddenFileContentsFromDelta(data.File, data.TempFile, data.Request.BaseObjVerID, data.Request.TargetObjVerID, ((VaultResponseGetFile)data.Request.Response).FileCRC, ((VaultResponseGetFile)data.Request.Response).FileLength);

							workingInstance.UpdateHiddenFileAttributes(data.File, data.MakeWritable);

							// modtime
							DateTime setTime = DateTime.Now;
							switch (data.SetFileTime)
							{
								case SetFileTimeType.CheckIn:
									setTime = ((VaultResponseGetFile)data.Request.Response).TxDate;
									break;

								case SetFileTimeType.Current:
									setTime = DateTime.Now;
									break;

								case SetFileTimeType.Modification:
									setTime = ((VaultResponseGetFile)data.Request.Response).ModifiedDate;
									break;
							}

							workingInstance.UpdateWorkingFile(data.File, data.Request.TargetObjVerID, 
								((VaultResponseGetFile)data.Request.Response).Version, 
								data.Merge, setTime, data.PromptData);
						}
						catch (Exception e)
						{
							System.Console.WriteLine("Exception updating hidden and working file: " + e.Message);
							resultItem.Exception = e;
							resultItem.Success = false;
							outputResult = resultItem;
							// The finally block still deletes TempFile after this return.
							return true;
						}
						finally
						{
							// The temp file is deleted whether the update succeeded or failed. Any
							// error from the delete is swallowed, so it cannot replace the real
							// result or end the worker.
							try
							{
								// delete the temp file
								File.Delete(data.TempFile);
							}
							catch
							{
							}
						}
					}
					break;

				case UpdateThreadCommandType.UpdateHiddenFileOnly:
					{
						UpdateHiddenFileOnlyData data = (UpdateHiddenFileOnlyData)command.CommandObject;
						resultItem.ResultObject = data.File.FullPath;
						try
						{
							WorkingFolder workingInstance;

							if (_isForLabelGet)
							{
								workingInstance = data.ClientInstance.GetLabelWorkingFolder(data.File.Parent);
							}
							else
							{
								workingInstance = data.ClientInstance.GetWorkingFolder(data.File.Parent);
							}

							workingInstance.UpdateHiddenFileContentsFromDelta(data.File, data.TempFile, data.Request.BaseObjVerID, data.Request.TargetObjVerID, ((VaultResponseGetFile)data.Request.Response).FileCRC, ((VaultResponseGetFile)data.Request.Response).FileLength);

							// A hidden-only update always leaves the hidden file read-only,
							// whatever the request asked for.
							workingInstance.UpdateHiddenFileAttributes(data.File, MakeWritableType.MakeAllFilesReadOnly);
						}
						catch (Exception e)
						{
							System.Console.WriteLine("Exception updating hidden file only: " + e.Message);
							resultItem.Exception = e;
							resultItem.Success = false;
							outputResult = resultItem;
							return true;
						}
						finally
						{
							try
							{
								// delete the temp file
								File.Delete(data.TempFile);
							}
							catch
							{
							}
						}
					}

					break;

				// This case downloads nothing and has no temp file. The working file is rebuilt
				// from the file's current ObjVerID and Version, not from the response.
				case UpdateThreadCommandType.UpdateWorkingFileOnly:
					{
						UpdateWorkingFileOnlyData data = (UpdateWorkingFileOnlyData)command.CommandObject;
						resultItem.ResultObject = data.File.FullPath;
						try
						{
							WorkingFolder workingInstance;

							if (_isForLabelGet)
							{
								workingInstance = data.ClientInstance.GetLabelWorkingFolder(data.File.Parent);
							}
							else
							{
								workingInstance = data.ClientInstance.GetWorkingFolder(data.File.Parent);
							}

							workingInstance.UpdateHiddenFileAttributes(data.File, data.MakeWritable);

							// modtime
							DateTime setTime = DateTime.Now;
							switch (data.SetFileTime)
							{
								case SetFileTimeType.CheckIn:
									setTime = ((VaultResponseGetFile)data.Request.Response).TxDate;
									break;

								case SetFileTimeType.Current:
									setTime = DateTime.Now;
									break;

								case SetFileTimeType.Modification:
									setTime = ((VaultResponseGetFile)data.Request.Response).ModifiedDate;
									break;
							}

							// reproduce working file
							workingInstance.UpdateWorkingFile(data.File, data.File.ObjVerID, 
								data.File.Version, 
								data.Merge, setTime, null);
						}
						catch (Exception e)
						{
							System.Console.WriteLine("Exception updating working file only: " + e.Message);
							resultItem.Exception = e;
							resultItem.Success = false;
							outputResult = resultItem;
							return true;
						}
					}

					break;

				case UpdateThreadCommandType.Exit:
					return false;

				default:
					// An unknown command type becomes a failed result instead of an exception, so
					// the worker keeps running.
					resultItem.Exception = new Exception("UpdateThread command not implemented.");
					resultItem.Success = false;
					outputResult = resultItem;
					return true;
			}

			resultItem.Success = true;
			outputResult = resultItem;
			return true;
		}

		/// <summary>
		/// The thread is created but not started. The caller must start it and stop it.
		/// ThreadInstance is not assigned here. On failure, both out values are null and the method
		/// returns false.
		/// </summary>
		internal static bool CreateThreadInstance(out Thread newThread, out UpdateThread threadClass, bool isForLabelGet)
		{
			try
			{
				threadClass = new UpdateThread(isForLabelGet);
				System.Threading.ThreadStart ts = new System.Threading.ThreadStart(threadClass.Start);
				newThread = new System.Threading.Thread(ts);
			}
			catch
			{
				newThread = null;
				threadClass = null;
				return false;
			}
			return true;
		}
	}


	/// <summary>
	/// This holds the outcome of one command. Success stays false unless ProcessCommand finishes
	/// the command without an exception.
	/// </summary>
	internal class UpdateThreadCommandResult
	{
		private bool _success = false;
		private UpdateThreadCommand _command = null;
		private object _resultObject = null;
		private Exception _exception = null;

		internal UpdateThreadCommandResult(UpdateThreadCommand command)
		{
			_command = command;
		}

		internal object ResultObject
		{
			get
			{
				return _resultObject;
			}
			set
			{
				_resultObject = value;
			}
		}

		internal bool Success
		{
			get
			{
				return _success;
			}
			set
			{
				_success = value;
			}
		}

		internal UpdateThreadCommand Command
		{
			get
			{
				return _command;
			}
		}

		internal Exception Exception
		{
			get
			{
				return _exception;
			}
			set
			{
				_exception = value;
			}
		}
	}


	/*** UserOptions ***/
	/// <summary>
	/// A collection of name/value pairs for storing user-specific
	/// options to be preserved across client sessions.
	/// </summary>
	public class UserOptionsCollection
	{
		/// <summary>
		/// Names and values are parallel arrays. Index i in one always pairs with index i in the
		/// other, so every method that grows or shrinks one must do the same to the other.
		/// </summary>
		private string[] _nameList = new string[0];
		private string[] _valueList = new string[0];

		/// <summary>
		/// Creates an empty user options collection.
		/// </summary>
		public UserOptionsCollection()
		{
		}

		/// <summary>
		/// Creates a new user options collection using the specified
		/// array of names and values to initialize it.
		/// </summary>
		/// <param name="names">An array of names/keys to put in the collection.
		/// You must provide one value in values for each name specified</param>
		/// <param name="values">An array of values for each name in names array.
		/// You must provide one value for each name specified</param>
		public UserOptionsCollection(string[] names, string[] values)
		{
			// Each name takes values[i], so values must have at least as many entries as names. A
			// shorter values array throws IndexOutOfRangeException, and any extra values are
			// ignored. The names are added one by one with Add, so duplicates are kept.
			for (int i=0; i<names.Length; i++)
			{
				this.Add(names[i], values[i]);
			}
		}

		/// <summary>
		/// Return the string arrays themselves.
		/// </summary>
		/// <param name="names">The array of names or keys in the collection</param>
		/// <param name="values">The array of values in the collection</param>
		public void GetOptionArrays(out string[] names, out string[] values)
		{
			// These are the live internal arrays, not copies. SetOption writes into them in place,
			// so callers see those changes. Add and RemoveAt replace the arrays, so arrays
			// obtained earlier go stale after those calls.
			names = _nameList;
			values = _valueList;
		}

		/// <summary>
		/// Adds a new user option to the end of the collection.
		/// </summary>
		/// <param name="optionName">The name or key of the option</param>
		/// <param name="optionValue">The value of the option</param>
		/// <returns>The index of the new option</returns>
		public int Add(string optionName, string optionValue)
		{
			// make new arrays 1 element bigger than current
			string[] tmpNames = new string[_nameList.Length + 1];
			_nameList.CopyTo(tmpNames, 0);
			// insert into last position of new names array
			tmpNames.SetValue(optionName, _nameList.Length);
			// save new array
			_nameList = tmpNames;

			// do same for value
			string[] tmpValues = new string[_valueList.Length + 1];
			_valueList.CopyTo(tmpValues, 0);
			tmpValues.SetValue(optionValue, _valueList.Length);
			_valueList = tmpValues;

			return _valueList.Length-1;
		}

		/// <summary>
		/// Return the number of options in the collection
		/// </summary>
		public int Count
		{
			get
			{
				return _nameList.Length;
			}
			// Assigning to Count has no effect. The count always follows the arrays.
			set
			{
			}
		}

		/// <summary>
		/// Removes an item from the collection if it exists.
		/// If it is not in the collection, nothing happens.
		/// </summary>
		/// <param name="optionName">The name or key of the option</param>
		public void Remove(string optionName)
		{
			int i = Array.IndexOf(_nameList, optionName);
			if (i >= 0)
			{
				this.RemoveAt(i);
			}
		}

		/// <summary>
		/// Return the name or key of the item at the specified index
		/// </summary>
		/// <param name="index">The index into the collection to retrieve</param>
		/// <returns>The name or key in the collection</returns>
		public string GetNameAt(int index)
		{
			// An out-of-range index throws IndexOutOfRangeException. RemoveAt, by contrast,
			// ignores it silently.
			return (string)_nameList.GetValue(index);
		}

		/// <summary>
		/// Return the value of the item at the specified index
		/// </summary>
		/// <param name="index">The index into the collection to retrieve</param>
		/// <returns>The value at the specified index in the collection</returns>
		///
		public string GetValueAt(int index)
		{
			return (string)_valueList.GetValue(index);
		}

		/// <summary>
		/// Return the value of the item at the specified index as an int.
		/// </summary>
		/// <param name="index">The index into the collection to retrieve</param>
		/// <returns>The value at the specified index in the collection</returns>
		public int GetValueAtAsInt(int index)
		{
			// Throws FormatException if the stored text is not an integer.
			return int.Parse((string)_valueList.GetValue(index));
		}

		/// <summary>
		/// Return the value of the item at the specified index as a bool.
		/// </summary>
		/// <param name="index">The index into the collection to retrieve</param>
		/// <returns>The value at the specified index in the collection</returns>
		public bool GetValueAtAsBool(int index)
		{
			return bool.Parse((string)_valueList.GetValue(index));
		}

		/// <summary>
		/// Remove the item at the specified index
		/// </summary>
		/// <param name="index">The index into the collection to remove</param>
		public void RemoveAt(int index)
		{
			// out of bounds check
			if (index < _nameList.Length && index >= 0)
			{
				string[] tmpNames = new string[_nameList.Length-1];
				// Example: removing index 1 from a length-3 array copies 1 item before the index,
				// then 3-1-1 = 1 item after it, giving length 2.
				System.Array.Copy(_nameList, 0, tmpNames, 0, index);
				System.Array.Copy(_nameList, index+1, tmpNames, index, _nameList.Length-index-1);
				_nameList = tmpNames;

				string[] tmpValues = new string[_valueList.Length-1];
				System.Array.Copy(_valueList, 0, tmpValues, 0, index);
				System.Array.Copy(_valueList, index+1, tmpValues, index, _valueList.Length-index-1);
				_valueList = tmpValues;
			}
		}

		/// <summary>
		/// Returns the value of a particular option name
		/// </summary>
		/// <param name="optionName">The key name of the option to return</param>
		/// <returns>The option value or an empty string if it is not found</returns>
		public string GetOption(string optionName)
		{
			// An unknown name returns an empty string. This cannot be told apart from an option
			// whose stored value is empty, so use HasOption for that case.
			int index = Array.IndexOf(_nameList, optionName);
			if (index != -1)
			{
				return (string)_valueList.GetValue(index);
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Returns the value of a particular option name as an int.
		/// </summary>
		/// <param name="optionName">The key name of the option to return.</param>
		/// <returns>The value (as an integer) in the options collection.
		/// Returns -1 if the option cannot be found.</returns>
		public int GetOptionAsInt(string optionName)
		{
			int index = Array.IndexOf(_nameList, optionName);
			if (index != -1)
			{
				return int.Parse((string)_valueList.GetValue(index));
			}
			else
			{
				// -1 is also a value that could be stored, so a stored -1 looks the same as a
				// missing option.
				return -1;
			}
		}

		/// <summary>
		/// Returns whether a particular option exists in the collection.
		/// </summary>
		/// <param name="optionName">The key name of the option to verify.</param>
		/// <returns>True if the option name exists in the collection. False if not.</returns>
		public bool HasOption(string optionName)
		{
			int index = Array.IndexOf(_nameList, optionName);
			if (index != -1)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the value of a particular option name as a bool
		/// </summary>
		/// <param name="optionName">The key name of the option to return</param>
		/// <returns>The option's value (as a bool)
		/// Returns false if the option cannot be found.</returns>
		public bool GetOptionAsBool(string optionName)
		{
			int index = Array.IndexOf(_nameList, optionName);
			if (index != -1)
			{
				// bool.Parse accepts only "True" or "False", in any case, and throws
				// FormatException for anything else.
				return bool.Parse((string)_valueList.GetValue(index));
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Assign a new value to the specified option name, overwriting the existing
		/// value or creating a new option if the name is not yet in the collection.
		/// </summary>
		/// <param name="optionName">The key name of the option.</param>
		/// <param name="optionValue">The new value for the option.</param>
		public void SetOption(string optionName, string optionValue)
		{
			int index = Array.IndexOf(_nameList, optionName);
			if (index == -1)
			{
				// A new name is appended at the end. An existing name keeps its position and only
				// its value changes.
				this.Add(optionName, optionValue);
			}
			else
			{
				_nameList.SetValue(optionName, index);
				_valueList.SetValue(optionValue, index);
			}
		}
	}


	/*** WorkingFolderOptions ***/

	/// <summary>
	/// Used to initialize a client's local working folder configuration
	/// settings upon login. (see VaultClientFolderLib.Connection.Login())
	/// </summary>
	public class WorkingFolderOptions
	{

		private bool _storeDataInWorkingFolders = false;
		private bool _requireCheckOutBeforeCheckIn = false;
		private bool _makeBackups = true;
		private LocalCopyType _defaultLocalCopyType = LocalCopyType.Replace;
		private MakeWritableType _makeWritableAfterCommit = MakeWritableType.MakeAllFilesReadOnly;
		private int _overrideNativeEOL = 1;

		private bool _detectModifiedFilesWithCRCs = false;
		/// <summary>
		/// -1 means there is no size limit, as described in the property remarks.
		/// </summary>
		private long _maxFileSizeToCheckWithCRCs = -1;

		/// <summary>
		/// Constructs an instance initialized with the specified options.
		/// </summary>
		/// <remarks>
		/// This function is used when user selects store in registry option.
		/// The local VaultClientOperations folder doesn't exist in the file
		/// system so when the connection is made we'll have to store new
		/// data instead of querying stored information.
		/// </remarks>
		public WorkingFolderOptions(bool requireCheckOutBeforeCheckIn, LocalCopyType defaultLocalCopyType, MakeWritableType makeWritableAfterCommit, bool storeDataInWorkingFolders, bool makeBackups, int overrideNativeEOL, bool detectModifiedFilesWithCRCs, long maxFileSizeToCheckWithCRCs)
		{
			_requireCheckOutBeforeCheckIn = requireCheckOutBeforeCheckIn;

			// the client uses LocalCopyType.Unspecified as an indicator
			// that there are no defaults set. We want LocalCopyType.Replace
			// as our default in that case.
			if (defaultLocalCopyType == LocalCopyType.Unspecified)
			{
				_defaultLocalCopyType = LocalCopyType.Replace;
			}
			else
			{
				_defaultLocalCopyType = defaultLocalCopyType;
			}

			_makeWritableAfterCommit = makeWritableAfterCommit;
			_storeDataInWorkingFolders = storeDataInWorkingFolders;
			_makeBackups = makeBackups;
			_overrideNativeEOL = overrideNativeEOL;
			_detectModifiedFilesWithCRCs = detectModifiedFilesWithCRCs;
			_maxFileSizeToCheckWithCRCs = maxFileSizeToCheckWithCRCs;
		}

		/// <summary>
		/// The option for the Vault client to store its settings folder
		/// in the directory or in the registry
		/// </summary>
		public bool StoreDataInWorkingFolders
		{
			get
			{
				return _storeDataInWorkingFolders;
			}
			set
			{
				_storeDataInWorkingFolders = value;
			}
		}

		/// <summary>
		/// Specifies whether each file in the client's working folder must be
		/// explicitly checked out before checking in.
		/// </summary>
		/// <remarks>
		/// If set to true, you must check out each file before you check it in.
		/// This means that you must have a local lock (exclusive check out) on each
		/// file you intend to check in. If you do not, it will fail with the message
		/// "Must have exlusive checkout or local link to check in this file."
		/// If you need to check in a file after changing it, you must check it out first.
		///
		/// If set to false, all local file changes are
		/// checked in at once; the end user simply does a standard check in. This is
		/// true whether they use hard or soft links.
		/// </remarks>
		public bool RequireCheckOutBeforeCheckIn
		{
			get
			{
				return _requireCheckOutBeforeCheckIn;
			}
			set
			{
				_requireCheckOutBeforeCheckIn = value;
			}
		}

		/// <summary>
		/// Specifies whether client user options will automatically create backups before
		/// overwriting files during VaultClient operations
		/// </summary>
		/// <remarks>
		/// ... if this option is user selectable.
		/// </remarks>
		public bool MakeBackups
		{
			get
			{
				return _makeBackups;
			}
			set
			{
				_makeBackups = value;
			}
		}

		/// <summary>
		/// Specifies the default action to take when copying working
		/// files to the local working folder.
		/// </summary>
		/// <remarks>
		/// Developers don't typically use this option since
		/// desktop will handle this with user prompts.
		/// </remarks>
		public LocalCopyType DefaultLocalCopyType
		{
			get
			{
				return _defaultLocalCopyType;
			}
			set
			{
				_defaultLocalCopyType = value;
			}
		}

		/// <summary>
		/// Specifies the ReadOnly bit should be set after checking into the
		/// Vault archive.
		/// </summary>
		/// <remarks>
		/// The readonly flag allows users to rebuild previous versions
		/// of Vault files without accidentally overwriting them.
		/// This setting is usually off during development.
		/// </remarks>
		public MakeWritableType MakeWritableAfterCommit
		{
			get
			{
				return _makeWritableAfterCommit;
			}
			set
			{
				_makeWritableAfterCommit = value;
			}
		}

		/// <summary>
		/// Specifies how the client should handle EOL characters for all
		/// hyperlinks it updates into this working folder.
		/// OverrideNativeEOL is an integer value. Valid values are:
		///		0, indicating the deltas will be built without attempting
		///		CR/LF translation.
		///		1, default value, indicating the deltas will check for the
		///		appropriate EOL values to be set for the selected hyperlink
		///		type. When writing working copies, NativeEOL will be used
		///		for native hyperlinks and WindowsEOL will be used for all
		///		other hyperlink types.
		/// </summary>
		/// <remarks>
		/// Most client applications do not use this value.
		///
		/// This value is also managed by the Client and available
		/// via delta generation methods such as
		/// GetFileRevDeltaGenerator.  Default is 1.
		/// </remarks>
		public int OverrideNativeEOL
		{
			get
			{
				return _overrideNativeEOL;
			}
			set
			{
				_overrideNativeEOL = value;
			}
		}

		/// <summary>
		/// Specifies whether the client should compare MD5-hash of file
		/// on disk with archive checksum when refreshing status while online.
		/// </summary>
		/// <remarks>
		/// Set this to true if you want more accurate status.
		/// Set this to false if you want faster status.
		/// </remarks>
		public bool DetectModifiedFilesWithCRCs
		{
			get
			{
				return _detectModifiedFilesWithCRCs;
			}
			set
			{
				_detectModifiedFilesWithCRCs = value;
			}
		}

		/// <summary>
		/// Specifies the maximum file size the Vault client should perform
		/// extra processing to detect modified files with an MD5/CRC comparison.
		/// </summary>
		/// <remarks>
		/// Is only used if DetectModifiedFilesWithCRCs = true;
		/// If the Value is set to -1, all files will be checked with MD5/CRC regardless
		/// of size.
		/// The MaxFileSizeToCheckWithCRC property can be used to control the amount of time
		/// the client takes to perform the refresh. Set the value to some number of bytes to
		/// iterate over only small files for the more thorough checking option.
		/// </remarks>
		public long MaxFileSizeToCheckWithCRCs
		{
			get
			{
				return _maxFileSizeToCheckWithCRCs;
			}
			set
			{
				_maxFileSizeToCheckWithCRCs = value;
			}
		}
	}

}
