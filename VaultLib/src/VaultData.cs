using System;
using System.Web.Services.Protocols;

namespace VaultLib
{
	#region Items for Vault XML parsing
	/// <summary>Server -> Client request for unpinning a file</summary>
	[System.Serializable]
	public class VaultRequestUnpin: VaultRequestItem
	{
		public VaultRequestUnpin()
		{
			// This is the message type code for an unpin request, set for VaultRequestItem.
			_mtType = VaultRequestType.Unpin;
		}
	}

	/// <summary>database object to contain branch ancestry data</summary>
	[System.Serializable]
	public class VaultBranchPointInfo
	{
		/// <summary>
		/// The "do not rename" note on this field and _baselineobjid suggests that serialization or
		/// other code relies on the field names, so treat the public field names as part of the
		/// contract.
		/// </summary>
		public long _objid;//do not rename
		public int  _objprops;
		public long _baselineobjid;//do not rename
		public long _baselineobjverid;
		public long _rootobjverid;
		public long _origintxid;

		public VaultBranchPointInfo() {}

		public VaultBranchPointInfo(long objid, int objprops, long baselineobjid, long baselineobjverid, long rootobjverid, long origintxid)
		{
			_objid = objid;
			_objprops = objprops;
			_baselineobjid = baselineobjid;
			_baselineobjverid = baselineobjverid;
			_rootobjverid = rootobjverid;
			_origintxid = origintxid;
		}
	}

	/// <summary>The checkout item is an item returned by a call to GetCheckedOutFiles(), which generally is used to populate the Checkout Status dialog.  It is also 
	/// instantiated from a check-out Vault message received by a client in VaultClientIntegrationLib.VaultClientMessage.CheckoutInfoStr.</summary>
	[System.Serializable]
	public class VaultCheckOutItem
	{	
		/// <summary>file-specific ID, this is the fileId the Vault GetCheckoutStatus expects</summary>
		protected long _nFileID;
		/// <summary>A checkout item will have one or more users that have checked out; on Windows users may be multiple environments of the same name</summary>
		protected VaultCheckOutUser[] _coUsers;

		public VaultCheckOutItem(long nFileID, string strName, byte bLockType, VaultDateTime dtLockedWhen, long nFolderObjID, 
			long nObjVersion, string strRepPath, string strLocalPath, string strHostname, string strComment, string strMiscInfo)
		{
			_nFileID = nFileID;
			// This overload always builds a single-user item. Use the array constructor when
			// several users hold the same file.
			_coUsers = new VaultCheckOutUser[1] {new VaultCheckOutUser(strName, bLockType, dtLockedWhen, nFolderObjID, nObjVersion, strRepPath, strLocalPath, strHostname, strComment, strMiscInfo)};
		}
	
		public VaultCheckOutItem(long nFileID, VaultCheckOutUser[] coUsers)
		{
			_nFileID = nFileID;
			// The array is stored by reference and not copied, so later changes by the caller show
			// through CheckOutUsers.
			_coUsers = coUsers;
		}

		/// <summary>
		/// This parameterless constructor leaves _coUsers null. Callers must check CheckOutUsers
		/// before iterating it.
		/// </summary>
		public VaultCheckOutItem() {}
		
		/// <summary>get or set the File ID</summary>
		public long FileID
		{
			get{return _nFileID;}
			set{_nFileID = value;}
		}

		/// <summary>get or set the Checkout Users, an array of checkout users for this file</summary>
		public VaultCheckOutUser[] CheckOutUsers
		{
			get{return _coUsers;}
			set{_coUsers  = value;}
		}
	}
	#endregion

	/// <summary>
	/// An ArrayList of VaultHistoryFavorite. The typed Add, Remove and indexer hide the base
	/// members, but a caller holding an ArrayList reference can still insert any object, and
	/// Contains, Find and the indexer would then throw InvalidCastException.
	/// </summary>
	[System.Serializable]
	public class VaultHistoryFavoriteColl: System.Collections.ArrayList
	{
		public VaultHistoryFavoriteColl(){}

		public VaultHistoryFavoriteColl(VaultHistoryFavorite[] hFavs)
		{
			// A null array produces an empty collection instead of throwing. Null elements inside
			// the array are added as they are.
			if(hFavs != null)
			{
				for(int i=0;i<hFavs.Length;i++)
				{
					base.Add(hFavs[i]);
				}
			}
		}
		/// <summary>
		/// This overload takes a name, not a favourite, so it hides the object-based Contains of
		/// ArrayList for string arguments. It returns false on an empty collection.
		/// </summary>
		public bool Contains(string strfavname)
		{
			foreach(VaultHistoryFavorite vhf in this)
			{
				// The match ignores case, so "Nightly" and "nightly" count as the same name. A
				// null name on either side throws NullReferenceException. ToLower uses the current
				// culture, so the result can differ between locales.
				if(vhf.Name.ToLower() == strfavname.ToLower())
					return true;
			}	
			return false;
		}
		/// <summary>
		/// Linear search that returns the first favourite whose ID matches, or null. Favourites
		/// built with the name and request constructor keep ID 0, so Find(0) can return any of
		/// them.
		/// </summary>
		public VaultHistoryFavorite Find(int nID)
		{
			foreach(VaultHistoryFavorite vhf in this)
			{
				if(vhf.ID == nID)
				{
					return vhf;
				}
			}
			return null;
		}
		public int Add(VaultHistoryFavorite vhFav)
		{
			return base.Add(vhFav);
		}

		public void Remove(VaultHistoryFavorite vhFav)
		{
			base.Remove(vhFav);
		}

		public void RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		public VaultHistoryFavorite this[int index]
		{
			get{return (VaultHistoryFavorite)base[index];}
			set{base[index] = value;}
		}

	}

	[System.Serializable]
	public class VaultHistoryFavorite:System.IComparable
	{
		protected string _strName = string.Empty;
		protected VaultHistoryQueryRequest _queryRequest;
		/// <summary>
		/// A favourite keeps this default of 1 unless it is built with the queryType overload or
		/// the property is set.
		/// </summary>
		protected byte _queryType = 1; //by default, 1 for query
		protected bool _bIncludeVersionLabels = false;
		protected int _nID;
		public string Name
		{
			get{return _strName;}
			set{_strName = value;}
		}
		public int ID
		{
			get{return _nID;}
			set{_nID = value;}
		}
		public VaultHistoryQueryRequest QueryRequest
		{
			get{return _queryRequest;}
			set{_queryRequest = value;}
		}
		public byte QueryType
		{
			get{return _queryType;}
			set{_queryType = value;}
		}
		public bool IncludeVersionLabels
		{
			get{return _bIncludeVersionLabels;}
			set{_bIncludeVersionLabels = value;}
		}
		public VaultHistoryFavorite(){}
		public VaultHistoryFavorite(int id, string name)
		{
			_strName = name;
			_nID = id;
		}
		public VaultHistoryFavorite(int id, string name, byte queryType)
		{
			_strName = name;
			_queryType = queryType;
			_nID = id;
		}
		/// <summary>
		/// Only the name and request are set here, so ID stays 0 and QueryType stays 1.
		/// </summary>
		public VaultHistoryFavorite(string name, VaultHistoryQueryRequest request)
		{
			_strName = name;
			_queryRequest = request;
		}
		#region IComparable Members

		public int CompareTo(object obj)
		{
			// The sort is by name only, with case and culture rules. The argument must be a
			// VaultHistoryFavorite, since any other type throws InvalidCastException, and a null
			// favourite name throws NullReferenceException.
			return _strName.CompareTo(((VaultHistoryFavorite)obj).Name);
		}

		#endregion
	}


	/// <summary>Represents the query settings a user has selected in theh Quick Filter tab</summary>
	[System.Serializable]
	public class VaultLabelQueryRequest
	{
		/// <summary>RepID is the repository ID of the selected items, this will be 0 if none are selected</summary>
		protected int _nRepID = 0;
		/// <summary>Item Path specifies the folder of interest. May be null if only file ids or document ids are needed.</summary>
		protected string _strItemPath = null;
		/// <summary>Object ID that allows fully qualified ids.</summary>
		protected long _nObjID = 0;
		/// <summary>get files recursively</summary>
		private bool _bGetRecursive = false;
		/// <summary>Act recursively</summary>
		private bool _bActRecursively = false;
		/// <summary>Get inherited</summary>
		private bool _bGetInherited = false;
		/// <summary>set objecty type filter</summary>
		private ushort _nObjTypeFlags = 0;

		/// <summary>Transaction Date Filter Type determines whether the below dates bound the value of combined
		/// label or transacation date; see Constant.TransactionDateFilter.</summary>
		protected int _nTxDateFilterType = 0;
		/// <summary>Transaction Begin Date based on _nTxDateFilterType settings</summary>
		protected VaultDateTime _dtTxBeginDate = VaultDate.EmptyDate();
		/// <summary>Transaction End date based on _nTxDateFilterType settings</summary>
		protected VaultDateTime _dtTxEndDate = VaultDate.EmptyDate();

		/// <summary>Label Date Filter Type determines whether the below dates bound the value of combined
		/// label or transacation date; see Constant.TransactionDateFilter</summary>
		protected int _nLabelDateFilterType = 0;
		/// <summary>Label Begin Date based on _nLabelDateFilterType</summary>
		protected VaultDateTime _dtLabelBeginDate = VaultDate.EmptyDate();
		/// <summary>Label End date based on _nLabelDateFilterType</summary>
		protected VaultDateTime _dtLabelEndDate = VaultDate.EmptyDate();

		/// <summary>Labels to Query For - empty array means all</summary>
		protected string[] _strLabelName = null;
		/// <summary>Last X changes filter: if greater than 0 it will only get the latest X values</summary>
		protected int _nNumChanges = -1;
		/// <summary>Comment Filter Type see Constant.HistoryCommentFilter</summary>
		protected int _nCommentFilter = 0;
		/// <summary>Comment Filter Substring use with _nCommentFilter</summary>
		protected string _strCommentSubstring;
		/// <summary>String of Selected Users to Filter Upon, if there are we are filtering by users.</summary>
		protected string[] _alUsers = new string[0];
		/// <summary>List of file ids</summary>
		protected long[] _alSorts = new long[0];

		public int RepID
		{
			get{return _nRepID;}
			set{_nRepID = value;}
		}
		public string ItemPath
		{
			get{return _strItemPath;}
			set{_strItemPath = value;}
		}
		public long ObjID
		{
			get{return _nObjID;}
			set{_nObjID = value;}
		}
		public bool GetRecursive
		{
			get{return _bGetRecursive;}
			set{_bGetRecursive = value;}
		}
		public bool ActRecursively
		{
			get{return _bActRecursively;}
			set{_bActRecursively = value;}
		}
		public int TxDateFilterType
		{
			get{return _nTxDateFilterType;}
			set{_nTxDateFilterType = value;}
		}
		public VaultDateTime TxBeginDate
		{
			get{return _dtTxBeginDate;}
			set{_dtTxBeginDate = value;}
		}
		public VaultDateTime TxEndDate
		{
			get{return _dtTxEndDate;}
			set{_dtTxEndDate = value;}
		}
		public int LabelDateFilterType
		{
			get{return _nLabelDateFilterType;}
			set{_nLabelDateFilterType = value;}
		}
		public VaultDateTime LabelBeginDate
		{
			get{return _dtLabelBeginDate;}
			set{_dtLabelBeginDate = value;}
		}
		public VaultDateTime LabelEndDate
		{
			get{return _dtLabelEndDate;}
			set{_dtLabelEndDate = value;}
		}
		public bool GetInherited
		{
			get{return _bGetInherited;}
			set{_bGetInherited = value;}
		}
		public ushort ObjectType
		{
			get{return _nObjTypeFlags;}
			set{_nObjTypeFlags = value;}
		}
		/// <summary>
		/// This defaults to null, while Users and Sorts default to empty arrays. Consumers must
		/// handle both null and empty here.
		/// </summary>
		public string[] LabelName
		{
			get{return _strLabelName;}
			set{_strLabelName = value;}
		}
		/// <summary>
		/// The default of -1 means no limit. Only values greater than 0 restrict the result to the
		/// latest changes.
		/// </summary>
		public int NumChanges
		{
			get{return _nNumChanges;}
			set{_nNumChanges = value;}
		}
		public int CommentFilter
		{
			get{return _nCommentFilter;}
			set{_nCommentFilter = value;}
		}
		/// <summary>
		/// Use this together with CommentFilter.
		/// </summary>
		public string nCommentString
		{
			get{return _strCommentSubstring;}
			set{_strCommentSubstring = value;}
		}
		public string[] Users
		{
			get{return _alUsers;}
			set{_alUsers = value;}
		}
		public long[] Sorts
		{
			get{return _alSorts;}
			set{_alSorts = value;}
		}
	}
}
