using DalteNex.Util;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// A Provider that ALSO provides access to Job statuses
	/// </summary>
	public interface IProviderChangeJobs
	{
		/// <summary>
		/// return a collection of ChangeJob objects
		/// </summary>
		/// <returns></returns>
		ChangeJobCollection GetChangeJobs();

		/// <summary>
		/// return a list of all known change job statuses
		/// </summary>
		/// <returns></returns>
		string[] GetJobStatuses();
	}
}
