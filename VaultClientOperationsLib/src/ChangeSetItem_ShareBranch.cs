using System;
using VaultLib;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// change set item describing a branching from a share
	/// </summary>
	[Serializable]
	public class ChangeSetItem_ShareBranch : ChangeSetItem
	{
		private string _repositoryPath;
		private string _branchPath;
		private long _objVerID;

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="time"></param>
		/// <param name="comment"></param>
		/// <param name="properties"></param>
		/// <param name="repositoryPath"></param>
		/// <param name="branchPath"></param>
		/// <param name="objVerID"></param>
		public ChangeSetItem_ShareBranch(DateTime time, string comment, string properties, string repositoryPath, string branchPath, long objVerID)
			: base(ChangeSetItemType.Branch, time, comment, properties)
		{
			_repositoryPath = repositoryPath;
			_branchPath = branchPath;
			// The version ID is stored and exposed but not placed on the request built below.
			_objVerID = objVerID;
		}


		/// <summary>
		/// type string for this item
		/// </summary>
		public override string TypeString
		{
			get { return "Branch From Share"; }
		}

		/// <summary>
		/// objVerID of the item that was branched
		/// </summary>
		/// <returns></returns>
		public long objVerID
		{
			get { return _objVerID; }
		}

		/// <summary>
		/// repository path
		/// </summary>
		public string RepositoryPath
		{
			get { return _repositoryPath; }
		}



		/// <summary>
		/// branch path
		/// </summary>
		public string BranchPath
		{
			get { return _branchPath; }
		}


		/// <summary>
		/// Creates the share branch request and sets it in this item.
		/// </summary>
		/// <param name="ci"></param>
		public override void CreateRequest(ClientInstance ci)
		{
			const string traceKey = "createrequest";
			if (SimpleLogger.Log.IsClassEnabled(traceKey))
				SimpleLogger.Log.WriteLine(traceKey, "createrequest started for " + DisplayRepositoryPath + " " + this.GetType().Name);

			// Only the source repository path and comment go into the request; the branch path and
			// version ID are not sent here.
			VaultRequestShareBranch request = new VaultRequestShareBranch();
			request.ItemPath = RepositoryPath;
			request.Comment = Comment;
			// Overwrites any earlier request for this item, so repeated calls keep the last one.
			_request = request;

			if (SimpleLogger.Log.IsClassEnabled(traceKey))
				SimpleLogger.Log.WriteLine(traceKey, "createrequest finished for " + DisplayRepositoryPath + " " + this.GetType().Name);
		}

		/// <summary>
		/// get the display name
		/// </summary>
		public override string DisplayName
		{
			// The display name is the shared source path, while the display path below is the new
			// branch path, so the two differ for this change.
			get { return _repositoryPath; }
		}

		/// <summary>
		/// get display repository path
		/// </summary>
		public override string DisplayRepositoryPath
		{
			get { return _branchPath; }
		}

	}		// end class ChangeSetItem_ShareBranch



}
