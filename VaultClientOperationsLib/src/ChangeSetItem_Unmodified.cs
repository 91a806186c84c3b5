/*
 * Represents a file in the change set that has no edits, holding its object ID, object-version ID,
 * disk path and repository path. CreateRequest turns it into a check-in request that carries the
 * file's CRC, length and last-write time as read from disk at call time, along with the item's
 * comment. The request is kept in the inherited _request field. Log lines before and after are
 * written only when the "createrequest" log class is enabled.
 */
using System;
using System.IO;

namespace VaultClientOperationsLib
{
	[Serializable()]
	public class ChangeSetItem_Unmodified : ChangeSetItem
	{
		private long _fileID;
		private long _fileObjVerID;
		private string _diskFile;
		private string _repositoryPath;

		/// <summary>
		/// The objectID argument becomes FileID, and the item type is always Unmodified.
		/// </summary>
		public ChangeSetItem_Unmodified(
			DateTime time,
			string comment,
			string properties,
			long objectID,
			long fileObjVerID,
			string diskFile,
			string repositoryPath) : 
			base(ChangeSetItemType.Unmodified, time, comment, properties)
		{
			_fileID = objectID;
			_fileObjVerID = fileObjVerID;
			_diskFile = diskFile;
			_repositoryPath = repositoryPath;
		}

		public override string TypeString
		{
			get
			{
				return "Unmodified";
			}
		}

		public long FileID
		{
			get
			{
				return _fileID;
			}
		}
		
		public long FileObjVerID
		{
			get
			{
				return _fileObjVerID;
			}
		}

		public string DiskFile
		{
			get
			{
				return _diskFile;
			}
		}

		public string RepositoryPath
		{
			get
			{
				return _repositoryPath;
			}
		}

		public override void  CreateRequest(ClientInstance ci)
		{
			if (VaultLib.SimpleLogger.Log.IsClassEnabled("createrequest"))
			{
				VaultLib.SimpleLogger.Log.WriteLine("createrequest", "createrequest started for " + DisplayRepositoryPath + " " + this.GetType().Name);
			}

			VaultLib.VaultRequestCheckIn request = new VaultLib.VaultRequestCheckIn();

			// Length and LastWriteTime are read when accessed below, so a missing disk file makes
			// the Length read throw FileNotFoundException.
			FileInfo fi = new FileInfo(DiskFile);
			request.ItemPath = RepositoryPath;
			request.ID = FileID;
			request.ObjVerID = FileObjVerID;
			// The inherited CRC engine reads the disk file's current contents.
			request.FileCRC = _crcEngine.GetCRC(DiskFile);
			request.FileLength = fi.Length;
			request.Comment = Comment;
			request.TimeStamp = fi.LastWriteTime;
			// This overwrites any request built by an earlier call.
			_request = request;

			if (VaultLib.SimpleLogger.Log.IsClassEnabled("createrequest"))
			{
				VaultLib.SimpleLogger.Log.WriteLine("createrequest", "createrequest finished for " + DisplayRepositoryPath + " " + this.GetType().Name);
			}
		}

		/// <summary>
		/// Shows the disk path, while DisplayRepositoryPath shows the repository path.
		/// </summary>
		public override string DisplayName
		{
			get
			{
				return _diskFile;
			}
		}

		public override string DisplayRepositoryPath
		{
			get
			{
				return _repositoryPath;
			}
		}
	}
}
