using System;

namespace VaultLib
{
	/// <summary>
	/// Properties of a folder in the repository.
	/// </summary>
	[Serializable]
	public class VaultFolderProperties : VaultObjectProperties
	{
		public VaultFolderProperties()
		{
		}
	}
}
