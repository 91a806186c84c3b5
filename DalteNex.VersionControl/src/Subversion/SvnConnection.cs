using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization;

using DalteNex.VersionControl;
using DalteNex.Util;

namespace DalteNex.VersionControl.Subversion {
	/// <summary>
	/// Persisted through the ISerializable pair below; every field travels inside the single
	/// "parameters" StringHash, so a new field must be added to both Parameters and SetParameters.
	/// </summary>
	[Serializable]
	public class SvnConnection : IProviderConnectionParameters, IProviderConnectionIdentity, ISerializable {
		private PathMap _pathMap = null;
		internal string UserName = string.Empty;
		internal string Password = string.Empty;
		private string _serverurl = string.Empty;
		private string _localcheckout = string.Empty;

		//=====================
		// Construction

		/// <summary>
		/// Create a connection that operates against a remote server, that is, not via
		/// a local copy checked out from the repository.
		/// </summary>
		/// 
		/// <param name="serverUrl">URL of the server, e.g. https://somehost/svn/repos</param>
		/// <param name="username">Username to authenticate with</param>
		/// <param name="password">Password to authenticate with</param>
		public SvnConnection(string serverUrl, string username, string password) {
			UserName = username;
			Password = password;
			ServerUrl = serverUrl;
		}

		/// <summary>
		/// Create a connection that operates against a local copy.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Given a local directory path, create a connection to the server that provides
		/// this directory.  Does not require its identity, as it's automatically determined.
		/// </para>
		/// </remarks>
		/// 
		/// <param name="localCheckoutDirectory">local directory to get metadata from</param>
		/// <param name="username">Username to authenticate as</param>
		/// <param name="password">Password to authenticate as</param>
		public SvnConnection(DirectoryInfo localCheckoutDirectory, string username, string password) {
			UserName = username;
			Password = password;
			LocalCheckoutDirectory = localCheckoutDirectory.FullName;
			try {
				Log.Write(LogLevel.Debug, "Subversion: connection from directory: {0}", LocalCheckoutDirectory);
				// The empty file name selects the entry for the directory itself, whose ServerUrl
				// becomes the starting point before the walk upward.
				ServerUrl = new SvnDirectoryInfo(LocalCheckoutDirectory).GetEntryByFileName("").ServerUrl;
			} catch (Exception ex) {
				Log.Write(LogLevel.Debug, "Subversion: not controlled: {0}", ex);
				// Any failure reading the metadata, whatever its cause, is reported as the
				// directory not being under Subversion.
				throw new ApplicationException("Directory not controlled by Subversion: " + LocalCheckoutDirectory, ex);
			}

			//
			// Walk up the hierarchy while the parent directories are still versioned,
			// so that the connection is rooted at the top of the working copy.
			//
			try {
				string newPath;
				// Each step adopts the parent only after its ServerUrl has been read, so the first
				// unversioned parent throws before LocalCheckoutDirectory moves, leaving the last
				// versioned directory and its URL in place.
				while (!FileSystem.IsRootPath(LocalCheckoutDirectory)) {
					newPath = FileSystem.GetParentPath(LocalCheckoutDirectory);
					ServerUrl = new SvnDirectoryInfo(newPath).GetEntryByFileName("").ServerUrl;
					LocalCheckoutDirectory = newPath;
				}
			} catch {
			}
			Log.Write(LogLevel.Debug, "Subversion: path done: {0} -> {1}", LocalCheckoutDirectory, ServerUrl);
		}

		/// <summary>
		/// Used for deserializing from a .daltenex file
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected SvnConnection(SerializationInfo info, StreamingContext context) {
			// Keys absent from the stored hash leave the field initializers' empty strings in
			// place.
			SetParameters(StringHash.FromSerializationInfo(info, "parameters"));
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("parameters", Parameters);
		}

		private void SetParameters(StringHash hash) {
			if (hash["username"] != null) {
				UserName = hash["username"];
			}
			if (hash["password"] != null) {
				// Stored passwords may be encoded or plain text; both forms are accepted on read,
				// while Parameters always writes the encoded form.
				Password = ByteForm.DecodeStringOrClearText(hash["password"]);
			}
			if (hash["serverurl"] != null) {
				// Goes through the property setter, so the cached path map is dropped.
				ServerUrl = hash["serverurl"];
			}
			if (hash["localdir"] != null) {
				LocalCheckoutDirectory = hash["localdir"];
			}
		}

		public override StringHash Parameters {
			get {
				StringHash retval = new StringHash();
				retval["username"] = UserName;
				retval["password"] = ByteForm.EncodeStringOrClearText(Password);
				retval["serverurl"] = ServerUrl;
				retval["localdir"] = LocalCheckoutDirectory;
				return retval;
			}
			set {
				SetParameters(value);
			}
		}

		public override StringHash SanitizedParameters {
			get {
				StringHash retval = Parameters;
				// Keeps the length of the encoded password, not of the clear text, while hiding
				// its content.
				retval["password"] = new string('*', retval["password"].Length);
				return retval;
			}
		}

		public string Identity {
			get {
				return ServerUrl;
			}
		}

		//===============================================
		// Author-testible connection validity

		/// <summary>
		/// Test whether the connection is to a server with which we can work
		/// </summary>
		/// 
		/// <remarks>
		/// <para>
		/// Tests credentials and server identity.  By "test" i mean, engage the
		/// server in some minimal exchange to see if it can actually be reached.
		/// </para>
		/// <para>
		/// The progress provider is nullable.
		/// </para>
		/// </remarks>
		/// 
		/// <param name="progress">Optional (nullable) progress object to receive status updates and poll for cancellation.</param>
		/// 
		/// <exception cref="ConnectionInvalidException">To indicate an immediately verifiable problem has been found</exception>
		public override void ValidateConnection(IProgressProvider progress) {
			try {
				if (progress != null) {
					progress.Activity = "Checking server connectivity...";
				}
				// A listing of the server root with no prompting is the minimal exchange; any
				// failure, including a bad URL or credentials, surfaces as
				// ConnectionInvalidException.
				ExecuteCommandToFile(null, new string[] { "list", "--non-interactive", ServerUrl }, true);
			}
			catch (Exception ex) {
				throw new ConnectionInvalidException(ex.Message, ex);
			}
		}

		public override string DisplayString {
			get {
				// Placeholders are numbered out of order on purpose: the user name is argument 0
				// but printed last.
				return string.Format("server={1}, local={2}, username={0}", UserName, ServerUrl, LocalCheckoutDirectory);
			}
		}

		public string LocalUser {
			get { return UserName; }
		}

		internal string ServerUrl {
			get {
				return _serverurl;
			}
			set {
				_serverurl = value;
				// Both setters clear the path map so ProjectLocalPathMap rebuilds it from the
				// current URL and directory.
				_pathMap = null;
			}
		}
		internal string LocalCheckoutDirectory {
			get {
				return _localcheckout;
			}
			set {
				// Null is stored as empty so IsCheckedOutLocally can rely on Length; other values
				// are normalized to keep map keys consistent.
				_localcheckout = value == null ? string.Empty : FileSystem.NormalizePath(value);
				_pathMap = null;
			}
		}
		public bool IsCheckedOutLocally {
			get {
				return LocalCheckoutDirectory != null && LocalCheckoutDirectory.Length > 0;
			}
		}

		internal PathMap ProjectLocalPathMap {
			get {
				if (_pathMap == null) {
					// Built lazily; holds a single server-to-local mapping only when a local
					// directory is set, otherwise stays empty.
					_pathMap = new PathMap(true, false);
					if (IsCheckedOutLocally) {
						_pathMap.AddMapping(ServerUrl, LocalCheckoutDirectory);
					}
				}
				return _pathMap;
			}
		}

		/// <summary>
		/// Each command gets its own process manager, disposed in the finally of the calling
		/// method, so no manager is shared between commands.
		/// </summary>
		private SvnClientProcessManager AcquireProcessManager() {
			return new SvnClientProcessManager(this);
		}
		private void ReturnProcessManager(SvnClientProcessManager manager) {
			manager.Dispose();
		}

		/// <summary>
		/// Run a command directly with the client.
		/// </summary>
		/// 
		/// <param name="argv">The arguments to "svn" other than "--xml".</param>
		/// <param name="sendCredentials">Whether to permit username and password to be passed on the command-line.</param>
		/// <returns>A reader which may be used to read the command's output.</returns>
		internal PutbackReader ExecuteCommand(IList argv, bool sendCredentials) {
			SvnClientProcessManager manager = AcquireProcessManager();
			try {
				return manager.ExecuteCommand(argv, sendCredentials);
			} catch {
				throw;	//to enable C# inline debugger to stop at the given line
			} finally {
				ReturnProcessManager(manager);
			}
		}

		internal Stream ExecuteCommandRaw(IList argv, bool sendCredentials) {
			SvnClientProcessManager manager = AcquireProcessManager();
			try {
				string path = manager.ExecuteCommandToTempFile(argv, sendCredentials);
				// The temporary file is opened for read with read sharing; the caller owns the
				// returned stream and must close it.
				return File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			} catch {
				throw;	//to enable C# inline debugger to stop at the given line
			} finally {
				ReturnProcessManager(manager);
			}
		}

		internal void ExecuteCommandToFile(string path, IList argv, bool sendCredentials) {
			SvnClientProcessManager manager = AcquireProcessManager();
			try {
				manager.ExecuteCommandToFile(path, argv, sendCredentials);
			}
			catch {
				throw;	//to enable C# inline debugger to stop at the given line
			}
			finally {
				ReturnProcessManager(manager);
			}
		}

		internal string ExecuteCommandToTempFile(IList argv, bool sendCredentials) {
			SvnClientProcessManager manager = AcquireProcessManager();
			try {
				return manager.ExecuteCommandToTempFile(argv, sendCredentials);
			} catch {
				throw;	//to enable C# inline debugger to stop at the given line
			} finally {
				ReturnProcessManager(manager);
			}
		}

		internal string ExecuteCommandToString(IList argv, bool sendCredentials) {
			SvnClientProcessManager manager = AcquireProcessManager();
			try {
				return manager.ExecuteCommandToString(argv, sendCredentials);
			} catch {
				throw;	//to enable C# inline debugger to stop at the given line
			} finally {
				ReturnProcessManager(manager);
			}
		}
	}
}
