/*
 * Serializable request item whose constructor marks it as an Obliterate request.
 */
using System;

namespace VaultLib
{
	[Serializable()]
	public class VaultRequestObliterate : VaultRequestItem
	{
		public VaultRequestObliterate()
		{
			_mtType = VaultRequestType.Obliterate;
		}
	}
}
