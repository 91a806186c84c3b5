/*
 * Builds a side-by-side line diff of two texts as a list of SideBySideChunk rows, each tagged
 * Normal, Added, Removed or Changed. A row pairs a newer-side line with an older-side line.
 * FromTwoVersions and the FromTwoFiles overloads link the older lines to positions in the newer
 * text through LineDiffCollection. FromLinkedLines then walks both sides in step to emit rows,
 * giving each run of differences a shared ChangeNumber. ComputeContextDistance, CollectChanges and
 * FindByOriginalLineNumber work on the finished collection, and SideBySideChunkOptions decides
 * which lines count as equal when whitespace, case, comments, line numbers or a regex are ignored.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DalteNex.Util;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// One row of the diff; rows from FromLinkedLines hold one line per side, with -1 and empty
	/// text on a side that has no line, while rows from CollectChanges hold several lines joined by
	/// \r\n.
	/// </summary>
	[Serializable]
	public class SideBySideChunk
	{
		public SideBySideChunkType	Type;
		public string			OldLineText;
		public int				OldLineNumber;
		public string			NewLineText;
		public int				NewLineNumber;
		/// <summary>
		/// Taken from the newer text's original-line table; this is the value
		/// FindByOriginalLineNumber searches.
		/// </summary>
		public int				CurrentLineNumber;

		/// <summary>
		/// Counts \r\n separators plus one, so "a\r\nb" gives 2 and an empty text still gives 1.
		/// </summary>
		public int	NewLineCount { get { return Parse.CountSubstrings(NewLineText, "\r\n") + 1; } }
		public int	OldLineCount { get { return Parse.CountSubstrings(OldLineText, "\r\n") + 1; } }
		public StringCollection NewLineTextLines { get { return Parse.BreakIntoLines(NewLineText); } }
		public StringCollection OldLineTextLines { get { return Parse.BreakIntoLines(OldLineText); } }

		/// <summary>
		/// Stays -1 on Normal rows from FromLinkedLines; consecutive difference rows share one
		/// number, which only grows when a Normal row is emitted.
		/// </summary>
		public int ChangeNumber = -1;
		public int ContextDistance = -1;	// closest distance to non-SideBySideChunkType.Normal (unchanged) chunks

		/// <summary>
		/// Copies every field except ContextDistance, which keeps its initial -1.
		/// </summary>
		internal SideBySideChunk(SideBySideChunk orig)
		{
			Type						= orig.Type;
			OldLineText					= orig.OldLineText;
			OldLineNumber				= orig.OldLineNumber;
			NewLineText					= orig.NewLineText;
			NewLineNumber				= orig.NewLineNumber;
			CurrentLineNumber			= orig.CurrentLineNumber;
			ChangeNumber				= orig.ChangeNumber;
		}

		/// <summary>
		/// Parameters take the new side first and the old side second, the reverse of the field
		/// order.
		/// </summary>
		internal SideBySideChunk(SideBySideChunkType state, string newLineText, int newLineNumber, string oldLineText, int oldLineNumber, int currentLineNumber, int changeNumber)
		{
			Type						= state;
			OldLineText					= oldLineText;
			OldLineNumber				= oldLineNumber;
			NewLineText					= newLineText;
			NewLineNumber				= newLineNumber;
			CurrentLineNumber			= currentLineNumber;
			ChangeNumber				= changeNumber;
		}

		public override string ToString()
		{
			return string.Format("{0:10} {1}/{2} `{3}`/`{4}`", Type.ToString(), OldLineNumber, NewLineNumber, OldLineText, NewLineText);
		}
	}

	[Serializable]
	public class SideBySideChunkCollection : CollectionBase
	{
		public SideBySideChunkCollection()
		{
		}

		public void Add(SideBySideChunk x)
		{
			this.InnerList.Add(x);
		}

		public SideBySideChunk this[int k]
		{
			get { return (SideBySideChunk) InnerList[k]; }
		}

		/// <summary>
		/// Returns the first row whose CurrentLineNumber is at least line, else the last row, or
		/// null when empty; with rows numbered 3, 5, 9 a request for 6 or for 12 both give the row
		/// for 9.
		/// </summary>
		public SideBySideChunk FindByOriginalLineNumber(int line)
		{
			foreach (SideBySideChunk chunk in this)
			{
				if (chunk.CurrentLineNumber >= line)
					return chunk;
			}
			return (Count > 0) ? this[Count - 1] : null;
		}

		// called during the gathering of the differences to assign context distances to all chunks
		public void ComputeContextDistance()
		{
			// The forward pass stores the distance since the last difference and the backward pass
			// keeps the smaller of that and the distance to the next one. Both counters start at
			// 0, so the first and last rows also get 0: for N N C N N the passes give 0 1 0 1 2
			// and 2 1 0 1 0, leaving 0 1 0 1 0.
			int distAway = 0;
			foreach (SideBySideChunk chunk in this.InnerList)	// going in order
			{
				if (chunk.Type != SideBySideChunkType.Normal)	// any actual difference
					distAway = 0;
				chunk.ContextDistance = distAway++;
			}
			distAway = 0;
			for (int i = Count; --i >= 0; )	// reverse order
			{
				if (this[i].Type != SideBySideChunkType.Normal)	// any actual difference
					distAway = 0;
				this[i].ContextDistance = Math.Min(this[i].ContextDistance, distAway++);
			}
		}

		public SideBySideChunkCollection CollectChanges()
		{
			int i;
			// Returns copies of difference rows only, one per run: each Added, Removed or Changed
			// row absorbs the following rows with the same ChangeNumber, and Normal rows are
			// skipped.
			SideBySideChunkCollection result = new SideBySideChunkCollection();
			SideBySideChunk chunk;

			for (int j = 0; j < Count; )	// j incremented in main loop
			{
				if (this[j].Type == SideBySideChunkType.Added)	// a chunk that we need to merge others on to
				{
					result.Add(chunk = new SideBySideChunk(this[j]));
					for (i = j + 1; i < Count && this[i].ChangeNumber == this[j].ChangeNumber; i++)
						chunk.NewLineText += "\r\n" + this[i].NewLineText;
					// An added run has no old-side line, so the old number becomes the
					// OldLineNumber of the first later row that has one, or -1 if none does,
					// marking where the insertion sits in the older text; the field serves as the
					// scan cursor until then.
					chunk.OldLineNumber = i;	// need to march down to find next
					for (; chunk.OldLineNumber < Count && this[chunk.OldLineNumber].OldLineNumber < 0; chunk.OldLineNumber++)
						;
					chunk.OldLineNumber = chunk.OldLineNumber < Count ? this[chunk.OldLineNumber].OldLineNumber : -1;
					j = i;
				}
				else if (this[j].Type == SideBySideChunkType.Removed)	// a chunk that we need to merge others on to
				{
					result.Add(chunk = new SideBySideChunk(this[j]));
					for (i = j + 1; i < Count && this[i].ChangeNumber == this[j].ChangeNumber; i++)
						chunk.OldLineText += "\r\n" + this[i].OldLineText;
					// Same borrowing as for added runs, on the new side.
					chunk.NewLineNumber = i;	// need to march down to find next
					for (; chunk.NewLineNumber < Count && this[chunk.NewLineNumber].NewLineNumber < 0; chunk.NewLineNumber++)
						;
					chunk.NewLineNumber = chunk.NewLineNumber < Count ? this[chunk.NewLineNumber].NewLineNumber : -1;
					j = i;
				}
				else if (this[j].Type == SideBySideChunkType.Changed)	// a chunk that we need to merge others on to
				{
					result.Add(chunk = new SideBySideChunk(this[j]));
					for (i = j + 1; i < Count && this[i].ChangeNumber == this[j].ChangeNumber; i++)
					{
						// Rows in a changed run can be empty on either side; only sides with a
						// line number above 0 are joined.
						if (this[i].NewLineNumber > 0)
							chunk.NewLineText += "\r\n" + this[i].NewLineText;
						if (this[i].OldLineNumber > 0)
							chunk.OldLineText += "\r\n" + this[i].OldLineText;
					}
					// Only when the run's first row lacked a side is that number borrowed from the
					// next row after the run.
					if (chunk.OldLineNumber < 0)	// need to march down to find next
					{
						chunk.OldLineNumber = i;	
						for (; chunk.OldLineNumber < Count && this[chunk.OldLineNumber].OldLineNumber < 0; chunk.OldLineNumber++)
							;
						chunk.OldLineNumber = chunk.OldLineNumber < Count ? this[chunk.OldLineNumber].OldLineNumber : -1;
					}
					if (chunk.NewLineNumber < 0)	// need to march down to find next
					{
						chunk.NewLineNumber = i;	
						for (; chunk.NewLineNumber < Count && this[chunk.NewLineNumber].NewLineNumber < 0; chunk.NewLineNumber++)
							;
						chunk.NewLineNumber = chunk.NewLineNumber < Count ? this[chunk.NewLineNumber].NewLineNumber : -1;
					}
					j = i;
				}
				else
					j++;
			}
			return result;
		}

		public static SideBySideChunkCollection FromTwoVersions(ProviderFile file, ProviderFileVersion firstChange, ProviderFileVersion lastChange, SideBySideChunkOptions options)
		{
			// LoadDifferences gets firstChange as passed, before null is replaced; null
			// firstChange then means Versions[0] and null lastChange the last entry. lastChange's
			// content goes in as the older text and firstChange's as the newer.
			file.LoadDifferences(firstChange, null);
			if (firstChange == null)
				firstChange = file.Versions[0];
			if (lastChange == null)
				lastChange = file.Versions[file.Versions.Count - 1];
			return FromTwoFiles(lastChange.LoadContentAsLinkedLine(), file.FileType, firstChange.LoadContentAsLinkedLine(), file.FileType, options);
		}

		public static SideBySideChunkCollection FromTwoFiles(LinkedLineCollectionReadOnly older, IFileType olderType, LinkedLineCollectionReadOnly newer, IFileType newerType, SideBySideChunkOptions options)
		{
			LinkedLineCollection newerL = new LinkedLineCollection(newer);
			// Original line numbers are captured before Reset clears them; they become each row's
			// CurrentLineNumber.
			int[] originalLines = GetOriginalLinesWithOffset(newerL);
			newerL.Reset();	// clear off numbering

			// olderL starts as a copy of the newer lines and is handed to ApplyOldToNew;
			// FromLinkedLines then reads each line's OriginalLineNumber as the index of its
			// matching newer line, or -1 for none.
			LinkedLineCollection olderL = new LinkedLineCollection(newerL);
			new LineDiffCollection(older.GetLineCollection(), newer.GetLineCollection(), options).ApplyOldToNew(olderL);
			// Written into the caller's options object so LinesSimilar in FromLinkedLines can
			// strip comments per side.
			options.TypeA = olderType;
			options.TypeB = newerType;
			return FromLinkedLines(olderL, newerL, originalLines, options);
		}

		public static SideBySideChunkCollection FromTwoFiles(StringCollection older, IFileType olderType, StringCollection newer, IFileType newerType, SideBySideChunkOptions options)
		{
			// Same steps as the overload above, starting from plain line lists.
			LinkedLineCollection newerL = new LinkedLineCollection(newer);
			int[] originalLines = GetOriginalLinesWithOffset(newerL);
			newerL.Reset();	// clear off numbering

			LinkedLineCollection olderL = new LinkedLineCollection(newerL);
			new LineDiffCollection(older, newer, options).ApplyOldToNew(olderL);
			options.TypeA = olderType;
			options.TypeB = newerType;
			return FromLinkedLines(olderL, newerL, originalLines, options);
		}

		private static SideBySideChunkCollection FromLinkedLines(LinkedLineCollection older, LinkedLineCollection newer, int[] orgLines, SideBySideChunkOptions options)
		{
			// Insert blank lines in front of both
			older.Insert(0, new LinkedLine("", 0, 0));
			// The blank placeholder at index 0 makes real lines start at 1, matching the leading
			// slot GetOriginalLinesWithOffset leaves in orgLines.
			newer.Insert(0, new LinkedLine("", 0, 0));

			// pull out internal arrays
			LinkedLine[] newerL = newer.ToArray();
			LinkedLine[] olderL = older.ToArray();

			// Main traversal loop:
			int o = 1;	// skipping beginning 0
			// o walks newerL and n walks olderL, despite the letters.
			int n = 1;	// skipping beginning 0
			int changeNumber = 0;
			SideBySideChunkCollection result = new SideBySideChunkCollection();
			while (o < newerL.Length || n < olderL.Length)
			{
				// orgLines has one entry more than newerL, so this read stays in bounds when o has
				// reached newerL.Length while older lines remain.
				int oLine = orgLines[o];
				if (n < olderL.Length && o < newerL.Length && olderL[n].OriginalLineNumber == o)	// identical
				{
					// Each Normal row bumps changeNumber, so difference rows on either side of it
					// get different numbers.
					changeNumber++;
					result.Add(new SideBySideChunk(SideBySideChunkType.Normal, newerL[o].Text, o, olderL[n].Text, n, oLine, -1));
					o++;
					n++;
				}
				else if (n >= olderL.Length || olderL[n].OriginalLineNumber > o)	// insert
				{
					// The older line points past o, so newer line o has no partner and is added;
					// with IgnoreWhitespace a blank line becomes a Normal row with empty texts
					// instead.
					if (options.IgnoreWhitespace && SideBySideChunkOptions.RemoveWhitespace(newerL[o].Text).Length == 0)	// blank line; treat like identical
					{
						changeNumber++;
						result.Add(new SideBySideChunk(SideBySideChunkType.Normal, String.Empty, o, String.Empty, n, oLine, -1));
					}
					else
						result.Add(new SideBySideChunk(SideBySideChunkType.Added, newerL[o].Text, o, String.Empty, -1, oLine, changeNumber));
					o++;
				}
				else if (o >= newerL.Length || olderL[n].OriginalLineNumber < o && olderL[n].OriginalLineNumber != -1)	// delete
				{
					// The older line points back to a newer line already passed, so it is shown as
					// removed.
					result.Add(new SideBySideChunk(SideBySideChunkType.Removed, String.Empty, -1, olderL[n].Text, n, oLine, changeNumber));
					n++;
				}
				else if (n < olderL.Length && olderL[n].OriginalLineNumber == -1)	// possible change
				{
					int end_of_group;
					// Finds the run of unpartnered older lines from n up to end_of_group;
					// o_line_of_group is the newer line paired with the first older line after it,
					// or newerL.Length at the end.
					for (end_of_group = n + 1; end_of_group < olderL.Length; end_of_group++)
					{
						if (olderL[end_of_group].OriginalLineNumber != -1)
							break;
					}
					if (end_of_group > olderL.Length)
						end_of_group = olderL.Length;
					int o_line_of_group = end_of_group < olderL.Length ? olderL[end_of_group].OriginalLineNumber : newerL.Length;
					int end = end_of_group;
					// No newer lines lie between o and that partner, so the whole run is removals.
					if (end_of_group < olderL.Length && o_line_of_group == o)	// just a delete
					{
						for (; n < end; n++)
						{
							if (options.IgnoreWhitespace && SideBySideChunkOptions.RemoveWhitespace(olderL[n].Text).Length == 0)	// blank line; treat like identical
							{
								changeNumber++;
								result.Add(new SideBySideChunk(SideBySideChunkType.Normal, String.Empty, o, String.Empty, n, oLine, -1));
							}
							else
								result.Add(new SideBySideChunk(SideBySideChunkType.Removed, String.Empty, -1, olderL[n].Text, n, oLine, changeNumber));
						}
					}
					else
					{
						// Pairs newer lines o to o_line_of_group-1 with the older run line by
						// line: pairs LinesSimilar accepts become Normal, others Changed, and once
						// one range runs out the rows carry -1 and empty text on that side. Newer
						// A X C against older A B C, with B unpartnered, gives Normal A, Changed
						// X/B, Normal C.
						while (n < end || o < o_line_of_group)	// more of this section to go
						{
							oLine = orgLines[o];
							if (o < o_line_of_group && n < end_of_group && options.LinesSimilar(newerL[o].Text, olderL[n].Text))
							// treat it as an identical pairing even though with convert-to-delete and convert-to-insert on alternative, they're otherwise identical
							{
								changeNumber++;
								result.Add(new SideBySideChunk(SideBySideChunkType.Normal, newerL[o].Text, o, olderL[n].Text, n, oLine, -1));
								o++;
								n++;
							}
							else
							{
								// These locals hold the newerL side yet land in the NewLine
								// fields, because the constructor takes the new side first.
								string oldLineText = String.Empty;
								int oldLineNumber = -1;
								if (o < o_line_of_group)
								{
									oldLineText = newerL[o].Text;
									oldLineNumber = o++;
								}
								string newLineText = String.Empty;
								int newLineNumber = -1;
								if (n < end_of_group)
								{
									newLineText = olderL[n].Text;
									newLineNumber = n++;
								}
								result.Add(new SideBySideChunk(SideBySideChunkType.Changed, oldLineText, oldLineNumber, newLineText, newLineNumber, oLine, changeNumber));
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Entry k+1 holds line k's original number; a line lacking one takes the nearest earlier
		/// number, or -1 before any, and entry 0 is the placeholder row's slot. For numbers 5, -1,
		/// 7 entries 1 to 3 are 5, 5, 7.
		/// </summary>
		private static int[] GetOriginalLinesWithOffset(LinkedLineCollection lines)
		{
			int[] temp = new int[lines.Count + 2];
			int lastLine = -1;
			int k;
			for (k = 0; k < lines.Count; k++)
			{
				int o = lines[k].OriginalLineNumber;
				if (o >= 0)
					lastLine = o;
				else
					o = lastLine;
				temp[k + 1] = o;
			}
			temp[k] = lastLine;
			return temp;
		}
	}

	/// <summary>
	/// Decides which lines count as equal; TypeA and TypeB are filled in by FromTwoFiles.
	/// </summary>
	public class SideBySideChunkOptions
	{
		internal bool		IgnoreComments;
		internal bool		IgnoreWhitespace;
		internal bool		IgnoreCaps;
		internal bool		IgnoreLineNumbers;
		internal IFileType	TypeA;
		internal IFileType	TypeB;
		Regex				_ignoreRegex = null;

		public SideBySideChunkOptions(bool ignoreComments, bool ignoreWhitespace, bool ignoreCaps, bool ignoreLineNumbers, string ignoreRegex)
		{
			this.IgnoreComments = ignoreComments;
			this.IgnoreWhitespace = ignoreWhitespace;
			this.IgnoreCaps = ignoreCaps;
			this.IgnoreLineNumbers = ignoreLineNumbers;
			_ignoreRegex = RegexUtils.ValidateRegex(ignoreRegex, RegexOptions.Compiled);
		}

		/// <summary>
		/// Only space and tab are passed to Transform.Remove.
		/// </summary>
		static string[] whitespaceSubstrings = new string[] { " ", "\t" };
		internal static string RemoveWhitespace(string a)
		{
			return Transform.Remove(a, whitespaceSubstrings);
		}

		internal static string RemoveLineNumbers(string a)
		{
			return Transform.StripLineNumber(a);
		}

		/// <summary>
		/// True only when the constructor stored a non-null regex from ValidateRegex.
		/// </summary>
		internal bool IgnoreRegex { get { return _ignoreRegex != null; } }
		private string ApplyRegex(string line)
		{
			try
			{
				// On a match the line is replaced by what RegexUtils.GetAllCaptures returns for
				// it; with no match, or if the engine throws, the line is kept unchanged.
				Match m = _ignoreRegex.Match(line);
				if (m.Success)
					return RegexUtils.GetAllCaptures(m);
			}
			catch
			{
				// regex engine errors: just ignore
			}
			return line;
		}

		public string NormalizeString(string a)
		{
			// Steps run in a fixed order: comments, spaces and tabs, case, line numbers, regex;
			// only TypeA is used for comments here, and comments are kept when it is null.
			if (this.IgnoreComments && TypeA != null)
				a = TypeA.RemoveComments(a);
			if (this.IgnoreWhitespace)
				a = RemoveWhitespace(a);
			if (this.IgnoreCaps)
				a = a.ToLower();
			if (this.IgnoreLineNumbers)
				a = RemoveLineNumbers(a);
			if (this.IgnoreRegex)
				a = ApplyRegex(a);
			return a;
		}

		internal bool LinesSimilar(string a, string b)
		{
			// Normalizes each side like NormalizeString but with its own file type for comments,
			// then compares exactly; with IgnoreWhitespace and IgnoreCaps, "Foo (x)" and "foo(x)"
			// count as similar.
			if (this.IgnoreComments)
			{
				if (TypeA != null)
					a = TypeA.RemoveComments(a);
				if (TypeB != null)
					b = TypeB.RemoveComments(b);
			}
			if (this.IgnoreWhitespace)
			{
				a = RemoveWhitespace(a);
				b = RemoveWhitespace(b);
			}
			if (this.IgnoreCaps)
			{
				a = a.ToLower();
				b = b.ToLower();
			}
			if (this.IgnoreLineNumbers)
			{
				a = RemoveLineNumbers(a);
				b = RemoveLineNumbers(b);
			}
			if (IgnoreRegex)
			{
				a = ApplyRegex(a);
				b = ApplyRegex(b);
			}
			return a == b;
		}
	}
}
