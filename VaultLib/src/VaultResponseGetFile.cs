/*
 * Response to a file fetch. It carries a token, file length and CRC, modification and last
 * check-in dates, object ID, version ID and version, and an end-of-line code. For delta transfers
 * it also carries the delta length and the length of the delta info IDs. Each constructor gives
 * the token a fresh random GUID string, which a deserialized value replaces.
 */
using System;

namespace VaultLib
{
	[Serializable()]
	public class VaultResponseGetFile : VaultResponseItem
	{
		protected String _strFileToken;
		/// <summary>
		/// Both dates stay null until set, so readers must check them before use.
		/// </summary>
		protected VaultDateTime _dtModifiedDate,	// last modified date of file
						 _dtTxDate;					// date of last check-in
		/// <summary>
		/// ObjVerID, ID and Version start at -1 rather than 0, so a response whose object fields
		/// were never filled differs from one that reports object 0.
		/// </summary>
		protected long _nFileLength = 0,
					   _nFileDeltaLength = 0,		// length of the complete delta file
					   _nDeltaFileInfoIDLength = 0,  // length of the special deltafileinfo IDs
					   _nObjVerID = -1,
					   _nObjID = -1,
					   _nObjVersion = -1;
		/// <summary>
		/// FileCRC starts with all 32 bits set until a computed CRC is stored.
		/// </summary>
		protected uint _nFileCRC = 0xFFFFFFFF;
		protected int _nEOL = 2;	// see VaultFunctions for defines
		
		//---CTOR------------------------------------------------------------------------------------------------------//
		public VaultResponseGetFile()
		{
			_strFileToken = Guid.NewGuid().ToString();
		}

		public VaultResponseGetFile(int nStatus) : base(nStatus)
		{
			_strFileToken = Guid.NewGuid().ToString();
		}

		//---PROPERTIES------------------------------------------------------------------------------------------------//
		public String FileToken { get { return _strFileToken; } set { _strFileToken = value; } }
		public long FileLength { get { return _nFileLength; } set { _nFileLength = value; } }
		public uint FileCRC { get { return _nFileCRC; } set { _nFileCRC = value; } }
		public VaultDateTime ModifiedDate { get { return _dtModifiedDate; } set { _dtModifiedDate = value; } }
		public VaultDateTime TxDate { get { return _dtTxDate; } set { _dtTxDate = value; } }
		public long ObjVerID { get { return _nObjVerID; } set { _nObjVerID = value; } }
		public long ID { get { return _nObjID; } set { _nObjID = value; } }
		public long Version { get { return _nObjVersion; } set { _nObjVersion = value; } }
		public int EOL { get { return _nEOL; } set { _nEOL = value; } }
		public long FileDeltaLength { get { return _nFileDeltaLength; } set { _nFileDeltaLength = value; } }
		public long DeltaFileInfoIDLength { get { return _nDeltaFileInfoIDLength; } set { _nDeltaFileInfoIDLength = value; } }
	}
}
