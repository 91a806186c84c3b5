using System;

namespace VaultLib
{
	/// <summary>
	/// Queries items by an item's date(s).
	/// </summary>
	public class VaultQueryRequestDates
	{
		/// <summary>
		/// A value of zero means "no filter" in each of the query classes in this file.
		/// </summary>
		public const int DoNotFilter = 0;
		public const int HistoryBefore = 1;
		public const int HistoryAfter = 2;
	}

	/// <summary>
	/// Queries items by an item's date(s), and how the dates should be interpreted.
	/// </summary>
	public class VaultQueryRequestDateTypes
	{
		/// <summary>
		/// IncludePastDays is presumably a count of days back from now, and the remaining values
		/// bound the dates.
		/// </summary>
		public const int DoNotFilter = 0;
		public const int ExcludeAfter = 1;
		public const int ExcludeBefore = 2;
		public const int IncludeRange = 3;
		public const int IncludePastDays = 4;
	}

	/// <summary>
	/// Queries items by an item's label(s).
	/// </summary>
	public class VaultQueryRequestLabelTypes
	{
		public const int DoNotFilter = 0;
		public const int SinceLabel = 1;
		public const int BeforeLabel = 2;
		public const int IncludeRange = 3;
	}

	/// <summary>
	/// Queries items by an item's substring(s), and how the substring should be interpreted.
	/// </summary>
	public class VaultQueryRequestSubstrings
	{
		public const int DoNotFilter = 0;
		public const int FileFolderNames = 1;
		public const int FileExtensions = 2;
	}

	/// <summary>
	/// Queries items by comment.
	/// </summary>
	public class VaultQueryRequestComments
	{
		public const int DoNotFilter = 0;
		public const int AnyComment = 1;
		public const int FilteredComment = 2;
		public const int ExcludedComment = 3;
	}

	/// <summary>
	/// Sorts _Query results enumeration.  Result set will be sorted by the
	/// selected criteria plus the bDescSort option.
	/// </summary>
	public class VaultQueryRequestSort
	{
		/// <summary>
		/// Sort keys run 1 to 6 in the low bits, and DescSort is a high-bit mask OR'ed in, so
		/// DateSort | DescSort = 0x7fff0003.
		/// </summary>
		public const uint DoNotSort = 0;

		/// <summary>
		/// Sort by name.
		/// </summary>
		public const uint NameSort = 1;

		/// <summary>
		/// Sort by user; group by username, then by
		/// one of the NameSort, DateSort, VersionSort,
		/// ActionSort.
		/// </summary>
		public const uint UserSort = 2;

		/// <summary>
		/// Sort by date.
		/// </summary>
		public const uint DateSort = 3;

		/// <summary>
		/// Sort by version descending (based on true).
		/// </summary>
		public const uint VersionSort = 4;

		/// <summary>
		/// Sort by action.
		/// </summary>
		public const uint ActionSort = 5;

		/// <summary>
		/// Sort by comment.
		/// </summary>
		public const uint CommentSort = 6;

		/// <summary>
		/// Ascending sort.  Set this value to zero to sort directories by 
		/// the NameSort, DateSort, VersionSort, or ActionSort keys.
		/// </summary>
		///
		public const uint AscSort = 0;

		/// <summary>
		/// Flag for a descending sort.
		/// </summary>
		///
		public const UInt32 DescSort = 0x7fff0000;
	}
}
