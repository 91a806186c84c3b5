using System;
using System.Collections;
using System.IO;
using DalteNex.Util;
using DalteNex.VersionControl;
using DalteNex.VersionControl.ClearCase;
using Xunit;

namespace DalteNex.Tests.VersionControl
{
	// Shares Provider's static list of providers with VersionControlTests, so not run beside it.
	[Collection("VersionControl")]
	public class ProvidersClearCaseTests
	{
		public ProvidersClearCaseTests()
		{
			TestInstall.SetCurrent(ProductId.DalteNex);
		}

		// One element of the stand-in's store: its versions' contents and its "history" index.
		static void WriteElement(string path, string history, params string[][] versions)
		{
			Directory.CreateDirectory(Path.Combine(path + "@@", "main"));
			for (int i = 0; i < versions.Length; i++)
				File.WriteAllLines(Path.Combine(path + "@@", "main", (i + 1).ToString()), versions[i]);
			File.WriteAllText(Path.Combine(path + "@@", "history"), history);
		}

		// Runs the test with the cleartool stand-in on PATH and the view "ccview" in dir/view.
		static void WithView(Action<string, Provider> test)
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			// The program reads PATH from its copy of the environment, taken once.
			StringHash environment = SmartEnvironment.GetEnvironmentVariables();
			string oldPath = environment["PATH"];
			try
			{
				// The provider looks for "cleartool" on PATH; Mono runs the managed stand-in.
				Directory.CreateDirectory(Path.Combine(dir, "bin"));
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cleartool.exe"), Path.Combine(dir, "bin", "cleartool"));
				environment["PATH"] = Path.Combine(dir, "bin") + Path.PathSeparator + oldPath;

				string view = Path.Combine(dir, "view");
				Directory.CreateDirectory(Path.Combine(view, "vob1", "sub"));
				File.WriteAllText(Path.Combine(view, ".view"), "ccview\n");
				WriteElement(Path.Combine(view, "vob1", "f.txt"),
					"\\main\\1\talice\t20240305.142233\tfirst\n\\main\\2\tbob\t20240306.101500\tsecond\tREL1\n",
					new string[] { "a", "b", "c" }, new string[] { "a", "B", "c", "d" });
				WriteElement(Path.Combine(view, "vob1", "sub", "g.txt"), "\\main\\1\talice\t20240305.142233\tfirst\n", new string[] { "x" });
				// a view-private file is no element
				File.WriteAllText(Path.Combine(view, "vob1", "notes.txt"), "n\n");

				// What the connection editor makes of the view root and VOB list.
				ClearCaseConnection connection = (ClearCaseConnection)Activator.CreateInstance(typeof(ClearCaseConnection), true);
				StringHash parms = new StringHash();
				parms["username"] = "alice";
				parms["viewroot"] = view;
				parms["voblist"] = "\\vob1";
				connection.Parameters = parms;
				ClearCaseProvider iProvider = new ClearCaseProvider();
				iProvider.Connection = connection;
				test(view, new Provider(iProvider));
			}
			finally
			{
				environment["PATH"] = oldPath;
				Directory.Delete(dir, true);
			}
		}

		static object[] List(IEnumerator en)
		{
			ArrayList paths = new ArrayList();
			while (en.MoveNext())
				paths.Add(en.Current);
			return paths.ToArray();
		}

		[Fact]
		public void ClearCaseProviderReadsElementsVersionsAndLineChangesThroughCleartool()
		{
			WithView(delegate(string view, Provider provider)
			{
				Assert.Equal("ccview", provider.ServerPathRoot);
				Assert.Equal(new object[] { "ccview/vob1/f.txt", "ccview/vob1/sub/g.txt" }, List(provider.EnumerateServerPaths("ccview", true, false, true)));

				ProviderFile file = provider.GetServerFile("ccview/vob1/f.txt", null);
				ArrayList versions = new ArrayList();
				foreach (ProviderFileVersion v in file.Versions)
					versions.Add(v.VersionNumber.FullName + " " + v.Change.Author + " " + v.Change.Message);
				Assert.Equal(new object[] { "\\main\\2 bob second", "\\main\\1 alice first" }, versions.ToArray());

				file.LoadDifferences(null);
				ProviderFileVersion head = file.Versions.GetHead();
				Assert.Equal("\\main\\2", head.VersionNumber.FullName);
				// b -> B changes line 2; d is added as line 4.
				Assert.Equal("2-2/2-2 4--1/4-4", VersionControlTests.Describe(head.Diffs));
			});
		}

		[Fact]
		public void ClearCaseProviderListsOnlyElementsWithVersionsSinceTheEarliestDate()
		{
			WithView(delegate(string view, Provider provider)
			{
				// The dated scan of a later update reads "lshistory -since": g.txt has no version
				// since 6 March.
				Assert.Equal(new object[] { "ccview/vob1/f.txt" }, List(provider.EnumerateServerPaths("ccview", new DateTime(2024, 3, 6), DateTime.MaxValue)));
			});
		}

		[Fact]
		public void ClearCaseProviderListsElementsSinceTheEarliestDateUnderAGermanCulture()
		{
			WithView(delegate(string view, Provider provider)
			{
				// cleartool reads English month names whatever the program's culture.
				System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				try
				{
					Assert.Equal(new object[] { "ccview/vob1/f.txt" }, List(provider.EnumerateServerPaths("ccview", new DateTime(2024, 3, 6), DateTime.MaxValue)));
				}
				finally
				{
					System.Threading.Thread.CurrentThread.CurrentCulture = culture;
				}
			});
		}
	}
}
