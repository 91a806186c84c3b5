/*
 * Entry kinds, with Unknown as the zero default value.
 */
namespace DalteNex.VersionControl.Subversion
{
	internal enum SvnEntryKind
	{
		Unknown,
		Directory,
		File
	}
}
