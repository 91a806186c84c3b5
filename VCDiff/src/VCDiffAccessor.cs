/*
 * Abstract byte store behind the delta, source and target roles, letting the same coding run over
 * a stream or a fixed array. Reads report success as a bool, and the ulong overloads carry
 * variable-length encoded integers.
 */
using System.IO;

namespace VCDiff
{
	public abstract class VCDiffAccessor
	{
		public string ErrorMessage = "no error";

		public abstract bool Read(out byte dataByte);
		public abstract bool Read(out byte[] dataBytes, ulong length);
		public abstract bool Read(ref byte[] dataBytes, ulong position, ulong length);
		public abstract bool Read(out ulong dataInt);

		public abstract void Write(byte dataByte);
		public abstract void Write(byte[] dataBytes, ulong length);
		public abstract void Write(byte[] dataBytes, ulong position, ulong length);
		public abstract void Write(ulong dataInt);

		public abstract ulong GetPosition();
		public abstract ulong GetLength();
		public abstract ulong SetLength(ulong dataLen);

		public abstract void Seek(ulong offset, SeekOrigin origin);
		public abstract void Flush();
        public abstract void Close();
	}
}
