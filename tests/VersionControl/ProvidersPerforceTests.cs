using System;
using System.Collections;
using System.IO;
using DalteNex.Util;
using DalteNex.VersionControl;
using DalteNex.VersionControl.Perforce;
using Xunit;

namespace DalteNex.Tests.VersionControl
{
	// Shares Provider's static list of providers with VersionControlTests, so not run beside it.
	[Collection("VersionControl")]
	public class ProvidersPerforceTests
	{
		public ProvidersPerforceTests()
		{
			// perforce.exe (stubs/Perforce) is built into the test output folder, the installation here
			TestInstall.SetCurrent(ProductId.DalteNex);
		}

		// Writes change N of the stand-in's store: its header and description, then the files it checks in.
		static void CheckIn(string store, int n, string header, params string[] pathsAndContents)
		{
			string dir = Path.Combine(Path.Combine(store, "changes"), n.ToString());
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "change.txt"), header + "\n");
			for (int i = 0; i < pathsAndContents.Length; i += 2)
			{
				string file = Path.Combine(dir, pathsAndContents[i]);
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllText(file, pathsAndContents[i + 1]);
			}
		}

		[Fact]
		public void PerforceProviderReadsFilesVersionsAndLineChangesThroughThePerforceClient()
		{
			string store = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			try
			{
				CheckIn(store, 1, "alice@ws 2024/01/02 10:00:00\nfirst", "depot/src/f.txt", "a\nb\nc\n");
				CheckIn(store, 2, "bob@ws 2024/01/03 11:00:00\nsecond", "depot/src/f.txt", "a\nB\nc\nd\n", "depot/src/g.txt", "x\n");

				PerforceProvider iProvider = new PerforceProvider();
				iProvider.Connection = new PerforceConnection(store, "alice", "", "ws", false);
				Provider provider = new Provider(iProvider);

				ArrayList paths = new ArrayList();
				IEnumerator en = provider.EnumerateServerPaths("//depot", true, false, true);
				while (en.MoveNext())
					paths.Add(en.Current);
				Assert.Equal(new object[] { "//depot/src/f.txt", "//depot/src/g.txt" }, paths.ToArray());

				ProviderFile file = provider.GetServerFile("//depot/src/f.txt", null);
				ArrayList versions = new ArrayList();
				foreach (ProviderFileVersion v in file.Versions)
					versions.Add(v.VersionNumber.Name + " " + v.Change.Author + " " + v.Change.Message);
				versions.Sort();
				Assert.Equal(new object[] { "1 alice first", "2 bob second" }, versions.ToArray());

				file.LoadDifferences(null);
				ProviderFileVersion head = file.Versions.GetHead();
				Assert.Equal("2", head.VersionNumber.Name);
				// b -> B changes line 2; d is added as line 4.
				Assert.Equal("2-2/2-2 4--1/4-4", VersionControlTests.Describe(head.Diffs));
			}
			finally
			{
				Directory.Delete(store, true);
			}
		}
	}
}
