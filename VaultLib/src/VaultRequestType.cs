namespace VaultLib
{
	/// <summary>
	/// Provides constants for VaultRequestType.
	/// </summary>
	///
	/// <remarks>
	/// VaultRequestType provides constants that are used when specifying a
	/// "request type" argument to the Login3() method of the Vault service.
	/// VaultRequestType.CheckOut is a typical argument request argument, and VaultRequestType.GetFile can be used
	/// to specify a request not related to the check-in/check-out mechanisms.
	/// </remarks>
	public class VaultRequestType
	{
		/// <summary>
		/// VaultRequestType.CheckIn request type.
		/// </summary>
		public const int CheckIn = 1;
		/// <summary>
		/// VaultRequestType.CheckOut request type.
		/// </summary>
		public const int CheckOut = 2;
		/// <summary>
		/// VaultRequestType.AddFile request type.
		/// </summary>
		public const int AddFile = 3;
		/// <summary>
		/// VaultRequestType.GetFile request type.
		/// </summary>
		public const int GetFile = 4;
		/// <summary>
		/// VaultRequestType.AddFolder request type.
		/// </summary>
		public const int AddFolder = 5;
		/// <summary>
		/// VaultRequestType.Share request type.
		/// </summary>
		public const int Share = 6;
		/// <summary>
		/// VaultRequestType.UndoCheckOut request type.
		/// </summary>
		public const int UndoCheckOut = 8;
		/// <summary>
		/// VaultRequestType.Delete request type.
		/// </summary>
		public const int Delete = 9;
		/// <summary>
		/// VaultRequestType.LabelItem request type.
		/// </summary>
		public const int LabelItem = 10;
		/// <summary>
		/// VaultRequestType.Snapshot request type.
		/// </summary>
		public const int Snapshot = 11;
		/// <summary>
		/// VaultRequestType.Move request type.
		/// </summary>
		public const int Move = 12;
		/// <summary>
		/// VaultRequestType.Pin request type.
		/// </summary>
		public const int Pin = 13;
		/// <summary>
		/// VaultRequestType.Unpin request type.
		/// </summary>
		public const int Unpin = 14;
		/// <summary>
		/// VaultRequestType.Rename request type.
		/// </summary>
		public const int Rename = 15;
		/// <summary>
		/// VaultRequestType.Undelete request type.
		/// </summary>
		public const int Undelete = 16;
		/// <summary>
		/// VaultRequestType.Obliterate request type.
		/// </summary>
		public const int Obliterate = 17;
		/// <summary>
		/// VaultRequestType.Backup request type.
		/// </summary>
		public const int Backup = 18;
		/// <summary>
		/// VaultRequestType.Restore request type.
		/// </summary>
		public const int Restore = 19;
		/// <summary>
		/// VaultRequestType.CopyBranch request type.
		/// </summary>
		public const int CopyBranch = 20;
		/// <summary>
		/// VaultRequestType.ShareBranch request type.
		/// </summary>
		public const int ShareBranch = 21;
		/// <summary>
		/// VaultRequestType.PropertyChanged request type.
		/// </summary>
		public const int PropertyChanged = 22;
		/// <summary>
		/// VaultRequestType.Rollback request type.
		/// </summary>
		public const int Rollback = 23;
		/// <summary>
		/// VaultRequestType.ExtPropertyChanged request type.
		/// </summary>
		public const int ExtPropertyChanged = 24;
		/// <summary>
		/// VaultRequestType.ImportLabelFileGroup request type.
		/// </summary>
		public const int ImportLabelFileGroup = 25;
		/// <summary>
		/// VaultRequestType.SystemDelete request type. The ExeObliter.exe uses SystemDelete to move scheduled-for-delete items
		/// into the Deleted bin.
		/// </summary>
		public const int SystemDelete = 26;

		/// <summary>
		/// Introspection.
		/// </summary>
		public static string GetRequestTypeName(int reqType)
		{
			// LabelItem, ImportLabelFileGroup and SystemDelete have no case here and come back as
			// "Unknown", so a name of "Unknown" does not mean the code is invalid.
			switch (reqType)
			{
				// Each case label is one of the constants above, so renumbering a constant changes
				// which input maps to each name without any edit here.
				case CheckIn:
					return "CheckIn";
				case CheckOut:
					return "CheckOut";
				case AddFile:
					return "AddFile";
				case GetFile:
					return "GetFile";
				case AddFolder:
					return "AddFolder";
				case Share:
					return "Share";
				case UndoCheckOut:
					return "UndoCheckOut";
				case Delete:
					return "Delete";
				case Snapshot:
					return "Snapshot";
				case Move:
					return "Move";
				case Pin:
					return "Pin";
				case Unpin:
					return "Unpin";
				case Rename:
					return "Rename";
				case Undelete:
					return "Undelete";
				case Obliterate:
					return "Obliterate";
				case Backup:
					return "Backup";
				case Restore:
					return "Restore";
				case CopyBranch:
					return "CopyBranch";
				case ShareBranch:
					return "ShareBranch";
				case PropertyChanged:
					return "PropertyChanged";
				case Rollback:
					return "Rollback";
				case ExtPropertyChanged:
					return "ExtPropertyChanged";	
			
				// Any value without a case, including 7, 0 and negatives, falls through to
				// "Unknown" rather than throwing.
				default:
					return "Unknown";
			}
			
		}
	}
}
