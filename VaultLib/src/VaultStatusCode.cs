namespace VaultLib
{
	/// <summary>
	/// Numeric result codes shared by client and server. Both sides compare plain ints, so each
	/// number must keep one meaning on both sides. Codes are grouped by hundreds: 1000s request,
	/// 1100s database, 1200s repository items, 1300s transactions, 1400s repository storage, 1500s
	/// file transfer, 1600s locking, 1700s share and branch, 1800s pin, 1900s label, 2000s delta,
	/// 2100s downloader, 2200s security, 2300s subsystem, 2400s obliteration and 2500s license
	/// activation.
	/// </summary>
	public class VaultStatusCode
	{
		/* Generic error codes */
		public const int InvalidCode =						-1;
		/// <summary>
		/// Success is 0. InvalidCode (-1) lies outside every group.
		/// </summary>
		public const int Success		=					0;
		public const int Failure		=					1;
		public const int NotImplemented =					2;

		/* request server errors */
		public const int FailNotValidLogin =				1000;   // user doesn't exist (bad username)
		public const int FailInvalidPassword =				1001;   // user exists - authorization failure is content prior to signup (bad password)
		public const int FailEncryption =					1002;   // invalid encryption method

		public const int FailRSAPermission =				1003;   // No permission/rights for use with SecureSocket option
		public const int FailRSAInvalidFormat =				1004;   // Invalid authentication format for the SSP protocol
		/// <summary>
		/// Distinct from FailInvalidSessionToken (1011). The two values are not interchangeable.
		/// </summary>
		public const int FailInvalidToken =					1005;   // The session token supplied is invalid

		/// <summary>
		/// Named as info rather than failure, though it sits among the request failures.
		/// </summary>
		public const int InfoRepHasInvalidTreePath =		1006; // Didn't create a tree path needed for the requested operation
		public const int FailNoRequests =					1007; // No service requests passed in the LVCN
		public const int FailInvalidTree =					1008; //The tree provided doesn't exist (or is corrupt)
		public const int FailPermissionDenied =				1009; // MCC Service Denied
		public const int FailInvalidRange =					1010; // Bad Pagination Range
		public const int FailInvalidSessionToken =			1011; // Invalid authentication token (throwing out and FYI, now that we use SessionToken objects)
		public const int FailInvalidChar =					1012;   // A Name/title passed in contained invalid characters
		public const int FailInvalidRevision =				1013;   // A Revision passed in contained invalid characters
		public const int FailInvalidHostname =				1014;   // A Hostname passed in contained invalid characters
		public const int FailInvalidSerialNum =				1015;   // A Serial Number passed in contained invalid characters
		public const int FailInvalidLicenseKey =			1016;   // A Key passed in contained invalid characters
		/// <summary>
		/// 1017 is not assigned in this group.
		/// </summary>
		public const int FailTooManyUsers =					1018;   // Too many active users already on the system
		public const int FailLicenseExpired =				1019;   // License Expired
		/// <summary>
		/// Named as a success although it sits among failures, so a nonzero code is not always a
		/// failure.
		/// </summary>
		public const int SuccessLicenseExpiresSoon =		1020;   // License will expire soon (warning code)
		public const int FailServiceVersionNotSupported =	1021;     // The XML Web Service version request by the client was not supported by the server
		public const int FailProxyAuthenticationRequired =	1022;    // The Proxy server request authentication

		/* database errors */
		public const int FailDBFault =						1100;   // generic database fault
		public const int FailDBConn =						1101;   // generic database conn fault
		public const int FailDBLookup =						1102;   // generic failure occurred during database query
		public const int FailDBInsert =						1103;   // generic failure occurred during database insert
		public const int FailDBReader =						1104;   // generic failure occurred during database recordset retrieval
		public const int FailDBTransaction =				1105;   // generic failure occurred with a data transaction (commit/rollback)
		public const int FailDBDelete =						1106;   // generic failure occurred during database delete
		public const int FailDBInvalidObjIDVersion =		1107;   // Database has an invalid association of ObjID and Version
		public const int FailDBInvalidTreeRecords =			1108;   // More than one record returned for a given file system item where there must be exactly one
		public const int FailDBUpdate =						1109;   // a generic error has occurred during a DB Update.
		public const int FailDBNoValidRepository =			1110;   // a generic error that states the repository does not exist
        public const int FailDBUniqueConstraintViolation =  1111;   // a database unique constraint violation occurred in an insert transaction

		/* service user errors */
		public const int FailRepInvalidTxID =				1200;  // An Invalid TxID
		public const int FailRepInvalidFSObjectRevision =	1201;  // An Invalid FS Item Revision
		public const int FailRepLockAttempt =				1202;  // Already have a mutex on a repository service
		public const int FailObjectVersionLookup =			1203;  // An error while searching repository tree
		public const int FailObjDeleted =					1204;  // An Object is deleted and the request can't proceed because of it
		public const int FailInvalidObjType =				1205;  // Invalid ObjType
		public const int FailObjPathInvalid =				1206; //InvalidPath
		public const int FailObjAlreadyExists =				1207; // Object Already exists
		public const int FailNameLengthOverflow =			1208; //overflow
		public const int FailInvalidObjID =					1209; //invalid objID passed into service
		public const int FailInvalidObjVerID =				1210; //InvalidObjVerID
		public const int FailNotOnRoot =					1211; //An item is required at the root that isn't there
		public const int FailPinnedItemPath =				1212; //Requested an illegal operation on a pinned item path (a path that was pinned)
		public const int FailDependencyRequest =			1213; //Requested an illegal operation on a dependent object
		public const int FailRenameShareConflict =			1214; //A pinned ancestor of one of the item's in the tree already has an item of the same name, but doesn't match on ObjID/RepRevision
		public const int FailRecursiveSubFolder =			1215; //Trying to add an item to a tree that is a child of itself
		public const int FailCheckInCommentRequired =		1216; //CheckIns required a comment in this Vault - but none was passed in.
		public const int FailExclusiveLockRequired =		1217; //This operation requires an exclusive lock, but user doesn't have one
		public const int FailPathLengthOverflow =			1218; //A computed rep path is too long for our schemas field length
		public const int FailNameConflict =					1219; //Another item exists with the same name, and they don't have compatible dependencies
		public const int FailObjectCheckedOut =				1220; //Object is checked out already and it is required that it NOT be.
		public const int FailAddingFolderToSecondarilyPinnedFolder =	1221; //Trying to add a folder into another tree that has been pinned to the same path (but a different ObjID)
		public const int FailRepositoryReferenceCopy =		1222; // One of the FSIs passed into the request refers to a Repository instead of a sub folder or file
		public const int FailSrcObjPathInvalid =			1223;  // Invalid Source FSObject Path
		public const int FailDestObjPathInvalid =			1224;  // Invalid Destination FSObject Path
		public const int FailIndeterminateCheckoutStatus =	1225;  // Too many restrictions were placed preventing Vault from determing if a currently checked out object was checked out by the same user or another
		public const int FailCheckoutListLockAttempt =		1226;
		public const int FailRepositoryUnavailable =		1227;  // Repository is unavailable most likely to a legacy bug
		public const int FailCheckoutObjectInPendingTx =	1228;  // FSObject is checked out but the Tx that checked it out was never completed. Contact the Vault administrator to correct the problem.


		/* transaction errors */
		public const int FailExistingTx =					1300;  //Data contained a TxID and it shouldn't have for this call
		public const int FailNoExistingTx =					1301;  //Data required a TxID and it didn't have one for this call
		public const int FailOpenTx =						1302;  //Failure to open a Transaction (probably a DB Failure)
		public const int FailCreateTxDetail =				1303;  //Failure to record Transaction Detail (probably a DB failure)
		public const int FailMalformedPathName =			1304;  //Failure because a path wasn't set up with the proper formatting
		public const int FailSaveSourceTree =				1305;  //Failure to copy over or save the source tree into the FS tables in the DB
		public const int FailCloseTx =						1306;  //Failure to Close a Transaction (close or commit)
		public const int FailPluginRefusedTx =				1307;  //Failure because a plugin decided to refuse the transaction and turn it into a no-op
		public const int FailTxItemModified =				1308;  //Failure because a item that was expected to be checked out by the user and untouched was modified
		public const int FailPluginInvalidThreadArgument =	1309;  //Invalid Process data was passed into a plugin
		public const int FailBubbleFolders =				1310;  //The Bubble Folder process failed.

		/* repository errors */
		public const int FailInvalidRepositoryDataShare =	1400;  // The physical file requested is not accessible from the web service
		public const int FailRefCountMismatch =				1401;  // A Repository file reference count (usage) was compromised
		public const int FailPinnedFolderOldVersion =		1402;  // Command failed on a pinned folder because it specified a version earlier than parent
				
		/* file transfer errors */
		public const int FailFileTokenError =				1500;  // The http session element errored
		public const int FailFileTransfer  =				1501;  // An error occurred during file transfer
		public const int FailFileStreamError =				1502;  // A file IO exception occurred while reading/writing from the stream
		public const int FailDBFileStream =					1503;  // A failure occurred trying to mov the file using the file stream (network protocol) in the DB.
		public const int FailFileNotFound =					1504;  // During file transfer the server didn't find the file requested by clients
		public const int FailFileInvalidCheckSum =			1505;  // Checksum check failed during file transfer
		public const int FailFileInvalidLength =			1506;  // An Invalid length was specified in a file transfer
		/// <summary>
		/// 1590 to 1592 sit at the top of the file transfer block. 1590 is named as a success and
		/// means a download has to follow.
		/// </summary>
		public const int SuccessRequireFileDownload =		1590;  // Local File load is not the latest version in the repository - so one needs to be downloaded
		public const int FailUserAlreadyCheckedOut =		1591;  // Client is trying to check out a file that they already have checked out
		public const int FailOtherCheckedOut =				1592;  // Client is trying to check out a file that is already checked out by someone else

		/* locking error */
		public const int FailExclusivelyLocked	=			1600;  // Exclusive lock failed
		public const int FailUnableToUnlock =				1601;  // Unlock failed (likely due to exclusive lock failure earlier)
		public const int FailOutofDateObjVerID =			1602;  // ObjVerID is out of date (old)

		/* share error */
		public const int FailItemNotShared =				1700; // Vault couldn't find the share item in the share table

		/* branch error */
		public const int FailBranchItemCheckedOut =			1701;  // Branch failed because an item was checked out
		/// <summary>
		/// Branch codes follow the single share code at 1700, so this block holds two kinds of
		/// failure.
		/// </summary>
		public const int FailBranchFolderVersionNotFoundInDatabase =	1702;  // Branch failed because the folder version was not found in the database

		/* pin error */
		public const int FailItemNotPinned =				1800; // Vault couldn't find any pinned item to what was being updated on the client (still in ClientDB)
		public const int FailCannotPinToVersionBeforeBranch = 1801; // You can't pin an item to a version before branch within a forked history

		/* label error */
		public const int FailFileLabel						= 1900; // There was an error in file labeling
		public const int FailDuplicateLabel					= 1901; // The label you selected is a duplicate (one is already associated with file)
		public const int FailInvalidLabel					= 1902; // The requested delete or update label operation was invalid
		public const int FailLabelPromotionOldLabel			= 1903; // Promoted item had an older label
		public const int FailInvalidLabelObjID				= 1904; // Label applied to an invalid objid
		public const int FailInvalidLabelName				= 1905; // Invalid label name
		public const int FailInvalidLabelRootPath			= 1906; // Invalid label root path
		public const int FailInvalidLabelFileObjVerID		= 1907; // Invalid file objverid
		public const int FailInvalidLabelSubPath            = 1908; // Sub path violation
        public const int FailLabelMultiplePaths             = 1909; // More than one path resulted from the pin.
        public const int FailLabelConversion                = 1910;   // Failure during label type conversion

		/* Delta errors */
		public const int FailDeltaCreation				    = 2000; // Couldn't create a delta file
		public const int FailDeltaApply					    = 2001; // Couldn't apply a delta file patch

		// Downloader errors
		public const int FailExistingDownload				= 2100;
		/// <summary>
		/// Downloader codes 2100 to 2108 run without gaps.
		/// </summary>
		public const int FailNoExistingDownload				= 2101;
		public const int FailCookieNotFound					= 2102;
		public const int FailCookieInvalid					= 2103;
		public const int FailBadRequest						= 2104;
		public const int FailBadResponse					= 2105;
		public const int FailTempFile						= 2106;
		public const int FailCacheWrite						= 2107;
		public const int FailCacheRead						= 2108;

		// Security errors
		public const int FailExistingGroupName				= 2200; // Can't have two groups with the same name
		public const int FailExistingUserLogin				= 2201; // Can't have two users with the same login name
		public const int FailInvalidOrMissingOption			= 2202;
		public const int FailAdminReadOnly					= 2203;
		public const int FailBackup							= 2204;
		public const int FailRestore					    = 2205;
		public const int FailNotAdmin						= 2206;
		/// <summary>
		/// Not every security code is a failure: 2207 is named as a warning and 2209 as a success.
		/// </summary>
		public const int WarnMoreActiveUsersThanLicenses	= 2207;
		public const int FailRestoreIntegratedAuthority		= 2208;
		public const int SuccessWithBadSMTPPassword			= 2209;

		// Sub System errors
		public const int FailHistoryQueryNotFound			= 2300;


		// Obliteration
		public const int FailObliterateBranchExists			= 2400; // Means master versions exist, therefore you may not obliterate a 'deleted' Fork + Branch
		public const int FailObliterateItemNotDeleted		= 2401; // Can only obliterate deleted files
		public const int FailObliterateItemShared			= 2402; // Can't deleted an item marked as a pinned share


		/* Web License Activation Codes */
		public const int FailSNInvalid						= 2500;
		public const int FailSNAlreadyRegistered			= 2501;
		public const int FailSNUnknown						= 2502;
		public const int FailSNBlacklisted					= 2503;
		public const int FailActivationRequestInvalid		= 2504;
		public const int FailSNDemo							= 2505;
		/// <summary>
		/// Named as a success although it ends a block of activation failures.
		/// </summary>
		public const int SuccessTooManyStarterPacks         = 2506;
	}
}
