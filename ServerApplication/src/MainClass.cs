/*
 * Entry point that parses command-line options, initialises the reports module, then branches on
 * the first positional argument. "config" runs configuration, "update" runs a database update, and
 * any other or missing argument opens the main menu window. A parsing, configuration or update
 * failure is reported and ends the run.
 */
using System;
using System.Windows.Forms;
using DalteNex.Util;
using DalteNex.GuiUtil;
using DalteNex.Reports;

namespace ServerApplication {
	public class MainClass {

		public class CommandLineOptions {
			[CommandLineArguments]
			public string[] Arguments;

			[CommandLineOptionValue(false, "x", "nogui", "don't use any graphical elements")]
			public bool allowGui = true;

			[CommandLineOptionValue(true, "l", "list-only", "Just build list of files to scan, don't update")]
			public bool listOnly = false;
		}

		[STAThread]
		static void Main() {
			CommandLineOptions commandLineOptions = new CommandLineOptions();
			try {
				CommandLine.ParseCommandLine(commandLineOptions);
			} catch (Exception e) {
				// The usage dialog appears whatever --nogui says, because the options failed to
				// parse.
				MessageBox.Show(null,
					String.Format("Command-line Error: {0}\n\n{1}", e.Message, CommandLine.GetUsageStatement(commandLineOptions)),
					"Command-Line Error");
				return;
			}

			DalteNex.Reports.Main.Init();

			string operation = "";
			if (commandLineOptions.Arguments.Length >= 1) {
				// Lowercasing makes "Update" and "UPDATE" take the same branch; any arguments
				// after the first are only logged.
				operation = commandLineOptions.Arguments[0].ToLower();
			}
			Log.Trace("Arguments: {0}", String.Join(";", commandLineOptions.Arguments));
			Log.Trace("Allow GUI: {0}", commandLineOptions.allowGui);
			Log.Trace("Generate file list only: {0}", commandLineOptions.listOnly);

			if (operation == "config") {
				try {
					DalteNex.Reports.Main.Configure(null);
				} catch (Exception e) {
					PromptMessage.ShowError("Configuring "+Product.Current.Name, e);
				}
				return;
			}

			if (operation == "update") {
				try {
					DatabaseUpdate.Update(null, DalteNex.Reports.Main.Configurations, commandLineOptions.allowGui, commandLineOptions.listOnly);
				} catch (Exception e) {
					// allowGui starts true; when false, the error goes to the log and stderr
					// instead of a dialog.
					if (commandLineOptions.allowGui) {
						PromptMessage.ShowError("Updating Database", e);
					} else {
						// --nogui: no dialog, so an unattended update is not left waiting
						Log.Write("Updating Database", e);
						Console.Error.WriteLine("Updating Database: {0}", e.Message);
					}
				}
				return;
			}

			// Reached for an empty or unrecognised operation; listOnly is handed on to the menu.
			Application.Run(new DalteNex.Reports.MainMenu(commandLineOptions.listOnly));
		}
	}
}
