/*
 * Branch request; its constructor sets ShareBranch after VaultRequestBranch's constructor runs.
 */
using System;

namespace VaultLib
{
	[Serializable()]
	public class VaultRequestShareBranch : VaultRequestBranch
	{
		public VaultRequestShareBranch()
		{
			_mtType = VaultRequestType.ShareBranch;
		}
	}
}
