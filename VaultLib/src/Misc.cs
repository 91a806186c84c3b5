using System;

namespace VaultLib
{
	public class Misc
	{
		/// <summary>
		/// A hash of the string that is the same in every process and on every platform (unlike
		/// String.GetHashCode), so it can name objects shared between processes.
		/// </summary>
		public static int GetStringHashCode(string s)
		{
			int hash = 0;
			foreach (char c in s)
			{
				hash = unchecked(hash * 31 + c);
			}
			return hash;
		}

		/// <summary>
		/// The value in values closest to target; the first one wins a tie.
		/// </summary>
		public static long GetNearest(long target, long[] values)
		{
			long nearest = values[0];
			for (int i = 1; i < values.Length; i++)
			{
				if (Math.Abs(values[i] - target) < Math.Abs(nearest - target))
					nearest = values[i];
			}
			return nearest;
		}
	}
}
