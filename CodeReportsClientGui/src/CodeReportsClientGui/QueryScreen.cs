namespace CodeReportsClientGui
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;

    using DalteNex.Data;
    using DalteNex.GuiUtil;
    using DalteNex.Reports;
    using DalteNex.Util;

    /// <summary>
    /// QueryScreen provides a GUI window to enter Code Reports SQL queries.
    /// </summary>
    public class QueryScreen : System.Windows.Forms.Form
    {
        /// <summary>The primary version number of this program.</summary>
        private const int _versionMajor = 2;

        /// <summary>The secondary version number of this program.</summary>
        private const int _versionMinor = 0;

        /// <summary>Controls how the Database Configuration dialog is presented to the user.</summary>
        private const bool _asClient = false;

        /// <summary>Controls the maximum number of rows a query will display within the GUI window.</summary>
        private const int _maxRows = 4000;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.GroupBox groupBoxSql;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.TextBox textBoxSql;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.Panel panelSql;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.Splitter splitterSql;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.GroupBox groupBoxResults;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.Panel panelResults;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.DataGrid dataGridResults;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.Button buttonQuery;

        /// <summary>Required designer variable. </summary>
        private System.ComponentModel.Container components;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.Button buttonBuildQuery;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.MenuItem menuFile;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.MenuItem menuItemOpenNewWindow;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.MenuItem menuItem4;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.MenuItem menuItemExit;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.MenuItem menuDatabase;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.MenuItem menuItemReinitialize;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.MenuItem menuItemCleanDatabase;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.MenuItem menuQuery;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.MenuItem menuItemRunQuery;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.MenuItem menuItemRunQueryUnbounded;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.MenuItem menuItem1;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.MenuItem menuItemExportResults;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.MenuItem menuItem5;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.MenuItem menuItemAbout;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.MainMenu menuBar;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.MenuItem menuItemCleanupConfig;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.MenuItem menuItemCleanupBaseline;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.MenuItem menuItemCleanupLabel;

        /// <summary>A wrapper around the .NET ADO.NET DataConnection, providing common functions and error handling.</summary>
        private DatabaseConnection _db;

        /// <summary>
        /// Main driver for the QueryScreen application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            try
            {
                // The product, the user options and the saved configurations, as for the server
                // application.
                DalteNex.Reports.Main.Init();
                Log.LogFilePath = @"c:\TorsaNorLog.txt";
                // Logging is set up first so that command-line parse errors and startup failures
                // are recorded.
                Log.LogLevelThreshold = LogLevel.Verbose;

                CommandLineOptions options = new CommandLineOptions();

                try
                {
                    CommandLine.ParseCommandLine(options);
                }
                catch (Exception e)
                {
                    Log.Write(LogLevel.Error, "Error: {0}", e);
                    // Parse errors are shown in a message box with the usage text, and the
                    // application exits without opening a window.
                    MessageBox.Show(
                        null,
                        string.Format(
                            "Command-line Error: {0}\n\n{1}",
                            e.Message,
                            CommandLine.GetUsageStatement(options)), 
                        "Command-Line Error");
                    return;
                }

                DatabaseConfiguration dbConfig = new DatabaseConfiguration(options.odbcDsn);
                if (dbConfig.IsSufficient)
                {
                    // A query on the command line or in an input file switches to batch mode, but
                    // only when the configuration is already sufficient. Otherwise the arguments
                    // are ignored and the GUI starts, so the user is asked for a database instead.
                    if ((options.Arguments.Length > 0) || (options.inputFile.Length > 0))
                    {
                        try
                        {
                            // The format is checked before the SQL is read or a connection is
                            // opened, so an unknown format name stops the run without touching the
                            // database.
                            IDataExporter exporter = DataExport.GetExporterByName(options.outputFormat);
                            if (exporter == null)
                            {
                                System.Console.WriteLine(
                                    "Unknown output format; select from: {0}\n",
                                    Parse.Join(DataExport.DataExporterNames, ","));
                                return;
                            }

                            string sql = string.Empty;
                            // An input file takes precedence over positional arguments. Without
                            // one, only the first argument is used as the SQL.
                            if (options.inputFile.Length > 0)
                            {
                                sql = Streams.ReadFileAsString(options.inputFile);
                            }
                            else
                            {
                                sql = options.Arguments[0];
                            }

                            using (DatabaseConnection db = dbConfig.CreateDatabaseConnection(false))
                            {
                                // Batch runs pass uint.MaxValue, so there is no row cap. Only the
                                // first result table is exported, even when the query returns
                                // several.
                                using (DataSet ds = db.ExecuteDataSet(sql, uint.MaxValue))
                                {
                                    exporter.Export(options.outputFile, ds.Tables[0]);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Batch-mode errors go to the console rather than a message box, and
                            // the run still ends at the return below.
                            System.Console.WriteLine("Had error running the query:\n\n{0}\n", e.Message);
                        }

                        // Returning here means the GUI never starts after a batch run, whether it
                        // succeeded or failed.
                        return;
                    }
                }

                Application.Run(new QueryScreen(dbConfig));
            }
            catch (Exception e)
            {
                Log.Write(LogLevel.Error, "Fatal Error: {0}", e);

                // Skip the message box for a "No Database" - Exception Cancel
                if (e.Message != "No Database")
                {
                    MessageBox.Show("Had error starting the application:\n\n" + e.Message, "Error");
                }
            }
        }

        /// <summary>The DatabaseConfiguration is the only field the user can edit when used from a Main() entry point.</summary>
        private DatabaseConfiguration _dbConfig = new DatabaseConfiguration();

        /// <summary>
        /// Creates a new instance of the QueryScreen.
        /// </summary>
        /// <param name="dbConfig">The current database configuration.</param>
        public QueryScreen(DatabaseConfiguration dbConfig)
        {
            // The configuration is cloned so that editing it here leaves the caller's instance
            // unchanged.
            _dbConfig = dbConfig.Clone();

            // No Database connection specified, so we need to show the form
            if (!_dbConfig.IsSufficient)
            {
                DatabaseConfiguration dbConfigNew = DatabaseConfiguration.Edit(null, _dbConfig);
                if (dbConfigNew != null)
                {
                    _dbConfig = dbConfigNew;
                }
                else
                {
                    // When the user cancels the configuration dialog, Init is skipped and no
                    // connection is opened.
                    Close();
                    Application.Exit();
                    throw new ApplicationException("No Database");
                }
            }

            // If we still don't have a connection, exit
            if (!_dbConfig.IsSufficient)
            {
                Close();
                Application.Exit();
                throw new ApplicationException("No Database");
            }

            this.Init();
        }

        /// <summary>
        /// Used to copy an existing QueryScreen (e.g. for File-New). The new QueryScreen gets a
        /// new database connection.
        /// </summary>
        /// <param name="copyFrom">The QueryScreen to copy from.</param>
        public QueryScreen(QueryScreen copyFrom)
        {
            // The copy gets its own cloned configuration and, through Init, its own connection.
            // Queries in the two windows do not share _db.
            _dbConfig = copyFrom._dbConfig.Clone();
            this.Init();
        }

        /// <summary>
        /// Initialize the QueryScreen.
        /// </summary>
        private void Init()
        {
            InitializeComponent();

            // In both constructors _db is still null here, so each window opens exactly one
            // connection.
            if (_db == null)
            {
                _db = _dbConfig.CreateDatabaseConnection(false);
            }
        }

        /// <summary>
        /// IDisposible.
        /// </summary>
        /// <param name="disposing">true if Dispose is allowed to release managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method created by WinForms designer; Do not modify the contents.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(QueryScreen));
            this.groupBoxSql = new System.Windows.Forms.GroupBox();
            this.panelSql = new System.Windows.Forms.Panel();
            this.buttonBuildQuery = new System.Windows.Forms.Button();
            this.buttonQuery = new System.Windows.Forms.Button();
            this.textBoxSql = new System.Windows.Forms.TextBox();
            this.splitterSql = new System.Windows.Forms.Splitter();
            this.groupBoxResults = new System.Windows.Forms.GroupBox();
            this.panelResults = new System.Windows.Forms.Panel();
            this.dataGridResults = new System.Windows.Forms.DataGrid();
            this.menuFile = new System.Windows.Forms.MenuItem();
            this.menuItemOpenNewWindow = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItemExit = new System.Windows.Forms.MenuItem();
            this.menuDatabase = new System.Windows.Forms.MenuItem();
            this.menuItemReinitialize = new System.Windows.Forms.MenuItem();
            this.menuItemCleanDatabase = new System.Windows.Forms.MenuItem();
            this.menuItemCleanupConfig = new System.Windows.Forms.MenuItem();
            this.menuItemCleanupBaseline = new System.Windows.Forms.MenuItem();
            this.menuItemCleanupLabel = new System.Windows.Forms.MenuItem();
            this.menuQuery = new System.Windows.Forms.MenuItem();
            this.menuItemRunQuery = new System.Windows.Forms.MenuItem();
            this.menuItemRunQueryUnbounded = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItemExportResults = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuItemAbout = new System.Windows.Forms.MenuItem();
            this.menuBar = new System.Windows.Forms.MainMenu();
            this.groupBoxSql.SuspendLayout();
            this.panelSql.SuspendLayout();
            this.groupBoxResults.SuspendLayout();
            this.panelResults.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridResults)).BeginInit();
            this.SuspendLayout();

            // 
            // groupBoxSql
            // 
            this.groupBoxSql.Controls.Add(this.panelSql);
            this.groupBoxSql.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxSql.Location = new System.Drawing.Point(5, 5);
            this.groupBoxSql.Name = "groupBoxSql";
            this.groupBoxSql.Size = new System.Drawing.Size(430, 83);
            this.groupBoxSql.TabIndex = 0;
            this.groupBoxSql.TabStop = false;
            this.groupBoxSql.Text = "SQL Query";

            // 
            // panelSql
            // 
            this.panelSql.Controls.Add(this.buttonBuildQuery);
            this.panelSql.Controls.Add(this.buttonQuery);
            this.panelSql.Controls.Add(this.textBoxSql);
            this.panelSql.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelSql.DockPadding.All = 5;
            this.panelSql.Location = new System.Drawing.Point(3, 16);
            this.panelSql.Name = "panelSql";
            this.panelSql.Size = new System.Drawing.Size(424, 64);
            this.panelSql.TabIndex = 1;

            // 
            // buttonBuildQuery
            // 
            this.buttonBuildQuery.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.buttonBuildQuery.Location = new System.Drawing.Point(352, 32);
            this.buttonBuildQuery.Name = "buttonBuildQuery";
            this.buttonBuildQuery.Size = new System.Drawing.Size(72, 24);
            this.buttonBuildQuery.TabIndex = 3;
            this.buttonBuildQuery.Text = "Build Query";
            this.buttonBuildQuery.Visible = false;
            this.buttonBuildQuery.Click += new System.EventHandler(this.buttonBuildQuery_Click);

            // 
            // buttonQuery
            // 
            this.buttonQuery.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.buttonQuery.Location = new System.Drawing.Point(352, 0);
            this.buttonQuery.Name = "buttonQuery";
            this.buttonQuery.Size = new System.Drawing.Size(72, 24);
            this.buttonQuery.TabIndex = 2;
            this.buttonQuery.Text = "Run Query";
            this.buttonQuery.Click += new System.EventHandler(this.buttonQuery_Click);

            // 
            // textBoxSql
            // 
            this.textBoxSql.AcceptsTab = true;
            this.textBoxSql.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxSql.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.textBoxSql.Location = new System.Drawing.Point(0, 0);
            this.textBoxSql.Multiline = true;
            this.textBoxSql.Name = "textBoxSql";
            this.textBoxSql.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxSql.Size = new System.Drawing.Size(344, 64);
            this.textBoxSql.TabIndex = 1;
            this.textBoxSql.Text = string.Empty;

            // 
            // splitterSql
            // 
            this.splitterSql.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitterSql.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitterSql.Location = new System.Drawing.Point(5, 88);
            this.splitterSql.MinExtra = 50;
            this.splitterSql.MinSize = 50;
            this.splitterSql.Name = "splitterSql";
            this.splitterSql.Size = new System.Drawing.Size(430, 8);
            this.splitterSql.TabIndex = 1;
            this.splitterSql.TabStop = false;

            // 
            // groupBoxResults
            // 
            this.groupBoxResults.Controls.Add(this.panelResults);
            this.groupBoxResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxResults.Location = new System.Drawing.Point(5, 96);
            this.groupBoxResults.Name = "groupBoxResults";
            this.groupBoxResults.Size = new System.Drawing.Size(430, 274);
            this.groupBoxResults.TabIndex = 2;
            this.groupBoxResults.TabStop = false;
            this.groupBoxResults.Text = "Results";

            // 
            // panelResults
            // 
            this.panelResults.Controls.Add(this.dataGridResults);
            this.panelResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelResults.DockPadding.All = 5;
            this.panelResults.Location = new System.Drawing.Point(3, 16);
            this.panelResults.Name = "panelResults";
            this.panelResults.Size = new System.Drawing.Size(424, 255);
            this.panelResults.TabIndex = 0;

            // 
            // dataGridResults
            // 
            this.dataGridResults.AlternatingBackColor = System.Drawing.Color.LightGray;
            this.dataGridResults.BackColor = System.Drawing.Color.Gainsboro;
            this.dataGridResults.BackgroundColor = System.Drawing.Color.Silver;
            this.dataGridResults.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataGridResults.CaptionBackColor = System.Drawing.Color.LightSteelBlue;
            this.dataGridResults.CaptionForeColor = System.Drawing.Color.MidnightBlue;
            this.dataGridResults.CaptionText = "Query Results";
            this.dataGridResults.DataMember = string.Empty;
            this.dataGridResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridResults.FlatMode = true;
            this.dataGridResults.Font = new System.Drawing.Font("Tahoma", 8F);
            this.dataGridResults.ForeColor = System.Drawing.Color.Black;
            this.dataGridResults.GridLineColor = System.Drawing.Color.DimGray;
            this.dataGridResults.GridLineStyle = System.Windows.Forms.DataGridLineStyle.None;
            this.dataGridResults.HeaderBackColor = System.Drawing.Color.MidnightBlue;
            this.dataGridResults.HeaderFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.dataGridResults.HeaderForeColor = System.Drawing.Color.White;
            this.dataGridResults.LinkColor = System.Drawing.Color.MidnightBlue;
            this.dataGridResults.Location = new System.Drawing.Point(5, 5);
            this.dataGridResults.Name = "dataGridResults";
            this.dataGridResults.ParentRowsBackColor = System.Drawing.Color.DarkGray;
            this.dataGridResults.ParentRowsForeColor = System.Drawing.Color.Black;
            this.dataGridResults.ReadOnly = true;
            this.dataGridResults.SelectionBackColor = System.Drawing.Color.CadetBlue;
            this.dataGridResults.SelectionForeColor = System.Drawing.Color.White;
            this.dataGridResults.Size = new System.Drawing.Size(414, 245);
            this.dataGridResults.TabIndex = 4;

            // 
            // menuFile
            // 
            this.menuFile.Index = 0;
            this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
            {
                this.menuItemOpenNewWindow, 
                this.menuItem4, 
                this.menuItemExit
            });
            this.menuFile.Text = "&File";

            // 
            // menuItemOpenNewWindow
            // 
            this.menuItemOpenNewWindow.Index = 0;
            this.menuItemOpenNewWindow.Text = "&Open New Query Window";
            this.menuItemOpenNewWindow.Click += new System.EventHandler(this.menuItemOpenNewWindow_Click);

            // 
            // menuItem4
            // 
            this.menuItem4.Enabled = false;
            this.menuItem4.Index = 1;
            this.menuItem4.Text = "-";

            // 
            // menuItemExit
            // 
            this.menuItemExit.Index = 2;
            this.menuItemExit.Text = "E&xit";
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);

            // 
            // menuDatabase
            // 
            this.menuDatabase.Index = 1;
            this.menuDatabase.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
            {
                this.menuItemReinitialize, 
                this.menuItemCleanDatabase
            });
            this.menuDatabase.Text = "&Database";

            // 
            // menuItemReinitialize
            // 
            this.menuItemReinitialize.Index = 0;
            this.menuItemReinitialize.Text = "&Reinitialize Database...";
            this.menuItemReinitialize.Click += new System.EventHandler(this.menuItemReinitialize_Click);

            // 
            // menuItemCleanDatabase
            // 
            this.menuItemCleanDatabase.Index = 1;
            this.menuItemCleanDatabase.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
            {
                this.menuItemCleanupConfig, 
                this.menuItemCleanupBaseline, 
                this.menuItemCleanupLabel
            });
            this.menuItemCleanDatabase.Text = "Cleanup Database";
            this.menuItemCleanDatabase.Click += new System.EventHandler(this.menuItemCleanDatabase_Click);

            // 
            // menuItemCleanupConfig
            // 
            this.menuItemCleanupConfig.Index = 0;
            this.menuItemCleanupConfig.Text = "by &Configuration...";
            this.menuItemCleanupConfig.Click += new System.EventHandler(this.menuItemCleanDatabase_Click);

            // 
            // menuItemCleanupBaseline
            // 
            this.menuItemCleanupBaseline.Index = 1;
            this.menuItemCleanupBaseline.Text = "by &Baseline...";
            this.menuItemCleanupBaseline.Click += new System.EventHandler(this.menuItemCleanBaselines_Click);

            // 
            // menuItemCleanupLabel
            // 
            this.menuItemCleanupLabel.Index = 2;
            this.menuItemCleanupLabel.Text = "by &Label...";
            this.menuItemCleanupLabel.Click += new System.EventHandler(this.menuItemCleanLabels_Click);

            // 
            // menuQuery
            // 
            this.menuQuery.Index = 2;
            this.menuQuery.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
            {
                this.menuItemRunQuery, 
                this.menuItemRunQueryUnbounded, 
                this.menuItem1, 
                this.menuItemExportResults
            });
            this.menuQuery.Text = "&Query";

            // 
            // menuItemRunQuery
            // 
            this.menuItemRunQuery.Index = 0;
            this.menuItemRunQuery.Shortcut = System.Windows.Forms.Shortcut.CtrlQ;
            this.menuItemRunQuery.Text = "&Run Query";
            this.menuItemRunQuery.Click += new System.EventHandler(this.menuItemRunQuery_Click);

            // 
            // menuItemRunQueryUnbounded
            // 
            this.menuItemRunQueryUnbounded.Index = 1;
            this.menuItemRunQueryUnbounded.Text = "Run Query (&Unbounded)...";
            this.menuItemRunQueryUnbounded.Click += new System.EventHandler(this.menuItemRunQueryUnbounded_Click);

            // 
            // menuItem1
            // 
            this.menuItem1.Index = 2;
            this.menuItem1.Text = "-";

            // 
            // menuItemExportResults
            // 
            this.menuItemExportResults.Index = 3;
            this.menuItemExportResults.Text = "&Export Results...";
            this.menuItemExportResults.Click += new System.EventHandler(this.menuItemExportResults_Click);

            // 
            // menuItem5
            // 
            this.menuItem5.Index = 3;
            this.menuItem5.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
            {
                this.menuItemAbout
            });
            this.menuItem5.Text = "&Help";

            // 
            // menuItemAbout
            // 
            this.menuItemAbout.Index = 0;
            this.menuItemAbout.Text = "&About DalteNex Query Tester...";
            this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);

            // 
            // menuBar
            // 
            this.menuBar.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
            {
                this.menuFile, 
                this.menuDatabase, 
                this.menuQuery, 
                this.menuItem5
            });

            // 
            // QueryScreen
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(440, 375);
            this.Controls.Add(this.groupBoxResults);
            this.Controls.Add(this.splitterSql);
            this.Controls.Add(this.groupBoxSql);
            this.DockPadding.All = 5;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.menuBar;
            this.MinimumSize = new System.Drawing.Size(240, 232);
            this.Name = "QueryScreen";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DalteNex Query Tester";
            this.groupBoxSql.ResumeLayout(false);
            this.panelSql.ResumeLayout(false);
            this.groupBoxResults.ResumeLayout(false);
            this.panelResults.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridResults)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Runs the SQL command typed into the SQL window, and display the results in the results window.
        /// </summary>
        /// <param name="bounded">true iff the output is limited to 4000 rows.</param>
        private void ExecuteSql(bool bounded)
        {
            try
            {
                bool limitExceeded;
                // Everything that needs the wait cursor stays inside this block. The cap warning
                // is shown after it, so the cursor is restored before the modal box appears.
                using (new DalteNex.GuiUtil.WaitCursor())
                {
                    // Run the query, with a cap appropriate to the users selection
                    DataSet results = _db.ExecuteDataSet(textBoxSql.Text, bounded ? _maxRows + 1 : uint.MaxValue);
                    // Asking for _maxRows + 1 rows is how an overflow is detected. A result of
                    // 4000 rows gives no warning, while 4001 rows means more were available. Every
                    // table is checked, because any one of them may hit the cap.
                    limitExceeded = false;

                    // If this was a bounded query, see if we tried to return too many rows (and the user cares) 
                    if (bounded)
                    {
                        // Determine if the query was capped
                        foreach (DataTable dt in results.Tables)
                        {
                            if (dt.Rows.Count > _maxRows)
                            {
                                limitExceeded = true;
                                break;
                            }
                        }
                    }

                    // Display the results
                    if (results.Tables.Count != 1)
                    {
                        dataGridResults.DataSource = results;
                        dataGridResults.CaptionText = "Multiple Result Tables";
                    }
                    else
                    {
                        dataGridResults.DataSource = results.Tables[0];
                        dataGridResults.CaptionText = string.Format("Query Results: {0} rows", results.Tables[0].Rows.Count);
                    }
                }

                // Warn the user if we returned an abnormally-large number of rows
                if (limitExceeded)
                {
                    // This only warns. The rows already fetched stay in the grid.
                    MessageBox.Show(
                        this,
                        "The number of rows has been capped at " + _maxRows,
                        "Not all rows returned");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(this, "Had error executing SQL:\n\n" + e.Message, "SQL Error");
            }
        }

        /// <summary>
        /// Opens up the visual query builder.
        /// </summary>
        private void OpenQueryBuilder()
        {
        }

        /// <summary>
        /// Exports the current result set via the various file formats. 
        /// </summary>
        private void ExportResults()
        {
            try
            {
                DataTable table = null;
                object dataSource = this.dataGridResults.DataSource;

                // A null source means no query has succeeded in this window yet.
                if (dataSource == null)
                {
                    MessageBox.Show(
                        this,
                        "There are no results to export.\n\nPlease execute a SQL query before exporting results.",
                        "Cannot Export");
                    return;
                }

                if (dataSource is DataSet)
                {
                    DataSet ds = (DataSet)dataSource;
                    // A DataSet with no tables reaches the grid through the branch in ExecuteSql
                    // that binds the whole DataSet.
                    if (ds.Tables.Count == 0)
                    {
                        MessageBox.Show(
                            this,
                            "There are no results to export.\n\nPlease execute a SQL query before exporting results.",
                            "Cannot Export");
                        return;
                    }

                    // When several tables were returned, only the first one is exported.
                    table = ds.Tables[0];
                }
                else if (dataSource is DataTable)
                {
                    table = (DataTable)dataSource;
                }
                else
                {
                    MessageBox.Show(this, "Internal Error: Unknown data source type", "Internal Error");
                    return;
                }

                string[] exporterNames = DataExport.DataExporterNames;
                // -1 is passed as the initial selection, and a return of -1 means the user
                // cancelled.
                int nameIndex = PromptList.Show(
                    this,
                    "Choose Export Format",
                    "Choose the file format for export:",
                    exporterNames,
                    -1);
                if (nameIndex == -1)
                {
                    return;
                }

                // The name comes from DataExporterNames itself, so the lookup is expected to find
                // an exporter.
                IDataExporter exporter = DataExport.GetExporterByName(exporterNames[nameIndex]);

                string outputPath = Pickers.SaveFile(this, "Export To", exporter.Name, exporter.Extension);
                // A null path means the save dialog was cancelled, and nothing is written.
                if (outputPath == null)
                {
                    return;
                }

                exporter.Export(outputPath, table);
            }
            catch (Exception e)
            {
                MessageBox.Show(this, "Error exporting data:\n\n" + e.Message, "Error");
            }
        }

        /// <summary>
        /// Event handler: The File.Exit menu item.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event args are ignored.</param>
        private void menuItemExit_Click(object sender, System.EventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show(this, "Are you sure you want to exit?", "Exit?", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Application.Exit closes every window in the process, including those opened
                // through Open New Query Window.
                Application.Exit();
            }
        }

        /// <summary>
        /// Event handler: The File.New menu item.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event args are ignored.</param>
        private void menuItemOpenNewWindow_Click(object sender, System.EventArgs e)
        {
            // The new window is shown modelessly and is not owned by this one, so it stays open
            // when this window closes.
            new QueryScreen(this).Show();
        }

        /// <summary>
        /// Event handler: The File.Close menu item.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event args are ignored.</param>
        private void menuItemClose_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Event handler: The Run Query button.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event args are ignored.</param>
        private void buttonQuery_Click(object sender, System.EventArgs e)
        {
            ExecuteSql(true);
        }

        /// <summary>
        /// Event handler: The Help.About menu item.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event args are ignored.</param>
        private void menuItemAbout_Click(object sender, System.EventArgs e)
        {
            // The version numbers are format items 3 and 4 but are shown first, so the title reads
            // as "v2.0".
            System.Windows.Forms.MessageBox.Show(
                this,
                string.Format("DalteNex Query Tester v{3}.{4}\n{0}\n\n{1}\n{2}", Product.CompanyName, Product.Current.SupportEmail, Product.Current.SupportPhone, _versionMajor, _versionMinor),
                "About Code Reports Query Tester");
        }

        /// <summary>
        /// Event handler: The Query.RunQuery menu.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event args are ignored.</param>
        private void menuItemRunQuery_Click(object sender, System.EventArgs e)
        {
            ExecuteSql(true);
        }

        /// <summary>
        /// Event handler: The Query.RunQueryUnbounded menu.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event args are ignored.</param>
        private void menuItemRunQueryUnbounded_Click(object sender, System.EventArgs e)
        {
            ExecuteSql(false);
        }

        /// <summary>
        /// Event handler: The Query.BuildQuery menu.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event args are ignored.</param>
        private void menuItemBuildQuery_Click(object sender, System.EventArgs e)
        {
            OpenQueryBuilder();
        }

        /// <summary>
        /// Event handler: The Build Query button.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event args are ignored.</param>
        private void buttonBuildQuery_Click(object sender, System.EventArgs e)
        {
            OpenQueryBuilder();
        }

        /// <summary>
        /// Event handler: The Query.ExportResults menu.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event args are ignored.</param>
        private void menuItemExportResults_Click(object sender, System.EventArgs e)
        {
            ExportResults();
        }

        /// <summary>
        /// Event handler: The Database.Reinitialize menu.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event args are ignored.</param>
        private void menuItemReinitialize_Click(object sender, System.EventArgs e)
        {
            // Only an explicit Yes goes ahead. Reinitialization deletes all data in the database.
            if (DialogResult.Yes == MessageBox.Show(
                this,
                "ARE YOU SURE YOU WANT TO REINITIALIZE THE DATABASE?\n\nReinitializing the database deletes all data and cannot be undone.",
                "Confirm Reinitialization",
                MessageBoxButtons.YesNo))
            {
                try
                {
                    DalteNex.Reports.Main.Reinitialize(_db);
                    MessageBox.Show(this, "Reinitialization was successful.", "Success");
                }
                catch (Exception ex)
                {
                    // The full exception is logged, while the user only sees its message.
                    Log.Write(LogLevel.Warning, "Error reinitializing: {0}", ex);
                    MessageBox.Show(this, "Had error reinitializing the database:\n\n" + ex.Message, "Error");
                }
            }
        }

        /// <summary>
        /// Event handler: The Database.CleanupConfiguration menu.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event args are ignored.</param>
        private void menuItemCleanDatabase_Click(object sender, System.EventArgs e)
        {
            // The dialog shares this window's connection rather than opening its own. Setting
            // Owner keeps it above this window and closes it together with this window. The same
            // handler is wired to both the Cleanup Database item and its by Configuration item.
            DeleteConfigurations screen = new DeleteConfigurations(_db);
            screen.Owner = this;
            screen.Show();
        }

        /// <summary>
        /// Event handler: The Database.CleanupBaseline menu.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event args are ignored.</param>
        private void menuItemCleanBaselines_Click(object sender, System.EventArgs e)
        {
            // The dialog shares this window's connection, and setting Owner ties its lifetime to
            // this window.
            DeleteBaselines screen = new DeleteBaselines(_db);
            screen.Owner = this;
            screen.Show();
        }

        /// <summary>
        /// Event handler: The Database.CleanUpLabel menu.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event args are ignored.</param>
        private void menuItemCleanLabels_Click(object sender, System.EventArgs e)
        {
            // The dialog shares this window's connection, and setting Owner ties its lifetime to
            // this window.
            DeleteLabels screen = new DeleteLabels(_db);
            screen.Owner = this;
            screen.Show();
        }

        /// <summary>
        /// CommandLineOptions defines the command-line switches and parameters available when the
        /// QueryScreen is invoked externally.
        /// </summary>
        public class CommandLineOptions
        {
            /// <summary>
            /// These are the positional arguments. In batch mode only the first one is read as the
            /// SQL text.
            /// </summary>
            [CommandLineArguments]
            public string[] Arguments;

            /// <summary>
            /// An empty string is passed to DatabaseConfiguration unchanged. Whether that alone is
            /// sufficient is decided by IsSufficient.
            /// </summary>
            [CommandLineOptionParam("c", "odbc", "ODBC connection")]
            public string odbcDsn = string.Empty;

            /// <summary>
            /// The default must exactly match one of DataExport.DataExporterNames. Otherwise batch
            /// mode prints the list of valid names and stops.
            /// </summary>
            [CommandLineOptionParam("f", "format", "output format")]
            public string outputFormat = "XML (Data)";

            /// <summary>
            /// The default file name ends in .txt whatever the chosen format is.
            /// </summary>
            [CommandLineOptionParam("o", "out-file", "names the output file")]
            public string outputFile = "output.txt";

            /// <summary>
            /// Empty means no input file. A non-empty value overrides any positional SQL.
            /// </summary>
            [CommandLineOptionParam("i", "in-file", "names the query input file")]
            public string inputFile = string.Empty;
        }
    }
}
