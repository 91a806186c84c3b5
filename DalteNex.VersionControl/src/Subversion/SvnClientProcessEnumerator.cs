/*
 * Base for enumerators that read Subversion client output through a PutbackReader. Subclasses
 * implement MoveNext, open _reader and set _current. Dispose closes the reader at most once, and
 * Reset always throws NotSupportedException.
 */
using DalteNex.Util;

namespace DalteNex.VersionControl.Subversion
{
	internal abstract class SvnClientProcessEnumerator : System.Collections.IEnumerator, System.IDisposable
	{
		protected SvnConnection _connection;
		protected PutbackReader _reader;
		protected object _current;

		public abstract bool MoveNext();

		protected SvnClientProcessEnumerator(SvnConnection connection)
		{
			_connection = connection;
		}

		public virtual void Dispose()
		{
			if(_reader != null)
			{
				_reader.Close();
				_reader = null;
			}
		}

		public void Reset()
		{
			throw new System.NotSupportedException("SvnClientProcessEnumerator.Reset()");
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
