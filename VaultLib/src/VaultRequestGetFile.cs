/*
 * Describes a request to fetch one file by object ID and version, with a base version for delta
 * creation and a target version. The constructor stamps the GetFile type. A lower-cased folder
 * path and file name are held for case-insensitive matching, and a hash of that folder path is
 * cached alongside.
 */
using System;

namespace VaultLib
{
	[Serializable()]
	public class VaultRequestGetFile : VaultRequestItem
	{
		protected long _nBaseObjVerID = 0,				// the ObjVerID on which the delta file should be created. When 0, newest file is used (default)
					   _nTargetObjVerID = -1,		// -1 by default when no ObjVerID given
					   _nObjID = 0,				// the ObjID of the file
					   _nVersion = 0;			// the version of the file

		protected String _strSearchFolderPath = null,
						 _strSearchFileName = null;
		protected int _nSearchFolderPathHashCode = 0;

		protected String _strObjIDPath = null;

		//---CTOR------------------------------------------------------------------------------------------------------//
		public VaultRequestGetFile()
		{
			_mtType = VaultRequestType.GetFile;
		}

		//---PROPERTIES------------------------------------------------------------------------------------------------//
		public long BaseObjVerID { get { return _nBaseObjVerID; } set { _nBaseObjVerID = value; } }
		public long TargetObjVerID { get { return _nTargetObjVerID; } set { _nTargetObjVerID = value; } }
		public long ObjID { get { return _nObjID; } set { _nObjID = value; } }
		public long Version { get { return _nVersion; } set { _nVersion = value; } }
		[System.Xml.Serialization.XmlIgnore]
		public String SearchFolderPath { get { return _strSearchFolderPath; } set { _strSearchFolderPath = value.ToLower(); _nSearchFolderPathHashCode = _strSearchFolderPath.GetHashCode(); } }
		[System.Xml.Serialization.XmlIgnore]
		public String SearchFileName { get { return _strSearchFileName; } set { _strSearchFileName = value.ToLower(); } }
		[System.Xml.Serialization.XmlIgnore]
		public int SearchFolderPathHashCode { get { return _nSearchFolderPathHashCode; } }
		[System.Xml.Serialization.XmlIgnore]
		public String ObjIDPath { get { return _strObjIDPath; } set { _strObjIDPath = value; } }
	}
}
