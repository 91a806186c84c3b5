/*
 * Describes one folder-rights entry: the folder, user and group it applies to, a rights value, and
 * a lookup key built from the user and group IDs. Key is built only when the full constructor runs
 * or CalculateKey is called. The UserID and GroupID setters never rebuild it.
 */
using System;

namespace VaultLib
{
    /// <summary>
    /// Summary description for VaultAceItem.
    /// </summary>
	[Serializable()]
	public class VaultFolderRightsItem
	{
		protected Int64		_nFolderID = 0;
		protected Int32		_nRepID = 0;
		protected Int32		_nUserID = 0;
		protected Int32		_nGroupID = 0;
		protected UInt32	_nFolderRights = 0;
		protected String	_strKey = "";
		protected String	_strName = "";
		protected String	_strPath = "";

		public VaultFolderRightsItem()
		{
		}
	    
		/// <summary>
		/// Builds Key as user ID, a colon, then group ID; for example, user 7 and group 0 give
		/// "7:0". Call it after changing UserID or GroupID, or after the parameterless constructor,
		/// which leaves Key empty.
		/// </summary>
		public void CalculateKey()
		{
			_strKey = _nUserID.ToString() + ":" + _nGroupID.ToString();
		}

		/// <summary>
		/// RepID and Name are not set here and keep their defaults of 0 and an empty string.
		/// </summary>
		public VaultFolderRightsItem(Int64 nFolderID, Int32 nUserID, Int32 nGroupID, UInt32 nFolderRights, String strFolderPath)
		{
			_nFolderID = nFolderID;
			_nUserID = nUserID;
			_nGroupID = nGroupID;
			_strPath = strFolderPath;
			_nFolderRights = nFolderRights;
			_strKey = _nUserID.ToString() + ":" + _nGroupID.ToString();
		}

		#region Public properties

		public Int64 FolderID
		{
			get
			{
				return _nFolderID;
			}
			set
			{
				_nFolderID = value;
			}
		}
		public String Key
		{
			get
			{
				return _strKey;
			}
			set
			{
				_strKey = value;
			}
		}
		public Int32 UserID
		{
			get
			{
				return _nUserID;
			}
			set
			{
				_nUserID = value;
			}
		}
		public Int32 GroupID
		{
			get
			{
				return _nGroupID;
			}
			set
			{
				_nGroupID = value;
			}
		}
		public UInt32 FolderRights
		{
			get
			{
				return _nFolderRights;
			}
			set
			{
				_nFolderRights = value;
			}
		}
		public String Name
		{
			get
			{
				return _strName;
			}
			set
			{
				_strName = value;
			}
		}
		public String Path
		{
			get
			{
				return _strPath;
			}
			set
			{
				_strPath = value;
			}
		}
		public Int32 RepID
		{
			get
			{
				return _nRepID;
			}
			set
			{
				_nRepID = value;
			}
		}
		#endregion
	}
}
