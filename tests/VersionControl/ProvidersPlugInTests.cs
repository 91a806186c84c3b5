/*
 * Drives PlugInProvider end to end through a plug-in written to disk. MakePlugIn writes an XML
 * configuration and five shell scripts into a temporary folder, and CheckIn lays out the versioned
 * files those scripts read. Each test builds a Provider over a PlugInConnection to that
 * configuration and checks what it lists, reads or saves. Each test first captures providers.dat,
 * and its finally block calls Forget before deleting the folder. Provider's static list asks every
 * provider for its name, which needs the configuration file, so Forget must come before the
 * delete; Forget also restores or removes the saved file.
 */
using System;
using System.Collections;
using System.IO;
using DalteNex.Util;
using DalteNex.VersionControl;
using DalteNex.VersionControl.PlugIn;
using Xunit;

namespace DalteNex.Tests.VersionControl
{
	// Shares Provider's static list of providers with VersionControlTests, so not run beside it.
	[Collection("VersionControl")]
	public class ProvidersPlugInTests
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so each test starts with the product set.
		/// </summary>
		public ProvidersPlugInTests()
		{
			TestInstall.SetCurrent(ProductId.DalteNex);
		}

		// A plug-in over a folder of versions: versions/<server path>,v/ holds each version's content
		// in a file named by its number, and a "log" of "number|author|date|comment" lines, oldest first.
		const string Config =
			"<plugin>\n" +
			"<general><title>Folder of versions</title><path-separator>/</path-separator></general>\n" +
			"<scripts>\n" +
			"<script name=\"root-path\" exe=\"sh\" script=\"root-path.sh\"/>\n" +
			"<script name=\"dir-list\" exe=\"sh\" script=\"dir-list.sh\"/>\n" +
			"<script name=\"file-list\" exe=\"sh\" script=\"file-list.sh\"/>\n" +
			"<script name=\"change-xml\" exe=\"sh\" script=\"change-xml.sh\"/>\n" +
			"<script name=\"file-data\" exe=\"sh\" script=\"file-data.sh\"/>\n" +
			"</scripts>\n" +
			"</plugin>\n";

		// Each script gets the output file, then its arguments.
		static readonly string[] Scripts = {
			"root-path.sh", "#!/bin/sh\necho / > \"$1\"\n",
			"dir-list.sh", "#!/bin/sh\n# PATH: its folders, one server path a line\n" +
				"cd \"$(dirname \"$0\")/versions$2\" && for d in */; do case \"$d\" in *,v/|'*/') ;; *) echo \"${2%/}/$d\" ;; esac; done > \"$1\"\n",
			"file-list.sh", "#!/bin/sh\n# PATH recursive=yes|no: its files, one server path a line\n" +
				"cd \"$(dirname \"$0\")/versions\" && if [ \"$3\" = recursive=yes ]; then d=; else d='-maxdepth 1'; fi\n" +
				"find \".${2%/}\" -mindepth 1 $d -type d -name '*,v' | sed 's|^\\.||; s|,v$||' | sort > \"$1\"\n",
			"change-xml.sh", "#!/bin/sh\n# PARENT NAME...: each file's check-ins, oldest first\n" +
				"out=$1; p=${2%/}; shift 2; cd \"$(dirname \"$0\")/versions\"\n" +
				"{ echo '<changes>'; for f in \"$@\"; do echo \"<file name=\\\"$p/$f\\\">\"\n" +
				"  sed 's/&/\\&amp;/g; s/</\\&lt;/g; s/\"/\\&quot;/g' \".$p/$f,v/log\" | while IFS='|' read v a t c; do\n" +
				"    echo \"<change file-version=\\\"$v\\\" author=\\\"$a\\\" date=\\\"$t\\\">$c</change>\"; done\n" +
				"  echo '</file>'; done; echo '</changes>'; } > \"$out\"\n",
			"file-data.sh", "#!/bin/sh\n# FILE VERSION: the file's content at that version\n" +
				"cp \"$(dirname \"$0\")/versions$2,v/$3\" \"$1\"\n",
		};

		// Writes the configuration and its scripts into dir; returns the configuration file.
		static string MakePlugIn(string dir)
		{
			Directory.CreateDirectory(dir);
			// Scripts holds name and content pairs, so the loop steps by two. Every script lands
			// beside plugin.xml, where the scripts find the versions folder through dirname "$0".
			for (int i = 0; i < Scripts.Length; i += 2)
				File.WriteAllText(Path.Combine(dir, Scripts[i]), Scripts[i + 1]);
			string config = Path.Combine(dir, "plugin.xml");
			File.WriteAllText(config, Config);
			return config;
		}

		static string SavedFile
		{
			// The true argument is passed through unchanged; this is the file RemoveProvider and
			// ProviderFromConnection rewrite, per Forget's comment.
			get { return Path.Combine(Product.Current.GetApplicationDataDirectory(true), "providers.dat"); }
		}

		// Takes the test's providers off Provider's static list before their folder goes (the list
		// asks each its name, which a plug-in reads from its configuration), and puts back the
		// saved file that RemoveProvider rewrites.
		static void Forget(byte[] before, params Provider[] providers)
		{
			// A null entry is skipped, since a test can fail before its Provider is built.
			foreach (Provider p in providers)
				if (p != null)
					Provider.RemoveProvider(p);
			// A null snapshot means no saved file existed before the test, so any file the test
			// created is deleted rather than left behind.
			if (before == null)
				File.Delete(SavedFile);
			else
				File.WriteAllBytes(SavedFile, before);
		}

		static void CheckIn(string dir, string path, int number, string author, string date, string comment, params string[] lines)
		{
			// For "/src/f.txt" this is dir/versions/src/f.txt,v. That is the folder name
			// file-list.sh finds, and it strips ",v" to give back the server path.
			string versions = Path.Combine(dir, "versions" + path + ",v");
			Directory.CreateDirectory(versions);
			// The content file is named by the bare number, which is what file-data.sh copies when
			// asked for that version.
			File.WriteAllLines(Path.Combine(versions, number.ToString()), lines);
			// Appending keeps the log oldest first, as change-xml.sh expects. A '|' inside the
			// comment would split the fields when the script reads them.
			File.AppendAllText(Path.Combine(versions, "log"), string.Format("{0}|{1}|{2}|{3}\n", number, author, date, comment));
		}

		[Fact]
		public void PlugInProviderRunsTheConfiguredScriptsForFilesVersionsAndLineChanges()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			// The snapshot is taken before anything can save, so Forget can put the file back
			// exactly.
			byte[] before = File.Exists(SavedFile) ? File.ReadAllBytes(SavedFile) : null;
			Provider provider = null;
			try
			{
				string config = MakePlugIn(dir);
				CheckIn(dir, "/src/f.txt", 1, "ann", "2024-01-02T10:00:00Z", "first", "a", "b", "c");
				// The comment holds '&' so the escaping in change-xml.sh is exercised. It becomes
				// "&amp;" in the XML and must read back as "b & B".
				CheckIn(dir, "/src/f.txt", 2, "bob", "2024-01-03T10:00:00Z", "b & B", "a", "B", "c", "d");
				CheckIn(dir, "/src/sub/g.txt", 1, "ann", "2024-01-02T10:00:00Z", "first", "x");

				PlugInProvider iProvider = new PlugInProvider();
				iProvider.Connection = new PlugInConnection(config);
				provider = new Provider(iProvider);

				ArrayList paths = new ArrayList();
				// With recursive=yes, file-list.sh runs find without -maxdepth. It turns
				// ./src/f.txt,v and ./src/sub/g.txt,v into the two server paths, sorted.
				IEnumerator en = provider.EnumerateServerPaths("/src", true, false, true);
				while (en.MoveNext())
					paths.Add(en.Current);
				Assert.Equal(new object[] { "/src/f.txt", "/src/sub/g.txt" }, paths.ToArray());

				ProviderFile file = provider.GetServerFile("/src/f.txt", null);
				ArrayList versions = new ArrayList();
				// The format prints the time stamp as it stands, so the expected "10:00" holds
				// only if the trailing Z is kept as GMT and not shifted to local time.
				foreach (ProviderFileVersion v in file.Versions)
					versions.Add(string.Format("{0} {1:yyyy-MM-dd HH:mm} {2} {3}", v.VersionNumber.Name, v.Change.TimeStampGmt, v.Change.Author, v.Change.Message));
				// Newest first; the dates are read as UTC.
				Assert.Equal(new object[] { "2 2024-01-03 10:00 bob b & B", "1 2024-01-02 10:00 ann first" }, versions.ToArray());

				// Loading differences fills each version's Diffs by comparing content that
				// file-data.sh copies out of the version folders.
				file.LoadDifferences(null);
				ProviderFileVersion head = file.Versions.GetHead();
				Assert.Equal("2", head.VersionNumber.Name);
				// b -> B changes line 2; d is added as line 4.
				Assert.Equal("2-2/2-2 4--1/4-4", VersionControlTests.Describe(head.Diffs));
			}
			finally
			{
				// Forget must run while the folder still exists, because removing the provider
				// reads its name from plugin.xml.
				Forget(before, provider);
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void PlugInFileWithoutChangesDoesNotTakeTheNextFilesChanges()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			byte[] before = File.Exists(SavedFile) ? File.ReadAllBytes(SavedFile) : null;
			Provider provider = null;
			try
			{
				string config = MakePlugIn(dir);
				// A file with no check-ins is written as an empty element, as an XML writer does.
				File.WriteAllText(Path.Combine(dir, "change-xml.sh"), "#!/bin/sh\necho '<changes><file name=\"/src/e.txt\"/>" +
					"<file name=\"/src/f.txt\"><change file-version=\"1\" author=\"ann\" date=\"2024-01-02T10:00:00Z\">first</change></file></changes>' > \"$1\"\n");
				// The check-ins still create both version folders, so both paths exist for the
				// plug-in; only the change XML differs.
				CheckIn(dir, "/src/e.txt", 1, "ann", "2024-01-02T10:00:00Z", "first", "x");
				CheckIn(dir, "/src/f.txt", 1, "ann", "2024-01-02T10:00:00Z", "first", "a");

				PlugInProvider iProvider = new PlugInProvider();
				iProvider.Connection = new PlugInConnection(config);
				provider = new Provider(iProvider);

				// Zero versions for e.txt and exactly one for f.txt show that f.txt's single
				// change stayed with f.txt.
				Assert.Empty(provider.GetServerFile("/src/e.txt", null).Versions);
				Assert.Single(provider.GetServerFile("/src/f.txt", null).Versions);
			}
			finally
			{
				Forget(before, provider);
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void SavedPlugInProviderReloadsThoughItsNameIsTheConfigurationsTitle()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			byte[] before = File.Exists(SavedFile) ? File.ReadAllBytes(SavedFile) : null;
			// An ArrayList is used because loading the saved file adds more providers, and every
			// one must be handed to Forget.
			ArrayList providers = new ArrayList();
			try
			{
				PlugInConnection conn = new PlugInConnection(MakePlugIn(dir));
				// The true argument saves the new provider into providers.dat. Its name comes from
				// the configuration's title element, not from the class.
				Provider saved = Provider.ProviderFromConnection(typeof(PlugInProvider), conn, true);
				providers.Add(saved);
				Assert.Equal("Folder of versions", saved.Name);

				// Loading joins every saved provider to the static list again.
				providers.AddRange((ProviderCollection)Transform.UnserializeFromEncryptedFile(SavedFile));
				Provider loaded = null;
				foreach (Provider p in providers)
					if (p != saved && p.Connection.Equals(conn))
						loaded = p;
				Assert.NotNull(loaded);
				Assert.NotSame(saved, loaded);
				// The reloaded copy must read the same title through its restored connection to
				// give this name.
				Assert.Equal("Folder of versions", loaded.Name);
			}
			finally
			{
				Forget(before, (Provider[])providers.ToArray(typeof(Provider)));
				Directory.Delete(dir, true);
			}
		}
	}
}
