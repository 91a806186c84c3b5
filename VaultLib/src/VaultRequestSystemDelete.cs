/*
 * Serializable request item whose constructor marks it as a SystemDelete request.
 */
using System;

namespace VaultLib
{
	[Serializable()]
	public class VaultRequestSystemDelete : VaultRequestItem
	{
		public VaultRequestSystemDelete()
		{
			_mtType = VaultRequestType.SystemDelete;
		}
	}
}
