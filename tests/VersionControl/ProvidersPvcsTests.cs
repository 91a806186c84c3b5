/*
 * Exercises PvcsProvider through a pcli.exe found in the test's base directory, against a project
 * database built as plain folders. CheckIn writes each revision as a numbered file plus a
 * tab-separated index per archive. Connect builds a PvcsConnection the way a saved configuration
 * does, through its serialization constructor. The tests cover listing files, reading the newest
 * revision, a path with a space, and how pcli failures surface.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using DalteNex.Util;
using DalteNex.VersionControl;
using DalteNex.VersionControl.PVCS;
using Xunit;

namespace DalteNex.Tests.VersionControl
{
	// Shares Provider's static list of providers with VersionControlTests, so not run beside it.
	[Collection("VersionControl")]
	public class ProvidersPvcsTests
	{
		/// <summary>
		/// Runs before each test, because xUnit creates a new instance for every one.
		/// </summary>
		public ProvidersPvcsTests()
		{
			TestInstall.SetCurrent(ProductId.DalteNex);
		}

		// Checks in the given revisions of a versioned file into the stand-in pcli's project database.
		static void CheckIn(string database, string path, params string[] revisions)
		{
			// The leading '/' is trimmed because Path.Combine would otherwise treat the path as
			// rooted and drop the database folder.
			string archive = Path.Combine(database, path.TrimStart('/'));
			Directory.CreateDirectory(archive);
			StringBuilder index = new StringBuilder();
			for (int i = 0; i < revisions.Length; i++)
			{
				File.WriteAllText(Path.Combine(archive, (i + 1).ToString()), revisions[i]);
				index.AppendFormat("{0}\tann\t2024-01-0{0} 10:00:00\tcheck-in {0}\n", i + 1);
			}
			File.WriteAllText(Path.Combine(archive, "index"), index.ToString());
		}

		// What the connection editor keeps, restored as a saved configuration restores it.
		static PvcsConnection Connect(string database)
		{
			// Every key is set, including the empty workspace and pathmap, since a saved
			// configuration would hold them all.
			StringHash parameters = new StringHash();
			parameters["username"] = "ann";
			parameters["password"] = "secret";
			parameters["projectpath"] = database;
			parameters["workspace"] = "";
			parameters["pclipath"] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pcli.exe");
			parameters["pathmap"] = "";
			// The bag goes in under "params", the only value added to the SerializationInfo. The
			// constructor called below reads it from there.
			SerializationInfo info = new SerializationInfo(typeof(PvcsConnection), new FormatterConverter());
			info.AddValue("params", parameters);
			return new PvcsConnection(info, new StreamingContext());
		}

		[Fact]
		public void PvcsProviderListsTheFilesAndReadsTheNewestRevisionThroughPcli()
		{
			string database = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			try
			{
				CheckIn(database, "/src/a.txt", "a\nb\n", "a\nB\nc\n");
				CheckIn(database, "/src/sub/b.txt", "x\n");
				// The empty doc folder must not show up in the listing, which expects files only.
				Directory.CreateDirectory(Path.Combine(database, "doc"));

				PvcsConnection connection = Connect(database);
				// The connection editor's check: pcli's version and the user it runs as.
				connection.ValidateConnection(null);

				PvcsProvider iProvider = new PvcsProvider();
				iProvider.Connection = connection;
				Provider provider = new Provider(iProvider);

				ArrayList paths = new ArrayList();
				IEnumerator en = provider.EnumerateServerPaths("/", true, false, true);
				while (en.MoveNext())
					paths.Add(en.Current);
				Assert.Equal(new object[] { "/src/a.txt", "/src/sub/b.txt" }, paths.ToArray());

				// The provider keeps no history: one version, the newest revision.
				ProviderFile file = provider.GetServerFile("/src/a.txt", null);
				// Although a.txt has two revisions, the provider exposes a single version named
				// "1" with author "Unknown". Its content is the second revision.
				ProviderFileVersion head = (ProviderFileVersion)Assert.Single(file.Versions);
				Assert.Equal("1", head.VersionNumber.Name);
				Assert.Equal("Unknown", head.Change.Author);
				file.LoadDifferences(null);
				// With only one version there is nothing to compare, so no diffs result.
				Assert.Equal(0, head.NumDiffs);
				Assert.Equal("a\nB\nc\n", Encoding.ASCII.GetString(head.LoadContent()));
			}
			finally
			{
				Directory.Delete(database, true);
			}
		}

		[Fact]
		public void PvcsProviderReadsAFileWhosePathHasASpace()
		{
			string database = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			try
			{
				// The space in "my file.txt" must survive as one argument to pcli both when
				// listing and when fetching content.
				CheckIn(database, "/src/my file.txt", "a\n", "a\nb\n");
				PvcsProvider iProvider = new PvcsProvider();
				iProvider.Connection = Connect(database);
				Provider provider = new Provider(iProvider);

				ArrayList paths = new ArrayList();
				IEnumerator en = provider.EnumerateServerPaths("/", true, false, true);
				while (en.MoveNext())
					paths.Add(en.Current);
				Assert.Equal(new object[] { "/src/my file.txt" }, paths.ToArray());

				ProviderFile file = provider.GetServerFile("/src/my file.txt", null);
				ProviderFileVersion head = (ProviderFileVersion)Assert.Single(file.Versions);
				Assert.Equal("a\nb\n", Encoding.ASCII.GetString(head.LoadContent()));
			}
			finally
			{
				Directory.Delete(database, true);
			}
		}

		[Fact]
		public void PcliFailuresAreErrors_ButAMissingPathJustDoesNotExist()
		{
			string database = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			try
			{
				CheckIn(database, "/src/a.txt", "a\n");
				PvcsProvider iProvider = new PvcsProvider();
				iProvider.Connection = Connect(database);
				Provider provider = new Provider(iProvider);

				// pcli's exit status off Windows is a byte; it still names the failure.
				PcliException x = Assert.Throws<PcliException>(() => provider.EnumerateServerPaths("/lib", true, false, true));
				Assert.Contains("Invalid argument", x.Message);
				// Asking about a missing file returns false instead of throwing like the listing
				// above.
				Assert.False(provider.PathExists("/src/b.txt", false));
			}
			finally
			{
				Directory.Delete(database, true);
			}
		}
	}
}
