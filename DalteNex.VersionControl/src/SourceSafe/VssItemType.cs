/*
 * Item kinds, with NotControlled as the zero default for unset values.
 */
namespace DalteNex.VersionControl.SourceSafe
{
	enum VssItemType
	{
		NotControlled,
		Directory,
		TextFile,
		BinaryFile,
	}
}
