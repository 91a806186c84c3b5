/*
 * Holds one repository's settings as a serializable bag of properties: check-in rules, mergeable
 * file extensions, file and folder exclusion lists, the end-of-line default, keyword-expansion
 * rules, bug-tracking settings and the request size limit. Each property reads or writes its field
 * directly, with no validation or copying, so the arrays returned are the stored arrays
 * themselves. GetMergeableFileExtensions is the one member that computes a value: it joins the
 * mergeable extensions into a single string.
 */
using System;

namespace VaultLib
{
    /// <summary>
    /// Summary description for VaultRepositoryOptions.
    /// </summary>
	[Serializable()]
	public class VaultRepositoryOptions
	{
		/// <summary>
		/// These value fields have no initializer, so they start at 0 or false until set.
		/// </summary>
		protected Int32		_nRepID;
		protected Boolean	_bCmntReq;
		protected Boolean	_bELR;
		protected String[]	_collMergeFileExt = null;
		protected String[]	_collFileExclusionList = null;
		protected String[]  _collFolderExclusionList = null;
		protected Int32     _nEOL;
		protected Boolean   _bEK = false;
		protected KeywordFile[] _collKeyExt = null;
		protected String      _bugURL = null;
		protected String      _bugTrackingAppExtraData = string.Empty;
		protected Boolean	  _bReqBugID = false;
		protected Int32       _nBugTrackingApp = 0;
		protected long _maxRequestLengthBytes;

		public VaultRepositoryOptions()
		{}

        public Boolean RequireBugID
        {
            set
            {
                _bReqBugID = value;
            }
            get
            {
                return _bReqBugID;
            }
        }

		public Int32 RepID
		{
			set
			{
				_nRepID = value;
			}
			get
			{
				return _nRepID;
			}
		}
	    
		public Boolean CheckInCommentReq
		{
			set
			{
				_bCmntReq = value;
			}
			get
			{
				return _bCmntReq;
			}
		}
	    
		public Boolean ExclusiveLocksRequired
		{
			set
			{
				_bELR = value;
			}
			get
			{
				return _bELR;
			}
		}
	    
		public String[] MergeableFileExtensions
		{
			set
			{
				_collMergeFileExt = value;
			}
			get
			{
				return _collMergeFileExt;
			}
		}
	    
		public String[] FileExclusionList
		{
			set
			{
				_collFileExclusionList = value;
			}
			get
			{
				return _collFileExclusionList;
			}
		}

		
		public String[] FolderExclusionList
		{
			set
			{
				_collFolderExclusionList = value;
			}
			get
			{
				return _collFolderExclusionList;
			}
		}
		
		
		public Int32 DefaultEOL
		{
			set
			{
				_nEOL = value;
			}
			get
			{
				return _nEOL;
			}
		}
	    
		public Boolean ExpandKeywords
		{
			set
			{
				_bEK = value;
			}
			get
			{
				return _bEK;
			}
		}
	    
		public KeywordFile[] KeywordExpansionInfo
		{
			set
			{
				_collKeyExt = value;
			}
			get
			{
				return _collKeyExt;
			}
		}

		public String BugURL
		{
			set
			{
				_bugURL = value;
			}
			get
			{
				return _bugURL;
			}
		}
		public String BugTrackingAppExtraData
		{
			set
			{
				_bugTrackingAppExtraData = value;
			}
			get
			{
				return _bugTrackingAppExtraData;
			}
		}

		public Int32 BugTrackingApp
		{
			set
			{
				_nBugTrackingApp = value;
			}
			get
			{
				return _nBugTrackingApp;
			}
		}


		/// <summary>
		/// Appends prefix, extension, separator and a space for each entry, then cuts off the final
		/// separator and space. A null or empty list gives an empty string. strSplit must not be
		/// null when the list has entries, because its Length is read.
		/// </summary>
		public String GetMergeableFileExtensions(String strPrefix, String strSplit)
		{
			String strAllExt = "";
			if (_collMergeFileExt != null && _collMergeFileExt.Length > 0)
			{
				System.Text.StringBuilder strBuild = new System.Text.StringBuilder();
				foreach (String strExt in _collMergeFileExt)
				{
					strBuild.AppendFormat("{0}{1}{2} ", strPrefix, strExt, strSplit);
				}
				// Worked example: prefix "*." and split ";" with {"txt","cs"} build "*.txt; *.cs;
				// " (13 chars), and ToString(0, 13 - 1 - 1) yields "*.txt; *.cs".
				strAllExt = strBuild.ToString(0, strBuild.Length - strSplit.Length - 1);
			}

			return strAllExt;
		}

		/// <summary>
		/// The server imposes a limit on the size of a request. This size
		/// is here for information purporses only and it's up to the client
		/// and the server to honor this limit. A revs server's page will ingore
		/// any request whose size exceeds this limit.
		/// </summary>
		public long MaxRequestLengthBytes
		{
			set
			{
				_maxRequestLengthBytes = value;
			}
			get
			{
				return _maxRequestLengthBytes;
			}
		}
	}
}
