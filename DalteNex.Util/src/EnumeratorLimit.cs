/*
 * Wraps an enumerator so that it yields at most maxCount items.
 */
using System;
using System.Collections;

namespace DalteNex.Util
{
	/// <summary>
	/// Enumerates only the first maxCount elements of another enumerator.
	/// </summary>
	public class EnumeratorLimit : IEnumerator
	{
		IEnumerator _inner;
		int _maxCount;
		int _index;

		public EnumeratorLimit(IEnumerator inner, int maxCount)
		{
			_inner = inner;
			_maxCount = maxCount;
			_index = -1;
		}

		public bool MoveNext()
		{
			// With maxCount 2, the first two calls move _index to 0 and 1, and the third stops at
			// 1 + 1 >= 2 without touching the inner enumerator; a maxCount of 0 or less yields
			// nothing.
			if (_index + 1 >= _maxCount)
				return false;
			_index++;
			return _inner.MoveNext();
		}

		public object Current
		{
			get { return _inner.Current; }
		}

		public void Reset()
		{
			_inner.Reset();
			_index = -1;
		}
	}
}
