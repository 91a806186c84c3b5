using System;
using System.Text;
using System.Text.RegularExpressions;

namespace DalteNex.Util
{
	/// <summary>
	/// Regular expression helpers.
	/// </summary>
	public static class RegexUtils
	{
		/// <summary>
		/// Overwrites every character captured by the groups of pattern with c (for example to
		/// hide a password); input without a match is returned unchanged.
		/// </summary>
		public static string Strikeout(string input, string pattern, char c)
		{
			Match m = Regex.Match(input, pattern);
			if (!m.Success)
				return input;
			StringBuilder sb = new StringBuilder(input);
			for (int g = 1; g < m.Groups.Count; g++)
				foreach (Capture capture in m.Groups[g].Captures)
					for (int i = capture.Index; i < capture.Index + capture.Length; i++)
						sb[i] = c;
			return sb.ToString();
		}

		/// <summary>
		/// The compiled pattern, or null when it is empty or not a valid regex.
		/// </summary>
		public static Regex ValidateRegex(string pattern, RegexOptions options)
		{
			if (pattern == null || pattern.Length == 0)
				return null;
			try
			{
				return new Regex(pattern, options);
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		/// <summary>
		/// The text of all group captures of the match, concatenated in order.
		/// </summary>
		public static string GetAllCaptures(Match m)
		{
			StringBuilder sb = new StringBuilder();
			for (int g = 1; g < m.Groups.Count; g++)
				foreach (Capture capture in m.Groups[g].Captures)
					sb.Append(capture.Value);
			return sb.ToString();
		}
	}
}
