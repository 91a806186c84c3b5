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
		TRACE,

		// Names used by callers, as aliases on the scale above (levels are compared).
		Always = SEVER, CRITICAL = SEVER, FatalError = SEVER, ErrorUrgent = SEVER, ErrorImportant = SEVER,
		Error = ERROR, Exceptions = ERROR, ProviderExceptions = ERROR, RoutineErrors = ERROR, Caught = ERROR,
		Warning = WARNG, WARNING = WARNG, Warn = WARNG,
		Info = INFOM, INFORMATION = INFOM, Notes = INFOM, Normal = INFOM, Major = INFOM, Corporate = INFOM,
		Audit = INFOM, TranscriptImportant = INFOM, OPERATION = INFOM, Minimum = INFOM,
		Debug = DEBUG, Data = DEBUG, Detail = DEBUG, Verbose = DEBUG, Developer = DEBUG, Optional = DEBUG,
		ProviderComponent = DEBUG, ProviderCommunication = DEBUG, Execution = DEBUG, FunctionCalls = DEBUG,
		Collapsable = DEBUG, Full = DEBUG,
		Trace = TRACE, Tracing = TRACE, TraceMore = TRACE, DebugL3 = TRACE, Pedantic = TRACE
	}
}
