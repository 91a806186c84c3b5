namespace DalteNex.VersionControl.Perforce
{
	/// <summary>
	/// Contents of a versioned file object
	/// </summary>
	public enum PerforceChunkType
	{
		/// <summary>
		/// Kind of chunk in a file's output.
		/// </summary>
		Error,
		Information,
		Binary,
		Text,
		MarkedSection
	}
}
