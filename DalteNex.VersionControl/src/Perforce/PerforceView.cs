using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using DalteNex.Util;

namespace DalteNex.VersionControl.Perforce
{
	/// <summary>
	/// Maps paths between the depot and the local client using the rules of a client view.
	/// </summary>
	public class PerforceView
	{
		// ------ public instance ----------------------------

		public PerforceView()
		{
		}

		/// <summary>
		/// Builds the view from a client spec's Client, Root and View fields; the root must be
		/// added before the mappings so client-side paths in the view can be rewritten onto it.
		/// </summary>
		internal PerforceView(PerforceSpec clientSpec)
		{
			ClientName = clientSpec.Data["Client"];
			AddRoot(clientSpec.Data["Root"]);
			AddMappings(clientSpec.Data["View"]);
		}

		public string ClientName;

		public void AddRoot(string rootPath)
		{
			// A missing root, or the literal text "null" in any case, adds no root.
			if (rootPath != null && rootPath.ToLower() != "null")
			{
				rootPath = FileSystem.NormalizePath(rootPath);
				// Roots are kept with forward slashes and no trailing slash, so "C:\work\" becomes
				// "C:/work" before mapping.
				rootPath = Transform.Replace(rootPath, '\\', '/');
				if (rootPath.Length > 0 && rootPath[rootPath.Length - 1] == '/')
					rootPath = rootPath.Remove(rootPath.Length - 1, 1);

				_roots.Add(Provider.MapServerLocalToMountedLocal(rootPath));
			}
		}

		/// <summary>
		/// Each view line adds a rule to both directions. Order matters because a later matching
		/// rule overrides an earlier one, and a matching negative rule clears the result.
		/// </summary>
		public void AddMappings(string viewSpec)
		{
			foreach (string viewLine in Parse.BreakIntoLines(viewSpec))
			{
				string[] parts = SplitViewSpecification(viewLine);
				if (parts != null)
				{
					bool negative = false;
					// A leading '-' makes the rule exclude matches; a leading '+' is stripped and
					// treated like no prefix.
					if (parts[0][0] == '-')
					{
						parts[0] = parts[0].Substring(1);
						negative = true;
					}
					else if (parts[0][0] == '+')
					{
						parts[0] = parts[0].Substring(1);
						negative = false;
					}

					// The client side is rewritten from the client name onto the local root before
					// the rule is built.
					parts[1] = ConvertClientSpecification(parts[1]);

					_depotToLocal.Add(new MapRule(parts[0], parts[1], negative, false));
					_localToDepot.Add(new MapRule(parts[1], parts[0], negative, false));

					// if we have a pattern but just one of..., dupe rule for when the path is a directory
					if (parts[0].EndsWith("/...") && parts[1].EndsWith("/..."))
					{
						// A "/..." rule also gets a copy without the suffix so the bare directory
						// path maps too, e.g. "//depot/a/..." also yields "//depot/a". These
						// copies are flagged as dupes and skipped when computing common paths.
						string[] dotDotDots = new string[]
						{
							parts[0].Substring(0, parts[0].Length - 4),
							parts[1].Substring(0, parts[1].Length - 4),
						};

						_depotToLocal.Add(new MapRule(dotDotDots[0], dotDotDots[1], negative, false, true));
						_localToDepot.Add(new MapRule(dotDotDots[1], dotDotDots[0], negative, false, true));
					}
				}
			}
		}

		public string GetLocalPathFromDepotPath(string path)
		{
			// Returns null when no rule matches or the last matching rule is negative.
			string result = ApplyRules(path, _depotToLocal);
			if (result != null && ClientName != null)
				result = FileSystem.NormalizePath(result);
			return result;
		}

		public string GetDepotPathFromLocalPath(string path)
		{
			// Local paths are matched with forward slashes, because rules are built that way.
			path = Transform.Replace(path, '\\', '/');
			return ApplyRules(path, _localToDepot);
		}

		/// <summary>
		/// The common leading directory of all non-dupe depot-side rules; results shorter than
		/// three characters collapse to "/".
		/// </summary>
		public string GreatestCommonServerPath
		{
			get
			{
				// build list of leading nonpattern path chars from rules
				StringCollection paths = new StringCollection();
				foreach (MapRule rule in _depotToLocal)
				{
					if (!rule.IsDupe)
						paths.Add(rule.PathStartWithoutPattern);
				}

				// break that list into an array and use gc path
				string result = FileSystem.GreatestCommonDirectoryPath(paths, true);

				// don't let our common folder get too high
				if (result.Length < 3)
					return "/";

				return result;
			}
		}

		/// <summary>
		/// Local-side rule prefixes, keeping only those that map back to a depot path, so a prefix
		/// that only an exclusion covers drops out.
		/// </summary>
		public StringCollection ControlledLocalPaths
		{
			get
			{
				// build list of leading nonpattern path chars from rules
				StringCollection paths = new StringCollection();
				foreach (MapRule rule in _localToDepot)
				{
					if (!rule.IsDupe)
						paths.Add(rule.PathStartWithoutPattern);
				}

				// filter paths down to just those that can be matched
				string[] pathsArray = new string[paths.Count];
				// Removal happens while iterating a copy, because a StringCollection cannot be
				// changed during its own enumeration.
				paths.CopyTo(pathsArray, 0);
				foreach (string path in pathsArray)
				{
					if (GetDepotPathFromLocalPath(path) == null)
						paths.Remove(path);
				}

				// done
				return paths;
			}
		}

		// ------ private instance ----------------------------

		private string ApplyRules(string target, ICollection rules)
		{
			string match = null;

			// later rules override earlier ones
			foreach (MapRule rule in rules)
				rule.AdjustMapping(target, ref match);

			return match;
		}

		/// <summary>
		/// Splits a view line into its two sides, each either quoted or whitespace-delimited.
		/// Returns null for lines shorter than seven characters after trimming, an unclosed quote,
		/// or a missing second side.
		/// </summary>
		internal static string[] SplitViewSpecification(string viewSpec)
		{
			string[] parts = new string[2];
			viewSpec = viewSpec.Trim();
			int start, end;
			int length = viewSpec.Length;
			if (length < 7)
				return null;

			// first part: quoted, or up to the first whitespace
			if (viewSpec[0] == '"')
			{
				start = 1;
				end = viewSpec.IndexOf('"', start);
				if (end < start)
					return null;
			}
			else
			{
				start = 0;
				for (end = 0; end < length; end++)
				{
					if (Char.IsWhiteSpace(viewSpec[end]))
						break;
				}
				// With no whitespace there is no second side.
				if (end == length)
					return null;
			}
			parts[0] = viewSpec.Substring(start, end - start);

			// skip the whitespace between the parts
			for (start = end + 1; start < length; start++)
			{
				if (!Char.IsWhiteSpace(viewSpec[start]))
					break;
			}
			if (start == length)
				return null;

			// second part: quoted, or up to the end
			if (viewSpec[start] == '"')
			{
				start++;
				end = viewSpec.IndexOf('"', start);
				if (end < start)
					return null;
			}
			else
			{
				// An unquoted second side runs to the end of the line, so it may contain spaces.
				end = length;
			}
			parts[1] = viewSpec.Substring(start, end - start);
			return parts;
		}

		internal string ConvertClientSpecification(string path)
		{
			// The prefix test ignores case. With no root, the "//", the name and the following
			// slash are all removed. With a root, the slash is kept and the root is put in front,
			// so "//ws/a/b" becomes "C:/work/a/b".
			if (ClientName != null && path.ToLower().StartsWith("//" + ClientName.ToLower()))
			{
				if (_roots.Count == 0)
					path = path.Remove(0, ClientName.Length + 3);
				else
					path = path.Remove(0, ClientName.Length + 2).Insert(0, _roots[0]);

				path = FileSystem.NormalizePath(path);
				path = Transform.Replace(path, '\\', '/');
			}
			return path;
		}

		internal class MapRuleException : Exception
		{
			public MapRuleException(string message)
				: base(message)
			{
			}
		}

		/// <summary>
		/// Holds one direction of a view line as an anchored regex plus a replacement template
		/// whose "[[[specialN]]]" tokens are filled from the named groups of the match.
		/// </summary>
		internal class MapRule
		{
			internal Regex _pattern;
			internal string _replacement;
			internal bool _negative;
			internal bool _dupeForDotDotDot;

			/// <summary>
			/// The escaped "..." becomes ".*" and "*" and "%N" become "[^/]*", in that order. Each
			/// wildcard in the source must also appear in the destination, or a MapRuleException is
			/// thrown.
			/// </summary>
			public MapRule(string from, string to, bool negative, bool caseSensitive, bool dupeForDotDotDot)
			{
				// store for later
				string find = "^" + Regex.Escape(from) + "$";
				string replace = to;

				// pattern %0, etc -> regex syntax and patch up src & destination
				int specialCounter = 0;
				ReplacePattern(ref find, ref replace, ref specialCounter, regexDotDotDot, ".*");
				ReplacePattern(ref find, ref replace, ref specialCounter, regexStar, "[^/]*");
				ReplacePattern(ref find, ref replace, ref specialCounter, regexUserValue, "[^/]*");

				// store 'em
				_pattern = new Regex(find, RegexOptions.Singleline | (caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase));
				_replacement = replace;
				_negative = negative;
				_dupeForDotDotDot = dupeForDotDotDot;
			}

			public MapRule(string from, string to, bool negative, bool caseSensitive) : this(from, to, negative, caseSensitive, false)
			{
			}

			public void AdjustMapping(string path, ref string currentMatch)
			{
				Match matchInfo = _pattern.Match(path);
				if (matchInfo.Success)
				{
					if (_negative)
					{
						currentMatch = null;
						return;
					}

					string[] groupnames = _pattern.GetGroupNames();
					string result = _replacement;
					// Group 0 is the whole match; each named group replaces the first remaining
					// occurrence of its token.
					for (int i = 1; i < matchInfo.Groups.Count; i++)
					{
						string token = "[[[" + groupnames[i] + "]]]";
						int pos = result.IndexOf(token);
						result = result.Remove(pos, token.Length).Insert(pos, matchInfo.Groups[i].Value);
					}
					currentMatch = result;
				}
			}

			/// <summary>
			/// Returns the literal prefix of the pattern up to the last '/' before the first
			/// non-literal character. For "^//depot/a/(?&lt;special0&gt;.*)$" this is "//depot/a/".
			/// </summary>
			public string PathStartWithoutPattern
			{
				get
				{
					string pattern = _pattern.ToString();

					// skip leading ^
					if (pattern.Length > 0 && pattern[0] == '^')
						pattern = pattern.Substring(1);
					if (pattern.Length == 0)
						return pattern;

					// get leading chars up to any reg pattern
					int i = 0;
					for (; i < pattern.Length; i++)
					{
						if (!IsNonPatternChar(pattern[i]))
							break;
					}

					// now back up to the first /
					int slash;
					// If i is 0 there is no literal prefix, so no slash is searched for and an
					// empty prefix is returned.
					if (i > 0 && (slash = pattern.LastIndexOf('/', i - 1)) >= 0)
						return pattern.Substring(0, slash + 1);
					else
						return pattern.Substring(0, i);
				}
			}

			// if the character is in this list, it definitely isn't a character used to define a pattern
			// does not include *, ., or $, which are da bad boys
			private static bool IsNonPatternChar(char ch)
			{
				return Char.IsLetterOrDigit(ch) || Char.IsWhiteSpace(ch) || ch == '/' || ch == '-' || ch == '_' || ch == ':';
			}

			private bool ReplacePatternOnce(ref string find, ref string replace, ref int specialCounter, Regex specialSyntax, string matchPattern)
			{
				// find a matching $0
				Match match = specialSyntax.Match(find);
				if (!match.Success)
					return false;
				int matchPosition = match.Index;
				if (matchPosition < 0)
					return false;
				// The match is taken from the escaped regex text, so it is unescaped before being
				// searched for in the raw destination.
				string matchValue = Regex.Unescape(match.Value);

				// find the corresponding %0
				int replacePosition = replace.IndexOf(matchValue);
				if (replacePosition < 0)
					throw new MapRuleException("found \"" + match.Value + "\" in src without matching element in dst");

				// +++ patch up
				find = find.Remove(matchPosition, match.Length).Insert(matchPosition, "(?<" + "special" + specialCounter + ">" + matchPattern + ")");
				replace = replace.Remove(replacePosition, matchValue.Length).Insert(replacePosition, "[[[" + "special" + specialCounter + "]]]");
				++specialCounter;

				return true;
			}

			private void ReplacePattern(ref string find, ref string replace, ref int specialCounter, Regex specialSyntax, string matchPattern)
			{
				while (ReplacePatternOnce(ref find, ref replace, ref specialCounter, specialSyntax, matchPattern))
				{
				}
			}

			/// <summary>
			/// These patterns match the escaped forms that Regex.Escape produces for "...", "*" and
			/// "%N".
			/// </summary>
			static Regex regexDotDotDot = new Regex(@"\\\.\\\.\\\.", RegexOptions.Compiled);
			static Regex regexStar = new Regex(@"\\\*", RegexOptions.Compiled);
			static Regex regexUserValue = new Regex(@"%(\d+)", RegexOptions.Compiled);

			internal bool IsDupe
			{
				get { return _dupeForDotDotDot; }
			}
		}

		private ArrayList _depotToLocal = new ArrayList();
		private ArrayList _localToDepot = new ArrayList();
		private StringCollection _roots = new StringCollection();
	}
}
