/*
 * Exercises helpers from DalteNex.Util with one xUnit fact per helper: a path list kept on disk,
 * parent-folder collection, ini parsing, path mapping, the static log, a put-back reader, text
 * encoding, process runners and StringHash serialization. Tests that need files make a GUID-named
 * folder or file under the temp path and delete it in a finally block. The log test also restores
 * the threshold and points the static log at a fresh path before deleting its own file.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using DalteNex.Util;
using Xunit;

namespace DalteNex.Tests.Util
{
	// One class, so the tests that share the static log never run at the same time.
	public class UtilTests
	{
		[Fact]
		public void PathListOnDiskGivesBackThePathsItCompressed()
		{
			// The paths share prefixes. Assert.Equal on arrays compares element by element, so the
			// list must give them back in the order they were added.
			string[] paths = { "/src/app/main.cs", "/src/app/util/a.cs", "/src/app/util/b.cs", "/src/lib/x.cs", "/readme.txt" };
			PathListOnDisk list = new PathListOnDisk();
			try
			{
				list.AddFiles(paths);
				Assert.Equal(paths.Length, list.NumFiles);
				ArrayList read = new ArrayList();
				foreach (string p in list)
					read.Add(p);
				Assert.Equal(paths, (string[])read.ToArray(typeof(string)));
			}
			finally
			{
				list.Dispose();
			}
		}

		[Fact]
		public void DeleteTemporariesKeepsAFileListStillBeingWritten()
		{
			PathListOnDisk list = new PathListOnDisk();
			try
			{
				list.AddFile("/src/a.cs");
				// Temporaries are cleared after the first path is added and before the second.
				// Both must still read back, so the list's backing file has to survive this call.
				TemporaryFiles.DeleteTemporaries();
				list.AddFile("/src/b.cs");
				ArrayList read = new ArrayList();
				foreach (string p in list)
					read.Add(p);
				Assert.Equal(new string[] { "/src/a.cs", "/src/b.cs" }, (string[])read.ToArray(typeof(string)));
			}
			finally
			{
				list.Dispose();
			}
		}

		[Fact]
		public void ParentDirectoriesKeepTwoFoldersWhoseNamesShareAHashCode()
		{
			// "/src/dir8049" and "/src/dir75981" have one string hash code under Mono.
			string[] dirs = FileSystem.GetParentDirectories(new string[] { "/src/dir8049/a.cs", "/src/dir75981/b.cs", "/src/dir8049/c.cs" });
			// GetParentDirectories gives no promised order, so the result is sorted first.
			// "/src/dir75981" comes before "/src/dir8049" because '7' sorts before '8'.
			Array.Sort(dirs);
			Assert.Equal(new string[] { "/src/dir75981", "/src/dir8049" }, dirs);
		}

		[Fact]
		public void IniFileReadsSectionsFiltersAndIncludes()
		{
			// A GUID-named folder keeps parallel or repeated runs apart.
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				File.WriteAllLines(Path.Combine(dir, "inc.ini"), new[] { "[Extra]", "Port = 42" });
				File.WriteAllLines(Path.Combine(dir, "main.ini"), new[] {
					"; comment", "[Main]", "Name = first", "Dir (nt) = windows", "Dir (mac) = other", "#include inc.ini" });
				IniFile ini = new IniFile();
				// With the "nt" filter, "Dir (nt)" must be read as plain "Dir" and "Dir (mac)"
				// must be skipped. That is why Dir reads "windows" below.
				ini.AddFilter("nt");
				ini.Parse(Path.Combine(dir, "main.ini"));

				Assert.Equal("first", ini.GetSection("Main")["Name"]);
				Assert.Equal("windows", ini.GetSection("Main")["Dir"]);
				// Port comes only from inc.ini, which is named without a folder, so this shows the
				// #include line was followed.
				Assert.Equal("42", ini.GetSection("Extra")["Port"]);
				// A key the section lacks gives null rather than throwing.
				Assert.Null(ini.GetSection("Main")["Missing"]);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void PathMapUsesLongestPrefixAndKeepsMappingsThroughText()
		{
			PathMap map = new PathMap(false, true);
			map.AddMapping(@"C:\Work", "/srv/work");
			map.AddMapping(@"C:\Work\Lib", "/srv/lib");

			// The input is lower case, so matching ignores case. The longer prefix C:\Work\Lib
			// wins over C:\Work.
			Assert.Equal("/srv/lib/a/b.cs", map.MapFrom1(@"c:\work\lib\a\b.cs"));
			Assert.Equal("/srv/work/x.cs", map.MapFrom1(@"C:\Work\x.cs"));
			// "C:\Workshop" starts with the text "C:\Work" but is another folder, so nothing maps.
			Assert.Empty(map.MapFrom(@"C:\Workshop\x.cs"));
			Assert.Equal(@"C:\Work\Lib\z.cs", map.MapTo1("/srv/lib/z.cs"));

			// Saved as text (as the PVCS and mount-point options do) and read back.
			string text = map.ToStringHash().ToString("===", ";;;");
			PathMap back = PathMap.FromStringHash(StringHash.FromString(text, "===", ";;;", false, false), false, true);
			Assert.Equal("/srv/lib/a.cs", back.MapFrom1(@"C:\Work\Lib\a.cs"));
		}

		[Fact]
		public void LogWritesToItsFileAtOrBelowTheThreshold()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".log");
			LogLevel old = Log.LogLevelThreshold;
			try
			{
				Log.LogFilePath = path;
				Log.LogLevelThreshold = LogLevel.Info;
				// The second identical error should be folded into a "Skipped 1 duplicate lines"
				// note. Verbose is past the Info threshold and is dropped, while Warning is kept.
				Log.Write(LogLevel.Error, "kept {0}", 1);
				Log.Write(LogLevel.Error, "kept {0}", 1);
				Log.Write(LogLevel.Verbose, "dropped");
				Log.Write(LogLevel.Warning, "also kept");

				string text;
				// FileShare.ReadWrite lets the file be read while the log may still have it open
				// for writing.
				using (StreamReader r = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
					text = r.ReadToEnd();
				Assert.Contains("Executable: /", text);		// header, with the running program's path
				Assert.Contains("kept 1", text);
				Assert.Matches(@"\[ERROR\] [^\n]* kept 1", text);
				Assert.Contains("Skipped 1 duplicate lines", text);
				Assert.Contains("also kept", text);
				Assert.DoesNotContain("dropped", text);
			}
			finally
			{
				Log.LogLevelThreshold = old;
				Log.LogFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".log");
				File.Delete(path);
			}
		}

		[Fact]
		public void PutbackReaderReadsLinesMarkersAndPutBacks()
		{
			// Mixes "\r\n" and "\n" so that both line ends are checked.
			PutbackReader r = new PutbackReader(new StringReader("first line\r\nkey: value\nlast"));
			Assert.Equal("first line", r.ReadLine());
			// ReadToMarker returns the text before ':'. After PutBack of "key:", the next ReadLine
			// sees the whole line again.
			Assert.Equal("key", r.ReadToMarker(':'));
			r.PutBack("key:");
			Assert.Equal("key: value", r.ReadLine());
			r.PutBackLine("again");
			Assert.Equal("again", r.ReadLine());
			Assert.Equal("last", r.ReadLine());
			Assert.True(r.Eof);
		}

		[Fact]
		public void ByteFormEncodedTextRoundTripsAndClearTextPassesThrough()
		{
			string secret = "pässwörd \"1\"";
			string encoded = ByteForm.EncodeStringOrClearText(secret);
			// The clear text's "ss" must not appear in the encoded form. Text that was never
			// encoded decodes to itself.
			Assert.DoesNotContain("ss", encoded);
			Assert.Equal(secret, ByteForm.DecodeStringOrClearText(encoded));
			Assert.Equal("plain", ByteForm.DecodeStringOrClearText("plain"));
		}

		[Fact]
		public void ProcessCommandLineRunsAProgramAndKeepsItsOutput()
		{
			ProcessCommandLine cmd = new ProcessCommandLine("/bin/sh");
			// A non-zero exit (3) makes Execute return false, with stdout and stderr kept apart.
			Assert.False(cmd.Execute("-c \"echo out; echo err >&2; exit 3\""));
			Assert.Equal("out", cmd.CmdOutput.Trim());
			Assert.Equal("err", cmd.LastError.Trim());
			Assert.Equal(3, cmd.ExitCode);

			// The second argument is the working directory, as pwd shows.
			Assert.True(cmd.Execute("-c pwd", "/tmp"));
			Assert.Equal("/tmp", cmd.CmdOutput.Trim());
		}

		[Fact]
		public void ProcessStreamTakesStdinAndEnvironmentAndCannotBlockOnStderr()
		{
			// 300 KB of stderr before any stdout: more than a pipe holds.
			using (ProcessStream ps = new ProcessStream("/bin/sh",
				"-c \"head -c 300000 /dev/zero | tr '\\0' x >&2; echo $GREETING; cat\"", true, true, true))
			{
				// Set before StartProcess so the child starts with GREETING in its environment.
				ps.SetEnvironmentVariable("GREETING", "hello");
				ps.StartProcess();
				ps.StdinWriter.WriteLine("from stdin");
				// Ending stdin lets cat finish, so stdout reaches Eof after two lines.
				ps.StdinFinished();
				Assert.Equal("hello", ps.StdoutReader.ReadLine());
				Assert.Equal("from stdin", ps.StdoutReader.ReadLine());
				Assert.True(ps.StdoutReader.Eof);
				// All 300000 stderr bytes are written before any stdout, so the reads above
				// succeed only if stderr is drained meanwhile.
				Assert.Equal(300000, ps.StderrReader.ReadToEnd().Length);
				ps.WaitForProcessExit();
				Assert.Equal(0, ps.ExitCode);
			}
		}

		[Serializable]
		class Holder : ISerializable
		{
			public StringHash Parameters;
			public Holder(StringHash p) { Parameters = p; }
			protected Holder(SerializationInfo info, StreamingContext context)
			{
				Parameters = StringHash.FromSerializationInfo(info, "parameters");
				// The hash read back must already be indexable inside the deserialization
				// constructor.
				Assert.Equal("u", Parameters["user"]);	// usable already in the constructor
			}
			public void GetObjectData(SerializationInfo info, StreamingContext context) { info.AddValue("parameters", Parameters); }
		}

		[Fact]
		public void StringHashSurvivesConnectionSerializationAndOptionText()
		{
			// Connections store their StringHash this way (providers.dat); options store it as text.
			StringHash h = new StringHash();
			h["user"] = "u";
			// The value holds ';' and '=' so that both round trips have to keep separator-like
			// characters intact.
			h["path"] = @"C:\a;b=c";
			MemoryStream mem = new MemoryStream();
			new BinaryFormatter().Serialize(mem, new Holder(h));
			mem.Position = 0;
			Holder back = (Holder)new BinaryFormatter().Deserialize(mem);
			Assert.True(h.Equals(back.Parameters));
			Assert.True(h.Equals(StringHash.FromSerializableString(h.ToSerializableString())));
			// A key never set reads as null after deserialization.
			Assert.Null(back.Parameters["absent"]);
		}
	}
}
