/*
 * Static access to process and machine environment details, mostly thin wrappers over
 * System.Environment plus two registry-backed values. Environment variables are copied into a
 * StringHash on first use and then served from that cache. The lookup, listing and
 * GetEnvironmentInfo methods all read from the cache. GetSystemInfo and GetEnvironmentInfo turn
 * this data into lines of text for display or logging.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using Microsoft.Win32;

namespace DalteNex.Util {
	/// <summary>
	/// Class describing the system environment.
	/// </summary>
	public sealed class SmartEnvironment {
		/// <summary>
		/// Every member is static; the constructor creates an instance that has no state.
		/// </summary>
		public SmartEnvironment() { }

		/// <summary>
		/// Newline sequence.
		/// </summary>
		public const string NewLine = "\r\n";

		/// <summary>
		/// Directory list separator in environment variables.
		/// </summary>
		public const char DirectoryListSeparator = ';';

		/// <summary>
		/// Command line.
		/// </summary>
		public static string CommandLine
		{
			get { return Environment.CommandLine; }
		}

		/// <summary>
		/// Returns un-parsed command line args.
		/// </summary>
		public static string[] GetCommandLineArgs()
		{
			// The first element is the program's file name, followed by the arguments.
			return Environment.GetCommandLineArgs();
		}

		/// <summary>
		/// Current directory.
		/// </summary>
		public static string CurrentDirectory
		{
			get { return Environment.CurrentDirectory; }
		}

		/// <summary>
		/// Gets and sets the lexical value of the process's exit code.
		/// </summary>
		public static int ExitCode {
			get { return Environment.ExitCode; }
			// This code is reported when the process ends normally.
			set { Environment.ExitCode = value; }
		}

		/// <summary>
		/// Terminates this process and gives the underlying operating system the specified exit code.
		/// </summary>
		/// <param name="exitCode">The exit code used to terminate the process in the form of an integer.</param>
		public static void Exit(int exitCode) {
			Environment.Exit(exitCode);
		}

		/// <summary>
		/// Filled on the first call to GetEnvironmentVariables and never refreshed, so variables
		/// changed later are not seen through it.
		/// </summary>
		static StringHash _envVarCache;

		/// <summary>
		/// Returns environment variables as a StringHash.
		/// </summary>
		public static StringHash GetEnvironmentVariables() {
			if (_envVarCache == null) {
				_envVarCache = new StringHash();
				// Each key and value is stored as a string.
				IDictionaryEnumerator e = Environment.GetEnvironmentVariables().GetEnumerator();
				while (e.MoveNext())
					_envVarCache[e.Key.ToString()] = e.Value.ToString();
			}
			return _envVarCache;
		}

		/// <summary>
		/// Gets single environment variable, case-insensitive.
		/// </summary>
		/// <param name="name">Name of environment variable.</param>
		/// <returns>Value of environment variable.</returns>
		public static string GetEnvironmentVariable(string name) {
			// This is a linear, case-insensitive scan that returns the first match, or null when
			// no variable matches.
			foreach (StringHash.Pair p in GetEnvironmentVariables())
				if (String.Compare(p.Key, name, true) == 0)
					return p.Value;
			return null;
		}

		/// <summary>
		/// Expands environment variables in given string.
		/// </summary>
		/// <param name="text">Text, potentially with environment variables.</param>
		/// <returns>Text with expanded environment variables.</returns>
		public static string ExpandEnvironmentVariables(string text) {
			// %NAME% references are replaced; unknown names are left as written.
			return Environment.ExpandEnvironmentVariables(text);
		}

		/// <summary>
		/// Machine name.
		/// </summary>
		public static string MachineName
		{
			get { return Environment.MachineName; }
		}

		/// <summary>
		/// Language.
		/// </summary>
		public static string Language
		{
			get {
				// The value is read from the current user's Control Panel\International key and is
				// null when "sLanguage" is absent.
				return (string)Registry.CurrentUser.OpenSubKey(@"Control Panel\International", false).GetValue("sLanguage");
			}
			set {
				// The key is opened writable so the value can be set.
				Registry.CurrentUser.OpenSubKey(@"Control Panel\International", true).SetValue("sLanguage", value);
			}
		}

		/// <summary>
		/// OS Version.
		/// </summary>
		public static string OSVersion
		{
			get { return Environment.OSVersion.ToString(); }
		}

		/// <summary>
		/// System directory.
		/// </summary>
		public static string SystemDirectory 
		{
			get { return Environment.SystemDirectory; }
		}

		/// <summary>
		/// Application settings directory.
		/// </summary>
		public static string ApplicationDataDirectory
		{
			// This is the per-user roaming application data folder, unlike the local one below.
			get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); }
		}

		/// <summary>
		/// Local application settings directory.
		/// </summary>
		public static string LocalApplicationDataDirectory
		{
			get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData); }
		}

		/// <summary>
		/// My Documents directory.
		/// </summary>
		public static string MyDocumentsDirectory
		{
			get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
		}

		/// <summary>
		/// Returns path to desktop directory.
		/// </summary>
		public static string DesktopDirectory
		{
			get { return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory); }
		}

		/// <summary>
		/// Network domain.
		/// </summary>
		public static string UserDomainName
		{
			get { return Environment.UserDomainName; }
		}

		/// <summary>
		/// User nmae.
		/// </summary>
		public static string UserName
		{
			get { return Environment.UserName; }
		}

		/// <summary>
		/// Version of CLR.
		/// </summary>
		public static Version Version
		{
			get { return Environment.Version; }
		}

		/// <summary>
		/// Gets normalized (and debug-aware) version of environment info.
		/// </summary>
		/// <returns>Environment info.</returns>
		public static StringCollection GetSystemInfo()
		{
			StringCollection c = new StringCollection();
			// One "Label: value" string is added per item, in a fixed order.
			c.Add(String.Format("Product: {0}", Product.Current.Name));
			c.Add(String.Format("Version: {0}", Product.Current.Version));
			c.Add(String.Format("Executable: {0}", Processes.CurrentExecutable));
			c.Add(String.Format("OS: {0}", OSVersion));
			c.Add(String.Format("CLR: {0}", Version));
			c.Add(String.Format("Command-Line: {0}", CommandLine));
			c.Add(String.Format("Machine Name: {0}", MachineName));
			c.Add(String.Format("User Name: {0} / {1}", UserName, UserDomainName));
			c.Add(String.Format(" ByIQ Directory: {0}", Product.GetPriraTroDataDirectory(false)));
			c.Add(String.Format("    Install Directory: {0}", Product.Current.InstallationDirectory));
			// This is the parent folder of the temporary path obtained for "ext".
			c.Add(String.Format("  Temporary Directory: {0}", FileSystem.GetParentPath(TemporaryFiles.GetTemporaryPath("ext"))));
			// The time is given in UTC, as the label states.
			c.Add(String.Format("Time (GMT): {0}", DateTime.UtcNow));
            c.Add(String.Format("CurrentCulture: {0}", System.Threading.Thread.CurrentThread.CurrentCulture.ToString()));
            c.Add(String.Format("CurrentUICulture: {0}", System.Threading.Thread.CurrentThread.CurrentUICulture.ToString()));
			return c;
		}
		/// <summary>
		/// Gets normalized (and debug-aware) version of environment variables.
		/// </summary>
		/// <returns>Environment info.</returns>
		public static StringCollection GetEnvironmentInfo()
		{
			StringCollection c = new StringCollection();
			// One tab-prefixed NAME=value line per cached variable.
			foreach (StringHash.Pair p in SmartEnvironment.GetEnvironmentVariables())
				c.Add(String.Format("\t{0}={1}", p.Key, p.Value));
			return c;
		}
	}
}
