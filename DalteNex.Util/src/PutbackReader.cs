using System;
using System.IO;
using System.Text;


namespace DalteNex.Util
{
	/// <summary>
	/// Text reader with a growable window buffer[a..b) of unread characters; characters can be
	/// pushed back in front of a, and text queued with Append is served after the underlying reader
	/// runs dry.
	/// </summary>
	public class PutbackReader : IDisposable
	{
		private const int bufferMultiple = 16384;

		private char[] buffer = new char[bufferMultiple];

		// Pointers to start and after the last character (as with classic malloc buffers).
		int a, b;

		bool eof;

		TextReader _reader;

		StringBuilder append;

		string lastLineEnder = String.Empty;

		public PutbackReader(TextReader target)
		{
			_reader = target;
			eof = false;
		}

		public void Dispose()
		{
			Close();
		}

		public void Close ()
		{
			if (_reader != null)
			{
				try 
				{
					_reader.Close ();
				}
				catch{}
				_reader = null;
			}
		}

		public bool Eof
		{
			get 
			{
				Preload(1);
				return eof && b-a == 0;
			}
		}

		/// <summary>
		/// Preload at least the specified number of characters.
		/// </summary>
		/// <param name="length"></param>
		/// <returns></returns>
		public int Preload(int length)
		{
			if (b-a >= length || eof)
				return 0;

			// When everything has been consumed, restarting at 0 reclaims the whole buffer without
			// copying.
			if (b > 0 && a == b)
				a = b = 0;

			// Enough space after end of buffer to read without copying?
			if (buffer.Length-(b-a) < length)
			{
				// Resize the buffer (keeping existing data)
				char[] oldBuffer = buffer;
				// Grows to a multiple of 16384; RoundUpToMultiple always adds at least one
				// character, so an exact multiple still grows by a full block.
				buffer = new char[ RoundUpToMultiple(buffer.Length+length, bufferMultiple) ];
				if (b-a > 0)
					Array.Copy(oldBuffer, a, buffer, 0, b-a);
				b -= a;
				a = 0;
			}
			
			// Enough space in the buffer (overall) without shifting existing data?
			if (b+length > buffer.Length)
			{
				// Better to use same size buffer and shift down, assuming
				// a fair amount of space has been vacated since the last shift.
				char[] oldBuffer = buffer;
				buffer = new char[ RoundUpToMultiple(buffer.Length, bufferMultiple) ];
				if (b-a > 0)
					Array.Copy(oldBuffer, a, buffer, 0, b-a);
				b -= a;
				a = 0;
			}

			int totalRead = 0;

			int additionalLengthNeeded = length-(b-a);
			while (additionalLengthNeeded > 0 && !eof)
			{
				// NOTE: ReadBlock and Read are basically broken; even if they return 0, they may not be done.
				// We should just call them repeatedly until they return 0 but the can actually start returning values.
				int thisRead = (_reader != null) ? _reader.ReadBlock(buffer, b, buffer.Length-b) : 0;
				if (thisRead <= 0)
				{
					// Note that calling this will set _reader to null
					this.Close ();
					thisRead = 0;
				}
				// Read!
				if (thisRead == 0 && append != null && append.Length > 0)
				{
					thisRead = Math.Min(append.Length, buffer.Length-b);
					append.ToString(0, thisRead) .CopyTo(0, buffer, b, thisRead);
					append.Remove (0, thisRead);
					if (append.Length == 0)
						eof = true;
				}
				b += thisRead;
				if (thisRead == 0)
					eof = true; // ideally we would check on a/b here as well -- but we don't want to mark PutBack data as eof

				totalRead += thisRead;
				additionalLengthNeeded -= thisRead;
			}
			return totalRead;
		}
		
		/// <summary>
		/// Asks for length characters beyond those already buffered, which forces at least one more
		/// read unless input is exhausted.
		/// </summary>
		public int PreloadMore(int length)
		{
			return Preload(b-a+length);
		}

		public void Ignore (int length)
		{
			this.Preload(length);
			int l = Math.Min(b-a, length);
		    a += l;
		}


		/// <summary>
		/// Returns '\0' at end of input, so a real '\0' in the stream cannot be told apart from
		/// eof.
		/// </summary>
		public char ReadChar()
		{
		    // Return the next buffered character, or '\0' at eof
			if (b > a)
				return buffer[a++];
			if (this.Eof)
				return '\0';
			if (b > a)
				return buffer[a++];
			throw new Exception("shouldn't get here");
		}		

		public string ReadString(int length)
		{
			if (length <= 0 || this.Eof)
				return String.Empty;
			this.Preload(length);
			int qtyToRead = Math.Min(length, b-a);
			string s = new string (buffer, a, qtyToRead);
			a += qtyToRead;
			return s;
		}

		public string ReadToEnd()
		{
			string s = new string (buffer, a, b-a)
				        + (_reader == null ? "" : _reader.ReadToEnd())
					    + (append == null ? "" : append.ToString());
			append = null;
			a = b;
			eof = true;
			this.Close ();
			return s;
		}


		/// <summary>
		/// Pushed-back text is read before anything still buffered; data is placed immediately left
		/// of a, growing or shifting the buffer when there is not enough room.
		/// </summary>
		public void PutBack(string data)
		{
			// Strategy is to shift current buffer right by as much data as there is to put back.
			// The original buffer BEFORE a (e.g. buffer[0] ... buffer[a-1]) is left intact,
			// and so is the original buffer bewteen a and b (buffer[a] ... buffer[b-1]).
			// The remaining data in the buffer, after b (i.e. buffer[b] ... buffer[buffer.Length-1]),
			// is left intact.
			// To shift we (a) enlarge buffer as needed and (b) copy what's between b and the end of 
			// the current buffer (buffer[b] ... buffer[buffer.Length-1]), copy it to
			// the new buffer[newB] ... buffer[buffer.Length-1], and subtract the size of 
			// the data to put back from the buffer variable 'a'.
			// Eventually, if the unread data after b (formely known as b) gets too big,
			// we will probably wish we had implemented a different strategy (like, get rid of b and have a, the
			// unread point, be a down-counter).

			int originalLength = b - a;

			if (data != null && data.Length > 0)
			{
		    	// make sure we have enough room, and if not making a larger buffer
			    // and move the precious (after-a) data, which we want to jam to the end
				if (buffer.Length - originalLength < data.Length)
				{
					char[] oldBuffer = buffer;
					buffer = new char[ RoundUpToMultiple(buffer.Length + data.Length, bufferMultiple) ];
					Array.Copy(oldBuffer, a, buffer, data.Length, originalLength);
					a = data.Length;
					b = a + originalLength;
				}

				// make sure there's enough room to the left of the 'a' index, and if not
				// then shift the data over by making another buffer and moving it 
				if (a < data.Length)
				{
					char[] oldBuffer = buffer;
					buffer = new char[ RoundUpToMultiple(buffer.Length, bufferMultiple) ];
					Array.Copy(oldBuffer, a, buffer, data.Length, originalLength);
					a = data.Length;
					b = a + originalLength;
				}

				// finally copy the "putback" data to the left of a
				Array.Copy(data.ToCharArray(), 0, buffer, a-data.Length, data.Length);
				a -= data.Length;
			}
		}

		public void PutBackLine(string line)
		{
			// Re-adds the line ending that the last ReadLine stripped, so the line reads back
			// exactly as it came in.
			line += lastLineEnder;
			this.PutBack(line);
		}

		public string ReadToMarker(char marker)
		{
			int found;
			while ((found = FindInBuffer(marker)) == -1)
			{
				if (PreloadMore(1) == 0)
					return ReadString(b-a); // dump it all; we're at EOF
			}
			if (found >= a)
			{
				string s = ReadString (found - a);
				this.Ignore (1);
				return s;
			}
			return String.Empty;
		}
		
		public string ReadToMarker(char marker1, char marker2)
		{
			int found;
			while ((found = FindInBuffer(marker1, marker2)) == -1)
			{
				if (PreloadMore(1) == 0)
					return ReadString(b-a); // dump it all; we're at EOF
			}
			if (found >= a)
			{
				string s = ReadString (found - a); 
				this.Ignore (2);
				return s;
			}
			return String.Empty;
		}


		public string ReadToMarker (char[] target)
		{
			int found;
			while ((found = FindInBuffer(target, a, b)) == -1)
			{
				if (Log.IsTracing)
					Log.Trace ("ReadToMarker({0},{1},{2}) not found", a, b, new string (target));
				if (PreloadMore(1) == 0)
					return ReadString(b-a); // dump it all; we're at EOF
			}
			if (found >= a)
			{
				string s = ReadString (found-a); 
				this.Ignore (target.Length);
				return s;
			}
			return String.Empty;
		}

		public string ReadToMarkers (char[][] markerBytes)
		{
			// -1 is sentinel value because FindInBuffer can return -1
			int leastFound = -1;
			int foundMarkerIndex = -1;
			while (! Eof)
			{
				int currFound;
				leastFound = Int32.MaxValue;
				foundMarkerIndex = -1;

				// Searches only up to where a marker starting at the best hit so far would end, so a
				// later marker must start before that hit to win, even when it runs past it; on a tie
				// the highest-numbered marker wins because the loop runs from the end (RcsFile lists
				// "\r\n" after "\r" for this).
				for (int i = markerBytes.Length; i-- > 0; /* */)
				{
					currFound = FindInBuffer(markerBytes[i], a, leastFound == Int32.MaxValue? b : Math.Min(b, leastFound + markerBytes[i].Length) );
					if (currFound >= 0 && currFound < leastFound)
					{
						leastFound = currFound;
						foundMarkerIndex = i;
					}
				}

				if (foundMarkerIndex >= 0)
					break;

				// If we didn't get a hit on the (nonempty) marker array, go to next block for more data
				if (PreloadMore(1) == 0)
					return ReadString(b-a); // dump it all; we're at EOF
			}
			if (foundMarkerIndex >= 0)
			{

				string s = ReadString (leastFound - a);
				Ignore (markerBytes[foundMarkerIndex].Length);
				return s;
			}

			return String.Empty;
		}

		public string ReadToMarkers (string[] markers)
		{
			char[][]charMarkers = new char[markers.Length][];
			for (int i = markers.Length; i-- > 0; /* */)
				charMarkers[i] = markers[i].ToCharArray();
			return this.ReadToMarkers (charMarkers);
		}


		public string ReadLine()
		{
			while (this.FindOneInBuffer('\r', '\n') < 0)
			{
				// Reads in 8192-character steps until a CR or LF is buffered; without one, the
				// rest of the input is returned as the last line with no line ender.
				if (PreloadMore(8192) == 0)
				{
					lastLineEnder = String.Empty;
					return ReadString(b-a);	
				}
			}
			// Ensures a character after a CR is buffered, so a CRLF split across reads is still
			// seen as one line ending.
			PreloadMore(2);
			/* 
			 * Rather than implementing a finite state "find a line given these buffer constriants",
			 * just convert what we have of the buffer to a string and look for a line using the
			 * same algorithm we've already got.  That way we don't have to implement a "different" line
			 * finding algorithm.  That would just increase lines of code and cyclomatic complexity and
			 * create another potential location for bugs.  While this may decrease performance, chances are
			 * the savings in the amount of wasted locking/unlocking and IO round trips will amortize the
			 * savings in the amount of time it takes to create a new string.  Only time will tell.
			 */
			int lineEndPos = Parse.FindLineEnding (this.BufferToString, 0, out lastLineEnder);
			if (lineEndPos >= 0)  // should not need this test because of the above FindOneInBuffer() check
			{
				string s = this.ReadString (lineEndPos);
				Ignore (lastLineEnder.Length);
				return s;
			}
			return "SHOULD NOT GET HERE -- PutbackReader.ReadLine()";
		}


		public void Append (string str)
		{
			if (append == null)
				append = new StringBuilder (str);
			else
				append.Append (str);
		}

		public void Append (string format, params object[] p)
		{
			if (append == null)
				append = new StringBuilder();
			append.AppendFormat(format,p);
		}


		// Assumption: m > 0
		static internal int RoundUpToMultiple(int x, int m)
		{
			return x + (m - x % m);
		}

		private int FindInBuffer (char[] target, int start, int end)
		{
			if (target == null || target.Length < 1)
				throw new Exception ("FindInBuffer: target must not be empty");

			// for efficiency, save j as a local
			int j, iBufferEnd = end - target.Length;
			int target_last_sub = target.Length-1;
			char target_first = target[0];
			char target_last = target[target_last_sub];
			for (int i = start; i <= iBufferEnd; i++)
				if (buffer[i] == target_first &&
				    buffer[i+target_last_sub] == target_last)
				{
					// check the full string
					for (j = target_last_sub; j-- > 1; /* */ )
					{
						if (buffer[i+j] != target[j])
							break;
					}
					if (j <= 0)
						return i;
				}

			return -1;
		}

		private int FindInBuffer (char target)
		{
			for (int i = a; i < b; i++)
				if (buffer[i] == target)
					return i;

			return -1;
		}

		private int FindOneInBuffer (char target1, char target2)
		{
			for (int i = a; i < b; i++)
				if (buffer[i] == target1 || buffer[i] == target2)
					return i;

			return -1;
		}

		private int FindInBuffer (char target1, char target2)
		{
			for (int iBufferEnd = b-1, i=a; i < iBufferEnd; i++)
				if (buffer[i] == target1 && buffer[i+1] == target2)
					return i;

			return -1;
		}



		private string BufferToString
		{
			get { return new string (buffer, a, b-a); }
		}
	}
}
