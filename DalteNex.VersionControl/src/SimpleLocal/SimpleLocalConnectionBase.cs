using System;
using System.Collections.Specialized;
using System.Runtime.Serialization;
using DalteNex.Util;

namespace DalteNex.VersionControl.SimpleLocal {
	/// <summary>
	/// "Base" class for simple local version control connections.
	/// It implements the basic support for users of the Provider
	/// who don't want to have to jump through the hoops
	/// required by Version Control Providers if they don't want to!
	/// </summary>
	[Serializable]
	public abstract class SimpleLocalConnectionBase 
		: IProviderConnectionParameters, ISerializable {
		protected SimpleLocalConnectionBase () {
			// (Nothing to do here)
		}
	
		// Deserialization constructor.
		protected SimpleLocalConnectionBase (SerializationInfo info, StreamingContext context) {
			// Restores state only through the Parameters setter, under the same "params" key
			// GetObjectData writes.
			Parameters = StringHash.FromSerializationInfo (info, "params");
		}

		// Serialization function.
		public virtual void GetObjectData (SerializationInfo info, StreamingContext context) {
			info.AddValue ("params", Parameters);
		}
		
		public override string DisplayString {
			get { 
				return "";
			}
		}

		/// <summary>
		/// Server paths carry one leading '/'. For example "/C:/src" maps to "C:\src", and "/C:"
		/// maps to "C:\" so a bare drive stays a root.
		/// </summary>
		public string MapServerPathToLocalPath (string serverPath) {
			if (serverPath.Length == 0) { 
				return "";
			}
			string localPath = serverPath.Substring(1).Replace('/', '\\');
			if (localPath.Length == 2 && localPath[1] == ':') {
				localPath += '\\';
			}
			return localPath;
		}

		public string MapLocalPathToServerPath (string localPath) {
			// The reverse mapping strips trailing slashes, so "C:\" maps to "/C:" and round-trips
			// back to "C:\". A Unix root "/" keeps "//", which maps back to "/".
			string serverPath = '/' + localPath.Replace('\\', '/');
			while (serverPath.Length > 2 && serverPath.EndsWith("/")) {
				serverPath = serverPath.Substring (0, serverPath.Length-1);
			}
			return serverPath;
		}

		#region abstract methods

		abstract public void Commit (string comment, StringCollection localPaths);
		abstract public void LoadHeadData (string localPath, string destinationPath);

		#endregion abstract methods
	}


}
