using System;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// change set item to support the Add Folder operation
	/// </summary>
	[Serializable]
	public class ChangeSetItem_AddFolder : ChangeSetItem
	{
		/// <summary>
		/// Holds the local folder path; it also serves as the display name, so the list shows the
		/// disk location rather than the repository target.
		/// </summary>
		private string _diskFolder;
		private string _repositoryPath;
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="time"></param>
		/// <param name="comment"></param>
		/// <param name="properties"></param>
		/// <param name="diskFolder"></param>
		/// <param name="repositoryPath"></param>
		public ChangeSetItem_AddFolder(DateTime time, string comment, string properties, string diskFolder, string repositoryPath) : base ( ChangeSetItemType.AddFolder, time, comment, properties )
		{
            // Both paths are stored as given, with no check for null or empty values.
            _diskFolder = diskFolder;
			_repositoryPath = repositoryPath;
		}

		/// <summary>
		/// type string for this item
		/// </summary>
		public override string TypeString
		{
			get { return "Add Folder"; }
		}

		/// <summary>
		/// the disk folder
		/// </summary>
		public string DiskFolder
		{
            get { return _diskFolder; }
		}

		/// <summary>
		/// the repository path
		/// </summary>
		public string RepositoryPath
		{
			get { return _repositoryPath; }
		}

		/// <summary>
		/// not useful for this type of item
		/// </summary>
		/// <param name="ci"></param>
		public override void CreateRequest(ClientInstance ci)
		{
			// Always throws, so callers that build requests for every item in a change set must
			// skip or handle this type; no request is ever set here.
			throw new Exception("CreateRequest() is not a valid method for ChangeSetItem_AddFolder.");
		}


		/// <summary>
		/// get the display name
		/// </summary>
		public override string DisplayName
		{
			get { return _diskFolder; }
		}

		/// <summary>
		/// get the display repository path
		/// </summary>
		public override string DisplayRepositoryPath
		{
			get { return _repositoryPath; }
		}

	}		// end class ChangeSetItem_AddFolder
}		// end namespace
