/*
 * Tests the report server's jobs against a fresh PostgreSQL database and a per-test folder of text
 * files: saving configurations, full and repeated updates, list-only runs, id collisions, database
 * cleanup, command-line parsing and the main menu. The static constructor points the saved
 * configurations and the product's installation folder at test locations once. Each test's
 * constructor then recreates the database, makes the work folder current and reloads an emptied
 * configuration list, and Dispose restores the folder. A test usually builds a configuration with
 * AddConfiguration, runs DatabaseUpdate.Update and checks row counts through Scalar, which opens
 * its own connection for each query.
 */
using System;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DalteNex.Data;
using DalteNex.Reports;
using DalteNex.Util;
using DalteNex.VersionControl;
using DalteNex.VersionControl.Cvs;
using DalteNex.VersionControl.SimpleLocal;
using ServerApplication;
using Xunit;

namespace DalteNex.Tests.Reports {
	// The server application sets the current product and its own folder: run alone.
	[CollectionDefinition("Reports", DisableParallelization = true)]
	public class ReportsCollection {
	}

	/// <summary>
	/// The jobs of ServerApplication (MainClass) through the classes it calls: a local-files
	/// configuration over a folder of text files, stored in a PostgreSQL database of its own.
	/// </summary>
	[Collection("Reports")]
	public class ServerApplicationTests : IDisposable {
		/// <summary>
		/// Every helper query and every configuration built here targets this database, which each
		/// test drops and creates again.
		/// </summary>
		private const string DatabaseName = "daltenex_reports";
		/// <summary>
		/// Static, so one configuration home serves every test; the constructor clears the
		/// in-memory list after Init so configurations loaded from it do not carry over into a
		/// test.
		/// </summary>
		private static readonly string Home = Path.Combine(Path.GetTempPath(), "daltenex-reports-home");
		/// <summary>
		/// The "N" format gives 32 hex digits with no hyphens, so each test instance gets its own
		/// folder for sources and file lists, deleted again in Dispose.
		/// </summary>
		private readonly string _work = Path.Combine(Path.GetTempPath(), "daltenex-reports-" + Guid.NewGuid().ToString("N"));
		private readonly string _sources;
		/// <summary>
		/// Captured at field initialisation, before the constructor switches the current directory
		/// to the work folder.
		/// </summary>
		private readonly string _oldDirectory = Environment.CurrentDirectory;

		static ServerApplicationTests() {
			// the saved configurations and providers go here, not into the user's folder
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);
			// FileTypes.xml from the test output folder
			TestInstall.SetCurrent(ProductId.DalteNex);
		}

		public ServerApplicationTests() {
			_sources = Path.Combine(_work, "src");
			Directory.CreateDirectory(_sources);
			// The list-only tests look for filelist*.txt in the work folder, so the list-only
			// update evidently writes its list into the current directory.
			Environment.CurrentDirectory = _work;

			// an empty database: the first update has to make the tables
			using (OdbcConnection c = new OdbcConnection("Driver={DalteNex Server};Servername=localhost;Port=5432;Database=postgres;Username=reporter;Password=")) {
				c.Open();
				// Dropping and recreating leaves an empty database, so the first update has to
				// create the tables; FORCE also closes connections still open from an earlier
				// test.
				new OdbcCommand("DROP DATABASE IF EXISTS " + DatabaseName + " WITH (FORCE)", c).ExecuteNonQuery();
				new OdbcCommand("CREATE DATABASE " + DatabaseName, c).ExecuteNonQuery();
			}

			DalteNex.Reports.Main.Init();
			// Init may load configurations saved by earlier tests; clearing afterwards means a
			// test starts with exactly the configurations it adds.
			DalteNex.Reports.Main.Configurations.Clear();
		}

		public void Dispose() {
			Environment.CurrentDirectory = _oldDirectory;
			Directory.Delete(_work, true);
		}

		private void WriteFile(string name, int lines) {
			using (StreamWriter w = new StreamWriter(Path.Combine(_sources, name))) {
				for (int i = 0; i < lines; i++) {
					w.WriteLine("line {0}", i);
				}
			}
		}

		/// <summary>
		/// What the configuration screens make: a local-files provider, the source folder, the
		/// PostgreSQL database; saved with the others.
		/// </summary>
		private ReportConfiguration AddConfiguration() {
			ReportConfiguration config = new ReportConfiguration();
			config.Title = "Sources";
			config.Description = "text files";
			config.Provider = Provider.ProviderFromConnection(typeof(LocalFileProvider), new LocalFileConnection(), true);
			// Takes the first server path the local provider maps the source folder to; the save
			// test shows it ends in "/src".
			config.Paths.Add(((SimpleLocalProviderBase) config.Provider.IProvider).MapLocalPathToServerPath(_sources)[0]);
			config.DatabaseConfig.PostgresDatabase = DatabaseName;
			DalteNex.Reports.Main.Configurations.Add(config);
			DalteNex.Reports.Main.Save();
			return config;
		}

		/// <summary>
		/// Returns the first column of the first row as a long; PostgreSQL's count(*) is bigint, so
		/// Convert.ToInt64 handles every count asserted here.
		/// </summary>
		private static long Scalar(string sql) {
			using (DatabaseConnection db = PostgresProvider.GetCodeReportsStandardConnection(false, DatabaseName)) {
				return Convert.ToInt64(db.ExecuteScalar(sql));
			}
		}

		private static void Execute(string sql) {
			using (DatabaseConnection db = PostgresProvider.GetCodeReportsStandardConnection(false, DatabaseName)) {
				db.ExecuteStatement(sql);
			}
		}

		private static long LinesOf(string file) {
			// Matches the file by the end of its path and reads the line count of its head
			// version, so after an update it reports the newest version's count.
			return Scalar("SELECT loc.lines FROM loc, files WHERE loc.version_id = files.head_version_id AND files.path LIKE '%/" + file + "'");
		}

		[Fact]
		public void Config_SavesTheConfiguration() {
			AddConfiguration();

			DalteNex.Reports.Main.Init();

			// Assert.Single shows that Init read back exactly the one configuration
			// AddConfiguration saved.
			ReportConfiguration loaded = Assert.Single(DalteNex.Reports.Main.Configurations.Cast<ReportConfiguration>());
			Assert.Null(loaded.WhyNotReady);
			Assert.Equal("Sources", loaded.Title);
			Assert.Equal("Local Filesystem (no version control)", loaded.Provider.Name);
			Assert.EndsWith("/src", loaded.Paths[0]);
			Assert.Equal(DatabaseName, loaded.DatabaseConfig.PostgresDatabase);
		}

		[Fact]
		public void Update_FillsTheTables_AndTheNextUpdateRecordsAChangedFile() {
			WriteFile("a.txt", 3);
			WriteFile("b.txt", 5);
			ReportConfiguration config = AddConfiguration();

			DatabaseUpdate.Update(null, DalteNex.Reports.Main.Configurations, false, false);

			// Both files come in as one change by one user: two file rows, two versions, one
			// change, and one row per version in each line-count table.
			Assert.Equal(2, Scalar("SELECT count(*) FROM FILES"));
			Assert.Equal(2, Scalar("SELECT count(*) FROM VERSIONS"));
			Assert.Equal(1, Scalar("SELECT count(*) FROM CHANGES"));
			Assert.Equal(1, Scalar("SELECT count(*) FROM USERS"));
			foreach (string table in new string[] { "LOC", "WLOC", "SLOC", "CLOC", "ELOC" }) {
				Assert.Equal(2, Scalar("SELECT count(*) FROM " + table));
			}
			Assert.Equal(3, LinesOf("a.txt"));
			Assert.True(config.LastScan > DateTime.UtcNow.AddHours(-1) && config.LastScan < DateTime.MaxValue);

			// a.txt changes an hour after the first scan
			WriteFile("a.txt", 7);
			// Backdating the recorded scans puts them before the rewrite of a.txt, so the next
			// update treats it as changed.
			Execute("UPDATE FILES SET file_lastscan = file_lastscan - interval '1 hour'");
			DalteNex.Reports.Main.Init();
			DatabaseUpdate.Update(null, DalteNex.Reports.Main.Configurations, false, false);

			// a.txt now reads 7 from a new head version while b.txt keeps 5, and the file count
			// stays at 2, so the update adds a version to the existing row and does not create a
			// new one.
			Assert.Equal(7, LinesOf("a.txt"));
			Assert.Equal(5, LinesOf("b.txt"));
			Assert.Equal(2, Scalar("SELECT count(*) FROM FILES"));
		}

		/// <summary>
		/// Returns "lines,added,removed,changed" for the version with this name; 1.2 gives
		/// "6,5,1,1": six lines, with the replaced line b counted as added, removed and changed,
		/// and c to f adding the other four.
		/// </summary>
		private static string LocOf(string version) {
			using (DatabaseConnection db = PostgresProvider.GetCodeReportsStandardConnection(false, DatabaseName)) {
				return db.ExecuteScalar("SELECT loc.lines || ',' || added || ',' || removed || ',' || changed FROM loc, versions WHERE loc.version_id = versions.version_id AND versions.version_name = '" + version + "'").ToString();
			}
		}

		[Fact]
		public void SecondUpdate_OfACvsFile_KeepsThePreviousHeadsLineChanges() {
			// f.txt: 1.1 has 2 lines, 1.2 changes one and adds 4
			string repo = Path.Combine(_work, "repo");
			// Runs the real cvs client through the helper in ProvidersCvsTests; the import takes
			// f.txt from the source folder into module "mod".
			DalteNex.Tests.VersionControl.ProvidersCvsTests.Cvs(_work, repo, "init");
			File.WriteAllLines(Path.Combine(_sources, "f.txt"), new string[] { "a", "b" });
			DalteNex.Tests.VersionControl.ProvidersCvsTests.Cvs(_sources, repo, "import", "-m", "first", "mod", "vendor", "start");
			DalteNex.Tests.VersionControl.ProvidersCvsTests.Cvs(_work, repo, "checkout", "mod");
			string mod = Path.Combine(_work, "mod");
			File.WriteAllLines(Path.Combine(mod, "f.txt"), new string[] { "a", "B", "c", "d", "e", "f" });
			DalteNex.Tests.VersionControl.ProvidersCvsTests.Cvs(mod, repo, "commit", "-m", "second", "f.txt");
			ReportConfiguration config = new ReportConfiguration();
			config.Title = "Cvs";
			config.Description = "cvs files";
			config.Provider = Provider.ProviderFromConnection(typeof(CvsProvider), new CvsConnection(":local:" + repo), true);
			config.Paths.Add("\\mod");
			config.DatabaseConfig.PostgresDatabase = DatabaseName;
			DalteNex.Reports.Main.Configurations.Add(config);
			DalteNex.Reports.Main.Save();

			// cvs dates have whole seconds: 1.2 is older than the first update, 1.3 newer
			Thread.Sleep(1100);
			DatabaseUpdate.Update(null, DalteNex.Reports.Main.Configurations, false, false);
			Assert.Equal("6,5,1,1", LocOf("1.2"));

			Thread.Sleep(1100);
			File.AppendAllText(Path.Combine(mod, "f.txt"), "g\n");
			DalteNex.Tests.VersionControl.ProvidersCvsTests.Cvs(mod, repo, "commit", "-m", "third", "f.txt");
			DalteNex.Reports.Main.Init();
			DatabaseUpdate.Update(null, DalteNex.Reports.Main.Configurations, false, false);

			// Appending g makes 1.3 seven lines with one added, while 1.2's row still reads
			// "6,5,1,1": the second update leaves the earlier head's counts alone.
			Assert.Equal("7,1,0,0", LocOf("1.3"));
			Assert.Equal("6,5,1,1", LocOf("1.2"));
			// Three version rows, 1.1, 1.2 and 1.3, all for the one file.
			Assert.Equal(3, Scalar("SELECT count(*) FROM VERSIONS"));
		}

		[Fact]
		public void UpdateListOnly_WritesTheFileList_AndNoRows() {
			WriteFile("a.txt", 1);
			WriteFile("b.txt", 1);
			WriteFile("c.skip", 1);
			ReportConfiguration config = AddConfiguration();
			// Set after the save, so only the in-memory configuration that the update is given
			// carries the filter that drops c.skip.
			config.ExclusiveFileFilter = "*.skip";

			// With the last argument true the update only writes the file list; the asserts below
			// check that no table gets a row.
			DatabaseUpdate.Update(null, DalteNex.Reports.Main.Configurations, false, true);

			// The list's name contains the configuration title "Sources".
			string[] lists = Directory.GetFiles(_work, "filelistSources*.txt");
			Assert.Single(lists);
			string[] listed = File.ReadAllLines(lists[0]);
			Assert.Equal(2, listed.Length);
			Assert.Contains(listed, p => p.EndsWith("/a.txt"));
			Assert.Contains(listed, p => p.EndsWith("/b.txt"));
			Assert.Equal(0, Scalar("SELECT count(*) FROM FILES"));
			Assert.Equal(0, Scalar("SELECT count(*) FROM CONFIGURATIONS"));
		}

		[Fact]
		public void TrialCap_StopsTheListingAt100Files() {
			// 150 files are written, but the listing asserted below holds only 100.
			for (int i = 0; i < 150; i++) {
				WriteFile("f" + i + ".txt", 1);
			}
			AddConfiguration();

			DatabaseUpdate.Update(null, DalteNex.Reports.Main.Configurations, false, true);

			Assert.Equal(100, File.ReadAllLines(Directory.GetFiles(_work, "filelist*.txt")[0]).Length);
		}

		[Fact]
		public void Update_AfterAKeyCollision_FilesBelongToTheConfigurationRow() {
			WriteFile("a.txt", 2);
			ReportConfiguration config = AddConfiguration();
			// another configuration already holds the id this one hashes to
			config.Install();
			// The "Other" row takes the id this configuration hashes to, so the update has to
			// store "Sources" under a row of its own.
			Execute(String.Format("INSERT INTO CONFIGURATIONS (config_id, config_title, config_desc) VALUES ({0}, 'Other', 'other')", config.GetHashCodeWithEverything()));

			DatabaseUpdate.Update(null, DalteNex.Reports.Main.Configurations, false, false);

			Assert.Equal(2, Scalar("SELECT count(*) FROM CONFIGURATIONS"));
			Assert.Equal(1, Scalar("SELECT count(*) FROM FILES, CONFIGURATIONS WHERE FILES.config_id = CONFIGURATIONS.config_id AND config_title = 'Sources'"));
			// No version may end up under the id of the other row.
			Assert.Equal(0, Scalar("SELECT count(*) FROM VERSIONS WHERE config_id NOT IN (SELECT config_id FROM CONFIGURATIONS WHERE config_title = 'Sources')"));
		}

		[Fact]
		public void CleanDatabase_DeletesWhatNoConfigurationOwns() {
			WriteFile("a.txt", 2);
			AddConfiguration();
			DatabaseUpdate.Update(null, DalteNex.Reports.Main.Configurations, false, false);
			Assert.Equal(1, Scalar("SELECT count(*) FROM FILES"));

			using (DatabaseConnection db = PostgresProvider.GetCodeReportsStandardConnection(false, DatabaseName)) {
				// With every configuration row gone, all files, versions, changes and line counts
				// are orphaned, and CleanDatabase has to remove them from each table checked
				// below.
				db.ExecuteStatement("DELETE FROM CONFIGURATIONS");
				DalteNex.Reports.Main.CleanDatabase(db);
			}

			foreach (string table in new string[] { "FILES", "VERSIONS", "CHANGES", "LOC", "WLOC", "SLOC", "CLOC", "ELOC" }) {
				Assert.Equal(0, Scalar("SELECT count(*) FROM " + table));
			}
		}

		[Fact]
		public void BadOption_ShowsTheUsage() {
			MainClass.CommandLineOptions options = new MainClass.CommandLineOptions();

			// "-q" is an option the update command does not know; the exception message has to
			// name it.
			Exception e = Assert.ThrowsAny<Exception>(() => CommandLine.ParseCommandLine(options, new string[] { "update", "-q" }));

			Assert.Contains("-q", e.Message);
			string usage = CommandLine.GetUsageStatement(options);
			Assert.Contains("-x, --nogui", usage);
			Assert.Contains("-l, --list-only", usage);
		}

		/// <summary>
		/// Option fields that take a value, checked alongside the flag-only options of the server's
		/// own command line.
		/// </summary>
		private class ParamOptions {
			[CommandLineArguments]
			public string[] Arguments;

			[CommandLineOptionParam("c", "odbc", "ODBC connection")]
			public string odbcDsn = "";
		}

		[Fact]
		public void CommandLine_FillsFlagsParamsAndWords() {
			MainClass.CommandLineOptions options = new MainClass.CommandLineOptions();
			CommandLine.ParseCommandLine(options, new string[] { "update", "-x", "--list-only" });
			Assert.Equal(new string[] { "update" }, options.Arguments);
			// allowGui defaults to true, as the empty command line below shows, and "-x" clears
			// it.
			Assert.False(options.allowGui);
			Assert.True(options.listOnly);

			options = new MainClass.CommandLineOptions();
			CommandLine.ParseCommandLine(options, new string[0]);
			Assert.Empty(options.Arguments);
			Assert.True(options.allowGui);

			ParamOptions param = new ParamOptions();
			CommandLine.ParseCommandLine(param, new string[] { "-c", "DSN1", "SELECT 1" });
			Assert.Equal("DSN1", param.odbcDsn);
			Assert.Equal(new string[] { "SELECT 1" }, param.Arguments);
			// A value may follow after "=" as well as in the next argument; "--odbc" with no value
			// at all throws.
			CommandLine.ParseCommandLine(param, new string[] { "--odbc=DSN2" });
			Assert.Equal("DSN2", param.odbcDsn);
			Assert.ThrowsAny<Exception>(() => CommandLine.ParseCommandLine(param, new string[] { "--odbc" }));
		}

		[Fact]
		public void NoWord_OpensTheMainMenu_AndExitClosesIt() {
			DalteNex.Reports.MainMenu menu = new DalteNex.Reports.MainMenu(false);
			menu.Show();
			// Lets the form process the messages from showing it before its buttons are looked up.
			Application.DoEvents();

			Assert.NotNull(menu.Controls["buttonConfigure"]);
			Assert.NotNull(menu.Controls["buttonUpdate"]);
			((Button) menu.Controls["buttonExit"]).PerformClick();
			// Processes the messages from the click, after which the menu should be closed and
			// disposed.
			Application.DoEvents();

			Assert.True(menu.IsDisposed);
		}
	}
}
