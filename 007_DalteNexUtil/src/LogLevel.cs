namespace DalteNex.Util
{
	/// <summary>
	/// Severity level of an event in the event log.
	/// </summary>
	public enum LogLevel
	{
		/// <summary>
		/// Catastrophic.
		/// </summary>
		SEVER,
		/// <summary>
		/// Error.
		/// </summary>
		ERROR,
		/// <summary>
		/// Warning.
		/// </summary>
		WARNG,
		/// <summary>
		/// Information.
		/// </summary>
		INFOM,
		/// <summary>
		/// Debugging.
		/// </summary>
		DEBUG,
		/// <summary>
		/// Tracing.
		/// </summary>
		TRACE
	}
}
