/*
 * Tests the query tool in two ways: as a separate program run with command-line arguments, and as
 * a live WinForms window driven inside the test process. The constructor makes sure the report
 * database exists, empties it and seeds two configurations with linked rows, then runs the same
 * start-up the program runs before opening its window. Window tests open a QueryScreen, set its
 * private controls by reflection and call its private menu handlers through Menu. Answering uses a
 * timer to catch each modal dialog those handlers open, records its title and message, and answers
 * it. Dispose frees the last window opened and deletes the test's work folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CodeReportsClientGui;
using DalteNex.Data;
using DalteNex.Reports;
using Xunit;

namespace DalteNex.Tests.ClientGui
{
    // The query window shares the product and the WinForms message loop: run alone.
    [CollectionDefinition("ClientGui", DisableParallelization = true)]
    public class ClientGuiCollection
    {
    }

    /// <summary>
    /// The jobs of the query tool (CodeReportsClientGui, QueryScreen): batch runs of the program,
    /// and the window's menu items on a report database of its own.
    /// </summary>
    [Collection("ClientGui")]
    public class QueryScreenTests : IDisposable
    {
        /// <summary>
        /// The window tests seed this database, and the window connects to it; the batch runs reach
        /// a database through the DalteNexTest data source instead.
        /// </summary>
        private const string DatabaseName = "daltenex_client";
        /// <summary>
        /// This process sets it in the static constructor and each child program gets it in
        /// RunProgram, so both read and write settings under the same configuration home.
        /// </summary>
        private static readonly string Home = Path.Combine(Path.GetTempPath(), "daltenex-client-home");
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty folder;
        /// Dispose removes it.
        /// </summary>
        private readonly string _work = Path.Combine(Path.GetTempPath(), "daltenex-client-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Holds only the window from the latest OpenWindow call; Dispose frees just this one, so a
        /// test that opens other windows disposes them itself.
        /// </summary>
        private QueryScreen _screen;

        static QueryScreenTests()
        {
            // A static constructor runs once, before the first instance, so every test in this
            // process already uses the shared configuration home.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);
        }

        public QueryScreenTests()
        {
            Directory.CreateDirectory(_work);
            // Connects to the server's postgres database because the test database may not exist
            // yet.
            using (OdbcConnection c = new OdbcConnection("Driver={DalteNex Server};Servername=localhost;Port=5432;Database=postgres;Username=reporter;Password="))
            {
                c.Open();
                // ExecuteScalar gives null when no row matches, so the database is created only on
                // the first run and reused after that.
                if (new OdbcCommand("SELECT 1 FROM pg_database WHERE datname = '" + DatabaseName + "'", c).ExecuteScalar() == null)
                {
                    new OdbcCommand("CREATE DATABASE " + DatabaseName, c).ExecuteNonQuery();
                }
            }

            // empty tables, then two configurations, each with a file, a version, a change, line
            // counts, labels and baselines
            using (DatabaseConnection db = Connect())
            {
                // Clears what earlier tests left, so each test starts from only the rows inserted
                // below.
                DalteNex.Reports.Main.Reinitialize(db);
                foreach (int c in new int[] { 1, 2 })
                {
                    // For c = 1 the ids are configuration 1, file 10, change 100 and version 1000,
                    // with labels REL1 and ALL and baselines dated 2009-01-01 and 2009-03-01. For
                    // c = 2 they are 2, 20, 200 and 2000, with REL2, ALL, 2009-02-01 and
                    // 2009-03-01. Both configurations share the label ALL and the date 2009-03-01,
                    // and the cleanup tests rely on that.
                    db.ExecuteStatement(string.Format(
                        "INSERT INTO CONFIGURATIONS (config_id, config_title) VALUES ({0}, 'Config {0}');" +
                        "INSERT INTO FILES (file_id, config_id, path) VALUES ({0}0, {0}, '/f{0}.txt');" +
                        "INSERT INTO CHANGES (change_id, config_id) VALUES ({0}00, {0});" +
                        "INSERT INTO VERSIONS (version_id, file_id, change_id, version_seq) VALUES ({0}000, {0}0, {0}00, 1);" +
                        "INSERT INTO LOC (version_id, lines) VALUES ({0}000, 5);" +
                        "INSERT INTO LABELS VALUES ({0}, 'REL{0}', {0}0, 1), ({0}1, 'ALL', {0}0, 1);" +
                        "INSERT INTO BASELINES VALUES ('2009-0{0}-01', {0}0, 1), ('2009-03-01', {0}0, 1)", c));
                }
            }

            // what QueryScreen.Main does before it opens the window
            DalteNex.Reports.Main.Init();
        }

        public void Dispose()
        {
            // Null unless the test called OpenWindow.
            if (_screen != null)
            {
                _screen.Dispose();
            }

            // The recursive delete also removes any files the batch runs wrote here.
            Directory.Delete(_work, true);
        }

        private static DatabaseConnection Connect()
        {
            return PostgresProvider.GetCodeReportsStandardConnection(false, DatabaseName);
        }

        /// <summary>
        /// Opens a fresh connection for each query and converts the first value to long, so counts
        /// and ids compare with long literals.
        /// </summary>
        private static long Scalar(string sql)
        {
            using (DatabaseConnection db = Connect())
            {
                return Convert.ToInt64(db.ExecuteScalar(sql));
            }
        }

        /// <summary>Runs the program as a user would: mono CodeReportsClientGui.exe args; returns what it printed.</summary>
        private string RunProgram(params string[] args)
        {
            // Each argument is wrapped in quotes, so a value with spaces such as "CSV (Comma
            // Separated Value)" reaches the program as one argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(QueryScreen).Assembly.Location + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // Relative names such as query.sql and out.csv, and the output.txt the program writes
            // when no output file is given, resolve inside the test's folder.
            start.WorkingDirectory = _work;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Home;
            using (Process program = Process.Start(start))
            {
                // Reads all the output before waiting, so the child cannot stall on a full output
                // pipe before it exits.
                string output = program.StandardOutput.ReadToEnd();
                // Fails the test if the program is still running after 60 seconds.
                Assert.True(program.WaitForExit(60000));
                return output;
            }
        }

        /// <summary>The query window on the test database, as Main opens it.</summary>
        private QueryScreen OpenWindow()
        {
            DatabaseConfiguration config = new DatabaseConfiguration();
            config.PostgresDatabase = DatabaseName;
            _screen = new QueryScreen(config);
            _screen.Show();
            // Processes pending messages so the window is shown and laid out before the test
            // touches its controls.
            Application.DoEvents();
            return _screen;
        }

        private static object Field(object o, string name)
        {
            // If the name is wrong, GetField returns null and this call throws.
            return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        /// <summary>
        /// Runs action; each dialog that opens meanwhile is answered by answer. Returns the
        /// dialogs' titles and messages.
        /// </summary>
        private static List<string> Answering(Action action, Action<Form> answer)
        {
            List<string> seen = new List<string>();
            List<Form> answered = new List<Form>();
            // A WinForms timer ticks on the UI thread's message loop, so it keeps firing while
            // action is blocked inside a modal dialog's own loop.
            using (Timer timer = new Timer())
            {
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    // Takes a copy first, because answering a dialog can close forms and change
                    // OpenForms during the loop.
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        // The answered list keeps a dialog that is still open at the next tick
                        // from being answered twice. Requiring Modal excludes the main window.
                        if (dialog.Modal && dialog.Visible && !answered.Contains(dialog))
                        {
                            answered.Add(dialog);
                            // Message boxes keep their text in a private field of this name; other
                            // dialogs have none, so only their title is recorded for them.
                            FieldInfo message = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                            seen.Add(dialog.Text + ": " + (message == null ? string.Empty : message.GetValue(dialog)));
                            answer(dialog);
                        }
                    }
                };
                timer.Start();
                action();
                // Lets closing dialogs and follow-up messages finish before the timer is disposed.
                Application.DoEvents();
            }

            return seen;
        }

        /// <summary>Picks a menu item of the window (calls its handler), answering the dialogs.</summary>
        private static List<string> Menu(QueryScreen screen, string handler, Action<Form> answer)
        {
            // Handlers are private and take a sender and EventArgs, and the window is passed as
            // the sender. An exception thrown inside a handler comes out of Invoke wrapped in a
            // TargetInvocationException.
            MethodInfo click = typeof(QueryScreen).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic);
            return Answering(() => click.Invoke(screen, new object[] { screen, EventArgs.Empty }), answer);
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            // Walks depth-first, yielding each control before the controls it contains.
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control inner in AllControls(c))
                {
                    yield return inner;
                }
            }
        }

        /// <summary>Presses the dialog's button of that text ("Yes", "OK", "Cancel").</summary>
        private static void Press(Form dialog, string text)
        {
            // Removing the & mnemonic markers lets "&Yes" match "Yes"; First throws if the dialog
            // has no such button.
            AllControls(dialog).OfType<Button>().First(b => b.Text.Replace("&", string.Empty) == text).PerformClick();
        }

        [Fact]
        public void BadOption_ShowsTheUsage()
        {
            QueryScreen.CommandLineOptions options = new QueryScreen.CommandLineOptions();

            // -q is not an option the parser knows, so parsing must fail, while the usage text
            // still lists all four options.
            Assert.ThrowsAny<Exception>(() => CommandLine.ParseCommandLine(options, new string[] { "-q", "SELECT 1" }));

            string usage = CommandLine.GetUsageStatement(options);
            foreach (string option in new string[] { "-c, --odbc", "-f, --format", "-o, --out-file", "-i, --in-file" })
            {
                Assert.Contains(option, usage);
            }
        }

        [Fact]
        public void Batch_WritesTheFirstTableInTheChosenFormat()
        {
            // Two rows, ordered, so the CSV check can confirm both the header and the row order.
            File.WriteAllText(Path.Combine(_work, "query.sql"), "SELECT 1 AS id, 'a' AS name UNION SELECT 2, 'b' ORDER BY id");

            // Without -o, the first result is written as XML to output.txt in the working folder,
            // and nothing is printed.
            Assert.Equal(string.Empty, RunProgram("-c", "DalteNexTest", "SELECT 7 AS seven"));
            // Uses the long --odbc= form and reads the query from a file instead of the command
            // line.
            Assert.Equal(string.Empty, RunProgram("--odbc=DalteNexTest", "-i", "query.sql", "-f", "CSV (Comma Separated Value)", "-o", "out.csv"));

            DataSet xml = new DataSet();
            xml.ReadXml(Path.Combine(_work, "output.txt"));
            // The values read back from the XML are strings, so the number is compared as "7".
            Assert.Equal("7", xml.Tables[0].Rows[0]["seven"]);
            Assert.Equal(new string[] { "id,name", "1,a", "2,b" }, File.ReadAllLines(Path.Combine(_work, "out.csv")));
        }

        [Fact]
        public void Batch_UnknownFormatListsTheFormats_AndAnErrorGoesToTheConsole()
        {
            string formats = RunProgram("-c", "DalteNexTest", "SELECT 1", "-f", "PDF");
            string error = RunProgram("-c", "DalteNexTest", "SELECT * FROM no_such_table");

            // An unknown format makes the program print the comma-separated list of the formats it
            // knows.
            Assert.Contains("CSV (Comma Separated Value),XML (Data),XML (Schema)", formats);
            Assert.Contains("Had error running the query", error);
            Assert.Contains("no_such_table", error);
            // Neither failed run may leave any file in the work folder.
            Assert.Empty(Directory.GetFiles(_work));
        }

        [Fact]
        public void NoDatabase_TheDatabaseDialogComesFirst_AndCancelEndsTheProgram()
        {
            ApplicationException e = null;
            // Answering must wrap the constructor itself, because with no database configured the
            // database dialog opens during construction.
            List<string> seen = Answering(
                () => e = Assert.Throws<ApplicationException>(() => new QueryScreen(new DatabaseConfiguration())),
                d => Press(d, "Cancel"));

            // Cancelling that dialog makes the constructor throw, with this message.
            Assert.Equal("No Database", e.Message);
            Assert.Single(seen);
            Assert.Contains("Database", seen[0]);
        }

        [Fact]
        public void RunQuery_IsCappedAt4000RowsWithAWarning_AndUnboundedIsNot()
        {
            QueryScreen screen = OpenWindow();
            ((TextBox) Field(screen, "textBoxSql")).Text = "SELECT generate_series(1, 5000) AS n";
            DataGrid grid = (DataGrid) Field(screen, "dataGridResults");

            // The capped run shows exactly one warning box, answered OK.
            List<string> seen = Menu(screen, "menuItemRunQuery_Click", d => Press(d, "OK"));

            Assert.Equal(new string[] { "Not all rows returned: The number of rows has been capped at 4000" }, seen);
            // The capped table holds 4001 rows, one more than the number in the message.
            Assert.Equal(4001, ((DataTable) grid.DataSource).Rows.Count);

            // The unbounded run shows no dialog and returns all 5000 rows.
            Assert.Empty(Menu(screen, "menuItemRunQueryUnbounded_Click", d => Press(d, "OK")));
            Assert.Equal(5000, ((DataTable) grid.DataSource).Rows.Count);
        }

        [Fact]
        public void ExportResults_WritesTheResultsInTheChosenFormat()
        {
            QueryScreen screen = OpenWindow();
            ((TextBox) Field(screen, "textBoxSql")).Text = "SELECT config_id, config_title FROM CONFIGURATIONS ORDER BY config_id";
            // Runs the query first so the window has results to export.
            Menu(screen, "menuItemRunQuery_Click", d => Press(d, "OK"));
            string path = Path.Combine(_work, "export.csv");

            // Export opens two dialogs in turn: a PromptList to choose the format, then the save
            // dialog for the path.
            List<string> seen = Menu(screen, "menuItemExportResults_Click", delegate(Form d)
            {
                if (d is DalteNex.GuiUtil.PromptList)
                {
                    ListBox formats = AllControls(d).OfType<ListBox>().Single();
                    formats.SelectedItem = "CSV (Comma Separated Value)";
                    Press(d, "OK");
                }
                else
                {
                    // Mono's save dialog: the file name, then Save
                    object save = Field(d, "owner");
                    ((ComboBox) typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(save)).Text = path;
                    ((Button) typeof(FileDialog).GetField("openSaveButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(save)).PerformClick();
                }
            });

            // Exactly the two dialogs, the format list and the save dialog, opened during the
            // export.
            Assert.Equal(2, seen.Count);
            Assert.Equal(new string[] { "config_id,config_title", "1,Config 1", "2,Config 2" }, File.ReadAllLines(path));
        }

        [Fact]
        public void OpenNewQueryWindow_OpensAnotherWindowWithItsOwnConnection()
        {
            QueryScreen screen = OpenWindow();

            // Any dialog the handler opens is answered OK.
            Menu(screen, "menuItemOpenNewWindow_Click", d => Press(d, "OK"));

            // Single throws unless exactly one QueryScreen other than the first is open.
            QueryScreen second = Application.OpenForms.OfType<QueryScreen>().Single(f => f != screen);
            // Each window reads its own private _db, and the two must be different objects.
            Assert.NotSame(Field(screen, "_db"), Field(second, "_db"));
            // Disposed here, because Dispose frees only the window held in _screen.
            second.Dispose();
        }

        [Fact]
        public void Exit_AsksFirst_ThenClosesTheWindows()
        {
            QueryScreen screen = OpenWindow();

            // Answering No leaves the window open, and exactly one question is asked.
            Assert.Single(Menu(screen, "menuItemExit_Click", d => Press(d, "No")));
            Assert.False(screen.IsDisposed);

            Menu(screen, "menuItemExit_Click", d => Press(d, "Yes"));
            // Answering Yes closes every QueryScreen, not just this one.
            Assert.Empty(Application.OpenForms.OfType<QueryScreen>());
        }

        [Fact]
        public void Reinitialize_AsksFirst_ThenEmptiesTheDatabase()
        {
            QueryScreen screen = OpenWindow();

            // The confirmation dialog, found by its title, is answered Yes and every other dialog
            // OK; the last dialog shown reports the result.
            List<string> seen = Menu(screen, "menuItemReinitialize_Click", d => Press(d, d.Text == "Confirm Reinitialization" ? "Yes" : "OK"));

            Assert.Equal("Success: Reinitialization was successful.", seen.Last());
            // Every table the constructor seeded must now be empty.
            foreach (string table in new string[] { "CONFIGURATIONS", "FILES", "VERSIONS", "CHANGES", "LOC", "LABELS", "BASELINES" })
            {
                Assert.Equal(0, Scalar("SELECT count(*) FROM " + table));
            }
        }

        /// <summary>
        /// Opens a cleanup window from the Database menu, checks the rows of these keys and
        /// presses Delete, answering Yes.
        /// </summary>
        private void Cleanup(string handler, params string[] keys)
        {
            QueryScreen screen = OpenWindow();
            // The handler opens the cleanup window as a form owned by the query window.
            Menu(screen, handler, d => Press(d, "OK"));
            // Single throws unless the query window owns exactly one form.
            DeleteScreen cleanup = (DeleteScreen) screen.OwnedForms.Single();
            ListView rows = AllControls(cleanup).OfType<ListView>().Single();
            foreach (ListViewItem row in rows.Items)
            {
                // Checks each row whose text equals one of the keys and unchecks every other row.
                row.Checked = keys.Contains(row.Text);
            }

            // Delete asks one confirmation, which is answered Yes.
            List<string> seen = Answering(() => Press(cleanup, "Delete"), d => Press(d, "Yes"));

            Assert.Single(seen);
            // The deleted rows must also disappear from the list.
            Assert.DoesNotContain(rows.Items.Cast<ListViewItem>(), row => keys.Contains(row.Text));
        }

        [Fact]
        public void CleanupByConfiguration_DeletesTheConfigurationAndAllItsData()
        {
            Cleanup("menuItemCleanDatabase_Click", "1");

            // Scalar reads the first row, so each check here holds only if configuration 2's row
            // is the one left. Its two labels and two baselines remain, four rows in all.
            Assert.Equal(2, Scalar("SELECT config_id FROM CONFIGURATIONS"));
            Assert.Equal(20, Scalar("SELECT file_id FROM FILES"));
            Assert.Equal(200, Scalar("SELECT change_id FROM CHANGES"));
            Assert.Equal(2000, Scalar("SELECT version_id FROM VERSIONS"));
            Assert.Equal(2000, Scalar("SELECT version_id FROM LOC"));
            Assert.Equal(2, Scalar("SELECT count(*) FROM LABELS WHERE file_id = 20"));
            Assert.Equal(2, Scalar("SELECT count(*) FROM BASELINES WHERE file_id = 20"));
            Assert.Equal(4, Scalar("SELECT count(*) FROM LABELS") + Scalar("SELECT count(*) FROM BASELINES"));
        }

        [Fact]
        public void CleanupByBaseline_DeletesTheBaselinesOfTheCheckedDates()
        {
            // The key is the date in DateTime.ToString form, using the current culture.
            Cleanup("menuItemCleanBaselines_Click", new DateTime(2009, 3, 1).ToString());

            // 2009-03-01 was seeded once for each configuration, so two of the four baselines
            // remain: 2009-01-01 and 2009-02-01.
            Assert.Equal(2, Scalar("SELECT count(*) FROM BASELINES"));
            Assert.Equal(0, Scalar("SELECT count(*) FROM BASELINES WHERE baseline_date = '2009-03-01'"));
        }

        [Fact]
        public void CleanupByLabel_DeletesTheCheckedLabels()
        {
            // Checking ALL removes both ALL rows, one per configuration, and REL1 goes too, so of
            // the four labels only REL2 remains.
            Cleanup("menuItemCleanLabels_Click", "ALL", "REL1");

            Assert.Equal(1, Scalar("SELECT count(*) FROM LABELS"));
            Assert.Equal(1, Scalar("SELECT count(*) FROM LABELS WHERE label_name = 'REL2'"));
        }

        [Fact]
        public void About_ShowsTheVersionAndTheSupportContacts()
        {
            QueryScreen screen = OpenWindow();

            // The recorded text of the about box starts with its title, then its message.
            string about = Menu(screen, "menuItemAbout_Click", d => Press(d, "OK")).Single();

            Assert.StartsWith("About Code Reports Query Tester: DalteNex Query Tester v2.0\n", about);
            Assert.Contains(DalteNex.Util.Product.Current.SupportEmail, about);
        }
    }
}
