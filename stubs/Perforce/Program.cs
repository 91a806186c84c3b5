// Stand-in for perforce.exe, the maker's Perforce client bridge that the Perforce provider
// (DalteNex.VersionControl Perforce/PerforceClientStream.cs) starts from the installation folder as "perforce.exe from-stdin".
// It serves, from a local store, the commands the provider sends and in the output its parsers read:
// info, client -o, clients, users, opened, fstat [-s], dirs, changelist [-C n] [-t] [-m n], diffs, print -o.
//
// Input (stdin): a line with the count of the lines that follow, the character set line, one argument a
// line. Environment: P4PORT names the store folder, P4USER and P4CLIENT the user and client.
// Output (stdout): chunks, each a type letter (E error, I information, T text), the data, then the marker.
//
// The store: <P4PORT>/changes/<N>/ for each change N (numbered from 1 in check-in order) holds
//   change.txt   first line "user@client yyyy/MM/dd HH:mm:ss", then the description lines;
//   depot/...    the files the change added or edited, with their content after it (depot path //depot/...).
// A file's revision #k is the k-th change that holds it; #1 is an add, the others are edits.
// The line changes between two revisions are GNU diff's RCS form (diff -n), newer revision first.
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DalteNex.Stubs.Perforce
{
	class Revision
	{
		public string Path;
		public int Rev;
		public int Change;
		public string Action;
		public string User;
		public string Client;
		public DateTime Date;
		public string Description;
		public string File;

		public Revision Copy()
		{
			return (Revision)MemberwiseClone();
		}

		public string Type
		{
			get { return Array.IndexOf(System.IO.File.ReadAllBytes(File), (byte)0) >= 0 ? "binary" : "text"; }
		}
	}

	class Program
	{
		const string Marker = "==== END MARKED SECTION ==== {F138EDF4-912D-4b2d-A207-2A7F30E185D6} ==== {03B39C92-4253-4796-8003-BF3291BD647F} ====";

		static TextWriter _out;
		static string _store;
		// depot path -> ArrayList of Revision, oldest first
		static SortedList _files = new SortedList(StringComparer.Ordinal);
		static ArrayList _changes = new ArrayList();

		static int Main(string[] args)
		{
			_out = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false));
			try
			{
				int count = int.Parse(Console.In.ReadLine().Trim());
				Console.In.ReadLine(); // character set
				string[] cmd = new string[count - 1];
				for (int i = 0; i < cmd.Length; i++)
					cmd[i] = Console.In.ReadLine();

				_store = Environment.GetEnvironmentVariable("P4PORT");
				if (_store == null || !Directory.Exists(Path.Combine(_store, "changes")))
					throw new Exception("Perforce store not found (P4PORT): " + _store);
				Load();
				Run(cmd);
			}
			catch (Exception e)
			{
				_out.Flush();
				Console.Error.WriteLine(e.Message);
				return 1;
			}
			_out.Flush();
			return 0;
		}

		static void Chunk(char type, string data)
		{
			_out.Write(type);
			_out.Write(data);
			_out.Write(Marker);
		}

		static string User
		{
			get { return Environment.GetEnvironmentVariable("P4USER") ?? Environment.UserName; }
		}

		static string Client
		{
			get { return Environment.GetEnvironmentVariable("P4CLIENT") ?? Environment.MachineName; }
		}

		static void Load()
		{
			ArrayList numbers = new ArrayList();
			foreach (string dir in Directory.GetDirectories(Path.Combine(_store, "changes")))
				numbers.Add(int.Parse(Path.GetFileName(dir)));
			numbers.Sort();
			foreach (int n in numbers)
			{
				string dir = Path.Combine(Path.Combine(_store, "changes"), n.ToString());
				string[] info = File.ReadAllLines(Path.Combine(dir, "change.txt"));
				string[] head = info[0].Split(new char[] { ' ' }, 2);
				Revision change = new Revision();
				change.Change = n;
				change.User = head[0].Substring(0, head[0].IndexOf('@'));
				change.Client = head[0].Substring(head[0].IndexOf('@') + 1);
				change.Date = DateTime.ParseExact(head[1].Trim(), "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
				change.Description = string.Join("\n", info, 1, info.Length - 1);
				_changes.Add(change);

				string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string file in files)
				{
					string path = "//" + file.Substring(dir.Length + 1).Replace('\\', '/');
					if (path == "//change.txt")
						continue;
					ArrayList revs = (ArrayList)_files[path];
					if (revs == null)
						_files[path] = revs = new ArrayList();
					Revision r = change.Copy();
					r.Path = path;
					r.Rev = revs.Count + 1;
					r.Action = r.Rev == 1 ? "add" : "edit";
					r.File = file;
					revs.Add(r);
				}
			}
		}

		static void Run(string[] cmd)
		{
			string command = cmd.Length > 0 ? cmd[0] : "";
			ArrayList opts = new ArrayList();
			Hashtable values = new Hashtable();
			int a = 1;
			// options before the file arguments; -C, -m and -o take a value except "client -o"
			while (a < cmd.Length && cmd[a].StartsWith("-"))
			{
				string o = cmd[a++];
				opts.Add(o);
				if ((o == "-C" || o == "-m" || (o == "-o" && command == "print")) && a < cmd.Length)
					values[o] = cmd[a++];
			}
			string[] rest = new string[cmd.Length - a];
			Array.Copy(cmd, a, rest, 0, rest.Length);

			switch (command)
			{
				case "info":
					Chunk('I', "User name: " + User);
					Chunk('I', "Client name: " + Client);
					Chunk('I', "Client root: " + Environment.CurrentDirectory);
					Chunk('I', "Server address: " + _store);
					Chunk('I', "Server root: " + Path.GetFullPath(_store));
					Chunk('I', "Server version: P4D/LINUX/2010.1/0 (stand-in)");
					break;
				case "client":
					ClientSpec(rest.Length > 0 ? rest[0] : Client);
					break;
				case "clients":
					Names(true);
					break;
				case "users":
					Names(false);
					break;
				case "opened":
					Chunk('E', (rest.Length > 0 ? rest[0] : "file(s)") + " - file(s) not opened on this client.");
					break;
				case "fstat":
					foreach (string spec in rest)
						Fstat(spec);
					break;
				case "dirs":
					foreach (string spec in rest)
						Dirs(spec);
					break;
				case "changelist":
					FileLog(rest, opts.Contains("-t"), values["-C"] == null ? int.MaxValue : int.Parse((string)values["-C"]),
						values["-m"] == null ? int.MaxValue : int.Parse((string)values["-m"]));
					break;
				case "diffs":
					Diffs(rest);
					break;
				case "print":
					Print((string)values["-o"], rest[0]);
					break;
				default:
					Chunk('E', "The Perforce stand-in does not serve the command: " + command);
					break;
			}
		}

		/// <summary>
		/// A client maps every depot of the store under its root, the current folder.
		/// </summary>
		static void ClientSpec(string name)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("Client:\t{0}\n\nOwner:\t{1}\n\nRoot:\t{2}\n\nView:\n", name, User, Environment.CurrentDirectory);
			foreach (string depot in Depots())
				sb.AppendFormat("\t//{0}/... //{1}/{0}/...\n", depot, name);
			Chunk('I', sb.ToString());
		}

		static ArrayList Depots()
		{
			ArrayList depots = new ArrayList();
			foreach (string path in _files.Keys)
			{
				string depot = path.Substring(2, path.IndexOf('/', 2) - 2);
				if (!depots.Contains(depot))
					depots.Add(depot);
			}
			return depots;
		}

		/// <summary>
		/// The clients or the users that made changes, with the date of their last change.
		/// </summary>
		static void Names(bool clients)
		{
			SortedList last = new SortedList(StringComparer.Ordinal);
			foreach (Revision c in _changes)
				last[clients ? c.Client : c.User] = c.Date;
			foreach (DictionaryEntry e in last)
			{
				string date = ((DateTime)e.Value).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
				if (clients)
					Chunk('I', string.Format("Client {0} {1} root {2} ''", e.Key, date, Environment.CurrentDirectory));
				else
					Chunk('I', string.Format("{0} <{0}@{1}> ({0}) accessed {2}", e.Key, _store, date));
			}
		}

		/// <summary>
		/// Splits "path[#rev|@change|@date][,...]" and turns the path's wildcards into a regex:
		/// "..." any text, "*" any text within one folder.
		/// </summary>
		static Regex PathPattern(string spec, out string revSpec)
		{
			int at = spec.IndexOfAny(new char[] { '#', '@' }, 2);
			revSpec = at < 0 ? "" : spec.Substring(at);
			string path = at < 0 ? spec : spec.Substring(0, at);
			string pattern = Regex.Escape(path).Replace(@"\.\.\.", ".*").Replace(@"\*", "[^/]*");
			return new Regex("^" + pattern + "$");
		}

		/// <summary>
		/// The revisions a revision spec selects, oldest first: "#n"/"@n"/"@date" is an upper
		/// bound, "a,b" a range with both bounds included, "#head" no bound.
		/// </summary>
		static ArrayList Select(ArrayList revs, string revSpec)
		{
			if (revSpec.Length == 0)
				return revs;
			string[] parts = revSpec.Split(',');
			ArrayList result = new ArrayList();
			foreach (Revision r in revs)
			{
				if (parts.Length == 2 ? Compare(r, parts[0]) >= 0 && Compare(r, parts[1]) <= 0 : Compare(r, parts[0]) <= 0)
					result.Add(r);
			}
			return result;
		}

		static int Compare(Revision r, string bound)
		{
			string v = bound.Substring(1);
			if (bound == "#head")
				return -1;
			if (bound[0] == '#')
				return r.Rev.CompareTo(int.Parse(v));
			if (v.IndexOf('/') < 0)
				return r.Change.CompareTo(int.Parse(v));
			string[] d = v.Split('/', ':');
			DateTime date = new DateTime(int.Parse(d[0]), int.Parse(d[1]), int.Parse(d[2]),
				d.Length > 3 ? int.Parse(d[3]) : 0, d.Length > 4 ? int.Parse(d[4]) : 0, d.Length > 5 ? int.Parse(d[5]) : 0);
			return r.Date.CompareTo(date);
		}

		static void Fstat(string spec)
		{
			string revSpec;
			Regex pattern = PathPattern(spec, out revSpec);
			bool any = false;
			foreach (DictionaryEntry e in _files)
			{
				ArrayList revs = Select((ArrayList)e.Value, revSpec);
				if (!pattern.IsMatch((string)e.Key) || revs.Count == 0)
					continue;
				Revision head = (Revision)revs[revs.Count - 1];
				Chunk('I', "depotFile " + head.Path);
				Chunk('I', "headAction " + head.Action);
				Chunk('I', "headType " + head.Type);
				Chunk('I', "headTime " + (long)(head.Date - new DateTime(1970, 1, 1)).TotalSeconds);
				Chunk('I', "headRev " + head.Rev);
				Chunk('I', "headChange " + head.Change);
				any = true;
			}
			if (!any)
				Chunk('E', spec + " - no such file(s).");
		}

		static void Dirs(string spec)
		{
			string revSpec;
			Regex pattern = PathPattern(spec, out revSpec);
			ArrayList dirs = new ArrayList();
			foreach (DictionaryEntry e in _files)
			{
				if (Select((ArrayList)e.Value, revSpec).Count == 0)
					continue;
				string path = (string)e.Key;
				for (int slash = path.IndexOf('/', 2); slash > 0; slash = path.IndexOf('/', slash + 1))
				{
					string dir = path.Substring(0, slash);
					if (pattern.IsMatch(dir) && !dirs.Contains(dir))
						dirs.Add(dir);
				}
			}
			foreach (string dir in dirs)
				Chunk('I', dir);
			if (dirs.Count == 0)
				Chunk('E', spec + " - no such file(s).");
		}

		/// <summary>
		/// Per file: its path, then its revisions newest first, each "#rev change N action on date
		/// by user@client (type)" with the description on the following lines.
		/// </summary>
		static void FileLog(string[] files, bool times, int maxLength, int max)
		{
			foreach (string file in files)
			{
				ArrayList revs = (ArrayList)_files[file];
				if (revs == null)
				{
					Chunk('E', file + " - no such file(s).");
					continue;
				}
				Chunk('I', file);
				for (int i = revs.Count - 1; i >= 0 && revs.Count - i <= max; i--)
				{
					Revision r = (Revision)revs[i];
					string description = r.Description.Length > maxLength ? r.Description.Substring(0, maxLength) : r.Description;
					Chunk('I', string.Format("#{0} change {1} {2} on {3} by {4}@{5} ({6})\n{7}", r.Rev, r.Change, r.Action,
						r.Date.ToString(times ? "yyyy/MM/dd HH:mm:ss" : "yyyy/MM/dd", CultureInfo.InvariantCulture),
						r.User, r.Client, r.Type, description));
				}
			}
		}

		static Revision Find(string spec)
		{
			string revSpec;
			PathPattern(spec, out revSpec);
			ArrayList revs = (ArrayList)_files[spec.Substring(0, spec.Length - revSpec.Length)];
			if (revs == null)
				return null;
			revs = Select(revs, revSpec);
			return revs.Count == 0 ? null : (Revision)revs[revs.Count - 1];
		}

		/// <summary>
		/// Compares each revision given with the next one: a header naming the newer revision first,
		/// "content" and a text chunk of the RCS diff from the newer to the older, or "identical".
		/// </summary>
		static void Diffs(string[] args)
		{
			for (int i = 1; i + 1 < args.Length; i++)
			{
				Revision r1 = Find(args[i]), r2 = Find(args[i + 1]);
				if (r1 == null || r2 == null)
				{
					Chunk('E', (r1 == null ? args[i] : args[i + 1]) + " - no such file(s).");
					continue;
				}
				if (r1.Rev < r2.Rev)
				{
					Revision t = r1; r1 = r2; r2 = t;
				}
				ProcessStartInfo psi = new ProcessStartInfo("diff", string.Format("-n \"{0}\" \"{1}\"", r1.File, r2.File));
				psi.UseShellExecute = false;
				psi.RedirectStandardOutput = true;
				string diff;
				using (Process p = Process.Start(psi))
				{
					diff = p.StandardOutput.ReadToEnd();
					p.WaitForExit();
				}
				string header = string.Format("==== {0}#{1} ({2}) - {3}#{4} ({5}) ==== ", r1.Path, r1.Rev, r1.Type, r2.Path, r2.Rev, r2.Type);
				if (diff.Length == 0)
					Chunk('I', header + "identical");
				else
				{
					Chunk('I', header + "content");
					Chunk('T', diff);
				}
			}
		}

		static void Print(string outPath, string spec)
		{
			Revision r = Find(spec);
			if (r == null)
			{
				Chunk('E', spec + " - no such file(s).");
				return;
			}
			File.Copy(r.File, outPath, true);
			Chunk('I', string.Format("{0}#{1} - {2} change {3} ({4})", r.Path, r.Rev, r.Action, r.Change, r.Type));
		}
	}
}
