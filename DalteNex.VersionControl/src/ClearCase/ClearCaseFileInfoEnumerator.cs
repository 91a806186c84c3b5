/*
 * Splits command output into non-blank lines up front, then yields a ClearCaseFileInfo for each
 * line that has at least seven fields, skipping the rest without notice.
 */
using System;
using System.IO;
using System.Collections.Specialized;

using DalteNex.Util;

namespace DalteNex.VersionControl.ClearCase {
	public class ClearCaseFileInfoEnumerator : System.Collections.IEnumerator {
		private StringEnumerator		_enum;
		private ClearCaseFileInfo		_current;
		private StringCollection		_lines = new StringCollection();

		public ClearCaseFileInfoEnumerator(string s) {
			if (s != null) {
				StringReader reader = new StringReader(s);
				while (true) {
					string l = reader.ReadLine();
					if (l == null) break;
					l = l.TrimEnd();
					if (l.Length > 0) _lines.Add(l);
				}
			}
			
			_enum = _lines.GetEnumerator();
		}

		#region IEnumerator Members

		/// <summary>
		/// Restarts the line iteration but leaves Current at the last parsed entry.
		/// </summary>
		public void Reset() {
			_enum = _lines.GetEnumerator();
		}

		/// <summary>
		/// Keeps advancing past invalid lines; Current is null until the first MoveNext that
		/// returns true.
		/// </summary>
		public bool MoveNext() {
			while (_enum.MoveNext()) {
				_current = new ClearCaseFileInfo(_enum.Current);
				if (_current.IsValid) {
					return true;
				}
			}
			return false;
		}

		public object Current {
			get { return _current; }
		}

		#endregion
	}
}
