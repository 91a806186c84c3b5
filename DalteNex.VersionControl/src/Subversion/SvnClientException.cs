/*
 * Carries the trimmed error text from a failed svn run and classifies the failure by how the
 * message ends.
 */
using System;

namespace DalteNex.VersionControl.Subversion {
    public class SvnClientException: Exception {
        internal SvnClientException(string message): base(message.Trim()) {}

        public bool IsRevisionDoesNotExist {
            get { return Message.EndsWith("non-existent in that revision"); }
        }

        public bool IsPathDoesNotExist {
            get {
                return Message.EndsWith("path not found") ||
                        Message.EndsWith("path not found");
            }
        }
    }
}
