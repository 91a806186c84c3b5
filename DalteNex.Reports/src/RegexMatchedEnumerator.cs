using System;
using System.Collections;
using System.Text.RegularExpressions;

namespace DalteNex.Reports {
	/// <summary>
	/// Passes on the strings of an inner enumerator that match any of the patterns (include), or
	/// that match none of them (exclude). An include filter with no patterns lets everything
	/// through, so a configuration without an include filter scans every file.
	/// </summary>
	public class RegexMatchedEnumerator : IEnumerator {
		private IEnumerator _inner;
		private Regex[] _patterns;
		private bool _include;

		public RegexMatchedEnumerator(IEnumerator inner, Regex[] patterns, bool include) {
			_inner = inner;
			_patterns = patterns;
			_include = include;
		}

		public object Current {
			get { return _inner.Current; }
		}

		public bool MoveNext() {
			while (_inner.MoveNext()) {
				if (_include && _patterns.Length == 0) {
					return true;
				}
				if (Matches((string) _inner.Current) == _include) {
					return true;
				}
			}
			return false;
		}

		private bool Matches(string s) {
			foreach (Regex pattern in _patterns) {
				if (pattern.IsMatch(s)) {
					return true;
				}
			}
			return false;
		}

		public void Reset() {
			_inner.Reset();
		}
	}
}
