/*
 * Holds LinkedLine objects behind a read-only base whose inner list only subclasses can edit,
 * built from a string collection, a string array or another collection. Lines built from text are
 * numbered from 1, and the collection can be turned back into plain text lines or compared with
 * other line lists.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using DalteNex.Util;

namespace DalteNex.VersionControl {
	/// <summary>
	/// Summary description for LinkedLineCollectionReadOnly.
	/// </summary>
	public class LinkedLineCollectionReadOnly : ReadOnlyCollectionBase, IComparable {
		public LinkedLineCollectionReadOnly() {}
		public LinkedLineCollectionReadOnly(LinkedLineCollectionReadOnly c) {
			InnerList.Capacity = c.Count;
			foreach (LinkedLine line in c)
				InnerList.Add(new LinkedLine(line));
		}
		public LinkedLineCollectionReadOnly(StringCollection lines) {
			InnerList.Capacity = lines.Count;
			// Numbering starts at 1, matching the 1-based line numbers used elsewhere.
			int i = 1;
			foreach (string s in lines)
				InnerList.Add(new LinkedLine(s, i, i++));
		}
		public LinkedLineCollectionReadOnly(string[] lines) {
			InnerList.Capacity = lines.Length;
			int i = 1;
			foreach (string s in lines)
				InnerList.Add(new LinkedLine(s, i, i++));
		}
		public LinkedLine this[int k] { get { return (LinkedLine) InnerList[k]; } }
		/// <summary>
		/// Orders by line count first, then by line text pair by pair until one differs; objects
		/// that are neither a LinkedLineCollection nor a StringCollection give 0.
		/// </summary>
		public int CompareTo(object src) { 
			if (src is LinkedLineCollection) {
				LinkedLineCollection c = (LinkedLineCollection) src;
				int ret = Count.CompareTo(c.Count);
				for (int i = 0; ret == 0 && i<Count; i++)
					ret = this[i].Text.CompareTo(c[i].Text);
				return ret;
			}
			if (src is StringCollection) {
				StringCollection c = (StringCollection) src;
				int ret = Count.CompareTo(c.Count);
				for (int i = 0; ret == 0 && i<Count; i++)
					ret = this[i].Text.CompareTo(c[i]);
				return ret;
			}
			return 0;
		}

		public LinkedLine[] ToArray() { return (LinkedLine[]) InnerList.ToArray(typeof(LinkedLine)); }
		public string[] GetLines() {
			string[] lines = new string[Count];
			for (int i=0; i<Count; i++)
				lines[i] = this[i].Text;
			return lines;
		}
		public StringCollection GetLineCollection() {
			StringCollection lines = new StringCollection();
			for (int i=0; i<Count; i++)
				lines.Add(this[i].Text);
			return lines;
		}
		/// <summary>
		/// True when every line at an odd 0-based index is empty or only trailing whitespace; a
		/// collection of fewer than two lines also gives true.
		/// </summary>
		public bool HasOddWhitespaceLines { get { 
			for (int i = 1; i < InnerList.Count; i+=2)
				if (this[i].Text.TrimEnd().Length > 0)
					return false;
			return true;
		}}
	}
}
