using System;

namespace VaultLib
{
	/// <summary>
	/// Summary description for VaultCheckOutUser.
	/// This is the only class type used in the response to RITYPE_CHECKOUT_LIST requests
	/// </summary>
	/// 

	// The CheckOutUser and Release classes are the same except for one minor variation:
	// CheckOutUser	 - LockedWhen is an actual date/time in ticks
	// Release	 - LockedWhen is a reference number, there is no LockType

	[Serializable]
    public class VaultCheckOutUser
	{
		protected const byte _bSingleFileCheckOutType = 3;

		public VaultCheckOutUser(string strName, byte bLockType,  VaultDateTime dtLockedWhen,
			long nFolderObjID, long nObjVersion, string strRepPath, string strLocalPath,
			string strHostname, string strComment, string strMiscInfo)
		{
			_strName = strName;
			SetLockType(bLockType);		// we do not want to send the single file checkout type to the SOAP API
			_dtLockedWhen = dtLockedWhen;
			_nFolderObjID = nFolderObjID;
			_nObjVersion = nObjVersion;
			_strRepPath = strRepPath;
			_strLocalPath = strLocalPath;
			_strHostname = strHostname;
			_strComment = strComment;
			_strMiscInfo = strMiscInfo;
		}

		/// <summary>
		/// Required for deserialization; all strings stay null, LockType stays 0, and LockedWhen
		/// has no initializer.
		/// </summary>
		public VaultCheckOutUser()
		{
			;
		}

		/// <summary>
		/// Both the constructor and the LockType setter go through here, so within this class
		/// LockType never reads back 3; that also covers values set by the XML deserializer.
		/// </summary>
		protected void SetLockType(byte bLockType)
		{
			// Single file checkouts on the server tagged as 3, but Auto also!
			if (bLockType == _bSingleFileCheckOutType)
				_bLockType = 2;
			else
				_bLockType = bLockType;
		}

		public string Name
		{
			set
			{
				_strName = value;
			}
			get
			{
				return _strName;
			}
		}

		/// <summary>
		/// Setting 3 and reading back gives 2; assigning _bLockType directly would skip the
		/// mapping.
		/// </summary>
		public byte LockType
		{
			set
			{
				SetLockType(value);
			}
			get
			{
				return _bLockType;
			}
		}

		public VaultDateTime LockedWhen
		{
			set
			{
				_dtLockedWhen = value;
			}
			get
			{
				return _dtLockedWhen;
			}
		}

		public long FolderID
		{
			set
			{
				_nFolderObjID = value;
			}
			get
			{
				return _nFolderObjID;
			}
		}

		public long Version
		{
			set 
			{
				_nObjVersion = value;
			}
			get
			{
				return _nObjVersion;
			}
		}
	
		public string RepPath
		{
			set
			{
				_strRepPath = value;
			}
			get
			{
				return _strRepPath;
			}
		}

		public string LocalPath
		{
			set
			{
				_strLocalPath = value;
			}
			get
			{
				return _strLocalPath;
			}
		}

		public string Hostname
		{
			set
			{
				_strHostname = value;
			}
			get
			{
				return _strHostname;
			}
		}		

		public string Comment
		{
			set
			{
				_strComment = value;
			}
			get
			{
				return _strComment;
			}
		}

		public string MiscInfo
		{
			set
			{
				_strMiscInfo = value;
			}
			get
			{
				return _strMiscInfo;
			}
		}

		protected string _strName = null;
		protected byte _bLockType = 0;
		protected long _nFolderObjID = 0;	// The object id of the folder the file resides in
		protected long _nObjVersion = 0;	// The version of the object
		protected string _strRepPath = null;
		protected string _strLocalPath = null;
		protected string _strHostname = null;
		protected VaultDateTime _dtLockedWhen;
		protected string _strComment = null;
		protected string _strMiscInfo = null;
	}

	[Serializable]
    public class VaultCheckOutRelease
	{
		/// <summary>
		/// Needed for deserialization; the fields stay at their defaults until the setters run.
		/// </summary>
		public VaultCheckOutRelease()
		{
			;
		}

		/// <summary>
		/// Takes no version or lock type. ID is the object ID, unlike VaultCheckOutUser, which
		/// keeps the folder's object ID.
		/// </summary>
		public VaultCheckOutRelease(long nObjID, VaultDateTime dtLockedWhen, string strLogin, string strHostname, string strRepPath)
		{
			_nObjID = nObjID;
			_dtLockedWhen = dtLockedWhen;
			_strLogin = strLogin;
			_strHostname = strHostname;
			_strRepPath = strRepPath;
		}

		public long ID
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

		public string Login
		{
			set
			{
				_strLogin = value;
			}
			get
			{
				return _strLogin;
			}
		}

		public string Hostname
		{
			set
			{
				_strHostname = value;
			}
			get 
			{
				return _strHostname;
			}
		}

		/// <summary>
		/// Same type as VaultCheckOutUser.LockedWhen, but per the class note it carries a reference
		/// number here, so do not compare it with a checkout date.
		/// </summary>
		public VaultDateTime LockedWhen
		{
			set
			{
				_dtLockedWhen = value;
			}
			get
			{
				return _dtLockedWhen;
			}
		}


		public string RepPath
		{
			set
			{
				_strRepPath = value;
			}
			get
			{
				return _strRepPath;
			}
		}


		protected long _nObjID = 0;
		protected VaultDateTime _dtLockedWhen;
		protected string _strLogin = null;
		protected string _strHostname = null;
		protected string _strRepPath = null;
	}
}
