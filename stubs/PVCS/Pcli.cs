// Stand-in for the PVCS command-line client, pcli, for the PVCS provider
// (DalteNex.VersionControl PVCS/PvcsConnection.cs, PvcsFile.cs). Only what the provider runs:
//   pcli Run -y -s<script>     runs the script's lines, one command each:
//   Set -vNAME "value"         sets a variable (PCLI_ID "user:password", PCLI_PR project database,
//                              PCLI_SP workspace, PCLI_PP current project path)
//   Echo text                  prints text with $NAME expanded ($PCLI_VERSION is built in)
//   WhoAmI                     prints the user of PCLI_ID
//   List -l [-z] [-tType...] path[/*]
//                              prints the project path of each entity, one a line: the path itself
//                              (with -z and everything under it), or with a wildcard last part the
//                              matching entries of its folder. Types: ProjectRoot, Project, Folder,
//                              VersionedFile; no -t lists all
//   Get -a<file> path          writes the newest revision of a versioned file to <file>
// Errors go to stderr with the exit codes PvcsConnection tells apart.
//
// The project database (PCLI_PR) is a folder; project path "/" is that folder, a project folder is
// a subfolder. A versioned file /a/b.c is the folder a/b.c holding one file per revision and a
// text file "index": one line per check-in, oldest first, "revision<TAB>author<TAB>date<TAB>comment"
// (the revision names the file holding that revision's content).
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DalteNex.Stubs.Pvcs
{
	internal class PcliException : Exception
	{
		public int ExitCode;

		public PcliException(int exitCode, string message) : base(message)
		{
			ExitCode = exitCode;
		}
	}

	internal class Pcli
	{
		private const string IndexName = "index";

		private Hashtable _variables = new Hashtable();

		private Pcli()
		{
			_variables["PCLI_VERSION"] = "1.0 (stand-in)";
			_variables["PCLI_PP"] = "/";
		}

		private static int Main(string[] args)
		{
			try
			{
				if (args.Length == 0 || args[0] != "Run")
				{
					throw new PcliException(-2, "Only Run is served");
				}
				string script = null;
				for (int i = 1; i < args.Length; i++)
				{
					if (args[i] == "-y")
					{
						continue;
					}
					if (args[i].StartsWith("-s"))
					{
						script = args[i].Substring(2);
						continue;
					}
					throw new PcliException(-6, "Invalid argument: " + args[i]);
				}
				if (script == null)
				{
					throw new PcliException(-11, "Run needs -s<script>");
				}
				if (!File.Exists(script))
				{
					throw new PcliException(-10, "Cannot read " + script);
				}
				Pcli pcli = new Pcli();
				foreach (string line in File.ReadAllLines(script))
				{
					if (line.Trim().Length > 0)
					{
						pcli.Execute(Split(line));
					}
				}
				Console.Out.Flush();
				return 0;
			}
			catch (PcliException x)
			{
				Console.Out.Flush();
				Console.Error.WriteLine(x.Message);
				return x.ExitCode;
			}
			catch (Exception x)
			{
				Console.Out.Flush();
				Console.Error.WriteLine(x.Message);
				return -3;
			}
		}

		/// <summary>
		/// Words split at blanks; double quotes group, and three quotes in a quoted word stand for one.
		/// </summary>
		private static string[] Split(string line)
		{
			ArrayList words = new ArrayList();
			StringBuilder word = null;
			bool quoted = false;
			for (int i = 0; i < line.Length; i++)
			{
				char c = line[i];
				if (c == '"')
				{
					if (quoted && String.CompareOrdinal(line, i, "\"\"\"", 0, 3) == 0)
					{
						word.Append('"');
						i += 2;
						continue;
					}
					quoted = !quoted;
					if (word == null)
					{
						word = new StringBuilder();
					}
				}
				else if (Char.IsWhiteSpace(c) && !quoted)
				{
					if (word != null)
					{
						words.Add(word.ToString());
					}
					word = null;
				}
				else
				{
					if (word == null)
					{
						word = new StringBuilder();
					}
					word.Append(c);
				}
			}
			if (word != null)
			{
				words.Add(word.ToString());
			}
			return (string[])words.ToArray(typeof(string));
		}

		private void Execute(string[] words)
		{
			switch (words[0])
			{
				case "Set":
					if (words.Length != 3 || !words[1].StartsWith("-v") || words[1].Length == 2)
					{
						throw new PcliException(-11, "Set -vNAME value");
					}
					_variables[words[1].Substring(2)] = words[2];
					break;
				case "Echo":
					Console.WriteLine(Regex.Replace(String.Join(" ", words, 1, words.Length - 1), @"\$(\w+)",
						delegate(Match m) { return (string)_variables[m.Groups[1].Value] ?? ""; }));
					break;
				case "WhoAmI":
					Console.WriteLine(Variable("PCLI_ID").Split(':')[0]);
					break;
				case "List":
					List(words);
					break;
				case "Get":
					Get(words);
					break;
				default:
					throw new PcliException(-2, "Command not found: " + words[0]);
			}
		}

		private string Variable(string name)
		{
			string value = (string)_variables[name];
			if (value == null || value.Length == 0)
			{
				throw new PcliException(-11, name + " is not set");
			}
			return value;
		}

		/// <summary>
		/// The project path made absolute against PCLI_PP, without a trailing slash but for the root.
		/// </summary>
		private string ProjectPath(string path)
		{
			if (!path.StartsWith("/"))
			{
				path = Variable("PCLI_PP").TrimEnd('/') + "/" + path;
			}
			path = path.TrimEnd('/');
			return path.Length == 0 ? "/" : path;
		}

		private string DiskPath(string projectPath)
		{
			string database = Variable("PCLI_PR");
			if (!Directory.Exists(database))
			{
				throw new PcliException(-3, "No project database at " + database);
			}
			return Path.Combine(database, projectPath.TrimStart('/'));
		}

		private static string TypeOf(string projectPath, string diskPath)
		{
			if (projectPath == "/")
			{
				return "ProjectRoot";
			}
			return File.Exists(Path.Combine(diskPath, IndexName)) ? "VersionedFile" : "Folder";
		}

		private void List(string[] words)
		{
			bool recursive = false;
			StringCollection types = new StringCollection();
			string path = null;
			for (int i = 1; i < words.Length; i++)
			{
				if (words[i] == "-l")
				{
					continue;
				}
				if (words[i] == "-z")
				{
					recursive = true;
				}
				else if (words[i].StartsWith("-t"))
				{
					types.Add(words[i].Substring(2));
				}
				else if (path == null && !words[i].StartsWith("-"))
				{
					path = words[i];
				}
				else
				{
					throw new PcliException(-6, "Invalid argument: " + words[i]);
				}
			}
			if (path == null)
			{
				throw new PcliException(-11, "List needs a path");
			}
			path = ProjectPath(path);
			string name = path.Substring(path.LastIndexOf('/') + 1);
			if (name.IndexOfAny(new char[] { '*', '?' }) >= 0)
			{
				string folder = ProjectPath(path.Substring(0, path.Length - name.Length));
				Regex pattern = new Regex("^" + Regex.Escape(name).Replace(@"\*", ".*").Replace(@"\?", ".") + "$");
				string diskFolder = DiskPath(folder);
				if (!Directory.Exists(diskFolder) || TypeOf(folder, diskFolder) == "VersionedFile")
				{
					throw new PcliException(-6, "No such folder: " + folder);
				}
				foreach (string child in Children(diskFolder))
				{
					if (pattern.IsMatch(child))
					{
						List(folder.TrimEnd('/') + "/" + child, recursive, types);
					}
				}
			}
			else
			{
				if (!Directory.Exists(DiskPath(path)))
				{
					throw new PcliException(-6, "No such entity: " + path);
				}
				List(path, recursive, types);
			}
		}

		private void List(string projectPath, bool recursive, StringCollection types)
		{
			string diskPath = DiskPath(projectPath);
			string type = TypeOf(projectPath, diskPath);
			if (types.Count == 0 || types.Contains(type))
			{
				Console.WriteLine(projectPath);
			}
			if (recursive && type != "VersionedFile")
			{
				foreach (string child in Children(diskPath))
				{
					List(projectPath.TrimEnd('/') + "/" + child, true, types);
				}
			}
		}

		/// <summary>
		/// Names of the folder's subfolders (its folders and versioned files), in order.
		/// </summary>
		private static string[] Children(string diskFolder)
		{
			string[] children = Directory.GetDirectories(diskFolder);
			for (int i = 0; i < children.Length; i++)
			{
				children[i] = Path.GetFileName(children[i]);
			}
			Array.Sort(children, StringComparer.Ordinal);
			return children;
		}

		private void Get(string[] words)
		{
			string target = null;
			string path = null;
			for (int i = 1; i < words.Length; i++)
			{
				if (words[i].StartsWith("-a") && words[i].Length > 2)
				{
					target = words[i].Substring(2);
				}
				else if (path == null && !words[i].StartsWith("-"))
				{
					path = words[i];
				}
				else
				{
					throw new PcliException(-6, "Invalid argument: " + words[i]);
				}
			}
			if (target == null || path == null)
			{
				throw new PcliException(-11, "Get -a<file> path");
			}
			path = ProjectPath(path);
			string archive = DiskPath(path);
			if (!Directory.Exists(archive) || TypeOf(path, archive) != "VersionedFile")
			{
				throw new PcliException(-6, "Not a versioned file: " + path);
			}
			string revision = null;
			foreach (string line in File.ReadAllLines(Path.Combine(archive, IndexName)))
			{
				if (line.Trim().Length > 0)
				{
					revision = line.Split('\t')[0];
				}
			}
			if (revision == null)
			{
				throw new PcliException(-6, "No revision checked in: " + path);
			}
			File.Copy(Path.Combine(archive, revision), target, true);
		}
	}
}
