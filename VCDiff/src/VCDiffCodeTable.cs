namespace VCDiff {
	using System;

	/// <summary>
	/// The VCDIFF constants and default instruction code table of RFC 3284, the address cache
	/// (section 5.1-5.3), and the lookup tables the window encoder uses to pick codes from the
	/// table. Make one instance per window: the cache starts empty in every window.
	/// </summary>
	public class VCDiffCodeTable
	{
		/// <summary>
		/// Header magic "VCD" with the high bits set, and the version (section 4.1)
		/// </summary>
		public const byte Byte0 = 0xD6;
		public const byte Byte1 = 0xC3;
		public const byte Byte2 = 0xC4;
		public const byte Version = 0x00;

		/// <summary>
		/// Set on every byte of an encoded integer except the last (section 2)
		/// </summary>
		public const byte MoreFlag = 0x80;

		/// <summary>
		/// Indicator bits
		/// </summary>
		public static class Flags
		{
			// Hdr_Indicator (section 4.1)
			public const byte Standard = 0x00;
			public const byte DecompressorUsed = 0x01;	// VCD_DECOMPRESS
			public const byte CodeTableUsed = 0x02;		// VCD_CODETABLE

			// Delta_Indicator (section 4.3): the sections are compressed
			public const byte HasAddRun = 0x01;			// VCD_DATACOMP
			public const byte HasInstr = 0x02;			// VCD_INSTCOMP
			public const byte HasCopyAddr = 0x04;		// VCD_ADDRCOMP

			/// <summary>
			/// Win_Indicator (section 4.2)
			/// </summary>
			public static class WindowSources
			{
				public const byte CopySource = 0x01;	// VCD_SOURCE
				public const byte CopyTarget = 0x02;	// VCD_TARGET
			}
		}

		/// <summary>
		/// Instruction types (section 5.4)
		/// </summary>
		public const byte BaseNoop = 0;
		public const byte BaseAdd = 1;
		public const byte BaseRun = 2;
		public const byte BaseCopy = 3;

		/// <summary>
		/// The second half of a single-instruction code
		/// </summary>
		public const byte SuffixNoop = BaseNoop;

		public enum Type : byte
		{
			Add = BaseAdd,
			Run = BaseRun,
			Copy = BaseCopy
		}

		/// <summary>
		/// Copy address modes (section 5.3); near modes start at ModeNear, same modes follow them
		/// </summary>
		public static class Copy
		{
			public const byte ModeSelf = 0;		// VCD_SELF
			public const byte ModeHere = 1;		// VCD_HERE
			public const byte ModeNear = 2;
		}

		// The default code table (section 5.6), one entry per instruction code
		private static readonly byte[] DefaultType1 = new byte[256];
		private static readonly byte[] DefaultSize1 = new byte[256];
		private static readonly byte[] DefaultMode1 = new byte[256];
		private static readonly byte[] DefaultType2 = new byte[256];
		private static readonly byte[] DefaultSize2 = new byte[256];
		private static readonly byte[] DefaultMode2 = new byte[256];

		public readonly byte[] Type1 = DefaultType1;
		public readonly byte[] Size1 = DefaultSize1;
		public readonly byte[] Mode1 = DefaultMode1;
		public readonly byte[] Type2 = DefaultType2;
		public readonly byte[] Size2 = DefaultSize2;
		public readonly byte[] Mode2 = DefaultMode2;

		/// <summary>
		/// Sizes of the two address caches (s_near, s_same)
		/// </summary>
		public readonly uint NearSize = 4;
		public readonly uint SameSize = 3;

		public ulong[] Near;
		public ulong[] Same;

		private uint NextSlot = 0;

		// Encoder lookup tables. Those indexed by type hold one entry per Type (0 unused); those
		// indexed by type + mode hold ADD at 1, RUN at 2 and COPY mode 0-8 at 3-11.

		/// <summary>
		/// Largest size with its own single-instruction code, by type
		/// </summary>
		public static readonly uint[] MaxSize = { 0, 17, 0, 18 };

		/// <summary>
		/// First code of the single instructions for a type + mode
		/// </summary>
		public static readonly uint[] StartSearch = { 0, 1, 0, 19, 35, 51, 67, 83, 99, 115, 131, 147 };

		/// <summary>
		/// Number of single-instruction codes per type + mode block, by type
		/// </summary>
		public static readonly uint[] SearchLength = { 0, 18, 1, 16 };

		/// <summary>
		/// The code with size 0 (size follows in the instruction section) for a type + mode
		/// </summary>
		public static readonly uint[] UnsizedInstruction = { 0, 1, 0, 19, 35, 51, 67, 83, 99, 115, 131, 147 };

		/// <summary>
		/// Largest first-instruction size in the double codes, by type of the first instruction
		/// </summary>
		public static readonly uint[] SquashLastSize = { 0, 4, 0, 4 };

		/// <summary>
		/// Largest second-instruction size in the double codes, by type of the second instruction
		/// </summary>
		public static readonly uint[] SquashNextSize = { 0, 1, 0, 6 };

		/// <summary>
		/// First double code whose second instruction is this type + mode
		/// </summary>
		public static readonly uint[] SquashStartSearch = { 0, 247, 0, 163, 175, 187, 199, 211, 223, 235, 239, 243 };

		/// <summary>
		/// Number of double codes to search from there, by type of the second instruction
		/// </summary>
		public static readonly uint[] SquashSearchLength = { 0, 9, 0, 12 };

		static VCDiffCodeTable()
		{
			int index = 0;
			byte size, size2, mode;

			//  1.  RUN         0        0     NOOP       0        0        0
			SetEntry(index++, BaseRun, 0, 0, BaseNoop, 0, 0);

			//  2.  ADD    0, [1,17]     0     NOOP       0        0      [1,18]
			SetEntry(index++, BaseAdd, 0, 0, BaseNoop, 0, 0);
			for (size = 1; size <= 17; size++)
				SetEntry(index++, BaseAdd, size, 0, BaseNoop, 0, 0);

			//  3-11.  COPY   0, [4,18]   [0,8]   NOOP     0        0     [19,162]
			for (mode = 0; mode <= 8; mode++)
			{
				SetEntry(index++, BaseCopy, 0, mode, BaseNoop, 0, 0);
				for (size = 4; size <= 18; size++)
					SetEntry(index++, BaseCopy, size, mode, BaseNoop, 0, 0);
			}

			// 12-17.  ADD     [1,4]      0     COPY     [4,6]    [0,5]   [163,234]
			for (mode = 0; mode <= 5; mode++)
				for (size = 1; size <= 4; size++)
					for (size2 = 4; size2 <= 6; size2++)
						SetEntry(index++, BaseAdd, size, 0, BaseCopy, size2, mode);

			// 18-20.  ADD     [1,4]      0     COPY       4      [6,8]   [235,246]
			for (mode = 6; mode <= 8; mode++)
				for (size = 1; size <= 4; size++)
					SetEntry(index++, BaseAdd, size, 0, BaseCopy, 4, mode);

			// 21.  COPY        4      [0,8]   ADD        1        0    [247,255]
			for (mode = 0; mode <= 8; mode++)
				SetEntry(index++, BaseCopy, 4, mode, BaseAdd, 1, 0);
		}

		private static void SetEntry(int index, byte type1, byte size1, byte mode1, byte type2, byte size2, byte mode2)
		{
			DefaultType1[index] = type1;
			DefaultSize1[index] = size1;
			DefaultMode1[index] = mode1;
			DefaultType2[index] = type2;
			DefaultSize2[index] = size2;
			DefaultMode2[index] = mode2;
		}

		public VCDiffCodeTable()
		{
			Near = new ulong[NearSize];
			Same = new ulong[SameSize * 256];
		}

		/// <summary>
		/// Records a copy address in both caches (section 5.1)
		/// </summary>
		public void UpdateCache(ulong addr)
		{
			if (NearSize > 0)
			{
				Near[NextSlot] = addr;
				NextSlot = (NextSlot + 1) % NearSize;
			}
			if (SameSize > 0)
			{
				Same[addr % (SameSize * 256)] = addr;
			}
		}

		/// <summary>
		/// Finds a cache mode that encodes addr more compactly than VCD_SELF: a same-cache hit
		/// (one byte) or the nearest near-cache entry below addr. Returns false if there is none.
		/// </summary>
		public bool CheckCache(ulong addr, out byte mode, out ulong encodedAddr)
		{
			mode = Copy.ModeSelf;
			encodedAddr = addr;
			bool found = false;

			if (SameSize > 0)
			{
				ulong slot = addr % (SameSize * 256);
				if (Same[slot] == addr)
				{
					mode = (byte)(Copy.ModeNear + NearSize + slot / 256);
					encodedAddr = slot % 256;
					return true;
				}
			}

			for (uint i = 0; i < NearSize; i++)
			{
				if (Near[i] <= addr && addr - Near[i] < encodedAddr)
				{
					mode = (byte)(Copy.ModeNear + i);
					encodedAddr = addr - Near[i];
					found = true;
				}
			}
			return found;
		}
	}
}
