namespace DalteNex.VersionControl.Vault31
{
	/// <summary>
	/// File was a folder in the repository.
	/// </summary>
	internal class VaultNotFileException: VaultFileDoesNotExistException
	{
		/// <summary>
		/// Derives from the does-not-exist exception, so handlers for that type also catch this
		/// case.
		/// </summary>
		public VaultNotFileException(string path): base("Expect file but found directory:\n\n" + path, path)
		{
		}
	}
}
