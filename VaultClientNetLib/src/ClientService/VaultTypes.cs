/*
 * Declares more XML-serializable message shapes for the same schema namespace, split across the
 * client and admin service namespaces. The admin request classes derive from VaultRequestItem, and
 * XmlInclude attributes register the subclasses that may appear wherever a base type is declared.
 * KeywordFile, VaultRepositoryOptions, VaultGroup, VaultUser and VaultFolderRightsItem repeat
 * shapes already declared in the client namespace. They are distinct CLR types, so a value moving
 * between the two services has to be copied field by field. As with the other proxies, fields are
 * written in declaration order.
 */
using System;
using System.Web.Services.Protocols;
using System.IO;

namespace VaultClientNetLib.ClientService
{
    /// <summary>
    /// The uint CRC maps to xs:unsignedInt, and the long identifiers map to xs:long.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public class VaultVersionByCRCRequest
    {
        public uint CRC;
		public string ItemPath;
        public long ObjID;
        public long FoundObjVerID;
    }

    /// <summary>
    /// The serializer writes each field of the record as its own element, in the order declared.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public class VaultBlameNode
    {
        public long OriginatingVersion;
        public int FirstLine;
        public int CountLines;
        public string UserName;
        public long ObjverID;
        public string Comment;
    }
}

namespace VaultClientNetLib.AdminService
{
	/// <summary>
	/// The class extends VaultRequestItem with a list of name/value string pairs and two free-form
	/// strings.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public class VaultRequestChangeExtProperty : VaultRequestItem
    {
		/// <summary>
		/// NestingLevel 1 applies this attribute to the strings inside each inner array rather than
		/// to the outer array of arrays.
		/// </summary>
		[System.Xml.Serialization.XmlArrayItemAttribute(NestingLevel = 1)]
		public string[][] NameValuePairs;
		public string MiscInfo1;
		public string MiscInfo2;
	}

	/// <summary>
	/// The class is abstract, so any branch request on the wire is one of the three included
	/// subclasses, picked through xsi:type.
	/// </summary>
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestShareBranch))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestSnapshot))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestCopyBranch))]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public abstract class VaultRequestBranch : VaultRequestItem
    {
    }

	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultRequestSnapshot : VaultRequestBranch
	{
		public string SnapshotPath;
        public long ObjVerID;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultRequestShareBranch : VaultRequestBranch
	{
		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to create instances when it reads
		/// XML. This subclass has no fields, so its xsi:type name alone identifies it.
		/// </summary>
		public VaultRequestShareBranch()
		{
		}
    }

	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultRequestCopyBranch : VaultRequestBranch
	{
		public string DestBranchPath;
        public long ObjVerID;
	}

	/// <summary>
	/// The class is not abstract, so a member declared as VaultRequestAddFile can carry either a
	/// plain add or a check-in. The XmlInclude is what lets the serializer tell the two apart.
	/// </summary>
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestCheckIn))]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultRequestAddFile : VaultRequestItem {
		public long FileLength;
		/// <summary>
		/// The uint FileCRC maps to xs:unsignedInt.
		/// </summary>
		public uint FileCRC;
		public System.DateTime TimeStamp;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultRequestCheckIn : VaultRequestAddFile {
        public bool KeepCheckedOut;
		public long ID;
		public long ObjVerID;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultRequestUndelete : VaultRequestItem {
		public long ObjID;
		public long DeletionID;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultRequestShare : VaultRequestItem {
		public string DestFolderPath;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultRequestGetFile : VaultRequestItem {
        public long BaseObjVerID;
		public long TargetObjVerID;
		public long ObjID;
		public long Version;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultRequestAddFolder : VaultRequestItem {
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultRequestCheckOut : VaultRequestItem {
		/// <summary>
		/// The byte field maps to xs:unsignedByte, so it carries values from 0 to 255.
		/// </summary>
		public byte CheckOutType;
		public long TargetObjVerID;
		public string MiscInfo;
		public string LocalPath;
        public string Hostname;
    }

	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultRequestUndoCheckOut : VaultRequestItem {
		public long ID;
	}

	/// <summary>
	/// The restore request carries only a file name and a password string.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultRestore {
		public string FileName;
		public string SAPassword;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultBackup {
		public string FileName;
		public string Description;
		public System.DateTime BackupDate;
	}

	/// <summary>
	/// Most settings travel as strings, so the serializer does not check that they are numbers.
	/// Only the reverse-DNS flag and the three delay values are typed.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultServerOptions {
		public string LogArchive;
		public string MaxRequestLength;
		public string SessionTimeOut;
		public string WorkingDirectory;
		public string CacheLevel;
		public string DataBaseBufferSize;
		public string LogFilePath;
		public string LogLevel;
		public string OverwriteLogOnStartup;
		public bool LogReverseDNSLookup;
		public int DelayThreshold;
		public int DelayMillis;
		public int DelaySecs;
	}

	/// <summary>
	/// This type mirrors the ClientService type with the same name and fields but is a separate CLR
	/// type.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class KeywordFile {
		public string Extension;
		public string CommentStart;
		public string CommentEnd;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultRepositoryOptions {
		public int RepID;
		public bool CheckInCommentReq;
		public bool ExclusiveLocksRequired;
		public System.String[] MergeableFileExtensions;
		public int DefaultEOL;
		public bool ExpandKeywords;
		public KeywordFile[] KeywordExpansionInfo;
		public string BugURL;
        public long MaxRequestLengthBytes;
	}

	/// <summary>
	/// The record pairs a repository folder path with a disk folder path, along with a read-only
	/// flag.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultShadowFolder {
		public int RepositoryID;
		public bool ReadOnly;
		public string ReposFolder;
		public string DiskFolder;
	}

	/// <summary>
	/// Groups and users reference each other here as in the client namespace. An object graph where
	/// a member's BelongToGroups points back to this group makes the serializer throw on the cycle.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultGroup {
		public int GroupID;
		public string Name;
		public string Description;
		public VaultUser[] GroupMembers;
		public VaultFolderRightsItem[] FolderRights;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultUser {
		public int UserID;
		public string Login;
		public string Name;
		public string Password;
		public string Email;
		public string Description;
		public bool isActive;
		public int Status;
		public uint DefaultRights;
		public VaultFolderRightsItem[] FolderRights;
		public VaultGroup[] BelongToGroups;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultFolderRightsItem {
		public long FolderID;
		public string Key;
		public int UserID;
		public int GroupID;
		public uint FolderRights;
		public string Name;
		public string Path;
		public int RepID;
	}

	/// <summary>
	/// The counts and sizes are plain value fields, so they are written as 0 when unset rather than
	/// omitted.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultRepositoryInfo {
		public int RepID;
		public string UniqueRepID;
		public string RepName;
		public long RevID;
		public int FolderCount;
		public int FileCount;
		public long TreeSize;
		public long DbSize;
		public int DeletedFileCount;
		public int DeletedFolderCount;
		public bool FolderSecurityEnabled;
		public bool RequireCheckInComments;
		public bool RequireExclusiveLocks;
		public int Status;
        public long RootVersion;
	}

	/// <summary>
	/// The abstract base holds only Version. The include lets a member typed as the base
	/// deserialize into the one shown subclass.
	/// </summary>
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultServiceVersion))]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public abstract class VaultServiceVersionBase {
		public string Version;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultServiceVersion : VaultServiceVersionBase {
		public string BuildVersion;
		public string DBMSVersion;
		public string OSVersionCaption;
		public string OSVersionVersion;
		public string OSVersionServicePack;
        public string TimeZone;
	}
}
