/*
 * Carries the settings of a history query: the starting item, recursion, date and label ranges,
 * substring, user, action and comment filters, and sort keys. Most properties store exactly what
 * they are given. DateFilterType and CommentFilter collapse unknown values to none, and
 * DateFilterMask keeps only the low two bits. A copy constructor takes the filter settings from
 * another request and shares its arrays.
 */
using System;

namespace VaultLib
{
	/// <summary>
	/// VaultHistoryQueryRequest is a class intended to encapsulate a request for
	/// a history query of the version database.
	/// </summary>
	///
	[Serializable]
	public class VaultHistoryQueryRequest
	{

		public const int SUBSTRING_TYPE_MANDATORY = 0;
	
		public const int DATE_FILTER_TYPE_NONE   = 0;
		public const int DATE_FILTER_TYPE_MODIFY = 1;
		public const int DATE_FILTER_TYPE_CHECKIN = 2;
		public const int DATE_FILTER_TYPE_LABEL = 3;	
		public const int DATE_FILTER_TYPE_STATUS = 4;

		public const int COMMENT_FILTER_NONE = 0;
		public const int COMMENT_FILTER_USE_SUBSTRING = 1;
		public const int COMMENT_FILTER_USE_REGEXP = 2;

		// for label range query
		public const int LABEL_FILTER_TYPE_NONE = 0;

		//Constructor
		public VaultHistoryQueryRequest()
		{
		}
		
		// Copy constructor
		public VaultHistoryQueryRequest(VaultHistoryQueryRequest favrq)
		{
			// Copies type, recursion and filter settings. Arrays are assigned by reference, so
			// both requests share Substrings, Users, Actions and Sorts, and changing an element in
			// one shows in the other. RepID, TopID, TopName and IsFolder keep their defaults here.
			_nType = favrq.Type;
			_bRecursive = favrq.Recursive;

			_nDateFilterType = favrq.DateFilterType;
			_nDateFilterMask = favrq.DateFilterMask;
			_dtBeginDate = favrq.BeginDate;
			_dtEndDate = favrq.EndDate;

			_nSubstringType = favrq.SubstringType;
			_alSubstrings = favrq.Substrings;

			_vucUsers = favrq.Users;
			_alActions = favrq.Actions;

			_nCommentFilter = favrq.CommentFilter;
			_strCommentSubstring = favrq.CommentSubstring;

			_alSorts = favrq.Sorts;

			_dtLabelBeginDate = favrq.LabelBeginDate;
			_dtLabelEndDate = favrq.LabelEndDate;

			_nLabelFilterType = favrq.LabelFilterType;
			_strLabelBegin = favrq.LabelBeginName;
			_strLabelEnd = favrq.LabelEndName;
		}

		// protected members

		protected int _nRepID = 0;
		protected long _nTopObjID = (long)0;
		protected ushort _nType = 0;
		protected string _strTopObjName = null;
		/// <summary>
		/// IsFolder is a public field rather than a property, and it defaults to true like
		/// Recursive.
		/// </summary>
		public bool IsFolder = true;
		protected bool _bRecursive = true;

		//Protected variables for state of filters
		protected int _nDateFilterType = DATE_FILTER_TYPE_NONE;
		protected uint _nDateFilterMask = 0;		// DateFilterType.bit0 == Begin, .bit1 == End
		protected VaultDateTime _dtBeginDate = VaultDate.EmptyDate();
		protected VaultDateTime _dtEndDate = VaultDate.EmptyDate();

		protected int _nLabelFilterType = LABEL_FILTER_TYPE_NONE;
		protected string _strLabelBegin = string.Empty;
		protected string _strLabelEnd = string.Empty;
		protected VaultDateTime _dtLabelBeginDate = VaultDate.EmptyDate();
		protected VaultDateTime _dtLabelEndDate = VaultDate.EmptyDate();

		protected int _nSubstringType = SUBSTRING_TYPE_MANDATORY;
		/// <summary>
		/// Arrays start empty rather than null, so readers can take Length right away unless a
		/// setter has stored null.
		/// </summary>
		protected string[] _alSubstrings = new string[0];
		protected string[] _alExcludedSubstrings = new string[0];
		
		protected VaultUser[] _vucExcludedUsers = new VaultUser[0];
		protected VaultUser[] _vucUsers = new VaultUser[0];

		protected long[] _alActions = new long[0];		// zero length means all actions

		protected int _nCommentFilter = COMMENT_FILTER_NONE;
		protected string _strCommentSubstring = string.Empty;
		protected string _strExcludedCommentSubstring = string.Empty;

		protected long[] _alSorts = new long[0];

		#region public accessors

		public int RepID
		{
			get {return _nRepID;}
			set {_nRepID = value;}
		}

		public long TopID
		{
			get {return _nTopObjID;}
			set {_nTopObjID = value;}
		}
		
		/// <summary>
		/// XmlIgnore keeps Type out of XmlSerializer output, so a request rebuilt from XML through
		/// the default constructor has Type 0.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public ushort Type
		{
			get {return _nType;}
			set {_nType = value;}
		}

		public string TopName
		{
			get {return _strTopObjName;}
			set {_strTopObjName = value;}
		}

		public bool Recursive
		{
			// true = recursive, false = the file alone
			get {return _bRecursive;}
			set {_bRecursive = value;}
		}

		public int DateFilterType
		{
			get { return _nDateFilterType; }
			// Only values 1 through 4 are kept; anything else, such as 9 or -1, is stored as
			// DATE_FILTER_TYPE_NONE, so the getter never returns an unknown filter type.
			set {
				_nDateFilterType = value;
				if (  _nDateFilterType != DATE_FILTER_TYPE_MODIFY &&
					  _nDateFilterType != DATE_FILTER_TYPE_CHECKIN &&
					  _nDateFilterType != DATE_FILTER_TYPE_LABEL &&
					 _nDateFilterType != DATE_FILTER_TYPE_LABEL &&
					  _nDateFilterType != DATE_FILTER_TYPE_STATUS)
				{
					_nDateFilterType = DATE_FILTER_TYPE_NONE;
				}
			}
		}

		public int LabelFilterType
		{
			get { return _nLabelFilterType; }
			// Unlike DateFilterType, this value is stored as given, with no range check.
			set {_nLabelFilterType = value;}
		}

		public uint DateFilterMask
		{
			get {return _nDateFilterMask;}
			// Higher bits are dropped: setting 6 stores 2 (End only), and setting 4 stores 0.
			set {_nDateFilterMask = value&0x3;}	// value may be 0,1,2,3
		}
		
		public VaultDateTime BeginDate
		{
			get {return _dtBeginDate;}
			set {_dtBeginDate = value;}
		}

		public VaultDateTime LabelBeginDate
		{
			get {return _dtLabelBeginDate;}
			set {_dtLabelBeginDate = value;}
		}
		public VaultDateTime EndDate
		{
			get {return _dtEndDate;}
			set {_dtEndDate = value;}
		}

		public VaultDateTime LabelEndDate
		{
			get {return _dtLabelEndDate;}
			set {_dtLabelEndDate = value;}
		}

		public string LabelBeginName
		{
			get {return _strLabelBegin;}
			set {_strLabelBegin = value;}
		}

		public string LabelEndName
		{
			get {return _strLabelEnd;}
			set {_strLabelEnd = value;}
		}

		public int SubstringType
		{
			get {return _nSubstringType;}
			set {_nSubstringType = value;}
		}

		public string[] Substrings
		{
			get { return _alSubstrings; }
			// The setter stores the given array itself, including null, which replaces the empty
			// default.
			set { _alSubstrings = value; }
		}

		public VaultUser[] Users
		{
			get { return _vucUsers; }
			set { _vucUsers = value; }
		}

		public long[] Actions
		{
			get { return _alActions; }
			set { _alActions = value; }
		}

		public int CommentFilter
		{
			get {return _nCommentFilter;}
			// Only USE_SUBSTRING (1) and USE_REGEXP (2) are kept; 0, 3 or any other value becomes
			// COMMENT_FILTER_NONE.
			set {
				_nCommentFilter = value;
				if (_nCommentFilter != COMMENT_FILTER_USE_SUBSTRING &&
					_nCommentFilter != COMMENT_FILTER_USE_REGEXP )
				{
					_nCommentFilter = COMMENT_FILTER_NONE;
				}
			}
		}

		public string CommentSubstring
		{
			get {return _strCommentSubstring;}
			set {_strCommentSubstring = value;}
		}

		public long[] Sorts
		{
			get {return _alSorts;}
			set {_alSorts = value;}
		}

		#endregion public accessors
	}
}
