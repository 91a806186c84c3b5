/*
 * Release stages numbered in order from Alpha 0 to Final 2.
 */
namespace DalteNex.Util
{
	/// <summary>
	/// Release stage of a version.
	/// </summary>
	public enum VersionStage
	{
		Alpha = 0,
		Beta = 1,
		Final = 2
	}
}
