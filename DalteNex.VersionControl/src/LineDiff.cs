using System;
using System.Xml;

using System.Collections.Specialized;			// we will place our diffs in a StringCollection with lines
using DalteNex.Util;

namespace DalteNex.VersionControl {

	/// <summary>
	/// Summary description for LineDiff.
	/// </summary>
	[Serializable]
	public sealed class LineDiff : IXmlExportable 
	{
		public string[] newLines;
		public string[] oldLines;
		public int oldLineStart;
		public int oldLineEnd;
		public int newLineStart;
		public int newLineEnd;

		#region Output Generators, Xml, String, etc.
		public void ExportXml(XmlWriter writer) {
			//
			// <diff old-line-start='int' new-line-start='int' number-lines-added='int' number-lines-deleted='int'>
			//
			// replaced lines:
			// <lines-deleted>lines</lines-deleted>
			// <lines-added>lines</lines-added>
			// </diff>
			//
			writer.WriteStartElement("diff");
			writer.WriteAttributeString("old-line-start", XmlConvert.ToString(oldLineStart));
			writer.WriteAttributeString("new-line-start", XmlConvert.ToString(newLineStart));
			writer.WriteAttributeString("number-lines-added", XmlConvert.ToString(NumAdded));
			writer.WriteAttributeString("number-lines-deleted", XmlConvert.ToString(NumRemoved));
			// A null side is left out of the XML, so additions write no lines-deleted element.
			if (oldLines != null)
				writer.WriteElementString("lines-deleted", Parse.Join(oldLines, "\r\n"));
			if (newLines != null)
				writer.WriteElementString("lines-added", Parse.Join(newLines, "\r\n"));
			writer.WriteEndElement();
		}

		public override string ToString() {
			if (IsAddition)
				return "added "+NumAdded+" lines at original line "+oldLineStart;
			if (IsDeletion)
				return "deleted "+NumRemoved+" lines at original line "+oldLineStart;
			return "replaced old lines "+oldLineStart+".."+oldLineEnd+" with new lines "+newLineStart+".."+newLineEnd;
		}

		public string ToShortString() {
			if (IsAddition)
				return string.Format("A:{0}@{1}", NumAdded, oldLineStart);
			if (IsDeletion)
				return string.Format("D:{0}@{1}", NumRemoved, oldLineStart);
			return string.Format("M:{0}..{1}:{2}..{3}", oldLineStart, oldLineEnd, newLineStart, newLineEnd);
		}
		#endregion
	
		#region Simple meta-info about this diff.
		/// <summary>
		/// Ends are inclusive, e.g. lines 4..6 count as 3.
		/// </summary>
		public int NumAdded { get { return IsDeletion ? 0 : ((newLineEnd - newLineStart)+1); } }
		public int NumRemoved { get { return IsAddition ? 0 : ((oldLineEnd - oldLineStart)+1); } }
		/// <summary>
		/// A negative end marks a side with no lines: oldLineEnd below zero means nothing was
		/// deleted.
		/// </summary>
		public bool IsAddition { get { return oldLineEnd < 0; } }
		public bool IsDeletion { get { return newLineEnd < 0; } }
		public bool IsChange { get { return !IsAddition && !IsDeletion; } }
		#endregion

		#region Combine two diffs (adjacent)
		/// <summary>
		/// Merges a following diff into this one; start values stay this diff's and the ends grow
		/// to the larger of both. Missing text in the gap is filled with empty strings, and the
		/// later diff's lines are placed at the end.
		/// </summary>
		internal void Combine(LineDiff after) {
			int oldEnd = Math.Max(oldLineEnd, after.oldLineEnd);
			int newEnd = Math.Max(newLineEnd, after.newLineEnd);
			// Skipped when neither diff has old lines, so a pure addition keeps its null oldLines.
			if (oldEnd > 0) {
				string[] combined = new string[oldEnd - oldLineStart + 1];
				for (int i=0; i<combined.Length; i++)
					combined[i] = "";
				// add in lines from old diff
				if (oldLines != null) 
					oldLines.CopyTo(combined, 0);
				// add in the new diffs lines.
				if (after.oldLines != null)
					after.oldLines.CopyTo(combined, combined.Length - after.oldLines.Length);
				oldLines = combined;
			}
			if (newEnd > 0) {
				string[] combined = new string[newEnd - newLineStart + 1];
				for (int i=0; i<combined.Length; i++)
					combined[i] = "";
				// add in lines from old diff
				if (newLines != null) 
					newLines.CopyTo(combined, 0);
				// add in the new diffs lines.
				if (after.newLines != null)
					after.newLines.CopyTo(combined, combined.Length - after.newLines.Length);
				newLines = combined;
			}
			oldLineEnd = oldEnd;
			newLineEnd = newEnd;
		}
		#endregion

		/// <summary>
		/// Negative values mark an empty side and are left unshifted so they still mean no lines.
		/// </summary>
		internal void ShiftLines(int offset) {
			if (oldLineStart >=0) oldLineStart += offset;
			if (oldLineEnd >=0) oldLineEnd += offset;
			if (newLineStart >=0) newLineStart += offset;
			if (newLineEnd >=0) newLineEnd += offset;
		}

		/// <summary>
		/// Undoes nothing: it turns the new text back into the old by removing the added lines at
		/// newLineStart and inserting oldLines there. Inserted lines get exact original -1 and a
		/// mapped original borrowed from their neighbours.
		/// </summary>
		public void ApplyOldToNew(LinkedLineCollection doc) {
			int[] removedMapping = null;
			int lastCurrentMapping = doc.Count > 0 ? doc[doc.Count - 1].OriginalLineNumberMapped : 1;
			if (NumAdded > 0) {
				// Clamped to the lines that remain from newLineStart onward, e.g. 5 lines with
				// newLineStart 4 and 3 added removes only 2.
				int numToRemove = System.Math.Min(this.NumAdded, doc.Count - (this.newLineStart - 1));
				if (numToRemove > 0) {
					if (NumRemoved > 0) {
						// For a change, the removed lines' mappings are kept so the old lines put
						// back in their place map to the same originals.
						removedMapping = new int[numToRemove];
						for (int i = 0; i < removedMapping.Length; i++)
							try {
								removedMapping[i] = doc[this.newLineStart + i - 1].OriginalLineNumberMapped;
							} catch {
								// An unreadable position falls back to mapping 1.
								removedMapping[i] = 1;
							}
					}
					doc.RemoveRange(this.newLineStart - 1, numToRemove);
				}
			}
			if (NumRemoved > 0) {
				LinkedLineCollection ins = new LinkedLineCollection();
				int curMapping = lastCurrentMapping;
				// Without a replaced range, inserted lines take the mapping of the line now at the
				// insert point, or of the last line when newLineStart is past the end.
				if (this.newLineStart > 0 && doc.Count > 0) curMapping = doc[this.newLineStart > doc.Count ? doc.Count - 1 : this.newLineStart - 1].OriginalLineNumberMapped;
				for (int i = 0; i < this.NumRemoved; i++) {
					if (removedMapping != null)
						if (i < removedMapping.Length)
							curMapping = removedMapping[i];
						else
							curMapping = removedMapping[removedMapping.Length - 1];
					ins.Add(new LinkedLine(this.oldLines[i], -1, curMapping));
				}
				// Clamped to the document length so inserting past the end appends.
				int insertMapping = System.Math.Min(this.newLineStart > 0 ? this.newLineStart - 1 : 0, doc.Count);
				doc.InsertRange(insertMapping, ins);
			}
		}
		// This function is different from the above one which works on a LinkedLineCollection. This
		// function works on a string collection that represents with the current latest version and
		// applies this diff to it. Note that in the diff, oldLines is the original, representing lines
		// that have been deleted and newLines is the new addition.
		public void ApplyDiff(StringCollection lines) {
			// Remove lines from original diff.
			int i = NumRemoved;
			// Removing at the same index repeatedly deletes a consecutive block, since later lines
			// slide down.
			while (i-- > 0)
				lines.RemoveAt(oldLineStart-1);
			// Add lines
			i = NumAdded;
			// Inserts from the last added line backwards at one index so the lines end up in their
			// original order.
			while (i-- > 0)
				lines.Insert(oldLineStart-1, newLines[i]);
		}
		private int CountOldLinesArray { get { return oldLines == null ? 0 : oldLines.Length; } }
		private int CountNewLinesArray { get { return newLines == null ? 0 : newLines.Length; } }
	}
}
