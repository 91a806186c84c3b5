/*
 * Holds one user option, labelled Expanded Paths, as a string that starts empty.
 */
using System;
using System.Windows.Forms;
using DalteNex.GuiUtil;
using DalteNex.Util;

namespace DalteNex.VersionControl {
	public class MultiFileSpecialPickerOption : IOptionSet {
		[UserOption("Expanded Paths")] public string expandedPaths = String.Empty;
	}
}
