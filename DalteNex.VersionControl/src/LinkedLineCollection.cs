/*
 * Adds editing to the read-only line collection through its inner list's add, insert, remove and
 * set operations, plus renumbering and dropping whitespace lines at odd positions.
 */
namespace DalteNex.VersionControl {
	/// <summary>
	/// Summary description for LinkedLineCollection.
	/// </summary>
	public sealed class LinkedLineCollection : LinkedLineCollectionReadOnly {
		public LinkedLineCollection() {}
		public LinkedLineCollection(LinkedLineCollectionReadOnly c) : base(c) {}
		public LinkedLineCollection(System.Collections.Specialized.StringCollection lines) : base(lines) {}

		public void Add(LinkedLine x) { InnerList.Add(x); }
		public void Insert(int offset, LinkedLine line) { InnerList.Insert(offset, line); }
		public void AddRange(LinkedLineCollectionReadOnly lines) { InnerList.AddRange(lines); }
		public void InsertRange(int offset, LinkedLineCollectionReadOnly lines) { InnerList.InsertRange(offset, lines);}
		public void RemoveAt(int offset) { InnerList.RemoveAt(offset); }
		public void RemoveRange(int offset, int quantity) { InnerList.RemoveRange(offset, quantity); }
		/// <summary>
		/// Shadows the base getter-only indexer so elements can also be replaced.
		/// </summary>
		public new LinkedLine this[int k] { get { return (LinkedLine) InnerList[k]; }
			set { InnerList[k] = value; } }
		/// <summary>
		/// Sets both original-number fields of each line to its 1-based position, so index 0 gets
		/// 1.
		/// </summary>
		public void Reset() {
			for (int i=0; i<Count; i++)
				this[i]._exactOriginal = this[i]._mappedOriginal = i+1;
		}
		public void DeleteOddWhitespaceLines() {
			if (HasOddWhitespaceLines) {
				// Walks backward so lower odd indexes stay valid: with five lines, index 3 goes,
				// then index 1.
				int i = InnerList.Count;
				while (i-- > 0)
					if ((i & 1) == 1)
						RemoveAt(i);
			}
		}
	}
}
