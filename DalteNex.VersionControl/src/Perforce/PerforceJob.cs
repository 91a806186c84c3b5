/*
 * Represents a Perforce job and moves job data between the server and memory. A single job is
 * built from the full spec fetched with the client's job output command. GetJobs builds jobs in
 * bulk by matching each one-line summary from the jobs listing against a regular expression.
 * Hashing, equality and ordering use the job name alone. Status changes stay local until
 * PushStatusToServer fetches the spec again and writes it back, but only when the server's status
 * differs.
 */
using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using DalteNex.Util;


namespace DalteNex.VersionControl.Perforce
{
  internal class PerforceJob : IChangeJob, IComparable
  {
    private string _name;
    private DateTime _date;
    private string _username;
    private string _status;
    private string _description;

    internal PerforceJob(string name, DateTime date, string username, string status,
                         string description)
    {
      _name = name;
      _date = date;
      _username = username;
      _status = status;
      _description = description;
    }

    /// <summary>
    /// Fetches this job's spec from the server; DateTime.Parse reads the date text using the
    /// current culture.
    /// </summary>
    internal PerforceJob(PerforceConnection conn, string name)
    {
      PerforceSpec s = PerforceSpec.FromCommandOutput(conn, new string[] { 
                "job", "-o", name });
      _name = s.Data["Job"];
      _date = DateTime.Parse(s.Data["Date"]);
      _username = s.Data["User"];
      _status = s.Data["Status"];
      _description = s.Data["Description"];
    }

    public override string ToString()
    {
      return string.Format("{0} on {1} by {2}: {3}: {4}",
                           _name, _date.ToShortDateString(), _username, _status, _description);
    }

    /// <summary>
    /// Hashing, equality and ordering all use only the name, so two jobs with the same name count
    /// as the same job whatever their other fields hold.
    /// </summary>
    public override int GetHashCode()
      {	return _name.GetHashCode();	}

    public override bool Equals(object x)
      {	return (x as PerforceJob)._name.Equals(_name);	}

    public int CompareTo(object x)
      {	return _name.CompareTo((x as PerforceJob)._name);	}

    public string Name
      {	get { return _name;	}}

    /// <summary>
    /// Reads the current spec again rather than building one from these fields, so only Status
    /// changes and every other field goes back as it was read. Nothing is written when the spec has
    /// no Status or it already matches.
    /// </summary>
    public void PushStatusToServer(Provider provider)
    {
      PerforceConnection conn = (PerforceConnection)provider.Connection;
      PerforceSpec s = PerforceSpec.FromCommandOutput(conn, new string[] { "job", "-o", _name });
      if ((s.Data["Status"] != null) && (s.Data["Status"] != _status))
      {
        s.Data["Status"] = _status;
        s.ToCommandStdin(conn, new string[] { "job", "-i" });
      }
    }
    
    public void SetStatus(Provider provider, string status, bool pushToServer)
    {
      _status = status;
      if (pushToServer)
      {
        PushStatusToServer(provider);
      }
    }

    /// <summary>
    /// Changes only the local status; PushStatusToServer must be called later to store it on the
    /// server.
    /// </summary>
    public void SetStatus(Provider provider, string status)
    {
      SetStatus(provider, status, false);
    }

    /// <summary>
    /// A line of the form NAME on Y/M/D by USER *STATUS* 'TEXT' yields seven groups, taken below as
    /// indices 0 to 6 in that order; the description may be empty.
    /// </summary>
    private static Regex _jobListRegex = new Regex(@"^(.+) on (\d+)/(\d+)/(\d+) by (.+) \*(.+)\* '(.*)'$",
                                                   RegexOptions.Compiled);

    internal static ChangeJobCollection GetJobs(PerforceConnection conn, string jobview)
    {
      ChangeJobCollection changeJobs = new ChangeJobCollection();

      StringCollection args = new StringCollection();
      args.Add("jobs");
      // A null or empty jobview runs jobs with no filter; otherwise it is passed after -e as the
      // filter expression.
      if ((jobview != null) && (jobview.Length > 0))
      {
        args.Add("-e");
        args.Add(jobview);
      }

      // Generate output and parse into chunks.
      using (PerforceClientStream stream = new PerforceClientStream(conn, args))
      {
        foreach (PerforceChunk chunk in stream)
        {
          // Information lines that don't match the pattern are skipped; the first error chunk
          // aborts the whole listing with an exception, and jobs found so far are discarded.
          if ((chunk.Type == PerforceChunkType.Information) &&
              PerforceJob._jobListRegex.IsMatch(chunk.Data))
          {
            // The three date parts go to the DateTime constructor as year, month and day, in the
            // order they appear in the line.
            PerforceJob job = new PerforceJob(
                                Parse.UserString(PerforceJob._jobListRegex, chunk.Data, 0).Trim(),
                                new DateTime(Parse.UserInteger(PerforceJob._jobListRegex, chunk.Data, 1),
                                             Parse.UserInteger(PerforceJob._jobListRegex, chunk.Data, 2),
                                             Parse.UserInteger(PerforceJob._jobListRegex, chunk.Data, 3)),
                                Parse.UserString(PerforceJob._jobListRegex, chunk.Data, 4).Trim(),
                                Parse.UserString(PerforceJob._jobListRegex, chunk.Data, 5).Trim(),
                                Parse.UserString(PerforceJob._jobListRegex, chunk.Data, 6).Trim());
            Log.Trace("Found matching job: {0}", job);
            changeJobs.Add(job);
          }
          else if (chunk.Type == PerforceChunkType.Error)
          {
            throw new ApplicationException("Perforce client error:\n\n" + chunk.Data);
          }
        }
      }
      return changeJobs;
    }
  }
}
