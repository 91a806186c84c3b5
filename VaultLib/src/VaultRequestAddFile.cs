using System;

namespace VaultLib
{
	[Serializable()]
	public class VaultRequestAddFile : VaultRequestItem
	{
		protected VaultDateTime _tsTimeStamp;
		protected long _nFileLength = 0,			// the length of the full local file, or the delta file if FileDeltaLength > 0
					   _nFileDeltaLength = 0;		// for AddFile-types, always 0 - the length of the local delta file if the file was uploaded (needed to check for file size differences after upload, no save with checked in file)
		protected uint _nFileCRC = 0xFFFFFFFF;		// the CRC of the local file, or the delta file if FileDeltaLength > 0
		protected String _strUploadedFilename = null;	// the file that was send to the server for upload (can be a local delta file which was created on client side)
		protected bool _bFileUploaded = false;		// to check if the file was already uploaded and actually exists

		public VaultRequestAddFile()
		{
			// VaultRequestCheckIn derives from this class. Its own constructor runs afterwards and
			// replaces this code.
			_mtType = VaultRequestType.AddFile;
		}
		//---PROPERTIES------------------------------------------------------------------------------------------------//
		public long FileLength { get { return _nFileLength; } set { _nFileLength = value; } }
		public uint FileCRC { get { return _nFileCRC; } set { _nFileCRC = value; } }
		public VaultDateTime TimeStamp
		{
			get { return _tsTimeStamp; }
			set { _tsTimeStamp = value; }
		}
		/// <summary>
		/// The three XmlIgnore properties below stay with the side that set them. A deserialized
		/// request reads 0, null and false.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public long FileDeltaLength { get { return _nFileDeltaLength; } set { _nFileDeltaLength = value; } }
		[System.Xml.Serialization.XmlIgnore]
		public String UploadedFilename { get { return _strUploadedFilename; } set { _strUploadedFilename = value; } }
		[System.Xml.Serialization.XmlIgnore]
		public bool FileUploaded { get { return _bFileUploaded; } set { _bFileUploaded = value; } }
	}
}
