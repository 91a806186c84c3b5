using System;
using DalteNex.Util;

namespace DalteNex.VersionControl.Perforce {
	/// <summary>
	/// Summary description for PerforceChunk.
	/// </summary>
	internal class PerforceChunk {
		/// <summary>
		/// Marks the end of a chunk's data in the stream; it must not occur inside real output.
		/// </summary>
		const string markerEndText = "==== END MARKED SECTION ==== {F138EDF4-912D-4b2d-A207-2A7F30E185D6} ==== {03B39C92-4253-4796-8003-BF3291BD647F} ====";
		static char[] markerEndTextCharArray = markerEndText.ToCharArray();

		PerforceChunkType _type;
		string _data;

		internal PerforceChunk (PutbackReader input) 
		{
			// The first character selects the chunk type; any other character throws and aborts
			// reading.
			switch (input.ReadChar()) 
			{
				case 'E':
					_type = PerforceChunkType.Error;
					break;
				case 'I':
					_type = PerforceChunkType.Information;
					break;
				case 'B':
					_type = PerforceChunkType.Binary;
					break;
				case 'T':
					_type = PerforceChunkType.Text;
					break;
				case 'M':
					_type = PerforceChunkType.MarkedSection;
					break;
				default:
					throw new Exception ("Unknown chunk type");
			}

			_data = input.ReadToMarker(markerEndTextCharArray);
		}

		internal PerforceChunk (PerforceChunkType type, string data) 
		{
			_type = type;
			_data = data;
		}

		public PerforceChunkType Type {
			get { 
				return _type;
			}
		}

		public string Data {
			get {
				return _data;
			}
		}

		/// <summary>
		/// Returns the first line of the output - useful when diagnosing bad commands -
		/// since we dump the rest of the output, we lose any hope of debugging our
		/// own output...
		/// </summary>
		public string FirstLine {
			get {
				string eol;
				int eoln = Parse.FindLineEnding (Data, 0, out eol);
				if (eoln >= 0) {
					return Data.Substring(0, eoln);
				}
				return Data;
			}
		}

		public override String ToString() {
			return Data;
		}

		internal void AppendLine (string data) {
			// technically, this appends a line - part of the implementation protocol of reading char-at-a-time...
			_data += '\n' + data;
		}
	}
}
