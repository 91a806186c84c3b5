/*
 * Checks the core version-control pieces that need no outside server: the provider registry,
 * saving and reloading providers, line diffs, and the local and command-line providers. The diff
 * tests share OldLines and NewLines. Describe turns a diff collection into
 * "oldStart-oldEnd/newStart-newEnd" text, and the other provider tests reuse it. Applied replays
 * diffs onto OldLines to prove they rebuild NewLines. Tests that touch files use a fresh temporary
 * folder and remove it in finally; the save test restores providers.dat the same way.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using DalteNex.Util;
using DalteNex.VersionControl;
using DalteNex.VersionControl.SimpleLocal;
using Xunit;

namespace DalteNex.Tests.VersionControl
{
	// One class, so the tests that share Provider's static lists never run at the same time.
	[Collection("VersionControl")]
	public class VersionControlTests
	{
		/// <summary>
		/// Going from OldLines to NewLines changes b into X and Y, deletes d and appends f, so one
		/// sample covers change, insert and delete.
		/// </summary>
		static readonly string[] OldLines = { "a", "b", "c", "d", "e" };
		static readonly string[] NewLines = { "a", "X", "Y", "c", "e", "f" };

		public VersionControlTests()
		{
			// xUnit creates a new instance per test, so the product is set before each one.
			TestInstall.SetCurrent(ProductId.DalteNex);
		}

		static StringCollection Lines(params string[] lines)
		{
			StringCollection ret = new StringCollection();
			ret.AddRange(lines);
			return ret;
		}

		// "oldStart-oldEnd/newStart-newEnd" for each diff
		internal static string Describe(LineDiffCollectionReadOnly diffs)
		{
			ArrayList s = new ArrayList();
			foreach (LineDiff d in diffs)
				s.Add(string.Format("{0}-{1}/{2}-{3}", d.oldLineStart, d.oldLineEnd, d.newLineStart, d.newLineEnd));
			return string.Join(" ", (string[])s.ToArray(typeof(string)));
		}

		static string[] Applied(LineDiffCollectionReadOnly diffs)
		{
			StringCollection lines = Lines(OldLines);
			// ApplyDiffs edits the collection in place, which is why a fresh copy of OldLines is
			// made for every call.
			diffs.ApplyDiffs(lines);
			string[] ret = new string[lines.Count];
			lines.CopyTo(ret, 0);
			return ret;
		}

		static string NewFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Fact]
		public void RegistryListsTheInteractiveProvidersByName()
		{
			// As a program starts: nothing listed yet, then Main.Init registers the Vault provider's assembly.
			typeof(Provider).GetField("_iProviderCache", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
			Provider._iProviderClasses.Clear();
			DalteNex.Reports.Main.Init();
			ArrayList names = new ArrayList();
			foreach (IProvider p in Provider.IProviders)
				names.Add(p.Name);
			// Sorted by Name; Frozen is no IProviderInteractive, so it is not offered.
			string[] expected = { "ClearCase", "CVS", "Local Filesystem (no version control)",
				"Other (command-line interface)", "Perforce", "PlugIn", "PVCS", "Subversion", "Vault v3.1" };
			// Sorting by Name is not ordinal, since ordinal order would put "CVS" before
			// "ClearCase".
			Assert.Equal(expected, (string[])names.ToArray(typeof(string)));
		}

		[Fact]
		public void SavedProviderReloadsWithItsConnection()
		{
			string path = Path.Combine(Product.Current.GetApplicationDataDirectory(true), "providers.dat");
			byte[] before = File.Exists(path) ? File.ReadAllBytes(path) : null;
			try
			{
				CommandLineConnection conn = new CommandLineConnection("cat %LOCALFILE% > %OUTPUTPATH%", "true");
				// The true argument saves the provider into providers.dat, which the loop below
				// reads back.
				Provider saved = Provider.ProviderFromConnection(typeof(CommandLineProvider), conn, true);

				Provider loaded = null;
				foreach (Provider p in (ProviderCollection)Transform.UnserializeFromEncryptedFile(path))
					if (p.Connection.Equals(conn))
						loaded = p;
				Assert.NotNull(loaded);
				Assert.NotSame(saved, loaded);
				Assert.IsType<CommandLineProvider>(loaded.IProvider);
				// The command text is kept under the "loadHead" key and must come back unchanged.
				Assert.Equal("cat %LOCALFILE% > %OUTPUTPATH%", loaded.Connection.Parameters["loadHead"]);
			}
			finally
			{
				if (before == null)
					File.Delete(path);
				else
					File.WriteAllBytes(path, before);
			}
		}

		[Fact]
		public void MyersDiffSplitsUnequalChangesAndMatchesTheDiffParsers()
		{
			LineDiffCollectionReadOnly myers = new LineDiffCollectionReadOnly(Lines(OldLines), Lines(NewLines), null);
			// b -> X,Y is one Changed line plus one Added line: an edit has one length.
			Assert.Equal("2-2/2-2 3--1/3-3 4-4/5--1 6--1/6-6", Describe(myers));
			Assert.Equal(NewLines, Applied(myers));

			// What "diff old new" prints for the same files
			LineDiffCollectionReadOnly unix = LineDiffCollectionReadOnly.FromUnixDiff(Lines(
				"2c2,3", "< b", "---", "> X", "> Y", "4d4", "< d", "5a6", "> f"));
			// The "2c2,3" hunk stays one diff, 2-2/2-3, unlike the Myers split, yet Applied still
			// rebuilds NewLines.
			Assert.Equal("2-2/2-3 4-4/5--1 6--1/6-6", Describe(unix));
			Assert.Equal(NewLines, Applied(unix));

			// The RCS reverse delta ("diff -n new old") gives the same diffs
			LineDiffCollectionReadOnly rcs = LineDiffCollectionReadOnly.FromRcsDiff(Lines(
				"d2 2", "a3 1", "b", "a4 1", "d", "d6 1"));
			Assert.Equal("2-2/2-3 4-4/5--1 6--1/6-6", Describe(rcs));
			// The RCS parser keeps the old text, so the changed diff carries "b".
			Assert.Equal(new string[] { "b" }, rcs[0].oldLines);
		}

		[Fact]
		public void LocalFileProviderEnumeratesFilesWithHeadAndLocalVersions()
		{
			string dir = NewFolder();
			try
			{
				Directory.CreateDirectory(Path.Combine(dir, "sub"));
				File.WriteAllLines(Path.Combine(dir, "a.txt"), new string[] { "one", "two" });
				File.WriteAllLines(Path.Combine(dir, "sub", "b.txt"), new string[] { "three" });
				LocalFileProvider iProvider = new LocalFileProvider();
				iProvider.Connection = new LocalFileConnection();
				Provider provider = new Provider(iProvider);

				ArrayList names = new ArrayList();
				// Server paths come from MapLocalPathToServerPath, whose first entry is used. Only
				// file names are compared, since the server form of a path is not asserted.
				IEnumerator en = provider.EnumerateServerPaths(iProvider.MapLocalPathToServerPath(dir)[0], true, false, true);
				while (en.MoveNext())
					names.Add(Path.GetFileName((string)en.Current));
				names.Sort();
				Assert.Equal(new string[] { "a.txt", "b.txt" }, (string[])names.ToArray(typeof(string)));

				ProviderFile file = provider.GetServerFile(iProvider.MapLocalPathToServerPath(Path.Combine(dir, "a.txt"))[0], null);
				Assert.Equal(2, file.Versions.Count);
				// Index 0 is the local version and index 1 is HEAD.
				Assert.True(file.Versions[0].VersionNumber.IsLocal);
				Assert.Equal("HEAD", file.Versions[1].VersionNumber.Name);
				file.LoadDifferences(null);
				// The local file and HEAD are the same file, so the local version shows no diffs.
				Assert.Empty(file.Versions[0].Diffs);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void CommandLineProviderDiffsTheLocalFileAgainstWhatTheCommandLoads()
		{
			string dir = NewFolder();
			try
			{
				Directory.CreateDirectory(Path.Combine(dir, "base"));
				Directory.CreateDirectory(Path.Combine(dir, "work"));
				// The apostrophe in the file name must survive substitution into the shell
				// command.
				File.WriteAllLines(Path.Combine(dir, "base", "it's.txt"), OldLines);
				File.WriteAllLines(Path.Combine(dir, "work", "it's.txt"), NewLines);
				CommandLineProvider iProvider = new CommandLineProvider();
				// The relative ../base path works only if the command runs from the local file's
				// work folder.
				iProvider.Connection = new CommandLineConnection("cp ../base/%LOCALFILE% %OUTPUTPATH%", "true");
				Provider provider = new Provider(iProvider);

				ProviderFile file = provider.GetServerFile(iProvider.MapLocalPathToServerPath(Path.Combine(dir, "work", "it's.txt"))[0], null);
				file.LoadDifferences(null);
				// The loaded base is diffed against the local file, giving the same result as the
				// Myers test.
				Assert.Equal("2-2/2-2 3--1/3-3 4-4/5--1 6--1/6-6", Describe(file.Versions[0].Diffs));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void AVersionThatFailedToLoadIsLoadedAgainOnTheNextRead()
		{
			string dir = NewFolder();
			try
			{
				Directory.CreateDirectory(Path.Combine(dir, "base"));
				Directory.CreateDirectory(Path.Combine(dir, "work"));
				File.WriteAllLines(Path.Combine(dir, "work", "a.txt"), NewLines);
				CommandLineProvider iProvider = new CommandLineProvider();
				iProvider.Connection = new CommandLineConnection("cp ../base/%LOCALFILE% %OUTPUTPATH%", "true");
				Provider provider = new Provider(iProvider);

				ProviderFile file = provider.GetServerFile(iProvider.MapLocalPathToServerPath(Path.Combine(dir, "work", "a.txt"))[0], null);
				ProviderFileVersion head = file.Versions[1];
				// The command fails while base/a.txt is missing, then succeeds once it is there.
				Assert.ThrowsAny<Exception>(() => head.LoadContent());
				File.WriteAllLines(Path.Combine(dir, "base", "a.txt"), OldLines);
				// Lines can be 5 only if the content is fetched again instead of the earlier
				// failure being kept.
				Assert.Equal(OldLines.Length, head.Lines);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
