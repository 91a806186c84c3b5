using System;

namespace VaultLib
{
	/// <summary>
	/// Standard CRC-32 (polynomial 0xEDB88320, reflected) computed over several buffers in turn:
	/// Begin sets the start value, Compute folds in each buffer, End applies the final XOR.
	/// The instance holds no state, so one engine can serve several threads.
	/// </summary>
	public class RunningCRC32
	{
		private static readonly uint[] _table = MakeTable();

		public RunningCRC32() { }

		private static uint[] MakeTable()
		{
			uint[] table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
				{
					c = ((c & 1) != 0) ? (0xEDB88320 ^ (c >> 1)) : (c >> 1);
				}
				table[n] = c;
			}
			return table;
		}

		public void Begin(ref uint crc)
		{
			crc = 0xFFFFFFFF;
		}

		public void Compute(byte[] buf, ulong offset, ulong length, ref uint crc)
		{
			uint c = crc;
			ulong end = offset + length;
			for (ulong i = offset; i < end; i++)
			{
				c = _table[(c ^ buf[i]) & 0xFF] ^ (c >> 8);
			}
			crc = c;
		}

		public void End(ref uint crc)
		{
			crc ^= 0xFFFFFFFF;
		}
	}
}
