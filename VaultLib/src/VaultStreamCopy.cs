using System;
using System.IO;

namespace VaultLib {

	// This class is for copying data from a stream to
	// another stream with buffering and with or without
	// CRC computation.
	//
	public class VaultStreamCopy {

		public VaultStreamCopy() {}

		// The compute-CRC version
		public static long CopyStream(Stream sIn, Stream sOut, byte[] buf, int nBufSize, RunningCRC32 crc, ref uint nCRC) {
			long nBytes = 0;

			// This check runs before any read, so a null crc consumes nothing from sIn.
			if (crc == null) {
				throw new ArgumentNullException("crc", "crc must refer to a valid RunningCRC32 object.");
			}

			// Read may return fewer bytes than asked for, so only nRead bytes are hashed and
			// written. The loop ends when it returns 0. nBufSize must not exceed buf.Length.
			int nRead = sIn.Read(buf, 0, nBufSize);
			while (nRead > 0) {
				// nCRC is carried in and out, so successive calls extend one running checksum.
				// With empty input it is left unchanged and 0 is returned.
				crc.Compute(buf, (ulong)0, (ulong)nRead, ref nCRC);
				sOut.Write(buf, 0, nRead);
				nBytes += nRead;
				nRead = sIn.Read(buf, 0, nBufSize);
			}

			return nBytes;
		}

		// Allocates a byte array and then calls the above function.
		public static long CopyStream(Stream sIn, Stream sOut, int nBuf, RunningCRC32 crc, ref uint nCRC) {
			byte[] buf = new byte[nBuf];
			return CopyStream(sIn, sOut, buf, nBuf, crc, ref nCRC);
		}

		// The no CRC version
		public static long CopyStream(Stream sIn, Stream sOut, byte[] buf, int nBufSize) {
			long nBytes = 0;

			// Same loop as the CRC version, without hashing.
			int nRead = sIn.Read(buf, 0, nBufSize);
			while (nRead > 0) {
				sOut.Write(buf, 0, nRead);
				nBytes += nRead;
				nRead = sIn.Read(buf, 0, nBufSize);
			}

			return nBytes;
		}

		// Allocates a byte array and then calls the above function.
		public static long CopyStream(Stream sIn, Stream sOut, int nBuf) {
			byte[] buf = new byte[nBuf];
			return CopyStream(sIn, sOut, buf, nBuf);
		}
	}
}
