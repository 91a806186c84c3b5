/*
 * Holds the fields shared by the file and folder entries of a repository delta, as plain get/set
 * properties over protected fields. The two subclasses read these fields directly in their own
 * Write methods, so adding, removing or retyping a field here changes what both of them emit. The
 * XmlInclude attributes let XmlSerializer accept a VaultFileDelta or VaultFolderDelta where this
 * base type is declared.
 */
using System;

namespace VaultLib
{
    /// <summary>
    /// Summary description for VaultFSObjectDelta.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultFileDelta))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VaultFolderDelta))]    
    public abstract class VaultFSObjectDelta
    {
        /// <summary>
        /// Empty, so every field keeps its declared default: ids, counts and the pin id start at
        /// zero, the flags at false, and the strings and ItemData at null.
        /// </summary>
        public VaultFSObjectDelta()
        {
        }

        public long ID
        {
            set => _nID = value;
            get => _nID;
        }

        public long Version
        {
            set => _nObjVersion = value;
            get => _nObjVersion;
        }

        public long ObjVerID
        {
            set => _nObjVerID = value;
            get => _nObjVerID;
        }

        public string Name
        {
            set => _strName = value;
            get => _strName;
        }

        public string Name2
        {
            set => _strName2 = value;
            get => _strName2;
        }

        /// <summary>
        /// Change is a raw int with no range check, and both Write methods emit it as-is.
        /// </summary>
        public int Change
        {
            set => _dctChange = value;
            get => _dctChange;
        }

        public VaultDateTime ModifiedDate
        {
            set => _dtModifiedDate = value;
            get => _dtModifiedDate;
        }

        public VaultDateTime TxDate
        {
            set => _dtTxDate = value;
            get => _dtTxDate;
        }

        public int RefCount
        {
            set => _nRefCount = value;
            get => _nRefCount;
        }

        public long PinFromObjVerID
        {
            set => _nPinFromObjVerID = value;
            get => _nPinFromObjVerID;
        }

        public bool Snapshot
        {
            set => _bSnapshot = value;
            get => _bSnapshot;
        }

        public bool Branched
        {
            set => _bBranched = value;
            get => _bBranched;
        }

        public bool Virtual
        {
            set => _bVirtual = value;
            get => _bVirtual;
        }

        /// <summary>
        /// Neither subclass's Write emits ItemData, so anything stored here does not reach that
        /// binary form.
        /// </summary>
        public object ItemData
        {
            set => _oItemData = value;
            get => _oItemData;
        }

        protected long _nObjVerID;
        protected long _nID;
        protected long _nObjVersion;
        protected string _strName;
        protected string _strName2;
        protected VaultDateTime _dtModifiedDate;
        protected VaultDateTime _dtTxDate;
        protected int _dctChange = 0;
        protected int _nRefCount = 0;
        protected long _nPinFromObjVerID = 0L;
        protected bool _bSnapshot = false;
        protected bool _bBranched = false;
        protected bool _bVirtual = false;
        protected object _oItemData = null;
    }
}
