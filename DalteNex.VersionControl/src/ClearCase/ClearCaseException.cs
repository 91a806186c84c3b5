/*
 * Wraps a failed ClearCase client call as an exception whose message combines the exit code, the
 * description and the error output.
 */
using System;

namespace DalteNex.VersionControl.ClearCase
{
  public class ClearCaseException : Exception
  {
    public ClearCaseException(int exitCode, string description, string stderr) :
                                    base(string.Format("ClearCase Client Error ({0}):\n\n{1}\n\n{2}",
                                                        exitCode, description, stderr))
    {
    }
  }
}
