using System;
using System.IO;
using System.Collections;

namespace DalteNex.Util
{
	/// <summary>
	/// Unique paths in the temporary directory, remembered so DeleteTemporaries can remove them.
	/// </summary>
	public static class TemporaryFiles
	{
		static ArrayList _paths = new ArrayList();

		/// <summary>
		/// A new unique path with the given extension ("txt" or ".txt"); the file is not created.
		/// </summary>
		public static string GetTemporaryPath(string extension)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + extension.TrimStart('.'));
			lock (_paths)
				_paths.Add(path);
			return path;
		}

		/// <summary>
		/// Deletes the files handed out so far; files still in use are kept for a later call.
		/// </summary>
		public static void DeleteTemporaries()
		{
			lock (_paths)
			{
				for (int i = _paths.Count - 1; i >= 0; i--)
				{
					string path = (string)_paths[i];
					try
					{
						if (File.Exists(path))
						{
							// Opening it alone fails while it is still open, here as on Windows.
							using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None)) { }
							File.Delete(path);
						}
						_paths.RemoveAt(i);
					}
					catch (Exception ex)
					{
						Log.Write(LogLevel.DEBUG, "Cannot delete temporary file {0}: {1}", path, ex.Message);
					}
				}
			}
		}
	}
}
