/*
 * Defines the SOAP message classes that the admin web service client exchanges with the server,
 * shaped for XmlSerializer under one shared XML namespace. VaultAuth travels as a SOAP header
 * holding a token string. Each operation is sent as a concrete subclass of the abstract
 * VaultRequestItem, and its answer is held as a VaultResponseItem subtype in the request's
 * Response property. The XmlInclude lists on both base classes name the subtypes the serializer
 * may meet where only the base type is declared. Response subtypes are stacked, for example
 * AddFile, then CheckIn, then Rollback, so shared fields are declared once. Every member is a
 * plain field behind a get/set property, with no checks on the values.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace VaultClientNetLib.AdminService
{
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.dorlaren.com/schemas/vault", IsNullable = false)]
    public partial class VaultAuth : SoapHeader {
        
        /// <summary>
        /// Deriving from SoapHeader lets an instance be attached to web service calls as a SOAP
        /// header, with this string written as the Token child element; a null token is left out of
        /// the header element rather than rejected here.
        /// </summary>
        private string tokenField;

        /// <remarks/>
        public string Token {
            get {
                // The getter returns the stored reference as is; nothing here trims, validates or
                // caches the token.
                return this.tokenField;
            }
            set {
                this.tokenField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestCopyBranch))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestDelete))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestPin))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestUnpin))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestObliterate))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestRename))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestRollback))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestChangeProperty))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestChangeExtProperty))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestBranch))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestSnapshot))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestShareBranch))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestCheckOut))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestAddFile))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestCheckIn))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestMove))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestShare))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestGetFile))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestAddFolder))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestUndoCheckOut))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultRequestUndelete))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public abstract partial class VaultRequestItem {
        
        // The path is carried through untouched; an empty string is sent as an empty element, and
        // a null one is left out of the XML.
        private string itemPathField;
        
        // Typed as the base VaultResponseItem, so any subtype listed in the XmlInclude attributes
        // on VaultResponseItem can be stored here and round-trip with its xsi:type; assigning a
        // subtype not listed there makes XmlSerializer throw InvalidOperationException when it
        // writes the object.
        private VaultResponseItem responseField;
        
        // Shared by every request subtype, so a comment set on any concrete request is serialized
        // after ItemPath and Response, in declaration order.
        private string commentField;

        /// <remarks/>
        public string ItemPath {
            get {
                // Base-class members are written before subclass members, so a VaultRequestMove
                // goes out as ItemPath, Response, Comment, then DestFolderPath.
                return this.itemPathField;
            }
            set {
                this.itemPathField = value;
            }
        }
        
        /// <remarks/>
        public VaultResponseItem Response {
            get {
                return this.responseField;
            }
            set {
                this.responseField = value;
            }
        }
        
        /// <remarks/>
        public string Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultRequestMove : VaultRequestItem {
        
        /// <summary>
        /// The only field Move adds, placed after the three inherited elements; null leaves the
        /// element out.
        /// </summary>
        private string destFolderPathField;

        /// <remarks/>
        public string DestFolderPath {
            get {
                return this.destFolderPathField;
            }
            set {
                this.destFolderPathField = value;
            }
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultRequestDelete : VaultRequestItem {
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultRequestPin : VaultRequestItem {
        
        /// <summary>
        /// A long value type, so it is always written, and an unset request sends 0 rather than
        /// leaving the element out.
        /// </summary>
        private long pinToObjVerIDField;

        /// <remarks/>
        public long PinToObjVerID {
            get {
                return this.pinToObjVerIDField;
            }
            set {
                this.pinToObjVerIDField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultRequestUnpin : VaultRequestItem {
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultRequestObliterate : VaultRequestItem {
        
        /// <summary>
        /// Both IDs are longs with default 0, and both are always emitted, even when only one has
        /// been assigned.
        /// </summary>
        private long objIDField;
        
        /// <summary>
        /// Held as a separate long from ObjID, so the two values must be set individually; neither
        /// is derived from ItemPath.
        /// </summary>
        private long deletionIDField;

        /// <remarks/>
        public long ObjID {
            get {
                return this.objIDField;
            }
            set {
                this.objIDField = value;
            }
        }
        
        /// <remarks/>
        public long DeletionID {
            get {
                return this.deletionIDField;
            }
            set {
                this.deletionIDField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultRequestRename : VaultRequestItem {
        
        /// <summary>
        /// Only the new name is carried; the current location comes from the inherited ItemPath.
        /// </summary>
        private string newNameField;

        /// <remarks/>
        public string NewName {
            get {
                return this.newNameField;
            }
            set {
                this.newNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultRequestRollback : VaultRequestItem {
        
        /// <summary>
        /// A long, so values past int.MaxValue (2,147,483,647) fit; an unset value is sent as 0.
        /// </summary>
        private long objVerIDField;

        /// <remarks/>
        public long ObjVerID {
            get {
                return this.objVerIDField;
            }
            set {
                this.objVerIDField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultRequestChangeProperty : VaultRequestItem {
        
        /// <summary>
        /// Same element name and type as the Rollback field, but declared separately, because the
        /// two classes do not share a base below VaultRequestItem.
        /// </summary>
        private long objVerIDField;
        
        /// <summary>
        /// Sent as xs:int and always present; nothing here limits the range, so any int, including
        /// negatives, goes through.
        /// </summary>
        private int eOLField;
        
        /// <summary>
        /// Also a plain int rather than a bool, so values other than 0 and 1 serialize without
        /// complaint.
        /// </summary>
        private int mergeableField;

        /// <remarks/>
        public long ObjVerID {
            get {
                return this.objVerIDField;
            }
            set {
                this.objVerIDField = value;
            }
        }
        
        /// <remarks/>
        public int EOL {
            get {
                return this.eOLField;
            }
            set {
                this.eOLField = value;
            }
        }
        
        /// <remarks/>
        public int Mergeable {
            get {
                return this.mergeableField;
            }
            set {
                this.mergeableField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseChangeExtProperty))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseAddFile))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseAddFolder))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseMove))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseGetFile))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseUndelete))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseObliterate))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseShare))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseChangeProperty))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseRename))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseCheckIn))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseRollback))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseItem {
        
        /// <summary>
        /// Every response subtype inherits this int as its first element, and it is always written;
        /// a response built without setting it carries 0.
        /// </summary>
        private int statusField;

        /// <remarks/>
        public int Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseGetFile : VaultResponseItem {
        
        /// <summary>
        /// Declared first, so it follows the inherited Status on the wire, then FileLength, FileCRC
        /// and the rest in the order below; reordering these fields changes the element order of
        /// the message.
        /// </summary>
        private string fileTokenField;
        
        /// <summary>
        /// A long, so lengths over 2,147,483,647 bytes, for example 3,000,000,000, are carried
        /// without overflow.
        /// </summary>
        private long fileLengthField;
        
        /// <summary>
        /// Kept as uint and serialized as xs:unsignedInt, so values from 2,147,483,648 up to
        /// 4,294,967,295 stay positive; switching it to int would make such values fail to parse or
        /// turn negative.
        /// </summary>
        private uint fileCRCField;
        
        /// <summary>
        /// DateTime is a value type, so both dates are always written, and an unset one goes out as
        /// DateTime.MinValue rather than being left out.
        /// </summary>
        private System.DateTime modifiedDateField;
        
        private System.DateTime txDateField;
        
        private long objVerIDField;
        
        private long iDField;
        
        private long versionField;
        
        /// <summary>
        /// Same int type as the request's EOL, so a value read here can be passed straight into
        /// VaultRequestChangeProperty.EOL.
        /// </summary>
        private int eOLField;
        
        /// <summary>
        /// A separate long from FileLength; no code here relates the two values, so either can be
        /// larger.
        /// </summary>
        private long fileDeltaLengthField;

        /// <remarks/>
        public string FileToken {
            get {
                return this.fileTokenField;
            }
            set {
                this.fileTokenField = value;
            }
        }
        
        /// <remarks/>
        public long FileLength {
            get {
                return this.fileLengthField;
            }
            set {
                this.fileLengthField = value;
            }
        }
        
        /// <remarks/>
        public uint FileCRC {
            get {
                return this.fileCRCField;
            }
            set {
                this.fileCRCField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime ModifiedDate {
            get {
                return this.modifiedDateField;
            }
            set {
                this.modifiedDateField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime TxDate {
            get {
                return this.txDateField;
            }
            set {
                this.txDateField = value;
            }
        }
        
        /// <remarks/>
        public long ObjVerID {
            get {
                return this.objVerIDField;
            }
            set {
                this.objVerIDField = value;
            }
        }
        
        /// <remarks/>
        public long ID {
            get {
                return this.iDField;
            }
            set {
                this.iDField = value;
            }
        }
        
        /// <remarks/>
        public long Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        /// <remarks/>
        public int EOL {
            get {
                return this.eOLField;
            }
            set {
                this.eOLField = value;
            }
        }
        
        /// <remarks/>
        public long FileDeltaLength {
            get {
                return this.fileDeltaLengthField;
            }
            set {
                this.fileDeltaLengthField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseCheckIn))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseRollback))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseAddFile : VaultResponseItem {
        
        /// <summary>
        /// These four fields are inherited unchanged by VaultResponseCheckIn and
        /// VaultResponseRollback, so adding, removing or reordering a property here changes all
        /// three message shapes at once.
        /// </summary>
        private string fileTokenField;
        
        /// <summary>
        /// The XmlInclude for CheckIn and Rollback on this class lets either subtype be read where
        /// a VaultResponseAddFile is declared, not only where the root VaultResponseItem is.
        /// </summary>
        private long iDField;
        
        private long objVerIDField;
        
        private long versionField;

        /// <remarks/>
        public string FileToken {
            get {
                return this.fileTokenField;
            }
            set {
                this.fileTokenField = value;
            }
        }
        
        /// <remarks/>
        public long ID {
            get {
                return this.iDField;
            }
            set {
                this.iDField = value;
            }
        }
        
        /// <remarks/>
        public long ObjVerID {
            get {
                return this.objVerIDField;
            }
            set {
                this.objVerIDField = value;
            }
        }
        
        /// <remarks/>
        public long Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseRollback))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseCheckIn : VaultResponseAddFile {
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseRollback : VaultResponseCheckIn {
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseAddFolder : VaultResponseItem {
        
        /// <summary>
        /// Has the same three longs as AddFile, minus FileToken, but does not inherit from it, so
        /// code handling both must deal with each type separately.
        /// </summary>
        private long iDField;
        
        private long objVerIDField;
        
        private long versionField;

        /// <remarks/>
        public long ID {
            get {
                return this.iDField;
            }
            set {
                this.iDField = value;
            }
        }
        
        /// <remarks/>
        public long ObjVerID {
            get {
                return this.objVerIDField;
            }
            set {
                this.objVerIDField = value;
            }
        }
        
        /// <remarks/>
        public long Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseMove : VaultResponseItem {
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseRename : VaultResponseItem {
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseUndelete : VaultResponseItem {
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseObliterate : VaultResponseItem {
        
        /// <summary>
        /// An int held apart from the two arrays below; nothing here keeps it equal to either
        /// array's length.
        /// </summary>
        private int countField;
        
        /// <summary>
        /// Serialized as a wrapper element holding one string child per entry; a null array leaves
        /// the element out, while an empty array writes an empty wrapper, so readers may see either
        /// for "none".
        /// </summary>
        private string[] branchedConflictsField;
        
        /// <summary>
        /// Same array rules as BranchedConflicts; entries keep their order through a round-trip.
        /// </summary>
        private string[] obliteratedObjectsField;

        /// <remarks/>
        public int Count {
            get {
                return this.countField;
            }
            set {
                this.countField = value;
            }
        }
        
        /// <remarks/>
        public string[] BranchedConflicts {
            get {
                return this.branchedConflictsField;
            }
            set {
                this.branchedConflictsField = value;
            }
        }

        /// <remarks/>
        public string[] ObliteratedObjects {
            get {
                return this.obliteratedObjectsField;
            }
            set {
                this.obliteratedObjectsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseChangeProperty))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseChangeExtProperty))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseShare : VaultResponseItem {
        
        /// <summary>
        /// Declared as ID, Version, ObjVerID, which differs from AddFolder's ID, ObjVerID, Version;
        /// the element order follows the declaration order, so keep it as is rather than aligning
        /// the two.
        /// </summary>
        private long iDField;
        
        private long versionField;
        
        /// <summary>
        /// ChangeProperty and ChangeExtProperty inherit all three fields and add none, so only
        /// their xsi:type name tells them apart from a plain Share response.
        /// </summary>
        private long objVerIDField;

        /// <remarks/>
        public long ID {
            get {
                return this.iDField;
            }
            set {
                this.iDField = value;
            }
        }
        
        /// <remarks/>
        public long Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        /// <remarks/>
        public long ObjVerID {
            get {
                return this.objVerIDField;
            }
            set {
                this.objVerIDField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseChangeProperty : VaultResponseShare {
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseChangeExtProperty : VaultResponseShare {
    }
    
}
