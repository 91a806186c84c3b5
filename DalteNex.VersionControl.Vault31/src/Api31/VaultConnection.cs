/*
 * Holds Vault connection settings, turns them into a string dictionary and back for storage and
 * serialization, and lazily creates one logged-in client that the other members share.
 * ClientInstance checks the runtime version, installed client versions, username and host, then
 * creates, initializes and logs in the client. Repository activates the configured repository on
 * that client, and the path map, root path, validation and change-set members all read through it.
 * The path map is cached until the client reports a working-folder change. A failed login leaves
 * no client stored, so the next access starts over.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Serialization;
using DalteNex.Util;
using DalteNex.GuiUtil;
using VaultClientOperationsLib;

namespace DalteNex.VersionControl.Vault31
{
	/// <summary>
	/// Connection parameters for Vault version control.
	/// </summary>
	[Serializable]
	public class VaultConnection: IProviderConnectionParameters, ISerializable
	{
		/// <summary>
		/// Never use FileSystemWatchers, not sure why this option exists.
		/// </summary>
		const bool _useFileSystemWatchers = false;

		/// <summary>
		/// Built on first read of LocalProjectPathMap; VaultWorkingFolderChanged sets it back to
		/// null so the next read rebuilds it.
		/// </summary>
		PathMap _pathMap;
		/// <summary>
		/// Null until ClientInstance logs in; reset to null when login fails or the client is not
		/// connected afterwards.
		/// </summary>
		VaultClientOperationsLib.ClientInstance _clientInstance;

		string _username;
		/// <summary>
		/// Kept in clear text in memory; only the Parameters getter encodes it.
		/// </summary>
		string _password;
		string _host;
		string _repository;
		bool _ssl;

		public VaultConnection(
			string username,
			string password,
			string host,
			string repository,
			bool useSsl)
		{
			_username = username;
			_password = password;
			_host = host;
			_repository = repository;
			_ssl = useSsl;
		}

		/// <summary>
		/// Restores every field through the Parameters setter from the entry GetObjectData writes;
		/// the client and path map are not serialized and get rebuilt on first use.
		/// </summary>
		protected VaultConnection(SerializationInfo info, StreamingContext context)
		{
			this.Parameters = StringHash.FromSerializationInfo(info, "parameters");
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("parameters", this.Parameters);
		}

		public override string DisplayString
		{
			get
			{
				return String.Format(
						"username={0}, server={1}, repository={2}, usessl={3}", 
						_username, _host, _repository, _ssl);
			}
		}

		public override StringHash Parameters
		{
			get
			{
				StringHash dict = new StringHash();
				dict["username"] = _username;
				// Must stay paired with the DecodeStringOrClearText call in the setter so a
				// dictionary round-trips.
				dict["password"] = ByteForm.EncodeStringOrClearText(_password);
				dict["host"] = _host;
				dict["repository"] = _repository;
				// bool.ToString gives "True" or "False", which Boolean.Parse in the setter
				// accepts.
				dict["ssl"] = _ssl.ToString();
				return dict;
			}
			set
			{
				_username = value["username"];
				_password = ByteForm.DecodeStringOrClearText(value["password"]);
				_host = value["host"];
				_repository = value["repository"];
				// Without an "ssl" key, _ssl keeps its current value, which is false on a freshly
				// deserialized instance.
				if (value.ContainsKey("ssl"))
				{
					_ssl = Boolean.Parse(value["ssl"]);
				}
			}
		}

		public override StringHash SanitizedParameters
		{
			get
			{
				StringHash dict = this.Parameters;
				// Each call gets a new dictionary from Parameters, so masking changes no stored
				// state. The stars match the encoded password's length, not the clear text: an
				// encoded value of five characters becomes "*****".
				dict["password"] = new String('*', dict["password"].Length);
				return dict;
			}
		}

		/// <summary>
		/// Reading Repository goes through ClientInstance, so version, credential, login and
		/// communication errors are raised here too. A null result means no repository name
		/// matched.
		/// </summary>
		public override void ValidateConnection(IProgressProvider progress)
		{
			try
			{
				if (progress != null)
					progress.Activity = "Checking server connectivity...";

				if (this.Repository == null)
					throw new VaultBadRepositoryException(this);
			}
			catch (Exception ex)
			{
				// Logs, then rethrows with a bare throw, so callers see the original exception and
				// stack trace.
				Log.Write(LogLevel.Warning, "Vault connection validation failed: {1}: {0}", ex, this.DisplayString);
				throw;
			}
		}
		
		/// <summary>
		/// Connects if needed and lists the server's repositories. Returns the chosen name, or null
		/// when the prompt gives a negative index. The default is matched by exact, case-sensitive
		/// comparison, unlike Repository.
		/// </summary>
		public string GetRepositoryNameFromUserDialog(Form parent, string defaultRepository)
		{
			VaultLib.VaultRepositoryInfo [] repinfos = null;
			this.ClientInstance.ListRepositories(ref repinfos);

			string [] formattedInfos = new string[repinfos.Length];
			// Stays -1 when no name equals defaultRepository, so nothing is preselected.
			int selectedIndex = -1;
			for (int i = 0; i < formattedInfos.Length; i++)
			{
				formattedInfos[i] = String.Format("{0} [revision {1}, {2} files, {3} folders]", 
					repinfos[i].RepName, repinfos[i].RootVersion, repinfos[i].FileCount, 
					repinfos[i].FolderCount);

				if (repinfos[i].RepName == defaultRepository)
				{
					selectedIndex = i;
				}
			}

			int index = PromptList.Show(parent,
				"Choose Repository",
				"Available Repositories:",
				formattedInfos,
				selectedIndex);

			if (index >= 0)
			{
				return repinfos[index].RepName;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Maps repository paths to normalized local disk paths from the client's working-folder
		/// assignments. It is built once and reused until a working-folder event clears it.
		/// </summary>
		public PathMap LocalProjectPathMap
		{
			get
			{
				if (_pathMap == null)
				{
					_pathMap = new PathMap(false, false);

					string [] repoPaths = null;
					string [] diskPaths = null;

                    Log.Write(LogLevel.Info, "Vault: Mapping paths in `{0}`", this.Repository.RepName);
					ClientInstance.TreeCache.GetWorkingFolderAssignments(ref repoPaths, ref diskPaths);
					
					int numWorkingFolders = repoPaths.Length;
					// On a length mismatch the loop uses the shorter count: 5 repository paths and
					// 3 disk paths give 3 pairs. If diskPaths is longer, repoPaths.Length is
					// already the smaller value.
					if (repoPaths.Length != diskPaths.Length)
					{
						Log.Write(LogLevel.Error, "GetWorkingFolderAssignments repoPaths={0} diskPaths={1}", repoPaths.Length, diskPaths.Length);
						if (diskPaths.Length < repoPaths.Length) 
						{
							numWorkingFolders = diskPaths.Length;
						}
					}

					for (int i = 0; i < numWorkingFolders; i++)
					{
						string v = repoPaths[i];
						string p = FileSystem.NormalizePath(diskPaths[i]);

						// A pair with either side null is logged, with "null" shown for the
						// missing side, and left out of the map.
						if (v == null || p == null)
						{
							if (v == null)
							{
								v = "null";
							}
							if (p == null)
							{
								p = "null";
							}
							Log.Write(LogLevel.Error, "Vault: invalid path mapping: `{0}` -> `{1}`", v, p);
						}
						else
						{
							Log.Write(LogLevel.Info, "Vault: path mapping: `{0}` -> `{1}`", v, p);
							_pathMap.AddMapping(v, p);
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
				return Repository.Root.FullPath;
			}
		}

		/// <summary>
		/// Vault SoapLite URI.
		/// </summary>
		private string ServerUrl
		{
			get
			{
				return (_ssl ? "https" : "http") + "://" + _host + "/VaultService";
			}
		}

		/// <summary>
		/// Returns shared Vault ClientInstance.  Will connect and log in if needed.
		/// </summary>
		internal VaultClientOperationsLib.ClientInstance ClientInstance
		{
			get
			{
				if (_clientInstance == null)
				{
					// Version.CompareTo orders by major, minor, build and revision, so any runtime
					// below 1.1.4322 stops here.
					if (SmartEnvironment.Version.CompareTo(new Version(1, 1, 4322)) < 0)
					{
						throw new ApplicationException(String.Format("Vault requires .NET Framework v{1}.  Currently you are using v{0}.\n\nYou can download v{1} from this URL:\n\nhttp://downloads.example/dotnetredist.exe", SmartEnvironment.Version.ToString(), "1.1.4322"));
					}

                    string vaultClientVersion = "3.1";
					VaultClientInfo vaultInfo = new VaultClientInfo();
                    // The warning is shown when 3.1 is installed alongside another version, or
                    // when 3.1 is absent and some version is installed. The default button is No,
                    // and choosing No aborts.
                    bool haveVaultClientVersion = vaultInfo.IsInstalled(vaultClientVersion);

                    // to make sure Vault doesn't step on Vault 3.0, must warn the user about the conflict before proceeding
                    if ((haveVaultClientVersion && vaultInfo.InstalledVersions.Count > 1)
                        ||
                        (! haveVaultClientVersion && vaultInfo.InstalledVersions.Count > 0))
					{
                        string message = String.Format("{0} was installed with Vault client v{1} support.  This is incompatible with versions of the {2} installed on your system.  Continuing may lead to errors or corruption of your local cached Vault content.  Continue anyway?", 
                            Product.Current.Name, vaultClientVersion, vaultInfo.ProductName);
                        string title = "Vault Client Conflict";
                        DialogResult result = MessageBox.Show(
                            message, 
                            title, 
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Warning,
                            MessageBoxDefaultButton.Button2);
                        if (result == DialogResult.No)
                        {
                            message = String.Format("Please reinstall {0} with the correct {1} support.", Product.Current.Name, vaultInfo.ProductName);
                            throw new ApplicationException(message);
                        }
                    }

					// Only an empty username is rejected here; a null one passes this check.
					if (_username != null && _username.Length == 0)
					{
						throw new ApplicationException("Please supply a username for the Vault server.");
					}

					// As with the username, only an empty host is rejected.
					if (_host != null && _host.Length == 0)
					{
						throw new VaultServerCommunicationException(this, "You must specify the domain name or IP address of the Vault server.");
					}

					Log.Write(LogLevel.Trace, "VaultConnection: creating new client instance");

					_clientInstance = new VaultClientOperationsLib.ClientInstance();
					// Handlers are attached before Init and Login, so messages raised during
					// connection also reach the log.
					_clientInstance.NewMessage += new NewMessageEventHandler(VaultProgressMessageHandler);
					_clientInstance.NewBulkMessages += new NewBulkMessagesEventHandler(VaultProgressBulkMessageHandler);
					_clientInstance.WorkingFolderAssociationAdded += new WorkingFolderAssociationAddedEventHandler(VaultWorkingFolderChanged);
					_clientInstance.WorkingFolderAssociationRemoved += new WorkingFolderAssociationRemovedEventHandler(VaultWorkingFolderChanged);

					// Always false, taken from the constant above.
					_clientInstance.UseFileSystemWatchers = _useFileSystemWatchers;

					Log.Write(LogLevel.Trace, "VaultConnection: initializing");
					_clientInstance.Init(VaultClientNetLib.VaultConnection.AccessLevelType.AccessFull);
				
					try
					{
						// The log records only the password's length, never its value.
						Log.Write(LogLevel.Trace, "VaultConnection: logging in: username={0}, password={1} chars", 
							_username, _password.Length);
						_clientInstance.Login(this.ServerUrl, _username, _password);
					}
					catch (Exception ex)
					{
						// Dropping the half-made client makes the next access build a new one
						// instead of reusing a failed login.
						_clientInstance = null;
						// The exception's message text decides whether the caller gets a
						// login-failed or a communication exception.
						if (ex.Message.IndexOf("FailNotValidLogin") > 0)
							throw new VaultLoginFailedException(this, "Invalid username/password combination");
						else
							throw new VaultServerCommunicationException(this, ex.Message);
					}

					// A login that throws nothing but leaves the client unconnected is reported as
					// bad credentials.
					if (_clientInstance.ConnectionStateType != ConnectionStateType.csConnected)
					{
						_clientInstance = null;
						throw new VaultLoginFailedException(this, "Invalid username/password combination");
					}

					Log.Write(LogLevel.Trace, "VaultConnection: connection established");
				}
				return _clientInstance;
			}
		}

		/// <summary>
		/// When the client has no active repository, lists all repositories and activates each one
		/// whose name equals _repository ignoring case, so with several such matches the last one
		/// wins. With no match the result stays null.
		/// </summary>
		internal VaultClientRepository Repository
		{
			get
			{
				if (this.ClientInstance.Repository == null)
				{
					Log.Write(LogLevel.Trace, "VaultConnection: loading repository list");

					VaultLib.VaultRepositoryInfo [] repinfos = null;
					this.ClientInstance.ListRepositories(ref repinfos);
					foreach (VaultLib.VaultRepositoryInfo info in repinfos)
					{
						Log.Write(LogLevel.Trace, "VaultConnection: found repository: {0}", info.RepName);

						if (String.Compare(info.RepName, _repository, true) == 0)
						{
							Log.Write(LogLevel.Trace, "VaultConnection: setting active repository: name={2}, repid={0}, uniquerepid={1}",
								info.RepID, info.UniqueRepID, info.RepName);
							this.ClientInstance.SetActiveRepositoryID(info.RepID, _username, info.UniqueRepID, true, true);
						}
					}
				}
				return this.ClientInstance.Repository;
			}
		}

		/// <summary>
		/// Error, None and Warning levels map to Error, Trace and Warning; any other level is
		/// logged as Info.
		/// </summary>
		private void VaultProgressMessageHandler(object sender, ProgressMessage message)
		{
			LogLevel level = LogLevel.Info;
			switch (message.Level)
			{
			case ProgressMessage.MessageLevel.lvlError:
				level = LogLevel.Error;
				break;
			case ProgressMessage.MessageLevel.lvlNone:
				level = LogLevel.Trace;
				break;
			case ProgressMessage.MessageLevel.lvlWarning:
				level = LogLevel.Warning;
				break;
			}
			Log.Write(level, "VAULT API: [{1}] {0}", message.Message, message.When.ToLongTimeString());
		}

		/// <summary>
		/// Each message in the batch is logged the same way as a single message.
		/// </summary>
		private void VaultProgressBulkMessageHandler(object sender, ArrayList messages)
		{
			foreach (ProgressMessage message in messages)
			{
				VaultProgressMessageHandler(sender, message);
			}
		}

		private void VaultWorkingFolderChanged(string localpath, string repopath)
		{
			Log.Write(LogLevel.Trace, "VaultConnection: working folder changed: {0} | {1}", localpath, repopath);
			// Clears the cache only; LocalProjectPathMap rebuilds it on its next read.
			_pathMap = null;
		}

		internal VaultClientOperationsLib.ChangeSetItemColl GetCurrentChangeSet()
		{
			Log.Trace("GetCurrentChangeSet: rep={0}", this.Repository.RepName);

			// Refreshes the client and updates known changes before reading the pending change
			// set, so the items reflect the client's latest state.
			ClientInstance.Refresh();
			ClientInstance.UpdateKnownChanges_All(true); // verbose only for 'Changes' not 'Change Set'
			VaultClientOperationsLib.ChangeSetItemColl coll = ClientInstance.InternalChangeSet_GetItems(false);
		
			// A null collection becomes an empty one, so callers can always iterate the result.
			if (coll == null)
				return new ChangeSetItemColl();

			return coll;
		}

		/// <summary>
		/// The result has the same length and order as files. Each entry is the first pending item
		/// whose display repository path equals the file's full name (case-sensitive), or null when
		/// none does. The cost grows with files times items.
		/// </summary>
		internal ChangeSetItem [] GetChangeSetForFiles(ProviderFileCollectionReadOnly files)
		{
			ChangeSetItemColl items = this.GetCurrentChangeSet();
			ChangeSetItem [] result = new ChangeSetItem[files.Count];
			for (int i = 0; i < files.Count; i++)
			{
				result[i] = null;
				foreach (ChangeSetItem item in items)
				{
					if (String.Compare(item.DisplayRepositoryPath, files[i].FullName) == 0)
					{
						result[i] = item;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The message always names the host for diagnosis.
		/// </summary>
		internal class VaultServerCommunicationException: Exception
		{
			public VaultServerCommunicationException(VaultConnection conn, string message): 
				base(String.Format("Cannot access the Vault server:\n\n{0}\n\nHost: {1}", message, conn._host))
			{
			}
		}

		internal class VaultLoginFailedException: Exception
		{
			public VaultLoginFailedException(VaultConnection conn, string message): 
				base(String.Format("Vault server login failed:\n\n{0}\n\nHost: {1}", message, conn._host))
			{
			}
		}

		/// <summary>
		/// The message includes DisplayString, which leaves out the password.
		/// </summary>
		internal class VaultBadRepositoryException: Exception
		{
			public VaultBadRepositoryException(VaultConnection conn): 
				base(String.Format("The specified repository does not exist.\n\nTry using the \"List\" button to select from existing repositories.\n\nParameters: {0}", 
				conn.DisplayString))
			{
			}
		}
	}
}
