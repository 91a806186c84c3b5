using System;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// Version content can be retrieved without actually having to store the contents in memory
	/// </summary>
	public interface IProviderFileVersionLength
	{
		/// <summary>
		/// The length of the content (-1 if the file is binary)
		/// </summary>
		/// <param name="version"></param>
		/// <returns></returns>
		long GetContentSize(ProviderFileVersion version);
	}
}
