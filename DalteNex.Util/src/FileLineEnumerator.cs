using System;
using System.Collections;
using System.IO;

namespace DalteNex.Util
{
	/// <summary>
	/// Enumerates the lines of a text file; the file is open from the first MoveNext until the
	/// end is reached or Dispose is called.
	/// </summary>
	public class FileLineEnumerator : IEnumerator, IDisposable
	{
		string _path;
		StreamReader _reader;
		string _line;
		bool _done;

		public FileLineEnumerator(string path)
		{
			_path = path;
		}

		public bool MoveNext()
		{
			if (_done)
				return false;
			if (_reader == null)
				_reader = new StreamReader(_path);
			_line = _reader.ReadLine();
			if (_line == null)
			{
				_done = true;
				Dispose();
			}
			return _line != null;
		}

		public object Current
		{
			get
			{
				if (_line == null)
					throw new InvalidOperationException();
				return _line;
			}
		}

		public void Reset()
		{
			Dispose();
			_line = null;
			_done = false;
		}

		public void Dispose()
		{
			if (_reader != null)
			{
				_reader.Close();
				_reader = null;
			}
		}
	}
}
