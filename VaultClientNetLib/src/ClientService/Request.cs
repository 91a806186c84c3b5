/*
 * Defines the XML-serializable request types. Each is named for an operation such as move, delete,
 * pin, check-in or get. Each derives from VaultRequestItem, so it shares ItemPath, Comment and
 * Response, and adds only the fields that operation needs. The XmlInclude lists let XmlSerializer
 * read and write any subclass where a member is declared as the base type, marking the concrete
 * type with xsi:type. The lists sit on the base type, and on VaultRequestBranch and
 * VaultRequestAddFile for their own subclasses. Every member is a public field, and each concrete
 * type keeps a public parameterless constructor because XmlSerializer needs one to create
 * instances while reading.
 */
using System;
using System.Xml.Serialization;

namespace VaultClientNetLib.ClientService
{
	/// <summary>
	/// A new VaultRequestItem subclass needs an entry here too. Without one, XmlSerializer throws
	/// when it meets an instance of that subclass in a member typed as VaultRequestItem.
	/// </summary>
	[
		XmlInclude(typeof(VaultRequestMove)),
		XmlInclude(typeof(VaultRequestCopyBranch)),
		XmlInclude(typeof(VaultRequestCheckIn)),
        XmlInclude(typeof(VaultRequestDelete)),
        XmlInclude(typeof(VaultRequestPin)),
        XmlInclude(typeof(VaultRequestUnpin)),
		XmlInclude(typeof(VaultRequestObliterate)),
		XmlInclude(typeof(VaultRequestRename)),
		XmlInclude(typeof(VaultRequestRollback)),
		XmlInclude(typeof(VaultRequestChangeProperty)),
		XmlInclude(typeof(VaultRequestChangeExtProperty)),
		XmlInclude(typeof(VaultRequestBranch)),
		XmlInclude(typeof(VaultRequestSnapshot)),
		XmlInclude(typeof(VaultRequestShareBranch)),
		XmlInclude(typeof(VaultRequestAddFile)),
		XmlInclude(typeof(VaultRequestUndoCheckOut)),
		XmlInclude(typeof(VaultRequestUndelete)),
		XmlInclude(typeof(VaultRequestShare)),
		XmlInclude(typeof(VaultRequestGetFile)),
        XmlInclude(typeof(VaultRequestAddFolder)),
        XmlInclude(typeof(VaultRequestCheckOut))
	]
	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public abstract class VaultRequestItem
	{
		/// <summary>
		/// Public field names become XML element names, so renaming ItemPath, Response or Comment
		/// changes the XML written and expected.
		/// </summary>
		public string ItemPath;
		/// <summary>
		/// A request can carry its matching VaultResponseItem; the include lists cover only request
		/// types, so the response's concrete type must be made known to the serializer through
		/// VaultResponseItem's own mappings.
		/// </summary>
		public VaultResponseItem Response;
		public string Comment;
		/// <summary>
		/// The constructor is protected because the type is abstract; only concrete subclasses are
		/// ever instantiated, and they chain to it.
		/// </summary>
		protected VaultRequestItem(){}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultRequestMove : VaultRequestItem
	{
		public string DestFolderPath;

		public VaultRequestMove()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultRequestDelete : VaultRequestItem
	{
        public VaultRequestDelete()
        {
        }
	}

    [XmlType(Namespace = "http://www.vendor.example/schemas/vault")]
    public class VaultRequestPin : VaultRequestItem
    {
        public long PinToObjVerID;
        public VaultRequestPin()
        {
        }
    }

    [XmlType(Namespace = "http://www.vendor.example/schemas/vault")]
    public class VaultRequestUnpin : VaultRequestItem
    {
        public VaultRequestUnpin()
        {
        }
    }

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultRequestObliterate : VaultRequestItem
	{
		public long ObjID;
		public long DeletionID;

		public VaultRequestObliterate()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultRequestRename : VaultRequestItem
	{
		public string NewName;

		public VaultRequestRename()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultRequestRollback : VaultRequestItem
	{
		public long ObjVerID;

		public VaultRequestRollback()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultRequestChangeProperty : VaultRequestItem
	{
		public long ObjVerID;
		public int EOL;
		public int Mergeable;

		public VaultRequestChangeProperty()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultRequestChangeExtProperty : VaultRequestItem
	{
		/// <summary>
		/// For this jagged array, NestingLevel=1 applies the array-item mapping to the strings
		/// inside each inner array rather than to the outer array of arrays.
		/// </summary>
		[XmlArrayItem(NestingLevel=1)]
		public string[][] NameValuePairs;
		public string MiscInfo1;
		public string MiscInfo2;

		public VaultRequestChangeExtProperty()
		{
		}
	}

	/// <summary>
	/// These includes let a member declared as VaultRequestBranch hold a snapshot, share-branch or
	/// copy-branch request.
	/// </summary>
	[XmlInclude(typeof(VaultRequestSnapshot))]
	[XmlInclude(typeof(VaultRequestShareBranch))]
	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	[XmlInclude(typeof(VaultRequestCopyBranch))]
	public abstract class VaultRequestBranch : VaultRequestItem
	{
		protected VaultRequestBranch() : base()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultRequestSnapshot : VaultRequestBranch
	{
		public string SnapshotPath;
		public long ObjVerID;

		public VaultRequestSnapshot()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultRequestShareBranch : VaultRequestBranch
	{
		public VaultRequestShareBranch()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultRequestCopyBranch : VaultRequestBranch
	{
		public string DestBranchPath;
		public long ObjVerID;

		public VaultRequestCopyBranch()
		{
		}
	}

	/// <summary>
	/// VaultRequestCheckIn derives from this type, so a check-in also carries FileLength, FileCRC
	/// and TimeStamp. This include lets a member typed as VaultRequestAddFile hold a check-in.
	/// </summary>
	[XmlInclude(typeof(VaultRequestCheckIn))]
	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultRequestAddFile : VaultRequestItem
	{
		public long FileLength;
		public uint FileCRC;
		/// <summary>
		/// DateTime is not nullable, so TimeStamp is always written; if it is never set it
		/// serializes as DateTime.MinValue.
		/// </summary>
		public DateTime TimeStamp;

		public VaultRequestAddFile()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultRequestCheckIn : VaultRequestAddFile
	{
		public bool KeepCheckedOut;
		public long ID;

		public long ObjVerID;

		public VaultRequestCheckIn()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultRequestUndoCheckOut : VaultRequestItem
	{
		public long ID;

		public VaultRequestUndoCheckOut()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultRequestUndelete : VaultRequestItem
	{
		public long ObjID;
		public long DeletionID;

		public VaultRequestUndelete()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultRequestShare : VaultRequestItem
	{
		public string DestFolderPath;

		public VaultRequestShare()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultRequestGetFile : VaultRequestItem
	{
		public long BaseObjVerID;
		public long TargetObjVerID;
		public long ObjID;
		public long Version;

		public VaultRequestGetFile()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultRequestAddFolder : VaultRequestItem
	{
		public VaultRequestAddFolder()
		{
		}
	}
	[XmlType(Namespace = "http://www.vendor.example/schemas/vault")]
	public class VaultRequestCheckOut : VaultRequestItem
	{
		public byte CheckOutType;

		public long TargetObjVerID;

		public string MiscInfo;

		public string LocalPath;

		public string Hostname;

		public VaultRequestCheckOut()
		{
		}
	}

}
