namespace DalteNex.VersionControl
{
	/// <summary>
	/// File contents can be retrieved into memory directly
	/// </summary>
	public interface IProviderFileVersionLoadDirect
	{
		/// <summary>
		/// Returns the whole content of one version in memory.
		/// </summary>
		byte[] LoadVersionDirect(IProviderFileVersionNumber version);
	}
}
