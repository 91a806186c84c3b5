/*
 * Adapts a Stream to the accessor interface, so delta, source and target can be files or other
 * streams. Block reads check bounds first and report short data as false rather than throwing.
 * Integers use seven bits per byte with a high-bit continuation flag, and length, position and
 * truncation pass straight through to the stream.
 */
using System.IO;

namespace VCDiff
{
	public class VCDiffStreamAccessor : VCDiffAccessor
	{
		private Stream DataStream;

		public string ErrorMessage = "no error";

		public VCDiffStreamAccessor(Stream dataStream)
		{
			DataStream = dataStream;
		}

		public override bool Read(out byte dataByte)
		{
			byte[] dataBytes = new byte[1];

			if (DataStream.Read(dataBytes, 0, 1) == 1)
			{
				dataByte = dataBytes[0];
				return true;
			}

			dataByte = 0;
			return false;
		}

		/// <summary>
		/// Refuses lengths above int.MaxValue and, on seekable streams, more bytes than remain; it
		/// then leaves an empty array and sets ErrorMessage.
		/// </summary>
		public override bool Read(out byte[] dataBytes, ulong length)
		{
			if (length > int.MaxValue
				|| (DataStream.CanSeek && length > (ulong)(DataStream.Length - DataStream.Position)))
			{
				ErrorMessage = "end of file";
				dataBytes = new byte[0];
				return false;
			}

			dataBytes = new byte[length];
			
			// A single Read call can return fewer bytes than asked even before end of stream, so
			// reading continues until the block is full or the stream ends.
			int total = 0;
			int count;
			while (total < (int)length && (count = DataStream.Read(dataBytes, total, (int)length - total)) > 0)
				total += count;
			if ((ulong)total == length)
				return true;

			return false;
		}

       /// <summary>
       /// Checks that position and length fit inside dataBytes before reading, written as a
       /// subtraction so position plus length cannot overflow. Unlike the block read above, it
       /// makes a single Read call, so a short read returns false.
       /// </summary>
       public override bool Read(ref byte[] dataBytes, ulong position, ulong length)
       {
            if (dataBytes == null
                || position > (ulong)dataBytes.Length
                || length > (ulong)dataBytes.Length - position)
            {
                ErrorMessage = "end of file";
                return false;
            }

            if ((ulong)DataStream.Read(dataBytes, (int)position, (int)length) == length)
               return true;

			return false;
		}

		/// <summary>
		/// Reads the most significant group first: each byte adds seven bits, and a set high bit
		/// means another byte follows. For example, bytes 0x81 0x00 give 1 and then 1*128+0=128.
		/// The count is checked before each byte, so no more than EncodeMaxBytes bytes are
		/// consumed.
		/// </summary>
		public override bool Read(out ulong dataInt)
		{
			dataInt = 0;
			ulong NumBytes = 0;
			byte[] dataByte = new byte[1];
			do
			{
				if(NumBytes >= VCDiffUtil.EncodeMaxBytes || DataStream.Read(dataByte, 0, 1) < 1)
				{
					ErrorMessage = "end of file";
					return false;
				}

				dataInt = (dataInt << 7) + (ulong)(dataByte[0] & 0x7F);
				NumBytes++;
			}
			while ((dataByte[0] & 0x80) == 0x80);

			if (NumBytes > VCDiffUtil.EncodeMaxBytes)
			{
				ErrorMessage = "could not read integer from stream - integer > 32 bits";
				return false;
			}
			
			return true;
		}

		public override void Write(byte dataByte)
		{
			byte[] dataBytes = new byte[1];

			dataBytes[0] = dataByte;
			DataStream.Write(dataBytes, 0, 1);
		}

		public override void Write(byte[] dataBytes, ulong length)
		{
            DataStream.Write(dataBytes, 0, (int)length);
		}

		public override void Write(byte[] dataBytes, ulong position, ulong length)
		{
			DataStream.Write(dataBytes, (int)position, (int)length);
		}

		public override void Write(ulong dataInt)
		{
			uint numBytes;
			byte[] encodedBytes;

			if (VCDiffUtil.EncodeNumber(dataInt, out numBytes, out encodedBytes))
			{
				DataStream.Write(encodedBytes, 0, (int)numBytes);
			}
		}

		public override ulong GetPosition()
		{
			return (ulong)DataStream.Position;
		}

		public override ulong GetLength()
		{
			return (ulong)DataStream.Length;
		}

		/// <summary>
		/// Returns the length the stream reports after the change.
		/// </summary>
		public override ulong SetLength(ulong dataLen)
		{
			DataStream.SetLength((long)dataLen);
			return (ulong)DataStream.Length;
		}

		public override void Seek(ulong offset, SeekOrigin origin)
		{
            DataStream.Seek(0, origin);
			DataStream.Seek((long)offset, origin);
		}

		public override void Flush()
		{
			DataStream.Flush();
		}

        public override void Close()
        {
            DataStream.Close();
        }
	}
}
