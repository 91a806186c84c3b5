using System;

namespace DalteNex.Util
{
	/// <summary>
	/// Memory housekeeping.
	/// </summary>
	public static class Memory
	{
		/// <summary>
		/// Runs a full garbage collection and logs the memory still in use.
		/// </summary>
		public static void GarbageCollectAndLogUsage(string reason)
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			Log.Write(LogLevel.DEBUG, "Memory {0}: {1:N0} bytes managed, {2:N0} bytes working set", reason, GC.GetTotalMemory(true), Environment.WorkingSet);
		}
	}
}
