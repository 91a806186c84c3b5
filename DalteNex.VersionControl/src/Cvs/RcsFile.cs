using System;
using System.IO;

using System.Collections;
using System.Collections.Specialized;
using DalteNex.Util;

namespace DalteNex.VersionControl.Cvs
{
	/// <summary>
	/// This class provides parsing of an RCS file.  Since CVS is built on
	/// top of RCS, this can also be used to parse CVS files.
	/// </summary>
	internal class RcsFile
	{
		/// <summary>
		/// Reads an RCS file from a FileInfo.  Optionally will read all of the
		/// text of each revision.
		/// </summary>
		public RcsFile (FileInfo file, bool parseContent)
		{
			// Opens the archive as text; the finally block closes the reader on every path,
			// including the validation throws.
			_fileInfo = file;
			PutbackReader reader = new PutbackReader (file.OpenText ());
			try
			{
				// The admin header must come first: it holds "head", "symbols" and "expand", and
				// the loop below starts reading right after it.
				_header = ParseRcsSection (reader);
				if (!_header.ContainsKey ("head"))
				{
					throw new Exception ("No 'head' revision information");
				}

				if (!CvsRevision.IsRevision (_header ["head"]))
				{
					throw new Exception ("'head' revision isn't a valid CVS revision number");
				}

				string word = string.Empty;

				// Delta headers run until the "desc" keyword; every revision-number line before it
				// begins one delta block.
				while (word != "desc")
				{
					word = reader.ReadToMarkers (RcsFile._lineMarkers).Trim ();
					if (CvsRevision.IsRevision (word))
					{
						RcsFile.RcsContentSection section = new RcsFile.RcsContentSection ();

						StringHash revInfo = ParseRcsSection (reader);

						section.Revision = word;
						section.Author = revInfo ["author"];
						section.NextRev = CvsRevision.IsRevision (revInfo ["next"]) ? revInfo ["next"] : null;

						// RCS dates are dot-separated "y.m.d.h.m.s"; two-digit years predate 2000,
						// so "99.12.31.23.59.59" becomes 1999-12-31 23:59:59.
						string [] dateParts = revInfo ["date"].Split ('.');
						int y = int.Parse (dateParts [0]);
						section.TimestampGMT = new DateTime (y < 100 ? y + 1900 : y, int.Parse (dateParts [1]), int.Parse (dateParts [2]), int.Parse (dateParts [3]), int.Parse (dateParts [4]), int.Parse (dateParts [5]));
						// StringHash lookup of an absent key is used as-is here; GetVersions falls
						// back to a hash of the change when this is null.
						section.CommitId = revInfo ["commitid"];

						// We can get both old-style RCS revision numbers (1.1, 1.1.2.3)
						// for CVS files where every file has a different number, or
						// new-style changeset numbers (1.1, 1.2.1) that can be compared
						// against other files of the same tag to compare commits.
						// 
						// If this is an old-style branch, skip it.
						if (new CvsRevision (word).ParentBranch == null)
						{
							_sections.Add (section);
						}
					}
				}

				// Delta texts follow "desc" in the same stream, so they can only be read after
				// every header has been added, and SetNext needs both.
				if (parseContent)
				{
					_sections.AddReader (reader);
					// Must run after AddReader: the links use NextRev from the headers and need
					// every section present.
					_sections.SetNext ();
				}
			}
			finally
			{
				reader.Close ();
			}
		}

		/// <summary>
		/// Gets the revision number of the head (tip) of the file's revision
		/// history.
		/// </summary>
		/// <value>A RevisionSpecifier containing the HEAD revision</value>
		public CvsRevision HeadRevision
		{
			get
			{
				return new CvsRevision (_header ["head"]);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the file contains binary data.
		/// </summary>
		public bool IsBinary
		{
			get
			{
				// The keyword-expansion mode in the header contains 'b' for binary archives, for
				// example "expand @b@".
				return _header.ContainsKey ("expand") && _header ["expand"].IndexOf ('b') >= 0;
			}
		}

		/// <summary>
		/// Gets the last modification timestamp of the file in GMT.
		/// </summary>
		public DateTime LastModifiedGMT
		{
			get
			{
				return _fileInfo.LastWriteTime.ToUniversalTime ();
			}
		}

		/// <summary>
		/// Gets the author of each revision of the file
		/// </summary>
		/// <value>A Set of authors (as string objects)</value>
		public Set Authors
		{
			get
			{
				Set s = new Set ();
				foreach (RcsFile.RcsContentSection section in _sections)
				{
					s.Add (section.Author);
				}
				return s;
			}
		}

		/// <summary>
		/// Maps symbol name to revision string, for example "REL_1:1.4"; a missing or malformed
		/// "symbols" entry yields an empty map instead of an exception.
		/// </summary>
		public StringHash Labels
		{
			get
			{
				StringHash result = new StringHash ();
				try
				{
					/* It seems that CVS uses the name '\t' to separate symbols... and tabs don't appear in the symbol names anyhow, so it's safe
					 * to use it to split the string up by.
					 */
					foreach (string line in DalteNex.Util.Parse.Split (_header ["symbols"], '\t'))
					{
						/* The structure of a symbol definition is "symname:revision" where the part after the colon is a revision number.
						 */
						string s = line.Trim ();
						int ind = s.IndexOf (':');

						// Entries without a colon are skipped; a later duplicate name overwrites
						// the earlier one.
						if (ind >= 0)
						{
							result [s.Substring (0, ind)] = s.Substring (ind + 1);
						}
					}
				}
				catch
				{
				}
				return result;
			}
		}

		public ProviderFileVersionCollectionReadOnly GetVersions (ProviderFile providerFile)
		{
			ProviderFileVersionCollection results = new ProviderFileVersionCollection ();

			StringHash resultLabels = Labels;

			Log.Write (LogLevel.Trace, "converting {0}", providerFile == null ? "?" : providerFile.Name);
			foreach (RcsFile.RcsContentSection section in _sections)
			{
				Log.Write (LogLevel.Trace, "converting {0} to version", section.Revision);

				// create a change object to apply to this version
				Change ch = new Change ();
				ch.Author = section.Author;
				ch.Message = section.LogMessage;
				ch.TimeStampGmt = section.TimestampGMT;
				// Without a commitid the change identity falls back to a hash of the change's text
				// form, so revisions sharing a commitid share an Id.
				ch.Id = section.CommitId == null ? ch.ToString ().GetHashCode () : section.CommitId.GetHashCode ();

				// create the result version and add it
				ProviderFileVersion result = new ProviderFileVersion (providerFile, new CvsRevision (section.Revision), ch);
				results.Add (result);

				// get the labels for this section
				foreach (StringHash.Pair resultPair in resultLabels)
				{
					// Several labels may point at one revision, so every pair is checked rather
					// than stopping at the first match.
					if (resultPair.Value == result.VersionNumber.Name)
					{
						result.AddLabel (resultPair.Key);
					}
				}

				// put the content into the revision
				if (!IsBinary)
				{
					// Content is only attached when parseContent was set; otherwise Content stays
					// null for every section.
					if (section.Next == null)
					{
						/* If this has no next, then it is the HEAD revision
						 * and contains a copy of the complete file content
						 */
						result.SetContent (section.Content);
					}
					else
					{
						/* If this has a next revision, then the content is a diff between
						 * the next and previous revisions.  Since our class storage model
						 * is based on complete versions with diffs, we need to attach
						 * the diffs to the next version (not this version)
						 * Therefore, search for the revision we diffed against
						 */
						ProviderFileVersion nextVersion = results.FindByVersionNumber (new CvsRevision (section.Next.Revision));

						// Sections are in archive order, newest first, so the later revision that
						// a diff belongs to has already been added to results.
						if (nextVersion != null)
						{
							nextVersion.Diffs = DalteNex.VersionControl.LineDiffCollectionReadOnly.FromRcsDiff (section.Content);
						}
						else
						{
							Log.Write (LogLevel.Debug, "RcsFile.GetVersion(): no place to attach differences");
						}
					}
				}
			}

			Log.Write (LogLevel.Trace, "GetVersions() complete with {0}", results.Count);
			return results;
		}

		/// <summary>
		/// One delta: header fields come from the admin part, LogMessage and Content from the delta
		/// text part.
		/// </summary>
		private class RcsContentSection
		{
			public string Revision;
			public string LogMessage;
			public DateTime TimestampGMT;
			public string Author;
			public string CommitId;

			internal StringCollection Content;
			/// <summary>
			/// Back-link set by SetNext: the section whose "next" names this one, that is, the
			/// revision this delta's diff is applied to.
			/// </summary>
			public RcsFile.RcsContentSection Next;

			public string NextRev;
		}

		private class RcsContentSectionCollection : CollectionBase
		{
			public RcsContentSectionCollection ()
				: base ()
			{
			}

			public RcsContentSectionCollection (PutbackReader reader)
				: base ()
			{
				AddReader (reader);
			}

			public RcsContentSectionCollection (RcsFile.RcsContentSectionCollection x)
				: base ()
			{
				AddRange (x);
			}

			public void Add (RcsFile.RcsContentSection x)
			{
				this.InnerList.Add (x);
			}

			public void AddRange (RcsFile.RcsContentSectionCollection x)
			{
				this.InnerList.AddRange (x);
			}

			public void AddReader (PutbackReader reader)
			{
				// Each call consumes one delta text; null at end of stream stops the loop.
				while (ParseRcsContentSection (reader) != null)
				{
				};
			}

			public RcsFile.RcsContentSection FindByRevision (string revision)
			{
				if (revision != null && revision.Length > 0)
				{
					foreach (RcsFile.RcsContentSection section in this.InnerList)
					{
						if (section.Revision == revision)
							return section;
					}
				}
				return null;
			}

			/// <summary>
			/// Reverses the "next" chain: a section named by another's NextRev gets that other as
			/// its Next. Sections without a matching revision keep Next null.
			/// </summary>
			public void SetNext ()
			{
				foreach (RcsFile.RcsContentSection section in this)
				{
					RcsFile.RcsContentSection sectionnext = FindByRevision (section.NextRev);
					if (sectionnext != null)
					{
						sectionnext.Next = section;
					}
				}
			}

			private RcsFile.RcsContentSection ParseRcsContentSection (PutbackReader reader)
			{
				string markerItem;
				do
				{
					if (reader.Eof)
						return null;
					markerItem = reader.ReadToMarkers (RcsFile._lineMarkers);
				} while (!CvsRevision.IsRevision (markerItem));

				markerItem = string.Intern (markerItem);
				// Reuses the section parsed from the header so log and text land on it. For a
				// skipped branch revision a new object is filled and then dropped.
				RcsFile.RcsContentSection rval = FindByRevision (markerItem);
				if (rval == null)
				{
					rval = new RcsFile.RcsContentSection ();
				}
				rval.LogMessage = Parse.Join (ParseRcsContentNameValuePair (reader, "log"), "\r\n");
				rval.Content = ParseRcsContentNameValuePair (reader, "text");
				return rval;
			}

			private StringCollection ParseRcsContentNameValuePair (PutbackReader reader, string title)
			{
				string line;
				StringCollection rval = new StringCollection ();
				do
				{
					if (reader.Eof)
						return null;

					line = reader.ReadToMarkers (RcsFile._lineMarkers);
				} while (line != title);

				line = reader.ReadToMarkers (RcsFile._lineMarkers);

				if (line.Length > 0 && line [0] == '@')
					line = line.Substring (1);

				bool eof;
				while (true)
				{
					// Stops on a lone closing "@" line or end of stream, but never before at least
					// one line has been taken.
					if (rval.Count > 0 && (line == "@" || reader.Eof))
						break;

					int len = line.Length;
					// A line ending in a single unescaped "@" closes the string; "@@" at the end
					// is an escaped at-sign, not a terminator.
					eof = len >= 2 && line [len - 1] == '@' && line [len - 2] != '@' || len == 1 && line == "@";

					if (eof)
						line = line.Substring (0, len - 1);

					// Unescape only after removing the terminator so that a trailing "@@" keeps
					// one "@".
					line = Transform.Replace (line, "@@", "@");
					rval.Add (line);

					if (eof)
						break;

					line = reader.ReadToMarkers (RcsFile._lineMarkers);
				};
				return rval;
			}
		};

		/// <summary>
		/// Parses an RCS header record block, which is a list of keyname/value pairs
		/// followed by a semicolon on its own line.
		/// </summary>
		internal static StringHash ParseRcsSection (PutbackReader reader)
		{
			int i;
			StringHash rval = new StringHash ();
			// A header block ends at the first blank line, so the read stops at two consecutive
			// line endings of the same style (LF, CR or CRLF).
			string lump = reader.ReadToMarkers (new char [] []
			{
				new char [] { '\n', '\n' },
				new char [] { '\r', '\n', '\r', '\n' },
				new char [] { '\r', '\r' }
			});

			foreach (string line in lump.Split (';'))
			{
				string aLine = line.Trim ();
				for (i = 0; i < aLine.Length; i++)
				{
					if (char.IsWhiteSpace (aLine [i]))
						break;
				}

				if (i != 0)
				{
					string name = string.Intern (aLine.Substring (0, i).ToLower ());
					// The key runs up to the first whitespace; the value is the rest, or empty
					// when the line holds only a key.
					string value = i < aLine.Length ? aLine.Substring (i + 1).TrimStart () : string.Empty;

					if (value.Length >= 2 && value [0] == '@' && value [value.Length - 1] == '@')
					{
						// strip the leading and trailing @@ quotes, if they're there
						value = value.Substring (1, value.Length - 2);
					}
					else if (value.IndexOfAny (RcsFile._lineDelimiters) >= 0)
					{
						// concatenate multi-line values into a tab-delimited string
						string [] valueLines = value.Split (RcsFile._lineDelimiters);
						StringCollection concatenatedValueLines = new StringCollection ();
						foreach (string valueLine in valueLines)
						{
							if (valueLine.Length > 0)
								concatenatedValueLines.Add (valueLine.Trim ());
						}
						value = Parse.Join (concatenatedValueLines, "\t");
					}

					rval [name] = value;
				}
			}
			return rval;
		}

		private FileInfo _fileInfo;
		private DalteNex.Util.StringHash _header = new DalteNex.Util.StringHash ();
		private RcsFile.RcsContentSectionCollection _sections = new RcsFile.RcsContentSectionCollection ();

		/// <summary>
		/// Line endings of any style are accepted: LF, CR, or CRLF.
		/// </summary>
		static char [] [] _lineMarkers = new char [] []
		{
		    new char[] { '\n' }, 
		    new char[] { '\r' }, 
		    new char[] { '\r', '\n' }
		};

		static char [] _lineDelimiters = new char [] { '\n', '\r' };
	};
}
