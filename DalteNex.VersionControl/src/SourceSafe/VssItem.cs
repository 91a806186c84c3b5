/*
 * Wraps one SourceSafe COM item as an IProviderFile: properties read its type, spec, checkout and
 * version data, and methods check it out, check it in, undo a checkout, fetch an old version or
 * compare it with a local file. ItemType drives most behaviour: Type, State, Children,
 * IsDifferent, IsLocallyModified and Revert all branch on it. ItemType in turn depends on
 * ProjectPath, which turns an exception while reading the spec into an empty string, so the item
 * then reads as not controlled. Most COM failures are rethrown as VssException carrying the item's
 * project path. Diffs between history entries are built by loading each version's content and
 * splitting it into lines.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;

using DalteNex.VersionControl;
using DalteNex.Util;

namespace DalteNex.VersionControl.SourceSafe
{
	/// <summary>
	/// Summarizes an SourceSafe item
	/// </summary>
    internal class VssItem : IProviderFile
    {
        /// <summary>
        /// Raw values compared against the COM item's Type; any other value makes ItemType report
        /// NotControlled.
        /// </summary>
        private const int SourceSafeTypeProject = 0;
        private const int SourceSafeTypeFile = 1;
        /// <summary>
        /// Check-in flag values; Commit ORs exactly one of them into the flags it passes to
        /// Checkin.
        /// </summary>
        private const int CheckinKeepCheckedOut = 131072;
        private const int CheckinReleaseCheckout = 65536;

        private VssDatabase _db;
        /// <summary>
        /// COM item that every member reads through; ItemType is the only member that tests it for
        /// null.
        /// </summary>
        private Interop.SourceSafe.Cls783CD4E4.IVSSItem _item;
        public VssItem(VssDatabase db, Interop.SourceSafe.Cls783CD4E4.IVSSItem item)
        {
            _db = db;
            _item = item;
        }

        //================================
        // IProviderFile Freelancing

        public VssDatabase Database
        {
            get
            {
                return _db;
            }
        }

        public VssItemType ItemType
        {
            get
            {
                // The spec check goes through FullName and ProjectPath, which yield an empty
                // string when reading the spec throws, so an unreadable item is reported as
                // NotControlled instead of failing.
                if (_item == null || FullName == null || FullName.Length == 0)
                {
                    return VssItemType.NotControlled;
                }
                if (_item.Type == SourceSafeTypeProject)
                {
                    return VssItemType.Directory;
                }
                if (_item.Type == SourceSafeTypeFile)
                {
                    // Files are split on the COM Binary flag, which decides whether Type reports
                    // Binary or Text.
                    if (_item.Binary) return VssItemType.BinaryFile;
                    return VssItemType.TextFile;
                }
                return VssItemType.NotControlled;
            }
        }

        public VssItemCheckoutStatus CheckoutState
        {
            get
            {
                // The raw integer is cast straight to the enum, so VssItemCheckoutStatus values
                // must match the numbers the COM item returns; IsDifferent, IsLocallyModified and
                // Revert compare the result against CheckedOutLocally.
                return (VssItemCheckoutStatus)_item.IsCheckedOut;
            }
        }

        public string Name
        {
            get
            {
                return _item.Name;
            }
        }
        public string FullName
        {
            get
            {
                return ProjectPath;
            }
        }
        public bool AreServerPathsEqual(string path1, string path2)
        {
            // Case-sensitive ordinal string equality, with no normalisation of separators or case.
            return path2 == path1;
        }

        public int VersionNumber
        {
            get
            {
                return _item.VersionNumber;
            }
        }
        public string TypeScm
        {
            get
            {
                return null;
            }
        }

        //================================
        // IProviderFile minimal abstractions

        public string ProjectPath
        {
            get
            {
                try
                {
                    return _item.Spec;
                }
                catch (Exception ex)
                {
                    // The exception is logged and swallowed so that callers such as FullName and
                    // ItemType see an empty path instead.
                    Log.Write(LogLevel.Error, "Error accessing SourceSafe spec: {0}", ex);
                    return "";
                }
            }
        }

        public string LocalPath
        {
            get
            {
                string retval = _item.LocalSpec;
                // An empty local spec means no working folder is set; it becomes null, which
                // CheckOut and Revert then pass on as the local path.
                if (retval.Length == 0)
                {
                    return null;
                }
                return retval;
            }
        }

        public IProviderFileVersionNumber LocalRevision
        {
            get
            {
                // Looks for a checkout held by this machine and user, compared case-insensitively.
                // If one is found, its version is the local revision, otherwise the item's current
                // version is used: current version 7 with a matching checkout at 5 gives 5.
                foreach (Interop.SourceSafe.Cls783CD4E4.IVSSCheckout checkout in _item.Checkouts)
                {
                    if (string.Compare(checkout.Machine, SmartEnvironment.MachineName, true) == 0 && string.Compare(checkout.Username, SmartEnvironment.UserName, true) == 0)
                    {
                        return new SourceSafeVersionNumber(checkout.VersionNumber.ToString());
                    }
                }
                return new SourceSafeVersionNumber(this.VersionNumber);
            }
        }

        public string Username
        {
            get
            {
                return _db.Username;
            }
        }

        public ProviderFileType Type
        {
            get
            {
                switch (ItemType)
                {
                    case VssItemType.NotControlled:
                        return ProviderFileType.NotControlled;
                    case VssItemType.Directory:
                        return ProviderFileType.Directory;
                    case VssItemType.TextFile:
                        return ProviderFileType.Text;
                    case VssItemType.BinaryFile:
                        return ProviderFileType.Binary;
                    default:
                        return ProviderFileType.Unknown;
                }
            }
        }

        public ProviderFileState State
        {
            get
            {
                // Deleted is tested first, so a deleted item reports Deleting even when ItemType
                // would say NotControlled.
                if (_item.Deleted)
                {
                    return ProviderFileState.Deleting;
                }
                if (ItemType == VssItemType.NotControlled)
                {
                    return ProviderFileState.Unknown;
                }
                return ProviderFileState.Normal;
            }
        }

        public VssItemCollection Children
        {
            get
            {
                // Only directories are enumerated; any other item gets an empty collection rather
                // than an error.
                if (ItemType == VssItemType.Directory)
                {
                    try
                    {
                        Interop.SourceSafe.Cls783CD4E4.IVSSItems items = _item.get_Items(false);
                        return new VssItemCollection(_db, items);
                    }
                    catch (Exception e)
                    {
                        throw new VssException("Can't access children of `" + ProjectPath + "`: " + e.Message, e);
                    }
                }
                return new VssItemCollection();
            }
        }

        public bool IsLocallyModified(ProviderFile file, bool checkContents)
        {
            // Order matters: directories and items not checked out here never count as modified.
            // When checkContents is false, a local checkout alone counts as a modification;
            // otherwise the content comparison in IsDifferent decides.
            if (ItemType == VssItemType.Directory)
            {
                return false;
            }
            if (CheckoutState != VssItemCheckoutStatus.CheckedOutLocally)
            {
                return false;
            }
            if (!checkContents)
            {
                return true;
            }
            return IsDifferent(file.LocalFile.FullName);
        }

        public bool IsDifferent(string localPath)
        {
            if (ItemType == VssItemType.Directory)
            {
                return false;
            }
            if (CheckoutState != VssItemCheckoutStatus.CheckedOutLocally)
            {
                return false;
            }
            try
            {
                // Reached only for files checked out locally; COM errors are wrapped with the
                // project path.
                return _item.get_IsDifferent(localPath);
            }
            catch (Exception e)
            {
                throw new VssException("Can't determine if `" + ProjectPath + "` is locally changed: " + e.Message, e);
            }
        }

        public VssVersionCollection Versions
        {
            get
            {
                try
                {
                    return new VssVersionCollection(_item.get_Versions(0));
                }
                catch (Exception e)
                {
                    throw new VssException("Can't access history of `" + ProjectPath + "`: " + e.Message, e);
                }
            }
        }

        public void CheckOut()
        {
            // Checks out into the local spec (null when none is set) with an empty comment and no
            // flags; unlike the other operations, COM errors are not wrapped here.
            _item.Checkout("", this.LocalPath, 0);
        }

        public VssCheckOutCollection Checkouts
        {
            get
            {
                try
                {
                    return new VssCheckOutCollection(this, _item.Checkouts);
                }
                catch (Exception e)
                {
                    throw new VssException("Can't access check-out list of `" + ProjectPath + "`: " + e.Message, e);
                }
            }
        }

        public void LoadVersion(string path, IProviderFileVersionNumber version)
        {
            Log.Trace("LoadVersion( {0}, {1} )", path, version);
            // The version's string form must parse as an integer or int.Parse throws; the COM
            // item's view of that version number is what gets fetched.
            Interop.SourceSafe.Cls783CD4E4.IVSSItem subitem = _item.get_Version(int.Parse(version.ToString()));
            //dump the state of sourcesafe (integer, not logical) so that debugging might
            //make more sense
            Log.Trace(
                "Load Version: version={0}, spec={1}, type={2}, deleted={3}, binary={4}, isCheckedOut={5}, localSpec={6}, name={7}",
                subitem.VersionNumber,
                subitem.Spec,
                subitem.Type,
                subitem.Deleted,
                subitem.Binary,
                subitem.IsCheckedOut,
                subitem.LocalSpec,
                subitem.Name
                );
            // Writes that version's content to path. It is passed by ref because the COM signature
            // requires it, so any change the call makes to it never reaches the caller.
            subitem.Get(ref path, 0);
        }

        public void Commit(string comment, bool leaveCheckedOut)
        {
            try
            {
                // Exactly one check-in flag is set: keep-checked-out when leaveCheckedOut is true,
                // release otherwise. The file checked in is the one at the raw LocalSpec.
                int flags = 0;
                if (leaveCheckedOut)
                {
                    flags |= CheckinKeepCheckedOut;
                }
                else
                {
                    flags |= CheckinReleaseCheckout;
                }

                _item.Checkin(comment, _item.LocalSpec, flags);
            }
            catch (Exception e) {
                throw new VssException("Can't check in the file `" + _item.LocalSpec + "`: " + e.Message, e);
            }
        }

        public void Revert() {
            // Silent no-op for directories and for items not checked out locally, matching the
            // guards in IsDifferent.
            if (ItemType == VssItemType.Directory) {
                return;
            }
            if (CheckoutState != VssItemCheckoutStatus.CheckedOutLocally) {
                return;
            }
            _item.UndoCheckout(LocalPath, 0);
        }

        public void UpdateDifferences(ProviderFile file, ProviderFileVersionCollectionReadOnly versions, IProgressProvider progress) {
            // Every entry except the last gets a diff of the next entry's lines against its own.
            // With three versions, entry 0 gets the diff from 1 to 0 and entry 1 the diff from 2
            // to 1, while entry 2 gets no diff and only has its cached data cleared.
            for (int i = 1; i < versions.Count; ++i) {
                versions[i - 1].Diffs = new LineDiffCollectionReadOnly(
                        ContentToLines(versions[i]),
                        ContentToLines(versions[i - 1]),
                        (SideBySideChunkOptions)null
                    );
            }
            versions[versions.Count - 1].ClearDataCache();
        }

        public int CompareVersions(IProviderFileVersionNumberOrderable r1, IProviderFileVersionNumberOrderable r2) {
            SourceSafeVersionNumber ver1 = (SourceSafeVersionNumber)r1;
            SourceSafeVersionNumber ver2 = (SourceSafeVersionNumber)r2;
            // Orders by major part, then minor part, returning their difference: 3.2 against 3.5
            // gives -3, and 4.0 against 3.9 gives 1. Both arguments must be
            // SourceSafeVersionNumber or the cast throws.
            int rv = ver1.VersionMajor - ver2.VersionMajor;
            if (rv == 0) {
                rv = ver1.VersionMinor - ver2.VersionMinor;
            }
            return rv;
        }

        public bool InSameBranch(IProviderFileVersionNumber ver, IProviderFileVersionNumber branch) {
            // SourceSafe doesn't have branches, so
            return true;
        }

        static private StringCollection ContentToLines(ProviderFileVersion version) {
            // Content bytes are decoded with Encoding.Default before being split into the lines
            // that UpdateDifferences compares.
            return Parse.BreakIntoLines(Transform.GetStringFromBytes(version.LoadContent(), Encoding.Default));
        }
    }
}
