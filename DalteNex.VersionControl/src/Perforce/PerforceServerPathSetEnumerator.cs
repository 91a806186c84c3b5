/*
 * Enumerates the union of several PerforceServerPathEnumerator queries queued with AddEnumeration,
 * taking them last-in first-out from a stack. When a recursive query hits
 * PerforceMaxResultsException, the root's immediate subdirectories are listed. A recursive query
 * is then queued for each subdirectory, plus a non-recursive query on the root for its own
 * entries. Non-recursive queries that hit the limit rethrow.
 */
using System;
using System.Collections;

namespace DalteNex.VersionControl.Perforce
{
	public class PerforceServerPathSetEnumerator : IEnumerator
	{
		private object _current = null;
		private PerforceServerPathEnumerator _currentEnum = null;
		private Stack _enumerationParameters = new Stack();

		private struct EnumerationParameters
		{
			public PerforceConnection connection;
			public string serverRootPath;
			public bool includeDirectories;
			public bool includeFiles;
			public bool recursive;
			public DateTime earliestTime;
			public DateTime latestTime;
		};

		public PerforceServerPathSetEnumerator()
		{
		}


		public bool MoveNext()
		{
			// When the current query runs out, the next parameters are popped; false is returned
			// only once the stack is empty.
			while ( _currentEnum == null || !_currentEnum.MoveNext() )
			{
				_currentEnum = null;
				if ( _enumerationParameters.Count == 0 )
				{
					return false;
				}
				EnumerationParameters enumParams = (EnumerationParameters) _enumerationParameters.Pop();
				try
				{
					_currentEnum = new PerforceServerPathEnumerator( enumParams.connection,
						enumParams.serverRootPath, enumParams.includeDirectories, enumParams.includeFiles,
						enumParams.recursive, enumParams.earliestTime, enumParams.latestTime );
				}
				catch ( PerforceMaxResultsException )
				{
					if ( !enumParams.recursive )
					{
						throw;
					}
					// A non-recursive directory listing of the root, which closes itself once it
					// is read to the end.
					IEnumerator tempEnum = new PerforceServerPathEnumerator( enumParams.connection,
						enumParams.serverRootPath, true, false, false,
						enumParams.earliestTime, enumParams.latestTime );
					while ( tempEnum.MoveNext() )
					{
						AddEnumeration( enumParams.connection, tempEnum.Current.ToString(),
							enumParams.includeDirectories, enumParams.includeFiles,
							enumParams.recursive, enumParams.earliestTime, enumParams.latestTime );
					}
					// Queued last, so it pops first: "//depot" over the limit becomes "//depot"
					// non-recursive, then each "//depot/x" recursive.
					AddEnumeration( enumParams.connection, enumParams.serverRootPath,
						enumParams.includeDirectories, enumParams.includeFiles,
						false, enumParams.earliestTime, enumParams.latestTime );
					_currentEnum = null;
				}
			}
			// The value is copied so Current stays valid after the inner enumerator moves on or
			// closes.
			_current = _currentEnum.Current;
			return true;
		}

		public void AddEnumeration( PerforceConnection connection, string serverRootPath,
			bool includeDirectories, bool includeFiles, bool recursive, DateTime earliestTime, DateTime latestTime )
		{
			EnumerationParameters enumParams;
			enumParams.connection = connection;
			enumParams.earliestTime = earliestTime;
			enumParams.includeDirectories = includeDirectories;
			enumParams.includeFiles = includeFiles;
			enumParams.recursive = recursive;
			enumParams.latestTime = latestTime;
			enumParams.serverRootPath = serverRootPath;
			_enumerationParameters.Push( enumParams );
		}

		public object Current
		{
			get
			{
				return _current;
			}
		}

		public void Reset()
		{
			throw new NotSupportedException( "PerforceServerPathEnumerator.Reset() not supported" );
		}
	}
}
