/*
 * Carries a lookup of an item's version by CRC. The caller supplies the CRC, item path and object
 * ID, and the result fields FoundObjVerID and FoundVersion are filled in separately. This is a
 * plain serializable data holder with get/set access to every field.
 */
using System;

namespace VaultLib
{
    [Serializable]
    public class VaultVersionByCRCRequest
    {
        protected uint _crc = 0;
        protected string _strItemPath = string.Empty;
        protected long _nObjID = 0;

        /// <summary>
        /// Results start at -1 and stay there until set, so they can be told apart from the 0
        /// defaults on the input fields.
        /// </summary>
        protected long _nFoundObjVerID = -1;
        protected long _nFoundVersion = -1;

        public VaultVersionByCRCRequest() {}

        public VaultVersionByCRCRequest(string strItemPath, long nObjID, uint CRC) {
            _strItemPath = strItemPath;
            _nObjID = nObjID;
            _crc = CRC;
        }

        public uint CRC {
            get { return _crc; }
            set { _crc = value; }
        }

        public string ItemPath {
            get { return _strItemPath; }
            set { _strItemPath = value; }
        }

        public long ObjID {
            get { return _nObjID; }
            set { _nObjID = value; }
        }

        public long FoundObjVerID {
            get { return _nFoundObjVerID; }
            set { _nFoundObjVerID = value; }
        }

        public long FoundVersion {
            get { return _nFoundVersion; }
            set { _nFoundVersion = value; }
        }
    }
}
