using System;
using System.Collections;
using System.Diagnostics;

namespace VaultLib
{
	/// <summary>
	/// Trace log by class ("get", "commit", "mutex", ...). A class is written only when the
	/// BooleanSwitch "SimpleLogger.&lt;class&gt;" is on in the application's config
	/// (system.diagnostics/switches); the lines go to the Trace listeners.
	/// </summary>
	public class SimpleLogger
	{
		private static SimpleLogger _log = new SimpleLogger();
		private Hashtable _switches = new Hashtable();

		public static SimpleLogger Log { get { return _log; } }

		public bool IsClassEnabled(string logClass)
		{
			lock (_switches.SyncRoot)
			{
				BooleanSwitch sw = (BooleanSwitch)_switches[logClass];
				if (sw == null)
				{
					sw = new BooleanSwitch("SimpleLogger." + logClass, logClass);
					_switches[logClass] = sw;
				}
				return sw.Enabled;
			}
		}

		public void WriteLine(string logClass, string format, params object[] args)
		{
			if (!IsClassEnabled(logClass))
				return;

			// A message with no arguments is written as it is, since it may hold braces.
			string line = (args == null || args.Length == 0) ? format : String.Format(format, args);
			Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + line, logClass);
		}
	}
}
