/*
 * Describes a delta between two repository revisions: their numbers and names, the root of the
 * folder delta tree, and a Shares array of longs.
 */
using System;

namespace VaultLib
{
    /// <summary>
    /// Summary description for VaultRepositoryDelta.
    /// </summary>
    [Serializable]
    public class VaultRepositoryDelta
    {

        public VaultRepositoryDelta()
        {
        }

        public long BaseRevision
        {
            set => _nBaseRevision = value;
            get => _nBaseRevision;
        }

        public long TargetRevision
        {
            set => _nTargetRevision = value;
            get => _nTargetRevision;
        }

        public string BaseName
        {
            set => _strBaseName = value;
            get => _strBaseName;
        }

        public string TargetName
        {
            set => _strTargetName = value;
            get => _strTargetName;
        }

        /// <summary>
        /// Root is the top VaultFolderDelta, and its Write serializes the whole tree beneath it.
        /// </summary>
        public VaultFolderDelta Root
        {
            set => _fdRoot = value;
            get => _fdRoot;
        }

        /// <summary>
        /// Shares stays null until it is set, so readers must handle a null array.
        /// </summary>
        public long[] Shares
        {
            set => _alShares = value;
            get => _alShares;
        }

        protected long _nBaseRevision;
        protected long _nTargetRevision;
        protected string _strBaseName;
        protected string _strTargetName;
        protected VaultFolderDelta _fdRoot;
        protected long[] _alShares = null;
    }
}
