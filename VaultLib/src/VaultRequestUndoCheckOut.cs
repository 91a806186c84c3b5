/*
 * Carries an undo-checkout request: an object ID, 0 until set, and the requesting host name. The
 * VaultServerReleaseLock constructor that takes this request copies both, together with its search
 * item path.
 */
using System;

namespace VaultLib
{
	[Serializable()]
	public class VaultRequestUndoCheckOut : VaultRequestItem
	{
		protected long _nObjID = 0;
		protected String _strHostname = null;	// hostname of machine that requested the undo checkout

		public VaultRequestUndoCheckOut()
		{
			_mtType = VaultRequestType.UndoCheckOut;
		}
		//---PROPERTIES------------------------------------------------------------------------------------------------//
		public long ID { get { return _nObjID; } set { _nObjID = value; } }
		public String Hostname { get { return _strHostname; } set { _strHostname = value; } }
	}
}
