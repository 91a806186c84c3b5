using System;
using System.Collections;
using System.Collections.Specialized;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// Line difference by E. Myers' O(ND) algorithm ("An O(ND) Difference Algorithm and Its
	/// Variations", 1986), in its linear-space form: the middle snake splits the problem in two.
	/// Execute returns the edits that turn sequence A into sequence B, in ascending order.
	/// </summary>
	public class MyersDiff
	{
		public enum EditType
		{
			Added,
			Deleted,
			Changed
		}

		/// <summary>
		/// One edit. Positions are zero-based. Added: StartA is the number of A lines before the
		/// insertion. Deleted: StartB is the number of B lines before the place the A lines were.
		/// Changed: Length lines of A at StartA are replaced by Length lines of B at StartB.
		/// </summary>
		public class Edit
		{
			public readonly EditType Type;
			public readonly int StartA;
			public readonly int StartB;
			public readonly int Length;

			public Edit(EditType type, int startA, int startB, int length)
			{
				Type = type;
				StartA = startA;
				StartB = startB;
				Length = length;
			}
		}

		public class EditScript : ReadOnlyCollectionBase
		{
			internal void Add(Edit edit)
			{
				InnerList.Add(edit);
			}

			public Edit this[int k]
			{
				get { return (Edit)InnerList[k]; }
			}
		}

		private int[] _a;
		private int[] _b;
		private bool[] _modifiedA;
		private bool[] _modifiedB;
		private int[] _down;
		private int[] _up;

		public MyersDiff(StringCollection a, StringCollection b)
		{
			// Equal lines get equal numbers, so the comparison below is exact.
			Hashtable numbers = new Hashtable();
			_a = Number(a, numbers);
			_b = Number(b, numbers);
		}

		public MyersDiff(int[] a, int[] b)
		{
			_a = a;
			_b = b;
		}

		private static int[] Number(StringCollection lines, Hashtable numbers)
		{
			int[] ret = new int[lines.Count];
			for (int i = 0; i < ret.Length; i++)
			{
				object n = numbers[lines[i]];
				if (n == null)
				{
					n = numbers.Count;
					numbers[lines[i]] = n;
				}
				ret[i] = (int)n;
			}
			return ret;
		}

		public EditScript Execute()
		{
			int n = _a.Length;
			int m = _b.Length;
			_modifiedA = new bool[n];
			_modifiedB = new bool[m];
			_down = new int[2 * (n + m + 1) + 2];
			_up = new int[2 * (n + m + 1) + 2];
			Lcs(0, n, 0, m);

			// Lines not marked modified pair up in order. Each run of modified lines between two
			// pairs is one change, split into Changed for the lines both sides have and Added or
			// Deleted for the rest, because an Edit has a single Length.
			EditScript script = new EditScript();
			int i = 0, j = 0;
			while (i < n || j < m)
			{
				if (i < n && j < m && !_modifiedA[i] && !_modifiedB[j])
				{
					i++;
					j++;
					continue;
				}
				int startA = i, startB = j;
				while (i < n && _modifiedA[i]) i++;
				while (j < m && _modifiedB[j]) j++;
				int common = Math.Min(i - startA, j - startB);
				if (common > 0)
					script.Add(new Edit(EditType.Changed, startA, startB, common));
				if (i - startA > common)
					script.Add(new Edit(EditType.Deleted, startA + common, startB + common, i - startA - common));
				else if (j - startB > common)
					script.Add(new Edit(EditType.Added, startA + common, startB + common, j - startB - common));
			}
			return script;
		}

		/// <summary>
		/// Marks the lines of A[lowerA..upperA) and B[lowerB..upperB) that are not in a longest
		/// common subsequence.
		/// </summary>
		private void Lcs(int lowerA, int upperA, int lowerB, int upperB)
		{
			while (lowerA < upperA && lowerB < upperB && _a[lowerA] == _b[lowerB])
			{
				lowerA++;
				lowerB++;
			}
			while (lowerA < upperA && lowerB < upperB && _a[upperA - 1] == _b[upperB - 1])
			{
				upperA--;
				upperB--;
			}
			if (lowerA == upperA)
			{
				while (lowerB < upperB) _modifiedB[lowerB++] = true;
			}
			else if (lowerB == upperB)
			{
				while (lowerA < upperA) _modifiedA[lowerA++] = true;
			}
			else
			{
				int x, y;
				MiddleSnake(lowerA, upperA, lowerB, upperB, out x, out y);
				Lcs(lowerA, x, lowerB, y);
				Lcs(x, upperA, y, upperB);
			}
		}

		/// <summary>
		/// Runs the forward and the reverse search at once, and returns the point where their
		/// furthest reaching paths meet.
		/// </summary>
		private void MiddleSnake(int lowerA, int upperA, int lowerB, int upperB, out int retX, out int retY)
		{
			int max = _a.Length + _b.Length + 1;
			int downK = lowerA - lowerB;
			int upK = upperA - upperB;
			int delta = (upperA - lowerA) - (upperB - lowerB);
			bool oddDelta = (delta & 1) != 0;
			int downOffset = max - downK;
			int upOffset = max - upK;
			int maxD = ((upperA - lowerA + upperB - lowerB) / 2) + 1;

			_down[downOffset + downK + 1] = lowerA;
			_up[upOffset + upK - 1] = upperA;

			for (int d = 0; d <= maxD; d++)
			{
				for (int k = downK - d; k <= downK + d; k += 2)
				{
					int x;
					if (k == downK - d)
						x = _down[downOffset + k + 1];
					else
					{
						x = _down[downOffset + k - 1] + 1;
						if (k < downK + d && _down[downOffset + k + 1] >= x)
							x = _down[downOffset + k + 1];
					}
					int y = x - k;
					while (x < upperA && y < upperB && _a[x] == _b[y])
					{
						x++;
						y++;
					}
					_down[downOffset + k] = x;
					if (oddDelta && upK - d < k && k < upK + d && _up[upOffset + k] <= _down[downOffset + k])
					{
						retX = _down[downOffset + k];
						retY = retX - k;
						return;
					}
				}
				for (int k = upK - d; k <= upK + d; k += 2)
				{
					int x;
					if (k == upK + d)
						x = _up[upOffset + k - 1];
					else
					{
						x = _up[upOffset + k + 1] - 1;
						if (k > upK - d && _up[upOffset + k - 1] < x)
							x = _up[upOffset + k - 1];
					}
					int y = x - k;
					while (x > lowerA && y > lowerB && _a[x - 1] == _b[y - 1])
					{
						x--;
						y--;
					}
					_up[upOffset + k] = x;
					if (!oddDelta && downK - d <= k && k <= downK + d && _up[upOffset + k] <= _down[downOffset + k])
					{
						retX = _down[downOffset + k];
						retY = retX - k;
						return;
					}
				}
			}
			throw new ApplicationException("MyersDiff: the paths did not meet");
		}
	}
}
