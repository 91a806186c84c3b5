using System;
using System.Collections;
using System.Collections.Specialized;
using DalteNex.Data;
using DalteNex.Util;
using DalteNex.VersionControl;

namespace DalteNex.Reports {
	/// <summary>
	/// One scan of version control into a report database: where the files come from, which
	/// ones, how far back, and the database they go to. Saved with the others by Main.Save.
	/// </summary>
	[Serializable]
	public class ReportConfiguration {
		/// <summary>
		/// How often a baseline (the version of every file at a date) is recorded.
		/// </summary>
		public enum BaselineInterval {
			None,
			Day,
			Week,
			Month
		}

		public string Title = "";
		public string Description = "";
		public Provider Provider = null;
		public StringCollection Paths = new StringCollection();
		public string InclusiveFileFilter = "";
		public string ExclusiveFileFilter = "";
		public DateTime EarliestDate = DateTime.MinValue;
		public DateTime LatestDate = DateTime.MaxValue;
		/// <summary>MinValue: never scanned; MaxValue: a scan is running or did not finish.</summary>
		public DateTime LastScan = DateTime.MinValue;
		public bool OnlyCurrent = false;
		public bool WantLabels = false;
		public bool IncludeBinaryFiles = false;
		public bool NeverDelete = false;
		public bool DoubleCheckLastScan = false;
		public BaselineInterval BaselinePeriod = BaselineInterval.None;
		public int MaxChangeLength = int.MaxValue;
		public DatabaseConfiguration DatabaseConfig = new DatabaseConfiguration();

		public License License {
			get { return new License(); }
		}

		/// <summary>
		/// Why this configuration cannot be scanned, or null when it can.
		/// </summary>
		public string WhyNotReady {
			get {
				if (Title == null || Title.Length == 0) return "The configuration has no title.";
				if (Provider == null) return "No version control system is selected.";
				if (Paths == null || Paths.Count == 0) return "No paths to scan are selected.";
				if (DatabaseConfig == null || !DatabaseConfig.IsSufficient) return "No database is selected.";
				return null;
			}
		}

		/// <summary>
		/// Makes the report tables in the database unless they are there already.
		/// </summary>
		public void Install() {
			using (DatabaseConnection db = CreateDatabaseConnection(false)) {
				Main.CreateTables(db, false);
			}
		}

		public DatabaseConnection CreateDatabaseConnection(bool asClient) {
			return DatabaseConfig.CreateDatabaseConnection(asClient);
		}

		/// <summary>
		/// A hash of every setting that decides which data a scan writes; the id of a new
		/// configuration row.
		/// </summary>
		public int GetHashCodeWithEverything() {
			return String.Join("|", new string[] {
				Title, Description,
				Provider == null ? "" : Provider.Name,
				Provider == null ? "" : Provider.Connection.DisplayString,
				Parse.Join(Paths, ";"), InclusiveFileFilter, ExclusiveFileFilter,
				EarliestDate.Ticks.ToString(), LatestDate.Ticks.ToString(),
				OnlyCurrent.ToString(), WantLabels.ToString(), IncludeBinaryFiles.ToString(),
				DatabaseConfig.ToString()
			}).GetHashCode();
		}

		/// <summary>
		/// The id earlier versions gave a configuration: title, description and paths only.
		/// </summary>
		public int GetOldHashCode() {
			return (Title + Description + Parse.Join(Paths, ";")).GetHashCode();
		}

		public override string ToString() {
			return Title + " -- " + Description;
		}
	}

	/// <summary>
	/// The saved configurations.
	/// </summary>
	[Serializable]
	public class ReportConfigurationCollection : CollectionBase {
		public ReportConfiguration this[int k] {
			get { return (ReportConfiguration) this.InnerList[k]; }
			set { this.InnerList[k] = value; }
		}

		public void Add(ReportConfiguration c) {
			this.InnerList.Add(c);
		}

		public void Remove(ReportConfiguration c) {
			this.InnerList.Remove(c);
		}

		/// <summary>
		/// The most recent scan of any configuration; MinValue when none has been scanned.
		/// </summary>
		public DateTime LastScan {
			get {
				DateTime last = DateTime.MinValue;
				foreach (ReportConfiguration c in this.InnerList) {
					if (c.LastScan > last) last = c.LastScan;
				}
				return last;
			}
		}
	}
}
