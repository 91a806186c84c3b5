/*
 * Three-valued modified state, with Unknown as the zero default.
 */
namespace DalteNex.VersionControl
{
	public enum ProviderFileModifiedState
	{
		Unknown,
		NotModified,
		Modified
	}
}
