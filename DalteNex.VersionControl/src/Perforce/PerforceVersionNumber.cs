using System;
using System.Xml.Serialization;

namespace DalteNex.VersionControl.Perforce 
{
    /// <summary>
    /// Peforce implementation of IProviderFileVersionNumber.
    /// </summary>
    /// <remarks>
    /// In Perforce, an incremental integer identifies each new revision of a file. New
    /// revisions are created when someone checks in a modified version of a file.
    /// </remarks>
    [Serializable]
    public class PerforceVersionNumber : IProviderFileVersionNumber, System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// -1 means no changelist is known. Name then falls back to the revision number.
        /// </summary>
        private int _changeList = -1;
        private string _versionSpec = null;
        private PerforceAction _action = PerforceAction.None;

        public override bool Equals(object v) 
        {
            // The cast requires v to be an IProviderFileVersionNumber or null; any other type
            // throws InvalidCastException here.
            return DalteNex.VersionControl.VersionNumber.Equals(this, (IProviderFileVersionNumber) v);
        }

        public string VCName
        {
            get
            {
                return "Perforce";
            }
        }


        /// <summary>
        /// Gets the hashcode for this object, allowing it to be used in hash-tables
        /// </summary>
        public override int GetHashCode()
        {
            // Uses the same VersionNumber helper class as Equals, so that equal version numbers
            // land in the same hash bucket.
            return DalteNex.VersionControl.VersionNumber.GetHashCode(this);
        }

        internal PerforceVersionNumber(PerforceConnection conn, int changeList, string versionSpec)
        {
            _changeList = changeList;

            // Ensure that we are using the correct case if this is not the local version
            if (versionSpec.IndexOf('#') < 0)
                throw new Exception("Peforce version number syntax incorrect: " + versionSpec);
            // A null connection keeps the spec exactly as given. The Local marker is built this
            // way.
            _versionSpec = (conn == null) ? versionSpec : conn.FixFilePath(versionSpec);
        }

        /// <summary>
        /// Builds the spec as path, '#', revision, e.g. "//depot/a.cs" and 3 give "//depot/a.cs#3".
        /// </summary>
        internal PerforceVersionNumber(PerforceConnection conn, int changeList, int versionNumber, string depotPath) : 
            this(conn, changeList, depotPath+"#"+versionNumber.ToString())
        {}

        internal PerforceVersionNumber(PerforceConnection conn, int changeList, int versionNumber, PerforceAction action, string depotPath) : 
            this(conn, changeList, versionNumber, depotPath)
        {
            _action = action;
        }

        public PerforceVersionNumber(System.Runtime.Serialization.SerializationInfo info, 
        System.Runtime.Serialization.StreamingContext context)
        {
            _changeList = info.GetInt32("changelist");
            _versionSpec = info.GetString("versionspec");
            try {
                // A missing or unrecognised action name falls back to None rather than failing the
                // whole deserialization.
                _action = (PerforceAction) Enum.Parse(typeof(PerforceAction), info.GetString("action"));
            } catch {
                _action = PerforceAction.None;
            }
        }

        /// <summary>
        /// Creates a version number that has no changelist.
        /// </summary>
        internal static PerforceVersionNumber FromOnlyVersionNumber(PerforceConnection conn, 
            string versionSpec) 
        {
            // -1 marks the changelist as unknown until SetChangelistFromPathAndVersion fills it
            // in.
            return new PerforceVersionNumber(conn, -1, versionSpec);
        }

        internal static PerforceVersionNumber FromOnlyVersionNumber(PerforceConnection conn,
            string depotPath, int versionNumber) 
        {
            return new PerforceVersionNumber(conn, -1, versionNumber, depotPath);
        }

        public static PerforceVersionNumber Local 
        {
            get 
            {
                // Every field holds its type's maximum (changelist Int32.MaxValue, time
                // DateTime.MaxValue), so Local sorts after any real revision. Its FullName is the
                // single character followed by "#9999999".
                return _local;
            }
        } private static PerforceVersionNumberOrderable _local = 
            new PerforceVersionNumberOrderable(null, Int32.MaxValue, 9999999, DateTime.MaxValue, '\uEEEE'.ToString());

        #region IProviderFileVersionNumber Members

        /// <summary>
        /// Gets a string representing this version number.
        /// </summary>
        public override string ToString()
        {
            return FullName;
        }


        /// <summary>
        /// Implements <see cref="IProviderFileVersionNumber.Name"/>.
        /// </summary>
        public string Name 
        { 
            get 
            { 
                // A positive changelist takes precedence. Otherwise the text after '#' is shown,
                // e.g. 3 for "//depot/a.cs#3".
                if (_changeList <= 0)
                    return VersionNumber.ToString();
                else 
                    return _changeList.ToString();
            }
        }
        
        public string FullName 
        { 
            get
            {
                return _versionSpec;
            }
        }

        /// <summary>
        /// Tests whether this is the local working version this file.
        /// </summary>
        public bool IsLocal
        {
            get 
            {
                // Only the changelist is compared, so any instance whose changelist is
                // Int32.MaxValue counts as local.
                return (_changeList == _local._changeList);
            }
        }

        /// <summary>
        /// Looks up a file's changelist via the version number and the
        /// path and sets the changelist.
        /// </summary>
        internal void SetChangelistFromPathAndVersion(PerforceConnection conn) 
        {
            using (PerforceClientStream stream = new PerforceClientStream(conn, 
                new string[] {"fstat", FullName}))
            {
                foreach (PerforceChunk chunk in stream) 
                {
                    if (chunk.Type == PerforceChunkType.Information) 
                    {
                        // fstat information lines have the form "key value". A line with no space,
                        // or one starting with a space, is skipped.
                        int firstSpace = chunk.Data.IndexOf(' ');
                        if (firstSpace > 0) 
                        {
                            string key = chunk.Data.Substring(0,firstSpace).Trim().ToLower();
                            string value = chunk.Data.Substring(firstSpace+1).Trim();
 
                            // The key is lowercased, so "headChange" matches. If several such
                            // lines arrive, the last one wins. The current changelist is passed as
                            // the default for an unparsable value.
                            if (key == "headchange")
                                _changeList = Util.Parse.ToInteger(value, _changeList);
                        }
                    }
                }
            }
            Util.Log.Trace("Perforce: SetChangelistFromPathAndVersion: {0} for {1}", 
                this.ChangeList, this.FullName);
        }

        /// <summary>
        /// Gets the path to this file in the depot, including version number by # separator.
        /// </summary>
        /// <remarks>
        /// Example return value: //depot/project/AssemblyInfo.cs#2
        /// 
        /// When comparing to a PerforceRecord's DepotPath, use the PerforceRecord's CurrentDepotFilePath 
        /// property.
        /// </remarks>
        public string DepotFilePath 
        {
            get 
            {
                // Everything before the first '#'. The constructor guarantees that a '#' is
                // present.
                return _versionSpec.Substring(0, _versionSpec.IndexOf('#'));
            }
        }

       /// <summary>
        /// Gets the version number of this file, encapsulated by this object.
        /// </summary>
        public int VersionNumber 
        {
            get 
            {
                // Everything after the first '#' must be an integer, otherwise Int32.Parse throws
                // FormatException.
                return Int32.Parse(_versionSpec.Substring(_versionSpec.IndexOf('#')+1));
            }
        }

        /// <summary>
        /// Gets the change when this file was checked in.
        /// </summary>
        public int ChangeList 
        {
            get 
            {
                return _changeList;
            }
        }
   
        internal PerforceAction Action 
        {
            get 
            {
                return _action;
            }
        }

        public ProviderFileVersionType VersionType 
        {
            get 
            {
                return PerforceFile.ConvertPerforceActionToVersionType(Action);
            }
        }

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, 
        System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("changelist", _changeList);
            info.AddValue("versionspec", _versionSpec);
            // The action is stored by name, and the serialization constructor parses it back with
            // Enum.Parse. These keys must match the ones read there.
            info.AddValue("action", _action.ToString());
        }

        #endregion
    }

    /// <summary>
    /// Extends PerforceVersionNumber to add time-orderable version numbers.
    /// </summary>
    [Serializable()]
    public class PerforceVersionNumberOrderable : PerforceVersionNumber, IProviderFileVersionNumberOrderable, System.Runtime.Serialization.ISerializable
    {
        private System.DateTime _time;

        /// <summary>
        /// The local version must sort after any new revisions.
        /// </summary>
        internal PerforceVersionNumberOrderable(PerforceConnection conn, int changeList, int versionNumber, DateTime time, PerforceAction action, string depotPath) : 
            base (conn, changeList, versionNumber, action, depotPath)
        {
            _time = time;
        }

        public PerforceVersionNumberOrderable(System.Runtime.Serialization.SerializationInfo info, 
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            try {
                _time = info.GetDateTime("time");
            } catch (System.Runtime.Serialization.SerializationException) {
                _time = DateTime.MinValue;
            }
        }

        public new void GetObjectData(System.Runtime.Serialization.SerializationInfo info, 
            System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("time", _time);
        }

        internal PerforceVersionNumberOrderable(PerforceConnection conn, int changeList, 
            int versionNumber, DateTime time, string depotPath) : 
            base(conn, changeList, versionNumber, depotPath)
        {
            _time = time;
        }

        #region IProviderFileVersionNumberOrderable Members

        internal DateTime RevisionTime 
        {
            get 
            {
                return _time;
            }
        }

        #endregion
    }
}
