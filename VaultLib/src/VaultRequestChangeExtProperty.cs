/*
 * A request item that carries extended property changes as a jagged array of strings plus two
 * free-form info strings. Its constructor sets the inherited request type.
 */
using System;

namespace VaultLib
{
    /// <summary>
    /// Summary description for VaultRequestChangeExtProperty.
    /// </summary>
    [Serializable]
    public class VaultRequestChangeExtProperty : VaultRequestItem
    {
        public VaultRequestChangeExtProperty()
        {
            _mtType = VaultRequestType.ExtPropertyChanged;	// RITYPE_CHANGE_EXTENDED_PROPERTY
        }

        /// <summary>
        /// Nothing here checks the length of the outer or inner arrays, and the array stays null
        /// until set.
        /// </summary>
        public string[][] NameValuePairs
        {
            set => _strNameValuePairs = value;
            get => _strNameValuePairs;
        }

        public string MiscInfo1
        {
            set => _strMiscInfo1 = value;
            get => _strMiscInfo1;
        }

        public string MiscInfo2
        {
            set => _strMiscInfo2 = value;
            get => _strMiscInfo2;
        }

        protected string[][] _strNameValuePairs = null;
        protected string _strMiscInfo1 = null;
        protected string _strMiscInfo2 = null;
    }
}
