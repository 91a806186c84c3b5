/*
 * Extracts the element name, the version and the version it came from out of one ls output line,
 * and exposes them through read-only properties.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

using DalteNex.Util;

namespace DalteNex.VersionControl.ClearCase {
	public class ClearCaseHeadInfo {
		#region options

		/// <summary>
		/// The name is everything before "@@" and may contain no '@'; the version, and the optional
		/// head after " from ", use word characters, backslashes, dots and dashes.
		/// </summary>
		static Regex regexExtendedName = new Regex(
			"\"*(?<name>[^@]+)@@(?<version>[\\w\\\\_.-]+)( from (?<head>[\\w\\\\_.-]+))?");

		#endregion

		#region properties
		private			string		_version;
		private			string		_fullName;
		private			string		_head;

		public string Version {
			get { return _version; }
		}

		public string FullName {
			get { return _fullName; }
		}

		public string Name {
			get { return Path.GetFileName(_fullName); }
			}

		public bool IsCheckedOut {
			get { return ClearCaseAPI.IsCheckedOut(_version); }
				}

		public string Head {
			get { return _head; }
			set { _head = value; }
		}
		#endregion

		/// <summary>
		/// Clears all fields first, so a failed parse leaves them null. The first 20 characters are
		/// skipped as a fixed-width prefix. For example, "a.c@@\main\3 from \main\2" gives name
		/// "a.c", version "\main\3" and head "\main\2"; without " from", head equals version. Lines
		/// too short, and any other exception, are logged and return false.
		/// </summary>
		public bool ParseFromLs(string lsoutput) {
			_version = null;
			_fullName = null;
			_head = null;
			try {
				if (lsoutput.StartsWith("version")) {
					string version = lsoutput.Substring(20).Trim();
					Match match = regexExtendedName.Match(version);
					if (match.Success) {
						if (match.Result("${version}").Length > 0) {
							_version = match.Result("${version}");
							_fullName = match.Result("${name}");
							_head = (match.Result("${head}").Length > 0)? match.Result("${head}"): _version;
							if (Log.IsTracing) {
								Log.Trace((_head == null)
									? string.Format("Found {0} version {1}", _fullName, _version)
									: string.Format("Found {0} version {1} from {2}", _fullName, _version, _head)
									);
							}
							return true;
						}
					}
				}
			} catch(Exception ex) {
				Log.Write(LogLevel.Warning, "Unexpected ParseFromLs {0}", ex);
			}
			return false;
		}
	}
}
