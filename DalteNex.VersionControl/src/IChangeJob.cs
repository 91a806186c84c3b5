using System;
using DalteNex.Util;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// Status of a Job
	/// </summary>
	public interface IChangeJob : IComparable
	{
		/// <summary>
		/// Get the job name
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Set the job status
		/// </summary>
		/// <param name="provider">The Provider to query</param>
		/// <param name="status">The new status</param>
		void SetStatus(Provider provider, string status);

		/// <summary>
		/// If status has been pushed and the Job knows how, commit it to the server
		/// </summary>
		/// <param name="provider">The Provider to query</param>
		void PushStatusToServer(Provider provider);
	}
}
