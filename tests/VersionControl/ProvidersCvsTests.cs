using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using DalteNex.Util;
using DalteNex.VersionControl;
using DalteNex.VersionControl.Cvs;
using Xunit;

namespace DalteNex.Tests.VersionControl
{
	// Shares Provider's static list of providers with VersionControlTests, so not run beside it.
	[Collection("VersionControl")]
	public class ProvidersCvsTests
	{
		public ProvidersCvsTests()
		{
			TestInstall.SetCurrent(ProductId.DalteNex);
		}

		// Runs the real cvs client against the given repository.
		internal static void Cvs(string workDir, string repo, params string[] args)
		{
			ProcessStartInfo psi = new ProcessStartInfo("cvs", "-Q -d " + repo + " " + string.Join(" ", args));
			psi.WorkingDirectory = workDir;
			psi.UseShellExecute = false;
			using (Process p = Process.Start(psi))
			{
				p.WaitForExit();
				Assert.Equal(0, p.ExitCode);
			}
		}

		// A repository with module "mod" holding f.txt at 1.1 (a b c) and 1.2 (a B c d), checked out in dir/mod.
		static string MakeRepository(string dir)
		{
			string repo = Path.Combine(dir, "repo");
			Directory.CreateDirectory(Path.Combine(dir, "import"));
			Cvs(dir, repo, "init");
			File.WriteAllLines(Path.Combine(dir, "import", "f.txt"), new string[] { "a", "b", "c" });
			Cvs(Path.Combine(dir, "import"), repo, "import", "-m", "first", "mod", "vendor", "start");
			Cvs(dir, repo, "checkout", "mod");
			File.WriteAllLines(Path.Combine(dir, "mod", "f.txt"), new string[] { "a", "B", "c", "d" });
			Cvs(Path.Combine(dir, "mod"), repo, "commit", "-m", "second", "f.txt");
			return repo;
		}

		// Enumerates \mod, loads f.txt's versions and differences, and checks the head's line changes.
		static void AssertHeadDiffs(Provider provider)
		{
			ArrayList paths = new ArrayList();
			IEnumerator en = provider.EnumerateServerPaths("\\mod", true, false, true);
			while (en.MoveNext())
				paths.Add(en.Current);
			Assert.Equal(new object[] { "\\mod\\f.txt" }, paths.ToArray());

			ProviderFile file = provider.GetServerFile("\\mod\\f.txt", null);
			ArrayList versions = new ArrayList();
			foreach (ProviderFileVersion v in file.Versions)
				versions.Add(v.VersionNumber.Name);
			Assert.Contains("1.1", versions.ToArray());
			Assert.Contains("1.2", versions.ToArray());

			file.LoadDifferences(null);
			ProviderFileVersion head = file.Versions.GetHead();
			Assert.Equal("1.2", head.VersionNumber.Name);
			// b -> B changes line 2; d is added as line 4.
			Assert.Equal("2-2/2-2 4--1/4-4", VersionControlTests.Describe(head.Diffs));
		}

		[Fact]
		public void CvsProviderReadsVersionsAndLineChangesFromTheRcsFilesOfALocalRepository()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			try
			{
				string repo = MakeRepository(dir);

				// No checkout: the provider reads the ",v" files of the repository itself.
				CvsProvider iProvider = new CvsProvider();
				iProvider.Connection = new CvsConnection(":local:" + repo);
				AssertHeadDiffs(new Provider(iProvider));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void CvsProviderReadsRcsFilesWithCrLfLineEndings()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			try
			{
				string repo = MakeRepository(dir);
				// The archive as a copy through a Windows tool leaves it: every line ends in CRLF.
				string archive = Path.Combine(repo, "mod", "f.txt,v");
				File.SetAttributes(archive, FileAttributes.Normal);
				File.WriteAllText(archive, File.ReadAllText(archive).Replace("\n", "\r\n"));

				CvsProvider iProvider = new CvsProvider();
				iProvider.Connection = new CvsConnection(":local:" + repo);
				Exception failure = null;
				System.Threading.Thread reader = new System.Threading.Thread(delegate()
				{
					try { AssertHeadDiffs(new Provider(iProvider)); }
					catch (Exception e) { failure = e; }
				});
				reader.IsBackground = true;
				reader.Start();
				Assert.True(reader.Join(TimeSpan.FromSeconds(60)), "reading the archive did not end");
				if (failure != null)
					throw failure;
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void CvsProviderWithACheckoutRunsTheCvsClientForLogAndDiffs()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			try
			{
				string repo = MakeRepository(dir);

				// With a checkout the files come from CVS/Entries, versions from "cvs log" and
				// differences from "cvs diff".
				CvsProvider iProvider = new CvsProvider();
				iProvider.Connection = new CvsConnection(":local:" + repo, new DirectoryInfo(Path.Combine(dir, "mod")));
				AssertHeadDiffs(new Provider(iProvider));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
