/*
 * FrozenFile saves this state by name and reads unparseable names as Unknown.
 */
namespace DalteNex.VersionControl
{
	public enum ProviderFileState
	{
		Unknown,
		Normal,
		Adding,
		Deleting
	}
}
