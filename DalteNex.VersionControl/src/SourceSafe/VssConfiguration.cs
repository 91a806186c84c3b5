using System;
using System.IO;
using IO=System.IO.Path;
using DalteNex.Util;

namespace DalteNex.VersionControl.SourceSafe
{
	/// <summary>
	/// A window into a VSS Ini configuration
	/// </summary>
	internal class VssConfiguration
	{
		IniFile _ini = new IniFile();
		/// <summary>
		/// Set when the object is built, so IsOutdated counts from construction rather than from
		/// the time of loading.
		/// </summary>
		DateTime _timestamp = DateTime.UtcNow; // when we last checked...
		string _srcSafeUser;
		PathMap _localProjectPathMap; // from virtual to physical - from $/myproject to D:\projects\myproject

		/// <summary>
		/// True if this configuration contains anything
		/// </summary>
		public bool IsValid { 
			get { return _ini.Sections.Count > 0; }
		}

		/// <summary>
		/// True if we should reload the config for the ini file
		/// </summary>
		public bool IsOutdated {
			get {
				// A configuration counts as stale after two minutes; VssDatabase.GetConfiguration
				// relies on this.
				return DateTime.UtcNow.Subtract (_timestamp).TotalMinutes > 2.0;
			}
		}
		
		/// <summary>
		/// Creates an empty configuration for the given user
		/// </summary>
		public VssConfiguration(string srcSafeUser) {
			// Filters must be added before Parse so that user-specific and local section overrides
			// apply while the file is being read.
			_srcSafeUser = srcSafeUser;
			// Pick up the local overrides...
			_ini.AddLocalFilters();
			if (_srcSafeUser != null) {
				_ini.AddFilter (_srcSafeUser);
			}
		}

		/// <summary>
		/// Built lazily once and not rebuilt; a new VssConfiguration is needed to see changed Dir
		/// entries.
		/// </summary>
		public PathMap LocalProjectPathMap {
			get {
				if (_localProjectPathMap == null) { // we need to construct it
					Log.Write (LogLevel.Trace, "LocalProjectPathMap: create");
					_localProjectPathMap = new PathMap(false, false);
					foreach (string projectName in _ini.Sections) {
						if (projectName.StartsWith("$") && _ini.GetSection(projectName)["Dir"] != null) {
							string phsyicalProjectPath = FileSystem.NormalizePath (FileSystem.ConvertDosPath (_ini.GetSection (projectName)["Dir"]));
							// Paths under three characters, anything shorter than a root like
							// "C:\", are logged and left out of the map.
							if (phsyicalProjectPath.Length >= 3) {
								Log.Write (LogLevel.Collapsable, "LocalProjectPathMap: add `{0}` -> `{1}`", projectName, phsyicalProjectPath);
								_localProjectPathMap.AddMapping (projectName, phsyicalProjectPath);
							}
							else {
								Log.Write (LogLevel.Collapsable, "LocalProjectPathMap: ~add `{0}` -> `{1}`", projectName, phsyicalProjectPath);
							}
						}
					}
				}
				return _localProjectPathMap;
			}
		}

		/// <summary>
		/// Load the VSS ini file at the indicated path
		/// </summary>
		/// <returns>True if it's valid</returns>
		public bool LoadConfiguration (string srcSafeIni, IProgressProvider progress) {
			//---
			// Determine include files
			string userFileName;
			try {
				if (progress != null) {
					progress.Activity = "Reading SourceSafe Configuration:\n" + srcSafeIni;
				}
				userFileName = _ini.Parse (srcSafeIni);
				if (_srcSafeUser != null && _srcSafeUser.Length>0) {
					try {
						// Scan users.txt file for user-specific settings...
						string usersTxt = _ini.GetSection ("")["Users_Txt"];
						if (usersTxt != null && usersTxt.Length > 0) {
							_ini.GetSection ("").Remove ("Users_Txt");	// ignore any section overrides inside users_txt file,
																		// to prevent people from security issues, such as a non-admin VSS
																		// user accidentally causing everybody else to reset their password to
																		// something the non-admin user knows...
							string usersTxtFileName = FileSystem.Combine (IO.GetDirectoryName (userFileName), usersTxt);
							Log.Write ("VSS: users.txt", "Scanning: {0}", usersTxtFileName);
							foreach (string line in Streams.ReadFileAsLines (usersTxtFileName)) {
								// Cheap pre-filters: the line must be longer than the username and
								// its '=' must come no earlier than the username's length.
								if (line.Length > _srcSafeUser.Length) {
									int equal = line.IndexOf ('=');
									if (equal >= _srcSafeUser.Length) {
										string user = line.Substring (0, equal).Trim().ToLower();
										string file = line.Substring (equal+1).Trim();
										// The match is case-insensitive. On a match the filters
										// are reset and the user's own ini is parsed recursively
										// on top of what is already loaded.
										if (user == _srcSafeUser.ToLower()) {
											// Found it - reset everything...
											_ini.ResetFilters();
											_ini.AddNonUserLocalFilters();
											LoadConfiguration (FileSystem.Combine (IO.GetDirectoryName (usersTxtFileName), file), progress);
										}
									}
								}
							}
						}
					}
					catch (Exception ex) {
						Log.Write ("VSS: users.txt", ex);
						return false;
					}
				}
			}
			catch (Exception ex) {
				Log.Write ("VSS.INI", ex);
				return false;
			}

			return true;
		}
	}
}
