/*
 * Each class here is a progress message for one repository transaction operation. Its constructor
 * sets the level to Normal, looks up a localized template under its own key in the
 * ProgressMessages resources, puts the path argument into it, and stores the indented result in
 * the inherited _formatString. The text is built once, at construction, using the UI culture
 * current at that moment, so a later culture change does not alter a message already created. The
 * classes differ only in resource key and parameter name.
 */
using System;
using System.Text;

namespace VaultClientOperationsLib
{
	public class ProgressMessageTransactionCheckIn : ProgressMessage
	{
		public ProgressMessageTransactionCheckIn(string repositoryFileOrFolder) : base(MessageLevel.Normal)
		{
			// The path fills placeholder {0} of the template, and a null path formats as an empty
			// string. A template with a higher placeholder index makes String.Format throw
			// FormatException. _indentSpaces is added outside the format call, so the indent is
			// never part of the localized text.
			_formatString = _indentSpaces + String.Format(Resources.ProgressMessages.GetString("TransactionCheckIn"), repositoryFileOrFolder);
		}
	}
	public class ProgressMessageTransactionDelete : ProgressMessage
	{
		public ProgressMessageTransactionDelete(string repositoryFileOrFolder) : base(MessageLevel.Normal)
		{
			_formatString = _indentSpaces + String.Format(Resources.ProgressMessages.GetString("TransactionDelete"), repositoryFileOrFolder);
		}
	}
	public class ProgressMessageTransactionCreateFolder : ProgressMessage
	{
		/// <summary>
		/// CreateFolder, Branch, Snapshot, Pin and UnPin name their parameter repositoryFolder, but
		/// the value goes through the same single-placeholder formatting as the file-or-folder
		/// classes. Nothing here checks that the path is actually a folder.
		/// </summary>
		public ProgressMessageTransactionCreateFolder(string repositoryFolder) : base(MessageLevel.Normal)
		{
			_formatString = _indentSpaces + String.Format(Resources.ProgressMessages.GetString("TransactionCreateFolder"), repositoryFolder);
		}
	}
	public class ProgressMessageTransactionBranch : ProgressMessage
	{
		public ProgressMessageTransactionBranch(string repositoryFolder) : base(MessageLevel.Normal)
		{
			_formatString = _indentSpaces + String.Format(Resources.ProgressMessages.GetString("TransactionBranch"), repositoryFolder);
		}
	}
	public class ProgressMessageTransactionSnapshot : ProgressMessage
	{
		public ProgressMessageTransactionSnapshot(string repositoryFolder) : base(MessageLevel.Normal)
		{
			_formatString = _indentSpaces + String.Format(Resources.ProgressMessages.GetString("TransactionSnapshot"), repositoryFolder);
		}
	}
	public class ProgressMessageTransactionPin : ProgressMessage
	{
		public ProgressMessageTransactionPin(string repositoryFolder) : base(MessageLevel.Normal)
		{
			_formatString = _indentSpaces + String.Format(Resources.ProgressMessages.GetString("TransactionPin"), repositoryFolder);
		}
	}
	public class ProgressMessageTransactionUnPin : ProgressMessage
	{
		public ProgressMessageTransactionUnPin(string repositoryFolder) : base(MessageLevel.Normal)
		{
			_formatString = _indentSpaces + String.Format(Resources.ProgressMessages.GetString("TransactionUnPin"), repositoryFolder);
		}
	}
	public class ProgressMessageTransactionShare : ProgressMessage
	{
		public ProgressMessageTransactionShare(string repositoryFileOrFolder) : base(MessageLevel.Normal)
		{
			_formatString = _indentSpaces + String.Format(Resources.ProgressMessages.GetString("TransactionShare"), repositoryFileOrFolder);
		}
	}
	public class ProgressMessageTransactionRename : ProgressMessage
	{
		public ProgressMessageTransactionRename(string repositoryFileOrFolder) : base(MessageLevel.Normal)
		{
			_formatString = _indentSpaces + String.Format(Resources.ProgressMessages.GetString("TransactionRename"), repositoryFileOrFolder);
		}
	}
	public class ProgressMessageTransactionMove : ProgressMessage
	{
		public ProgressMessageTransactionMove(string repositoryFileOrFolder) : base(MessageLevel.Normal)
		{
			_formatString = _indentSpaces + String.Format(Resources.ProgressMessages.GetString("TransactionMove"), repositoryFileOrFolder);
		}
	}
	public class ProgressMessageTransactionUndelete : ProgressMessage
	{
		public ProgressMessageTransactionUndelete(string repositoryFileOrFolder) : base(MessageLevel.Normal)
		{
			_formatString = _indentSpaces + String.Format(Resources.ProgressMessages.GetString("TransactionUndelete"), repositoryFileOrFolder);
		}
	}
	public class ProgressMessageTransactionChangeFileProperties : ProgressMessage
	{
		public ProgressMessageTransactionChangeFileProperties(string repositoryFileOrFolder) : base(MessageLevel.Normal)
		{
			_formatString = _indentSpaces + String.Format(Resources.ProgressMessages.GetString("TransactionChangeFileProperties"), repositoryFileOrFolder);
		}
	}
	/// <summary>
	/// Rollback is formatted with the same indent and Normal level as the other operations, so the
	/// message text alone tells it apart from them.
	/// </summary>
	public class ProgressMessageTransactionRollback : ProgressMessage
	{
		public ProgressMessageTransactionRollback(string repositoryFileOrFolder) : base(MessageLevel.Normal)
		{
			_formatString = _indentSpaces + String.Format(Resources.ProgressMessages.GetString("TransactionRollback"), repositoryFileOrFolder);
		}
	}
	/// <summary>
	/// Each key, including these two property-change keys, needs its own entry in ProgressMessages.
	/// When a key is absent, GetString returns null and String.Format then throws
	/// ArgumentNullException during construction.
	/// </summary>
	public class ProgressMessageTransactionChangeExtProperties : ProgressMessage
	{
		public ProgressMessageTransactionChangeExtProperties(string repositoryFileOrFolder) : base(MessageLevel.Normal)
		{
			_formatString = _indentSpaces + String.Format(Resources.ProgressMessages.GetString("TransactionChangeExtProperties"), repositoryFileOrFolder);
		}
	}
}
