using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DalteNex.Util
{
	/// <summary>
	/// Version number found in free text, e.g. " 1.14.2 (r1899510)": the first run of numbers
	/// joined by dots.
	/// </summary>
	public class GenericVersionNumber
	{
		static Regex _versionRegex = new Regex(@"(\d+)(?:\.(\d+))?");

		int _major;
		int _minor;
		bool _isValid;

		public GenericVersionNumber(string text)
		{
			Match m = _versionRegex.Match(text == null ? string.Empty : text);
			_isValid = m.Success;
			if (_isValid)
			{
				_major = int.Parse(m.Groups[1].Value);
				_minor = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0;
			}
		}

		public bool IsValid
		{
			get { return _isValid; }
		}

		/// <summary>
		/// Major and minor read as one decimal number, e.g. 1.14 for 1.14.2.
		/// </summary>
		public double MajorMinor
		{
			get { return double.Parse(_major + "." + _minor, CultureInfo.InvariantCulture); }
		}
	}
}
