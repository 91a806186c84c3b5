/*
 * Runs a callback repeatedly on a background thread, waiting on an auto-reset event before each
 * run. An event that starts signalled makes the first run happen at once. Pulse allows one more
 * run, and a non-zero TimeoutSeconds also ends each wait after that many seconds. The loop ends
 * when the callback returns false or Shutdown sets the flag, and exceptions from the callback end
 * the thread silently. Start must be called before Pulse has any effect beyond storing one signal.
 */
using System;
using System.Threading;

namespace DalteNex.Util
{
	/// <summary>
	/// Worker thread.
	/// </summary>
	public class WorkerThread : IDisposable
	{
		/// <summary>
		/// Thread job callback.
		/// </summary>
		public delegate bool JobCallback(object userdata);
		JobCallback _proc;
		object _userdata;
		Thread _thread;

		/// <summary>
		/// Set only by Shutdown and checked both before and after each callback run.
		/// </summary>
		bool _shutdown;

		private int _timeoutSeconds;
		public int TimeoutSeconds {
			get { return this._timeoutSeconds;}
			set { this._timeoutSeconds = value; }
		}

		// (Active / Standby) Events
		AutoResetEvent _eventPulse;

		// Object for synchronizing access to object’s methods
		object _lockObject = new object();

		/// <summary>
		/// Creates worker thread.
		/// </summary>
		/// <param name="jobCallback">Job to execute.</param>
		/// <param name="userdata">user parameters.</param>
		public WorkerThread(JobCallback jobCallback, object userdata)
		{
			_proc = jobCallback;
			_userdata = userdata;
			// The event starts signalled, so the first run needs no Pulse.
			_eventPulse = new AutoResetEvent(true);
		}

		/// <summary>
		/// Creates worker thread.
		/// </summary>
		/// <param name="jobCallback">Job to execute.</param>
		/// <param name="userdata">user parameters.</param>
		/// <param name="waitFirst">Wait first.</param>
		public WorkerThread(JobCallback jobCallback, object userdata, bool waitFirst)
		{
			_proc = jobCallback;
			_userdata = userdata;
			_eventPulse = new AutoResetEvent(!waitFirst);
		}

		/// <summary>
		/// Starts work.
		/// </summary>
		public void Start()
		{
			// The thread is created only once; calling Start again does nothing.
			if (_thread == null)
			{
				_thread = new Thread(new ThreadStart(Main));
				_thread.IsBackground = true;
				_thread.Start();
			}
		}

		/// <summary>
		/// Aborts work by simply waiting for the thread to finish.
		/// </summary>
		public void Abort()
		{
			// Only waits for the thread; it returns once the callback returns false or a shutdown
			// happens.
			if (_thread != null)
				_thread.Join();
		}
		/// <summary>
		/// Shuts work by setting the shutdown flag and waiting for the thread to finish.
		/// </summary>
		public void Shutdown()
		{
			if (_thread != null)
			{
				_shutdown = true;
				// The pulse wakes a waiting loop so it can see the flag instead of waiting for a
				// timeout.
				this.Pulse();
				_thread.Join();
			}
		}

		/// <summary>
		/// Pulses work.
		/// </summary>
		public void Pulse()
		{
			// The auto-reset event holds a single signal, so several pulses before the next wait
			// allow only one run.
			_eventPulse.Set();
		}

		/// <summary>
		/// Executed in a separate thread.
		/// </summary>
		void Main()
		{
			if (_proc == null)
				return;

			try
			{
				WaitHandle[] activeSignals = new WaitHandle[] { _eventPulse };
				do
				{
					// A TimeoutSeconds of 0 waits only for a pulse; for example 5 makes the
					// callback also run after 5 seconds without one.
					if (this.TimeoutSeconds == 0) WaitHandle.WaitAll(activeSignals);
					else
					{
						TimeSpan timeOut = new TimeSpan(0, 0, this.TimeoutSeconds);
						WaitHandle.WaitAll(activeSignals, timeOut, true);
					}
				} while (!_shutdown && _proc(_userdata) && !_shutdown);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Disposes of the object.
		/// </summary>
		public void Dispose()
		{
			if (_thread != null)
				_thread.Abort();
		}
	}
}
