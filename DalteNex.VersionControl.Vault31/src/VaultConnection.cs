/*
 * Holds the settings for one Vault server connection and builds a logged-in Vault client from them
 * only when first needed. The settings are serialized as a string hash in which the password is
 * stored encoded. The ClientInstance getter checks the runtime and the installed client versions,
 * creates the client, registers its event listeners and logs in. Repository then selects the
 * configured repository on that client, and the path map, root path and change-set lookups build
 * on both. The event handlers copy Vault progress messages into the log and drop the cached path
 * map when working folder associations change.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Collections;

using VaultClientOperationsLib;
using VaultClientNetLib;
using VaultLib;

using DalteNex.Util;
using DalteNex.GuiUtil;

namespace DalteNex.VersionControl.Vault31
{
	/// <summary>
	/// Serialization writes and reads only the Parameters hash under the key "parameters", so the
	/// client instance and path map are not stored and are rebuilt after deserialization.
	/// </summary>
	[Serializable]
	public class VaultConnection : IProviderConnectionParameters, ISerializable
	{
		private const bool _useFileSystemWatchers = false;

		/// <summary>
		/// Cached mapping of repository paths to disk folders; null means it must be rebuilt, which
		/// the working-folder event handlers force.
		/// </summary>
		private PathMap _pathMap = null;
		/// <summary>
		/// Created on first access to ClientInstance and reset to null whenever login fails, so the
		/// next access retries the whole setup.
		/// </summary>
		private ClientInstance _clientInstance = null;

		#region constructors

		/// <summary>
		/// Only stores the values; nothing contacts the server until ClientInstance or Repository
		/// is read.
		/// </summary>
		public VaultConnection(string username, string password, string host, string repository, bool useSsl)
		{
			_username = username;
			_password = password;
			_host = host;
			_repository = repository;
			_ssl = useSsl;
		}

		/// <summary>
		/// Goes through the Parameters setter, so the password is decoded and _ssl keeps its
		/// default false when the hash has no "ssl" key.
		/// </summary>
		protected VaultConnection(SerializationInfo info, StreamingContext context)
		{
			Parameters = StringHash.FromSerializationInfo(info, "parameters");
		}
		#endregion

		#region methods

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("parameters", Parameters);
		}
		#endregion

		#region properties
			
		public override string DisplayString
		{
			get
			{
				return String.Format("username={0}, server={1}, repository={2}, usessl={3}",
									 _username, _host, _repository, _ssl);
			}
		}

		/// <summary>
		/// The getter builds a new hash on each call, which lets SanitizedParameters change its
		/// copy freely. The setter leaves _ssl unchanged when "ssl" is absent, and bool.Parse
		/// throws on any text other than true or false.
		/// </summary>
		public override StringHash Parameters
		{
			get
			{
				StringHash a = new StringHash();
				a["username"] = _username;
				a["password"] = ByteForm.EncodeStringOrClearText(_password);
				a["host"] = _host;
				a["repository"] = _repository;
				a["ssl"] = _ssl.ToString();
				return a;
			}
			set
			{
				_username = value["username"];
				_password = ByteForm.DecodeStringOrClearText(value["password"]);
				_host = value["host"];
				_repository = value["repository"];
				if (value.ContainsKey("ssl"))
				{
					_ssl = bool.Parse(value["ssl"]);
				}
			}
		}

		/// <summary>
		/// Masks the encoded password with one asterisk per character of its encoded form, for
		/// example a 12-character encoded value becomes twelve asterisks.
		/// </summary>
		public override StringHash SanitizedParameters
		{
			get
			{
				StringHash a = Parameters;
				a["password"] = new string('*', a["password"].Length);
				return a;
			}
		}
		#endregion

		#region exceptions

		/// <summary>
		/// The message carries the caller's text and the host, so the user can see which server was
		/// unreachable.
		/// </summary>
		internal class VaultServerCommunicationException : Exception
		{
			public VaultServerCommunicationException(VaultConnection conn, string message)
				: base(String.Format(
						   "Cannot access the Vault server:\n\n{0}\n\n" +
						   "Host: {1}",
						   message, conn._host))
			{ }
		}

		internal class VaultLoginFailedException : Exception
		{
			public VaultLoginFailedException(VaultConnection conn, string message)
				: base(String.Format(
						   "Vault server login failed:\n\n{0}\n\n" +
						   "Host: {1}",
						   message, conn._host))
			{ }
		}

		internal class VaultBadRepositoryException : Exception
		{
			/// <summary>
			/// Uses DisplayString, which leaves out the password, so the parameters can be shown in
			/// the message.
			/// </summary>
			public VaultBadRepositoryException(VaultConnection conn)
				: base(String.Format(
						   "The specified repository does not exist.\n\n" +
						   "Try using the \"List\" button to select from existing repositories.\n\n" +
						   "Parameters: {0}",
						   conn.DisplayString))
			{ }
		}

		#endregion

		#region implemented methods

		/// <summary>
		/// Reading Repository runs the full connect, login and repository selection; a null result
		/// means no repository name matched. Any exception is logged at Warning with the display
		/// string and then rethrown unchanged.
		/// </summary>
		public override void ValidateConnection(IProgressProvider progress)
		{
			try
			{
				if (progress != null)
				{
					progress.Activity = "Checking server connectivity...";
				}
				if (Repository == null)
				{
					throw new VaultBadRepositoryException(this);
				}
			}
			catch (Exception e)
			{
				Log.Write(LogLevel.Warning, "Vault connection validation failed: {1}: {0}",
						  e, DisplayString);
				throw;
			}
		}

		/// <summary>
		/// Connects if needed and lists every repository on the server. The default index stays -1
		/// unless a name equals defaultRepository exactly, which is case-sensitive unlike the match
		/// in Repository. A negative choice returns null.
		/// </summary>
		public string GetRepositoryNameFromUserDialog(Form parent, string defaultRepository)
		{
			VaultRepositoryInfo[] repositories = null;
			ClientInstance.ListRepositories(ref repositories);

			string[] repositoryStrings = new string[repositories.Length];
			int defaultRepoIndex = -1;
			for (int i = 0; i < repositoryStrings.Length; i++)
			{
				// For example, "Main [revision 42, 10 files, 3 folders]".
				repositoryStrings[i] = String.Format(
					"{0} [revision {1}, {2} files, {3} folders]",
					repositories[i].RepName, repositories[i].RootVersion,
					repositories[i].FileCount, repositories[i].FolderCount);
				if (repositories[i].RepName == defaultRepository)
				{
					defaultRepoIndex = i;
				}
			}
			int choice = PromptList.Show(parent, "Choose Repository", "Available Repositories:",
										 repositoryStrings, defaultRepoIndex);
			if (choice >= 0)
			{
				return repositories[choice].RepName;
			}
			return null;
		}
		#endregion

		#region properties
		/// <summary>
		/// Built from the client's working folder assignments on first read after creation or after
		/// a working-folder event, then reused.
		/// </summary>
		public PathMap LocalProjectPathMap
		{
			get
			{
				if (_pathMap == null)
				{
					_pathMap = new PathMap(false, false);
					string[] repoPaths = null;
					string[] diskPaths = null;
					Log.Write(LogLevel.Trace, "Vault: Mapping paths in `{0}`", Repository.RepName);
					ClientInstance.TreeCache.GetWorkingFolderAssignments(ref repoPaths, ref diskPaths);

					int len = repoPaths.Length;
					// When the two arrays differ in length, only the shorter count is paired, for
					// example 5 repository paths and 4 disk paths give 4 pairs.
					if (repoPaths.Length != diskPaths.Length)
					{
						Log.Write(LogLevel.Error, "GetWorkingFolderAssignments repoPaths={0} diskPaths={1}",
								  repoPaths.Length, diskPaths.Length);
						if (diskPaths.Length < repoPaths.Length)
						{
							len = diskPaths.Length;
						}
					}
					for (int i = 0; i < len; i++)
					{
						string rpath = repoPaths[i];
						string dpath = FileSystem.NormalizePath(diskPaths[i]);
						// A pair with a null side is logged with the text "null" and left out of
						// the map instead of being added.
						if (rpath == null || dpath == null)
						{
							if (rpath == null) rpath = "null";
							if (dpath == null) dpath = "null";
							Log.Write(LogLevel.Error, "Vault: invalid path mapping: `{0}` -> `{1}`", rpath, dpath);
						}
						else
						{
							Log.Write(LogLevel.Trace, "Vault: path mapping: `{0}` -> `{1}`", rpath, dpath);
							_pathMap.AddMapping(rpath, dpath);
						}
					}
				}
				return _pathMap;
			}
		}

		public string Username
		{
			get
			{
				return _username;
			}
		}
		public string RootPath
		{
			get
			{
				// Goes through Repository, so reading it can trigger connection and login.
				return Repository.Root.FullPath;
			}
		}

		private string _username;
		private string _password;
		private string _host;
		private string _repository;
		private bool _ssl;

		#endregion

		private string ServerUrl
		{
			get
			{
				return (_ssl ? "https" : "http") + "://" + _host + "/VaultService";
			}
		}

		// Active, connected VAULTCLIENT object
		internal ClientInstance ClientInstance
		{
			get
			{
				if (_clientInstance == null)
				{
                    // A runtime older than 1.1.4322 is rejected before any Vault client work
                    // starts.
                    if (SmartEnvironment.Version.CompareTo(new Version(1, 1, 4322)) < 0)
					{
                        throw new ApplicationException(string.Format("Vault requires .NET Framework v1.1.4322.  Currently you are using v{0}.\n\nYou can download v1.1.4322 from this URL:\n\nhttp://downloads.example/dotnetredist.exe", SmartEnvironment.Version.ToString()));
					}

					// Ensure we have a compatible Vault client library installed
					string VERSION = "3.5";
					VaultClientInfo info = new VaultClientInfo();
					bool knownVersion = info.IsInstalled(VERSION);
					// Prompts when other client versions exist next to 3.5, or when 3.5 is missing
					// but others exist. With only 3.5 installed, or none at all, there is no
					// prompt; with 3.5 and 3.1 there is. No is the default button and aborts with
					// an exception.
					if ((knownVersion && info.InstalledVersions.Count > 1) || (!knownVersion && info.InstalledVersions.Count > 0))
					{
						string message = string.Format("{0} was installed with Vault client v{1} support.  This is incompatible with versions of the {2} installed on your system.  Continuing may lead to errors or corruption of your local cached Vault content.  Continue anyway?", Product.Current.Name, VERSION, info.ProductName);
						string caption = "Vault Client Conflict";
						DialogResult result = MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
						if (result == DialogResult.No)
						{
							message = string.Format("Please reinstall {0} with the correct {1} support.", Product.Current.Name, info.ProductName);
							throw new ApplicationException(message);
						}
					}

					// Only empty strings are rejected here; a null username or host passes these
					// checks.
					if (_username != null && _username.Length == 0)
					{
						throw new ApplicationException("Please supply a username for the Vault server.");
					}
					else if (_host != null && _host.Length == 0)
					{
						throw new VaultServerCommunicationException(
							this, "You must specify the domain name or IP address of the Vault server.");
					}
					Log.Write(LogLevel.Debug, "VaultConnection: creating new client instance");
					_clientInstance = new ClientInstance();
					// These four event types are the ones the HandleEvent overloads below accept.
					_clientInstance.EventEngine.addListener(this, typeof(MessageEvent));
					_clientInstance.EventEngine.addListener(this, typeof(BulkMessageEvent));
					_clientInstance.EventEngine.addListener(this, typeof(WorkingFolderAssociationAddedEvent));
					_clientInstance.EventEngine.addListener(this, typeof(WorkingFolderAssociationRemovedEvent));

					//force to false always use manual refreshing
					_clientInstance.UseFileSystemWatchers = _useFileSystemWatchers;

					Log.Write(LogLevel.Debug, "VaultConnection: initializing");
					// Init runs before Login on the new instance.
					_clientInstance.Init(VaultClientNetLib.VaultConnection.AccessLevelType.Client);
					try
					{
						Log.Write(LogLevel.Debug, "VaultConnection: logging in: username={0}, password={1} chars",
								  _username, _password.Length);
                        // On any exception the instance is cleared; a message containing
                        // "FailNotValidLogin" becomes a login failure and any other message
                        // becomes a communication error carrying the original text.
                        _clientInstance.Login(ServerUrl, _username, _password);
					}
					catch (Exception e)
					{
						_clientInstance = null;
						if (e.Message.IndexOf("FailNotValidLogin") >= 0)
						{
							throw new VaultLoginFailedException(this,
																"Invalid username/password combination");
						}
						else
						{
							throw new VaultServerCommunicationException(this, e.Message);
						}
					}
					// Login can return without throwing and still leave the instance unconnected,
					// so the state is checked as well. On failure _clientInstance is cleared so that
					// a later access runs the whole setup again.
					if (_clientInstance.ConnectionStateType != ConnectionStateType.Connected)
					{
						_clientInstance = null;
						throw new VaultLoginFailedException(this,
															"Invalid username/password combination");
					}
					Log.Write(LogLevel.Debug, "VaultConnection: connection established");
				}

				return _clientInstance;
			}
		}

		// Active repository
		internal VaultClientRepository Repository
		{
			get
			{
				// The repository list is loaded only while the client has no active repository.
				// Names match case-insensitively; if none matches, the client's Repository stays
				// null and null is returned.
				if (ClientInstance.Repository == null)
				{
					Log.Write(LogLevel.Debug, "VaultConnection: loading repository list");
					VaultRepositoryInfo[] list = null;
					ClientInstance.ListRepositories(ref list);
					foreach (VaultRepositoryInfo info in list)
					{
						Log.Write(LogLevel.Debug, "VaultConnection: found repository: {0}", info.RepName);
						if (String.Compare(info.RepName, _repository, true) == 0)
						{
							Log.Write(LogLevel.Debug,
									  "VaultConnection: setting active repository: " +
									  "name={2}, repid={0}, uniquerepid={1}",
									  info.RepID, info.UniqueRepID, info.RepName);
							ClientInstance.SetActiveRepositoryID(info.RepID, _username, info.UniqueRepID, true, true);
						}
					}
				}
				return ClientInstance.Repository;
			}
		}

		#region event handling methods

		/// <summary>
		/// Error maps to Error, Normal to Debug, Warning to Warning, and any other level keeps
		/// Trace.
		/// </summary>
		private void HandleMessage(ProgressMessage message)
		{
			LogLevel level = LogLevel.Trace;
			switch (message.Level)
			{
				case ProgressMessage.MessageLevel.Error:
					level = LogLevel.Error;
					break;

				case ProgressMessage.MessageLevel.Normal:
					level = LogLevel.Debug;
					break;

				case ProgressMessage.MessageLevel.Warning:
					level = LogLevel.Warning;
					break;
			}
			Log.Write(level, "VAULT API: [{1}] {0}", message.Message, message.When.ToLongTimeString());
		}

		public void HandleEvent(MessageEvent e)
		{
			HandleMessage(e.Message);
		}

		public void HandleEvent(BulkMessageEvent e)
		{
			ArrayList msgs = e.Messages;
			// Each message in the bulk event is logged separately through the same level mapping.
			foreach (ProgressMessage m in msgs)
			{
				HandleMessage(m);
			}
		}

		public void HandleEvent(WorkingFolderAssociationAddedEvent e)
		{
			Log.Trace("VaultConnection: working folder added: {0} | {1}", e.RepositoryFolder, e.DiskFolder);
			// Clearing the cache makes the next LocalProjectPathMap read rebuild it from the
			// client's current assignments.
			_pathMap = null;
		}

		public void HandleEvent(WorkingFolderAssociationRemovedEvent e)
		{
			Log.Trace("VaultConnection: working folder removed: {0} | {1}", e.RepositoryFolder, e.OldDiskFolder);
			_pathMap = null;
		}
		#endregion

		#region others

		internal ChangeSetItemColl GetCurrentChangeSet()
		{
			Log.Trace("GetCurrentChangeSet: rep={0}", Repository.RepName);

			// refresh must be done
			ClientInstance.Refresh();
			ClientInstance.UpdateKnownChanges_All(true);
			ChangeSetItemColl changes = ClientInstance.InternalChangeSet_GetItems(false);
			if (changes == null)
			{
				changes = new ChangeSetItemColl();
			}
			return changes;
		}
		/// <summary>
		/// Returns an array parallel to files in which each entry is the first change whose
		/// DisplayRepositoryPath equals that file's FullName in an ordinal, case-sensitive
		/// comparison, or null when none does. Every file scans the full change set once.
		/// </summary>
		internal ChangeSetItem[] GetChangeSetForFiles(ProviderFileCollectionReadOnly files)
		{
			ChangeSetItemColl changes = GetCurrentChangeSet();

			ChangeSetItem[] ret = new ChangeSetItem[files.Count];
			for (int i = 0; i < files.Count; i++)
			{
				ret[i] = null;
				foreach (ChangeSetItem changeset in changes)
				{
					if (String.Compare(changeset.DisplayRepositoryPath, files[i].FullName) == 0)
					{
						ret[i] = changeset;
						break;
					}
				}
			}
			return ret;
		}
		#endregion
	}
}
