using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace DalteNex.Util
{
	/// <summary>
	/// Runs an external program with the chosen standard streams redirected. The constructor only
	/// prepares the process: set WorkingDirectory and environment variables, then StartProcess.
	/// Redirected stderr is read to the end in the background from the start, so a program that
	/// writes much to stderr cannot block while the caller reads stdout.
	/// </summary>
	public class ProcessStream : IDisposable
	{
		Process _process;
		PutbackReader _stdoutReader;
		Thread _stderrThread;
		string _stderrText;

		public ProcessStream(string executable, string arguments, bool redirectStdin, bool redirectStdout, bool redirectStderr)
		{
			_process = new Process();
			ProcessStartInfo info = _process.StartInfo;
			info.FileName = executable;
			info.Arguments = arguments;
			info.UseShellExecute = false;
			info.CreateNoWindow = true;
			info.RedirectStandardInput = redirectStdin;
			info.RedirectStandardOutput = redirectStdout;
			info.RedirectStandardError = redirectStderr;
		}

		public string WorkingDirectory
		{
			get { return _process.StartInfo.WorkingDirectory; }
			set { _process.StartInfo.WorkingDirectory = value; }
		}

		public void SetEnvironmentVariable(string name, string value)
		{
			_process.StartInfo.EnvironmentVariables[name] = value;
		}

		public void StartProcess()
		{
			Log.Trace("ProcessStream: {0} {1}", _process.StartInfo.FileName, _process.StartInfo.Arguments);
			_process.Start();

			if (_process.StartInfo.RedirectStandardError)
			{
				_stderrThread = new Thread(new ThreadStart(DrainStderr));
				_stderrThread.IsBackground = true;
				_stderrThread.Start();
			}
		}

		void DrainStderr()
		{
			try { _stderrText = _process.StandardError.ReadToEnd(); }
			catch (Exception ex) { _stderrText = ex.Message; }
		}

		/// <summary>
		/// Raw stdout.
		/// </summary>
		public Stream Stdout
		{
			get { return _process.StandardOutput.BaseStream; }
		}

		public StreamReader StdoutStreamReader
		{
			get { return _process.StandardOutput; }
		}

		public PutbackReader StdoutReader
		{
			get
			{
				if (_stdoutReader == null)
					_stdoutReader = new PutbackReader(_process.StandardOutput);
				return _stdoutReader;
			}
		}

		/// <summary>
		/// All of stderr; waits until the program has closed it.
		/// </summary>
		public TextReader StderrReader
		{
			get
			{
				if (_stderrThread == null)
					return _process.StandardError;
				_stderrThread.Join();
				return new StringReader(_stderrText);
			}
		}

		public StreamWriter StdinWriter
		{
			get { return _process.StandardInput; }
		}

		/// <summary>
		/// Closes stdin, which tells the program that its input has ended.
		/// </summary>
		public void StdinFinished()
		{
			_process.StandardInput.Close();
		}

		public void WaitForProcessExit()
		{
			_process.WaitForExit();
		}

		public int ExitCode
		{
			get { return _process.ExitCode; }
		}

		/// <summary>
		/// Ends a program that is still running and releases the process.
		/// </summary>
		public void Dispose()
		{
			try
			{
				if (!_process.HasExited)
					_process.Kill();
			}
			catch
			{
				// not started, or already gone
			}
			_process.Dispose();
		}
	}
}
