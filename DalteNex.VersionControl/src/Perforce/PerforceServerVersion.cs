/*
 * Parses a Perforce server version string, stored uppercased, into product, platform, year and
 * month, and orders versions by year and month alone. Equality and hashing use the whole
 * uppercased string, so two versions can compare as 0 and still not be equal. IsWindows is worked
 * out from the platform on first use and cached.
 */
using System;
using System.Text.RegularExpressions;
using DalteNex.Util;

namespace DalteNex.VersionControl.Perforce
{
	public class PerforceServerVersion : IComparable
	{
		#region Constructors

		public PerforceServerVersion(string versionString)
		{
			if (versionString == null) 
			{
				throw new ApplicationException("invalid version string");
			} 

            _wholeVersion = versionString.ToUpper();

			if (versionRegex.IsMatch(_wholeVersion)) 
			{
				_product = Parse.UserString(versionRegex, _wholeVersion, 0);
				_platform = Parse.UserString(versionRegex, _wholeVersion, 1);
				_year = Parse.UserInteger(versionRegex, _wholeVersion, 2);
				_month = Parse.UserInteger(versionRegex, _wholeVersion, 3);
			} 
			else 
			{
				throw new ApplicationException("invalid version string");
			}

			// Two-digit years are windowed: "99.2" becomes 1999 and "03.1" becomes 2003.
			if (_year < 100) 
			{
			    if (_year < 50) 
				{
					_year += 2000;
				} 
				else 
				{
					_year += 1900;
				}
			}
        }

		/// <summary>
		/// Placeholder product, platform and change number only satisfy the regex; just the year
		/// and month affect comparisons.
		/// </summary>
		public PerforceServerVersion(int year, int month) : this("any/any/" + year + "." + month + "/12345 (2003/03/10)") 
		{
		}

		#endregion

        #region Methods (Main)...

        public override string ToString()
		{
			return _wholeVersion;
		}

		public override int GetHashCode() 
		{
			return _wholeVersion.GetHashCode();
		}

        public override bool Equals(object x) 
		{
            return x != null && this.ToString().Equals(x.ToString());
        }

		public int CompareTo(object x) 
		{
			// Any argument that is not a PerforceServerVersion makes the cast throw.
			PerforceServerVersion xx = (PerforceServerVersion)x;
			// Month weighs less than year, e.g. 2003.2 becomes 2003002 and 2004.1 becomes 2004001.
			int ourVersion = (_year * 1000) + _month;
			int theirVersion = (xx._year * 1000) + xx._month;
			return ourVersion.CompareTo(theirVersion);
		}

        #endregion

        #region Properties...

        /// <summary>
        /// Returns the version number's "product" string.
        /// </summary>
        public string Product 
		{
            get {
                return _product;
            }
        }

        /// <summary>
        /// Returns the version number's "platform" string.
        /// </summary>
        public string Platform 
		{
            get {
                return _platform;
            }
        }

        private bool _isWindows;
        private bool _foundPlatform;

        /// <summary>
        /// Returns true if this version number specifies a Windows platform.
        /// </summary>
        public bool IsWindows 
		{
            get {
                if (!_foundPlatform) 
				{
                    // Platform is uppercase because the whole string was uppercased, so it is
                    // lowercased before matching "nt" as a prefix or "wind" anywhere.
                    _isWindows = Platform.ToLower().StartsWith("nt") || (Platform.ToLower().IndexOf("wind") >= 0);
                    _foundPlatform = true;
                }
                return _isWindows;
            }
        }

        #endregion

		#region Variables...

        /// <summary>
        /// Product and platform cannot contain '/', letters may precede the year digits, and
        /// anything after the month up to the next '/' is skipped before the change number.
        /// </summary>
        private static Regex versionRegex = new Regex("([^/]+)/([^/]+)/[a-zA-Z]*(\\d+)\\.(\\d+)[^/]*/(\\d+).*", RegexOptions.Compiled);

		private string _product;
		private string _platform;
		private string _wholeVersion;
		private int _year;
		private int _month;

        #endregion
	}
}
