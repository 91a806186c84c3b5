using System;
using System.Text;

namespace DalteNex.Util
{
	/// <summary>
	/// URL and browser helpers.
	/// </summary>
	public static class Internet
	{
		const string _safeChars = "-_.~/!$'()*,:@";

		/// <summary>
		/// Percent-encodes the UTF-8 bytes of every character but letters, digits and -_.~/!$'()*,:@
		/// (so path separators stay and query delimiters are encoded); null gives "".
		/// </summary>
		public static string UrlEncode(string text)
		{
			StringBuilder sb = new StringBuilder();
			if (text == null)
				return "";
			foreach (byte b in Encoding.UTF8.GetBytes(text))
			{
				char c = (char)b;
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || _safeChars.IndexOf(c) >= 0)
					sb.Append(c);
				else
					sb.AppendFormat("%{0:X2}", b);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Opens a local file (an HTML page) with its associated program, the browser.
		/// </summary>
		public static void SurfToLocalPath(string path)
		{
			Processes.OpenFile(path, false);
		}
	}
}
