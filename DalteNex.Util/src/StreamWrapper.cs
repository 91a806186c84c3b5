/*
 * Abstract base for streams that pass every operation to _inner while reporting only the
 * capabilities allowed at construction. Each Can property is the AND of its flag and the inner
 * stream's own answer, so a flag can hide a capability but never add one. The operations
 * themselves always forward; only the Can properties change.
 */
using System;
using System.IO;

namespace DalteNex.Util
{
	/// <summary>
	/// Stream that passes everything through to an inner stream, offering only the capabilities
	/// given to the constructor. Closing it closes the inner stream.
	/// </summary>
	public abstract class StreamWrapper : Stream
	{
		protected Stream _inner;
		bool _canRead;
		bool _canWrite;
		bool _canSeek;

		protected StreamWrapper(Stream inner, bool canRead, bool canWrite, bool canSeek)
		{
			_inner = inner;
			_canRead = canRead;
			_canWrite = canWrite;
			_canSeek = canSeek;
		}

		public override bool CanRead { get { return _canRead && _inner.CanRead; } }
		public override bool CanWrite { get { return _canWrite && _inner.CanWrite; } }
		public override bool CanSeek { get { return _canSeek && _inner.CanSeek; } }
		public override long Length { get { return _inner.Length; } }

		public override long Position
		{
			get { return _inner.Position; }
			set { _inner.Position = value; }
		}

		public override void Flush() { _inner.Flush(); }
		public override int Read(byte[] buffer, int offset, int count) { return _inner.Read(buffer, offset, count); }
		public override void Write(byte[] buffer, int offset, int count) { _inner.Write(buffer, offset, count); }
		public override long Seek(long offset, SeekOrigin origin) { return _inner.Seek(offset, origin); }
		public override void SetLength(long value) { _inner.SetLength(value); }

		public override void Close()
		{
			// The inner stream is closed first, and then the base Close runs this stream's own
			// disposal.
			_inner.Close();
			base.Close();
		}
	}
}
