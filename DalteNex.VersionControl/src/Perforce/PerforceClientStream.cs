/*
 * Runs the Perforce command-line client as a child process and exposes its standard output as an
 * enumeration of PerforceChunk objects. Construction starts the process at once. It writes a
 * count, a character-set line, each argument and any extra stdin text to the child's standard
 * input. The enumerator parses one chunk per MoveNext from stdout until parsing throws, then waits
 * for exit and either ends, throws the stderr text or restarts on a port-exhaustion message.
 * GetAllOutput and GetAllOutputAsLines wrap that loop and turn any Error chunk into an exception.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;
using DalteNex.Util;


namespace DalteNex.VersionControl.Perforce
{
  public class PerforceClientStream: IEnumerable, IDisposable
	{
		private ProcessStream _process = null;
		private PerforceConnection _connection;
		private IList _args;
		private string _stdin;

		private PerforceChunkCollection _chunks = null;

		/// <summary>
		/// The process is started here, so a failure to launch or feed the client surfaces from the
		/// constructor, after StartProcess has disposed the half-built process.
		/// </summary>
		public PerforceClientStream(PerforceConnection connection, IList args, string stdin)
		{
			_connection = connection;
			_args = args;
			_stdin = stdin;
			StartProcess();
		}	

		public PerforceClientStream(PerforceConnection connection, IList args)
			: this(connection, args, null)
			{}

		public PerforceClientStream(PerforceConnection connection, params string[] args)
			: this(connection, args, null)
			{}

		private void StartProcess()
		{
			// Disposing first lets StartProcess be called again by the enumerator's Reset: any
			// previous child is released before a new one replaces it.
			Dispose();
			_process = new ProcessStream(PerforceClientPath, "from-stdin", true, true, true);
			_process.SetEnvironmentVariable("P4DIFF", "");

			foreach(StringHash.Pair p in _connection.Parameters)
			{
				// Only connection parameters whose key begins with "P4" reach the child's
				// environment, each decoded through ByteForm.DecodeStringOrClearText first.
				if (p.Key.StartsWith("P4"))
				{

					string val = ByteForm.DecodeStringOrClearText(p.Value);
					// A P4PASSWD entry that decodes to an empty string is not set at all.
					bool empty_password = p.Key == "P4PASSWD" && val.Length == 0;
					if (! empty_password)
						_process.SetEnvironmentVariable(p.Key, val);
				}
			}

			_process.StartProcess();

			try
			{
				Log.Write(LogLevel.ProviderCommunication, "---- Perforce client ({0}) ----",
					PerforceCharacterSet);

				// The count is one more than the arguments because the character-set line counts
				// as an item: two args give "3", then "utf8" or "winansi", then both args.
				_process.StdinWriter.WriteLine("{0}", _args.Count + 1);

				// Hack (mostly) to avoid Perforce hang on UTF-8
				// characters in paths when EDU version installed.
				_process.StdinWriter.WriteLine("{0}", PerforceCharacterSet);

				foreach(string arg in _args)
				{
					_process.StdinWriter.WriteLine(arg);
					Log.Write(LogLevel.ProviderCommunication, "arg: {0}", arg);
				}

				// Extra input follows the arguments unchanged, with no line break added, and only
				// when it is non-empty.
				if (_stdin != null && _stdin.Length > 0)
				{
					Log.Trace("to stdin:\n{0}", _stdin);
					_process.StdinWriter.Write(_stdin);
				}

				// Input is closed only after every line is written; any failure on the way
				// disposes the child and rethrows the original exception.
				_process.StdinFinished();
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		static private string PerforceClientPath
		{
			get { return FileSystem.Combine(Product.Current.InstallationDirectory, "perforce.exe"); }
		}

		private string PerforceCharacterSet
		{
			get {
				return _connection.IsInternationalized ? "utf8" : "winansi";
			}
		}

		/// <summary>
		/// Safe to call more than once, since the process field is nulled after disposal.
		/// </summary>
		public void Dispose()
		{
			if (_process != null)
			{
				_process.Dispose();
				_process = null;
			}
			_chunks = null;
		}

		public IEnumerator GetEnumerator()
		{
			if (_chunks != null)
				return _chunks.GetEnumerator();
			return new PerforceChunkEnumerator(this);
		}

		/// <summary>
		/// Stdout is read to its end before waiting for exit, so the wait does not depend on the
		/// child finishing output that nobody reads.
		/// </summary>
		public void DrainAndWaitForExit()
		{
    	Log.Trace("PerforceStream: Drained {0} bytes", Streams.DrainStream(_process.Stdout));
			_process.WaitForProcessExit();
		}

		private class PerforceChunkEnumerator : IEnumerator
		{
			private PerforceClientStream _client;
			private PerforceChunk _chunk = null;

			public PerforceChunkEnumerator(PerforceClientStream client)
			{
				_client = client;
			}

			public void Reset()
			{
				_chunk = null;
				_client.StartProcess();
			}

			/// <summary>
			/// Each call parses one chunk from the shared process; any exception while parsing is
			/// taken as the end of output.
			/// </summary>
			public bool MoveNext()
			{
				for(;;)
				{
					try
					{
						if (_chunk == null)
						{
							_chunk = new PerforceChunk(_client._process.StdoutReader);
							// Only the first chunk is logged, tagged with the first letter of its
							// type name.
							Log.Write(LogLevel.ProviderComponent, "chunk ({1}): {0}", _chunk, _chunk.Type.ToString()[0]);
						}
						else
							_chunk = new PerforceChunk(_client._process.StdoutReader);
					}
					catch
					{
						_client.DrainAndWaitForExit();
						// A zero exit code ends the enumeration normally; a non-zero one makes
						// stderr decide between retry and exception.
						if (_client._process.ExitCode != 0)
						{
							string stderr_result = _client._process.StderrReader.ReadToEnd();
							if (stderr_result.IndexOf("WSAEADDRINUSE") > 0)
							{
								// This can happen if your client machine is just running
								// rather low memory and is pressed for port resources. We
								// punt and hope for the best..?
									
								Log.Write(LogLevel.ProviderExceptions, "Perforce: Windows has run out of client ports; will retry in a short while");
									
								// Give other threads a chance to return some resources.
									
								Thread.Sleep(1000);
									
								// Hope for the best..

								Log.Write(LogLevel.ProviderExceptions, "Perforce: Ready to retry; restarting p4 client");
								// Reset starts the same command again from the beginning, so
								// chunks already returned before the failure will be produced
								// again.
								this.Reset();

								Log.Write(LogLevel.ProviderExceptions, "Perforce: Ready to retry; starting to read chunks again");
								continue;
							}
							else
							{
								// Any other non-zero exit is raised with the client's whole stderr
								// text as the message.
								throw new ApplicationException(stderr_result);
							}
						}

						return false;
					}
					break;
				}
				return true;
			}

			public object Current
			{ get { return _chunk; } }
		}

		/// <summary>
		/// Collects each chunk's Data as one entry; the first Error chunk throws, and the using
		/// block disposes the process either way.
		/// </summary>
		static public StringCollection GetAllOutput(PerforceConnection conn, IList args)
		{
			StringCollection result = new StringCollection();
			using (PerforceClientStream client = new PerforceClientStream(conn, args))
			{
				foreach(PerforceChunk chunk in client)
				{
					switch (chunk.Type)
					{
						case PerforceChunkType.Error:
							throw new Exception("Perforce client error: " + chunk.Data);
						default:
							result.Add(chunk.Data);
							break;
					}
				}
			}
			return result;
		}

		static public StringCollection GetAllOutputAsLines(PerforceConnection conn, IList args)
    {
      StringCollection result = new StringCollection();
			using (PerforceClientStream client = new PerforceClientStream(conn, args))
			{
				foreach(PerforceChunk chunk in client)
				{
					switch (chunk.Type)
					{
						case PerforceChunkType.Error:
							throw new Exception("Perforce client error: " + chunk.Data);
						default:
							// Unlike GetAllOutput, each chunk is split into lines and every line
							// becomes its own entry.
							StringCollection lines = Parse.BreakIntoLines(chunk.Data);
							result.AddRange(Transform.StringCollectionToArray(lines));
							break;
					}
				}
			}
			return result;
		}




	}
}
