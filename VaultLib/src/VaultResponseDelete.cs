/*
 * Response to a delete that carries a deletion ID, 0 unless given. The two-argument constructor
 * passes the status to the base response and stores the ID.
 */
using System;

namespace VaultLib
{
	[Serializable()]
	public class VaultResponseDelete : VaultResponseItem
	{
		protected long _nDeletionID = 0;

		//---CTOR------------------------------------------------------------------------------------------------------//
		public VaultResponseDelete() { }
		public VaultResponseDelete(int nStatus, long nDeletionID) : base(nStatus) { _nDeletionID = nDeletionID; }

		//---PROPRTIES-------------------------------------------------------------------------------------------------//
		public long DeletionID { get { return _nDeletionID; } set { _nDeletionID = value; } }
	}
}
