using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DalteNex.Data;
using DalteNex.GuiUtil;
using DalteNex.Util;

namespace DalteNex.Reports {
	/// <summary>
	/// The start of the server application and the saved report configurations.
	/// </summary>
	public sealed class Main {
		private Main() {}

		private static ReportConfigurationCollection _configurations = new ReportConfigurationCollection();

		/// <summary>
		/// The saved configurations; never null.
		/// </summary>
		public static ReportConfigurationCollection Configurations {
			get { return _configurations; }
		}

		private static string ConfigurationsFile {
			get { return FileSystem.Combine(Product.Current.GetApplicationDataDirectory(true), "configurations.dat"); }
		}

		/// <summary>
		/// Runs once at the start, after the command line is parsed: the product (which the
		/// providers and the update depend on), logging, the user options and the saved
		/// configurations.
		/// </summary>
		public static void Init() {
			Product.SetCurrent(ProductId.DalteNex);
			// The Vault provider sits in its own assembly: registered before any provider is listed or loaded.
			Introspection.AddAssembly(typeof(DalteNex.VersionControl.Vault31.VaultProvider).Assembly);
			Log.LogFilePath = FileSystem.Combine(Product.Current.GetApplicationDataDirectory(true), Product.Current.ShortName + "Log.txt");
			if (!Options.Loaded) {
				Options.Load();
			}

			_configurations = new ReportConfigurationCollection();
			if (File.Exists(ConfigurationsFile)) {
				_configurations = (ReportConfigurationCollection) Transform.UnserializeFromEncryptedFile(ConfigurationsFile);
			}
			Log.Write(LogLevel.Info, "Loaded {0} configurations from {1}", _configurations.Count, ConfigurationsFile);
		}

		/// <summary>
		/// The configuration screens: list, add, edit and remove configurations. Saves them
		/// afterwards.
		/// </summary>
		public static void Configure(Form parent) {
			ReportConfigurationList.Edit(parent, Configurations);
			Save();
		}

		public static void Save() {
			Transform.SerializeToEncryptedFile(_configurations, ConfigurationsFile);
		}

		/// <summary>
		/// Deletes the rows left without a configuration once CONFIGURATIONS rows are removed.
		/// </summary>
		public static void CleanDatabase(DatabaseConnection db) {
			db.TruncateTableWithWhereClause("FILES", "WHERE config_id NOT IN (SELECT config_id FROM CONFIGURATIONS)");
			db.TruncateTableWithWhereClause("CHANGES", "WHERE config_id NOT IN (SELECT config_id FROM CONFIGURATIONS)");
			db.TruncateTableWithWhereClause("VERSIONS", "WHERE file_id NOT IN (SELECT file_id FROM FILES)");
			foreach (string lines in new string[] { "LOC", "WLOC", "SLOC", "CLOC", "ELOC" }) {
				db.TruncateTableWithWhereClause(lines, "WHERE version_id NOT IN (SELECT version_id FROM VERSIONS)");
			}
			db.TruncateTableWithWhereClause("LABELS", "WHERE file_id NOT IN (SELECT file_id FROM FILES)");
			db.TruncateTableWithWhereClause("BASELINES", "WHERE file_id NOT IN (SELECT file_id FROM FILES)");
		}

		/// <summary>
		/// Deletes all data: drops the report tables and creates them empty.
		/// </summary>
		public static void Reinitialize(DatabaseConnection db) {
			CreateTables(db, true);
		}

		/// <summary>
		/// Runs the statements of Schema.sql, one CREATE TABLE each; a table that is there already
		/// is dropped first (dropFirst) or left as it is.
		/// </summary>
		internal static void CreateTables(DatabaseConnection db, bool dropFirst) {
			foreach (string statement in SchemaStatements) {
				string table = Regex.Match(statement, @"CREATE TABLE\s+(\w+)").Groups[1].Value;
				bool exists = true;
				try {
					db.IsTableEmpty(table);
				} catch {
					exists = false;
				}
				if (exists && dropFirst) {
					db.DropTable(table);
					exists = false;
				}
				if (!exists) {
					db.CreateTables(statement);
				}
			}
		}

		private static string[] SchemaStatements {
			get {
				StringBuilder sql = new StringBuilder();
				using (StreamReader reader = new StreamReader(typeof(Main).Assembly.GetManifestResourceStream("DalteNex.Reports.Schema.sql"))) {
					string line;
					while ((line = reader.ReadLine()) != null) {
						if (!line.StartsWith("--")) {
							sql.Append(line).Append('\n');
						}
					}
				}
				ArrayList statements = new ArrayList();
				foreach (string statement in sql.ToString().Split(';')) {
					if (statement.Trim().Length > 0) {
						statements.Add(statement.Trim());
					}
				}
				return (string[]) statements.ToArray(typeof(string));
			}
		}
	}
}
