/*
 * Carries a check-out request: a check-out type byte (1 unless set), an optional target version
 * ID, a free-form info string, a local path and the requesting host name. The constructor fixes
 * the request type to CheckOut. None of these strings is lower-cased or mirrored into a search
 * copy.
 */
using System;

namespace VaultLib
{
	[Serializable()]
	public class VaultRequestCheckOut : VaultRequestItem
	{
		protected byte _nCheckOutType = 1;	// checkout type
		protected long _nTargetObjVerID = -1;		// -1 by default when no ObjVerID given
		protected String _strMiscInfo = null,		// miscellaneous field that can contain any type of info
						 _strLocalPath = null,
						 _strHostname = null;
		
		//---CTOR------------------------------------------------------------------------------------------------------//
		public VaultRequestCheckOut()
		{
			_mtType = VaultRequestType.CheckOut;
		}
		//---PROPERTIES------------------------------------------------------------------------------------------------//
		public byte CheckOutType { get { return _nCheckOutType; } set { _nCheckOutType = value; } }
		public long TargetObjVerID { get { return _nTargetObjVerID; } set { _nTargetObjVerID = value; } }
		public String MiscInfo { get { return _strMiscInfo; } set { _strMiscInfo = value; } }
		public String LocalPath { get { return _strLocalPath; } set { _strLocalPath = value; } }
		public String Hostname { get { return _strHostname; } set { _strHostname = value; } }
	}
}
