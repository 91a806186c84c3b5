//csharp
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

using DalteNex.Util;

namespace DalteNex.VersionControl.PlugIn
{
	//  ---  ScriptDoesNotExistException //csharp  vvv ---

	// New exception class that is thrown when things go wrong
	// This allows the caller to catch it and give a sensible message
	public class ScriptDoesNotExistException : System.Exception
	{
		internal ScriptDoesNotExistException(string name)
			: base(String.Format(
					"Required script is not configured: `{0}`\n\n"
					+ "Please refer to the User's Manual for details.",
					name))
		{
		}
	}

	//  ---  Script //csharp  vvv ---

	public class Script
	{
		public string _name;
		public string _exePath;
		public string _scriptFileName;

		private PlugInConfiguration _config;

		public Script(PlugInConfiguration config)
		{
			_config = config;
		}

		public string Name
		{
			get { return _name;	}
			set
			{
				// Names shorter than three characters are rejected along with null.
				if ((value == null) || (value.Length < 3))
					throw new ApplicationException("All scripts need a \"name\" attribute");
				else
					_name = value;
			}
		}

		public string ExecutablePath
		{
			get { return _exePath; }
			set
			{
				if (value == null)
				{
					throw new ApplicationException("All scripts need an \"exe\" attribute");
				}

				_exePath = value;

				// if the exe path given doesn't contain a valid file, try to search the PATH
				if (!(File.Exists(_exePath)))
				{
					_exePath = FileSystem.SearchPath(_exePath, false);
				}

				if (!(File.Exists(_exePath)))
				{
					throw new ApplicationException ("The \"exe\" attribute must specify either:\n"
								+ "1. the absolute path to an executable file or\n"
								+ "2. an executable in your %PATH% environment variable");
				}
			}
		}

		public string ScriptFileName
		{
			set
			{
				if (value == null)
				{
					throw new ApplicationException("All scripts need a \"script\" attribute");
				}
				// The script name is resolved against ScriptDirectory, so it must be relative to
				// that directory.
				if (!(File.Exists(FileSystem.Combine(_config.ScriptDirectory.FullName, value))))
				{
					throw new ApplicationException("The \"script\" attribute must specify the name of a script file inside\n"
								+ _config.ScriptDirectory.FullName);
				}

				_scriptFileName = value;
			}
		}

		///<summary>Runs the script with the provided arguments and puts
		/// the result in outputPath.</summary>
		public void Execute(string outputPath, params string[] argv)
		{
			// The command line is the script path, then the output file path, then the escaped
			// user arguments. The first two are only quoted, not escaped.
			StringBuilder args = new StringBuilder();
			args.AppendFormat("\"{0}\"", ScriptFilePath);
			args.AppendFormat(" \"{0}\"", outputPath);
			foreach (string s in argv)
				args.AppendFormat(" {0}", Transform.EscapeForCommandLine(s));

			Log.Write(LogLevel.Execution, "Executing Script: {0}: {1}", ExecutablePath, args);
			using (ProcessStream ps = new ProcessStream(ExecutablePath, args.ToString(),
				false, false, true))
			{
				ps.StartProcess();
				ps.WaitForProcessExit();
				
				// A nonzero exit code becomes an exception carrying stderr. Output already written
				// to the output path is ignored.
				if (ps.ExitCode != 0)
					throw new ApplicationException("Script error:\n\n" +
						ps.StderrReader.ReadToEnd());
			}
		}

		///<summary>Runs the script with the provided arguments, and returns
		/// the output as a byte stream.
		///</summary>
		public Stream ExecuteIntoBytes(params string[] argv)
		{
			return File.Open(ExecuteIntoTemporary(argv),
				FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		///<summary>Runs the script with the provided arguments, and returns
		/// the output as text.
		///</summary>
		public PutbackReader ExecuteIntoText(params string[] argv)
		{
			return new PutbackReader(File.OpenText(ExecuteIntoTemporary(argv)));
		}

		public string ExecuteIntoString(params string[] argv)
		{
			PutbackReader reader = ExecuteIntoText(argv);
			string str = reader.ReadToEnd();
			reader.Close();

			return str;
		}

		///<summary>Runs the script with the provided arguments, and returns
		/// the output as xml, with insignificant whitespace removed.
		///</summary>
		public XmlReader ExecuteIntoXml(params string[] argv)
		{
			XmlTextReader reader = new XmlTextReader(ExecuteIntoTemporary(argv));
			reader.XmlResolver = null;
			reader.WhitespaceHandling = WhitespaceHandling.None;  // Note change text and the like need whitespace too.
			return reader;
		}

		/// <summary>
		/// Earlier temporaries are deleted before each run. A path returned by a previous call may
		/// therefore already be gone, so a caller must finish reading before running another
		/// script.
		/// </summary>
		public string ExecuteIntoTemporary(params string[] argv)
		{
			TemporaryFiles.DeleteTemporaries();
			string tempPath = TemporaryFiles.GetTemporaryPath(".plugin");
			Execute(tempPath, argv);
			return tempPath;
		}

		private string ScriptFilePath
		{
			get { return FileSystem.Combine(_config.ScriptDirectory.FullName, _scriptFileName); }
		}
	}

} // namespace
