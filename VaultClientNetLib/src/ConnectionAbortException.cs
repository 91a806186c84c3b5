using System;

namespace VaultClientNetLib {
	/// <summary>
	/// Thrown by VaultConnection.TestAbort and the transfers that call it once Abort was requested.
	/// </summary>
	public class ConnectionAbortException : Exception {
		public ConnectionAbortException() : base(Resources.ExceptionStrings.GetString("ConnectionAborted")) {
		}
	}
}
