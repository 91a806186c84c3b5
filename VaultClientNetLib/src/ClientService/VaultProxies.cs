/*
 * Defines the XML-serializable data shapes that a SOAP client exchanges with a service.
 * XmlSerializer turns each public field into an element in declaration order, so reordering or
 * renaming fields changes the XML on the wire. VaultAuth travels as a SOAP header and carries only
 * a token. VaultObjectProperties and VaultHistoryItemBase are abstract bases whose XmlInclude
 * lists name the subclasses a reply may carry. User, group and folder-rights records reference
 * each other, and the history query embeds users.
 */
using System;
using System.Web.Services.Protocols;
using System.IO;

namespace VaultClientNetLib.ClientService
{
    /// <summary>
    /// The root attribute marks the header non-nullable, so a missing header is left out instead of
    /// being written as an xsi:nil element.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.dorlaren.com/schemas/vault", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public class VaultAuth : System.Web.Services.Protocols.SoapHeader
    {
        /// <summary>
        /// The token is the header's only payload; the class neither checks nor changes it.
        /// </summary>
        public string Token;
    }

    /// <summary>
    /// The XmlInclude entries let the serializer map an xsi:type on a member declared as this
    /// abstract base to one of these two subclasses. Deserialization can produce only the listed
    /// subclasses.
    /// </summary>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultFolderProperties))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultFileProperties))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public abstract class VaultObjectProperties
    {
        /// <summary>
        /// DateTime is a struct, so an unset date is serialized as DateTime.MinValue rather than
        /// omitted.
        /// </summary>
        public System.DateTime CheckinDate;
        public long ID;
        public long ObjVerID;
        public string Comment;
        public System.DateTime ModDate;
        public long LatestVersion;
        /// <summary>
        /// A null array writes no element, while an empty array writes an empty element.
        /// </summary>
        public string[] SharedPaths;
        public string LabeledOrigin;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public class VaultFileProperties : VaultObjectProperties
    {
        /// <summary>
        /// These integers are passed through as raw numbers, since no enum mapping is declared
        /// here.
        /// </summary>
        public int EOL;
        public int Mergeable;
        public long Length;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public class VaultFolderProperties : VaultObjectProperties
    {
        public long Size;
        public int FolderCount;
        public int FileCount;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public class KeywordFile
    {
        public string Extension;
        public string CommentStart;
        public string CommentEnd;
    }

    /// <summary>
    /// The same shape is declared again in the AdminService namespace as a separate CLR type, so
    /// values cannot be assigned between the two without copying.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public class VaultRepositoryOptions
    {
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
    /// The five subclasses are registered here so that history lists typed as this base can carry
    /// any of them through the xsi:type attribute.
    /// </summary>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultLabelItemX))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultHistoryItem))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultTxHistoryItem))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultLabeledItem))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultTxDetailHistoryItem))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public abstract class VaultHistoryItemBase
    {
        public long ID;
        public long Version;
        public long ObjVerID;
        public string Name;
        public string Comment;
        public long TxID;
        public System.DateTime TxDate;
        public string UserName;
        public string UserLogin;
        /// <summary>
        /// The UInt16 field maps to xs:unsignedShort, so values must lie between 0 and 65535.
        /// </summary>
        public System.UInt16 Type;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public class VaultLabelItemX : VaultHistoryItemBase
    {
        public long LabelID;
        public long RootID;
        public string Label;
        public System.DateTime LabelDate;
        public int NumberChanges;
        public System.DateTime LastChange;
        public System.UInt16 LabelType;
        public string LabelCreationPath;
        public string LabelPath;
        public string CurrentPath;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public class VaultTxDetailHistoryItem : VaultHistoryItemBase
    {
        public int RequestType;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public class VaultLabeledItem : VaultHistoryItemBase
    {
        public string Label;
        public string AbsolutePath;
        public int LabelType;
        public long LabelID;
        public long LabelVersion;
        public long LabelObjVerID;
    }

    /// <summary>
    /// The class adds no fields of its own; only its xsi:type name tells it apart from the base on
    /// the wire.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public class VaultTxHistoryItem : VaultHistoryItemBase
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public class VaultHistoryItem : VaultHistoryItemBase
    {
        public int HistItemType;
        public string HistoricName;
        public string MiscInfo1;
        public string MiscInfo2;
    }

    /// <summary>
    /// The request is sent as a single filter record, and any array left null is simply absent from
    /// the XML.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public class VaultHistoryQueryRequest
    {
        public bool IsFolder;
        public int RepID;
        public long TopID;
        public string TopName;
        public bool Recursive;
        public int DateFilterType;
        /// <summary>
        /// The uint field maps to xs:unsignedInt.
        /// </summary>
        public uint DateFilterMask;
        public System.DateTime BeginDate;
        public System.DateTime EndDate;
        public int SubstringType;
        public string[] Substrings;
        /// <summary>
        /// Each VaultUser is serialized in full, including its nested rights and groups.
        /// </summary>
        public VaultUser[] Users;
        public long[] Actions;
        public int CommentFilter;
        public string CommentSubstring;
        public long[] Sorts;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public class VaultUser
    {
        public int UserID;
        public string Login;
        public string Name;
        public string Password;
        public string Email;
        public string Description;
        public bool isActive;
        public int Status;
        public uint DefaultRights;
        /// <summary>
        /// XmlSerializer cannot handle circular references. If a group in BelongToGroups lists this
        /// same user object in GroupMembers, serialization throws instead of writing the graph.
        /// </summary>
        public VaultFolderRightsItem[] FolderRights;
        public VaultGroup[] BelongToGroups;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public class VaultFolderRightsItem
    {
        public long FolderID;
        public string Key;
        public int UserID;
        public int GroupID;
        public uint FolderRights;
        public string Name;
        public string Path;
        public int RepID;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public class VaultGroup
    {
        public int GroupID;
        public string Name;
        public string Description;
        public VaultUser[] GroupMembers;
        public VaultFolderRightsItem[] FolderRights;
    }

    /// <summary>
    /// The record pairs a deleted object's ID with a separate DeletionID and the time of deletion.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public class VaultDeletedObject
    {
        public int Properties;
        public long ID;
        public string Name;
        public string FullPath;
        public System.DateTime DeletionDate;
        public long DeletionID;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public class VaultLabelPromotionItem
    {
        public string ItemPath;
        public long ObjVerID;
        public long ID;
        public long Version;
        public int ChangeType;
        public string ItemName;
    }
}
