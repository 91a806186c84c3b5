using DalteNex.Util;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// A Provider that supports labeling a collection of files
	/// </summary>
	public interface IProviderSupportsLabels
	{
		/// <summary>
		/// Get the latest details on what labels are on each file
		/// </summary>
		/// <param name="files">The files to get the latest info on</param>
		/// <param name="progress">A place to talk about progress</param>
		void LoadLabels(ProviderFileCollectionReadOnly files, IProgressProvider progress);
	}
}
