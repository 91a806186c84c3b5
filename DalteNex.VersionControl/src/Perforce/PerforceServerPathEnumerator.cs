/*
 * Lists depot paths by running "dirs", or "fstat -s" when directories are excluded, for a path
 * spec under a server root with an optional date range. The command runs through a
 * PerforceClientStream, and its chunks are turned into path strings. The constructor reads the
 * first chunk early, so a maxresults error is thrown as PerforceMaxResultsException at
 * construction. That chunk waits in _next and is used by the first MoveNext. Dispose closes the
 * stream and also runs on its own when enumeration ends or construction fails.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Specialized;

namespace DalteNex.VersionControl.Perforce
{
	public class PerforceServerPathEnumerator : IEnumerator, IDisposable
	{
		private PerforceClientStream _s;
		private IEnumerator _chunkEnum;
		private object _current;
		private PerforceChunk _next;

		public PerforceServerPathEnumerator( PerforceConnection connection, string serverRootPath,
			bool includeDirectories, bool includeFiles, bool recursive, DateTime earliestTime, DateTime latestTime )
		{
			StringCollection args = new StringCollection();
			if ( includeDirectories )
			{
				args.Add( "dirs" );
			}
			else
			{
				args.Add( "fstat" );
				args.Add( "-s" );
			}

			// Roots shorter than three characters become "//"; with recursion that gives "//...".
			StringBuilder pathspec = new StringBuilder( ( serverRootPath.Length < 3 ) ? "//" : serverRootPath );

			if ( pathspec[pathspec.Length - 1] != '/' )
			{
				pathspec.Append( "/" );
			}
			if ( recursive )
			{
				pathspec.Append( "..." );
			}
			else
			{
				pathspec.Append( "*" );
			}

			// A revision range is added only when at least one bound lies inside the allowed
			// window; an earliest time inside it with latest at DateTime.MaxValue gives
			// "@<earliest>,#head".
			if ( earliestTime.CompareTo( _earliestPossibleDate ) >= 0 || 
				latestTime.CompareTo( _latestPossibleDate ) <= 0 )
			{
				pathspec.Append( "@" );
				// An earliest time before the floor is clamped to the floor.
				if ( earliestTime.CompareTo( _earliestPossibleDate ) < 0 )
				{
					pathspec.Append( PerforceProvider.GetPerforceDateSpecification( _earliestPossibleDate ) );
				}
				else
				{
					pathspec.Append( PerforceProvider.GetPerforceDateSpecification( earliestTime ) );
				}
				pathspec.Append( "," );
				if ( latestTime.CompareTo( _latestPossibleDate ) < 0 )
				{
					pathspec.Append( "@" + PerforceProvider.GetPerforceDateSpecification( latestTime ) );
				}
				else
				{
					pathspec.Append( "#head" );
				}
			}

			args.Add( pathspec.ToString() );

			_s = new PerforceClientStream( connection, args );
			_chunkEnum = ((PerforceClientStream) _s).GetEnumerator();

			// fstat prints several information lines per file, so only "depotFile" lines and
			// non-information chunks are let through.
			if ( !includeDirectories )
			{
				_chunkEnum = new PathFilterEnumerator( _chunkEnum );
			}

			try
			{
				if ( _chunkEnum.MoveNext() )
				{
					_next = (PerforceChunk) _chunkEnum.Current;
					// An error chunk mentioning maxresults is turned into
					// PerforceMaxResultsException; PerforceServerPathSetEnumerator catches it and
					// splits the query.
					if ( _next.Type == PerforceChunkType.Error &&
						_next.Data.IndexOf( "maxresults" ) > 0 )
					{
						throw new PerforceMaxResultsException();
					}
				}
			}
			catch
			{
				// The stream is closed before rethrowing, so a failed constructor leaves nothing
				// open.
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// Recomputed on each read as one day past the current UTC time.
		/// </summary>
		private DateTime _latestPossibleDate
		{
			get
			{
				return DateTime.UtcNow.AddDays( 1 );
			}
		}

		private static DateTime _earliestPossibleDate = new DateTime( 1992, 1, 1 );

		public void Dispose()
		{
			_chunkEnum = null;
			if ( _s != null )
			{
				_s.Dispose();
				_s = null;
			}
		}


		public bool MoveNext()
		{
			// The chunk read early by the constructor is used first; if it is not an information
			// chunk, reading goes on from the stream.
			if ( _next != null )
			{
				bool success = IsReady( _next );
				_next = null;
				if ( success )
				{
					return true;
				}
			}

			if ( _chunkEnum == null )
			{
				return false;
			}

			while ( _chunkEnum.MoveNext() )
			{
				PerforceChunk chunk = (PerforceChunk) _chunkEnum.Current;
				if ( IsReady( chunk ) )
				{
					return true;
				}
			}
			// Closing at the end releases the stream even if the caller never calls Dispose; later
			// calls see a null _chunkEnum and return false.
			Dispose();
			return false;
		}


		private bool IsReady( PerforceChunk chunk )
		{
			// Only information chunks produce a path, and error and other chunks are skipped.
			if ( chunk.Type == PerforceChunkType.Information )
			{
				// The '#' check runs first, so "//depot/a.c#3" gives "//depot/a.c". A line like
				// "depotFile //depot/a.c" has no '#', so it loses its ten-character prefix
				// instead.
				int len = chunk.Data.LastIndexOf( '#' );
				if ( len > 0 )
				{
					// fstat output includes the revision
					_current = chunk.Data.Substring( 0, len );
				}
				else if ( chunk.Data.StartsWith( "depotFile " ) )
				{
					_current = chunk.Data.Substring( 10 );
				}
				else
				{
					_current = chunk.Data;
				}
				return true;
			}
			return false;
		}


		private class PathFilterEnumerator : PerforceChunkFilterEnumerator
		{
			public PathFilterEnumerator( IEnumerator innerEnum  )
				: base( innerEnum )
			{
			}

			protected override bool IsChunkOk( PerforceChunk chunk )
			{
				// Non-information chunks pass so that errors still reach the maxresults check.
				if ( chunk.Type != PerforceChunkType.Information )
				{
					return true;
				}
				if ( chunk.Data.StartsWith( "depotFile " ) )
				{
					// fstat output chunk
					return true;
				}
				return false;
			}
		}


		public void Reset()
		{
			throw new NotSupportedException( "PerforceServerPathEnumerator.Reset() not supported" );
		}


		public object Current
		{
			get
			{
				return _current;
			}
		}
	}
}
