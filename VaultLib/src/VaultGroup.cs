using System;
using System.Xml.Serialization;

namespace VaultLib
{
	/// <summary>
	/// VaultGroup represents a group. It mimics the database entity but is also a
	/// master-detail relationship between a group and the users in that group. It serializes
	/// via XML and is naturally passed along as an XML object.
	/// </summary>
	[Serializable]
	public class VaultGroup
	{
		/// <summary>
		/// XmlSerializer needs this public parameterless constructor to rebuild a group from XML.
		/// </summary>
		public VaultGroup()
		{
		}
		/// <summary>
		/// The member and rights arrays are stored as given, not copied.
		/// </summary>
		public VaultGroup(int GroupID, string Name, string Description, VaultUser[] GroupMembers,
			VaultFolderRightsItem[] FolderRights)
		{
			_nGroupID=GroupID;
			_strName=Name;
			_strDescription=Description;
			_vGroupMembers=GroupMembers;
			_vFolderRights=FolderRights;
		}
		/// <summary>
		/// GroupMembers and FolderRights stay null with this constructor.
		/// </summary>
		public VaultGroup(int GroupID, string Name, string Description)
		{
			_nGroupID=GroupID;
			_strName=Name;
			_strDescription=Description;
		}

		public int GroupID
		{
			get {return _nGroupID;}
			set {_nGroupID = value;}
		}

		public string Name
		{
			get {return _strName;}
			set {_strName = value;}
		}
		public string Description
		{
			get {return _strDescription;}
			set {_strDescription = value;}
		}

		public VaultUser[] GroupMembers
		{
			get {return _vGroupMembers;}
			set {_vGroupMembers = value;}
		}
		public VaultFolderRightsItem[] FolderRights
		{
			get {return _vFolderRights;}
			set {_vFolderRights = value;}
		}

		/// <summary>
		/// No field has an initializer, so a new group has GroupID 0 and null strings and arrays.
		/// </summary>
		protected int _nGroupID;
		protected string _strName;
		protected string _strDescription;
		protected VaultUser[] _vGroupMembers;
		protected VaultFolderRightsItem[] _vFolderRights;
	}
}
