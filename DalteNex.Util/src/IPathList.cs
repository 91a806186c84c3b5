namespace DalteNex.Util
{
	using System.Collections;

	/// <summary>
	/// An unique unordered collection of paths.
	/// </summary>
	public interface IPathList : IEnumerable
	{
		/// <summary>
		/// Adds a file to the list.
		/// </summary>
		void AddFile(string fullPath);

		/// <summary>
		/// Adds a collection of files to the list.
		/// </summary>
		void AddFiles(ICollection fullPaths);

		/// <summary>
		/// Gets the number of files in the list.
		/// </summary>
		int NumFiles { get; }
	}
}
