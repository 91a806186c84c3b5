/*
 * Grades of version control need, from 0 (must have) to 3.
 */
namespace DalteNex.Util
{
	/// <summary>
	/// How strongly version control is required.
	/// </summary>
	public enum VersionControlRequirements
	{
		MustHave = 0,
		NiceToHave = 1,
		NotNecessary = 2,
		NeverHave = 3
	}
}
