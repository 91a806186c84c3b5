using System;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Runtime.InteropServices;
using DalteNex.Util;

namespace DalteNex.GuiUtil
{
	/// <summary>
	/// Various methods to display dialog boxes for picking files, folders, etc.
	/// </summary>
	public class Pickers
	{
		[DllImport("ByIQMsUtil.dll")]
		private static extern int BrowseDirectory(StringBuilder dirPath, string defaultPath, string title, int includeFiles);

		/// <summary>
		/// Returns null when the native picker returns 0; parent is not passed on to it.
		/// </summary>
		public static string DirectoryChooser(Form parent, string title, string initialPath)
		{
			// Capacity 1000 bounds the path the native call can write.
			StringBuilder dirPath = new StringBuilder(1000);
			int result;
			try { result = BrowseDirectory(dirPath, initialPath, title, 0); }
			catch (DllNotFoundException)	// no native picker (not Windows): the WinForms one
			{
				FolderBrowserDialog dirDlg = new FolderBrowserDialog();
				dirDlg.Description = title;
				dirDlg.SelectedPath = initialPath;
				result = (dirDlg.ShowDialog(parent) == DialogResult.OK) ? 1 : 0;
				dirPath.Append(dirDlg.SelectedPath);
			}
			if (result == 0)
				return null;
			else
				return dirPath.ToString();
		}

		/// <summary>
		/// Pick a path for saving a file.
		/// </summary>
		public static string SaveFile(Form parent, string title, string fileType, string fileExtension)
		{
			// Create and show the Save File As Dialog.
			SaveFileDialog saveFileDlg = new SaveFileDialog();
			saveFileDlg.AddExtension = true;
			saveFileDlg.CheckPathExists = true;
			saveFileDlg.CreatePrompt = false;
			saveFileDlg.DefaultExt = fileExtension;
			// The first filter shows only files of the given extension; the second allows any
			// file.
			saveFileDlg.Filter = String.Format("{0} files (*.{1})|*.{1}|All files (*.*)|*.*", fileType, fileExtension);
			saveFileDlg.OverwritePrompt = true;
			saveFileDlg.Title = title;
			saveFileDlg.ValidateNames = true;

            // Returns null when the user cancels.
            if (saveFileDlg.ShowDialog(parent) == DialogResult.OK)
                return saveFileDlg.FileName;
            else
                return null;
		}

        /// <summary>
        /// Pick a path for saving a file currently on disk. The default extension will be the same,
        /// and the file name will be the name of the current file.
        /// </summary>
        /// <param name="parent">The window which should own the save dialog.</param>
        /// <param name="title">String to be displayed in the save dialog's title bar.</param>
        /// <param name="currentPath">Path of a file to be saved.</param>
        /// <returns>Path of the selected file to be used for saving, or null if the save dialog was cancelled.</returns>
        public static string SaveFile(Form parent, string title, string currentPath)
        {
            // Create and show the Save File As Dialog.
            SaveFileDialog saveFileDlg = new SaveFileDialog();
            saveFileDlg.AddExtension = true;
            saveFileDlg.CheckPathExists = true;
            saveFileDlg.CreatePrompt = false;
            saveFileDlg.FileName = Path.GetFileName(currentPath);
            saveFileDlg.DefaultExt = Path.GetExtension(currentPath);
            // GetExtension keeps the leading dot, which DefaultExt and the filter pattern do not
            // want; e.g. ".txt" becomes "txt".
            if (saveFileDlg.DefaultExt.IndexOf('.') >= 0)
                saveFileDlg.DefaultExt = saveFileDlg.DefaultExt.Substring(saveFileDlg.DefaultExt.LastIndexOf('.') + 1);
            saveFileDlg.Filter = String.Format("{0} files (*.{1})|*.{1}|All files (*.*)|*.*", FileTypes.DetermineType(currentPath).Name, saveFileDlg.DefaultExt);
            saveFileDlg.OverwritePrompt = true;
            saveFileDlg.Title = title;
            saveFileDlg.ValidateNames = true;

            if (saveFileDlg.ShowDialog(parent) == DialogResult.OK)
                return saveFileDlg.FileName;
            else
                return null;
        }

		public static string OpenFile(Form parent, string title, string fileType, string fileExtension, string initialPath)
		{
			OpenFileDialog openFileDlg = new OpenFileDialog();

            // Null keeps the dialog's default starting folder.
            if (initialPath != null)
                openFileDlg.InitialDirectory = initialPath;

			openFileDlg.AddExtension = true;
			openFileDlg.CheckFileExists = true;
			openFileDlg.Multiselect = false;
			openFileDlg.ShowReadOnly = false;
			openFileDlg.DereferenceLinks = true;
			// A specific filter needs both type and extension; otherwise only the all-files filter
			// is offered.
			if (fileExtension != null && fileType != null)
			{
				openFileDlg.DefaultExt = fileExtension;
				openFileDlg.Filter = String.Format("{0} files (*.{1})|*.{1}|All files (*.*)|*.*", fileType, fileExtension);
			}
			else
				openFileDlg.Filter = "All files (*.*)|*.*";
			openFileDlg.Title = title;
			openFileDlg.ValidateNames = true;
    
			if (openFileDlg.ShowDialog(parent) == DialogResult.OK)
				return openFileDlg.FileName;
			else
				return null;
		}
	}
}
