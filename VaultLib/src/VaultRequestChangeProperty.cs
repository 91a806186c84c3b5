/*
 * Serializable request item; its constructor sets the type to PropertyChanged.
 */
using System;

namespace VaultLib
{
	[Serializable()]
	public class VaultRequestChangeProperty : VaultRequestItem
	{
		public VaultRequestChangeProperty()
		{
			_mtType = VaultRequestType.PropertyChanged;
		}
	}
}
