using VaultLib;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// The server's options for the active repository, as the client reads them.
	/// </summary>
	public class VaultClientRepositoryOptions
	{
		private VaultRepositoryOptions _options;

		public VaultClientRepositoryOptions(VaultRepositoryOptions options)
		{
			_options = options;
		}

		/// <summary>
		/// The largest request the server accepts; 0 or less means no limit.
		/// </summary>
		public long MaxRequestLengthBytes
		{
			get { return _options.MaxRequestLengthBytes; }
		}

		public bool ExpandKeywords
		{
			get { return _options.ExpandKeywords; }
		}

		public KeywordFile[] KeywordExpansionInfo
		{
			get { return _options.KeywordExpansionInfo; }
		}

		public string[] MergeableFileExtensions
		{
			get { return _options.MergeableFileExtensions; }
		}
	}
}
