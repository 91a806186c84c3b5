/*
 * Writes delta bytes into a caller-supplied fixed array, tracking a write index and a count of
 * bytes written since construction or the last Reset. This is the buffer CreateChunk fills piece
 * by piece. The array is never grown, so a write past its end throws IndexOutOfRangeException.
 */
using System;
using System.IO;

namespace VCDiff
{
	public class VCDiffArrayAccessor : VCDiffAccessor
	{
		private byte[] DataArray;
		private ulong DataIdx;
		private ulong DataLength;

		public string ErrorMessage = "no error";

		/// <summary>
		/// Keeps a reference to the caller's array, so bytes written here appear in it directly.
		/// </summary>
		public VCDiffArrayAccessor(ref byte[] dataArray)
		{
			DataArray = dataArray;
			DataIdx = 0;
			DataLength = 0;
		}

		/// <summary>
		/// Rewinds to index 0 and zeroes the count, so the next chunk overwrites the previous one.
		/// </summary>
		public void Reset()
		{
			DataIdx = 0;
			DataLength = 0;
		}

		public override bool Read(out byte dataByte)
		{
			System.Console.Write("READ NOT IMPLEMENTED\n");
			dataByte = 0;
			return false;
		}

		public override bool Read(out byte[] dataBytes, ulong length)
		{
			System.Console.Write("READ NOT IMPLEMENTED\n");
			dataBytes = new byte[0];
			return false;
		}

		public override bool Read(ref byte[] dataBytes, ulong position, ulong length)
		{
			System.Console.Write("READ NOT IMPLEMENTED\n");
			dataBytes = new byte[0];
			return false;
		}

		public override bool Read(out ulong dataInt)
		{
			System.Console.Write("READ NOT IMPLEMENTED\n");
			dataInt = 0;
			return false;
		}

		public override void Write(byte dataByte)
		{
            DataArray[DataIdx++] = dataByte;
            DataLength++;
		}

		public override void Write(byte[] dataBytes, ulong length)
		{
			for(ulong i = 0; i < length; i++)
			{
                DataArray[DataIdx++] = dataBytes[i];
                DataLength++;
			}
		}

		public override void Write(byte[] dataBytes, ulong position, ulong length)
		{
			throw(new Exception("THIS IS UNSAFE"));
		}

		/// <summary>
		/// Encodes through VCDiffUtil.EncodeNumber; if encoding fails, nothing is written.
		/// </summary>
		public override void Write(ulong dataInt)
		{
			uint numBytes;
			byte[] encodedBytes;

			if (VCDiffUtil.EncodeNumber(dataInt, out numBytes, out encodedBytes))
			{
				for (ulong i = 0; i < numBytes; i++)
				{
                    DataArray[DataIdx++] = encodedBytes[i];
                    DataLength++;
				}
			}
		}

		public override ulong GetPosition()
		{
			return DataIdx;
		}

		public override ulong GetLength()
		{
			return DataLength;
		}

		/// <summary>
		/// Changes only the reported count; the array keeps its size and contents.
		/// </summary>
		public override ulong SetLength(ulong newLen)
		{
            return DataLength = newLen;
		}

		/// <summary>
		/// End is measured from the array's full size, not from the count written.
		/// </summary>
		public override void Seek(ulong offset, SeekOrigin origin)
		{
            if (origin == SeekOrigin.Begin)
            {
                DataIdx = offset;
            }
            else if (origin == SeekOrigin.End)
            {
                DataIdx = (ulong)DataArray.Length - offset;
            }
            else if (origin == SeekOrigin.Current)
            {
                DataIdx += offset;
            }
		}

        public override void Flush()
        {
            System.Console.Write("FLUSH NOT IMPLEMENTED\n");
        }

        public override void Close()
        {
            System.Console.Write("CLOSE NOT IMPLEMENTED\n");
        }
	}
}
