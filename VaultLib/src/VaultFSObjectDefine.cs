/*
 * Ushort type values telling a folder (0x0001) from a file (0x0002).
 */
namespace VaultLib
{
	/// <remarks>
	/// VaultFSObjectDefine
	/// </remarks>
	public class VaultFSObjectDefine
	{
		public const ushort TypeFolder = 0x0001;
		public const ushort TypeFile =   0x0002;
	}
}
