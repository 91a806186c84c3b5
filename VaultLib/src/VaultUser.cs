/*
 * Carries one user account's data: ID, login, display name, password, email, description, active
 * flag, status, default rights, folder-rights entries, group memberships and authentication type.
 * The class only stores values. Each property reads or writes its field directly, and the array
 * properties return the same arrays that were passed in, not copies.
 */
using System;

namespace VaultLib
{
    /// <summary>
    /// Summary description for VaultUser.
    /// </summary>
	[Serializable()]
	public class VaultUser
	{
		protected Int32 _nUserID;
		protected String _strLogin;
		protected String _strName;
		protected String _strPassword;
		protected String _strEmail;
		protected String _strDescription;
		protected Boolean _bActive;
		protected Int32 _nStatus;
		protected UInt32 _nDefaultRights;
		protected VaultFolderRightsItem[] _vFolderRights;
		protected VaultGroup[] _vBelongToGroups;
		/// <summary>
		/// Defaults to UserAuthType.Vault; only the full constructor or a direct assignment changes
		/// it.
		/// </summary>
		public UserAuthType AuthType = UserAuthType.Vault;

		public VaultUser()
		{}
	    
		/// <summary>
		/// Sets only the ID, login, default rights and status. The other strings and both arrays
		/// stay null, and isActive stays false.
		/// </summary>
		public VaultUser(Int32 nUserID, String strLogin, UInt32 nDefaultRights, Int32 nStatus)
		{
			_nUserID = nUserID;
			_strLogin = strLogin;
			_nDefaultRights = nDefaultRights;
			_nStatus = nStatus;
		}
	    
		public VaultUser(Int32 nUserID, String strLogin, String strName, String strPassword, String strEmail, 
			String strDescription, Boolean bActive, Int32 nStatus, UInt32 nDefaultRights, 
			VaultFolderRightsItem[] vFolderRights, VaultGroup[] vBelongToGroups, UserAuthType authType)
		{
			_nUserID = nUserID;
			_strLogin = strLogin;
			_strName = strName;
			_strPassword = strPassword;
			_strEmail = strEmail;
			_strDescription = strDescription;
			_bActive = bActive;
			_nStatus = nStatus;
			_nDefaultRights = nDefaultRights;
			// Both arrays are stored by reference, so later changes the caller makes to them show
			// through FolderRights and BelongToGroups.
			_vFolderRights = vFolderRights;
			_vBelongToGroups = vBelongToGroups;
			AuthType = authType;
		}

		#region Public properties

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
		public String Login
		{
			get
			{
				return _strLogin;
			}
			set
			{
				_strLogin = value;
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
		public String Password
		{
			get
			{
				return _strPassword;
			}
			set
			{
				_strPassword = value;
			}
		}
		public String Email
		{
			get
			{
				return _strEmail;
			}
			set
			{
				_strEmail = value;
			}
		}
		public String Description
		{
			get
			{
				return _strDescription;
			}
			set
			{
				_strDescription = value;
			}
		}
		public Boolean isActive
		{
			get
			{
				return _bActive;
			}
			set
			{
				_bActive = value;
			}
		}
		public Int32 Status
		{
			get
			{
				return _nStatus;
			}
			set
			{
				_nStatus = value;
			}
		}
		public UInt32 DefaultRights
		{
			get
			{
				return _nDefaultRights;
			}
			set
			{
				_nDefaultRights = value;
			}
		}
		public VaultFolderRightsItem[] FolderRights
		{
			get
			{
				return _vFolderRights;
			}
			set
			{
				_vFolderRights = value;
			}
		}
		public VaultGroup[] BelongToGroups
		{
			get
			{
				return _vBelongToGroups;
			}
			set
			{
				_vBelongToGroups = value;
			}
		}

		#endregion
    }
}
