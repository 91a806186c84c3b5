/*
 * Wraps a SourceSafe COM database object that is opened as soon as an instance is built, using the
 * ini path, username and password given to the constructor. OpenDatabase checks the ini file,
 * opens it and turns the COM error messages into specific exception types. GetItem resolves
 * project paths to VssItem objects, reopening the database and retrying once when the error
 * message mentions RCW. GetConfiguration keeps a VssConfiguration for the database's user and
 * rebuilds it once it is outdated. The static PossibleIniFiles property reads the registry keys
 * opened by the static constructor to list candidate srcsafe.ini paths.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using Microsoft.Win32;
using DoSafe = System.IO.File;
using DalteNex.Util;

namespace DalteNex.VersionControl.SourceSafe
{
	/// <summary>
	/// Represents a VSS Database.  Also handles their quirks.
	/// </summary>
	internal class VssDatabase
	{
		/// <summary>
		/// Both keys are opened read-only by the static constructor and stay null if opening fails,
		/// so PossibleIniFiles must cope with a null key.
		/// </summary>
		static RegistryKey regKey;
		static RegistryKey userRegKey;

		/// <summary>
		/// These three values are kept so that OpenDatabase can reopen with the same inputs after a
		/// failure in GetItem.
		/// </summary>
		string _originalSrcSafeIniPath; // The path we first put in
		string _originalUsername; // The username we first put in
		string _originalPassword; // The password we first put in
		VssConfiguration _configuration;
		Interop.SourceSafe.Cls783CD4E4.IVSSDatabase _db;
		/// <summary>
		/// Filled lazily from _db on first read and then cached.
		/// </summary>
		string _username;
		string _databasename;

		#region Predefined access into VSS configurations

		static VssDatabase () {
			try
			{
				regKey = Registry.LocalMachine.OpenSubKey("software\\microsoft\\sourcesafe", false);
			}
			catch {}

			try
			{
				userRegKey = Registry.CurrentUser.OpenSubKey("software\\microsoft\\sourcesafe", false);
			}
			catch {}
		}

		#endregion Predefined access into VSS configurations

		#region Construction

		/// <summary>
		/// The database is opened inside the constructor, so a missing file, unknown user or bad
		/// password surfaces as an exception from construction.
		/// </summary>
		public VssDatabase(string srcSafeIniPath, string username, string password)
		{
			_originalSrcSafeIniPath = srcSafeIniPath;
			_originalUsername = username;
			_originalPassword = password;

			OpenDatabase();
		}

		#endregion Construction

		#region internal methods

		/// <summary>
		/// Called from the constructor and from the retry in GetItem; it drops any previous _db
		/// reference before making a new one.
		/// </summary>
		private void OpenDatabase () {
			// Close the database if it's already open...
			if (_db != null) { // database already open
				try {
					_db = null; // nothing like closing an open database...
				}
				catch (Exception ex) {
					Log.Write (
						LogLevel.Warning,
						"Had error unloading SourceSafe database: {0}",
						ex);
				}
			}

			// Now open...
			string path = FileSystem.ConvertToLogicalDrive (_originalSrcSafeIniPath);
			string username = _originalUsername;
			string password = _originalPassword;

			// The existence check runs before the name check, so a missing file is reported as not
			// found even when it is also wrongly named.
			if (!DoSafe.Exists (path)) {
				throw new VssDatabaseNotFoundException (
					new Exception ("The SourceSafe database configuration file doesn't exist:\n\n"
						+ path
					)
				);
			}

			// The comparison lowercases the file name, so a path ending in SrcSafe.INI passes.
			if (System.IO.Path.GetFileName(path).ToLower() != "srcsafe.ini") {
				throw new VssDatabaseNotFoundException (
					new Exception ("The SourceSafe database configuration file is always called `srcsafe.ini`:\n\n"
						+ path
					)
				);
			}

			_db = new Interop.SourceSafe.Cls783CD4E4.VSSDatabaseClass();
			try
			{
				// Only the password length is logged, never the password itself.
				Log.Write ("VSS", "   Open Database: path=`{0}`, username=`{1}`, password=({2} chars)", path, username, password.Length);
				_db.Open (path, username, password);
				Log.Write ("VSS", "Database is open: path=`{0}`, username=`{1}`, currentProject=`{2}`", SrcSafeIni, Username, CurrentProject);
			}
			catch (Exception ex) {
				// The exception type is chosen from the message text: a missing database path, a
				// message of the form "User ... not found", or exactly "Invalid password". Any
				// other message is wrapped in a VssException.
				if (ex.Message.IndexOf ("The SourceSafe database path") >= 0
					&& ex.Message.IndexOf ("does not exist") >= 0) {
					throw new VssDatabaseNotFoundException (ex);
				}
				else if (ex.Message.StartsWith ("User ")
					&& ex.Message.EndsWith ("not found")) {
					throw new VssDatabaseUserNotFoundException (ex);
				}
				else if (ex.Message == "Invalid password") {
					throw new VssDatabaseBadPasswordException (ex);
				}
				else {
					throw new VssException ("Can't open the database: " + ex.Message, ex);
				}
			}
		}

		#endregion internal methods

		#region Access to database properties

		public string Username { 
			get { 
				if (_username == null) {
					_username = _db.Username;
				}
				return _username;
			}
		}

		public string CurrentProject { 
			get { 
				return _db.CurrentProject;
			}
			set { 
				_db.CurrentProject = value;
			}
		}

		public string DatabaseName { 
			get { 
				if (_databasename == null) {
					_databasename = _db.DatabaseName;
					// Falls back to a fixed label when the COM object returns null or an empty
					// name.
					if (_databasename == null || _databasename.Length == 0) {
						_databasename = "Visual Source Safe";
					}
				}
				return _databasename;
			}
		}

		public string SrcSafeIni { 
			get { 
				return _db.SrcSafeIni;
			}
		}

		public Interop.SourceSafe.Cls783CD4E4.IVSSUsers Users { 
			get { 
				return _db.Users;
			}
		}

		#endregion Access to database properties

		#region Querying for items

		public VssItem GetItem (string projectPath) {
			try {
				// Any path shorter than three characters, such as "" or "$", is treated as the
				// root "$/".
				if (projectPath.Length<3) {
					projectPath = "$/";
				}
				VssItem item = new VssItem (this, _db.get_VSSItem (projectPath, false));
				return item;
			}
			catch (Exception ex) {
				// On an RCW failure the database is reopened and the lookup retried once;
				// if it fails again the secondary exception is rethrown.
				if (ex.Message.IndexOf (" RCW ") > 0) {
					// Repeated failures from VSS - we've seen this several times
					// when running regressions...
					// I'm guessing the database's need to be unloaded, and reloaded, to ensure
					// that the underlying data is valid...
					Log.Write (LogLevel.Warning, "Had RCW exception: {0}", ex);
					try { 
						OpenDatabase();
						return new VssItem (this, _db.get_VSSItem (projectPath, false));
					}
					catch (Exception ex2) {
						// That didn't work...
						Log.Write (LogLevel.Error, "Had secondary exception after RCW exception: {0}", ex2);
						throw ex2;
					}
				}
				else if (ex.Message == "File or project not found") {
					throw new VssItemNotFoundException (ex);
				}
				else {
					throw new VssException ("Can't access item `" + projectPath + "`: " + ex.Message, ex);
				}
			}
		}

		public VssItem Root {
			get {
				return GetItem ("$/");
			}
		}

		public VssConfiguration GetConfiguration (IProgressProvider progress) {
			// The configuration is rebuilt when none exists yet or when IsOutdated reports more
			// than two minutes since the last one was created. It is built for Username, so the
			// user-specific ini filters apply.
			if (_configuration == null || _configuration.IsOutdated) {
				_configuration = new VssConfiguration (Username);
				// We cache the configuration, and reload it once it's outdated
				_configuration.LoadConfiguration (SrcSafeIni, progress);
			}
			return _configuration;
		}

		#endregion Querying for items


		#region Detecting database ini files on the machine

		/// <summary>
		/// Candidate paths come from four places in order: the "Current Database" value, the "API
		/// Current Database" value, the user's recent file list resolved through the Databases
		/// subkey, and finally every entry under Databases. Each path is lowercased with
		/// "\srcsafe.ini" appended, and the Contains checks keep only its first occurrence. Each
		/// source sits in its own try block, so a missing key or value skips only that source.
		/// </summary>
		public static StringCollection PossibleIniFiles {
			get {
				string path;
				StringCollection retVal = new StringCollection();
				try {
					path = regKey.GetValue ("Current Database").ToString().ToLower()
						+ "\\srcsafe.ini";
					if (!retVal.Contains (path)) {
						retVal.Add (path);
					}
				}
				catch {
				}
				try {
					path = regKey.GetValue ("API Current Database").ToString().ToLower()
						+ "\\srcsafe.ini";
					if (!retVal.Contains (path)) {
						retVal.Add (path);
					}
				}
				catch {
				}
				try {
					RegistryKey databases = regKey.OpenSubKey ("Databases", false);
					RegistryKey recentFiles = userRegKey.OpenSubKey ("Microsoft Visual SourceSafe\\Recent File List", false);

					try {
						// The recent-list values are database names that are looked up in
						// Databases to find a directory; names with no entry there are skipped.
						foreach (string recentKey in recentFiles.GetValueNames()) {
							string databaseName = recentFiles.GetValue (recentKey).ToString().ToLower();
							object workingDir = databases.GetValue (databaseName);
							if (workingDir != null) {
								path = workingDir.ToString().ToLower() + "\\srcsafe.ini";
								if (!retVal.Contains (path)) {
									retVal.Add (path);
								}
							}
						}
					} finally {
						databases.Close();
						recentFiles.Close();
					}
				}
				catch {
				}
				{
					RegistryKey databases;
					try {
						databases = regKey.OpenSubKey ("Databases", false);
						try {
							foreach (string databaseName in databases.GetValueNames()) {
								path = databases.GetValue (databaseName).ToString().ToLower()
									+ "\\srcsafe.ini";
								if (!retVal.Contains (path)) {
									retVal.Add (path);
								}
							}
						} finally {
							databases.Close();
						}
					}
					catch {
					}
				}
				// The list is empty when none of the registry sources could be read.
				return retVal;
			}
		}

		#endregion Detecting database ini files on the machine
	}
}
