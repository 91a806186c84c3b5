using System;
using System.Collections;
using DalteNex.Util;

namespace DalteNex.VersionControl.SourceSafe {
    /// <summary>
    /// Enumerates project and file paths of a VssItem.
    /// </summary>
	public class VssItemPathEnumerator: IEnumerator {
        #region private fields
        VssItemEnumerator _enum;
        #endregion

        #region constructors
        internal VssItemPathEnumerator(VssItem root, bool recursive, bool includeFiles, bool includeDirectories, 
            DateTime earliestTime, DateTime latestTime, bool beCheckedOutLocally) {
            _enum = new VssItemEnumerator(root, recursive, includeFiles, includeDirectories, earliestTime, latestTime, beCheckedOutLocally);
        }
        #endregion

        #region IEnumerator implementation
        /// <summary>
        /// IEnumerator.Current implementation.
        /// </summary>
        public object Current {
            // Returns the project path of the current item; before the first successful MoveNext
            // the current item is null and this throws.
            get { return ((VssItem)_enum.Current).ProjectPath; }
        }

        /// <summary>
        /// IEnumerator.Reset() implementation. Not functional in Visual SourceSafe.
        /// </summary>
        public void Reset() {
            // Always throws, since the inner enumerator does not support Reset.
            _enum.Reset();
        }

        /// <summary>
        /// Moves the enumerator to the next item, if any.
        /// </summary>
        public bool MoveNext() {
            bool result = _enum.MoveNext();
            return result;
        }
        #endregion
	}
}
