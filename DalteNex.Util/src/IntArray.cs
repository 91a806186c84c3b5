/*
 * A growable int list and a binary exporter. IntArray keeps a buffer v and a used count n, and
 * every mutating method calls Expand before writing so the buffer has room. The sorted helpers
 * (FindSorted, ContainsSorted, InsertSorted) assume the used part is kept in ascending order.
 * BinaryExporter ignores labels and section markers and writes only the raw values. Reading the
 * data back therefore requires the same sequence of types in the same order.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

namespace DalteNex.Util
{
	/// <summary>
	/// IntArray stores an array of integers
	/// </summary>
	[Serializable]
	public class IntArray : ISerializable, ICollection
	{
		// ---- CONSTRUCTOR ----
		public IntArray()
		{
			v = new int[16];
			n = 0;
		}
		public IntArray(int capacity)
		{
			v = new int[capacity];
			n = 0;
		}
		public IntArray(int[] a)
		{
			// The input is cloned, so later changes to the caller's array do not affect this list.
			v = (int[])a.Clone();
			n = a.Length;
		}
		public IntArray(SerializationInfo info, StreamingContext context)
		{
			// When "n" is absent from the stored data, the whole stored array counts as used.
			v = (int[])info.GetValue("v", typeof(int[]));
			// This is for backwards compatibility with an older fixed-length
			// binary serialization.
			try
			{
				n = info.GetInt32("n");
			}
			catch
			{
				n = v.Length;
			}
		}
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("v", v);
			info.AddValue("n", n);
		}


		// -- ARRAY ADMIN -----
		public static IntArray GetRange(int start, int n, int step)
		{
			// Example: GetRange(5, 3, 2) yields 5, 7, 9.
			IntArray a = new IntArray(n);
			while (a.n < n)
			{
				a.v[a.n++] = start;
				start += step;
			}
			return a;
		}
		public IEnumerator GetEnumerator()
		{
			// The buffer's enumerator is wrapped together with n, the used count.
			return new EnumeratorLimit(v.GetEnumerator(), n);
		}
		public void CopyTo(Array array, int offset)
		{
			// Only the n used elements are copied, not the spare capacity.
			Array.Copy(v, 0, array, offset, n);
		}

		public bool IsSynchronized
		{
			get { return v.IsSynchronized; }
		}
		public int Count
		{
			get { return n; }
		}
		public int Length
		{
			get { return n; }
		}
		public object SyncRoot
		{
			get { return v.SyncRoot; }
		}
		public void Clear()
		{
			// Clearing keeps a buffer of up to doubleTo slots for reuse; a larger buffer is
			// replaced with 16 slots.
			if (v == null || v.Length > doubleTo) v = new int[16];
			n = 0;
		}
		public void Add(int x)
		{
			Expand(1);
			v[n++] = x;
		}
		public void AddRange(int[] x)
		{
			Expand(x.Length);
			Array.Copy(x, 0, v, n, x.Length);
			n += x.Length;
		}
		public void AddRange(IntArray x)
		{
			int count = x.n;
			Expand(count);
			Array.Copy(x.v, 0, v, n, count);
			n += count;
		}
		/// <summary>Inserts on element, at the specified index, moving all elements from it forward
		/// by one</summary>
		public void Insert(int offset, int x)
		{
			// An offset at or beyond the end appends the value, and a negative offset is clamped
			// to 0.
			if (offset >= n || n == 0)
				// at end
				Add(x);
			else
			{
				if (offset < 0)
					offset = 0;
				Expand(1);
				// The tail is shifted right by one; Expand(1) has already ensured there is room
				// for it.
				Array.Copy(v, offset, v, offset + 1, n - offset);
				v[offset] = x;
				n++;
			}
		}
		/// <summary>Removes a range of elements, starting at the specified index, the elements after
		/// this range is removed are then moved back by length elements</summary>
		public void RemoveAt(int offset, int length)
		{
			// n is reduced first, so n - offset is the number of elements after the removed range.
			// Example: n=10, offset=2, length=3 gives n=7 and moves 5 elements from index 5 to
			// index 2.
			n -= length;
			Array.Copy(v, offset + length, v, offset, n - offset);
		}
		/// <summary>Removes one element at the given index - see RemoveAt(int, int)</summary>
		public void RemoveAt(int offset)
		{
			RemoveAt(offset, 1);
		}
		public int this[int i]
		{
			get { return v[i]; }
			set { v[i] = value; }
		}
		public void Sort()
		{
			// Only the used part is sorted, which the binary-search methods below depend on.
			Array.Sort(v, 0, n);
		}
		public bool Contains(int x)
		{
			int i = n;
			while (i-- != 0)
				if (this[i] == x)
					return true;
			return false;
		}
		public int FindSorted(int x)
		{
			// Returns the index of x when found, otherwise the bitwise complement of its insertion
			// point, for example -3 meaning "insert at 2".
			return Array.BinarySearch(v, 0, n, x);
		}
		public bool ContainsSorted(int x)
		{
			return Array.BinarySearch(v, 0, n, x) >= 0;
		}
		public void InsertSorted(int x)
		{
			// A duplicate value is inserted at the position where a match was found, so equal
			// values stay adjacent and the list stays sorted.
			int offset = Array.BinarySearch(v, 0, n, x);
			if (offset >= 0)
				// Equal to existing one
				Insert(offset, x);
			else
				// Binary search complement
				Insert(~offset, x);
		}


		// ---- MEMBERS -----

		private const int doubleTo = 4096;
		/// <summary>
		/// Backing buffer; slots at index n and above are spare capacity.
		/// </summary>
		private int[] v;
		/// <summary>
		/// Number of used elements; Count and Length both return it.
		/// </summary>
		private int n;

		// ------ Private Functions

		/* Ensures that there is enough space for p elements, expanding the 
		 * array otherwise.*/
		private void Expand(int p)
		{
			// Growth example: length 16 needing 17 becomes 32, while length 4096 needing 4097
			// becomes 8192 because growth past doubleTo is linear. Math.Max lets a zero-capacity
			// buffer grow at all.
			int required = n + p;
			if (required > v.Length)
			{
				// Increase the size of the array exponentially until doubleTo,
				// beyond this point increase linearlly.
				int total = Math.Max(v.Length, 1);
				while (total < required)
					if (total < doubleTo)
						total *= 2;
					else
						total += doubleTo;
				int[] newv = new int[total];
				Array.Copy(v, 0, newv, 0, n);
				v = newv;
			}
		}
		// Expand
	} // class IntArray
}

namespace DalteNex.Util.ExportImport
{
	/// <summary>Exporter that saves to a BinaryWriter (eg: a file),
	/// by turning the morsel-ised IExporter calls into raw variables.</summary>
	/// <remarks>
	/// Lists are serialised as a count then the items.
	/// <para>THis saves into the smallest possible data format.</para>
	/// </remarks>
	public class BinaryExporter : IExporter
	{
		// --- CONSTRUCTOR -----
		public BinaryExporter(System.IO.BinaryWriter outputStream)
		{
			// All values are written to this writer; Finished flushes it but does not close it.
			writer = outputStream;
		}

		// --- EXPORTER OVERRIDES ---------------
		public void Finished()
		{
			writer.Flush();
		}
		// directly just write to the data stream
		public void ExportBoolean(string label, bool x)
		{
			// The label is ignored here and in every other Export method; only the value's bytes
			// are written.
			writer.Write(x);
		}
		public void ExportInt8(string label, byte x)
		{
			writer.Write(x);
		}
		public void ExportInt16(string label, short x)
		{
			writer.Write(x);
		}
		public void ExportInt32(string label, int x)
		{
			writer.Write(x);
		}
		public void ExportInt64(string label, long x)
		{
			writer.Write(x);
		}
		public void ExportEnum(string label, object x)
		{
			// One byte taken from the enum's hash code is written, so only its low 8 bits are
			// kept.
			writer.Write((System.Byte)x.GetHashCode());
		}
		public void ExportString(string label, string x)
		{
			// BinaryWriter writes the string as a length prefix followed by its encoded bytes.
			writer.Write(x);
		}
		public void ExportDate(string label, System.DateTime x)
		{
			// Dates are stored as whole seconds since tickOrigin in an int32, so sub-second parts
			// are dropped; one day after the origin is written as 86400.
			writer.Write((int)((x.Ticks - tickOrigin) / System.TimeSpan.TicksPerSecond));
		}
		// but structures are unnecessary and lose space, so these just ignore their inputs
		public void StartSection(string label)
		{ }
		public void EndSection(string label)
		{ }
		public void StartList(string label, int count)
		{
			// The item count is written ahead of the items so a reader knows how many follow.
			writer.Write(count);
		}
		public void EndList(string label)
		{ }
		//---- IMPLEMENTATION ------
		// we can use this as the basis of our dates becuase we always write an int32
		static long tickOrigin = new System.DateTime(2003, 1, 1).Ticks;

		System.IO.BinaryWriter writer;
	}
}
