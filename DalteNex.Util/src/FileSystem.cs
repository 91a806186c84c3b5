/*
 * Static path and file-tree helpers for Windows, Cygwin and UNC path strings. The string helpers
 * normalize, compare, combine, relate, condense and find common prefixes of paths. The tree
 * helpers walk directories to list, count, copy and delete files, retrying deletes and copies that
 * fail with transient IO errors until a deadline. Filename wildcard lists become anchored
 * case-insensitive regexes, which FilenameFilter and DoPathsMatch use. Drive letters are mapped to
 * UNC shares through mpr.dll, with two static caches. Many helpers share the DirectorySeparators
 * array and the separator regex built from it at type initialization.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Specialized;

namespace DalteNex.Util {
	public sealed class FileSystem
	{
		/// <summary>
		/// Public and mutable. GetParentPath, GetLeafName, FirstNDirectories,
		/// GreatestCommonDirectoryPath and the separator regex strings read it.
		/// DirectorySeparatorRegex is built from it once at type initialization, so later changes
		/// to its contents do not reach that compiled regex.
		/// </summary>
		public static char[] DirectorySeparators = { '/', '\\', '¥' };

		/// <summary>
		/// Win32 call used only by ConvertDosPath. It writes the long form of a path into the
		/// buffer and returns its length, or 0 on failure.
		/// </summary>
		[DllImport("kernel32.dll")]
		private static extern uint GetLongPathName(string shortPath, StringBuilder longPathReturn, uint longPathBufferLength);

		/// <summary>
		/// The steps run in a fixed order. Slashes are unified, Cygwin forms are rewritten, a
		/// mapped drive letter becomes its UNC share, this machine's admin share becomes a drive
		/// letter again, and then "\.." segments are collapsed. Each step relies on the backslash
		/// form the earlier steps produce. Example: "/cygdrive/c/x/../y" becomes
		/// "\cygdrive\c\x\..\y", then "c:\x\..\y", then "c:\y", provided c: is not a mapped network
		/// drive.
		/// </summary>
		public static string NormalizePath(string path) {
			// This called frequently, so we make quick checks for no-op cases

			if (path == null) {
				Log.Write(LogLevel.ERROR, "NormalizePath( null ) called");
				return null;
			}

			// Every later test in this method looks only for backslashes, so forward-slash input
			// reaches them only through this step.
			path = Transform.Replace(path.Trim(), '/' , '\\');

			// After the split, arr[0] is empty, arr[1] is "cygdrive", and arr[2] is either a drive
			// letter or a host. For example, "\cygdrive\d\src" gives "d:\src" and
			// "\cygdrive\srv\share" gives "\\srv\share". A bare "\cygdrive\c" joins zero elements
			// and gives "c:\".
			if (path.StartsWith(@"\cygdrive\")) {
				string[] arr = path.Split('\\');
				if (arr.Length >= 3) {
					if (arr[2].Length == 1) {
						// drive letter?
						path = arr[2] + @":\" + String.Join(@"\", arr, 3, arr.Length - 3);
					} else {
						// network share?
						path = @"\\" + arr[2] + @"\" + String.Join(@"\", arr, 3, arr.Length - 3);
					}
				}
			} 

			// convert long-form cygwin path to Windows style
			if (path.Length > 4 && path[0] == '\\' && path[2] == '\\' && path[3] == '\\' && Char.IsLetter(path[1])) {
				// Handles a letter wrapped in single backslashes followed by a second backslash.
				// For example, "\c\\temp" becomes "c:" plus "\temp", which is "c:\temp".
				path = path[1] + ":" + path.Substring(3);
			}


			// Matches "x:" or "x:\..." only, not drive-relative "x:foo". ResolveMappedDrive
			// returns the UNC root for a mapped drive. Otherwise it returns "x:\" with the same
			// letter.
			if (path.Length > 1 && Char.IsLetter(path[0]) && path[1] == ':' && (path.Length == 2 || path[2] == '\\')) {
				string uncPath = ResolveMappedDrive(path[0]);

				// The first-character test tells a UNC answer from the unmapped "x:\" answer. For
				// example, with z mapped to "\\srv\share", "z:" becomes "\\srv\share" and
				// "z:\docs" becomes Combine("\\srv\share", "docs").
				if (uncPath != null && uncPath.Length > 0 && uncPath[0] != path[0]) {
					path = (path.Length < 4) ? uncPath : Combine(uncPath, path.Substring(3));
				}
			}

			// Rewrites a UNC path that names this machine's admin share back to a local drive. For
			// example, with the machine name "box" (3 characters), "\\box\c$\tmp" passes the
			// length test of 8 or more and becomes "c:\tmp". The name comparison ignores case.
			if ( path.Length > 3 && path[0] == '\\' && path[1] == '\\' ) {
				int machineNameLen = SmartEnvironment.MachineName.Length;
				if ( path.Length >= machineNameLen + 5
					&& path.Substring(2, machineNameLen).ToLower() == SmartEnvironment.MachineName.ToLower()
					&& path[machineNameLen + 2] == '\\'
					&& Char.IsLetter( path[machineNameLen + 3] )
					&& path[machineNameLen + 4] == '$' )
				{
					path =
						path[machineNameLen + 3] + ":"
						+ path.Substring( machineNameLen + 5 );
				}

				// When the path is still UNC (position 1 is not ':'), a single '.' ending the host
				// component is removed. i ends up on the host's last character, or on the path's
				// last character when there is no further backslash. For example, "\\srv.\share"
				// becomes "\\srv\share".
				if (path[1] != ':') {
					int i = path.IndexOf('\\', 2);
					
					i = ((i < 0) ? (path.Length-1) : (i-1));
					if (path[i] == '.') {
						path = path.Remove(i, 1);
					}
				}
			}


			// Each "\.." followed by a backslash or the end of the path is removed together with
			// the component before it, and the scan then restarts from index 0. A match such as
			// "\..foo" is stepped over. The loop ends when the next match is absent or at index 0.
			for (int i = path.IndexOf(@"\.."); i > 0; i = path.IndexOf(@"\..", i)) {
					int j = path.Substring(0, i).LastIndexOf('\\');
					i += 3;

					if (i >= path.Length || path[i] == '\\') {
						// When no backslash precedes the match beyond index 0, everything up to
						// the ".." is dropped. For example, "a\..\b" has j = -1 and becomes "b",
						// while "\a\..\b" has j = 0 and becomes "\b".
						if (j <= 0) {
							if (j < 0 && path.Length > i && path[i] == '\\') i++;
							path = path.Substring(i);
						} else {
							path = path.Substring(0, j) + path.Substring(i);
						}
						i = 0;
					}

			}

			return path;
		}


		/// <summary>
		/// Requires a "X:\" prefix. Shorter input fails on indexing before the check can throw. For
		/// example, "C:\a\b" splits to ["C:", "a", "b"] and yields "/cygdrive/c/a/b". "C:\" yields
		/// "/cygdrive/c/".
		/// </summary>
		public static string WindowsPathToCygwinPath(string winPath) {
			if (!Char.IsLetter(winPath[0]) || winPath[1] != ':' || winPath[2] != '\\') {
				throw new System.ApplicationException("Windows Path is not well-formed");
			}

			StringBuilder cygPath = new StringBuilder(@"/cygdrive/");
			cygPath.Append(char.ToLower(winPath[0]));
			cygPath.Append('/');

			string[] arr = winPath.Split('\\');
			cygPath.Append(String.Join("/", arr, 1, arr.Length - 1));

			return cygPath.ToString();
		}

		/// <summary>
		/// Cuts the string after the first ".exe", compared without case, and then trims spaces,
		/// tabs and quotes from both ends. For example, "\"C:\Prog\app.exe\" -x" becomes
		/// "C:\Prog\app.exe". Input without ".exe" is only trimmed.
		/// </summary>
		public static string ExtractQuotedExe(string s) {
			int i = s.ToLower().IndexOf(".exe");
			if (i >= 0) s = s.Substring(0 , i+4);
			return s.Trim( new char[] { ' ' , '\t' , '"'});
		}

		/// <summary>
		/// Keeps the input order and duplicates. A null entry yields a null item, after
		/// NormalizePath logs it.
		/// </summary>
		public static StringCollection NormalizePaths(ICollection paths) {
			StringCollection normalized = new StringCollection();
			foreach (string path in paths) {
				normalized.Add(NormalizePath(path));
			}
			return normalized;
		}

		/// <summary>
		/// Compares without case, through the three-argument overload.
		/// </summary>
		public static bool DoLocalFilesystemPathsMatch(string path1, string path2) {
			return DoPathsMatch(path1, path2, false);
		}

		/// <summary>
		/// Compares with case sensitivity.
		/// </summary>
		public static bool DoPathsMatch(string path1, string path2) {
			return DoPathsMatch(path1, path2, true);
		}


		/// <summary>
		/// path1 is matched literally from start to end, with any of the three separator characters
		/// standing for any other. One optional trailing separator is allowed. For example, path1
		/// "a/b" matches "a\b" and "a\b\" but not "a\b\c". A regex is built on every call.
		/// </summary>
		public static bool DoPathsMatch(string path1, string path2, bool caseSensitive) {
			path1 = path1.Trim();
			path2 = path2.Trim();
			string pattern = '^' + RegexStringEscapeAndFixSeparators( path1 );
			string dirSep = GetDirectorySeparatorRegexString();
			// If path1 already ends with a separator, that last separator class is made optional
			// rather than adding another. So "a/b/" also matches "a\b".
			if (pattern.EndsWith(dirSep)) {
				pattern = pattern + '?';
			} else {
				pattern = pattern + dirSep + '?';
			}
			pattern = pattern + '$';
			Regex re =
				new Regex(
					pattern,
					caseSensitive
						? RegexOptions.None
						: RegexOptions.IgnoreCase
					);
			return re.IsMatch(path2);
		}

		/// <summary>
		/// The buffer is ten times the input length. A zero return from the Win32 call, or any
		/// exception (such as the DLL being absent), logs and gives back the input unchanged.
		/// </summary>
		public static string ConvertDosPath(string path)
		{
			try{
				StringBuilder sb = new StringBuilder(path.Length * 10);
				uint length = GetLongPathName(path, sb, (uint)path.Length * 10);
				Log.Write( LogLevel.TRACE , "ConvertDosPath( {0} ) -> {2}: {1}" , path , sb , length );
				if (length == 0) return path;
				return sb.ToString();
			} catch (Exception x) {
				Log.Write( LogLevel.OPERATION , "ConvertDosPath( {0} ) -> {1}" , path , x );
				return path;
			}
		}

		/// <summary>
		/// Trailing separators are ignored. For example, "c:\a\b\" gives "c:\a" and "/a" gives "/",
		/// because a root separator is kept. A name with no separator gives "". An all-separator
		/// input such as "///" is returned as is, and null gives "".
		/// </summary>
		public static string GetParentPath(string path)
		{
			if (path == null)
				return string.Empty;
			
			string st = path.TrimEnd(DirectorySeparators);
			if (st == string.Empty)
				return path;

			int i = st.LastIndexOfAny(DirectorySeparators);
			if (i < 0)
				return "";

			// don't trim '/' or '\' from root path
			if (i == 0)
				i = 1;

			return st.Substring(0, i);
		}


		/// <summary>
		/// Trailing separators are ignored. For example, "c:\a\b\" gives "b", "name" gives "name",
		/// "/" gives "", and null gives "".
		/// </summary>
		public static string GetLeafName(string path)
		{
			if (path == null)
				return string.Empty;

			string st = path.TrimEnd(DirectorySeparators);
			int i = st.LastIndexOfAny(DirectorySeparators);
			if (i < 0)
				return st;
			
			return st.Substring(++i);
		}

		public static bool IsDirectorySeparator(char c)
		{
			foreach(char sep in DirectorySeparators)
				if (c == sep)
					return true;

			return false;
		}

		/// <summary>
		/// Skips the leading run of separators, remembering its last character, and returns the
		/// first separator after that run. If there is none, it returns that remembered character,
		/// or '\0' when the path has no separator at all. For example, "\\srv/share" gives '/',
		/// "/x" gives '/', and "abc" gives '\0'.
		/// </summary>
		public static char GetDirectorySeparator(string path)
		{
			char sep = '\0';

			// skip past any prefix
			int firstOrdinalChar;
			for (firstOrdinalChar = 0; 
				firstOrdinalChar < path.Length && IsDirectorySeparator(path[firstOrdinalChar]);
				sep = path[firstOrdinalChar++]);

			// choose the first non-prefix character as better match
			if (firstOrdinalChar < path.Length)
				firstOrdinalChar = path.IndexOfAny(DirectorySeparators, firstOrdinalChar);

			return (firstOrdinalChar < path.Length && firstOrdinalChar >= 0) ? path[firstOrdinalChar] : sep;
		}

		public static char[] GetInvalidPathChars()
		{
			return Path.GetInvalidPathChars();
		}

		public static string FirstNDirectories(string path, int n)
		{
			int first = 0;
			int last = 0;
			// Counts a component only when it is non-empty. A separator found directly at first
			// (as in "//") does not count, and running off the end counts the final component.
			// When the loop stops, first is just past the n-th component's trailing separator.
			for (  ; first < path.Length && n > 0 && last >= 0; first = last + 1)
			{
				last = path.IndexOfAny(DirectorySeparators, first);
				if (last < 0 || last > first)
				    --n;
			}

			// Fewer than n components throws. For example, "a/b/c" with n = 4 throws.
			if (n > 0)
			    throw new ApplicationException("FirstNDirectories: path is too short");

			if (last < 0 || first >= path.Length)
			    return path;

			// Keeps the trailing separator. For example, "a/b/c" with n = 2 gives "a/b/", with n =
			// 3 gives the whole path, and with n = 0 gives "".
			return path.Remove(first, path.Length - first);
		}

		/// <summary>
		/// Accepts a leading '/' or '\', "X:", "X:\" or "X:/". "c:foo" and "" are false.
		/// </summary>
		public static bool IsAbsolutePath(string path) {
			if (path.Length == 0) return false;
			if (path[0] == '/' || path[0] == '\\') return true;
			if (path.Length >= 2 && path[1] == ':' && Char.IsLetter(path[0]) && (path.Length == 2 || path[2] == '/' || path[2] == '\\')) {
				return true;
			}
			return false;
		}

		// like IsAbsolutePath, but insists the path starts with '//' or '\\' if it is on the
		// localhost, and ignores Cygwin /cygdrive syntax
		public static bool IsAbsoluteWindowsPath(string path) {
			// For example, "\\srv\x" and "c:\x" are true, while "\x" and "/cygdrive/c" are false.
			return IsAbsolutePath(path) && ((path[0] != '\\' && path[0] != '/') || (path.Length > 1 && path[1] == path[0]));
		}

		/// <summary>
		/// An empty argument returns the other. An absolute b replaces a. If a already ends with
		/// '/' or '\', the parts are joined with nothing between. For example, ("c:\a", "b", '\\')
		/// gives "c:\a\b" and ("c:\a", "\b") gives "\b". A trailing '¥' is not treated as a
		/// separator here.
		/// </summary>
		public static string Combine(string a, string b, char separator)
		{
			// it's not reasonable to expect Path.Combine to handle '/'; do work around it
			if (a.Length == 0)
				return b;
			if (b.Length == 0)
				return a;

			if (IsAbsolutePath(b))
				return b;

			if (a[a.Length-1] == '/' || a[a.Length-1] == '\\')
				return a + b;

			return a + separator + b;
		}

		public static string Combine(string a, string b)
		{
			// Uses the platform separator, '\' on Windows and '/' elsewhere.
			return Combine(a, b, Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Folds from the left starting with "", so empty parts vanish and an absolute part
		/// discards everything before it. For example, ("a", "c:\x", "y") gives "c:\x\y" on
		/// Windows.
		/// </summary>
		public static string Combine(params string[] pathParts)
		{
			string result = "";
			for (int i = 0; i < pathParts.Length; ++i)
				result = Combine(result, pathParts[i]);
			return result;
		}

		/// <summary>
		/// One trailing separator is removed, and the path counts as a root when nothing follows
		/// its root. For example, "c:\" reduces to "c:" and is true, while "c:\a" has root "c:\" (3
		/// characters against 4) and is false. Any exception from the root lookup gives false.
		/// </summary>
		public static bool IsRootPath(string path) {
			if (path == null || path.Length == 0)
				return false;

			if (path[path.Length-1] == '/' || path[path.Length-1] == '\\')
				path = path.Substring(0, path.Length-1);

			try {
				string root = Path.GetPathRoot(path);
				return (root.Length == path.Length);
			} catch {
				return false;
			}
		}

		// returns length of common root or -1 if no common root
		public static int GetCommonRoot(string src, string dest, bool ignoreCase)
		{
			// Compares only the first min(length) characters. It returns that length when the
			// shorter string is a prefix of the longer one, and -1 otherwise. The prefix is by
			// character, not by component. For example, ("c:\a", "c:\abc") gives 4, and "" with
			// anything gives 0.
			char[] charsDirSep = { '/', '\\' };

			// ignore trailing dir separator, unless we are at root
			if (src.Length > 1)
				src.TrimEnd(charsDirSep);
			if (dest.Length > 1)
				dest.TrimEnd(charsDirSep);

			int len = (src.Length < dest.Length) ? src.Length : dest.Length;

			if (String.Compare(src, 0, dest, 0, len, ignoreCase) == 0)
				return len;

			return -1;
		}

		/// <summary>
		/// Compares without case after stripping the parent's trailing separators. The target must
		/// be longer and carry '/' or '\' exactly where the parent ends. For example, "c:\a\b"
		/// under "c:\a\" is true, "c:\ab" under "c:\a" is false, and equal paths are false.
		/// </summary>
		public static bool IsParentOf(string target, string parent) {
			parent = parent.TrimEnd(DirectorySeparators);	// remove any trailing separators from potential parent dir

			if (target.Length <= parent.Length
				|| (target[parent.Length] != '/' && target[parent.Length] != '\\')
				|| !target.ToLower().StartsWith(parent.ToLower())
			) {
				return false;
			}

			return true;
		}
	
		/// <summary>
		/// True if any element of the collection is a parent of target under the single-parent
		/// rule.
		/// </summary>
		public static bool IsParentOf(string target, ICollection parents) {
			foreach (string p in parents) {
				if (IsParentOf(target, p))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Walks both strings one component at a time. It compares each component, appends it, then
		/// appends the longer of the two separator runs that follow. It stops at the first
		/// differing component. length counts matched non-empty components. When caseSensitive is
		/// false the returned text is the lowercased form. Empty input gives "" and 0.
		/// </summary>
		public static string GreatestCommonDirectoryPath(string a, string b, bool caseSensitive, out int length){
			length = 0;
			if ( a.Length <= 0 || b.Length <= 0 ) return string.Empty;

			int i1 = 0;
			int i2 = 0;
			int n1, n2;

			string a1 = caseSensitive ? a : a.ToLower();
			string b1 = caseSensitive ? b : b.ToLower();

			StringBuilder ab = new StringBuilder();

			for (
				; i1 < a1.Length && i2 < b1.Length;
				i1 = n1, i2 = n2
			) {
				// find next path component (bounded by path sep or end of path)
				n1 = a1.IndexOfAny(DirectorySeparators, i1);
				// A negative IndexOfAny means the component runs to the end of the string.
				n1 = (n1 >= i1) ? n1 : a1.Length;
				string pathComponent1 = a1.Substring(i1, n1 - i1);
				n2 = b1.IndexOfAny(DirectorySeparators, i2);
				n2 = (n2 >= i2) ? n2 : b1.Length;
				string pathComponent2 = b1.Substring(i2, n2 - i2);

				// path components don't match? give up
				if (!String.Equals(pathComponent1, pathComponent2)) {
					return ab.ToString().TrimEnd(DirectorySeparators);
				}

				// include path component in our answer, if we have components (redundant separators, trailing separators..)
				if (pathComponent1.Length > 0) {
				    // Empty components, such as the one before a leading "\\", match but are not
				    // counted or appended.
				    ++length;
					ab.Append(pathComponent1);
				}

				// skip path sep
				i1 = n1;
				i2 = n2;
				// One path is exhausted, so the shorter one is the common prefix. For example,
				// "c:\a" and "c:\a\b" give "c:\a" with length 2.
				if (i1 >= a1.Length || i2 >= b1.Length)
					break;
				// The separator run extends from the current separator up to the index
				// Parse.IndexOfNone returns, or to the end if that is negative.
				n1 = Parse.IndexOfNone(a1, DirectorySeparators, i1);
				n1 = n1 >= i1 ? n1 : a1.Length;
				pathComponent1 = a1.Substring(i1, n1 - i1);
				n2 = Parse.IndexOfNone(b1, DirectorySeparators, i2);
				n2 = n2 >= i2 ? n2 : b1.Length;
				pathComponent2 = b1.Substring(i2, n2 - i2);
				// For example, "c:\a\b" and "c:\a\c" build "c:" then "c:\", then "c:\a" then
				// "c:\a\", and return "c:\a" on "b" against "c".
				ab.Append(pathComponent1.Length > pathComponent2.Length ? pathComponent1 : pathComponent2);
			}

			return ab.ToString().TrimEnd(DirectorySeparators);
		}
		
		/// <summary>
		/// Compares the parent directories. For example, "c:\a\x.txt" and "c:\a\b\y.txt" compare
		/// "c:\a" with "c:\a\b" and give "c:\a". The out value is the matched component count.
		/// </summary>
		public static string GetCommonParent(string a, string b, bool caseSensitive, out int i){
			return GreatestCommonDirectoryPath(GetParentPath(a), GetParentPath(b), caseSensitive, out i);
		}

		public static string GreatestCommonDirectoryPath(string a, string b, bool caseSensitive) {
			int length;
			return GreatestCommonDirectoryPath(a, b, caseSensitive, out length);
		}

		public static string GetCommonParent(string a, string b, bool caseSensitive) {
			int i;
			return GetCommonParent(a, b, caseSensitive, out i);
		}

		/// <summary>
		/// The two-string overloads default to a case-sensitive comparison. The collection
		/// overloads below default to case-insensitive.
		/// </summary>
		public static string GreatestCommonDirectoryPath(string a, string b) {
			return GreatestCommonDirectoryPath(a, b, true);
		}

		public static string GetCommonParent(string a, string b) {
			return GetCommonParent(a, b, true);
		}

		/// <summary>
		/// Folds the pairwise comparison over the items, using each item's ToString. An empty
		/// collection gives "". A single item is returned unchanged and is never lowercased.
		/// </summary>
		public static string GreatestCommonDirectoryPath(ICollection paths, bool caseSensitive) {
			if (paths.Count == 0)
				return "";

			IEnumerator iter = paths.GetEnumerator();
			if (!iter.MoveNext())
				return "";

			string commonPath = iter.Current.ToString();
			while (iter.MoveNext()) {
				string nextPath = iter.Current.ToString();
				commonPath = GreatestCommonDirectoryPath(commonPath, nextPath, caseSensitive);
			}

			return commonPath;
		}

		public static string GreatestCommonDirectoryPath(ICollection paths) {
			return GreatestCommonDirectoryPath(paths, false);
		}

		/// <summary>
		/// Takes each path's parent first, then folds as above.
		/// </summary>
		public static string GetCommonParent(ICollection paths, bool caseSensitive) {
			StringCollection parents = new StringCollection();
			
			foreach (string path in paths) {
				parents.Add(GetParentPath(path));
			}

			return GreatestCommonDirectoryPath(parents, caseSensitive);
		}

		public static string GetCommonParent(ICollection paths) {
			return GetCommonParent(paths, false);
		}

		/// <summary>
		/// Depth-first search that returns at the first directory holding a match. Errors from
		/// unreadable directories propagate.
		/// </summary>
		public static bool ContainsFileRecursive(DirectoryInfo dirInfo, string pattern) {
			if (dirInfo.GetFiles(pattern).Length > 0) return true;

			foreach ( DirectoryInfo childInfo in dirInfo.GetDirectories() ) {
				if (ContainsFileRecursive( childInfo , pattern )) return true;
			}
			return false;
		}

		public static bool ContainsFileRecursive(string dirPath, string pattern) {
			return ContainsFileRecursive(new DirectoryInfo(dirPath), pattern);
		}

		/// <summary>
		/// Holds a list of wildcard patterns separated by ';' or ','. The regex array is built from
		/// that text the first time Patterns is read and is kept from then on. Matches tests one
		/// name against every pattern.
		/// </summary>
		public class FilenameFilter{
			string filter = string.Empty;

			private Regex[] patterns;

			public FilenameFilter() {}
			public FilenameFilter(string filter) {
				this.filter = filter;
			}

			/// <summary>
			/// Joins with ';', which ParseFilenamePatternList splits on.
			/// </summary>
			public void Add(string filter) {
				if (this.filter.Length > 0) {
				    this.filter += ";" + filter;
					return;
				}
			    this.filter = filter;
			}

			/// <summary>
			/// Reading Patterns here is what triggers the parse. If parsing fails, the error is
			/// logged, the array stays null, and the parse is tried again on the next read.
			/// </summary>
			public bool HasPatterns {
				get {
					return (Patterns != null && Patterns.Length > 0);
				}
			}

			/// <summary>
			/// Walks the field directly, relying on the HasPatterns call just before it to have
			/// filled it.
			/// </summary>
			public bool Matches(string path) {
				if (HasPatterns) {
					foreach (Regex pattern in patterns) {
						if (pattern.IsMatch( path )) return true;
					}
				}
				return false;
			}

			Regex[] Patterns {
				get { 
					if (patterns == null) {
						try {
							patterns = FileSystem.ParseFilenamePatternList( filter );
						} catch (Exception x) {
							Log.Write(LogLevel.ERROR, "{0} for FilenameFilter({1})", x, filter);
						}
					}
					return patterns;
				}
			}
		}

		/// <summary>
		/// Returns the number of files accepted. Each accepted full path is also added to pathList
		/// when that list is not null. Filters test leaf names only. A directory whose name is
		/// excluded is skipped along with its own files and whole subtree, and that includes the
		/// starting directory. A missing directory gives 0.
		/// </summary>
		public static int GetDirectoryFiles(DirectoryInfo dirInfo, IList pathList, bool recursive, string pattern, FilenameFilter filterExcludeDirs, FilenameFilter filterExcludeFiles, IProgressProvider progress) {
			int n = 0;

			if (!dirInfo.Exists) return 0;

			if (progress != null)
				progress.Activity = @"Scanning for files in: " + dirInfo.FullName;

			if (filterExcludeDirs == null || !(filterExcludeDirs.Matches( dirInfo.Name ))) {

				FileInfo[] files = (pattern == null) ? dirInfo.GetFiles() : dirInfo.GetFiles(pattern);
				foreach (FileInfo info in files) {
					if (filterExcludeFiles == null || !(filterExcludeFiles.Matches( info.Name ))) {
						if (pathList != null) pathList.Add(info.FullName);
						n++;
					}
				}

				// Progress gets one step per child directory, completed after that child's subtree
				// is scanned.
				if (recursive) {
					DirectoryInfo[] children = dirInfo.GetDirectories();
					if (progress != null)
						progress.IncreaseNumberOfSteps( children.Length );

					foreach ( DirectoryInfo childInfo in children ) {
						n += FileSystem.GetDirectoryFiles( childInfo , pathList , recursive , pattern, filterExcludeDirs, filterExcludeFiles, progress );
						if (progress != null) progress.CompleteSteps(1);
					}
				}
			}
			return n;
		}

		public static int GetDirectoryFiles(DirectoryInfo dirInfo, IList pathList, bool recursive, string pattern, IProgressProvider progress) {
			return GetDirectoryFiles(dirInfo, pathList, recursive, pattern, null, null, progress);
		}

		/// <summary>
		/// An existing directory is expanded recursively into full file paths. An existing file is
		/// kept in the form the caller gave. Paths that do not exist are skipped silently. Progress
		/// advances one step per input path.
		/// </summary>
		public static StringCollection ExpandPaths(ICollection paths, FilenameFilter filterExcludeDirs, FilenameFilter filterExcludeFiles, IProgressProvider progress) {
			StringCollection pathList = new StringCollection();

			if (progress != null)
				progress.IncreaseNumberOfSteps(paths.Count);

			foreach ( string path in paths )
			{
				if (Directory.Exists(path)) {
					if (filterExcludeDirs == null || !(filterExcludeDirs.Matches( FileSystem.GetLeafName(path)))) {
						FileSystem.GetDirectoryFiles( new DirectoryInfo(path), pathList, true, null, filterExcludeDirs, filterExcludeFiles, progress );
					}
				} else if (File.Exists(path)) {
					if (filterExcludeFiles == null || !(filterExcludeFiles.Matches( FileSystem.GetLeafName(path)))) {
						pathList.Add(path);
					}
				}
				if (progress != null) progress.CompleteSteps(1);
			}

			return pathList;
		}

		public static StringCollection ExpandPaths(ICollection paths, IProgressProvider progress)
		{
			return ExpandPaths(paths, null, null, progress);
		}

		public static StringCollection ExpandPaths(string path, IProgressProvider progress) 
		{
			return ExpandPaths(new string[] { path }, null, null, progress);
		}

		/// <summary>
		/// Passing a null list makes the walk count files without collecting them.
		/// </summary>
		public static int CountFiles(string path, IProgressProvider progress) {
			return FileSystem.GetDirectoryFiles( new DirectoryInfo( path ) , null , true , null , progress );
		}

		/// <summary>
		/// A file input contributes its containing directory, which is not descended into. Existing
		/// directory inputs are walked depth-first through the stack. Each directory is listed
		/// once, with duplicates recognized by the hash code of its full name. Parents of files
		/// come first in the result.
		/// </summary>
		public static DirectoryInfo[] FindAllDirectories(ICollection paths, bool recursive) {
			DirectoryInfo dirInfo;
			ArrayList dirs = new ArrayList();
			IntArray added = new IntArray();
			Stack dirq = new Stack();

			// gather dirs to be checked
			foreach (string path in paths) {
				if (File.Exists(path)) {
					dirInfo = new DirectoryInfo(Path.GetDirectoryName(path));
					int hashCode = dirInfo.FullName.GetHashCode();
					if (!added.ContainsSorted(hashCode)) {
						dirs.Add(dirInfo);
						added.InsertSorted(hashCode);
					}
				} else {
					dirInfo = new DirectoryInfo(path);
					if (dirInfo.Exists)
						dirq.Push(dirInfo);
				}
			}

			// process dir list
			while (dirq.Count > 0) {
				dirInfo = (DirectoryInfo)dirq.Pop();
				if (dirInfo.Exists) {
					int hashCode = dirInfo.FullName.GetHashCode();
					if (!added.ContainsSorted(hashCode)) {
						dirs.Add(dirInfo);
						added.InsertSorted(hashCode);
						if (recursive)
							foreach (DirectoryInfo child in dirInfo.GetDirectories())
								dirq.Push(child);
					}
				}
			}
    
			return (DirectoryInfo[])dirs.ToArray(typeof(DirectoryInfo));
		}

		/// <summary>
		/// Splits both paths on the platform separators. Matching leading empty elements, such as
		/// the empties before a root separator, are skipped first. If the next elements differ, as
		/// with different drives, path is returned unchanged. The rest emits one ".." per remaining
		/// non-empty root element and then the remaining path elements. For example, root "c:\a\b"
		/// and path "c:\a\c\d" give "..\c\d", root "c:\a" and path "d:\x" give "d:\x", and equal
		/// paths give "".
		/// </summary>
		public static string GetRelativePath(string root, string path) {
			if (root == null) return path;
			if (path == null) return root;

			char[] sepChars = { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar };
			string[] root2 = root.Split(sepChars);
			string[] path2 = path.Split(sepChars);

			int i = 0;
			for ( ; i < root2.Length && i < path2.Length && root2[i].Length == 0 && root2[i] == path2[i]; ++i) ; // skip to first different prefix element

			if (i < root2.Length && i < path2.Length && root2[i] != path2[i]) return path;

			for ( ; i < root2.Length && i < path2.Length && root2[i] == path2[i]; ++i) ; // skip to first different prefix element

			StringBuilder rel = new StringBuilder();

			for (int j = i; j < root2.Length && root2[j].Length > 0; ++j) {
				rel.Append(@".." + Path.DirectorySeparatorChar);
			}
			if (i < path2.Length) {
				rel.Append( String.Join( Path.DirectorySeparatorChar.ToString() , path2 , i , path2.Length - i ) );
			}

			if (rel.Length > 0 && rel[rel.Length-1] == Path.DirectorySeparatorChar)
				rel.Remove(rel.Length-1, 1);

			return rel.ToString();
		}

		/// <summary>
		/// For example, ("c:\src\a\b", "c:\src", "d:\dst") takes the relative path "a\b" and gives
		/// "d:\dst\a\b".
		/// </summary>
		public static string ReRootPath(string srcPath, string srcRoot, string dstRoot) {
			if (srcPath == srcRoot) return dstRoot;
			return Combine(dstRoot, GetRelativePath(srcRoot, srcPath));
		}

		/// <summary>
		/// Returns the index just past the last of these characters, or just past a following
		/// double backslash. For example, "c:\a\b" gives 2 and "\\srv\share\x" gives 2. Any such
		/// character in a name moves the prefix too, so "c:\my-dir\x" gives 6.
		/// </summary>
		public static int PrefixPathLength(string path) {
			char[] unixyChars = { ':', '$', '%', '-', '_', '@', '~', '`', '!', '(', ')', '{', '}', '^', '#', '&' };

			int j = path.LastIndexOfAny(unixyChars) + 1;
			int k = path.IndexOf(@"\\", j);
			if (k != -1) j = k + 2;

			return j;
		}

		// trim characters from middle of path
		public static string CondensePath(string path, int maxChars) {
			// Shortens the path by replacing middle components with "...", then cuts the string at
			// maxChars if it is still too long. A path already within maxChars is returned
			// unchanged.
			int charsToRemove = path.Length - maxChars;
			if (charsToRemove <= 0) return path;

			int pfxlen = PrefixPathLength(path);

			int numUnix = 0;
			int numWin = 0;
			for ( int i = pfxlen; i < path.Length; ++i) {
				if      (path[i] == '\\') ++numWin;
				else if (path[i] == '/')  ++numUnix;
			}

			string sep, replacementText;
			// The separator used for splitting is the one appearing more often after the prefix. A
			// tie picks '/'.
			if (numUnix < numWin) {
				sep = "\\";
				replacementText = "\\...\\";
			} else {
				sep = "/";
				replacementText = "/.../";
			}

			// remove a middle group of path elements
			int firstReplacementIndex = path.IndexOf(sep[0], pfxlen);
			if (firstReplacementIndex >= 0) {
				pfxlen = firstReplacementIndex + 1;
				string rest   = path.Substring(pfxlen, path.Length - pfxlen);
				string[] pathList = rest.Split(sep[0]);
				int n = pathList.Length - 1;
				int lo = pathList.Length / 2;
				int hi = lo - 1;
				if (hi < lo) {
					// j counts net characters saved, starting below zero by the replacement's
					// length less one. Components are taken alternately from just left of the
					// middle (hi, never index 0) and from the middle rightward (lo, never the
					// last), until j reaches charsToRemove.
					int j = 1 - replacementText.Length;
					while (true) {
						if (hi > 0) {
							j += pathList[hi].Length + 1;
							if (--hi < 0 || j >= charsToRemove) break;
						}
						if (lo < n) {
							j += pathList[lo++].Length + 1;
							if (j >= charsToRemove) break;
							continue;
						}
						if (hi <= 1) break;
					}

					// For example, "c:\aaaa\bbbb\cccc\dddd\e.txt" (28 characters) with maxChars 20
					// needs 8 characters removed. It splits "aaaa..e.txt" into 5 elements with lo
					// = 2 and hi = 1. It drops bbbb, then cccc, then dddd (j goes -4, 1, 6, 11)
					// and gives "c:\aaaa\...\e.txt", which is 17 characters.
					if (j >= charsToRemove) {
						string lhs = String.Join(sep, pathList, 0, hi+1);
						string rhs = String.Join(sep, pathList, lo, n-lo+1);
						path = path.Substring(0, pfxlen) + lhs + replacementText + rhs;
					}
				}
			}

			// chop off back 
			if (path.Length > maxChars) 
				path = path.Substring(0, maxChars);

			Log.Trace( @"CondensePath: {0}" , path );

			return path;
		}

		// find (potentially) distinct subpath containing 'target'
		// (e.g. return 3 for "a.c", {"a.h", "b.c", "other.c"}, searching only with startingIndex 4 .. 5)
		// (searching the entire collection if 'startingIndex' is < 0)
		public static int FindFileMatch(IList paths, string target, int startingIndex) {
			// Tries the whole target first, then drops leading components one at a time. Each
			// suffix is searched from startingIndex to the end, then from 0 up to startingIndex. A
			// hit needs the suffix to equal the path or to follow a '\', compared without case.
			// For example, target "src\a.c" skips "x\b\a.c" and matches "y\src\a.c". An empty list
			// gives -1.
			string st = target.ToLower();
			string[] parts = st.Split('\\');
			if (startingIndex < 0) startingIndex = 0;
			for (int i = 0; i < parts.Length; ++i ) {
				string search = String.Join( @"\" , parts , i , parts.Length - i );
				for (int j = startingIndex; j < paths.Count; ++j ) {
					string path = (string)paths[j];
					if (
						path.Length == search.Length
						||
						(path.Length > search.Length && path[path.Length - search.Length - 1] == @"\"[0])
					)
						if (path.ToLower().EndsWith(search)) return j;
				}
				for (int j = 0; j < startingIndex; ++j ) {
					string path = (string)paths[j];
					if (
						path.Length == search.Length
						||
						(path.Length > search.Length && path[path.Length - search.Length - 1] == @"\"[0])
					)
						if (path.ToLower().EndsWith(search)) return j;
				}
			}
			return -1;
		}

		/// <summary>
		/// Any failure, such as a missing file, is silently ignored.
		/// </summary>
		public static void ClearReadOnly( FileInfo fileInfo )
		{
			try
			{
				fileInfo.Attributes = fileInfo.Attributes & ~FileAttributes.ReadOnly;
			}
			catch
			{
			}
		}

		public static void ClearReadOnly( string path )
		{
			ClearReadOnly( new FileInfo( path ) );
		}
				
		/// <summary>
		/// With a zero age limit, anything last written before the current moment qualifies for
		/// deletion.
		/// </summary>
		public static void DeleteRecursive( DirectoryInfo dir )
		{
			DeleteRecursive( dir , TimeSpan.Zero );
		}
				
		/// <summary>
		/// Post-order, so child directories are emptied before this directory's own Delete is
		/// tried. That Delete is non-recursive and fails on any remaining entry. Per-item delete
		/// failures are logged and skipped. Errors from listing a directory propagate.
		/// </summary>
		public static void DeleteRecursive( DirectoryInfo dir , TimeSpan tooOld )
		{
			foreach ( DirectoryInfo childDir in dir.GetDirectories() )
			{
				DeleteRecursive( childDir , tooOld );
			}
			foreach ( FileInfo fileInfo in dir.GetFiles() )
			{
				DateTime now = System.DateTime.Now;
				TimeSpan age = now.Subtract( fileInfo.LastWriteTime );
				if ( age.CompareTo( tooOld ) > 0 )
				{
					// Need to clear the read-only bit or else deleting the
					//   file may cause an exception
					ClearReadOnly( fileInfo );
					try
					{
						fileInfo.Delete();
					}
					catch ( Exception x )
					{
						Log.Trace( @"DeleteRecursive: tried to delete {0}, got exception {1}" , fileInfo.FullName , x.Message );
					}
				}
			}
							
			if ( DateTime.Now.Subtract( dir.LastWriteTime ).CompareTo( tooOld ) > 0 )
			{
				try
				{
					dir.Delete();
				}
				catch ( Exception x )
				{
					Log.Trace( @"DeleteRecursive: tried to delete {0}, got exception {1}" , dir.FullName , x.Message );
				}
			}
		}
				
		public static void DeleteRecursive( string dirPath )
		{
			DeleteRecursive( new DirectoryInfo( dirPath ) );
		}
		
		// delete item, handling the tricky case where attempts to do so will
		// fail transiently by the OS (e.g. after unmounting). if files exist
		// and we don't run out of time, then those files have been deleted
		// Returns true iff no items exist after the operation is complete. No
		// distinction is made as to whether a certain path is a file or directory;
		// if that's what is being cared about, they should not be sent through here.
		public static bool DeleteWithWait( string path, TimeSpan timeout ) {
			return DeleteWithWait(new string[] { path }, timeout);
		}
		/// <summary>
		/// Only paths for which File.Exists is true are collected, so directories and missing paths
		/// are never attempted. Each pass deletes what it can. A file that is already gone counts
		/// as done, and an IOException leaves the file for another pass until the deadline. Other
		/// exceptions propagate. An empty or null input returns true.
		/// </summary>
		public static bool DeleteWithWait( ICollection paths, TimeSpan timeout ) {
                        if (paths == null) return true;
                        
                        StringCollection delPaths = new StringCollection();
                        
                        foreach (string path in paths) {
                                if (File.Exists(path)) {
									delPaths.Add(path); // delPaths entries are deleted; paths remains intact for caller
                                    ClearReadOnly(path);
                                }
                        }
                        
			// The deadline is in UTC, so local clock shifts do not move it. The do-loop makes at
			// least one pass even with a zero timeout.
			DateTime giveup = DateTime.UtcNow.Add( timeout );
			do {  
				int i = delPaths.Count;
				// Iterating backward keeps RemoveAt from shifting the indices not yet visited.
				while (--i >= 0) { // iterate a collection.. backward, while deleting entries
					try {
						File.Delete(delPaths[i]);
						delPaths.RemoveAt(i);
					}
					catch (FileNotFoundException) {       // already deleted
						delPaths.RemoveAt(i);
					}
					catch (IOException) {            // hopefully a transient failure; loop and try again
					}
				}
				if (delPaths.Count == 0) {
					return(true);
				}
			} while (DateTime.UtcNow.CompareTo( giveup ) < 0);

			return(false);

		}


		// implements CopyDirectory.
		public static void CopyDirectory( DirectoryInfo srcPath, DirectoryInfo destPath, bool recursive )
		{
			// Creates the destination if needed and overwrites same-named files there. Files
			// already in the destination with other names are left alone. Each subdirectory gets a
			// matching destination directory when recursive is set.
			if (!destPath.Exists)
			{
				destPath.Create();
			}

			FileInfo[] files = srcPath.GetFiles();
			foreach (FileInfo fi in files)
			{
				fi.CopyTo(Path.Combine(destPath.FullName, fi.Name), true);
			}

			if (recursive)
			{
				DirectoryInfo[] dirs = srcPath.GetDirectories();
				foreach (DirectoryInfo di in dirs)
				{
					CopyDirectory(
						di,
						new DirectoryInfo( Path.Combine(destPath.FullName, di.Name) ),
						recursive
						);
				}
			}
		}



		// copies the contents of srcPath to destPath. there must be no need to manage
		// permissions associated with these paths.
		public static void CopyWithWait( string dstPath, string srcPath, TimeSpan timeout ) {
			// The argument order is destination first. An IOException is remembered, and the
			// continue jumps to the deadline test for another try. At least one attempt is made.
			// After the deadline the last IOException is rethrown. Other exception types propagate
			// at once.
			Exception lastException = null;
			DateTime giveup = DateTime.UtcNow.Add( timeout );
			do {
				try {
					File.Copy(srcPath, dstPath, true);
				}
				catch (IOException x) {
					lastException = x;
					continue;
				}
				return;
			} while (DateTime.UtcNow.CompareTo( giveup ) < 0);
			if (lastException != null) throw lastException;
		}


		/// <summary>
		/// Compares byte by byte. Equal content gives 0. A file that ends first gives -1 or 1.
		/// Otherwise the result is the difference of the first differing bytes, in the range
		/// -255..255. For example, 0x41 against 0x43 gives -2.
		/// </summary>
		public static int CompareFileData( string path1 , string path2 )
		{
			FileStream fsIn1 = null;
			FileStream fsIn2 = null;
			try
			{

				fsIn1 = File.OpenRead( path1 );
				fsIn2 = File.OpenRead( path2 );

				int c1, c2;

				do
				{
					c1 = fsIn1.ReadByte();
					c2 = fsIn2.ReadByte();
						
					if (c1 < 0 && c2 < 0) // both at end of file? then they are equal
						return 0;
					else if ( c1 < 0 ) return -1; // first ended first
					else if ( c2 < 0 ) return  1; // second ended first
				}
				while ( c1 - c2 == 0 );

				// return the difference of last bytes read, to indicate result 
				return  c1 - c2;  
			}
			finally
			{
				// Both streams are closed even when the second open throws.
				if (fsIn1 != null) fsIn1.Close();
				if (fsIn2 != null) fsIn2.Close();
			}
		}

		/// <summary>
		/// The installation directory, when requested, is searched before the PATH entries. A
		/// failure to read or split PATH is logged, and the search continues with whatever was
		/// gathered.
		/// </summary>
		public static string SearchPath( string file, bool includeInstallDir ) {
			StringCollection paths = new StringCollection();
			if ( includeInstallDir )
				paths.Add( Product.Current.InstallationDirectory );

			try {
				paths.AddRange( ParsePathEnvironment( SmartEnvironment.GetEnvironmentVariable( @"PATH" ) ) );
			} catch (Exception x) {
				Log.Trace( @"Error scanning PATH environment variable: " + x );
			}

			return SearchPath( file , paths );
		}

		public static string SearchPath( string file , StringCollection paths ) {

			Log.Trace( @"SearchPath({0})" , file );

			foreach ( string path in paths )
			{
				try
				{
					Log.Trace( @"  --> {0}" , path );
					// Quotes around a PATH entry are stripped. An empty entry combines to the bare
					// file name, which is resolved against the current directory. An absolute file
					// name is returned by Combine unchanged for every entry.
					string path2 = Combine( path.Trim( new char[] { '"' } ) , file );
					// Off Windows a program has no ".exe": "svn.exe" is found as "svn".
					if ( ! File.Exists( path2 ) && Path.DirectorySeparatorChar == '/' && path2.EndsWith( ".exe" ) )
						path2 = path2.Substring( 0 , path2.Length - 4 );
					if ( File.Exists( path2 ) )
					{
						// The first hit wins. The result is normalized and then given platform
						// separators. If nothing is found, the method returns null. Errors on one
						// entry are logged and that entry is skipped.
						return NormalizePath( path2 ).Replace( '\\' , Path.DirectorySeparatorChar );
					}
				}
				catch ( Exception x )
				{
					Log.Trace( @"Error scanning PATH item: " + x );
				}
			}

			return null;
		}

		/// <summary>
		/// Splits on ';' on Windows and ':' elsewhere. Empty entries are kept.
		/// </summary>
		public static string[] ParsePathEnvironment( string path )
		{
			return path.Split( new char[] { Path.PathSeparator } );
		}

		/// <summary>
		/// Collects each file's parent into a Set, so a directory shared by several files appears
		/// once.
		/// </summary>
		public static string[] GetParentDirectories(ICollection files) {
			Set paths = new Set();
			foreach (string file in files) {
				paths.Add(GetParentPath(file));
			}
			return (string[])paths.ToArray( typeof(string) );
		}

		// get directories which are not subpaths of any other directory
		public static string[] GetTopParentDirectories(ICollection input, bool areParents) {
			// When areParents is false, the inputs are replaced by their parent directories. The
			// common parent is then taken case-insensitively from the parents of those
			// directories. Only its length is used below.
			if ( ! areParents ) input = GetParentDirectories(input);
			
			string commonparent = GetCommonParent(input);

			Set paths = Set.FromCollection(input);
			Set topPaths = new Set();

			// remove paths which have a parent inside the set
			foreach (string topc in paths) {
				bool skip = false;
				foreach (string subc in paths) {
					// Drops any path that lies under another path in the set.
					if (IsParentOf(topc, subc)) { skip = true; break; }
				}
				if (skip) continue;

				topPaths.Add(topc);
			}

			// find parents shared by more than one of the top paths
			Set countSet = new Set();
			Set sharedParents = new Set();
			foreach (string path in topPaths) {
				string parent = GetParentPath(path);

				// Parents no longer than the common parent are never recorded. A parent seen a
				// second time becomes shared.
				if (parent.Length > commonparent.Length) {	// don't record root parents
					if (!countSet.Contains(parent)) {
						countSet.Add(parent);
					} else {
						sharedParents.Add( parent );
					}
				}
			}

			// shared parents replace their children
			Set condensed = new Set(sharedParents);
			// Each shared parent stands in for all its children. Other survivors are kept. For
			// example, "c:\r\a\x", "c:\r\a\y" and "c:\r\b" give the common parent "c:\r" and the
			// sorted result ["c:\r\a", "c:\r\b"].
			foreach (string topPath in topPaths) {
				if (!sharedParents.Contains(GetParentPath(topPath))) condensed.Add(topPath);
			}

			string[] output = (string[])condensed.ToArray( typeof(string) );
			System.Array.Sort( output );

			return output;
		}

		/// <summary>
		/// An existing file root yields only itself, and only when includeFiles is set. In
		/// recursive mode the directory list comes from FindAllDirectories and includes the root.
		/// Otherwise it holds only the root's immediate children. Directories are listed before
		/// files. A missing root gives an empty collection.
		/// </summary>
		public static StringCollection FindFilesAndDirectories( string rootPath , bool recursive , bool includeDirectories , bool includeFiles )
		{
			StringCollection sc = new StringCollection();

			if ( File.Exists( rootPath ) )
			{
				if ( includeFiles ) sc.Add( rootPath );
				return sc;
			}

			DirectoryInfo info = new DirectoryInfo( rootPath );

			if ( includeDirectories )
			{
				if ( recursive )
				{
					foreach ( DirectoryInfo di in FileSystem.FindAllDirectories( new string[] { rootPath } , recursive ) )
					{
						sc.Add( di.FullName );
					}
				}
				else if ( info.Exists )
				{
					foreach ( DirectoryInfo di in info.GetDirectories() )
					{
						sc.Add( di.FullName );
					}
				}
			}

			if ( includeFiles && info.Exists )
			{
				if ( recursive )
				{
					GetDirectoryFiles( info , sc , recursive , null , null );
				}
				else
				{
					foreach ( FileInfo fi in info.GetFiles() )
					{
						sc.Add( fi.FullName );
					}
				}
			}

			return sc;
		}

		/// <summary>
		/// Lazy depth-first file walk. MoveNext pops directories from _dirs until one yields files
		/// into the _files queue, which is then drained one file per call. _dirDepth is pushed and
		/// popped in step with _dirs and holds each directory's depth, starting at 1 for the root.
		/// The counters feed the size estimates. Current is null before the first MoveNext.
		/// </summary>
		public class FileEnumerator : IEnumerator
		{
			Queue _files = new Queue();
			Stack _dirs = new Stack();
			Stack _dirDepth = new Stack(); // for estimating work remaining

			string _filePattern;
			object _current;

			/// <summary>
			/// These counters grow as MoveNext visits directories. _depthCounter sums the depths of
			/// all visited directories.
			/// </summary>
			int _fileCount;
			int _dirCount;
			int _dirNonLeafCount;
			int _dirChildCount;
			double _dirChildCountSquared;
			double _depthCountSquared;
			int _depthCounter;

			public FileEnumerator( string rootPath , string pattern )
			{
				_filePattern = pattern; // pattern may be null
				_dirs.Push( new DirectoryInfo( rootPath ) );
				_dirDepth.Push( 1 );
			}

			public int NumFilesSoFar
			{
				get
				{
					return _fileCount;
				}
			}

			public int NumDirectoriesSoFar
			{
				get
				{
					return _dirCount;
				}
			}

			public double EstimatedTotalDirectoryCount
			{
				get
				{

					if ( _dirCount == 0 || _dirNonLeafCount == 0 )
					{
						// Arbitrary value representative of a typical C, D or E drive
						return 20;
					}
					else
					{
						// This is poorly-behaved when _dirChildCount is close to
						// _dirNonLeafCount.

						double branchingFactor = (double)_dirChildCount / (double)_dirNonLeafCount;
						// Math.Pow(b, Math.Log(x, b)) is x, so for a positive branching factor
						// other than 1 the result works out to _depthCounter. For example,
						// directories at depths 1, 2, 2 and 3 give 8.
						double treeHeight = Math.Log( (double)_depthCounter , branchingFactor );
						double totalSize = Math.Pow( branchingFactor , treeHeight );
						Log.Write( LogLevel.TRACE , "treeHeight={0}, branchingFactor={1}, size={2}, N={3}" , treeHeight , branchingFactor , totalSize , _dirCount );
						return totalSize;
					}
				}
			}

			public double EstimatedTotalFileCount
			{
				get
				{
					if ( _dirCount == 0 || _fileCount == 0 )
					{
						return 100;
					}
					else
					{
						// The estimated directory count times the average number of files per
						// visited directory. For example, an estimate of 8 directories with 20
						// files seen in 4 directories gives 40.
						return EstimatedTotalDirectoryCount * (double)_fileCount / (double)_dirCount;
					}				
				}
			}


			public bool MoveNext( )
			{
				// Directories with no matching files are consumed within this same call.
				// Subdirectories are pushed in listing order, so they come back out in reverse
				// order. An error listing a directory propagates after that directory has already
				// been popped.
				while ( _dirs.Count > 0 && _files.Count == 0 )
				{
					// Depth-first search
					DirectoryInfo di = (DirectoryInfo) _dirs.Pop();
					int depth = (int) _dirDepth.Pop();

					_dirCount += 1;
					_depthCounter += depth;
					_depthCountSquared += ( depth * depth );

					if ( _filePattern == null )
					{
						foreach ( FileInfo fi in di.GetFiles() )
						{
							_files.Enqueue( fi.FullName );
							_fileCount += 1;
						}
					}
					else
					{
						foreach ( FileInfo fi in di.GetFiles( _filePattern ) )
						{
							_files.Enqueue( fi.FullName );
							_fileCount += 1;
						}
					}

					{
						DirectoryInfo[] dirs = di.GetDirectories();
						foreach ( DirectoryInfo d in dirs )
						{
							_dirs.Push( d );
							_dirDepth.Push( depth + 1 );
						}
						if ( dirs.Length > 0 )
						{
							_dirNonLeafCount += 1;
							_dirChildCount += dirs.Length;
							_dirChildCountSquared += ( dirs.Length * dirs.Length );
						}
					}
				}

				if ( _files.Count > 0 )
				{
					_current = _files.Dequeue();
					return true;
				}
				else
				{
					return false;
				}
			}

			public object Current
			{
				get
				{
					return _current;
				}
			}

			/// <summary>
			/// Not supported, because the walk consumes its stacks. A new FileEnumerator is needed
			/// to restart.
			/// </summary>
			public void Reset()
			{
				throw new System.NotSupportedException( "FileEnumerator: Reset() not supported" );
			}
		}

		public static FileEnumerator GetEnumerator( string rootPath , string pattern )
		{
			return new FileEnumerator( rootPath , pattern );
		}

		#region UNC/Windows network path helpers	

		/// <summary>
		/// Lazily filled by MapLogicalToUnc on first read and never refreshed afterward.
		/// </summary>
		static StringHash _mappedDrives = null;

		/// <summary>
		/// Keys are lowercase drive letters. The value is the lowercased UNC share for a mapped
		/// drive, or the lowercased drive root such as "c:\" otherwise. A failed or throwing
		/// WNetGetConnection counts as unmapped.
		/// </summary>
		public static StringHash MapLogicalToUnc {
			get { if (_mappedDrives == null) {
						_mappedDrives = new StringHash();
						string[] logDrives = Directory.GetLogicalDrives();

						foreach ( string ld in logDrives ) {
							string lpStr = ( ld[ 0 ] + ":" ).ToLower();
							StringBuilder rPath = new StringBuilder( 1024 );
							int length = rPath.Capacity;

							int result;
							try { result = WNetGetConnection( lpStr , rPath , ref length ); }
							catch ( Exception ) { result = -1; }	// no mpr.dll (not Windows): not mapped
							Log.Write( LogLevel.TRACE , @"MappedDrives({0}) -> [{1}][{2}]" , lpStr , result , rPath );

							if (result == 0) {
								_mappedDrives[ld[0].ToString().ToLower()] = rPath.ToString().ToLower();
							} else {
								_mappedDrives[ld[0].ToString().ToLower()] = ld.ToLower();
							}
						}
					}

					return _mappedDrives;
				}
		}

		public static StringHash MapUncToLogical {
			get { return MapLogicalToUnc.GetConverse(); }
		}

		/// <summary>
		/// Only input starting with "\\" is considered. The first mapping whose value prefixes the
		/// lowercased path, ending there or at a '\', supplies the drive letter. For example, with
		/// z mapped to "\\srv\share", "\\SRV\share\docs" gives "z:\docs" and "\\srv\share" gives
		/// "z:". Unmapped drives' values such as "c:\" can never prefix a "\\" path.
		/// </summary>
		public static string ConvertToLogicalDrive(string path) {
			if (path == null) return null;

			string result = path;

			// do smart network drive letter substitution; make paths as short as possible
			if ( path.Length >= 3 && path[ 0 ] == '\\' && path[ 1 ] == '\\' )
				foreach ( StringHash.Pair kvp in FileSystem.MapLogicalToUnc )
					if ( path.ToLower().StartsWith( kvp.Value ) )
					{
						if ( path.Length == kvp.Value.Length )
						{
							result = kvp.Key + ":";
							break;
						}
						if (path[ kvp.Value.Length ] == '\\')
						{
							result = kvp.Key + ":" + path.Substring( kvp.Value.Length );
							break;
						}
					}

			Log.Trace( @"ConvertToLogicalDrive( {0} ) --> {1}" , path , result );

			return result;
		}

		#endregion

		/// <summary>
		/// Queries the live drive list on every call and compares without case.
		/// </summary>
		public static bool IsLogicalDrive(char driveLetter)
		{
			driveLetter = Char.ToLower(driveLetter);

			string[] logDrives = Directory.GetLogicalDrives();
			foreach (string ld in logDrives) {
				if (Char.ToLower(ld[0]) == driveLetter)
					return true;
			}

			return false;
		}


		// resolve a drive letter to the UNC path backing it, if it is a mapped
		// network drive; the last lookup is cached
		static char _mappedDriveCache_drive = ' ';
		static string _mappedDriveCache_map = null;
		/// <summary>
		/// Keeps one cached answer, for the most recently resolved drive letter, stored lowercase.
		/// A cached unmapped value ("x:\") is rebuilt with the caller's letter case. A non-letter
		/// or a drive that is not present gives null and leaves the cache unchanged. A failed or
		/// throwing lookup caches and returns "X:\". NormalizePath depends on this: the unmapped
		/// answer starts with the caller's own letter.
		/// </summary>
		public static string ResolveMappedDrive(char driveLetter)
		{
			if (Char.ToLower(driveLetter) == _mappedDriveCache_drive) {
				if (_mappedDriveCache_map.Length == 3 && _mappedDriveCache_map[1] == ':')
					return driveLetter + @":\";
				return _mappedDriveCache_map;
			}

			if (!Char.IsLetter(driveLetter))
				return null;

			if (!IsLogicalDrive(driveLetter))
				return null;

			StringBuilder mapped = new StringBuilder(1024);
			int mappedLength = mapped.Capacity;
			int result;
			try { result = WNetGetConnection(driveLetter + @":", mapped, ref mappedLength); }
			catch (Exception) { result = -1; }	// no mpr.dll (not Windows): not mapped
			Log.Write( LogLevel.TRACE , @"WNetGetConnection({0}) -> [{1}][{2}]" , driveLetter + @":" , result , mapped );

			_mappedDriveCache_drive = Char.ToLower(driveLetter);

			if (result == 0) 
				return (_mappedDriveCache_map = mapped.ToString());
			else
				return (_mappedDriveCache_map = driveLetter + @":\");
		}





		/// <summary>
		/// Enumerates connected network resources in batches into one 16 KB unmanaged buffer. Each
		/// batch is read as consecutive NETRESOURCE structures at their marshaled size. The method
		/// returns null when the enumeration cannot be opened or yields nothing. The buffer is
		/// freed and the handle closed once a batch ends the loop.
		/// </summary>
		public static ArrayList GetNetworkResources() {
			ArrayList nets = null;

			IntPtr handle;
			int result;
			try { result = WNetOpenEnum( WNetRscScope.Connected , WNetRscType.Any , WNetRscUsage.Any , null , out handle ); }
			catch ( Exception ) { result = -1; handle = IntPtr.Zero; }	// no mpr.dll (not Windows): no resources
			if ( result != 0 )
			{
				Log.Trace( @"WNetOpenEnum failed" );
			}
			else
			{
				int entries;
				int buffSize = 16384; // Size (in bytes) of initial buffer
				IntPtr buffer = Marshal.AllocHGlobal(buffSize);
				Type type = typeof( NETRESOURCE );
				int size = Marshal.SizeOf( type );

				while (true) {
					// entries is set to -1 to ask for as many entries as fit. The size is reset
					// because the call can overwrite it.
					entries = -1;
					buffSize = 16384; // Size (in bytes) of initial buffer
					result = WNetEnumResource(handle, ref entries, buffer, ref buffSize);
					if (result == 259) break; // ERROR_NO_MORE_ITEMS
					if (result != 0 || entries < 1)
					{
						Log.Trace( @"WNetEnumResource failed {0}" , result );
						break;
					}
					if ( nets == null )
					{
						nets = new ArrayList();

						Log.Trace( @"Status       Local     Remote                    Network" );
						Log.Trace( @"-------------------------------------------------------------------------------" );
					}

					IntPtr ptr = buffer;

					for (int i = 0; i < entries; i++) {
						NETRESOURCE netRes = (NETRESOURCE)Marshal.PtrToStructure(ptr, type);
						nets.Add(netRes);
						Log.Trace( "{0,-13}{1,-10}{2,-26}{3,-30}", string.Empty, netRes.LocalName,netRes.RemoteName, netRes.Provider);
						ptr = new IntPtr(ptr.ToInt64() + size);
					}
				}
				Marshal.FreeHGlobal( buffer );
				result = WNetCloseEnum(handle);

			}
			return nets;
		}

		/// <summary>
		/// These mpr.dll imports raise an exception where the library is absent. Each caller in
		/// this class catches that and treats it as "not mapped" or "no resources".
		/// </summary>
		[ DllImport( "mpr.dll" , CharSet = CharSet.Auto ) ]
		static extern int WNetOpenEnum( WNetRscScope scope , WNetRscType type , WNetRscUsage usage , [ In ] NETRESOURCE rsc , out IntPtr handle );

		[ DllImport( "mpr.dll" , CharSet = CharSet.Auto ) ]
		static extern int WNetEnumResource( IntPtr handle , ref int count , IntPtr buffer , ref int size );

		[ DllImport( "mpr.dll" , CharSet = CharSet.Auto ) ]
		static extern int WNetCloseEnum( IntPtr handle );

		[ DllImport( "mpr.dll" ) ]
		static extern int WNetGetConnection( string lpLocalName , StringBuilder lpRemoteName , ref int lpnLength );



		public static string GetDirectorySeparatorRegexString()
		{
			return GetDirectorySeparatorRegexString( true );
		}

		/// <summary>
		/// The escaped form is "[/\\¥]", a character class matching any one of the three
		/// separators.
		/// </summary>
		public static string GetDirectorySeparatorRegexString( bool escaped )
		{
			if ( escaped )
			{
				return "[" + Regex.Escape( new String( DirectorySeparators ) ) + "]";
			}
			else
			{
				return "[" + new String( DirectorySeparators ) + "]";
			}
		}



		/// <summary>
		/// Compiled once at type initialization. The IgnoreCase option has no effect on separator
		/// characters.
		/// </summary>
		public static Regex DirectorySeparatorRegex = new Regex( GetDirectorySeparatorRegexString() , RegexOptions.IgnoreCase | RegexOptions.Compiled );

		// takes a filename (or a directory name) and escapes it so it can be safe to feed
		// to Regex.Match.
		// - Regex contains some special characters (like '?') that have special meaning as
		//   well as occuring in filenames on NT. Regex.Escape will take care of
		//   these.
		// - Directories can be separated using / or (\ or ¥) which are equivalent and can
		//   both occur in the same filename. Regex.Escape will treat these as special
		//   characters (/ doesn't mean anything in a regex; \ can be escaped). The
		//   result is that, for instance, a file that was checked in with / in the name
		//   would fail to be matched by Ignore or other lists that
		//   use a \. Hence this function.
		public static string RegexStringEscapeAndFixSeparators( string filename )
		{
			// Consecutive separators produce empty pieces, so "a//b" requires exactly two
			// separator characters. For example, "a/b\c?" becomes "a[/\\¥]b[/\\¥]c\?".
			string[] pieces = DirectorySeparatorRegex.Split( filename );
			StringBuilder sb = new StringBuilder();
			for ( int i = 0 ; i < pieces.Length ; i++ )
			{
				if ( i > 0 ) sb.Append( FileSystem.GetDirectorySeparatorRegexString() );
				sb.Append( Regex.Escape( pieces[ i ] ) );
			}
			return sb.ToString();
		}

		// A pattern is immediately converted to a regex which represents how it is matched.
		// "foo" will match only exactly "foo"; "?" is at most one character, "*" is zero or more
		// characters, other characters in the pattern are literal.
		// Regexp is used for matching because a text search using IndexOf cannot do all the
		// things we need to do, especially with respect to anchoring the match at the
		// beginning or the end of the filename.
		internal static string GetFilenameRegexString( string pattern )
		{
			// wildcard overrides
			if (pattern == "*.*" || pattern == "*") return "^.*$";

			// The Transform.Replace calls turn the escaped "\?" and "\*" back into wildcards. For
			// example, "*.cs" becomes "^.*\.cs$", and "a?.txt" matches both "a.txt" and "ab.txt".
			pattern = pattern.Trim();
			pattern = RegexStringEscapeAndFixSeparators( pattern );
			pattern = Transform.Replace(pattern, @"\?", ".?");
			pattern = Transform.Replace(pattern, @"\*", ".*");
			
			pattern = '^' + pattern + '$';
			return pattern;
		}

		/// <summary>
		/// Builds and compiles a new case-insensitive regex on every call.
		/// </summary>
		public static Regex GetFilenameRegex( string pattern )
		{
			return new Regex( GetFilenameRegexString( pattern ) , RegexOptions.IgnoreCase | RegexOptions.Compiled );
		}

		// take a list of patterns in the form of a(;b)* ((;|,)c)* and turn it into an array of regs
		public static Regex[] ParseFilenamePatternList( string list )
		{
			// Null or empty input gives an empty array. An empty part, as in "a;;b" or a trailing
			// ';', becomes "^$", which matches only an empty name. Spaces around parts are trimmed
			// later, so "*.cs; *.txt" works.
			string[] parts = ( list == null || list.Length <= 0 ) ? new string[0] : list.Split( new char[] { ';' , ',' } );
			Regex[] regs = new Regex[parts.Length];
			for ( int i = 0 ; i < parts.Length ; i++ )
			{
				regs[ i ] = GetFilenameRegex( parts[ i ] );
			}
			return regs;
		}
	}
}
