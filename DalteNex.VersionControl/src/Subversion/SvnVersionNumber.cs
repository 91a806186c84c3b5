/*
 * Identifies a Subversion revision of a path: a revision number, the path, and an optional head
 * path. When a head path is present, it is used for display and for ServerUrl. Equality and
 * hashing use the revision and the original path, not the head path. Serialization writes all
 * three fields, and a missing head path is read back as null so older data still loads. A shared
 * static instance with a fixed large revision and an empty path stands for the local copy, and
 * IsLocal also recognizes deserialized copies of it.
 */
using System;
using System.Text;
using DalteNex.Util;
using System.Runtime.Serialization;

namespace DalteNex.VersionControl.Subversion
{
    [Serializable]
    public class SvnVersionNumber : IProviderFileVersionNumberOrderable, IProviderFileVersionNumber, ISerializable
    {
        private int _version;       // actual version number,
        private string _path;       // path in the server's revision directory tree
        private string _headpath;

        public override bool Equals (object v)
        {
            // Returns false when v is null or not an SvnVersionNumber.
            SvnVersionNumber v2 = v as SvnVersionNumber;
            if (v2 == null || v2.Ordinal != Ordinal)
                return false;

            // The head path is ignored here, matching GetHashCode, so numbers that differ only in
            // head path are equal.
            return v2.LegacyUrl == LegacyUrl;
        }

        public string VCName
        {
            get {
                // Interning makes every instance return the same string object.
                return string.Intern ("Subversion");
            }
        }

        public override int GetHashCode ()
        {
            return _version.GetHashCode () ^ ((_path != null) ? _path.GetHashCode () : 0);
        }

        public SvnVersionNumber (int version, string path)
        {
            _version = version;
            _path = path;
            _headpath = null;
        }

        public SvnVersionNumber (int version, string path, string headpath)
        {
            _version = version;
            _path = path;
            _headpath = headpath;
        }

        private SvnVersionNumber (SerializationInfo s, StreamingContext context)
        {
        	_version = s.GetInt32 ("ver");
        	_path = s.GetString ("path");
        	// Data written without a "headpath" value makes GetString throw, and the head path is
        	// then left null.
        	try {
            	_headpath = s.GetString ("headpath");
        	} catch {
            	_headpath = null;
            }
        }

        public void GetObjectData (SerializationInfo s, StreamingContext context)
        {
       		s.AddValue ("ver", _version);
       		s.AddValue ("path", _path);
       		s.AddValue ("headpath", _headpath);
        }

        public static SvnVersionNumber Local {
            get {
                return _local;
            }
        }

        public override string ToString()
        {
            // Prefers the head path; revision 12 with head path "/trunk/a.c" gives
            // "/trunk/a.c#12".
            return string.Format ("{0}#{1}", (_headpath != null) ? _headpath : _path, _version);
        }

        public string Name
        {
            get {
                return _version.ToString ();
            }
        }

        public string FullName
        {
            get {
                return ToString ();
            }
        }

        public bool IsLocal
        {
            get {
                // The shared sentinel, or a deserialized copy of it (same revision and path), is local.
                return (this == _local) || (_version == _local._version && _path == _local._path);
            }
        }

        public int TreeId
        {
            get {
                return _version;
            }
        }

        /// <summary>
        /// Returns the head path when one is set, and otherwise the original path.
        /// </summary>
        public string ServerUrl
        {
            get {
                if (_headpath == null)
                    return _path;
                else
                    return _headpath;
            }
        }

        public string LegacyUrl
        {
            get {
                return _path;
            }
        }

        public ProviderFileVersionType VersionType
        {
            get {
                return ProviderFileVersionType.Unknown;
            }
        }

        public int Ordinal
        {
            get {
                return _version;
            }
        }

        /// <summary>
        /// The single shared instance returned by Local; since IsLocal compares revision and path,
        /// a deserialized copy also counts as local.
        /// </summary>
        private static SvnVersionNumber _local = new SvnVersionNumber (999999999, "");
    }
}
