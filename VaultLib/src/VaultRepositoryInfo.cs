/*
 * Holds summary information about one repository: ids, name, revision, item counts, sizes, status
 * and three policy flags. Three constructors fill different subsets of the fields, and any field a
 * constructor skips keeps its zero, false or null default. After construction, every value can
 * still be changed through its property.
 */
using System;

namespace VaultLib
{
	/// <summary>
	/// Summary description for VaultRepositoryInfo.
	/// </summary>
	[Serializable]
	public class VaultRepositoryInfo
    {
        /// <summary>
        /// Leaves every field at its declared default.
        /// </summary>
        public VaultRepositoryInfo()
        {
        }

        /// <summary>
        /// Sets only the ids, name, revision, root version and the three flags, so the counts,
        /// sizes and status stay 0. For example, FileCount reads 0 after this constructor until the
        /// setter changes it.
        /// </summary>
        public VaultRepositoryInfo(int nID, string strUniqueRepID, string strName,
                                   long nRevID, bool bFolderSecEnabled, bool bReqCheckinComments,
                                   bool bReqExclusiveLocks, long nRootVersion)
        {
            _nRepID = nID;
            _strUniqueRepID = strUniqueRepID;
            _strRepName = strName;
            _nRevID = nRevID;
            _bFolderSecurityEnabled = bFolderSecEnabled;
            _bReqCheckinComments = bReqCheckinComments;
            _bReqExcLocks = bReqExclusiveLocks;
            _nRootVersion = nRootVersion;
        }

        /// <summary>
        /// Sets every field. It extends the twelve-argument form by inserting nTreeSize,
        /// nDeletedFolderCount and nDeletedFileCount after nDbSize. Several neighbouring parameters
        /// share a type (int counts, long sizes, three bools), so swapped arguments still compile.
        /// </summary>
        public VaultRepositoryInfo(int nID, string strUniqueRepID, string strName,
                                   long nRevID, int nFolderCount, int nFileCount,
                                   long nDbSize, long nTreeSize, int nDeletedFolderCount,
                                   int nDeletedFileCount, bool bFolderSecEnabled,
                                   bool bReqCheckinComments, bool bReqExclusiveLocks,
                                   int nStatus, long nRootVersion)
        {
            _nRepID = nID;
            _strUniqueRepID = strUniqueRepID;
            _strRepName = strName;
            _nRevID = nRevID;
            _nFolderCount = nFolderCount;
            _nFileCount = nFileCount;
            _bFolderSecurityEnabled = bFolderSecEnabled;
            _bReqCheckinComments = bReqCheckinComments;
            _bReqExcLocks = bReqExclusiveLocks;
            _nStatus = nStatus;
            _nRootVersion = nRootVersion;
            _nDbSize = nDbSize;
            _nTreeSize = nTreeSize;
            _nDeletedFolderCount = nDeletedFolderCount;
            _nDeletedFileCount = nDeletedFileCount;
        }

        /// <summary>
        /// Sets the counts, database size and status, but not TreeSize or the deleted counts, which
        /// stay 0. The overloads are told apart by argument count alone: 8, 15 or 12.
        /// </summary>
        public VaultRepositoryInfo(int nID, string strUniqueRepID, string strName,
                                   long nRevID, int nFolderCount, int nFileCount,
                                   long nDbSize, bool bFolderSecEnabled, bool bReqCheckinComments,
                                   bool bReqExclusiveLocks, int nStatus, long nRootVersion)
        {
            _nRepID = nID;
            _strUniqueRepID = strUniqueRepID;
            _strRepName = strName;
            _nRevID = nRevID;
            _nFolderCount = nFolderCount;
            _nFileCount = nFileCount;
            _nDbSize = nDbSize;
            _bFolderSecurityEnabled = bFolderSecEnabled;
            _bReqCheckinComments = bReqCheckinComments;
            _bReqExcLocks = bReqExclusiveLocks;
            _nStatus = nStatus;
            _nRootVersion = nRootVersion;
        }

        public int RepID
        {
            set => _nRepID = value;
            get => _nRepID;
        }

        public string UniqueRepID
        {
            set => _strUniqueRepID = value;
            get => _strUniqueRepID;
        }

        public string RepName
        {
            set => _strRepName = value;
            get => _strRepName;
        }

        public long RevID
        {
            set => _nRevID = value;
            get => _nRevID;
        }

        public int FolderCount
        {
            set => _nFolderCount = value;
            get => _nFolderCount;
        }

        public int FileCount
        {
            set => _nFileCount = value;
            get => _nFileCount;
        }

        /// <summary>
        /// TreeSize and DbSize are separate values, and only the fifteen-argument constructor sets
        /// TreeSize.
        /// </summary>
        public long TreeSize
        {
            set => _nTreeSize = value;
            get => _nTreeSize;
        }

        public long DbSize
        {
            set => _nDbSize = value;
            get => _nDbSize;
        }

        /// <summary>
        /// DeletedFileCount and DeletedFolderCount are likewise set only by the fifteen-argument
        /// constructor or by these setters.
        /// </summary>
        public int DeletedFileCount
        {
            set => _nDeletedFileCount = value;
            get => _nDeletedFileCount;
        }

        public int DeletedFolderCount
        {
            set => _nDeletedFolderCount = value;
            get => _nDeletedFolderCount;
        }

        public bool FolderSecurityEnabled
        {
            set => _bFolderSecurityEnabled = value;
            get => _bFolderSecurityEnabled;
        }

        /// <summary>
        /// All three constructors take the flags in the same order: folder security, then check-in
        /// comments, then exclusive locks.
        /// </summary>
        public bool RequireCheckInComments
        {
            set => _bReqCheckinComments = value;
            get => _bReqCheckinComments;
        }

        public bool RequireExclusiveLocks
        {
            set => _bReqExcLocks = value;
            get => _bReqExcLocks;
        }

        /// <summary>
        /// Status is stored as a raw int with no range check.
        /// </summary>
        public int Status
        {
            set => _nStatus = value;
            get => _nStatus;
        }

        public long RootVersion
        {
            set => _nRootVersion = value;
            get => _nRootVersion;
        }

        protected int _nRepID = 0;
        protected string _strRepName = null;
        protected long _nRevID = 0;
        protected int _nFolderCount = 0;
        protected int _nFileCount = 0;
        protected long _nTreeSize = 0;
        protected long _nDbSize = 0;
        protected int _nDeletedFolderCount = 0;
        protected int _nDeletedFileCount = 0;
        protected bool _bFolderSecurityEnabled = false;
        protected int _nStatus = 0;
        protected bool _bReqCheckinComments = false;
        protected bool _bReqExcLocks = false;
        protected string _strUniqueRepID = null;
        protected long _nRootVersion = 0;
    }
}
