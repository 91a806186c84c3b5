/*
 * Defines the abstract description of a file type: its name, its extensions, whether it is
 * textual, and its comment syntax held in protected arrays that subclasses fill. The comment
 * arrays drive line handling. RemoveCommentMarkers and RemoveComments clean one line, and
 * DetermineTypes tags every line of a file with LineType flags, carrying open block comments
 * across lines. LineTypeCounter tallies those flags and combines tallies by sum, maximum or
 * minimum.
 */
namespace DalteNex.Util {
  using System;
  using System.Collections;

  public abstract class IFileType : IComparable {
    protected string[] _lineComments = new string[0];
    /// <summary>
    /// Holds opener and closer pairs at even and odd indices. Code here reads index i+1 for each
    /// even i, so the length must be even.
    /// </summary>
    protected string[] _groupComments = new string[0];

    protected string[] _nonEffectiveStrings = new string[0];

    public abstract string   Name {
      get;
    }
    public abstract string[] Extensions {
      get;
    }

    public virtual bool IsTextual {
      get {
        return true;
      }
    }
    /// <summary>
    /// True only for textual types that define at least one line or block comment marker.
    /// </summary>
    public virtual bool IsSourceCode {
      get {
        return (IsTextual  &&  (_lineComments.Length > 0  ||  _groupComments.Length > 0));
      }
    }
    public virtual bool IsGroupedCharacter(char ch) {
      return (char.IsLetterOrDigit(ch)  ||  ch == '_'  ||  ch == ')');
    }
    public virtual bool IsNetImage {
      get {
        return false;
      }
    }

    /// <summary>
    /// Orders types by Name using string comparison. The argument must be an IFileType, otherwise
    /// the cast throws.
    /// </summary>
    public int CompareTo(object x) {
      string _this = this.Name;
      string other = ((IFileType)x).Name;

      return _this.CompareTo(other);
    }



    public string RemoveCommentMarkers(string line) {
      for (int i = 0;  i < _lineComments.Length;  i++) {
        if (line.StartsWith(_lineComments[i])) {
          line = line.Remove(0, _lineComments[i].Length).TrimStart();
        }
      }

      for (int i = 0;  i < _groupComments.Length;  i += 2) {
        if (line.StartsWith(_groupComments[i])) {
          line = line.Remove(0, _groupComments[i].Length).TrimStart();
        }

        if (line.EndsWith(_groupComments[i + 1])) {
          line = line.Substring(0, line.Length - _groupComments[i + 1].Length).TrimEnd();
        }
      }

      return line;
    }

    public string RemoveComments(string line) {
      int count = 0;
      int i = 0;
      int j = 0;

      for (count = 0;  count < _groupComments.Length;  count += 2) {
        i = line.IndexOf(_groupComments[count]);

        if (i >= 0) {
          j = line.IndexOf(_groupComments[count + 1], i);

          if (j >= 0) {
            line = line.Remove(i, (j + _groupComments[count + 1].Length) - i);
            count -= 2;
          }
        }
      }

      count = _lineComments.Length;

      // Cuts from the first occurrence of each line marker to the end of the line. For example, "a
      // b // c" becomes "a  b ".
      while (count-- > 0) {
        i = line.IndexOf(_lineComments[count]);

        if (i >= 0) {
          line = line.Remove(i, line.Length - i);
        }
      }

      return line;
    }

    /// <summary>
    /// Returns one flag set per line, in enumeration order, and the list must hold strings. The
    /// variable endComment carries an unclosed block comment into the following lines. Those lines
    /// are marked Comment, and only the text after the closer is examined further.
    /// </summary>
    public LineType[] DetermineTypes(IList lines) {
      int i    = 0;
      int j    = 0;
      int k    = 0;
      int c    = 0;
      int nlc = _lineComments.Length;
      int ngc = _groupComments.Length;
      string endComment = null;
      LineType[] types = new LineType[lines.Count];

      foreach (string lp in lines) {
        LineType type = 0;
        string   line = lp;

        if (endComment != null) {
          type |= LineType.Comment;
          i = line.IndexOf(endComment);

          if (i >= 0) {
            line       = line.Substring(i + endComment.Length);
            endComment = null;
          }
        }

        if (endComment == null) {
          // Line comments are cut before block comments are searched, so an opener that appears
          // after a line marker is ignored.
          for (i = nlc;  i-- > 0;) {
            j = line.IndexOf(_lineComments[i]);

            if (j >= 0) {
              type |= LineType.Comment;
              line  = line.Remove(j, line.Length - j);
            }
          }

          for (i = 0;  i < ngc;  i += 2) {
            j = line.IndexOf(_groupComments[i]);

            if (j >= 0) {
              type |= LineType.Comment;
              c = line.IndexOf(_groupComments[i + 1], j);

              // A closed span is removed and the same pair is retried. An unclosed opener
              // truncates the line, records the closer for later lines, and stops checking other
              // pairs.
              if (c >= 0) {
                line = line.Remove(j, (c + _groupComments[i + 1].Length) - j);
                i   -= 2;
              }
              else {
                endComment = _groupComments[i + 1];
                line       = line.Substring(0, j);

                break;
              }
            }
          }

          line = line.Trim();

          // Whitespace is set only when nothing else was found. A line emptied by removing a
          // comment stays Comment only.
          if (line.Length == 0) {
            if (type == 0) {
              type = LineType.Whitespace;
            }
          }
          else {
            // A line can be both Comment and Source. If stripping every non-effective string
            // leaves nothing, the line also gets NonEffectiveSource; for example, "{" when "{" is
            // listed.
            type |= LineType.Source;

            foreach (string ne in _nonEffectiveStrings) {
              line = Transform.Remove(line, ne);
            }

            line = line.Trim();
            if (line.Length == 0) {
              type |= LineType.NonEffectiveSource;
            }
          }
        }

        types[k++] = type;
      }

      return types;
    }

    public class LineTypeCounter {
      public int LineCount;
      public int WhitespaceCount;
      public int SourceCount;
      public int NonEffectiveSourceCount;
      public int CommentCount;

      /// <summary>
      /// Non-effective lines are also counted in SourceCount, so this subtraction gives the lines
      /// with real code.
      /// </summary>
      public int EffectiveSourceCount {
        get {
          return (SourceCount - NonEffectiveSourceCount);
        }
      }

      /// <summary>
      /// Adds the field-wise maximum of two tallies. The non-effective count is derived so that the
      /// effective count also gets the maximum. For example, a with 10 source and 8 effective and b
      /// with 9 and 9 give 10 source and 1 non-effective.
      /// </summary>
      public void AccumulateMax(LineTypeCounter a, LineTypeCounter b) {
        this.LineCount                += Math.Max(a.LineCount, b.LineCount);
        this.WhitespaceCount          += Math.Max(a.WhitespaceCount, b.WhitespaceCount);
        this.CommentCount             += Math.Max(a.CommentCount, b.CommentCount);

        int src = Math.Max(a.SourceCount, b.SourceCount);
        int eff = Math.Max(a.EffectiveSourceCount, b.EffectiveSourceCount);

        this.SourceCount              += src;
        this.NonEffectiveSourceCount  += (src - eff);
      }

      /// <summary>
      /// Adds the field-wise minimum of two tallies, deriving non-effective in the same way. For
      /// the a and b example above, this gives 9 source, 8 effective and 1 non-effective.
      /// </summary>
      public void AccumulateMin(LineTypeCounter a, LineTypeCounter b) {
        this.LineCount                += Math.Min(a.LineCount, b.LineCount);
        this.WhitespaceCount          += Math.Min(a.WhitespaceCount, b.WhitespaceCount);
        this.CommentCount             += Math.Min(a.CommentCount, b.CommentCount);

        int src = Math.Min(a.SourceCount, b.SourceCount);
        int eff = Math.Min(a.EffectiveSourceCount, b.EffectiveSourceCount);

        this.SourceCount              += Math.Min(a.SourceCount, b.SourceCount);
        this.NonEffectiveSourceCount  += (src - eff);
      }

      public void AccumulateAdd(LineTypeCounter a) {
        this.LineCount                += a.LineCount;
        this.WhitespaceCount          += a.WhitespaceCount;
        this.SourceCount              += a.SourceCount;
        this.NonEffectiveSourceCount  += a.NonEffectiveSourceCount;
        this.CommentCount             += a.CommentCount;
      }

      /// <summary>
      /// The end index is clamped to the array length, so n may overrun. Each flag is counted
      /// independently, so one line can raise several counts.
      /// </summary>
      public void Accumulate(LineType[] lineTypes, int offset, int n) {
        int l = Math.Min(lineTypes.Length, offset + n);

        for (int i = offset;  i < l;  i++) {
          this.LineCount++;

          if ((lineTypes[i] & LineType.Comment) != 0) {
            this.CommentCount++;
          }

          if ((lineTypes[i] & LineType.Source) != 0) {
            this.SourceCount++;
          }

          if ((lineTypes[i] & LineType.NonEffectiveSource) != 0) {
            this.NonEffectiveSourceCount++;
          }

          if ((lineTypes[i] & LineType.Whitespace) != 0) {
            this.WhitespaceCount++;
          }
        }
      }

      public void Accumulate(LineType[] lineTypes) {
        this.Accumulate(lineTypes, 0, lineTypes.Length);
      }
    }

    /// <summary>
    /// Bits combine. A value of zero means a line has not yet been classified.
    /// </summary>
    [Flags]
    public enum LineType {
      Comment              = 0x01,
      Source               = 0x02,
      NonEffectiveSource   = 0x04,
      Whitespace           = 0x08,
    }
  }
}
