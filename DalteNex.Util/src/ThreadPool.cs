using System;
using System.Collections;
using System.Threading;

namespace DalteNex.Util
{
	/// <summary>
	/// Pool of threads for job execution.
	/// </summary>
	public class ThreadPool : IDisposable
	{
		private Thread[] _pool;
		private int _maxJobQueueLength;
		private Queue _jobs = new Queue();
		private ArrayList _current = new ArrayList();

		/// <summary>
		/// Create new thread pool for workers (job executors).
		/// This starts the worker threads immediately
		/// </summary>
		/// <param name="name">Base name for pool thread names, i.e. "BugLink work"</param>
		/// <param name="numConcurrentJobs">Maximum number of jobs that can be done concurrently</param>
		/// <param name="maxJobQueueLength">Maximum number of jobs in queue before excessive jobs block producer</param>
		public ThreadPool( string name, int numConcurrentJobs, int maxJobQueueLength )
		{
			// Zero concurrent jobs creates no workers, and then queued jobs never run.
			_pool = new Thread[ numConcurrentJobs ];
			_maxJobQueueLength = maxJobQueueLength;

			for( int i=0; i<_pool.Length; ++i )
			{
				_pool[i] = new Thread(new ThreadStart(ThreadMain));
				_pool[i].Name = name + ":" + i;
				// Background threads keep the process from being held open on exit if the pool is
				// never disposed.
				_pool[i].IsBackground = true;
				_pool[i].Start();
			}
		}

		public void Dispose() { TerminateAllJobs(); }

		/// <summary>
		/// Utility properties to query this pool.
		/// </summary>
		public int CountMaxConcurrentJobs { get { return _pool.Length; } }
		/// <summary>
		/// The number of jobs that are currently in the queue.
		/// </summary>
		public int CountPendingJobs { get { lock(this) { return _jobs.Count; } } }
		/// <summary>
		/// true iff there are no jobs in the pool, nor any jobs running.
		/// </summary>
		public bool IsIdle { get { lock(this) { return _current.Count == 0 && _jobs.Count == 0; } } }

		/// <summary>
		/// Terminate all work in pool
		/// </summary>
		private void TerminateAllJobs()
		{
			lock( this )
			{
				_jobs.Clear();

				// Aborting ends running jobs as well as idle ones. The pool cannot be used after
				// this, because the thread array is replaced with an empty one.
				foreach( Thread t in _pool )
					t.Abort();

				Log.Trace("ThreadPool terminated");
				_pool = new Thread[ 0 ];
			}
		}

		/// <summary>
		/// Implement this delegate to create a job procedure.
		/// </summary>
		public delegate void JobCallback( object userdata, IProgressProvider progress );

		/// <summary>
		/// Add a job to be executed when a worker thread is ready.
		/// This blocks if the job queue is over capacity.
		/// User data and job callback value are passed through unchanged.
		/// Job data can be retrieved by call to GetUserData() after this thread has completed, or WaitForCompletion() has returned.
		/// </summary>
		/// <param name="userdata">Data object passed to this pools job when executed</param>
		/// <param name="jobCallback">Procedure to call with the user data in a thread goverend by this pool</param>
		/// <param name="progress">Progress provider for this job callback</param>
		/// <param name="progressMessage">Activity message before this job is executed, pass null to not change</param>
		/// <param name="progressSteps">The number of steps to advance the progress provider at the end of this job, pass zero to not change</param>
		/// <returns>The job object that represents the job that was added.</returns>
		public object AddJob(JobCallback jobCallback, object userdata, IProgressProvider progress, string progressMessage, int progressSteps)
		{
			lock( this )
			{
				// A limit of zero or less means the queue has no bound. Otherwise the caller waits
				// until a worker takes a job out.
				while( _maxJobQueueLength > 0 && _jobs.Count >= _maxJobQueueLength )
					Monitor.Wait( this );

				Job job = new Job( jobCallback, userdata, progress, progressMessage, progressSteps );
				_jobs.Enqueue( job );
				// Wakes idle workers and any producers or waiters on this pool.
				StateChanged();

				return job;
			}
		}

		/// <summary>
		/// Add a job to be executed when a worker thread is ready.
		/// This blocks if the job queue is over capacity.
		/// User data and job callback value are passed through unchanged.
		/// Job data can be retrieved by call to GetUserData() after this thread has completed, or WaitForCompletion() has returned.
		/// </summary>
		/// <param name="jobCallback">Procedure to call with the user data in a thread goverend by this pool</param>
		/// <param name="userdata">Data object passed to this pools job when executed</param>
		/// <returns>The job object that represents the job that was added.</returns>
		public object AddJob(JobCallback jobCallback, object userdata )
		{
			return AddJob( jobCallback, userdata, null, null, 0 );
		}
		/// <summary>
		/// Wait for the specified job to complete.
		/// The job object was returned by AddJob().
		/// </summary>
		/// <param name="job">Job object returned from AddJob()</param>
		public void WaitForCompletion( object job )
		{
			lock( this )
				while( _jobs.Contains( job ) || _current.Contains( job ) )
					Monitor.Wait( this );
		}

		/// <summary>
		/// Wait until idle; i.e. all jobs have completed.
		/// Make sure no one is adding jobs while you are waiting for idle!
		/// </summary>
		public void WaitForIdle()
		{
			lock( this )
				while( !IsIdle )
					Monitor.Wait( this );
		}

		/// <summary>
		/// Wakes all threads waiting on stat changes, such as WaitXxxx().
		/// This Notifies the monitored object (pool) that the state (waiting or not for some conditions)
		/// has changed.  This happens when entering the isIdle state, completing a thread, or any other state
		/// which we wait for.
		/// </summary>
		private void StateChanged() { Monitor.PulseAll( this ); }


		/// <summary>
		/// The thread main procedure - loops forever executing jobs.
		/// </summary>
		private void ThreadMain()
		{
			Job job = null;

			try
			{

				while (true) 
				{
					lock( this )
					{
						if( _jobs.Count > 1 && Log.IsTracing )
							Log.Trace("Job queue length = {0}", _jobs.Count );

						while( _jobs.Count == 0 )
							Monitor.Wait( this );
						job = (Job) _jobs.Dequeue();
						// The job is moved from the queue into the running set under one lock, so
						// IsIdle never sees a moment where the job is in neither.
						_current.Add( job );	// add while locked so idle status is updated
					}

					try
					{
						job.Execute();
					}
					catch( ThreadAbortException )
					{
						// thread termination
						return;						
					}
					catch( Exception ex )
					{
						// A failing job is logged and the worker goes on to the next job.
						Log.Write(LogLevel.ERROR, "Exception during job: {0}", ex.ToString() );
					}
					finally
					{
						lock( this )
						{
							_current.Remove( job );
							// Pulsed after every job so that WaitForCompletion, WaitForIdle and
							// blocked producers check again.
							StateChanged();
						}
					}
				}
			}
			catch( Exception ex )
			{
				Log.Write(LogLevel.ERROR, "Exception while waiting for job: {0}", ex.ToString() );
			}
		}

		private class Job
		{
			JobCallback _proc;
			object _userdata;
			IProgressProvider _progress;
			string _progressMessage;
			int _progressSteps;

			public Job(JobCallback jobCallback, object userdata, IProgressProvider progress, string progressMessage, int progressSteps)
			{
				_proc = jobCallback;
				_userdata = userdata;
				_progress = progress;
				_progressMessage = progressMessage;
				_progressSteps = progressSteps;

				// Progress steps are added as soon as the job is queued and completed only after
				// the callback returns, so the total is known before work starts.
				if (_progress != null && _progressSteps > 0)
					_progress.IncreaseNumberOfSteps(_progressSteps);
			}

			public void Execute()
			{
				if (_progress != null && _progressMessage != null)
					_progress.Activity = _progressMessage;

				_proc(_userdata, _progress);

				// If the callback throws, these steps are never completed.
				if (_progress != null && _progressSteps > 0)
					_progress.CompleteSteps(_progressSteps);
			}
		}
	}
}
