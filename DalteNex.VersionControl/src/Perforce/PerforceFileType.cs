namespace DalteNex.VersionControl.Perforce
{
	/// <summary>
	/// Summary description for PerforceFileType.
	/// </summary>
	enum PerforceFileType
	{
		/// <summary>
		/// Content type of a Perforce file.
		/// </summary>
		Unknown,
		Text,
		Binary,
		Symlink,
		Apple,
		Resource,
		Unicode,
	}
}
