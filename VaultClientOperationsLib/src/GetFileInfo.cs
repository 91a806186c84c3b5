using VaultLib;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// Pairs a file to get with the download request made for it; Request stays null when the file
	/// needs no download.
	/// </summary>
	public class GetFileInfo
	{
		private VaultClientFile _file;
		private VaultRequestGetFile _request;

		public GetFileInfo(VaultClientFile file, VaultRequestGetFile request)
		{
			_file = file;
			_request = request;
		}

		public VaultClientFile File
		{
			get { return _file; }
		}

		public VaultRequestGetFile Request
		{
			get { return _request; }
			set { _request = value; }
		}
	}

	/// <summary>
	/// A baseline version held in a working folder's hidden folder.
	/// </summary>
	public class CachedObjectVersionInfo
	{
		private long _objVerID;
		private long _length;

		public CachedObjectVersionInfo(long objVerID, long length)
		{
			_objVerID = objVerID;
			_length = length;
		}

		public long ObjVerID
		{
			get { return _objVerID; }
		}

		public long Length
		{
			get { return _length; }
		}
	}

	internal class BackgroundUpdateParams
	{
		public VaultClientFolder Folder;
		public bool NotifyChangeSetItemsChanged;
		public bool Recursive;
	}
}
