using System;
using Process = System.Diagnostics.Process;
using Path = System.IO.Path;
using StringBuilder = System.Text.StringBuilder;

using DalteNex.Util;

namespace DalteNex.VersionControl.Cvs
{
	/// <summary>
	/// Starts the cvs client from the install directory (off Windows, the stock cvs on PATH, given the
	/// local root with forward slashes) as soon as it is constructed. The argument
	/// list is fixed in the base constructor call, before WorkingDirectory is set.
	/// </summary>
	internal class CvsClientProcessStream : ProcessStream
	{

#region	GlobalOption enum
		public enum GlobalOption
		{
			/// <summary>
			/// This option will be used to generate cvs commands in which repository modifications
			/// are not allowed (for example: diff, status, etc.)
			/// </summary>
			ReadOnlyQuiet,
			/// <summary>
			/// This option will be used to generate cvs commands in which repository modifications
			/// are not allowed (for example: diff, status, etc.) and log messages are not to be suppressed.
			/// </summary>
			ReadOnlyVerbose,
			/// <summary>
			/// This option will be used to generate cvs commands in which repository modifications
			/// are allowed (for example: update, commit, revert, etc.)
			/// </summary>
			ReadWriteQuiet,
		};
#endregion

		/// <exception cref="System.Exception">if there is a problem executing the cvs client.</exception>
		public CvsClientProcessStream(GlobalOption options,
					CvsConnection connection,
					string command,
					string localDirectory,
					bool stdin,
					bool stdout,
					bool stderr)
			: base(	CvsClientPath,
					BuildArgList(options, connection, command, null, false),
					stdin, stdout, stderr)
		{
			// WorkingDirectory is set before StartProcess, because the new process takes its
			// directory at launch.
			WorkingDirectory = localDirectory;
			Log.Trace("CvsClientProcessStream (WD=" + localDirectory + ")");
			StartProcess();
		}

		/// <exception cref="System.Exception">if there is a problem executing the cvs client.</exception>
		public CvsClientProcessStream(GlobalOption options,
					CvsConnection connection,
					string command,
					ProviderFileCollectionReadOnly files,
					bool stdin,
					bool stdout,
					bool stderr)
			: base(	CvsClientPath,
					BuildArgList(options, connection, command, files, false),
					stdin, stdout, stderr)
		{
			// File arguments are built relative to the common local parent, so the working
			// directory must be that same parent or the relative paths resolve wrongly.
			if (files != null && files.Count > 0)
			{
				WorkingDirectory = files.GetCommonLocalParent();
				if (Log.IsTracing && WorkingDirectory != null)
					Log.Trace("CvsClientProcessStream (WD=" + WorkingDirectory + ")");
			}
			StartProcess();
		}

		/// <summary>used by a few rare construction clients (e.g.: browser launch logic)</summary>
		/// <exception cref="System.Exception">if there is a problem executing the cvs client.</exception>
		public CvsClientProcessStream(CvsConnection connection,
					string command,
					ProviderFileCollectionReadOnly files,
					bool stdin, bool stdout, bool stderr)
			: this(GlobalOption.ReadOnlyQuiet, connection, command, files, stdin, stdout, stderr)
		{
		}

		/// <summary>
		/// Global options come first, then the command, then quoted file paths. The forDisplayOnly
		/// flag only masks a password in the returned text and does not change the arguments.
		/// </summary>
		private static string BuildArgList(GlobalOption options, CvsConnection connection,
								string command, ProviderFileCollectionReadOnly files,
								bool forDisplayOnly)
		{
			StringBuilder sb = new StringBuilder();
			
			switch (options)
			{
			case GlobalOption.ReadOnlyQuiet:
				sb.Append("-q -n -f ");
				break;
			case GlobalOption.ReadOnlyVerbose:
				sb.Append("-t -n -f ");
				break;
			case GlobalOption.ReadWriteQuiet:
				sb.Append("-q -f ");
				break;
			}

			// localhost doesn't need to be compressed
			if (connection != null && connection.Protocol != "local" && connection.Protocol != "ext")
				sb.Append("-z6 ");

			if (connection != null)
			{
				// Root is wrapped in quotes so paths with spaces stay one argument.
				sb.AppendFormat("-d \"{0}\" ", Path.DirectorySeparatorChar == '/' ? connection.Root.Replace('\\', '/') : connection.Root);
			}

			sb.Append(command);

			if (files != null)
			{
				string localParent = files.GetCommonLocalParent();
				foreach (ProviderFile file in files)
					if (file.LocalFile != null)
						sb.AppendFormat(" \"{0}\"", FileSystem.GetRelativePath(localParent, file.LocalFile.FullName));
			}
			
			string s = sb.ToString();
			
			// Its bad to put a password on a command line as follows, because all StdOut on a failed CVS command
			// will show a cmd line. Since the password won't get into the .cvspass file this shouldn't allow just
			// anyone to log in, but it is still taboo to print onscreen.
			if (forDisplayOnly)
			{
				try
				{
					int i = s.IndexOf(" -password \"");
					if (i > 0)
					{
						// Twelve is the length of the marker ` -password "`, so i points at the
						// first password character. With no closing quote, everything to the end
						// of the string is masked.
						i += 12;
						int j = s.IndexOf('"', i);
						if (j < 0)
							j = s.Length;
						s = s.Substring(0, i) + "********" + s.Substring(j);
					}
				}
				catch (Exception ex)
				{
					Log.Write(LogLevel.Warn, "unexpected exception trying to blot out CVS cmd-line password: {0}", ex);
				}
			}
			
			Log.Trace("CvsProcessClientStream: cvs {0}", s);

			return s;
		}

		private static string CvsClientPath
		{
			get {return Path.DirectorySeparatorChar == '/' ? "cvs" : FileSystem.Combine(Product.Current.InstallationDirectory, "cvs.exe");}
		}
	}
}
