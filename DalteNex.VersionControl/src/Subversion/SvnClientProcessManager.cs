/*
 * Runs the svn command-line client for one SvnConnection. Arguments are escaped and quoted into
 * one command line, credentials are optionally inserted after the first argument, standard output
 * is copied to a temporary file, and a nonzero exit code becomes an SvnClientException carrying
 * standard error. The client path is located once and cached in a static field, and that first
 * lookup also probes the client version to set UsesLegacyPaths. The latest child process is kept
 * in _process until Dispose.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;

using DalteNex.Util;

namespace DalteNex.VersionControl.Subversion {
    public class SvnClientProcessManager: IDisposable {
        #region constants
        const string svnClientInstallerUrl = "http://www.vendor.example/downloads/svn-client-setup.exe";
        /// <summary>
        /// Upper bound, in bytes, on how much of each result is read for verbose logging.
        /// </summary>
        const int _maxResultCharsToLog = 8 * 1024;
        #endregion

        #region private fields
        SvnConnection _connection;
        ProcessStream _process;
		/// <summary>
		/// Shared by all instances and null until a lookup succeeds, so a failed lookup is tried
		/// again on the next access.
		/// </summary>
		static string _svnClientPath;
        #endregion

        #region constructors
        /// <summary>
        /// Only records the connection; no process starts until a command runs.
        /// </summary>
        public SvnClientProcessManager(SvnConnection connection) {
            _connection = connection;
            Log.Write(LogLevel.Debug, "Created Subversion process manager for: {0}", _connection.DisplayString);
        }
        #endregion

        #region IDisposable implementation
        /// <summary>
        /// Disposes only the most recently started process.
        /// </summary>
        public void Dispose() {
            Log.Write(LogLevel.Debug, "Disposed of Subversion process manager for: {0}", _connection.DisplayString);
            if (_process != null) {
                _process.Dispose();
                _process = null;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// The returned reader holds the temporary result file open, and the caller must close it.
        /// </summary>
        public PutbackReader ExecuteCommand(IList argv, bool sendCredentials) {
            string resultFile = ExecuteCommandToTempFile(argv, sendCredentials);
            StreamReader sr = File.OpenText(resultFile);
            return new PutbackReader(sr);
        }

        public string ExecuteCommandToString(IList argv, bool sendCredentials) {
            string resultFile = ExecuteCommandToTempFile(argv, sendCredentials);
            return Streams.ReadFileAsString(resultFile);
        }

        /// <summary>
        /// Writes output to a fresh temporary path and returns its name. At Verbose logging, up to
        /// the first 8 KB are decoded and logged, or reported as binary when GetStringFromBytes
        /// returns null. Failures while logging are swallowed so they cannot affect the result.
        /// </summary>
        public string ExecuteCommandToTempFile(IList argv, bool sendCredentials) {
            string resultFile = TemporaryFiles.GetTemporaryPath("svn");
            ExecuteCommandToFile(resultFile, argv, sendCredentials);
            if (Log.LogLevelThreshold >= LogLevel.Verbose) {
                try {
                    using(FileStream fsr = File.OpenRead(resultFile)) {
                        // don't read too much at once
                        int bytesToRead = (int)Math.Min(fsr.Length, _maxResultCharsToLog);
                        byte[] buffer = new byte[bytesToRead];
                        fsr.Read(buffer, 0, bytesToRead);
                        string output = Transform.GetStringFromBytes(buffer, null);
                        if (output == null) {
                            Log.Write(LogLevel.Verbose, "Subversion Output: {0} bytes of binary data", fsr.Length);
                        } else {
                            Log.Write(LogLevel.Verbose, "Subversion Output: {0} bytes of textual data: first {2}:\n{1}",
                                fsr.Length, output, bytesToRead);
                        }
                    }
                }
                catch {
                    Log.Write(LogLevel.Verbose, "Subversion Output: error loading output data");
                }
            }
            return resultFile;
        }

        public void ExecuteCommandToFile(string path, IList argv, bool sendCredentials) {
            StringBuilder command = new StringBuilder();
            int passwordIndex = -1;
            int passwordLength = -1;
            for (int i=0; i<argv.Count; i++) {
                // Each argument is escaped, wrapped in quotes and preceded by a space.
                command.AppendFormat(" \"{0}\"", EscapeArgument(argv[i].ToString()));
                if (i == 0 && sendCredentials) {
                    command.AppendFormat(" --username \"{0}\" --password ", EscapeArgument(_connection.UserName));
                    // passwordIndex lands just past the opening quote, on the first escaped
                    // password character, and passwordLength is the escaped length. For example,
                    // length 40 before the quote and escaped password "abc" give index 41 and
                    // length 45 - 42 = 3, so exactly those characters are masked in the log.
                    passwordIndex = command.Length + 1;
                    command.AppendFormat("\"{0}\"", EscapeArgument(_connection.Password));
                    passwordLength = command.Length - (passwordIndex + 1);
                }
            }
            try {
                // Without credentials passwordIndex is -1, so Remove throws and the fallback logs
                // the command unchanged, which then holds no password.
                Log.Write(LogLevel.Debug, "Subversion: Execute: {0}", command.ToString().Remove(passwordIndex, passwordLength).Insert(passwordIndex, "********"));
            } catch {
                try {
                    Log.Write(LogLevel.Debug, "Subversion: Execute: {0}", command);
                } catch {
                    Log.Write(LogLevel.Debug, "Subversion: Execute: [error logging the command-line]");
                }
            }

            try {
                _process = new ProcessStream(SvnClientPath, command.ToString(), false, true, true);
                _process.StartProcess();
                if (path != null) {
                    // Standard output is read completely before waiting for exit, so large output
                    // cannot fill the pipe and stall the child; a null path discards it.
                    Streams.CopyStreamToFile(path, _process.Stdout);
                } else {
                    Streams.DrainStream(_process.Stdout);
                }
                _process.WaitForProcessExit();
                int result = _process.ExitCode;
                // Standard error is read only on failure and becomes the exception message.
                if (result != 0) {
                    string errorMessage = "Subversion client error:\n\n" + _process.StderrReader.ReadToEnd();
                    throw new SvnClientException(errorMessage);
                }
            } catch (Exception e) {
                // Log this for airtight traceability
                Log.Write(LogLevel.Warning, "Subversion client execution exception: {0}", e);
                // A bare throw rethrows after logging, keeping the original stack trace.
                throw;
            }
        }
        #endregion

        #region private helpers
        /// <summary>
        /// Applies the Windows rules for one quoted argument. Backslashes stay literal unless a
        /// quote follows, in which case they are doubled plus one more to escape the quote.
        /// Trailing backslashes are doubled because a closing quote is appended. For example, a"b
        /// becomes a\"b and C:\dir\ becomes C:\dir\\; null gives an empty string.
        /// </summary>
        static string EscapeArgument(string value) {
            if (value == null) {
                return string.Empty;
            }
            StringBuilder escaped = new StringBuilder();
            int backslashes = 0;
            foreach (char ch in value) {
                if (ch == '\\') {
                    backslashes++;
                    continue;
                }
                escaped.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                escaped.Append(ch);
                backslashes = 0;
            }
            escaped.Append('\\', backslashes * 2);
            return escaped.ToString();
        }
        #endregion

        #region public properties
        internal static string SvnClientPath {
            get {
                if (_svnClientPath == null) {
                    _svnClientPath = FileSystem.SearchPath("svn.exe", true);
                    if (_svnClientPath == null) {
                        // Thrown when no client is found; the message asks the user to install it.
                        throw new ApplicationException(
                            "Could not find Subversion command-line client (svn.exe).\n\n" +
                            "Please install the client.  The latest version can be found here:\n\n" +
                            svnClientInstallerUrl);
                    }
                    // add local check for existence (it's small and fast) and log version information, catch all exceptions
                    try {
                        string stdout, stderr;
                        // If the probe fails, stdout stays null, so the ToString call throws and
                        // the empty catch below ignores it, leaving UsesLegacyPaths false.
                        ExecuteCommand(_svnClientPath, "--version", out stdout, out stderr);
                        Log.Write(LogLevel.Debug, "Subversion client:\r\n{0}", stdout.ToString());
                        string[] lines = stdout.ToString().Split('\r', '\n');
                        // this has been the format for a while:
                        // svn, version 1.1.0 (r15981)
                        // test for old & new paths, as necessary
                        if (lines.Length > 0) {
                            int versionIndex = lines[0].IndexOf("version");
                            if (versionIndex >= 0) {
                                // Parses the text after the seven letters of "version". For
                                // example, "svn, version 1.0.9 (r1)" passes " 1.0.9 (r1)", and a
                                // valid major.minor below 1.1 marks the client as using legacy
                                // paths.
                                _svnClientVersion = new GenericVersionNumber(lines[0].Substring(versionIndex+7));
                                if (_svnClientVersion.IsValid && _svnClientVersion.MajorMinor < 1.1) {
                                    _usesLegacyPaths = true;
                                }
                            }
                        }
                    } catch {
                    }
                }
                return _svnClientPath;
            }
        }

        private static GenericVersionNumber _svnClientVersion = null;
        private static bool _usesLegacyPaths = false;
        /// <summary>
        /// Set only while SvnClientPath first locates the client, so it reads false before that.
        /// </summary>
        public static bool UsesLegacyPaths {
            get { return _usesLegacyPaths; }
        }
        #endregion

        #region public static process primitive
        /// <summary>
        /// Runs exe to completion, reading all of stdout and then all of stderr before waiting, and
        /// returns its exit code. Any exception gives -1, with outputs not yet read left null.
        /// </summary>
        public static int ExecuteCommand(string exe, string args, out string stdout, out string stderr) {
            stdout = null;
            stderr = null;
            try {
                using (ProcessStream process = new ProcessStream(exe, args, false, true, true)) {
                    process.StartProcess();
                    stdout = process.StdoutStreamReader.ReadToEnd();
                    stderr = process.StderrReader.ReadToEnd();
                    process.WaitForProcessExit();
                    return process.ExitCode;
                }
            }
            catch {
            }
            return -1;
        }
        #endregion
    }
}
