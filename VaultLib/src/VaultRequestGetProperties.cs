/*
 * Serializable request item for reading properties; its constructor is empty.
 */
using System;

namespace VaultLib
{
	[Serializable()]
	public class VaultRequestGetProperties : VaultRequestItem
	{
		public VaultRequestGetProperties()
		{
		}
	}
}
