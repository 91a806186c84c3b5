/*
 * Carries one cloaked-folder record: repository, user and object IDs, a cloak hash and the
 * folder's full path, each exposed through a get/set property. The hash is either null or a
 * private buffer of VaultConstants.CONST_MD5_LENGTH bytes that is filled by copying.
 */
using System;

namespace VaultLib
{
    /// <summary>
    /// Summary description for VaultCloakedFolder.
    /// </summary>
	public class VaultCloakedFolder
	{
		protected Int32 _nRepID = 0;
		protected Int32 _nUserID = 0;
		protected Int64 _nObjID = 0;
		protected byte[] _bufCloakHash = null;
		protected String _strFullPath = null;

		public VaultCloakedFolder(){}

		public VaultCloakedFolder(Int32 nRepID, Int32 nUserID, Int64 nObjID, byte[] bufCloakHash, String strFullPath)
		{
			_nRepID = nRepID;
			_nUserID = nUserID;
			_nObjID = nObjID;

			// Copies exactly CONST_MD5_LENGTH bytes. A shorter source array makes Array.Copy throw
			// ArgumentException, and bytes past that length are ignored.
			if(bufCloakHash != null)
			{
				if(_bufCloakHash == null)
				{
					_bufCloakHash = new byte[VaultConstants.CONST_MD5_LENGTH];
				}

				Array.Copy(bufCloakHash, _bufCloakHash, VaultConstants.CONST_MD5_LENGTH);
			}
			else
			{
				_bufCloakHash = null;
			}

			_strFullPath = strFullPath;
		}

		public Int32 RepID
		{
			set
			{
				_nRepID = value;
			}
			get
			{
				return _nRepID;
			}
		}

		public Int32 UserID
		{
			set
			{
				_nUserID = value;
			}
			get
			{
				return _nUserID;
			}
		}

		public Int64 ID
		{
			set
			{
				_nObjID = value;
			}
			get
			{
				return _nObjID;
			}
		}

		public byte[] CloakHash
		{
			set
			{
				if(value != null)
				{
					// An existing buffer is reused, so references taken earlier from the getter
					// see the new bytes.
					if(_bufCloakHash == null)
					{
						_bufCloakHash = new byte[VaultConstants.CONST_MD5_LENGTH];
					}

					Array.Copy(value, _bufCloakHash, VaultConstants.CONST_MD5_LENGTH);
				}
				else
				{
					_bufCloakHash = null;
				}
			}
			get
			{
				// Returns the internal buffer itself, so changing its bytes changes this object's
				// hash.
				return _bufCloakHash;
			}
		}

		public String FullPath
		{
			set
			{
				_strFullPath = value;
			}
			get
			{
				return _strFullPath;
			}
		}
	}
}
