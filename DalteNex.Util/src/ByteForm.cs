using System;
using System.Collections;
using System.Text;

namespace DalteNex.Util
{
	public sealed class ByteForm
	{
		public ByteForm()
		{
		}

		/// <summary>
		/// Each index 0..15 stands for one nibble, so a byte becomes two letters, high nibble
		/// first.
		/// </summary>
		private static ArrayList nibbles = ArrayList.Adapter( new char[] {'Y','F','B','E','G','A','H','J','X','K','C','L','W','R','D','S'} );

		/// <summary>
		/// Input is case-insensitive and any character outside the alphabet, such as the spaces
		/// from grouped output, is discarded before decoding.
		/// </summary>
		private static string StripToNibbles (string src)
		{
			StringBuilder result = new StringBuilder ();
			foreach (char c in src)
				if (nibbles.Contains (Char.ToUpper(c)))
					result.Append (Char.ToUpper(c));
			return result.ToString();
		}

		public static string BytesToString (byte[] data)
		{
			if (data.Length == 0)
				return "";
			StringBuilder sb = new StringBuilder (data.Length*2, data.Length*2);

			foreach (byte b in data)
				sb.AppendFormat ("{0}{1}", (char)nibbles[b>>4], (char)nibbles[b&15]);

			return sb.ToString();
		}

		public static string BytesToString (byte[] data, int offset, int length)
		{
			if (length == 0)
				return "";
			StringBuilder sb = new StringBuilder (length*2, length*2);

			while (length > 0)
			{
				byte b = data[offset++];
				sb.AppendFormat ("{0}{1}", (char)nibbles[b>>4], (char)nibbles[b&15]);
				length--;
			}

			return sb.ToString();
		}

		/// <summary>
		/// Convert to a string but with separator when 'grouping' number of bytes conversted
		/// for example separator=' ' and grouping=4 will produce lines that look like
		/// FBGS BBAY JBAA.  grouping=2 would produce lines 
		/// like FB GS BB AY JB AA 
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static string BytesToString (byte[] data, char separator, int grouping)
		{
			int dummy = 0;
			StringBuilder sb = new StringBuilder ();
			foreach (byte b in data)
			{
				if (dummy % grouping == 0 && dummy > 0)
					sb.Append(separator);
				sb.AppendFormat ("{0}{1}", (char)nibbles[b>>4], (char)nibbles[b&15]);
				dummy = dummy + 2;				
			}

			return sb.ToString();
		}


		public static byte[] StringToBytes (string dirtySource)
		{
			string source = StripToNibbles (dirtySource);
			// An odd count of letters left after stripping would make the loop read one past the
			// end of the string.
			byte[] dest = new byte [source.Length/2];
			for (int i = 0; i < source.Length; i += 2)
				dest[i/2] = (byte)( (nibbles.IndexOf(source[i]) << 4) |
					                 (nibbles.IndexOf(source[i+1])) );
			return dest;
		}

		public static string EncodeString (string src)
		{
			if (src == null)
				return null;
			return BytesToString (System.Text.Encoding.UTF8.GetBytes (src));
		}

		public static string DecodeString (string src)
		{
			if (src == null)
				return null;
			return System.Text.Encoding.UTF8.GetString (StringToBytes (src));
		}

		/// <summary>
		/// Marks encoded values so DecodeStringOrClearText can tell them apart from plain text; a
		/// plain value that happens to start with the marker would be decoded.
		/// </summary>
		private const string _encodeClearTextMarker = "-=-=-=";

		/// <summary>
		/// Take a string; if it appears to be an encoded string based on ByteForm, decode it; if it doesn't, assume it's clear text and return it as it is.
		/// </summary>
		/// <param name="src"></param>
		/// <returns></returns>
		public static string DecodeStringOrClearText(string src)
		{
			if (src == null)
				return null;
			if (src.StartsWith (_encodeClearTextMarker))
				return ByteForm.DecodeString (src.Substring (_encodeClearTextMarker.Length));
			else
				return src;
		}

		/// <summary>
		/// Encode a string via ByteForm as a normal encoded string
		/// but prepend a special prefix to indicate that it's an encoded string.
		/// This mechanism is used by DecodeStringOrClearText to determine whether
		/// to decode it or not.  <see cref="ByteForm.DecodeStringOrClearText"/>
		/// </summary>
		/// <param name="src"></param>
		/// <returns></returns>
		public static string EncodeStringOrClearText(string src)
		{
			if(src == null)
				return null;
			return _encodeClearTextMarker + ByteForm.EncodeString (src);
		}

		public static string BytesToHexString (byte[] data, int offset, int length)
		{
			char[] hex = new char [length*2];
			// Fills from the last byte backwards; the result is the same as a forward loop.
			while (--length >= 0)
			{
				byte b = data[offset+length];
				hex[length*2]   = ToHexDigit(b >> 4);
				hex[length*2+1] = ToHexDigit(b & 0xf);
			}
			return new String(hex);
		}

		public static string BytesToHexString (byte[] data, char separator)
		{
			StringBuilder sb = new StringBuilder();

			bool first = true;
			
			foreach (byte b in data)
			{
				if (first)
					first = false;
				else
					sb.Append (separator);
				sb.AppendFormat ("{0}{1}", ToHexDigit(b >> 4), ToHexDigit(b & 0xf));
			}

			return sb.ToString();
		}

		/// <summary>
		/// Expects two lowercase hex digits per byte; a trailing odd character is ignored.
		/// </summary>
		public static byte[] HexStringToBytes (string hex)
		{
			byte[] result = new byte[hex.Length/2];
			int index = result.Length;
			while (--index >= 0)
				result[index] = (byte)((FromHexDigit (hex[2*index]) << 4) |
										FromHexDigit (hex[2*index+1]));
			return result;
		}
		public static string BytesToHexString (byte[] data)
		{
			return BytesToHexString (data, 0, data.Length);
		}

		private static char ToHexDigit(int x)
		{
			if(x < 10)
				return (char)('0' + x);
			return (char)('a' + x - 10);
		}

		private static byte FromHexDigit(char h)
		{
			// Only digits and lowercase a-f decode correctly; uppercase letters give wrong values.
			if (h <= '9')
				return (byte)(h - '0');
			return (byte)(h - 'a' + 10);
		}
	}
}
