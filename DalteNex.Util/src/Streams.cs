using System;
using System.IO;
using System.Text;
using System.Collections.Specialized;

namespace DalteNex.Util
{
	/// <summary>
	/// Stream and file helpers. Copies take the destination first.
	/// </summary>
	public static class Streams
	{
		const int BufferSize = 64 * 1024;

		/// <summary>
		/// Copies src to its end into dst.
		/// </summary>
		public static void CopyStream(Stream dst, Stream src)
		{
			byte[] buffer = new byte[BufferSize];
			int n;
			while ((n = src.Read(buffer, 0, buffer.Length)) > 0)
				dst.Write(buffer, 0, n);
		}

		public static void CopyStreamToFile(string path, Stream src)
		{
			using (FileStream dst = new FileStream(path, FileMode.Create, FileAccess.Write))
				CopyStream(dst, src);
		}

		/// <summary>
		/// Reads src to its end and returns the number of bytes thrown away. A null src (a process's
		/// stdout already read to its end and closed by its reader) has nothing left.
		/// </summary>
		public static long DrainStream(Stream src)
		{
			if (src == null) return 0;
			byte[] buffer = new byte[BufferSize];
			long total = 0;
			int n;
			while ((n = src.Read(buffer, 0, buffer.Length)) > 0)
				total += n;
			return total;
		}

		/// <summary>
		/// At most maxBytes from the start of the file.
		/// </summary>
		public static byte[] Read(string path, int maxBytes)
		{
			using (FileStream fs = File.OpenRead(path))
			{
				byte[] buffer = new byte[(int)Math.Min(fs.Length, maxBytes)];
				int total = 0;
				int n;
				while (total < buffer.Length && (n = fs.Read(buffer, total, buffer.Length - total)) > 0)
					total += n;
				return total == buffer.Length ? buffer : BitUtils.Subset(buffer, 0, total);
			}
		}

		public static byte[] ReadAll(string path)
		{
			return File.ReadAllBytes(path);
		}

		public static StringCollection ReadFileAsLines(string path)
		{
			StringCollection result = new StringCollection();
			result.AddRange(File.ReadAllLines(path));
			return result;
		}

		public static string ReadFileAsString(string path)
		{
			return File.ReadAllText(path);
		}

		public static void WriteFile(string path, string text)
		{
			File.WriteAllText(path, text);
		}

		public static void WriteFile(string path, byte[] data)
		{
			File.WriteAllBytes(path, data);
		}

		public static void WriteFile(string path, string[] lines)
		{
			File.WriteAllLines(path, lines);
		}

		/// <summary>
		/// Writes the formatted text and CRLF (as HTTP headers need).
		/// </summary>
		public static void WriteLine(Stream stream, string format, params object[] args)
		{
			byte[] data = Encoding.UTF8.GetBytes(string.Format(format, args) + "\r\n");
			stream.Write(data, 0, data.Length);
		}
	}
}
