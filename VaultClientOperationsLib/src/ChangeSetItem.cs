/*
 * Models the pending changes that form a change set. ChangeSetItemType names each kind,
 * ChangeSetItem holds what all kinds share, and each subclass turns its own state into a server
 * request. CreateRequest builds Request from the item's current state, and the commit sends
 * whatever Request holds at that time. Items that only report a state have no request at all.
 */
using System;
using System.IO;
using VaultLib;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// The two subclasses below use the Modified and CheckedOutMissing kinds.
	/// </summary>
	public enum ChangeSetItemType
	{
		AddFile,
		AddFolder,
		Branch,
		ChangeExtProperties,
		ChangeFileProperties,
		CheckedOutMissing,
		CreateFolder,
		DeleteFile,
		DeleteFolder,
		Modified,
		Move,
		Pin,
		Rename,
		Rollback,
		Share,
		Snapshot,
		Undelete,
		Unmodified,
		Unpin
	}

	/// <summary>
	/// One pending change of the change set. CreateRequest builds the server request that Commit
	/// sends; BeginTx may replace it through SetRequest.
	/// </summary>
	[Serializable]
	public abstract class ChangeSetItem
	{
		private ChangeSetItemType _type;
		private DateTime _time;
		private string _comment;
		private string _properties;
		/// <summary>
		/// This is null until CreateRequest or SetRequest runs, so Request on a fresh item reads
		/// null.
		/// </summary>
		protected VaultRequestItem _request = null;
		/// <summary>
		/// Being static, a single CRC engine serves every item of every subclass.
		/// </summary>
		protected static FileCRC32 _crcEngine = new FileCRC32();

		public ChangeSetItem(ChangeSetItemType type, DateTime time, string comment, string properties)
		{
			_type = type;
			_time = time;
			_comment = comment;
			_properties = properties;
		}

		/// <summary>
		/// Each kind supplies its own label, display text and request builder; a kind with nothing
		/// to send may throw from CreateRequest.
		/// </summary>
		public abstract string TypeString { get; }
		public abstract string DisplayName { get; }
		public abstract string DisplayRepositoryPath { get; }
		public abstract void CreateRequest(ClientInstance ci);

		public ChangeSetItemType Type
		{
			get { return _type; }
		}

		public DateTime Time
		{
			get { return _time; }
		}

		public string Comment
		{
			get { return _comment; }
			set { _comment = value; }
		}

		public string Properties
		{
			get { return _properties; }
		}

		public VaultRequestItem Request
		{
			get { return _request; }
		}

		public void SetRequest(VaultRequestItem request)
		{
			_request = request;
		}

		/// <summary>
		/// A shallow copy: the copy shares the current request until CreateRequest replaces it.
		/// </summary>
		public ChangeSetItem Clone()
		{
			return (ChangeSetItem)MemberwiseClone();
		}
	}

	/// <summary>
	/// A working file whose contents differ from its baseline version BaseObjVerID.
	/// </summary>
	[Serializable]
	public class ChangeSetItem_Modified : ChangeSetItem
	{
		private long _fileID;
		private long _baseObjVerID;
		private string _diskFile;
		private string _repositoryPath;

		public ChangeSetItem_Modified(DateTime time, string comment, string properties, long fileID, long baseObjVerID, string diskFile, string repositoryPath)
			: base(ChangeSetItemType.Modified, time, comment, properties)
		{
			_fileID = fileID;
			_baseObjVerID = baseObjVerID;
			_diskFile = diskFile;
			_repositoryPath = repositoryPath;
		}

		public override string TypeString
		{
			get { return "Modified"; }
		}

		public long FileID
		{
			get { return _fileID; }
		}

		public long BaseObjVerID
		{
			get { return _baseObjVerID; }
		}

		public string DiskFile
		{
			get { return _diskFile; }
		}

		public string RepositoryPath
		{
			get { return _repositoryPath; }
		}

		public override void CreateRequest(ClientInstance ci)
		{
			// The check-in describes the disk file as it is at this call: CRC, length and last
			// write time are read now, so a file edited afterwards no longer matches its request.
			FileInfo fi = new FileInfo(_diskFile);
			VaultRequestCheckIn request = new VaultRequestCheckIn();
			request.ItemPath = _repositoryPath;
			request.ID = _fileID;
			// ObjVerID carries the baseline version the edit started from, not a new one.
			request.ObjVerID = _baseObjVerID;
			request.FileCRC = _crcEngine.GetCRC(_diskFile);
			// If the disk file has gone, reading Length throws FileNotFoundException and no
			// request is stored.
			request.FileLength = fi.Length;
			// Comment is read through the property, so a comment changed after construction is the
			// one sent.
			request.Comment = Comment;
			request.TimeStamp = fi.LastWriteTime;
			// This replaces any earlier request, including one put in by SetRequest or shared with
			// a clone.
			_request = request;
		}

		public override string DisplayName
		{
			get { return _diskFile; }
		}

		public override string DisplayRepositoryPath
		{
			get { return _repositoryPath; }
		}
	}

	/// <summary>
	/// A file this user has checked out here whose working copy is missing. It only reports the
	/// state; there is nothing to commit for it.
	/// </summary>
	[Serializable]
	public class ChangeSetItem_CheckedOutMissing : ChangeSetItem
	{
		private long _fileID;
		private string _repositoryPath;

		/// <summary>
		/// lockedWhen becomes the item's Time, and comment and properties are left empty.
		/// </summary>
		public ChangeSetItem_CheckedOutMissing(DateTime lockedWhen, long fileID, string repositoryPath)
			: base(ChangeSetItemType.CheckedOutMissing, lockedWhen, string.Empty, string.Empty)
		{
			_fileID = fileID;
			_repositoryPath = repositoryPath;
		}

		public override string TypeString
		{
			get { return "Checked Out Missing"; }
		}

		public long FileID
		{
			get { return _fileID; }
		}

		public override void CreateRequest(ClientInstance ci)
		{
			// This always throws, so request building must skip items of this kind.
			throw new Exception("CreateRequest() is not a valid method for ChangeSetItem_CheckedOutMissing.");
		}

		public override string DisplayName
		{
			get { return _repositoryPath; }
		}

		public override string DisplayRepositoryPath
		{
			get { return _repositoryPath; }
		}
	}
}
