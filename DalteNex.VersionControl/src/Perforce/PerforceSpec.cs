//csharp
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Text;

using DalteNex.Util;

namespace DalteNex.VersionControl.Perforce
{
	///<summary>
	/// Perforce spec file parser. API symmetric with VersionControl lib PlugInScript
	/// and PlugInData; i.e., for each class here, there is a corresponding Plugin class
	/// and parse* function.
	///</summary>
	internal class PerforceSpec
	{
		/// <summary>
		/// Field name to value map; a repeated field overwrites the earlier value, while
		/// tab-indented lines are appended with newline separators.
		/// </summary>
		private StringHash _data = new StringHash();

		// ----------------------------------------------------------------------
		// Constructor
		// ----------------------------------------------------------------------

		public PerforceSpec(StringCollection lines)
		{
			// Remembers the field that tab-indented continuation lines belong to; an empty line
			// resets it, so indented lines after a gap are ignored.
			string lastKey = null;
			
			foreach (string orig in lines)
			{
				string line = orig;
				// Everything from the first '#' onward is dropped, so a value that contains '#' is
				// cut there as well.
				int comment = line.IndexOf('#');
				if (comment >= 0)
					line = line.Substring(0, comment);
				if (line.Length > 0)
				{
					// A field line must start with a letter and have a colon after position 0;
					// "Client: ws1" stores "ws1" under "Client", while "Description:" with nothing
					// after it only sets lastKey and waits for continuation lines.
					if (Char.IsLetter(line[0]))
					{
						int divider = line.IndexOf(':');
						if (divider > 0)
						{
							lastKey = String.Intern(line.Substring(0, divider).Trim());
							string value = line.Substring(divider + 1).Trim();
	
							if (value.Length > 0)
							{
								_data[lastKey] = value;
							}
						}
					}
					// Under "Description:", the lines "\tfirst" and "\tsecond" build the value
					// "first\nsecond", with the leading tab removed from each.
					if (line[0] == '\t' && lastKey != null)
					{
						if (_data[lastKey] != null)
							_data[lastKey] = _data[lastKey] + "\n" + line.Substring(1);
						else
							_data[lastKey] = line.Substring(1);
					}
				}
				else
				{
					// Empty lines, including lines that held only a comment, end the current
					// field.
					lastKey = null;
				}
			}
		}



		public static PerforceSpec FromCommandOutput(PerforceConnection connection,
			IList args)
		{
			// The stream is disposed only after its output has been read into chunks and parsed.
			using (PerforceClientStream ps = new PerforceClientStream(connection, args))
			{
				PerforceChunkCollection chunks = new PerforceChunkCollection(ps);
				return FromCommandOutput(chunks);
			}
		}


		public static PerforceSpec FromCommandOutput(PerforceConnection connection,
			params string[] args)
		{
			return FromCommandOutput(connection, (IList)args);
		}

		public static PerforceSpec FromCommandOutput(PerforceChunkCollection chunks)
		{

			int i = 0;
			string spec;

			// Joins the text of the Information chunks, starting at chunk 0.
			chunks.CollectDataByType(out spec, ref i, PerforceChunkType.Information);
			// Non-empty information text is parsed; otherwise an exception is thrown, naming
			// either the lack of output or the combined data of all chunks.
			if (spec.Length > 0)
			{
				return new PerforceSpec(
					Parse.BreakIntoLines(spec));
			}
			else if (chunks.Count == 0)
			{
				throw new Exception("Perforce client error: no output");
			}
			else
			{
				throw new Exception("Perforce client error: " +
					chunks.GetCombinedChunkData());
			}
		}

		public PerforceChunkCollection ToCommandStdin(PerforceConnection connection, params string[] args)
		{
			return ToCommandStdin(connection, (IList)args);
		}

		public PerforceChunkCollection ToCommandStdin(PerforceConnection connection, IList args)
		{
			// The spec's own text, from ToString, is fed to the command as its input.
			using (PerforceClientStream ps = new PerforceClientStream(connection,
				args, this.ToString()))
			{
				PerforceChunkCollection chunks = new PerforceChunkCollection(ps);

				// Check for error messages
				StringBuilder emessage = new StringBuilder();
				// Every Error chunk is collected, one per line, and reported in one exception;
				// without errors the chunks are returned.
				foreach (PerforceChunk chunk in chunks)
				{
					if (chunk.Type == PerforceChunkType.Error)
					{
						emessage.AppendFormat("{0}\r\n", chunk.Data);
					}
				}
				if (emessage.Length > 0)
				{
					throw new Exception("Perforce client error: " + emessage.ToString());
				}

				return chunks;
			}
		}

		public StringHash Data
			{ get { return _data; } }

		// ----------------------------------------------------------------------
		// Output
		// ----------------------------------------------------------------------

		///<summary>
		/// Format the Perforce spec as a string.  The output follows Perforce
		/// spec style rules for long values.
		///</summary>
		public void Write(TextWriter writer)
		{
			foreach (StringHash.Pair pair in _data)
			{
				StringCollection value = Parse.BreakIntoLines(
					Transform.NormalizeLineEndings(pair.Value));

				// A one-line value goes after the key and a tab, while longer values put each line
				// on its own tab-indented line, the same form the constructor reads as
				// continuation lines.
				if (value.Count == 1)
				{
					writer.WriteLine("{0}:\t{1}", pair.Key, value[0]);
				}
				else
				{
					writer.WriteLine("{0}:", pair.Key);
					
					foreach (string line in value)
					{
						writer.WriteLine("\t{0}", line);
					}
				}
				// The empty line after each field is what the parser takes as the end of that
				// field.
				writer.WriteLine();
			}
		}

		public override string ToString()
		{
			StringWriter writer = new StringWriter();
			Write(writer);
			string output = writer.ToString();
			writer.Close();
			return output;
		}


	} // class PerforceSpec

} // namespace
