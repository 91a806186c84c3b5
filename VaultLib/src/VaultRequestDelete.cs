/*
 * Serializable request item whose constructor marks it as a Delete request.
 */
using System;

namespace VaultLib
{
	[Serializable()]
	public class VaultRequestDelete : VaultRequestItem
	{
		public VaultRequestDelete()
		{
			_mtType = VaultRequestType.Delete;
		}
	}
}
