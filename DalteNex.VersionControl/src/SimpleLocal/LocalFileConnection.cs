using System;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.Serialization;
using DalteNex.Util;

namespace DalteNex.VersionControl.SimpleLocal {
	/// <summary>
	/// The local file system itself: no parameters, the file on disk is its own head version.
	/// </summary>
	[Serializable]
	public class LocalFileConnection : SimpleLocalConnectionBase {
		public LocalFileConnection() {
		}

		public LocalFileConnection(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}

		public override StringHash Parameters {
			get {
				return new StringHash();
			}
			set {
			}
		}

		public override StringHash SanitizedParameters {
			get {
				return Parameters;
			}
		}

		public override void ValidateConnection(IProgressProvider progress) {
		}

		/// <summary>
		/// Nothing to record: the files on disk already are the committed state.
		/// </summary>
		public override void Commit(string comment, StringCollection localPaths) {
		}

		public override void LoadHeadData(string localPath, string destinationPath) {
			File.Copy(localPath, destinationPath, true);
		}
	}
}
