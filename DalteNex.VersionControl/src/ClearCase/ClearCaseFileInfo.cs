/*
 * Parses one tab-separated line from lshistory or lsco output into event, element name, version,
 * predecessor, user, timestamp, operation and, with the extended format, a label list. A line with
 * fewer than seven fields is marked invalid so ClearCaseFileInfoEnumerator can skip it. The
 * checked-out and zero-version tests reuse ClearCaseAPI's suffix checks.
 */
using System;
using System.Collections.Specialized;

using DalteNex.Util;

namespace DalteNex.VersionControl.ClearCase {
	public class ClearCaseFileInfo {
		/// <summary>
		/// The two formats differ only by a trailing labels field, which the constructor reads as
		/// the eighth column.
		/// </summary>
		private const string _formatString = "-fmt \"%e\\t%En\\t%Vn\\t%PVn\\t%u\\t%Nd\\t%o\\n\" ";
		private const string _formatStringExtended = "-fmt \"%e\\t%En\\t%Vn\\t%PVn\\t%u\\t%Nd\\t%o\\t%l\\n\" ";

		public static string FormatString {
			get { return _formatString; }
		}

		public static string ExtendedFormatString {
			get { return _formatStringExtended; }
		}

		private string					_event;
		private string					_name;
		private string					_version;
		private string					_predecessorVersion;
		private string					_username;
		private DateTime				_timestamp;
		private string					_operation;
		private StringCollection		_labels = new StringCollection();

		private bool					_valid = true;

		private const string			dateTimeFormat1 = "dd-MMM-yy.HH:mm:ss";
		private const string			dateTimeFormat2 = "yyyyMMdd.HHmmss";

		public ClearCaseFileInfo(string line) {
			// Trim also strips surrounding tabs before the line is split.
			line = line.Trim();

			string[] fields = line.Split('\t');
			if (fields.Length < 7) {
				_valid = false;
				return;
			}

			_event = fields[0];
			_name = fields[1];
			_version = fields[2];
			_predecessorVersion = fields[3];
			_username = fields[4];
			try {
				// Expects the compact yyyyMMdd.HHmmss form. A field that does not match logs a
				// warning and leaves Timestamp at DateTime.MinValue, which callers should read as
				// unknown.
				_timestamp = DateTime.ParseExact(fields[5], dateTimeFormat2, null);
			} catch(Exception ex) {
				Log.Write(LogLevel.Warning, "Error {0} parsing ClearCase timestamp", ex.ToString());
				_timestamp = DateTime.MinValue;
			}
			_operation = fields[6];

			if (fields.Length > 7) {
				try {
					// Strips parentheses and whitespace from the ends, then splits on commas, so
					// "(L1, L2)" gives "L1" and "L2"; an empty field still adds one empty string.
					string label = fields[7].Trim('(',')', ' ', '\t', '\r', '\n');
					string[] allLabels = label.Split(',');
					for (int i=0; i<allLabels.Length; i++) {
						_labels.Add(allLabels[i].Trim());
					}
				} catch {
				}
			}
		}

		public string Event {
			get { return _event; }
		}

		public string Name {
			get { return _name; }
		}
		
		public string Version {
			get { return _version; }
		}
		
		/// <summary>
		/// Joins name and version, e.g. "a.c" and "\main\2" give "a.c@@\main\2".
		/// </summary>
		public string ExtendedName {
			get { return Name + "@@" + Version; }
		}
		
		public string PredecessorVersion {
			get { return _predecessorVersion; }
			set { _predecessorVersion = value; }
		}
		
		public string Username {
			get { return _username; }
		}
		
		public DateTime Timestamp {
			get { return _timestamp; }
		}
		
		public string Operation {
			get { return _operation; }
		}
		
		public StringCollection Labels {
			get { return _labels; }
		}

		internal bool IsValid {
			get { return _valid; }
		}

		public bool IsZeroVersion {
			get { return ClearCaseAPI.IsZeroVersion(_version); }
		}

		public bool IsCheckedOut {
			get { return ClearCaseAPI.IsCheckedOut(_version); }
		}

		public bool IsBranch {
			get { return _operation == "mkbranch"; }
		}
	
		/// <summary>
		/// True only for these two exact event strings.
		/// </summary>
		public bool IsVersion {
			get {
				return _event == "create version" ||
					_event == "checkout version";
			}
		}

	}
}
