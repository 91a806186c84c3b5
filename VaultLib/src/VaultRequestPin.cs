/*
 * A request item whose constructor tags it as a Pin request; it carries the object version id to
 * pin to, which is 0 until set.
 */
using System;

namespace VaultLib
{
    /// <summary>
    /// Summary description for VaultRequestPin.
    /// </summary>
    [Serializable]
    public class VaultRequestPin : VaultRequestItem
    {
        public VaultRequestPin()
        {
            _mtType = VaultRequestType.Pin;
        }

        public long PinToObjVerID
        {
            set => _nPinToObjVerID = value;
            get => _nPinToObjVerID;
        }

        protected long _nPinToObjVerID = 0;
    }
}
