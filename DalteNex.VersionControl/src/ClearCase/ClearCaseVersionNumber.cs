/*
 * Wraps a ClearCase version string and splits it at its last path separator into a branch part and
 * an ordinal part. For example, if '\' is one of ClearCaseAPI.PathSeparators, then "\main\br\4"
 * gives branch "\main\br" and ordinal "4". Equality and hashing both go through VersionNumber, so
 * equal objects share a hash. Serialization stores only the raw string, and the constructor
 * rebuilds the branch and ordinal from it through the Version setter.
 */
using System;
using System.Runtime.Serialization;

using DalteNex.Util;
using DalteNex.VersionControl;

namespace DalteNex.VersionControl.ClearCase
{
    [Serializable]
    public class ClearCaseVersionNumber : IProviderFileVersionNumberOrderable, IProviderFileVersionNumber, ISerializable
    {
        /// <summary>
        /// The setter turns null into an empty string, so after construction this field is never
        /// null.
        /// </summary>
        private string _version;
        private string _ordinal;
        private string _branch;

		public override bool Equals(object v)
		{
			return VersionNumber.Equals(this, (IProviderFileVersionNumber)v);
		}

		/// <summary>
		/// String.Intern returns the pooled instance, so every call yields the same reference.
		/// </summary>
		public string VCName { get { return String.Intern("ClearCase"); } }

		public override int GetHashCode()
		{
			return VersionNumber.GetHashCode(this);
		}

        /// <summary>
        /// The setter is the only place that assigns _branch and _ordinal, which keeps them
        /// consistent with _version.
        /// </summary>
        private string Version
        {
            get
            {
                if (_version != null) return _version;
                return string.Empty;
            }

            set
            {
                int pos;
                if (value == null)
                {
                    _version = string.Empty;
                    pos = -1;
                }
                else
                {
                    _version = value;
                    // Taking the last separator puts every earlier separator into the branch part.
                    pos = _version.LastIndexOfAny(ClearCaseAPI.PathSeparators);
                }

                // A string with no separator, such as "4", leaves both parts empty. A trailing
                // separator, as in "x\", gives an empty ordinal.
                if (pos >= 0)
                {
                    _ordinal = _version.Substring(pos+1);
                    _branch = _version.Substring(0, pos);
                }
                else
                {
                    _ordinal = String.Empty;
                    _branch = String.Empty;
                }
            }
        }

        public ClearCaseVersionNumber(string version)
        {
            Version = version;
        }

        private ClearCaseVersionNumber(SerializationInfo s, StreamingContext context)
        {
            string version = null;
            // A missing "version" entry makes GetString throw; that exception is ignored and the
            // version becomes empty.
            try
            {
                version = s.GetString("version");
            }
            catch
            {
            }

            // Goes through the setter so the branch and ordinal are derived again.
            Version = version;
        }

        public void GetObjectData(SerializationInfo s, StreamingContext context)
        {
            // Only the raw string is stored, because the other fields are rebuilt on load.
            s.AddValue("version", _version);
        }

        public override string ToString()
        {
            return _version;
        }

		public string Name
        {
            get { return _ordinal; }
        }

        public string FullName
        {
            get { return _version; }
        }
        
        public string BranchName
        {
            get { return _branch; }
        }

        public bool IsLocal
        {
            get { return ClearCaseAPI.IsCheckedOut(Version); }
        }

		public ProviderFileVersionType VersionType { get { return ProviderFileVersionType.Unknown; } }
	}
}
