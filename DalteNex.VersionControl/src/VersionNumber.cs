/*
 * Static helpers that cast a version number to its orderable form (null if it is not orderable),
 * compare versions and hash them by FullName, VCName and IsLocal, plus an exception for pairs
 * whose order can't be told.
 */
using System;

namespace DalteNex.VersionControl
{
	public class VersionNumber
	{
		public static IProviderFileVersionNumberOrderable MakeOrderable(IProviderFileVersionNumber versionNumber)
		{
			if(!(versionNumber is IProviderFileVersionNumberOrderable))
				return null;

			return (IProviderFileVersionNumberOrderable)versionNumber;
		}

		public static bool Equals(IProviderFileVersionNumber v1, IProviderFileVersionNumber v2)
		{
			// A null v2 gives false, but a null v1 throws.
			return	v2 != null &&
					v1.FullName == v2.FullName &&
					v1.VCName == v2.VCName &&
					v1.IsLocal == v2.IsLocal;
		}
		public static int GetHashCode(IProviderFileVersionNumber v)
		{
			// NOTE: Full name can be null
			return (v.FullName + v.IsLocal.ToString() + v.VCName).GetHashCode();
		}
	}


	public class VersionsNotOrderableException : Exception
	{
		public VersionsNotOrderableException(IProviderFileVersionNumber a, IProviderFileVersionNumber b) :
			base ("Can't tell which version is older, " + a.FullName + " or " + b.FullName)
		{
		}
	}
}
