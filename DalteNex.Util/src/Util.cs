/*
 * Helpers for running other programs. Processes waits for processes, escapes command-line
 * arguments, recognises the local machine name, finds the running executable and opens documents.
 * Opening a document tries shell verbs first; if they fail, it falls back to a command line found
 * by AssociatedApplication, which searches the registry and caches each result in a static Set.
 * ProcessCommandLine runs one executable, collects its stdout, stderr and exit code, and keeps
 * them until the next run. IntHash maps int keys to objects through a sorted key array kept in
 * step with a value list.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.Data;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace DalteNex.Util
{
	#region class Processes
	public sealed class Processes
	{
		/// <summary>
		/// Polls every 200 ms until the process exits and then returns true. Returns false only
		/// when breakIfNotResponding is set and the process stops responding. With the flag clear,
		/// it blocks for as long as the process runs.
		/// </summary>
		public static bool WaitForProcess( Process process, bool breakIfNotResponding )
		{
			while( !process.HasExited )
			{
				if( breakIfNotResponding  &&  !process.Responding )
					return false;

				System.Threading.Thread.Sleep(200);
			}
			return true;
		}

		// this is a 'probabilistically' unique identifier for this process
		// we need this because the non-unique machine and user strings don't prevent multiple instances of vaultpr.exe
		// uses md5 because we need only a 32-bit number
		public static uint ProcessMachineId 
		{
			// The process id is part of the hashed text, so each process on the same machine and
			// user gets its own value. The first four bytes of the hash become the uint, in the
			// machine's byte order.
			get { return BitConverter.ToUInt32(Hashing.MD5("process code" + Product.UniqueMachineString + Product.UniqueUserString + Process.GetCurrentProcess().Id.ToString()), 0); }
		}


		#region unmanaged

		/// <summary>
		/// A module handle of 0 asks Win32 for the path of the current process's executable.
		/// </summary>
		[DllImport("Kernel32.dll")]
		static extern int GetModuleFileName( uint hModule, StringBuilder lpFilename, int nSize );

		#endregion

		#region command line

		/// <summary>
		/// Escape an argument for the command line.
		/// </summary>
		public static string EscapeForCommandline( string arg )
		{
			// Arguments without a quote, apostrophe, space or percent sign are returned untouched.
			if( arg.IndexOfAny( _needsEscapingChars ) < 0 )
				return arg;

			// Each double quote becomes three and each percent sign is doubled. For example, a"b%c
			// becomes a"""b%%c and is then wrapped as "a"""b%%c".
			arg = arg.Replace( "\"", "\"\"\"" ).Replace( "%", "%%" );

			// Escape /switch:filename into /switch:"filename" (for winres.exe and others)
			int switchEnd = ( arg.Length > 2 && arg[ 0 ] == '/' ) ? arg.IndexOf( ':', 1 ) : -1;
			// For /out:my file.res, switchEnd is 4, so only the value is quoted: /out:"my
			// file.res". If there is no colon after the first character, IndexOf gives -1 and the
			// whole argument is quoted.
			return switchEnd > 0 ? string.Format( "{0}\"{1}\"", arg.Substring( 0, switchEnd + 1 ), arg.Substring( switchEnd + 1 ) )
				: 	"\"" + arg + "\"";
		}

		static char[] _needsEscapingChars = new char[] { '"', '\'', ' ', '%' };

		#endregion

		public static bool IsLocalMachine( string name )
		{
			name = name.Trim().ToLower();
			if( name == SmartEnvironment.MachineName.ToLower() || name == "localhost" || name == "127.0.0.1" )
				return true;
			return false;
		}

		public static FileInfo CurrentExecutable
		{
            get
            {
                // The buffer holds up to 1000 characters. The return value of GetModuleFileName is
                // not checked.
                int maxLength = 1000;
                StringBuilder sb = new StringBuilder(maxLength);
                try { GetModuleFileName(0, sb, maxLength); }
                catch (Exception) // no kernel32 (not Windows): the entry assembly is the running program
                {
                    System.Reflection.Assembly entry = System.Reflection.Assembly.GetEntryAssembly();
                    // If there is no entry assembly, the first command-line argument is used as
                    // the program path.
                    sb.Append(entry != null ? entry.Location : Environment.GetCommandLineArgs()[0]);
                }
                return new FileInfo(sb.ToString());
            }
		}

        /// <summary>
        /// The steps run in this order: check that the file exists, try the preferred verb, try the
        /// other verb, try the shell default, then run the registry-derived command directly. If
        /// the last step finds nothing or fails, the exception from the first verb attempt is
        /// thrown.
        /// </summary>
        public static void OpenFile(string path, bool forEdit)
        {
            try
            {
                Log.Write( LogLevel.TRACE, "OpenFile( path=\"{0}\", edit={1} )", path, forEdit );

                // sometimes, copying the file locks it for a bit
                if( !File.Exists( path ) )
                {
                    // Waits once for two seconds before giving up, then throws
                    // ApplicationException.
                    System.Threading.Thread.Sleep( 2000 );
                    if( !File.Exists( path ) )
                        throw new ApplicationException( "File does not exist:\n\n" + path );
                }

                // try basic - if that doesn't work, try the manual way
                try
                {
                    OpenFile(path, forEdit ? "edit" : "open" );
                }
                catch (Exception e)
                {
                    try
                    {
                        // Each attempt depends on Process.Start throwing, so that the next
                        // fallback gets its turn.
                        OpenFile(path, forEdit ? "open" : "edit");
                    }
                    catch
                    {
                        try
                        {
                            // A null verb leaves ProcessStartInfo.Verb unset, so the shell runs
                            // its default action for the file type.
                            OpenFile(path, null);
                        }
                        catch // both verbs failed - try extraction of executable
                        {
                            try
                            {
                                // Path.GetExtension keeps the leading dot (".txt"). That matches
                                // the names of extension keys under HKCR and under Explorer's
                                // FileExts.
                                AssociatedApplication aa = AssociatedApplication.Get(Path.GetExtension(path), forEdit);
                                if (aa != null)
                                {
                                    Log.Write(LogLevel.TRACE, "Got Command: {0}", aa.Command);
                                    string exe;
                                    string parameters;
                                    aa.ParseExecutableAndParametersFromCommand(path, out exe, out parameters);
                                    OpenApplication(exe, parameters);
                                    return;
                                }
                            }
                            catch( Exception ex )
                            {
                                // This call resolves to the (description, Exception) overload,
                                // which logs at ERROR level.
                                Log.Write( "Error getting our own application: {0}", ex );
                                throw e;
                            }
                            // Reached when no association is found for the extension.
                            throw e;
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// With UseShellExecute set, FileName can be a document, and Verb chooses the shell action
        /// used to open it.
        /// </summary>
        private static void OpenFile(string path, string verb)
        {
            Log.Write(LogLevel.TRACE, "Standard OpenFile( path=\"{0}\", verb={1} )", path, verb == null ? "[null]" : verb );

            var psi = new ProcessStartInfo();
            if (verb != null)
                psi.Verb = verb;
            psi.FileName = path;
            psi.UseShellExecute = true;
            psi.CreateNoWindow = true;

            Process.Start(psi);
        }

        /// <summary>
        /// Starts the executable directly, without the shell, using the parameters parsed from the
        /// association. A failure is logged and then rethrown to the caller.
        /// </summary>
        private static void OpenApplication(string exe, string parameters)
        {
            Log.Write(LogLevel.INFORMATION, "Running application: {0}: {1}", exe, parameters);

            try
            {
                var psi = new ProcessStartInfo();
                psi.FileName = exe;
                psi.Arguments = parameters;
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;

                Process.Start(psi);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.INFORMATION, "Error executing: {0}", ex);
                throw;
            }
        }

	}
	#endregion

	#region class AssociatedApplication

	/// <summary>
	/// Identity, ordering and hashing all use Type plus the preferred verb (for example
	/// ".txt:open"). Command takes no part in identity, so a cached entry is found whatever it
	/// derived.
	/// </summary>
	class AssociatedApplication : IComparable
	{
		public string Type;				// subkey of HKCR - either a file extension or prog id
		public bool ForEdit;			// do we prefer open or edit right now?
		public string Command;			// good open/edit command line from registry

		public override string ToString()
		{
			return Type + ":" + Verb1;
		}
		public int CompareTo(object x)
		{
			return this.ToString().CompareTo(x.ToString());
		}
		public override bool Equals(object x)
		{
			return this.ToString().Equals(x.ToString());
		}
		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}

		/// <summary>
		/// Process-wide cache shared by every Get call. Entries stay in it for the life of the
		/// process, including ones whose derivation found no command.
		/// </summary>
		static Set _associations = new Set();

		/// <summary>
		/// The new entry is added to the cache before Derive runs. A recursive lookup of the same
		/// type and verb during derivation therefore gets this entry back with Command still null
		/// and stops, which ends cycles between prog ids.
		/// </summary>
		public static AssociatedApplication Get( string type, bool forEdit )
		{
			Log.Write(LogLevel.TRACE, "AA: Get( {0}, {1} )", type, forEdit );
			AssociatedApplication newAA = new AssociatedApplication(type, forEdit);

			if (_associations.Contains (newAA))
			{
				Log.Write(LogLevel.TRACE, "AA: Get( {0}, {1} ): returned cached", type, forEdit);
				// Fetches the stored instance by the hash of its string form, because newAA is
				// only a probe.
				return (AssociatedApplication) _associations.ObjectFromKey (newAA.GetHashCode ());
			}

			Log.Write(LogLevel.TRACE, "AA: Get( {0}, {1} ): deriving new", type, forEdit);
			_associations.Add(newAA);
			newAA.Derive();
			Log.Write(LogLevel.TRACE, "AA: Get( {0}, {1} ): derived: {2}", type, forEdit, newAA.Command);
			return newAA;
		}

		internal AssociatedApplication( string type, bool forEdit ) { Type = type; ForEdit = forEdit; }
		/// <summary>
		/// Verb1 is the verb searched first; Verb2 is the fallback.
		/// </summary>
		private string Verb1 { get { return ForEdit ? "edit" : "open"; } }
		private string Verb2 { get { return !ForEdit ? "edit" : "open"; } }

		private void Derive()
		{
			// A per-user program choice in Explorer is tried before the machine-wide HKCR class
			// key.
			if( DeriveFromExplorerOverride() )
				return;

			RegistryKey key = Registry.ClassesRoot.OpenSubKey(Type, false);
			if (key != null)
				try { DeriveFromRegistry(key); }
				finally { key.Close(); }
		}

        /// <summary>
        /// Adopts another entry's command only when that entry actually found one.
        /// </summary>
        bool DeriveFromApp(AssociatedApplication app)
        {
            if (app != null && app.Command != null)
            {
                Command = app.Command;
                return true;
            }

            return false;
        }

		/// <summary>
		/// Gets the entry for a related type, cached or newly derived, and copies its command.
		/// </summary>
		bool DeriveFromType(string type, bool favoredForEdit)
		{
			AssociatedApplication app = null;

			if (app == null)
				app = Get(type, favoredForEdit);

			return DeriveFromApp(app);
		}

		bool DeriveFromCommand(string command)
		{
			Log.Write(LogLevel.TRACE, "DeriveFromCommand( {0} )", command );
			// Only commands containing %1 are accepted, because
			// ParseExecutableAndParametersFromCommand puts the file path there. Any other command
			// makes the search go on.
			if (command != null && command.IndexOf("%1") >= 0)
			{
				Command = command;
				return true;
			}
			return false;
		}

		bool DeriveFromRegistry(RegistryKey key)
		{
			Log.Write(LogLevel.TRACE, "DeriveFromRegistry( {0} )", key.Name );
			// For the key opened for this entry's own type, the lookup finds this same entry in
			// the cache with a null Command and falls through.
			if (DeriveFromType(Path.GetFileName(key.Name), ForEdit))
				return true;

			if (DeriveFromCommand( key.OpenSubKey("shell\\" + Verb1 + "\\command", false) ))
				return true;

			if (DeriveFromApplication( key.OpenSubKey("shell\\" + Verb1 + "\\ddeexec\\application", false) ))
				return true;

			// With open preferred, OpenWithList is tried before the edit verb; with edit
			// preferred, it is tried after the open verb.
			if (!ForEdit)
				if (DeriveFromOpenWithList( key.OpenSubKey("OpenWithList", false) ))
					return true;

			if (DeriveFromCommand( key.OpenSubKey("shell\\" + Verb2 + "\\command", false) ))
				return true;

			if (DeriveFromApplication( key.OpenSubKey("shell\\" + Verb2 + "\\ddeexec\\application", false) ))
				return true;

			if (ForEdit)
				if (DeriveFromOpenWithList( key.OpenSubKey("OpenWithList", false) ))
					return true;

			// A key with no default value has no prog id to follow, so the search of this key
			// ends without a command.
			object progId = key.GetValue("");
			// For example, HKCR\.txt with the default value "txtfile" leads to Get("txtfile",
			// ForEdit). That call searches txtfile\shell\<verb>\command.
			return progId != null && DeriveFromType( progId.ToString(), ForEdit );
		}

		bool DeriveFromExplorerOverride()
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\" + Type);
			if (key != null)
			{
				Log.Write(LogLevel.TRACE, "DeriveFromExplorerOverride(): exists: {0}", key.Name );
				// If the key exists but has no Application value, this returns false, and Derive
				// goes on to HKCR.
				try { return DeriveFromApplication( (string) key.GetValue("Application") ); }
				finally { key.Close(); }
			}
			else
				return false;
		}

		bool DeriveFromApplication( string appName )
		{
			if (appName == null)
				return false;

			Log.Write(LogLevel.TRACE, "DeriveFromApplication( {0} )", appName );
			// Only the file name is kept, so a full path to the program still matches the key
			// under Applications.
			appName = Path.GetFileName( appName );

			RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"Applications\" + appName, false);
			if (key == null)
				key = Registry.ClassesRoot.OpenSubKey(@"Applications\" + appName + ".exe", false);

			if (key != null)
			{
				Log.Write(LogLevel.TRACE, "DeriveFromApplication( {0} ): exists: {1}", appName, key.Name );
				try { return DeriveFromRegistry( key ); }
				finally { key.Close(); }
			}
			else
				return false;
		}

		bool DeriveFromApplication( RegistryKey applicationKey )
		{
			Log.Write(LogLevel.TRACE, "DeriveFromApplication( {0} )", applicationKey == null ? "[null]" : applicationKey.Name );
			// A null key means the verb has no ddeexec application entry.
			return (applicationKey != null) && DeriveFromApplication (applicationKey.Name);
		}

		bool DeriveFromCommand( RegistryKey commandKey )
		{
			Log.Write(LogLevel.TRACE, "DeriveFromCommand( {0} )", commandKey == null ? "[null]" : commandKey.Name );
			if (commandKey != null)
				try 
				{ 
					Log.Write(LogLevel.TRACE, "has command");
					// The key's default value is the command line. The key is closed in the
					// finally block, after the value is read.
					return DeriveFromCommand((string) commandKey.GetValue("")); 
				}
				finally 
				{ 
					commandKey.Close(); 
				}

			return false;
		}

		bool DeriveFromOpenWithList( RegistryKey openWithList )
		{
			Log.Write(LogLevel.TRACE, "DeriveFromOpenWithList( {0} )", openWithList == null ? "[null]" : openWithList.Name );
			if (openWithList != null)
				try 
				{
					Log.Write(LogLevel.TRACE, "has OpenWithList");

					string[] names = openWithList.GetSubKeyNames();

					// Subkey names are tried in the order the registry returns them, and the first
					// one that yields a command wins.
					foreach( string name in names )
                    {
						if ( DeriveFromApplication( name ) )
							return true;
					}
				}
				finally 
				{ 
					openWithList.Close(); 
				}

			return false;
		}

		public void ParseExecutableAndParametersFromCommand( string filePath, out string executable, out string parameters )
		{
			Log.Write(LogLevel.TRACE, "DeriveExecutableAndParametersFromCommand; filePath={0}, command={1}", filePath, Command);

			executable = "";
			parameters = "";

			string command = Command;
			// Both outputs stay empty when Command is null or has two characters or fewer.
			if (command != null && command.Length > 2)
			{
				// %1 is replaced with the file path before environment variables are expanded.
				command = Transform.Replace( command, "%1", filePath );
				command = SmartEnvironment.ExpandEnvironmentVariables(command);

				Log.Write(LogLevel.TRACE, "DeriveExecutableAndParametersFromCommand: expanded: {0}", command );

				// A quoted executable runs up to the next quote. For example, "C:\x\ed.exe"
				// "C:\a.txt" gives the executable C:\x\ed.exe and the parameters  "C:\a.txt",
				// keeping the leading space.
				if (command[0] == '"')
				{
					int end = command.IndexOf('"', 1);
					if (end > 0)
					{
						executable = command.Substring(1, end - 1);
						parameters = command.Substring(end + 1);
						return;
					}
				}

				// Without quotes, the split falls just after the first ".exe", ignoring case. If
				// there is no ".exe", both outputs stay empty.
				int exe = command.ToLower().IndexOf(".exe");
				if (exe > 0)
				{
					executable = command.Substring(0, exe + 4);
					parameters = command.Substring(exe + 4);
				}
			}

			Log.Write(LogLevel.TRACE, "DeriveExecutableAndParametersFromCommand: out: exe={0}, parameters={1}", executable, parameters );
		}
	}
	#endregion

	#region class ProcessCommandLine

	/// <summary>
	/// Keeps the output, error text and exit code of the most recent Execute call. The getters
	/// return an empty string instead of null.
	/// </summary>
	public class ProcessCommandLine
	{
		string _exe;
		string _cmdOutput;
		string _lastError;
		int _exitCode;

		public ProcessCommandLine(string executable)
		{
			_exe = executable;
			// -1 means the command has not run yet or its last run failed.
			_exitCode = -1;
		}
		public string CmdOutput
		{
			get
			{
				if( _cmdOutput != null )
					return _cmdOutput;

				return String.Empty;
			}
		}

		public string LastError
		{
			get
			{
				if( _lastError != null )
					return _lastError;

				return String.Empty;
			}
		}

		public int ExitCode
		{
			get	{ return _exitCode; }
		}

		public bool Execute(string args)
		{
			return Execute(args, null);
		}

		public bool Execute(string args, string workingDirectory)
		{
			return Execute(args, workingDirectory, null);
		}

		public bool Execute( string args, string workingDirectory, Stream dataStream )
		{
			// Results from the previous run are cleared first, so a failure never leaves stale
			// output behind.
			_lastError = null;
			_cmdOutput = null;
			_exitCode = -1;

			try
			{
				Log.Trace("ProcessCommandLine: {0} {1}", _exe, args );

				using (ProcessStream ps = new ProcessStream(_exe, args, false, true, true))
				{
					if( workingDirectory != null )
						ps.WorkingDirectory = workingDirectory;

					ps.StartProcess();

					// read stdout before waiting for process exit
					if( dataStream != null )
						Streams.CopyStream(dataStream, ps.Stdout);
					else
						_cmdOutput = ps.StdoutStreamReader.ReadToEnd();

					// read stderr before waiting for process exit
					_lastError = ps.StderrReader.ReadToEnd();

					// Wait for process to exit and read closing info
					ps.WaitForProcessExit();
					_exitCode = ps.ExitCode;

					// The trace text is built only at TRACE level, so other levels pay nothing for
					// it.
					if( Log.IsTracing )
					{
						Log.Trace("ExitCode={0}", _exitCode );

						StringBuilder sb = new StringBuilder();
						sb.Append("Stderr=");
						if( _lastError == null )
							sb.Append("[null]");
						else if( _lastError.Length == 0 )
							sb.Append("[empty]");
						else
							sb.AppendFormat("\r\n{0}", _lastError );
						Log.Trace(sb.ToString() );

						sb = new StringBuilder();
						sb.Append("Stdout=");
						if( _cmdOutput == null )
							sb.Append("[null]");
						else if( _cmdOutput.Length == 0 )
							sb.Append("[empty]");
						else
							sb.AppendFormat("\r\n{0}", _cmdOutput );
						Log.Trace(sb.ToString() );
					}

					// Success means exit code 0 only. Any other code returns false, with the error
					// text kept in LastError.
					if(_exitCode == 0)
						return true;
				}
			}
			catch (Exception e)
			{
				_cmdOutput = null;
				// If starting or reading the process throws, LastError holds the exception message
				// and ExitCode returns to -1.
				_lastError = e.Message;
				_exitCode = -1;
				Log.Trace("ProcessCommandLine error: {0}", e);
			}

			return false;
		}
	}
	#endregion

    #region class IntHash
    /// <summary>
    /// Index i of keys matches index i of values, and keys stay sorted. Enumeration and CopyTo give
    /// the values only, in key order.
    /// </summary>
    public sealed class IntHash : ICollection
    {
        private IntArray keys = new IntArray();
        private ArrayList values = new ArrayList();

        public IntHash() {}

        public void Add(int key, object data, bool replace)
        {
            // A negative result is the bitwise complement of the insert position. For keys [3,9],
            // adding 5 gives ~1, so 5 is inserted at index 1 in both lists.
            int i = keys.FindSorted(key);

            if (i >= 0)
            {
                // found - replace data
                if (replace)
                    values[i] = data;
            }
            else
            {
                keys.Insert(~i, key);
                values.Insert(~i, data);
            }
        }

        public void Remove(int key)
        {
            int i = keys.FindSorted(key);

            if (i >= 0)
            {
                keys.RemoveAt(i);
                values.RemoveAt(i);
            }
        }
        public bool Contains(int key)
        {
            return keys.ContainsSorted(key);
        }
        public object this[int key]
        {
            get
            {
                int i = keys.FindSorted(key);

                // A missing key returns null, which looks the same as a stored null.
                return i >= 0 ? values[i] : null;
            }
            set { Add(key, value, true); }
        }

        public int Count { get { return keys.Count; } }
        public void Clear()
        {
            keys.Clear();
            values.Clear();
        }
        public void CopyTo( Array array, int offset ) { values.CopyTo( array, offset ); }
        public bool IsSynchronized { get { return values.IsSynchronized; } }
        public object SyncRoot { get { return values.SyncRoot; } }
        public System.Collections.IEnumerator GetEnumerator() { return values.GetEnumerator(); }
    }
    #endregion
}
