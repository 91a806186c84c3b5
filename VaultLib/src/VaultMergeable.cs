namespace VaultLib
{
	/// <remarks>
	/// The VaultMergeable class provides a constant definition for setting
	/// the binaryMergeable on a folder.  The "binaryMergeable" property
	/// can have 3 values, VaultMergeable.UseSystemDefault (-1), VaultMergeable.Binary (0), and VaultMergeable.Mergeable (1).
	/// Typically, all files in a repository are given the same value as the 
	/// Repository's "binaryMergeable" attribute on the root folder.  However,
	/// a subfolder may have VaultMergeable.UseSystemDefault (-1) in which case all files
	/// inherit the "closest" non-VaultMergeable.UseSystemDefault (-1) property on an ancestor.
	/// If the folder has binaryMergeable set to VaultMergeable.Binary (0), then
	/// all files in that folder are binary, and custom merge utilities
	/// are not invoked during the merge process.
	/// </remarks>
	public class VaultMergeable
	{
		/// <summary>
		/// Root folders that use the repository default for this setting will 
		/// use value of Vault.RepositoryXOPBinaryMergeable.
		/// </summary>
		public const int UseSystemDefault = -1;
		/// <summary>
		/// Binary files are not passed to custom merge utilities during a merge.
		/// </summary>
		public const int Binary = 0;
		/// <summary>
		/// UseSystemDefault (-1) sits outside this 0/1 pair, so code that treats the value as a
		/// bool would misread an inherited setting.
		/// </summary>
		public const int Mergeable = 1;
		
	}
}
