using System;
using System.Diagnostics;
using System.Threading;
using System.Net;

namespace VaultClientNetLib {
	/// <summary>
	/// Summary description for PingThread.
	/// </summary>
	internal class PingThread {
		/// <summary>
		/// A reference to the current thread holding this class.
		/// </summary>
		private Thread _threadInstance = null;

		/// <summary>
		/// Time to sleep in between pings.
		/// </summary>
		private TimeSpan _sleepTime;

		/// <summary>
		/// The URL of the web service we'll be pinging.
		/// </summary>
		private string _url = null;

		/// <summary>
		/// Getter/Setter corresponding to the URL of the web service we'll be pinging.
		/// </summary>
		public string Url
		{
			get { return _url; }
			set { _url = value; }
		}

		/// <summary>
		/// Spawns a thread running our Start() method (below), and returns a reference to it.
		/// </summary>
		/// <param name="newThread"></param>
		/// <param name="threadClass"></param>
		internal static bool CreateThreadInstance (out Thread newThread, out PingThread threadClass) {
			// Builds the thread but does not start it; the caller sets Url and calls Start on
			// newThread. On failure both outs are null.
			try {
				//set up new PingThread class
				threadClass = new PingThread();

				//set up a ThreadStart
				ThreadStart newStart = new ThreadStart(threadClass.Start);

				//set up a thread
				newThread = new Thread(newStart);

				//set this thread's private external reference to itself.
				threadClass._threadInstance = newThread;

			} catch {
				newThread = null;
				threadClass = null;
				return false;
			}
			return true;
		}

		/// <summary>
		/// The actual thread.  Send out pings until we don't want 'em no more.
		/// </summary>
		internal void Start () {
			try {
				//The instance reference should be null only if this thread isn't Running
				while (_threadInstance != null && _threadInstance.ThreadState != System.Threading.ThreadState.Stopped) {
					// Sleeping comes first, so the first ping goes out one interval after start.
					Thread.Sleep(_sleepTime);

					// "/Ping?" is appended to Url, so a trailing slash on Url gives a double
					// slash.
					HttpWebRequest HTTPRequest = (HttpWebRequest)WebRequest.Create(_url+"/Ping?");
					WebResponse Response = HTTPRequest.GetResponse();
					// Closing frees the pooled connection. Without it, later pings would block
					// waiting for one.
					Response.Close();
				}
			} catch {
				//Do Nothing
			}
		}
	}
}
