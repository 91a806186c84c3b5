using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.Serialization;

using DalteNex.Util;

namespace DalteNex.VersionControl.PVCS
{
	/// <summary>
	/// Wraps a PCLI session.  The session has a single project open.
	/// Conceptually, it's like a PcliService COM object.
	/// </summary>
	[Serializable]
	public class PvcsConnection : IProviderConnectionParameters,
		IProviderConnectionIdentity, ISerializable
	{
		#region Constants

		/// <summary>
		/// Pairs in the persisted map text are written as "server-&gt;local" and joined with ";".
		/// </summary>
		private const string PathMapNameSeparator = "->";
		private const string PathMapValueSeparator = ";";

		#endregion

		#region State

		// Filled on demand when first queried
		private string _pcliVersion = null;

		/// <summary>
		/// Credentials
		/// </summary>
		private string _username = "";
		private string _password = "";

		/// <summary>
		/// Workspace to open -- should be blank.  We use projects instead of
		/// workspaces to make synchronization easier.
		/// </summary>
		private string _workspace = "";

		/// <summary>
		/// Path to project database (md or mdf file and all the other binary crud)
		/// </summary>
		private string _projectPath = "";

		/// <summary>
		/// Absolute path to PCLI.exe
		/// </summary>
		private string _pcliPath = "";

		/// <summary>Local path map</summary>
		private PathMap _pathMap = new PathMap(true, false);

		#endregion

		#region Construction

		internal PvcsConnection()
		{
		}

		/// <summary>
		/// Restores every field through the Parameters setter, including the path map.
		/// </summary>
		public PvcsConnection(SerializationInfo info, StreamingContext context)
		{
			this.Parameters = StringHash.FromSerializationInfo(info, "params");
		}
		
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("params", Parameters);
		}

		#endregion

		#region IProviderConnectionParameters methods

		public override string DisplayString
		{
			get
			{
				return String.Format("proj={2}, user={0}, workspace={1}, mapping={3}",
					_username, _workspace, _projectPath, GetTextFromPathMap(_pathMap));
			}
		}
		public override StringHash Parameters
		{
			get
			{
				StringHash h = new StringHash();
				h["username"] = _username;
				h["password"] = _password;
				h["projectpath"] = _projectPath;
				h["workspace"] = _workspace;
				h["pclipath"] = _pcliPath;
				h["pathmap"] = GetTextFromPathMap(_pathMap);
				return h;
			}
			set
			{
				_username = value["username"];
				_password = value["password"];
				_projectPath = value["projectpath"];
				_workspace = value["workspace"];
				_pcliPath = value["pclipath"];
				// A malformed pathmap string is ignored and the previous map is kept instead of
				// failing deserialization.
				try
				{
					_pathMap = GetPathMapFromText(value["pathmap"]);
				}
				catch
				{
				}
			}
		}
		public string Identity
		{
			get
			{
				return _projectPath;
			}
		}
		public override StringHash SanitizedParameters
		{
			get
			{
				StringHash parms = Parameters;
				parms["password"] = new string('*', parms["password"].Length);
				return parms;
			}
		}
		internal static PathMap GetPathMapFromText(string desc)
		{
			return Util.PathMap.FromStringHash(
				StringHash.FromString(desc, PathMapNameSeparator, ";", false, false), true, false);
		}
		internal static string GetTextFromPathMap(PathMap map)
		{
			return map.ToStringHash().ToString(PathMapNameSeparator, ";");
		}
		internal StringCollection ControlledLocalPaths
		{
			get
			{
				StringCollection paths = new StringCollection();
				// Only the local side of each server-to-local pair is collected.
				paths.AddRange(_pathMap.ToStringHash().Values);
				return paths;
			}
		}

		#endregion

		#region IConnection methods

		public string Username
		{
			get { return _username; }
		}
		public override void ValidateConnection(IProgressProvider progress)
		{
			if(progress != null)
			{
				// Two fixed steps, for version and username checks, plus one per mapped folder.
				progress.IncreaseNumberOfSteps(2 + _pathMap.Count);
			}

			if(_username.Length == 0)
			{
				throw new ApplicationException("Username cannot be empty.");
			}
			if(_password.Length == 0)
			{
				throw new ApplicationException("Password cannot be empty.");
			}
			if(_pcliPath.Length == 0)
			{
				throw new ApplicationException(
					"Must specify the absolute path to the PCLI executable.");
			}
			if(_projectPath.Length == 0)
			{
				throw new ApplicationException("Must specify the absolute path to the PVCS project path on a shared disk.");
			}
			// Cheap local checks run first so that PCLI is started only with a plausible
			// configuration.
			if(!FileSystem.IsAbsolutePath(_projectPath))
			{
				throw new ApplicationException("Must specify the absolute path to the PVCS project on a shared disk.");
			}
			if(!Directory.Exists(_projectPath))
			{
				throw new ApplicationException("The given project path doesn't exist:\n\n" + _projectPath);
			}
			if(!FileSystem.IsAbsolutePath(_pcliPath))
			{
				throw new ApplicationException(
					"Must specify the absolute path to the PCLI executable.");
			}
			if(!File.Exists(_pcliPath))
			{
				throw new ApplicationException("The PCLI executable is not at this location:\n\n" + _pcliPath);
			}
			if(progress != null)
			{
				progress.Activity = "Determining PCLI version number...";
			}
			if(PcliVersion.Length == 0)
			{
				throw new ApplicationException("Couldn't determine PCLI version number.");
			}
			if(progress != null)
			{
				progress.CompleteSteps(1);
			}
			if(progress != null)
			{
				progress.Activity = "Verifying PVCS username...";
			}
			PvcsCommand command = new PvcsCommand("WhoAmI");
			string actualUsername = ExecuteClientString(new PvcsCommandCollection(command));
			// PCLI output is trimmed, so the configured name must match exactly, including case.
			if(actualUsername != Username)
			{
				throw new ApplicationException(String.Format("The configured username is `{0}`, but PVCS seems to think it should be `{1}`", Username, actualUsername));
			}
			if(progress != null)
			{
				progress.CompleteSteps(1);
			}
			foreach(StringHash.Pair pair in _pathMap.ToStringHash())
			{
				if(progress != null)
				{
					progress.Activity = String.Format("Verifying file mapping:\n{0} -> {1}",
						pair.Key, pair.Value);
				}
				if(!Directory.Exists(pair.Value))
				{
					throw new ApplicationException(String.Format("This local path does not exist:\n\n{0}\n\nPlease edit your server -> path mapping.", pair.Value));
				}
				// Each server path check starts a separate PCLI run, so large maps make validation
				// slow.
				if(!PathExists(pair.Key))
				{
					throw new ApplicationException(String.Format("This server path does not exist:\n\n{0}\n\nPlease edit your server -> path mapping.", pair.Key));
				}
				if(progress != null)
				{
					progress.CompleteSteps(1);
				}
			}
		}

		#endregion

		#region Miscellany

		/// <summary>
		/// Converts a project-filesystem path from the mapped server locations
		/// into local filesystem locations or null.
		/// </summary>
		public string MapServerPathToLocalPath(string serverPath)
		{
			return _pathMap.MapFrom1(serverPath);
		}
		/// <summary>
		/// Converts a local filesystem path into its mapped server locations or null.
		/// </summary>
		public StringCollection MapLocalPathToServerPath(string localPath)
		{
			return _pathMap.MapTo(localPath);
		}

		/// <summary>
		/// Checks whether the given filesystem location exists.
		/// The filesystem location is scanned for datestamp, workspace, etc. and
		/// made relative to the project workspace. ROOT must exist.
		/// </summary>
		/// <param name="serverPath">filesystem location of the object, with ROOT as ROOT and all variables appropriately substituted back in, and including the \@VERSION or \@DATESTAMP specifier if appropriate.</param>
		public bool PathExists(string serverPath)
		{
			try
			{
				// Any PCLI failure is reported as a missing path rather than propagated.
				return EnumerateServerPaths(serverPath, false, false, true, true).Count > 0;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Enumerates the contents of a directory in the project filesystem,
		/// returning a string for each entity.
		/// </summary>
		public System.Collections.IList EnumerateServerPaths(
			string serverRootPath, bool subObjects, bool recursive,
			bool includeDirectories, bool includeFiles)
		{
			PvcsCommand command = new PvcsCommand("List");

			command.Arguments.Add("-l");

			if(recursive)
			{
				command.Arguments.Add("-z");
			}
			if(includeDirectories)
			{
				command.Arguments.Add("-tFolder");
				command.Arguments.Add("-tProject");
				command.Arguments.Add("-tProjectRoot");
			}
			if(includeFiles)
			{
				command.Arguments.Add("-tVersionedFile");
			}
			if(recursive || !subObjects)
			{
				command.Arguments.Add(Transform.EscapeForCommandLine(serverRootPath));
			}
			else if(serverRootPath.EndsWith("/"))
			{
				command.Arguments.Add(Transform.EscapeForCommandLine(serverRootPath + "*"));
			}
			else
			{
				command.Arguments.Add(Transform.EscapeForCommandLine(serverRootPath + "/" + "*"));
			}
			ArrayList result = new ArrayList();
			foreach(string path in ExecuteClientLines(new PvcsCommandCollection(command)))
			{
				// Drops the root entry itself, whose text is no longer than the requested root
				// path.
				if(!subObjects || path.Length > serverRootPath.Length)
				{
					result.Add(path);
				}
			}
			return result;
		}
		public string PcliVersion
		{
			get
			{
				// Runs PCLI once; the trimmed result is cached even when empty, so an empty
				// version is never retried.
				if(_pcliVersion == null)
				{
					PvcsCommand command = new PvcsCommand("Echo");
					command.Arguments.Add("$PCLI_VERSION");
					_pcliVersion = ExecuteClientString(new PvcsCommandCollection(command)).Trim();
					Log.Write(LogLevel.Info, "PCLI: version: {0}", _pcliVersion);
				}
				return _pcliVersion;
			}
		}

		#endregion

		#region PCLI

		/// <summary>
		/// <para>
		/// Runs a batch file as the given PCLI user, and...
		/// <para>1) returns its stdout
		/// in the correct format, or</para>
		/// <para>2) copies it into the file pointed to by outputPath</para>
		/// <para>Note that this function is buffered; the batch file outputs
		/// its results in one gulp and then terminates.</para>
		/// </para>
		/// </summary>
		/// <param name="commands">sequence of PCLI commands</param>
		/// <returns>binary data</returns>
		internal byte[] ExecuteClientBinary(PvcsCommandCollection commands)
		{
			return (byte[])ExecuteClient(commands, 0, null);
		}
		internal string ExecuteClientString(PvcsCommandCollection commands)
		{
			return (string)ExecuteClient(commands, 1, null);
		}
		internal StringCollection ExecuteClientLines(PvcsCommandCollection commands)
		{
			return (StringCollection)ExecuteClient(commands, 2, null);
		}
		internal void ExecuteClientToFile(PvcsCommandCollection commands, string outputPath)
		{
			ExecuteClient(commands, 3, outputPath);
		}
		/// <summary>
		/// style selects the result type: 0 bytes, 1 trimmed string, 2 trimmed lines, 3 written to
		/// path with null returned.
		/// </summary>
		private object ExecuteClient(PvcsCommandCollection commands, int style, string path)
		{
			object result = null;
			
			// Create the file for PCLI to execute.  PCLI apears to only accept Win32 
			// pathnames, not Cygwin pathnames.

			string batchFilePath;
			
			// Note: don't add an extension.  PCLI thinks it's a version number!
			batchFilePath = TemporaryFiles.GetTemporaryPath("pcli");

			Log.Write(LogLevel.Developer, "PCLI: creating batch file: {1}: {0}",
				batchFilePath, style);

			TextWriter writer;
			writer = new StreamWriter(batchFilePath);
			// Credentials are written in plain text into the script file, which the finally block
			// deletes.
			writer.WriteLine("Set -vPCLI_ID \"{0}:{1}\"", _username, _password);
			if(_projectPath.Length > 0)
			{
				writer.WriteLine("Set -vPCLI_PR \"{0}\"", _projectPath);
			}
			if(_workspace.Length > 0)
			{
				writer.WriteLine("Set -vPCLI_SP \"{0}\"", _workspace);
			}
			// Our functions ignore the PCLI root path.
			writer.WriteLine("Set -vPCLI_PP \"/\"");
			foreach(PvcsCommand command in commands)
			{
				writer.WriteLine(command.GetCommandLine());
			}
			// The script must be closed before PCLI runs so it sees the complete file.
			writer.Close();
			if(Log.LogLevelThreshold >= LogLevel.Developer)
			{
				string contents = Streams.ReadFileAsString(batchFilePath);
				// Masks the password before the script is logged at developer level.
				if(!String.IsNullOrEmpty(_password))
				{
					contents = contents.Replace(_password, new string('*', _password.Length));
				}
				Log.Write(LogLevel.Developer, "Input file contents:\n" + contents);
			}
			
			// Now run PCLI and snag whatever it returns on stdout.

			try
			{
				string commandName;
				string cmdLine;
				
				commandName = _pcliPath;
				cmdLine = String.Format("Run -y -s{0}", Transform.EscapeForCommandLine(batchFilePath));
				// For cross-platform support, we use the Perl version of PCLI!
				if(commandName.EndsWith("pcli.pl"))
				{
					cmdLine = Transform.EscapeForCommandLine(commandName) + " " +
						cmdLine;
					commandName = "c:\\cygwin\\bin\\perl.exe";
				}
				Log.Write(LogLevel.Developer, "PCLI: execute: {0}: {1}",
					commandName, cmdLine);
				using(ProcessStream pcli =
					new ProcessStream(commandName, cmdLine, false, true, true))
				{
					pcli.StartProcess();
					switch(style)
					{
						case 0: // binary
						{
							MemoryStream mem = new MemoryStream();
							Streams.CopyStream(mem, pcli.Stdout);
							result = mem.ToArray();
							if(Log.LogLevelThreshold >= LogLevel.Developer)
							{
								Log.Write(LogLevel.Developer, "PCLI: returned {0} bytes",
									((byte[])result).Length);
							}
							break;
						}
						case 1: // string
						{
							string output = pcli.StdoutReader.ReadToEnd().Trim();
							if(Log.LogLevelThreshold >= LogLevel.Developer)
							{
								Log.Write(LogLevel.Developer, "PCLI: returned {0} characters:\n{1}",
									output.Length, output.Length > 1024 ? output.Substring(0, 1024) : output);
							}
							result = output;							
							break;
						}
						case 2: // buffered lines
						{
							StringCollection lines = new StringCollection();
							result = lines;
							while(!pcli.StdoutReader.Eof)
							{
								string output = pcli.StdoutReader.ReadLine().Trim();
								Log.Write(LogLevel.Developer, "PCLI: returned line: {0}", output);
								lines.Add(output);
							}
							break;
						}
						case 3: // copied to file
						{
							Streams.CopyStreamToFile(path, pcli.Stdout);
							if(Log.LogLevelThreshold >= LogLevel.Developer)
							{
								Log.Write(LogLevel.Developer, "PCLI: copied {1} bytes to: {0}", path,
									new FileInfo(path).Length);
							}
							result = null;							
							break;
						}
					}
					// Stdout is read fully before stderr and the exit wait, so large output cannot
					// stall the child.
					string stderr = pcli.StderrReader.ReadToEnd();
					pcli.WaitForProcessExit();
					// Exit codes not listed here, apart from 0, do not throw, and their output is
					// returned as if it succeeded. Off Windows the exit status is a byte, read back signed.
					switch(Path.DirectorySeparatorChar == '/' ? (sbyte)pcli.ExitCode : pcli.ExitCode)
					{
						case 0:
							break;
						case -2:
							throw new PcliException(pcli.ExitCode, "PCLI command not found", stderr);
						case -3:
							throw new PcliException(pcli.ExitCode, "Non-PCLI error", stderr);
						case -6:
							throw new PcliException(pcli.ExitCode, "Invalid argument", stderr);
						case -7:
							throw new PcliException(pcli.ExitCode, "Flag doesn't take an " +
								"argument", stderr);
						case -8:
							throw new PcliException(pcli.ExitCode, "Missing argument for flag",
								stderr);
						case -9:
							throw new PcliException(pcli.ExitCode, "Wrong argument type",
								stderr);
						case -10:
							throw new PcliException(pcli.ExitCode, "Cannot read from file",
								stderr);
						case -11:
							throw new PcliException(pcli.ExitCode, "Required argument is missing",
								stderr);
						case -12:
							throw new PcliException(pcli.ExitCode, "Security exception",
								stderr);
						case -13:
							throw new PcliException(pcli.ExitCode, "Unknown problem",
								stderr);
					}
				}
			}
			catch(Exception x)
			{
				// Logged and rethrown unchanged, so callers see the original exception.
				Log.Write(LogLevel.Error, "PCLI: Client Error: {0}", x);
				throw;
			}
			finally
			{
				// Always get rid of the PCLI input file, no matter what happens!
				try
				{
					// A failed delete is ignored so it cannot hide the real result or exception.
					File.Delete(batchFilePath);
				}
				catch
				{
				}
			}
			return result;
		}
		#endregion
	}
}
