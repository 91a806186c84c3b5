namespace VaultClientOperationsLib
{
	/// <summary>
	/// Asks the user what to do when a get would replace an existing file. The application
	/// implements DoPrompt: it may change merge, and clears KeepGoing to stop the remaining files.
	/// </summary>
	public abstract class OverwritePrompt
	{
		protected bool _keepGoing = true;

		public bool KeepGoing
		{
			get { return _keepGoing; }
		}

		/// <summary>
		/// folder is null when diskFile lies outside any working folder; newFile holds the
		/// retrieved contents.
		/// </summary>
		public abstract void DoPrompt(WorkingFolder folder, VaultClientFile file, string diskFile, string newFile, ref MergeType merge);
	}
}
