using System.IO;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// A Provider that can be configured on demand by specifying just a local path to a resource
	/// </summary>
	public interface IProviderLocalDriven : IProvider
	{
		/// <summary>
		/// Create a connection parameters object based on the provided directory
		/// </summary>
		/// <param name="dir">Location on disk to base the connection around</param>
		/// <returns>A provider connection string, if the path was valid (otherwise null)</returns>
		IProviderConnectionParameters ConnectionFromDirectory(DirectoryInfo dir);

		/// <summary>
		/// Normalizes a server path produced by mapping a local path.
		/// </summary>
		string CleanMappedServerPath(string mappedServerPath);
	}
}
