/*
 * Builds a throwaway Subversion repository under the temp folder with the real svnadmin and svn
 * programs and commits two revisions. It then checks that an SvnProvider, wrapped in Provider and
 * given only the repository URL, lists the trunk files, reports both revisions of f.txt and
 * computes line changes for the head. Each setup step goes through Run, which fails the test on a
 * nonzero exit code.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using DalteNex.Util;
using DalteNex.VersionControl;
using DalteNex.VersionControl.Subversion;
using Xunit;

namespace DalteNex.Tests.VersionControl
{
	// Shares Provider's static list of providers with VersionControlTests, so not run beside it.
	[Collection("VersionControl")]
	public class ProvidersSvnTests
	{
		public ProvidersSvnTests()
		{
			// xUnit makes a new instance for each test, so every test starts with this install set
			// as current.
			TestInstall.SetCurrent(ProductId.DalteNex);
		}

		// Runs a real Subversion program (svnadmin or svn) in the given folder.
		static void Run(string workDir, string program, params string[] args)
		{
			// Arguments are joined with single spaces and not quoted, so the svn option string
			// below reaches the program as several separate arguments.
			ProcessStartInfo psi = new ProcessStartInfo(program, string.Join(" ", args));
			psi.WorkingDirectory = workDir;
			psi.UseShellExecute = false;
			using (Process p = Process.Start(psi))
			{
				p.WaitForExit();
				Assert.Equal(0, p.ExitCode);
			}
		}

		[Fact]
		public void SvnProviderReadsFilesVersionsAndLineChangesThroughTheSvnClient()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			string url = "file://" + Path.Combine(dir, "repo");
			// These options stop svn from prompting and point it at a config folder inside dir.
			string svn = "-q --non-interactive --config-dir " + Path.Combine(dir, "config");
			Directory.CreateDirectory(Path.Combine(dir, "import"));
			try
			{
				Run(dir, "svnadmin", "create", "repo");
				File.WriteAllLines(Path.Combine(dir, "import", "f.txt"), new string[] { "a", "b", "c" });
				// The import makes revision 1 with f.txt holding a, b, c; the commit below makes
				// revision 2.
				Run(dir, "svn", svn, "import", "-m", "first", "import", url + "/trunk");
				Run(dir, "svn", svn, "checkout", url + "/trunk", "wc");
				File.WriteAllLines(Path.Combine(dir, "wc", "f.txt"), new string[] { "a", "B", "c", "d" });
				File.WriteAllLines(Path.Combine(dir, "wc", "g.txt"), new string[] { "x" });
				Run(Path.Combine(dir, "wc"), "svn", svn, "add", "g.txt");
				Run(Path.Combine(dir, "wc"), "svn", svn, "commit", "-m", "second");

				// No working copy: the provider asks the repository by URL.
				SvnProvider iProvider = new SvnProvider();
				iProvider.Connection = new SvnConnection(url, "", "");
				Provider provider = new Provider(iProvider);

				ArrayList paths = new ArrayList();
				IEnumerator en = provider.EnumerateServerPaths(url + "/trunk", true, false, true);
				while (en.MoveNext())
					paths.Add(en.Current);
				Assert.Equal(new object[] { url + "/trunk/f.txt", url + "/trunk/g.txt" }, paths.ToArray());

				ProviderFile file = provider.GetServerFile(url + "/trunk/f.txt", null);
				ArrayList versions = new ArrayList();
				foreach (ProviderFileVersion v in file.Versions)
					versions.Add(v.VersionNumber.Name);
				// Sorting keeps the assertion independent of the order in which Versions yields
				// revisions.
				versions.Sort();
				Assert.Equal(new object[] { "1", "2" }, versions.ToArray());

				// The differences are loaded here, before head.Diffs is read.
				file.LoadDifferences(null);
				ProviderFileVersion head = file.Versions.GetHead();
				Assert.Equal("2", head.VersionNumber.Name);
				// b -> B changes line 2; d is added as line 4.
				Assert.Equal("2-2/2-2 4--1/4-4", VersionControlTests.Describe(head.Diffs));
			}
			finally
			{
				// The recursive delete removes the repository, the working copy and the config
				// folder together.
				Directory.Delete(dir, true);
			}
		}
	}
}
