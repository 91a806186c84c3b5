/*
 * Serializable request item whose constructor marks it as an Undelete request.
 */
using System;

namespace VaultLib
{
	[Serializable()]
	public class VaultRequestUndelete : VaultRequestItem
	{
		public VaultRequestUndelete()
		{
			_mtType = VaultRequestType.Undelete;
		}
	}
}
