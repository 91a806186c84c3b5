/*
 * Lists the string names for client option settings, grouped by area: tree display, check-in and
 * check-out behaviour, diff and merge tools, editors and viewers, which dialogs to show, warnings,
 * locale, IDE column visibility, CRC change detection, and cache and backup locations. Only the
 * string values matter wherever they serve as lookup keys, so a constant can be renamed freely,
 * but changing a value means a setting saved under the old string is no longer found. Most values
 * equal their constant names; QueryMaxRows and QueryFetchRows are the exceptions.
 */
namespace VaultLib
{
	/// <summary>
	/// Summary description for VaultOptions.
	/// </summary>
	public class VaultOptions
	{
		public const string		LastRepositoryUniqueID									= "LastRepositoryUniqueID";

		public const string		Recursive												= "Recursive";

		public const string		DoubleClickAction										= "DoubleClickAction";

		public const string		AutoRefresh												= "AutoRefresh";
		/// <summary>
		/// AutoRefresh and AutoRefreshInterval are two distinct keys: one for the on/off setting,
		/// the other for the interval.
		/// </summary>
		public const string		AutoRefreshInterval										= "AutoRefreshInterval";

		public const string		ShowTips												= "ShowTips";
		public const string		DisplayVirtualFolders									= "DisplayVirtualFolders";

		public const string		KeepCheckedOut											= "KeepCheckedOut";
		public const string		RemoveLocalCopy											= "RemoveLocalCopy";
		public const string		UndoLocalCopy											= "UndoLocalCopy";

		public const string		UseChangeSets											= "UseChangeSets";

		public const string		RequireCheckOut											= "RequireCheckOut";

		public const string		CheckInUnchangedFiles									= "CheckInUnchangedFiles";

		public const string		DeleteLocally											= "DeleteLocally";

		public const string		MakeWritable											= "MakeWritable";
		public const string		FileTime												= "FileTime";

		public const string		ExclusiveLocks											= "ExclusiveLocks";

		public const string		Merge													= "Merge";

		public const string		HistoryDiff												= "HistoryDiff";
		/// <summary>
		/// One diff key for each context: history, label, folder and working.
		/// </summary>
		public const string		LabelDiff												= "LabelDiff";
		public const string		FolderDiff												= "FolderDiff";
		public const string		WorkingDiff												= "WorkingDiff";

		/// <summary>
		/// The value does not match the constant name: QueryMaxRows resolves to "HistoryMaxRows"
		/// and QueryFetchRows to "HistoryFetchRows", so search saved settings for those spellings.
		/// </summary>
		public const string		QueryMaxRows											= "HistoryMaxRows";
		public const string		QueryFetchRows											= "HistoryFetchRows";

		public const string		QueryRecursively										= "QueryRecursively";


		/// <summary>
		/// Editor, viewer and locale options each come as a default flag plus a custom key, e.g.
		/// UseDefaultViewer with CustomViewer.
		/// </summary>
		public const string		UseDefaultEditor										= "UseDefaultEditor";
		public const string		CustomEditor											= "CustomEditor";


		public const string		UseDefaultViewer										= "UseDefaultViewer";
		public const string		CustomViewer											= "CustomViewer";

		/// <summary>
		/// CustomDiff and CustomDiff_Args are separate keys, one for the program and one for its
		/// argument string.
		/// </summary>
		public const string		CustomDiff												= "CustomDiff";
		public const string		CustomDiff_Args											= "CustomDiff_Args";

		/// <summary>
		/// Show keys come in file and folder pairs, such as ShowGetLatestFile and
		/// ShowGetLatestFolder, so each dialog can be set separately for files and for folders.
		/// </summary>
		public const string		ShowGetLatestFile										= "ShowGetLatestFile";
		public const string		ShowGetLatestFolder										= "ShowGetLatestFolder";
		public const string		ShowCheckOutFile										= "ShowCheckOutFile";
		public const string		ShowCheckOutFolder										= "ShowCheckOutFolder";
		public const string		ShowUndoCheckOutFile									= "ShowUndoCheckOutFile";
		public const string		ShowUndoCheckOutFolder									= "ShowUndoCheckOutFolder";
		public const string		ShowHistoryFilterFile									= "ShowHistoryFilterFile";
		public const string		ShowHistoryFilterFolder									= "ShowHistoryFilterFolder";
		public const string		ShowEdit												= "ShowEdit";
		public const string		ShowView												= "ShowView";
		public const string		ShowHistoryDiffFile										= "ShowHistoryDiffFile";
		public const string		ShowHistoryDiffFolder									= "ShowHistoryDiffFolder";
		public const string		ShowLabelDiffFile										= "ShowLabelDiffFile";
		public const string		ShowLabelDiffFolder										= "ShowLabelDiffFolder";
		public const string		ShowDiffFile											= "ShowDiffFile";
		public const string		ShowDiffFolder											= "ShowDiffFolder";

		/// <summary>
		/// One Warn key for each warning, each an independent setting.
		/// </summary>
		public const string		WarnFilesToAdd											= "WarnFilesToAdd";
		public const string		WarnCommitFailed										= "WarnCommitFailed";
		public const string		WarnResolveMergeStatus									= "WarnResolveMergeStatus";
		public const string		WarnCommitWrongSharePath								= "WarnCommitWrongSharePath";
		public const string		WarnCheckOutFolder										= "WarnCheckOutFolder";
		public const string		WarnMergeFailedOnGet									= "WarnMergeFailedOnGet";
		public const string		WarnEditBinaryFile										= "WarnEditBinaryFile";

		public const string		UseDefaultLocale										= "UseDefaultLocale";
		public const string		CustomLocale											= "CustomLocale";

		// VAULT.MAIN-ONLY OPTIONS BEGIN
		public const string		StoreDataInWorkingFolders								= "StoreDataInWorkingFolders";
		// VAULT.MAIN-ONLY OPTIONS END

		// IDE-ONLY OPTIONS BEGIN
		public const string		IDEAlwaysShowGetDlg										= "IDEAlwaysShowGetDlg";
		/// <summary>
		/// Column keys share the ShowColumn_ prefix followed by the column name, e.g.
		/// ShowColumn_RemoteSize.
		/// </summary>
		public const string		IDEAlwaysDisconnectFromCurrentServer					= "IDEAlwaysDisconnectFromCurrentServer";
		public const string		ShowColumn_Checkouts									= "ShowColumn_Checkouts";
		public const string		ShowColumn_LocalVersion									= "ShowColumn_LocalVersion";
		public const string		ShowColumn_RemoteVersion								= "ShowColumn_RemoteVersion";
		public const string		ShowColumn_Status										= "ShowColumn_Status";
		public const string		ShowColumn_ModifiedDate									= "ShowColumn_ModifiedDate";
		public const string		ShowColumn_FileType										= "ShowColumn_FileType";
		public const string		ShowColumn_RemoteDate									= "ShowColumn_RemoteDate";
		public const string		ShowColumn_LocalDate									= "ShowColumn_LocalDate";
		public const string		ShowColumn_RemoteSize									= "ShowColumn_RemoteSize";
		public const string		ShowColumn_LocalSize									= "ShowColumn_LocalSize";
		public const string		ShowColumn_CheckoutLocation								= "ShowColumn_CheckoutLocation";
		// IDE-ONLY OPTIONS END

		// VAULT.MAIN-ONLY OPTIONS BEGIN (NOT specific to GUI/SCC clients - ie... shared across all clients on a machine)
		public const string		PromptForOverwrite										= "PromptForOverwrite";
		public const string		MakeBackups												= "MakeBackups";

		/// <summary>
		/// The same program-plus-arguments pairing as CustomDiff and CustomDiff_Args.
		/// </summary>
		public const string		MergeApp_Gui_Exe										= "MergeApp_Gui_Exe";
		public const string		MergeApp_Gui_Args										= "MergeApp_Gui_Args";

		// *NIX & WINDOWS-specific 
		public const string		OverrideNativeEOL										= "OverrideNativeEOL";

		// MACHINE ADMIN-specific
		public const string		DetectModifiedFilesWithCRCs								= "DetectModifiedFilesWithCRCs";
		/// <summary>
		/// Three keys for the CRC size limit: an enable flag, the limit and its units; the limit
		/// number is read together with its units key.
		/// </summary>
		public const string		MaximumSizeForCRCsEnabled								= "MaximumSizeForCRCsEnabled";
		public const string		MaximumSizeForCRCs										= "MaximumSizeForCRCs";
		public const string		MaximumSizeForCRCsUnits									= "MaximumSizeForCRCsUnits";

		// Enhance performance over network filesystems...
		public const string		CacheLocation											= "CacheLocation";
		// Store backups on non-network drives on "other" mounted filesystems (*NIX-specific)
		public const string		BackupLocation											= "BackupLocation";
		/// <summary>
		/// BackupFilesInWorkingFolder is its own key, separate from the BackupLocation path.
		/// </summary>
		public const string		BackupFilesInWorkingFolder								= "BackupFilesInWorkingFolder";

		public const string		VersionCheck											= "VersionCheck";

		// VAULT.MAIN-ONLY OPTIONS END

		public const string     ShowGhostFiles                                          = "ShowGhostFiles";
		/// <summary>
		/// The ghost keys follow the VAULT.MAIN-ONLY OPTIONS END marker, so they lie outside that
		/// group.
		/// </summary>
		public const string     ShowGhostFolders                                        = "ShowGhostFolders";
	}
}
