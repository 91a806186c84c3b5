/*
 * Defines one ProgressMessage subclass per progress event of the Vault operations: abort, refresh,
 * check-out, undo check-out, labeling, get-latest and transaction steps. Each constructor chooses
 * a severity by passing a MessageLevel to the base constructor, then looks up a text in the
 * ProgressMessages resource by a fixed key and stores it in the inherited _formatString. Where the
 * constructor takes arguments, they are substituted with string.Format at once, so the stored text
 * is already final. Some per-item messages are prefixed with _indentSpaces, and the exception
 * messages append the messages of up to two levels of inner exceptions.
 */
using System;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// Represents the progress messages output during the VaultOperations are executed.
	/// </summary>
	public class ProgressMessageAborting : ProgressMessage
	{
		/// <summary>
		/// Aborting is reported as a Warning, while the finished abort below is an Error, so a
		/// listener filtering by level can tell the two stages apart.
		/// </summary>
		public ProgressMessageAborting() : base(MessageLevel.Warning)
		{
			// No arguments are taken, so the resource text is stored unformatted; any placeholders
			// it held would stay literal.
			_formatString = Resources.ProgressMessages.GetString("Aborting") ;
		}
	}

	public class ProgressMessageAborted : ProgressMessage
	{
		public ProgressMessageAborted() : base(MessageLevel.Error)
		{
			_formatString = Resources.ProgressMessages.GetString("Aborted") ;
		}
	}

	public class ProgressMessageRefreshBegin : ProgressMessage
	{
		public ProgressMessageRefreshBegin() : base(MessageLevel.Normal)
		{
			_formatString = Resources.ProgressMessages.GetString("RefreshBegin") ;
		}
	}

	public class ProgressMessageRefreshEnd : ProgressMessage
	{
		public ProgressMessageRefreshEnd() : base(MessageLevel.Normal)
		{
			_formatString = Resources.ProgressMessages.GetString("RefreshEnd") ;
		}
	}

	public class ProgressMessageCheckOutFileBegin : ProgressMessage
	{
		public ProgressMessageCheckOutFileBegin(string repositoryFile) : base(MessageLevel.Normal)
		{
			// The repository path is formatted into the text here, once, so the message keeps the
			// path as it was when the object was built.
			_formatString = string.Format(Resources.ProgressMessages.GetString("CheckOutFileBegin"), repositoryFile) ;
		}
	}

	public class ProgressMessageCheckOutFileEnd : ProgressMessage
	{
		public ProgressMessageCheckOutFileEnd(string repositoryFile) : base(MessageLevel.Normal)
		{
			_formatString = string.Format(Resources.ProgressMessages.GetString("CheckOutFileEnd"), repositoryFile) ;
		}
	}

	public class ProgressMessageCheckOutFolderBegin : ProgressMessage
	{
		public ProgressMessageCheckOutFolderBegin(string repositoryFolder) : base(MessageLevel.Normal)
		{
			// Folder variants use their own resource keys, so file and folder check-outs can be
			// worded differently even though both take one path argument.
			_formatString = string.Format(Resources.ProgressMessages.GetString("CheckOutFolderBegin"), repositoryFolder) ;
		}
	}

	public class ProgressMessageCheckOutFolderEnd : ProgressMessage
	{
		public ProgressMessageCheckOutFolderEnd(string repositoryFolder) : base(MessageLevel.Normal)
		{
			_formatString = string.Format(Resources.ProgressMessages.GetString("CheckOutFolderEnd"), repositoryFolder) ;
		}
	}

	public class ProgressMessageCheckOutFailed : ProgressMessage
	{
		public ProgressMessageCheckOutFailed(string repositoryFileOrFolder, string reason) : base(MessageLevel.Error)
		{
			// The path becomes argument 0 and the reason argument 1 of the resource text; the
			// order of the parameters decides which slot each fills.
			_formatString = string.Format(Resources.ProgressMessages.GetString("CheckOutFailed"), repositoryFileOrFolder, reason) ;
		}
	}

	public class ProgressMessageUndoCheckOut : ProgressMessage
	{
		public ProgressMessageUndoCheckOut(string repositoryFile) : base(MessageLevel.Normal)
		{
			_formatString = string.Format(Resources.ProgressMessages.GetString("UndoCheckOut"), repositoryFile) ;
		}
	}

	public class ProgressMessageUndoCheckOutFailed : ProgressMessage
	{
		public ProgressMessageUndoCheckOutFailed(string repositoryFile, string reason) : base(MessageLevel.Error)
		{
			_formatString = string.Format(Resources.ProgressMessages.GetString("CheckOutFailed"), repositoryFile, reason) ;
		}
	}

	public class ProgressMessageLabelStart : ProgressMessage
	{
		public ProgressMessageLabelStart(string labelName) : base(MessageLevel.Normal)
		{
			// The label name is the only argument for the start and success texts; the failure
			// variant below adds the server or exception message as a second argument.
			_formatString = string.Format(Resources.ProgressMessages.GetString("LabelStart"), labelName) ;
		}
	}

	public class ProgressMessageLabelSuccess : ProgressMessage
	{
		public ProgressMessageLabelSuccess(string labelName) : base(MessageLevel.Normal)
		{
			_formatString = string.Format(Resources.ProgressMessages.GetString("LabelSuccess"), labelName) ;
		}
	}

	public class ProgressMessageLabelFailed : ProgressMessage
	{
		public ProgressMessageLabelFailed(string labelName, string message) : base(MessageLevel.Error)
		{
			_formatString = string.Format(Resources.ProgressMessages.GetString("LabelFailed"), labelName, message) ;
		}
	}

	public class ProgressMessageAutomaticMergeFailed : ProgressMessage
	{
		public ProgressMessageAutomaticMergeFailed(string diskFile) : base(MessageLevel.Error)
		{
			// Reported as an Error, and the argument is a path on disk rather than a repository
			// path, matching the parameter name the caller supplies.
			_formatString = string.Format(Resources.ProgressMessages.GetString("AutomaticMergeFailed"), diskFile) ;
		}
	}

	public class ProgressMessageGetLatestVersionBeginFileOrFolder : ProgressMessage
	{
		public ProgressMessageGetLatestVersionBeginFileOrFolder(string repositoryFileOrFolder) : base(MessageLevel.Normal)
		{
			_formatString = string.Format(Resources.ProgressMessages.GetString("GetLatestVersionBeginFileOrFolder"), repositoryFileOrFolder) ;
		}
	}

	public class ProgressMessageGetLatestVersionEndFileOrFolder : ProgressMessage
	{
		public ProgressMessageGetLatestVersionEndFileOrFolder(string repositoryFileOrFolder) : base(MessageLevel.Normal)
		{
			_formatString = string.Format(Resources.ProgressMessages.GetString("GetLatestVersionEndFileOrFolder"), repositoryFileOrFolder) ;
		}
	}

	public class ProgressMessageGetLatestVersionBeginMultipleFiles : ProgressMessage
	{
		public ProgressMessageGetLatestVersionBeginMultipleFiles() : base(MessageLevel.Normal)
		{
			// The multiple-files begin and end messages take no path, since they bracket a batch
			// instead of naming one item.
			_formatString = Resources.ProgressMessages.GetString("GetLatestVersionBeginMultipleFiles") ;
		}
	}

	public class ProgressMessageGetLatestVersionEndMultipleFiles : ProgressMessage
	{
		public ProgressMessageGetLatestVersionEndMultipleFiles() : base(MessageLevel.Normal)
		{
			_formatString = Resources.ProgressMessages.GetString("GetLatestVersionEndMultipleFiles") ;
		}
	}

	public class ProgressMessageGetLatestVersionFile : ProgressMessage
	{
		public ProgressMessageGetLatestVersionFile(string repositoryFile) : base(MessageLevel.Normal)
		{
			// _indentSpaces is added outside string.Format, so the indentation is not part of the
			// resource text and sets this per-file line apart from the unindented begin and end
			// messages.
			_formatString = _indentSpaces + string.Format(Resources.ProgressMessages.GetString("GetLatestVersionFile"), repositoryFile) ;
		}
	}

	public class ProgressMessageGetLatestVersionOverwroteUnknownFile : ProgressMessage
	{
		public ProgressMessageGetLatestVersionOverwroteUnknownFile(string diskPath, string backupDiskPath) : base(MessageLevel.Warning)
		{
			// A Warning that carries two paths: the disk path that was overwritten and the backup
			// path passed as the second argument.
			_formatString = _indentSpaces + string.Format(Resources.ProgressMessages.GetString("GetLatestVersionOverwroteUnknownFile"), diskPath, backupDiskPath) ;
		}
	}

	public class ProgressMessageGetLatestVersionFileNoDownload : ProgressMessage
	{
		public ProgressMessageGetLatestVersionFileNoDownload(string repositoryFile) : base(MessageLevel.Normal)
		{
			_formatString = _indentSpaces + string.Format(Resources.ProgressMessages.GetString("GetLatestVersionFileNoDownload"), repositoryFile) ;
		}
	}

	public class ProgressMessageGetLatestVersionFileFailed : ProgressMessage
	{
		public ProgressMessageGetLatestVersionFileFailed(string repositoryFile, string reason) : base(MessageLevel.Error)
		{
			// Unlike the other per-file get-latest lines here, this failure text gets no
			// _indentSpaces prefix.
			_formatString = string.Format(Resources.ProgressMessages.GetString("GetLatestVersionFileFailed"), repositoryFile, reason) ;
		}
	}

	public class ProgressMessageGetLatestVersionException : ProgressMessage
	{
		public ProgressMessageGetLatestVersionException(System.Exception e) : base(MessageLevel.Error)
		{
			// The resource text is used as a prefix, and the exception details are concatenated
			// after it rather than formatted in.
			_formatString = Resources.ProgressMessages.GetString("GetLatestVersionException") ;
			// Only the Message of each exception is shown, with no stack trace.
			_formatString += "  Exception: " + e.Message ;
			// The chain is followed at most two levels: for an exception whose inner exception has
			// its own inner exception, three messages appear, each after a CRLF, and anything
			// nested deeper is dropped.
			if (e.InnerException != null)
			{
				_formatString += "\r\nInnerException: " + e.InnerException.Message ;
				if (e.InnerException.InnerException != null)
				{
					_formatString += "\r\nInnerException.InnerException: " + e.InnerException.InnerException.Message ;
				}
			}
		}
	}

	public class ProgressMessageGetLatestVersionStreamErrorRetrying : ProgressMessage
	{
		public ProgressMessageGetLatestVersionStreamErrorRetrying(string exception) : base(MessageLevel.Warning)
		{
			// The exception arrives already turned into a string by the caller, so only that text
			// is placed in the resource message.
			_formatString = string.Format(Resources.ProgressMessages.GetString("GetLatestVersionStreamErrorRetrying"), exception) ;
		}
	}

	public class ProgressMessageGetLatestVersionCorruptBaseLine : ProgressMessage
	{
		public ProgressMessageGetLatestVersionCorruptBaseLine(string exception) : base(MessageLevel.Warning)
		{
			_formatString = string.Format(Resources.ProgressMessages.GetString("GetLatestVersionCorruptBaseLine"), exception) ;
		}
	}

	public class ProgressMessageGetLatestVersionFailedTooManyTimes : ProgressMessage
	{
		public ProgressMessageGetLatestVersionFailedTooManyTimes() : base(MessageLevel.Error)
		{
			// An Error with no arguments, raised once retries have given up rather than per
			// attempt.
			_formatString = Resources.ProgressMessages.GetString("GetLatestVersionFailedTooManyTimes") ;
		}
	}

	public class ProgressMessageGetLatestVersionLocalUpdateFailed : ProgressMessage
	{
		public ProgressMessageGetLatestVersionLocalUpdateFailed(string repositoryFile, string reason) : base(MessageLevel.Error)
		{
			_formatString = string.Format(Resources.ProgressMessages.GetString("GetLatestVersionLocalUpdateFailed"), repositoryFile, reason) ;
		}
	}

	public class ProgressMessageGetLatestVersionLocalUpdateFailedNoReason : ProgressMessage
	{
		public ProgressMessageGetLatestVersionLocalUpdateFailedNoReason(string repositoryFile) : base(MessageLevel.Error)
		{
			_formatString = string.Format(Resources.ProgressMessages.GetString("GetLatestVersionLocalUpdateFailedNoReason"), repositoryFile) ;
		}
	}

	public class ProgressMessageBeforeTransactionBegin : ProgressMessage
	{
		/// <summary>
		/// The transaction messages from here take no arguments and differ only in resource key and
		/// level: Normal for the steps, Error for the begin and end failures.
		/// </summary>
		public ProgressMessageBeforeTransactionBegin() : base(MessageLevel.Normal)
		{
			_formatString = Resources.ProgressMessages.GetString("BeforeTransactionBegin") ;
		}
	}

	public class ProgressMessageTransactionBegin : ProgressMessage
	{
		public ProgressMessageTransactionBegin() : base(MessageLevel.Normal)
		{
			_formatString = Resources.ProgressMessages.GetString("TransactionBegin") ;
		}
	}

	public class ProgressMessageTransactionCallingEndTx : ProgressMessage
	{
		public ProgressMessageTransactionCallingEndTx() : base(MessageLevel.Normal)
		{
			_formatString = Resources.ProgressMessages.GetString("TransactionCallingEndTx") ;
		}
	}

	public class ProgressMessageTransactionEnd : ProgressMessage
	{
		public ProgressMessageTransactionEnd() : base(MessageLevel.Normal)
		{
			_formatString = Resources.ProgressMessages.GetString("TransactionEnd") ;
		}
	}

	public class ProgressMessageTransactionBeginTxFailed : ProgressMessage
	{
		public ProgressMessageTransactionBeginTxFailed() : base(MessageLevel.Error)
		{
			_formatString = Resources.ProgressMessages.GetString("TransactionBeginTxFailed") ;
		}
	}

	public class ProgressMessageTransactionEndTxFailed : ProgressMessage
	{
		public ProgressMessageTransactionEndTxFailed() : base(MessageLevel.Error)
		{
			_formatString = Resources.ProgressMessages.GetString("TransactionEndTxFailed") ;
		}
	}

	public class ProgressMessageTransactionException : ProgressMessage
	{
		public ProgressMessageTransactionException(System.Exception e) : base(MessageLevel.Error)
		{
			_formatString = Resources.ProgressMessages.GetString("TransactionException") ;
			// Each level appends Message directly followed by StackTrace with no separator; a null
			// StackTrace concatenates as an empty string in C#, so an exception that was never
			// thrown adds only its message.
			_formatString += "  Exception: " + e.Message + e.StackTrace ;
			if (e.InnerException != null)
			{
				// Like the get-latest variant, only two inner levels are walked, each on a new
				// CRLF-separated line.
				_formatString += "\r\nInnerException: " + e.InnerException.Message + e.InnerException.StackTrace ;
				if (e.InnerException.InnerException != null)
				{
					_formatString += "\r\nInnerException.InnerException: " + e.InnerException.InnerException.Message + e.InnerException.InnerException.StackTrace ;
				}
			}
		}
	}

	public class ProgressMessageTransactionAborted : ProgressMessage
	{
		public ProgressMessageTransactionAborted() : base(MessageLevel.Error)
		{
			_formatString = Resources.ProgressMessages.GetString("TransactionAborted") ;
		}
	}

	public class ProgressMessageTransactionFailed : ProgressMessage
	{
		public ProgressMessageTransactionFailed() : base(MessageLevel.Error)
		{
			_formatString = Resources.ProgressMessages.GetString("TransactionFailed") ;
		}
	}

	public class ProgressMessageRetryingTransaction : ProgressMessage
	{
		public ProgressMessageRetryingTransaction() : base(MessageLevel.Warning)
		{
			// A Warning, because the transaction is about to be tried again rather than having
			// failed for good.
			_formatString = Resources.ProgressMessages.GetString("RetryingTransaction") ;
		}
	}

	public class ProgressMessageTransactionItemTooBig : ProgressMessage
	{
		public ProgressMessageTransactionItemTooBig(string repositoryFile, long fileSizeBytes, long serverUploadLimitBytes) : base(MessageLevel.Error)
		{
			// The two sizes are longs formatted by string.Format with default number formatting;
			// they fill arguments 1 and 2 after the repository path.
			_formatString = string.Format(Resources.ProgressMessages.GetString("TransactionItemTooBig"), repositoryFile, fileSizeBytes, serverUploadLimitBytes) ;
		}
	}

	public class ProgressMessageTransactionItemFailed : ProgressMessage
	{
		public ProgressMessageTransactionItemFailed(string repositoryFileOrFolder, string reason) : base(MessageLevel.Error)
		{
			_formatString = string.Format(Resources.ProgressMessages.GetString("TransactionItemFailed"), repositoryFileOrFolder, reason) ;
		}
	}

	public class ProgressMessageTransactionUploadFailedRetrying : ProgressMessage
	{
		public ProgressMessageTransactionUploadFailedRetrying(string repositoryFileOrFolder) : base(MessageLevel.Warning)
		{
			// The retrying warning is indented like the per-item lines, while the permanent
			// failure below is not.
			_formatString = _indentSpaces + string.Format(Resources.ProgressMessages.GetString("TransactionUploadFailedRetrying"), repositoryFileOrFolder) ;
		}
	}

	public class ProgressMessageTransactionUploadFailedPermanently : ProgressMessage
	{
		public ProgressMessageTransactionUploadFailedPermanently(string repositoryFileOrFolder) : base(MessageLevel.Error)
		{
			_formatString = string.Format(Resources.ProgressMessages.GetString("TransactionUploadFailedPermanently"), repositoryFileOrFolder) ;
		}
	}

	public class ProgressMessageTransactionUploadFailedAborting : ProgressMessage
	{
		public ProgressMessageTransactionUploadFailedAborting(string repositoryFileOrFolder, System.Exception e) : base(MessageLevel.Error)
		{
			// e.Message is formatted into the resource text first, as the second argument after
			// the path.
			_formatString = string.Format(Resources.ProgressMessages.GetString("TransactionUploadFailedAborting"), repositoryFileOrFolder, e.Message) ;
			// A full ProgressMessageTransactionException is built only to reuse its text, which
			// adds stack traces and up to two inner levels.
			ProgressMessageTransactionException pme = new ProgressMessageTransactionException(e) ;
			// That text is appended on a new line, so e.Message appears twice: once in the summary
			// and once at the head of the details.
			_formatString += "\r\n" + pme.Message ;
		}
	}

	public class ProgressMessageTransactionAdd : ProgressMessage
	{
		public ProgressMessageTransactionAdd(string repositoryFileOrFolder) : base(MessageLevel.Normal)
		{
			// Each added file or folder gets an indented line naming its repository path.
			_formatString = _indentSpaces + string.Format(Resources.ProgressMessages.GetString("TransactionAdd"), repositoryFileOrFolder) ;
		}
	}
}
