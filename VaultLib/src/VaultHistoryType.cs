namespace VaultLib
{
	/// <remarks>
	/// VaultmHistoryType provides constants that are returned with VaultHistoryItem
	/// objects.  The q_Action field of VaultHistoryItem is a string of bytes (200, 220,
	/// etc) that is used to construct the strings displayed in history on a server.
	/// </remarks>
	
	public class VaultHistoryType
	{
		/// <summary>
		/// Item was added via check-in.
		/// </summary>

		public const byte Added = 10;
		/// <summary>
		/// Item was branched from another branch.
		/// </summary>

		public const byte BranchedFrom = 20;
		/// <summary>
		/// Item was branched from another branch.
		/// </summary>

		public const byte BranchedFromItem = 30;
		/// <summary>
		/// Item was as shared from one branch to another.
		/// </summary>

		public const byte BranchedFromShare = 40;
		/// <summary>
		/// Item was branched from another branch.
		/// </summary>

		public const byte BranchedFromShareItem = 50;
		/// <summary>
		/// Item was produced from a check-in.
		/// </summary>

		public const byte CheckIn = 60;
		/// <summary>
		/// Item was created, e.g. it was the first version of a new item in a branch.
		/// </summary>

		public const byte Created = 70;
		/// <summary>
		/// Item was deleted.
		/// </summary>

		public const byte Deleted = 80;
		/// <summary>
		/// Item was labeled.
		/// </summary>

		public const byte Label = 90;
		/// <summary>
		/// Item was moved from another folder.
		/// </summary>

		public const byte MovedFrom = 120;
		/// <summary>
		/// Item was moved to another folder.
		/// </summary>

		public const byte MovedTo = 130;
		/// <summary>
		/// Item is obliterated.
		/// </summary>

		public const byte Obliterated = 140;
		/// <summary>
		/// Item is pinned.
		/// </summary>

		public const byte Pinned = 150;
		/// <summary>
		/// Item has property data that has changed.
		/// </summary>

		public const byte PropertyChange = 160;
		/// <summary>
		/// Item has been renamed.
		/// </summary>

		public const byte Renamed = 170;
		/// <summary>
		/// Items has changed to a new item after being renamed.
		/// </summary>
		
		public const byte RenamedItem = 180;
		/// <summary>
		/// Item was shared to another branch.
		/// </summary>

		public const byte SharedTo = 190;
		/// <summary>
		/// Item is a snapshot.
		/// </summary>

		public const byte Snapshot = 200;
		
		/// <summary>
		/// Item is from a snapshot.
		/// </summary>
		public const byte SnapshotFrom = 201;

		/// <summary>
		/// Item is a snapshot item.
		/// </summary>
		public const byte SnapshotItem = 202;

		/// <summary>
		/// Item has been undeleted.
		/// </summary>

		public const byte Undeleted = 210;
		/// <summary>
		/// Item has unpinned.
		/// </summary>

		public const byte UnPinned = 220;
		
		/// <summary>
		/// Rollback entry added to history item.
		/// </summary>
		public const byte Rollback = 230;

		
		/// <summary>
		/// This takes an int although the constants are bytes, so values above 255 are accepted and
		/// come back as "Unknown".
		/// </summary>
		public static string GetHistoryTypeName(int type)
		{
			// Codes are spaced by 10 apart from 201 and 202, and the unused gaps such as 100 and
			// 110 map to "Unknown".
			switch(type)
			{
				case Added:
					return "Added";
				case BranchedFrom:
					return "BranchedFrom";
				case BranchedFromItem:
					return "BranchedFromItem";
				case BranchedFromShare:
					return "BranchedFromShare";
				case BranchedFromShareItem:
					return "BranchedFromShareItem";
				case CheckIn:
					return "CheckIn";
				case Created:
					return "Created";
				case Deleted:
					return "Deleted";
				case Label:
					return "Label";
				case MovedFrom:
					return "MovedFrom";
				case MovedTo:
					return "MovedTo";
				case Obliterated:
					return "Obliterated";
				case Pinned:
					return "Pinned";
				case PropertyChange:
					return "PropertyChange";
				case Renamed:
					return "Renamed";
				case RenamedItem:
					return "RenamedItem";
				case SharedTo:
					return "SharedTo";
				case Snapshot:
					return "Snapshot";
				case SnapshotFrom:
					return "SnapshotFrom";
				case SnapshotItem:
					return "SnapshotItem";
				case Undeleted:
					return "Undeleted";
				case UnPinned:
					return "UnPinned";
				case Rollback:
					return "Rollback";
				// Any unmatched code, including those gaps, returns "Unknown" instead of throwing,
				// so callers can show it directly.
				default:
					return "Unknown";
			}
		}
	}
}
