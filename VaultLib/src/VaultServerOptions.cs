/*
 * Holds server configuration values whose defaults are set where the fields are declared, exposed
 * through get/set properties, several of which present one stored value in another unit or form.
 * LogArchiveNumeric maps the archive name to a number, LogLevelString and LogLevel share one
 * integer, DelaySecs and DelayMillis share one millisecond count, and DatabaseBufferSizeKB derives
 * from the byte count. Properties marked XmlIgnore are skipped by XmlSerializer, so
 * AllowedRepositoryIDs and StrictCheckoutListFiltering keep their defaults across an XML round
 * trip.
 */
using System;

namespace VaultLib
{
	[Serializable]
	public sealed class VaultServerOptions
	{
		#region Member Variables
		private string _strWorkingDirectory = @"%SYSTEMROOT%\temp";
		private int _nCacheLevel = 1;
		/// <summary>
		/// 4 * 64 * 1024 = 262144 bytes, which DatabaseBufferSizeKB reports as 256.
		/// </summary>
		private int _nDataBaseBufferSizeBytes = 4* 64* 1024;
		private string _strLogFilePath = @"%SYSTEMROOT%\temp\sgvault" ;
		private int _nLogLevel = 0;
		private string _strLogArchive = "Weekly";			// also "Never," "Daily," and "Monthly"
		private bool _bLogReverseDNSLookup = true;
		private bool _bOverWriteLogOnStartup = false;
		public string ActiveDirectoryDomain = null;
		private string _strMaxRequestLength = null;
		private string _strSessionTimeout = null;
		private int _nDelayThreshold = 10;
		private int _nDelayMilliseconds = 30000;				// 30 seconds
		private System.Collections.SortedList _slAllowedRepositoryIDs = null;
		private int _nCheckoutListDaysToExpire = 5;
		private object _checkoutsync = new object();		// syncronization object for checkout/recursive checkouts
		private VaultDateTime _dtLastCheckoutDeletion = VaultDate.EmptyDate();

		#endregion

		public string LogArchive
		{
			get {return _strLogArchive;}
			set {_strLogArchive = value;}
		}

		public int LogArchiveNumeric
		{
			get 
			{
				// The match is exact and case-sensitive; any other text, including null or
				// "weekly", falls to the default and yields 0, the same as "Never". "Monthly" maps
				// to 4, not 3.
				switch (_strLogArchive)
				{
					case "Never":
						return 0;
					case "Daily":
						return 1;
					case "Weekly":
						return 2;
					case "Monthly":
						return 4;
					default:
						return 0;
				}
			}
		}

		public string MaxRequestLength
		{
			get {return _strMaxRequestLength;}
			set {_strMaxRequestLength = value;}
		}

		public string SessionTimeOut
		{
			get {return _strSessionTimeout;}
			set {_strSessionTimeout = value;}
		}

		public string WorkingDirectory
		{
			get {return _strWorkingDirectory;}
			set {_strWorkingDirectory = value;}
		}

		public int CacheLevel
		{
			get {return _nCacheLevel;}
			set {_nCacheLevel = value;}
		}

		public int DatabaseBufferSizeBytes
		{
			get {return _nDataBaseBufferSizeBytes;}
			set {_nDataBaseBufferSizeBytes = value;}
		}

		public int DatabaseBufferSizeKB
		{
			// Integer division truncates, so 1500 bytes reports as 1.
			get {return _nDataBaseBufferSizeBytes / 1024;}
		}

		public string LogFilePath
		{
			get {return _strLogFilePath;}
			set {_strLogFilePath = value;}
		}

		public string LogLevelString
		{
			// Any nonzero level, such as 5 set through LogLevel, reads back as "Debug".
			get
				{return (_nLogLevel == 0 ? "Quiet" : "Debug");}
			set
				{
				// Only "quiet" in any letter case gives 0; every other string, including null,
				// gives 1.
				_nLogLevel = (string.Compare(value, "quiet", true) == 0 ? 0 : 1);
				}
		}

		public int LogLevel
		{
			get {return _nLogLevel;}
			set {_nLogLevel = value;}
		}

		public bool OverwriteLogOnStartup
		{
			get {return _bOverWriteLogOnStartup;}
			set {_bOverWriteLogOnStartup = value;}
		}

		public bool LogReverseDNSLookup
		{
			get {return _bLogReverseDNSLookup;}
			set {_bLogReverseDNSLookup = value;}
		}

		public int DelayThreshold
		{
			get {return _nDelayThreshold;}
			set {_nDelayThreshold = value;}
		}

		public int DelayMillis
		{
			get {return _nDelayMilliseconds;}
			set {_nDelayMilliseconds = value;}
		}

		public int DelaySecs
		{
			// Integer division drops the remainder, so 30500 ms reads as 30; setting 30 stores
			// 30000 ms.
			get {return _nDelayMilliseconds / 1000;}
			set {_nDelayMilliseconds = value * 1000;}
		}

		[System.Xml.Serialization.XmlIgnore]
		public System.Collections.SortedList AllowedRepositoryIDs
		{
			get {return _slAllowedRepositoryIDs;}
			set {_slAllowedRepositoryIDs = value;}
		}

		public int CheckoutListDaysToExpire
		{
			get {return _nCheckoutListDaysToExpire;}
			set {_nCheckoutListDaysToExpire = value;}
		}

		public VaultDateTime LastCheckoutDeletion
		{
			get {return _dtLastCheckoutDeletion;}
			set {_dtLastCheckoutDeletion = value;}
		}

		/// <summary>
		/// There is no setter, so every caller that locks on this object for the same instance gets
		/// the same object, and XmlSerializer does not write this read-only property.
		/// </summary>
		public object CheckoutSync
		{
			get {return _checkoutsync;}
		}

		[System.Xml.Serialization.XmlIgnore]
		public bool StrictCheckoutListFiltering
		{
			get {return _bStrictCheckoutListFiltering;}
			set {_bStrictCheckoutListFiltering = value;}
		}

		public bool FileCacheEnabled
		{
			get {return _bFileCacheEnabled;}
			set {_bFileCacheEnabled = value;}
		}

		public uint FileCacheDiskSizeMB
		{
			get {return _nFileCacheDiskSizeMB;}
			set {_nFileCacheDiskSizeMB = value;}
		}

		public string FileCacheDirectory
		{
			get {return _sFileCacheDirectory;}
			set {_sFileCacheDirectory = value;}
		}

		private bool _bStrictCheckoutListFiltering = false;
		#region File Cache definable data members

		private bool _bFileCacheEnabled = false;
		private uint _nFileCacheDiskSizeMB = 100;
		private string _sFileCacheDirectory = @"%SYSTEMROOT%\Temp\sgvault\filecache";
		#endregion
	}
}
