/*
 * Wraps the cleartool command line. Each instance method builds a cleartool argument string and
 * hands it, with an optional working directory and environment variables, to one shared
 * ClearCaseCALCmd. It then returns either the success flag or the captured CmdOutput, so what
 * callers read next comes from the last command run. Static helpers parse the text that ls and
 * lshistory print, and convert pipe-separated VOB lists. GetDynamicViewMappings scans network
 * mappings, records the MVFS drive that MVFSDrive later reports, and returns the other
 * dynamic-view mount points.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Security.Permissions;

using DalteNex.Util;

namespace DalteNex.VersionControl.ClearCase {
	#region ClearCaseAPI
	public class ClearCaseAPI {

		/// <summary>
		/// One command runner is shared by every call, and CmdOutput and LastError are read from
		/// it, so they describe whatever it ran last.
		/// </summary>
		private ClearCaseCALCmd	_CAL;

		private bool		_hadVPNError;
		/// <summary>
		/// Filled only by GetDynamicViewMappings; it is null until that runs, or when that call
		/// finds no MVFS mapping.
		/// </summary>
		internal string		_mvfsDrive;

		public ClearCaseAPI() {
			_CAL = new ClearCaseCALCmd();
		}

		#region Static methods
		
		/// <summary>
		/// A plain case-sensitive suffix test, so "\main\CHECKEDOUT" is true.
		/// </summary>
		public static bool IsCheckedOut(string version) {
			return version.EndsWith("CHECKEDOUT");
		}

		/// <summary>
		/// The suffix includes the backslash, so "\main\0" is true while "\main\10" is false.
		/// </summary>
		public static bool IsZeroVersion(string version) {
			return version.EndsWith("\\0");
		}

		/// <summary>
		/// A new array is built on each read, so a caller may modify it without affecting others.
		/// </summary>
		public static char[] PathSeparators {
			get { return new char[] { '\\', '/' }; }
		}

		/// <summary>
		/// A VOB tag that does not begin with either slash counts as legacy; the string must have
		/// at least one character.
		/// </summary>
		public static bool IsLegacyVob(string vob) {
			return (vob[0] != '/' && vob[0] != '\\');
		}

		/// <summary>
		/// Needs at least three characters, so "C:\x" and "C:\" pass while "C:" and "C:x" fail. The
		/// third character must be the platform's own separator, so on a '/' system "C:\" fails.
		/// </summary>
		public static bool HasDriveSpec(string path) {
			if (path != null && path.Length > 2 &&
				char.IsLetter(path[0]) &&
				path[1] == ':' &&
				path[2] == Path.DirectorySeparatorChar)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Splits on '|' without trimming and keeps empty parts, so "a||b" yields "a", "", "b";
		/// null or "" gives an empty collection.
		/// </summary>
		public static StringCollection ConvertVobs(string vobs) {
			StringCollection result = new StringCollection();
			if (vobs != null && vobs.Length > 0) {
				string[] parts = vobs.Split('|');
				foreach(string part in parts) {
					result.Add(part);
				}
			}
			return result;
		}

		/// <summary>
		/// Trims each entry in the caller's own array before joining, so {" a", "b "} gives "a|b"
		/// and the array now holds "a" and "b".
		/// </summary>
		public static string ConvertVobs(string[] vobs) {
			if (vobs == null || vobs.Length == 0) {
				return string.Empty;
			} else {
				for (int i=0; i<vobs.Length; i++) {
					vobs[i] = vobs[i].Trim();
				}
				return String.Join("|", vobs);
			}
		}

		/// <summary>
		/// Joins the entries as they are, without trimming; an empty collection gives string.Empty.
		/// </summary>
		public static string ConvertVobs(StringCollection vobs) {
			string[] vobArray = Transform.StringCollectionToArray(vobs);
			if (vobArray == null || vobArray.Length == 0) {
				return string.Empty;
			} else {
				return String.Join("|", vobArray);
			}
		}

		/// <summary>
		/// Collects element paths from cleartool ls output into results. When includeFiles is set,
		/// directory lines are never taken, because includeDirectories is checked only when
		/// includeFiles is false.
		/// </summary>
		public static void ParseLs(string output, IList results, bool includeFiles, bool includeDirectories) {
			StringReader reader = new StringReader(output);
			string line;
			while ((line = reader.ReadLine()) != null) {
				bool isMine = false;
				if (includeFiles) {
					if (line.StartsWith("file element")) {
						isMine = true;
					}
					else if (line.StartsWith("version")) {
						isMine = true;
					}
				}
				else if (includeDirectories) {
					if (line.StartsWith("directory version")) {
						isMine = true;
					}
				}
				if (isMine) {
					// Strip trailing comment
					line = line.TrimEnd();
					// The last "@@" ends the path; lines without one (pos not above zero) are
					// dropped.
					int pos = line.LastIndexOf("@@");
					if (pos > 0) {
						// The path is taken to start at column 20, past the fixed-width kind
						// prefix; the text up to "@@" is kept and any leading padding removed.
						line = line.Substring(20, pos-20);
						line = line.TrimStart();
						results.Add(line);
					}
				}
			}
		}

		/// <summary>
		/// Reads the tab-separated kind, name and version lines that LsHistorySince requests.
		/// Checked-out versions are ignored, and a name is added only when it differs from the one
		/// added just before, so a, a, b, a yields a, b, a.
		/// </summary>
		public static void ParseLsHistorySince(string output, IList results) {
			StringReader reader = new StringReader(output);
			string line;
			string previousFile = null;
			while ((line = reader.ReadLine()) != null) {
				if (line.StartsWith("version")) {
					string[] parts = line.Split('\t');
					if (parts.Length > 2) {
						string name = parts[1];
						string version = parts[2];
						if (!IsCheckedOut(version)) {
							if (previousFile == null || previousFile != name) {
								results.Add(name);
								previousFile = name;
							}
						}
					}
				}
			}
		}

		#endregion

		#region public interface
		// Basic ClearCase commands
		// Functions return false or null on error and "cmdOutput"
		// has the error message.

		public string CmdOutput {
			get { return _CAL.CmdOutput; }
		}

		public string LastError {
			get { return _CAL.LastError; }
		}

		public bool CmdExec(string cmdLine) {
			return _CAL.CmdExec(cmdLine, null, null);
		}

		public bool CmdExec(string cmdLine, string workingDirectory) {
			return _CAL.CmdExec(cmdLine, workingDirectory, null);
		}

		public bool CmdExec(string cmdLine, string workingDirectory, StringHash vars) {
			return _CAL.CmdExec(cmdLine, workingDirectory, vars);
		}

		
		/// <summary>
		/// Cleared at the start of every ListVobs call and set only there.
		/// </summary>
		public bool HadVPNError {
			get { return _hadVPNError; }
			set { _hadVPNError = value; }
		}
		
		public bool HaveCleartool {
			get { return _CAL.CleartoolPath != null; }
		}

		/// <summary>
		/// Resets HadVPNError, then sets it only when the listing returned null and LastError
		/// contains the registry lookup failure text.
		/// </summary>
		public StringCollection ListVobs(bool includeUcm) {
			HadVPNError = false;
			StringCollection result = _CAL.ListVobs(includeUcm);
			if (result == null && LastError.IndexOf("albd_rgy_get_entry call failed") >= 0) {
				HadVPNError = true;
			}
			return result;
		}

		[FileIOPermissionAttribute(SecurityAction.Demand)]
		public bool Checkin(string commentFile, string sourcePath) {
			// -identical lets the checkin go ahead even when the file matches its predecessor; the
			// checkin comment is read from commentFile.
			string cmdLine = string.Format("ci -identical -cfile \"{0}\" \"{1}\"", commentFile, sourcePath);
			return CmdExec(cmdLine);
		}

		[FileIOPermissionAttribute(SecurityAction.Demand)]
		public bool Checkout(string sourcePath) {
			// Use Clearcase's standard comment by our machinery, not Clearcase.
			string cmdLine = string.Format("co -nc \"{0}\"", sourcePath);
			return CmdExec(cmdLine);
		}

		/// <summary>
		/// Returns CmdOutput whether or not the diff succeeded, so on failure the caller gets the
		/// error text instead of a diff.
		/// </summary>
		public string Diffs(string sourceFn1, string sourceFn2) {
			string cmdLine = string.Format("diff -diff_format \"{0}\" \"{1}\"", sourceFn1, sourceFn2);
			CmdExec(cmdLine);
			return CmdOutput;
		}

		public string Describe(string sourcePath, bool isDirectory) {
			// The format prints the version name, then the comment, each followed by a newline.
			string cmdLine = "describe -fmt \"%Vn\\n%c\\n\" \"" + sourcePath + "\"";
			CmdExec(cmdLine);
			return CmdOutput;
		}

		[FileIOPermissionAttribute(SecurityAction.Demand)]
		public bool Get(string sourcePath, string version, string destinationPath) {
		
			// ClearCase can't overwrite files that are read-only.
			try {
				// A missing destination makes GetAttributes throw FileNotFoundException, which is
				// swallowed so fetching to a new path is not an error; other IO exceptions
				// propagate.
				FileAttributes fileAttributes = File.GetAttributes(destinationPath);
				if ((fileAttributes & FileAttributes.ReadOnly) != 0) {
					File.SetAttributes(destinationPath, fileAttributes &
						~FileAttributes.ReadOnly);
				}
				File.Delete(destinationPath);
			}
			catch (FileNotFoundException) {
			}

			// A null version fetches the path as given; otherwise it becomes an extended name,
			// e.g. "a.c" with "\main\3" gives "a.c@@\main\3".
			if (version != null) {
				sourcePath = sourcePath + "@@" + version;
			}
			string cmdLine = string.Format("get -to \"{0}\" \"{1}\"",destinationPath, sourcePath);
			return CmdExec(cmdLine);
		}

		public string GetComment(string sourcePath) {
			string cmdLine = string.Format("describe -fmt \"%c\" \"{0}\"", sourcePath);
			CmdExec(cmdLine);
			return CmdOutput;
		}

		/// <summary>
		/// With avobs set, the command runs with sourcePath as the working directory and
		/// CLEARCASE_AVOBS holding the VOB list, and recursive is ignored; otherwise sourcePath is
		/// quoted onto the command. Options end in a space, which relies on FormatString ending in
		/// one too.
		/// </summary>
		public bool LsCheckout(string sourcePath, string avobs, bool recursive, bool local) {
			string cmdLine = "lsco -cview " + ClearCaseFileInfo.FormatString;
			if (local) {
				cmdLine += "-me ";
			}
			if (avobs != null) {
				cmdLine += "-avobs ";
				StringHash vars = new StringHash();
				vars["CLEARCASE_AVOBS"] = avobs;
				return CmdExec(cmdLine, sourcePath, vars);
			}
			else {
				if (recursive) {
					cmdLine += "-recurse ";
				}
				cmdLine = cmdLine + "\"" + sourcePath + "\"";
				return CmdExec(cmdLine);
			}
		}

		/// <summary>
		/// Tries lshistory at most twice. After the first failure it runs ls on the path. If that
		/// output contains "[hijacked]" and the text before the marker still starts with
		/// sourcePath, that text becomes the path for the second try, e.g. "a.c@@\main\4
		/// [hijacked]" retries with "a.c@@\main\4". Any other failure returns null.
		/// </summary>
		public string LsHistory(string sourcePath) {
			int attemptCount=2;
			for (int attempt=0; attempt<attemptCount; attempt++) {
				string cmdLine = "lshistory " + ClearCaseFileInfo.ExtendedFormatString + "\"" + sourcePath + "\"";
				if (CmdExec(cmdLine)) {
					return CmdOutput;
				} else {
					if (attempt + 1 >= attemptCount) {
						return null;
					}
					Log.Trace("ClearCase: lshistory failed, check for hijacked file " + sourcePath);
					cmdLine = string.Format("ls \"{0}\"", sourcePath);
					if (CmdExec(cmdLine)) {
						string lsOutput = CmdOutput.TrimEnd();
						int hijackedPos = lsOutput.LastIndexOf("[hijacked]");
						if (hijackedPos >= 0) {
							lsOutput = lsOutput.Substring(0, hijackedPos).TrimEnd();
							if (lsOutput.StartsWith(sourcePath)) {
								sourcePath = lsOutput;
								continue;
							}
						}
					}
					return null;
				}
			}
			return null;
		}

		public string LsHistorySince(string sourcePath, DateTime earliestTime) {
			// The invariant culture keeps the month name in English, so the date reads as
			// two-digit day, full month name and four-digit year.
			string time = earliestTime.ToString("dd-MMMM-yyyy", System.Globalization.CultureInfo.InvariantCulture);
			// Each output line is object kind, extended name and version separated by tabs, the
			// layout ParseLsHistorySince splits.
			string cmdLine = "lshistory -recurse -fmt \"%[object_kind]p\\t%En\\t%Vn\\n\" -since " + time + " \"" + sourcePath + "\"";
			if (CmdExec(cmdLine)) {
				return CmdOutput;
			} else {
				Log.Write(LogLevel.Warning, "Error querying history for path " + sourcePath);
				return null;
			}
		}

		/// <summary>
		/// A verbose value below zero adds -short, above zero adds -long, and zero adds neither;
		/// versions false adds -nxname. The output is returned even when the command failed.
		/// </summary>
		public string Ls(string listSpec, bool serverOnly, bool recurse, int verbose, bool versions) {
			string cmd = "ls ";
			if (serverOnly) {
				cmd += "-vob_only ";
			}
			if (recurse) {
				cmd += "-recurse ";
			}
			if (verbose < 0) {
				cmd += "-short ";
			} else if (verbose > 0) {
				cmd += "-long ";
			}
			if (!versions) {
				cmd += "-nxname ";
			}

			cmd = cmd + "\"" + listSpec + "\"";
			CmdExec(cmd);
			return CmdOutput;
		}

		[FileIOPermissionAttribute(SecurityAction.Demand)]
		public bool MkElem(string sourcePath) {
			// Use Clearcase's standard comment by our machinery, not Clearcase.
			string cmdLine = string.Format("mkelem -ncomment \"{0}\"", sourcePath);
			return CmdExec(cmdLine);
		}

		[FileIOPermissionAttribute(SecurityAction.Demand)]
		public bool RmElem(string sourcePath) {
			// -force removes the element without asking for confirmation.
			string cmdLine = string.Format("rmelem -force \"{0}\"", sourcePath);
			return CmdExec(cmdLine);
		}

		[FileIOPermissionAttribute(SecurityAction.Demand)]
		public bool Uncheckout(string sourcePath) {
			// Delete modified files.
			string cmdLine = string.Format("unco -rm \"{0}\"", sourcePath);
			return CmdExec(cmdLine);
		}

		public string MVFSDrive {
			get { return _mvfsDrive; }
		}

		/// <summary>
		/// Clears _mvfsDrive, then checks every network mapping. Each dynamic-view resource is
		/// either the MVFS root, whose drive is stored (the last one found wins), or a view mount
		/// point. A mount point is added as its drive plus "\" when it has a letter, or as its
		/// remote name otherwise. If no MVFS root was seen, the collected mount points are
		/// discarded and null is returned.
		/// </summary>
		public StringCollection GetDynamicViewMappings() {
			StringCollection mountPoints = new StringCollection();
			_mvfsDrive = null;

			ArrayList nets = FileSystem.GetNetworkResources();
			if (nets != null) {
				foreach(NETRESOURCE net in nets) {
					if (DynamicMappedView.IsDynamicResource(net)) {
						DynamicMappedView view = new DynamicMappedView(net);
						if (view.IsMVFS) {
							_mvfsDrive = view.Drive;
						} else {
							mountPoints.Add((view.Drive != null)? view.Drive + @"\": view.Resource.RemoteName);
						}
					}
				}
			}
			return _mvfsDrive==null? null: mountPoints;
		}

		public string GetViewDecoratedName(string viewPath) {
			string result = null;

			// Needs a drive-letter path (off Windows, any path); view root and short name come
			// from pwv run in that directory.
			if ((HasDriveSpec(viewPath) || Path.DirectorySeparatorChar == '/') && CmdExec("pwv -root", viewPath)) {
				string viewRoot = CmdOutput.Trim();
				if (viewRoot.Length > 0 && CmdExec("pwv -short", viewPath)) {
					string viewName = CmdOutput.Trim();
					// Case-insensitive prefix test; e.g. root "X:\r", short name "v" and path
					// "X:\r\src" give "v\src". A path outside the root leaves result null.
					if (viewPath.ToLower().StartsWith(viewRoot.ToLower())) {
						result = viewName + viewPath.Substring(viewRoot.Length);
						Log.Trace("Using view decorated name {0}", result);
					}
				}
			}
			return result;
		}

		#endregion
	}
	#endregion
}
