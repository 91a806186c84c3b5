using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Runtime.Serialization.Formatters.Binary;

namespace DalteNex.Util
{
	/// <summary>
	/// Conversions of strings, bytes, collections and objects.
	/// </summary>
	public static class Transform
	{
		public static string Replace(string text, char oldChar, char newChar)
		{
			return text.Replace(oldChar, newChar);
		}

		/// <summary>
		/// Replaces every literal occurrence of oldText.
		/// </summary>
		public static string Replace(string text, string oldText, string newText)
		{
			return text.Replace(oldText, newText);
		}

		/// <summary>
		/// Removes every occurrence of substring.
		/// </summary>
		public static string Remove(string text, string substring)
		{
			return text.Replace(substring, "");
		}

		public static string Remove(string text, string[] substrings)
		{
			foreach (string s in substrings)
				text = Remove(text, s);
			return text;
		}

		/// <summary>
		/// Decodes bytes. A byte order mark (UTF-8, UTF-16 either order) wins over encoding. With no
		/// encoding given, well-formed UTF-8 is read as UTF-8, other textual data in the system
		/// encoding, and binary data gives null.
		/// </summary>
		public static string GetStringFromBytes(byte[] data, Encoding encoding)
		{
			if (data == null)
				return null;
			if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
				return Encoding.UTF8.GetString(data, 3, data.Length - 3);
			if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE)
				return Encoding.Unicode.GetString(data, 2, data.Length - 2);
			if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF)
				return Encoding.BigEndianUnicode.GetString(data, 2, data.Length - 2);
			if (encoding != null)
				return encoding.GetString(data);
			if (IsWellFormedUtf8(data, 0, data.Length, false))
				return Encoding.UTF8.GetString(data);
			if (FileTypes.LooksTextual(data))
				return Encoding.Default.GetString(data);
			return null;
		}

		/// <summary>
		/// The strings as an array; null gives null.
		/// </summary>
		public static string[] StringCollectionToArray(StringCollection collection)
		{
			if (collection == null)
				return null;
			string[] result = new string[collection.Count];
			collection.CopyTo(result, 0);
			return result;
		}

		/// <summary>
		/// Quotes an argument for a command line.
		/// </summary>
		public static string EscapeForCommandLine(string arg)
		{
			return Processes.EscapeForCommandline(arg);
		}

		/// <summary>
		/// xsd:dateTime text.
		/// </summary>
		public static string ConvertToXml(DateTime date)
		{
			return XmlConvert.ToString(date, XmlDateTimeSerializationMode.RoundtripKind);
		}

		/// <summary>
		/// Sorts the collection in place.
		/// </summary>
		public static void Sort(StringCollection collection)
		{
			string[] items = StringCollectionToArray(collection);
			Array.Sort(items);
			collection.Clear();
			collection.AddRange(items);
		}

		public static StringCollection SetToStringCollection(Set set)
		{
			StringCollection result = new StringCollection();
			result.AddRange((string[])set.ToArray(typeof(string)));
			return result;
		}

		public static void SerializeBinary(object obj, Stream output)
		{
			new BinaryFormatter().Serialize(output, obj);
		}

		public static object UnserializeBinary(Stream input)
		{
			return new BinaryFormatter().Deserialize(input);
		}

		/// <summary>
		/// Serializes obj into a TEA envelope keyed to this machine and user.
		/// </summary>
		public static void SerializeToEncryptedFile(object obj, string path)
		{
			MemoryStream mem = new MemoryStream();
			SerializeBinary(obj, mem);
			File.WriteAllBytes(path, TEA.EnvelopeSeal(mem.ToArray(), FileKey));
		}

		public static object UnserializeFromEncryptedFile(string path)
		{
			byte[] data = TEA.EnvelopeOpen(File.ReadAllBytes(path), FileKey);
			return UnserializeBinary(new MemoryStream(data));
		}

		static uint[] FileKey
		{
			get { return TEA.CreateKey(Encoding.UTF8.GetBytes(Product.UniqueMachineUserString)); }
		}

		/// <summary>
		/// A deep copy made by binary serialization.
		/// </summary>
		public static object CopyBySerialization(object obj)
		{
			MemoryStream mem = new MemoryStream();
			SerializeBinary(obj, mem);
			mem.Position = 0;
			return UnserializeBinary(mem);
		}

		static Regex _leadingLineNumber = new Regex(@"^\s*\d+", RegexOptions.Compiled);

		/// <summary>
		/// Removes a line number at the start of a line.
		/// </summary>
		public static string StripLineNumber(string line)
		{
			return _leadingLineNumber.Replace(line, "");
		}

		/// <summary>
		/// Turns LF and lone CR line endings into CRLF.
		/// </summary>
		public static string NormalizeLineEndings(string text)
		{
			if (text == null)
				return null;
			return text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\r\n");
		}

		/// <summary>
		/// True when the bytes are valid UTF-8 without NUL characters. With allowTruncatedEnd a
		/// sequence cut off by the end of the range still counts.
		/// </summary>
		public static bool IsWellFormedUtf8(byte[] data, int offset, int length, bool allowTruncatedEnd)
		{
			int end = offset + length;
			int i = offset;
			while (i < end)
			{
				byte b = data[i];
				int more;
				int min;
				if (b == 0)
					return false;
				if (b < 0x80)
				{
					i++;
					continue;
				}
				else if ((b & 0xE0) == 0xC0) { more = 1; min = 0x80; }
				else if ((b & 0xF0) == 0xE0) { more = 2; min = 0x800; }
				else if ((b & 0xF8) == 0xF0) { more = 3; min = 0x10000; }
				else
					return false;
				if (i + more >= end)
				{
					// the sequence runs past the end of the range
					for (int k = i + 1; k < end; k++)
						if ((data[k] & 0xC0) != 0x80)
							return false;
					return allowTruncatedEnd;
				}
				int cp = b & (0x3F >> more);
				for (int k = 1; k <= more; k++)
				{
					byte c = data[i + k];
					if ((c & 0xC0) != 0x80)
						return false;
					cp = (cp << 6) | (c & 0x3F);
				}
				if (cp < min || cp > 0x10FFFF || (cp >= 0xD800 && cp <= 0xDFFF))
					return false;
				i += more + 1;
			}
			return true;
		}

		/// <summary>
		/// True when the bytes are UTF-16 little-endian with paired surrogates and no NUL.
		/// </summary>
		public static bool IsWellFormedUnicode(byte[] data, int offset, int length)
		{
			return IsWellFormedUtf16(data, offset, length, false);
		}

		/// <summary>
		/// As IsWellFormedUnicode, big-endian.
		/// </summary>
		public static bool IsWellFormedUnicodeBig(byte[] data, int offset, int length)
		{
			return IsWellFormedUtf16(data, offset, length, true);
		}

		static bool IsWellFormedUtf16(byte[] data, int offset, int length, bool bigEndian)
		{
			if (length % 2 != 0)
				return false;
			bool expectLow = false;
			for (int i = offset; i < offset + length; i += 2)
			{
				int unit = bigEndian ? (data[i] << 8) | data[i + 1] : data[i] | (data[i + 1] << 8);
				bool low = unit >= 0xDC00 && unit <= 0xDFFF;
				if (unit == 0 || low != expectLow)
					return false;
				expectLow = unit >= 0xD800 && unit <= 0xDBFF;
			}
			return !expectLow;
		}

		/// <summary>
		/// Remaining time estimated from the rate since start (UTC), e.g. "5 minutes 10 seconds
		/// remaining"; "" before any step is done.
		/// </summary>
		public static string EstimateRemainingTimeString(int total, int done, DateTime startUtc)
		{
			if (done <= 0 || total < done)
				return "";
			TimeSpan elapsed = DateTime.UtcNow - startUtc;
			TimeSpan remaining = TimeSpan.FromTicks((long)(elapsed.Ticks * ((double)(total - done) / done)));
			return Parse.GetTimeDifferenceString(remaining) + " remaining";
		}
	}
}
