namespace VaultLib
{
	/// <remarks>
	/// VaultTxAction provides constants for the VaultTxAction methods, Abort and Commit.
	/// If a user is processing multiple items at once, and he or she wants to cancel the entire
	/// operation, calling BeginTx(), and then AbortTx- even after multiple calls to check-in
	/// or check-out methods, should return the folders back to their original state.
	/// </remarks>
	public class VaultTxAction
	{
		/// <summary>
		/// Aborts a transaction
		/// </summary>
		public const int Abort = 0;
		/// <summary>
		/// Commits a transaction.
		/// </summary>
		public const int Commit = 1;
	}
}
