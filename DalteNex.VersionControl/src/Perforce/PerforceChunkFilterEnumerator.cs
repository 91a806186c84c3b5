/*
 * Wraps an enumerator of PerforceChunk objects and yields only the chunks the subclass's IsChunkOk
 * accepts. Once the inner enumerator runs out it is dropped, so later MoveNext calls keep
 * returning false.
 */
using System.Collections;

namespace DalteNex.VersionControl.Perforce
{
	internal abstract class PerforceChunkFilterEnumerator : IEnumerator
	{
		private IEnumerator _innerEnum;
		private PerforceChunk _current;

		protected abstract bool IsChunkOk( PerforceChunk chunk );

		protected PerforceChunkFilterEnumerator( IEnumerator innerEnum )
		{
			_innerEnum = innerEnum;
		}


		public bool MoveNext()
		{
			if ( _innerEnum == null )
			{
				return false;
			}

			_current = null;
			// Starting from null forces at least one inner MoveNext, and rejected chunks are
			// skipped until one passes.
			while ( _current == null || !IsChunkOk(_current) )
			{
				if ( !_innerEnum.MoveNext() )
				{
					_innerEnum = null;
					return false;
				}
				_current = (PerforceChunk) _innerEnum.Current;
			}
			return true;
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
			_innerEnum.Reset();
		}
	}
}
