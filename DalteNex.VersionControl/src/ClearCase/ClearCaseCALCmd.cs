/*
 * Runs cleartool.exe from the search path and keeps its stdout and stderr in fields that CmdOutput
 * and LastError expose until the next call. The first read of CleartoolPath finds the executable,
 * then runs "-ver" through CmdExec and parses the reply into Version and IsLT. CmdExec reports
 * success when stderr is empty or holds one of two tolerated messages. ListVobs builds on CmdExec
 * by splitting the "lsvob" output into VOB names.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using DalteNex.Util;

namespace DalteNex.VersionControl.ClearCase {
	public class ClearCaseCALCmd
	{
		private string _cmdOutput;
		public string CmdOutput
		{
			get 
			{
				return _cmdOutput;
			}
		}

		private string _lastError;
		public string LastError
		{
			get 
			{
				return _lastError;
			}
		}

		private string _version = "Unknown";
		public string Version
		{
			get 
			{
				return _version;
			}
		}

		private bool _isLT;
		public bool IsLT
		{
			get 
			{
				return _isLT;
			}
		}

		string _cleartoolPath;
		public string CleartoolPath
		{
			get 
			{
				if (_cleartoolPath == null)
				{
					// The path is cached before CmdExec runs "-ver", so the nested CleartoolPath
					// read inside CmdExec returns it instead of searching again.
					_cleartoolPath = FileSystem.SearchPath("cleartool.exe", false);
					if (_cleartoolPath == null)
					{
						Log.Write(LogLevel.Error, "Could not find cleartool.exe");
					}
					else
					{
						CmdExec("-ver", null, null);
						ParseVersionInfo(new string[] { _cmdOutput });
					}
				}
				return _cleartoolPath;
			}
		}

		public void ParseVersionInfo(string[] verOutput)
		{
			if(verOutput == null || verOutput.Length == 0)
				return;

			string verString = verOutput[0];
			string[] verResult;

			char[] charDelim = new char[2] {'\r','\n'};
			verResult = verString.Split(charDelim);
			if(verResult.Length > 0)
			{
				// Greedy "app" keeps the last date-like token, e.g. "ClearCase LT version
				// 2003.06.00" gives ver "2003.06" and app "ClearCase LT version", so IsLT becomes
				// true; with no match both fields keep their defaults.
				System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("^(?<app>.*)(?<ver>[0-9][0-9][0-9][0-9]\\.[0-9][0-9])\\.[0-9][0-9]");
				System.Text.RegularExpressions.Match match = r.Match(verResult[0]);
				if(match.Success)
				{
					this._version = match.Result("${ver}");
					string app = match.Result("${app}").TrimEnd();
					this._isLT = (app.IndexOf("LT") >= 0) ? true : false;
				}
			}
		}

		public bool CmdExec(string cmdLine, string workingDirectory, StringHash environmentVariables)
		{
			if (CleartoolPath == null) 
			{
				throw new ApplicationException("Cannot find cleartool.exe in path");
			}
			
			// Both fields are reset so output from an earlier command never survives a new one.
			_cmdOutput = String.Empty;
			_lastError = null;

			bool returnVal = false;
			try 
			{
				using (ProcessStream proc = new ProcessStream(CleartoolPath, cmdLine, false, true, true)) 
				{
					if (workingDirectory != null)
					{
						Log.Trace("ClearCase: Set working directory {0}", workingDirectory);
					}
					proc.WorkingDirectory = workingDirectory;

					if (environmentVariables != null) 
					{
						foreach (StringHash.Pair pair in environmentVariables) 
						{
							if (Log.IsTracing)
							{
								Log.Trace("ClearCase: Set {0}={1}", pair.Key, pair.Value);
							}
							proc.SetEnvironmentVariable(pair.Key, pair.Value);
						}
					}

					Log.Trace("ClearCase: Cleartool '{0}' output:", cmdLine);
					proc.StartProcess();
					_cmdOutput = proc.StdoutStreamReader.ReadToEnd();
					_lastError = proc.StderrReader.ReadToEnd();
					proc.WaitForProcessExit();
				}
			}
			catch (Exception e) 
			{
				// The exception text becomes LastError, so this run returns false; the null output
				// is turned into an empty string below.
				_cmdOutput = null;
				_lastError = "Error executing cleartool: " + e;
			}
			if (CmdOutput == null) 
			{
				_cmdOutput = String.Empty;
			}
			try 
			{
				Log.Trace(CmdOutput.Length > 0 ? CmdOutput : "No output");
			} 
			catch {
				// Ignore
			}
			if (LastError == null || LastError.Length == 0) 
			{
				_lastError = String.Empty;
				returnVal = true;
			} 
			else 
			{
				Log.Write(LogLevel.Warn, "Cleartool error: " + LastError);

				// These two messages are logged but still count as success, and LastError is
				// cleared.
				if (LastError.IndexOf("noname:") >= 0 || LastError.IndexOf("Supplied buffer too small") >= 0) 
				{
					Log.Write(LogLevel.Warn, "Cleartool error ignored");
					_lastError = String.Empty;
					returnVal = true;
				}
			}

			return returnVal;
		}

		public StringCollection ListVobs(bool includeUcm)
		{
			if (CmdExec("lsvob", null, null)) 
			{
				StringCollection returnColl = new StringCollection();
				StringReader reader = new StringReader(this.CmdOutput);
				string cmdLine;
				while ( (cmdLine = reader.ReadLine()) != null)
				{
					Regex r = new Regex("\\s+");
					// Non-empty tokens: "*" marks mounted, the first other token is the name,
					// "(ucmvob)" marks UCM, e.g. "* \vob1 host:path public (ucmvob)" gives name
					// "\vob1".
					String[] allTokens = r.Split(cmdLine);
					bool mounted = false;
					bool isUCM = false;
					string name = null;
					for (int i = 0; i < allTokens.Length; i++)
					{
						if (allTokens[i].Length > 0)
						{
							if (allTokens[i] == "*")
							{
								mounted = true;
							}
							else if(name == null)
							{
								name = allTokens[i];
							}
							else if(allTokens[i] == "(ucmvob)")
							{
								isUCM = true;
							}
						}
					}
					// Unmounted VOBs are only traced; they are still returned.
					if (!mounted)
					{
						Log.Trace("vob {0} not mounted", name);
					}

					if(!includeUcm && isUCM != false)
					{
						Log.Trace("ClearCase: ignoring ucmvob {0}", name);
						continue;
					}

					returnColl.Add(name);
				}
				return returnColl;
			}
			// Null, not an empty collection, means cleartool reported an error.
			return null;
		}

		public void ListViews()
		{
			// The listing is left in CmdOutput for the caller to read.
			CmdExec("lsview", null, null);
		}

		public ClearCaseCALCmd()
		{
		}
	}
}
