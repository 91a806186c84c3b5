/*
 * Serializable request item whose constructor marks it as an AddFolder request.
 */
using System;

namespace VaultLib
{
	[Serializable()]
	public class VaultRequestAddFolder : VaultRequestItem
	{
		public VaultRequestAddFolder()
		{
			_mtType = VaultRequestType.AddFolder;
		}
	}
}
