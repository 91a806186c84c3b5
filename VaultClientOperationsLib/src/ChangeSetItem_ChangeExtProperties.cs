using System;
using VaultLib;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// change set item to support the Change Ext Properties operation
	/// </summary>
	[Serializable]
	public class ChangeSetItem_ChangeExtProperties : ChangeSetItem
	{
		private string _repositoryItemPath = null;
		private string[][] _pairs = null;

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="time"></param>
		/// <param name="comment"></param>
		/// <param name="properties"></param>
		/// <param name="repositoryitempath"></param>
		/// <param name="namevaluepairs"></param>
		public ChangeSetItem_ChangeExtProperties(DateTime time, string comment, string properties, string repositoryitempath, VaultLib.VaultNameValueCollection namevaluepairs)
			: base(ChangeSetItemType.ChangeExtProperties, time, comment, properties)
		{
			_repositoryItemPath = repositoryitempath;
			// The pairs are copied out as an array at construction, so later edits to the source
			// collection do not reach this item. A null collection throws here.
			_pairs = namevaluepairs.GetNameValuesArray();
		}


		/// <summary>
		/// type string for this item
		/// </summary>
		public override string TypeString
		{
			get { return "Change Extended Properties"; }
		}


		/// <summary>
		/// repository path of item in tree
		/// </summary>
		public string RepositoryItemPath
		{
			get { return _repositoryItemPath; }
		}


		////////////////// CreateRequest() ////////////////
		/// <summary>
		/// Creates VaultRequest from change set item.  Sets it in this item.
		/// </summary>
		public override void CreateRequest(ClientInstance ci)
		{
			// Tracing is checked before each write so the message strings are only built when this
			// trace class is enabled.
			const string traceKey = "createrequest";
			if (SimpleLogger.Log.IsClassEnabled(traceKey))
				SimpleLogger.Log.WriteLine(traceKey, "createrequest started for " + DisplayRepositoryPath + " " + this.GetType().Name);

			// The request carries only the item path and the name/value pairs; the change set
			// comment is not copied onto it.
			VaultRequestChangeExtProperty req = new VaultRequestChangeExtProperty();
			req.ItemPath = _repositoryItemPath;
			req.NameValuePairs = _pairs;
			// Replaces any request built earlier for this item, so calling this twice leaves only
			// the latest.
			_request = req;

			if (SimpleLogger.Log.IsClassEnabled(traceKey))
				SimpleLogger.Log.WriteLine(traceKey, "createrequest finished for " + DisplayRepositoryPath + " " + this.GetType().Name);
		}

		/// <summary>
		/// get the display name
		/// </summary>
		public override string DisplayName
		{
			// Display name and display path are the same repository item path for this change.
			get { return _repositoryItemPath; }
		}

		/// <summary>
		/// get display repository path
		/// </summary>
		public override string DisplayRepositoryPath
		{
			get { return _repositoryItemPath; }
		}

	}		// end class ChangeSetItem_ChangeExtProperties
}		// end namespace
