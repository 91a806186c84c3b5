using System;

namespace VaultLib
{
    // Summary description for VaultObjectInfo.
    // This class is a container for the object ID, name and date modified.
    // It is used as a response message type to return information about an object of known ID.
    // Item could be files or folders.
    [Serializable]
    public class VaultObjectVersionInfo
    {
        /// <summary>
        /// Public setters and a parameterless constructor let XmlSerializer rebuild this response
        /// type.
        /// </summary>
        protected long _nObjVerID = 0;
        protected long _nObjID = 0;
        protected long _nObjVersion = 0;
        /// <summary>
        /// Defaults to VaultDate.EmptyDate() rather than the type's default, so an unset instance
        /// still carries that value.
        /// </summary>
        protected VaultDateTime _dtModDate = VaultDate.EmptyDate();
        protected long _nOriginTxID = 0;
        protected string _strName = null;
        protected string[][] _extprops = null;

        public VaultObjectVersionInfo()
        {
        }

        /// <summary>
        /// ExtendedProps is not taken here and starts null; set it afterwards when the caller has
        /// it.
        /// </summary>
        public VaultObjectVersionInfo(long nObjVerID, long nObjID, long nObjVersion, VaultDateTime dtModDate, long nOriginTxID, string strName)
        {
            _nObjVerID = nObjVerID;
            _nObjID = nObjID;
            _nObjVersion = nObjVersion;
            _dtModDate = dtModDate;
            _nOriginTxID = nOriginTxID;
            _strName = strName;
            _extprops = null;
        }

        public long ObjVerID
        {
            set => _nObjVerID = value;
            get => _nObjVerID;
        }

        public long ID
        {
            set => _nObjID = value;
            get => _nObjID;
        }

        public long Version
        {
            set => _nObjVersion = value;
            get => _nObjVersion;
        }

        public VaultDateTime ModifiedDate
        {
            set => _dtModDate = value;
            get => _dtModDate;
        }

        public long OriginTxID
        {
            set => _nOriginTxID = value;
            get => _nOriginTxID;
        }

        public string Name
        {
            set => _strName = value;
            get => _strName;
        }

        public string[][] ExtendedProps
        {
            set => _extprops = value;
            get => _extprops;
        }
    }
}
