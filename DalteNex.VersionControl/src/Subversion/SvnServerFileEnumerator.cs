/*
 * Enumerates the URLs listed under a Subversion server path by running "svn list", optionally
 * recursive, and filtering the entries into files and directories. A missing path or revision
 * gives an empty enumeration instead of an error, while other client errors propagate from the
 * constructor.
 */
using System.Collections.Specialized;

namespace DalteNex.VersionControl.Subversion
{
	internal class SvnServerFileEnumerator : SvnClientProcessEnumerator
	{
		public SvnServerFileEnumerator(
			SvnConnection connection,
			string serverUrl,
			bool recursive,
			bool includeFiles,
			bool includeDirectories)
			:
			base( connection )
		{
			_includeFiles = includeFiles;
			_includeDirectories = includeDirectories;
			_baseUrl = serverUrl;

			StringCollection cmd = new StringCollection();
			cmd.Add( "list" );
			cmd.Add( "--non-interactive" );

			if (recursive)
			{
				cmd.Add( "--recursive" );
			}
				
			cmd.Add( serverUrl );

			try
			{
				_reader = _connection.ExecuteCommand( cmd, true );
			}
			catch ( SvnClientException ex )
			{
				if (  ex.IsRevisionDoesNotExist || ex.IsPathDoesNotExist  )
				{
					_reader = null;
				}
				else
				{
					throw;
				}
			}
		}

		public override bool MoveNext()
		{
			while (_reader != null && !_reader.Eof)
			{
				string line = _reader.ReadLine();

				// Blank output lines are skipped.
				if (line.Length == 0)
				{
					continue;
				}

				// A trailing slash marks a directory; it is stripped, so "src/" under base "B"
				// yields "B/src".
				if (line[line.Length-1] == '/')
				{
					if (_includeDirectories)
					{
						line = line.Substring(0, line.Length-1);
						_current = this._baseUrl + "/" + line;
						return true;
					}
				}
				else
				{
					if (_includeFiles)
					{
						_current = this._baseUrl + "/" + line;
						return true;
					}
				}
			}

			// Reached once the output is exhausted, or at once when no reader was opened.
			return false;
		}

		private bool _includeFiles;
		private bool _includeDirectories;
		private string _baseUrl;
	}
}
