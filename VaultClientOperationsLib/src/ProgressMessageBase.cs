using System;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// A message the client library reports while it works. Subclasses set _formatString to the
	/// finished text.
	/// </summary>
	public abstract class ProgressMessage
	{
		public enum MessageLevel { Normal, Warning, Error }

		protected static string _indentSpaces = "    ";
		protected string _formatString = string.Empty;
		private MessageLevel _level;
		private DateTime _when = DateTime.Now;

		public ProgressMessage(MessageLevel level)
		{
			_level = level;
		}

		public MessageLevel Level
		{
			get { return _level; }
		}

		/// <summary>
		/// The time the message was created.
		/// </summary>
		public DateTime When
		{
			get { return _when; }
		}

		public string Message
		{
			get { return _formatString; }
		}
	}

	/// <summary>
	/// A commit problem to show to the user, as ClientInstance.EmitCommitWarning reports it.
	/// </summary>
	public class ProgressMessageCommitWarning : ProgressMessage
	{
		public ProgressMessageCommitWarning(string message, bool isError) : base(isError ? MessageLevel.Error : MessageLevel.Warning)
		{
			_formatString = message;
		}
	}
}
