using System;

namespace VaultLib
{
	[Serializable()]
	public class VaultRequestCheckIn : VaultRequestAddFile
	{
		protected long _nObjID = 0,
					   _nObjVerID = 0;

		protected bool _bKeepCheckedOut = false;	// check in and keep checked out (force lock of version) - don't forget to release the lock again!!!
		protected String _strNewFullDelta = null;	// if the client has to create a full delta:

													// the client has to check the file size after upload and check against localfilelength. If equal, the request will be deleted, 
													// only the temporary file deleted without modifying the file in the repository. If differing, it will be triggered to create
													// a new delta file for the uploaded file AFTER the file has been checked in.

		public VaultRequestCheckIn()
		{
			// Runs after the add-file constructor, so a check-in carries type 1, not 3.
			_mtType = VaultRequestType.CheckIn;
		}
		//---PROPERTIES------------------------------------------------------------------------------------------------//
		public bool KeepCheckedOut { get { return _bKeepCheckedOut; } set { _bKeepCheckedOut = value; } }
		public long ID { get { return _nObjID; } set { _nObjID = value; } }
		public long ObjVerID { get { return _nObjVerID; } set { _nObjVerID = value; } }
		/// <summary>
		/// Not serialized, so only the side that set it sees the name.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public String NewFullDeltaFileName { get { return _strNewFullDelta; } set { _strNewFullDelta = value; } }
	}

	[Serializable()]
	public class VaultServerReleaseLock
	{
		protected long _nObjID = 0;
		protected String _strSearchItemPath = null;
		protected String _strHostname = null;

		/// <summary>
		/// A check-in carries no host of its own, so the caller supplies it. Values are copied
		/// here, and later changes to the request do not reach this object.
		/// </summary>
		public VaultServerReleaseLock(VaultRequestCheckIn vrci, string hostname)
		{
			_nObjID = vrci.ID;
			_strSearchItemPath = vrci.SearchItemPath;
			_strHostname = hostname;
		}

		public VaultServerReleaseLock(VaultRequestUndoCheckOut vruco)
		{
			_nObjID = vruco.ID;
			_strSearchItemPath = vruco.SearchItemPath;
			_strHostname = vruco.Hostname;
		}
		//---PROPERTIES------------------------------------------------------------------------------------------------//
		public long ID { get { return _nObjID; } }
		public String SearchItemPath { get { return _strSearchItemPath; } }
		public String Hostname { get { return _strHostname; } }
	}
}
