/*
 * Runs the inherited Begin, Compute and End steps over a byte array, or over a file read in 64 KiB
 * chunks; equal contents give equal CRCs.
 */
using System;
using System.IO;

namespace VaultLib
{
	/// <summary>
	/// The finished CRC-32 of a whole buffer or file.
	/// </summary>
	public class FileCRC32 : RunningCRC32
	{
		public FileCRC32() { }

		public uint GetCRC(byte[] buf)
		{
			uint crc = 0;
			Begin(ref crc);
			Compute(buf, 0, (ulong)buf.Length, ref crc);
			End(ref crc);
			return crc;
		}

		public uint GetCRC(string filePath)
		{
			uint crc = 0;
			Begin(ref crc);
			// FileShare.ReadWrite lets the file be read while others have it open for writing.
			using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				byte[] buf = new byte[65536];
				int nRead;
				while ((nRead = fs.Read(buf, 0, buf.Length)) > 0)
				{
					Compute(buf, 0, (ulong)nRead, ref crc);
				}
			}
			End(ref crc);
			return crc;
		}
	}
}
