/*
 * Represents a CVS revision number as an interned dot-separated string, with one shared
 * empty-string instance standing for the local copy. Equality and hashing are handed to
 * VersionNumber. Custom serialization swaps in a proxy type so the local instance keeps its
 * identity across a round trip. ParentBranch and SplitRevision work on the dotted parts, and
 * IsRevision checks a string against the anchored revision pattern.
 */
namespace DalteNex.VersionControl.Cvs {
    using System;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using System.Runtime.Serialization;
    using DalteNex.Util;
    
    [Serializable()]
    public class CvsRevision : IProviderFileVersionNumberOrderable, IProviderFileVersionNumber, ISerializable {
        private string _revision;
        
        public override bool Equals(object v) {
            return VersionNumber.Equals(this, ((IProviderFileVersionNumber)(v)));
        }
        
        public string VCName {
            get {
                return "CVS";
            }
        }
        
        public override int GetHashCode() {
            return VersionNumber.GetHashCode(this);
        }
        
        public CvsRevision(string rev) {
            // Interning lets equal revision texts share one string object.
            this._revision = string.Intern(rev);
        }
        
        /// <summary>
        /// Deserialization uses this for ordinary revisions; it reads the "rev" value written by
        /// GetObjectData and interns it as the public constructor does.
        /// </summary>
        private CvsRevision(SerializationInfo s, StreamingContext context) {
            this._revision = string.Intern(s.GetString("rev"));
        }
        
        #region ISerializable Members
        
        public void GetObjectData(SerializationInfo s, StreamingContext context) {
            s.AddValue("rev", this._revision);
            // The shared Local instance is read back as itself, so IsLocal stays true.
            if (((object)this == (object)CvsRevision._local)) {
                // On reading, the formatter then creates a LocalReference, whose GetRealObject
                // returns this process's _local instead of a new instance holding an empty string.
                s.SetType(typeof(LocalReference));
            }
        }
        
        [Serializable()]
        private sealed class LocalReference : IObjectReference, ISerializable {
            /// <summary>
            /// The stored "rev" value is not read, because GetRealObject replaces this object.
            /// </summary>
            private LocalReference(SerializationInfo s, StreamingContext context) {
            }
            
            public void GetObjectData(SerializationInfo s, StreamingContext context) {
                s.AddValue("rev", CvsRevision._local._revision);
            }
            
            public object GetRealObject(StreamingContext context) {
                return CvsRevision._local;
            }
        }
        
        #endregion
        
        /// <summary>
        /// Anchoring both ends means the whole string must consist of allowed characters, not
        /// merely contain some.
        /// </summary>
        private static Regex _revRegex = new Regex(("^" + (RevisionRegex + "$")), RegexOptions.Compiled);
        
        /// <summary>
        /// IsLocal and GetObjectData compare against this instance by reference, so another
        /// CvsRevision built from an empty string is not local.
        /// </summary>
        private static CvsRevision _local = new CvsRevision("");
        
        public static CvsRevision Local {
            get {
                return CvsRevision._local;
            }
        }
        
        public override string ToString() {
            return this._revision;
        }
        
        public string Name {
            get {
                return this._revision;
            }
        }
        
        public string FullName {
            get {
                return this._revision;
            }
        }
        
        public bool IsLocal {
            get {
                return ((object)this == (object)CvsRevision._local);
            }
        }
        
        public CvsRevision ParentBranch {
            get {
                if (this.IsLocal) {
                    return null;
                }
                string[] revparts = this._revision.Split(new char[] {
                            '.'});
                // Revisions with one or two parts, such as "1.2", have no parent branch.
                if ((revparts.Length <= 2)) {
                    return null;
                }
                return new CvsRevision(string.Join(".", revparts, 0, ((revparts.Length - 1) 
                                & -2)));
            }
        }
        
        private static int[] SplitRevision(string rev) {
            string[] parts = rev.Split(new char[] {
                        '.'});
            int[] ret = new int[parts.Length];
            for (int i = 0; (i < parts.Length); i = (i + 1)) {
                // Each dot-separated part becomes one entry, converted by Parse.ToInteger with 0
                // as its second argument.
                ret[i] = Parse.ToInteger(parts[i], 0);
            }
            return ret;
        }
        
        public int[] SplitRevision() {
            return CvsRevision.SplitRevision(this._revision);
        }
        
        public static bool IsRevision(string rev) {
            if ((rev == null)) {
                return false;
            }
            // A null input returns false before the regex runs; "1.2.3" matches, while "1.2a" and
            // "" do not.
            return CvsRevision._revRegex.IsMatch(rev);
        }
        
        internal static string RevisionRegex {
            get {
                // Matches one or more of the letter o, digits, dots and hyphens. The escaped dot
                // is literal, and the hyphen sits last in the class, so it is literal rather than
                // a range.
                return "[o0-9" + Regex.Escape(".") + Regex.Escape("-") + "]+";
            }
        }
        
        public ProviderFileVersionType VersionType {
            get {
                return ProviderFileVersionType.Unknown;
            }
        }
    }
}
