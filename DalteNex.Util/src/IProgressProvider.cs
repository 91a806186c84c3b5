namespace DalteNex.Util
{
	using System;
	using System.Timers;

	/// <summary>
	/// Specifies the API of a component that can display the progress
	/// of a lengthy operation.
	/// </summary>
	public interface IProgressProvider
	{
		/// <summary>
		/// Gets or sets the action text to be displayed.
		/// </summary>
		string Action { get; set; }

		/// <summary>
		/// Gets or sets the activity text to be displayed.
		/// </summary>
		string Activity { get; set; }

		/// <summary>
		/// Indicates that the progress should be made visible.
		/// </summary>
		void MakeVisible();

		/// <summary>
		/// Flushes any accumulated progress display updates.
		/// </summary>
		void Flush();

		/// <summary>
		/// Gets or sets whether automatically flush is enabled.  By default this is set to
		/// true.
		/// </summary>
		bool AutoFlush { get; set; }

		/// <summary>
		/// Specifies that the total number of steps will be increased
		/// by the indicated amount during the lifetime of the operation.
		/// </summary>
		void IncreaseNumberOfSteps(int n);

		/// <summary>
		/// Specifies the current total number of steps in the operation.
		/// </summary>
		void SetNumberOfSteps(int n);

		/// <summary>
		/// Specified that the indicated number of steps are now complete.
		/// </summary>
		void CompleteSteps(int n);

		/// <summary>
		/// Starts the estimation timer, if supported.  Estimation timers
		/// refine an estimate of how much more time is needed to complete the
		/// task.  It's usually only necessary to have a timer active during
		/// low-level synchronous operations such as downloading a file, since
		/// otherwise the back-post progress mechanism already provides a rough
		/// estimate.
		/// </summary>
		void StartEstimationTimer();

		/// <summary>
		/// Stops the estimation timer, if supported.
		/// </summary>
		void StopEstimationTimer();

		/// <summary>
		/// Indicates that the operation is finished.
		/// </summary>
		void Finished();

		/// <summary>
		/// Gets or sets whether the operation can be cancelled.
		/// </summary>
		bool Cancelable { set; }

		/// <summary>
		/// Returns true if the operation was cancelled by the user.
		/// </summary>
		bool Cancelled { get; }
	}
}
