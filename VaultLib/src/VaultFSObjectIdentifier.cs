/*
 * A serializable holder for three long numbers, an object-version ID, an object ID and a version,
 * each a read-write property and zero by default.
 */
using System;
using VaultLib;

namespace VaultLib
{
	/// <summary>
	/// Summary description for VaultFSObjectIdentifier.
	/// </summary>
	[Serializable]
	public class VaultFSObjectIdentifier
	{
		#region -- owned methods --
		public VaultFSObjectIdentifier(){}
		/// <summary>
		/// Argument order is object-version ID, then ID, then version; all are long, so a swapped
		/// order still compiles.
		/// </summary>
		public VaultFSObjectIdentifier( long objverid, long id, long version )
		{
			_nObjVerID = objverid;
			_nObjID = id;
			_nObjVersion = version;
		}
		#endregion

		protected long		_nObjVerID	= 0;
		protected long		_nObjID		= 0;
		protected long		_nObjVersion	= 0;
		
		#region -- public properties --
		public long ObjVerID
		{
			set{ _nObjVerID = value; }
			get{ return _nObjVerID; }
		}
		public long ID
		{
			set{ _nObjID = value; }
			get{ return _nObjID; }
		}
		public long Version
		{
			set{ _nObjVersion = value; }
			get{ return _nObjVersion; }
		}

		#endregion
	}
}
