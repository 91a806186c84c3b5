/*
 * Walks a VssItem tree with a stack of directories still to expand and a queue of items ready to
 * return. Each MoveNext expands popped directories until the queue holds something, so children
 * are fetched lazily. The root itself is never returned, and without recursion only its immediate
 * children are seen.
 */
using System;
using System.Collections;
using DalteNex.Util;

namespace DalteNex.VersionControl.SourceSafe {
    /// <summary>
    /// Enumerates project and file items of a VssItem.
    /// </summary>
    internal class VssItemEnumerator: IEnumerator {
        #region private fields
        bool _recursive;
        bool _includeFiles;
        bool _includeDirectories;
        bool _checkingDates;
        bool _beCheckedOutLocally;
        DateTime _earliestDate;
        DateTime _latestDate;
        /// <summary>
        /// Last in, first out, so the most recently pushed subdirectory is expanded next, giving
        /// depth-first order.
        /// </summary>
        Stack _dirs = new Stack();
        /// <summary>
        /// Holds the items found in the latest expanded directory, directories ahead of files,
        /// returned in that order.
        /// </summary>
        Queue _files = new Queue();
        VssItem _current;
        #endregion

        #region constructors
        public VssItemEnumerator(VssItem root, bool recursive, bool includeFiles, bool includeDirectories,
            DateTime earliestTime, DateTime latestTime, bool beCheckedOutLocally) {
            _dirs.Push(root);
            _recursive = recursive;
            _includeDirectories = includeDirectories;
            _includeFiles = includeFiles;
            _earliestDate = earliestTime;
            _latestDate = latestTime;
            _beCheckedOutLocally = beCheckedOutLocally;
            // Files are returned only when they have versions between the date bounds given.
            _checkingDates = true;
        }
        #endregion

        #region IEnumerator implementation
        /// <summary>
        /// IEnumerator.Reset() implementation. Not functional in Visual SourceSafe.
        /// </summary>
        public void Reset() {
            throw new Exception("VssItemEnumerator.Reset() not supported");
        }

        /// <summary>
        /// Moves the enumerator to the next item, if any.
        /// </summary>
        public bool MoveNext() {
            // Loops because an expanded directory can contribute nothing, e.g. when it is empty or
            // all its files fall outside the date range.
            while (_files.Count == 0 && _dirs.Count > 0) {
                VssItem path = (VssItem)_dirs.Pop();
                VssItemCollection paths = path.Children;
                // Skips listing subdirectories entirely when neither flag needs them.
                if (_recursive || _includeDirectories) {
                    foreach(VssItem p in paths.Directories) {
                        if (_includeDirectories) {
                            _files.Enqueue(p);
                        }
                        if (_recursive) {
                            _dirs.Push(p);
                        }
                    }
                }
                if (_includeFiles) {
                    foreach (VssItem p in paths.Files) {
                        // A file must have versions in the date range and, when requested, be
                        // checked out locally; directories get neither filter.
                        if (!_checkingDates || p.Versions.HasVersionsBetween(_earliestDate, _latestDate)) {
                            if (!_beCheckedOutLocally || p.CheckoutState == VssItemCheckoutStatus.CheckedOutLocally) {
                                _files.Enqueue(p);
                            }
                        }
                    }
                }
            }
            if (_files.Count > 0) {
                _current = (VssItem)_files.Dequeue();
                return true;
            }
            return false;
        }

        /// <summary>
        /// IEnumerator.Current implementation.
        /// </summary>
        public object Current {
            get { return _current; }
        }
        #endregion
    }
}
