/*
 * Builds and replays VCDIFF-style deltas one window at a time. On encoding, VCDiffWindowEncoder
 * fills a buffer with a prefix of source bytes, or of earlier target bytes, followed by up to 8192
 * new target bytes. It indexes 4-byte keys of that buffer in VCDiffHash and emits run, copy or add
 * instructions into the three sections of a VCDiffWindow. VCDiffWindow.Write and
 * VCDiffHeader.Write then serialize the result. On decoding, VCDiffHeader.Read and
 * VCDiffWindow.Read load the same fields, and VCDiffWindowDecoder rebuilds the same
 * prefix-plus-target buffer and replays the instructions into its tail. Variable-length numbers in
 * the sections use VCDiffUtil's seven-bits-per-byte form, and both sides call
 * VCDiffCodeTable.UpdateCache once per copy with the absolute buffer position.
 */
namespace VCDiff {
	using System;

	/// <summary>
	///	A hash table of positions in a window buffer, chained by linked lists.
	/// </summary>
	class VCDiffHash
	{
		// The buffer that we're hashing before storing into an array
		private byte[] WindowBuffer;
		
		// The length of the array of buckets
		private ulong Size;

		// The array of buckets
		private VCDiffHashBucket[] Buckets;

		// The text explaining a problem
		public string ErrorMessage = "no error";

		/// <summary>
		/// Matches of this size count as "good enough"
		/// </summary>
		public ulong GoodEnoughMatchSize = 256;

		/// <summary>
		/// Maximum number of matches to try
		/// </summary>
		public uint MaxMatchCount = 20;

		/// <summary>
		/// Creates a new hash table
		/// </summary>
		public VCDiffHash (ref byte[] windowBuffer)
		{
			// The table stores the caller's array itself, and every bucket is only a position in
			// it, so the array contents must stay in place while lookups run.
			WindowBuffer = windowBuffer;
			// One bucket per three buffer bytes, for example a 10240-byte buffer gets 3413
			// buckets; Hash reduces every key modulo this count.
			Size = (ulong)WindowBuffer.Length / 3;

			Buckets = new VCDiffHashBucket[Size];
		}

		/// <summary>
		/// Adds a new position entry to the hash table
		/// </summary>
		public bool Add (ref byte[] key, ulong position)
		{
			// A fresh bucket is pushed onto the front of its chain, so later positions are always
			// visited first by FindMatch; the same position may be added more than once and always
			// returns true.
			VCDiffHashBucket newBucket = new VCDiffHashBucket ();
			uint pos = Hash (ref key);

			// Link this one into the list before the list head
			newBucket.Position = position;
			// The old head becomes the successor, which is null when the bucket was empty.
			newBucket.Next = Buckets[pos];

			// Make the head of the list new
			Buckets[pos] = newBucket;
			

			return true;
		}

		/// <summary>
		/// Used to see how many matches there might be based on a key. There are at most 3 bytes left in the buffer.
		/// </summary>
		public bool FindMatch (ref byte[] key, ulong position, out ulong bestPosition, out ulong bestSize)
		{
			// Walks one chain, measuring each candidate's real forward match from position, and
			// keeps the first longest one; since different keys can share a bucket, a candidate
			// may match zero bytes, which is why callers also test bestSize.
			VCDiffHashBucket newBucket;
			ulong thisSize;

			ulong bufferLength = (ulong)WindowBuffer.Length;

			// With an empty bucket, or no candidate sharing even one byte, the method still
			// returns true with both outputs at 0.
			bestPosition = 0;
			bestSize = 0;

            uint count;

            // Starting at the top of the list, work backwards
            uint pos = Hash(ref key);
			newBucket = Buckets[pos];
			// At most MaxMatchCount entries are tried, so in a chain of 50 positions only the 20
			// most recently added are compared.
			for (count = 0; newBucket != null && count < MaxMatchCount; newBucket = newBucket.Next, count++) {
				// Find out how long it matches
				thisSize = CompareForward (position, newBucket.Position, bufferLength);

				// Save it if it's a new longest match
				if (thisSize > bestSize) {
					bestPosition = newBucket.Position;
					bestSize = thisSize;
				}

				// We've found a good enough match - don't keep looking.
				if (bestSize >= GoodEnoughMatchSize) {
					// A match of GoodEnoughMatchSize (256) bytes ends the search early even if
					// older entries might match longer.
					return true;
				}
			}
			return true;
		}

		/// <summary>
		/// Compares two byte arrays forward and see how many are the same
		/// </summary>
		private ulong CompareForward (ulong positionOne, ulong positionTwo, ulong bufferLength)
		{
			// Counts equal bytes until a mismatch or until positionOne reaches bufferLength;
			// candidates are always added before the current position, so positionTwo stays below
			// positionOne and the match may overlap it.
			ulong originalPositionOne = positionOne;

			while (positionOne < bufferLength && WindowBuffer[positionOne] == WindowBuffer[positionTwo]) {
				positionOne++; positionTwo++;
			}
			return positionOne - originalPositionOne;
		}

		/// <summary>
		/// Calculate the hash of a byte string
		/// </summary>
		private uint Hash (ref byte[] key)
		{
			// Multiply-by-33-and-add over all key bytes, wrapping at 32 bits, then modulo Size;
			// key {1,2,3,4} gives ((1*33+2)*33+3)*33+4 = 38218 before the modulo.
			uint hash = 0;
			uint count = (uint)key.Length;

			for (uint loop = 0; loop < count; loop++) {
				hash *= 33;
				hash += key[loop];
			}
			return hash % (uint)Size;
		}
	}

	/// <summary>
	/// A hash bucket. Note that there is nothing holding the data for this paritcular string. 
	/// It's known by its position in the current window.
	/// </summary>
	class VCDiffHashBucket
	{
		// The position in the window
		public ulong Position;

		// The next bucket in the list
		public VCDiffHashBucket Next;

		public VCDiffHashBucket ()
		{
		}
	}

	/// <summary>
	/// Working with VCDIFF headers
	/// </summary>
	public class VCDiffHeader
	{
		/// <summary>
		/// True if the header has a secondary compressor ID
		/// </summary>
		public bool HasSecondaryCompressor = false;

		/// <summary>
		/// True if the header has a new code table
		/// </summary>
		public bool HasCodeTable = false;

		/// <summary>
		/// The ID of the secondary compressor. Not implemented. 
		/// </summary>
		public byte SecondaryCompressor = 0;

		/// <summary>
		/// The length of the compressed code table. Not implemented.
		/// </summary>
		public ulong CodeTableLength = 0;

		/// <summary>
		/// The data for the compressed code table. Not implemented.
		/// </summary>
		public byte[] CodeTable;

		/// <summary>
		/// The text explaining a problem
		/// </summary>
		public string ErrorMessage = "no error";

		/// <summary>
		/// Reads a vcdiff header and puts the data into the fields in this class
		/// </summary>
		public bool Read (VCDiffAccessor headerAccessor)
		{
			// Reads four bytes as the three identification bytes plus a version byte, then the
			// header indicator, then the optional parts that the indicator announces.
			byte[] buffer;
			byte delta;

			// Read and check the first three bytes
			if (!headerAccessor.Read (out buffer, 4) || buffer[0] != VCDiffCodeTable.Byte0 || buffer[1] != VCDiffCodeTable.Byte1 || buffer[2] != VCDiffCodeTable.Byte2) {
				// A short read and a wrong identification byte both report the same message.
				ErrorMessage = "no vcdiff header found";
				return false;
			}

			// Check the version
			if (buffer[3] > (byte)0) {
				// Only version 0 is accepted; the message prints the version byte as a character.
				ErrorMessage = String.Format ("file version {0} unknown", (char)buffer[3]);
				return false;
			}

			// Read the header indictor byte
			if (!headerAccessor.Read (out delta)) {
				// The indicator byte always follows the four leading bytes, even when it declares
				// nothing.
				ErrorMessage = "file truncated before header indicator";
				return false;
			}

			// If it declares a secondary compressor, check it
			if ((delta & VCDiffCodeTable.Flags.DecompressorUsed) == VCDiffCodeTable.Flags.DecompressorUsed) {
				// Each flag is tested on its own bits, so both parts may be declared at once and
				// are then read in this order.
				HasSecondaryCompressor = true;
			}

			// And if it declares a new code table, note it for later
			if (((byte)delta & VCDiffCodeTable.Flags.CodeTableUsed) == VCDiffCodeTable.Flags.CodeTableUsed) {
				HasCodeTable = true;
			}

			// We don't know what to do with compressors
			if (HasSecondaryCompressor) {
				// The compressor id is one byte and is only stored in SecondaryCompressor.
				if (!headerAccessor.Read (out SecondaryCompressor)) {
					ErrorMessage = "file truncated before secondary compressor id";
				}
			}

			// Or with different code tables
			if (HasCodeTable) {
				// The table length comes first as a number, then exactly that many raw bytes are
				// read into CodeTable, which is only stored on this object.
				if (!headerAccessor.Read (out CodeTableLength)) {
					ErrorMessage = "file truncated before code table length";
					return false;
				}
				if (!headerAccessor.Read (out CodeTable, CodeTableLength)) {
					ErrorMessage = "file truncated before code table data";
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Write the data fields out as a single window
		/// </summary>
		public bool Write (VCDiffAccessor headerAccessor)
		{
			// Mirrors Read: identification and version bytes, indicator byte, then the optional id
			// and table, in the order Read expects them.
			byte[] buffer = new byte[4];
			byte delta = VCDiffCodeTable.Flags.Standard;

			// Write the version information
			buffer[0] = VCDiffCodeTable.Byte0;
			buffer[1] = VCDiffCodeTable.Byte1;
			buffer[2] = VCDiffCodeTable.Byte2;
			// Read rejects any version byte other than 0, so this value must stay readable by it.
			buffer[3] = VCDiffCodeTable.Version;
			headerAccessor.Write (buffer, 4);

			// We don't do secondary compression
			if (HasSecondaryCompressor) {
				// Flag values are added to the Standard indicator rather than OR-ed.
				delta += VCDiffCodeTable.Flags.DecompressorUsed;
			}

			// We don't do custom headers
			if (HasCodeTable) {
				delta += VCDiffCodeTable.Flags.CodeTableUsed;
			}

			// Write out the indicator byte
			headerAccessor.Write (delta);

			// The id is written only when its flag was set, matching the condition Read uses to
			// read it.
			if (HasSecondaryCompressor) {
				headerAccessor.Write (SecondaryCompressor);
			}

			if (HasCodeTable) {
				// Length then data, the same pair Read consumes when HasCodeTable is set.
				headerAccessor.Write (CodeTableLength);
				headerAccessor.Write (CodeTable, CodeTableLength);
			}

			// Results of the accessor writes are not checked, so this always returns true.
			return true;
		}
	}

	/// <summary>
	/// A few useful methods for working with encoded numbers
	/// </summary>
	public class VCDiffUtil
	{
		/// <summary>
		/// The maximum number of bytes in an encoded number
		/// </summary>
		public static uint EncodeMaxBytes = 5;

		/// <summary>
		/// Decode a number from a given buffer at a given position
		/// Returns false if the buffer isn't long enough
		/// </summary>
		public static bool DecodeNumber (byte[] dataBytes, ulong position, out ulong number, out uint dataLength)
		{
			// Big-endian base-128: each byte adds its low seven bits after shifting the total left
			// by seven, and decoding stops after a byte without MoreFlag.
			number = 0;
			dataLength = 0;

			do {
				// Check for truncation errors
				if (position + dataLength >= (ulong)dataBytes.Length || dataLength >= EncodeMaxBytes) {
					return false;
				}

				// A byte 1 carrying MoreFlag followed by a byte 44 gives (1<<7)+44 = 172 with
				// dataLength 2.
				number = (number << 7) + (ulong)(dataBytes[position + dataLength] & (byte)127);
				dataLength++;
			}
			
			// Keep going while the high bit of the current byte is set
			while ((dataBytes[position + dataLength - 1] & VCDiffCodeTable.MoreFlag) == VCDiffCodeTable.MoreFlag);
			return true;
		}

		/// <summary>
		/// Encode a number into a new array, seven bits a byte with the most significant first
		/// and MoreFlag on every byte but the last. Returns false if it needs more than
		/// EncodeMaxBytes bytes
		/// </summary>
		public static bool EncodeNumber (ulong number, out uint dataLength, out byte[] dataBytes)
		{
			// A five-byte array always fits a successful encoding; only its first dataLength bytes
			// are meaningful.
			dataBytes = new byte[EncodeMaxBytes];
			return EncodeNumber (number, out dataLength, dataBytes, 0);
		}

		/// <summary>
		/// Encode a number into a given buffer at a given position
		/// </summary>
		public static bool EncodeNumber (ulong number, out uint dataLength, byte[] dataBytes, ulong position)
		{
			// Counts seven-bit groups: 300 >> 7 = 2 adds one byte and 2 >> 7 = 0 stops, so 300
			// needs two bytes.
			dataLength = 1;
			for (ulong rest = number >> 7; rest > 0; rest >>= 7) {
				dataLength++;
			}
			// Values of 2^35 or more would need six bytes and are refused with dataLength 0 and
			// nothing written.
			if (dataLength > EncodeMaxBytes) {
				dataLength = 0;
				return false;
			}

			// Fill from the last byte backwards, the low seven bits first
			for (uint loop = dataLength; loop > 0; loop--) {
				byte data = (byte)(number & 127);
				if (loop < dataLength) {
					data |= VCDiffCodeTable.MoreFlag;
				}
				// The caller must leave dataLength bytes free from position, or the array index
				// throws.
				dataBytes[position + loop - 1] = data;
				number >>= 7;
			}
			return true;
		}
	}

	/// <summary>
	/// A VCDIFF window data structure that can load and write with VCDIFF files.
	/// </summary>
	public class VCDiffWindow
	{
		/// <summary>
		/// True if the window uses data from the original
		/// </summary>
		public bool UsesSource = false;

		/// <summary>
		/// True if it uses data from the target
		/// </summary>
		public bool UsesTarget = false;

		/// <summary>
		/// Size of the window inf the original
		/// </summary>
		public ulong SourceSize = 0;

		/// <summary>
		/// Position of the start of the window in the original
		/// </summary>
		public ulong SourcePosition = 0;

		/// <summary>
		/// Length of the encoded delta
		/// </summary>
		public ulong DeltaLength = 0;

		/// <summary>
		/// Total size of the encoded target window 
		/// </summary>
		public ulong TargetWinSize = 0;

		/// <summary>
		/// True if it has data to copy (mostly just strings of zeros)
		/// </summary>
		public bool HasAddRun = false;

		/// <summary>
		/// True if it has instructions
		/// </summary>
		public bool HasInstr = false;

		/// <summary>
		/// True if it has copied addresses to copy from
		/// </summary>
		public bool HasCopyAddr = false;

		/// <summary>
		/// Length of the add/run section
		/// </summary>
		public ulong AddRunLength = 0;

		/// <summary>
		/// Length of the instructions section
		/// </summary>
		public ulong InstrLength = 0;

		/// <summary>
		/// Length of the copy addresses section
		/// </summary>
		public ulong CopyAddrLength = 0;

		/// <summary>
		/// The add/run section
		/// </summary>
		public byte[] AddRunData;

		/// <summary>
		/// The instructions section
		/// </summary>
		public byte[] InstrData;

		/// <summary>
		/// The copy addresses section
		/// </summary>
		public byte[] CopyAddrData;

		/// <summary>
		/// The explanation of a problem
		/// </summary>
		public string ErrorMessage = "no error";

		/// <summary>
		/// Read the size of the next window without actually doing any work
		/// </summary>
		public static bool ReadSize (VCDiffAccessor windowAccessor, out ulong size)
		{
			// Parses only the window fields needed for its size and then seeks past the rest, so
			// no section data is loaded.
			size = 0;
			byte delta;
			ulong sourceSize, sourcePosition, deltaLength;

			// When no indicator byte can be read, it returns true with size 0.
			if (!windowAccessor.Read (out delta)) {
				// We've made it to the end, so we're okay
				return true;
			}

			// Read the source positions, if needed
			if ((byte)(delta & VCDiffCodeTable.Flags.WindowSources.CopySource) == VCDiffCodeTable.Flags.WindowSources.CopySource || (byte)(delta & VCDiffCodeTable.Flags.WindowSources.CopyTarget) == VCDiffCodeTable.Flags.WindowSources.CopyTarget) {
				// The source size and position fields are present if either the source or the
				// target flag is set, so both must be consumed to reach the delta length.
				if (!windowAccessor.Read (out sourceSize)) {
					return false;
				}
				if (!windowAccessor.Read (out sourcePosition)) {
					return false;
				}
			}

			// Read the delta information
			if (!windowAccessor.Read (out deltaLength)) {
				return false;
			}

			// The delta length counts every byte that follows it, from the window size on
			ulong deltaStart = windowAccessor.GetPosition ();

			// Read the window size
			if (!windowAccessor.Read (out size)) {
				return false;
			}

			// Check the header indicator
			byte headerIndicator;
			if (!windowAccessor.Read (out headerIndicator)) {
				return false;
			}

			// Skip ahead to the next window
			windowAccessor.Seek (deltaStart + deltaLength, System.IO.SeekOrigin.Begin);
			return true;
		}

		/// <summary>
		/// Read a delta window, store the information and set the filepointer to the start of the next window. Return false on an unrecoverable error
		/// </summary>
		public bool Read (VCDiffAccessor windowAccessor, out ulong size, out bool reset)
		{
			// Outputs start at 0 and false, so a true return with size 0 and no reset means the
			// input ended.
			size = 0;
			reset = false;
			byte delta;

			// See if there's data to read
			if (!windowAccessor.Read (out delta)) {
				// We've made it to the end, so we're okay
				return true;
			}

			// See if we're actually reading a new header, not a window
			if ((byte)(delta & VCDiffCodeTable.Byte0) == VCDiffCodeTable.Byte0) {
				// Subtract one to get back on top of the port of the file we mistakenly read
				windowAccessor.Seek (windowAccessor.GetPosition () - 1, System.IO.SeekOrigin.Begin);

				// The check is a bit mask: any indicator holding all the bits of Byte0 is treated
				// as the start of a new header, and the accessor is stepped back so the header
				// reader sees that byte.
				reset = true;
				return true;
			}

			// See if we're allowed to use the source window
			if ((byte)(delta & VCDiffCodeTable.Flags.WindowSources.CopySource) == VCDiffCodeTable.Flags.WindowSources.CopySource) {
				// These flags, like the section flags below, are only ever set by Read and never
				// cleared.
				UsesSource = true;
			}

			// Or the target window
			if ((byte)(delta & VCDiffCodeTable.Flags.WindowSources.CopyTarget) == VCDiffCodeTable.Flags.WindowSources.CopyTarget) {
				UsesTarget = true;
			}

			// Now read the source data, if we need to
			if (UsesSource || UsesTarget) {
				// Both numbers are read whenever either flag is set, in the same order Write emits
				// them.
				if (!windowAccessor.Read (out SourceSize)) {
					ErrorMessage = "file truncated before source size";
					return false;
				}
				if (!windowAccessor.Read (out SourcePosition)) {
					ErrorMessage = "file truncated before source position";
					return false;
				}
			}

			// Read the delta length
			if (!windowAccessor.Read (out DeltaLength)) {
				// The accessor's own message and the partly read value are included.
				ErrorMessage = String.Format ("could not read delta length: {0} {1}", windowAccessor.ErrorMessage, DeltaLength);
				return false;
			}

			// Read the target window size
			if (!windowAccessor.Read (out TargetWinSize)) {
				ErrorMessage = "file truncated before target window size";
				return false;
			}

			// Read the delta indicator
			byte headerIndicator = 0;
			if (!windowAccessor.Read (out headerIndicator)) {
				ErrorMessage = "file truncated before delta indicator";
				return false;
			}
			// The three section flags come from separate bits of one delta indicator byte.
			if ((byte)(headerIndicator & VCDiffCodeTable.Flags.HasAddRun) == VCDiffCodeTable.Flags.HasAddRun) {
				HasAddRun = true;
			}
			if ((byte)(headerIndicator & VCDiffCodeTable.Flags.HasInstr) == VCDiffCodeTable.Flags.HasInstr) {
				HasInstr = true;
			}
			if ((byte)(headerIndicator & VCDiffCodeTable.Flags.HasCopyAddr) == VCDiffCodeTable.Flags.HasCopyAddr) {
				HasCopyAddr = true;
			}

			// Read the sizes for each of the three compressed sections... Not that we use two of them
			if (!windowAccessor.Read (out AddRunLength)) {
				// All three lengths are read whether or not their flags are set.
				ErrorMessage = "file truncated before add/run length";
				return false;
			}
			if (!windowAccessor.Read (out InstrLength)) {
				ErrorMessage = "file truncated before instruction length";
				return false;
			}
			if (!windowAccessor.Read (out CopyAddrLength)) {
				ErrorMessage = "file truncated before copy addr length";
				return false;
			}

			// Save the compressed section streams, these are what we actually use
			if (AddRunLength > 0) {
				// Sections with length 0 are not read, so their arrays stay as they were, null on
				// a new window.
				if (!windowAccessor.Read (out AddRunData, AddRunLength)) {
					ErrorMessage = "file truncated before add/run data completed";
					return false;
				}
			}

			if (InstrLength > 0) {
				if (!windowAccessor.Read (out InstrData, InstrLength)) {
					ErrorMessage = "file truncated before instr/sizes section completed";
					return false;
				}
			}

			if (CopyAddrLength > 0) {
				if (!windowAccessor.Read (out CopyAddrData, CopyAddrLength)) {
					ErrorMessage = "file truncated before copy addr section completed";
					return false;
				}
			}

			// We're all done - we made it through basically a whole window
			size = TargetWinSize;
			// The size handed back is the target window size, the number of bytes this window
			// produces.
			return true;
		}

		/// <summary>
		/// Write the data fields for this window to a file and then move on to the next one
		/// </summary>
		public bool Write (VCDiffAccessor windowAccessor)
		{
			// Emits fields in exactly the order Read consumes them; DeltaLength is written as
			// stored and is not recomputed here.
			byte headerIndicator = 0;
			byte deltaIndicator = 0;

			if (UsesSource) {
				// Source and target flags are added into one indicator byte, the bits Read and
				// ReadSize test.
				headerIndicator += VCDiffCodeTable.Flags.WindowSources.CopySource;
			}
			if (UsesTarget) {
				headerIndicator += VCDiffCodeTable.Flags.WindowSources.CopyTarget;
			}

			windowAccessor.Write (headerIndicator);

			if (UsesSource || UsesTarget) {
				// Source size and position are written under the same condition Read uses.
				windowAccessor.Write (SourceSize);
				windowAccessor.Write (SourcePosition);
			}

			windowAccessor.Write (DeltaLength);
			windowAccessor.Write (TargetWinSize);

			if (HasAddRun) {
				// Section flags go into their own indicator byte after the two sizes.
				deltaIndicator += VCDiffCodeTable.Flags.HasAddRun;
			}
			if (HasInstr) {
				deltaIndicator += VCDiffCodeTable.Flags.HasInstr;
			}
			if (HasCopyAddr) {
				deltaIndicator += VCDiffCodeTable.Flags.HasCopyAddr;
			}
			windowAccessor.Write (deltaIndicator);

			// Write the section sizes
			windowAccessor.Write (AddRunLength);
			windowAccessor.Write (InstrLength);
			windowAccessor.Write (CopyAddrLength);

			// Write the sections
			if (AddRunLength > 0) {
				// Each section is written only when its length is non-zero, which matches Read
				// skipping zero-length sections.
				windowAccessor.Write (AddRunData, AddRunLength);
			}
			if (InstrLength > 0) {
				windowAccessor.Write (InstrData, InstrLength);
			}
			if (CopyAddrLength > 0) {
				windowAccessor.Write (CopyAddrData, CopyAddrLength);
			}

			// Accessor results are ignored, so this always returns true.
			return true;
		}
	}

	/// <summary>
	/// Decodes a window
	/// </summary>
	class VCDiffWindowDecoder
	{
		// The window data for the current window
		private VCDiffWindow Window;

		// The code table for the entire document
		private VCDiffCodeTable CodeTable;

		// The file accessors for the delta, target and source
		private VCDiffAccessor DeltaAccessor;
		private VCDiffAccessor TargetAccessor;
		private VCDiffAccessor SourceAccessor;

		
		// The buffer holding the original data followed by the decoded target data
		private byte[] WindowBuffer;

		// A pointer in the just the instructions memory space for this window
		private ulong InstrPointer = 0;

		// A pointer in just the copy addresses memory space
		private ulong CopyAddrPointer = 0;

		// A pointer in just the add/run memory space
		private ulong AddRunPointer = 0;

		// The position of the window in the target
		private ulong TargetWindowPosition = 0;

		// A position in just the window buffer
		private ulong BufferPointer = 0;

		// The explanation of a problem
		public string ErrorMessage = "no error";
		/// <summary>
		/// When set, Apply skips the running checksum.
		/// </summary>
		private bool _turnoffCRC = false;

		/// <summary>
		/// Each decoder builds its own VCDiffCodeTable, so its address cache receives only this
		/// decoder's copies.
		/// </summary>
		public VCDiffWindowDecoder (VCDiffWindow window, VCDiffAccessor deltaAccessor, VCDiffAccessor targetAccessor, VCDiffAccessor sourceAccessor)
		{
			Window = window;
			DeltaAccessor = deltaAccessor;
			TargetAccessor = targetAccessor;
			SourceAccessor = sourceAccessor;
			CodeTable = new VCDiffCodeTable ();
		}

		/// <summary>
		/// Has effect only if called before Apply; targetCRC is then left unchanged.
		/// </summary>
		public void TurnOffRunningCRC()
		{
			_turnoffCRC = true;
		}

		/// <summary>
		/// Decode the instructions
		/// </summary>
		public bool Apply (ref uint targetCRC)
		{

			// Apply loads the prefix, replays every instruction pair into the buffer tail, folds
			// the tail into the running checksum and writes it to the target.
			TargetWindowPosition = TargetAccessor.GetPosition ();

			// Read the original data to be used
			if (!InitWindowBuffer ()) {
				return false;
			}

			// Process instructions
			InstrPointer = 0;

			ulong instructionsCounter = 0;

			// InstrPointer advances past each code byte and any size bytes, so the loop ends once
			// all instruction data is used; with InstrLength 0 nothing runs.
			while (InstrPointer < Window.InstrLength) {
				// Decode the instruction
				byte data = Window.InstrData[InstrPointer++];
				// One code byte selects two (type, size, mode) triples from the code table, and
				// the second may be a no-op.
				byte type1 = CodeTable.Type1[data];
				ulong size1 = CodeTable.Size1[data];
				byte mode1 = CodeTable.Mode1[data];
				byte type2 = CodeTable.Type2[data];
				ulong size2 = CodeTable.Size2[data];
				byte mode2 = CodeTable.Mode2[data];

				// Check to see if we need to read a multi-byte size for the first instruction
				if (type1 != VCDiffCodeTable.BaseNoop && size1 == 0) {
					uint length;

					// A code byte with size1 0 followed by the two-byte encoding of 300 sets size1
					// to 300 and moves InstrPointer on by 2.
					if (!VCDiffUtil.DecodeNumber (Window.InstrData, InstrPointer, out size1, out length)) {
						ErrorMessage = "instruction/size data truncated during window application";
						return false;
					}
					InstrPointer += length;
				}

				// Check to see if we need to read a multi-byte size for the second instruction
				// this window one of those times that reading a number modifies the pointer, the length, and the number
				if (type2 != VCDiffCodeTable.BaseNoop && size2 == 0) {
					uint length;

					if (!VCDiffUtil.DecodeNumber (Window.InstrData, InstrPointer, out size2, out length)) {
						ErrorMessage = "instruction/size data truncated during window application";
						return false;
					}
					Console.Write ("read size from pointer {0} length={2} value={1} [2]\n", InstrPointer, size2, length);
					InstrPointer += length;
				}

				// Run the first instruction
				if (!ApplyInstruction (type1, size1, mode1)) {
					return false;
				}

				// Run the second instruction, if there is one
				if (!ApplyInstruction (type2, size2, mode2)) {
					return false;
				}

				instructionsCounter++;
			}

			// Get the running CRC...
			if (!_turnoffCRC) {
				// Only the target part of the buffer, from SourceSize for TargetWinSize bytes,
				// feeds the checksum carried by ref across windows.
				VCDiff.CRCEngine.Compute (WindowBuffer, Window.SourceSize, Window.TargetWinSize, ref targetCRC);
			}

			// Write the data back into the file, perhaps with a checksum...
			if (!WriteWindowBuffer ()) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Read the original data and initialize the WindowBuffer with the base or source data
		/// </summary>
		private bool InitWindowBuffer ()
		{
			// Buffer layout is prefix then target, so copy addresses below SourceSize point into
			// the prefix and higher ones into bytes decoded in this window.
			ulong windowPosition = Window.SourcePosition;

			// Check for a source, but only if it's supposed to have one
			VCDiffAccessor accessor;
			ulong targetSavePosition = 0;
			if (Window.UsesSource) {
				accessor = SourceAccessor;
				// A source accessor is required only when the window declares UsesSource.
				if (SourceAccessor == null) {
					ErrorMessage = "window encoded with source but no source file specified";
					return false;
				}
			} else {
				accessor = TargetAccessor;
				// Without a source, the prefix comes from target output already written, so the
				// write position is saved before seeking back to read it.
				targetSavePosition = accessor.GetPosition ();
			}

			// For SourceSize 2048 and TargetWinSize 8192 the buffer holds 10240 bytes and decoding
			// starts at offset 2048.
			WindowBuffer = new byte[Window.SourceSize + Window.TargetWinSize];

			if (Window.SourceSize > 0) {
				// Read from the index in the file specified in the window
				accessor.Seek (windowPosition, System.IO.SeekOrigin.Begin);
				// Exactly SourceSize bytes are read into the start of the buffer.
				if (!accessor.Read (ref WindowBuffer, 0, Window.SourceSize)) {
					ErrorMessage = accessor.ErrorMessage;
					return false;
				}
				// Restore the position of the target file... 
				if (!Window.UsesSource) {
					// Returning to the saved position makes WriteWindowBuffer append after earlier
					// output rather than overwrite the prefix.
					accessor.Seek (targetSavePosition, System.IO.SeekOrigin.Begin);
				}

				// We've added the original data, so start writing at its end
				BufferPointer = Window.SourceSize;
			}

			// With SourceSize 0 BufferPointer keeps its current value, which is 0 on a new
			// decoder.
			return true;
		}

		/// <summary>
		/// Write the window buffer with its updates from this file
		/// </summary>
		private bool WriteWindowBuffer ()
		{
			// Writes only the decoded target part at the accessor's current position; the prefix
			// is never written again.
			TargetAccessor.Write (WindowBuffer, Window.SourceSize, Window.TargetWinSize);

			return true;
		}

		/// <summary>
		/// Run a single instruction
		/// Ok, so we decode the instuctions here and actually add the data here
		/// </summary>
		private bool ApplyInstruction (byte type, ulong size, byte mode)
		{
			// Type values come from the code table lookups in Apply; a no-op slot does nothing.
			switch (type) {
				case VCDiffCodeTable.BaseNoop:
					return true;
				case VCDiffCodeTable.BaseAdd:
					return ApplyAddInstruction (size);
				case VCDiffCodeTable.BaseRun:
					return ApplyRunInstruction (size);
				case VCDiffCodeTable.BaseCopy:
					return ApplyCopyInstruction (size, mode);
			}
			// Any other type stops decoding with an error.
			ErrorMessage = "unknown instruction type";
			return false;
		}


		/// <summary>
		/// Run a run instruction
		/// </summary>
		private bool ApplyRunInstruction (ulong size)
		{
			// A run uses one add/run byte whatever its size, so only one byte needs to remain.
			if (AddRunPointer + 1 > Window.AddRunLength) {
				ErrorMessage = String.Format ("out of add/run data (ptr={0}, size={1}, len={2})", AddRunPointer, size, Window.AddRunLength);

				return false;
			}

			// Get the next character to copy
			byte thisCharacter = Window.AddRunData[AddRunPointer++];

			// Copy it into the target data
			for (ulong loop = 0; loop < size; loop++) {
				// Size 10 with byte 0 writes ten zero bytes and moves AddRunPointer on by one.
				WindowBuffer[BufferPointer++] = thisCharacter;
			}

			return true;
		}

		/// <summary>
		/// Run an add instruction
		/// </summary>
		private bool ApplyAddInstruction (ulong size)
		{
			// An add needs size unread bytes: with the pointer at 5 and size 3, length 8 passes
			// and length 7 fails.
			if (AddRunPointer + size > Window.AddRunLength) {
				ErrorMessage = String.Format ("out of add/run data (ptr={0}, size={1}, datalength={2})", AddRunPointer, size, Window.AddRunLength);

				return false;
			}

			// Copy all of the characters we're going to add
			for (ulong loop = 0; loop < size; loop++) {
				WindowBuffer[BufferPointer++] = Window.AddRunData[AddRunPointer + loop];
			}
			// The pointer moves only after all bytes are copied.
			AddRunPointer += size;
			return true;
		}

		/// <summary>
		/// Run a copy instruction
		/// </summary>
		private bool ApplyCopyInstruction (ulong size, byte mode)
		{
			// First reads the encoded address, then turns it into an absolute buffer position by
			// mode, updates the cache, and copies.
			ulong copyPosition = 0;
			uint length;

			// Check the various ways that this can be implemented.
			if (mode == VCDiffCodeTable.Copy.ModeSelf || mode == VCDiffCodeTable.Copy.ModeHere || mode - 2 < CodeTable.NearSize) {
				// Decode the copy position from the address cache
				if (!VCDiffUtil.DecodeNumber (Window.CopyAddrData, CopyAddrPointer, out copyPosition, out length)) {
					ErrorMessage = "copy address data truncated in window application";
					return false;
				}
				// Self, here and near modes store their address as a multi-byte number in the copy
				// address section.
				CopyAddrPointer += length;
			} else if (mode - CodeTable.NearSize - 2 < CodeTable.SameSize) {
				// Read a byte and we're done
				copyPosition = Window.CopyAddrData[CopyAddrPointer++];
			}

			// Compute the absolute address from the mode and store
			if (mode != VCDiffCodeTable.Copy.ModeSelf) {
				if (mode == VCDiffCodeTable.Copy.ModeHere) {
					// Here mode stores a backward distance: BufferPointer 5000 and value 120 give
					// position 4880.
					copyPosition = BufferPointer - copyPosition;
				} else {
					// Near modes count from 2, so mode - 2 is the slot in the Near table whose
					// value is added to the decoded offset.
					long nearModeLookup = mode - 2;
					ulong nearLookup = (ulong)nearModeLookup;
					if ((ulong)nearModeLookup >= 0 && nearLookup < CodeTable.NearSize) {
						copyPosition += CodeTable.Near[nearLookup];
					} else {
						ulong sameLookup = mode - CodeTable.NearSize - 2;
						ulong sameModeLookup = sameLookup;
						if (sameLookup >= 0 && sameModeLookup < CodeTable.SameSize) {
							// Same entries sit in blocks of 256 per same-mode, so same index 1
							// with address byte 17 reads entry 273.
							copyPosition = CodeTable.Same[sameModeLookup * 256 + copyPosition];
						} else {
							ErrorMessage = "unknown copy mode number";
							return false;
						}
					}
				}
			}

			// Update the address cache
			CodeTable.UpdateCache (copyPosition);

			// Decode the string at the position we located and add it to the compressed data
			for (ulong loop = 0; loop < size; loop++) {
				// Byte-by-byte copying lets a source range overlap the output: a position of
				// BufferPointer - 1 with size 5 repeats the last byte five times.
				WindowBuffer[BufferPointer++] = WindowBuffer[copyPosition + loop];
			}

			return true;
		}

		/// <summary>
		/// Prints a buffer slice with carriage returns, line feeds and non-printable bytes shown as
		/// escapes.
		/// </summary>
		private void DebugWrite (byte[] buffer, ulong position, ulong size)
		{
			Console.Write ("  --> '");
			for (ulong i=0; i<size; i++) {
				if (buffer[position + i] == 0x0d) {
					Console.Write ("\\r");
				} else if (buffer[position + i] == 0x0a) {
					Console.Write ("\\n");
				} else if (buffer[position + i] < 32 || buffer[position + i] > 126) {
					Console.Write ("\\{0}", buffer[position + i]);
				} else {
					Console.Write ("{0}", (char)buffer[position + i]);
				}
			}
			Console.Write ("'\n");
		}
	}

	/// <summary>
	/// Takes a window of data and encodes it in VCDIFF format. Note that each window contains at most 8k of target data
	/// to keep the compressed data offset smalish.
	/// </summary>
	public class VCDiffWindowEncoder
	{
		/// <summary>
		/// Makes for nice 14 bit, up to 16k-1
		/// </summary>
		public const ulong TargetWindowSize = 8192;

		/// <summary>
		/// Amount of original data to hash at one time
		/// </summary>
		public const ulong SourcePadding = 2048;

		/// <summary>
		/// We only work on a maximum of 4 byte strings
		/// </summary>
		public const ulong KeySize = 4;

		/// <summary>
		/// The data for the current window
		/// </summary>
		private VCDiffWindow Window;

		/// <summary>
		/// The code table for the entire document
		/// </summary>
		private VCDiffCodeTable CodeTable;

		/// <summary>
		/// The file accessors for the delta, target and source
		/// </summary>
		private VCDiffAccessor DeltaAccessor;
		private VCDiffAccessor TargetAccessor;
		private VCDiffAccessor SourceAccessor;

		/// <summary>
		/// The buffer for the window data
		/// </summary>
		private byte[] WindowBuffer;

		/// <summary>
		/// The hash of 4 byte strings in this buffer
		/// </summary>
		private VCDiffHash WindowHash;

		/// <summary>
		/// The explanation of a problem
		/// </summary>
		public string ErrorMessage = "no error";

		/// <summary>
		/// The position of the last instruction written into the instruction data
		/// </summary>
		private ulong LastInstructionPointer = 0;

		/// <summary>
		/// Creates a new window encoder. Note that you need to call Create() to actually compress a window.
		/// </summary>
		public VCDiffWindowEncoder (VCDiffWindow window, VCDiffAccessor deltaAccessor, VCDiffAccessor targetAccessor, VCDiffAccessor sourceAccessor)
		{
			// The encoder owns its own VCDiffCodeTable, so its cache sees only this encoder's
			// copies.
			Window = window;
			DeltaAccessor = deltaAccessor;
			TargetAccessor = targetAccessor;
			SourceAccessor = sourceAccessor;
			CodeTable = new VCDiffCodeTable ();
		}

		/// <summary>
		/// Create a compressed window of the new data - 8k max, or anything left at the end of the target
		/// </summary>
		public bool Create (ulong targetPosition, out ulong targetSize)
		{
			// A targetSize of 0 with a true result means the target has been fully consumed.
			targetSize = 0;

			// See if we've already processed the entire target
			if (targetPosition >= TargetAccessor.GetLength ()) {
				return true;
			}

			// Check for the end of the file... Otherwise it's just 8k
			Window.TargetWinSize = TargetAccessor.GetLength () - targetPosition < TargetWindowSize ? TargetAccessor.GetLength () - targetPosition : TargetWindowSize;

			// We've only got a source if we've specified one!
			VCDiffAccessor accessor;
			// The window size is the smaller of what remains and 8192, for example 20000 bytes at
			// position 16384 give 3616.
			if (SourceAccessor != null) {
				// Get the data that we're treating as the source for this window
				if (SourcePadding > targetPosition) {
					// The prefix starts 2048 bytes before targetPosition, clamped at 0 near the
					// start of the file.
					Window.SourcePosition = 0;
				} else if (targetPosition - SourcePadding > (ulong)SourceAccessor.GetLength ()) {
					// There's no way to read past the end of the file, so we back off if needed...
					if ((ulong)SourceAccessor.GetLength () >= SourcePadding) {
						// When the target has moved past the source end, the last 2048 source
						// bytes are used, or the whole source if it is shorter.
						Window.SourcePosition = (ulong)SourceAccessor.GetLength () - SourcePadding;
					} else {
						Window.SourcePosition = 0;
					}
				} else {
					// For targetPosition 10000 and a 100000-byte source the prefix starts at 7952
					// and holds 8192+4096 = 12288 bytes; with a 9000-byte source it holds only
					// 1048.
					Window.SourcePosition = targetPosition - SourcePadding;
				}

				// Now read the data at that position... But only do it if we're going past the end of the file
				Window.SourceSize = Window.SourcePosition + Window.TargetWinSize + 4096 > (ulong)SourceAccessor.GetLength () ? (ulong)SourceAccessor.GetLength () - Window.SourcePosition : Window.TargetWinSize + 4096;

				// Set up a few bits - but only to say we're using this stuff. Not that we needed to say that...
				Window.UsesSource = ((Window.SourcePosition == 0 && Window.SourceSize == 0) ? false : true);

				// Use the data from the source encoding
				accessor = SourceAccessor;
			} else {

				// We don't have a source file to use, we're only using the target...
				if (SourcePadding < targetPosition) {
					// Without a source, the 2048 target bytes before the window act as prefix, but
					// only when targetPosition is above 2048; exactly 2048 gives no prefix.
					Window.SourcePosition = targetPosition - SourcePadding;
					Window.SourceSize = SourcePadding;
					Window.UsesTarget = true;
				} else {
					Window.UsesTarget = false;
				}

				// Use the data from the target...
				accessor = TargetAccessor;
			}

			// Read the original data and add it to the encoder's state
			if (!InitWindowBuffer (accessor, targetPosition)) {
				// The buffer must hold prefix and target before any matching runs.
				return false;
			}

			// Do the compression
			if (!ProcessWindowBuffer ()) {
				return false;
			}

			// The caller advances its target position by this amount for the next window.
			targetSize = Window.TargetWinSize;

			return true;
		}

		/// <summary>
		/// Fill the window buffer with the base or source data. Note that this is uncompressed at this point
		/// </summary>
		private bool InitWindowBuffer (VCDiffAccessor sourceAccessor, ulong targetPosition)
		{
			// Same layout as the decoder: prefix first, target second, so positions found here are
			// the positions the decoder uses.
			WindowBuffer = new byte[Window.SourceSize + Window.TargetWinSize];

			if (Window.UsesSource || Window.UsesTarget) {
				// Read from the index in the file specified in the window
				sourceAccessor.Seek (Window.SourcePosition, System.IO.SeekOrigin.Begin);
				// The prefix is read only when a flag says one is used.
				if (!sourceAccessor.Read (ref WindowBuffer, 0, Window.SourceSize)) {
					ErrorMessage = sourceAccessor.ErrorMessage;
					return false;
				}
			}
			// Read from the index in the file specified in the window
			TargetAccessor.Seek (targetPosition, System.IO.SeekOrigin.Begin);
			// The target bytes go right after the prefix, at offset SourceSize.
			if (!TargetAccessor.Read (ref WindowBuffer, Window.SourceSize, Window.TargetWinSize)) {
				ErrorMessage = TargetAccessor.ErrorMessage;
				return false;
			}

			// Make a new hash table made of positions in the window
			WindowHash = new VCDiffHash (ref WindowBuffer);

			// Give some space for all of the compressed sections. Should not overflow - worst case scenarios
			// have 5 bytes per encoded byte in the memory section
			Window.AddRunData = new byte[Window.TargetWinSize * 2];
			// Each section gets room proportional to the target window: twice its size for add/run
			// and instructions, four times for copy addresses.
			Window.InstrData = new byte[Window.TargetWinSize * 2];
			Window.CopyAddrData = new byte[Window.TargetWinSize * 4];

			return true;
		}

		/// <summary>
		/// Compress the target window data that's in the buffer
		/// </summary>
		private bool ProcessWindowBuffer ()
		{
			// A pending literal run is tracked by lastByteHasDifference and lastByteStart; its
			// bytes go to add/run data at once, but its Add instruction is written only when a
			// run, a copy or the tail follows.
			bool lastByteHasDifference = false;
			ulong lastByteStart = 0;
			byte[] key = new byte[KeySize];
			uint loop;
			ulong bestPosition, bestSize;

			// Get the size - will probably speed things up a little
			ulong totalLength = (ulong)WindowBuffer.Length;

			// Start at the beginning of the buffer...
			ulong bufferPosition = 0;

			// Start compressing as long as there's data - four bytes at a time
			while (bufferPosition < totalLength) {

				// Only 3 or fewer bytes left - can't be compressed, so just add them...
				if (totalLength - bufferPosition < KeySize) {
					// Make sure we get the last few bytes of the original data...
					if (bufferPosition < Window.SourceSize) {
						// When under four bytes remain and the position is still in the prefix, it
						// jumps to the target start so no prefix byte is emitted.
						bufferPosition = Window.SourceSize;
					}

					// Add what's left to the add/run buffer...
					for (ulong position = bufferPosition; position < totalLength; position++) {
						// Trailing bytes are appended as literals, for example a 10240-byte buffer
						// at 10238 adds 2 bytes.
						Window.AddRunData[Window.AddRunLength++] = WindowBuffer[position];
						Window.DeltaLength++;
					}

					// Write the add instruction
					ulong writeAmount = lastByteHasDifference ? totalLength - lastByteStart : totalLength - bufferPosition;
					// The final Add covers the pending literals too, so literals starting at 10230
					// yield one Add of 10 rather than 2.
					if (!WriteInstruction (VCDiffCodeTable.Type.Add, writeAmount, 0)) {
						return false;
					}

					// We're all done at this point - we've used all the data - quit...
					break;
				}

				// Copy out a set of bytes so we can use them to search for matches
				for (loop = 0; loop < KeySize; loop++) {
					// The key is the four bytes at bufferPosition; prefix positions are only
					// hashed, one byte at a time, so target bytes can later copy from any prefix
					// offset.
					key[loop] = WindowBuffer[bufferPosition + loop];
				}

				// If we're still integrating the source, we may as well just copy it in
				if (bufferPosition < Window.SourceSize) {
					// Update the hash table to account for the text we just added
					WindowHash.Add (ref key, bufferPosition);

					// Move on to the next container
					bufferPosition++;

					// A string of identical bytes can be handled specially as a run
				} else if (key[0] == key[1] && key[1] == key[2] && key[2] == key[3]) {
					// Four equal bytes start a run; pending literals are flushed first so the Add
					// precedes the Run, the same order as their bytes in the add/run data.
					ulong loopSize = KeySize;

					// If we have an add instruction pending, we need to put it in before we do our run instruction.
					if (lastByteHasDifference) {
						lastByteHasDifference = false;
						if (!WriteInstruction (VCDiffCodeTable.Type.Add, bufferPosition - lastByteStart, 0)) {
							return false;
						}
					}

					// Count up the repeated bytes
					while (bufferPosition + loopSize < totalLength && WindowBuffer[bufferPosition + loopSize] == key[0]) {
						// The run grows while bytes equal the first, so "AAAAAAB" gives size 6 and
						// a single stored 'A'; run positions are not hashed.
						loopSize++;
					}

					// Add the right run instruction
					if (!WriteInstruction (VCDiffCodeTable.Type.Run, loopSize, 0)) {
						return false;
					}

					// Add the run data
					Window.AddRunData[Window.AddRunLength++] = key[0];
					// Every byte placed in a section also adds one to DeltaLength.
					Window.DeltaLength++;

					// We need to skip the appropriate number of bytes...
					bufferPosition += loopSize;

					// Try to find the current contents of key in our set of hashes
				} else if (WindowHash.FindMatch (ref key, bufferPosition, out bestPosition, out bestSize) && bestSize >= KeySize) {
					// Copies need a match of at least four bytes; only the match start is hashed,
					// and the scan then jumps over the whole match.
					ulong addrPosition = bestPosition;
					byte mode = 0;

					// Check for an add that needs to be inserted first since we're using a string
					if (lastByteHasDifference) {
						lastByteHasDifference = false;

						// Write the add instruction
						if (!WriteInstruction (VCDiffCodeTable.Type.Add, bufferPosition - lastByteStart, 0)) {
							return false;
						}
					}

					// We found a match, so see if we can encode it nicely
					if (!CodeTable.CheckCache (bestPosition, out mode, out addrPosition)) {
						// We should pick one method or another since we don't want super long jumps around in a file
						if (bufferPosition - bestPosition < bestPosition) {
							// Without a cache hit the shorter form wins: at 9000 with a match at
							// 8500 the distance 500 is smaller, so Here stores 500, while a match
							// at 100 uses Self with 100.
							mode = VCDiffCodeTable.Copy.ModeHere;
							addrPosition = bufferPosition - bestPosition;
						} else {
							mode = VCDiffCodeTable.Copy.ModeSelf;
							addrPosition = bestPosition;
						}
					}

					// Write the copy instructions
					if (!WriteInstruction (VCDiffCodeTable.Type.Copy, bestSize, mode)) {
						return false;
					}

					// Add the new copy address to the address data... only if we need to
					if (mode < CodeTable.NearSize + VCDiffCodeTable.Copy.ModeNear) {
						// Compress and store the address
						VCDiffUtil.EncodeNumber (addrPosition, out loop, Window.CopyAddrData, Window.CopyAddrLength);
						// Modes below NearSize + ModeNear get a multi-byte address, the same split
						// the decoder uses; loop receives the encoded length.
						Window.CopyAddrLength += loop;
						Window.DeltaLength += loop;
					} else {
						// Same-mode addresses take one byte; the cast keeps only the low eight
						// bits.
						Window.CopyAddrData[Window.CopyAddrLength++] = (byte)addrPosition;
						Window.DeltaLength++;
					}

					// Update the cache with the address and position...
					CodeTable.UpdateCache (bestPosition);

					// Update the hash table...
					WindowHash.Add (ref key, bufferPosition);

					// Skip ahead...
					bufferPosition += bestSize;

					// If we can't find anything, add it to pending instruction, save it for later
				} else {
					// Update the hash table first
					WindowHash.Add (ref key, bufferPosition);

					// Now lets add the deal
					if (!lastByteHasDifference) {
						// The first unmatched byte opens the pending literal run; later unmatched
						// bytes only extend it.
						lastByteHasDifference = true;
						lastByteStart = bufferPosition;
					}

					// No match at all - we need to expand
					Window.AddRunData[Window.AddRunLength++] = WindowBuffer[bufferPosition];
					Window.DeltaLength++;
					// Literal positions were hashed above, so later data can still copy from them.
					bufferPosition++;
				}
			}

			return true;
		}

		/// <summary>
		/// Write a compressed instruction into the buffer
		/// </summary>
		private bool WriteInstruction (VCDiffCodeTable.Type type, ulong size, byte mode)
		{
			// The new instruction is first merged into the previous code byte if possible;
			// otherwise an exact single-instruction code is searched, else an unsized code
			// followed by an explicit size.
			bool foundIndex = false;
			uint instructionIndex = 0;
			uint dataLength;

			// Try to squash the last instruction written into this instruction
			if (SquashInstruction (type, size, mode)) {
				// A successful merge changes the previous code byte in place, so no byte is added
				// and DeltaLength stays the same.
				return true;
			}

			// Try to encode the instruction nicely - it can fit, otherwise we need to do a size
			if (size <= VCDiffCodeTable.MaxSize[(byte)type]) {
				// Search for the exact place for this instruction
				uint searchStart = VCDiffCodeTable.StartSearch[(byte)type + mode];
				// Only the slice of the code table starting at StartSearch[type + mode] is
				// scanned, SearchLength[type] entries long.
				uint searchEnd = searchStart + VCDiffCodeTable.SearchLength[(byte)type];
				for (uint loop = searchStart; loop < searchEnd; loop++) {
					// An exact match needs the same type, size and mode with an empty second slot.
					if (CodeTable.Type1[loop] == (byte)type && CodeTable.Size1[loop] == size && CodeTable.Mode1[loop] == mode && CodeTable.Type2[loop] == VCDiffCodeTable.SuffixNoop) {
						instructionIndex = loop;
						foundIndex = true;
						break;
					}
				}
			}

			// Otherwise, just find something that fits with a size placeholder
			if (!foundIndex) {
				// An Add of 300 beyond MaxSize takes the unsized code here and then two size
				// bytes.
				instructionIndex = VCDiffCodeTable.UnsizedInstruction[(byte)type + mode];
				foundIndex = true;
			}

			// Write the instruction index into the instruction data
			LastInstructionPointer = Window.InstrLength;
			// LastInstructionPointer is set before the write, so it always points at the newest
			// code byte.
			Window.InstrData[Window.InstrLength++] = (byte)instructionIndex;
			Window.DeltaLength++;

			// We actually have to encode a size after the instruction...
			if (CodeTable.Size1[instructionIndex] == 0) {
				// Size1 of 0 is the same test the decoder uses to read an explicit size, so both
				// sides agree on the byte layout.
				VCDiffUtil.EncodeNumber (size, out dataLength, Window.InstrData, Window.InstrLength);
				Window.InstrLength += dataLength;
				Window.DeltaLength += dataLength;
			}

			return true;
		}

		/// <summary>
		/// See if we can overwrite the last instruction in our compressed data buffer
		/// </summary>
		private bool SquashInstruction (VCDiffCodeTable.Type type, ulong size, byte mode)
		{
			// If this is our first time, quit
			if (Window.InstrLength == 0) {
				// With no instruction written yet there is nothing to merge with.
				return false;
			}

			// get the last entry in the compressed instructions
			byte lastType = Window.InstrData[LastInstructionPointer];

			// Quit if it's got a second instruction already
			if (CodeTable.Type2[lastType] != VCDiffCodeTable.SuffixNoop) {
				// A code byte that already holds two instructions cannot take a third.
				return false;
			}

			// Make it easier to deal with
			byte lastType1 = CodeTable.Type1[lastType];
			// The previous instruction's triple is read back from the code table via its code
			// byte.
			byte lastSize1 = CodeTable.Size1[lastType];
			byte lastMode1 = CodeTable.Mode1[lastType];

			// Make sure that both of them can be squashed... otherwise, just make a new instruction
			if (lastSize1 <= VCDiffCodeTable.SquashLastSize[lastType1] && size <= VCDiffCodeTable.SquashNextSize[(byte)type]) {
				// Both sizes must be within the squash limits for their types, or only a new
				// instruction is written.
				byte squashType = 0;
				uint squashSearchStart = VCDiffCodeTable.SquashStartSearch[(byte)type + mode];
				uint squashSearchEnd = squashSearchStart + VCDiffCodeTable.SquashSearchLength[(byte)type];
				bool foundInstruction = false;

				// check the entire squash 
				for (uint loop = squashSearchStart; loop < squashSearchEnd; loop++) {
					if (CodeTable.Type1[loop] == lastType1 && CodeTable.Size1[loop] == lastSize1 && CodeTable.Mode1[loop] == lastMode1 && CodeTable.Type2[loop] == (byte)type && CodeTable.Size2[loop] == size && CodeTable.Mode2[loop] == mode) {
						// The chosen entry has the previous instruction in its first slot and the
						// new one in its second.
						squashType = (byte)loop;
						foundInstruction = true;
						break;
					}
				}

				// We pass back this new instruction to be used instead of the original one...
				if (foundInstruction) {
					// Overwrite the last instruction with the combined one
					Window.InstrData[Window.InstrLength - 1] = squashType;
					// The combined code overwrites the last byte of instruction data.
					return true;
				}
			}
			// No matching combined entry leaves the previous instruction unchanged.
			return false;
		}
	}
}
