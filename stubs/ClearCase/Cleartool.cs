// Stand-in for the ClearCase command-line client, cleartool, for the ClearCase provider
// (DalteNex.VersionControl ClearCase/ClearCaseAPI.cs, ClearCaseCALCmd.cs, ClearCaseConnection.cs). Only what the
// provider's scan runs and its parsers read:
//   -ver                               prints a version line
//   pwv -root | -short                 the root folder and the tag of the view holding the working folder
//   lsco -cview -fmt F [-me] [-recurse|-avobs] [path]
//                                      checks the path is in a view; the store records no checkouts,
//                                      so nothing is listed
//   ls [-vob_only] [-recurse] [-long|-short] [-nxname] path
//                                      one line per element in the folder (or the element itself):
//                                      "version  <path>@@<version>  Rule: \main\LATEST", the version the
//                                      view selects; a file with no versions is a "view private object";
//                                      a subfolder is "directory version  <path>@@\main\LATEST" (folders
//                                      are not versioned in the store)
//   lshistory -fmt F path              the element's versions, newest first
//   lshistory -recurse -fmt F -since dd-MMMM-yyyy path
//                                      the versions made since that day of every element under path
//   describe -fmt F path[@@version]    the version (the view's, if none is given)
//   get -to dest path@@version         writes that version's content to dest
// -fmt directives: %e event, %En element path, %Vn version, %PVn predecessor, %u user, %Nd date
// (yyyyMMdd.HHmmss), %o operation, %l labels "(A, B)", %c comment, %[object_kind]p; \t and \n.
// Errors go to stderr with exit code 1.
//
// The store: the view is a folder holding a text file ".view" whose first line is the view's tag;
// each of its subfolders can be named as a VOB. An element <dir>/<name> is the folder
// <dir>/<name>@@ holding the content of each version at its version path (\main\2 is main/2) and a
// text file "history": one line per check-in, oldest first,
// "version<TAB>user<TAB>yyyyMMdd.HHmmss<TAB>comment[<TAB>label,label...]". A version's predecessor
// is the one before it on its branch (\main\0 for the first). The view selects the newest version on
// \main.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;

namespace DalteNex.Stubs.ClearCase
{
	internal class CleartoolException : Exception
	{
		public CleartoolException(string message) : base(message)
		{
		}
	}

	internal class Version
	{
		public string Element;
		public string Id;
		public string Predecessor;
		public string User;
		public string Date;
		public string Comment;
		public string Labels = "";
	}

	internal class Cleartool
	{
		const string StoreSuffix = "@@";
		const string ViewMarker = ".view";
		const string HistoryFile = "history";

		static int Main(string[] args)
		{
			try
			{
				Run(args);
				return 0;
			}
			catch (CleartoolException e)
			{
				Console.Error.WriteLine("cleartool: Error: " + e.Message);
				return 1;
			}
		}

		static void Run(string[] args)
		{
			if (args.Length == 0)
				throw new CleartoolException("No command given.");
			string format = null;
			string since = null;
			string to = null;
			bool recurse = false;
			ArrayList options = new ArrayList();
			ArrayList paths = new ArrayList();
			for (int i = 1; i < args.Length; i++)
			{
				if (args[i] == "-fmt" && i + 1 < args.Length)
					format = args[++i];
				else if (args[i] == "-since" && i + 1 < args.Length)
					since = args[++i];
				else if (args[i] == "-to" && i + 1 < args.Length)
					to = args[++i];
				else if (args[i] == "-recurse")
					recurse = true;
				else if (args[i].StartsWith("-"))
					options.Add(args[i]);
				else
					paths.Add(LocalPath(args[i]));
			}

			switch (args[0])
			{
			case "-ver":
				Console.WriteLine("cleartool stand-in (stubs/ClearCase) over a folder store");
				break;
			case "pwv":
				string root = ViewRoot(Environment.CurrentDirectory);
				if (root == null)
					throw new CleartoolException("Not in a view: \"" + Environment.CurrentDirectory + "\"");
				Console.WriteLine(options.Contains("-short") ? ViewTag(root) : root);
				break;
			case "lsco":
				// -avobs lists from the working folder; otherwise the path must be in a view.
				string where = paths.Count > 0 ? (string)paths[0] : Environment.CurrentDirectory;
				if (ViewRoot(where) == null || !(Directory.Exists(where) || IsElement(where)))
					throw new CleartoolException("Unable to access \"" + where + "\": No such file or directory.");
				break;
			case "ls":
				foreach (string path in paths)
					Ls(path, recurse);
				break;
			case "lshistory":
				foreach (string path in paths)
				{
					if (since == null)
					{
						WriteHistory(format, Versions(path), DateTime.MinValue);
					}
					else
					{
						DateTime sinceDay = DateTime.ParseExact(since, "dd-MMMM-yyyy", CultureInfo.CurrentCulture);
						foreach (string element in Elements(path, recurse))
							WriteHistory(format, Versions(element), sinceDay);
					}
				}
				break;
			case "describe":
				foreach (string path in paths)
					Console.Write(Format(format, Find(path)));
				break;
			case "get":
				if (to == null || paths.Count != 1)
					throw new CleartoolException("Usage: get -to dest-pname pname");
				Version v = Find((string)paths[0]);
				File.Copy(ContentFile(v), LocalPath(to), true);
				break;
			default:
				throw new CleartoolException("Unrecognized command: \"" + args[0] + "\"");
			}
		}

		// Paths may come with backslashes; the part after "@@" (the version) keeps them.
		static string LocalPath(string path)
		{
			int at = path.IndexOf(StoreSuffix);
			string file = at < 0 ? path : path.Substring(0, at);
			file = file.Replace('\\', Path.DirectorySeparatorChar);
			if (file.Length > 1)
				file = file.TrimEnd(Path.DirectorySeparatorChar);
			return at < 0 ? file : file + path.Substring(at);
		}

		static string ViewRoot(string path)
		{
			for (string dir = Path.GetFullPath(path); dir != null; dir = Path.GetDirectoryName(dir))
				if (File.Exists(Path.Combine(dir, ViewMarker)))
					return dir;
			return null;
		}

		static string ViewTag(string root)
		{
			using (StreamReader r = new StreamReader(Path.Combine(root, ViewMarker)))
			{
				string tag = r.ReadLine();
				if (tag == null || tag.Trim().Length == 0)
					throw new CleartoolException("No view tag in " + Path.Combine(root, ViewMarker));
				return tag.Trim();
			}
		}

		static bool IsElement(string path)
		{
			return Directory.Exists(path + StoreSuffix);
		}

		// The elements at or under path, in name order.
		static ArrayList Elements(string path, bool recurse)
		{
			ArrayList result = new ArrayList();
			if (IsElement(path))
			{
				result.Add(path);
			}
			else if (Directory.Exists(path))
			{
				string[] dirs = Directory.GetDirectories(path);
				Array.Sort(dirs, StringComparer.Ordinal);
				foreach (string dir in dirs)
				{
					if (dir.EndsWith(StoreSuffix))
						result.Add(dir.Substring(0, dir.Length - StoreSuffix.Length));
					else if (recurse)
						result.AddRange(Elements(dir, true));
				}
			}
			else
			{
				throw new CleartoolException("Unable to access \"" + path + "\": No such file or directory.");
			}
			return result;
		}

		// The element's versions, oldest first, from its history file.
		static ArrayList Versions(string element)
		{
			if (!IsElement(element))
				throw new CleartoolException("Not a vob object: \"" + element + "\".");
			ArrayList result = new ArrayList();
			Hashtable last = new Hashtable();
			foreach (string line in File.ReadAllLines(Path.Combine(element + StoreSuffix, HistoryFile)))
			{
				if (line.Trim().Length == 0)
					continue;
				string[] fields = line.Split('\t');
				if (fields.Length < 4)
					throw new CleartoolException("Bad history line for \"" + element + "\": " + line);
				Version v = new Version();
				v.Element = element;
				v.Id = fields[0];
				v.User = fields[1];
				v.Date = fields[2];
				v.Comment = fields[3];
				if (fields.Length > 4 && fields[4].Length > 0)
					v.Labels = "(" + string.Join(", ", fields[4].Split(',')) + ")";
				string branch = Branch(v.Id);
				v.Predecessor = last.Contains(branch) ? (string)last[branch] : branch + "\\0";
				last[branch] = v.Id;
				result.Add(v);
			}
			return result;
		}

		static string Branch(string id)
		{
			int i = id.LastIndexOf('\\');
			return i < 0 ? "" : id.Substring(0, i);
		}

		// The version the view selects: the newest on \main.
		static Version Selected(string element)
		{
			ArrayList versions = Versions(element);
			for (int i = versions.Count - 1; i >= 0; i--)
				if (Branch(((Version)versions[i]).Id) == "\\main")
					return (Version)versions[i];
			throw new CleartoolException("No version of \"" + element + "\" is selected by the view.");
		}

		// path or path@@version
		static Version Find(string path)
		{
			int at = path.IndexOf(StoreSuffix);
			if (at < 0)
				return Selected(path);
			string element = path.Substring(0, at);
			string id = path.Substring(at + StoreSuffix.Length);
			foreach (Version v in Versions(element))
				if (v.Id == id)
					return v;
			throw new CleartoolException("Version \"" + path + "\" not found.");
		}

		static string ContentFile(Version v)
		{
			return Path.Combine(v.Element + StoreSuffix, v.Id.TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar));
		}

		static void Ls(string path, bool recurse)
		{
			if (IsElement(path))
			{
				Console.WriteLine("{0,-23}{1}{2}{3}     Rule: \\main\\LATEST", "version", path, StoreSuffix, Selected(path).Id);
				return;
			}
			if (!Directory.Exists(path))
				throw new CleartoolException("Unable to access \"" + path + "\": No such file or directory.");
			string[] files = Directory.GetFiles(path);
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
				if (!IsElement(file) && Path.GetFileName(file) != ViewMarker)
					Console.WriteLine("{0,-23}{1}", "view private object", file);
			string[] dirs = Directory.GetDirectories(path);
			Array.Sort(dirs, StringComparer.Ordinal);
			foreach (string dir in dirs)
				if (dir.EndsWith(StoreSuffix))
					Ls(dir.Substring(0, dir.Length - StoreSuffix.Length), false);
				else
					Console.WriteLine("{0,-23}{1}{2}\\main\\LATEST     Rule: \\main\\LATEST", "directory version", dir, StoreSuffix);
			if (recurse)
				foreach (string dir in dirs)
					if (!dir.EndsWith(StoreSuffix))
						Ls(dir, true);
		}

		static void WriteHistory(string format, ArrayList versions, DateTime since)
		{
			for (int i = versions.Count - 1; i >= 0; i--)
			{
				Version v = (Version)versions[i];
				if (since == DateTime.MinValue || DateTime.ParseExact(v.Date, "yyyyMMdd.HHmmss", CultureInfo.InvariantCulture) >= since)
					Console.Write(Format(format, v));
			}
		}

		static string Format(string format, Version v)
		{
			if (format == null)
				throw new CleartoolException("No -fmt given.");
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < format.Length; i++)
			{
				char c = format[i];
				if (c == '\\' && i + 1 < format.Length)
				{
					char n = format[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n);
				}
				else if (c == '%' && i + 1 < format.Length)
				{
					string rest = format.Substring(i + 1);
					string[] names = { "[object_kind]p", "PVn", "En", "Vn", "Nd", "e", "u", "o", "l", "c" };
					string name = null;
					foreach (string candidate in names)
						if (rest.StartsWith(candidate))
						{
							name = candidate;
							break;
						}
					if (name == null)
						throw new CleartoolException("Unknown format directive: %" + rest);
					i += name.Length;
					switch (name)
					{
					case "[object_kind]p": sb.Append("version"); break;
					case "PVn": sb.Append(v.Predecessor); break;
					case "En": sb.Append(v.Element); break;
					case "Vn": sb.Append(v.Id); break;
					case "Nd": sb.Append(v.Date); break;
					case "e": sb.Append("create version"); break;
					case "u": sb.Append(v.User); break;
					case "o": sb.Append("checkin"); break;
					case "l": sb.Append(v.Labels); break;
					case "c": sb.Append(v.Comment); break;
					}
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}
	}
}
