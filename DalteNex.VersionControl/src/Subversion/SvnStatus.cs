using System;
using System.Collections;
using System.Collections.Specialized;

using DalteNex.Util;
namespace DalteNex.VersionControl.Subversion
{
#if false // the enum is built from SvnStatusLocalState.cs, which has the masks the callers use
	/// <summary>
	/// Bit values let callers OR states together as a filter; NoFilter (zero) means every line is
	/// returned.
	/// </summary>
	[FlagsAttribute]
	public enum SvnStatusLocalState 
	{
		NoFilter				= 0x0000,

		Unknown					= 0x0001,
		Normal					= 0x0002,
		Adding					= 0x0004,
		Deleting				= 0x0008,
		Conflict				= 0x0010,
		Modified				= 0x0020,
		Missing					= 0x0040,
		DirectoryFileMismatch	= 0x0080,
		Uncontrolled			= 0x0100,
		Ignored				    = 0x0200,
		NotAvailable		    = 0x0400,		//not applicable
	};
#endif

	internal class SvnStatus
	{
		private SvnStatus()
		{
		}

		public static IEnumerator LoadStatus(SvnConnection connection, string rootPath, bool recursive, SvnStatusLocalState stateFilter)
		{
			return new SvnStatusEnumerator(connection, rootPath, recursive, stateFilter);
		}

		private class SvnStatusEnumerator : SvnClientProcessEnumerator
		{
			private SvnStatusLocalState _stateFilter;

			public SvnStatusEnumerator(SvnConnection connection, string rootPath, bool recursive, SvnStatusLocalState stateFilter)
				: base (connection)
			{
				_stateFilter = stateFilter;

				StringCollection cmdLine = new StringCollection();

				cmdLine.Add("status");
				cmdLine.Add("--non-interactive");
				if (!recursive)
				{
					cmdLine.Add("--non-recursive");
				}
				cmdLine.Add(rootPath);
				
				_reader = _connection.ExecuteCommand (cmdLine, false);
			}

			public override bool MoveNext()
			{
				while (!_reader.Eof)
				{
					string s = _reader.ReadLine();
					// Shorter lines carry no path and are skipped; the path begins at column 6,
					// after the status columns.
					if (s.Length >= 7)
					{
						SvnStatus item = new SvnStatus ();
						item._path = s.Substring(6).Trim();

						// Only the first status column is read; unmatched codes leave the state at
						// Unknown.
						switch (s[0])
						{
							case ' ' : item._localState = SvnStatusLocalState.Normal; break;
							case 'A' : item._localState = SvnStatusLocalState.Adding; break;
							case 'D' : item._localState = SvnStatusLocalState.Deleting; break;
							case 'C' : item._localState = SvnStatusLocalState.Conflict; break;
							case '?' : item._localState = SvnStatusLocalState.Uncontrolled; break;
							case '!' : item._localState = SvnStatusLocalState.Missing; break;
							case 'M' : item._localState = SvnStatusLocalState.Modified; break;
							case 'I' : item._localState = SvnStatusLocalState.Ignored; break;
							case '~' : item._localState = SvnStatusLocalState.DirectoryFileMismatch; break;
						}

						// Returns as soon as one item passes the filter; the loop continues past
						// rejected lines until end of output.
						if (((_stateFilter == SvnStatusLocalState.NoFilter) || ((item.LocalState & _stateFilter) != 0)))
						{
							_current = item;
							return true;
						}
					}
				}
				return false;
			}
		}

		public string RelativeFilePath
		{
			get { return _path; }
		}

		public SvnStatusLocalState LocalState
		{
			get { return _localState; }
		}

		private string _path;
		private SvnStatusLocalState _localState = SvnStatusLocalState.Unknown;
	}
}
