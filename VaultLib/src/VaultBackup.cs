/*
 * Holds the file name, description and date of one backup as a plain serializable record. The date
 * is a VaultDateTime, so binary serialization of this class goes through that type's own format,
 * which stores UTC ticks.
 */
namespace VaultLib
{
	[System.Serializable()]
	public class VaultBackup
	{
		protected System.String _strBackupFileName;
		protected System.String _strDescription;
		protected VaultDateTime _strDate;

		//---CTOR------------------------------------------------------------------------------------------------------//
		public VaultBackup() { }

		//---PROPERTIES------------------------------------------------------------------------------------------------//
		public System.String FileName { get { return _strBackupFileName; } set { _strBackupFileName = value; } }
		public System.String Description { get { return _strDescription; } set { _strDescription = value; } }
		public VaultDateTime BackupDate { get { return _strDate; } set { _strDate = value; } }
	}
}
