using System.Windows.Forms;

namespace DalteNex.GuiUtil {
/// <summary>
/// Supplies the prompt, browsing and checking for either side of a path mapping, chosen by the from
/// flag.
/// </summary>
public interface IPromptPathMappingController {

	string GetPrompt(bool from);
	//
	//   Asks the user to choose a path using either a file dialog or folder dialog.
	//
	string Browse(bool from, string path);
	string Validate(bool from, string path);
}

}
