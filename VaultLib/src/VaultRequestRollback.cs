/*
 * Carries a rollback request: the inherited item path plus one object version ID, which stays 0
 * until set. The constructor stamps the Rollback type code.
 */
using System;

namespace VaultLib
{
	[Serializable()]
	public class VaultRequestRollback : VaultRequestItem
	{
		protected long _nObjVerID = 0;

		//---CTOR------------------------------------------------------------------------------------------------------//
		public VaultRequestRollback()
		{
			_mtType = VaultRequestType.Rollback;
		}

		//---Properties------------------------------------------------------------------------------------------------//
		public long ObjVerID { get { return _nObjVerID; } set { _nObjVerID = value; } }
	}
}
