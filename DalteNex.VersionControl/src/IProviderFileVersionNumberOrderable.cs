using System;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// A version number that its IProviderFile can put in order (IProviderFile.CompareVersions)
	/// </summary>
	public interface IProviderFileVersionNumberOrderable : IProviderFileVersionNumber
	{
	}
}
