/*
 * Declares XML-serializable result types describing check-out state, repository trees and their
 * differences, object versions, branch points, repository statistics and service versions. None
 * holds logic; each is a set of public fields whose names become element names, so renaming one
 * changes the XML written and expected. VaultRepositoryDelta points at a root VaultFolderDelta,
 * which nests further folder and file deltas to form a tree. Abstract bases list their subclasses
 * with XmlInclude so instances can stand where the base type is declared.
 */
using System;
using System.Xml.Serialization;
using VaultClientNetLib;

namespace VaultClientNetLib.ClientService
{
	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultCheckOutRelease
	{
		public long ID;
		public string Login;
		public string Hostname;
		/// <summary>
		/// LockedWhen is a non-nullable DateTime, so it is always written, as DateTime.MinValue if
		/// never set.
		/// </summary>
		public DateTime LockedWhen;

		public VaultCheckOutRelease()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultCheckOutUser
	{
		public string Name;
		public byte LockType;
		public DateTime LockedWhen;
		public long FolderID;
		public long Version;
		public string RepPath;
		public string LocalPath;
		public string Hostname;
		public string Comment;
		public string MiscInfo;

		public VaultCheckOutUser()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultCheckOutItem
	{
		public long FileID;
		/// <summary>
		/// A null array is omitted from the XML and stays null when read back, so code walking
		/// CheckOutUsers must treat null like an empty array.
		/// </summary>
		public VaultCheckOutUser[] CheckOutUsers;

		public VaultCheckOutItem()
		{
		}
	}

	/// <summary>
	/// A new subclass of VaultFSObjectDelta needs an entry here, or serializing it where the base
	/// type is declared fails.
	/// </summary>
	[
		XmlInclude(typeof(VaultFileDelta)),
		XmlInclude(typeof(VaultFolderDelta))
	]
	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public abstract class VaultFSObjectDelta
	{
		public long ID;
		public long Version;
		public long ObjVerID;
		public string Name;
		public string Name2;
		public int Change;
		public DateTime ModifiedDate;
		public DateTime TxDate;
		public int RefCount;
		public long PinFromObjVerID;
		public bool Snapshot;
		public bool Branched;
		public bool Virtual;

		/// <summary>
		/// The constructor is protected because the type is abstract; XmlSerializer only creates
		/// VaultFileDelta or VaultFolderDelta instances.
		/// </summary>
		protected VaultFSObjectDelta() : base()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultFileDelta : VaultFSObjectDelta
	{
		public int Mergeable;
		public int EOL;
		public long FileLength;
		public uint FileCRC;

		public VaultFileDelta()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultFolderDelta : VaultFSObjectDelta
	{
		/// <summary>
		/// The tree recurses through Folders with no depth limit in these types. Folders and Files
		/// may each be null rather than empty, just as CheckOutUsers may.
		/// </summary>
		public VaultFolderDelta[] Folders;
		public VaultFileDelta[] Files;

		public VaultFolderDelta()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultRepositoryDelta
	{
		public long BaseRevision;
		public long TargetRevision;
		public string BaseName;
		public string TargetName;
		public VaultFolderDelta Root;
		public long[] Shares;

		public VaultRepositoryDelta()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultObjectVersionInfo
	{
		public long ObjVerID;
		public long ID;
		public long Version;
		public DateTime ModifiedDate;
		public long OriginTxID;
		public string Name;
		/// <summary>
		/// NestingLevel=1 applies the array-item mapping to the strings inside each inner array of
		/// this jagged array.
		/// </summary>
		[XmlArrayItem(NestingLevel=1)]
		public string[][] ExtendedProps;

		public VaultObjectVersionInfo()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultBranchPointInfo
	{
		/// <summary>
		/// These underscore names are written unchanged as element names, so they must stay as they
		/// are to match the XML.
		/// </summary>
		public long _objid;
		public int _objprops;
		public long _baselineobjid;
		public long _baselineobjverid;
		public long _rootobjverid;
		public long _origintxid;

		public VaultBranchPointInfo()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultRepositoryInfo
	{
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

		public VaultRepositoryInfo()
		{
		}
	}
	/// <summary>
	/// This include lets a member declared as VaultServiceVersionBase hold a VaultServiceVersion
	/// with its extra build, database, OS and time zone fields.
	/// </summary>
	[XmlInclude(typeof(VaultServiceVersion))]
	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public abstract class VaultServiceVersionBase
	{
		public string Version;

		protected VaultServiceVersionBase()
		{
		}
	}
	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultServiceVersion : VaultServiceVersionBase
	{
		public string BuildVersion;
		public string DBMSVersion;
		public string OSVersionCaption;
		public string OSVersionVersion;
		public string OSVersionServicePack;
		public string TimeZone;

		public VaultServiceVersion()
		{
		}
	}
}
