using System;
using System.IO;
using System.Text;

namespace DalteNex.Util
{
	/// <summary>
	/// Static class Log provides access to trace logging
	/// </summary>
	public sealed class Log
	{
		static LogLevel _logLevel = LogLevel.DEBUG;			// default logging threshold

		public static string LogFilePath
		{
			get { lock(_logLock) return _logFilePath; }
			set
			{
				if( value == null )
					return;

				// Blank or unchanged paths are ignored, but the untrimmed value is what gets
				// stored.
				string path = value.Trim(); // don't want no spaces @file ends!
				if( path.Length == 0  ||  path == _logFilePath )
					return;

				lock(_logLock)
				{
					if( writer != null )
						Write( LogLevelThreshold, "changed logging path to: " + value );
					Close();
					_logFilePath = value;
				}
			}
		}
		/// <summary>
		/// Get/set the logging threshold. loggable items below the threshold are discarded.
		/// </summary>
		public static LogLevel LogLevelThreshold
		{
			get { return _logLevel; }
			// The notice is written at the new level, so it always passes the threshold it just
			// set.
			set { _logLevel = value; Write( _logLevel, "log level threshold changed to: {0}", _levelNames[(int) _logLevel] ); }
		}

		/// <summary>
		/// Test if current log level is set to its highest setting and additional tracing does not require lots of processing/allocation.
		/// </summary>
		public static bool IsTracing { get { return _logLevel >= LogLevel.TRACE; } }

		/// <summary>
		/// Write message to log formatted with string.format( message, parameters )
		/// </summary>
		/// <param name="level">Logging priority level of message</param>
		/// <param name="format">Format string</param>
		/// <param name="parameters">Parameters to format</param>
		public static void Write(LogLevel level, string format, params object[] p)  { if( level <= _logLevel ) Write( level, string.Format(format, p) ); }
		/// <summary>
		/// Write message to log at TRACE level formatted with string.format( message, parameters )
		/// </summary>
		/// <param name="format">Format string</param>
		/// <param name="parameters">Parameters to format</param>
		public static void Trace(string format, params object[] p) { Write(LogLevel.TRACE, format, p); }

		// just a little more tracing of exceptions
		public static void Write( string description, Exception ex )									{ Write( LogLevel.ERROR, "{0}:\r\n{1}", description, ex.ToString() ); }
		public static void Write( Exception ex )														{ Write( LogLevel.ERROR, "Exception: {0}", ex.ToString() ); }
		public static void Write( LogLevel level, string message )										
		{
			// Larger levels are more verbose; a message is kept only if its level is at or below
			// the threshold.
			if( level > _logLevel )
				return;

			lock(_logLock)
			{
				try
				{
					// Repeats of the last message are only counted. The count is written as a
					// single line before the next different message.
					if( message == _previousMessage )
						count++;
					else
					{
						Open();

						if( count > 0 )
							writer.WriteLine(string.Format("[{0}] Skipped {1} duplicate lines", _levelNames[(int) level], count ));

						_previousMessage = message;
						count = 0;

						string line = string.Format("[{0}] {2} {1}", _levelNames[(int) level], message, DateTime.Now);
						int lineEnd = line.IndexOfAny( _lineEndings );
						// A line goes out whole if it is short or already has a line break within
						// the first 2048 chars; otherwise it is split into 2048-char chunks, each
						// after the first prefixed with "......".
						if( line.Length < _maxLineLength  ||  ( lineEnd >= 0  &&  lineEnd < _maxLineLength ) )
							writer.WriteLine(line);
						else
						{
							for( int i = 0; i < line.Length; )
							{
								int curLength = Math.Min( line.Length - i, _maxLineLength );
								if( i > 0 )
									writer.Write( _lineContinuation );
								writer.WriteLine( line.Substring( i, curLength ) );
								i += curLength;
							}
						}
						writer.Flush();
					}
				}
				catch
				{
					// disregard all errors - nowhere to log this...
				}
			}
		}

		private const int    _maxLineLength = 2048;	// some log readers/editors can't read long lines
		private const string _lineContinuation = "......";	// exactly six chars
		private static char[] _lineEndings = new char[] {'\r', '\n'};
		// LogLevel's own names, by value (its other names are aliases of these).
		private static string[] _levelNames = new string[] {"SEVER", "ERROR", "WARNG", "INFOM", "DEBUG", "TRACE"};


		public static void Write( string message )														{ Write(LogLevel.DEBUG, message); }
		public static void Write( string title, string message )										{ Write(LogLevel.INFORMATION, "{0}: {1}", title, message); }
		public static void Write( string title, string format, params object[] p )						{ Write(LogLevel.INFORMATION, "{0}: {1}", title, string.Format(format, p)); }


		private static void Close()
		{
			if( writer != null )
			{
				try { writer.Close(); }
				catch {}
				writer = null;
			}
		}

		private static void Open()
		{
			if( writer == null )
			{
				if( Product.InUnitTest )
					writer = Console.Error;
				else
				{
					// FileMode.Create empties the file whenever the log is opened, so each run or
					// path change starts a new file. FileShare.ReadWrite lets other programs read
					// it while it is open.
					Stream fs = File.Open(_logFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
					writer = new StreamWriter(fs, Encoding.UTF8);
				}

				// concat system info to the start of our logs

				foreach( string s in SmartEnvironment.GetSystemInfo() )
					writer.WriteLine(s);
				writer.WriteLine("Environment:");
				foreach( string s in SmartEnvironment.GetEnvironmentInfo() )
					writer.WriteLine(s);
			}
		}
		private static string _previousMessage	= null;
		private static int count = 0;
		private static object _logLock = new object();
		private static TextWriter writer = null;
		/// <summary>
		/// Only {0} is used in the format, so the date and time arguments have no effect and the
		/// name is fixed.
		/// </summary>
		private static string _logFilePath = string.Format( @"C:\{0}Log.txt", Product.CompanyShortName, DateTime.Now.ToShortDateString().Replace('/','-'), DateTime.Now.ToLongTimeString().Replace(':','-') );
	}
}
