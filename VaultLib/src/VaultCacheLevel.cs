/*
 * Integer cache level constants whose values (0, 2, 3, 7) are not consecutive.
 */
namespace VaultLib
{
	public class VaultCacheLevel
	{
		public const int None = 0;
		public const int Low = 2;
		public const int Medium = 3;
		public const int High = 7;
	}
}
