namespace DalteNex.VersionControl
{
	/// <summary>
	/// An enumeration of file types that a provider can report about a file
	/// </summary>
	public enum ProviderFileType
	{
		Unknown,
		/// <summary>
		/// Not the same as NotControlled: here the path is known to the server or branch but the
		/// file is absent.
		/// </summary>
		NotExist,		// the file is checked out and was deleted, or the file doesn't exist anymore, doesn't exist in the repository or side of the branch we are trying to integrate (hence doesn't exist)
		NotControlled,	// the file is not added to the server
		Local,			// a local file only
		DirectoryEmpty,	// directory with nothing in it
		Directory,		// directory
		Binary,			// binary
		Text,			// text
		BinaryFileHuge,	// binary too big to handle as content (ranks above every other type)
	}
}
