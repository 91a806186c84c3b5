/*
 * Holds two serializable data classes. VaultTransactionHistoryItem carries an object ID, version,
 * object-version ID, a type byte and two strings, all behind plain get/set properties.
 * VaultFolderExportTxInfo describes one transaction by ID, user, begin and end times, login and an
 * array of object identifiers. GetFSObjectHash turns that array into a dictionary keyed by each
 * identifier's ID.
 */
namespace VaultLib
{
	using System;
	using System.Xml.Serialization;
	using System.Collections.Specialized;

	[System.Serializable]
	public class VaultTransactionHistoryItem
	{
		/// <summary>
		/// ID maps to _nObjID and Version to _nObjVersion. The two string fields start as null, not
		/// empty.
		/// </summary>
		protected long					_nObjID = 0;
		protected long					_nObjVersion = 0;
		protected long					_nObjVerID = 0;
		protected byte					_nHistItemType = 0;
		protected string				_strMisc1 = null;
		protected string				_strMisc2 = null;

		//////////////////////////////////////////////////////////////
		public long ID
		{
			get { return _nObjID; }
			set { _nObjID = value; }
		}
		//////////////////////////////////////////////////////////////
		public long Version
		{
			get { return _nObjVersion; }
			set { _nObjVersion = value; }
		}
		//////////////////////////////////////////////////////////////
		public long ObjVerID
		{
			get { return _nObjVerID; }
			set { _nObjVerID = value; }
		}
		//////////////////////////////////////////////////////////////
		public byte HistItemType
		{
			get { return _nHistItemType; }
			set { _nHistItemType = value; }
		}
		//////////////////////////////////////////////////////////////
		public string Misc1
		{
			get { return _strMisc1; }
			set { _strMisc1 = value; }
		}
		//////////////////////////////////////////////////////////////
		public string Misc2
		{
			get { return _strMisc2; }
			set { _strMisc2 = value; }
		}
	}

	[System.Serializable]
	public class VaultFolderExportTxInfo
	{
		private long _nTxID = 0;
		public long TxID
		{
			get { return _nTxID; }
			set { _nTxID = value; }
		}
		//////////////////////////////////////////////////////////
		private int _nUserID = 0;
		public int UserID
		{
			get { return _nUserID; }
			set { _nUserID = value; }
		}
		//////////////////////////////////////////////////////////
		private VaultDateTime _dtTxBegin = VaultDate.EmptyDate();
		public VaultDateTime TxBegin
		{
			get { return _dtTxBegin; }
			set { _dtTxBegin = value; }
		}
		//////////////////////////////////////////////////////////
		private VaultDateTime _dtTxEnd = VaultDate.EmptyDate();
		public VaultDateTime TxEnd
		{
			get { return _dtTxEnd; }
			set { _dtTxEnd = value; }
		}
		//////////////////////////////////////////////////////////
		private string _strUserLogin = string.Empty;
		public string UserLogin
		{
			get { return _strUserLogin; }
			set { _strUserLogin = value; }
		}
		//////////////////////////////////////////////////////////
		private VaultFSObjectIdentifier[] _arObjects = null;
		public VaultFSObjectIdentifier[] FSObjects
		{
			get { return _arObjects; }
			set { _arObjects = value; }
		}
		//////////////////////////////////////////////////////////
		/// <summary>
		/// Create an object hash from the FSObjectIdentifier list. For internal use only
		/// </summary>
		/// <returns></returns>
		public HybridDictionary GetFSObjectHash()
		{
			// Stays null when no array is set, so callers must check the result before use.
			HybridDictionary hash = null;
			if (_arObjects != null)
			{
				hash = new HybridDictionary(_arObjects.Length);
				foreach (VaultFSObjectIdentifier vfsoi in _arObjects)
				{
					// Assigning by indexer means a repeated ID keeps the last identifier seen
					// rather than throwing as Add would. Two entries with ID 5 leave only the
					// second in the dictionary.
					hash[vfsoi.ID] = vfsoi;
				}
			}
			return hash;
		}
	}
}
