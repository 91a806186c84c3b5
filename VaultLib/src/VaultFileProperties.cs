using System;

namespace VaultLib
{
	/// <summary>
	/// Properties of a file in the repository.
	/// </summary>
	[Serializable]
	public class VaultFileProperties : VaultObjectProperties
	{
		public VaultFileProperties()
		{
		}
	}
}
