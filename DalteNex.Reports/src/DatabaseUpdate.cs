using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using DalteNex.Data;
using DalteNex.GuiUtil;
using DalteNex.VersionControl;
using DalteNex.Util;

namespace DalteNex.Reports {
	/// <summary>
	/// This class updates the database from version control.
	/// </summary>
	public sealed class DatabaseUpdate {

		#region static methods

		private static int _labelsTableVersion = -1;

		private static string listFilename = "filelist";

		/// <summary>
		/// Updates the database for all configurations.
		/// </summary>
		/// <param name="parent">For progress meter.</param>
		/// <param name="configs"></param>
		public static void Update(Form parent, ReportConfigurationCollection configs, bool showMessages, bool listOnly) {
			if (configs == null || configs.Count == 0) {
				return;
			}

			// The long-running warning is shown only when the most recent scan is over 30 days
			// old.
			if (showMessages &&
				DateTime.UtcNow.Subtract(configs.LastScan).TotalDays > 30 && 
				MessageBox.Show(parent, "WARNING:\n\nThis operation could take many hours to complete if you have lots of data in version control.\n\nYou can reduce this time by specifying more specific paths, a more recent date, or filename filters in the configuration dialog.\n\nSubsequent updates will be relatively fast.", "Warning", MessageBoxButtons.OKCancel) ==
				DialogResult.Cancel) {
				return;
			}

			// count the files updated
			int totalFiles = 0; // not just the files scanned

			ArrayList totalErrors = new ArrayList();
			foreach (ReportConfiguration config in configs) {
				// All configurations share one error list, so the export covers every
				// configuration.
				totalFiles += Update(parent, config, showMessages, listOnly, totalErrors);
				Memory.GarbageCollectAndLogUsage("after config " + config);
			}

			if (showMessages) {
				if (totalErrors.Count > 0) {
					if (PromptMessage.ShowCustom("Errors in Scan", "Export Errors", "{0} out of {1} files had errors.\n\nUse the \"Export\" button below to save these errors to disk.", totalErrors.Count, totalFiles)) {
						string exportFilename = Pickers.SaveFile(parent, "Error Export", "XML", "xml");
						if (exportFilename != null) {
							XmlTextWriter writer = null;

							try {
								writer = new XmlTextWriter(exportFilename, Encoding.UTF8);
								writer.Formatting = Formatting.Indented;
								writer.WriteStartDocument(true);
								writer.WriteStartElement("errors");
								foreach (FileScanError error in totalErrors) {
									writer.WriteStartElement("error");
									writer.WriteAttributeString("path", error.Path);
									writer.WriteString(error.Message);
									writer.WriteEndElement();
								}
								writer.WriteEndElement();
								writer.WriteEndDocument();
							} catch (Exception e) {
								MessageBox.Show(parent, "Had error writing error log:\n\n" + e, "Error Writing Error Log");
							} finally {
								if (writer != null) {
									writer.Close();
								}
							}
						}
					}
				} else {
					MessageBox.Show(parent, String.Format("Database updated successfully.\n\n{0} files needed updating.", totalFiles), "Update Successful");
				}
			}

			Main.Save();
		}

		private class FileScanError {
			public string Path;
			public string Message;
			public Exception Exception;
		}

		/// <summary>
		/// Update the database from source code management based on the given
		/// configuration.
		/// </summary>
		/// <param name="config"></param>
		/// <param name="errors"></param>
		/// <exception cref="Exception"></exception>
		private static int Update(Form parent, ReportConfiguration config, bool showMessages, bool listOnly, ArrayList errors) {
			if (config == null) {
				throw new ApplicationException("No valid configuration");
			}

			if (config.WhyNotReady != null) {
				throw new ApplicationException("Configuration Invalid:\n\n" + config.WhyNotReady);
			}

			config.Install();

			// open the database
			using (DatabaseConnection db = config.CreateDatabaseConnection(false)) {

				IProgressProvider uiProgress = (showMessages ? ProgressDialog.CreateProgressDialog(parent) : null);

				// do a cursory database maintenance
				DatabaseUpdate.PerformDatabaseMaintenance(db, uiProgress);

				/////////////
				// SETUP
				//

				// create the version control provider
				Provider provider = config.Provider;

				// setup the database insertion and report building module
				TableDataCreatorCollection updater = new TableDataCreatorCollection();

				// OnlyCurrent, or a configuration that has never been scanned, always does a full
				// rescan. Line 163 also forces one when FILES or VERSIONS is empty.
				bool isFirstTimeUpdate = config.OnlyCurrent || config.LastScan == DateTime.MinValue;
				DateTime earliest = config.EarliestDate;
				DateTime latest = config.LatestDate;
				DateTime thisScan = DateTime.UtcNow;

				// for inserting users and changes, as placeholders
				object[] moduleKey = new object[2];

				// a list of all the files to scan
				PathListOnDisk allFiles = null;
				bool shownTooManyErrors = !showMessages;

				DalteNex.VersionControl.Change.MaxMessageLength = config.MaxChangeLength;

				if (uiProgress != null) {
					if (config.DatabaseConfig.OdbcDsn.Length > 0) {
						uiProgress.Action = String.Format("Updating {0} From {1}", config.DatabaseConfig.OdbcDsn, config.Provider.Name);
					} else {
						uiProgress.Action = String.Format("Updating From {0}", config.Provider.Name);
					}
				}

				try {
					allFiles = new PathListOnDisk();

					// if the last-scan date is clear, consider this a first-time update
					if (!isFirstTimeUpdate) {
						isFirstTimeUpdate = db.IsTableEmpty("FILES") || db.IsTableEmpty("VERSIONS");
					}

					if (uiProgress != null) {
						if (config.DatabaseConfig.OdbcDsn.Length > 0) {
							uiProgress.Action = String.Format("Updating {0} From {1}", config.DatabaseConfig.OdbcDsn, config.Provider.Name);
						} else {
							uiProgress.Action = String.Format("Updating From {0}", config.Provider.Name);
						}
					}

					//////////////////////////////////////
					// setup all the table updaters:
					//

					// set up the user/author placeholder table
					ITableDataCreator tableUser = db.GetTableUpdater("USERS");
					updater.Add(tableUser);

					// set up the version control file placeholder table
					ITableDataCreator tableFileset = db.GetTableUpdater("FILES");
					updater.Add(tableFileset);

					// set up the change placeholder table
					ITableDataCreator tableChanges = db.GetTableUpdater("CHANGES");
					updater.Add(tableChanges);

					// set up the version placeholder table
					ITableDataCreator tableVersions = db.GetTableUpdater("VERSIONS");
					updater.Add(tableVersions);

					// set up the lines placeholder table
					ITableDataCreator tableLines = db.GetTableUpdater("LOC");
					updater.Add(tableLines);

					// set up the lines of whitespace placeholder table
					ITableDataCreator tableLinesWhitespace = db.GetTableUpdater("WLOC");
					updater.Add(tableLinesWhitespace);

					// set up the lines of source placeholder table
					ITableDataCreator tableLinesSource = db.GetTableUpdater("SLOC");
					updater.Add(tableLinesSource);

					// set up the lines of comments placeholder table
					ITableDataCreator tableLinesComment = db.GetTableUpdater("CLOC");
					updater.Add(tableLinesComment);

					// set up the lines of effectual source column
					ITableDataCreator tableLinesEffectual = db.GetTableUpdater("ELOC");
					updater.Add(tableLinesEffectual);

					// labels
					ITableDataCreator tableLabels = db.GetTableUpdater("LABELS");
					updater.Add(tableLabels);

					// set up the configurations table
					ITableDataCreator tableConfigurations = db.GetTableUpdater("CONFIGURATIONS");
					updater.Add(tableConfigurations);

					// servers
					ITableDataCreator tableServers = db.GetTableUpdater("SERVERS");
					updater.Add(tableServers);
					
					// metadata
					ITableDataCreator tableMetadata = db.GetTableUpdater("METADATA");
					updater.Add(tableMetadata);


					db.TransactionOpen();

					//////////////////////////////////////////////////
					// populate tables that don't change with scan updates
					//

					// versioning
					try {
						// The metadata row is written only once. The cast assumes the provider
						// returns count(*) as a long, and any failure here is ignored.
						object versionObj = db.ExecuteScalar("SELECT count(*) FROM METADATA");
						long count = (long) versionObj;

						if (count == 0) {
							object[] metadataRow = new object[1];
							metadataRow[0] = DatabaseUpdate.modelVersion;
							tableMetadata.CreateRow(metadataRow, false);
						}
					} catch {}

					// servers
					try {
						object serversIdObj = db.ExecuteScalar(String.Format(
							"SELECT count(*) FROM SERVERS WHERE server_id = {0}",
							(int) LicenseCode.CurrentMachineCode));
						long serversId = (long) serversIdObj;

						// The machine code is recorded once per server. Duplicate rows raise an
						// exception that the empty catch then swallows.
						if (serversId == 0) {
							object[] serverRow = new object[2];
							serverRow[0] = (int) LicenseCode.CurrentMachineCode;
							serverRow[1] = Dns.GetHostName();
							tableServers.CreateRow(serverRow, false);
						} else if (serversId > 1) {
							throw new InvalidDataException();
						}
					} catch {}


					// the configuration id
					int config_id;

					// set up the report configurations table
					bool isNewConfigId = true;
					bool hasOldConfigData = true;

					// configuration identifier, used to insert into other tables.
					// save the entire scan options per-addition, and set the date as appropriate
					// but first, see if there's any thing existing

					// when did we last scan data with exactly these bits?
					try {
						object objScalar = db.ExecuteScalar(
							"SELECT config_id FROM CONFIGURATIONS WHERE config_title LIKE " + db.ConvertToSqlConstant(config.Title) +
							" AND config_desc LIKE " + db.ConvertToSqlConstant(config.Description) +
							";");

						// calculate a new id because this configuration is new:
						if (objScalar == null) {
							// The id is derived from the configuration's hash. It can still
							// collide with another configuration's row, which line 342 resolves.
							config_id = config.GetHashCodeWithEverything();
							hasOldConfigData = false;
						} else {
							config_id = Convert.ToInt32(objScalar);
							isNewConfigId = false;
						}
					} catch (NotScalarException) {
						// this error is given when more than one config
						// already exists with the given values. for simplicity,
						// create a new one with these parameters.

						// calculate a new id because this configuration is new:
						config_id = config.GetHashCodeWithEverything();
						int config_id_old = config.GetOldHashCode();

						bool newIdExists = db.DoRowsExist("CONFIGURATIONS", "WHERE config_id='" + config_id.ToString() + "'");
						bool oldIdExists = db.DoRowsExist("CONFIGURATIONS", "WHERE config_id='" + config_id_old.ToString() + "'");

						Log.Trace("config_id={0}, config_id_old={1}, newIdExists={2}, oldIdExists={3}",config_id,config_id_old,newIdExists,oldIdExists);
						if (!newIdExists && oldIdExists != false) {
							config_id = config_id_old;
						} else {
							hasOldConfigData = newIdExists;
						}
					}

					// clean out old files, if we definitely are only going to insert new ones
					// clean it out if we're updating the configuration and we will not
					// preserve old data.
					if (isFirstTimeUpdate && !config.NeverDelete) {
						if (hasOldConfigData) {
							db.TruncateTableWithWhereClause("CONFIGURATIONS", String.Format("WHERE config_id={0}", config_id.ToString()));
							DalteNex.Reports.Main.CleanDatabase(db);
						}
					}

					// make a tuple to put into the next table
					// config can match with NEW id (preferably), or match with OLD id
					object[] tupleConfiguration = new object[] {
																	config_id,
																	config.Title,
																	config.Description,
																	config.Provider.Name,
																	config.Provider.Connection.DisplayString,
																	Parse.Join(config.Paths, ";"),
																	config.InclusiveFileFilter,
																	(config.IncludeBinaryFiles ? "Y" : "N"),
																	Parse.FormatUTCDateTimeForDatabase(config.EarliestDate),
																	Parse.FormatUTCDateTimeForDatabase(thisScan),
																	(int) LicenseCode.CurrentMachineCode
																};

					// possibly solve fundamental configuration key against existing configurations
					//  (with different titles and descriptions)
					if (isNewConfigId) {
						// ConfigRowsMatch always returns false, so an existing row with this id is
						// never treated as the same configuration.
						tupleConfiguration[0] = config_id = db.FixKeyCollision(config_id, "CONFIGURATIONS", "config_id", tupleConfiguration, new DatabaseConnection.RowsMatchDelegate(ConfigRowsMatch));
					}

					// save the data!
					tableConfigurations.CreateRow(tupleConfiguration, true);

					// modify the earliest and last scan dates according to what has been done previously
					// scan files whose names match, but were last updated within our earlist-to-scan date
					if (!isFirstTimeUpdate) {
						// A configuration id with no FILES rows has never been scanned, so it is
						// treated as a first-time update even if other configurations have data.
						isFirstTimeUpdate = !db.DoRowsExist("FILES", "WHERE FILES.config_id = '" + config_id.ToString() + "'");
					}

					// For an incremental scan, start one day before the last scan so that changes
					// near the boundary are picked up again. DoubleCheckLastScan keeps the
					// configured earliest date instead.
					if (!isFirstTimeUpdate && earliest.CompareTo(config.LastScan) < 0) {
						if (config.LastScan != DateTime.MaxValue && !config.DoubleCheckLastScan) {
							earliest = config.LastScan.AddDays(-1);
						}
					}
					Log.Trace("Using " + earliest.ToString() + " as earliest date");

					// ///////////////////////////////////
					// SCAN THE FILESYSTEM
					//
					// This step is necessary because we have to determine if we need
					// to do any work at all before we allocate more or use up any
					// more memory.
					//
					// The database update file query filter lets you specify files
					// that are newer than the last scan. For instance, if a file was
					// copied from one version control thing (such as a local repository) 
					// to another (such as SNV/CVS/SVS), then the dates may not be
					// consistent, and some things may be skipped.
					//
					// Another reason is that if this is a first-time scan, the
					// filename filter can help auto-detect the best programming model
					// to use.
					// ///////////////////////////////////

					Regex[] inclusiveFilters = FileSystem.ParseFilenamePatternList(config.InclusiveFileFilter);
					Regex[] exclusiveFilters = FileSystem.ParseFilenamePatternList(config.ExclusiveFileFilter);

					bool trial = config.License.IsTrial;

					if (uiProgress != null) {
						uiProgress.Activity = "Determining which files need updating...";
						uiProgress.SetNumberOfSteps(trial ? 100 : config.Paths.Count);
						uiProgress.Flush();
					}

					// scan for all the files in the config's root paths
					char origPathSep = (char) 0;
					foreach (string rootPath in config.Paths) {
						IEnumerator rootFileList;
						if (earliest.Equals(DateTime.MinValue) || isFirstTimeUpdate) {
							rootFileList = provider.EnumerateServerPaths(rootPath, true /* recurse */, false /* don't dirs */, true /* look for mixed-case files*/);
						} else {
							rootFileList = provider.EnumerateServerPaths(rootPath, earliest, latest);
						}

						IEnumerator matchedFilenames = new RegexMatchedEnumerator(rootFileList, inclusiveFilters, true);
						IEnumerator filteredFilenames = new RegexMatchedEnumerator(matchedFilenames, exclusiveFilters, false);

						while (filteredFilenames.MoveNext()) {
							string filename = (string) filteredFilenames.Current;

							int fileID = DalteNex.VersionControl.ProviderFile.GetReportID(filename, config_id);
							// any id collision is OK because before the row is inserted, and at various
							// points during the update, the fileids are updated to a never-used value.
							// this can be optimized by putting the FILES table into a temporary
							// place, collect and scan all files, and then fixing all the collisions
							// and inserting into the report db
							fileID = db.FixKeyCollision(fileID, "FILES", "file_id", new object[] { fileID, config_id, filename }, new DatabaseConnection.RowsMatchDelegate(FilesRowsMatch));

							object objLastScan = db.ExecuteScalar("SELECT file_lastscan FROM FILES WHERE file_id=" + fileID.ToString());
							try {
								// A file with no FILES row yields a null or DBNull value, and the
								// cast throws. The empty catch means such a file is simply kept.
								DateTime lastScan = (DateTime) objLastScan;
								if (lastScan.CompareTo(latest) > 0 /* we're supposed to stop */) {
									Log.Trace("Skipping {0}, last updated {1}", filename, Parse.FormatDateForUser((DateTime) objLastScan));
									continue;
								}
							} catch {
							}

							Log.Write(LogLevel.Pedantic, "will report on: {0}", filename);

							// Save off the original path separator: '/', or '\'
							// All other code must use '/'.
							if (origPathSep == (char) 0) {
								// The first listed path decides the separator. The list stores
								// '/', and line 501 restores the original separator before paths
								// go back to the provider.
								origPathSep = (filename.IndexOf('\\') >= 0 ? '\\' : '/');
							}

							allFiles.AddFile(filename);

							// only need a few versions for trial
							if (config.License.IsTrial && allFiles.NumFiles >= 100) {
								break;
							}

							if (uiProgress != null && allFiles.NumFiles % 23 == 0) {
								uiProgress.Activity = String.Format("Determining which files need updating...\n{0} so far", allFiles.NumFiles);
							}

							if (allFiles.NumFiles % 262144 == 0) {
								Memory.GarbageCollectAndLogUsage("after enumerating " + allFiles.NumFiles.ToString() + " files");
							}
						}

						if (uiProgress != null) {
							uiProgress.Activity = String.Format("Determining which files need updating...\n{0} so far", allFiles.NumFiles);
							uiProgress.CompleteSteps(1);
						}

						Memory.GarbageCollectAndLogUsage("after enumerating files in " + rootPath);
					} // foreach (string rootPath in config.Paths) {

					// part of diagnostics
					if (listOnly) {
						// Diagnostics only: the list is written to a file, and no rows are
						// inserted or dates changed, though the configuration row created above
						// has not been committed and is rolled back in the finally block. The file
						// name has separators and spaces removed from the title, plus a tick count
						// so that it is unique.
						Log.Write(LogLevel.Corporate, "List of files to scan saved to " + allFiles.Save(listFilename + config.Title.Replace("/", "").Replace("\\", "").Replace(" ", "") + DateTime.Now.Ticks + ".txt"));
						return 0;
					}

					// don't record this as an update, in case we crash:
					config.LastScan = DateTime.MaxValue;
					
					// ok, we know that all file enumeration is complete, don't checkpoint
					// for awhile.
					Main.Save();

					// now we know whether we have an alert dialog to show,
					// give the user an estimated time because it may take a long time
					if (uiProgress != null) {
						uiProgress.SetNumberOfSteps(allFiles.NumFiles);
						uiProgress.StartEstimationTimer();
					}

					// INSERT SERVER FILES INTO DATABASE
					int workedFiles = 0;
					// while deep commands are running, and stay null until too many file
					// system errors occur
					string memoryFriendlyPath = null;


					foreach (string filename in allFiles) {
						// don't repeat a step if came-back-to due to an out-of-memory error
						bool passedOutOfMemoryThreshold = false;

						bool fileDone = false;
						int attempts = 0;
						ProviderFile file = null;
						ProviderFileVersionCollectionReadOnly versionRange = null;
						string printableFilename = null;

						try {
							// Each file gets up to three attempts. passedOutOfMemoryThreshold
							// stops a retry from bumping workedFiles and progress a second time.
							while (!fileDone && attempts < 3) {
								try {

									if (!passedOutOfMemoryThreshold) {
										printableFilename = filename;

										if (origPathSep != '/') {
											printableFilename = printableFilename.Replace('/', origPathSep);
										}

										workedFiles++;

										if (uiProgress != null) {
											uiProgress.CompleteSteps(1);
											uiProgress.Activity = String.Format(trial ?
												"Scanning file {0} of {1} in trial version\n{2}" :
												"Scanning file {0} of {1}\n{2}", workedFiles, allFiles.NumFiles, printableFilename);
											uiProgress.Flush();
										}
										passedOutOfMemoryThreshold = true;
									}

									// don't re-load the cache if it's not necessary
									if (((DalteNexServer) Product.Current).ScarceMemoryMode && memoryFriendlyPath != null && FileSystem.GetParentPath(printableFilename) != memoryFriendlyPath) {
										((DalteNexServer) Product.Current).ScarceMemoryMode = false;
										memoryFriendlyPath = null;
										
										// partially for debugging purposes, but mostly to reduce
										// effect of scarce memory mode -- don't use up fixed amounts
										// of memory.
										Provider.ClearAllProviderFileCaches();
									}


									// -----
									Log.Write(LogLevel.Pedantic, "Examining {1}/{2}: {0}", printableFilename, workedFiles, allFiles.NumFiles);

									// load: fill-out all the blanks for the file

									file = provider.GetServerFile(printableFilename, null);
									if (file == null) {
										fileDone = true;
										continue;
									}

									// set the ID's, names, and numbers
									object[] tupleFileset = file.GetReportData(config_id);
									int fileset_id = db.FixKeyCollision((int) tupleFileset[0], "FILES", "file_id", tupleFileset, new DatabaseConnection.RowsMatchDelegate(FilesRowsMatch));

									// Possibly modify the update range to encompass everything worth scanning.
									DateTime fileEarliest;
									object objLastScan = db.ExecuteScalar("SELECT file_lastscan FROM FILES WHERE file_id=" + fileset_id.ToString());
									try {
										// If the file has never been scanned, or the value does
										// not parse, the configured earliest date is used. A
										// last-scan date earlier than that is also clamped up to
										// it.
										fileEarliest = DateTime.Parse(objLastScan.ToString());
									} catch {
										fileEarliest = earliest;
									}
									if (fileEarliest.CompareTo(earliest) < 0) {
										fileEarliest = earliest;
									}

									// realize versions
									try {
										if (!config.IncludeBinaryFiles && !file.IsTextual) {
											Log.Trace("Skipping this binary file");
											fileDone = true;
											continue;
										}
									} catch (Exception e) {
										Log.Write(LogLevel.Info, "Error accessing file data to determine if binary: {0}\nskipping this file", e);
										fileDone = true;
										continue;
									}
									
									// does it even have any previous content?
									if (file.Versions == null || file.Versions.Count == 0) {
										Log.Write(LogLevel.Pedantic, "\tno versions to load: versions={0}", (file.Versions != null ? file.Versions.Count.ToString() : "[null]"));
										fileDone = true;
										continue;
									}

									
									// -----
									Log.Write(LogLevel.Pedantic, "\tloading versions");

									/////////////////////////
									// PROCESS LAST VERSION ON HEAD IN PROVIDERFILE
									  
									// always store the very first version in the database for this
									// configuration, so the next scan can use it as a basis for
									// diff-ing (otherwise some statistics cannot be calculated;
									// therefore delta scanning becomes approximately meaningless).
									//
									// We need to do this before dealing with "OnlyCurrent" == true.

									// get the first (head) version
									int head_version_id = 0;
									ProviderFileVersion oldHeadVersion = file.Versions.GetHead();

									int versionColumns = 7;
									object[] tupleOldHeadVersion = new Object[versionColumns];
									if (oldHeadVersion != null) {
										// set the head version ID
										tupleOldHeadVersion[0] = oldHeadVersion.GetHashCode();
										tupleOldHeadVersion[1] = fileset_id;
										tupleOldHeadVersion[2] = null; // we don't have the change row ID yet.
										tupleOldHeadVersion[3] = oldHeadVersion.VersionNumber.FullName;
										// version_seq is counted from the oldest version: count -
										// index, so with 5 versions the head at index 0 gets 5.
										// That is why VersionsRowsMatch ignores it.
										tupleOldHeadVersion[4] = file.Versions.Count - file.Versions.IndexOf(oldHeadVersion);
										tupleOldHeadVersion[5] = oldHeadVersion.VersionType.ToString().ToLower();

										// possibly solve fundamental version key against existing versions from
										// previous scans.
										// version_id is very likely to have to change:
										head_version_id = db.FixKeyCollision((int) tupleOldHeadVersion[0], "VERSIONS", "version_id", tupleOldHeadVersion, new DatabaseConnection.RowsMatchDelegate(VersionsRowsMatch));
									}

									/////////////////////////
									// PROCESS THE VERSIONS IN RANGE
									  

									// copy versions in the range into local memory -- now we know that
									// we have something to do.
									// this line may throw an out-of-memory exception
									//
									// NOTE: we store one version earlier to do previous-relative
									// stat calculations.
									try {
										if (config.OnlyCurrent) {
											versionRange = new ProviderFileVersionCollectionReadOnly(file.Versions.GetHead());
										} else {
											versionRange = file.Versions.GetRangePlusOneEarly(fileEarliest, latest);
										}
									} catch (Exception e) {
										Log.Write(LogLevel.Error, "Error loading version range: {0}", e);
										fileDone = true;
										continue;
									}

									Log.Write(LogLevel.Pedantic, "\tupdating {0} versions", (versionRange != null ? versionRange.Count : -1));
									// OnlyCurrent can yield an empty range if the head is null. In
									// that case only the file row is written.
									if (versionRange.Count > 0) {
										file.LoadDifferences(versionRange, null);
										Log.Trace("\tdifferences loaded");

										if (config.WantLabels) {
											file.LoadLabels(null);
											Log.Write(LogLevel.Pedantic, "\tlabels loaded");
										}

										// always store the first version of a new-as-of-today
										// scan, because it provides the basis for all future
										// changes (differences).
										int oldVersionsStart = versionRange.Count;

										// reuse version data from the previous scan:
										if (isFirstTimeUpdate) {
											// On a first-time update, the extra early version is
											// still stored unless it lies before fileEarliest.
											// This gives later scans a stored basis for diffs.
											if (oldVersionsStart > 1) {
												// check the oldest version in the chain to see if it was already scanned:
												DateTime oldestScanned = versionRange[0].Change.TimeStampGmt;
												if (oldestScanned.CompareTo(fileEarliest) < 0) {
													oldVersionsStart--;
												}
											}
										} else if (config.OnlyCurrent) {
											// OnlyCurrent keeps just the head version that was
											// loaded into the range.
											oldVersionsStart = 1;
										} else if (!config.WantLabels) {
											DateTime oldestScanned = versionRange[versionRange.Count - 1].Change.TimeStampGmt;
											if (oldestScanned.CompareTo(fileEarliest) < 0) {
												oldVersionsStart--;
											}
										}
										Log.Write(LogLevel.Pedantic, "\tcollect statistics: {0}", oldVersionsStart);

										int statOffset = 7; // increment this when more stat collections are added
										int firstStatColumn = 1;
										object[] tupleChange;
										object[] tupleVersion = new Object[versionColumns];
										object[] insertTotal = new Object[statOffset];
										object[] insertWhitespace = new Object[statOffset];
										object[] insertComment = new Object[statOffset];
										object[] insertSource = new Object[statOffset];
										object[] insertEffectual = new Object[statOffset];

										// go from oldest to newest, and collect stats along the way.
										// not backwards because we don't know the previous (partial) sums
										while (oldVersionsStart-- != 0) {
											ProviderFileVersion thisVersion = versionRange[oldVersionsStart];
											ProviderFileVersion prevVersion = (oldVersionsStart + 1) < versionRange.Count ? versionRange[oldVersionsStart + 1] : null;

											tupleChange = new Object[] {0};

											// --------------------
											// INCLUDE CHANGE DATA
											//
											if (!config.OnlyCurrent) {
												tupleChange = thisVersion.Change.GetReportData(config_id);

												// should we keep the change IDs
												if (!provider.IProvider.changeIDsAreMeaningful) {
													// Change ids that the provider marks as not
													// meaningful are stored as 0, so they do not
													// distinguish rows.
													tupleChange[2] = 0;
												}

												// set the change ID,
												tupleChange[0] = db.FixKeyCollision((int) tupleChange[0], "CHANGES", "change_id", tupleChange, new DatabaseConnection.RowsMatchDelegate(ChangesRowsMatch));

												// create a change row
												tableChanges.CreateRow(tupleChange, true);
											}

											// -----
											tupleVersion[0] = thisVersion.GetHashCode();
											tupleVersion[1] = fileset_id;
											tupleVersion[2] = (config.OnlyCurrent ? null : tupleChange[0]);
											tupleVersion[3] = thisVersion.VersionNumber.FullName;
											tupleVersion[4] = file.Versions.Count - file.Versions.IndexOf(thisVersion);
											tupleVersion[5] = thisVersion.VersionType.ToString().ToLower();
											tupleVersion[6] = config_id;

											// fix key collision before inserting the version
											tupleVersion[0] = db.FixKeyCollision((int) tupleVersion[0], "VERSIONS", "version_id", tupleVersion, new DatabaseConnection.RowsMatchDelegate(VersionsRowsMatch));

											// NOTE: any and all previous uses of this version_id are now invalid
											tableVersions.CreateRow(tupleVersion, true);

											// is this the head version?
											if (thisVersion == oldHeadVersion) {
												head_version_id = (int) tupleVersion[0];
											}

											// ---------------------
											// INCLUDE LINE MEASUREMENTS
											//
											insertTotal[0] = insertWhitespace[0] = insertComment[0] = insertSource[0] = insertEffectual[0] = tupleVersion[0];
											LoadLinesData(firstStatColumn, thisVersion, prevVersion, insertTotal, insertWhitespace, insertComment, insertSource, insertEffectual);
											
											// insert line statistics into database
											tableLines.CreateRow(insertTotal, true);
											tableLinesWhitespace.CreateRow(insertWhitespace, true);
											tableLinesComment.CreateRow(insertComment, true);
											tableLinesSource.CreateRow(insertSource, true);
											tableLinesEffectual.CreateRow(insertEffectual, true);


											// insert the modifier as a "user"
											moduleKey[1] = thisVersion.Change.Author;
											// User ids are the hash of the lower-cased author
											// name. Because UsersRowsMatch compares names
											// case-sensitively, differently-cased names can end up
											// under separate ids.
											moduleKey[0] = thisVersion.Change.Author.ToLower().GetHashCode();
											moduleKey[0] = db.FixKeyCollision((int) moduleKey[0], "USERS", "user_id", moduleKey, new DatabaseConnection.RowsMatchDelegate(UsersRowsMatch));
											tableUser.CreateRow(moduleKey, true);

											// maybe skip the label section
											bool doLabels = config.WantLabels && !config.OnlyCurrent;
											// Labels on versions older than the scan start are
											// skipped, because those versions were handled by an
											// earlier scan.
											if (doLabels && !earliest.Equals(DateTime.MinValue) && earliest.CompareTo(thisVersion.Change.TimeStampGmt) > 0) {
												Log.Trace(String.Format("Ignoring labels on version {0} ({1})", thisVersion.VersionNumber.ToString(), thisVersion.Change.TimeStampGmt));
												doLabels = false;
											}

											// -----------------
											// INCLUDE VERSION LABELS
											//
											if (doLabels) {
												UpdateVersionLabels(thisVersion, tupleVersion, db, tableLabels);
											}
										} // WHILE(valid previous version)
									} // IF: we have some version to do somethingly with

									// store the latest version id
									tupleFileset = file.GetReportData(config_id);
									tupleFileset[0] = fileset_id;
									// Column 4 of the file row holds the head version id. It is
									// updated at line 719 when the head itself is rewritten with a
									// possibly different key.
									tupleFileset[4] = head_version_id;

									tableFileset.CreateRow(tupleFileset, true);

									fileDone = true; // get out of the while loop
								} catch (Exception e) {
									// avoid possible eventual deadlock when there is no disk space left
									try {
										if (e is OutOfMemoryException) {
											Memory.GarbageCollectAndLogUsage("just had OutOfMemoryException for " + printableFilename);
											((DalteNexServer) Product.Current).ScarceMemoryMode = true;

											if (file != null) {
												file.ClearContentCaches();
											}
											file = null;
											versionRange = null;
											Provider.ClearAllProviderFileCaches();
											memoryFriendlyPath = FileSystem.GetParentPath(printableFilename);

											Memory.GarbageCollectAndLogUsage("after post-exception clean-up for " + printableFilename);
										}
									} catch {}

									// loop again, not sure if we should
									attempts++;
									// The error is recorded only after the third failure, so one
									// bad file adds exactly one entry.
									if (attempts >= 3) {
										FileScanError error = new FileScanError();
										error.Exception = e;
										error.Message = e.Message;
										error.Path = printableFilename;
										Log.Write(LogLevel.Error, "File Error: {1}: {0}", error.Path, error.Exception);
										errors.Add(error);

										// After more than 20 files, if over a third of them have
										// failed, the user is asked once whether to go on.
										// Answering No throws and aborts the whole configuration.
										if (!shownTooManyErrors && workedFiles > 20 && errors.Count > (workedFiles / 3)) {
											if (MessageBox.Show(parent, "This configuration, " + config.Title + " -- " + config.Description + ", has had " + errors.Count.ToString() + " file errors, out of " + workedFiles.ToString() + " files.\nThe most recent error was: " + error.Message + "\n\nDo you want to continue anyway?", "Warning", MessageBoxButtons.YesNo) == DialogResult.No) {
												throw new ApplicationException(String.Format("Too many errors; stopping the scan.\n\nLatest error:\n\n{0}: {1}", error.Path, error.Message));
											}

											shownTooManyErrors = true;
										}
									}
								}
							}
						} catch (Exception e) {
							// An OutOfMemoryException that escapes the retry loop is swallowed,
							// and the scan moves on to the next file. Any other exception aborts
							// the scan.
							if (!(e is OutOfMemoryException)) {
								throw;
							}
						} finally {
							try {
								// -----
								Log.Write(LogLevel.Pedantic, "\tfinish file");

								// clear out file caches (maybe)
								if (file != null) {
									file.ClearContentCaches();
								}

								// don't write all the tables piecemeal
								FlushTablesInTransaction(db, updater, uiProgress);

								// A full collection with logging runs every 64 files. In between,
								// a plain collection frees the previous file's content.
								if (workedFiles % 64 == 0) {
									Memory.GarbageCollectAndLogUsage("after mining " + workedFiles.ToString() + " files");
								} else {
									// trigger the second-level cache to shrink a little
									// regardless it will need to go to server for every new request,
									// so it really makes sense to collect when there is no new content
									GC.Collect();
									GC.WaitForPendingFinalizers();
								}
							} catch (Exception e) {
								if (!(e is OutOfMemoryException)) {
									throw;
								}
							}

						}
					} // foreach filename in allfiles

					// done with the data, so let it all go
					Log.Write(LogLevel.Pedantic, "final table flush");
					MergeTempTablesInTransaction(db, updater, uiProgress);

					// commit all the data, so that the application can rely on seeing it in the next step
					db.TransactionCommit();

					// create baselines
					if (!config.OnlyCurrent && config.BaselinePeriod != ReportConfiguration.BaselineInterval.None) {
						CreateBaselines(db, config.BaselinePeriod, config_id, config.EarliestDate, latest, uiProgress);
					}

					// optimize the tables if they've had a lot of activity
					if (allFiles.NumFiles > 0) {
						if (uiProgress != null) {
							uiProgress.Activity = "Optimizing database tables...";
						}
						Log.Write(LogLevel.Pedantic, "optimize tables");
						db.Optimize();
					}

					// flush the optimization work done
					db.TransactionCommit();

					// release all the held on tables
					Provider.ClearAllProviderFileCaches();
				} finally {
					if (uiProgress != null) {
						uiProgress.Finished();
					}

					// updater must be released
					if (updater != null) {
						updater.Dispose();
					}

					// allFiles must be released
					if (allFiles != null) {
						allFiles.Dispose();
					}

					// This runs after the commits on success. It also discards any uncommitted
					// work when an exception escapes.
					db.TransactionRollback();
				}

				// record this scan in the config 
				// but the user must save, later
				Log.Write(LogLevel.Pedantic, "update report configuration");
				// This is only reached once the try block completes, so a failed or abandoned scan
				// leaves LastScan at MaxValue. The caller must save the configuration for this
				// value to persist.
				config.LastScan = thisScan;
				return allFiles.NumFiles;
			} // using (DatabaseConnection db = ...
		}

		/// <summary>
		/// This method adds a couple tables if necessary, and adds indices where possible.
		///
		/// This is advantageous before updating the database because the update process
		/// is the only time the difference table data is ever written.
		/// </summary>
		/// <param name="db"></param>
		private static void PerformDatabaseMaintenance(DatabaseConnection db, IProgressProvider progress) {
			if (progress != null) {
				progress.Action = "Doing routine database maintenance...this may take some time";
			}

			// create the catalog tables
			bool didHaveMetadataTable = false;
			bool didHaveConfigTable = false;
			try {
				db.IsTableEmpty("METADATA");
				didHaveMetadataTable = true;
			} catch {}
			
			try {
				db.IsTableEmpty("CONFIGURATIONS");
				didHaveConfigTable = true;
			} catch {}

			if (!didHaveMetadataTable) {
				// create a catalog of each server, and model version
				db.CreateTables("CREATE TABLE SERVERS ( server_id int PRIMARY KEY, server_hostname varchar(32) NOT NULL )");
				db.CreateTables("CREATE TABLE METADATA ( model_version int NOT NULL )");

				// modify some tables
				if (didHaveConfigTable) {
					db.AlterTables("ALTER TABLE CONFIGURATIONS ADD server_id int");
					db.AlterTables("ALTER TABLE VERSIONS ADD config_id int");
				}
			}
			
			int attempt;

			// rebuild other indices
			for (attempt = 0; attempt < 3; attempt++) {
				try {
					db.CreateIndex("FILES", "config_id", "index_files_config_id");
				} catch {
					continue;
				}
				break;
			}
			
			for (attempt = 0; attempt < 3; attempt++) {
				try {
					db.CreateIndex("CHANGES", "change_date", "index_changes_change_date");
				} catch {
					continue;
				}
				break;
			}
		}

		/// <summary>
		/// This is cached for the whole process. A LABELS table with at least four columns is the
		/// newer layout, which has a version column; the first database checked decides the value
		/// for all later configurations.
		/// </summary>
		private static int LabelsTableVersion(DatabaseConnection db) {
			if (_labelsTableVersion == -1) {
				_labelsTableVersion = 1;

				DataTable schema = db.LoadTableSchema("LABELS");
				if (schema != null && schema.Columns.Count >= 4) {
					_labelsTableVersion = 2;
				}
			}

			return _labelsTableVersion;
		}

		private static void UpdateVersionLabels(ProviderFileVersion version, object[] versionRow, DatabaseConnection db, ITableDataCreator tableLabels) {
			if (LabelsTableVersion(db) == 2) {
				foreach (string label in version.Labels) {
					Log.Write(LogLevel.Pedantic, "Found label: {0} on {1} on {2}", label, version.VersionNumber.Name, version.Change.TimeStampGmt);
					object[] labelRow = new Object[4];
					// The label id combines the label's hash with the file id, so the same label
					// on different files gets different keys. Remaining clashes are resolved by
					// FixKeyCollision.
					labelRow[0] = label.GetHashCode() ^ versionRow[1].GetHashCode();
					labelRow[1] = label;
					labelRow[2] = versionRow[1];
					// versionRow[4] is the version sequence number; LabelsRowsMatch allows a
					// difference of up to 10 in it.
					labelRow[3] = versionRow[4];

					// possibly solve fundamental label key against existing labels from
					// previous scans:
					labelRow[0] = db.FixKeyCollision((int) labelRow[0], "LABELS", "label_id", labelRow, new DatabaseConnection.RowsMatchDelegate(LabelsRowsMatch));
					tableLabels.CreateRow(labelRow, true);
				}
			} else {
				Log.Write(LogLevel.Pedantic, "Old-style LABELS table format; cannot record label data");
			}
		}

		public static int modelVersion = 2;


		////////////
		// ROW MATCHING DELEGATE OBJECTS
		// These tell the SQL insertion batcher wether two
		// rows are likely the same thing, in the dimension
		// of collision resolution ordinarily.
		// the reason these are complicated is that we are allowing
		// merges from multiple source code databases that
		// may be messy.
		//

		private static bool ConfigRowsMatch(object[] existing, object[] proposed) {
			// since machines are entered into the configurations table by their
			// absolute ID, then two configurations do not conflict because
			// they are each unique machines.
			// similarly, the creation date is not considered a factor, and
			// any difference in time signifies a different database.
			return false;
		}

		private static bool FilesRowsMatch(object[] existing, object[] proposed) {
			// if the paths are close to the sample, then replace
			return FileSystem.DoPathsMatch(existing[2].ToString(), proposed[2].ToString())
				&& Parse.AreIntsClose((int) existing[1], (int) proposed[1], 20);
		}

		private static bool ChangesRowsMatch(object[] existing, object[] proposed) {
			// Two change rows are the same change when they are under 500 seconds apart, by the
			// same author ignoring case, and their messages share the first 40 characters (after
			// leading whitespace is trimmed), ignoring case.
			TimeSpan diffDate = DateTime.Parse(existing[3].ToString()).Subtract(DateTime.Parse(proposed[3].ToString())).Duration();
			string existingAuthor = existing[4].ToString().Trim();
			string proposedAuthor = proposed[4].ToString().Trim();
			string existingMessage = existing[5].ToString().TrimStart();
			existingMessage = existingMessage.Length < 40 ? existingMessage : existingMessage.Substring(0, 40);
			string proposedMessage = proposed[5].ToString().TrimStart();
			proposedMessage = proposedMessage.Length < 40 ? proposedMessage : proposedMessage.Substring(0, 40);

			return diffDate.TotalSeconds < 500
				&& string.Compare(existingAuthor, proposedAuthor, true) == 0
				&& string.Compare(existingMessage, proposedMessage, true) == 0;
		}

		private static bool VersionsRowsMatch(object[] existing, object[] proposed) {
			// NOTE: the version number changes as new versions are added (number-of-versions - index-of-same)
			return string.Compare(existing[3].ToString().Trim(), proposed[3].ToString().Trim()) == 0
				&& string.Compare(existing[5].ToString(), proposed[5].ToString()) == 0;
		}

		private static bool UsersRowsMatch(object[] existing, object[] proposed) {
			return string.Compare(existing[1].ToString().Trim(), proposed[1].ToString().Trim()) == 0;
		}

		private static bool LabelsRowsMatch(object[] existing, object[] proposed) {
			return string.Compare(existing[1].ToString().Trim(), proposed[1].ToString().Trim()) == 0
				&& Parse.AreIntsClose((int) existing[2], (int) proposed[2], 20)
				&& Parse.AreIntsClose((int) existing[3], (int) proposed[3], 10 /*revisions*/);
		}

		/////////////
		// FLUSHING METHODS

		// do a partial insertion from time to time
		private static void FlushTablesInTransaction(DatabaseConnection db, TableDataCreatorCollection tables, IProgressProvider progress) {
			// an idle database insertion here is a waste of time
			if (!tables.ShouldFlushAny) {
				return;
			}

			// commit some 
			db.TransactionOpen();
			try {
				tables.FlushAll();
				db.TransactionCommit();
			} catch {
				db.TransactionRollback();
				throw;
			}
		}

		private static void MergeTempTablesInTransaction(DatabaseConnection db, TableDataCreatorCollection tables, IProgressProvider progress) {
			db.TransactionOpen();
			try {
				tables.MergeAll();
				db.TransactionCommit();
			} catch {
				db.TransactionRollback();
				throw;
			}
		}

		////////////
		// DATAROW FACTORY

		// row tuple insertion for the "stats of versions" table
		private static void LoadLinesData(int statOffset, ProviderFileVersion version, ProviderFileVersion prevVersion, object[] linesRowTotal, object[] linesRowWhitespace, object[] linesRowComment, object[] linesRowSource, object[] linesRowEffectual) {
			// The statistics columns start at statOffset, which the caller passes as 1 so that
			// column 0 holds the version id. Index offsets 0 to 5 give lines, added, removed,
			// changed, net and gross, so the highest column written is statOffset + 5.
			int columnIndex = statOffset;
			int columnTotalAddCountAdded = statOffset + 1;
			int columnTotalAddCountRemoved = statOffset + 2;
			int columnTotalAddCountChanged = statOffset + 3;
			int columnTotalAddCountNet = statOffset + 4;
			int columnTotalAddCountGross = statOffset + 5;

			IFileType.LineType[] thisLineTypes = version.LineTypes;
			IFileType.LineType[] prevLineTypes = (prevVersion == null ? null : prevVersion.LineTypes);

			// what happened with this version?
			linesRowTotal[columnIndex] = version.Lines;
			linesRowWhitespace[columnIndex] = version.LinesWhitespace;
			linesRowComment[columnIndex] = version.LinesCommented;
			linesRowSource[columnIndex] = version.LinesSource;
			// Effectual lines are source lines minus non-effectual ones.
			linesRowEffectual[columnIndex] = version.LinesSource - version.LinesNonEffectual;

			IFileType.LineTypeCounter statAdd = new IFileType.LineTypeCounter();
			IFileType.LineTypeCounter statDel = new IFileType.LineTypeCounter();
			IFileType.LineTypeCounter statChange = new IFileType.LineTypeCounter();

			// keep a running sum of the add and delete components of changes
			if (version.Diffs != null && version.Diffs.Count > 0) {

				// differences without a previous version are unexpected
				if (prevVersion == null) {
					Log.Write(LogLevel.Warning, "have differences but no previous version!");
				}
				
				foreach (LineDiff diff in version.Diffs) {
					IFileType.LineTypeCounter lineStatAdd = new IFileType.LineTypeCounter();
					IFileType.LineTypeCounter lineStatDel = new IFileType.LineTypeCounter();

					// Diff line starts are 1-based while the line-type arrays are 0-based, hence
					// the - 1.
					lineStatAdd.Accumulate(thisLineTypes, diff.newLineStart - 1, diff.NumAdded);
					if (prevLineTypes != null) {
						lineStatDel.Accumulate(prevLineTypes, diff.oldLineStart - 1, diff.NumRemoved);
					}

					if (prevLineTypes != null && diff.IsChange) {
						// A changed hunk counts min(added, removed) per line type as changed
						// lines. For example, 5 added and 2 removed comment lines give 2 changed
						// comment lines.
						statChange.AccumulateMin(lineStatAdd, lineStatDel);
					}

					statAdd.AccumulateAdd(lineStatAdd);
					statDel.AccumulateAdd(lineStatDel);
				}
			} else if (prevVersion == null) {
				// if there are no diffs, then check if we have any yet (if not, force add statistics on every line)
				statAdd.Accumulate(thisLineTypes);
			}

			// section: lines added + section: lines removed = section: lines delta (positive direction is of course write on disk)
			linesRowTotal[columnTotalAddCountAdded] = statAdd.LineCount;
			linesRowWhitespace[columnTotalAddCountAdded] = statAdd.WhitespaceCount;
			linesRowComment[columnTotalAddCountAdded] = statAdd.CommentCount;
			linesRowSource[columnTotalAddCountAdded] = statAdd.SourceCount;
			linesRowEffectual[columnTotalAddCountAdded] = statAdd.EffectiveSourceCount;

			linesRowTotal[columnTotalAddCountRemoved] = statDel.LineCount;
			linesRowWhitespace[columnTotalAddCountRemoved] = statDel.WhitespaceCount;
			linesRowComment[columnTotalAddCountRemoved] = statDel.CommentCount;
			linesRowSource[columnTotalAddCountRemoved] = statDel.SourceCount;
			linesRowEffectual[columnTotalAddCountRemoved] = statDel.EffectiveSourceCount;

			linesRowTotal[columnTotalAddCountChanged] = statChange.LineCount;
			linesRowWhitespace[columnTotalAddCountChanged] = statChange.WhitespaceCount;
			linesRowComment[columnTotalAddCountChanged] = statChange.CommentCount;
			linesRowSource[columnTotalAddCountChanged] = statChange.SourceCount;
			linesRowEffectual[columnTotalAddCountChanged] = statChange.EffectiveSourceCount;

			linesRowTotal[columnTotalAddCountNet] = statAdd.LineCount - statDel.LineCount;
			linesRowWhitespace[columnTotalAddCountNet] = statAdd.WhitespaceCount - statDel.WhitespaceCount;
			linesRowComment[columnTotalAddCountNet] = statAdd.CommentCount - statDel.CommentCount;
			linesRowSource[columnTotalAddCountNet] = statAdd.SourceCount - statDel.SourceCount;
			linesRowEffectual[columnTotalAddCountNet] = statAdd.EffectiveSourceCount - statDel.EffectiveSourceCount;

			// Gross counts a changed line once rather than twice. It is added + removed - changed:
			// for example 10 added, 4 removed and 3 changed gives 11.
			linesRowTotal[columnTotalAddCountGross] = statAdd.LineCount + statDel.LineCount - statChange.LineCount;
			linesRowWhitespace[columnTotalAddCountGross] = statAdd.WhitespaceCount + statDel.WhitespaceCount - statChange.WhitespaceCount;
			linesRowComment[columnTotalAddCountGross] = statAdd.CommentCount + statDel.CommentCount - statChange.CommentCount;
			linesRowSource[columnTotalAddCountGross] = statAdd.SourceCount + statDel.SourceCount - statChange.SourceCount;
			linesRowEffectual[columnTotalAddCountGross] = statAdd.EffectiveSourceCount + statDel.EffectiveSourceCount - statChange.EffectiveSourceCount;
		}

		private static void CreateBaselines(DatabaseConnection db, ReportConfiguration.BaselineInterval interval, int config_id, DateTime configEarliestDate, DateTime latestDate, IProgressProvider progress) {
			// Baselines for this configuration are always rebuilt from scratch.
			db.TruncateTableWithWhereClause("BASELINES", "WHERE file_id IN (SELECT file_id FROM files WHERE config_id = " + config_id.ToString() + ")");

			// Baseline failures are only logged, so the scan data committed earlier remains in
			// place.
			try {
				if (interval != ReportConfiguration.BaselineInterval.None) {
					string fromWhereVersionChangeFile = "FROM changes,versions,files WHERE changes.change_id=versions.change_id AND versions.file_id=files.file_id AND files.config_id=" + config_id.ToString();

					// get the earliest date
					DateTime earliest;
					try {
						earliest = DateTime.Parse((db.ExecuteScalar("SELECT MIN( changes.change_date ) " + fromWhereVersionChangeFile)).ToString());
					} catch (FormatException) {
						// ignore bad dates and go with what's in the config
						earliest = configEarliestDate;
					}

					// The first baseline is never earlier than the configured earliest date, even
					// if older changes exist.
					if (earliest < configEarliestDate) {
						earliest = configEarliestDate;
					}

					// include all
					if (latestDate >= DateTime.UtcNow.AddYears(500)) {
						latestDate = DateTime.UtcNow;
					}

					// UTC
					Log.Write(LogLevel.Info, "baseline: records from {0} to {1}", earliest, latestDate);

					// quantize
					switch (interval) {
					case ReportConfiguration.BaselineInterval.Day:
						// modify dates
						earliest = earliest.Date;
						latestDate = latestDate.Date;
						break;

					case ReportConfiguration.BaselineInterval.Week:
						// modify dates
						earliest = earliest.Date.AddDays(-(int) earliest.DayOfWeek);
						latestDate = latestDate.Date.AddDays(-(int) latestDate.DayOfWeek);
						break;

					case ReportConfiguration.BaselineInterval.Month:
						// modify dates
						earliest = earliest.Date.AddDays(-(earliest.Day - 1));
						latestDate = latestDate.Date.AddDays(-(latestDate.Day - 1));
						break;
					}

					Log.Write(LogLevel.Info, "baseline: quantized by {2}; records from {0} to {1}", earliest, latestDate, interval);

					// multiple steps
					for (DateTime step = earliest; step.CompareTo(latestDate) <= 0;) {
						if (progress != null) {
							progress.Activity = "Creating baseline data for " + step.ToShortDateString() + "...";
							progress.Flush();
						}

						// set it manually
						db.ExecuteStatement(
							String.Format("INSERT INTO baselines SELECT '{0}', versions.file_id, MAX(versions.version_seq) FROM versions,changes WHERE changes.change_date<'{0}' AND versions.change_id=changes.change_id AND versions.file_id IN (SELECT file_id FROM files WHERE config_id={1}) GROUP BY versions.file_id", 
							Parse.FormatUTCDateTimeForDatabase(step),
							config_id.ToString()));
						
						// quantize
						switch (interval) {
						case ReportConfiguration.BaselineInterval.Day:
							step = step.AddDays(1);
							break;

						case ReportConfiguration.BaselineInterval.Week:
							step = step.AddDays(7);
							break;

						case ReportConfiguration.BaselineInterval.Month:
							step = step.AddMonths(1);
							break;
						}
					}
				}
			} catch (Exception e) {
				Log.Write(LogLevel.Error, "Error creating baselines: {0}", e);
			}
		}
		#endregion
	}

}
