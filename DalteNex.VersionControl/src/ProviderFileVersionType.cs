/*
 * Kinds of version change, with Unknown as the zero default.
 */
namespace DalteNex.VersionControl
{
	public enum ProviderFileVersionType
	{
		Unknown,
		Add,
		Delete,
		Edit,
		Branch,
		Integrate,
		NoChange
	}
}
