/*
 * Builds an Error-level message saying bugs could not be updated, with the bugIDs string formatted
 * unindented into the template.
 */
using System;
using System.Text;

namespace VaultClientOperationsLib
{
	public class ProgressMessageBugUpdateFailed : ProgressMessage
	{
		public ProgressMessageBugUpdateFailed(string bugIDs) : base(MessageLevel.Error)
		{
			_formatString = String.Format(Resources.ProgressMessages.GetString("UnableToUpdateBug"), bugIDs);
		}
	}
}
