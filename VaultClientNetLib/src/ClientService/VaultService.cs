/*
 * Declares the client web service's response message classes and a label item with its result, for
 * XmlSerializer in the same XML namespace as the admin service types. These classes share names
 * and XML type names with those in VaultClientNetLib.AdminService but are separate CLR types. An
 * object of one therefore cannot be assigned to the other, and moving data across means copying it
 * property by property. VaultLabelItem holds label fields plus a nested VaultLabelResult. The
 * XmlInclude list on VaultResponseItem lets any of its subtypes be read where only the base is
 * declared.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace VaultClientNetLib.ClientService {
    /// <remarks/>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseGetFile))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseAddFile))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseAddFolder))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseMove))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseCheckIn))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseUndelete))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseObliterate))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseShare))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseChangeProperty))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseChangeExtProperty))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseRename))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseRollback))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseItem {
        
        /// <summary>
        /// Always written as the first element of every response subtype below; 0 when never set.
        /// </summary>
        private int statusField;

        /// <remarks/>
        public int Status {
            get {
                // Same shape as the admin-side Status, but a value read here has to be copied by
                // hand to reach an AdminService.VaultResponseItem.
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/vault")]
    public partial class VaultLabelItem {
        
        /// <summary>
        /// A null path is left out of the XML, and an empty one is sent as an empty element;
        /// nothing here checks the value.
        /// </summary>
        private string itemPathField;
        
        /// <summary>
        /// A bool value type, so it is always written and sent as false when not set.
        /// </summary>
        private bool recursiveField;
        
        /// <summary>
        /// The label text is sent verbatim; XmlSerializer escapes characters such as angle
        /// brackets, so no escaping is needed before assignment.
        /// </summary>
        private string labelField;
        
        /// <summary>
        /// A long that defaults to 0 and is always emitted, even when the item is identified only
        /// by ItemPath.
        /// </summary>
        private long objVerIDField;
        
        private string commentField;
        
        /// <summary>
        /// Non-nullable, so an unset date is written as DateTime.MinValue rather than left out.
        /// </summary>
        private System.DateTime labelDateField;
        
        /// <summary>
        /// A reference to a nested VaultLabelResult, serialized as a child element with its three
        /// fields; null leaves it out, so code reading it after a call must check for null.
        /// </summary>
        private VaultLabelResult labelResultField;

        /// <remarks/>
        public string ItemPath {
            get {
                return this.itemPathField;
            }
            set {
                this.itemPathField = value;
            }
        }

        /// <remarks/>
        public bool Recursive {
            get {
                return this.recursiveField;
            }
            set {
                this.recursiveField = value;
            }
        }

        /// <remarks/>
        public string Label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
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
        public string Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }

        /// <remarks/>
        public System.DateTime LabelDate {
            get {
                return this.labelDateField;
            }
            set {
                this.labelDateField = value;
            }
        }

        /// <remarks/>
        public VaultLabelResult LabelResult {
            get {
                return this.labelResultField;
            }
            set {
                this.labelResultField = value;
            }
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/vault")]
    public partial class VaultLabelResult {
        
        /// <summary>
        /// Both IDs are longs that default to 0 and are always written, so a result read back with
        /// no ID in it shows 0.
        /// </summary>
        private long labelIDField;
        
        private long existingRootIDField;
        
        /// <summary>
        /// The only reference-typed member of the result; it comes back null when the element is
        /// absent.
        /// </summary>
        private string existingRootPathField;

        /// <remarks/>
        public long LabelID {
            get {
                return this.labelIDField;
            }
            set {
                this.labelIDField = value;
            }
        }

        /// <remarks/>
        public long ExistingRootID {
            get {
                return this.existingRootIDField;
            }
            set {
                this.existingRootIDField = value;
            }
        }

        /// <remarks/>
        public string ExistingRootPath {
            get {
                return this.existingRootPathField;
            }
            set {
                this.existingRootPathField = value;
            }
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseMove : VaultResponseItem {
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseCheckIn))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultResponseRollback))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseAddFile : VaultResponseItem {
        
        /// <summary>
        /// CheckIn and Rollback inherit these four fields, so a VaultResponseRollback serializes as
        /// Status, FileToken, ID, ObjVerID, Version in that order.
        /// </summary>
        private string fileTokenField;
        
        /// <summary>
        /// A long, so IDs up to 9,223,372,036,854,775,807 are carried without truncation.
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseCheckIn : VaultResponseAddFile {
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseRollback : VaultResponseCheckIn {
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseRename : VaultResponseItem {
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseUndelete : VaultResponseItem {
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseObliterate : VaultResponseItem {
        
        /// <summary>
        /// Kept apart from the arrays; no code here ties it to their lengths.
        /// </summary>
        private int countField;
        
        /// <summary>
        /// Written as a wrapper element with one string child per entry; null leaves the element
        /// out, while an empty array writes an empty wrapper.
        /// </summary>
        private string[] branchedConflictsField;
        
        /// <summary>
        /// Follows the same null-versus-empty rule as BranchedConflicts.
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseShare : VaultResponseItem {
        
        /// <summary>
        /// Declared as ID, Version, ObjVerID, which sets the element order for this class and for
        /// ChangeProperty and ChangeExtProperty, which add no fields of their own.
        /// </summary>
        private long iDField;
        
        private long versionField;
        
        /// <summary>
        /// Reordering these declarations would change the element order of all three share-based
        /// responses at once.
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseChangeProperty : VaultResponseShare {
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseChangeExtProperty : VaultResponseShare {
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseAddFolder : VaultResponseItem {
        
        /// <summary>
        /// Same fields as AddFile minus FileToken, but in a separate class with no shared base
        /// below VaultResponseItem, so a VaultResponseAddFolder cannot be handled as a
        /// VaultResponseAddFile.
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/vault")]
    public partial class VaultResponseGetFile : VaultResponseItem {
        
        /// <summary>
        /// Listed first, so it follows the inherited Status, then FileLength, FileCRC,
        /// ModifiedDate, TxDate, ObjVerID, ID, Version, EOL and FileDeltaLength in that order.
        /// </summary>
        private string fileTokenField;
        
        /// <summary>
        /// A long, so a length of 5,000,000,000 bytes fits, where an int would overflow past
        /// 2,147,483,647.
        /// </summary>
        private long fileLengthField;
        
        /// <summary>
        /// Unsigned, so the full range 0 to 4,294,967,295 stays non-negative; converting to int for
        /// arithmetic wraps values above int.MaxValue to negatives.
        /// </summary>
        private uint fileCRCField;
        
        /// <summary>
        /// Both dates are value types, always written, and default to DateTime.MinValue when unset.
        /// </summary>
        private System.DateTime modifiedDateField;
        
        private System.DateTime txDateField;
        
        private long objVerIDField;
        
        private long iDField;
        
        private long versionField;
        
        /// <summary>
        /// An int with no range check here; any value sent by the server is accepted.
        /// </summary>
        private int eOLField;
        
        /// <summary>
        /// Held apart from FileLength, and no code here computes one from the other.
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
}
