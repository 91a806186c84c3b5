/*
 * A modal dialog edits one ReportConfiguration. The constructor copies the configuration into
 * controls, and keeps the provider and database choices in _provider and _database. The provider
 * and database buttons open their own editors and replace those fields only when the editor
 * returns a value. Edit writes every control back into config only after OK, trimming text and
 * dropping blank path lines. The layout is built row by row, with _top tracking the next free
 * vertical position.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using DalteNex.VersionControl;

namespace DalteNex.Reports {
	/// <summary>
	/// Edits one configuration: title, description, version control, paths, filters, dates, scan
	/// options and the database. The configuration changes only on OK.
	/// </summary>
	public class ReportConfigurationEditor : Form {
		private TextBox textTitle;
		private TextBox textDescription;
		private Label labelProvider;
		private Button buttonProvider;
		private TextBox textPaths;
		private Button buttonPaths;
		private TextBox textInclude;
		private TextBox textExclude;
		private DateTimePicker dateEarliest;
		private DateTimePicker dateLatest;
		private CheckBox checkOnlyCurrent;
		private CheckBox checkLabels;
		private CheckBox checkBinary;
		private CheckBox checkNeverDelete;
		private CheckBox checkDoubleCheck;
		private ComboBox comboBaseline;
		private NumericUpDown numericMaxChange;
		private Label labelDatabase;
		private Button buttonDatabase;
		private Button buttonOk;
		private Button buttonCancel;

		/// <summary>
		/// These hold the sub-dialog choices until OK; ShowChoices displays them in the two
		/// bordered labels.
		/// </summary>
		private Provider _provider;
		private DatabaseConfiguration _database;

		private ReportConfigurationEditor(ReportConfiguration config) {
			InitializeComponent();
			textTitle.Text = config.Title;
			textDescription.Text = config.Description;
			_provider = config.Provider;
			foreach (string path in config.Paths) {
				// Each path gets its own line, which leaves a trailing empty line that Edit skips.
				textPaths.AppendText(path + Environment.NewLine);
			}
			textInclude.Text = config.InclusiveFileFilter;
			textExclude.Text = config.ExclusiveFileFilter;
			// DateTime.MinValue and MaxValue mean no bound and leave the picker unchecked; only a
			// real date is loaded into it.
			dateEarliest.Checked = config.EarliestDate != DateTime.MinValue;
			if (dateEarliest.Checked) dateEarliest.Value = config.EarliestDate;
			dateLatest.Checked = config.LatestDate != DateTime.MaxValue;
			if (dateLatest.Checked) dateLatest.Value = config.LatestDate;
			checkOnlyCurrent.Checked = config.OnlyCurrent;
			checkLabels.Checked = config.WantLabels;
			checkBinary.Checked = config.IncludeBinaryFiles;
			checkNeverDelete.Checked = config.NeverDelete;
			checkDoubleCheck.Checked = config.DoubleCheckLastScan;
			// The list holds the enum names, so the value is selected by its name string.
			comboBaseline.SelectedItem = config.BaselinePeriod.ToString();
			// MaxChangeLength must lie between 0 and int.MaxValue, or NumericUpDown throws.
			numericMaxChange.Value = config.MaxChangeLength;
			_database = config.DatabaseConfig;
			ShowChoices();
		}

		/// <summary>
		/// Returns true when the user pressed OK and config was changed.
		/// </summary>
		public static bool Edit(Form parent, ReportConfiguration config) {
			using (ReportConfigurationEditor form = new ReportConfigurationEditor(config)) {
				if (form.ShowDialog(parent) != DialogResult.OK) {
					return false;
				}
				config.Title = form.textTitle.Text.Trim();
				config.Description = form.textDescription.Text.Trim();
				config.Provider = form._provider;
				// A new collection replaces the old paths; lines are trimmed and blank ones are
				// dropped.
				config.Paths = new StringCollection();
				foreach (string path in form.textPaths.Lines) {
					if (path.Trim().Length > 0) config.Paths.Add(path.Trim());
				}
				config.InclusiveFileFilter = form.textInclude.Text.Trim();
				config.ExclusiveFileFilter = form.textExclude.Text.Trim();
				// The Date part drops the time of day; an unchecked picker stores the MinValue or
				// MaxValue marker again.
				config.EarliestDate = form.dateEarliest.Checked ? form.dateEarliest.Value.Date : DateTime.MinValue;
				config.LatestDate = form.dateLatest.Checked ? form.dateLatest.Value.Date : DateTime.MaxValue;
				config.OnlyCurrent = form.checkOnlyCurrent.Checked;
				config.WantLabels = form.checkLabels.Checked;
				config.IncludeBinaryFiles = form.checkBinary.Checked;
				config.NeverDelete = form.checkNeverDelete.Checked;
				config.DoubleCheckLastScan = form.checkDoubleCheck.Checked;
				// DropDownList limits the choice to the enum names, so the selected name parses
				// back to an enum value.
				config.BaselinePeriod = (ReportConfiguration.BaselineInterval) Enum.Parse(typeof(ReportConfiguration.BaselineInterval), (string) form.comboBaseline.SelectedItem);
				// The decimal fits an int, because the control shows no decimals and its maximum
				// is int.MaxValue.
				config.MaxChangeLength = (int) form.numericMaxChange.Value;
				config.DatabaseConfig = form._database;
				return true;
			}
		}

		private void ShowChoices() {
			labelProvider.Text = _provider == null ? "(none)" : _provider.Name + " " + _provider.Connection.DisplayString;
			labelDatabase.Text = _database.ToSanitizedString();
		}

		private void buttonProvider_Click(object sender, EventArgs e) {
			// A null result means the editor was cancelled, and the current provider stays.
			Provider provider = Provider.EditProvider(this, _provider);
			if (provider != null) {
				_provider = provider;
				ShowChoices();
			}
		}

		private void buttonPaths_Click(object sender, EventArgs e) {
			if (_provider == null) {
				MessageBox.Show(this, "Choose the version control system first.", "Paths");
				return;
			}
			StringCollection initialPaths = new StringCollection();
			foreach (string path in textPaths.Lines) {
				if (path.Trim().Length > 0) initialPaths.Add(path.Trim());
			}
			ProviderCollection providers;
			StringCollection paths;
			// The chooser requires at least one path, has no upper limit and offers only the
			// current provider; the text box is rewritten only when it returns true.
			if (Provider.GetServerPaths(this, "Paths to Scan", "Choose the folders and files to scan:", 1, int.MaxValue,
				new ProviderCollectionReadOnly(new Provider[] { _provider }), out providers, out paths, initialPaths)) {
				textPaths.Clear();
				foreach (string path in paths) {
					textPaths.AppendText(path + Environment.NewLine);
				}
			}
		}

		private void buttonDatabase_Click(object sender, EventArgs e) {
			DatabaseConfiguration database = DatabaseConfiguration.Edit(this, _database);
			if (database != null) {
				_database = database;
				ShowChoices();
			}
		}

		/// <summary>
		/// This is the next free vertical position. AddRow and AddCheck advance it, so controls
		/// appear in the order they are added.
		/// </summary>
		private int _top = 12;

		/// <summary>
		/// Puts a label and its control on the next row.
		/// </summary>
		private void AddRow(string text, Control control, int height) {
			Label label = new Label();
			label.Text = text;
			label.Location = new Point(12, _top + 3);
			label.Size = new Size(120, 20);
			control.Location = new Point(135, _top);
			control.Size = new Size(300, height);
			this.Controls.Add(label);
			this.Controls.Add(control);
			// Example: a 20-high row at 12 puts the next row at 38.
			_top += height + 6;
		}

		private Button AddButton(string text, int top, EventHandler click) {
			Button button = new Button();
			button.Text = text;
			// At x 441 the button sits just right of the 300-wide controls, which start at 135 and
			// end at 435.
			button.Location = new Point(441, top);
			button.Size = new Size(90, 23);
			button.Click += click;
			this.Controls.Add(button);
			return button;
		}

		private CheckBox AddCheck(string text) {
			CheckBox check = new CheckBox();
			check.Text = text;
			check.Location = new Point(135, _top);
			check.Size = new Size(300, 20);
			this.Controls.Add(check);
			// A checkbox is 20 high, with a 4-pixel gap below it.
			_top += 24;
			return check;
		}

		/// <summary>
		/// AddButton is called before AddRow with the same _top, so each button sits on its row.
		/// The buttons and the form height are placed from the final _top.
		/// </summary>
		private void InitializeComponent() {
			this.SuspendLayout();
			this.textTitle = new TextBox();
			AddRow("Title:", this.textTitle, 20);
			this.textDescription = new TextBox();
			AddRow("Description:", this.textDescription, 20);
			this.labelProvider = new Label();
			this.labelProvider.BorderStyle = BorderStyle.Fixed3D;
			this.buttonProvider = AddButton("Choose...", _top, new EventHandler(this.buttonProvider_Click));
			AddRow("Version control:", this.labelProvider, 23);
			this.textPaths = new TextBox();
			this.textPaths.Multiline = true;
			this.textPaths.AcceptsReturn = true;
			this.textPaths.ScrollBars = ScrollBars.Vertical;
			this.buttonPaths = AddButton("Browse...", _top, new EventHandler(this.buttonPaths_Click));
			AddRow("Paths (one a line):", this.textPaths, 60);
			this.textInclude = new TextBox();
			AddRow("Include files:", this.textInclude, 20);
			this.textExclude = new TextBox();
			AddRow("Exclude files:", this.textExclude, 20);
			this.dateEarliest = new DateTimePicker();
			this.dateEarliest.ShowCheckBox = true;
			AddRow("Earliest date:", this.dateEarliest, 20);
			this.dateLatest = new DateTimePicker();
			this.dateLatest.ShowCheckBox = true;
			AddRow("Latest date:", this.dateLatest, 20);
			this.checkOnlyCurrent = AddCheck("Only the current version of each file");
			this.checkLabels = AddCheck("Record labels");
			this.checkBinary = AddCheck("Include binary files");
			this.checkNeverDelete = AddCheck("Never delete data of earlier scans");
			this.checkDoubleCheck = AddCheck("Always scan from the earliest date");
			this.comboBaseline = new ComboBox();
			this.comboBaseline.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBaseline.Items.AddRange(Enum.GetNames(typeof(ReportConfiguration.BaselineInterval)));
			AddRow("Baselines:", this.comboBaseline, 21);
			this.numericMaxChange = new NumericUpDown();
			this.numericMaxChange.Maximum = int.MaxValue;
			AddRow("Longest change text:", this.numericMaxChange, 20);
			this.labelDatabase = new Label();
			this.labelDatabase.BorderStyle = BorderStyle.Fixed3D;
			this.buttonDatabase = AddButton("Choose...", _top, new EventHandler(this.buttonDatabase_Click));
			AddRow("Database:", this.labelDatabase, 23);

			this.buttonOk = new Button();
			this.buttonOk.Text = "OK";
			this.buttonOk.DialogResult = DialogResult.OK;
			this.buttonOk.Location = new Point(360, _top + 6);
			this.buttonOk.Size = new Size(75, 25);
			this.buttonCancel = new Button();
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(441, _top + 6);
			this.buttonCancel.Size = new Size(90, 25);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.buttonCancel);

			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(543, _top + 43);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Report Configuration";
			this.ResumeLayout(false);
		}
	}
}
