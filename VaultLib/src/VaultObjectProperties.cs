using System;
using System.Xml.Serialization;

namespace VaultLib
{
	/// <summary>
	/// VaultObjectProperties is the base class for some objects that contain data
	/// for objects in the vault system.
	/// </summary>
	/// 
	[XmlInclude(typeof(VaultFolderProperties))]
	[XmlInclude(typeof(VaultFileProperties))]
	[Serializable]
	public abstract class VaultObjectProperties
	{

		//Constructors
		public VaultObjectProperties()
		{
		}

		/// <summary>
		/// Only ID, ObjVerID and LabeledOrigin are set here. The remaining fields keep their
		/// defaults.
		/// </summary>
		public VaultObjectProperties(long nID, long nObjVerID, string strLabeledOrigin) 
		{
			_nObjID = nID;
			_nObjVerID = nObjVerID;
			_strLabeledOrigin = strLabeledOrigin;
		}

		//
		// public accessors
		//
		public VaultDateTime CheckinDate
		{
			get {return _checkinDate;}
			set {_checkinDate = value;}
		}

		public long ID
		{
			get {return _nObjID;}
			set {_nObjID = value;}
		}

		public long ObjVerID
		{
			get {return _nObjVerID;}
			set {_nObjVerID = value;}
		}

		public string Comment
		{
			get {return _strComment;}
			set {_strComment = value;}
		}

		public VaultDateTime ModDate
		{
			get {return _modDate;}
			set {_modDate = value;}
		}

		public long LatestVersion
		{
			get {return _nLatestVersion;}
			set {_nLatestVersion = value;}
		}

		public string [] SharedPaths
		{
			get {return _arSharedPaths;}
			set {_arSharedPaths = value;}
		}

		public string LabeledOrigin
		{
			get {return _strLabeledOrigin;}
			set {_strLabeledOrigin = value;}
		}

		#region protected data

		// used to serialize the information
		protected long _nObjID; // item Object ID
		protected long _nObjVerID; // item Object Verion ID
		protected string _strComment;
		/// <summary>
		/// The dates have no initializer, so unlike the history items they do not start at
		/// VaultDate.EmptyDate().
		/// </summary>
		protected VaultDateTime _modDate;
		protected VaultDateTime _checkinDate;
		protected long _nLatestVersion;

		// array of shared paths to this file
		protected string[] _arSharedPaths = null;
		/// <summary>
		/// SharedPaths and LabeledOrigin are null until set. The SharedPaths getter hands out the
		/// array itself, not a copy.
		/// </summary>
		protected string _strLabeledOrigin = null;
		#endregion protected data
	}
}
