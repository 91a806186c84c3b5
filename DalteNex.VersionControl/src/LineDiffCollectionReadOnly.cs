using System;
using System.Collections.Specialized;
using System.Xml;
using System.Text.RegularExpressions;
using DalteNex.Util;

namespace DalteNex.VersionControl {
/// <summary>
/// A read-only collection of line differences.
/// </summary>
[Serializable]
public class LineDiffCollectionReadOnly : System.Collections.ReadOnlyCollectionBase, IXmlExportable {
	//
	// Regex used to parse the rcs diff format
	//
	static Regex regexRcsSpec = new Regex("^[ad](\\d+)\\s+(\\d+)", RegexOptions.Compiled);

	/// Regexes used to parse the GNU diff format
	static Regex singleLineChange = new Regex("^([0-9]+)([adc])([0-9]+)$", RegexOptions.Compiled);
	/// <summary>
	/// All four header patterns are anchored to the whole line. "n,m" is an inclusive range and the
	/// middle letter is a (add), d (delete) or c (change).
	/// </summary>
	static Regex multiSingleChange = new Regex("^([0-9]+),([0-9]+)([adc])([0-9]+)$", RegexOptions.Compiled);
	static Regex singleMultiChange = new Regex("^([0-9]+)([adc])([0-9]+),([0-9]+)$", RegexOptions.Compiled);
	static Regex multiMultiChange = new Regex("^([0-9]+),([0-9]+)([adc])([0-9]+),([0-9]+)$", RegexOptions.Compiled);

	//
	//-------------------
	#region Constructors
	//-------------------
	//

	public LineDiffCollectionReadOnly()
	{
	}

	/// <summary>
	/// Access the element at index k in the collection.
	/// </summary>
	public LineDiff this[int k] {
		get {
			return (LineDiff)InnerList[k];
		}
	}
	#endregion





	//
	////---------------------------------
	#region Public methods -- miscellany
	////---------------------------------

	// This method is from the IXmlExportable interface
	public  void ExportXml(XmlWriter writer)
	{
        writer.WriteStartElement("diff-list");
        foreach (LineDiff di in this)
        {
            di.ExportXml(writer);
        }
        writer.WriteEndElement();
	}//ExportXml

	//
	// Converts the lines in a comparison to hashed equivalent
	//
	private int[] HashLinesWithOptions(StringCollection lines, SideBySideChunkOptions options)
	{
		int[] hashedLines = new int[lines.Count];
		// Fills every index from the last down to 0. The order does not matter because each slot
		// is independent.
		for(int k = lines.Count; --k >= 0; ) 
			hashedLines[k] = options.NormalizeString(lines[k]).GetHashCode();
		return hashedLines;
	}

	/// <summary>
	/// Initializes a new instance of the LineDiffCollectionReadOnly class.
	/// </summary>
	/// <param name="oldLines">The lines in the old document.</param>
	/// <param name="newLines">The lines in the new document.</param>
	public LineDiffCollectionReadOnly(StringCollection oldLines, StringCollection newLines, SideBySideChunkOptions options)
	{
		//
		// Create an edit script to translate oldLines to newLines
		//

		MyersDiff.EditScript editScript;
        // With no options, the raw strings are compared. With options, lines that NormalizeString
        // maps to the same text compare equal, for example lines that differ only in what it
        // strips.
        if(options == null)
            editScript = new MyersDiff(oldLines, newLines).Execute();
        else
			editScript = new MyersDiff(HashLinesWithOptions(oldLines, options),
									   HashLinesWithOptions(newLines, options)).Execute();

		//
		// Use the edit script to create changes
		//
		for(int k=0; k<editScript.Count; k++) { 
			MyersDiff.Edit edit = editScript[k];
			LineDiff ld = new LineDiff();
			InnerList.Add(ld);
			// Edit positions are zero-based but LineDiff lines are one-based. For example, StartA
			// 4 becomes oldLineStart 5.
			ld.oldLineStart  = edit.StartA + 1;
			ld.newLineStart  = edit.StartB + 1;
			ld.oldLines = null;
			ld.newLines = null;

			// Check for the three different edit types
			if(edit.Type == MyersDiff.EditType.Added)
				ld.oldLineEnd = -1;
			else {
				// The end is inclusive: start 5 with length 3 gives end 7. An added edit has no
				// old side, which is marked by -1.
				ld.oldLineEnd = ld.oldLineStart + edit.Length - 1;
				ld.oldLines = new string[edit.Length];
				for(int n=0; n<edit.Length; n++)
					ld.oldLines[n] = oldLines[ld.oldLineStart + n - 1];
			}

			if(edit.Type == MyersDiff.EditType.Deleted)
				ld.newLineEnd = -1;
			else {
				ld.newLineEnd = ld.newLineStart + edit.Length - 1;
				ld.newLines = new string[edit.Length];
				for(int n=0; n<edit.Length; n++)
					ld.newLines[n] = newLines[ld.newLineStart + n - 1];
			}
		}

		// The collection is complete at this point, so spare capacity is released.
		InnerList.TrimToSize();
	}

	/// <summary>
	/// Applies the reverse transformation in this LineDiffCollectionReadOnly to the specified LinkedLineCollection.
	/// </summary>
	/// <param name="doc">The LinkedLineCollection to transform.</param>
	public void ApplyOldToNew(LinkedLineCollection doc)
	{
		// Applied from last to first, so a diff that changes the line count cannot shift the line
		// numbers of diffs still to be applied.
		int k = this.Count;
		while(--k >= 0)
			this[k].ApplyOldToNew(doc);
	}

	/// <summary>
	/// Applies this LineDiffCollectionReadOnly to the specified StringCollection of lines.
	/// </summary>
	/// <param name="lines">The StringCollection to transform.</param>
	public void ApplyDiffs(StringCollection lines)
	{
		int k = this.Count;
		while(--k >= 0)
			this[k].ApplyDiff(lines);
	}
	#endregion





	//
	////---------------------------------
	#region Static constructors for easier language interoperability
	////---------------------------------

	/// <summary>
	/// Interprets the specified string as an RCS diff of the LineDiff format.
	/// </summary>
	/// <param name="rcsDiffSpec">The string from which to create the LineDiffCollectionReadOnly.</param>
	/// <returns>A LineDiffCollectionReadOnly representing the specified RCS diff.</returns>
	public static LineDiffCollectionReadOnly FromRcsDiff(string rcsDiffSpec)
	{
		return FromRcsDiff(Parse.BreakIntoLines(rcsDiffSpec));
	}

	/// <summary>
	/// Interprets the specified StringCollection as an RCS diff of the LineDiff format.
	/// </summary>
	/// <param name="rcsDiff">The StringCollection from which to create the LineDiffCollectionReadOnly.</param>
	/// <returns>A LineDiffCollectionReadOnly representing the specified RCS diff.</returns>
	public static LineDiffCollectionReadOnly FromRcsDiff(StringCollection rcsDiff)
	{
		LineDiffCollection retval = new LineDiffCollection();

		int adjustment = 0;

		LineDiff current;
		int lastAppendLocation = -1;

		int k = 0;
		while(k < rcsDiff.Count) {
			// Lines that are not an "a"/"d" header are skipped. This includes the text lines of an
			// add that were already consumed below.
			if(rcsDiff[k].Length < 1 || (rcsDiff[k][0] != 'a' && rcsDiff[k][0] != 'd') || !regexRcsSpec.IsMatch(rcsDiff[k])) {
				k++;
				continue;
			}

			bool isAdd = rcsDiff[k][0] == 'a';
			// In RCS, "a n" inserts after line n, so adding 1 gives the first inserted line
			// number.
			int lineNumber = Parse.UserInteger(regexRcsSpec, rcsDiff[k], 0) + ((isAdd)?1:0);
			int count = Parse.UserInteger(regexRcsSpec, rcsDiff[k], 1);
			k++;

			// See if we can incorporate this in the last item
			if(isAdd && lineNumber <= lastAppendLocation )
				current = retval[retval.Count-1];
			else {
				current = new LineDiff();
				// adjustment is the net line shift so far: deletes add to it and adds subtract
				// from it. Subtracting it maps this position to the other side.
				current.oldLineStart = lineNumber - adjustment;
				current.newLineStart = lineNumber;
				current.newLineEnd = current.oldLineEnd = -1;
				retval.Add(current);
			}
			
			// Add to the "current" item
			if(isAdd) {
				current.oldLineEnd = current.oldLineStart + count - 1;
				current.oldLines = new string[count];
				int n = 0;
				// Stops early if the input ends before count lines, which leaves the rest of the
				// array null.
				while(n < count && k<rcsDiff.Count)
					current.oldLines[n++] = rcsDiff[k++];
				// Every RCS line is read in order, so a negative adjustment is expected after net
				// additions.
				adjustment -= count;
			}
			else {
				current.newLineEnd = current.newLineStart + count - 1;
				lastAppendLocation = lineNumber + count;
				adjustment += count;
			}
		}

		retval.InnerList.TrimToSize();
		return retval;
	}

    /// <summary>
    /// Converts a sequence of lines in UNIX diff format to a LineDiffCollection.
    /// </summary>
    /// <param name="lines">The lines to convert.</param>
    /// <returns>The LineDiffCollection that is equivalent to the diff format.</returns>
    public static LineDiffCollection FromUnixDiff(StringCollection lines)
    {
        LineDiffCollection difs;
        LineDiff d, ld;
        int added = 0;
        int deleted = 0;
        int a;

        difs = new LineDiffCollection();
        ld = null;

        for (a = 0; a < lines.Count; a++)
        {
            // Body lines fill the most recent header's arrays, and the two-character "> " or "< "
            // prefix is dropped. Lines before the first header are ignored. More body lines than
            // the header's range throws IndexOutOfRangeException.
            if (lines[a].Length >= 1 && ld != null && lines[a][0] == '>')
                ld.newLines[added++] = (lines[a].Length > 2 ? lines[a].Substring(2) : "");
            else if (lines[a].Length >= 1 && ld != null && lines[a][0] == '<')
                ld.oldLines[deleted++] = (lines[a].Length > 2 ? lines[a].Substring(2) : "");
            else if (lines[a].Length > 0 && Char.IsDigit(lines[a][0]))
            {
                char type;
                d = new LineDiff();
                
                if (singleLineChange.IsMatch(lines[a]))
                {
                    // A single number means the range starts and ends on the same line.
                    d.oldLineStart = int.Parse(singleLineChange.Replace(lines[a], "$1"));
                    d.oldLineEnd = int.Parse(singleLineChange.Replace(lines[a], "$1"));
                    type = singleLineChange.Replace(lines[a], "$2")[0];
                    d.newLineStart = int.Parse(singleLineChange.Replace(lines[a], "$3"));
                    d.newLineEnd = int.Parse(singleLineChange.Replace(lines[a], "$3"));
                }
                else if (multiSingleChange.IsMatch(lines[a]))
                {
                    d.oldLineStart = int.Parse(multiSingleChange.Replace(lines[a], "$1"));
                    d.oldLineEnd = int.Parse(multiSingleChange.Replace(lines[a], "$2"));
                    type = multiSingleChange.Replace(lines[a], "$3")[0];
                    d.newLineStart = int.Parse(multiSingleChange.Replace(lines[a], "$4"));
                    d.newLineEnd = int.Parse(multiSingleChange.Replace(lines[a], "$4"));
                }
                else if (singleMultiChange.IsMatch(lines[a]))
                {
                    d.oldLineStart = int.Parse(singleMultiChange.Replace(lines[a], "$1"));
                    d.oldLineEnd = int.Parse(singleMultiChange.Replace(lines[a], "$1"));
                    type = singleMultiChange.Replace(lines[a], "$2")[0];
                    d.newLineStart = int.Parse(singleMultiChange.Replace(lines[a], "$3"));
                    d.newLineEnd = int.Parse(singleMultiChange.Replace(lines[a], "$4"));
                }
                else if (multiMultiChange.IsMatch(lines[a]))
                {
                    d.oldLineStart = int.Parse(multiMultiChange.Replace(lines[a], "$1"));
                    d.oldLineEnd = int.Parse(multiMultiChange.Replace(lines[a], "$2"));
                    type = multiMultiChange.Replace(lines[a], "$3")[0];
                    d.newLineStart = int.Parse(multiMultiChange.Replace(lines[a], "$4"));
                    d.newLineEnd = int.Parse(multiMultiChange.Replace(lines[a], "$5"));
                }
                else
                    continue;

                if (type == 'a')
                {
                    d.oldLineEnd = -1;
                    // Likewise for "a" the old-side number names the line after which the
                    // addition sits, so "4a5" lines up with old line 5.
                    d.oldLineStart++;
                }
                else if (type == 'd')
                {
                    d.newLineEnd = -1;
                    // For "d", the new-side number names the line after which the deletion sits,
                    // so adding 1 gives the position it lines up with. For example, "5,7d4" gives
                    // 5.
                    d.newLineStart++;
                }

                if (!d.IsDeletion)
                {
                    // Each array is sized from the header range, and its fill counter restarts at
                    // 0 for this diff.
                    d.newLines = new string[d.NumAdded];
                    added = 0;
                }
                if (!d.IsAddition)
                {
                    d.oldLines = new string[d.NumRemoved];
                    deleted = 0;
                }

                difs.Add(d);
                ld = d;
            }
        }
        return difs;
    }
    #endregion
}
}
