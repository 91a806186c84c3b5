/*
 * Runs user-supplied shell scripts to commit files and to fetch a file's head revision. Commit and
 * LoadHeadData each build a table of quoted values and pass it, with one of the two stored
 * scripts, to RunCommand. RunCommand starts cmd.exe, or /bin/sh where paths use '/', in a chosen
 * working directory. The values reach the script as environment variables, and on /bin/sh also by
 * text replacement in the script. A nonzero exit becomes an ApplicationException carrying the
 * script's standard error.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using DalteNex.Util;

namespace DalteNex.VersionControl.SimpleLocal {
  [Serializable()]
  public class CommandLineConnection : SimpleLocalConnectionBase {

    private string _commitCommand;
    private string _loadHeadCommand;

    public CommandLineConnection(string loadHeadCommand, string commitCommand) {
      _loadHeadCommand = loadHeadCommand;
      _commitCommand = commitCommand;
    }

    public CommandLineConnection(SerializationInfo info, StreamingContext context)
        : base(info, context) {
    }

    /// <summary>
    /// Exposes the two scripts under the keys "commit" and "loadHead"; the setter reads the same
    /// keys back.
    /// </summary>
    public override StringHash Parameters {
      get {
        StringHash toReturn = new StringHash();
        toReturn["commit"] = _commitCommand;
        toReturn["loadHead"] = _loadHeadCommand;
        return toReturn;
      }
      set {
        _commitCommand = value["commit"];
        _loadHeadCommand = value["loadHead"];
      }
    }

    public override StringHash SanitizedParameters {
      get {
        return Parameters;
      }
    }

    /// <summary>
    /// Rejects the connection when either script is null or empty.
    /// </summary>
    public override void ValidateConnection(IProgressProvider progress) {
      if (_loadHeadCommand == null || _loadHeadCommand.Length == 0) {
        throw new ApplicationException("You must specify some command-line script for the Load-Head command.");
      }
      if (_commitCommand == null || _commitCommand.Length == 0) {
        throw new ApplicationException("You must specify some command-line script for the Commit command.");
      }
    }

    public override void Commit(string comment, StringCollection localPaths) {
      StringHash parameters = new StringHash();
      StringCollection relativePaths = FileSystem.NormalizePaths(localPaths);
      string commonParent = FileSystem.GetCommonParent(relativePaths);

      // All of the paths, relative to the common parent
      StringBuilder sb = new StringBuilder();
      // Each path is quoted separately, relative to the common parent that also serves as the
      // working directory, for example " \"a.txt\" \"sub\\b.txt\"".
      foreach (string line in relativePaths) {
        sb.AppendFormat(" \"{0}\"", FileSystem.GetRelativePath(commonParent, line));
      }

      // Double quotes become single quotes so the comment stays one quoted argument: say "hi"
      // gives "say 'hi'". A null comment becomes a pair of empty quotes.
      string safeComment = comment == null ? null : comment.Replace("\"", "'");
      parameters["COMMENT"] = "\"" + safeComment + "\"";
      parameters["PATHS"] = sb.ToString();

      RunCommand(_commitCommand, commonParent, parameters);
    }

    public override void LoadHeadData(string localPath, string destinationPath) {
      StringHash parameters = new StringHash();
      // The script runs in the file's parent folder and receives only the quoted file name, plus
      // the quoted destination.
      string localParentPath = FileSystem.GetParentPath(localPath);

      parameters["LOCALFILE"] = "\"" + Path.GetFileName(localPath) + "\"";
      parameters["OUTPUTPATH"] = "\"" + destinationPath + "\"";

      RunCommand(_loadHeadCommand, localParentPath, parameters);
    }

    private void RunCommand(string cmd, string wd, StringHash environmentVariables) {
      // /c makes cmd.exe run the user's script and then exit. The values are passed only as
      // environment variables, so the script must use %COMMENT%, %PATHS%, %LOCALFILE% or
      // %OUTPUTPATH%. Where there is no cmd.exe, /bin/sh -c runs the script, after %NAME% is
      // expanded the way cmd.exe does it.
      string shell = "cmd";
      cmd = @"/c " + cmd;
      if (Path.DirectorySeparatorChar == '/') {
        shell = "/bin/sh";
        foreach (StringHash.Pair pair in environmentVariables) {
          cmd = cmd.Replace("%" + pair.Key + "%", pair.Value);
        }
        // Drops the "/c " prefix and wraps the script in single quotes for sh, turning each ' into
        // '\'' so that echo it's becomes -c 'echo it'\''s'.
        cmd = "-c '" + cmd.Substring(3).Replace("'", "'\\''") + "'";
      }

      Log.Write(LogLevel.Debug, "Running external command: {0} {1}", shell, cmd);
      using (ProcessStream process = new ProcessStream(shell, cmd, false, false, true)) {

        if (wd != null) {
          process.WorkingDirectory = wd;
        }
        if (environmentVariables != null) {
          foreach (StringHash.Pair pair in environmentVariables) {
            process.SetEnvironmentVariable(pair.Key, pair.Value);
          }
        }
        process.StartProcess();
        process.WaitForProcessExit();

        // A nonzero exit code fails the call with everything the script wrote to standard error.
        if (process.ExitCode != 0) {
          throw new ApplicationException("Had error running external command:\n\n" +
              process.StderrReader.ReadToEnd());
        }

      }
    }

  }

}
