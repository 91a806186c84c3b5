using System;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using DalteNex.Util;

namespace DalteNex.VersionControl.Perforce {
	/// <summary>
	/// Summary description for Connection.
	/// </summary>
	[Serializable]
	public class PerforceConnection : IProviderConnectionParameters, IProviderConnectionIdentity, ISerializable, IDisposable {
		#region private methods and fields

		/// <summary>
		/// Captures the depot path with its revision, such as "//depot/a.c#3", from `p4 opened`
		/// lines in the default changelist.
		/// </summary>
		private static Regex regexOpenedFileDefault = new Regex (
			@"^(//.*#\d+)\s.*?default\s+change.*",
			RegexOptions.Compiled
		);

		private static Regex regexOpenedFileChange = new Regex (
			@"^(//.*#\d+)\s.*?change\s+(\d+).*",
			RegexOptions.Compiled
		);

		/// <summary>
		/// The first line of a `p4 changes` entry; group 1 is the change number and group 2 is the
		/// client after '@'.
		/// </summary>
		private static Regex regexPendingChange = new Regex (
			@"^Change\s+(\d+)\s+on\s+\d+/\d+/\d+\s+by\s+[^@]+@(\S+).*",
			RegexOptions.Compiled
		);

		/// <summary>
		/// `p4 changes -c client` is used only on servers at version 2002.1 or later.
		/// </summary>
		private static PerforceServerVersion _server_version_supporting_changes_c_client = new PerforceServerVersion (2002, 1);

		private PerforceServerVersion _serverVersion;
		StringHash _perforceInfo;
		PerforceView _view; // a copy of our client view file
		string _defaultJobview; // the default jobview for this user

		string _serverRootPath;

		#region Connection parameters

		string _p4port; // local P4PORT setting
		string _p4user; // local P4USER setting
		string _p4pass; // local P4PASSWD setting
		string _p4client; // local P4CLIENT setting
		bool _isInternationalized; // yes, use unicode - parameter not in this app, but used by others...

		#endregion Connection parameters

		#endregion private methods and fields

		public PerforceConnection (string p4port, string p4user, string p4pass, string p4client, bool isInternationalized) {
			_p4port = p4port;
			_p4user = p4user;
			_p4pass = p4pass;
			_p4client = p4client;
			_isInternationalized = isInternationalized;
		}

		// Deserialization constructor.
		protected PerforceConnection (SerializationInfo info, StreamingContext context) {
			// Only the fields in Parameters are restored; cached server info, view and jobview are
			// fetched again when needed.
			Parameters = StringHash.FromSerializationInfo (info, "parameters");
		}

		public void GetObjectData (SerializationInfo info, StreamingContext context) {
			info.AddValue ("parameters", Parameters);
		}

		public void Dispose () {
		}

		public override string DisplayString {
			get { 
				// The placeholders are deliberately out of order, so the text reads port, client,
				// user.
				return string.Format ("P4PORT={0}, P4CLIENT={2}, P4USER={1}", 
					_p4port, _p4user, _p4client);
			}
		}

		public override StringHash Parameters {
			get {
				StringHash h = new StringHash();
				h["P4PORT"] = _p4port;
				h["P4USER"] = _p4user;
				// The password is kept encoded in the persisted parameters; the setter decodes it.
				h["P4PASSWD"] = ByteForm.EncodeStringOrClearText (_p4pass); // deliberately obscured
				h["P4CLIENT"] = _p4client;
				h["ix"] = _isInternationalized ? "yes" : "no";
				// This h (connection parameters) doesn't contain the source label, because
				// the source label is not part of the connection, but rather the connection's
				// usage...  See PerforceItem::SourceLabelToConnection...
				return h;
			}
			set {
				_p4port = value["P4PORT"];
				_p4user = value["P4USER"];
				_p4pass = ByteForm.DecodeStringOrClearText (value["P4PASSWD"]);
				_p4client = value["P4CLIENT"];
				if (_p4client == null) {
					_p4client = ""; // default is no client...
				}
				string ix = value["ix"];
				// Any value other than exactly "yes", including a missing one, means not
				// internationalized.
				_isInternationalized = (ix != null && ix == "yes");
			}
		}

		public override StringHash SanitizedParameters {
			get {
				StringHash h = Parameters;
				// Masks the password with one '*' per character of the encoded form, so the length
				// shown is not the real password length.
				h["P4PASSWD"] = new string ('*', h["P4PASSWD"].Length);
				return h;
			}
		}

		/// <summary>
		/// The port alone identifies the connection, so different users or clients on one server
		/// share an identity.
		/// </summary>
		public string Identity {
			get { 
				return _p4port;
			}
		}

		/// <summary>
		/// When dealing with file names, happy fun time, this is the way to be
		/// sure we handle AP?#*-$^&*%^&% CASE properly...
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public string FixFilePath (string path) {
			// Paths are case-sensitive on unix, but not on windows, and Perforce reports
			// paths in the same case that the client file specifies, so we need to control
			// the case so we match properly because our code is case-sensitive when it
			// uses paths as a collection key...
			if (ServerVersion.IsWindows) { // can't use platform, since it's our client, not our server
				// Case is folded according to the server's platform, not the client's, because
				// path keys are compared case-sensitively.
				return path.ToLower();
			}
			else {
				return path;
			}
		}

		/// <summary>
		/// Checks in order port and server type, then client, then user, completing one of three
		/// progress steps for each; the first failing check throws.
		/// </summary>
		public override void ValidateConnection (IProgressProvider progress) {
			if (progress != null) {
				progress.IncreaseNumberOfSteps(3);
			}
			//---
			// Check P4PORT
			if (progress != null) {
				progress.Activity = "Checking p4d version...";
			}
			if (_p4port.Length == 0) {
				throw new Exception ("Please supply a proper P4PORT specification.");
			}
			if (ServerVersion.Product != "P4D") {
				throw new Exception ("This is not a Perforce server (p4d).");
			}
			if (progress != null) {
				progress.CompleteSteps (1);
			}

			//--
			// Check P4CLIENT
			if (progress != null) {
				progress.Activity = "Checking client spec...";
			}
			if (_p4client.Length == 0) {
				throw new Exception ("Please supply a Perforce client in the P4CLIENT field.\n\nNOTE: Perforce client specifications are case-sensitive!");
			}

			// Must exist in the list of clients...
			bool found = false;
			foreach (string otherClient in GetClients()) {
				// Client and user names are compared with exact case, as Perforce requires.
				if (_p4client == otherClient) {
					found = true;
					break;
				}
			}
			if (!found) {
				throw new Exception ("The client `" + _p4client + "` is not is the server's client list.\n\nNOTE: Perforce client specifications are case-sensitive!");
			}

			// Also must have a well-formed client description...
			if (View == null) {
				throw new Exception ("Cannot access the client specification: " + _p4client);
			}

			if (progress != null) {
				progress.CompleteSteps (1);
			}
			//--
			// Check P4USER
			if (progress != null) {
				progress.Activity = "Checking username...";
			}
			if (_p4user.Length == 0) {
				throw new Exception ("Please supply a Perforce user name in the P4USER field.\n\nNOTE: Perforce usernames are case-sensitive!");
			}

			// Must exist in the list of users...
			found = false;
			foreach (string otherUser in GetUsers()) {
				if (_p4user == otherUser) {
					found = true;
					break;
				}
			}
			if (!found) {
				throw new Exception ("The user `" + _p4user + "` is not in the server's user-list.\n\nNOTE: Perforce usernames are case-sensitive!");
			}

			if (progress != null) {
				progress.CompleteSteps (1);
			}
		}

		#region procedures that compete with the Provider's duty

		public string Username {
			get { 
				return _p4user;
			}
		}

		#endregion procedures that compete with Provider's duty

		#region procedures specific to a Perforce connection

		public bool IsInternationalized {
			get {
				return _isInternationalized;
			}
		}

		public PerforceServerVersion ServerVersion {
			get {
				if (_serverVersion == null) {
					// Requires `p4 info` to have reported "server version"; the key is lowercased
					// in PerforceInfo.
					_serverVersion = new PerforceServerVersion (PerforceInfo["server version"]);
				}
				return _serverVersion; 
			}
		}

		/// <summary>
		/// Runs `p4 info` once and caches it as lowercased keys mapped to trimmed values, split at
		/// the first colon; any error chunk throws.
		/// </summary>
		StringHash PerforceInfo {
			get {
				// Run `p4 info` and collect the output...
				if (_perforceInfo == null) {
					StringHash h = new StringHash();
					using (PerforceClientStream p = new PerforceClientStream (this, new string[]{"info"})) {
						foreach (PerforceChunk chunk in p) {
							if (chunk.Type == PerforceChunkType.Error) {
								throw new ApplicationException ("Perforce client error:\n\n" + chunk.Data);
							}
							int colon = chunk.Data.IndexOf (':');
							if (colon > 0) {
								h[chunk.Data.Substring(0, colon).Trim().ToLower()] = chunk.Data.Substring (colon+1).Trim();
							}
							Log.Write (LogLevel.Collapsable, "Perforce Client Information: {0}", chunk);
						}
					}
					_perforceInfo = h;
				}
				return _perforceInfo;
			}
		}

		/// <summary>
		/// Return our p4cient's view of the world.
		/// </summary>
		public PerforceView View {
			get {
				if (_view == null) {
					// Get the client spec
					PerforceSpec spec = PerforceSpec.FromCommandOutput (this, new string[]{"client", "-o", _p4client});
					Log.Trace ("Client Spec: {0}:\r\n{1}", DisplayString, spec.Data.ToString ("=", "\r\n"));
					_view = new PerforceView (spec);
				}
				return _view;
			}
		}

		/// <summary>
		/// Groups opened files by changelist number, with -1 for the default changelist. The
		/// default pattern is tried first because the numbered pattern would also match "default
		/// change".
		/// </summary>
		public IDictionary GetLocalChangeListsWithFiles (string depotPath) {
			// We give back a set of local lists, of files, which are opened...
			StringCollection cmds = new StringCollection();
			cmds.Add ("opened");
			if (depotPath != null) {
				cmds.Add (depotPath);
			}

			Hashtable h = new Hashtable();
			using (PerforceClientStream p = new PerforceClientStream (this, cmds)) {
				foreach (PerforceChunk chunk in p) {
					if (chunk.Type == PerforceChunkType.Information) {
						// Format: //depot/path/to/file.ext#rev - action default|number change (type)
						int changeNumber = -2; // -1 means a default change...
						string depotPathFound = null;
						if (regexOpenedFileDefault.IsMatch (chunk.Data)) {
							changeNumber = -1;
							depotPathFound = Parse.UserString (regexOpenedFileDefault, chunk.Data, 0);
						}
						else if (regexOpenedFileChange.IsMatch (chunk.Data)) {
							changeNumber = Parse.UserInteger (regexOpenedFileChange, chunk.Data, 1);
							depotPathFound = Parse.UserString (regexOpenedFileChange, chunk.Data, 0);
						}
						if (changeNumber >= -1 && depotPathFound != null) {
							// Change -1 is the default changelist...
							ArrayList list = (ArrayList)h[changeNumber];
							if (list == null) {
								list = new ArrayList();
								h.Add (changeNumber, list);
							}
							// int.MaxValue stands for the open working revision rather than a
							// submitted revision.
							list.Add (new PerforceVersionNumber (this, changeNumber, int.MaxValue, depotPathFound));
						}
					}
					else if (chunk.Type == PerforceChunkType.Error) {
						// The "not opened" message ends reading and returns whatever was
						// collected.
						if (chunk.Data.IndexOf ("not opened") > 0) {
							// No open files isn't an error, it's a statement of fact!
							break;
						} 
						else {
							throw new ApplicationException ("Perforce client error:\n\n" + chunk.Data);
						}
					}
				}
			}
			return h;
		}

		public IDictionary GetChangeListDescriptions() {
			// We give back a set of pending changelists, including their descriptions...
			StringCollection cmds = new StringCollection();
			cmds.Add ("changes");
			cmds.Add ("-i");
			cmds.Add ("-l");
			cmds.Add ("-s");
			cmds.Add ("pending");
			// The client name is lowercased so it matches the lowercased client parsed from each
			// changelist.
			string p4client = PerforceInfo["client name"].ToLower();
			// Older servers return changes for all clients; the client filter below then keeps
			// only ours.
			if (ServerVersion.CompareTo (_server_version_supporting_changes_c_client) >= 0) {
				cmds.Add ("-c");						// restrict amount of processing we do (2002.1) 
				cmds.Add (PerforceInfo["client name"]); // restrict output (2002.1) 
			}

			// Issue a `p4 changes -s pending -l -i` command, and write out the lot...
			Hashtable h = new Hashtable();
			using (PerforceClientStream p = new PerforceClientStream (this, cmds)) {
				foreach (PerforceChunk chunk in p) {
					if (chunk.Type == PerforceChunkType.Error) {
						throw new ApplicationException ("Perforce client error:\n\n" + chunk.Data);
					}
					if (chunk.Type == PerforceChunkType.Information
						&& regexPendingChange.IsMatch (chunk.Data)) {
						// There's some command line output format issues with newlines - "\n" and "\r\n" can't
						// seem to be set right, so this code accounts for both with its whacky regex...
						string[] data = Transform.StringCollectionToArray (Parse.BreakIntoLines (chunk.Data, true, true));
						// Line one is the header, and the remaining lines joined with CRLF form
						// the description.
						string description = string.Join ("\r\n", data, 1, data.Length-1).Trim();
						int number = Parse.UserInteger (regexPendingChange, data[0], 0);
						string clientForThisChangelist = Parse.UserString (regexPendingChange, data[0], 1).ToLower();
						Log.Write (LogLevel.Optional, "number: {0}", number);
						Log.Write (LogLevel.Optional, "description: {0}", description);
						Log.Write (LogLevel.Optional, "client (vs `{1}`): `{0}`", clientForThisChangelist, p4client);
						if (clientForThisChangelist == p4client) {
							h.Add (number, description);
						}
					}
				}
			}
			return h;
		}

		public StringCollection GetLocallyChangedDepotPaths (string depotPath) {
			StringCollection c = new StringCollection();
			foreach (ICollection list in GetLocalChangeListsWithFiles(depotPath).Values) {
				foreach (PerforceVersionNumber item in list) {
					c.Add (item.DepotFilePath);
				}
			}
			return c;
		}

		/// <summary>
		/// Takes the text before the first space of each line as the username.
		/// </summary>
		public StringCollection GetUsers () {
			// Format should be: USERNAME <fullname> <email-addr> X lines of comments follow
			StringCollection c = new StringCollection();
			using (PerforceClientStream p = new PerforceClientStream (this, new string[]{"users"})) {
				foreach (PerforceChunk chunk in p) {
					if (chunk.Type == PerforceChunkType.Information) {
						int space = chunk.Data.IndexOf (' ');
						if (space > 0) {
							c.Add (chunk.Data.Substring (0, space));
						}
					}
					else if (chunk.Type == PerforceChunkType.Error) {
						throw new ApplicationException ("Perforce client error:\n\n" + chunk.Data);
					}
				}
			}
			return c;
		}
		

		internal PerforceSpec GetUserInfo (string username) {
			// Note: username may be null...
			// Format: p4 user -o username
			StringCollection cmds = new StringCollection();
			cmds.Add ("user");
			cmds.Add ("-o");
			if (username != null) {
				cmds.Add (username);
			}
			return PerforceSpec.FromCommandOutput (this, cmds);
		}

		public StringCollection GetClients () {
			// Retrieves a list of clients from the server.
			StringCollection c = new StringCollection();
			using (PerforceClientStream p = new PerforceClientStream (this, new string[]{"clients"})) {
				foreach (PerforceChunk chunk in p) {
					if (chunk.Type == PerforceChunkType.Information
						&& _clientListRegex.IsMatch (chunk.Data)) {
						c.Add (Parse.UserString (_clientListRegex, chunk.Data, 0));
					}
					else if (chunk.Type == PerforceChunkType.Error) {
						throw new ApplicationException ("Perforce client error:\n\n" + chunk.Data);
					}
				}
			}
			return c;
		}

		/// <summary>
		/// Group 1 is the client name in `p4 clients` lines such as "Client name 2003/01/01 ...".
		/// </summary>
		private static Regex _clientListRegex = new Regex (
			@"^Client\s(\S+)\s\d+.*",
			RegexOptions.Compiled
		);

		/// <summary>
		/// An empty string marks a user with no JobView, so the lookup runs only once.
		/// </summary>
		internal string DefaultJobview {
			get { 
				if (_defaultJobview == null) {
					_defaultJobview = "";
					PerforceSpec userSpec = GetUserInfo (Username);
					if (userSpec.Data.ContainsKey ("JobView")) {
						_defaultJobview = userSpec.Data["JobView"];
					}
					Log.Write (LogLevel.Collapsable, "{0}: jobview=`{1}`", DisplayString, _defaultJobview);
				}
				return _defaultJobview;
			}
		}

		public string ServerRootPath {
			get { 
				if (_serverRootPath == null) {
					Log.Write (LogLevel.Collapsable, "ServerRootPath: Computing for: {0}", this);
					_serverRootPath = View.GreatestCommonServerPath;
					Log.Write (LogLevel.Collapsable, "ServerRootPath: {0}", _serverRootPath);
				}
				return _serverRootPath;
			}
		}

		#endregion procedures specific to a Perforce connection
	}
}
