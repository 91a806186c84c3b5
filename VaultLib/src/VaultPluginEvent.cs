namespace VaultLib
{
	/// <remarks>
	/// VaultPluginEvent provides constants that determine which 'checkpoints'
	/// the server will publish an event at.  The goal is to provide "publish-time"
	/// functionality for files, to interface to the repository's caming/classification
	/// mechanisms.  By specifying the appropriate flag, the server will publish the
	/// event after the checkpoint has been successfully negotiated.  For example,
	/// all logins are authenticated with the server authentication system.  Successful
	/// login requests will result in an event being published if the server has been
	/// started with VaultPluginEvent.LoginEvent.  If a login fails, because of an incorrect
	/// username and password or an incorrect IP Address, no event will be published.
	/// </remarks>
	public class VaultPluginEvent
	{
		/// <summary>
		/// Bit flags that are OR'ed together, and an event is published only after its checkpoint
		/// succeeds.
		/// </summary>
		public const int LoginEvent = 0x00000001;   // Set this flag to process login requests.
		public const int LogoutEvent = 0x00000002;  // Set this flag to process logout requests.
		public const int BeginTxEvent = 0x00000004;  // Set this flag to process BeginTx requests.
		public const int EndTxEvent = 0x00000008;  // Set this flag to process EndTx requests.
	}
}
