/*
 * Paired Normal-level messages mark the start and end of disconnecting from a server. Each puts
 * the server name into its own template at construction, and unlike the transaction messages they
 * add no indentation.
 */
using System;
using System.Text;

namespace VaultClientOperationsLib
{
	public class ProgressMessageDisconnectBegin : ProgressMessage
	{
		public ProgressMessageDisconnectBegin(string serverName)
			: base(MessageLevel.Normal)
		{
			_formatString = String.Format(Resources.ProgressMessages.GetString("DisconnectBegin"), serverName);
		}
	}
	public class ProgressMessageDisconnectEnd : ProgressMessage
	{
		public ProgressMessageDisconnectEnd(string serverName)
			: base(MessageLevel.Normal)
		{
			_formatString = String.Format(Resources.ProgressMessages.GetString("DisconnectEnd"), serverName);
		}
	}
}
