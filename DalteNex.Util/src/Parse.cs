using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DalteNex.Util
{
	/// <summary>
	/// Parsing and formatting of strings, numbers and dates.
	/// </summary>
	public static class Parse
	{
		/// <summary>
		/// Text of capture group number group (0 is the first parenthesised group), or null when
		/// the regex does not match.
		/// </summary>
		public static string UserString(Regex re, string input, int group)
		{
			Match m = re.Match(input);
			if (!m.Success)
				return null;
			return m.Groups[group + 1].Value;
		}

		/// <summary>
		/// Capture group as an integer; 0 when there is no match or no number.
		/// </summary>
		public static int UserInteger(Regex re, string input, int group)
		{
			return ToInteger(UserString(re, input, group), 0);
		}

		/// <summary>
		/// The integer in text, or defaultValue when text is null or not a number.
		/// </summary>
		public static int ToInteger(string text, int defaultValue)
		{
			int result;
			if (text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
				return result;
			return defaultValue;
		}

		/// <summary>
		/// Lines of text (CRLF, LF or CR); a final line ending adds no empty line.
		/// </summary>
		public static StringCollection BreakIntoLines(string text)
		{
			return BreakIntoLines(text, false, false);
		}

		public static StringCollection BreakIntoLines(string text, bool trim, bool skipEmpty)
		{
			StringCollection result = new StringCollection();
			if (text == null)
				return result;
			StringReader reader = new StringReader(text);
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				if (trim)
					line = line.Trim();
				if (skipEmpty && line.Length == 0)
					continue;
				result.Add(line);
			}
			return result;
		}

		/// <summary>
		/// Joins the items of a list (string[], StringCollection, ...) with separator; null gives "".
		/// </summary>
		public static string Join(IEnumerable list, string separator)
		{
			StringBuilder sb = new StringBuilder();
			if (list != null)
			{
				bool first = true;
				foreach (object item in list)
				{
					if (!first)
						sb.Append(separator);
					first = false;
					sb.Append(item);
				}
			}
			return sb.ToString();
		}

		public static StringCollection Split(string text, string separator)
		{
			StringCollection result = new StringCollection();
			if (text != null)
				result.AddRange(text.Split(new string[] { separator }, StringSplitOptions.None));
			return result;
		}

		public static StringCollection Split(StringBuilder text, string separator)
		{
			return Split(text.ToString(), separator);
		}

		public static StringCollection Split(string text, char separator)
		{
			return Split(text, separator.ToString());
		}

		/// <summary>
		/// Timestamp literal that PostgreSQL and SQL Server both accept.
		/// </summary>
		public static string FormatUTCDateTimeForDatabase(DateTime utc)
		{
			return utc.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		public static string FormatDateForUser(DateTime date)
		{
			return date.ToString("d", CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// A UTC time shown in the user's local time.
		/// </summary>
		public static string FormatUtcDatetimeForUser(DateTime utc)
		{
			return DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime().ToString("g", CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// For example "2 days 3 hours", "5 minutes 10 seconds".
		/// </summary>
		public static string GetTimeDifferenceString(TimeSpan span)
		{
			span = span.Duration();
			if (span.TotalDays >= 1)
				return string.Format("{0} days {1} hours", (int)span.TotalDays, span.Hours);
			if (span.TotalHours >= 1)
				return string.Format("{0} hours {1} minutes", span.Hours, span.Minutes);
			if (span.TotalMinutes >= 1)
				return string.Format("{0} minutes {1} seconds", span.Minutes, span.Seconds);
			return string.Format("{0} seconds", span.Seconds);
		}

		/// <summary>
		/// 16 bytes as a GUID in registry form, {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}.
		/// </summary>
		public static string FromGuid(byte[] data)
		{
			return new Guid(data).ToString("B").ToUpper();
		}

		public static bool ListsAreEqual(byte[] a, byte[] b)
		{
			if (a == null || b == null)
				return a == b;
			return BitUtils.ArraysEqual(a, b);
		}

		public static bool AreIntsClose(int a, int b, int tolerance)
		{
			return Math.Abs(a - b) <= tolerance;
		}

		/// <summary>
		/// Trims every line and joins the lines with CRLF.
		/// </summary>
		public static string TrimLines(string text)
		{
			return TrimLines(text, "\r\n");
		}

		public static string TrimLines(string text, string lineSeparator)
		{
			return Join(BreakIntoLines(text, true, false), lineSeparator);
		}

		/// <summary>
		/// Index of the first character at or after start that is none of chars; -1 if there is none.
		/// </summary>
		public static int IndexOfNone(string text, char[] chars, int start)
		{
			for (int i = start; i < text.Length; i++)
				if (Array.IndexOf(chars, text[i]) < 0)
					return i;
			return -1;
		}

		/// <summary>
		/// Index of the first line ending (CRLF, LF or CR) at or after start, with the ending found;
		/// -1 and "" when there is none.
		/// </summary>
		public static int FindLineEnding(string text, int start, out string lineEnding)
		{
			int i = text.IndexOfAny(new char[] { '\r', '\n' }, start);
			if (i < 0)
				lineEnding = "";
			else if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
				lineEnding = "\r\n";
			else
				lineEnding = text[i].ToString();
			return i;
		}

		/// <summary>
		/// Number of non-overlapping occurrences of substring in text.
		/// </summary>
		public static int CountSubstrings(string text, string substring)
		{
			int count = 0;
			if (text == null)
				return 0;
			for (int i = text.IndexOf(substring, StringComparison.Ordinal); i >= 0; i = text.IndexOf(substring, i + substring.Length, StringComparison.Ordinal))
				count++;
			return count;
		}
	}
}
